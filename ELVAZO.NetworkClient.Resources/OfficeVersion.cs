/*
 * Reads Office installations from the local-machine registry and caches what it finds in static
 * lists for the life of the process. GetOfficeVersionInformation walks the Office program keys and
 * gathers, per version subkey, each program that has an InstallRoot path.
 * GetOfficeSuiteVersionInformation scans the uninstall entries for a "Microsoft Office" display
 * name. GetOfficeClassVersion reads the CurVer of an "<type>.Application" COM class. The two
 * GetCurrent methods join these: the class version or the suite version is turned into a number
 * and matched against the Version of a cached installation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model;
using Microsoft.Win32;

namespace ELVAZO.NetworkClient.Resources
{
    public static class OfficeVersion
    {
        private const string REG_OFFICE_VERSION_6432 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string REG_OFFICE_VERSION_32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string REG_OFFICE_PROGRAM_6432 = @"SOFTWARE\Wow6432Node\Microsoft\Office";
        private const string REG_OFFICE_PROGRAM_32 = @"SOFTWARE\Microsoft\Office";

        /// <summary>
        /// Filled once on the first call and then returned as the same list; an empty list is
        /// cached too, so a later install is not seen until restart.
        /// </summary>
        private static List<OfficeVersionInformation> cachedOfficeAppInfo = null;
        private static List<OfficeSuiteVersionInformation> cachedOfficeSuiteInfo = null;

        public static List<OfficeVersionInformation> GetOfficeVersionInformation()
        {
            if (cachedOfficeAppInfo == null)
            {
                cachedOfficeAppInfo = new List<OfficeVersionInformation>();

                OfficeBitVersion bitVersion = OfficeBitVersion.BitVersion32;
                string lastKeyName = "";

                // Two passes, one over each Office program key; the counter is cast to
                // OfficeBitVersion to choose which key a pass reads.
                for (int version = 0; version < 2; version++)
                {
                    string officeKeyName = "";
                    lastKeyName = "";

                    bitVersion = (OfficeBitVersion)version;
                    if (bitVersion == OfficeBitVersion.BitVersion64)
                    {
                        officeKeyName = REG_OFFICE_PROGRAM_6432;
                    }
                    else if (bitVersion == OfficeBitVersion.BitVersion32)
                    {
                        officeKeyName = REG_OFFICE_PROGRAM_32;
                    }

                    using (RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                    {
                        if (hklmKey != null)
                        {
                            using (RegistryKey officeKey = hklmKey.OpenSubKey(officeKeyName))
                            {
                                if (officeKey != null)
                                {
                                    // Collects the programs of the current version subkey; it is
                                    // added only once it holds at least one program.
                                    OfficeVersionInformation info = null;

                                    foreach (string subKeyName in officeKey.GetSubKeyNames())
                                    {
                                        // Starts a new version entry each time the subkey name
                                        // changes; lastKeyName starts empty in each pass, so a
                                        // version found in both branches gets an entry for each.
                                        if (subKeyName != lastKeyName)
                                        {
                                            if (info != null && info.InstalledApplications.Count > 0)
                                            {
                                                cachedOfficeAppInfo.Add(info);
                                            }

                                            info = new OfficeVersionInformation();
                                            info.VersionString = subKeyName;
                                            // Every entry starts as 32-bit; only an Outlook subkey
                                            // with Bitness "x64" makes it 64-bit, independent of
                                            // which pass found it.
                                            info.BitVersion = OfficeBitVersion.BitVersion32;
                                            info.InstalledApplications = new List<OfficeApplicationVersionInformation>();

                                            lastKeyName = subKeyName;

                                            using (RegistryKey versionKey = hklmKey.OpenSubKey(officeKeyName + @"\" + subKeyName + @"\Outlook"))
                                            {
                                                if (versionKey != null)
                                                {
                                                    // A missing Bitness value defaults to "x86" and so
                                                    // keeps the 32-bit setting.
                                                    if (versionKey.GetValue("Bitness", "x86").ToString() == "x64")
                                                    {
                                                        info.BitVersion = OfficeBitVersion.BitVersion64;
                                                    }
                                                }
                                            }
                                        }

                                        using (RegistryKey versionKey = hklmKey.OpenSubKey(officeKeyName + @"\" + subKeyName))
                                        {
                                            if (versionKey != null)
                                            {
                                                // Each child of the version key is taken as a
                                                // program name, for example "Common" or "Outlook";
                                                // it counts only when its InstallRoot has a Path
                                                // value.
                                                foreach (string installRoot in versionKey.GetSubKeyNames())
                                                {
                                                    using (RegistryKey subKey = hklmKey.OpenSubKey(officeKeyName + @"\" + subKeyName + @"\" + installRoot + @"\InstallRoot"))
                                                    {
                                                        if (subKey != null)
                                                        {
                                                            if(subKey.GetValue("Path") != null)
                                                            {
                                                                OfficeApplicationVersionInformation app = new OfficeApplicationVersionInformation();
                                                                app.Path = subKey.GetValue("Path").ToString();
                                                                app.ProgramName = installRoot;
                                                                info.InstalledApplications.Add(app);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Adds the last version of the pass, which the name-change
                                    // check never reaches because no later subkey follows it.
                                    if (info != null && info.InstalledApplications.Count > 0)
                                    {
                                        cachedOfficeAppInfo.Add(info);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return cachedOfficeAppInfo;
        }

        /// <summary>
        /// For Outlook this looks for the class key "Outlook.Application", ignoring case, and
        /// returns the default value of its CurVer subkey, for example "Outlook.Application.16";
        /// returns null when no such key or CurVer exists.
        /// </summary>
        public static string GetOfficeClassVersion(OfficeApplicationType applicationType)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                if (key != null)
                {
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = key.OpenSubKey(subKeyName + @"\CurVer\"))
                        {
                            if (subKeyName.ToUpperInvariant() == (applicationType.ToString() + ".Application").ToUpperInvariant())
                            {
                                if (subKey != null)
                                {
                                    return subKey.GetValue("").ToString();
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every matching uninstall entry but returns only the first; returns null when
        /// none is found.
        /// </summary>
        public static OfficeSuiteVersionInformation GetOfficeSuiteVersionInformation()
        {
            if (cachedOfficeSuiteInfo == null)
            {
                cachedOfficeSuiteInfo = new List<OfficeSuiteVersionInformation>();

                RegistryKey subKey;
                string lastOfficeName = null;

                for (int version = 0; version < 2; version++)
                {
                    string officeKeyName = "";

                    // Pass 0 reads the Wow6432Node uninstall key and pass 1 the plain one, so a
                    // suite listed in both is collected twice.
                    if (version == 0)
                    {
                        officeKeyName = REG_OFFICE_VERSION_6432;
                    }
                    else if (version == 1)
                    {
                        officeKeyName = REG_OFFICE_VERSION_32;
                    }

                    using (RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                    using (RegistryKey officeKey = hklmKey.OpenSubKey(officeKeyName))
                    {
                        if (officeKey != null)
                        {
                            foreach (string subKeyName in officeKey.GetSubKeyNames())
                            {
                                // Subkey names containing '{' are skipped; only entries named
                                // without a brace are read.
                                if (!subKeyName.Contains("{"))
                                {
                                    subKey = officeKey.OpenSubKey(subKeyName);
                                    if (subKey != null)
                                    {
                                        lastOfficeName = subKey.GetValue("DisplayName") as string;
                                        // A missing or non-string DisplayName yields null through
                                        // the as cast and is skipped, as is any name without
                                        // "Microsoft Office".
                                        if (lastOfficeName != null && lastOfficeName.Contains("Microsoft Office"))
                                        {
                                            OfficeSuiteVersionInformation info = new OfficeSuiteVersionInformation();
                                            info.DisplayName = lastOfficeName;
                                            info.DisplayVersion = subKey.GetValue("DisplayVersion") as string;
                                            cachedOfficeSuiteInfo.Add(info);
                                        }
                                        subKey.Close();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return cachedOfficeSuiteInfo.FirstOrDefault();
        }

        /// <summary>
        /// Example: a class version "Outlook.Application.16" gives "16" after the last dot, which
        /// parses to 16 and matches an installation whose VersionString is "16.0"; the result is
        /// its first program whose name contains "outlook", ignoring case.
        /// </summary>
        public static OfficeApplicationVersionInformation GetCurrentOfficeApplicationVersionInformation(OfficeApplicationType applicationType)
        {
            string version;
            string versionFromClass;

            // Versionszahl der Einzelapplikation (z.B. Exel, Word)
            versionFromClass = OfficeVersion.GetOfficeClassVersion(applicationType);

            // IndexOf greater than 0 needs a dot after the first character; a value without one
            // returns null at once.
            if (!string.IsNullOrEmpty(versionFromClass) && versionFromClass.IndexOf('.') > 0)
            {
                // Versionsnummer des ausgewählten Clients ermitteln
                version = versionFromClass.Substring(versionFromClass.LastIndexOf('.') + 1);
                decimal applicationVersion;
                if (decimal.TryParse(version, out applicationVersion))
                {
                    List<OfficeVersionInformation> officeInstallations = OfficeVersion.GetOfficeVersionInformation();
                    // Decimal equality ignores trailing zeros, so 16 equals 16.0 here; reading
                    // Version parses each entry's VersionString on the way.
                    OfficeVersionInformation applicationInstallation = officeInstallations.FirstOrDefault(x => x.Version == applicationVersion);

                    if (applicationInstallation != null)
                    {
                        return applicationInstallation.InstalledApplications.FirstOrDefault(x => x.ProgramName.ToLowerInvariant().Contains(applicationType.ToString().ToLowerInvariant()));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the whole-number part of the first Office suite found against the cached
        /// installations, for example suite 16 against VersionString "16.0"; returns null when no
        /// suite is found or nothing matches.
        /// </summary>
        public static OfficeVersionInformation GetCurrentOfficeVersionInformation()
        {
            List<OfficeVersionInformation> officeInstallations = OfficeVersion.GetOfficeVersionInformation();
            OfficeSuiteVersionInformation officeSuite = GetOfficeSuiteVersionInformation();

            if (officeSuite != null)
            {
                return officeInstallations.FirstOrDefault(x => x.Version == officeSuite.Version);
            }

            return null;
        }
    }

    /// <summary>
    /// One Office version subkey with the programs found below it; BitVersion comes from the
    /// Outlook Bitness value.
    /// </summary>
    public class OfficeVersionInformation
    {
        private OfficeBitVersion bitVersion;
        private string versionString;
        private List<OfficeApplicationVersionInformation> installedApplications;

        public OfficeBitVersion BitVersion
        {
            get
            {
                return bitVersion;
            }
            set
            {
                bitVersion = value;
            }
        }

        public string VersionString
        {
            get
            {
                return versionString;
            }
            set
            {
                versionString = value;
            }
        }

        /// <summary>
        /// Parsed on every read with invariant rules, so "16.0" gives 16.0 on any culture; a
        /// VersionString that is not a number makes decimal.Parse throw.
        /// </summary>
        public decimal Version
        {
            get
            {
                return decimal.Parse(this.VersionString, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// The path of the "Common" program, matched exactly and case-sensitively; null when that
        /// program was not found.
        /// </summary>
        public string DefaultPath
        {
            get
            {
                OfficeApplicationVersionInformation commonInfo = this.InstalledApplications.FirstOrDefault(x => x.ProgramName == "Common");

                if (commonInfo != null)
                {
                    return commonInfo.Path;
                }

                return null;
            }
        }

        public List<OfficeApplicationVersionInformation> InstalledApplications
        {
            get
            {
                return installedApplications;
            }
            set
            {
                installedApplications = value;
            }
        }

        /// <summary>
        /// Starts with an empty list, so InstalledApplications is not null unless a caller sets it
        /// to null.
        /// </summary>
        public OfficeVersionInformation()
        {
            this.InstalledApplications = new List<OfficeApplicationVersionInformation>();
        }
    }

    /// <summary>
    /// One Office uninstall entry, with display name and display version as read from the registry.
    /// </summary>
    public class OfficeSuiteVersionInformation
    {
        private string displayName;
        private string displayVersion;

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        public string DisplayVersion
        {
            get
            {
                return displayVersion;
            }
            set
            {
                displayVersion = value;
            }
        }

        /// <summary>
        /// Takes the text before the first dot, so "16.0.4266.1001" gives 16; a DisplayVersion
        /// without a dot makes Substring throw, and the number is parsed with the current culture.
        /// </summary>
        public decimal Version
        {
            get
            {
                return decimal.Parse(this.DisplayVersion.Substring(0, this.DisplayVersion.IndexOf('.')));
            }
        }
    }
}
