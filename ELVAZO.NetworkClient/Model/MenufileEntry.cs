/*
 * Abstract node of the menu tree: each entry has a description, an icon number, an optionally
 * loaded icon and child entries. XmlSerializer writes only Beschreibung, because the other public
 * members carry XmlIgnore. Binary serialization skips the icon because of NonSerialized.
 */
using System;
using System.Collections.Generic;


namespace ELVAZO.NetworkClient.Model
{
    [Serializable]
    public abstract class MenufileEntry
    {
        [NonSerialized]
        private AsyncResource<IconSet> icon = null;

        List<MenufileEntry> entries;

        string beschreibung;

        int iconNummer;

        [System.Xml.Serialization.XmlIgnore]
        public List<MenufileEntry> Entries {
            get { return entries; }
            private set { entries = value; }
            
        }

        public string Beschreibung { 
            get{ return beschreibung; }
            set { beschreibung = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int IconNummer {
            get { return iconNummer; }
            set { iconNummer = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public AsyncResource<IconSet> Icon
        {
            get { return this.icon; }
            set { this.icon = value; }
        }
        
        /// <summary>
        /// Creates the child list. Its setter is private, so subclasses and callers can only fill
        /// it.
        /// </summary>
        public MenufileEntry() {
            this.Entries = new List<MenufileEntry>();
            
        }
    }

}
