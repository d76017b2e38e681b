/*
 * Supplies the fixtures the tests share. TestView stands in for the user interface and answers
 * from queued passwords and dialog files, and Session wires it to a real controller and
 * ResourceProvider under one temp root. Session.Run writes a login line and the test's script
 * lines to a file, feeds them through a ScriptAdapter and starts a program, while the view records
 * every screen, message, dialog, status and error for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ELVAZO.NetworkClient;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Resources;
using ELVAZO.NetworkClient.Stubs;

// TEMP, APPDATA and the registry are the process's own: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The view of the tests: answers from its settings, records what it was shown.</summary>
    public class TestView : INetworkClientView
    {
        public Queue<string> Passwords = new Queue<string>();
        public Queue<string> DialogFiles = new Queue<string>();
        public int DialogFilterIndex;
        public MessageAnswer PromptAnswer = MessageAnswer.No;
        public List<string> Errors = new List<string>(), Messages = new List<string>(), Statuses = new List<string>();
        public List<ScreenDialogSave> Dialogs = new List<ScreenDialogSave>();
        public List<ScreenStructure> Screens = new List<ScreenStructure>();
        public bool Uninitialized;
        public SessionData Session;
        public string Server = "localhost";

        public void Init(SessionData sessionData) { Session = sessionData; }
        public void Uninit() { Uninitialized = true; }

        public ScreenAction RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            // An empty queue gives null instead of login data. Otherwise each login attempt uses
            // up one password.
            if (Passwords.Count == 0) return null;
            sessionData.ConfigClient = new ConfigClient { ServerAddress = Server, Library = "TESTLIB", Port = 8080 };
            sessionData.LoginUserId = "USER";
            sessionData.LoginPassword = Passwords.Dequeue();
            return new EnterAction();
        }

        /// <summary>
        /// A fixed container size, so screen building does not depend on any real layout.
        /// </summary>
        public int BuildScreenAndCalcContainerSize(SessionData sessionData) { return 12; }

        public ScreenAction RequestScreen(SessionData sessionData)
        {
            // A pending message takes precedence over the screen and is answered with
            // PromptAnswer, which defaults to No.
            if (sessionData.Message != null)
            {
                Messages.Add(sessionData.Message.Text);
                return new MessageAction { Answer = PromptAnswer };
            }
            // Only the most recent screen of the stack is recorded.
            Screens.Add(sessionData.Screens[sessionData.Screens.Count - 1]);
            return new EnterAction();
        }

        public ScreenAction ShowDialog(SessionData sessionData, ScreenDialog screenDialog)
        {
            // Every dialog is cast to ScreenDialogSave. Without a queued file, null is returned.
            Dialogs.Add((ScreenDialogSave)screenDialog);
            return DialogFiles.Count == 0 ? null : new DialogAction { File = DialogFiles.Dequeue(), FilterIndex = DialogFilterIndex };
        }

        public void ShowStatus(SessionData sessionData) { Statuses.Add(sessionData.Status.Text); }
        public void DisplayError(SessionData sessionData, string message) { Errors.Add(message); }
    }

    /// <summary>
    /// A session as the program joins it: the real ResourceProvider on a temp folder (TEMP and
    /// APPDATA point there), the controller, the script adapter and the test view.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// The field initializer runs before the static constructor, so Root is built from the temp
        /// path that existed before TEMP was redirected.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "elvazo-tests-" + Guid.NewGuid().ToString("N"));

        static Session()
        {
            Directory.CreateDirectory(Root);
            // Redirecting TEMP and APPDATA to Root keeps each file the provider creates, including
            // the Cache folder, inside this run's folder.
            Environment.SetEnvironmentVariable("TEMP", Root);
            Environment.SetEnvironmentVariable("APPDATA", Root);
        }

        public readonly TestView View = new TestView();
        public readonly ResourceProvider Resources = new ResourceProvider();
        public readonly NetworkClientController Controller = new NetworkClientController();
        public ScriptAdapter Adapter;
        public readonly string Dir;

        public Session()
        {
            // Each Session gets its own subfolder, so files from different tests do not collide.
            Dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Controller.View = View;
            Controller.ResourceProvider = Resources;
        }

        /// <summary>The session's cache folder of the ResourceProvider.</summary>
        public string Cache { get { return Path.Combine(Root, "ELVAZO", "localhost_TESTLIB_USER"); } }

        public string File(string name) { return Path.Combine(Dir, name); }

        /// <summary>A policy line: blanks with the given texts placed at their columns.</summary>
        public static string Policy(char type, params object[] columnsAndTexts)
        {
            // For example, Policy('X', 5, "AB") sets column 0 to X and columns 5 and 6 to AB, and
            // trimming the trailing blanks gives "X    AB".
            char[] line = new string(' ', 128).ToCharArray();
            line[0] = type;
            // The arguments alternate between an int column and the string placed there.
            for (int i = 0; i < columnsAndTexts.Length; i += 2)
            {
                ((string)columnsAndTexts[i + 1]).CopyTo(0, line, (int)columnsAndTexts[i], ((string)columnsAndTexts[i + 1]).Length);
            }
            return new string(line).TrimEnd();
        }

        /// <summary>Waits for a file that a started process writes.</summary>
        public static string WaitForFile(string path)
        {
            // Polls every 50 ms for up to 100 rounds, about five seconds, until the file exists
            // and is not empty.
            for (int i = 0; i < 100 && !(System.IO.File.Exists(path) && new FileInfo(path).Length > 0); i++) System.Threading.Thread.Sleep(50);
            // The extra pause leaves the writer time to finish. If the file never appears,
            // ReadAllText throws.
            System.Threading.Thread.Sleep(50);
            return System.IO.File.ReadAllText(path).Trim();
        }

        /// <summary>Logs in as USER/secret with the given features, then plays the script lines.</summary>
        public Session Run(string features, params string[] script)
        {
            // The login line always comes first, so the script lines of the test run after the
            // login.
            var lines = new List<string> { "LOGIN|USER|secret|" + features };
            lines.AddRange(script);
            System.IO.File.WriteAllLines(File("session.script"), lines);
            Adapter = new ScriptAdapter(File("session.script"));
            Controller.Adapter = Adapter;
            // A password is queued only if the test has not queued its own, so a test can queue
            // wrong passwords ahead of it.
            if (View.Passwords.Count == 0) View.Passwords.Enqueue("secret");
            Controller.StartProgram("PGTEST0001-300");
            // Returning the session lets a test call Run and use the result in one expression.
            return this;
        }
    }
}
