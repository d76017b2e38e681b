/*
 * Looks up the Office install folder for the Office version this client stored under its VB and
 * VBA settings key in the current user's registry, and returns that folder or an empty string.
 */
using System;
using Microsoft.Win32;

namespace ELVAZO.NetworkClient.Resources
{
    internal static class OfficeHelper
    {
        private const string REG_OFFICEKEY1 = @"Software\Microsoft\Office\";
        private const string REG_OFFICEKEY2 = @"\Common\InstallRoot";

        public static string GetOfficePath()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\VB and VBA Program Settings\ELVAZOClient\", false))
                {
                    using (RegistryKey subKey = key.OpenSubKey("Installer", false))
                    {
                        // Convert.ToString turns a missing OutlookVersion value into an empty
                        // string rather than null.
                        string officeVersion = Convert.ToString(subKey.GetValue("OutlookVersion"));
                        // The install-root key is opened from the 32-bit view.
                        using (RegistryKey officeInstallerPathKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(REG_OFFICEKEY1 + officeVersion + REG_OFFICEKEY2))
                        {
                            // For a stored version "16.0" this reads
                            // Software\Microsoft\Office\16.0\Common\InstallRoot.
                            return Convert.ToString(officeInstallerPathKey.GetValue("Path"));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A missing key opens as null, and the next call on it throws; that exception,
                // like any other, ends here with an empty string.
                return "";
            }
        }
    }
}
