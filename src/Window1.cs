/*
 * Main window of a batch video converter. It builds its lists of output formats from XML profile
 * files and lets the user queue video files or DVD titles, each with an optional cut range. It
 * tunes bitrate, screen size, frame rate and audio from each profile through a 0–2 quality level,
 * and converts the checked items one at a time through BatchEncoder. Start runs SyncVideoProfile's
 * choices through SetXMLVideoProfile into g_sProfile and g_sExtension, then ConvertFileList or
 * ConvertDVDList queues one item. OnConvertProgress reports progress, and OnConvertStop advances
 * iCurConvertIndex and calls the list method again until the list ends. Around this sit trial and
 * registration state from RegSys, settings kept under the current-user registry key sAppRegKey, a
 * background update check, and user-facing texts read from an XML file in the application base
 * directory.
 */
using System;
using EMRegSysLib;
using System.Windows.Media;
namespace MobileHD {
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>

    public partial class Window1 : System.Windows.Window
    {
        //regSys Variables
        private int g_iMaxDemoDays = 3;     //number of wholes days it was possible to test the full-version 
        /// <summary>
        /// When both this and g_iMaxDemoDays are 0, the constructor treats the program as a full
        /// version: it creates no RegSys and hides the registration grid and button.
        /// </summary>
        private int g_iMaxTrialDays = 7;    //number of days the user can enter new serial numbers 

        //Classvariables
        private MediaReveal cMedia;
        /// <summary>
        /// Created in Window_Loaded and shared by every conversion; each queued item hands it this
        /// window together with the target folder, extension and profile XML.
        /// </summary>
        private BatchEncoder cEncoder;
        /// <summary>
        /// Stays null when both day limits are 0; in that case the constructor hides the register
        /// button and grid, which are the way into the handlers that read it.
        /// </summary>
        private RegSys oRegSys = null;
        /// <summary>
        /// True for the REGISTERED and REGISTEREDDEMO states; refreshRegistrationDialog and
        /// btnRegisterKey_Click rewrite it whenever they run.
        /// </summary>
        public bool g_bIsRegistered;
        /// <summary>
        /// Created by InitUpdate, which Window_Loaded calls before the automatic check starts it;
        /// btnUpdate_Click starts it only when it is idle.
        /// </summary>
        private System.ComponentModel.BackgroundWorker BackUpdate;
        /// <summary>
        /// True while a check started at load time is pending: completion then shows the update
        /// grid only if an update exists. When false, the grid is already open and completion fills
        /// in its text in either case.
        /// </summary>
        private bool bAutoUpdate; //automatic update to hide the wait mask...
        /// <summary>
        /// Set by BackUpdate_DoWork when a newer version is found; btnUpdateDownload_Click starts
        /// it through the shell.
        /// </summary>
        private string sUpdateLink; //link to new Version Download..
        private UpdateState m_eUpdateState;
        /// <summary>
        /// Written only on the worker thread and only ever set to true, so once a check finds an
        /// update it stays true for the window's lifetime.
        /// </summary>
        private bool m_bUpdateAvailable = false; //update is available...
        private System.ComponentModel.BackgroundWorker SplashWorker;

        //Variable
        //App
        public string g_sAppTitle;
        /// <summary>
        /// Set in the constructor to a fixed name; it forms the second level of sAppRegKey and of
        /// the GetInstallVersion key, and is passed to the update check.
        /// </summary>
        public string g_sAppCompany;
        /// <summary>
        /// Written by SetXMLVideoProfile from the profile's sFileExt default and passed to the
        /// encoder with each item.
        /// </summary>
        private string g_sExtension = null;
        /// <summary>
        /// Holds the whole modified profile document as XML text after SetXMLVideoProfile; each
        /// queued item receives this text.
        /// </summary>
        private string g_sProfile = null;
        //GUI//
        private bool bAppInitialized = false;

        /// <summary>
        /// Outcome of the update check as BackUpdate_DoWork classifies it.
        /// </summary>
        public enum UpdateState
        {
            NoVersionFound,
            NoNewVersionFound,
            NewVersionFound
        }

        //Convert
        private string stdFileFilter = "*.avi, *.asf, *.flv, *.divx, *.wmv, *.mkv, *.mov, *.mpg, *.mpeg, *.ts, *.mts, *.m2ts, *.mp4, *.3gp, *.3g2, *.rm, *.dvr, *.pvr, *.tp0, *.tod, *.vro, *.mod|*.avi;*.asf;*.flv;*.divx;*.wmv;*.mkv;*.mov;*.mpg;*.mpeg;*.ts;*.mts;*.m2ts;*.mp4;*.3gp;*.3g2;*.rm;*.dvr;*.pvr;*.tp0;*.tod;*.vro;*.mod|*.*|*.*";
        /// <summary>
        /// Personal documents folder, always ending in a backslash; it is the default target folder
        /// shown in TextboxConvertPath.
        /// </summary>
        private string stdUserFolder;
        /// <summary>
        /// Profiles folder ending in a backslash; Window_Loaded appends "Video\" to find the
        /// profile XML files.
        /// </summary>
        private string stdProfilePath;

        /// <summary>
        /// Output path last reported by OnConvertProgress; after a cancel the finishing branch
        /// deletes this file and then clears the field.
        /// </summary>
        private string sCurConvertPath = null;
        /// <summary>
        /// List position of the item being converted; the skip loops in ConvertFileList and
        /// ConvertDVDList and OnConvertStop move it forward, and the finishing branch sets it back
        /// to 0.
        /// </summary>
        private int iCurConvertIndex = 0;
        private int iListFileCount = 0;
        /// <summary>
        /// Guards btnStart_Click against a second run; set just before the first item is queued and
        /// cleared when the list ends, on Cancel or on Done.
        /// </summary>
        private bool bConverting = false;
        /// <summary>
        /// Set by Cancel; the next list step then takes the finishing branch instead of queueing
        /// another item, and deletes the partial output.
        /// </summary>
        private bool bConvertCanceled = false;

        /// <summary>
        /// Which input list is active; every handler that can work on either list branches on it.
        /// </summary>
        private enum eSOURCE_TYPE
        {
            SOURCE_TYPE_NONE = -1,
            SOURCE_TYPE_FILE = 0,
            SOURCE_TYPE_DVD = 1
        };

        //registry key
        private string sAppRegKey;

        /// <summary>
        /// Starts at file input; btnOpenVideoDVD_Click switches it to DVD, and
        /// btnOpenVideoFile_Click and addVideoFile switch it back.
        /// </summary>
        private eSOURCE_TYPE eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;
        /// <summary>
        /// Looks up cover pictures for the info overlay; the results are cached in each item's
        /// CoverLink.
        /// </summary>
        private CCoverFind findCover = new CCoverFind();

        /// <summary>
        /// Count of checked items when a run starts; OnConvertProgress divides the overall progress
        /// by it.
        /// </summary>
        private int iSelectedAll = 0;
        /// <summary>
        /// 1-based number of the item now converting, increased as each item is queued; used for
        /// the "n / total" text and the overall bar.
        /// </summary>
        private int iSelectedCur = 0;

        /// <summary>
        /// Video bitrate minimum, midpoint and maximum read from the profile by SyncVideoProfile.
        /// </summary>
        private int iVminBitrate;
        private int iVmedBitrate;
        private int iVmaxBitrate;
        /// <summary>
        /// First, middle (count / 2) and last screen-size names from the profile's device list.
        /// </summary>
        private string sScrMinSize;
        private string sScrMedSize;
        private string sScrMaxSize;
        /// <summary>
        /// First, middle and last frame rates from the profile, after dividing by 1000.
        /// </summary>
        private double dMinFps;
        private double dMedFps;
        private double dMaxFps;
        /// <summary>
        /// First, middle and last audio bitrates from the profile list; the bitrate combo shows
        /// these three when the list has three or more.
        /// </summary>
        private int iAminBitrate;
        private int iAmedBitrate;
        private int iAmaxBitrate;
        private string sAdefSamplerate;
        private string sAdefChannels;
        /// <summary>
        /// Set by a double-click on the header; the next list mouse-up only clears it, so the
        /// release of that double-click does not open a file.
        /// </summary>
        private bool bSwitchToMax = false;

        /// <summary>
        /// Cut dialog positions, which CalculateValues formats as seconds; 0 counts as unset.
        /// </summary>
        private double dStartPosition = 0;
        private double dStopPosition = 0;
        /// <summary>
        /// Stop minus start as last computed by CalculateValues; btnSaveCut_Click saves nothing
        /// while it is 0 or below.
        /// </summary>
        private double dDuration = 0;
        /// <summary>
        /// Time Start was pressed; OnConvertProgress measures elapsed time from it to estimate the
        /// remaining time.
        /// </summary>
        private System.DateTime dtConStartTime;
        private System.DateTime dtConCurTime;
        private System.DateTime dtConStopTime;
        /// <summary>
        /// Version text from GetInstallVersion, or null if that call threw; shown in the about box
        /// and passed to the update check.
        /// </summary>
        public string sAPPINSTALL_VERSION = null;
        

        /// <summary>
        /// Sets up paths, titles, the splash and the registration state. The profile list, encoder
        /// and saved settings are loaded later, in Window_Loaded, after the controls exist.
        /// </summary>
        public Window1()
        {
            this.InitializeComponent();

            //Initialize Path to Users Directory
            stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Remove(0, Length - 1) keeps only the last character, for example "s" from
            // "C:\Users\x\Documents". A backslash is appended only when that character is not one.
            string stdBackslash = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (stdBackslash != @"\")
            {
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\";
            }
            else
            {
                //No Backslash
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            //Eingabepfad
            TextboxConvertPath.Text = stdUserFolder;

            // These three option rows stay collapsed; nothing else in this class makes them
            // visible.
            stackKeepResolution.Visibility = System.Windows.Visibility.Collapsed;
            stackKeepFramerate.Visibility = System.Windows.Visibility.Collapsed;
            stackEnhanceMode.Visibility = System.Windows.Visibility.Collapsed;

            //get Appname
            System.Reflection.AssemblyTitleAttribute assemblyTitleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Reflection.AssemblyTitleAttribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            // The assembly title is the product name used for the window title, the labels and
            // every registry path below.
            string sAppName = assemblyTitleAttribute.Title;
            g_sAppTitle = assemblyTitleAttribute.Title;
            g_sAppCompany = "Ralbevel Media";
            // For example "Software\<company>\<title>"; settings live in its "Settings" subkey
            // under the current user.
            sAppRegKey = "Software" + @"\" + g_sAppCompany + @"\" + g_sAppTitle;

            Title = sAppName;
            LogoText.Text = sAppName;
            txtProduct.Text = sAppName;

            try
            {
                // Must run after g_sAppCompany and g_sAppTitle are set, because GetInstallVersion
                // builds its registry path from them. It already catches its own errors; this
                // catch covers anything else.
                sAPPINSTALL_VERSION = GetInstallVersion();
            }
            catch
            {
                sAPPINSTALL_VERSION = null;
            }
            //ProfilePath
            stdProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Per-user roaming profiles folder: <AppData>\<company>\<title>\Profiles\.
            stdProfilePath = stdProfilePath + @"\" + "Ralbevel Media" + @"\" + g_sAppTitle + @"\" + "Profiles" + @"\";
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(stdProfilePath);
            // The common application-data location is used only when the per-user folder is
            // missing, and it is not checked itself; Window_Loaded shows a message if its Video
            // subfolder does not exist.
            if (!dirInfo.Exists)
            {
                stdProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                stdProfilePath = stdProfilePath + @"\" + "Ralbevel Media" + @"\" + g_sAppTitle + @"\" + "Profiles" + @"\";
            }

            //Splash anzeigen?
            bool bSplash = true;
            // A missing key gives a null rkSettings, and a missing or non-DWORD value fails the
            // cast; either way the exception is swallowed and the splash is shown.
            try
            {
                //Open RegKey
                string sKeyPath = sAppRegKey + @"\" + "Settings";
                Microsoft.Win32.RegistryKey rkSettings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sKeyPath);
                Int32 nHideSplash = (Int32)rkSettings.GetValue("HideSplash");
                if (nHideSplash == 1)
                {
                    bSplash = false;
                }
            }
            catch
            {
            }

            if ( bSplash )
            {
                // Blocks the constructor for two seconds while the splash window is up.
                ShowSplash();
            }

            RegSys.RegStates regState;
            // Both limits 0 marks a full version, so RegSys is never created and oRegSys stays
            // null.
            if (g_iMaxDemoDays == 0 && g_iMaxTrialDays == 0)
            {
                //die anwendung ist ein vollversion
                gridRegistration.Visibility = System.Windows.Visibility.Hidden;
                btnRegister.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                //Demomode Config./
                oRegSys = new RegSys(g_iMaxDemoDays, g_iMaxTrialDays);
                // Read once here; later refreshes ask oRegSys for the current state again.
                regState = oRegSys.RegState;
                if (regState == RegSys.RegStates.REGISTERED)
                {
                    gridRegistration.Visibility = System.Windows.Visibility.Hidden;
                    btnRegister.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    btnRegister.Visibility = System.Windows.Visibility.Visible;
                    // Fills the texts and the day counter before the grid is shown, so the grid
                    // never appears with stale values.
                    refreshRegistrationDialog(regState);
                    gridRegistration.Visibility = System.Windows.Visibility.Visible;
                }
                // A demo key (REGISTEREDDEMO) counts as registered, just like a full key.
                if (regState == RegSys.RegStates.REGISTERED || regState == RegSys.RegStates.REGISTEREDDEMO)
                {
                    g_bIsRegistered = true;
                }
                else
                {
                    g_bIsRegistered = false;
                }
            }

            //URLs if necessary
            //Get Appname
            System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Reflection.AssemblyTitleAttribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            string sAppTitle = titleAttribute.Title;
            // Same path as sAppRegKey, built again here from a second title lookup.
            string rkKey = @"Software\Ralbevel Media\" + sAppTitle;

            Microsoft.Win32.RegistryKey rkApp = null;
            string sUrl = null;

            //Trial-URL
            rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(rkKey);
            // OpenSubKey returns null when the key is missing, so GetValue throws; the empty catch
            // leaves sUrl null and the local-machine key is tried next.
            try
            {
                sUrl = rkApp.GetValue("TrialURL").ToString();
            }
            catch
            {
            }
            // Only a failed current-user lookup falls through to the local-machine hive.
            if (sUrl == null)
            {
                //Local-Machine
                rkApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rkKey);
                try
                {
                    sUrl = rkApp.GetValue("TrialURL").ToString();
                }
                catch
                {
                }
            }

            ////Trial-URL nicht verfügbar
            if (sUrl == null)
            {
                // Hidden only when neither hive has a TrialURL value.
                this.btnGetTrialKey.Visibility = System.Windows.Visibility.Hidden;
            }

            // Reset so that a TrialURL found above cannot make the BuyURL check pass.
            sUrl = null;

            //BuyURL
            rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(rkKey);
            try
            {
                sUrl = rkApp.GetValue("BuyURL").ToString();
            }
            catch
            {
            }
            if (sUrl == null)
            {
                //Local-Machine
                rkApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rkKey);
                try
                {
                    sUrl = rkApp.GetValue("BuyURL").ToString();
                }
                catch
                {
                }
            }

            //BuyURL nicht verfügbar
            if (sUrl == null)
            {
                // Hidden only when neither hive has a BuyURL value.
                this.btnBuyNow.Visibility = System.Windows.Visibility.Hidden;
            }

        }
        /// <summary>
        /// Shows the splash window, blocks the calling thread for 2000 ms, then closes the window.
        /// </summary>
        private void ShowSplash()
        {

            //SplashScreen
            WindowSplash splash = new WindowSplash();
            splash.Show();
            System.Threading.Thread.Sleep(2000);

            splash.Close();
            
        }

        /// <summary>
        /// Runs once the controls exist. The update worker is created before anything starts it,
        /// and cMedia and cEncoder before any file can be added. The profile list is filled before
        /// SyncVideoProfile reads it, and bAppInitialized is set before LoadSettings so the change
        /// handlers respond to the stored values.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // ServiceManager.Instance is given the same demo and trial limits as RegSys before its
            // upgrade check.
            Ralbevel.Common.ServiceManager.Instance.Init(g_iMaxDemoDays, g_iMaxTrialDays);
            Ralbevel.Common.ServiceManager.Instance.CheckForUpgrade();

            //Initialize update...
            InitUpdate();
                        
            //Initialize mini player
            contrMiniPlayer.InitMiniPlayer();
            //Initialize cut player
            contrCutPlayer.ShowCutPlayer(true);

            //Initialize mediareveal....
            cMedia = new MediaReveal();

            //Initialize encoder
            cEncoder = new BatchEncoder();

            //Initialize Profiles/Format menu
            comboFormat.Items.Clear();

            //Folder of Profiles....
            string stdFolder = stdProfilePath + @"Video\";
            // Video profiles are the XML files in the Video subfolder of stdProfilePath.
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(stdFolder);
            if (!dir.Exists)
            {
                // The combo then stays empty, and SyncVideoProfile returns at once on an empty
                // list.
                System.Windows.MessageBox.Show("Profiles folder not found");
            }
            else
            {
                //Get Files of profiles...
                System.IO.FileInfo[] fileListVideo = dir.GetFiles("*.xml");
                // One combo entry per profile file. Its Content is the root element's sName
                // attribute and its Tag is the full file path, which SyncVideoProfile and
                // SetXMLVideoProfile load again later. A file that fails to load or lacks sName
                // throws out of this handler.
                foreach (System.IO.FileInfo stdFile in fileListVideo)
                {
                    string stdPath = stdFolder + stdFile.Name;

                    System.Xml.XmlDocument xmlProfile = new System.Xml.XmlDocument();
                    xmlProfile.Load(stdPath);
                    System.Xml.XmlElement xmlElement = xmlProfile.DocumentElement;
                    System.Xml.XmlNode node = xmlElement.SelectSingleNode("@sName");
                    string stdProfileName = node.Value;

                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                    item.Content = stdProfileName;
                    item.Tag = stdPath;

                    comboFormat.Items.Add(item);
                }
            }

            // bAppInitialized is still false here, so comboFormat_SelectionChanged ignores this
            // change and the explicit SyncVideoProfile below does the work.
            comboFormat.SelectedIndex = 0;
            // 1 is the middle of the 0–2 quality scale: SyncVideoProfile then picks each profile's
            // middle bitrate, size and frame rate.
            qualitySlider.Value = 1;
            SyncVideoProfile();

            //Set AppInitialized-Var...
            bAppInitialized = true;

            //read setting...
            LoadSettings();

            // Assembly version first; it is replaced by the install version whenever
            // GetInstallVersion returned one.
            txtVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (sAPPINSTALL_VERSION != null)
            {
                //installversion speicher anzeigen
                txtVersion.Text = sAPPINSTALL_VERSION;
            }

            System.Reflection.AssemblyCopyrightAttribute copyrightAttribute = (System.Reflection.AssemblyCopyrightAttribute)System.Reflection.AssemblyCopyrightAttribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCopyrightAttribute));

            txtCopyright.Text = copyrightAttribute.Copyright;

            //Auto-Update?
            if (checkAutoUpdate.IsChecked == true)
            {
                // Marks the check as automatic, so completion shows the update grid only when a
                // newer version is found.
                bAutoUpdate = true;
                BackUpdate.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Stops any running encode before the settings are written.
        /// </summary>
        private void Window_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
            cEncoder.Abort();
            SaveSettings();
        }

        /// <summary>
        /// A double-click on the header toggles between maximized and normal; a single press starts
        /// a window drag.
        /// </summary>
        private void HeaderGrid_MouseLeftButtonDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //Windows Dragg
            if (e.ClickCount == 2)
            {
                // Makes the next list mouse-up a no-op, so the double-click is not also taken as a
                // click on a list row.
                bSwitchToMax = true;

                //Double-click
                if (this.WindowState == System.Windows.WindowState.Maximized)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                }
                else
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
            }
            else
            {
                this.DragMove();
            }
        }

        private void btnClose_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {

            //Close
            this.Close();
        }
        /// <summary>
        /// Toggles between maximized and normal; a minimized window becomes maximized.
        /// </summary>
        private void btnMax_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {

            //Min/Max
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }
        private void btnMin_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Minimize Window
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Window_KeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens help the same way the help button does; btnHelp_Click does not read its
            // arguments.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                btnHelp_Click(null, null);
            }
        }

        /// <summary>
        /// Loads the UI text XML and shows the remaining demo days on a bar from 0 to
        /// OverallDemoDays. It then shows exactly one of four status texts, filled from a format
        /// template. A REGISTERED state matches no case, so the texts keep their previous
        /// visibility.
        /// </summary>
        private void refreshRegistrationDialog(RegSys.RegStates regState)
        {
            System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
            System.Xml.XmlElement xmlElementMobileHD;
            System.Xml.XmlNode xmlSEMSowNode;
            //Load XML Doc
            string stdPath;
            stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory is joined directly with the file name, so it is expected to end with a
            // separator.
            stdPath += "MobileHD.xml";

            xmlMobileHD.Load(stdPath);
            xmlElementMobileHD = xmlMobileHD.DocumentElement;

            progDemoDays.Minimum = 0;
            progDemoDays.Maximum = oRegSys.OverallDemoDays;
            // Example: 3 overall days with 1 remaining fills the bar to one third.
            progDemoDays.Value = oRegSys.RemainingDemoDays;
            txt_iRemainingDays.Text = oRegSys.RemainingDemoDays.ToString();

            switch (regState)
            {
                case RegSys.RegStates.FREEDEMO:
                    txt_DemoMode.Visibility = System.Windows.Visibility.Visible;
                    txt_DemoExpired.Visibility = System.Windows.Visibility.Hidden;
                    txt_TrialMode.Visibility = System.Windows.Visibility.Hidden;
                    txt_TrialExpired.Visibility = System.Windows.Visibility.Hidden;

                    xmlSEMSowNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Registration/@TXT_INFO_DEMOMODE");
                    // Template placeholders: {0} is the remaining demo days and {1} is
                    // MaxTrialDays.
                    txt_DemoMode.Text = string.Format(xmlSEMSowNode.Value, oRegSys.RemainingDemoDays, oRegSys.MaxTrialDays);

                    g_bIsRegistered = false;
                    break;
                case RegSys.RegStates.REGISTEREDDEMO:
                    txt_DemoMode.Visibility = System.Windows.Visibility.Hidden;
                    txt_DemoExpired.Visibility = System.Windows.Visibility.Hidden;
                    txt_TrialMode.Visibility = System.Windows.Visibility.Visible;
                    txt_TrialExpired.Visibility = System.Windows.Visibility.Hidden;
                    // Once a demo key is in use, the get-trial-key button is removed from the
                    // layout.
                    btnGetTrialKey.Visibility = System.Windows.Visibility.Collapsed;

                    xmlSEMSowNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Registration/@TXT_INFO_TRIALMODE");
                    // Only {0}, the remaining days, is supplied to this template.
                    txt_TrialMode.Text = string.Format(xmlSEMSowNode.Value, oRegSys.RemainingDemoDays);

                    g_bIsRegistered = true;
                    break;
                case RegSys.RegStates.FREEDEMO_EXPIRED:
                    txt_DemoMode.Visibility = System.Windows.Visibility.Hidden;
                    txt_DemoExpired.Visibility = System.Windows.Visibility.Visible;
                    txt_TrialMode.Visibility = System.Windows.Visibility.Hidden;
                    txt_TrialExpired.Visibility = System.Windows.Visibility.Hidden;

                    xmlSEMSowNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Registration/@TXT_INFO_DEMOEXPIRED");
                    // Only this case guards its formatting; a missing node or a bad template
                    // leaves the previous text in place.
                    try
                    {
                        txt_DemoExpired.Text = string.Format(xmlSEMSowNode.Value, oRegSys.MaxTrialDays);
                    }
                    catch
                    {
                    }

                    // In both expired states the continue button is disabled, so the grid cannot
                    // be dismissed that way.
                    btnRegisterContinue.IsEnabled = false;
                    g_bIsRegistered = false;
                    break;
                case RegSys.RegStates.REGISTEREDDEMO_EXPIRED:
                    txt_DemoMode.Visibility = System.Windows.Visibility.Hidden;
                    txt_DemoExpired.Visibility = System.Windows.Visibility.Hidden;
                    txt_TrialMode.Visibility = System.Windows.Visibility.Hidden;
                    txt_TrialExpired.Visibility = System.Windows.Visibility.Visible;
                    this.btnGetTrialKey.Visibility = System.Windows.Visibility.Collapsed;

                    xmlSEMSowNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Registration/@TXT_INFO_TRIALEXPIRED");
                    // The expired-trial template gets OverallDemoDays as {0}.
                    txt_TrialExpired.Text = string.Format(xmlSEMSowNode.Value, oRegSys.OverallDemoDays);

                    btnRegisterContinue.IsEnabled = false;
                    g_bIsRegistered = false;
                    break;
            }
        }

        private void _CheckRegistration()
        {
        }

        private void btnRegisterKey_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Returns silently unless all five boxes hold at least six characters.
            if (this.inputSerial1.Text.Length < 6 || this.inputSerial2.Text.Length < 6 || this.inputSerial3.Text.Length < 6 || this.inputSerial4.Text.Length < 6 || this.inputSerial5.Text.Length < 6)
            {
                return;
            }

            // Five groups of six give "AAAAAA-BBBBBB-CCCCCC-DDDDDD-EEEEEE", 34 characters, the
            // same length the clipboard paste accepts.
            string stdKey = inputSerial1.Text + "-" + inputSerial2.Text + "-" + inputSerial3.Text + "-" + inputSerial4.Text + "-" + inputSerial5.Text;
            try
            {
                // Semicolons, colons and spaces are stripped from the joined key before it is
                // checked.
                stdKey = stdKey.Replace(";", "");
            }
            catch
            {
            }
            try
            {
                stdKey = stdKey.Replace(":", "");
            }
            catch
            {
            }
            try
            {
                stdKey = stdKey.Replace(" ", "");
            }
            catch
            {
            }

            System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
            System.Xml.XmlElement xmlElementMobileHD;

            //Load XML Doc
            string stdPath;
            stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
            stdPath += "MobileHD.xml";

            xmlMobileHD.Load(stdPath);
            xmlElementMobileHD = xmlMobileHD.DocumentElement;

            // DEMOKEY closes the grid and keeps the register button; FULLKEY closes both;
            // ALREADY_DEMO and INVALID leave the grid open and only set the flag.
            switch (oRegSys.registerKey(stdKey))
            {
                case RegSys.KeyType.DEMOKEY:
                    gridRegistration.Visibility = System.Windows.Visibility.Hidden;
                    g_bIsRegistered = true;
                    break;
                case RegSys.KeyType.ALREADY_DEMO:
                    g_bIsRegistered = true;
                    break;
                case RegSys.KeyType.FULLKEY:
                    gridRegistration.Visibility = System.Windows.Visibility.Hidden;
                    btnRegister.Visibility = System.Windows.Visibility.Hidden;
                    g_bIsRegistered = true;
                    break;
                case RegSys.KeyType.INVALID:
                    g_bIsRegistered = false;
                    break;
            }

            // Redraws the texts from the state after the attempt. ShowVideoWindow then shows the
            // players only if the grid was closed, because it returns while gridRegistration is
            // visible.
            refreshRegistrationDialog(oRegSys.RegState);
            ShowVideoWindow();

        }

        private void btnInsertFromClipboard_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Insert from Clipboard
            if (System.Windows.Clipboard.GetDataObject().GetDataPresent(System.Windows.DataFormats.Text))
            {
                //Text Format...
                string stdText = System.Windows.Clipboard.GetDataObject().GetData(System.Windows.DataFormats.Text).ToString();
                // Only text exactly 34 characters long is accepted, such as five 6-character
                // groups joined by four dashes.
                if (stdText.Length != 34)
                {
                    return;
                }
                string[] tmpSerial = stdText.Split('-');
                // Requires exactly five dash-separated parts; the group lengths are not checked
                // here, so 7+5+6+6+6 also fits, but btnRegisterKey_Click later rejects any group
                // shorter than six.
                if (tmpSerial.Length != 5)
                {
                    return;
                }

                inputSerial1.Text = tmpSerial[0];
                inputSerial2.Text = tmpSerial[1];
                inputSerial3.Text = tmpSerial[2];
                inputSerial4.Text = tmpSerial[3];
                inputSerial5.Text = tmpSerial[4];

            }
        }

        /// <summary>
        /// Looks for BuyURL in a fixed vendor subkey that ends in the app title and "\0", first
        /// under local machine and then under current user. It falls back to the app's own
        /// current-user key, and opens whatever it finds.
        /// </summary>
        private void btnBuyNow_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //BuyURL
            System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Reflection.AssemblyTitleAttribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            string sAppTitle = titleAttribute.Title;

            string sUrl = null;

            string rkKey = @"Software\Digital River\SoftwarePassport\Ralbevel Media GmbH\" + sAppTitle + @"\0";
            Microsoft.Win32.RegistryKey rkLocalMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rkKey);
            Microsoft.Win32.RegistryKey rkCurrentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(rkKey);
            // A null key or a missing value throws inside the try, which moves on to the next
            // source.
            try
            {
                sUrl = rkLocalMachine.GetValue("BuyURL").ToString();
            }
            catch
            {
                try
                {
                    sUrl = rkCurrentUser.GetValue("BuyURL").ToString();
                }
                catch
                {
                }
            }
            if (sUrl == null)
            {
                Microsoft.Win32.RegistryKey rkCompany = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.sAppRegKey);
                try
                {
                    sUrl = rkCompany.GetValue("BuyURL").ToString();
                }
                catch
                {
                }
            }
            // If every source failed, sUrl is null and GoToWebPage's catch absorbs the failed
            // start.
            this.GoToWebPage(sUrl);

        }

        private void btnGetTrialKey_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //TrialURL
            string sUrl = null;

            // Reads TrialURL only from the current-user app key, while the constructor also tried
            // local machine when deciding whether to show this button.
            Microsoft.Win32.RegistryKey rkCompany = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.sAppRegKey );
            try
            {
                sUrl = rkCompany.GetValue("TrialURL").ToString();
            }
            catch
            {
            }
            this.GoToWebPage(sUrl);

        }

        private void btnAbout_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Menu Popups schließen
            CloseMenuWindows();

            // Hides the native player windows before the overlay is shown.
            HideVideoWindow();
            gridAbout.Visibility = System.Windows.Visibility.Visible;

        }
        private void btnAboutOK_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            gridAbout.Visibility = System.Windows.Visibility.Hidden;

            // ShowVideoWindow brings the players back only if no other overlay is still visible.
            ShowVideoWindow();
        }
        private void btnAboutLink_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Go to Webpage
            GoToWebPage("http://www.ralbevel.example");
        }
        private void btnHelp_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Open Help
            string stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
            System.Diagnostics.Process prHelp = new System.Diagnostics.Process();
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(stdPath);
            // Opens the first .chm that GetFiles returns from the program folder; with none,
            // indexing element 0 throws and the handler returns.
            System.IO.FileInfo[] fileList = dir.GetFiles("*.chm");
            string stdName = null;
            try
            {
                stdName = fileList[0].Name;
            }
            catch
            {
                return;
            }

            prHelp.StartInfo.FileName = stdPath + stdName;

            try
            {
                // Started through the shell with the full file path; a failed start is ignored.
                prHelp.Start();
            }
            catch
            {
            }
        }
        private void btnSettings_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Menu Popups schließen...
            CloseMenuWindows();

            HideVideoWindow();
            // The settings overlay shows the checkboxes LoadSettings and SaveSettings persist:
            // start maximized, hide splash and auto-update.
            gridSettings.Visibility = System.Windows.Visibility.Visible;
        }
        private void btnCloseSettings_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {

            gridSettings.Visibility = System.Windows.Visibility.Hidden;

            ShowVideoWindow();
        }

        //Update
        private void btnUpdate_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Menu Popups schließen...
            CloseMenuWindows();
            // The update overlay covers the player area, so both player windows are hidden first.
            HideVideoWindow();

            //Load XML Doc
            string stdPath;
            stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
            stdPath += "MobileHD.xml";

            System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
            System.Xml.XmlElement xmlElementMobileHD;

            xmlMobileHD.Load(stdPath);
            xmlElementMobileHD = xmlMobileHD.DocumentElement;
            System.Xml.XmlNode xmlTextNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Update/@UPDATE_TXT_CONNECTING");
            // This connecting text stays until BackUpdate_RunWorkerCompleted replaces it.
            this.txtUpdateText.Text = xmlTextNode.Value;

            // Marks the check as manual so RunWorkerCompleted fills the open dialog. A check that
            // is still running, such as the automatic one at start, reports there too.
            this.bAutoUpdate = false;
            if (!this.BackUpdate.IsBusy)
            {
                this.BackUpdate.RunWorkerAsync();
            }
            // The grid opens straight away; the worker's completion fills in its final text.
            this.gridUpdate.Visibility = System.Windows.Visibility.Visible;

        }
        private void btnUpdateHompage_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Go to our homepage
            string stdPage = "http://www.ralbevel.example";
            GoToWebPage(stdPage);
        }
        private void btnUpdateDownload_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //open broswer to this page...

            System.Diagnostics.Process prNewPage = new System.Diagnostics.Process();
            // sUpdateLink is null until a check has found a newer version; starting with it then
            // fails and the catch ignores that.
            prNewPage.StartInfo.FileName = sUpdateLink;
            try
            {
                prNewPage.Start();
            }
            catch
            {
            }


        }
        private void btnUpdateOK_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            gridUpdate.Visibility = System.Windows.Visibility.Hidden;

            ShowVideoWindow();
        }
        //Registration
        private void btnRegister_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Menu Popups schließen...
            CloseMenuWindows();

            //SerialNumber setzen
            inputSerial1.Text = "";
            // Clears all five serial boxes so each opening starts empty.
            inputSerial2.Text = "";
            inputSerial3.Text = "";
            inputSerial4.Text = "";
            inputSerial5.Text = "";

            //SerialNumber setzen
            refreshRegistrationDialog(oRegSys.RegState);
            // Reads oRegSys, so this path needs the RegSys object that the constructor creates
            // whenever a day limit is nonzero.
            HideVideoWindow();
            gridRegistration.Visibility = System.Windows.Visibility.Visible;


        }
        private void btnRegisterContinue_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            gridRegistration.Visibility = System.Windows.Visibility.Hidden;

            ShowVideoWindow();
        }

        /// <summary>
        /// Hides the about, settings and update overlays; the registration grid is left as it is.
        /// </summary>
        private void CloseMenuWindows()
        {

            //Close Menu Windows                     
            gridAbout.Visibility = System.Windows.Visibility.Hidden;
            gridSettings.Visibility = System.Windows.Visibility.Hidden;
            gridUpdate.Visibility = System.Windows.Visibility.Hidden;

        }

        private string GetInstallVersion()
        {
            string stdVersion = null;
            
            //read xml file
            string stdPath;
            stdPath = System.AppDomain.CurrentDomain.BaseDirectory + @"install.xml";
            
            try
            {
                System.Xml.XmlDocument xmlInstall = new System.Xml.XmlDocument();
                xmlInstall.Load(stdPath);
                System.Xml.XmlElement xmlElementMain = xmlInstall.DocumentElement;
                stdVersion = xmlElementMain.SelectSingleNode("/InstallData/Version/@Value").Value;
            }
            catch
            {
                stdVersion = null;
            }

            if (stdVersion == null)
            {
                try
                {
                    // Needs g_sAppCompany and g_sAppTitle, which the constructor sets before
                    // calling this method.
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\" + this.g_sAppCompany + @"\" + this.g_sAppTitle);
                    stdVersion = rk.GetValue("InstallVersion").ToString();
                }
                catch
                {
                    stdVersion = null;
                }

            }

            if (stdVersion == null)
            {
                try
                {
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + this.g_sAppCompany + @"\" + this.g_sAppTitle);
                    stdVersion = rk.GetValue("InstallVersion").ToString();
                }
                catch
                {
                    stdVersion = null;
                }

            }
            if (stdVersion == null)
            {
                stdVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            return stdVersion;
        }

        /// <summary>
        /// Wires the worker's handlers; it must run before any RunWorkerAsync on BackUpdate.
        /// </summary>
        private void InitUpdate()
        {
            BackUpdate = new System.ComponentModel.BackgroundWorker();
            BackUpdate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackUpdate_DoWork);
            BackUpdate.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackUpdate_RunWorkerCompleted);

        }

        /// <summary>
        /// Runs on a worker thread and only writes fields: m_bUpdateAvailable, m_eUpdateState and
        /// sUpdateLink. The completion handler reads them on the UI thread afterwards.
        /// </summary>
        private void BackUpdate_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            EMUpdateClass.CEMUpdate cUpdate = new EMUpdateClass.CEMUpdate();
            // Passes the company, the title, two empty strings and the install version from the
            // constructor.
            cUpdate.Init(g_sAppCompany, g_sAppTitle, "", "", sAPPINSTALL_VERSION);
            if (cUpdate.UpdateCheck())
            {
                // A newer version wins over every other flag, and the download link is kept for
                // btnUpdateDownload_Click.
                if (cUpdate.bNewVersionFound)
                {
                    m_bUpdateAvailable = true;
                    this.m_eUpdateState = UpdateState.NewVersionFound;
                    this.sUpdateLink = cUpdate.sUpdateUrl;
                    return;
                }
                if ((cUpdate.bOldVersionFound || cUpdate.bCurVersionFound) && !cUpdate.bNewVersionFound)
                {
                    this.m_eUpdateState = UpdateState.NoNewVersionFound;
                    return;
                }

                if (!cUpdate.bOldVersionFound && !cUpdate.bCurVersionFound && !cUpdate.bNewVersionFound)
                {
                    this.m_eUpdateState = UpdateState.NoVersionFound;
                    return;
                }
            }
            else
            {
                // A failed check counts as no version found and leaves m_bUpdateAvailable as it
                // was.
                this.m_eUpdateState = UpdateState.NoVersionFound;
            }
        }

        /// <summary>
        /// Runs on the UI thread when the check ends. In automatic mode it opens the update grid
        /// only for a new version. In manual mode the grid is already open and shows one of two
        /// texts.
        /// </summary>
        private void BackUpdate_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {

            if (this.bAutoUpdate)
            {
                //Load XML Doc
                string stdPath;
                stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
                stdPath += "MobileHD.xml";

                System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
                System.Xml.XmlElement xmlElementMobileHD;

                xmlMobileHD.Load(stdPath);
                xmlElementMobileHD = xmlMobileHD.DocumentElement;

                System.Xml.XmlNode xmlTextNode = null;

                if (this.m_bUpdateAvailable == true)
                {
                    xmlTextNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Update/@UPDATE_TXT_NEWUPDATE");
                    this.txtUpdateText.Text = xmlTextNode.Value;
                    this.btnUpdateDownload.Visibility = System.Windows.Visibility.Visible;
                    this.gridUpdate.Visibility = System.Windows.Visibility.Visible;
                }

                // Later completions count as manual, such as one started from btnUpdate_Click.
                this.bAutoUpdate = false;

            }
            else
            {
                string stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
                stdPath += "MobileHD.xml";

                System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
                System.Xml.XmlElement xmlElementMobileHD;

                xmlMobileHD.Load(stdPath);
                xmlElementMobileHD = xmlMobileHD.DocumentElement;

                System.Xml.XmlNode xmlTextNode = null;

                // The two tests are exclusive, so exactly one text is set; only the new-update
                // case shows the download button.
                if (this.m_bUpdateAvailable == false)
                {
                    xmlTextNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Update/@UPDATE_TXT_NOUPDATE");
                    this.txtUpdateText.Text = xmlTextNode.Value;
                }
                if (this.m_bUpdateAvailable == true)
                {
                    xmlTextNode = xmlElementMobileHD.SelectSingleNode("/MobileHD/Update/@UPDATE_TXT_NEWUPDATE");
                    this.txtUpdateText.Text = xmlTextNode.Value;
                    this.btnUpdateDownload.Visibility = System.Windows.Visibility.Visible;
                }

            }
        }

        /// <summary>
        /// Applies the chosen color theme: a fill for colorRect and a logo image, then saves the
        /// index at once.
        /// </summary>
        private void comboColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //Color

            if (colorRect == null)
            {
                // colorRect is null until InitializeComponent has created it; until then the
                // handler does nothing.
                return;
            }

            // Indices 0 to 3 each have their own fill and logo; any other index, including -1,
            // uses the last branch.
            if (comboColor.SelectedIndex == 0)
            {
                System.Windows.Media.SolidColorBrush backBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x66, 0xc6, 0x26));
                this.colorRect.Fill = backBrush;

                System.Uri imgUri = new System.Uri(@"pack://application:,,,/Images/Logo_monster.png");
                this.imgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(imgUri);

            }
            else if (comboColor.SelectedIndex == 1)
            {
                System.Windows.Media.SolidColorBrush backBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xf7, 0x3a, 0xa5));
                this.colorRect.Fill = backBrush;

                System.Uri imgUri = new System.Uri(@"pack://application:,,,/Images/Logo_flower.png");
                this.imgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(imgUri);
            }
            else if (comboColor.SelectedIndex == 2)
            {
                System.Windows.Media.SolidColorBrush backBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x05, 0x96, 0xc9));
                this.colorRect.Fill = backBrush;

                System.Uri imgUri = new System.Uri(@"pack://application:,,,/Images/Logo_andi.png");
                this.imgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(imgUri);
            }
            else if (comboColor.SelectedIndex == 3)
            {
                System.Windows.Media.SolidColorBrush backBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xbf, 0xc3, 0xc5));
                this.colorRect.Fill = backBrush;

                System.Uri imgUri = new System.Uri(@"pack://application:,,,/Images/Logo_lp.png");
                this.imgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(imgUri);
            }
            else
            {
                System.Windows.Media.SolidColorBrush backBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xff, 0x80, 0x00));
                this.colorRect.Fill = backBrush;

                System.Uri imgUri = new System.Uri(@"pack://application:,,,/Images/Logo_flag.png");
                this.imgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(imgUri);
            }

            // Written at once under Settings, apart from SaveSettings; LoadSettings reads the same
            // "Color" value back.
            string stdSubKey = sAppRegKey + @"\" + "Settings";
            Microsoft.Win32.RegistryKey regKey;
            regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(stdSubKey);
            regKey.SetValue("Color", comboColor.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
            regKey.Close();
        }

        //Application Settings
        private void LoadSettings()
        {
            // Reads every stored setting in one try. The first missing value, missing key or wrong
            // value kind jumps to the catch, which writes the current control values as the stored
            // set. Values read before the failure stay applied.
            string stdSubKey = sAppRegKey + @"\" + "Settings";
            Microsoft.Win32.RegistryKey regKey;

            try
            {
                // On a first run the key does not exist, OpenSubKey returns null, and the next
                // line throws into the catch.
                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( stdSubKey );
                
                TextboxConvertPath.Text     = regKey.GetValue("Path").ToString();
                // Format and quality are applied first and SyncVideoProfile then rebuilds the
                // dependent combos from that profile, so the stored indices below land in lists of
                // the right profile.
                comboFormat.SelectedIndex   = (Int32)regKey.GetValue("Format");
                qualitySlider.Value         = (Int32)regKey.GetValue("Quality");
                SyncVideoProfile();

                // These stored indices replace the defaults SyncVideoProfile just chose.
                comboScreensize.SelectedIndex = (Int32)regKey.GetValue("Screensize");
                videorateSlider.Value   = (Int32)regKey.GetValue("VideoSlider");
                comboFramerate.SelectedIndex    = (Int32)regKey.GetValue("Framerate");
                comboChannels.SelectedIndex     = (Int32)regKey.GetValue("Channels");
                comboAudioBitrate.SelectedIndex = (Int32)regKey.GetValue("AudioBitrate");
                comboSamplerate.SelectedIndex   = (Int32)regKey.GetValue("Samplerate");
                comboResizeMode.SelectedIndex   = (Int32)regKey.GetValue("ResizeMode");
                comboStretch.SelectedIndex       = (Int32)regKey.GetValue("Stretch");
                comboKeepFramerate.SelectedIndex= (Int32)regKey.GetValue("KeepFPS");
                comboKeepResolution.SelectedIndex=(Int32)regKey.GetValue("KeepRes");
                // Setting the color index runs comboColor_SelectionChanged when the index changes,
                // which writes the value straight back.
                comboColor.SelectedIndex = (Int32)regKey.GetValue("Color");

                // Only 1 means set; a set value also maximizes the window here.
                if ((Int32)regKey.GetValue("StartMaximized") == 1)
                {
                    checkBoxStartMaximized.IsChecked = true;
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    checkBoxStartMaximized.IsChecked = false;
                }
                // Only sets the checkbox; the constructor has already read this value to decide
                // about the splash.
                if ((Int32)regKey.GetValue("HideSplash") == 1)
                {
                    checkHideSplash.IsChecked = true;
                }
                else
                {
                    checkHideSplash.IsChecked = false;
                }

                // Window_Loaded reads this checkbox right after LoadSettings to decide whether to
                // start the update check.
                if ((Int32)regKey.GetValue("AutoUpdate") == 1)
                {
                    checkAutoUpdate.IsChecked = true;
                }
                else
                {
                    checkAutoUpdate.IsChecked = false;
                }


            }
            catch
            {
                //Werte nicht vorhanden, setzen wenn überhaupt möglich
                regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(stdSubKey);

                // Same value names and kinds as SaveSettings; a name changed in one place must
                // change in the other and in the reads above.
                regKey.SetValue("Path", TextboxConvertPath.Text);
                regKey.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Quality", (Int32)qualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Screensize", this.comboScreensize.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("VideoSlider", videorateSlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Framerate", comboFramerate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Channels", comboChannels.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("AudioBitrate", comboAudioBitrate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Samplerate", comboSamplerate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("ResizeMode", comboResizeMode.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Stretch", comboStretch.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("KeepFPS", comboKeepFramerate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("KeepRes", comboKeepResolution.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Color", comboColor.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                
                if (checkBoxStartMaximized.IsChecked == true)
                {
                    regKey.SetValue("StartMaximized", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    regKey.SetValue("StartMaximized", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }
                if (checkHideSplash.IsChecked == true)
                {
                    regKey.SetValue("HideSplash", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    regKey.SetValue("HideSplash", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }

                if (checkAutoUpdate.IsChecked == true)
                {
                    regKey.SetValue("AutoUpdate", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    regKey.SetValue("AutoUpdate", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }

                // Runs SyncVideoProfile again on the current controls, then applies the
                // installer's color, which is read only on this path.
                SyncVideoProfile();
                GetInstallColor(); //Install-Color
            }
        }

        /// <summary>
        /// Reads InstallColor from the app key itself rather than its Settings subkey; a missing
        /// value or key leaves the color unchanged.
        /// </summary>
        private void GetInstallColor()
        {
            //get color from Software install path
            try
            {
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.sAppRegKey);
                Int32 nColor = (Int32)regKey.GetValue("InstallColor");
                this.comboColor.SelectedIndex = nColor;
            }
            catch
            {
            }

        }

        /// <summary>
        /// Writes every setting under Settings; CreateSubKey opens the key or creates it. Any
        /// failure is swallowed, so closing goes ahead without saved settings.
        /// </summary>
        private void SaveSettings()
        {
            string stdSubKey = sAppRegKey + @"\" + "Settings";
            Microsoft.Win32.RegistryKey regKey;

            try
            {
                regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(stdSubKey);

                regKey.SetValue("Path", TextboxConvertPath.Text);
                regKey.SetValue("Format", comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Quality", (Int32)qualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Screensize", this.comboScreensize.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                // videorateSlider.Value is a double written with the DWord kind; LoadSettings
                // reads it back as an Int32.
                regKey.SetValue("VideoSlider", videorateSlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Framerate", comboFramerate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Channels", comboChannels.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("AudioBitrate", comboAudioBitrate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Samplerate", comboSamplerate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("ResizeMode", comboResizeMode.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Stretch", comboStretch.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("KeepFPS", comboKeepFramerate.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("KeepRes", comboKeepResolution.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                regKey.SetValue("Color", comboColor.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);

                if (checkBoxStartMaximized.IsChecked == true)
                {
                    regKey.SetValue("StartMaximized", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    regKey.SetValue("StartMaximized", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }

                if (checkHideSplash.IsChecked == true)
                {
                    regKey.SetValue("HideSplash", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    regKey.SetValue("HideSplash", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }

                //Auto-Update
                if (checkAutoUpdate.IsChecked == true)
                {
                    regKey.SetValue("AutoUpdate", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    regKey.SetValue("AutoUpdate", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }


            }
            catch
            {
            }
        }

        private void comboFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignores changes until Window_Loaded has filled the list and set bAppInitialized.
            if (bAppInitialized == false)
            {
                return;
            }

            SyncVideoProfile();
        }

        private void comboChannels_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            if (bAppInitialized == false)
            {
                return;
            }

            // Acts only when the bitrate combo is enabled and holds exactly six items: items 0–2
            // form one group and items 3–5 the other.
            if (comboAudioBitrate.IsEnabled == false || comboAudioBitrate.Items.Count != 6)
            {
                return;
            }
            //Mono Audio only 48kHz compliant..
            
            if(comboChannels.SelectedIndex== 1) //Mono is selected...
            {
                //Mono Audio 48kHz compliant...
                (this.comboAudioBitrate.Items[0] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (this.comboAudioBitrate.Items[1] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (this.comboAudioBitrate.Items[2] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;

                (this.comboAudioBitrate.Items[3] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (this.comboAudioBitrate.Items[4] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (this.comboAudioBitrate.Items[5] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Visible;

                // With index 1 selected, only items 3–5 are shown and item 4 is chosen.
                comboAudioBitrate.SelectedIndex=4;

            }
            else
            {
                //show old elements...
                (this.comboAudioBitrate.Items[0] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (this.comboAudioBitrate.Items[1] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (this.comboAudioBitrate.Items[2] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (this.comboAudioBitrate.Items[3] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (this.comboAudioBitrate.Items[4] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (this.comboAudioBitrate.Items[5] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                // Any other index shows items 0–2 and selects item 1.
                comboAudioBitrate.SelectedIndex=1;

            }

        }

        /// <summary>
        /// Rebuilds the video bitrate slider and the screen size, frame rate, audio bitrate, sample
        /// rate and channel combos from the selected profile, using the quality slider's 0–2 level.
        /// It then resets the resize, stretch, keep and split combos to fixed defaults. Quality
        /// changes, format changes, the Cancel and Default buttons and LoadSettings all call it, so
        /// it discards any manual edits.
        /// </summary>
        private void SyncVideoProfile()
        {
            if (comboFormat.Items.Count <= 0)
            {
                return;
            }

            // -1 is corrected to the first profile.
            if (comboFormat.SelectedIndex < 0)
            {
                comboFormat.SelectedIndex = 0;
            }

            //Get File
            string stdFile = null;
            // The Tag holds the profile path set in Window_Loaded.
            stdFile = (string)(comboFormat.Items[comboFormat.SelectedIndex] as System.Windows.Controls.ComboBoxItem).Tag;

            if (stdFile == null)
            {
                return;
            }

            //selected File
            System.Xml.XmlDocument xmlProfile = new System.Xml.XmlDocument();
            xmlProfile.Load(stdFile);
            System.Xml.XmlElement xmlElement = xmlProfile.DocumentElement;

            //Get Video
            System.Xml.XmlNode xmlVEncoders = null;

            xmlVEncoders = xmlElement.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            // Only the first encoder under vEncoders is read; SetXMLVideoProfile writes to that
            // same child.
            xmlVEncoders = xmlVEncoders.FirstChild;

            //Video Bitrate
            string stdMax = xmlVEncoders.SelectSingleNode("iBitrate/@maxValue").Value;
            // Both limits are parsed as base-10 integers; non-numeric text throws out of this
            // method.
            Int32 iMax = System.Convert.ToInt32(stdMax, 10);
            string stdMin = xmlVEncoders.SelectSingleNode("iBitrate/@minValue").Value;
            Int32 iMin = System.Convert.ToInt32(stdMin, 10);

            // Equal limits leave no choice, so the slider spans a single value and the midpoint
            // equals the maximum.
            if (iMax == iMin)
            {
                //Kein Wahl möglich
                iVminBitrate = iMin;
                iVmaxBitrate = iMax;
                iVmedBitrate = iMax;

                videorateSlider.Minimum = iMin;
                videorateSlider.Maximum = iMax;
                videorateSlider.Value = iMax;

            }
            else
            {
                // Integer midpoint: minimum 300 and maximum 1500 give 300 + 600 = 900; 300 and
                // 1001 give 300 + 350 = 650.
                Int32 iMed = iMin + ((iMax - iMin) / 2);
                iVminBitrate = iMin;
                iVmaxBitrate = iMax;
                iVmedBitrate = iMed;

                videorateSlider.Minimum = iMin;
                videorateSlider.Maximum = iMax;

                // Quality 0 gives the minimum, 1 the midpoint and 2 the maximum; any other value
                // leaves the slider clamped to the new range.
                if ((Int32)qualitySlider.Value == 0)
                {
                    videorateSlider.Value = iMin;
                }
                else if ((Int32)qualitySlider.Value == 1)
                { 
                   videorateSlider.Value = iMed;
                }
                else if ((Int32)qualitySlider.Value == 2)
                {
                    videorateSlider.Value = iMax;
                }
            }

            xmlVEncoders = xmlElement.SelectSingleNode("m_CmDevice/vDeviceScreenSizes");

            // One entry per child of vDeviceScreenSizes, taken from its sName attribute; a profile
            // with no children throws at index 0 below.
            Int32 iNScrSizeCount = xmlVEncoders.ChildNodes.Count;
            string[] stdScrSize = new string[iNScrSizeCount];

            for (int i = 0; i < iNScrSizeCount; i++)
            {
                System.Xml.XmlNode node = xmlVEncoders.ChildNodes[i];
                string stdName = node.SelectSingleNode("@sName").Value;
                stdScrSize[i] = stdName;
            }

            //Min - Max
            sScrMinSize= stdScrSize[0];
            sScrMaxSize = stdScrSize[iNScrSizeCount - 1];
            // Integer half of the count: 5 sizes give index 2, 4 sizes also give index 2.
            Int32 iMedNumber = iNScrSizeCount / 2;
            sScrMedSize = stdScrSize[iMedNumber];

            // One size is the only choice there is.
            if (iNScrSizeCount == 1)
            {
                //Nur Old-Order zur Verfügung
                comboScreensize.Items.Clear();
                comboScreensize.Items.Add(this.sScrMinSize);
                comboScreensize.SelectedIndex = 0;
            }
            else if (iNScrSizeCount == 2)
            {
                //1-2
                comboScreensize.Items.Clear();
                comboScreensize.Items.Add(this.sScrMinSize);
                comboScreensize.Items.Add(this.sScrMaxSize);

                // With two sizes, quality 0 or 1 picks the first and 2 picks the second.
                if (qualitySlider.Value <= 1)
                {
                    comboScreensize.SelectedIndex = 0;
                }
                else
                {
                    comboScreensize.SelectedIndex = 1;
                }
            }
            else
            {
                //Standard
                comboScreensize.Items.Clear();
                // With three or more, every size is listed, not just the three stored above.
                for (int i = 0; i < stdScrSize.Length; i++)
                {
                    comboScreensize.Items.Add(stdScrSize[i]);
                }

                if (qualitySlider.Value == 0)
                {
                    comboScreensize.SelectedIndex = 0;
                }
                else if (qualitySlider.Value == 1)
                {
                    // (count − 1) / 2: 4 sizes give combo index 1, while sScrMedSize used index 2;
                    // 5 sizes give index 2 in both.
                    comboScreensize.SelectedIndex = (stdScrSize.Length - 1) / 2;
                }
                else if (qualitySlider.Value == 2)
                {
                    comboScreensize.SelectedIndex = stdScrSize.Length - 1;
                }
                else
                {
                    //FallBack
                    comboScreensize.SelectedIndex = 2;
                }
            }

            //Framerate
            string stdFps = xmlElement.SelectSingleNode("m_CmDevice/vDeviceFrameRate/@vlValues").Value;

            // Each match starts at a word character and runs up to the next semicolon:
            // "25000;29970;30000" yields "25000", "29970" and "30000".
            System.Text.RegularExpressions.MatchCollection mC = System.Text.RegularExpressions.Regex.Matches(stdFps, "(\\w)([^;]*)");

            double[] dFrameRate = new double[mC.Count];

            for (Int32 i = 0; i < mC.Count; i++)
            {
                string stdValue = mC[i].Value;
                // Each part must parse as a base-10 integer, so a decimal point in the list
                // throws.
                Int32 iValue = System.Convert.ToInt32(stdValue, 10);
                double dValue = iValue;
                // Division by 1000: 29970 becomes 29.97.
                dValue = dValue / 1000;
                dFrameRate[i] = dValue;
            }

            dMinFps = dFrameRate[0];
            dMaxFps = dFrameRate[mC.Count - 1];
            // Middle index is count / 2, the same rule as for screen sizes.
            Int32 iMedCount = mC.Count / 2;
            dMedFps = dFrameRate[iMedCount];

            if (mC.Count == 1)
            {
                //Nur Old-Order zur Verfügung
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(this.dMinFps);
                comboFramerate.SelectedIndex = 0;
            }
            else if (mC.Count == 2)
            {
                //1-2
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(this.dMinFps);
                comboFramerate.Items.Add(this.dMaxFps);

                // With two rates the test is < 1, so quality 1 picks the higher rate here while
                // the two-size case above keeps the first size.
                if (qualitySlider.Value < 1)
                {
                    comboFramerate.SelectedIndex = 0;
                }
                else
                {
                    comboFramerate.SelectedIndex = 1;
                }
            }
            else
            {
                //Standard
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(this.dMinFps);
                comboFramerate.Items.Add(this.dMedFps);
                comboFramerate.Items.Add(this.dMaxFps);

                // The combo holds exactly three entries here, so quality 0–2 maps straight to min,
                // middle and max.
                comboFramerate.SelectedIndex = (Int32)qualitySlider.Value;
            }

            // Get Audio
            xmlVEncoders = xmlElement.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // The audio settings come from the first audio encoder, the same node
            // SetXMLVideoProfile edits.
            xmlVEncoders = xmlVEncoders.FirstChild;

            //Audio Bitrates
            string stdValues = null;
            // A missing vBitrate node makes SelectSingleNode return null and .Value throw; the
            // catch leaves stdValues null.
            try
            {
                stdValues = xmlVEncoders.SelectSingleNode("vBitrate/@vlValues").Value;
            }
            catch
            {
            }

            // Without a list the combo is emptied and disabled; SetXMLVideoProfile then finds no
            // vBitrate list and writes no choice, and comboChannels_SelectionChanged returns at
            // once.
            if (stdValues == null)
            {
                comboAudioBitrate.Items.Clear();
                comboAudioBitrate.IsEnabled = false;

            }
            else
            {
                // Same split as the frame rates but kept as integers: "64;96;128;192" gives a
                // minimum of 64, a middle of 128 (index 2) and a maximum of 192.
                System.Text.RegularExpressions.MatchCollection mCB = System.Text.RegularExpressions.Regex.Matches(stdValues, "(\\w)([^;]*)");

                Int32[] iBitrates = new Int32[mCB.Count];

                for (Int32 i = 0; i < mCB.Count; i++)
                {
                    string stdValue = mCB[i].Value;
                    Int32 iValue = System.Convert.ToInt32(stdValue, 10);
                    iBitrates[i] = iValue;
                }

                iAminBitrate = iBitrates[0];
                iAmaxBitrate = iBitrates[mCB.Count - 1];
                Int32 iBitratesMedCount = mCB.Count / 2;
                iAmedBitrate = iBitrates[iBitratesMedCount];
                comboAudioBitrate.IsEnabled = true;

                if (mCB.Count == 1)
                {
                    //Nur Old-Order zur Verfügung
                    comboAudioBitrate.Items.Clear();
                    comboAudioBitrate.Items.Add(this.iAminBitrate);
                    comboAudioBitrate.SelectedIndex = 0;
                }
                else if (mCB.Count == 2)
                {
                    //1-2
                    comboAudioBitrate.Items.Clear();
                    comboAudioBitrate.Items.Add(this.iAminBitrate);
                    comboAudioBitrate.Items.Add(this.iAmaxBitrate);

                    // Two bitrates follow the frame-rate rule: quality 0 takes the first and
                    // anything else the second.
                    if (qualitySlider.Value < 1)
                    {
                        comboAudioBitrate.SelectedIndex = 0;
                    }
                    else
                    {
                        comboAudioBitrate.SelectedIndex = 1;
                    }
                }
                else
                {
                    comboAudioBitrate.Items.Clear();
                    comboAudioBitrate.Items.Add(this.iAminBitrate);
                    comboAudioBitrate.Items.Add(this.iAmedBitrate);
                    comboAudioBitrate.Items.Add(this.iAmaxBitrate);

                    // Three entries, so quality 0–2 picks min, middle or max directly.
                    comboAudioBitrate.SelectedIndex = (Int32)qualitySlider.Value;
                }
            }

            //Audio Samplerate
            comboSamplerate.Items.Clear();
            xmlVEncoders = xmlElement.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Looked up again from the document; the bitrate branch above may have left
            // xmlVEncoders unchanged or not.
            xmlVEncoders = xmlVEncoders.FirstChild;

            //Audio Samplerates
            string stdSR = null;
            try
            {
                // The attribute name must match the one SetXMLVideoProfile writes to, letter for
                // letter.
                stdSR = xmlVEncoders.SelectSingleNode("vSampletrate/@vlValues").Value;
            }
            catch
            {
            }

            // With no list the combo is already empty, and it is disabled.
            if (stdSR == null)
            {
                comboSamplerate.IsEnabled = false;
            }
            else
            {
                System.Text.RegularExpressions.MatchCollection mCSR = System.Text.RegularExpressions.Regex.Matches(stdSR, "(\\w)([^;]*)");
                comboSamplerate.Items.Clear();
                comboSamplerate.IsEnabled = true;

                // Every rate is listed in the profile's order, and selection moves on each pass,
                // so the last one ends selected: "32000;44100;48000" selects 48000.
                for (Int32 i = 0; i < mCSR.Count; i++)
                {
                    string stdValue = mCSR[i].Value;
                    comboSamplerate.Items.Add(stdValue);
                    comboSamplerate.SelectedIndex = i;
                }
            }
            
            //Channel < sNominalCountNomin=2, dwUserChoiceNominal=0
            xmlVEncoders = xmlElement.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlVEncoders = xmlVEncoders.FirstChild;

            //MuxType
            string stdMuxType = null;
            try
            {
                // The profile's stereo mode choice decides the default of the channel combo.
                stdMuxType = xmlVEncoders.SelectSingleNode("eStereoMode/@dwUserChoice").Value;
            }
            catch
            {
            }
            // A profile without this attribute keeps the first channel entry and locks the combo.
            if (stdMuxType == null)
            {
                comboChannels.SelectedIndex = 0;
                comboChannels.IsEnabled = false;
            }
            else
            {
                //Wert kommt von MediaInfo linear 1 - Stereo, 2 - Mono
                //Datafile stero 0 - false, 3 - true
                comboChannels.IsEnabled = true;

                // Any value other than "3" ends at index 1 and "3" ends at index 0. That is the
                // reverse of SetXMLVideoProfile, which writes index 0 as "3" and 1 as "0", so the
                // value survives a round trip.
                if (stdMuxType != "3")
                {
                    //Stereo to Mono
                    this.comboChannels.SelectedIndex = 0;
                    // Selecting the other index first makes this second assignment a real change,
                    // so a SelectionChanged for the final index is raised even if it was selected
                    // before.
                    this.comboChannels.SelectedIndex = 1;
                }
                else
                {
                    //Mono to Stereo
                    this.comboChannels.SelectedIndex = 1;
                    this.comboChannels.SelectedIndex = 0;

                }
            }

            //ImgResizeMode
            comboResizeMode.SelectedIndex = 0;
            
            //Stretch-Mode
            comboStretch.SelectedIndex = 1;

            //KeepResolution
            comboKeepResolution.SelectedIndex = 1;

            //KeepFramerate
            comboKeepFramerate.SelectedIndex = 1;

            // Index 0 means no splitting; SetXMLVideoProfile writes split values only for other
            // indices.
            comboSplitSize.SelectedIndex = 0;
        }

        /// <summary>
        /// Diese Funktion setzt die aktuelle Auswahl in ein valid XML-Fromat um!
        /// </summary>
        private void SetXMLVideoProfile()
        {
            // Cleared first, so a failure partway leaves an empty profile rather than the previous
            // item's.
            g_sProfile = "";

            //get Profile
            System.Xml.XmlDocument xmlProfile = new System.Xml.XmlDocument();


            //selected File
            string stdFile = (string)(comboFormat.Items[comboFormat.SelectedIndex] as System.Windows.Controls.ComboBoxItem).Tag;
            // A fresh copy of the profile file is loaded and edited in memory for each item; the
            // file on disk is never changed.
            xmlProfile.Load(stdFile);
            System.Xml.XmlElement xmlElement = xmlProfile.DocumentElement;

            //Get Video
            System.Xml.XmlNode xmlVEncoders = null;

            xmlVEncoders = xmlElement.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            xmlVEncoders = xmlVEncoders.FirstChild;

            //Video Bitrate
            System.Double dPos = videorateSlider.Value;
            // The cast truncates: 850.7 becomes 850.
            Int32 iBitrate = (Int32)dPos;
            xmlVEncoders.SelectSingleNode("iBitrate/@value").Value = iBitrate.ToString();

            // The screen-size name is split at spaces: text before the first space is the width
            // and text after the last is the height, so a name such as "320 x 240" gives 320 and
            // 240. A name with no space throws at the Remove below.
            string stdScreenSize = comboScreensize.Text;
            string stdScreenSizeX = stdScreenSize.Remove(stdScreenSize.IndexOf(" "));
            Int32 iScreenSizeX = System.Convert.ToInt32(stdScreenSizeX, 10);
            string stdScreenSizeY = stdScreenSize.Remove(0, stdScreenSize.LastIndexOf(" ") + 1);
            Int32 iScreenSizeY = System.Convert.ToInt32(stdScreenSizeY, 10);
            // Height and width go to separate attributes of the first video encoder.
            xmlVEncoders.SelectSingleNode("iResize_height/@value").Value = iScreenSizeY.ToString();
            xmlVEncoders.SelectSingleNode("iResize_width/@value").Value = iScreenSizeX.ToString();

            System.Xml.XmlNode xmlFrameRate = xmlElement.SelectSingleNode("m_CmFile/dFrameRate/@value");
            string stdFrameRate = comboFramerate.Text;
            // A decimal comma from the display culture becomes a dot, so "29,97" is written as
            // "29.97".
            xmlFrameRate.Value = stdFrameRate.Replace(",", ".");

            // Get Audio
            xmlVEncoders = xmlElement.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlVEncoders = xmlVEncoders.FirstChild;

            //Stero-Mono-Mod
            System.Xml.XmlNode xmlStereoMode = null;
            try
            {
                xmlStereoMode = xmlVEncoders.SelectSingleNode("eStereoMode/@dwUserChoice");
            }
            catch
            {
            }
            // The stereo mode is written back whenever the channel combo is enabled, which
            // SyncVideoProfile does for profiles that have a stereo-mode node.
            if (xmlStereoMode != null)
            {
                //if  Mono or Stereo is available
                if (this.comboChannels.IsEnabled)
                {
                    //have to be multiple 48kHz
                    if (comboChannels.SelectedIndex == 0)
                    {
                        //Mono > dwUserChoice 3, 
                        //Mono Audio Quality
                        xmlStereoMode.Value = "3";
                    }
                    else
                    {
                        //Stero > dwUserChoice 0
                        //Std Audio Quality
                        xmlStereoMode.Value = "0";
                    }
                }
            }

            //Audio Samplerate
            try
            {
                System.Xml.XmlNode xmlSampleRate = xmlVEncoders.SelectSingleNode("vSampletrate/@lUserChoice");
                // lUserChoice holds the position in the profile's rate list, which
                // SyncVideoProfile copied in the same order. A missing node throws into the empty
                // catch.
                xmlSampleRate.Value = comboSamplerate.SelectedIndex.ToString();
            }
            catch
            {
            }

            System.Xml.XmlNode xmlAudioBitrate = xmlVEncoders.SelectSingleNode("vBitrate/@vlValues");
            if (xmlAudioBitrate != null)
            {
                // lUserChoice indexes the profile's full list, so the chosen bitrate is looked up
                // there rather than taken from the reduced min/middle/max combo.
                string[] stdBitrates = xmlAudioBitrate.Value.Split(';');
                xmlAudioBitrate = xmlVEncoders.SelectSingleNode("vBitrate/@lUserChoice");
                // IndexOf gives -1 when the text is not in the list. Example: list "64;96;128;192"
                // with "128" chosen writes "2".
                xmlAudioBitrate.Value = System.Array.IndexOf(stdBitrates, comboAudioBitrate.Text).ToString();
            }


            //ImgResizeMode
            System.Xml.XmlNode xmlImgEnhanceMode = xmlElement.SelectSingleNode("m_CmFile/eImageEnhanceMode/@dwUserChoice");
            // Combo index plus one: index 0 writes "1".
            if (xmlImgEnhanceMode != null)
            {
                try
                {

                    //Index 0 - OFF - dwUserChoice 1
                    Int32 iValue = this.comboResizeMode.SelectedIndex + 1;
                    xmlImgEnhanceMode.Value = iValue.ToString();
                }
                catch
                {
                }

            }

            //Stretch-Mode
            System.Xml.XmlNode xmlResizeMode = xmlElement.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            // Stretch combo index plus one is written to eResizeMode.
            if (xmlResizeMode != null)
            {
                //Index 0 - letterbox dwUserChoice 1
                Int32 iValue = this.comboStretch.SelectedIndex + 1;
                xmlResizeMode.Value = iValue.ToString();
            }

            //min r.ratio...
            System.Xml.XmlNode xmlOldStretchMode = xmlElement.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            // This is the same eResizeMode attribute as above, so choosing to keep the resolution
            // (index 0) overwrites the stretch value with "0".
            if (xmlOldStretchMode != null)
            {
                //Index 0 - 
                if (comboKeepResolution.SelectedIndex == 0)
                {
                    xmlOldStretchMode.Value = "0";
                }
            }

            //KeepFPS
            System.Xml.XmlNode xmlChangeFPS = xmlElement.SelectSingleNode("m_CmFile/bChangeFrameRate/@value");
            // Keep-framerate index 0 writes "0" and any other index writes "1".
            if (xmlChangeFPS != null)
            {
                //Index 0 - inactive
                if (comboKeepFramerate.SelectedIndex == 0)
                {
                    xmlChangeFPS.Value = "0";
                }
                else
                {
                    xmlChangeFPS.Value = "1";
                }

            }

            if (comboSplitSize.SelectedIndex != 0)
            {
                //Split is active
                Int32 iValue = System.Convert.ToInt32(comboSplitSize.Text, 10);
                // The chosen split size is scaled by 0.7 and truncated: "700" gives 490.
                iValue = (System.Int32)(iValue * 0.7);

                string stdValue = iValue.ToString();
                
                System.Xml.XmlNode xmlMaxFileSize = xmlElement.SelectSingleNode("m_CmFile/llSplittingSize/@value");
                if (xmlMaxFileSize != null)
                {
                    xmlMaxFileSize.Value = stdValue;
                }
                
                // Marks the split size as set, next to the value written above.
                System.Xml.XmlNode xmlSplittable = xmlElement.SelectSingleNode("m_CmFile/llSplittingSize/@hrChangeable");
                if (xmlSplittable != null)
                {
                    xmlSplittable.Value = "1";
                }
            }


            //Extension (avi,flv)
            string stdExt = null;
            System.Xml.XmlNode xmlExt = xmlElement.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            // The output extension is the sFileExt default; a profile without it throws here.
            stdExt = xmlExt.Value;

            // The whole edited document as XML text, together with its extension, is what the
            // encoder receives for the next item.
            g_sProfile = xmlProfile.InnerXml;
            g_sExtension = stdExt;

        }

        //Convert Settings...

        //Convert Select Input File
        private void btnOpenVideoFile_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Open Files
            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();

            // Several files can be picked, limited by stdFileFilter.
            openFile.Multiselect = true;
            openFile.Filter = stdFileFilter;

            if (openFile.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // Switches to file input and shows the file list; the DVD list is hidden but keeps its
            // items.
            this.eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;
            CleanUpPlayer();
            listViewVideoFiles.Visibility = System.Windows.Visibility.Visible;
            listViewVideoDVD.Visibility = System.Windows.Visibility.Hidden;

            for (int i = 0; i < openFile.FileNames.Length; i++)
            {
                string stdName = openFile.FileNames[i];

                //Add Video to List
                VideoFileListData.VideoFileListItem vFileItem = addVideoFile(stdName);

                // ItemsSource is expected to be an ObservableCollection of VideoFileListItem; each
                // analyzed file is appended to the end of it.
                System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
                itemList.Add(vFileItem);


            }
        }

        private void listViewVideoFiles_Drop(System.Object sender, System.Windows.DragEventArgs de)
        {
            //Drag Drop
            if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // Each dropped path is added only if its extension is in the filter's pattern
                // list.
                string[] files = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);

                foreach (string filename in files)
                {
                    //check has correct extension
                    string ext = filename;
                    Int32 index = ext.LastIndexOf(".");
                    // Keeps the text after the last dot: "C:\a\Clip.MP4" gives "MP4", which is
                    // lower-cased to match "*.mp4". A name without a dot keeps the whole path and
                    // matches no pattern.
                    ext = ext.Remove(0, index + 1);
                    // The lower-cased extension must be one of the filter's "*.ext" patterns.
                    if (System.Array.IndexOf(stdFileFilter.Split('|')[1].Split(';'), "*." + ext.ToLower()) >= 0)
                    {
                        // The dropped file goes into the file list even while the DVD list is
                        // shown, and addVideoFile switches eSourceType to file input.
                        VideoFileListData.VideoFileListItem vFileItem = addVideoFile(filename);

                        System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
                        itemList.Add(vFileItem);

                    }
                }
            }

        }

        private VideoFileListData.VideoFileListItem addVideoFile(string sInputFile)
        {
            // Adding any file makes file input the active source.
            this.eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;
            VideoFileListData.VideoFileListItem vFileItem = new VideoFileListData.VideoFileListItem();
            // Everything after the last backslash, then everything before the last dot, if there
            // is one. Example: "C:\v\clip.mp4" gives "clip".
            string tmpName = sInputFile.Remove(0, sInputFile.LastIndexOf(@"\") + 1);
            // Only a dot in the name part is stripped; a name without one stays whole.
            if (tmpName.LastIndexOf(".") >= 0)
            {
                tmpName = tmpName.Remove(tmpName.LastIndexOf("."));
            }
            vFileItem.FileName = tmpName;

            // The format is the text after the last dot in the full path, in upper case:
            // "clip.mp4" shows "MP4".
            string tmpFormat = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);
            vFileItem.FileFormat = tmpFormat.ToUpper();
            vFileItem.FileLink = sInputFile;
            vFileItem.IsSelected = true;

            //Get MediaType from MediaInfoDLL
            cMedia.AnalyzeFile(sInputFile);
            // These fields come from the AnalyzeFile call just above, so cMedia must already be
            // created, which Window_Loaded does.
            vFileItem.FileDuration = cMedia.sFileDuration;
            vFileItem.FileBitrate = cMedia.sFileBitrate;
            vFileItem.FileScreensize = cMedia.sScreenSize;
            vFileItem.FileFramerate = cMedia.sFramerate;
            vFileItem.FileChannels = cMedia.sChannels;
            vFileItem.FileSamplerate = cMedia.sSampleRate;
            vFileItem.VideoRate = cMedia.sVideoBitrate;
            vFileItem.AudioRate = cMedia.sAudioBitrate;

            //unsupported endings...
            if (!sInputFile.ToLower().EndsWith(".xyz"))
            {
                // Metadata is copied for every extension except ".xyz".
                vFileItem.MetaArtist = cMedia.sMetaArtist;
                vFileItem.MetaTitle = cMedia.sMetaTitle;
                vFileItem.MetaAlbum = cMedia.sMetaAlbum;
                vFileItem.MetaComment = cMedia.sMetaComment;
            }

            return vFileItem;

        }
        /// <summary>
        /// Shows the clicked file's details and cut range, then loads it into the mini player.
        /// btnSaveCut_Click and btnCancelCut_Click call it with null arguments to show the same
        /// item again.
        /// </summary>
        private void listViewVideoFiles_MouseLeftButtonUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.bSwitchToMax)
            {
                this.bSwitchToMax = false;
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount <= 0)
            {
                return;
            }
            // Returns while no row is selected, for example after the last row was deleted.
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= iCount)
            {
                return;
            }
            try
            {
                // Closes whatever the mini player had open before the new file is loaded.
                this.contrMiniPlayer.ClosePlayerWindow();
            }
            catch
            {
            }

            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
            VideoFileListData.VideoFileListItem vFileItem = itemList[iValue];

            //Initial Details
            this.contDetailName.Content = vFileItem.FileName;
            this.contDetailTime.Content = vFileItem.FileDuration;

            // A stop position of 0 means the item has no cut, so both fields show "-".
            if (vFileItem.dCutStopPosition != 0)
            {
                //Cut start/stop
                Int32 iTime;
                Int32 iMin;
                Int32 iHour;
                String sHour, sMin, sSec, sTime;

                iTime = (Int32)vFileItem.dCutStartPosition;
                // Seconds split into hours, minutes and seconds: 3725 gives 1, 2 and 5, shown as
                // "01 : 02 : 05".
                iMin = iTime / 60;
                iTime = iTime % 60;
                iHour = iMin / 60;
                iMin = iMin % 60;

                //Timestring
                sHour = string.Format("{0:D2}", iHour);
                sMin = string.Format("{0:D2}", iMin);
                sSec = string.Format("{0:D2}", iTime);
                sTime = sHour + " : " + sMin + " : " + sSec;
                this.contDetailsCutStart.Content = sTime;

                iTime = (Int32)vFileItem.dCutStopPosition;
                iMin = iTime / 60;
                iTime = iTime % 60;
                iHour = iMin / 60;
                iMin = iMin % 60;

                //Timestring
                sHour = string.Format("{0:D2}", iHour);
                sMin = string.Format("{0:D2}", iMin);
                sSec = string.Format("{0:D2}", iTime);
                sTime = sHour + " : " + sMin + " : " + sSec;
                this.contDetailsCutStop.Content = sTime;
            }
            else
            {
                this.contDetailsCutStart.Content = "-";
                this.contDetailsCutStop.Content = "-";
            }

            //Initial Player Window
            this.contrMiniPlayer.miniPlayer_OpenFile(vFileItem.FileName, vFileItem.FileLink);


        }

        private void listViewVideoFiles_KeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                menuDeleteItem_Click(null, null);
            }
        }

        private void menuInformation_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // The same selection checks are used by every handler that acts on the selected row.
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
            VideoFileListData.VideoFileListItem vFileItem = itemList[iValue];

            this.contTitle.Content = vFileItem.FileName;
            this.contCodec.Content = vFileItem.FileFormat;
            this.contTime.Content = vFileItem.FileDuration;
            this.contChannels.Content = vFileItem.FileChannels;
            this.contBitrate.Content = vFileItem.FileBitrate;
            this.contFrequence.Content = vFileItem.FileSamplerate;
            this.contFramerate.Content = vFileItem.FileFramerate;
            this.contResolution.Content = vFileItem.FileScreensize;
            this.contMetaTitle.Content = vFileItem.MetaTitle;
            this.contMetaComment.Content = vFileItem.MetaComment;
            this.contVideoBitrate.Content = vFileItem.VideoRate;
            this.contAudioBitrate.Content = vFileItem.AudioRate;

            // The cover is looked up only once per item: the first result is kept in CoverLink,
            // and an exception or empty result leaves it null.
            if (vFileItem.CoverLink == null)
            {
                try
                {
                    vFileItem.CoverLink = this.findCover.findCoverPicture("DVD " + vFileItem.FileName, 0.7)[0];
                }
                catch
                {
                }
            }
            // CoverLink is used directly as a URI for the image source.
            if (vFileItem.CoverLink != null)
            {
                this.imgInfoCover.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(vFileItem.CoverLink));
            }
            else
            {
                this.imgInfoCover.Source = null;
            }

            // The player windows are hidden and focus goes to Close, so Enter or Escape handling
            // starts there.
            this.HideVideoWindow();
            this.InfoGrid.Visibility = System.Windows.Visibility.Visible;
            this.btnCloseInfo.Focus();
        }

        private void menuOpenPath_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Open Explorer in MobileHD-Format
            //get corrent Item
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
            VideoFileListData.VideoFileListItem vFileItem = itemList[iValue];


            string slnkFile = vFileItem.FileLink;
            // Everything before the last backslash, so "C:\v\clip.mp4" opens "C:\v" in the shell.
            string stdPath = slnkFile.Remove(slnkFile.LastIndexOf(@"\"));

            System.Diagnostics.Process.Start(stdPath);
        }

        private void menuMoveUp_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Move Element Up
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;

            // The top row has nowhere to go; otherwise the row moves up and the selection follows
            // it.
            if (iValue == 0)
            {
                return;
            }
            itemList.Move(iValue, iValue - 1);
            listViewVideoFiles.SelectedIndex = iValue - 1;
        }

        private void menuMoveDown_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Move Element Down
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;

            // The bottom row cannot move down; otherwise the row moves one place and the selection
            // follows it.
            if (iValue == iCount - 1)
            {
                return;
            }
            itemList.Move(iValue, iValue + 1);
            listViewVideoFiles.SelectedIndex = iValue + 1;
        }

        private void menuCheckItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //check this item
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }


            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
            VideoFileListData.VideoFileListItem vFileItem = itemList[iValue];
            // IsSelected is the checkbox that btnStart_Click counts and the conversion loops test.
            vFileItem.IsSelected = true;

        }

        private void menuUncheckItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //uncheck this item
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }


            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
            VideoFileListData.VideoFileListItem vFileItem = itemList[iValue];
            vFileItem.IsSelected = false;
        }

        private void menuCheckAll_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //check all
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            // Checks every row in the file list, not just the visible ones.
            for (int i = 0; i < iCount; i++)
            {
                //check this item
                System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
                VideoFileListData.VideoFileListItem vFileItem = itemList[i];
                vFileItem.IsSelected = true;
            }
        }

        private void menuUncheckAll_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //uncheck all
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            for (int i = 0; i < iCount; i++)
            {
                //uncheck this item
                System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
                VideoFileListData.VideoFileListItem vFileItem = itemList[i];
                vFileItem.IsSelected = false;

            }
        }

        private void menuDeleteItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //delete this item
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }
            Int32 iValue = listViewVideoFiles.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
            // Removes only the selected row, then blanks the player and the detail labels.
            itemList.RemoveAt(iValue);
            CleanUpPlayer();
        }

        private void menuDeleteAll_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {

            //delete all
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
            // Clears the whole file list and blanks the player.
            itemList.Clear();
            CleanUpPlayer();
        }

        private void menuCutItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
            {
                return;
            }
            Int32 iCount = listViewVideoFiles.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            // Only clears the mini player and shows the cut overlay; SwitchToCutPlayer loads the
            // item into the cut player.
            this.CleanUpPlayer();
            this.CutGrid.Visibility = System.Windows.Visibility.Visible;
        }


        #region "DVD"
        /// <summary>
        /// Turns the chosen folder into a VIDEO_TS.IFO path, rejects a missing or CSS-marked disc,
        /// and lets cMedia fill the DVD list. It then selects the longest title that has chapters
        /// and toggles that title's chapter rows.
        /// </summary>
        private void btnOpenVideoDVD_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Select Directory
            System.Windows.Forms.FolderBrowserDialog fDialog = new System.Windows.Forms.FolderBrowserDialog();

            if (fDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // DVD input becomes active and the previous DVD rows are discarded; a failed clear is
            // ignored.
            this.eSourceType = eSOURCE_TYPE.SOURCE_TYPE_DVD;

            //reload app
            try
            {
                (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>).Clear();
            }
            catch
            {
            }

            CleanUpPlayer();
            listViewVideoFiles.Visibility = System.Windows.Visibility.Hidden;
            listViewVideoDVD.Visibility = System.Windows.Visibility.Visible;


            //check validation
            string stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
            stdPath += "MobileHD.xml";

            System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
            System.Xml.XmlElement xmlElementMobileHD;

            xmlMobileHD.Load(stdPath);
            xmlElementMobileHD = xmlMobileHD.DocumentElement;

            string stdVidTS = fDialog.SelectedPath;
            // Same last-character check as in the constructor, so the folder path always ends in a
            // backslash.
            string stdBackslash = stdVidTS.Remove(0, stdVidTS.Length - 1);
            if (stdBackslash != @"\")
            {
                stdVidTS = stdVidTS + @"\";
            }

            // A path that already names a VIDEO_TS folder gets the IFO name appended, as in
            // "E:\Movie\VIDEO_TS\" giving "E:\Movie\VIDEO_TS\VIDEO_TS.IFO".
            if (stdVidTS.Contains("VIDEO_TS"))
            {
                if (stdVidTS.Contains("VIDEO_TS.IFO"))
                {
                }
                else
                {
                    stdVidTS = stdVidTS + @"VIDEO_TS.IFO";
                }
            }
            else
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(stdVidTS);
                System.IO.FileInfo[] fileListVideo = dirInfo.GetFiles("VIDEO_TS.IFO");

                // Otherwise the IFO is looked for directly in the folder, and if it is not there
                // the VIDEO_TS subfolder is assumed: "D:\" becomes "D:\VIDEO_TS\VIDEO_TS.IFO".
                if (fileListVideo.Length > 0)
                {
                    stdVidTS = stdVidTS + @"VIDEO_TS.IFO";
                }
                else
                {
                    stdVidTS = stdVidTS + @"VIDEO_TS" + @"\" + @"VIDEO_TS.IFO";
                }

            }

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(stdVidTS);
            // A path that does not exist ends here with the "no disc" message from the text XML.
            if (!fileInfo.Exists)
            {
                //Not found
                System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Messages/@TXT_NO_DISC");
                this.txtMessageText.Text = node.Value;
                gridMessage.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // A disc that IsCSS reports is not analyzed; a message is shown instead.
            bool bCSS = cMedia.IsCSS(stdVidTS);
            if (bCSS)
            {
                System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Messages/@TXT_CSS");
                this.txtMessageText.Text = node.Value;
                gridMessage.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // Receives this window; the code below reads the DVD list, which is expected to hold
            // the title and chapter rows once this call returns.
            cMedia.AnalyzeVideoDVD(this, stdVidTS);

            Int32 iCount = listViewVideoDVD.Items.Count;
            if (iCount <= 0)
            {
                return;
            }
            
            //Get Longest Title

            Int64 iDur = 0;
            // Picks the title with chapters and the greatest duration; >= lets a later equal title
            // win, so durations 100, 300, 300 choose the third. If no title has chapters, row 0 is
            // used.
            Int32 iPos = 0;
            for(int i=0;i<iCount;i++)
            {
                VideoDVDListData.VideoDVDListItem item = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[i];
                
                if(item.iNumberOfChapters>0
                    && item.lDuration>=iDur)
                {
                    iDur = item.lDuration;
                    iPos = i;
                }
            }

            VideoDVDListData.VideoDVDListItem parent = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iPos];
            parent.IsSelected = true;
            //If it has Chapters
            bool bHidden = false;
            // Chapter rows sit directly after their title, at rows iPos+1 to iPos+n, and each
            // one's visibility is flipped.
            for(int i=0;i<parent.iNumberOfChapters;i++)
            {
                VideoDVDListData.VideoDVDListItem itemC = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iPos+i+1];
                
                if( itemC.Visibility ==System.Windows.Visibility.Visible)
                {
                    itemC.Visibility = System.Windows.Visibility.Collapsed;
                    bHidden = true;
                }
                else
                {
                    itemC.Visibility = System.Windows.Visibility.Visible;
                    bHidden = false;
                }
            }

            // The node sign follows the last chapter flipped: "+" when collapsed and "-" when
            // expanded.
            if (bHidden)
            {
                VideoDVDListData.VideoDVDListItem itemP = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iPos];
                itemP.TitleNode = "+";
            }
            else
            {
                VideoDVDListData.VideoDVDListItem itemP = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iPos];
                itemP.TitleNode = "-";
            }
        }

        /// <summary>
        /// Shows the clicked DVD row's details and opens its title in the mini player with the
        /// chosen audio and subpicture IDs and the start time in whole seconds. It then flips the
        /// visibility of the row's chapter rows; the cut dialog's calls toggle them too.
        /// </summary>
        private void listViewVideoDVD_MouseLeftButtonUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Int32 iCount = this.listViewVideoDVD.Items.Count;
            if (iCount <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= iCount)
            {
                return;
            }

            Int32 iValue = listViewVideoDVD.SelectedIndex;
            // DVD rows need no type-checked list variable; the ItemsSource cast is repeated
            // inline.
            VideoDVDListData.VideoDVDListItem vDVDItem = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue];

            //Initial Details
            this.contDetailName.Content = vDVDItem.FileName;
            this.contDetailTime.Content = vDVDItem.FileDuration;

            if (vDVDItem.dCutStopPosition != 0)
            {
                //Cut start/stop
                Int32 iTime;
                Int32 iMin;
                Int32 iHour;
                String sHour, sMin, sSec, sTime;

                iTime = (Int32)vDVDItem.dCutStartPosition;
                iMin = iTime / 60;
                iTime = iTime % 60;
                iHour = iMin / 60;
                iMin = iMin % 60;

                //Timestring
                sHour = string.Format("{0:D2}", iHour);
                sMin = string.Format("{0:D2}", iMin);
                sSec = string.Format("{0:D2}", iTime);
                sTime = sHour + " : " + sMin + " : " + sSec;
                this.contDetailsCutStart.Content = sTime;

                iTime = (Int32)vDVDItem.dCutStopPosition;
                iMin = iTime / 60;
                iTime = iTime % 60;
                iHour = iMin / 60;
                iMin = iMin % 60;

                //Timestring
                sHour = string.Format("{0:D2}", iHour);
                sMin = string.Format("{0:D2}", iMin);
                sSec = string.Format("{0:D2}", iTime);
                sTime = sHour + " : " + sMin + " : " + sSec;
                this.contDetailsCutStop.Content = sTime;
            }
            else
            {
                this.contDetailsCutStart.Content = "-";
                this.contDetailsCutStop.Content = "-";
            }

            //Open Player...
            //Initial Player Window
            this.contrMiniPlayer.miniPlayer_OpenDVD(vDVDItem.FileLink, vDVDItem.iTitle, (System.Int32)vDVDItem.ColLanguageIDs[vDVDItem.iSelectedLanguage], (System.Int32)vDVDItem.ColSubpictureIDs[vDVDItem.iSelectedSubpicture], vDVDItem.lStartTime / System.TimeSpan.TicksPerSecond);

        
            if (vDVDItem.iNumberOfChapters <= 0)
            {
                return;
            }
            
            //If it has Chapters
            bool bHidden = false;
            VideoDVDListData.VideoDVDListItem itemC;
            for(int i=0;i<vDVDItem.iNumberOfChapters;i++)
            {
                // Chapter rows of the clicked title are rows iValue+1 to iValue+n.
                itemC = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue+i+1];

                if( itemC.Visibility==System.Windows.Visibility.Visible)
                {
                    itemC.Visibility = System.Windows.Visibility.Collapsed;
                    bHidden = true;
                }
                else
                {
                    itemC.Visibility = System.Windows.Visibility.Visible;
                    bHidden = false;
                }
            }

            if (bHidden)
            {
                VideoDVDListData.VideoDVDListItem itemP = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue];
                itemP.TitleNode = "+";
            }
            else
            {
                VideoDVDListData.VideoDVDListItem itemP = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue];
                itemP.TitleNode = "-";
            }

        }

        private void listViewVideoDVD_KeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                DVDItemDelete_Click(null, null);
            }
        }
        private void menuDVDInformation_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            Int32 iCount = listViewVideoDVD.Items.Count;
            if (iCount <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            Int32 iCheck = listViewVideoDVD.Items.Count;
            if (iCheck == 0)
            {
                return;
            }

            Int32 iValue = listViewVideoDVD.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
            VideoDVDListData.VideoDVDListItem vDVDItem = itemList[iValue];

            this.contTitle.Content = vDVDItem.FileName;
            this.contCodec.Content = "DVD";
            this.contTime.Content = vDVDItem.FileDuration;
            // Shows the name of the selected audio language in the channels field.
            this.contChannels.Content = vDVDItem.ColLanguages[vDVDItem.iSelectedLanguage].ToString();
            this.contBitrate.Content = "-";
            // Frequency and bitrates are fixed texts for every DVD row.
            this.contFrequence.Content = "48000 Hz";
            this.contFramerate.Content = vDVDItem.FileFramerate;
            this.contResolution.Content = vDVDItem.FileScreensize;
            this.contMetaTitle.Content = vDVDItem.MetaTitle;
            this.contMetaComment.Content = vDVDItem.MetaComment;
            this.contVideoBitrate.Content = "6200 kbps";
            this.contAudioBitrate.Content = "384 kbps";

            //Get MainItem...
            VideoDVDListData.VideoDVDListItem itemMain = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[0];
            // The cover is looked up and cached for row 0 only, whichever row is selected.
            if (itemMain.CoverLink == null)
            {
                try
                {
                    itemMain.CoverLink = this.findCover.findCoverPicture("DVD " + itemMain.FileName, 0.7)[0];

                }
                catch
                {
                }
            }
            if (itemMain.CoverLink != null)
            {
                this.imgInfoCover.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(itemMain.CoverLink));
            }
            else
            {
                this.imgInfoCover.Source = null;
            }

            //Close Player

            this.HideVideoWindow();
            this.InfoGrid.Visibility = System.Windows.Visibility.Visible;

        }

        private void menuDVDOpenPath_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Open Explorer at the folder of the item
            //get corrent Item
            Int32 iCount = listViewVideoDVD.Items.Count;
            if (iCount <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            Int32 iCheck = listViewVideoDVD.Items.Count;
            if (iCheck == 0)
            {
                return;
            }

            Int32 iValue = listViewVideoDVD.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
            VideoDVDListData.VideoDVDListItem vDVDItem = itemList[iValue];


            string stdFile = vDVDItem.FileLink;
            // Opens the folder that holds the DVD file link.
            string stdPath = stdFile.Remove(stdFile.LastIndexOf(@"\"));

            System.Diagnostics.Process.Start(stdPath);
        }

        private void menuDVDCheckItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //check this item
            Int32 iCount = listViewVideoDVD.Items.Count;
            if (iCount <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            Int32 iCheck = listViewVideoDVD.Items.Count;
            if (iCheck == 0)
            {
                return;
            }


            Int32 iValue = listViewVideoDVD.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
            VideoDVDListData.VideoDVDListItem vDVDItem = itemList[iValue];
            // IsSelected on DVD rows is what btnStart_Click counts and ConvertDVDList tests.
            vDVDItem.IsSelected = true;
        }

        private void menuDVDUncheckItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //uncheck this item
            Int32 iCount = listViewVideoDVD.Items.Count;
            if (iCount <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            Int32 iCheck = listViewVideoDVD.Items.Count;
            if (iCheck == 0)
            {
                return;
            }


            Int32 iValue = listViewVideoDVD.SelectedIndex;
            System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
            VideoDVDListData.VideoDVDListItem vDVDItem = itemList[iValue];
            vDVDItem.IsSelected = false;
        }

        private void menuDVDCheckAll_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //check all
            Int32 iCount = listViewVideoDVD.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            // Checks every DVD row, chapters included.
            for (int i = 0; i < iCount; i++)
            {
                //check this item
                System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
                VideoDVDListData.VideoDVDListItem vDVDItem = itemList[i];
                vDVDItem.IsSelected = true;
            }
        }

        private void menuDVDUncheckAll_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //uncheck all
            Int32 iCount = listViewVideoDVD.Items.Count;
            if (iCount == 0)
            {
                return;
            }

            for (int i = 0; i < iCount; i++)
            {
                //uncheck this item
                System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
                VideoDVDListData.VideoDVDListItem vDVDItem = itemList[i];
                vDVDItem.IsSelected = false;
            }
        }

        private void DVDItemDelete_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //could delete all
            Int32 iCheck = listViewVideoDVD.Items.Count;
            if (iCheck == 0)
            {
                return;
            }

            System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
            // Clears every DVD row whatever is selected, then blanks the player.
            itemList.Clear();
            CleanUpPlayer();
        }

        private void menuCutDVDItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0)
            {
                return;
            }
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
            {
                return;
            }
            Int32 iCheck = listViewVideoDVD.Items.Count;
            if (iCheck == 0)
            {
                return;
            }

            // Same as the file-list cut item: blanks the mini player and shows the cut overlay.
            this.CleanUpPlayer();
            this.CutGrid.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        //Convert Start and Stop
        private void btnClearInputList_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // The player is blanked first; then only the list of the active source is cleared.
            CleanUpPlayer();
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                Int32 iCount = listViewVideoFiles.Items.Count;
                if (iCount == 0)
                {
                    return;
                }

                System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
                itemList.Clear();
            }

            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                Int32 iCount = listViewVideoDVD.Items.Count;
                if (iCount == 0)
                {
                    return;
                }

                System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
                itemList.Clear();
            }
        }

        //Closing Overlays
        private void btnCloseInfo_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Close File Info and Open Player
            this.InfoGrid.Visibility = System.Windows.Visibility.Hidden;
            // Goes back through ShowVideoWindow so the players stay hidden while another overlay
            // is open.
            ShowVideoWindow();
        }

        private void btnInfoSaveCover_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //get CoverLink from CoverFind
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                if (listViewVideoFiles.Items.Count <= 0)
                {
                    return;
                }
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                {
                    return;
                }
                Int32 iCount = listViewVideoFiles.Items.Count;
                if (iCount == 0)
                {
                    return;
                }

                Int32 iValue = listViewVideoFiles.SelectedIndex;
                System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem> itemList = this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>;
                VideoFileListData.VideoFileListItem vFileItem = itemList[iValue];

                // Saving needs a CoverLink, which exists only after the info overlay looked one
                // up.
                if (vFileItem.CoverLink != null)
                {
                    //Save to dest...
                    System.Windows.Forms.SaveFileDialog sDiag = new System.Windows.Forms.SaveFileDialog();
                    sDiag.FileName = vFileItem.FileName;
                    sDiag.DefaultExt = "jpg";
                    sDiag.Filter = "(*.jpg)|*.jpg";
                    if (sDiag.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    System.Net.WebClient client = new System.Net.WebClient();
                    try
                    {
                        // CoverLink may be a web address or a local path; a failed download is
                        // ignored.
                        client.DownloadFile(vFileItem.CoverLink, sDiag.FileName);
                    }
                    catch
                    {
                    }
                }
            }

            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                if (listViewVideoDVD.Items.Count <= 0)
                {
                    return;
                }
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                {
                    return;
                }
                Int32 iCount = listViewVideoDVD.Items.Count;
                if (iCount == 0)
                {
                    return;
                }

                Int32 iValue = listViewVideoDVD.SelectedIndex;
                System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem> itemList = this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>;
                VideoDVDListData.VideoDVDListItem vDVDItem = itemList[iValue];

                // Same save path for DVD rows, using the selected row's own CoverLink, which the
                // info overlay stores only on row 0.
                if (vDVDItem.CoverLink != null)
                {
                    //Save to dest...
                    System.Windows.Forms.SaveFileDialog sDiag = new System.Windows.Forms.SaveFileDialog();
                    sDiag.FileName = vDVDItem.FileName;
                    sDiag.DefaultExt = "jpg";
                    sDiag.Filter = "(*.jpg)|*.jpg";
                    if (sDiag.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    System.Net.WebClient client = new System.Net.WebClient();
                    try
                    {
                        client.DownloadFile(vDVDItem.CoverLink, sDiag.FileName);
                    }
                    catch
                    {
                    }
                }
            }



        }

        private void btnInfoOpenFolder_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Open Folder of Item
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // Chooses the folder handler for the active source.
                menuOpenPath_Click(null, null);
            }
            else
            {
                menuDVDOpenPath_Click(null, null);
            }
        }

        /// <summary>
        /// Checks the target folder, the list and the checked items, resets the progress display,
        /// sets the running flags and queues the first item. It then records the start time and
        /// shows the progress overlay. Later items are queued from OnConvertStop.
        /// </summary>
        private void btnStart_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Starts Converting...
            if (this.bConverting)
            {
                return;
            }

            string stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
            stdPath += "MobileHD.xml";

            System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
            System.Xml.XmlElement xmlElementMobileHD;

            xmlMobileHD.Load(stdPath);
            xmlElementMobileHD = xmlMobileHD.DocumentElement;

            //check validation
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(TextboxConvertPath.Text);
            // The target folder must exist before anything is queued.
            if (!dirInfo.Exists)
            {
                //not found folder...
                System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Messages/@TXT_INVALID_PATH");
                this.txtMessageText.Text = node.Value;
                gridMessage.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            //reset visibilities..
            btnDone.Visibility = System.Windows.Visibility.Hidden;
            // Cancel is shown while a run is active and Done once it has finished.
            btnCancel.Visibility = System.Windows.Visibility.Visible;

            //Clear Status Info..
            txtConvertFile.Text = "";
            txtConvertFormat.Text = "";
            txtConvertSettings.Text = "";
            txtConvertAll.Text = "0 %";
            progConvertCur.Value = 0;
            progConvertAll.Value = 0;

            // Counts the rows of the active source only.
            int iCount = 0;
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                iCount = listViewVideoFiles.Items.Count;
            }

            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                iCount = listViewVideoDVD.Items.Count;
            }

            if (iCount <= 0)
            {
                System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Messages/@TXT_NO_ENTRYS");
                this.txtMessageText.Text = node.Value;
                gridMessage.Visibility = System.Windows.Visibility.Visible;
                return;
            }


            //Initialize Convert Listprocess...
            System.Xml.XmlNode nodeWork = xmlElementMobileHD.SelectSingleNode("/MobileHD/Input/Convert/@TXT_INFO_WORKING");
            txtConvertStatus.Text = nodeWork.Value;

            // Counters start from zero; sCurConvertPath is cleared so a cancel does not delete an
            // earlier output.
            iSelectedAll = 0;
            iSelectedCur = 0;
            sCurConvertPath = null;

            iListFileCount = iCount;
            iCurConvertIndex = 0;

            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                //Count of selected ones...
                for (int i = 0; i < listViewVideoFiles.Items.Count; i++)
                {
                    // Counts the checked rows; OnConvertProgress uses this total for "n / total"
                    // and the overall bar.
                    if ((this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>)[i].IsSelected)
                    {
                        iSelectedAll++;
                    }
                }

                if (iSelectedAll <= 0)
                {
                    //no selected...
                    System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Messages/@TXT_NO_ENTRYS_SEL");
                    this.txtMessageText.Text = node.Value;
                    gridMessage.Visibility = System.Windows.Visibility.Visible;
                    return;
                }

                // The flags are set before ConvertFileList, whose first step tests
                // bConvertCanceled.
                bConverting = true;
                bConvertCanceled = false;
                ConvertFileList();
            }

            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                //Count of selected ones...
                for (int i = 0; i < listViewVideoDVD.Items.Count; i++)
                {
                    if ((this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[i].IsSelected)
                    {
                        iSelectedAll++;
                    }
                }

                if (iSelectedAll <= 0)
                {
                    //no selected...
                    System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Messages/@TXT_NO_ENTRYS_SEL");
                    this.txtMessageText.Text = node.Value;
                    gridMessage.Visibility = System.Windows.Visibility.Visible;
                    return;
                }

                // DVD runs set the same flags before ConvertDVDList queues its first title.
                bConverting = true;
                bConvertCanceled = false;
                ConvertDVDList();
            }



            //start Timer
            dtConStartTime = System.DateTime.Now;
            // The start time is shown as "HH : MM : SS", for example "09 : 05 : 07".
            String sSec, sMin, sHour;
            sSec = string.Format("{0:D2}", dtConStartTime.Second);
            sMin = string.Format("{0:D2}", dtConStartTime.Minute);
            sHour = string.Format("{0:D2}", dtConStartTime.Hour);
            txtConvertStartTime.Text = sHour + " : " + sMin + " : " + sSec;

            //Close Miniplayer...
            CleanUpPlayer();

            //ProgressGrid
            ProgressGrid.Visibility = System.Windows.Visibility.Visible;

        }

        private void btnPath_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fDialog = new System.Windows.Forms.FolderBrowserDialog();

            if (fDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            string stdPath = fDialog.SelectedPath;
            //check Backslash
            string stdBackslash = stdPath.Remove(0, stdPath.Length - 1);
            // A trailing backslash is added, the same form the constructor gives the default
            // folder.
            if (stdBackslash != @"\")
            {
                stdPath = stdPath + @"\";
            }
            TextboxConvertPath.Text = stdPath;
        }

        private void qualitySlider_ValueChanged(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (bAppInitialized == false)
            {
                return;
            }

            // Any quality change rebuilds every profile-derived control, so manual advanced edits
            // are lost.
            SyncVideoProfile();
        }

        private void btnAdvanced_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            HideVideoWindow();
            AdvancedGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// The advanced values stay in the combos; SetXMLVideoProfile reads them when each item is
        /// queued.
        /// </summary>
        private void btnSaveAdvanced_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Write Settings...
            AdvancedGrid.Visibility = System.Windows.Visibility.Hidden;
            ShowVideoWindow();
        }

        private void btnCancelAdvanced_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Drop Settings load from file...
            SyncVideoProfile();
            // Cancel re-derives every option from the profile, which drops the edits made in the
            // overlay.
            AdvancedGrid.Visibility = System.Windows.Visibility.Hidden;
            ShowVideoWindow();
        }

        private void btnDefaultSettings_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //reload values from the profile
            SyncVideoProfile();
        }
        /// <summary>
        /// Convert a list of Files loop
        /// </summary>
        private void ConvertFileList()
        {

            // Skips unchecked rows: it stops at the first checked row at or after
            // iCurConvertIndex, or at the end. With checks [no, yes, no, yes] and index 0 it stops
            // at 1; after OnConvertStop moves it to 2 it stops at 3; at 4 the list is done.
            bool bExit = false;
            while (bExit == false)
            {
                //not selected
                if (listViewVideoFiles.Items.Count <= iCurConvertIndex || (this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>)[iCurConvertIndex].IsSelected)
                {
                    break;
                }
                iCurConvertIndex++;
            }
            // A remaining checked row is queued unless a cancel is pending; otherwise the
            // finishing branch below runs.
            if (listViewVideoFiles.Items.Count > iCurConvertIndex && !bConvertCanceled)
            {
                //has more Entrys...
                VideoFileListData.VideoFileListItem vFileItem = (this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>)[this.iCurConvertIndex];

                // The profile is rebuilt from the current controls for every item.
                SetXMLVideoProfile();
                bConvertCanceled = false;

                //Add to Encoder....
                // Cut positions travel with each item. A stop position of 0 means the item has no
                // cut.
                cEncoder.AddVideoFile(this, vFileItem.FileLink, vFileItem.FileName, TextboxConvertPath.Text, this.g_sExtension, this.g_sProfile, vFileItem.dCutStartPosition, vFileItem.dCutStopPosition);
                // Counted when queued, so the first item reports as 1.
                iSelectedCur++;

                try
                {
                    // Exceptions from Run are swallowed.
                    cEncoder.Run();
                    
                }
                catch
                {
                }
            }
            else
            {
                //H has convert the last time
                iCurConvertIndex = 0;
                // Finishing branch: counters and bars return to zero and the status shows the done
                // text at 100 %.
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCur.Value = 0;
                progConvertAll.Value = 0;

                //Load XML Doc
                string stdPath;
                stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
                stdPath += "MobileHD.xml";

                System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
                System.Xml.XmlElement xmlElementMobileHD;

                xmlMobileHD.Load(stdPath);
                xmlElementMobileHD = xmlMobileHD.DocumentElement;

                System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Input/Convert/@TXT_INFO_DONE");
                txtConvertStatus.Text = node.Value;
                txtConvertFile.Text = "";
                txtConvertFormat.Text = "";
                txtConvertSettings.Text = "";
                txtConvertAll.Text = "100 %";

                //reset visibilities..
                btnDone.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Visibility = System.Windows.Visibility.Hidden;

                // Deletes the output that was in progress when Cancel was pressed, using the last
                // path reported by OnConvertProgress, if one was reported.
                bool bCanceled = bConvertCanceled;
                // The copied flag is used below to skip the shutdown after a cancel.
                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    if (this.sCurConvertPath != null)
                    {
                        System.IO.File.Delete(this.sCurConvertPath);
                    }
                }
                this.sCurConvertPath = null;
                // Clearing this allows the next Start.
                this.bConverting = false;

                txtConvertStartTime.Text = "00 : 00 : 00";
                txtConvertStopTime.Text = "00 : 00 : 00";

                // Runs when the run ended without a cancel. The arguments request an immediate
                // forced shutdown.
                if (this.checkBoxShutdown.IsChecked == true && !bCanceled)
                {
                    System.Diagnostics.Process.Start("Shutdown", "-s -f -t 0");
                }
            }
        }

        /// <summary>
        /// Convert a list of DVDs loop
        /// </summary>
        private void ConvertDVDList()
        {

            // Same skip loop as ConvertFileList, over the DVD rows.
            bool bExit = false;
            while (bExit == false)
            {
                //not selected
                if (listViewVideoDVD.Items.Count <= iCurConvertIndex || (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iCurConvertIndex].IsSelected)
                {
                    break;
                }
                iCurConvertIndex++;
            }
            if (listViewVideoDVD.Items.Count > iCurConvertIndex && !bConvertCanceled)
            {
                //has more Entrys...
                VideoDVDListData.VideoDVDListItem vDVDItem = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[this.iCurConvertIndex];

                //Check Directory exist
                System.IO.FileInfo info = new System.IO.FileInfo(vDVDItem.FileLink);
                // The DVD file behind the row must still exist; otherwise a message is shown and
                // the method returns before anything is queued.
                if (!info.Exists)
                {
                    //read xml file
                    string stdPath;
                    stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
                    stdPath += "MobileHD.xml";

                    System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
                    System.Xml.XmlElement xmlElementMobileHD;

                    xmlMobileHD.Load(stdPath);
                    xmlElementMobileHD = xmlMobileHD.DocumentElement;

                    System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Messages/@TXT_DVD_NOT_FOUND");
                    this.txtMessageText.Text = node.Value;
                    gridMessage.Visibility = System.Windows.Visibility.Visible;
                    return;
                }

                // The profile text is rebuilt for each title, as in the file loop.
                this.SetXMLVideoProfile();
                this.bConvertCanceled = false;
                
                //Add to Encoder...., get Value from Dialog
                double dStart = 0;
                double dStop = 0;
                // Rows without chapters pass their own range in whole seconds: a start of
                // 600,000,000 ticks gives 60 and a duration of 1,200,000,000 ticks gives a stop of
                // 180. Rows with chapters pass 0 and -1.
                if (vDVDItem.iNumberOfChapters == 0)
                {
                    dStart = vDVDItem.lStartTime / System.TimeSpan.TicksPerSecond;
                    dStop = (vDVDItem.lStartTime + vDVDItem.lDuration) / System.TimeSpan.TicksPerSecond;
                }
                else
                {
                    dStart = 0;
                    dStop = -1;
                }
                // Stream IDs are looked up by the row's selected language and subpicture indices.
                int iAudioID= (int)vDVDItem.ColLanguageIDs[vDVDItem.iSelectedLanguage];
                int iSubPicID = (int)vDVDItem.ColSubpictureIDs[vDVDItem.iSelectedSubpicture];
                
                // The cut range is passed separately from the title's own range.
                cEncoder.AddVideoDVD(this, vDVDItem.FileLink, vDVDItem.iTitle, TextboxConvertPath.Text, dStart, dStop, iAudioID, iSubPicID, vDVDItem.FileName, this.g_sExtension, this.g_sProfile, vDVDItem.dCutStartPosition, vDVDItem.dCutStopPosition);
                iSelectedCur++;
                try
                {
                    cEncoder.Run();
                }
                catch
                {
                }
            }
            else
            {
                //H has convert the last time
                iCurConvertIndex = 0;
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCur.Value = 0;
                progConvertAll.Value = 0;

                //Load XML Doc
                string stdPath;
                stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
                stdPath += "MobileHD.xml";

                System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
                System.Xml.XmlElement xmlElementMobileHD;

                xmlMobileHD.Load(stdPath);
                xmlElementMobileHD = xmlMobileHD.DocumentElement;

                System.Xml.XmlNode node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Input/Convert/@TXT_INFO_DONE");
                txtConvertStatus.Text = node.Value;
                txtConvertFile.Text = "";
                txtConvertFormat.Text = "";
                txtConvertSettings.Text = "";
                txtConvertAll.Text = "100 %";

                //reset visibilities..
                btnDone.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Visibility = System.Windows.Visibility.Hidden;

                bool bCanceled = bConvertCanceled;
                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    if (this.sCurConvertPath != null)
                    {
                        System.IO.File.Delete(this.sCurConvertPath);
                    }
                }
                this.sCurConvertPath = null;
                this.bConverting = false;

                txtConvertStartTime.Text = "00 : 00 : 00";
                txtConvertStopTime.Text = "00 : 00 : 00";

                if (this.checkBoxShutdown.IsChecked == true && !bCanceled)
                {
                    System.Diagnostics.Process.Start("Shutdown", "-s -f -t 0");
                }
            }
        }

        /// <summary>
        /// Encoder Callback for progress
        /// </summary>
        public void OnConvertProgress(Int32 iProgressValue, string outputfile)
        {
            // Kept so a cancel can delete this output file.
            this.sCurConvertPath = outputfile;

            //read xml file
            string stdPath;
            stdPath = System.AppDomain.CurrentDomain.BaseDirectory;
            stdPath += "MobileHD.xml";

            System.Xml.XmlDocument xmlMobileHD = new System.Xml.XmlDocument();
            System.Xml.XmlElement xmlElementMobileHD;

            xmlMobileHD.Load(stdPath);
            xmlElementMobileHD = xmlMobileHD.DocumentElement;

            System.Xml.XmlNode node = null;
            // Only the name after the last backslash is shown, cut to 50 characters with "..."
            // added when longer.
            String stdFile = outputfile.Remove(0, outputfile.LastIndexOf(@"\") + 1);
            if (stdFile.Length > 50)
            {
                stdFile = stdFile.Remove(50);
                stdFile += "...";
            }

            // For example "2 / 3, clip.mp4".
            txtConvertFile.Text = this.iSelectedCur + " / " + this.iSelectedAll + ", " + stdFile;
            txtConvertFormat.Text = this.comboFormat.Text;

            string stdChannel = "";
            // Index 0 is labelled with the mono text and any other index with the stereo text.
            if (comboChannels.SelectedIndex == 0)
            {
                node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Globals/@TXT_MONO");
                stdChannel = node.Value;
            }
            else
            {
                node = xmlElementMobileHD.SelectSingleNode("/MobileHD/Globals/@TXT_STEREO");
                stdChannel = node.Value;
            }
            string stdScreenSize = this.comboScreensize.Text;
            // Kept resolution or frame rate shows "-" in the summary, since the combos are not
            // applied then.
            if (comboKeepResolution.SelectedIndex == 0)
            {
                stdScreenSize = "-";
            }
            string stdFrameRate = this.comboFramerate.Text;
            if (comboKeepFramerate.SelectedIndex == 0)
            {
                stdFrameRate = "-";
            }
            Int32 iVideoSlider = (Int32)videorateSlider.Value;
            txtConvertSettings.Text = "Video: " + stdScreenSize + ", " + iVideoSlider.ToString() + " kbps, " + stdFrameRate + " fps" + "; Audio: " + stdChannel + ", " + comboAudioBitrate.Text + " kbps, " + this.comboSamplerate.Text + " Hz";
            progConvertCur.Value = iProgressValue;

            progConvertAll.Minimum = 0;
            // Each item is worth 100 units: the second of 3 items at 40 % gives 140 of 300.
            progConvertAll.Maximum = iSelectedAll * 100;
            progConvertAll.Value = (iSelectedCur - 1) * 100 + iProgressValue;
            // Overall percent is the bar value divided by the item count: 140 / 3 gives 46 after
            // truncation.
            Int32 iPercent = (Int32)(progConvertAll.Value / iSelectedAll);
            txtConvertAll.Text = iPercent + " %";

            //get Current Time...
            dtConCurTime = System.DateTime.Now;
            // Start minus now is a negative elapsed time; the estimate below is negated back at
            // the end.
            System.TimeSpan tsDuration = dtConStartTime - dtConCurTime;
            double dDurValue = tsDuration.TotalSeconds;

            double dPValue = progConvertAll.Value / iSelectedAll;
            // Skipped at 0 %, where the estimate would divide by zero.
            if (dPValue > 0)
            {
                // Remaining time is elapsed / percent × (100 − percent): 120 s elapsed at 40 %
                // gives −120 / 40 × 60 = −180, negated to 180 s, shown as "00 : 03 : 00".
                double dpTime = dDurValue / dPValue * (100 - dPValue);
                Int32 iTime, iMin, iHour;
                String sSec, sMin, sHour, sTime;
                iTime = (Int32)(dpTime * -1);
                iMin = iTime / 60;
                iTime = iTime % 60;
                iHour = iMin / 60;
                iMin = iMin % 60;

                sHour = string.Format("{0:D2}", iHour);
                sMin = string.Format("{0:D2}", iMin);
                sSec = string.Format("{0:D2}", iTime);
                sTime = sHour + " : " + sMin + " : " + sSec;
                txtConvertStopTime.Text = sTime;
            }

        }

        /// <summary>
        /// Encoder Callback for finishing
        /// </summary>
        public void OnConvertStop()
        {

            // One item has finished, so the index moves past it and the list method for the active
            // source runs the next step. Each item's end thus triggers the next, and the last call
            // takes the finishing branch.
            progConvertCur.Value = 0;

            //is the last one?
            iCurConvertIndex++;
            

            //Loop
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                ConvertFileList();
            }
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                ConvertDVDList();
            }

        }

        private void btnOpenTargetFolder_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //open Explorer Path...
            try
            {
                System.Diagnostics.Process.Start(this.TextboxConvertPath.Text);
            }
            catch
            {
            }
        }

        private void btnCancel_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // The partial output is deleted when the list method next runs and sees
            // bConvertCanceled.
            this.bConverting = false;
            this.bConvertCanceled = true;
            this.cEncoder.Abort();
            ProgressGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Hides the finished progress overlay and allows a new Start.
        /// </summary>
        private void btnDone_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.bConverting = false;
            ProgressGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        private void gridMessage_IsVisibleChanged(System.Object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Ignored during startup, before Window_Loaded has set bAppInitialized.
            if (!bAppInitialized)
            {
                return;
            }

            // Any message overlay hides the player windows; btnMessageClose_Click restores them.
            if (gridMessage.Visibility == System.Windows.Visibility.Visible)
            {
                HideVideoWindow();
            }
        }

        private void btnMessageClose_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            gridMessage.Visibility = System.Windows.Visibility.Hidden;
            ShowVideoWindow();
        }

        //Cutting
        //Open CuttingView from outside
        public void SwitchToCutPlayer()
        {
            // Opens the cut overlay for the selected row of the active source. A saved range is
            // loaded only when its stop is above 0; otherwise the fields start at zero. The row is
            // then opened in the cut player.
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                Int32 iCount = listViewVideoFiles.Items.Count;
                if (iCount <= 0)
                {
                    return;
                }
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= iCount)
                {
                    return;
                }

                CutGrid.Visibility = System.Windows.Visibility.Visible;
                try
                {
                    this.contrCutPlayer.ClosePlayerWindow();
                }
                catch
                {
                }
                Int32 iValue = listViewVideoFiles.SelectedIndex;
                VideoFileListData.VideoFileListItem vFileItem = (this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>)[iValue];

                // A stored cut is loaded into the dialog only when its stop position is above 0.
                // Otherwise the dialog starts empty, as after Reset.
                if (vFileItem.dCutStopPosition > 0)
                {

                    // Loads the saved range into the dialog fields, and CalculateValues formats
                    // it.
                    this.dStartPosition = vFileItem.dCutStartPosition;
                    this.dStopPosition = vFileItem.dCutStopPosition;
                    this.CalculateValues();
                }
                else
                {
                    // No saved cut, so the dialog starts empty, as after Reset.
                    tbStartTime.Text = tbEndTime.Text = tbDurationTime.Text = "00:00:00";
                    this.dStartPosition = this.dStopPosition = this.dDuration = 0;
                }
                //Open MiniPlayer...
                contrCutPlayer.miniPlayer_OpenFile(vFileItem.FileName, vFileItem.FileLink);

            }

            // DVD rows open in the cut player with the same stream IDs and start time as in the
            // mini player.
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                Int32 iCount = listViewVideoDVD.Items.Count;
                if (iCount <= 0)
                {
                    return;
                }
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= iCount)
                {
                    return;
                }

                CutGrid.Visibility = System.Windows.Visibility.Visible;
                try
                {
                    this.contrCutPlayer.ClosePlayerWindow();
                }
                catch
                {
                }
                Int32 iValue = listViewVideoDVD.SelectedIndex;
                VideoDVDListData.VideoDVDListItem vDVDItem = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue];

                if (vDVDItem.dCutStopPosition > 0)
                {
                    this.dStartPosition = vDVDItem.dCutStartPosition;
                    this.dStopPosition = vDVDItem.dCutStopPosition;
                    this.CalculateValues();
                }
                else
                {
                    tbStartTime.Text = tbEndTime.Text = tbDurationTime.Text = "00:00:00";
                    this.dStartPosition = this.dStopPosition = this.dDuration = 0;
                }

                //Open MiniPlayer...
                contrCutPlayer.miniPlayer_OpenDVD(vDVDItem.FileLink, vDVDItem.iTitle, (System.Int32)vDVDItem.ColLanguageIDs[vDVDItem.iSelectedLanguage], (System.Int32)vDVDItem.ColSubpictureIDs[vDVDItem.iSelectedSubpicture], vDVDItem.lStartTime / System.TimeSpan.TicksPerSecond);
            }
        }

        private void btnSetStart_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Takes the cut player's current position as the start and redraws the fields.
            this.dStartPosition = this.contrCutPlayer.GetCurrentPosistion();
            CalculateValues();
        }

        private void btnSetStop_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.dStopPosition = this.contrCutPlayer.GetCurrentPosistion();
            CalculateValues();
        }

        /// <summary>
        /// Formats the positive start and stop as "HH:MM:SS" and recomputes dDuration whenever
        /// either is positive. Start 65.4 and stop 200 give "00:01:05", "00:03:20" and a duration
        /// of 134.6, shown as "00:02:14". A duration of 0 or less shows zeros.
        /// </summary>
        private void CalculateValues()
        {
            // An unset start of 0 leaves its field as it was.
            if (this.dStartPosition > 0)
            {
                Int32 iTime;
                Int32 iMin;
                Int32 iHour;
                String sHour, sMin, sSec, sTime;
                iTime = (Int32)this.dStartPosition;
                iMin = iTime / 60;
                iTime = iTime % 60;
                iHour = iMin / 60;
                iMin = iMin % 60;
                //Timestring
                sHour = string.Format("{0:D2}", iHour);
                sMin = string.Format("{0:D2}", iMin);
                sSec = string.Format("{0:D2}", iTime);
                sTime = sHour + ":" + sMin + ":" + sSec;
                tbStartTime.Text = sTime;
            }

            if (this.dStopPosition > 0)
            {
                Int32 iTime;
                Int32 iMin;
                Int32 iHour;
                String sHour, sMin, sSec, sTime;
                //Calculate Values....
                iTime = (Int32)this.dStopPosition;
                iMin = iTime / 60;
                iTime = iTime % 60;
                iHour = iMin / 60;
                iMin = iMin % 60;
                //Timestring
                sHour = string.Format("{0:D2}", iHour);
                sMin = string.Format("{0:D2}", iMin);
                sSec = string.Format("{0:D2}", iTime);
                sTime = sHour + ":" + sMin + ":" + sSec;
                tbEndTime.Text = sTime;
            }


            if (this.dStartPosition > 0 || this.dStopPosition > 0)
            {
                // dDuration is also what btnSaveCut_Click tests, so a stop before the start makes
                // saving act like cancel.
                this.dDuration = this.dStopPosition - this.dStartPosition;
                if (this.dDuration > 0)
                {
                    Int32 iTime;
                    Int32 iMin;
                    Int32 iHour;
                    String sHour, sMin, sSec, sTime;
                    iTime = (Int32)this.dDuration;
                    iMin = iTime / 60;
                    iTime = iTime % 60;
                    iHour = iMin / 60;
                    iMin = iMin % 60;
                    //Timestring
                    sHour = string.Format("{0:D2}", iHour);
                    sMin = string.Format("{0:D2}", iMin);
                    sSec = string.Format("{0:D2}", iTime);
                    sTime = sHour + ":" + sMin + ":" + sSec;
                    tbDurationTime.Text = sTime;
                }
                else
                {
                    tbDurationTime.Text = "00:00:00";
                }

            }
            else
            {
                tbDurationTime.Text = "00:00:00";
            }

        }

        private void btnSaveCut_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Go to ListViewFiles
            if (this.dDuration <= 0)
            {
                //cancel
                CutGrid.Visibility = System.Windows.Visibility.Hidden;
                // With no positive duration the dialog closes without saving and the row is shown
                // again.
                if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
                {
                    listViewVideoFiles_MouseLeftButtonUp(null, null);
                }
                else
                {
                    listViewVideoDVD_MouseLeftButtonUp(null, null);
                }
                return;
            }

            //save to Values
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // The stop is written first and the start below, each into the selected row; any
                // failure is ignored.
                try
                {
                    Int32 iValue = listViewVideoFiles.SelectedIndex;
                    VideoFileListData.VideoFileListItem vFileItem = (this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>)[iValue];
                    vFileItem.dCutStopPosition = this.dStopPosition;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Int32 iValue = listViewVideoDVD.SelectedIndex;
                    VideoDVDListData.VideoDVDListItem vDVDFileItem = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue];
                    vDVDFileItem.dCutStopPosition = this.dStopPosition;
                }
                catch
                {
                }
            }


            //LastSelected < selectedIndex
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                try
                {
                    Int32 iValue = listViewVideoFiles.SelectedIndex;
                    VideoFileListData.VideoFileListItem vFileItem = (this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>)[iValue];
                    vFileItem.dCutStartPosition = this.dStartPosition;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Int32 iValue = listViewVideoDVD.SelectedIndex;
                    VideoDVDListData.VideoDVDListItem vDVDFileItem = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue];
                    vDVDFileItem.dCutStartPosition = this.dStartPosition;
                }
                catch
                {
                }
            }


            //Close
            CutGrid.Visibility = System.Windows.Visibility.Hidden;

            //Force to show
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                listViewVideoFiles_MouseLeftButtonUp(null, null);
            }
            else
            {
                listViewVideoDVD_MouseLeftButtonUp(null, null);
            }
        }

        /// <summary>
        /// Closes without saving and shows the row again through its mouse-up handler.
        /// </summary>
        private void btnCancelCut_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Close
            CutGrid.Visibility = System.Windows.Visibility.Hidden;

            //Force to show
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                listViewVideoFiles_MouseLeftButtonUp(null, null);
            }
            else
            {
                listViewVideoDVD_MouseLeftButtonUp(null, null);
            }
        }

        /// <summary>
        /// Clears the dialog and the selected row, whose 0 stop then counts as no cut everywhere.
        /// </summary>
        private void btnResetCut_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            tbStartTime.Text = "00:00:00";
            tbEndTime.Text = "00:00:00";
            tbDurationTime.Text = "00:00:00";
            this.dStartPosition = 0;
            this.dStopPosition = 0;
            this.dDuration = 0;

            //Save to List...
            if (this.eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                try
                {
                    Int32 iValue = listViewVideoFiles.SelectedIndex;
                    VideoFileListData.VideoFileListItem vFileItem = (this.listViewVideoFiles.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoFileListData.VideoFileListItem>)[iValue];
                    vFileItem.dCutStopPosition = 0;
                    vFileItem.dCutStartPosition = 0;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Int32 iValue = listViewVideoDVD.SelectedIndex;
                    VideoDVDListData.VideoDVDListItem vDVDFileItem = (this.listViewVideoDVD.ItemsSource as System.Collections.ObjectModel.ObservableCollection<VideoDVDListData.VideoDVDListItem>)[iValue];
                    vDVDFileItem.dCutStopPosition = 0;
                    vDVDFileItem.dCutStartPosition = 0;
                }
                catch
                {
                }
            }
        }


        //Calculator
        private void btnShowCalculator_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //Filling in Values
            if (comboCalculate.SelectedIndex == 0)
            {
                //Get Filesize
                calcBitrateSlider.IsEnabled = false;
                // Mode 0 makes the file size the input and the bitrate the output; other modes
                // reverse this.
                calcFilesizeSlider.IsEnabled = true;
                this.stackEstBitrate.Visibility = System.Windows.Visibility.Visible;
                this.stackEstFilesize.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                calcFilesizeSlider.IsEnabled = false;
                calcBitrateSlider.IsEnabled = true;
                this.stackEstBitrate.Visibility = System.Windows.Visibility.Collapsed;
                this.stackEstFilesize.Visibility = System.Windows.Visibility.Visible;
            }

            //Set Values
            calcBitrateSlider.Minimum = videorateSlider.Minimum;
            // The calculator uses the same bitrate range as the main video slider.
            calcBitrateSlider.Maximum = videorateSlider.Maximum;
            calcBitrateSlider.Value = videorateSlider.Value;

            //Calculate Filesize in mByte
            Int32 iAudioBitrate = 0;
            // A non-numeric audio bitrate, including an empty or disabled combo, returns before
            // the overlay opens.
            try
            {
                iAudioBitrate = System.Convert.ToInt32(comboAudioBitrate.Text, 10);
            }
            catch
            {
                return;
            }

            Int32 iMinuten = (Int32)calcTimeSlider.Value;

            // Size in MB per minute is (kbps)/8 × 60/1024: 1000 + 128 kbps gives 8.26 MB per
            // minute, and over 10 minutes the slider shows 82.
            double dMinBitrate = (videorateSlider.Minimum + iAudioBitrate) / 8 * 60 / 1024;
            double dMaxBitrate = (videorateSlider.Maximum + iAudioBitrate) / 8 * 60 / 1024;
            double dNowBitrate = (videorateSlider.Value + iAudioBitrate) / 8 * 60 / 1024;

            calcFilesizeSlider.Minimum = (Int32)(dMinBitrate * iMinuten);
            calcFilesizeSlider.Maximum = (Int32)(dMaxBitrate * iMinuten);
            calcFilesizeSlider.Value = (Int32)(dNowBitrate * iMinuten);

            gridCalculator.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// Recomputes the output slider while the calculator is open: in mode 0 the bitrate from
        /// the size, otherwise the size range and value from the bitrate.
        /// </summary>
        private void CalculateBirateValues()
        {
            if (gridCalculator.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }

            Int32 iAudioBitrate = 0;
            try
            {
                iAudioBitrate = System.Convert.ToInt32(comboAudioBitrate.Text, 10);
            }
            catch
            {
                return;
            }

            Int32 iMinuten = (Int32)calcTimeSlider.Value;



            if (comboCalculate.SelectedIndex == 0)
            {
                //calc video bitrate from filesize
                double dValue = ((calcFilesizeSlider.Value / iMinuten) / 60) * 8 * 1024 - iAudioBitrate;
                // Inverse of the size formula: 82 MB over 10 minutes gives 82/10/60 × 8 × 1024 −
                // 128 = 991 after truncation.
                calcBitrateSlider.Value = (Int32)(dValue);
            }
            else
            {
                //calc filesize from video bitrate
                double dMinBitrate = (calcBitrateSlider.Minimum + iAudioBitrate) / 8 * 60 / 1024;
                // Same formula as btnShowCalculator_Click, now based on the calculator's bitrate
                // slider.
                double dMaxBitrate = (calcBitrateSlider.Maximum + iAudioBitrate) / 8 * 60 / 1024;
                double dNowBitrate = (calcBitrateSlider.Value + iAudioBitrate) / 8 * 60 / 1024;

                calcFilesizeSlider.Minimum = (Int32)(dMinBitrate * iMinuten);
                calcFilesizeSlider.Maximum = (Int32)(dMaxBitrate * iMinuten);
                calcFilesizeSlider.Value = (Int32)(dNowBitrate * iMinuten);
            }

        }

        private void btnCalculateCancel_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            gridCalculator.Visibility = System.Windows.Visibility.Hidden;

        }

        private void btnCalculateSave_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the bitrate goes back to the main slider; the size and time sliders are not
            // used elsewhere.
            videorateSlider.Value = calcBitrateSlider.Value;
            gridCalculator.Visibility = System.Windows.Visibility.Hidden;
        }

        private void comboCalculate_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //Calculating....
            if (bAppInitialized == false)
            {
                return;
            }

            // Flips which slider is the input, then recomputes from it.
            if (comboCalculate.SelectedIndex == 0)
            {
                //Get Filesize
                calcBitrateSlider.IsEnabled = false;
                calcFilesizeSlider.IsEnabled = true;
                this.stackEstBitrate.Visibility = System.Windows.Visibility.Visible;
                this.stackEstFilesize.Visibility = System.Windows.Visibility.Collapsed;
                CalculateBirateValues();
            }
            else
            {
                calcFilesizeSlider.IsEnabled = false;
                calcBitrateSlider.IsEnabled = true;
                this.stackEstBitrate.Visibility = System.Windows.Visibility.Collapsed;
                this.stackEstFilesize.Visibility = System.Windows.Visibility.Visible;
                CalculateBirateValues();
            }
        }

        private void calcBitrateSlider_ValueChanged(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // In mode 0 this slider is the output that CalculateBirateValues sets, so ignoring its
            // change events keeps the calculation from re-running on its own result.
            if (comboCalculate.SelectedIndex == 0)
            {
                return;
            }
            CalculateBirateValues();
        }

        private void calcFilesizeSlider_ValueChanged(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // In mode 1 the size slider is the output, so its change events are ignored for the
            // same reason.
            if (comboCalculate.SelectedIndex == 1)
            {
                return;
            }
            CalculateBirateValues();
        }

        private void calcTimeSlider_ValueChanged(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            CalculateBirateValues();
        }



        //Player
        private void HideVideoWindow()
        {
            // Both player windows are hidden before any overlay opens.
            contrCutPlayer.HidePlayerWindow(true);
            contrMiniPlayer.HidePlayerWindow(true);
        }

        private void ShowVideoWindow()
        {
            // Menu overlays keep both players hidden. The cut player comes back when only working
            // overlays such as the cut grid are open, and the mini player only when no overlay is
            // visible.
            if (gridAbout.IsVisible)
            {
                return;
            }
            if (gridSettings.IsVisible)
            {
                return;
            }
            if (gridUpdate.IsVisible)
            {
                return;
            }
            if (gridRegistration.IsVisible)
            {
                return;
            }
            contrCutPlayer.HidePlayerWindow(false);

            if (CutGrid.IsVisible)
            {
                return;
            }
            if (InfoGrid.IsVisible)
            {
                return;
            }
            if (AdvancedGrid.IsVisible)
            {
                return;
            }
            if (gridMessage.IsVisible)
            {
                return;
            }
            if (ProgressGrid.IsVisible)
            {
                return;
            }
            contrMiniPlayer.HidePlayerWindow(false);
        }


        private void Window_LocationChanged(System.Object sender, System.EventArgs e)
        {
        }
        //<summary>
        //Resize VideoWindow (CutPlayerWindow)
        //</summary>
        private void Window_SizeChanged(System.Object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Keeps the cut player's window sized to the window after each resize.
            contrCutPlayer.ResizePlayerWindow();
        }

        public void CleanUpPlayer()
        {
            // Closes the mini player and blanks the info and detail labels; it is public, and this
            // class calls it whenever the list or source changes.
            contrMiniPlayer.ClosePlayerWindow();

            contTitle.Content = "";
            contCodec.Content = "";
            contTime.Content = "";
            contChannels.Content = "";
            contBitrate.Content = "";
            contFrequence.Content = "";
            contFramerate.Content = "";
            contResolution.Content = "";
            contDetailName.Content = "";
            contDetailTime.Content = "";
            contDetailsCutStart.Content = "";
            contDetailsCutStop.Content = "";
        }

        private void GoToWebPage(string WebUrl)
        {
            //Open Webpage
            System.Diagnostics.Process prNewPage = new System.Diagnostics.Process();
            // The URL or path is started through the shell; a null or failing target is ignored.
            prNewPage.StartInfo.FileName = WebUrl;
            try
            {
                prNewPage.Start();
            }
            catch
            {
            }
        }

        private void comboKeepResolution_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (bAppInitialized == false)
            {
                return;
            }

            // Keeping the resolution (index 0) disables size, stretch and resize mode, matching
            // SetXMLVideoProfile's "0" for the resize mode and the "-" in the progress summary.
            if (this.comboKeepResolution.SelectedIndex == 0)
            {
                //keep
                this.comboScreensize.IsEnabled = false;
                this.comboStretch.IsEnabled = false;
                this.comboResizeMode.IsEnabled = false;
            }
            else
            {
                this.comboScreensize.IsEnabled = true;
                this.comboStretch.IsEnabled = true;
                this.comboResizeMode.IsEnabled = true;
            }
        }

        private void comboKeepFramerate_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (bAppInitialized == false)
            {
                return;
            }

            // Keeping the frame rate (index 0) disables the frame-rate combo; SetXMLVideoProfile
            // writes "0" for the frame-rate change in that case.
            if (this.comboKeepFramerate.SelectedIndex == 0)
            {
                //keep
                this.comboFramerate.IsEnabled = false;
            }
            else
            {
                this.comboFramerate.IsEnabled = true;
            }
        }

    }
}
