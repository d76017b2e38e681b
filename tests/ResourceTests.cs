/*
 * Tests the session registry, the command line parser, shell links and the lookup of Office
 * install paths. They work against the real ResourceProvider, with TEMP, APPDATA and the registry
 * redirected or written by the test process itself. Files that a test writes go under
 * Session.Root, and values it needs from the registry are written before the code under test reads
 * them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Resources;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// Every info carries the current process id, so all registrations in one test share a
        /// single pid.
        /// </summary>
        private static SessionInfo Info(string user, bool hidden)
        {
            return new SessionInfo { ConfigClient = new ConfigClient { ServerAddress = "localhost", Library = "L" }, LoginUserId = user, Hidden = hidden, ProcessId = Process.GetCurrentProcess().Id };
        }

        [Fact]
        public void ManagerHostStartsAndStopsButMonoHasNoNamedPipeClient()
        {
            var resources = new Session().Resources;
            resources.SetupManager();
            try
            {
                var session = new SessionData { ConfigClient = new ConfigClient { ServerAddress = "localhost", Library = "L" }, LoginUserId = "U" };
                // Even with the manager host running, registering a session through the provider
                // returns false.
                Assert.False(resources.RegisterInstance(session, false));
            }
            finally
            {
                resources.DestroyManager();
            }
        }

        [Fact]
        public void ManagerKeepsOneVisibleSessionPerLoginAndHidesHiddenOnes()
        {
            var manager = new Manager();
            Assert.True(manager.RegisterInstance(Info("A", false)));
            // A second visible session for the same login is refused, while hidden sessions for
            // other logins are accepted.
            Assert.False(manager.RegisterInstance(Info("A", false)));
            Assert.True(manager.RegisterInstance(Info("B", true)));
            Assert.True(manager.RegisterInstance(Info("C", true)));
            // Hidden sessions are registered but left out of the listing.
            Assert.Equal(new[] { "A" }, manager.GetAllInstances().Select(x => x.LoginUserId));
            // B and C share A's pid, yet the lookup returns A.
            Assert.Equal("A", manager.GetInstanceByPid(Process.GetCurrentProcess().Id).LoginUserId);
        }

        [Fact]
        public void NcmFileOnCommandLineStartsItsProgram()
        {
            string ncm = Path.Combine(Session.Root, "kunde.ncm");
            // The section header names the program. The key and value lines after it are expected
            // in LoginNcm.FieldData.
            File.WriteAllLines(ncm, new[] { "[PGKUNDE001/KD1]", "KUNDE=4711", "NAME=Meier" });
            var resources = new Session().Resources;
            var session = resources.ParseCommandLine(ncm);
            Assert.Equal("PGKUNDE001", session.LoginProgram);
            // The expected function is "3" even though the ncm file names no mode.
            Assert.Equal("3", session.LoginFkt);
            Assert.Equal("4711", session.LoginNcm.FieldData["KUNDE"]);
            // Without a section header, no program can be found, and parsing throws
            // ParseCommandLineException.
            File.WriteAllLines(ncm, new[] { "KUNDE=4711" });
            Assert.Throws<ELVAZO.NetworkClient.Exceptions.ParseCommandLineException>(() => resources.ParseCommandLine(ncm));
        }

        [Fact]
        public void Elvazo400FileOnCommandLineStartsItsFirstLine()
        {
            string file = Path.Combine(Session.Root, "start.elvazo400");
            File.WriteAllLines(file, new[] { "PGKUNDE001-300" });
            // The path is passed in quotes, as a shell passes a path that may hold blanks. The
            // first line, "PGKUNDE001-300", gives the program and the function "3".
            var session = new Session().Resources.ParseCommandLine("\"" + file + "\"");
            Assert.Equal("PGKUNDE001", session.LoginProgram);
            Assert.Equal("3", session.LoginFkt);
        }

        [Fact]
        public void MenuItemShellLinkStartsItsProgram()
        {
            // Logging in first gives the session its config of localhost, TESTLIB and USER, which
            // the Cache path localhost_TESTLIB_USER depends on.
            var s = new Session().Run("PresentationConfig");
            var item = new MenufileItem { Program = "PGKUNDE001", ProgramMode = "300", Ubidx = "", Beschreibung = "Kunden" };
            string link = ResourceProvider.CreateShellLinkFromMenufileItemInTemp(s.View.Session, item);
            // Exactly one target file named after the program and mode must appear in the cache,
            // and the link's bytes must contain its path.
            string target = Directory.GetFiles(s.Cache, "PGKUNDE001-300-*").Single();
            Assert.Contains(target, System.Text.Encoding.Default.GetString(File.ReadAllBytes(link)));
            var session = s.Resources.ParseCommandLine("\"" + target + "\"");
            Assert.Equal("PGKUNDE001", session.LoginProgram);
            Assert.Equal("3", session.LoginFkt);
        }

        [Fact]
        public void OfficePathIsTheInstallRootOfTheInstalledVersion()
        {
            var s = new Session();
            // The first call runs before any install root is recorded, and the placeholder still
            // leaves a command that runs "sh".
            s.Run("PresentationConfig", "EXECUTE|%OFFICEPATH%sh -c \"echo office > " + s.File("office.txt") + "\"");
            Assert.Equal("office", Session.WaitForFile(s.File("office.txt")));
            using (var installer = Registry.CurrentUser.CreateSubKey(@"Software\VB and VBA Program Settings\ELVAZOClient\Installer")) installer.SetValue("OutlookVersion", "16.0");
            // Pairs the OutlookVersion 16.0 from the installer settings with the InstallRoot of
            // that version, which points at this session's folder.
            using (var root = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Office\16.0\Common\InstallRoot")) root.SetValue("Path", s.Dir + "/");
            // officesh exists only in the session folder, so office2.txt can only appear if
            // %OFFICEPATH% expanded to that folder.
            File.Copy("/bin/sh", s.File("officesh"));
            s.Run("PresentationConfig", "EXECUTE|%OFFICEPATH%officesh -c \"echo office > " + s.File("office2.txt") + "\"");
            Assert.Equal("office", Session.WaitForFile(s.File("office2.txt")));
        }

        [Fact]
        public void OfficeVersionFoundInBothBranchesGetsAnEntryForEach()
        {
            using (var word = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\16.0\Word\InstallRoot")) word.SetValue("Path", "/office64/");
            // The same version is recorded in both the native branch and the Wow6432Node branch,
            // with different paths.
            using (var word = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\16.0\Word\InstallRoot")) word.SetValue("Path", "/office32/");
            var versions = OfficeVersion.GetOfficeVersionInformation();
            // One Word entry per branch is expected, and the native 64-bit path comes first.
            Assert.Equal(new[] { "/office64/", "/office32/" }, versions.SelectMany(x => x.InstalledApplications).Where(a => a.ProgramName.ToLowerInvariant() == "word").Select(a => a.Path));
        }
    }
}
