/*
 * The example start: one session of the real NetworkClientController and ResourceProvider with the
 * terminal-server stand-in (stubs/TerminalServer) playing a script, and a plain console view.
 *   Example.exe script [command line] [--parm]
 * --parm starts the command line's program through StartProgramParm (Aendern, list function 1).
 * The view reads its answers from stdin, one a line: the login "user password", the file of a
 * save dialog, "j" or "n" for a prompt; an empty line or the end of the input cancels. The
 * server's web resources (the menu file, GetFile?file=name) are served from the script's folder on localhost, and
 * TEMP and APPDATA point at a new temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Resources;
using ELVAZO.NetworkClient.Stubs;

namespace ELVAZO.NetworkClient.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = Path.Combine(Path.GetTempPath(), "elvazo-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("TEMP", root);
            Environment.SetEnvironmentVariable("APPDATA", root);
            Console.WriteLine("Temp folder: " + root);
            Run(args, Serve(Path.GetDirectoryName(Path.GetFullPath(args[0]))));
        }

        // Apart from Main, so that ResourceProvider reads TEMP and APPDATA only after they are set.
        private static void Run(string[] args, string server)
        {
            ResourceProvider resources = new ResourceProvider();
            resources.SetupManager();
            try
            {
                NetworkClientController controller = new NetworkClientController();
                controller.ResourceProvider = resources;
                controller.View = new ConsoleView(server);
                ScriptAdapter adapter = new ScriptAdapter(args[0]);
                controller.Adapter = adapter;
                controller.LoggedOn += (o, e) => Console.WriteLine("Angemeldet: " + e.SessionData.LoginUserId);
                controller.LoginCanceled += (o, e) => Console.WriteLine("Anmeldung abgebrochen.");
                controller.Closing += (o, e) => Console.WriteLine("Session beendet.");
                string commandLine = args.Length > 1 ? args[1] : "";
                if (args.Contains("--parm"))
                {
                    controller.StartProgramParm(commandLine, ProgramStartType.Aendern, 1);
                }
                else
                {
                    controller.StartProgram(commandLine);
                }
                adapter.Replaced.ForEach(x => Console.WriteLine("Ersetzt: " + x));
                adapter.RequestedFiles.ForEach(x => Console.WriteLine("Gesendet: " + x.Trim()));
            }
            finally
            {
                resources.DestroyManager();
            }
        }

        /// <summary>Serves the files of a folder on a free localhost port; returns "localhost:port".</summary>
        private static string Serve(string folder)
        {
            HttpListener listener = new HttpListener();
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    string file = Path.Combine(folder, context.Request.Url.AbsolutePath == "/GetFile" ? context.Request.QueryString["file"] : context.Request.Url.AbsolutePath.TrimStart('/'));
                    context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    if (File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return "localhost:" + port;
        }
    }

    /// <summary>The console view: prints what it is shown, reads its answers from stdin.</summary>
    public class ConsoleView : INetworkClientView
    {
        private readonly string server;

        public ConsoleView(string server)
        {
            this.server = server;
        }

        private static string Answer(string question)
        {
            Console.Write(question + " ");
            string line = Console.ReadLine();
            Console.WriteLine(line);
            return string.IsNullOrEmpty(line) ? null : line;
        }

        public void Init(SessionData sessionData) { Console.WriteLine("Programm: " + sessionData.LoginProgram); }

        public void Uninit() { Console.WriteLine("Anzeige geschlossen."); }

        public ScreenAction RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            Console.WriteLine("Gespeicherte Anmeldungen: {0}, aktive Sessions: {1}", loginInformation.Configurations.Count, loginInformation.ActiveSessions.Count);
            string[] login = (Answer("Benutzer und Passwort:") ?? "").Split(' ');
            if (login.Length < 2)
            {
                return null;
            }
            sessionData.ConfigClient = new ConfigClient { ServerAddress = server, Library = "DEMO" };
            sessionData.LoginUserId = login[0];
            sessionData.LoginPassword = login[1];
            return new EnterAction();
        }

        public int BuildScreenAndCalcContainerSize(SessionData sessionData) { return 10; }

        public ScreenAction RequestScreen(SessionData sessionData)
        {
            if (sessionData.Message != null)
            {
                Console.WriteLine("{0}: {1}", sessionData.Message.MessageType, sessionData.Message.Text);
                if (sessionData.Message.Buttons == MessageButtons.Ok)
                {
                    return new MessageAction { Answer = MessageAnswer.Ok };
                }
                return new MessageAction { Answer = Answer("(j/n)") == "j" ? MessageAnswer.Yes : MessageAnswer.No };
            }
            ScreenStructure screen = sessionData.Screens.Last();
            Console.WriteLine("Bildschirm {0}/{1}", screen.ProgramName, screen.MaskName);
            foreach (ScreenElement element in screen.Elements)
            {
                if (element is ScreenField)
                {
                    Console.WriteLine("  Feld {0} = {1}", ((ScreenField)element).Name, ((ScreenField)element).Data);
                }
                else if (element is ScreenContainer)
                {
                    ScreenContainer container = (ScreenContainer)element;
                    Console.WriteLine("  Liste: " + string.Join(" | ", container.Columns.Select(x => x.TextWide)));
                    container.Records.ForEach(r => Console.WriteLine("    " + string.Join(" | ", r.Cells.Select(c => string.Join(" ", c.Content)))));
                }
                else if (element is ScreenImage)
                {
                    // An image from the server's Httpd loads in the background: its status is shown as it changes.
                    ScreenImage image = (ScreenImage)element;
                    image.Image.StateChangedEvent += (o, a) => Console.WriteLine("  Bild {0}: {1}", image.Name, image.Image.Status);
                    Console.WriteLine("  Bild {0}: {1}", image.Name, image.Image.Status);
                }
                else if (element is ScreenMenuTree)
                {
                    PrintMenu(((ScreenMenuTree)element).Menufile, "  ");
                }
            }
            return new EnterAction();
        }

        private static void PrintMenu(MenufileEntry entry, string indent)
        {
            Console.WriteLine(indent + "Menu: " + entry.Beschreibung);
            entry.Entries.ForEach(x => PrintMenu(x, indent + "  "));
        }

        public ScreenAction ShowDialog(SessionData sessionData, ScreenDialog screenDialog)
        {
            ScreenDialogSave dialog = (ScreenDialogSave)screenDialog;
            Console.WriteLine("{0} ({1}) {2}", dialog.Title, dialog.Filter, dialog.Filename);
            string file = Answer("Datei:");
            if (file == null)
            {
                return null;
            }
            // The chosen filter is the one of the file's extension, as a save dialog's filter box shows it.
            int filter = Array.FindLastIndex(dialog.Filter.Split('|'), x => x.EndsWith(Path.GetExtension(file)));
            return new DialogAction { File = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), file), FilterIndex = filter < 0 ? 1 : (filter + 1) / 2 };
        }

        public void ShowStatus(SessionData sessionData) { Console.WriteLine("Status: " + sessionData.Status.Text); }

        public void DisplayError(SessionData sessionData, string message) { Console.WriteLine("Fehler: " + message); }
    }
}
