/*
 * Code-behind for the launcher window, which decides which of five modules (ACP, MUF, MUC, REB,
 * ETICS) a user may open, prepares their data and starts the chosen one. The constructor exits if
 * another copy of this executable is running, then InitLauncher runs a fixed sequence: read the
 * user ID, load the two JSON settings files, unpack data and load the SQLite data, then adjust
 * buttons to the module flags. If exactly one module is usable, it is started directly and the
 * window stays hidden. Otherwise a splash is shown while the form is built. In both cases an
 * update check then runs on a background task, reading updaterConfig.ini into the updater fields
 * and reaching the UI only through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.IO;

using System.Reflection;

using Launcher.Data;
using CommonData;
using System.Diagnostics;

using System.Threading.Tasks;

namespace Launcher
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by abilitationCheck when exactly one module is enabled and present. InitLauncher
        /// then skips the splash and never shows this window, and btnACP_Click passes true to ACP.
        /// </summary>
        public bool automaticStart = false;
        private Splash frmSplash;
        public bool isDebug = false;
        public Settings.Settings userSettings;
        public Settings.Settings ACPuserSettings;
        public string settingsPath;
        /// <summary>
        /// Set by DatafileLoad whenever it unzips a datafile archive. LoadData then runs
        /// SQLiteManagement to copy the newest sqlite file up to the user folder.
        /// </summary>
        private bool manageSQLite = false;
        /// <summary>
        /// Read from updaterConfig.ini by LoadUserID and always greater than zero after it. It
        /// names the usrN folder that holds settings and unpacked data.
        /// </summary>
        private int userID;

        /// <summary>
        /// Last archive found by DatafileLoad. It is overwritten on each call.
        /// </summary>
        public string datafilePath = "";

        /// <summary>
        /// Working path for DatafileLoad. After LoadData it holds the last module folder processed
        /// (ETICS).
        /// </summary>
        public string unpackDirectory = "";

        /// <summary>
        /// Filled by LoadData from the usrN folder. Its Abilitation flags drive buttons, menus,
        /// error messages and the update request.
        /// </summary>
        public SQLiteData launcherdataSQLite = new SQLiteData();
        public Datafile launcherdataMDB = new Datafile();
        public Language selectedLanguage = new Language();
        public List<Language> languages = new List<Language>();

        /// <summary>
        /// Cleared by abilitationCheck only for modules that are not enabled. setMenuItem and the
        /// REB/ETICS click handlers read them. A module that is enabled but whose DLL is missing
        /// keeps its flag set.
        /// </summary>
        public bool btnAcpEn = true;
        public bool btnMufEn = true;
        public bool btnMucEn = true;
        public bool btnRebEn = true;
        public bool btnEticsEn = true;

        public string settingsFileName = "LauncherUserSettings.json";
        public string ACPsettingsFileName = "ACPuserSettings.json";

        // UPDATER
        string baseProgramVersion;
        /// <summary>
        /// The following fields are filled by readConfig from updaterConfig.ini on every Update
        /// call. The dlls and datafiles lists are split on ';' with empty entries dropped.
        /// </summary>
        string[] dlls;
        string baseDatafileVersion;
        string[] datafiles;
        string serverUrl;
        string requireUpdate;
        string requireInstaller;
        string deleteInstaller;
        string requireMD5;
        /// <summary>
        /// Must parse as an integer of zero or more, or readConfig reports it as the failing key.
        /// </summary>
        int retryMax;

        public MainWindow()
        {
            // Counts processes sharing this executable's file name, which includes the current
            // one. A second instance closes and returns before any initialization.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count() > 1) { Close(); return; }

            try
            {
                // A single extra argument is read as a process ID, apparently that of the updater
                // that relaunched this program. The wait gives that process time to exit before it
                // is looked up.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length == 2)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    System.Threading.Thread.Sleep(1500);

                    // GetProcessById throws ArgumentException when no process with that ID is
                    // running. That case is taken as a finished update and handled below. If the
                    // process still exists, its handle is released and startup continues silently.
                    Process p = Process.GetProcessById(Convert.ToInt32(args[1]));
                    p.Close();
                }
            }
            catch (ArgumentException ex)
            {
                // Answering No ends the program. Yes falls through to the normal startup below.
                if (MessageBox.Show("Updated successfully! Do you want to start the program?", "Update", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a non-numeric argument, shows a message and startup
                // still continues.
                MessageBox.Show("Error", ex.Message);
            }

            InitializeComponent();
            InitLauncher();
        }

        /// <summary>
        /// The order matters here. LoadSettings needs userID to build settingsPath. LoadData needs
        /// userSettings to pick a language. abilitationCheck needs the SQLite flags from LoadData
        /// and may set automaticStart, which decides whether the form is built and shown at all.
        /// </summary>
        private void InitLauncher()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            Mouse.OverrideCursor = Cursors.Wait;

            // The window stays hidden while data loads. It becomes visible only on the
            // non-automatic path.
            Visibility = System.Windows.Visibility.Hidden;

            LoadUserID();

            LoadSettings();

            LoadACPsettings();

            LoadData();

            abilitationCheck();

            if (!automaticStart)
            {
                // The splash image comes from the SQLite data, so the splash can only appear after
                // LoadData.
                frmSplash = new Splash(launcherdataSQLite.SplashImage);
                frmSplash.Show();
                InitForm();
                frmSplash.Close();
                Visibility = System.Windows.Visibility.Visible;
            }
            
            // UPDATER
            Mouse.OverrideCursor = Cursors.Arrow;
            // The update check runs off the UI thread so it does not block the window. The task is
            // not awaited.
            var t = Task.Factory.StartNew(() => { Update(); });
        }

        // UPDATER
        void Update(bool needResponse = false)
        {
            // Disables the update menu for the duration, so a manual update cannot overlap a
            // running one. Updater_EndUpdating re-enables it.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { mnuUpdate.IsEnabled = false; }));

            // The config is re-read on every call, which also resets baseDatafileVersion before it
            // is rewritten below.
            string err = readConfig("updaterConfig.ini");
            if (!err.Equals(""))
            {
                // A missing or invalid key shows the key's name from readConfig and ends the
                // program with code 1.
                MessageBox.Show(Helper.Helper.getWords("1152") + ":\n" + Helper.Helper.getWords("1153") + " " + err, Helper.Helper.getWords("1150"));
                Environment.Exit(1);
            }

            bool abilitatedAnyProgram = launcherdataSQLite.AbilitationACP || launcherdataSQLite.AbilitationMUC || launcherdataSQLite.AbilitationMUF || launcherdataSQLite.AbilitationREB || launcherdataSQLite.AbilitationETICS;
            int companyID = launcherdataSQLite.ID;
            string companyName = launcherdataSQLite.Name;
            string companyPassword = launcherdataSQLite.Password;

            // With no module enabled, no update request is built and the menu item stays disabled.
            if (abilitatedAnyProgram)
            {
                // Replaces the middle dash-separated part with the company ID. For example,
                // "1-0-5" with ID 42 becomes "1-42-5". The configured value is expected to have at
                // least three parts.
                string[] baseVersion = baseDatafileVersion.Split('-');
                baseDatafileVersion = baseVersion[0] + '-' + companyID + '-' + baseVersion[2];

                int nAbilitatedDll = (launcherdataSQLite.AbilitationACP ? 1 : 0) + (launcherdataSQLite.AbilitationETICS ? 1 : 0) + (launcherdataSQLite.AbilitationMUC ? 1 : 0) + (launcherdataSQLite.AbilitationMUF ? 1 : 0) + (launcherdataSQLite.AbilitationREB ? 1 : 0);
                // Has one slot per enabled module plus a final slot for the launcher's own
                // version. Slots are filled in the order the config lists the DLLs, and only for
                // DLLs whose name maps to an enabled module.
                Updater.FileVersion[] programVersions = new Updater.FileVersion[nAbilitatedDll + 1];
                int i = 0;

                for (int n = 0; n < dlls.Length; n++)
                {
                    Updater.FileVersion fv = GetVersion(dlls[n], baseProgramVersion);
                    if (isModuleAbilitated(fv.name))
                    {
                        programVersions[i] = fv;
                        i++;
                    }
                }
                programVersions[programVersions.Length - 1] = new Updater.FileVersion("Launcher", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

                i = 0;
                // Datafile names map to modules differently from DLL names. "mudatafile" covers
                // both MUF and MUC, so with all five modules enabled there are five slots but at
                // most four entries from the config.
                string[] datafileVersions = new string[nAbilitatedDll];

                for (int n = 0; n < datafiles.Length; n++)
                {
                    if (isModuleAbilitated(datafiles[n]))
                    {
                        try
                        {
                            // Looks in the usrN folder named by the company ID for an existing
                            // archive of this datafile. The file name is lower-cased before the
                            // prefix test, so config entries must be lower case to match.
                            string[] files = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + companyID);
                            string f = Array.Find(files, file => Path.GetFileName(file).ToLower().StartsWith(datafiles[n] + "-") && file.ToLower().EndsWith(".zip"));
                            if (f != null)
                            {
                                // The archive's name without extension is reported as the
                                // installed version. For example, "rebdatafile-1-42-5.zip" becomes
                                // "rebdatafile-1-42-5".
                                datafileVersions[i] = Path.GetFileNameWithoutExtension(f);
                                i++;
                            }
                            else
                            {
                                // With no archive found, the base version is reported. For
                                // example, "rebdatafile" and "1-42-5" give "rebdatafile-1-42-5".
                                datafileVersions[i] = datafiles[n] + '-' + baseDatafileVersion;
                                i++;
                            }
                        }
                        catch (DirectoryNotFoundException) //se non esiste ancora la directory di unzip imposto la versione di base
                        {
                            datafileVersions[i] = datafiles[n] + '-' + baseDatafileVersion;
                            i++;
                            continue;
                        }
                    }
                }

                Updater.ServerInfo serverInfo = new Updater.ServerInfo(serverUrl, requireUpdate, requireInstaller, deleteInstaller, requireMD5);
                string executableDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string zalvalorDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR";

                // Hands the collected versions, credentials and directories to the updater.
                // needResponse is passed through unchanged: true from the menu, false at startup.
                Updater.UpdateManager updateManager = new Updater.UpdateManager(serverInfo, companyID, companyName, companyPassword, programVersions, datafileVersions, executableDirectory, zalvalorDirectory, retryMax);
                updateManager.EndUpdating += new EventHandler(Updater_EndUpdating);
                updateManager.Update(needResponse);
            }
        }
        /// <summary>
        /// Raised by the updater when it finishes, possibly on a worker thread. This is why the
        /// menu is re-enabled through the dispatcher.
        /// </summary>
        void Updater_EndUpdating(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { mnuUpdate.IsEnabled = true; }));
        }

        /// <summary>
        /// Reads the version of a DLL in the executable's directory by loading its assembly. If the
        /// file is absent, it falls back to the configured base version. The returned name drops
        /// the extension, so "ACP.dll" is reported as "ACP".
        /// </summary>
        Updater.FileVersion GetVersion(string dll, string baseProgramVersion)
        {
            string dllName = Path.GetFileNameWithoutExtension(dll);
            string path = AppDomain.CurrentDomain.BaseDirectory + dll;

            if (File.Exists(path))
            {
                string fileVersion = Assembly.LoadFrom(path).GetName().Version.ToString();
                return new Updater.FileVersion(dllName, fileVersion);
            }

            return new Updater.FileVersion(dllName, baseProgramVersion);
        }
        /// <summary>
        /// Maps both module DLL names and datafile names to the SQLite enablement flags. The match
        /// is case-sensitive, and any name not listed returns false.
        /// </summary>
        private bool isModuleAbilitated(string module)
        {
            switch (module)
            {
                case "ACP":
                case "datafile":
                    if (launcherdataSQLite.AbilitationACP) return true; break;
                case "ETICS":
                case "eticsdatafile":
                    if (launcherdataSQLite.AbilitationETICS) return true; break;
                case "MUC":
                    if (launcherdataSQLite.AbilitationMUC) return true; break;
                case "MUF":
                    if (launcherdataSQLite.AbilitationMUF) return true; break;
                case "REB":
                case "rebdatafile":
                    if (launcherdataSQLite.AbilitationREB) return true; break;
                case "mudatafile":
                    if (launcherdataSQLite.AbilitationMUF || launcherdataSQLite.AbilitationMUC) return true; break;
            }
            return false;
        }
        /// <summary>
        /// Returns the name of the first missing or invalid key, "file not found" when the ini file
        /// is absent, or an empty string on success. Each value is stored in its field as it is
        /// read, so fields before the failing key are already updated.
        /// </summary>
        private string readConfig(string configFile)
        {
            string configFilePath = AppDomain.CurrentDomain.BaseDirectory + configFile;
            if (File.Exists(configFilePath))
            {
                IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
                IniParser.Model.IniData data = parser.ReadFile(configFilePath);

                if ((baseProgramVersion = data["programs"]["baseProgramVersion"]) == null) return "baseProgramVersion";
                if ((dlls = data["programs"]["dlls"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) == null) return "dlls";

                if ((baseDatafileVersion = data["datafiles"]["baseDatafileVersion"]) == null) return "baseDatafileVersion";
                if ((datafiles = data["datafiles"]["datafiles"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) == null) return "datafiles";

                if ((serverUrl = data["serverInfo"]["serverUrl"]) == null) return "serverUrl";
                if ((requireUpdate = data["serverInfo"]["requireUpdate"]) == null) return "requireUpdate";
                if ((requireInstaller = data["serverInfo"]["requireInstaller"]) == null) return "requireInstaller";
                if ((deleteInstaller = data["serverInfo"]["deleteInstaller"]) == null) return "deleteInstaller";
                if ((requireMD5 = data["serverInfo"]["requireMD5"]) == null) return "requireMD5";

                if (!int.TryParse(data["general"]["retryMax"], out retryMax) || retryMax < 0) return "retryMax";
            }
            else return "file not found";

            return "";
        }

        /// <summary>
        /// The user ID must be a positive integer under [general] in updaterConfig.ini. Otherwise
        /// an error box is shown and the program ends with code 1, before any settings or data are
        /// touched.
        /// </summary>
        void LoadUserID()
        {
            string configFilePath = AppDomain.CurrentDomain.BaseDirectory + "updaterConfig.ini";
            string err = "";

            if (System.IO.File.Exists(configFilePath))
            {
                IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
                IniParser.Model.IniData data = parser.ReadFile(configFilePath);

                if (!int.TryParse(data["general"]["userID"], out userID) || userID <= 0) err = "Field \"userID\" inside \"updaterConfig.ini\" not found or invalid!";
            }
            else err = "File \"updaterConfig.ini\" not found!";
            if (!err.Equals(""))
            {
                MessageBox.Show(err, "Error", MessageBoxButton.OK,MessageBoxImage.Hand);
                Environment.Exit(1);
            }
        }
        /// <summary>
        /// Each line of the file is deserialized in turn, so only the last line counts.
        /// SaveSettings writes a single line. An empty file leaves userSettings null. A missing or
        /// unreadable file is replaced by default settings written back to disk.
        /// </summary>
        void LoadSettings()
        {
            // Also sets settingsPath, which SaveSettings and AcpSaveSettings use as the target
            // directory.
            settingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\";

            if (System.IO.File.Exists(settingsPath + this.settingsFileName))
            {
                try
                {
                    System.IO.StreamReader file = new System.IO.StreamReader(settingsPath + this.settingsFileName);
                    while (!file.EndOfStream)
                    {
                        string line = file.ReadLine();
                        this.userSettings = new Settings.Settings();
                        this.userSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings.Settings>(line);
                    }
                    file.Close();
                }
                catch (Exception ex)
                {
                    this.userSettings = new Settings.Settings();
                    this.SaveSettings();
                }
            }
            else
            {
                this.userSettings = new Settings.Settings();
                this.SaveSettings();
            }
        }
        /// <summary>
        /// Works like LoadSettings but for the ACP settings file. Here a read or parse failure
        /// leaves ACPuserSettings as it was and does not rewrite the file.
        /// </summary>
        void LoadACPsettings()
        {
            settingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\";

            if (System.IO.File.Exists(settingsPath + this.ACPsettingsFileName))
            {
                try
                {
                    System.IO.StreamReader file = new System.IO.StreamReader(settingsPath + this.ACPsettingsFileName);
                    while (!file.EndOfStream)
                    {
                        string line = file.ReadLine();
                        this.ACPuserSettings = new Settings.Settings();
                        this.ACPuserSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings.Settings>(line);
                    }
                    file.Close();
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                this.ACPuserSettings = new Settings.Settings();
                this.AcpSaveSettings();
            }
        }
        /// <summary>
        /// Creates the settings directory if needed and overwrites the file with one JSON line. Any
        /// failure returns false instead of throwing.
        /// </summary>
        bool SaveSettings()
        {
            try
            {
                if (!System.IO.Directory.Exists(this.settingsPath))
                    System.IO.Directory.CreateDirectory(this.settingsPath);

                System.IO.StreamWriter file = new System.IO.StreamWriter(settingsPath + this.settingsFileName);
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(this.userSettings);
                file.WriteLine(json);
                file.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Same as SaveSettings but writes ACPuserSettings to the ACP settings file name.
        /// </summary>
        bool AcpSaveSettings()
        {
            try
            {
                if (!System.IO.Directory.Exists(this.settingsPath))
                    System.IO.Directory.CreateDirectory(this.settingsPath);

                System.IO.StreamWriter file = new System.IO.StreamWriter(settingsPath + this.ACPsettingsFileName);
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(this.ACPuserSettings);
                file.WriteLine(json);
                file.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Each module ends in one of three states. If not enabled, its tile is removed and it
        /// counts toward numProgNotAbilitated. If enabled but its DLL is missing from the
        /// executable directory, its button is disabled and an error line is added. If enabled and
        /// present, it counts toward numProgAbilitatedAndPresent. The counts then decide auto-start
        /// or window height.
        /// </summary>
        void abilitationCheck()
        {
            string err = "";

            int numProgNotAbilitated = 0;
            int numProgAbilitatedAndPresent = 0;

            // ACP

            if (!launcherdataSQLite.AbilitationACP)
            {
                // Removes the first Grid in wrapButtons whose name contains the module tag, then
                // stops, so at most one tile is removed per module.
                for (int i = 0; i < this.wrapButtons.Children.Count; ++i)
                {
                    if (this.wrapButtons.Children[i] is Grid && ((Grid)this.wrapButtons.Children[i]).Name.Contains("ACP"))
                    {
                        this.wrapButtons.Children.RemoveAt(i);
                        break;
                    }
                }

                btnACP.IsEnabled = false;
                btnAcpEn = false;

                numProgNotAbilitated++;
            }
            else if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + launcherdataSQLite.DllACP))
            {
                err += "- DLL ACP not found.\n";
                btnACP.IsEnabled = false;
            }
            else numProgAbilitatedAndPresent++;

            // MUF

            if (!launcherdataSQLite.AbilitationMUF)
            {
                
                for (int i = 0; i < this.wrapButtons.Children.Count; ++i)
                {
                    if (this.wrapButtons.Children[i] is Grid && ((Grid)this.wrapButtons.Children[i]).Name.Contains("MUF"))
                    {
                        this.wrapButtons.Children.RemoveAt(i);
                        break;
                    }
                }
                      
                btnMUF.IsEnabled = false;
                btnMufEn = false;

                numProgNotAbilitated++;
            }
            else if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + launcherdataSQLite.DllMUF))
            {
                err += "- DLL MUF not found.\n";
                btnMUF.IsEnabled = false;
            }
            else numProgAbilitatedAndPresent++;

            // MUC

            if (!launcherdataSQLite.AbilitationMUC)
            {

                for (int i = 0; i < this.wrapButtons.Children.Count; ++i)
                {
                    if (this.wrapButtons.Children[i] is Grid && ((Grid)this.wrapButtons.Children[i]).Name.Contains("MUC"))
                    {
                        this.wrapButtons.Children.RemoveAt(i);
                        break;
                    }
                }
                btnMUC.IsEnabled = false;
                btnMucEn = false;

                numProgNotAbilitated++;
            }
            else if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + launcherdataSQLite.DllMUC))
            {
                err += "- DLL MUC not found.\n";
                btnMUC.IsEnabled = false;
            }
            else numProgAbilitatedAndPresent++;
             
            // REB

            if (!launcherdataSQLite.AbilitationREB)
            {
                for (int i = 0; i < this.wrapButtons.Children.Count; ++i)
                {
                    if (this.wrapButtons.Children[i] is Grid && ((Grid)this.wrapButtons.Children[i]).Name.Contains("REB"))
                    {
                        this.wrapButtons.Children.RemoveAt(i);
                        break;
                    }
                }

                btnREB.IsEnabled = false;
                btnRebEn = false;

                numProgNotAbilitated++;
            }
            else if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + launcherdataSQLite.DllREB))
            {
                err += "- DLL REB not found.\n";
                btnREB.IsEnabled = false;
            }
            else
            {
                // When REB is the fourth usable module, it gets an extra 10 units of left margin.
                // The same rule applies to ETICS below.
                if (numProgAbilitatedAndPresent == 3) grdREB.Margin = new Thickness(grdREB.Margin.Left + 10, grdREB.Margin.Top, grdREB.Margin.Right, grdREB.Margin.Bottom);
                numProgAbilitatedAndPresent++;
            }

            // ETICS

            if (!launcherdataSQLite.AbilitationETICS)
            {
                for (int i = 0; i < this.wrapButtons.Children.Count; ++i)
                {
                    if (this.wrapButtons.Children[i] is Grid && ((Grid)this.wrapButtons.Children[i]).Name.Contains("ETICS"))
                    {
                        this.wrapButtons.Children.RemoveAt(i);
                        break;
                    }
                }
                btnEtics.IsEnabled = false;
                btnEticsEn = false;

                numProgNotAbilitated++;
            }
            else if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + launcherdataSQLite.DllETICS))
            {
                err += "- DLL ETICS not found.\n";
                btnEtics.IsEnabled = false;
            }
            else
            {
                if (numProgAbilitatedAndPresent == 3) grdETICS.Margin = new Thickness(grdETICS.Margin.Left + 10, grdETICS.Margin.Top, grdETICS.Margin.Right, grdETICS.Margin.Bottom);
                numProgAbilitatedAndPresent++;
            }

            // BUTTONS

            if (numProgAbilitatedAndPresent == 1)
            {
                // With exactly one usable module, its click handler is called directly.
                // automaticStart is set first so ACP receives true and InitLauncher skips showing
                // the window.
                automaticStart = true; 

                if (btnACP.IsEnabled) btnACP_Click(btnACP, new RoutedEventArgs());
                else if (btnMUF.IsEnabled) btnMUF_Click(btnMUF, new RoutedEventArgs());
                else if (btnMUC.IsEnabled) btnMUC_Click(btnMUC, new RoutedEventArgs());
                else if (btnREB.IsEnabled) btnREB_Click(btnREB, new RoutedEventArgs());
                else if (btnEtics.IsEnabled) btnEtics_Click(btnEtics, new RoutedEventArgs());
            }
            else if (numProgNotAbilitated >= 2) this.Height -= 140;

            wrapButtons.UpdateLayout();

            // Missing DLLs are reported together in one message after the layout is updated.
            if (err.Length > 0) System.Windows.MessageBox.Show(err);
        }
        /// <summary>
        /// An empty logo leaves the default image and background. The background colour comes from
        /// the logo bytes via GetLogoColor. The icon file is extracted into MUunpackDirectory on
        /// first use, so LoadData must have set that directory.
        /// </summary>
        void setCompanyLogo()
        {
            if (launcherdataSQLite.CompanyLogo.Length > 0)
            {
                BitmapImage bitmap = Helper.Helper.byteToBitmapImage(launcherdataSQLite.CompanyLogo);
                this.imgLogo.Source = bitmap;
                System.Drawing.Color logoColor = Helper.Helper.GetLogoColor(launcherdataSQLite.CompanyLogo);
                this.grdImgLogo.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(logoColor.A, logoColor.R, logoColor.G, logoColor.B));
            }
            // Client application icon
            if (!File.Exists(Helper.Helper.MUunpackDirectory + @"\launcherIcon.ico"))
            {
                Helper.Helper.ExtractIcon("Launcher", Helper.Helper.MUunpackDirectory, 0);
            }

            this.Icon = BitmapFrame.Create(new Uri(Helper.Helper.MUunpackDirectory + @"\launcherIcon.ico", UriKind.Absolute));
        }
        /// <summary>
        /// Each enabled module gets its own new ImageBrush, so setting one button's image never
        /// changes another's. Logo bytes that are null or empty fall back to the no_image resource.
        /// Buttons of modules that are not enabled are dimmed to 0.25 opacity, which
        /// btnProg_MouseOver uses to skip hover effects.
        /// </summary>
        void setButtonsBackground()
        {
            btnACP.Content = "";
            btnMUF.Content = "";
            btnMUC.Content = "";
            btnREB.Content = "";
            btnEtics.Content = "";

            ImageBrush buttonBackground = new ImageBrush();

            if (launcherdataSQLite.AbilitationACP)
            {
                if (launcherdataSQLite.ACP_button_logo != null && launcherdataSQLite.ACP_button_logo.Length > 0)
                    buttonBackground.ImageSource = Helper.Helper.byteToBitmapImage(launcherdataSQLite.ACP_button_logo);
                else buttonBackground.ImageSource = Helper.Helper.bitmapToBitmapImage(Properties.Resources.no_image);
                this.lblACP.Text = launcherdataSQLite.ACPName;
                mnuAcp.Header = launcherdataSQLite.ACPName;
                btnACP.Background = buttonBackground;
            }
            else btnACP.Opacity = 0.25;

            if (launcherdataSQLite.AbilitationMUF)
            {
                buttonBackground = new ImageBrush();
                if (launcherdataSQLite.MUF_button_logo != null && launcherdataSQLite.MUF_button_logo.Length > 0)
                    buttonBackground.ImageSource = Helper.Helper.byteToBitmapImage(launcherdataSQLite.MUF_button_logo);
                else buttonBackground.ImageSource = Helper.Helper.bitmapToBitmapImage(Properties.Resources.no_image);
                this.lblMUF.Text = launcherdataSQLite.MUFName;
                mnuMuf.Header = launcherdataSQLite.MUFName;
                btnMUF.Background = buttonBackground;
            }
            else btnMUF.Opacity = 0.25;

            if (launcherdataSQLite.AbilitationMUC)
            {
                buttonBackground = new ImageBrush();
                if (launcherdataSQLite.MUC_button_logo != null && launcherdataSQLite.MUC_button_logo.Length > 0)
                    buttonBackground.ImageSource = Helper.Helper.byteToBitmapImage(launcherdataSQLite.MUC_button_logo);
                else buttonBackground.ImageSource = Helper.Helper.bitmapToBitmapImage(Properties.Resources.no_image);
                this.lblMUC.Text = launcherdataSQLite.MUCName;
                mnuMuc.Header = launcherdataSQLite.MUCName;
                btnMUC.Background = buttonBackground;
            }
            else btnMUC.Opacity = 0.25;

            if (launcherdataSQLite.AbilitationREB)
            {
                buttonBackground = new ImageBrush();
                if (launcherdataSQLite.REB_button_logo != null && launcherdataSQLite.REB_button_logo.Length > 0)
                    buttonBackground.ImageSource = Helper.Helper.byteToBitmapImage(launcherdataSQLite.REB_button_logo);
                else buttonBackground.ImageSource = Helper.Helper.bitmapToBitmapImage(Properties.Resources.no_image);
                this.lblREB.Text = launcherdataSQLite.REBName;
                mnuReb.Header = launcherdataSQLite.REBName;
                btnREB.Background = buttonBackground;
            }
            else btnREB.Opacity = 0.25;

            if (launcherdataSQLite.AbilitationETICS)
            {
                buttonBackground = new ImageBrush();
                if (launcherdataSQLite.ETICS_button_logo != null && launcherdataSQLite.ETICS_button_logo.Length > 0)
                    buttonBackground.ImageSource = Helper.Helper.byteToBitmapImage(launcherdataSQLite.ETICS_button_logo);
                else buttonBackground.ImageSource = Helper.Helper.bitmapToBitmapImage(Properties.Resources.no_image);
                this.lblETICS.Text = launcherdataSQLite.ETICSName;
                mnuEtics.Header = launcherdataSQLite.ETICSName;
                btnEtics.Background = buttonBackground;
            }
            else btnEtics.Opacity = 0.25;
        }
        /// <summary>
        /// Unpacks or locates the four datafiles, then loads the SQLite data from the usrN folder
        /// and resolves the UI language. Both the error report and the language choice depend on
        /// that SQLite data, so they come after the load.
        /// </summary>
        void LoadData()
        {
            Helper.Helper.SQLiteUnpackDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\";

            string acpDatafileMdb = "datafile.mdb", rebDatafileMdb = "rebdatafile.mdb", muDatafileMdb = "mudatafile.mdb", eticsDatafileMdb = "eticsdatafile.mdb";
            bool acpPresent = DatafileLoad("ACP", "datafile-", acpDatafileMdb);
            bool rebPresent = DatafileLoad("REB", "rebdatafile-", rebDatafileMdb);
            bool mudPresent = DatafileLoad("MU", "mudatafile-", muDatafileMdb);
            bool eticsPresent = DatafileLoad("ETICS", "eticsdatafile-", eticsDatafileMdb);

            // Runs only when at least one archive was unzipped in this run. Finding no sqlite file
            // ends the program with code 1.
            if (manageSQLite && !SQLiteManagement()) Environment.Exit(1);

            Helper.Helper.ACPunpackDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\ACP\\";
            Helper.Helper.REBunpackDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\REB\\";
            Helper.Helper.ETICSunpackDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\ETICS\\";
            // The shared MU folder is used when its datafile exists. Otherwise the first present
            // folder among ACP, REB and ETICS is used. If none is present, the previous value is
            // kept.
            if (mudPresent) Helper.Helper.MUunpackDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\MU\\";
            else if (acpPresent) Helper.Helper.MUunpackDirectory = Helper.Helper.ACPunpackDirectory;
            else if (rebPresent) Helper.Helper.MUunpackDirectory = Helper.Helper.REBunpackDirectory;
            else if (eticsPresent) Helper.Helper.MUunpackDirectory = Helper.Helper.ETICSunpackDirectory;

            try
            {
                launcherdataSQLite.Load(Helper.Helper.SQLiteUnpackDirectory);
            }
            catch (FileNotFoundException)
            {
                // A missing database is fatal: the window is closed and the process ends with code
                // 1.
                MessageBox.Show("No SQLite database!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
                Environment.Exit(1);
            }

            showErrorMessages(acpPresent, rebPresent, mudPresent, eticsPresent, acpDatafileMdb, rebDatafileMdb, muDatafileMdb, eticsDatafileMdb);

            this.Title = launcherdataSQLite.launcherName;

            this.languages = CommonData.Language.GetAll(Helper.Helper.SQLiteUnpackDirectory);

            // A saved language of 0 means none has been chosen yet. The installer's culture is
            // tried first, then the default language from settings.
            if (this.userSettings != null && this.userSettings.savedLanguage == 0)
            {
                Language temp = new Language();
                string findLanguage = "";
                System.Globalization.CultureInfo getLanguage = Helper.Helper.getInstallerLanguage(launcherdataSQLite.launcherName);
                // Takes the part after "xx-". For example, "it-IT" gives "IT", which is then
                // matched against each language's Code.
                if(getLanguage != null) findLanguage = getLanguage.Name.Substring(3);
                if (!String.IsNullOrEmpty(findLanguage) && languages.Exists(x => x.Code == findLanguage)) temp = languages.SingleOrDefault(x => x.Code == findLanguage);
                else temp = languages.SingleOrDefault(x => x.ID == userSettings.defaultLanguage);

                this.selectedLanguage = temp;
                this.userSettings.savedLanguage = this.selectedLanguage.ID;
                this.SaveSettings();

                // The ACP settings receive the same language only if they have none of their own.
                if (this.ACPuserSettings != null && this.ACPuserSettings.savedLanguage == 0)
                {
                    this.ACPuserSettings.savedLanguage = this.selectedLanguage.ID;
                    this.settingsFileName = ACPsettingsFileName;
                    this.AcpSaveSettings();
                }
            }
            else if (this.userSettings != null && this.ACPuserSettings != null && (this.ACPuserSettings.savedLanguage != this.userSettings.savedLanguage))
            {
                this.userSettings.savedLanguage = this.ACPuserSettings.savedLanguage;
                this.SaveSettings();
            }

            this.selectedLanguage = languages.SingleOrDefault(x => x.ID == userSettings.savedLanguage);
            // Falls back to the default language when the saved ID matches no language in the
            // database.
            if (selectedLanguage == null) selectedLanguage = this.languages.SingleOrDefault(x => x.ID == userSettings.defaultLanguage);

            // The texts are read from language.mdb in the ACP unpack folder for the selected
            // language ID. TranslateForm then applies them to the menus.
            Helper.Helper.UpdateLangSetting(this.selectedLanguage, LanguageText.GetAll(Helper.Helper.ACPunpackDirectory + "\\language.mdb", this.selectedLanguage.ID.ToString(), ""), this.isDebug);
            this.TranslateForm();
        }

        /// <summary>
        /// Reports each enabled module whose datafile was not found. MUF and MUC share one MU
        /// datafile, so it is required when either is enabled.
        /// </summary>
        void showErrorMessages(bool acp, bool reb, bool mu, bool etics, string acpDatafileMdb, string rebDatafileMdb, string muDatafileMdb, string eticsDatafileMdb)
        {
            string err = "";
            if (launcherdataSQLite.AbilitationACP && !acp) err += "- No " + acpDatafileMdb + " found!\n";
            if (launcherdataSQLite.AbilitationREB && !reb) err += "- No " + rebDatafileMdb + " found!\n";
            if (launcherdataSQLite.AbilitationMUF || launcherdataSQLite.AbilitationMUC) if (!mu) err += "- No " + muDatafileMdb + " found!\n";
            if (launcherdataSQLite.AbilitationETICS && !etics) err += "- No " + eticsDatafileMdb + " found!\n";
            if (err.Length > 0) System.Windows.MessageBox.Show(err);
        }
        /// <summary>
        /// Searches only the immediate subfolders of the usrN folder, not the folder itself. It
        /// picks the most recently written file whose path contains "sqlite" and copies it up into
        /// the usrN folder, overwriting any earlier copy. The search starts from DateTime.MinValue,
        /// so any matching file qualifies.
        /// </summary>
        bool SQLiteManagement()
        {
            DateTime lastDate = new DateTime();
            string fileToUse = "";

            string[] directories = Directory.GetDirectories(Helper.Helper.SQLiteUnpackDirectory);
            foreach(string unpackDirectoryFound in directories)
            {
                string[] files = Directory.GetFiles(unpackDirectoryFound);
                foreach (string file in files)
                {
                    if (file.Contains("sqlite") && File.GetLastWriteTime(file) > lastDate)
                    {
                        lastDate = File.GetLastWriteTime(file);
                        fileToUse = file;
                    }
                }
            }
            if (fileToUse != "")
            {
                File.Copy(fileToUse, Helper.Helper.SQLiteUnpackDirectory + Path.GetFileName(fileToUse), true);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// If the module folder already exists, success only needs the .mdb file inside it.
        /// Otherwise an archive whose name starts with the given prefix is looked for first in the
        /// usrN folder, then in the executable directory, and is unzipped into the module folder.
        /// The trailing dash in the prefix keeps "datafile-" from matching "rebdatafile-1-2-3.zip".
        /// </summary>
        bool DatafileLoad(string programFolder, string datafilename, string mdbName)
        {
            unpackDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\" + programFolder;
            if (!Directory.Exists(unpackDirectory))
            {
                string[] files = Directory.GetFiles(Directory.GetParent(unpackDirectory).ToString());
                this.datafilePath = Array.Find(files, file => Path.GetFileName(file).ToLower().StartsWith(datafilename) && file.ToLower().EndsWith(".zip"));

                if (datafilePath == null || datafilePath == "")
                {
                    files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory);
                    this.datafilePath = Array.Find(files, file => Path.GetFileName(file).ToLower().StartsWith(datafilename) && file.ToLower().EndsWith(".zip"));
                    if (datafilePath == null || datafilePath == "")
                    {
                        return false;
                    }
                    // An archive found next to the executable is also copied into the usrN folder,
                    // where later runs and Update look for it. The unzip below still reads from
                    // the executable-directory copy.
                    File.Copy(datafilePath, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ZALVALOR\\ACP_SUITE\\usr" + userID + "\\" + Path.GetFileName(datafilePath));
                }
                Helper.Helper.unzipAll(datafilePath, unpackDirectory);
                // Any fresh unzip requests the SQLite copy step in LoadData.
                manageSQLite = true;
                launcherdataMDB.Filepath = unpackDirectory + mdbName;
                return true;
            }
            else
            {
                unpackDirectory = unpackDirectory + @"\";
                if (File.Exists(unpackDirectory + mdbName)) launcherdataMDB.Filepath = unpackDirectory + mdbName;
                else return false;
                return true;
            }
        }
        /// <summary>
        /// The numbers are keys passed to getWords, which returns text in the language set by
        /// UpdateLangSetting.
        /// </summary>
        public void TranslateForm()
        {
            this.mnuFile.Header = Helper.Helper.getWords("3");
            this.mnuInfo.Header = Helper.Helper.getWords("736");
            this.mnuExit.Header = Helper.Helper.getWords("118");
            this.mnuUpdate.Header = Helper.Helper.getWords("117");
            this.mnuVersion.Header = Helper.Helper.getWords("890");
        }
        /// <summary>
        /// Called only when the window will be shown. setCompanyLogo relies on MUunpackDirectory,
        /// which LoadData has already set.
        /// </summary>
        void InitForm()
        {
            this.setCompanyLogo();
            this.setButtonsBackground();
            this.setMenuItem();
        }
        void setMenuItem()
        {
            // Menu entries are removed only for modules that are not enabled. A module whose DLL
            // is missing keeps its entry.
            if (!this.btnAcpEn) this.mnuFile.Items.Remove(mnuAcp);
            if (!this.btnMufEn) this.mnuFile.Items.Remove(mnuMuf);
            if (!this.btnMucEn) this.mnuFile.Items.Remove(mnuMuc);
            if (!this.btnRebEn) this.mnuFile.Items.Remove(mnuReb);
            if (!this.btnEticsEn) this.mnuFile.Items.Remove(mnuEtics);

            this.mnuUpdate.Icon = new System.Windows.Controls.Image
            {
                Source = Helper.Helper.bitmapToBitmapImage(Helper.Helper.ImageBackgroundPolish(Properties.Resources.update1))
            };
        }
        /// <summary>
        /// Checks IsEnabled because abilitationCheck may call this directly and disables the button
        /// when the DLL is missing. ACP is the only module told whether it was auto-started. The
        /// form is passed to a DllSpawner, and neither object is kept here.
        /// </summary>
        private void btnACP_Click(object sender, RoutedEventArgs e)
        {
            bool acc = false;

            if (btnACP.IsEnabled)
            {

                if (automaticStart)
                {
                    acc = true;
                }
                WindowsFormsApplication1.frmProgram acp = new WindowsFormsApplication1.frmProgram(userID, Helper.Helper.ACPunpackDirectory, Helper.Helper.SQLiteUnpackDirectory, acc);
                DllSpawner dllSpawner = new DllSpawner(acp);

            }

        }
        /// <summary>
        /// Like the MUC handler, it opens the module with the user ID and the shared MU folder
        /// resolved in LoadData.
        /// </summary>
        private void btnMUF_Click(object sender, RoutedEventArgs e)
        {
            if (btnMUF.IsEnabled)
            {
                MUF.MainWindow muf = new MUF.MainWindow(userID, Helper.Helper.MUunpackDirectory);
                DllSpawner dllSpawner = new DllSpawner(muf);
            }
        }
        private void btnMUC_Click(object sender, RoutedEventArgs e)
        {
            if (btnMUC.IsEnabled)
            {
                MUC.MainWindow muc = new MUC.MainWindow(userID, Helper.Helper.MUunpackDirectory);
                DllSpawner dllSpawner = new DllSpawner(muc);
            }
        }
        /// <summary>
        /// Guarded by btnRebEn rather than IsEnabled. abilitationCheck clears that flag only when
        /// REB is not enabled.
        /// </summary>
        private void btnREB_Click(object sender, RoutedEventArgs e)
        {
            if (btnRebEn)
            {
                REB.MainWindow reb = new REB.MainWindow(userID, Helper.Helper.REBunpackDirectory);
                DllSpawner dllSpawner = new DllSpawner(reb);
            }
        }
        /// <summary>
        /// Guarded by btnEticsEn, which abilitationCheck clears only when ETICS is not enabled.
        /// </summary>
        private void btnEtics_Click(object sender, RoutedEventArgs e)
        {
            if (btnEticsEn)
            {
                ETICS.MainWindow etics = new ETICS.MainWindow(userID, Helper.Helper.ETICSunpackDirectory);
                DllSpawner dllSpawner = new DllSpawner(etics);
            }
        }
        /// <summary>
        /// Ends the whole process with code 0 after the user confirms, rather than just closing
        /// this window.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(Helper.Helper.getWords("262"), Helper.Helper.getWords("156"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                Environment.Exit(0);
            }


        }
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void mnuVersion_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Buttons dimmed below full opacity by setButtonsBackground get no hover effect. For
        /// full-opacity buttons, IsMouseOver decides whether to show or clear the black border and
        /// hand cursor.
        /// </summary>
        private void btnProg_MouseOver(object sender, MouseEventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Opacity >= 1)
            {
                if (btn.IsMouseOver)
                {
                    btn.BorderThickness = new Thickness(2);
                    btn.BorderBrush = Brushes.Black;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    btn.BorderThickness = new Thickness(0);
                    btn.BorderBrush = Brushes.Transparent;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }
        private void WinLauncher_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so other buttons are ignored
            // here.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Runs the same update path as startup, but with needResponse set to true. Update disables
        /// this menu item until the updater signals the end.
        /// </summary>
        private void mnuUpdate_Click(object sender, RoutedEventArgs e)
        {
            var t = Task.Factory.StartNew(() => { Update(true); });
        }
    }
}
