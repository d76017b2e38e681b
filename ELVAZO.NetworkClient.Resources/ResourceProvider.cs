/*
 * Implements the client's local resource layer: it turns the start command line into SessionData,
 * loads and saves login and VB6-sourced presentation settings, downloads and parses the server
 * menu file, launches shell commands, and keeps a per-session file cache under
 * %TEMP%\ELVAZO\<server>_<library>_<user>. Web resources go through LoadWebResource. It sends
 * If-Modified-Since using the cache file's creation time and, on success, writes the body back
 * with the server's Last-Modified as that creation time, so the cache and the HTTP check stay
 * paired. Asynchronous loads share one queue and a lazily started background thread, both guarded
 * by a lock on the queue. Cache file names pass through GetTempFilePath and GetPathInDirectory,
 * which reject names that resolve outside the session directory.
 */
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Resources.LegacyResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using vbAccelerator.Components.Shell;

namespace ELVAZO.NetworkClient.Resources
{
  /// <summary>
  /// The only instance state is the async loader queue and thread; every session path is derived
  /// from the SessionData passed in, so one instance can serve calls for several sessions.
  /// </summary>
  public class ResourceProvider : INetworkClientResourceProvider
  {
    /// <summary>
    /// Folder under %TEMP% that holds one cache subfolder per server, library and user combination.
    /// </summary>
    private const string C_PATH_DIASTEMPDIR = "ELVAZO";
    /// <summary>
    /// Folder under %APPDATA% where the login information XML is stored; GetAppDir creates it on
    /// demand.
    /// </summary>
    private const string C_PATH_DIASAPPDIR = "ELVAZO Network Client .NET";
    private const string C_FILE_LOGININFO = "logininfo.xml";
    /// <summary>
    /// Mask file in the session temp dir holding one boolean per byte value, 256 entries when read
    /// back.
    /// </summary>
    private const string C_FILE_VALIDCHAR = "ValidCharMask.dat";
    /// <summary>
    /// Policy file in the session temp dir, stored as one policy entry per line.
    /// </summary>
    private const string C_FILE_POLICY = "policy.dat";

    /// <summary>
    /// The logger is keyed to the declaring type, resolved once through reflection when the class
    /// is initialized.
    /// </summary>
    private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Static readonly paths are computed once at type initialization, so changes to TEMP or
    /// APPDATA later in the process are not picked up.
    /// </summary>
    private static readonly string PATH_DIASTEMPDIR = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), C_PATH_DIASTEMPDIR);
    private static readonly string PATH_DIASAPPDIR = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%APPDATA%"), C_PATH_DIASAPPDIR);
    /// <summary>
    /// Ends with a backslash, so a command such as "%INSTPATH%tool.exe" expands to "&lt;assembly
    /// dir&gt;\tool.exe" without needing its own separator.
    /// </summary>
    private static readonly string PATH_DIASINSTDIR = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";


    public void SetupManager()
    {
      logger.Debug("Der Manager wird registriert...");
      Manager.RegisterServer();
    }

    public void DestroyManager()
    {
      logger.Debug("Der Manager wird zerstört...");
      Manager.UnregisterServer();
    }

    /// <summary>
    /// Anmeldung der Instanz am Manager
    /// </summary>
    /// <param name="sessionData"></param>
    /// <returns></returns>
    public bool RegisterInstance(SessionData sessionData, bool hidden)
    {

      // Liefert die Basis-Sessiondaten.
      SessionInfo info = sessionData.GenerateSessionInfo();
      // The hidden flag is stored on the SessionInfo that is sent to the manager, together with
      // the session data.
      info.Hidden = hidden;

      // Den aktuellen Prozess holen.
      Process process = Process.GetCurrentProcess();
      // This process id is the value ExecuteCommand later appends as /AUTOLOGIN=<pid>, which
      // ParseCommandLine in a child process resolves through Client.GetInstanceByPid.
      info.ProcessId = process.Id;

      // Die Instanz am Manager anmelden.
      return Client.RegisterInstance(info);
    }


    /// <summary>
    /// Kommandozeile parsen
    /// </summary>
    /// <param name="commandLine"></param>
    /// <returns></returns>
    public SessionData ParseCommandLine(string commandLine)
    {
      // Any exception in here, including unreadable program files and failed number conversions,
      // becomes a ParseCommandLineException quoting commandLine, which by then may already be the
      // first line read from a program file.
      try
      {
        // Markers are tested with IndexOf(...) > 0, so a marker counts only when something
        // precedes it; the comparisons are case-sensitive except for the .diaspgm test.
        SessionData sessionData = new SessionData();

        //
        // LOGIN ALLWAYS
        //

        // Werden die Logindaten nur gesucht, wird der Login erzwungen.
        if (commandLine.IndexOf("/LOGIN") > 0)
        {
          // Die Code für eine erzwungene Authentifizierung wird gesetzt
          sessionData.LoginAlwaysPrompt = true;
        }


        //
        // OLD PARAMETER
        //

        // Das alte VB Abfrageformat prüfen.
        int iStart, iStart2, iEnd, iEnd2;
        // Holds the server name taken from the /P= value; it is resolved to a configuration only
        // when all three parts were found.
        string servername;

        // Parameter /p prüfen.
        if (commandLine.IndexOf("/P=") > 0)
        {
          // Example: "x /P=USER-PASS-SERVER" gives iStart 2, iStart2 9 and iEnd 14, with the user
          // taken from the text between "=" and the first dash and the password from between the
          // two dashes.
          iStart = commandLine.IndexOf("/P=");
          iStart2 = commandLine.IndexOf("-", iStart + 1);
          iEnd = commandLine.IndexOf("-", iStart2 + 1);
          // One past the string length, so the server name runs from after the second dash to the
          // end of the line, including any text that follows it.
          iEnd2 = commandLine.Length + 1;
          if (iEnd2 == -1)
          {
            iEnd2 = commandLine.Length + 1;
          }

          // Bei /p ist auf jeden Fall die Konfiguration vollst&auml;ndig.
          if ((iStart > 0) && (iStart2 > iStart) && (iEnd > iStart2))
          {
            // For the example, Substring(5, 4) yields "USER", Substring(10, 4) yields "PASS" and
            // Substring(15, 22 - 14 - 2 = 6) yields "SERVER".
            sessionData.LoginUserId = commandLine.Substring(iStart + 3, iStart2 - iStart - 3);
            sessionData.LoginPassword = commandLine.Substring(iStart2 + 1, iEnd - iStart2 - 1);
            servername = commandLine.Substring(iEnd + 1, iEnd2 - iEnd - 2);
            // The server name is turned into a full client configuration from the VB6 settings; a
            // lookup failure ends in the catch below.
            sessionData.ConfigClient = VB6Environement.ReadConfiguration(servername);
          }
        }

        // Parameter /autologin=nnnnn prüfen
        if (commandLine.IndexOf("/AUTOLOGIN=") > 0)
        {
          iStart = commandLine.IndexOf("/AUTOLOGIN=");
          // Everything after "/AUTOLOGIN=" (11 characters) is converted, so any further parameter
          // after the pid makes the conversion throw and the parse fail.
          int pid = Convert.ToInt32(commandLine.Substring(iStart + 11));
          // Looks up the instance registered by RegisterInstance in the launching process and
          // copies its connection and credentials, so the child starts without a login prompt.
          SessionInfo instance = Client.GetInstanceByPid(pid);
          if (instance != null)
          {
            sessionData.ConfigClient = instance.ConfigClient;
            sessionData.LoginUserId = instance.LoginUserId;
            sessionData.LoginPassword = instance.LoginPassword;
            sessionData.ServerFeatures = instance.ServerFeatures;
            // Marks the session as a follow-up login rather than the first sign-on.
            sessionData.LoginFirstSignon = false;
          }
          else
          {
            // An unknown pid is not an error; the session data keeps its defaults and the login
            // screen is shown.
            logger.DebugFormat("Die angegebene Sitzungsnummer wurde nicht gefunden, Der Anmeldebildschirm wird angezeigt. {0}", pid);
          }
        }


        //
        // NEW PARAMETER
        //

        // ELVAZO400 Datei gegeben?
        if (commandLine.IndexOf(".elvazo400") > 0)
        {
          // ".elvazo400" is 10 characters, so the substring ends right after the extension; quotes
          // are removed, e.g. "\"C:\Data\Order.elvazo400\"" becomes C:\Data\Order.elvazo400.
          string sElvazoFile = commandLine.Substring(0, commandLine.IndexOf(".elvazo400") + 10).Trim().Replace("\"", "");
          logger.DebugFormat(".elvazo400 Datei gefunden: {0}", sElvazoFile);
          string[] lines = System.IO.File.ReadAllLines(sElvazoFile);
          logger.DebugFormat(".elvazo400 Program: {0}", lines[0]);
          // Only the file's first line is used; it replaces commandLine and goes through the
          // program check below, so it must follow the same PROGRAM-FLR format.
          commandLine = lines[0];
        }

        // DIASPGM Datei gegeben?
        else if (commandLine.ToLowerInvariant().IndexOf(".diaspgm") > 0)
        {
          // Matched on a lowercased copy so any case is accepted; ".diaspgm" is 8 characters.
          // CreateShellLinkFromMenufileItemInTemp writes files of this kind.
          string sElvazoFile = commandLine.Substring(0, commandLine.ToLowerInvariant().IndexOf(".diaspgm") + 8).Trim().Replace("\"", "");
          logger.DebugFormat(".elvazoPgm Datei gefunden: {0}", sElvazoFile);
          string[] lines = System.IO.File.ReadAllLines(sElvazoFile);
          logger.DebugFormat(".elvazoPgm Program: {0}", lines[0]);
          commandLine = lines[0];
        }

        // NCM Datei gegeben?
        else if (commandLine.IndexOf(".ncm") > 0)
        {
          // ".ncm" is 4 characters, so the path ends right after the extension.
          string sNcmFile = commandLine.Substring(0, commandLine.IndexOf(".ncm") + 4).Trim().Replace("\"", "");
          MaskFile ncm = MaskFileProvider.ReadNcm(sNcmFile);
          if (ncm == null)
          {
            throw new Exception(string.Format("Die angegebene Bildschirmmaskendatei kann nicht eingelesen werden. {0}", sNcmFile));
          }
          sessionData.LoginNcm = ncm;
          // Feeds the program check below: a ten-character ProgramName such as "ABCDEFGHIJ"
          // becomes "ABCDEFGHIJ-300", giving LoginFkt 3, LoginLsf 0 and LoginRes 0.
          commandLine = ncm.ProgramName + "-300";
        }

        // Wurde ein pr&uuml;fankommando &uuml;bergeben?
        if (commandLine.Length > 10 && commandLine.Substring(10, 1) == "-")
        {
          // The program name is always the first ten characters; e.g. "ABCDEFGHIJ-300" gives
          // program "ABCDEFGHIJ".
          sessionData.LoginProgram = commandLine.Substring(0, 10);
          if (commandLine.Length >= 14)
          {
            // Positions 11 to 13 each hold one character; they are read only when the line has at
            // least 14 characters.
            sessionData.LoginFkt = commandLine.Substring(11, 1);
            sessionData.LoginLsf = commandLine.Substring(12, 1);
            sessionData.LoginRes = commandLine.Substring(13, 1);
          }

          // Wurde ein Indexparameter übergeben?
          if (commandLine.Length > 15 && commandLine.Substring(14, 1) == "-")
          {
            // Pads with 28 spaces and takes 28 characters from position 15, so LoginIdx is always
            // 28 characters long; e.g. "ABCDEFGHIJ-300-K1" gives "K1" followed by 26 spaces.
            sessionData.LoginIdx = (commandLine + new string(' ', 10 + (18 * 1))).Substring(15, 10 + (18 * 1));
            logger.DebugFormat("Index gefunden: {0}", sessionData.LoginIdx);
          }

        }
        else
        {
          logger.Debug("Es wurde kein Programm angegeben, das Menuprogram PGZAGNMENU wird eingesetzt...");

          // Without a recognizable program the menu program is started, and the login prompt is
          // forced as well.
          sessionData.LoginProgram = "PGZAGNMENU";
          sessionData.LoginFkt = "3";
          sessionData.LoginLsf = "0";
          sessionData.LoginRes = "0";
          sessionData.LoginAlwaysPrompt = true;
        }

        return sessionData;

      }
      catch (Exception ex)
      {
        // The original exception is kept as the inner exception for diagnosis.
        throw new ParseCommandLineException("Das Programm wurde aus einer ungültigen Umgebung gestartet." + Environment.NewLine +
            "Die angegebene Befehlszeile lautet: " + Environment.NewLine + commandLine, ex);
      }
    }


    /// <summary>
    /// Logindaten zusammensuchen
    /// </summary>
    /// <returns></returns>
    public LoginInformation AssembleLoginInformation()
    {
      logger.Debug("Die Logindaten werden zusammen gesucht...");

      // Stays the default empty object when the XML file is absent or cannot be read.
      LoginInformation loginInfo = new LoginInformation();

      string sAppDir = GetAppDir();
      string sLoginInfoFile = System.IO.Path.Combine(sAppDir, C_FILE_LOGININFO);

      // Die gespeicherten Logindaten laden.
      try
      {
        logger.DebugFormat("Die Datei {0} wird geladen...", sLoginInfoFile);
        // A missing file is not an error; the new default LoginInformation is used.
        if (System.IO.File.Exists(sLoginInfoFile))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(LoginInformation));
          using (System.IO.TextReader reader = new System.IO.StreamReader(sLoginInfoFile))
          {
            // Deserialization errors are only logged, so a corrupt file silently falls back to the
            // default object.
            loginInfo = serializer.Deserialize(reader) as LoginInformation;
          }
        }
      }
      catch (Exception exc)
      {
        logger.DebugException(exc, "Fehler beim laden von " + sLoginInfoFile);
      }

      // Die Konfigurationen holen.  
      try
      {
        logger.Debug("Die VB6 Konfigurationen werden geladen...");
        // VB6 configurations are merged in only when no saved entry matches on ServerAddress,
        // Library and Port together; e.g. a VB6 entry for srv/LIB/8470 is skipped if the XML
        // already holds srv/LIB/8470. Any failure here is ignored.
        ConfigClient[] configs = VB6Environement.ReadConfigurationList();
        for (int i = 0; i < configs.Length; i++)
        {
          if (!loginInfo.Configurations.Any(x => x.ServerAddress == configs[i].ServerAddress && x.Library == configs[i].Library && x.Port == configs[i].Port))
          {
            loginInfo.Configurations.Add(configs[i]);
          }
        }


      }
      catch
      {
        // NOTHING
      }

      // Die aktiven Sessions holen.
      logger.Debug("Die aktiven Sessions werden abgefragt...");
      // Outside any try block, so a failure querying active sessions propagates to the caller.
      loginInfo.ActiveSessions.AddRange(Client.GetActiveSessions());

      return loginInfo;
    }

    /// <summary>
    /// Die Logindaten in den Benutzerdaten sichern.
    /// </summary>
    /// <param name="loginInformation"></param>
    public void SaveLoginInformation(LoginInformation loginInformation)
    {
      string sAppDir = GetAppDir();
      // Same path AssembleLoginInformation reads, so the saved XML is picked up at the next start.
      string sLoginInfoFile = System.IO.Path.Combine(sAppDir, C_FILE_LOGININFO);

      // Save login informations.
      try
      {
        XmlSerializer serializer = new XmlSerializer(typeof(LoginInformation));
        // StreamWriter overwrites any existing file; write errors are only logged and the caller
        // is not told.
        using (System.IO.TextWriter writer = new System.IO.StreamWriter(sLoginInfoFile))
        {
          serializer.Serialize(writer, loginInformation);
        }
      }
      catch (Exception exc)
      {
        logger.DebugException(exc, "Fehler beim speichern von " + sLoginInfoFile);
      }

    }


    /// <summary>
    /// Menudatei vom Server holen und laden.
    /// </summary>
    /// <returns></returns>
    public Menufile GetMenuFile(SessionData sessionData)
    {
      logger.Debug("Menudateiversion ermitteln...");

      Stream streamMenufile = null;

      // Menufile-Desc laden.
      AsyncResource<byte[]> resMenufile = new AsyncResource<byte[]>();
      // Name is used as the cache file name when LoadWebResource saves the downloaded data.
      resMenufile.Name = "menufile.dat";
      resMenufile.TempDir = GetSessionTempDir(sessionData);
      resMenufile.Source = "http://" + sessionData.ConfigClient.ServerAddress + "/menufile";
      if (sessionData.SessionVersionElvazo >= 4.1m) // MIN-VERSION ELVAZO 4.10
      {
        resMenufile.Source += string.Format("?lib={0}&usr={1}", sessionData.SessionLibrary, sessionData.LoginUserId);
      }
      
      logger.Client("Die Menudatei ist nicht mehr aktuell und wird geladen...");
      // LoadWebResource records failures on the resource instead of throwing, hence the explicit
      // Exception check that turns them into an exception here.
      LoadWebResourceSync(sessionData, resMenufile);
      if (resMenufile.Exception != null)
      {
        throw new Exception(string.Format("Die Menudatei {0} konnte nicht geladen werden.", resMenufile.Source), resMenufile.Exception);
      }
      streamMenufile = new MemoryStream(resMenufile.Data);

      // Die Menudatei parsen.
      logger.Debug("Die Menudatei wird geparst...");
      streamMenufile.Position = 0;
      // Menu text is decoded with Encoding.Default, the system default encoding, not an explicit
      // UTF-8.
      using (StreamReader reader = new StreamReader(streamMenufile, Encoding.Default))
      {

        Menufile menufile = new Menufile();

        // The root node gets a fixed header icon, loaded asynchronously like every other menu
        // icon.
        LoadMenuResource(sessionData, menufile, "ELVAZO-iS.ico", false);

        // Das erste Element ist die Basis.
        MenufileGroup currentMnu = menufile;
        MenufileGroup currentSub = menufile;
        MenufileGroup lastItemLnkParent = menufile;

        // Versionszeile einlesen
        string versionLine = reader.ReadLine();
        // The first line must be the version line; every following line is a menu record.
        menufile.Version = MenufileVersion.Parse(versionLine);

        while (!reader.EndOfStream)
        {
          string line = reader.ReadLine();
          // Records are semicolon-separated; lines with no ';' and unknown record types are
          // skipped.
          string[] parts = line.Split(';');

          if (parts.Length > 1)
          {
            switch (parts[0])
            {
              // MNU starts a new top-level group and resets every cursor, so following SUB, DIV
              // and ITM lines nest under it.
              case "MNU":
                MenufileGroup mnu = parseMenuFileGroup(parts);
                menufile.Entries.Add(mnu);

                // Das neue Element ist die Basis.
                currentMnu = mnu;
                currentSub = mnu;
                lastItemLnkParent = mnu;
                break;

              // SUB attaches to the current MNU and becomes the target for DIV and ITM lines.
              case "SUB":
                MenufileGroup sub = parseMenuFileGroup(parts);
                currentMnu.Entries.Add(sub);

                // Das neue Element ist die Basis.
                currentSub = sub;
                lastItemLnkParent = sub;
                break;

              // DIV attaches to the current SUB and receives following items; a later SUB still
              // goes under the current MNU.
              case "DIV":
                MenufileGroup div = parseMenuFileGroup(parts);
                currentSub.Entries.Add(div);
                lastItemLnkParent = div;
                break;

              // Expected form is ITM;description;icon number;program;mode with an optional sixth
              // field; the item attaches to the most recent MNU, SUB or DIV.
              case "ITM":
                if (parts.Length > 2)
                {
                  MenufileItem mfi = new MenufileItem();
                  mfi.Beschreibung = parts[1];
                  // The icon number is parsed with invariant culture so the result does not depend
                  // on the user's locale.
                  mfi.IconNummer = Convert.ToInt32(parts[2], NumberFormatInfo.InvariantInfo);
                  mfi.Program = parts[3];
                  mfi.ProgramMode = parts[4];

                  // Icon
                  LoadMenuResource(sessionData, mfi, mfi.Program + ".ico", false);

                  if (parts.Length > 5)
                  {
                    mfi.Ubidx = parts[5];
                  }

                  // Example: MNU;A, SUB;B, ITM;x;1;P;M puts item x into B; after a DIV;C line, the
                  // next ITM goes into C.
                  lastItemLnkParent.Entries.Add(mfi);
                }
                break;
            }
          }
        }

        // Runs before the recent and favorites groups are inserted, so those two groups stay in
        // the menu even when empty.
        CleanUpEmptyMenuEntries(menufile);

        // Zuletzt verwendet
        if (!sessionData.IsFeatureSupported(ServerFeature.MenufileRecentAndFavorites))
        {
          // Zuletzt verwendet manuell einfügen.
          sessionData.ConfigClient.PresentationConfig.MenuRecents = VB6Environement.ReadMenuRecentItems(menufile);
        }
        // When the server lacks the recent/favorites feature, the recents were just read from VB6;
        // otherwise the list already in the presentation config is used.
        MenufileGroupRecent recent = new MenufileGroupRecent();
        foreach (MenufileItem mfi in sessionData.ConfigClient.PresentationConfig.MenuRecents)
        {
          // Icon
          LoadMenuResource(sessionData, mfi, mfi.Program + ".ico", false);
          recent.Entries.Add(mfi);
        }
        // Inserted at index 0; favorites are inserted afterwards, also at 0, so from 4.1 on the
        // order is favorites, recents, then the server menus.
        menufile.Entries.Insert(0, recent);

        // Favoriten
        if (sessionData.SessionVersionElvazo >= 4.1m) // MIN-VERSION ELVAZO 4.10
        {
          MenufileGroupFavoriten favoriten = new MenufileGroupFavoriten();
          foreach (MenufileItem mfi in sessionData.ConfigClient.PresentationConfig.MenuFavorites)
          {
            // Icon
            LoadMenuResource(sessionData, mfi, mfi.Program + ".ico", false);
            favoriten.Entries.Add(mfi);
          }
          menufile.Entries.Insert(0, favoriten);
        }
        return menufile;
      }
    }

    /// <summary>
    /// Hilfsmethode zum Parsen einer Menüdatei GRUPPE (MNU/SUB/DIV)
    /// </summary>
    /// <param name="parts"></param>
    /// <returns></returns>
    private static MenufileGroup parseMenuFileGroup(string[] parts)
    {
      MenufileGroup mfg = new MenufileGroup();
      mfg.Beschreibung = parts[1];

      // Icon
      if (parts.Length > 2)
      {
        // The icon number is optional for groups; a line with only a description keeps the default
        // IconNummer.
        mfg.IconNummer = Convert.ToInt32(parts[2], NumberFormatInfo.InvariantInfo);
      }

      return mfg;
    }

    /// <summary>
    /// Hilfsmethode zum entfernen von leeren Gruppeneinträgen 
    /// </summary>
    /// <param name="menuFileGroup"></param>
    /// <returns></returns>
    private static void CleanUpEmptyMenuEntries(MenufileGroup menuFileGroup)
    {
      // Children are cleaned first, so a group that only held empty groups becomes empty itself
      // and is removed by its parent; e.g. an MNU holding just an empty DIV disappears. The group
      // passed in is never removed.
      foreach (var entry in menuFileGroup.Entries)
      {
        var entryGroup = entry as MenufileGroup;
        if (entryGroup != null)
        {
          CleanUpEmptyMenuEntries(entryGroup);
        }
      }

      menuFileGroup.Entries.RemoveAll(x => x is MenufileGroup && x.Entries.Count == 0);
    }

        /// <summary>
        /// Hilfsmethode zum einlesen eines Icons für einen MenufileEntry
        /// </summary>
        /// <param name="sessionData"></param>
        /// <param name="mfi"></param>
        /// <param name="iconName"></param>
        /// <param name="fromCache"></param>
        private void LoadMenuResource(SessionData sessionData, MenufileEntry mfi, string iconName, bool fromCache)
    {
      // Every call replaces the entry's icon with a new resource, so a later call discards the
      // earlier load result.
      mfi.Icon = new AsyncResource<IconSet>();

      // Wenn es direkt aus dem Cache geladen werden soll, wird das Datum nicht vorab geprüft
      if (fromCache)
      {
        // Cache-only path; every call in this class passes false, so icons are always requested
        // from the web, conditionally, using the cached file's date.
        try
        {
          mfi.Icon.Name = iconName;
          mfi.Icon.FromCache = true;
          Stream stream = LoadStreamFromCache(sessionData, iconName);
          mfi.Icon.SetStream(stream);
        }
        catch (NotInCacheException)
        {
          // Aus dem Web laden
          LoadWebResourceAsync(sessionData, iconName, "http://" + sessionData.ConfigClient.ServerAddress + "/icons/" + iconName, mfi.Icon);
        }
      }
      else
      {
        // Aus dem Web laden
        LoadWebResourceAsync(sessionData, iconName, "http://" + sessionData.ConfigClient.ServerAddress + "/icons/" + iconName, mfi.Icon);
      }
    }


    /// <summary>
    /// Liest die Maskendarstellungskonfiguration von der VB6-Registry ein
    /// </summary>
    /// <param name="sessionData"></param>
    /// <returns></returns>
    public ConfigPresentation VB6ReadPresentationConfiguration(SessionData sessionData)
    {
      ConfigPresentation presentationConfig = null;
      if (!sessionData.IsFeatureSupported(ServerFeature.MenufileRecentAndFavorites))
      {
        try
        {
          // Only read when the server does not supply recents and favorites itself; otherwise null
          // is returned.
          presentationConfig = VB6Environement.ReadPresentationConfiguration(sessionData.ConfigClient.Name);
        }
        catch (Exception exc)
        {
          logger.DebugException(exc, "Keine oder ungültige Maskendarstellungskonfiguration für aktuelle Session");
          // A failed read yields an empty configuration rather than null.
          presentationConfig = new ConfigPresentation();
        }
      }
      return presentationConfig;
    }

    public void VB6WritePresentationConfig(SessionData sessionData, ConfigPresentation presentationConfig)
    {
      // Writes to the VB6 settings only when the configuration reports changes.
      if (presentationConfig.HasModified())
      {
        VB6Environement.WritePresentationConfig(sessionData, presentationConfig, sessionData.ConfigClient.Name);
      }
    }



    /// <summary>
    /// Liest die Anzeigeeinstellungen der Maske ein
    /// </summary>
    /// <param name="sessionData"></param>
    /// <returns></returns>
    public ConfigPresentationMask VB6ReadMaskPresentationConfig(SessionData sessionData)
    {
      ConfigPresentationMask maskPresentationConfig = null;
      if (!sessionData.IsFeatureSupported(ServerFeature.MenufileRecentAndFavorites))
      {
        try
        {
          // Unlike the presentation config, a failed read here leaves the result null.
          maskPresentationConfig = VB6Environement.ReadMaskPresentationConfig(sessionData);
        }
        catch (Exception exc)
        {
          logger.DebugException(exc, "Keine oder ungültige Maskendarstellungskonfiguration für aktuellen Bildschirm");
        }
      }

      return maskPresentationConfig;
    }

    public void VB6WriteMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask maskPresentationConfig)
    {
      if (maskPresentationConfig.HasModified())
      {
        VB6Environement.WriteMaskPresentationConfig(sessionData, maskPresentationConfig);
      }
    }


    public ConfigPresentationMask VB6ReadMenuMaskPresentationConfig(SessionData sessionData)
    {
      ConfigPresentationMask menuMaskPresentationConfig = null;
      if (!sessionData.IsFeatureSupported(ServerFeature.MenufileRecentAndFavorites))
      {
        try
        {
          // Same feature gate as the other VB6 reads; a failure is logged and null is returned.
          menuMaskPresentationConfig = VB6Environement.ReadMenuMaskPresentationConfig(sessionData);
        }
        catch (Exception exc)
        {
          logger.DebugException(exc, "Keine oder ungültige Menudarstellungskonfigurationen");
        }
      }

      return menuMaskPresentationConfig;
    }


    public void VB6WriteMenuMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask menuMaskPresentationConfig)
    {
      if (menuMaskPresentationConfig.HasModified())
      {
        VB6Environement.WriteMenuMaskPresentationConfig(sessionData, menuMaskPresentationConfig);
      }
      // Recent menu items are written on every call, whether or not the mask configuration
      // changed.
      VB6Environement.WriteMenuRecentItems(sessionData.ConfigClient.PresentationConfig.MenuRecents);
    }



    /// <summary>
    /// Ersetzt Variablen im String
    /// </summary>
    /// <param name="sourceString"></param>
    /// <returns></returns>
    public string ReplaceVariables(SessionData sessionData, string sourceString)
    {
      // Example: "%DIASTEMP%file.pdf" becomes "<temp>\ELVAZO\srv_LIB_USER\file.pdf"; building the
      // temp path also creates that directory if needed.
      return sourceString
        .Replace("%HOSTNAME%", sessionData.ConfigClient.ServerAddress)
        .Replace("%DIASTEMP%", GetSessionTempDir(sessionData) + "\\");
    }


    /// <summary>
    /// Executes the command with the appropriate shell function
    /// </summary>
    /// <param name="command"></param>
    public void ExecuteCommand(SessionData sessionData, string command)
    {
      // Stays true for every branch except SETTINGS, which opens a dialog instead of starting a
      // process.
      bool executeWithProcess = true;
      ProcessStartInfo processStartInfo = new ProcessStartInfo();
      processStartInfo.UseShellExecute = true;
      // Prefixes are compared in upper case, so "start " also matches; Substring(6) skips "START "
      // including its space.
      if (command.ToUpper().StartsWith("START "))
      {
        processStartInfo.Verb = "open";
        processStartInfo.FileName = command.Substring(6);
      }
      else if (command.ToUpper().StartsWith("PRINT "))
      {
        processStartInfo.Verb = "print";
        processStartInfo.FileName = command.Substring(6);
      }
      else if (command.ToUpper().StartsWith("SETTINGS "))
      {
        executeWithProcess = false;
        // Substring(9) skips "SETTINGS " and passes the rest as the path for the file properties
        // dialog.
        ShellExecute.ShowFilePropertyDlg(command.Substring(9));
      }
      else if (command.ToUpper().StartsWith("DIASPGM "))
      {
        processStartInfo.Verb = "open";
        // Relaunches this program with the given program parameters plus /AUTOLOGIN=<own pid>, so
        // the new instance copies this session's login through Client.GetInstanceByPid.
        processStartInfo.FileName = Assembly.GetEntryAssembly().CodeBase;
        processStartInfo.Arguments = command.Substring(8) + " /AUTOLOGIN=" + Process.GetCurrentProcess().Id;
      }
      else if (command.ToUpper().StartsWith("CONSOLE "))
      {
        // CONSOLE commands are refused with an exception rather than ignored.
        throw new NotSupportedException("CONSOLE wird nicht mehr unterstützt");
      }
      else
      {
        // The file name ends at the first space outside double quotes; e.g. "\"C:\My App\x.exe\"
        // /a" gives file name "\"C:\My App\x.exe\"" with its quotes kept and arguments "/a".
        string sFileName = "";
        string sArguments = "";

        bool inQuotes = false;
        for (int i = 0; i < command.Length; i++)
        {
          if (command[i] == '"')
          {
            inQuotes = !inQuotes;
          }
          else if (command[i] == ' ' && inQuotes == false)
          {
            sFileName = command.Substring(0, i);
            if (command.Length > i + 1)
            {
              sArguments = command.Substring(i + 1);
            }
            break;
          }
        }

        // Checked before the generic %INSTPATH% replacement below, which would otherwise turn the
        // placeholder into the assembly directory first.
        if (sFileName.Contains(@"%INSTPATH%OSP"))
        {
          // OSP Variable gegeben! Führt zu Problemen unter Win64, da der OSP in Program Files(x64) landen würde.
          // Pfad wird über VB6 Reg geholt
          string ospPath = VB6Environement.GetEnvironmentPath();
          if (!string.IsNullOrWhiteSpace(ospPath))
          {
            // "%INSTPATH%OSP" becomes "<VB6 environment path>\OSP".
            sFileName = sFileName.Replace(@"%INSTPATH%OSP", Path.Combine(ospPath, "OSP"));
          }
          else
          {
            // Without a VB6 environment path the OSP command cannot be resolved, so execution
            // stops with an exception.
            throw new Exception("Für diese OSP Funktion muss der VB6 Client installiert sein.");
          }
        }

        // Placeholders are replaced only in the file name, not in the arguments.
        sFileName = sFileName
          .Replace(@"%INSTPATH%", PATH_DIASINSTDIR)
          .Replace(@"%OFFICEPATH%", OfficeHelper.GetOfficePath());

        processStartInfo.FileName = sFileName;
        processStartInfo.Arguments = sArguments;
      }

      // Die Datei mit der &uuml;blichen Windowsfunktion aufrufen.
      if (executeWithProcess)
      {
        try
        {
          // With UseShellExecute the verb and file association decide how the target is opened.
          Process.Start(processStartInfo);
        }
        catch (Win32Exception ex)
        {
          // Datei kann nur als andere Person geöffnet werden
          if (ex.NativeErrorCode == 1155)
          {
            // Only when the native error code is 1155 and the verb was open or print is the start
            // retried with "openas"; any other Win32Exception ends the call without a retry or
            // rethrow.
            if (processStartInfo.Verb == "open" || processStartInfo.Verb == "print")
            {
              processStartInfo.Verb = "openas";
              Process.Start(processStartInfo);
            }
          }
        }
      }
    }


    /// <summary>
    /// Den Applicationpfad holen und als Stream zur&uuml;ckliefern.
    /// </summary>
    private static string GetAppDir()
    {
      // Path.Combine with a single argument returns it unchanged; the directory is created on
      // first use.
      string sAppDir = System.IO.Path.Combine(PATH_DIASAPPDIR);

      // Den ApplicationPfad anlegen.
      if (!System.IO.Directory.Exists(sAppDir))
      {
        System.IO.Directory.CreateDirectory(sAppDir);
      }

      return sAppDir;
    }

    /// <summary>
    /// Den tempor&auml;ren Pfad f&uuml;r die Serveradresse holen.
    /// </summary>
    /// <param name="sessionData"></param>
    /// <returns></returns>
    private static string GetSessionTempDir(SessionData sessionData)
    {
      // Session identity is server address, library and login user, so switching any of these uses
      // a separate cache.
      return GetSessionTempDir(sessionData.ConfigClient.ServerAddress, sessionData.ConfigClient.Library, sessionData.LoginUserId);
    }

    private static string GetSessionTempDir(string serverAdress, string library, string userid)
    {
      // Example: server "srv", library "LIB", user "USER" gives %TEMP%\ELVAZO\srv_LIB_USER.
      string sTempDir = System.IO.Path.Combine(PATH_DIASTEMPDIR, serverAdress + "_" + library + "_" + userid);

      // Den TempPfad anlegen, wenn dieser geändert wurde.
      if (!System.IO.Directory.Exists(sTempDir))
      {
        System.IO.Directory.CreateDirectory(sTempDir);
      }

      return sTempDir;
    }

    public string CreateTempWorkingDir(SessionData sessionData)
    {
      // File time plus process id keeps names distinct between processes and between calls at
      // different times.
      string dirName = "work_" + DateTime.Now.ToFileTime() + "_" + Process.GetCurrentProcess().Id;
      string dir = System.IO.Path.Combine(GetSessionTempDir(sessionData), dirName);
      System.IO.Directory.CreateDirectory(dir);
      return dir;
    }

    /// <summary>
    /// Eine Datei aus dem Cache laden.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public byte[] LoadFileFromCache(SessionData sessionData, string name, int length = 0)
    {
      return LoadFileFromCache(GetSessionTempDir(sessionData), name, length);
    }

    private byte[] LoadFileFromCache(string tempDir, string name, int length = 0)
    {
      // Goes through the containment check, so a name resolving outside the session dir throws
      // ArgumentException before the cache is touched.
      string tempFile = GetTempFilePath(tempDir, name);

      if (System.IO.File.Exists(tempFile))
      {
        try
        {
          using (FileStream tempFileStream = new FileStream(tempFile, FileMode.Open, FileAccess.Read))
          {
            // Ressource wird nur geliefert wenn sie auch gefragten Länge entspricht
            if (tempFileStream.Length == length || length == 0)
            {
              // Reads the whole file with a single Read call into a buffer sized to the file
              // length.
              byte[] data = new byte[tempFileStream.Length];
              tempFileStream.Read(data, 0, (int)tempFileStream.Length);
              return data;
            }
            else
            {
              // A length of 0 accepts any size; e.g. asking for 1200 bytes with 1100 cached
              // throws. This throw is caught just below and rewrapped.
              throw new NotInCacheException(string.Format("Datei im Cache nicht mehr aktuell. Alt: {0}, Neu: {1}", tempFileStream.Length, length));
            }
          }
        }
        catch (Exception exc)
        {
          // Every failure inside, including the length mismatch, surfaces as
          // NotInCacheException("Cachefehler.") with the real cause as inner exception.
          throw new NotInCacheException("Cachefehler.", exc);
        }
      }
      else
      {
        throw new NotInCacheException("Datei im Cache nicht verfügbar.");
      }
    }


    /// <summary>
    /// Ein Textdatei als Stringarray aus dem Cache laden
    /// </summary>
    /// <param name="sessionData"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public string[] LoadStringFromCache(SessionData sessionData, string name)
    {
      return LoadStringFromCache(GetSessionTempDir(sessionData), name);
    }

    private string[] LoadStringFromCache(string tempDir, string name)
    {
      string tempFile = GetTempFilePath(tempDir, name);

      if (System.IO.File.Exists(tempFile))
      {
        // A missing file yields an empty array, not an exception.
        return System.IO.File.ReadAllLines(tempFile, Encoding.Default);
      }
      else
      {
        // Datei existiert nicht
        return new string[0];
      }
    }



    public Stream LoadStreamFromCache(SessionData sessionData, string name)
    {
      return LoadStreamFromCache(GetSessionTempDir(sessionData), name);
    }

    private Stream LoadStreamFromCache(string tempDir, string name)
    {
      string sTempFile = GetTempFilePath(tempDir, name);

      if (System.IO.File.Exists(sTempFile))
      {
        // The caller owns and must dispose the stream; FileShare.Read lets other readers open the
        // file at the same time.
        return new FileStream(sTempFile, FileMode.Open, FileAccess.Read, FileShare.Read);
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Prüft wann eine Datei im Cache das letzte mal geupdated wurde.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public DateTime? LoadModifiedTimeFromCacheFile(SessionData sessionData, string name)
    {
      return LoadModifiedTimeFromCacheFile(GetSessionTempDir(sessionData), name);
    }

    private DateTime? LoadModifiedTimeFromCacheFile(string tempDir, string name)
    {
      string sTempFile = GetTempFilePath(tempDir, name);

      if (System.IO.File.Exists(sTempFile))
      {
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(sTempFile);
        // Returns the creation time because SaveFileToCache stores the server's Last-Modified
        // there; LoadWebResource sends it as If-Modified-Since.
        return fileInfo.CreationTime;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Eine Datei in den Cache laden
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public void SaveFileToCache(SessionData sessionData, string name, byte[] data, DateTime? modifiedDate)
    {
      SaveFileToCache(GetSessionTempDir(sessionData), name, data, modifiedDate);
    }

    private void SaveFileToCache(string tempDir, string name, byte[] data, DateTime? modifiedDate)
    {
      try
      {
        // Datei in den Cache schreiben.
        string tempFile = GetTempFilePath(tempDir, name);

        // Names may contain subpaths such as "icons/a.ico", so missing subdirectories are created
        // first.
        string tempFilePath = Path.GetDirectoryName(tempFile);
        if (!Directory.Exists(tempFilePath))
        {
          Directory.CreateDirectory(tempFilePath);
        }

        // FileMode.Create overwrites any existing cache file.
        using (FileStream tempFileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
        {
          tempFileStream.Write(data, 0, data.Length);
        }

        if (modifiedDate != null)
        {
          // Das Datum setzen.
          FileInfo fileInfo = new FileInfo(tempFile);
          // Storing Last-Modified as the creation time is what later enables a 304 response for
          // this file.
          fileInfo.CreationTime = modifiedDate.Value;
        }
      }
      catch (Exception exc)
      {
        // Cache write failures are only logged, so a download still succeeds when the cache cannot
        // be written.
        logger.DebugFormatException(exc, "Eine Datei konnte nicht in den Cache geschrieben werden. '{0}'", name);
      }
    }


    public bool[] LoadInvalidCharSetMask(SessionData sessionData)
    {

      string sTempFile = System.IO.Path.Combine(GetSessionTempDir(sessionData), C_FILE_VALIDCHAR);

      // File daraus bauen
      if (File.Exists(sTempFile))
      {
        try
        {
          using (BinaryReader reader = new BinaryReader(new FileStream(sTempFile, FileMode.Open, FileAccess.Read)))
          {
            // Exactly 256 entries are read, one per byte value; a shorter file makes ReadBoolean
            // throw, which becomes NotInCacheException.
            bool[] arrInvalidChars = new bool[256];
            for (int i = 0; i < 256; i++)
            {
              arrInvalidChars[i] = reader.ReadBoolean();
            }

            return arrInvalidChars;
          }
        }
        catch (Exception ex)
        {
          throw new NotInCacheException("Cachefehler.", ex);
        }
      }
      else
      {
        throw new NotInCacheException("Die ungültigen Zeichen konnten nicht geladen werden (ValidCharMask.dat).");
      }

    }


    public void SaveInvalidCharSetMask(SessionData sessionData, bool[] invalidCharSetMask)
    {
      string sTempFile = System.IO.Path.Combine(GetSessionTempDir(sessionData), C_FILE_VALIDCHAR);

      // Writes one byte per entry for however many entries are passed; only 256 of them are read
      // back.
      using (BinaryWriter writer = new BinaryWriter(new FileStream(sTempFile, FileMode.Create, FileAccess.Write)))
      {
        foreach (bool invalidChar in invalidCharSetMask)
        {
          writer.Write(invalidChar);
        }
      }
    }




    private string GetPolicyFileName(SessionData sessionData)
    {
      return Path.Combine(GetSessionTempDir(sessionData), C_FILE_POLICY);
    }

    public string[] ReadPolicy(SessionData sessionData)
    {
      string policyFile = GetPolicyFileName(sessionData);
      if (System.IO.File.Exists(policyFile))
      {
        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(policyFile))
        {
          string policy = streamReader.ReadToEnd();
          // Empty lines are dropped, so blank entries written by WritePolicy do not survive a
          // round trip.
          return policy.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
      }
      else
      {
        return new string[0];
      }
    }


    public void WritePolicy(SessionData sessionData, string[] policy)
    {
      string policyFile = GetPolicyFileName(sessionData);
      // Passing false overwrites the file; each entry is followed by a line break, which is the
      // separator ReadPolicy splits on.
      using (StreamWriter streamWriter = new StreamWriter(policyFile, false))
      {
        foreach (string line in policy)
        {
          streamWriter.WriteLine(line);
        }
      }
    }

    /// <summary>
    /// Dateipfad für temporäre Datei ermitteln.
    /// </summary>
    /// <param name="file"></param>
    /// <returns></returns>
    private string GetTempFilePath(string tempDir, string file)
    {
      // remove backslash on start
      if (file.StartsWith("/"))
      {
        // The leading '/' is removed because Path.Combine drops tempDir when the second part is
        // rooted; e.g. "/icons/a.ico" becomes "<tempDir>\icons\a.ico".
        return GetPathInDirectory(tempDir, System.IO.Path.Combine(tempDir, file.Substring(1)));
      }
      else
      {
        return GetPathInDirectory(tempDir, System.IO.Path.Combine(tempDir, file));
      }
    }

    /// <summary>
    /// Stellt sicher, dass der Pfad innerhalb des angegebenen Verzeichnisses liegt.
    /// </summary>
    /// <param name="baseDir"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    private static string GetPathInDirectory(string baseDir, string path)
    {
      // A trailing separator is added so that a base such as "C:\T\srv" does not also accept
      // "C:\T\srv2\f".
      string fullBase = System.IO.Path.GetFullPath(baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
      string fullPath = System.IO.Path.GetFullPath(path);
      // Compared case-insensitively after both paths are resolved; e.g. "<base>\..\x" resolves
      // outside the base and throws.
      if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
      {
        throw new ArgumentException(string.Format("Der Pfad liegt außerhalb des Verzeichnisses {0}: {1}", baseDir, path));
      }
      // Returns the path as passed in, not the normalized full path that was checked.
      return path;
    }


    /// <summary>
    /// Die gesamt lokale Datei einlesen
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public byte[] LoadLocalFile(string path)
    {
      byte[] data;
      using (FileStream tempFileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        data = new byte[tempFileStream.Length];
        // Loads the whole file into memory with one Read call of the full length.
        tempFileStream.Read(data, 0, (int)tempFileStream.Length);
      }
      return data;
    }


    /// <summary>
    /// Die gesamte lokale Datei speichern
    /// </summary>
    /// <param name="path"></param>
    /// <param name="data"></param>
    public void SaveLocalFile(string path, byte[] data)
    {
      // Creates the file, or truncates an existing one, before writing.
      using (FileStream tempFileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
      {
        tempFileStream.Write(data, 0, data.Length);
      }
    }




    /// <summary>
    /// Ein lokales File als Stream laden
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public Stream LoadLocalFileStream(string path)
    {
      // The caller owns the returned stream and must dispose it.
      return new FileStream(path, FileMode.Open, FileAccess.Read);
    }


    public void CreateMultimediaShellLink(SessionData session, string fileName)
    {
      // Multimedia links live in a Multimedia subfolder of the session temp dir.
      string sTempDir = Path.Combine(GetSessionTempDir(session), "Multimedia");

      // Den tempor&auml;ren Arbeitspfad ggf. l&ouml;schen.
      if (!session.IsMultimediaFolderCleared)
      {
        // Cleared once per session, tracked by IsMultimediaFolderCleared, so links created earlier
        // in the same session stay.
        DirectoryInfo directoryInfo = new DirectoryInfo(sTempDir);
        if (directoryInfo.Exists)
        {
          // Alle Dateien löschen.
          foreach (var file in directoryInfo.GetFiles())
          {
            file.Delete();
          }
          foreach (var dir in directoryInfo.GetDirectories())
          {
            dir.Delete(true);
          }
        }
        session.IsMultimediaFolderCleared = true;
      }

      // Den tempor&auml;ren Arbeitspfad anlegen Errorhandling weil ggf. Könnte der Pfad noch von einen anderen Thread angelegt werden.
      if (!Directory.Exists(sTempDir))
      {
        Directory.CreateDirectory(sTempDir);
      }

      // Den Verzeichnis öffnen.
      ExecuteCommand(session, "START " + sTempDir);

      // Die Verknüpfungsdatei anlegen
      ShellLink shellLink = new ShellLink();
      // The link keeps the full target name plus ".lnk"; e.g. "C:\d\a.pdf" gives
      // "<temp>\Multimedia\a.pdf.lnk". The folder is opened before the link is saved.
      shellLink.ShortCutFile = Path.Combine(sTempDir, Path.GetFileName(fileName)) + ".lnk";
      shellLink.Target = fileName;
      shellLink.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
      shellLink.Save();
    }


    #region Shell Link

    public static string CreateShellLinkFromMenufileItemInTemp(SessionData session, MenufileItem item)
    {

      // Pfade
      string sTempDir = GetSessionTempDir(session);
      // Example: program "ABCDEFGHIJ", mode "300", Ubidx "K1" gives "ABCDEFGHIJ-300-K1", the
      // format ParseCommandLine reads back from the .diaspgm file.
      string paramString = item.Program + "-" + item.ProgramMode + "-" + item.Ubidx;
      // Checked against the session dir because program and Ubidx come from the menu file and end
      // up in a file name.
      string checkFileName = GetPathInDirectory(sTempDir, Path.Combine(sTempDir, paramString));
      string programFileName = checkFileName + ".diaspgm";

      // Ungültige Zeichen aus der Beschreibung entfernen
      string safeName = item.Beschreibung;
      int index = 0;
      // Removes every invalid file-name character; index only advances when nothing was removed,
      // so consecutive invalid characters are all caught.
      while (index < safeName.Length)
      {
        if (Path.GetInvalidFileNameChars().Contains(safeName[index]))
        {
          safeName = safeName.Remove(index, 1);
        }
        else
        {
          index++;
        }
      }
      // Links are named after the sanitized description, so two items with the same description
      // share one link file.
      string linkFileName = Path.Combine(sTempDir, safeName + ".lnk");

      // Befehlsstring schreiben
      System.IO.File.WriteAllText(programFileName, paramString);

      // ShellLink erstellen
      ShellLink elvazoShellLink = new ShellLink();
      elvazoShellLink.ShortCutFile = linkFileName;
      elvazoShellLink.Description = item.Beschreibung;
      elvazoShellLink.Target = programFileName;
      elvazoShellLink.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
      // An icon path is set only when the icon came from the server and its cache file exists in
      // the session dir.
      if (item.Icon != null && item.Icon.Status == AsyncResourceStatus.LoadedFromServer)
      {
        string iconFilename = Path.Combine(sTempDir, item.Icon.Name);
        if (File.Exists(iconFilename))
        {
          elvazoShellLink.IconPath = iconFilename;
        }
      }
      elvazoShellLink.Save();

      return linkFileName;
    }
    #endregion

    #region Worker-Thread for AsyncResourceHandling 

    /// <summary>
    /// FIFO queue of pending downloads; the queue object also serves as the lock for the worker
    /// thread field.
    /// </summary>
    private Queue<IAsyncResource> lLoadingResources = new Queue<IAsyncResource>();
    /// <summary>
    /// Non-null while a worker is running; it is set and cleared only under the queue lock.
    /// </summary>
    private Thread tLoadingResources = null;

    /// <summary>
    /// Lädt eine Datei aus dem Web
    /// </summary>
    public void LoadWebResourceAsync(SessionData sessionData, string name, string source, IAsyncResource resource)
    {
      resource.Name = name;
      resource.Source = source;
      resource.TempDir = GetSessionTempDir(sessionData);
      // The cached file's date is used as If-Modified-Since, so an unchanged resource is answered
      // from the cache.
      resource.Modified = LoadModifiedTimeFromCacheFile(resource.TempDir, name);

      lock (lLoadingResources)
      {
        lLoadingResources.Enqueue(resource);

        // At most one worker exists; a new one starts only when none is running, and it handles
        // everything queued before it exits.
        if (tLoadingResources == null)
        {
          tLoadingResources = new Thread(new ThreadStart(LoadWebResources));
          tLoadingResources.Name = "AsyncResourceLoader";
          tLoadingResources.IsBackground = true;
          // A background thread, so pending downloads do not keep the process alive at shutdown.
          tLoadingResources.Start();
        }
      }
    }

    public byte[] LoadWebResourceSync(SessionData sessionData, string name, string source)
    {
      AsyncResource<byte[]> resource = new AsyncResource<byte[]>();
      resource.Name = name;
      resource.Source = source;
      resource.TempDir = GetSessionTempDir(sessionData);
      resource.Modified = LoadModifiedTimeFromCacheFile(resource.TempDir, name);

      LoadWebResourceSync(sessionData, resource);

      // Only the LoadedFromServer status returns data; any other status throws with the recorded
      // exception as inner exception.
      if (resource.Status == AsyncResourceStatus.LoadedFromServer)
      {
        return resource.Data;
      }
      else
      {
        throw new Exception(string.Format("Fehler beim laden der Datei {0} von {1}.", name, source), resource.Exception);
      }
    }

    public void LoadWebResourceSync(SessionData sessionData, IAsyncResource resource)
    {
      // Runs the download on the calling thread, bypassing the queue.
      LoadWebResource(resource);
    }

    /// <summary>
    /// Main-Method for downloader-Thread
    /// Checks queue for new ressources to load, and when none (or more) are there, ends
    /// </summary>
    private void LoadWebResources()
    {
      IAsyncResource resource;
      while (true)
      {
        resource = null;

        lock (lLoadingResources)
        {
          if (lLoadingResources.Count > 0)
          {
            resource = lLoadingResources.Dequeue();
          }
          else
          {
            // Clearing the field inside the same lock as the empty check means an enqueue either
            // sees this worker still running or starts a new one, so no queued resource is left
            // without a worker.
            tLoadingResources = null;
            return;
          }
        }

        // The download runs outside the lock, so new resources can be queued meanwhile.
        LoadWebResource(resource);
      }
    }

    /// <summary>
    /// Function to load a webressource into an ressource object
    /// </summary>
    /// <param name="resource"></param>
    private void LoadWebResource(IAsyncResource resource)
    {
      resource.SetStatus(AsyncResourceStatus.Loading);
      logger.DebugFormat("Web Ressource '{0}' wird geladen...", resource.Name);

      try
      {
        // Web Request erstellen
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(resource.Source);
        // 30-second timeout, in milliseconds.
        httpWebRequest.Timeout = 30000;
        if (resource.Modified.HasValue)
        {
          httpWebRequest.IfModifiedSince = resource.Modified.Value;
        }

        // Response holen
        using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
        {
          using (Stream resourceStream = httpWebResponse.GetResponseStream())
          {
            using (MemoryStream ms = new MemoryStream())
            {
              resourceStream.CopyTo(ms);
              var data = ms.ToArray();

              // Ressource setzen
              // modified-Date sichern
              resource.Modified = httpWebResponse.LastModified;
              resource.FromCache = false;
              // The data is set on the resource before the cache write, so a cache write failure
              // does not affect the result.
              resource.SetData(data);

              // Cachedatei upcoden
              SaveFileToCache(resource.TempDir, resource.Name, data, resource.Modified);

              // Fertig
              logger.DebugFormat("Web Ressource '{0}' wurde vom Server geladen...", resource.Name);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // ResponseStatus 304 = NotModified, ressource from Cache
        if (ex is WebException && ((WebException)ex).Response is HttpWebResponse && ((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.NotModified)
        {
          // HttpWebRequest reports 304 Not Modified as a WebException, so an unchanged resource is
          // served from the cached file here.
          resource.FromCache = true;
          resource.SetStream(LoadStreamFromCache(resource.TempDir, resource.Name));
          logger.DebugFormat("Web Ressource '{0}' wurde vom Cache geladen...", resource.Name);
        }
        else
        {
          // Other failures are stored on the resource with status LoadingFailed rather than
          // rethrown; callers check Status or Exception.
          resource.Exception = ex;
          resource.SetStatus(AsyncResourceStatus.LoadingFailed);
          logger.DebugFormatException(ex, "Fehler beim laden der Web Ressource {0}", resource.Source);
        }
      }
    }
    #endregion


    public string GetTempFile()
    {
      // Path.GetTempFileName creates an empty file under the user's temp dir and returns its path.
      return System.IO.Path.GetTempFileName();
    }


    private string GetSafeFilename(string filename)
    {
      char[] invalidChars = Path.GetInvalidFileNameChars();
      // Drops invalid characters instead of replacing them; e.g. "a:b?.txt" becomes "ab.txt".
      return new string(filename.Where(c => !invalidChars.Contains(c)).ToArray());
    }

  }

}
