/*
 * Value type that pairs a date with a revision number, parsed from a version string and ordered
 * first by date, then by revision. The comparison operators, Compare, equality and the hash code
 * use only these two members, so versions with the same date and revision are interchangeable.
 */
using System;
using System.Globalization;

namespace ELVAZO.NetworkClient.Model {

    public struct MenufileVersion {

        DateTime datum;

        int revision;

        public DateTime Datum
        {
            get
            {
                return datum;
            }
            set
            {
                datum = value;
            }
        }


        public int Revision
        {
            get
            {
                return revision;
            }
            set
            {
                revision = value;
            }
        }


        /// <summary>
        /// Erzeugt eine MenufileVersion aus einem ElvazoMenu-Version-Aufruf (String enthält Datum und Revision)
        /// </summary>
        public static MenufileVersion Parse(string str) {
            // Null, or any string of 9 characters or fewer, yields the default version:
            // DateTime.MinValue with revision 0. Otherwise the first 8 characters are read as
            // yyyyMMdd, the character at index 8 is skipped, and the rest becomes the revision, so
            // "yyyyMMdd-12" gives revision 12. A bad date or number throws FormatException.
            if (str != null && str.Length > 9) {
                return new MenufileVersion() { Datum = DateTime.ParseExact(str.Substring(0, 8), "yyyyMMdd", DateTimeFormatInfo.InvariantInfo), Revision = Convert.ToInt32(str.Substring(9), NumberFormatInfo.InvariantInfo) };
            }
            return new MenufileVersion();
        }

        /// <summary>
        /// Maps the operators to 1, -1 or 0, so the method fits the Comparison delegate used for
        /// sorting.
        /// </summary>
        public static int Compare(MenufileVersion v1, MenufileVersion v2) {
            if (v1 > v2) {
                return 1;
            } else if (v1 < v2) {
                return -1;
            }
            return 0;
        }


        public static bool operator >(MenufileVersion v1, MenufileVersion v2) {
            if (v1.Datum > v2.Datum || (v1.Datum == v2.Datum && v1.Revision > v2.Revision)) {
                return true;
            } else {
                return false;
            }
        }

        public static bool operator <(MenufileVersion v1, MenufileVersion v2) {
            if (v1.Datum < v2.Datum || (v1.Datum == v2.Datum && v1.Revision < v2.Revision)) {
                return true;
            } else {
                return false;
            }
        }

        public static bool operator ==(MenufileVersion v1, MenufileVersion v2) {
            if (v1.Datum == v2.Datum && v1.Revision == v2.Revision) {
                return true;
            } else {
                return false;
            }
        }

        public static bool operator !=(MenufileVersion v1, MenufileVersion v2) {
            if (v1.Datum != v2.Datum || v1.Revision != v2.Revision) {
                return true;
            } else {
                return false;
            }
        }

        public override int GetHashCode() {
            int hc = 13;
            // Mixes both members that == compares, so equal versions give equal hash codes. The
            // multiplication can overflow and wraps in the default unchecked context.
            hc = hc * 7 + this.Datum.GetHashCode();
            hc = hc * 7 + this.Revision.GetHashCode();
            return hc;
        }

        public override bool Equals(object obj) {
            if (obj is MenufileVersion) {
                return (this == (MenufileVersion)obj);
            }
            return false;
        }
    }
}
