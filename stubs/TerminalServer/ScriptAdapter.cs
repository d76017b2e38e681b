/*
 * Stand-in for the ELVAZO terminal server: plays the server's side of a session from a script
 * file and raises the adapter events with the SessionData built from it. One command a line
 * (fields separated by '|'), '#' starts a comment:
 *   LOGIN|user|password|features    fails with LoginFailedException for another password
 *   FEATURES|features               the features the server reports from here on
 *   MENU                            menu screen, then a screen request
 *   SCREEN|program|mask             a new mask screen; FIELD|name|data, COLUMNS|t1|t2,
 *   RECORD|key|c1|c2, IMAGE|name|size|ifs(0/1), POLICY|line add to it
 *   CTS | SHOW | STATUS|text        container size request, screen request, status
 *   INVALIDCHARS|n,n,...            the byte values that are invalid
 *   EXECUTE|command  POLICYFILE|line (sent with PolicyReceived at the next POLICYEND)
 *   REPLACE|text                    variables replaced for the last screen and its first record
 *   DOWNLOAD|program|variant|target, DATA|c1|c2..., DOWNLOADEND
 *   SHELLLINK|file  BINARY|name|file  DELAYED|name|prompt(0/1)  REQUEST|name|convert(0/1)
 * A screen request answered with LoadBinaryFileAction is served from the script's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Stubs
{
    public class ScriptAdapter : INetworkClientAdapter
    {
        private readonly string scriptFile;

        public ScriptAdapter(string scriptFile)
        {
            this.scriptFile = scriptFile;
        }

        /// <summary>The streams handed back by BinaryFileRequested, in order.</summary>
        public List<string> RequestedFiles { get; } = new List<string>();

        /// <summary>The results of REPLACE, in order.</summary>
        public List<string> Replaced { get; } = new List<string>();

        public event EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent;
        public event EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent;
        public event EventHandler<RequestScreenEventArgs> RequestScreenEvent;
        public event EventHandler<NetworkClientEventArgs> ShowStatusEvent;
        public event EventHandler<NetworkClientEventArgs> LoggedOn;
        public event EventHandler<NetworkClientEventArgs> ExecuteCommand;
        public event EventHandler<NetworkClientEventArgs> ClearRememberedLogin;
        public event EventHandler<NetworkClientEventArgs> PolicyReceived;
        public event EventHandler<ReplaceVarsEventArgs> ReplaceVars;
        public event EventHandler<NetworkClientEventArgs> FileDownloadStarted;
        public event EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived;
        public event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;
        public event EventHandler<CreateShellLinkEventArgs> CreateShellLink;
        public event EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded;
        public event EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested;

        public void RunTerminalServerSession(SessionData sessionData)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(scriptFile));
            ScreenStructure screen = null;
            FileDownloadParameter download = null;
            foreach (string line in File.ReadAllLines(scriptFile))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] p = line.Split('|');
                switch (p[0])
                {
                    case "LOGIN":
                        if (sessionData.LoginUserId != p[1] || sessionData.LoginPassword != p[2])
                        {
                            throw new LoginFailedException("Benutzer oder Passwort ist falsch.");
                        }
                        sessionData.ServerFeatures = p.Length > 3 && p[3].Length > 0 ? (ServerFeature)Enum.Parse(typeof(ServerFeature), p[3]) : ServerFeature.None;
                        sessionData.SessionLibrary = sessionData.ConfigClient.Library;
                        if (sessionData.IsFeatureSupported(ServerFeature.PresentationConfig) && sessionData.ConfigClient.PresentationConfig == null)
                        {
                            sessionData.ConfigClient.PresentationConfig = new ConfigPresentation();
                        }
                        LoggedOn?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "FEATURES":
                        sessionData.ServerFeatures = (ServerFeature)Enum.Parse(typeof(ServerFeature), p[1]);
                        break;
                    case "MENU":
                        sessionData.Screens.Add(new ScreenStructureMenu { ProgramName = sessionData.LoginProgram, MaskName = "MENU" });
                        RequestScreen(sessionData, dir);
                        break;
                    case "SCREEN":
                        screen = new ScreenStructure { ProgramName = p[1], MaskName = p[2] };
                        sessionData.Screens.Add(screen);
                        break;
                    case "FIELD":
                        screen.Elements.Add(new ScreenField { Name = p[1], Data = p.Length > 2 ? p[2] : "" });
                        break;
                    case "COLUMNS":
                        ScreenContainer container = new ScreenContainer();
                        container.Columns.AddRange(p.Skip(1).Select(x => new ScreenColumn { TextWide = x }));
                        screen.Elements.Add(container);
                        break;
                    case "RECORD":
                        ScreenRecord record = new ScreenRecord { Key = p[1], Selectable = true };
                        record.Cells.AddRange(p.Skip(2).Select(x => new ScreenCell(x)));
                        screen.Elements.OfType<ScreenContainer>().First().Records.Add(record);
                        break;
                    case "IMAGE":
                        screen.Elements.Add(new ScreenImage { Name = p[1], Size = int.Parse(p[2]), IfsImage = p[3] == "1" });
                        break;
                    case "POLICY":
                        screen.Policy.Add(p[1]);
                        break;
                    case "CTS":
                        ContainerSizeRequestedEvent?.Invoke(this, new ContainerSizeRequestedEventArgs(sessionData));
                        break;
                    case "SHOW":
                        RequestScreen(sessionData, dir);
                        break;
                    case "STATUS":
                        sessionData.Status = new ScreenStatus { Text = p[1] };
                        ShowStatusEvent?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        sessionData.Status = null;
                        break;
                    case "INVALIDCHARS":
                        bool[] mask = new bool[256];
                        foreach (string c in p[1].Split(','))
                        {
                            mask[int.Parse(c)] = true;
                        }
                        InvalidCharSetEvent?.Invoke(this, new InvalidCharSetEventArgs(sessionData) { InvalidCharMask = mask });
                        break;
                    case "EXECUTE":
                        sessionData.Command = p[1];
                        ExecuteCommand?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "POLICYFILE":
                        sessionData.Policy = sessionData.Policy ?? new List<string>();
                        sessionData.Policy.Add(p[1]);
                        break;
                    case "POLICYEND":
                        PolicyReceived?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "REPLACE":
                        ReplaceVarsEventArgs replace = new ReplaceVarsEventArgs(sessionData) { SourceString = p[1], CurrentScreen = screen };
                        replace.CurrentRecord = screen?.Elements.OfType<ScreenContainer>().FirstOrDefault()?.Records.FirstOrDefault();
                        ReplaceVars?.Invoke(this, replace);
                        Replaced.Add(replace.TargetString);
                        break;
                    case "DOWNLOAD":
                        download = new FileDownloadParameter { ProgrammName = p[1], Listenvariante = p[2], Zieldatei = p.Length > 3 ? p[3] : null };
                        break;
                    case "DATA":
                        sessionData.FileDownloadData = string.Join("\t", p.Skip(1));
                        (download != null ? FileDownloadStarted : FileDownloadRecordReceived)?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        if (download != null)
                        {
                            FileDownloadCompletedArgs = new FileDownloadCompletedEventArgs(sessionData) { FileDownloadParameter = download };
                            download = null;
                        }
                        break;
                    case "DOWNLOADEND":
                        FileDownloadCompleted?.Invoke(this, FileDownloadCompletedArgs);
                        break;
                    case "SHELLLINK":
                        CreateShellLink?.Invoke(this, new CreateShellLinkEventArgs(sessionData) { FileName = p[1] });
                        break;
                    case "DELAYED":
                        sessionData.DelayedDownload = p[1];
                        sessionData.DelayedDownloadPrompt = p[2] == "1";
                        break;
                    case "BINARY":
                        LoadBinaryFile(sessionData, dir, p[1], p.Length > 2 ? p[2] : p[1]);
                        break;
                    case "REQUEST":
                        BinaryFileRequestedEventArgs request = new BinaryFileRequestedEventArgs(sessionData) { FileName = p[1], Convert = p[2] == "1" };
                        BinaryFileRequested?.Invoke(this, request);
                        if (request.BinaryStream != null)
                        {
                            using (StreamReader reader = new StreamReader(request.BinaryStream))
                            {
                                RequestedFiles.Add(reader.ReadToEnd());
                            }
                        }
                        break;
                    default:
                        throw new InvalidDataException("Unbekannter Befehl im Script: " + line);
                }
            }
        }

        private FileDownloadCompletedEventArgs FileDownloadCompletedArgs;

        private void RequestScreen(SessionData sessionData, string dir)
        {
            // The server answers a file request and asks for the screen again, as often as the
            // client asks for files.
            for (int i = 0; i < 10; i++)
            {
                RequestScreenEventArgs args = new RequestScreenEventArgs(sessionData) { CanRetrieveAdditionalData = true };
                RequestScreenEvent?.Invoke(this, args);
                LoadBinaryFileAction load = args.Action as LoadBinaryFileAction;
                if (load == null)
                {
                    return;
                }
                LoadBinaryFile(sessionData, dir, load.FileName, load.FileName);
            }
        }

        private void LoadBinaryFile(SessionData sessionData, string dir, string name, string file)
        {
            string path = Path.Combine(dir, file);
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            BinaryFileLoaded?.Invoke(this, new BinaryFileLoadedEventArgs(sessionData) { FileName = name, Data = data });
        }
    }
}
