using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Resources;
using Xunit;

namespace Tests
{
    public class ResourceTests
    {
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
            Assert.False(manager.RegisterInstance(Info("A", false)));
            Assert.True(manager.RegisterInstance(Info("B", true)));
            Assert.True(manager.RegisterInstance(Info("C", true)));
            Assert.Equal(new[] { "A" }, manager.GetAllInstances().Select(x => x.LoginUserId));
            Assert.Equal("A", manager.GetInstanceByPid(Process.GetCurrentProcess().Id).LoginUserId);
        }

        [Fact]
        public void NcmFileOnCommandLineStartsItsProgram()
        {
            string ncm = Path.Combine(Session.Root, "kunde.ncm");
            File.WriteAllLines(ncm, new[] { "[PGKUNDE001/KD1]", "KUNDE=4711", "NAME=Meier" });
            var resources = new Session().Resources;
            var session = resources.ParseCommandLine(ncm);
            Assert.Equal("PGKUNDE001", session.LoginProgram);
            Assert.Equal("3", session.LoginFkt);
            Assert.Equal("4711", session.LoginNcm.FieldData["KUNDE"]);
            File.WriteAllLines(ncm, new[] { "KUNDE=4711" });
            Assert.Throws<ELVAZO.NetworkClient.Exceptions.ParseCommandLineException>(() => resources.ParseCommandLine(ncm));
        }

        [Fact]
        public void Elvazo400FileOnCommandLineStartsItsFirstLine()
        {
            string file = Path.Combine(Session.Root, "start.elvazo400");
            File.WriteAllLines(file, new[] { "PGKUNDE001-300" });
            var session = new Session().Resources.ParseCommandLine("\"" + file + "\"");
            Assert.Equal("PGKUNDE001", session.LoginProgram);
            Assert.Equal("3", session.LoginFkt);
        }

        [Fact]
        public void OfficePathWithoutOfficeIsEmpty()
        {
            var s = new Session();
            s.Run("PresentationConfig", "EXECUTE|%OFFICEPATH%sh -c \"echo office > " + s.File("office.txt") + "\"");
            Assert.Equal("office", Session.WaitForFile(s.File("office.txt")));
        }
    }
}
