/*
 * Holds one Office program entry found in the registry: ProgramName is the subkey name below an
 * Office version key (for example "Common"), and Path is the Path value of that program's
 * InstallRoot key.
 */
using System.Security.AccessControl;
using ELVAZO.NetworkClient.Model;
using Microsoft.Win32;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;

namespace ELVAZO.NetworkClient.Resources
{
    public class OfficeApplicationVersionInformation
    {
        private string programName;
        private string path;

        public string ProgramName
        {
            get
            {
                return programName;
            }
            set
            {
                programName = value;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
    }
}
