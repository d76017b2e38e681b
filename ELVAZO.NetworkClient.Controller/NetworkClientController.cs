/*
 * Runs one terminal-server session from the client side. StartProgram parses the command line into
 * a SessionData, subscribes handlers to the adapter's events and initializes the view. It then
 * loops, collecting login data and running the adapter's session, until the session ends, the user
 * cancels or a non-manual login fails. While the adapter runs, it calls back into the handlers
 * here to size and paint screens, load images and binary files, apply policy lines to fields,
 * replace %...% variables and turn downloaded records into a target file. Shared state lives in
 * SessionData and in this controller's loginInformation and file-download fields. Adapter, View
 * and ResourceProvider must all be set before StartProgram, because it uses each of them without a
 * null check.
 */
namespace ELVAZO.NetworkClient.Controller
{
    using ELVAZO.NetworkClient.Events;
    using ELVAZO.NetworkClient.Exceptions;
    using ELVAZO.NetworkClient.Model;
    using ELVAZO.NetworkClient.Model.Actions;
    using ELVAZO.NetworkClient.Model.Enums;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Sits between three collaborators. The adapter talks to the server and raises events, the
    /// view shows screens and dialogs, and the resource provider reads and writes local data such
    /// as the cache, config, policy and temp files.
    /// </summary>
    public class NetworkClientController : INetworkClientController
    {
        #region IVariables

        /// <summary>
        /// One static logger is shared by all instances and named after the declaring type.
        /// </summary>
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion IVariables

        #region Properties

        /// <summary>
        /// The adapter that runs the session and raises the events handled below. StartProgram
        /// subscribes to those events, so it must be assigned before that call.
        /// </summary>
        private INetworkClientAdapter adapter = null;

        public INetworkClientAdapter Adapter
        {
            get { return this.adapter; }
            set { this.adapter = value; }
        }

        /// <summary>
        /// The view that shows login, screens, dialogs, status and errors. StartProgram calls Init
        /// before the login loop and Uninit in its finally block.
        /// </summary>
        private INetworkClientView view = null;

        public INetworkClientView View
        {
            get { return this.view; }
            set
            {
                this.view = value;
            }
        }

        /// <summary>
        /// Provides command-line parsing, login persistence, cache and file access, policy storage
        /// and command execution for the handlers.
        /// </summary>
        private INetworkClientResourceProvider resourceProvider = null;

        public INetworkClientResourceProvider ResourceProvider
        {
            get { return this.resourceProvider; }
            set { this.resourceProvider = value; }
        }

        #endregion
        #region Events

        /// <summary>
        /// Raised only when RunTerminalServerSession returns normally. It is not raised when the
        /// user cancels login, when login fails or when an exception escapes.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> Closing;

        /// <summary>
        /// Re-raised from Adapter_LoggedOn after the used configuration has been saved, so
        /// subscribers see the persisted state.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> LoggedOn;

        /// <summary>
        /// Raised when CollectLoginData reports that login was not completed, just before the login
        /// loop ends.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> LoginCanceled;

        /// <summary>
        /// Raised in Adapter_RequestScreenEvent right after the view returns the user's action, so
        /// subscribers can inspect or change field data before the adapter sends it.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> BeforeSendingFields;

        /// <summary>
        /// Raised in Adapter_RequestScreenEvent after images and policy have been prepared and just
        /// before the view paints the screen.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> BeforePaintingScreen;

        /// <summary>
        /// Each On... method raises its event only when at least one handler is attached, with this
        /// controller as the sender.
        /// </summary>
        protected virtual void OnClosing(NetworkClientEventArgs e)
        {
            if (this.Closing != null)
            {
                this.Closing(this, e);
            }
        }

        protected virtual void OnLoggedOn(NetworkClientEventArgs e)
        {
            if (this.LoggedOn != null)
            {
                this.LoggedOn(this, e);
            }
        }

        protected virtual void OnLoginCancelled(NetworkClientEventArgs e)
        {
            if (this.LoginCanceled != null)
            {
                this.LoginCanceled(this, e);
            }
        }

        protected virtual void OnBeforeSendingFields(NetworkClientEventArgs e)
        {
            if (this.BeforeSendingFields != null)
            {
                this.BeforeSendingFields(this, e);
            }
        }

        protected virtual void OnBeforePaintingScreen(NetworkClientEventArgs e)
        {
            if (this.BeforePaintingScreen != null)
            {
                this.BeforePaintingScreen(this, e);
            }
        }

        #endregion Events

        /// <summary>
        /// Entry point for a session, and it blocks until the session is over. The command line is
        /// parsed into the SessionData that every handler below receives through its event args.
        /// Handlers are attached before View.Init so that no adapter callback can arrive unhandled.
        /// </summary>
        public void StartProgram(string commandLine)
        {
            logger.ClientFormat("Starte neue Session {0}", commandLine);

            // The parsed SessionData carries login fields, the screen stack, policy, status and
            // message for the whole session.
            SessionData sessionData = this.ResourceProvider.ParseCommandLine(commandLine);

            Adapter.InvalidCharSetEvent += new EventHandler<InvalidCharSetEventArgs>(this.Adapter_InvalidCharSetEvent);
            Adapter.ContainerSizeRequestedEvent += new EventHandler<ContainerSizeRequestedEventArgs>(this.Adapter_CTSRequestedEvent);
            Adapter.RequestScreenEvent += new EventHandler<RequestScreenEventArgs>(this.Adapter_RequestScreenEvent);
            Adapter.ShowStatusEvent += new EventHandler<NetworkClientEventArgs>(this.Adapter_ShowStatusEvent);
            Adapter.LoggedOn += new EventHandler<NetworkClientEventArgs>(this.Adapter_LoggedOn);
            Adapter.ExecuteCommand += new EventHandler<NetworkClientEventArgs>(this.Adapter_ExecuteCommand);
            Adapter.ClearRememberedLogin += new EventHandler<NetworkClientEventArgs>(this.Adapter_ClearRememberedLogin);
            Adapter.PolicyReceived += new EventHandler<NetworkClientEventArgs>(Adapter_PolicyReceived);
            Adapter.ReplaceVars += new EventHandler<ReplaceVarsEventArgs>(this.Adapter_ReplaceVars);
            Adapter.FileDownloadStarted += new EventHandler<NetworkClientEventArgs>(this.Adapter_FileDownloadStarted);
            Adapter.FileDownloadRecordReceived += new EventHandler<NetworkClientEventArgs>(this.Adapter_FileDownloadRecordReceived);
            Adapter.FileDownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(this.Adapter_FileDownloadCompleted);
            Adapter.CreateShellLink += new EventHandler<CreateShellLinkEventArgs>(this.Adapter_CreateShellLink);
            Adapter.BinaryFileLoaded += new EventHandler<BinaryFileLoadedEventArgs>(this.Adapter_BinaryFileLoaded);
            Adapter.BinaryFileRequested += new EventHandler<BinaryFileRequestedEventArgs>(this.Adapter_BinaryFileRequested);

            // The view is initialized before the first login prompt, because CollectLoginData may
            // ask it for credentials.
            View.Init(sessionData);

            logger.Client("Die Anzeige wurde erfolgreich initialisiert.");

            try
            {
                // Retry loop for login. It ends on a normal session end, on a cancelled login, or
                // on a failed login that was not entered by hand. A LoginFailedException from a
                // manual login goes round again and prompts the user.
                while (true)
                {
                    if (CollectLoginData(sessionData))
                    {
                        try
                        {
                            logger.Debug("Starte Terminalserver Session...");
                            // Blocks while the session runs. During this call the adapter raises
                            // the events whose handlers appear below.
                            Adapter.RunTerminalServerSession(sessionData);
                            logger.Debug("Die Terminalserver Session wurde freigegeben...");
                            OnClosing(new NetworkClientEventArgs(sessionData));
                            // Session erfolgreich beendet
                            break;
                        }
                        catch (LoginFailedException lfex)
                        {
                            logger.DebugException(lfex, "Login fehlgeschlagen");
                            // The password is cleared so that the next CollectLoginData finds it
                            // empty and shows the login dialog again, instead of retrying the same
                            // credentials.
                            sessionData.LoginPassword = "";
                            View.DisplayError(sessionData, lfex.Message);
                            // When credentials came from an active session rather than from the
                            // user, prompting again is not attempted and the loop ends.
                            if (!sessionData.LoginManual)
                            {
                                break;
                            }
                        }
                        catch (RemoteProcessException rfex)
                        {
                            // The error is shown to the user first and then rethrown to the
                            // caller. The finally block still uninitializes the view.
                            View.DisplayError(sessionData, rfex.Message);
                            throw;
                        }
                    }
                    else
                    {
                        logger.Client("Der Benutzer hat sich entschlossen, die Anmeldung abzubrechen, die Session wird hiermit beendet.");
                        OnLoginCancelled(new NetworkClientEventArgs(sessionData));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Runs on every exit path, including rethrown exceptions, so the view is always
                // released after Init.
                View.Uninit();
            }

            logger.Client("Die Session wurde beendet.");
        }

        /// <summary>
        /// Overload without a fixed index. It forwards null, so no index suffix is appended.
        /// </summary>
        public void StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt)
        {
            StartProgramParm(pgmName, startType, lstFkt, null);
        }

        /// <summary>
        /// Builds a command line from its parts and starts a session with it. Example: pgmName
        /// "ABC", a start type whose numeric value is 1, and lstFkt 3 give "ABC-130". The short and
        /// the byte are concatenated as decimal text, followed by a literal "0".
        /// </summary>
        public void StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt, string fixIndex)
        {
            string commandLine = pgmName + "-" + ((short)startType) + lstFkt + "0";
            if (!string.IsNullOrEmpty(fixIndex))
            {
                // A non-empty fixIndex is appended after another dash, padded by PadExactRight to
                // 28.
                commandLine += "-" + fixIndex.PadExactRight(28);
            }
            this.StartProgram(commandLine);
        }

        #region Login

        /// <summary>
        /// Filled by CollectLoginData on each login attempt and used again in Adapter_LoggedOn. The
        /// LoggedOn event therefore depends on a preceding CollectLoginData having set
        /// LastUsedConfiguration.
        /// </summary>
        private LoginInformation loginInformation = null;

        /// <summary>
        /// Decides whether a login can go ahead and returns true only when credentials are present
        /// and a ConfigClient is set. Login information is reloaded from the resource provider on
        /// every call. If exactly one active session exists and no prompt is forced, its
        /// credentials are reused silently. Otherwise missing credentials are requested from the
        /// view.
        /// </summary>
        private bool CollectLoginData(SessionData sessionData)
        {
            bool isLoginCompleted = false;
            int configCount = 0;

            logger.Debug("Die Logindaten wurden angefordert");
            loginInformation = ResourceProvider.AssembleLoginInformation();
            configCount = loginInformation.Configurations.Count;

            // Reusing an active session is tried only when no prompt is forced and no
            // configuration was already chosen, for example by the command line or an earlier
            // attempt.
            if (!sessionData.LoginAlwaysPrompt)
            {
                if (sessionData.ConfigClient == null)
                {
                    // Only exactly one active session is reused. With zero sessions, or with two
                    // or more, there is no automatic choice and the code falls through to the
                    // credential check.
                    if (loginInformation.ActiveSessions.Count == 1)
                    {
                        SessionInfo session = loginInformation.ActiveSessions[0];
                        sessionData.ConfigClient = session.ConfigClient;
                        sessionData.LoginUserId = session.LoginUserId;
                        sessionData.LoginPassword = session.LoginPassword;
                        sessionData.ServerFeatures = session.ServerFeatures;

                        // A reused session is marked as not being a first sign-on.
                        sessionData.LoginFirstSignon = false;

                        logger.Client("Es wurden 1 aktive Session gefunden, der Anmeldebildschirm wird übersprungen.");
                        isLoginCompleted = true;
                    }
                    else
                    {
                        logger.Client("Es wurden keine aktive Session gefunden.");
                    }
                }
            }
            else
            {
                logger.Client("Manuelles Login erwünscht.");
            }

            // Either value missing means the user must be asked. Any result other than
            // EnterAction, such as a cancel, leaves isLoginCompleted unchanged, so it stays false
            // unless the active-session branch set it.
            if (string.IsNullOrEmpty(sessionData.LoginUserId) || string.IsNullOrEmpty(sessionData.LoginPassword))
            {
                if (View.RequestLoginData(loginInformation, sessionData) is EnterAction)
                {
                    // LoginManual stays true on later retries. StartProgram reads it to decide
                    // whether a failed login is retried.
                    sessionData.LoginManual = true;
                    isLoginCompleted = true;
                }
            }
            else
            {
                isLoginCompleted = true;
            }

            // A login counts as complete only when a configuration is also known. Without one,
            // even entered credentials give false and StartProgram treats the result as a cancel.
            if (isLoginCompleted && sessionData.ConfigClient != null)
            {
                loginInformation.LastUsedConfiguration = sessionData.ConfigClient;
                if (sessionData.LoginManual)
                {
                    // Hier wurden die Daten vom Benutzer eingegeben
                    loginInformation.LastUsedConfiguration.LastUserId = sessionData.LoginUserId;
                    // Only credentials entered by hand are saved, together with the last user ID
                    // of the chosen configuration.
                    ResourceProvider.SaveLoginInformation(loginInformation);
                }
            }
            else
            {
                isLoginCompleted = false;
            }

            return isLoginCompleted;
        }

        #endregion

        /// <summary>
        /// Persists the character mask reported by the adapter for this session. The logged count
        /// is the number of true entries in the mask.
        /// </summary>
        void Adapter_InvalidCharSetEvent(object sender, InvalidCharSetEventArgs e)
        {
            logger.Debug("InvalidCharSetEvent vom Adapter empfangen...");

            logger.Debug("Die Liste der gültigen Zeichen werden gespeichert...");
            ResourceProvider.SaveInvalidCharSetMask(e.SessionData, e.InvalidCharMask);
            logger.ClientFormat("Es wurden {0} gültige Zeichen gespeichert.", e.InvalidCharMask.Count(x => x));
        }

        /// <summary>
        /// Answers the adapter's request for a container size for the newest screen. It requires at
        /// least one screen, since Last throws on an empty list. A positive size stored in the
        /// mask's presentation config is reused. Otherwise policy is applied and the view builds
        /// the screen to measure it. The result is kept on the screen as RequestedContainerSize.
        /// </summary>
        void Adapter_CTSRequestedEvent(object sender, ContainerSizeRequestedEventArgs e)
        {
            logger.Debug("CTSRequestedEvent vom Adapter empfangen...");

            // Legacy config and the program icon are loaded first, so that MaskPresentationConfig
            // and Icon are available to the size check and to the view.
            ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            ReadAdditionalScreenStructureInfo(e.SessionData);

            ScreenStructure screenStructure = e.SessionData.Screens.Last();
            if (screenStructure.MaskPresentationConfig != null && screenStructure.MaskPresentationConfig.ContainerSize > 0)
            {
                e.ContainerSize = screenStructure.MaskPresentationConfig.ContainerSize;
            }
            else
            {
                // Policy must be applied before the view builds the screen, because it changes
                // field visibility, descriptions and added functions, which affect the size. The
                // PolicyApplied flag stops the later screen request from applying it a second
                // time.
                CheckAndApplyPolicy(e.SessionData, screenStructure);
                e.ContainerSize = View.BuildScreenAndCalcContainerSize(e.SessionData);
            }
            screenStructure.RequestedContainerSize = e.ContainerSize;
        }

        /// <summary>
        /// Main screen handler. It prepares the newest screen: legacy config, icon, character mask,
        /// menu tree or policy and images. It then lets the view paint it and sets e.Action to the
        /// user's response. It may instead return early with a LoadBinaryFileAction in e.Action.
        /// The adapter is then expected to fetch the file, and the screen is painted on a later
        /// request.
        /// </summary>
        void Adapter_RequestScreenEvent(object sender, RequestScreenEventArgs e)
        {
            logger.Debug("RequestScreenEvent vom Adapter empfangen...");

            ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            ReadAdditionalScreenStructureInfo(e.SessionData);

            // The mask is loaded once per configuration. If it is not in the cache, the exception
            // is logged and the mask stays null, so the load is tried again on the next screen
            // request.
            if (e.SessionData.ConfigClient.PresentationConfig.InvalidCharMask == null)
            {
                logger.Debug("Die Liste der ungültigen Zeichen werden geladen...");
                try
                {
                    e.SessionData.ConfigClient.PresentationConfig.InvalidCharMask = ResourceProvider.LoadInvalidCharSetMask(e.SessionData);
                }
                catch (NotInCacheException nicex)
                {
                    logger.DebugException(nicex, "Die Liste der ungültigen Zeichen nicht geladen.");
                }
            }

            if(e.SessionData.Screens.Count > 0)
            {
                ScreenStructure screenStructure = e.SessionData.Screens.Last();
                // Menu screens get a status text and a menu tree instead of policy and images.
                if (screenStructure is ScreenStructureMenu)
                {
                    ScreenStructureMenu menuStructure = screenStructure as ScreenStructureMenu;
                    e.SessionData.Status = new ScreenStatus();
                    e.SessionData.Status.Text = "Der Menubaum wird geladen...";
                    // The status is shown through the ShowStatus handler, which also refreshes
                    // legacy config and the icon before the view displays it.
                    this.Adapter_ShowStatusEvent(this, new NetworkClientEventArgs(e.SessionData));

                    // IsRegistered guards the menu file load, so the menu tree element is added to
                    // a menu screen at most once, even when the same screen is requested again.
                    if (!menuStructure.IsRegistered)
                    {
                        ResourceProvider.RegisterInstance(e.SessionData, false);
                        menuStructure.IsRegistered = true;
                        try
                        {
                            ScreenMenuTree menuTree = new ScreenMenuTree();
                            menuTree.Menufile = ResourceProvider.GetMenuFile(e.SessionData);
                            menuStructure.Elements.Add(menuTree);
                        }
                        catch (Exception ex)
                        {
                            // Any failure while loading the menu file is wrapped in a
                            // NetworkClientException that carries the original as its inner
                            // exception, and it propagates to the adapter.
                            throw new NetworkClientException("Fehler beim laden der Menudatei", ex);
                        }
                    }
                }
                else
                {
                    ResourceProvider.RegisterInstance(e.SessionData, true);
                    // Moves every top-level ScreenFunctionAdditional element to the end of
                    // Elements and keeps their relative order. The functions are collected first,
                    // all such elements are removed, and the collected list is appended.
                    var functions = screenStructure.Elements.WhereScreenElement(x => x is ScreenFunctionAdditional).Cast<ScreenFunctionAdditional>().ToList();
                    screenStructure.Elements.RemoveAll(x => x is ScreenFunctionAdditional);
                    screenStructure.Elements.AddRange(functions);

                    this.CheckAndApplyPolicy(e.SessionData, screenStructure);

                    // Downloads and images are handled only when the adapter says additional data
                    // can be retrieved. Otherwise the screen is painted with whatever image data
                    // it already has.
                    if (e.CanRetrieveAdditionalData)
                    {
                        // A pending delayed download takes precedence over painting. The status is
                        // shown and cleared, and the file is requested through e.Action.
                        // Adapter_BinaryFileLoaded later clears DelayedDownload, so the next
                        // request goes on to the images.
                        if (!string.IsNullOrEmpty(e.SessionData.DelayedDownload))
                        {
                            e.SessionData.Status = new ScreenStatus();
                            e.SessionData.Status.Text = string.Format("Die Datei {0} wird heruntergeladen...", e.SessionData.DelayedDownload);
                            View.ShowStatus(e.SessionData);
                            e.SessionData.Status = null;

                            LoadBinaryFileAction action = new LoadBinaryFileAction();
                            action.FileName = e.SessionData.DelayedDownload;
                            e.Action = action;
                            return;
                        }
                        else
                        {
                            #region Laden der Bilder

                            // Only images still marked New are processed. Images already loaded,
                            // loading or failed are skipped, so a repeated request does not fetch
                            // them again.
                            var images = screenStructure.Elements.WhereScreenElement(x => x is ScreenImage && ((ScreenImage)x).Image.Status == AsyncResourceStatus.New);
                            Byte[] data;
                            foreach (ScreenImage image in images)
                            {
                                if (image.IfsImage)
                                {
                                    // When the server offers HTTP, IFS images are loaded
                                    // asynchronously from a GetFile URL built from the configured
                                    // server address, the library and the image name. The loop
                                    // continues without waiting.
                                    if (e.SessionData.IsFeatureSupported(ServerFeature.Httpd))
                                    {
                                        ResourceProvider.LoadWebResourceAsync(e.SessionData, image.Name, "http://" + e.SessionData.ConfigClient.ServerAddress + "/GetFile?datlib=" + e.SessionData.ConfigClient.Library + "&file=" + image.Name, image.Image);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Without HTTP the local cache is tried first. The
                                            // size is passed along to the cache lookup. The ".ico"
                                            // suffix check is case-insensitive and is passed to
                                            // SetData.
                                            data = ResourceProvider.LoadFileFromCache(e.SessionData, image.Name, image.Size);
                                            image.Image.SetData(data, image.Name.ToLowerInvariant().EndsWith(".ico"));
                                        }
                                        catch (NotInCacheException nicex)
                                        {
                                            logger.DebugFormatException(nicex, "Datei im Cache nicht verfügbar. {0}", image.Name);
                                        }
                                        // If the image is still New after the cache attempt, it is
                                        // requested from the adapter. The method returns before
                                        // painting, so at most one image is requested per screen
                                        // request. Adapter_BinaryFileLoaded fills it in, or marks
                                        // it failed, before the next request.
                                        if (image.Image.Status == AsyncResourceStatus.New)
                                        {
                                            // Hier wird das Bild nicht verfügbar sein, wir können es aber anfordern. Lass nicht anfordern wenn der Image status = "Load" ist.
                                            LoadBinaryFileAction action = new LoadBinaryFileAction();
                                            action.FileName = image.Name;
                                            e.Action = action;
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Images that are not IFS images are read from the local
                                        // file system. Any failure marks the image Failed, so it
                                        // is neither retried nor requested.
                                        data = ResourceProvider.LoadLocalFile(image.Name);
                                        image.Image.SetData(data, image.Name.ToLowerInvariant().EndsWith(".ico"));
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.DebugFormatException(ex, "Datei konnte nicht geladen werden. {0}", image.Name);
                                        image.Image.SetStatus(AsyncResourceStatus.Failed);
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }
            }

            // BeforePaintingScreen is raised before the view gets the screen and
            // BeforeSendingFields after the view returns the action. Subscribers rely on this
            // order.
            OnBeforePaintingScreen(new NetworkClientEventArgs(e.SessionData));
            e.Action = View.RequestScreen(e.SessionData);
            OnBeforeSendingFields(new NetworkClientEventArgs(e.SessionData));

            // Legacy presentation settings changed during the screen, such as sizes and last-used
            // paths, are written back after the user has acted.
            WriteLegacyPresentationConfigIfNeeded(e.SessionData);
        }

        /// <summary>
        /// Refreshes legacy config and the icon for the newest screen, then asks the view to show
        /// SessionData.Status.
        /// </summary>
        void Adapter_ShowStatusEvent(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("ShowStatusEvent vom Adapter empfangen...");
            ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            ReadAdditionalScreenStructureInfo(e.SessionData);
            View.ShowStatus(e.SessionData);
        }

        /// <summary>
        /// Records the successful login in the saved configuration list. It looks for an entry with
        /// the same server address, port and library as LastUsedConfiguration and appends a new one
        /// if none matches. It then stamps user ID, name and the current local time, saves, and
        /// re-raises LoggedOn.
        /// </summary>
        void Adapter_LoggedOn(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("LoggedOn vom Adapter empfangen...");

            logger.Client("Das Login war erfolgreich!");

            var config = loginInformation.Configurations.FirstOrDefault(x => x.ServerAddress == loginInformation.LastUsedConfiguration.ServerAddress && x.Port == loginInformation.LastUsedConfiguration.Port && x.Library == loginInformation.LastUsedConfiguration.Library);
            if (config == null)
            {
                config = new ConfigClient();
                config.ServerAddress = loginInformation.LastUsedConfiguration.ServerAddress;
                config.Port = loginInformation.LastUsedConfiguration.Port;
                config.Library = loginInformation.LastUsedConfiguration.Library;
                loginInformation.Configurations.Add(config);
            }
            // Config muss aktualisiert werden
            config.LastUserId = e.SessionData.LoginUserId;
            config.Name = loginInformation.LastUsedConfiguration.Name;
            config.LastUsedDate = DateTime.Now;

            ResourceProvider.SaveLoginInformation(loginInformation);

            OnLoggedOn(e);
        }

        /// <summary>
        /// Runs SessionData.Command after variable replacement. The args carry no current screen or
        /// record, so %pgm% becomes LoginProgram, %key% becomes empty and %fld% placeholders keep
        /// only their defaults.
        /// </summary>
        void Adapter_ExecuteCommand(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("ExecuteCommand vom Adapter empfangen...");
            ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            ReadAdditionalScreenStructureInfo(e.SessionData);

            ReplaceVarsEventArgs rvEventArgs = new ReplaceVarsEventArgs(e.SessionData);
            rvEventArgs.SourceString = e.SessionData.Command;
            Adapter_ReplaceVars(this, rvEventArgs);

            ResourceProvider.ExecuteCommand(e.SessionData, rvEventArgs.TargetString);
        }

        void Adapter_ClearRememberedLogin(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("ClearRememberedLogin vom Adapter empfangen...");
        }

        /// <summary>
        /// Persists the policy lines the server sent for this session. They are read back by
        /// CheckAndApplyPolicy through ReadPolicy.
        /// </summary>
        void Adapter_PolicyReceived(object sender, NetworkClientEventArgs e)
        {
            ResourceProvider.WritePolicy(e.SessionData, e.SessionData.Policy.ToArray());
        }

        /// <summary>
        /// Expands %...% placeholders in SourceString and stores the result in TargetString. Fixed
        /// names (%lib%, %adr%, %usr%, %pgm%, %key%) are replaced first, then %fld% and %spl%
        /// placeholders, and finally the resource provider's own variables. Any exception is
        /// rethrown as a general Exception whose message contains the string as far as it had been
        /// replaced.
        /// </summary>
        void Adapter_ReplaceVars(object sender, ReplaceVarsEventArgs e)
        {
            string rec = e.SourceString;
            try
            {
                rec = rec.Replace("%lib%", e.SessionData.ConfigClient.Library)
                    .Replace("%adr%", e.SessionData.ConfigClient.ServerAddress)
                    .Replace("%usr%", e.SessionData.LoginUserId);

                if (e.CurrentScreen != null)
                {
                    rec = rec.Replace("%pgm%", e.CurrentScreen.ProgramName);
                }
                else
                {
                    rec = rec.Replace("%pgm%", e.SessionData.LoginProgram);
                }

                // The %ddxp% placeholder is removed without substitution and the removal is
                // logged.
                if (rec.Contains("%ddxp%"))
                {
                    rec = rec.Replace("%ddxp%", "");
                    logger.Debug("Der Ersatzausdruck %ddxp% wird nicht mehr unterstützt.");
                }

                int i, j;
                string key;
                string val;
                // Each pass replaces one %fldNAME% or %fldNAME=default% placeholder. Example:
                // "%fldKUNNR=0%" gives key "%fldKUNNR=0", default "0" and name "KUNNR". The name
                // is matched without regard to case against the current screen's fields, and
                // non-blank field data replaces the default. A %fld with no closing percent sign
                // makes Substring throw, and the outer catch wraps that.
                while (rec.Contains("%fld"))
                {
                    ScreenField field;
                    i = rec.IndexOf("%fld");
                    j = rec.IndexOf("%", i + 1);
                    key = rec.Substring(i, j - i);
                    string base_name = key.Substring(4);
                    val = "";
                    if (base_name.Contains("="))
                    {
                        i = base_name.IndexOf("=");
                        val = base_name.Substring(i + 1);
                        base_name = base_name.Substring(0, i);
                    }

                    if (e.CurrentScreen != null)
                    {
                        base_name = base_name.ToUpperInvariant();
                        field = e.CurrentScreen.Elements.FindScreenField(x => x.Name.ToUpperInvariant() == base_name);
                        if (field != null)
                        {
                            if (!string.IsNullOrWhiteSpace(field.Data))
                            {
                                val = field.Data;
                            }
                        }
                    }
                    // Replace removes every occurrence of the same placeholder at once, so the
                    // loop ends once no "%fld" text is left in the string.
                    rec = rec.Replace(key + "%", val);
                }

                if (e.CurrentRecord != null)
                {
                    rec = rec.Replace("%key%", e.CurrentRecord.Key);
                }
                else
                {
                    rec = rec.Replace("%key%", "");
                }

                // Each pass replaces one %splCOL:START:END% placeholder with a slice of a cell in
                // the current record. Example: "%spl2:3:5%" takes the second cell's FirstLine,
                // pads it to length 5 and returns the characters at 1-based positions 3 to 5.
                // Without a current record, or with a column number above the cell count, the
                // =default text is used, or the empty string.
                while (rec.Contains("%spl"))
                {
                    i = rec.IndexOf("%spl");
                    j = rec.IndexOf("%", i + 1);
                    key = rec.Substring(i, j - i);
                    string base_name = key.Substring(4);
                    val = "";
                    if (base_name.Contains("="))
                    {
                        i = base_name.IndexOf("=");
                        val = base_name.Substring(i + 1);
                        base_name = base_name.Substring(0, i);
                    }

                    if (e.CurrentRecord != null)
                    {
                        // All three numbers are required and parsed with the invariant culture. A
                        // missing part or text that is not a number throws, and the outer catch
                        // wraps that.
                        string[] param = base_name.Split(':');
                        int column_index = Convert.ToInt32(param[0], NumberFormatInfo.InvariantInfo);
                        int start_pos = Convert.ToInt32(param[1], NumberFormatInfo.InvariantInfo);
                        int end_pos = Convert.ToInt32(param[2], NumberFormatInfo.InvariantInfo);
                        if (e.CurrentRecord.Cells.Count >= column_index)
                        {
                            // Padding to end_pos ensures the Substring below stays in range when
                            // the cell text is shorter than the requested end.
                            var data = e.CurrentRecord.Cells[column_index - 1].FirstLine.PadRight(end_pos);

                            // An all-blank cell keeps the default instead of returning spaces.
                            if (!string.IsNullOrWhiteSpace(data))
                            {
                                val = data.Substring(start_pos - 1, end_pos - start_pos + 1);
                            }
                        }
                        else
                        {
                            logger.DebugFormat("Die Spalte Nummer {0} existiert nicht.", column_index);
                        }
                    }

                    rec = rec.Replace(key + "%", val);
                }

                // Provider-specific variables are resolved last, after all placeholders handled
                // here.
                rec = this.ResourceProvider.ReplaceVariables(e.SessionData, rec);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Fehler beim ersetzen von Ersatzvariabeln {0}", rec), ex);
            }

            e.TargetString = rec;
        }

        /// <summary>
        /// Path of the temp file holding the raw download. It is set when a download starts and
        /// deleted when it completes.
        /// </summary>
        private string fileDownloadName = null;

        /// <summary>
        /// Open writer for the raw download, shared by the started, record and completed handlers.
        /// These must arrive in that order, because the record and completed handlers use the
        /// writer without a null check.
        /// </summary>
        private StreamWriter fileDownloadWriter = null;

        /// <summary>
        /// Save-dialog filter in the description|pattern pair format, used for DAT downloads and
        /// delayed binary downloads.
        /// </summary>
        private const string C_FILTER_ALL = "Alle Dateien (*.*)|*.*";
        
        /// <summary>
        /// Five description|pattern pairs for the convertible formats. Their order defines the
        /// 1-based FilterIndex values. The extension after "*." is also the fileType passed to
        /// TargetFileFactory.
        /// </summary>
        private const string C_FILTER_FORMATS = 
            "Comma Separated Values, ANSI (*.csv)|*.csv|" +
            "Textdaten, ANSI mit fixer Länge (*.txt)|*.txt|" +
            "Textdaten, ANSI mit in Spalteneinteilung (*.prn)|*.prn|" +
            "Microsoft Access Database (*.accdb)|*.accdb|" + 
            "Microsoft Excel (*.xlsx)|*.xlsx";

        /// <summary>
        /// Starts a download. Legacy config and the icon are refreshed, a new temp file is created
        /// with the system default ANSI encoding, and the first record, carried in
        /// FileDownloadData, is written as its first line.
        /// </summary>
        void Adapter_FileDownloadStarted(object sender, NetworkClientEventArgs e)
        {
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);

            this.fileDownloadName = ResourceProvider.GetTempFile();
            this.fileDownloadWriter = new StreamWriter(new FileStream(this.fileDownloadName, FileMode.Create), Encoding.Default);
            this.fileDownloadWriter.WriteLine(e.SessionData.FileDownloadData);
        }

        /// <summary>
        /// Appends each further record as one line to the temp file opened by
        /// Adapter_FileDownloadStarted.
        /// </summary>
        void Adapter_FileDownloadRecordReceived(object sender, NetworkClientEventArgs e)
        {
            this.fileDownloadWriter.WriteLine(e.SessionData.FileDownloadData);
        }

        void Adapter_FileDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            // The writer is closed first so every record is flushed to disk before FileConverter
            // reads the file.
            this.fileDownloadWriter.Close();
            bool isDAT = false;
            bool saveToTempFile = false;
            string fileName = null;
            string fileType = null;

            DialogAction dialogAction = null;
            ConfigPresentationMask maskConfig = null;
            ScreenStructure ss = null;

            if (e.SessionData.Screens.Count > 0)
            {
                ss = e.SessionData.Screens.Last();
                maskConfig = ss.MaskPresentationConfig;
            }

            if (e.FileDownloadParameter.Listenvariante == "@C" ||
                e.FileDownloadParameter.Listenvariante == "@D")
            {
                isDAT = true;
            }

            if (!string.IsNullOrEmpty(e.FileDownloadParameter.Zieldatei))
            {
                if (e.FileDownloadParameter.Zieldatei.StartsWith("?"))
                {
                    // The leading "?" is dropped. The rest becomes the dialog's suggested file
                    // name.
                    fileName = e.FileDownloadParameter.Zieldatei.Substring(1);
                }
                else
                {
                    fileName = e.FileDownloadParameter.Zieldatei;
                    saveToTempFile = true;
                }
                ReplaceVarsEventArgs rvArgs = new ReplaceVarsEventArgs(e.SessionData);
                rvArgs.CurrentScreen = ss;
                rvArgs.SourceString = fileName;
                Adapter_ReplaceVars(this, rvArgs);
                fileName = rvArgs.TargetString;
                // The extension without its dot becomes fileType. Example: "export.csv" gives
                // "csv". A name without an extension gives an empty fileType, and then no
                // conversion takes place.
                fileType = Path.GetExtension(fileName);
                if (fileType.StartsWith("."))
                {
                    fileType = fileType.Substring(1);
                }
            }

            if (!saveToTempFile)
            {
                var dialog = new ScreenDialogSave
                {
                    Title = "Datei speichern unter...",
                };
                // With no name given, the file name last used for this mask is suggested, if the
                // mask has a presentation config.
                if (string.IsNullOrEmpty(fileName))
                {
                    if (maskConfig != null)
                    {
                        dialog.Filename = maskConfig.LastUsedFileMakerFile;
                    }
                }
                else
                {
                    dialog.Filename = fileName;
                }

                if (isDAT)
                {
                    dialog.Filter = C_FILTER_ALL;
                    dialog.InitialDir = e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPathDat;
                }
                else
                {
                    dialog.Filter = C_FILTER_FORMATS;
                    dialog.InitialDir = e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPath;
                    if (!string.IsNullOrEmpty(fileType))
                    {
                        // Selects the filter whose pattern ends with the file's extension.
                        // Example: for "txt", TakeWhile stops at the fourth split entry "*.txt"
                        // after 3 entries, and (3+1)/2 gives index 2. The description "(*.txt)"
                        // does not match because it ends with ")". An unknown extension counts all
                        // 10 entries and gives 5, the last format.
                        dialog.FilterIndex = (C_FILTER_FORMATS.Split('|').TakeWhile(x => !x.EndsWith(fileType)).Count() + 1) / 2;
                    }
                    else
                    {
                        dialog.FilterIndex = e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerFilterIndex;
                    }
                }

                // Cancelling the dialog returns something other than DialogAction. fileType then
                // becomes "", which skips conversion while the raw file is still deleted.
                ScreenAction action = View.ShowDialog(e.SessionData, dialog);
                if (action is DialogAction)
                {
                    dialogAction = action as DialogAction;
                    fileName = dialogAction.File;

                    if (isDAT)
                    {
                        fileType = "DAT";
                    }
                    else
                    {
                        // Maps the chosen 1-based filter index back to its pattern and strips "*."
                        // to get the file type. Example: index 2 skips 3 entries, reaches "*.txt"
                        // and gives "txt".
                        fileType = C_FILTER_FORMATS.Split('|').Skip((dialogAction.FilterIndex * 2) - 1).FirstOrDefault().Substring(2);
                    }
                }
                else
                {
                    fileType = "";
                }
            }
            if (!string.IsNullOrEmpty(fileType))
            {
                e.SessionData.Status = new ScreenStatus();
                e.SessionData.Status.Text = "Die Zieldatei wird erstellt...";
                View.ShowStatus(e.SessionData);
                e.SessionData.Status = null;

                try
                {
                    // The factory picks a target writer from fileType, which is "DAT" or an
                    // extension. The using block disposes the writer after conversion, even if
                    // conversion throws.
                    using (var targetFile = ELVAZO.NetworkClient.FileMaker.TargetFileFactory.GetInstance(fileType))
                    {
                        targetFile.Init(fileName, e.FileDownloadParameter.ProgrammName, e.FileDownloadParameter.Listenvariante);
                        ELVAZO.NetworkClient.FileMaker.FileConverter.ConvertFile(this.fileDownloadName, targetFile);
                    }

                    // Last-used paths, filter and file name are remembered only for dialog-based
                    // saves. DAT and formatted exports keep separate last-used directories.
                    if (!saveToTempFile)
                    {
                        if (isDAT)
                        {
                            e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPathDat = Path.GetDirectoryName(dialogAction.File);
                        }
                        else
                        {
                            e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerFilterIndex = dialogAction.FilterIndex;
                            e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPath = Path.GetDirectoryName(dialogAction.File);
                        }
                        if (maskConfig != null)
                        {
                            maskConfig.LastUsedFileMakerFile = Path.GetFileName(dialogAction.File);
                        }
                        e.SessionData.Message = new ScreenMessage();
                        e.SessionData.Message.Text = string.Format("Die Datei wurde nach '{0}' gespeichert. Wollen Sie diese jetzt öffnen?", fileName);
                        e.SessionData.Message.MessageType = MessageType.Prompt;
                        e.SessionData.Message.Buttons = MessageButtons.YesNo;
                        // The confirmation is shown as a Yes/No prompt through RequestScreen. Only
                        // an explicit Yes starts the file with a START command. The message slot
                        // is cleared afterwards so later screens don't show it.
                        MessageAction messageAction = View.RequestScreen(e.SessionData) as MessageAction;
                        if (messageAction != null && messageAction.Answer == MessageAnswer.Yes)
                        {
                            ResourceProvider.ExecuteCommand(e.SessionData, "START " + fileName);
                        }
                        e.SessionData.Message = null;
                    }
                }
                catch (Exception ex)
                {
                    // Any conversion failure is logged and reported to the user as a warning. The
                    // raw temp file is still deleted below.
                    logger.DebugException(ex, "Fehler im File Maker.");
                    e.SessionData.Message = new ScreenMessage();
                    e.SessionData.Message.Text = "Die Datei konnte nicht exportiert werden.";
                    e.SessionData.Message.MessageType = MessageType.Warning;
                    e.SessionData.Message.Buttons = MessageButtons.Ok;
                    View.RequestScreen(e.SessionData);
                    e.SessionData.Message = null;
                }
            }
            System.IO.File.Delete(this.fileDownloadName);
        }

        void Adapter_CreateShellLink(object sender, CreateShellLinkEventArgs e)
        {
            ResourceProvider.CreateMultimediaShellLink(e.SessionData, e.FileName);
        }

        /// <summary>
        /// Receives a binary file from the adapter. While a delayed download is pending, the file
        /// is either saved through a dialog or cached and started. Otherwise it is matched to a New
        /// image of the newest screen by exact name, and its data fills that image and is cached.
        /// </summary>
        void Adapter_BinaryFileLoaded(object sender, BinaryFileLoadedEventArgs e)
        {
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);

            if (!string.IsNullOrEmpty(e.SessionData.DelayedDownload))
            {
                // An empty file is not saved or started. The user gets a warning message instead.
                if (e.Data.Length > 0)
                {
                    // With a prompt, the file is saved wherever the user chooses, starting in the
                    // folder of the last save path. A cancelled dialog saves nothing.
                    if (e.SessionData.DelayedDownloadPrompt)
                    {
                        var dialog = new ScreenDialogSave
                        {
                            Title = "Datei speichern unter...",
                            Filter = C_FILTER_ALL,
                            Filename = Path.GetFileName(e.FileName),
                            InitialDir = Path.GetDirectoryName(e.SessionData.ConfigClient.PresentationConfig.LastUsedSavePath),
                        };
                        ScreenAction action = View.ShowDialog(e.SessionData, dialog);
                        if (action is DialogAction)
                        {
                            DialogAction dialogAction = action as DialogAction;
                            ResourceProvider.SaveLocalFile(dialogAction.File, e.Data);
                        }
                    }
                    else
                    {
                        // Without a prompt, the file is cached and then started with a command
                        // built on the %DIASTEMP% prefix, which is passed through
                        // Adapter_ReplaceVars before it runs.
                        ResourceProvider.SaveFileToCache(e.SessionData, e.FileName, e.Data, null);
                        string executeCommand = "START %DIASTEMP%" + e.FileName;
                        ReplaceVarsEventArgs rvEventArgs = new ReplaceVarsEventArgs(e.SessionData);
                        rvEventArgs.SourceString = executeCommand;
                        Adapter_ReplaceVars(this, rvEventArgs);
                        executeCommand = rvEventArgs.TargetString;

                        ResourceProvider.ExecuteCommand(e.SessionData, executeCommand);
                    }
                }
                else
                {
                    e.SessionData.Message = new ScreenMessage();
                    e.SessionData.Message.Text = string.Format("Die Datei {0} konnte nicht empfangen werden, die Dateigrösse ist 0 bytes.", e.FileName);
                    e.SessionData.Message.MessageType = MessageType.Warning;
                    e.SessionData.Message.Buttons = MessageButtons.Ok;
                    View.RequestScreen(e.SessionData);
                    e.SessionData.Message = null;
                }
                // Clearing the pending download lets the next screen request go on to images and
                // painting instead of requesting the same file again.
                e.SessionData.DelayedDownload = null;
                e.SessionData.DelayedDownloadPrompt = false;
            }
            else
            {
                if (e.SessionData.Screens.Count > 0)
                {
                    ScreenStructure ss = e.SessionData.Screens.Last();
                    // Only an image still in status New with the same name is matched, so a late
                    // or repeated file cannot overwrite an image that is already loaded.
                    ScreenImage image = ss.Elements.FindScreenElement(x => x is ScreenImage && ((ScreenImage)x).Image.Status == AsyncResourceStatus.New && ((ScreenImage)x).Name == e.FileName) as ScreenImage;
                    if (image != null)
                    {
                        if (e.Data.Length > 0)
                        {
                            image.Image.SetData(e.Data, e.FileName.ToLowerInvariant().EndsWith(".ico"));
                            // The data is cached so that the next screen request finds the image
                            // through LoadFileFromCache.
                            ResourceProvider.SaveFileToCache(e.SessionData, e.FileName, e.Data, null);
                        }
                        else
                        {
                            // An empty file marks the image Failed. It then no longer counts as
                            // New, and Adapter_RequestScreenEvent will not request it again.
                            image.Image.SetStatus(AsyncResourceStatus.Failed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Supplies a stream for a file the adapter asks for, after variable replacement in its
        /// name. With Convert set, the file is converted into a fresh temp working directory, and
        /// the stream holds one line per produced image: the name padded by PadExactRight to 10,
        /// then its full path. Otherwise the local file stream is returned, and on failure only a
        /// log entry is written.
        /// </summary>
        public void Adapter_BinaryFileRequested(object sender, BinaryFileRequestedEventArgs e)
        {
            ReplaceVarsEventArgs rvEventArgs = new ReplaceVarsEventArgs(e.SessionData);
            rvEventArgs.SourceString = e.FileName;
            Adapter_ReplaceVars(this, rvEventArgs);
            string fileName = rvEventArgs.TargetString;
            if (e.Convert)
            {
                string[] elvazoPlusTxt = ResourceProvider.LoadStringFromCache(e.SessionData, "DIASPLUS.TXT");
                string tempDir = ResourceProvider.CreateTempWorkingDir(e.SessionData);
                string[] imageNames = ELVAZO.NetworkClient.ElvazoImport.ElvazoPlusFileConverter.ConvertFile(elvazoPlusTxt, fileName, tempDir);
                e.BinaryStream = new MemoryStream();
                // The writer is flushed but not disposed, because disposing a StreamWriter would
                // also close the MemoryStream handed back in e.BinaryStream.
                StreamWriter sw = new StreamWriter(e.BinaryStream);
                foreach (string ifsImage in imageNames)
                {
                    sw.WriteLine(ifsImage.PadExactRight(10) + Path.Combine(tempDir, ifsImage));
                }
                sw.Flush();
                // The stream is rewound so the consumer reads the listing from its first byte.
                e.BinaryStream.Position = 0;
            }
            else
            {
                try
                {
                    e.BinaryStream = ResourceProvider.LoadLocalFileStream(fileName);
                }
                catch (Exception ex)
                {
                    logger.DebugFormatException(ex, "Die angeforderte Datei '{0}' ist kann nicht verarbeitet werden.", fileName);
                }
            }
        }

        /// <summary>
        /// Loads the icon named after the program of the newest screen from the cache on every
        /// call. A missing or unreadable icon is only logged and leaves Icon unchanged.
        /// </summary>
        private void ReadAdditionalScreenStructureInfo(SessionData sessionData)
        {
            if (sessionData.Screens.Count > 0)
            {
                ScreenStructure screen = sessionData.Screens.Last();
                try
                {
                    screen.Icon = new IconSet(ResourceProvider.LoadStreamFromCache(sessionData, screen.ProgramName + ".ico"));
                }
                catch (Exception ex)
                {
                    logger.DebugFormatException(ex, "Das Programmicon für das Program {0} ist nicht verfügabr.", screen.ProgramName);
                }
            }
        }

        /// <summary>
        /// When the server lacks the PresentationConfig feature, settings come from the VB6 readers
        /// of the resource provider. The client config and the newest screen's mask config are each
        /// loaded only while null, with menu screens using their own reader.
        /// </summary>
        private void ReadLegacyPresentationConfigIfNeeded(SessionData sessionData)
        {
            if (!sessionData.IsFeatureSupported(ServerFeature.PresentationConfig))
            {
                if (sessionData.ConfigClient.PresentationConfig == null)
                {
                    sessionData.ConfigClient.PresentationConfig = ResourceProvider.VB6ReadPresentationConfiguration(sessionData);
                }

                if (sessionData.Screens.Count > 0)
                {
                    ScreenStructure screen = sessionData.Screens.Last();
                    if (screen is ScreenStructureMenu)
                    {
                        if (screen.MaskPresentationConfig == null)
                        {
                            screen.MaskPresentationConfig = ResourceProvider.VB6ReadMenuMaskPresentationConfig(sessionData);
                        }
                    }
                    else
                    {
                        if (screen.MaskPresentationConfig == null)
                        {
                            screen.MaskPresentationConfig = ResourceProvider.VB6ReadMaskPresentationConfig(sessionData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of ReadLegacyPresentationConfigIfNeeded. For servers without the
        /// PresentationConfig feature, it writes the client config and the newest screen's mask
        /// config back through the matching VB6 writers.
        /// </summary>
        private void WriteLegacyPresentationConfigIfNeeded(SessionData sessionData)
        {
            if (!sessionData.IsFeatureSupported(ServerFeature.PresentationConfig))
            {
                ResourceProvider.VB6WritePresentationConfig(sessionData, sessionData.ConfigClient.PresentationConfig);

                if (sessionData.Screens.Count > 0)
                {
                    ScreenStructure screen = sessionData.Screens.Last();
                    if (screen is ScreenStructureMenu)
                    {
                        var menuScreen = screen as ScreenStructureMenu;
                        ResourceProvider.VB6WriteMenuMaskPresentationConfig(sessionData, menuScreen.MaskPresentationConfig);
                    }
                    else
                    {
                        ResourceProvider.VB6WriteMaskPresentationConfig(sessionData, screen.MaskPresentationConfig);
                    }
                }
            }
        }

        /// <summary>
        /// Applies policy to a screen once, guarded by PolicyApplied. Lines attached to the screen
        /// itself are all applied. Otherwise the session policy is read once and cached in
        /// SessionData.Policy. Only the block that follows the 'W' header naming this screen's
        /// program and mask is applied. A failing line is logged and skipped, so the remaining
        /// lines still apply.
        /// </summary>
        private void CheckAndApplyPolicy(SessionData sessionData, ScreenStructure screenStructure)
        {
            int i;
            string rec;
            // Wenn auf dem Bildschirm eine Policy definiert ist, dann wird dieses in den Bildschirmvariablen gespeichert.
            if (screenStructure.Policy.Count > 0)
            {
                if (!screenStructure.PolicyApplied)
                {
                    // The flag is set before the lines run, so an exception in one line cannot
                    // cause the whole policy to be applied again on a later call.
                    screenStructure.PolicyApplied = true;
                    screenStructure.HasPolicy = true;
                    for (i = 0; i < screenStructure.Policy.Count; i++)
                    {
                        try
                        {
                            // Every line is padded to 128 characters, so the fixed-offset
                            // Substring calls in ApplyPolicyLine stay in range for short lines.
                            rec = screenStructure.Policy[i].PadRight(128);
                            this.ApplyPolicyLine(screenStructure, rec);
                        }
                        catch (Exception ex)
                        {
                            logger.DebugFormatException(ex, "Fehler in Policyzeile '{0}'", screenStructure.Policy[i]);
                        }
                    }
                }
            }
            else
            {
                if (sessionData.Policy == null)
                {
                    sessionData.Policy = ResourceProvider.ReadPolicy(sessionData).ToList();
                }

                if (!screenStructure.PolicyApplied)
                {
                    screenStructure.PolicyApplied = true;
                    screenStructure.HasPolicy = false;
                    for (i = 0; i < sessionData.Policy.Count; i++)
                    {
                        rec = sessionData.Policy[i].PadRight(128);
                        try
                        {
                            // A 'W' header holds the program name in columns 2–11 and the mask
                            // name in 13–22, both 0-based and trimmed. A matching header turns
                            // application on for the lines that follow. The next header after a
                            // match ends the block and the loop.
                            if (rec[0] == 'W')
                            {
                                // Das ist nur die erste Suchebene, nur die ist PGMNAME und MSKNAME belegt, sonst ist es ignoriert
                                // Wenn wir die Maske gefunden haben, dann alle nachfolgenden Sätze suchen
                                if (rec.Substring(2, 10).Trim() == screenStructure.ProgramName && rec.Substring(13, 10).Trim() == screenStructure.MaskName)
                                {
                                    screenStructure.HasPolicy = true;
                                }
                                else if (screenStructure.HasPolicy)
                                {
                                    // Die Policy für diese Maske ist zu Ende
                                    break;
                                }
                            }
                            else if (screenStructure.HasPolicy)
                            {
                                this.ApplyPolicyLine(screenStructure, rec);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.DebugFormatException(ex, "Fehler in Policy, Zeile {0}", i + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies one padded, fixed-column policy line to the screen, with the kind given by its
        /// first character. Field names sit in columns 2–11 and must match a field name exactly.
        /// Unknown kinds, and 'W', 'K', 'S' and 'D', change nothing; 'K' and 'S' are only logged.
        /// </summary>
        private void ApplyPolicyLine(ScreenStructure screenStructure, string rec)
        {
            ScreenField input = null;
            ScreenContainer container = null;

            switch (rec[0])
            {
                case 'W':
                    // das ist die Zeile mit dem PGMNAME und dem MSKNAME. Sie ist nur zu Beginn der linearen Suche belegt
                    break;

                case 'I': // Infobox
                    input = screenStructure.Elements.FindScreenField(x => x.Name == rec.Substring(2, 10).Trim());
                    if (input != null)
                    {
                        // The text from column 13 onward becomes the field's info box, with each
                        // "<BR>" turned into a line break.
                        input.InfoBox = rec.Substring(13).Trim().Replace("<BR>", Environment.NewLine);
                    }
                    else
                    {
                        logger.DebugFormat("Das in Policy definierte Feld wurde nicht gefunden. {0}", rec);
                    }
                    break;

                case 'K': // Kalenderfelder
                    // Wird nicht unterstützt
                    logger.DebugFormat("Die Policy für Kalenderdefinitionen wird nicht unterstützt. {0}", rec);
                    break;

                // Up to three optional six-digit hex colors, at columns 13, 20 and 27, set the
                // field, text and title colors. Blank slots keep the current color, and an invalid
                // value throws into the caller's catch.
                case 'C': // Farbkonfigurationen
                    input = screenStructure.Elements.FindScreenField(x => x.Name == rec.Substring(2, 10).Trim());
                    if (input != null)
                    {
                        // Eingabebereiche
                        if (rec.Substring(13, 6).Trim() != "")
                        {
                            input.ColorField = ColorTranslator.FromHtml("#" + rec.Substring(13, 6));
                        }
                        // Eingabetexte
                        if (rec.Substring(20, 6).Trim() != "")
                        {
                            input.ColorText = ColorTranslator.FromHtml("#" + rec.Substring(20, 6));
                        }

                        // Beschreibung eines Eingabebereichs
                        if (rec.Substring(27, 6).Trim() != "")
                        {
                            input.ColorTitle = ColorTranslator.FromHtml("#" + rec.Substring(27, 6));
                        }
                    }
                    else
                    {
                        logger.DebugFormat("Das in Policy definierte Feld wurde nicht gefunden. {0}", rec);
                    }
                    break;

                case 'P': // Felder, Alternative Farbkonfigurationen, Modify und Visit-Flags Datentypen muss immer übereinstimmen
                    // Layout: flag in columns 13–14, description 16–45, default 47–66, low limit
                    // 68–87, high limit 89–108. Blank parts are skipped. An unknown flag only sets
                    // HasPolicy and still applies the other parts.
                    input = screenStructure.Elements.FindScreenField(x => x.Name == rec.Substring(2, 10).Trim());
                    if (input != null)
                    {
                        input.HasPolicy = true;
                        switch (rec.Substring(13, 2))
                        {
                            case "MM":
                                input.MustModify = true;
                                break;

                            case "MV":
                                input.MustVisit = true;
                                break;

                            case "NB":
                                input.MustNotBlank = true;
                                break;

                            case "BL":
                                input.MustBlank = true;
                                break;

                            case "ST":
                                input.SelectText = true;
                                break;

                            case "PR":
                                input.DisplayMode = FieldDisplayMode.View;
                                break;

                            case "HI":
                                // "HI" and "IV" both switch the field to view mode, and set Hidden
                                // or Invisible respectively.
                                input.DisplayMode = FieldDisplayMode.View;
                                input.Hidden = true;
                                break;

                            case "IV":
                                input.DisplayMode = FieldDisplayMode.View;
                                input.Invisible = true;
                                break;

                            case "CP":
                                // Da der Fokus ohne Policy weiterspringt, muss der Fokus auf dem richtigen Feld gesetzt werden.
                                if (input.DisplayMode == FieldDisplayMode.Edit)
                                {
                                    screenStructure.PolicyFocus = input;
                                }
                                break;
                        }

                        // Beschreibung des Eingabebereichs
                        if (rec.Substring(16, 30).Trim() != "")
                        {
                            input.Description = rec.Substring(16, 30).Trim();
                        }

                        if (rec.Substring(47, 20).Trim() != "")
                        {
                            // The default is written only into an empty field, so data already
                            // delivered by the server is kept.
                            if (input.IsEmpty())
                            {
                                input.Data = rec.Substring(47, 20).Trim();
                            }
                        }
                        if (rec.Substring(68, 20).Trim() != "")
                        {
                            // The range limits are parsed with Convert.ToDecimal, which uses the
                            // current culture, so the decimal separator in the policy must match
                            // it.
                            input.RangeLow = Convert.ToDecimal(rec.Substring(68, 20));
                        }
                        if (rec.Substring(89, 20).Trim() != "")
                        {
                            input.RangeHigh = Convert.ToDecimal(rec.Substring(89, 20));
                        }
                    }
                    else
                    {
                        logger.DebugFormat("Das in Policy definierte Feld wurde nicht gefunden: {0}", rec);
                    }
                    break;

                case 'B': // Spaltenfarben
                    container = screenStructure.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;
                    // A 'B' line holds a 1-based column number in columns 2–7 and a color in 9–14.
                    // The number is parsed even when the screen has no container, so a bad number
                    // throws first.
                    int columnNo = Convert.ToInt32(rec.Substring(2, 6), NumberFormatInfo.InvariantInfo);
                    if (container != null)
                    {
                        if (container.Columns.Count >= columnNo)
                        {
                            string color = rec.Substring(9, 6).Trim();
                            // A single-letter code selects one of five preset colors, and any
                            // other single letter is ignored. A longer value is read as hex.
                            if (color.Length == 1)
                            {
                                switch (color)
                                {
                                    case "R":
                                        container.Columns[columnNo - 1].AlternativeColor = Color.FromArgb(0xFF, 0xE0, 0xE0);
                                        break;

                                    case "G":
                                        container.Columns[columnNo - 1].AlternativeColor = Color.FromArgb(0xE0, 0xFF, 0xE0);
                                        break;

                                    case "B":
                                        container.Columns[columnNo - 1].AlternativeColor = Color.FromArgb(0xE0, 0xE0, 0xFF);
                                        break;

                                    case "Y":
                                        container.Columns[columnNo - 1].AlternativeColor = Color.FromArgb(0xFF, 0xFF, 0xD0);
                                        break;

                                    case "A":
                                        container.Columns[columnNo - 1].AlternativeColor = Color.FromArgb(0xF0, 0xF0, 0xF0);
                                        break;
                                }
                            }
                            else
                            {
                                container.Columns[columnNo - 1].AlternativeColor = ColorTranslator.FromHtml("#" + color);
                            }
                        }
                        else
                        {
                            logger.DebugFormat("Die in Policy definierte Spalte {0} wurde nicht gefunden. {1}", columnNo, rec);
                        }
                    }
                    else
                    {
                        logger.DebugFormat("Diese Bildschirm enthält keinen Container. {0}", rec);
                    }
                    break;

                case 'E': // Externe Applikation
                    // An 'E' line adds an external-application function: its text is in columns
                    // 2–31 and its command line starts at column 33.
                    var externApp = new ScreenFunctionExternalApp();
                    externApp.Text = rec.Substring(2, 30).Trim();
                    externApp.CommandLine = rec.Substring(33).Trim();
                    // Example: "%mnemonic=S-F5%" sets Shift, gives shortcut "F5" and is then
                    // removed from the command line.
                    if (externApp.CommandLine.Contains("%mnemonic="))
                    {
                        int startMnemonic = externApp.CommandLine.IndexOf("%mnemonic=");
                        int endMnemonic = externApp.CommandLine.IndexOf("%", startMnemonic + 1);
                        string mnemonic = externApp.CommandLine.Substring(startMnemonic, endMnemonic - startMnemonic);
                        int index = mnemonic.IndexOf("=");
                        string shortcut = mnemonic.Substring(index + 1);
                        if (shortcut.StartsWith("S-"))
                        {
                            externApp.Shift = true;
                            shortcut = shortcut.Substring(2);
                        }
                        externApp.Shortcut = shortcut;
                        externApp.CommandLine = externApp.CommandLine.Replace(mnemonic + "%", "");
                    }
                    // "%top%" is removed and places the function on the screen itself. Without it
                    // the function becomes a popup in the first container, or is dropped with a
                    // log entry when the screen has none.
                    if (externApp.CommandLine.Contains("%top%"))
                    {
                        externApp.CommandLine = externApp.CommandLine.Replace("%top%", "");
                        screenStructure.Elements.Add(externApp);
                    }
                    else
                    {
                        container = screenStructure.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;
                        if (container != null)
                        {
                            externApp.IsPopup = true;
                            container.Elements.Add(externApp);
                        }
                        else
                        {
                            logger.DebugFormat("Diese Bildschirm enthält keinen Container. {0}", rec);
                        }
                    }
                    break;

                case 'S': // Spaltenumsortierung
                    logger.DebugFormat("Die Policy für Spaltenumsortierungen wird nicht mehr unterstützt. {0}", rec);
                    break;

                case 'D': // Funktionsinformationsdefinition
                    break;
            }
        }
    }
}
