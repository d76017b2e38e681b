/*
 * Tests that drive the NetworkClientController end to end through a Session helper: ScriptAdapter
 * plays the script lines as the terminal server's side, and a recording view collects screens,
 * statuses, errors, dialogs and messages. Each test calls Run with the server features and the
 * script lines, or sets its own adapter and start call. It then checks what the view saw, the
 * files written in the session's folder and cache, the adapter's Replaced and RequestedFiles
 * lists, or keys under HKEY_CURRENT_USER.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// Single throws when no field or more than one field has the name, so every lookup also
        /// checks that the screen holds that field exactly once.
        /// </summary>
        private static ScreenField Field(ScreenStructure screen, string name)
        {
            return screen.Elements.OfType<ScreenField>().Single(x => x.Name == name);
        }

        /// <summary>
        /// Encodes an empty bitmap as PNG bytes. The image test tells the sources apart by width,
        /// and uses the byte length of Png(3, 3) as the size the server reports for the cached
        /// file.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A plain session: the one field keeps its data 4711, the status is shown once, and after
        /// the script ends the view is uninitialized and Closing and LoggedOn have each fired once.
        /// </summary>
        [Fact]
        public void SessionRunsThroughControllerAndResourceProvider()
        {
            var s = new Session();
            int closing = 0, loggedOn = 0;
            s.Controller.Closing += (o, e) => closing++;
            s.Controller.LoggedOn += (o, e) => loggedOn++;
            s.Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "FIELD|KUNDE|4711", "STATUS|Bitte warten", "SHOW");
            Assert.Equal("4711", Field(s.View.Screens.Single(), "KUNDE").Data);
            Assert.Equal(new[] { "Bitte warten" }, s.View.Statuses);
            Assert.True(s.View.Uninitialized);
            Assert.Equal(1, closing);
            Assert.Equal(1, loggedOn);
            // The login is recorded in logininfo.xml in the ELVAZO Network Client .NET folder
            // under the session root, with USER as the last user id.
            Assert.Contains("<LastUserId>USER</LastUserId>", File.ReadAllText(Path.Combine(Session.Root, "ELVAZO Network Client .NET", "logininfo.xml")));
        }

        /// <summary>
        /// Two wrong passwords fail the script's LOGIN twice and give two errors, then one
        /// LoginCanceled; no screen reaches the view and the session's password ends up empty.
        /// </summary>
        [Fact]
        public void FailedLoginIsRetriedUntilTheUserCancels()
        {
            var s = new Session();
            int canceled = 0;
            s.Controller.LoginCanceled += (o, e) => canceled++;
            s.View.Passwords.Enqueue("wrong");
            s.View.Passwords.Enqueue("wrong");
            s.Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "SHOW");
            Assert.Equal(2, s.View.Errors.Count);
            Assert.Empty(s.View.Screens);
            Assert.Equal(1, canceled);
            Assert.Equal("", s.View.Session.LoginPassword);
        }

        [Fact]
        public void StartProgramParmBuildsTheCommandLine()
        {
            var s = new Session();
            // The script is empty, so no server command runs and only the login values built from
            // the arguments are checked.
            File.WriteAllLines(s.File("x.script"), new string[0]);
            s.Controller.Adapter = new ELVAZO.NetworkClient.Stubs.ScriptAdapter(s.File("x.script"));
            // Aendern is 2 and becomes LoginFkt "2", list function 1 becomes LoginLsf "1", and the
            // index value 4711 is expected padded on the right with blanks to 28 characters.
            s.Controller.StartProgramParm("PGKUNDE001", ProgramStartType.Aendern, 1, "4711");
            Assert.Equal("PGKUNDE001", s.View.Session.LoginProgram);
            Assert.Equal("2", s.View.Session.LoginFkt);
            Assert.Equal("1", s.View.Session.LoginLsf);
            Assert.Equal("4711".PadRight(28), s.View.Session.LoginIdx);
        }

        [Fact]
        public void PasswordOnTheCommandLineLogsOnToTheConfiguredServerAndRecordsIt()
        {
            // A server configuration named TEST with address, library and port, which the command
            // line below refers to by name.
            const string key = @"Software\VB and VBA Program Settings\ELVAZOClient\Server\TEST";
            using (var server = Registry.CurrentUser.CreateSubKey(key))
            {
                server.SetValue("Address", "localhost");
                server.SetValue("Library", "TESTLIB");
                server.SetValue("Port", "8080");
            }
            try
            {
                var s = new Session();
                File.WriteAllLines(s.File("x.script"), new[] { "LOGIN|USER|secret|PresentationConfig", "SCREEN|PGTEST0001|MASK1", "SHOW" });
                s.Controller.Adapter = new ELVAZO.NetworkClient.Stubs.ScriptAdapter(s.File("x.script"));
                // /P= carries user, password and server name joined by '-'; they match the
                // script's LOGIN line, and the login is expected not to be manual.
                s.Controller.StartProgram("PGTEST0001-300 /P=USER-secret-TEST");
                Assert.Single(s.View.Screens);
                Assert.False(s.View.Session.LoginManual);
                // The TEST configuration is expected among the saved logins, with USER as last
                // user and TESTLIB taken from the registry.
                var saved = s.Resources.AssembleLoginInformation().Configurations.Single(x => x.Name == "TEST");
                Assert.Equal("USER", saved.LastUserId);
                Assert.Equal("TESTLIB", saved.Library);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }

        /// <summary>
        /// Each POLICY line holds a type letter and values at fixed columns; the POLICYFILE line of
        /// a later test shows the layout, with KUNDE at column 2 and Hilfe at column 13. The
        /// assertions show what each line type sets.
        /// </summary>
        [Fact]
        public void ScreenPolicyAppliesInfoColourFieldColumnAndExternalAppLines()
        {
            var s = new Session().Run("PresentationConfig",
                "SCREEN|PGTEST0001|MASK1", "FIELD|KUNDE|", "FIELD|NAME|Meier", "FIELD|GEHEIM|x", "FIELD|PLZ|", "COLUMNS|Nr|Name|Ort",
                "POLICY|" + Session.Policy('I', 2, "KUNDE", 13, "Kundennummer<BR>eingeben"),
                "POLICY|" + Session.Policy('C', 2, "NAME", 13, "FF0000", 27, "0000FF"),
                "POLICY|" + Session.Policy('P', 2, "KUNDE", 13, "MM", 16, "Kundennummer", 47, "1000", 68, "1", 89, "99999"),
                "POLICY|" + Session.Policy('P', 2, "NAME", 13, "NB", 47, "Schulze"),
                "POLICY|" + Session.Policy('P', 2, "GEHEIM", 13, "HI"),
                "POLICY|" + Session.Policy('P', 2, "PLZ", 13, "CP"),
                "POLICY|" + Session.Policy('B', 2, "000001", 9, "R"),
                "POLICY|" + Session.Policy('B', 2, "000003", 9, "123456"),
                "POLICY|" + Session.Policy('E', 2, "Karte", 33, "maps %fldPLZ% %mnemonic=S-F5%"),
                "POLICY|" + Session.Policy('E', 2, "Hilfe", 33, "help %top%"),
                "CTS", "SHOW");
            var screen = s.View.Screens.Single();
            var kunde = Field(screen, "KUNDE");
            Assert.Equal("Kundennummer" + Environment.NewLine + "eingeben", kunde.InfoBox);
            Assert.True(kunde.MustModify && kunde.HasPolicy);
            // The P line for KUNDE: MM sets MustModify, then come the description, a default 1000
            // that fills the empty field, and the range 1 to 99999.
            Assert.Equal(("Kundennummer", "1000", 1m, 99999m), (kunde.Description, kunde.Data, kunde.RangeLow.Value, kunde.RangeHigh.Value));
            var name = Field(screen, "NAME");
            // In the C line FF0000 gives the field colour and 0000FF the title colour; the text
            // colour, left empty between them, stays null.
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), name.ColorField.Value.ToArgb());
            Assert.Null(name.ColorText);
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), name.ColorTitle.Value.ToArgb());
            Assert.True(name.MustNotBlank);
            // NAME already holds Meier, so the P line's Schulze is expected not to replace it;
            // only MustNotBlank from NB is taken.
            Assert.Equal("Meier", name.Data);
            var geheim = Field(screen, "GEHEIM");
            // HI makes GEHEIM hidden and switches it to View mode.
            Assert.True(geheim.Hidden && geheim.DisplayMode == FieldDisplayMode.View);
            // CP marks PLZ as the field that gets the focus.
            Assert.Same(Field(screen, "PLZ"), screen.PolicyFocus);
            var container = screen.Elements.OfType<ScreenContainer>().Single();
            // B lines name a column by number: 000001 with R gives column 1 the colour FFE0E0, and
            // 000003 with 123456 gives column 3 that RGB value. Column 2 has no B line and no
            // colour.
            Assert.Equal(Color.FromArgb(0xFF, 0xE0, 0xE0), container.Columns[0].AlternativeColor);
            Assert.Null(container.Columns[1].AlternativeColor);
            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), container.Columns[2].AlternativeColor.Value.ToArgb());
            var popup = container.Elements.OfType<ScreenFunctionExternalApp>().Single();
            // The E line with a %mnemonic=S-F5% tag becomes a popup function of the container with
            // shortcut F5 and Shift. The tag is cut out of the command line, while %fldPLZ% stays
            // in it.
            Assert.Equal(("Karte", "maps %fldPLZ% ", "F5", true, true), (popup.Text, popup.CommandLine, popup.Shortcut, popup.Shift, popup.IsPopup));
            var top = screen.Elements.OfType<ScreenFunctionExternalApp>().Single();
            // Without a mnemonic, and with %top% cut out, the Hilfe line becomes a function of the
            // screen itself.
            Assert.Equal(("Hilfe", "help ", false), (top.Text, top.CommandLine, top.IsPopup));
        }

        [Fact]
        public void PolicyFileAppliesOnlyTheBlockOfProgramAndMask()
        {
            var s = new Session();
            Directory.CreateDirectory(s.Cache);
            // policy.dat in the cache holds W lines, and each opens a block for a program and
            // mask. Only the PGTEST0001/MASK1 block, with IV for KUNDE, is expected to apply, so
            // the info boxes of the other blocks must not appear.
            File.WriteAllText(Path.Combine(s.Cache, "policy.dat"), string.Join(Environment.NewLine,
                Session.Policy('W', 2, "PGANDERS01", 13, "MASK1"), Session.Policy('I', 2, "KUNDE", 13, "falsch"),
                Session.Policy('W', 2, "PGTEST0001", 13, "MASK1"), Session.Policy('P', 2, "KUNDE", 13, "IV"),
                Session.Policy('W', 2, "PGTEST0001", 13, "MASK2"), Session.Policy('I', 2, "KUNDE", 13, "auch falsch")));
            s.Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "FIELD|KUNDE|1", "SHOW");
            var kunde = Field(s.View.Screens.Single(), "KUNDE");
            Assert.True(kunde.Invisible);
            Assert.Null(kunde.InfoBox);
            Assert.True(s.View.Screens.Single().HasPolicy);
        }

        [Fact]
        public void PolicyReceivedIsWrittenToThePolicyFile()
        {
            // The POLICYFILE lines collect in the session and are written out on PolicyReceived at
            // POLICYEND; ReadPolicy gives them back in order.
            var s = new Session().Run("PresentationConfig", "POLICYFILE|W PGTEST0001 MASK1", "POLICYFILE|I KUNDE      Hilfe", "POLICYEND");
            Assert.Equal(new[] { "W PGTEST0001 MASK1", "I KUNDE      Hilfe" }, s.Resources.ReadPolicy(s.View.Session));
        }

        [Fact]
        public void ReplaceVarsFillsSessionScreenAndRecordValues()
        {
            // %lib% gives TESTLIB, %adr% localhost, %usr% USER and %pgm% PGTEST0001. %fldkunde%
            // finds field Kunde regardless of case, %fldLEER=def% takes the default because LEER
            // is empty, and %fldFEHLT% names no field and gives nothing. %key% is the first
            // record's key K1; %spl2:3:5% takes characters 3 to 5 of cell 2, Meierhof, giving ier;
            // %spl9:1:2=x% has no cell 9 and gives x.
            var s = new Session().Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "FIELD|Kunde|4711", "FIELD|LEER|", "COLUMNS|Nr|Name", "RECORD|K1|1|Meierhof",
                "REPLACE|%lib%;%adr%;%usr%;%pgm%;%fldkunde%;%fldLEER=def%;%fldFEHLT%;%key%;%spl2:3:5%;%spl9:1:2=x%;%HOSTNAME%");
            Assert.Equal("TESTLIB;localhost;USER;PGTEST0001;4711;def;;K1;ier;x;localhost", s.Adapter.Replaced.Single());
        }

        [Fact]
        public void ContainerSizeIsAskedFromTheViewAndKept()
        {
            // The view's answer to CTS, 12, is expected to be kept on the screen.
            var s = new Session().Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "CTS");
            Assert.Equal(12, s.View.Session.Screens.Single().RequestedContainerSize);
        }

        [Fact]
        public void ExecuteCommandReplacesVariables()
        {
            var s = new Session();
            // The variables are replaced before sh runs the command; WaitForFile reads the output
            // file that the started process writes.
            s.Run("PresentationConfig", "EXECUTE|sh -c \"echo %usr% %pgm% %HOSTNAME% > " + s.File("out.txt") + "\"");
            Assert.Equal("USER PGTEST0001 localhost", Session.WaitForFile(s.File("out.txt")));
        }

        [Fact]
        public void MenuScreenLoadsTheMenuFileFromTheServer()
        {
            // An HTTP server on a random localhost port that serves the menu file at /menufile and
            // answers 404 for any other path.
            var listener = new HttpListener();
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    // GetContext throws once listener.Close in the finally block stops the
                    // listener; the catch lets the loop end on its IsListening check.
                    try
                    {
                        var context = listener.GetContext();
                        // The part after the dash in the first line is expected as the version's
                        // revision 3. MNU lines are menus, and the ITM line is a program entry of
                        // the menu before it.
                        byte[] body = Encoding.Default.GetBytes("20261224-3\r\nMNU;Stammdaten;1\r\nITM;Kunden;2;PGKUNDE001;3\r\nMNU;Leer;1\r\n");
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/menufile" ? 200 : 404;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            try
            {
                var s = new Session();
                s.View.Passwords.Enqueue("secret");
                s.View.Server = "localhost:" + port;
                s.Run("PresentationConfig", "MENU");
                var menu = (ScreenStructureMenu)s.View.Screens.Single();
                Assert.True(menu.IsRegistered);
                var menufile = menu.Elements.OfType<ScreenMenuTree>().Single().Menufile;
                Assert.Equal(3, menufile.Version.Revision);
                // A menu of recently used programs is expected ahead of the served ones. The Leer
                // menu has no items and is expected to be left out.
                Assert.Equal(new[] { "Zuletzt benutzte Programme", "Stammdaten" }, menufile.Entries.Select(x => x.Beschreibung));
                Assert.Equal("PGKUNDE001", ((MenufileItem)menufile.Entries[1].Entries.Single()).Program);
                Assert.Contains("Der Menubaum wird geladen...", s.View.Statuses);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void ImagesComeFromCacheLocalFileOrAreRequested()
        {
            // Four images from four sources: cached.png lies in the cache with the byte size the
            // script reports, and local.png is a local file (ifs 0). served.png, with size 0 and
            // ifs 1, is expected to be requested from the server, which the adapter answers from
            // the script folder. missing.png does not exist.
            var s = new Session();
            Directory.CreateDirectory(s.Cache);
            File.WriteAllBytes(Path.Combine(s.Cache, "cached.png"), Png(3, 3));
            File.WriteAllBytes(s.File("local.png"), Png(4, 4));
            File.WriteAllBytes(s.File("served.png"), Png(5, 5));
            s.Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "IMAGE|cached.png|" + Png(3, 3).Length + "|1", "IMAGE|" + s.File("local.png") + "|0|0",
                "IMAGE|served.png|0|1", "IMAGE|" + s.File("missing.png") + "|0|0", "SHOW");
            var images = s.View.Screens.Single().Elements.OfType<ScreenImage>().ToList();
            // The widths 3, 4 and 5 show that each image came from its own source.
            Assert.Equal(new[] { 3, 4, 5 }, images.Take(3).Select(x => x.Image.Data.Width));
            Assert.Equal(AsyncResourceStatus.Error, images[3].Image.Status);
            // The requested image is also expected to be kept in the cache.
            Assert.True(File.Exists(Path.Combine(s.Cache, "served.png")));
        }

        [Fact]
        public void DelayedDownloadIsSavedToTheChosenFileOrCache()
        {
            var s = new Session();
            File.WriteAllText(s.File("doc.txt"), "Inhalt");
            s.View.DialogFiles.Enqueue(s.File("saved.txt"));
            // The first DELAYED (prompt 1) asks for a file and saves there, and the second saves
            // to the cache without a dialog. empty.txt is missing, so the adapter sends zero bytes
            // and a message follows.
            s.Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "DELAYED|doc.txt|1", "SHOW", "DELAYED|doc.txt|0", "SHOW", "DELAYED|empty.txt|0", "SHOW");
            Assert.Equal("Inhalt", File.ReadAllText(s.File("saved.txt")));
            Assert.Equal("doc.txt", s.View.Dialogs.Single().Filename);
            Assert.Equal("Inhalt", File.ReadAllText(Path.Combine(s.Cache, "doc.txt")));
            Assert.Contains("Die Datei doc.txt wird heruntergeladen...", s.View.Statuses);
            Assert.Equal(new[] { "Die Datei empty.txt konnte nicht empfangen werden, die Dateigrösse ist 0 bytes." }, s.View.Messages);
            // The delayed download is cleared once handled.
            Assert.Null(s.View.Session.DelayedDownload);
        }

        [Fact]
        public void FileDownloadIsExportedToTheChosenFileType()
        {
            var s = new Session();
            s.View.DialogFiles.Enqueue(s.File("liste.csv"));
            s.View.DialogFiles.Enqueue(s.File("liste.dat"));
            s.View.DialogFilterIndex = 1;
            s.View.PromptAnswer = MessageAnswer.Yes;
            // The adapter joins each DATA line's values with tabs. The first download goes to
            // liste.csv with filter 1 and the second, variant @C, to liste.dat; the third names
            // its own target %usr%.txt, needs no dialog and becomes USER.txt.
            s.Run("", "SCREEN|PGTEST0001|MASK1", "DOWNLOAD|PGLISTE001|@A|", "DATA|Nr|Name", "DATA|1|Meier", "DATA|2|Huber", "DOWNLOADEND",
                "DOWNLOAD|PGLISTE001|@C|", "DATA|Nr", "DATA|7", "DOWNLOADEND",
                "DOWNLOAD|PGLISTE001|@A|" + s.File("%usr%.txt"), "DATA|Nr", "DATA|8", "DOWNLOADEND");
            Assert.Equal(new[] { "Nr;Name", "1;Meier", "2;Huber" }, File.ReadAllLines(s.File("liste.csv")));
            Assert.Equal(new[] { "7" }, File.ReadAllLines(s.File("liste.dat")));
            // The txt export is expected to keep a blank after 8.
            Assert.Equal(new[] { "Nr", "8 " }, File.ReadAllLines(s.File("USER.txt")));
            Assert.Equal(2, s.View.Dialogs.Count);
            Assert.Equal("*.*", s.View.Dialogs[1].Filter.Split('|').Last());
            // The folder and file of the exports are kept in the presentation settings of the
            // session and of the mask.
            Assert.Equal(s.Dir, s.View.Session.ConfigClient.PresentationConfig.LastUsedFileMakerPath);
            Assert.StartsWith("Die Datei wurde nach '" + s.File("liste.csv") + "' gespeichert.", s.View.Messages[0]);
            Assert.Equal("liste.dat", s.View.Session.Screens.Last().MaskPresentationConfig.LastUsedFileMakerFile);
        }

        [Fact]
        public void FileDownloadThatCannotBeExportedShowsAWarning()
        {
            var s = new Session();
            // An Access file chosen with filter 4 is expected to give one warning instead of an
            // export.
            s.View.DialogFiles.Enqueue(s.File("liste.accdb"));
            s.View.DialogFilterIndex = 4;
            s.Run("PresentationConfig", "DOWNLOAD|PGLISTE001|@A|", "DATA|Nr", "DATA|1", "DOWNLOADEND");
            Assert.Equal(new[] { "Die Datei konnte nicht exportiert werden." }, s.View.Messages);
        }

        [Fact]
        public void BinaryFileRequestedSendsALocalFileOrTheConvertedImages()
        {
            var s = new Session();
            File.WriteAllText(s.File("USER.dat"), "Daten");
            using (var bitmap = new Bitmap(20, 10)) bitmap.Save(s.File("bild.png"), ImageFormat.Png);
            Directory.CreateDirectory(s.Cache);
            // Of the three DIASPLUS.TXT lines, only two are expected back. Each comes back as the
            // name padded to ten characters followed by the path of a cut image, and the RECHTS
            // image is ten pixels wide.
            File.WriteAllLines(Path.Combine(s.Cache, "DIASPLUS.TXT"), new[] { "LINKS;0;0;10;10", "RECHTS;10;0;10;10", "AUSSEN;30;0;5;5" });
            // %usr% in a requested file name is replaced, so USER.dat is sent unconverted.
            s.Run("PresentationConfig", "REQUEST|" + s.File("%usr%.dat") + "|0", "REQUEST|" + s.File("bild.png") + "|1");
            Assert.Equal("Daten", s.Adapter.RequestedFiles[0]);
            var lines = s.Adapter.RequestedFiles[1].Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("RECHTS    ", lines[1]);
            using (var image = new Bitmap(lines[1].Substring(10))) Assert.Equal(10, image.Width);
        }

        [Fact]
        public void InvalidCharSetIsSavedAndLoadedForTheNextScreen()
        {
            // The mask from INVALIDCHARS is saved and read back with the next screen; only 0, 1
            // and 255 are set.
            var s = new Session().Run("PresentationConfig", "INVALIDCHARS|0,1,255", "SCREEN|PGTEST0001|MASK1", "SHOW");
            bool[] mask = s.View.Session.ConfigClient.PresentationConfig.InvalidCharMask;
            Assert.Equal(new[] { 0, 1, 255 }, Enumerable.Range(0, 256).Where(i => mask[i]));
        }

        [Fact]
        public void ShellLinkIsCreatedInTheMultimediaFolder()
        {
            var s = new Session();
            File.WriteAllText(s.File("video.mp4"), "x");
            s.Run("PresentationConfig", "SHELLLINK|" + s.File("video.mp4"));
            // The link lands in the cache's Multimedia folder as the file name plus .lnk. 0x4C is
            // the header size a shell link starts with, and the target path is in the system ANSI
            // code page, as ShellLink.Save writes it.
            byte[] link = File.ReadAllBytes(Path.Combine(s.Cache, "Multimedia", "video.mp4.lnk"));
            Assert.Equal(0x4C, link[0]);
            Assert.Contains(s.File("video.mp4"), Encoding.Default.GetString(link));
        }

        [Fact]
        public void LegacyPresentationConfigIsReadAndWrittenInTheRegistry()
        {
            const string key = @"Software\VB and VBA Program Settings\ELVAZOClient\";
            // A ContainerSize of 7 stored for TESTLIB@localhost and mask PGTEST0001_MASK1. Run is
            // given "" instead of "PresentationConfig" here, and the settings are expected in
            // these registry keys.
            using (var mask = Registry.CurrentUser.CreateSubKey(key + @"Mask\TESTLIB@localhost\PGTEST0001_MASK1")) mask.SetValue("ContainerSize", "7");
            var s = new Session();
            s.View.DialogFiles.Enqueue(s.File("liste.csv"));
            s.View.DialogFilterIndex = 1;
            s.Run("", "SCREEN|PGTEST0001|MASK1", "CTS", "DOWNLOAD|PGLISTE001|@A|", "DATA|Nr", "DATA|1", "DOWNLOADEND", "SHOW");
            // The stored 7 is expected as the container size.
            Assert.Equal(7, s.View.Session.Screens.Single().RequestedContainerSize);
            // The export's folder and file are expected to be written back to the Presentation and
            // Mask keys.
            using (var presentation = Registry.CurrentUser.OpenSubKey(key + @"Presentation\TESTLIB@localhost"))
                Assert.Equal(s.Dir, presentation.GetValue("LastUsedFileMakerPath"));
            using (var mask = Registry.CurrentUser.OpenSubKey(key + @"Mask\TESTLIB@localhost\PGTEST0001_MASK1"))
                Assert.Equal("liste.csv", mask.GetValue("LastUsedFileMakerFile"));
        }
    }
}
