/*
 * Drives the scanner settings window. Device capabilities and saved choices come from Mtwm.ini,
 * and the source, mode, size, resolution and file-type lists are built from them. Dependent
 * controls are kept consistent as selections change, and the choices are written back when the
 * window closes or defaults are restored. In flatbed mode a separate preview window is redrawn
 * locally with brightness, contrast or a 1-bit threshold. Preview and Scan probe the device
 * through ADFSpi.dll, start CSpiScan work on a pool thread and lock both buttons. A pipe client
 * opened at construction carries ScannedReady messages, and a pipe server thread unlocks the
 * buttons when image transfer ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using PanelScanApp;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Threading;
using System.IO.Pipes;
using Microsoft.Win32;

namespace WpfPanel3
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region import function
        /// <summary>
        /// Writes one key into an INI file, adding the key if it is absent. Here it saves the
        /// setting section from Window_Closed and btnScanDefault_Click.
        /// </summary>
        [DllImport("kernel32")]
        private static extern Int64 WritePrivateProfileString(String section, String key, String val, String filePath);

        /// <summary>
        /// Reads one string key, falling back to def when the key is absent and copying at most
        /// size minus one characters. Each caller reuses one 255-capacity StringBuilder for several
        /// reads, so every call replaces what the previous read left there.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(String section, String key, String def, StringBuilder retVal, int size, String filePath);

        /// <summary>
        /// Reads one key as an integer and returns def when the key is absent. Callers rely on that
        /// default, as the ScanMode read does with 1 in ReadMtwmIni_SettingSectionNameItem.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(String section, String key, int def, String filePath);
        #endregion

        #region Third-Party UI flag
        /// <summary>
        /// True unless the device section of Mtwm.ini has ADFDuplex equal to exactly FALSE. When
        /// false, SetupUIControlContent offers only Flatbed and ADF Simplex, and
        /// btnScanDefault_Click picks source 1 instead of 2.
        /// </summary>
        internal bool bADFDuplex = true;
        /// <summary>
        /// True unless the device section has Ultrasonic equal to exactly FALSE. When false, the
        /// multi-feed checkbox is disabled or hidden, the multi-feed and overlap settings are
        /// forced to 0, and the Text Enhanced checkbox moves up into the freed slot.
        /// </summary>
        internal bool bUltrasonic = true;
        #endregion

        #region Variable
        /// <summary>
        /// Program folder from AppDomain.CurrentDomain.BaseDirectory. It ends with a separator, so
        /// file names such as Mtwm.ini are appended without adding one.
        /// </summary>
        internal String m_strAppPath;
        /// <summary>
        /// Save folder shown in txtSavePath. It ends with a backslash both when built in the
        /// constructor and when set by BrowseDir_click. Button_Scan_Click deletes its files only
        /// while it still equals the default ADFScanner folder under LocalApplicationData.
        /// </summary>
        internal String m_strSavePath;
        /// <summary>
        /// Temporary folder under LocalApplicationData whose files are deleted at construction and
        /// again before each scan.
        /// </summary>
        internal String m_strTempPath;
        internal String m_strLocalAppData;
        /// <summary>
        /// Per-user folder named after the UI title under LocalApplicationData. Window_Loaded seeds
        /// it with Mtwm.ini and MSTC0000.jpg from the program folder.
        /// </summary>
        internal String m_strLocalAppDataScannerDir;
        /// <summary>
        /// Path of the INI in use. It points at the program-folder copy until Window_Loaded has
        /// read the section names, language and title. After that it points at the per-user copy,
        /// which receives every later read and all writes.
        /// </summary>
        private String m_strMtwmIni;
        /// <summary>
        /// Names of the INI sections that hold the user's choices and the device description. Both
        /// are read from the CaseInfo section of the program-folder INI.
        /// </summary>
        private String m_strMtwmIni_SettingSectionName;
        private String m_strMtwmIni_DSSectionName;
        private String m_strScanUILanguage;
        private String m_strScanUITitle;
        /// <summary>
        /// Named mutex held while the window is open. Its name includes the UI title, so each
        /// titled device gets its own mutex.
        /// </summary>
        private System.Threading.Mutex m_ScanUIMutex;
        /// <summary>
        /// Each Support count/list pair is an integer and a space-separated list in the INI.
        /// ReadMtwmIni_DSSectionNameItem splits the list into the matching m_strScanUI array, which
        /// always has exactly the configured number of entries.
        /// </summary>
        private int m_nMtwmIni_SupportModeCount;
        private String m_strMtwmIni_SupportMode;
        internal String[] m_strScanUI_ScanMode;
        private int m_nMtwmIni_SupportSourceCount;
        private String m_strMtwmIni_SupportSource;
        internal String[] m_strScanUI_ScanSource;
        /// <summary>
        /// Count of paper names, read from the SupportSize section rather than the device section.
        /// </summary>
        internal int m_nMtwmIni_SupportSizeCount;
        private String m_strMtwmIni_SupportSize;
        /// <summary>
        /// Paper names, indexed the same way as ComboBox_ScanSize, because
        /// ComboBox_ScanSize_SelectionChanged passes the selected index straight into this array.
        /// </summary>
        internal String[] m_strScanUI_ScanSize;
        private int m_nMtwmIni_SupportResolutionCount;
        private String m_strMtwmIni_SupportResolution;
        /// <summary>
        /// Resolution strings. Their order sets the order of the ComboBox_Resolution items, and
        /// ChangeFileType compares the selected string with "600".
        /// </summary>
        internal String[] m_strScanUI_ScanResolution;
        /// <summary>
        /// Prescan dpi, width and height from the device section, passed to CScanSize together with
        /// the preview control size.
        /// </summary>
        internal int m_nMtwmIni_PreScanDpi;
        internal int m_nMtwmIni_PreScanWidth;
        internal int m_nMtwmIni_PreScanHeight;
        internal String m_strMtwmIni_PreScanFile;
        /// <summary>
        /// Current user choices stored as combo box indices. Source: 0 Flatbed, 1 ADF Simplex, 2
        /// ADF Duplex. Mode: 0 Color, 1 Gray, 2 Line Art. Size 0 is Auto. File type runs from 0
        /// JPEG to 3 multi-page TIFF.
        /// </summary>
        internal int m_nMtwmIni_SettingSection_ScanMode;
        internal int m_nMtwmIni_SettingSection_ScanSource;
        internal int m_nMtwmIni_SettingSection_ScanSize;
        internal int m_nMtwmIni_SettingSection_ScanResolution;
        /// <summary>
        /// Brightness and contrast hold slider positions. The checkbox-backed settings that follow
        /// hold 0 or 1.
        /// </summary>
        internal int m_nMtwmIni_SettingSection_Brightness;
        internal int m_nMtwmIni_SettingSection_Contrast;
        internal int m_nMtwmIni_SettingSection_AutoBrightnessContrast;
        internal int m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection;
        internal int m_nMtwmIni_SettingSection_StopScanWhenOverlap;
        internal int m_nMtwmIni_SettingSection_BlankPageRemoval;
        internal int m_nMtwmIni_SettingSection_AutoDeSkew;
        internal int m_nMtwmIni_SettingSection_FileType;
        internal int m_nMtwmIni_SettingSection_TextEnhanced;
        /// <summary>
        /// Background colour and thresholds for auto-crop. ReadMtwmIni_AutoCropNameItem fills them,
        /// and they are handed to CScanSize once, at load.
        /// </summary>
        internal byte m_nBgR;
        internal byte m_nBgG;
        internal byte m_nBgB;
        internal float m_fColorThreshold;
        internal float m_fGrayThreshold;
        /// <summary>
        /// False until Window_Loaded has built every list. The combo box handlers return at once
        /// while it is false, so filling the lists cannot overwrite the settings fields.
        /// </summary>
        internal bool bWinLoadFinished = false;
        /// <summary>
        /// OnClosing refuses to close while either of these two flags is false. CancelScanning and
        /// TerminateThread set the scan flag back to true.
        /// </summary>
        internal bool bScanProcessFinished = true;    // spiScan.dll
        internal bool bImageProcessFinished = true;   // PrescanAutoCrop.dll
        /// <summary>
        /// Created on the first Preview or Scan and kept for later runs. While it is null, the busy
        /// checks in Preview, Scan and exit are skipped.
        /// </summary>
        private CSpiScan mSpiScanObj = null;
        internal int iPageAvailableCount = 0;
        internal CScanSize m_ScanSize;
        /// <summary>
        /// Localization instance used for every label. Preview and Scan replace it from a pool
        /// thread.
        /// </summary>
        PanelScanApp.Localization local;
        /// <summary>
        /// Preview control size in pixels, passed to CScanSize at load.
        /// </summary>
        private int m_nImagePreviewCtrlW = 425;
        private int m_nImagePreviewCtrlH = 592;

        /// <summary>
        /// Source index at the last layout change. SetupUIGroupControlContent uses it to skip the
        /// relayout when moving between ADF Simplex and ADF Duplex.
        /// </summary>
        internal int iPreviousSourceSelection = 0;

        /// <summary>
        /// Native device probe used by IsDeviceExist, where a return value of 0 counts as failure
        /// to open.
        /// </summary>
        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Open();
        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Close();
        #endregion

        #region Scan API Communication
        /// <summary>
        /// Writer on the client pipe. PipeClientStart sets it on g_pipeThread, so it stays null
        /// until that connection succeeds, and other code checks it before writing.
        /// </summary>
        private StreamWriter g_sw = null;
        private NamedPipeClientStream g_pipeStream = null;
        /// <summary>
        /// Thread running PipeClientStart. It is started in the constructor and aborted in
        /// Window_Closing.
        /// </summary>
        private Thread g_pipeThread = null;
        /// <summary>
        /// True from the start of a Preview or Scan until the pipe server or ScanImageReady reports
        /// completion. While true, Window_Closing cancels and the exit control does nothing.
        /// </summary>
        private bool m_isScanning = false;
        /// <summary>
        /// Server thread for the image-transfer pipe. Null means ScanImageReady should start a new
        /// one, so Preview and Scan abort it and clear the field before each run.
        /// </summary>
        private Thread pipeServerThread = null;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            Debug.WriteLine("NewScanUI MainWindow > Enter");
            try
            {
                // Must run before any named control is used, since txtSavePath is set further
                // down.
                InitializeComponent();

                // The pipe connection starts on its own thread because Connect can block for up to
                // 60 seconds, and the window keeps loading meanwhile.
                g_pipeThread = new Thread(new ThreadStart(PipeClientStart));
                g_pipeThread.Start();

                bWinLoadFinished = false;
                //allows us to set application path
                String strTemp = AppDomain.CurrentDomain.BaseDirectory;
                m_strAppPath = strTemp;
                // Default save folder with a trailing backslash. Button_Scan_Click compares
                // against this exact string before deleting files.
                m_strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ADFScanner\";
                if (Directory.Exists(m_strSavePath))
                {
                    var dir = new DirectoryInfo(m_strSavePath);
                    // Only files are deleted and subfolders remain. A remaining subfolder later
                    // makes the emptiness checks in Button_Scan_Click abandon the scan.
                    foreach (var file in dir.GetFiles())
                        file.Delete();
                }
                else
                    Directory.CreateDirectory(m_strSavePath);

                m_strTempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ADFtemp\";
                if (Directory.Exists(m_strTempPath))
                {
                    var dir = new DirectoryInfo(m_strTempPath);
                    foreach (var file in dir.GetFiles())
                        file.Delete();
                }
                else
                    Directory.CreateDirectory(m_strTempPath);


                m_strLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);


                // Still the program-folder INI. Window_Loaded reads the section names from it and
                // then switches to the per-user copy.
                m_strMtwmIni = strTemp + "Mtwm.ini";
                txtSavePath.Text = "Default File Locations:" + m_strSavePath;
                // Cleared here so slider_MouseUp does nothing until a slider value actually
                // changes.
                sliderValueChanged = false;
            }
            catch (Exception ex)
            {
                // Any failure above is only logged, so the window still opens, possibly with some
                // paths left null.
                Debug.WriteLine(ex.ToString());
            }

            Debug.WriteLine("NewScanUI MainWindow < End");
        }

        private void UpdateLocalizeUI()
        {
            // A new Localization is created on each call. SetupUIControlContent and the handlers
            // reuse this instance afterwards.
            local = new PanelScanApp.Localization();

            lblExitScan.Content = local.GetString("strExit");
            imgExitScan.ToolTip = local.GetString("strExit");
            btnReset.Content = local.GetString("strReset");
            CheckBox_AutoDeSkew.ToolTip = local.GetString("strDeskewToolTip");
        }

        public String getUiTitle()
        {
            return m_strScanUITitle;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("NewScanUI Window_Loaded > Enter");
            try
            {
                int res;
                StringBuilder sbIni = new StringBuilder(255);
                Console.WriteLine("Window_Loaded");

                // These reads use the program-folder INI, because m_strMtwmIni is switched to the
                // per-user copy only further down. The section names read here decide which
                // sections every later read uses.
                res = GetPrivateProfileString("CaseInfo", "SettingSectionName", "", sbIni, 255, m_strMtwmIni);
                m_strMtwmIni_SettingSectionName = sbIni.ToString();
                res = GetPrivateProfileString("CaseInfo", "DSSectionName", "", sbIni, 255, m_strMtwmIni);
                m_strMtwmIni_DSSectionName = sbIni.ToString();

                res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "Language", "", sbIni, 255, m_strMtwmIni);
                m_strScanUILanguage = sbIni.ToString();
                
                res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "UITitle", "", sbIni, 255, m_strMtwmIni);
                m_strScanUITitle = sbIni.ToString();
                // ScanUICOM's ConnectScanner looks for this mutex to tell that the window is open.
                m_ScanUIMutex = new System.Threading.Mutex(false, "New_ScanUI_" + m_strScanUITitle);

                // read adf duplex flag
                res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "ADFDuplex", "", sbIni, 255, m_strMtwmIni);
                // string.Compare is case-sensitive here, so only upper-case FALSE turns the flag
                // off. A value of false, an empty value or an absent key leaves it true.
                String sDuplex = sbIni.ToString();
                if (0 == string.Compare(sDuplex, "FALSE"))
                    bADFDuplex = false;

                // read ultrasonic flag
                res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "Ultrasonic", "", sbIni, 255, m_strMtwmIni);
                String sUltrasonic = sbIni.ToString();
                if (0 == string.Compare(sUltrasonic, "FALSE"))
                    bUltrasonic = false;
                Console.WriteLine("bUltrasonic is {0}" , bUltrasonic);

                // The UI title becomes the window caption and also names the mutex and the
                // per-user folder.
                Title = m_strScanUITitle;


                // read PrescanUI setting
                Prescan.scanUI = this;


                // Labels are localized before SetupUIControlContent, which also relies on the
                // Localization created here.
                UpdateLocalizeUI();

                // The folder name comes from the title, so devices with different UI titles keep
                // separate settings copies.
                m_strLocalAppDataScannerDir = m_strLocalAppData + "\\" + m_strScanUITitle;
                bool blExists = System.IO.Directory.Exists(m_strLocalAppDataScannerDir);
                // On first run both files are copied from the program folder. File.Copy without
                // overwrite throws if the target exists, so the else branch copies only the files
                // that are absent.
                if (!blExists)
                {
                    System.IO.Directory.CreateDirectory(m_strLocalAppDataScannerDir);
                    System.IO.File.Copy(m_strAppPath + @"Mtwm.ini", m_strLocalAppDataScannerDir + @"\Mtwm.ini");
                    System.IO.File.Copy(m_strAppPath + @"MSTC0000.jpg", m_strLocalAppDataScannerDir + @"\MSTC0000.jpg");
                }
                else
                {
                    blExists = System.IO.File.Exists(m_strLocalAppDataScannerDir + @"\Mtwm.ini");
                    if (!blExists) System.IO.File.Copy(m_strAppPath + @"Mtwm.ini", m_strLocalAppDataScannerDir + @"\Mtwm.ini");
                    blExists = System.IO.File.Exists(m_strLocalAppDataScannerDir + @"\MSTC0000.jpg");
                    if (!blExists) System.IO.File.Copy(m_strAppPath + @"MSTC0000.jpg", m_strLocalAppDataScannerDir + @"\MSTC0000.jpg");
                }

                // backup INI if not exists
                m_strMtwmIni = m_strLocalAppDataScannerDir + @"\Mtwm.ini";
                // The image is overwritten on every load, while Mtwm.ini is copied only when
                // absent. The user's saved choices therefore survive, and the image always comes
                // from the program folder.
                System.IO.File.Copy(m_strAppPath + @"MSTC0000.jpg", m_strLocalAppDataScannerDir + @"\MSTC0000.jpg", true);




                // Capabilities and auto-crop values must be read before CScanSize is built and
                // before SetupUIControlContent fills the resolution list from them. A malformed
                // threshold makes float.Parse throw, and control lands in the catch below.
                ReadMtwmIni_DSSectionNameItem();
                ReadMtwmIni_AutoCropNameItem();
                iPreviousSourceSelection = 0;

                // CScanSize initial
                m_ScanSize = new CScanSize(m_nMtwmIni_PreScanDpi, m_nMtwmIni_PreScanWidth, m_nMtwmIni_PreScanHeight, m_nImagePreviewCtrlW, m_nImagePreviewCtrlH);
                // Background info reaches CScanSize only here, so later changes to these fields
                // are not passed on.
                m_ScanSize.PrescanAutoCrop_SetBGInfo(m_nBgR, m_nBgG, m_nBgB, m_fColorThreshold, m_fGrayThreshold);

                // Window size and control margins are fixed in code before the lists are filled.
                SetupUIControlPosition();

                // UI content setting
                SetupUIControlContent();

                //initial preview if preview ui exist.
                if (Prescan.previewUI != null)
                {
                    // The preview numbers modes in reverse: combo mode 0 Color maps to 2, 1 Gray
                    // to 1, and 2 Line Art to 0, and any other value keeps 2.
                    // SetupUIControlContent has just reset the mode field to 0, so this shows the
                    // colour preview.
                    int iScanMode = 2;
                    if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 0) iScanMode = 2;
                    if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 1) iScanMode = 1;
                    if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2) iScanMode = 0;

                    Prescan.previewUI.DisplayPreviewImageByScanMode(iScanMode);
                }

                this.Focus();

                // Raised before the saved settings are applied, so the combo box handlers no
                // longer ignore the selections made by SetupUIControlSetting.
                bWinLoadFinished = true;
                System.Console.WriteLine("bWinLoadFinished = true");

                // Saved choices are read only now. SetupUIControlContent has reset source, mode
                // and size to 0, and the INI values replace those before SetupUIControlSetting
                // selects them.
                ReadMtwmIni_SettingSectionNameItem();
                SetupUIControlSetting();

                // OnClosing is attached only after a successful load. An exception earlier in this
                // method skips this line.
                Closing += OnClosing;

                Debug.WriteLine("NewScanUI Window_Loaded < End");

            }
            catch (Exception ex)
            {
                // A failed load leaves the settings incomplete, so both actions are disabled
                // rather than started with partial data.
                Button_Preview.IsEnabled = false;
                Button_Scan.IsEnabled = false;
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Redraws once per drag. The ValueChanged handlers set sliderValueChanged, and it is
        /// cleared here, so later mouse-ups redraw only after a new change.
        /// </summary>
        private void slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if(sliderValueChanged)
            {
                sliderValueChanged = false;
                e.Handled = true;
                System.Drawing.Bitmap sourceBitmap = GetPreviewImage();
                // Contrast comes before brightness in this argument list. The image is rebuilt
                // from the preview's current image using the stored slider values.
                System.Drawing.Bitmap resultBmp = SetBrightnessAndContrast(sourceBitmap, m_nMtwmIni_SettingSection_Contrast, m_nMtwmIni_SettingSection_Brightness);
                Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(resultBmp);
            }
        }

        /// <summary>
        /// Cancels closing while bScanProcessFinished or bImageProcessFinished shows that the scan
        /// or image-processing step has not finished.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Console.WriteLine("OnClosing = true");
            if (!bImageProcessFinished || !bScanProcessFinished)
            {
                System.Console.WriteLine("Scanner is busy now!!!");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// read Mtwm.ini DSSectionName item
        /// </summary> 
        private void ReadMtwmIni_DSSectionNameItem()
        {
            int res;
            // One 255-capacity buffer serves every string read below, so each value is cut to 254
            // characters.
            StringBuilder sbIni = new StringBuilder(255);

            // read Scan Mode
            m_nMtwmIni_SupportModeCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "SupportModeCount", 0, m_strMtwmIni);
            res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "SupportMode", "", sbIni, 255, m_strMtwmIni);
            m_strMtwmIni_SupportMode = sbIni.ToString();
            // The array always has exactly the configured count. A count of 0 gives an empty array
            // and skips the loop, whatever the list holds.
            m_strScanUI_ScanMode = new String[m_nMtwmIni_SupportModeCount];
            String strTmpScanMode = m_strMtwmIni_SupportMode;
            for (int i = 0; i < m_nMtwmIni_SupportModeCount; i++)
            {
                // Splits off one token per pass. With "75 150 300" and count 3, the passes take
                // "75" and then "150", and the third finds no space and takes "300". A leading or
                // doubled space gives index 0, which matches neither branch, so that entry stays
                // null and the list does not advance.
                int index = strTmpScanMode.IndexOf(" ");
                if (index > 0)
                {
                    m_strScanUI_ScanMode[i] = strTmpScanMode.Substring(0, index);
                    strTmpScanMode = strTmpScanMode.Substring(index + 1);
                }
                // The remainder is never cleared, so a count larger than the number of tokens
                // repeats the last token. For example, "a b" with count 3 yields a, b, b.
                if (index == -1 && strTmpScanMode.Length > 0) // last value
                {
                    m_strScanUI_ScanMode[i] = strTmpScanMode;
                }
            }

            // read Scan Source
            m_nMtwmIni_SupportSourceCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "SupportSourceCount", 0, m_strMtwmIni);
            // Sources are split the same way as modes.
            res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "SupportSource", "", sbIni, 255, m_strMtwmIni);
            m_strMtwmIni_SupportSource = sbIni.ToString();
            m_strScanUI_ScanSource = new String[m_nMtwmIni_SupportSourceCount];
            String strTmpScanSource = m_strMtwmIni_SupportSource;
            for (int i = 0; i < m_nMtwmIni_SupportSourceCount; i++)
            {
                int index = strTmpScanSource.IndexOf(" ");
                if (index > 0)
                {
                    m_strScanUI_ScanSource[i] = strTmpScanSource.Substring(0, index);
                    strTmpScanSource = strTmpScanSource.Substring(index + 1);
                }
                if (index == -1 && strTmpScanSource.Length > 0) // last value
                {
                    m_strScanUI_ScanSource[i] = strTmpScanSource;
                }
            }

            // read Scan Size
            m_nMtwmIni_SupportSizeCount = GetPrivateProfileInt("SupportSize", "Count", 0, m_strMtwmIni);
            // Paper names come from the shared SupportSize section, not the device section. Their
            // order must match the eight ComboBox_ScanSize items, because both are indexed by the
            // same number.
            res = GetPrivateProfileString("SupportSize", "PaperName", "", sbIni, 255, m_strMtwmIni);
            m_strMtwmIni_SupportSize = sbIni.ToString();
            m_strScanUI_ScanSize = new String[m_nMtwmIni_SupportSizeCount];
            String strTmpScanSize = m_strMtwmIni_SupportSize;
            for (int i = 0; i < m_nMtwmIni_SupportSizeCount; i++)
            {
                int index = strTmpScanSize.IndexOf(" ");
                if (index > 0)
                {
                    m_strScanUI_ScanSize[i] = strTmpScanSize.Substring(0, index);
                    strTmpScanSize = strTmpScanSize.Substring(index + 1);
                }
                if (index == -1 && strTmpScanSize.Length > 0) // last value
                {
                    m_strScanUI_ScanSize[i] = strTmpScanSize;
                }
            }

            // read Scan Resolution
            m_nMtwmIni_SupportResolutionCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "SupportResCount", 0, m_strMtwmIni);
            // Resolutions come from the device section. SetupUIGroupControlContent addresses item
            // 4 directly, so it expects at least five entries.
            res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "SupportRes", "", sbIni, 255, m_strMtwmIni);
            m_strMtwmIni_SupportResolution = sbIni.ToString();
            m_strScanUI_ScanResolution = new String[m_nMtwmIni_SupportResolutionCount];
            String strTmpScanResolution = m_strMtwmIni_SupportResolution;
            for (int i = 0; i < m_nMtwmIni_SupportResolutionCount; i++)
            {
                int index = strTmpScanResolution.IndexOf(" ");
                if (index > 0)
                {
                    m_strScanUI_ScanResolution[i] = strTmpScanResolution.Substring(0, index);
                    strTmpScanResolution = strTmpScanResolution.Substring(index + 1);
                }
                if (index == -1 && strTmpScanResolution.Length > 0) // last value
                {
                    m_strScanUI_ScanResolution[i] = strTmpScanResolution;
                }
            }


            // read Pre Scan File
            m_nMtwmIni_PreScanDpi = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "PreScanDpi", 0, m_strMtwmIni);
            // Prescan width, height and dpi read as 0 when absent and are passed unchanged to
            // CScanSize.
            m_nMtwmIni_PreScanWidth = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "PreScanWidth", 0, m_strMtwmIni);
            m_nMtwmIni_PreScanHeight = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "PreScanHeight", 0, m_strMtwmIni);
            res = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "PreScanFile", "", sbIni, 255, m_strMtwmIni);
            m_strMtwmIni_PreScanFile = sbIni.ToString();
        }

        /// <summary>
        /// read Mtwm.ini AutoCrop Information
        /// </summary> 
        private void ReadMtwmIni_AutoCropNameItem()
        {
            int res;
            // Both thresholds are read through the same reused buffer after the colour channels.
            StringBuilder sbIni = new StringBuilder(255);

            // Each channel is cast to byte, keeping the low eight bits: 300 becomes 44 and -1
            // becomes 255.
            m_nBgR = (byte)GetPrivateProfileInt("AutoCrop", "BgR", 0, m_strMtwmIni);
            m_nBgG = (byte)GetPrivateProfileInt("AutoCrop", "BgG", 0, m_strMtwmIni);
            m_nBgB = (byte)GetPrivateProfileInt("AutoCrop", "BgB", 0, m_strMtwmIni);
            res = GetPrivateProfileString("AutoCrop", "ColorThreshold", "", sbIni, 255, m_strMtwmIni);
            String strTmp = sbIni.ToString();
            // Parsed with the invariant culture, so a dot is the decimal separator whatever the
            // user's locale. An empty or absent value throws FormatException, which reaches the
            // catch in Window_Loaded.
            m_fColorThreshold = float.Parse(strTmp, CultureInfo.InvariantCulture.NumberFormat);
            res = GetPrivateProfileString("AutoCrop", "GrayThreshold", "", sbIni, 255, m_strMtwmIni);
            String strTmp2 = sbIni.ToString();
            m_fGrayThreshold = float.Parse(strTmp2, CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// read Mtwm.ini Scan Setting Information
        /// </summary> 
        private void ReadMtwmIni_SettingSectionNameItem()
        {

            // read Scan Mode
            m_nMtwmIni_SettingSection_ScanMode = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanMode", 1, m_strMtwmIni);
            // read Scan Source
            m_nMtwmIni_SettingSection_ScanSource = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanSource", 0, m_strMtwmIni);
            // read Scan Size
            m_nMtwmIni_SettingSection_ScanSize = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanSize", 0, m_strMtwmIni);
            // read Scan Resolution
            m_nMtwmIni_SettingSection_ScanResolution = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanRes", 0, m_strMtwmIni);
            // read Scan File Type
            m_nMtwmIni_SettingSection_FileType = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "FileType", 0, m_strMtwmIni);

            // Absent keys read as 0. Only ScanMode above defaults to 1, which is Gray.
            m_nMtwmIni_SettingSection_Brightness = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "Brightness", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_Contrast = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "Contrast", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_AutoBrightnessContrast = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "AutoBrightnessContrast", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "UltrasonicMultiFeedDetection", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_StopScanWhenOverlap = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "StopScanWhenOverlap", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_BlankPageRemoval = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "BlankPageRemoval", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_AutoDeSkew = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "AutoDeSkew", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_TextEnhanced = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "TextEnhanced", 0, m_strMtwmIni);

            // Overlap stopping depends on multi-feed detection, so it is forced off while
            // detection is off or the device has none. The same pairing drives the overlap
            // checkbox's IsEnabled.
            if (!bUltrasonic || m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 0)
            {
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
            }
        }

        /// <summary>
        /// setup UI control content function
        /// </summary> 
        private void SetupUIControlContent()
        {
            // Rebuilds every list from scratch and resets source, mode and size to 0. Callers must
            // reapply the saved settings afterwards, as Window_Loaded and btnScanDefault_Click do
            // through ReadMtwmIni_SettingSectionNameItem and SetupUIControlSetting.
            Label_ScanSource.Content = local.GetString("strScanSource");

            // Scan Source
            ComboBox_ScanSource.Items.Clear();
            String[] strSourceArray;
            // The source list has three entries when duplex is supported and two otherwise, so
            // index 2 exists only when bADFDuplex is true.
            if (bADFDuplex)
            {
                String[] SourceArray = { local.GetString("strFlatbed"), local.GetString("strADFSimplex"), local.GetString("strADFDuplex") };
                strSourceArray = SourceArray;
            }
            else
            {
                String[] SourceArray = { local.GetString("strFlatbed"), local.GetString("strADFSimplex") };
                strSourceArray = SourceArray;
            }

            for (int i = 0; i < strSourceArray.Length; i++)
            {
                ComboBoxItem newitem = new ComboBoxItem();
                newitem.Content = strSourceArray[i];
                newitem.IsEnabled = true;
                ComboBox_ScanSource.Items.Add(newitem);
            }
            // Source 0 makes SetupUIGroupControlContent below build the flatbed layout and open
            // the preview window.
            m_nMtwmIni_SettingSection_ScanSource = 0; // flatbed

            Label_ScanMode.Content = local.GetString("strScanMode");
            // Scan Mode
            ComboBox_ScanMode.Items.Clear();
            // This list order sets the mode indices used throughout: 0 Color, 1 Gray, 2 Line Art.
            String[] modeArray = { local.GetString("strColor"), local.GetString("strGray"), local.GetString("strLineArt") };
            for (int i = 0; i < modeArray.Length; i++)
            {
                ComboBoxItem newitem = new ComboBoxItem();
                newitem.Content = modeArray[i];
                newitem.IsEnabled = true;
                ComboBox_ScanMode.Items.Add(newitem);
            }
            m_nMtwmIni_SettingSection_ScanMode = 0; // Color

            Label_ScanSize.Content = local.GetString("strScanSize");
            // Scan Size
            ComboBox_ScanSize.Items.Clear();
            // Size indices used elsewhere: 0 Auto, 1 A4, 2 A5, 3 B5, 4 Letter, 5 Custom, 6 Name
            // Card, 7 Long Sheet. SetupUIGroupControlContent and
            // ComboBox_Resolution_SelectionChanged hide entries by these numbers.
            String[] sizeArray = { local.GetString("strAuto"), "A4", "A5", "B5", "Letter", local.GetString("strCustom"), local.GetString("strNameCard"), local.GetString("strLongSheet") };
            for (int i = 0; i < sizeArray.Length; i++)
            {
                ComboBoxItem newitem = new ComboBoxItem();
                newitem.Content = sizeArray[i];
                newitem.IsEnabled = true;
                ComboBox_ScanSize.Items.Add(newitem);
            }
            m_nMtwmIni_SettingSection_ScanSize = 0; // auto

            Label_Resolution.Content = local.GetString("strResolution");
            // Scan Resolution Items based on Mtwm.ini
            ComboBox_Resolution.Items.Clear();
            // Adds one item per configured resolution, in INI order. The resolution field is not
            // reset here.
            for (int i = 0; i < m_nMtwmIni_SupportResolutionCount; i++)
            {
                ComboBoxItem newitem = new ComboBoxItem();
                // The value is a string, so {0:G} inserts it unchanged: "300" becomes "300 dpi".
                string strResolution = string.Format("{0:G} dpi", m_strScanUI_ScanResolution[i]);
                newitem.Content = strResolution;
                newitem.IsEnabled = true;
                ComboBox_Resolution.Items.Add(newitem);
            }

            Label_FileType.Content = local.GetString("strFileType");
            // File Type
            ComboBox_FileType.Items.Clear();
            String strMultiTiff = local.GetString("strMultiTiff") + @"(*.tif)";
            // File type indices: 0 JPEG, 1 BMP, 2 TIFF, 3 multi-page TIFF. ChangeFileType and
            // SetupUIGroupControlContent hide entries by these numbers.
            String[] typeArray = { @"JPEG(*.jpg)", @"BMP(*.bmp)", @"TIFF(*.tif)", strMultiTiff };
            for (int i = 0; i < typeArray.Length; i++)
            {
                ComboBoxItem newitem = new ComboBoxItem();
                newitem.Content = typeArray[i];
                newitem.IsEnabled = true;
                ComboBox_FileType.Items.Add(newitem);
            }

            Console.WriteLine("SetupUIControlContent Initialize.");
            SetupUIGroupControlContent();
        }

        /// <summary>
        /// setup UI group control content function
        /// </summary> 
        private void SetupUIGroupControlContent()
        {
            // Switches the layout between flatbed and ADF based on the current source field. The
            // per-item visibility set here is what later handlers change when they show or hide
            // single entries.
            groupScansource.Header = local.GetString("strProperties");
            btnScanDefault.Content = local.GetString("strDefault");
            int i;

            // Flatbed shows the brightness and contrast sliders and the preview, hides the ADF
            // detection checkboxes and offers only the standard paper sizes.
            if (m_nMtwmIni_SettingSection_ScanSource == 0) // Flatbed
            {
                iPreviousSourceSelection = m_nMtwmIni_SettingSection_ScanSource;

                Group_Item.Header = local.GetString("strImageControl");

                // Brightness
                Label_Brightness.Content = local.GetString("strBrightness");
                Label_Brightness.Visibility = Visibility.Visible;
                Slider_Brightness.Value = m_nMtwmIni_SettingSection_Brightness;
                Slider_Brightness.Visibility = Visibility.Visible;
                TextBlock_Brightness.Text = m_nMtwmIni_SettingSection_Brightness.ToString();
                TextBlock_Brightness.Visibility = Visibility.Visible;

                // Contrast
                Label_Contrast.Content = local.GetString("strContrast");
                Label_Contrast.Visibility = Visibility.Visible;
                Slider_Contrast.Value = m_nMtwmIni_SettingSection_Contrast;
                Slider_Contrast.Visibility = Visibility.Visible;
                TextBlock_Contrast.Text = m_nMtwmIni_SettingSection_Contrast.ToString();
                TextBlock_Contrast.Visibility = Visibility.Visible;

                // Stop scanning when detect a multi-feed
                // check ultrasonic flag
                if (bUltrasonic)
                    CheckBox_UltrasonicMultiFeedDetection.IsEnabled = true;
                else
                    CheckBox_UltrasonicMultiFeedDetection.IsEnabled = false;
                // The multi-feed checkbox is hidden in flatbed mode, so its enabled state matters
                // only once the ADF layout shows it.
                CheckBox_UltrasonicMultiFeedDetection.Content = local.GetString("strStopScanning");
                CheckBox_UltrasonicMultiFeedDetection.Visibility = Visibility.Hidden;

                // Stop scanning when overlap is detected
                CheckBox_StopScanWhenOverlap.Content = local.GetString("strStopScanning");
                CheckBox_StopScanWhenOverlap.Visibility = Visibility.Hidden;

                // Remove blank page
                CheckBox_BlankPageRemoval.Content = local.GetString("strRemoveBlankPage");
                CheckBox_BlankPageRemoval.Visibility = Visibility.Hidden;

                // Deskew
                CheckBox_AutoDeSkew.Content = local.GetString("strDeskew");
                CheckBox_AutoDeSkew.Visibility = Visibility.Hidden;

                // Text Enhanced
                CheckBox_TextEnhanced.Content = local.GetString("strTextEnhanced");
                CheckBox_TextEnhanced.Visibility = Visibility.Hidden;

                // reset
                btnReset.Visibility = Visibility.Visible;

                // Preview
                lblBtnPreview.Content = local.GetString("strPreview");
                Button_Preview.Visibility = Visibility.Visible;

                // Scan
                lblBtnScan.Content = local.GetString("strScan");
                Button_Scan.Visibility = Visibility.Visible;

                // Scan Size
                for (i = 6; i < ComboBox_ScanSize.Items.Count; i++)
                {
                    // Name Card and Long Sheet (indices 6 and up) are not offered for flatbed.
                    ComboBoxItem itm = ComboBox_ScanSize.Items[i] as ComboBoxItem;
                    itm.IsEnabled = false;
                    itm.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Custom (index 5) is hidden in both layouts.
                ComboBoxItem itmSize = ComboBox_ScanSize.Items[5] as ComboBoxItem;
                itmSize.IsEnabled = false;
                itmSize.Visibility = System.Windows.Visibility.Collapsed;

                // Scan Resolution
                ComboBoxItem itmRes = ComboBox_Resolution.Items[4] as ComboBoxItem; // 600 item
                // Flatbed offers every resolution from index 4 up, which the ADF layout hides.
                // This requires at least five configured resolutions.
                itmRes.IsEnabled = true;
                itmRes.Visibility = System.Windows.Visibility.Visible;

                if (m_nMtwmIni_SupportResolutionCount > 5)
                {
                    for (i = 5; i < m_nMtwmIni_SupportResolutionCount; i++)
                    {
                        itmRes = ComboBox_Resolution.Items[i] as ComboBoxItem;
                        itmRes.IsEnabled = true;
                        itmRes.Visibility = System.Windows.Visibility.Visible;
                    }
                }


                // File Type
                ComboBoxItem itm2 = ComboBox_FileType.Items[3] as ComboBoxItem;
                // Multi-page TIFF is not offered for flatbed, and ChangeFileType also moves a
                // selection of 3 to plain TIFF.
                itm2.IsEnabled = false;
                itm2.Visibility = System.Windows.Visibility.Collapsed;

                // Only one preview window is kept. It is created on the first entry to flatbed and
                // stored in Prescan so other code can reach it.
                if (Prescan.previewUI == null)
                {
                    PreviewUI OutDialog = new PreviewUI();

                    OutDialog.Show();
                    Prescan.previewUI = OutDialog;
                }
                else
                    Prescan.previewUI.Activate();

                Group_Item.Visibility = Visibility.Visible;
            }
            else if (m_nMtwmIni_SettingSection_ScanSource == 1 || m_nMtwmIni_SettingSection_ScanSource == 2) // ADF mode
            {
                // Moving between ADF Simplex and ADF Duplex keeps the current layout and only
                // updates the remembered source.
                if (iPreviousSourceSelection == 1 || iPreviousSourceSelection == 2)
                {
                    iPreviousSourceSelection = m_nMtwmIni_SettingSection_ScanSource;
                    return;
                }

                iPreviousSourceSelection = m_nMtwmIni_SettingSection_ScanSource;

                // ADF hides the sliders and preview and shows blank page removal, deskew and text
                // enhancement. It also shows the multi-feed checkbox when the device has an
                // ultrasonic sensor.
                Group_Item.Header = local.GetString("strDetection");

                // Brightness
                Label_Brightness.Content = local.GetString("strBrightness");
                Label_Brightness.Visibility = Visibility.Hidden;
                Slider_Brightness.Value = m_nMtwmIni_SettingSection_Brightness;
                Slider_Brightness.Visibility = Visibility.Hidden;
                TextBlock_Brightness.Text = m_nMtwmIni_SettingSection_Brightness.ToString();
                TextBlock_Brightness.Visibility = Visibility.Hidden;

                // Contrast
                Label_Contrast.Content = local.GetString("strContrast");
                Label_Contrast.Visibility = Visibility.Hidden;
                Slider_Contrast.Value = m_nMtwmIni_SettingSection_Contrast;
                Slider_Contrast.Visibility = Visibility.Hidden;
                TextBlock_Contrast.Text = m_nMtwmIni_SettingSection_Contrast.ToString();
                TextBlock_Contrast.Visibility = Visibility.Hidden;

                // Stop scanning when detect a multi-feed
                // check ultrasonic flag
                if (bUltrasonic)
                {
                    CheckBox_UltrasonicMultiFeedDetection.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    CheckBox_UltrasonicMultiFeedDetection.Visibility = System.Windows.Visibility.Hidden;
                }
                CheckBox_UltrasonicMultiFeedDetection.Content = local.GetString("strStopScanning"); ;

                // Stop scanning when overlap is detected
                CheckBox_StopScanWhenOverlap.Content = local.GetString("strStopScanning");
                // The overlap checkbox stays hidden in both layouts, but its value is still loaded
                // from the INI and saved.
                CheckBox_StopScanWhenOverlap.Visibility = Visibility.Hidden;

                // Remove blank page
                CheckBox_BlankPageRemoval.Content = local.GetString("strRemoveBlankPage");
                CheckBox_BlankPageRemoval.Visibility = Visibility.Visible;

                // Deskew
                CheckBox_AutoDeSkew.Content = local.GetString("strDeskew");
                CheckBox_AutoDeSkew.Visibility = Visibility.Visible;

                // Text Enhanced
                CheckBox_TextEnhanced.Content = local.GetString("strTextEnhanced");
                CheckBox_TextEnhanced.Visibility = Visibility.Visible;

                // Blank page removal and deskew are checked from their fields here, during the
                // switch, and not only in SetupUIControlSetting.
                if (m_nMtwmIni_SettingSection_BlankPageRemoval == 0)
                    CheckBox_BlankPageRemoval.IsChecked = false;
                else
                    CheckBox_BlankPageRemoval.IsChecked = true;
                

                // Custom size rule.  Force not use deskew function
                if (m_nMtwmIni_SettingSection_ScanSize != (int)CSI.SCAN_SIZE.AUTO)    // Not auto
                {
                    // Deskew works only with Auto size. Any other size clears the setting and
                    // greys out the checkbox, and ComboBox_ScanSize_SelectionChanged applies the
                    // same rule.
                    m_nMtwmIni_SettingSection_AutoDeSkew = 0;    // Not use auto     
                    if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                        CheckBox_AutoDeSkew.IsChecked = false;
                    else
                        CheckBox_AutoDeSkew.IsChecked = true;

                    CheckBox_AutoDeSkew.IsEnabled = false;
                    CheckBox_AutoDeSkew.Foreground = System.Windows.Media.Brushes.LightGray;
                }
                else
                {                   
                    if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                        CheckBox_AutoDeSkew.IsChecked = false;
                    else
                        CheckBox_AutoDeSkew.IsChecked = true;

                    CheckBox_AutoDeSkew.IsEnabled = true;
                    CheckBox_AutoDeSkew.Foreground = System.Windows.Media.Brushes.Black;
                }

                // reset
                btnReset.Visibility = Visibility.Hidden;

                //preview
                lblBtnPreview.Content = local.GetString("strPreview");
                // Preview is flatbed-only, so its button is hidden and the preview window is
                // closed below.
                Button_Preview.Visibility = Visibility.Hidden;

                //scan
                lblBtnScan.Content = local.GetString("strScan");
                Button_Scan.Visibility = Visibility.Visible;

                if (Prescan.previewUI != null)
                {
                    Prescan.previewUI.Close();
                }

                // Scan Size
                for (i = 6; i < ComboBox_ScanSize.Items.Count; i++)
                {
                    // ADF offers Name Card and Long Sheet in addition to the standard sizes.
                    ComboBoxItem itm = ComboBox_ScanSize.Items[i] as ComboBoxItem;
                    itm.IsEnabled = true;
                    itm.Visibility = System.Windows.Visibility.Visible;
                }

                ComboBoxItem itmSize = ComboBox_ScanSize.Items[5] as ComboBoxItem;
                itmSize.IsEnabled = false;
                itmSize.Visibility = System.Windows.Visibility.Collapsed;

                // Scan Resolution
                ComboBoxItem itmRes = ComboBox_Resolution.Items[4] as ComboBoxItem; // 600 item
                // ADF is limited to the first four resolutions, so items from index 4 up are
                // hidden.
                itmRes.IsEnabled = false;
                itmRes.Visibility = System.Windows.Visibility.Collapsed;

                if (m_nMtwmIni_SupportResolutionCount > 5)
                {
                    for (i = 5; i < m_nMtwmIni_SupportResolutionCount; i++)
                    {
                        itmRes = ComboBox_Resolution.Items[i] as ComboBoxItem;
                        itmRes.IsEnabled = false;
                        itmRes.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                // A resolution index above 3 would point at a hidden item, so it drops to index 1.
                // Only the field changes here, not ComboBox_Resolution.
                if (m_nMtwmIni_SettingSection_ScanResolution > 3)
                    m_nMtwmIni_SettingSection_ScanResolution = 1;


                // File Type
                ComboBoxItem itm2 = ComboBox_FileType.Items[3] as ComboBoxItem;
                // Multi-page TIFF is available only in ADF mode.
                itm2.IsEnabled = true;
                itm2.Visibility = System.Windows.Visibility.Visible;
            }

           Console.WriteLine("SetupUIGroupControlContent Scan Source:{0:G}", m_nMtwmIni_SettingSection_ScanSource);
        }

        /// <summary>
        /// setup UI control setting function
        /// </summary> 
        private void SetupUIControlSetting()
        {
            // Applies the settings fields to the controls. It must run after
            // SetupUIControlContent, which creates the items being selected.
            ComboBox_ScanSource.SelectedIndex = m_nMtwmIni_SettingSection_ScanSource;

            // Scan Mode
            ComboBox_ScanMode.SelectedIndex = m_nMtwmIni_SettingSection_ScanMode; 

            // Scan Size
            ComboBox_ScanSize.SelectedIndex = m_nMtwmIni_SettingSection_ScanSize; 

            // Scan Resolution
            ComboBox_Resolution.SelectedIndex = m_nMtwmIni_SettingSection_ScanResolution; 

            // Scan File Type
            ComboBox_FileType.SelectedIndex = m_nMtwmIni_SettingSection_FileType;

            Console.WriteLine("SetupUIControlSetting Source:{0:G} Mode:{1:G} Size:{2:G} Resolution:{3:G} FileType:{4:G}", m_nMtwmIni_SettingSection_ScanSource,
                 m_nMtwmIni_SettingSection_ScanMode, m_nMtwmIni_SettingSection_ScanSize, m_nMtwmIni_SettingSection_ScanResolution, m_nMtwmIni_SettingSection_FileType);

            //AutoBrightnessContrast
            if (m_nMtwmIni_SettingSection_AutoBrightnessContrast == 0)
            {
                // With auto brightness/contrast off, both sliders and their labels and value boxes
                // are enabled. With it on, they are all disabled.
                Label_Brightness.IsEnabled = true;
                Slider_Brightness.IsEnabled = true;
                TextBlock_Brightness.IsEnabled = true;
                Label_Contrast.IsEnabled = true;
                Slider_Contrast.IsEnabled = true;
                TextBlock_Contrast.IsEnabled = true;
            }
            else
            {
                Label_Brightness.IsEnabled = false;
                Slider_Brightness.IsEnabled = false;
                TextBlock_Brightness.IsEnabled = false;
                Label_Contrast.IsEnabled = false;
                Slider_Contrast.IsEnabled = false;
                TextBlock_Contrast.IsEnabled = false;
            }

            // Line art previews as a 1-bit threshold driven only by brightness, so contrast is
            // disabled; otherwise it follows the auto setting above.
            if (m_nMtwmIni_SettingSection_ScanMode == 2)  // black and white mode (Lineart)
            {
                Slider_Contrast.IsEnabled = false;
                Slider_Contrast.Foreground = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                Slider_Contrast.IsEnabled = (m_nMtwmIni_SettingSection_AutoBrightnessContrast == 0);
                Slider_Contrast.Foreground = System.Windows.Media.Brushes.Black;
            }

            //UltrasonicMultiFeedDetection
            if (bUltrasonic)
            {
                // Without an ultrasonic sensor, the multi-feed setting is forced to 0 before the
                // checkbox is set from it.
                CheckBox_UltrasonicMultiFeedDetection.IsEnabled = true;
            }
            else
            {
                CheckBox_UltrasonicMultiFeedDetection.IsEnabled = false;
                m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 0;
            }
            if (m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 0)
                CheckBox_UltrasonicMultiFeedDetection.IsChecked = false;
            else
                CheckBox_UltrasonicMultiFeedDetection.IsChecked = true;

            //StopScanWhenOverlap
            if (m_nMtwmIni_SettingSection_StopScanWhenOverlap == 0)
                CheckBox_StopScanWhenOverlap.IsChecked = false;
            else
                CheckBox_StopScanWhenOverlap.IsChecked = true;

            // BlankPageRemoval
            if (m_nMtwmIni_SettingSection_BlankPageRemoval == 0)
                CheckBox_BlankPageRemoval.IsChecked = false;
            else
                CheckBox_BlankPageRemoval.IsChecked = true;

            //AutoDeSkew
            if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                CheckBox_AutoDeSkew.IsChecked = false;
            else
                CheckBox_AutoDeSkew.IsChecked = true;

            // TextEnhanced
            if (m_nMtwmIni_SettingSection_TextEnhanced == 0)
                CheckBox_TextEnhanced.IsChecked = false;
            else
                CheckBox_TextEnhanced.IsChecked = true;

            //Fix when call from other program will cause error dialog
            if (CheckBox_UltrasonicMultiFeedDetection.IsChecked == true)
            {
                // The overlap checkbox is usable only while multi-feed detection is checked, the
                // same rule CheckBox_UltrasonicMultiFeedDetection_Click applies.
                CheckBox_StopScanWhenOverlap.IsEnabled = true;
            }
            else
            {
                CheckBox_StopScanWhenOverlap.IsEnabled = false;
            }
        }

        /// <summary>
        /// setup UI control position
        /// </summary> 
        private void SetupUIControlPosition()
        {
            //calculate start point of the form
            double x = System.Windows.SystemParameters.PrimaryScreenWidth;
            // Screen size in device-independent units, used to place the window.
            double y = System.Windows.SystemParameters.PrimaryScreenHeight;

            int iWindows_Width = 353;
            int iWindows_Height = 615;

            int iGroup_Item_MarginLeft = 20;
            int iGroup_Item_MarginTop = 60;
            int iGroup_Item_Width = 306;
            int iGroup_Item_Height = 146;

            int iSlider_Brightness_Label_MarginLeft = 4;
            int iSlider_Brightness_Label_MarginTop = 0;

            int iSlider_Brightness_MarginLeft = 4;
            int iSlider_Brightness_MarginTop = 20;
            int iSlider_Brightness_Width = 228;
            int iSlider_Brightness_Height = 24;

            int iSlider_Brightness_TextBox_MarginLeft = 136;
            int iSlider_Brightness_TextBox_MarginTop = 20;
            int iSlider_Brightness_TextBox_Width = 40;
            int iSlider_Brightness_TextBox_Height = 24;

            int iSlider_Contrast_Label_MarginLeft = 4;
            int iSlider_Contrast_Label_MarginTop = 46;

            int iSlider_Contrast_MarginLeft = 4;
            int iSlider_Contrast_MarginTop = 66;
            int iSlider_Contrast_Width = 228;
            int iSlider_Contrast_Height = 24;

            int iSlider_Contrast_TextBox_MarginLeft = 136;
            int iSlider_Contrast_TextBox_MarginTop = 66;
            int iSlider_Contrast_TextBox_Width = 40;
            int iSlider_Contrast_TextBox_Height = 24;

            int iBtn_Reset_MarginLeft = 4;
            int iBtn_Reset_MarginTop = 96;
            int iBtn_Reset_Width = 80;
            int iBtn_Reset_Height = 24;

            int iCheckBox_AutoBrightnessContrast_MarginLeft = 14;
            int iCheckBox_AutoBrightnessContrast_MarginTop = 102;

            int iCheckBox_UltrasonicMultiFeedDetection_MarginLeft = 10;
            int iCheckBox_UltrasonicMultiFeedDetection_MarginTop = 70;

            int iCheckBox_StopScanWhenOverlap_MarginLeft = 40;
            int iCheckBox_StopScanWhenOverlap_MarginTop = 30;

            int iCheckBox_BlankPageRemoval_MarginLeft = 10;
            int iCheckBox_BlankPageRemoval_MarginTop = 40;

            int iCheckBox_AutoDeSkew_MarginLeft = 10;
            int iCheckBox_AutoDeSkew_MarginTop = 10;

            int iCheckBox_TextEnhanced_MarginLeft = 10;
            int iCheckBox_TextEnhanced_MarginTop = 100;

            // When the ultrasonic checkbox is absent from its slot at top 70, Text Enhanced moves
            // up into that slot.
            if (!bUltrasonic)
                iCheckBox_TextEnhanced_MarginTop = 70;
            

            int iBtn_Scan_MarginLeft = 176;
            int iBtn_Scan_MarginTop = 446;
            int iBtn_Scan_Width = 160;
            int iBtn_Scan_Height = 76;

            int iBtn_Preview_MarginLeft = 14;
            int iBtn_Preview_MarginTop = 446;
            int iBtn_Preview_Width = 160;
            int iBtn_Preview_Height = 76;

            // Puts the window's right edge at the horizontal centre of the screen, leaving the
            // other half for the preview, which winOnMoving places 10 units to the right. On a
            // 1920-wide screen, Left is 960 - 353 = 607. Vertically the window is centred: on a
            // 1080-high screen, (1080 - 615) / 2 = 232.5.
            Left = x / 2 - iWindows_Width;
            Top = (double)(y - iWindows_Height) / 2;
            Width = iWindows_Width;
            Height = iWindows_Height;
            // Manual placement stops WPF from overriding the Left and Top values just set.
            WindowStartupLocation = WindowStartupLocation.Manual;


            // setup each UI control position, MarginLeft, MarginTop
            Group_Item.Margin = new Thickness(iGroup_Item_MarginLeft, iGroup_Item_MarginTop, 0, 0);
            // setup each UI control width and height
            Group_Item.Width = iGroup_Item_Width;
            Group_Item.Height = iGroup_Item_Height;

            // flatbed mode : Brightness
            Label_Brightness.Margin = new Thickness(iSlider_Brightness_Label_MarginLeft, iSlider_Brightness_Label_MarginTop, 0, 0);
            Slider_Brightness.Margin = new Thickness(iSlider_Brightness_MarginLeft, iSlider_Brightness_MarginTop, 0, 0);
            Slider_Brightness.Width = iSlider_Brightness_Width;
            Slider_Brightness.Height = iSlider_Brightness_Height;
            TextBlock_Brightness.Margin = new Thickness(iSlider_Brightness_TextBox_MarginLeft, iSlider_Brightness_TextBox_MarginTop, 0, 0);
            TextBlock_Brightness.Width = iSlider_Brightness_TextBox_Width;
            TextBlock_Brightness.Height = iSlider_Brightness_TextBox_Height;

            // flatbed mode : Contrast
            Label_Contrast.Margin = new Thickness(iSlider_Contrast_Label_MarginLeft, iSlider_Contrast_Label_MarginTop, 0, 0);
            Slider_Contrast.Margin = new Thickness(iSlider_Contrast_MarginLeft, iSlider_Contrast_MarginTop, 0, 0);
            Slider_Contrast.Width = iSlider_Contrast_Width;
            Slider_Contrast.Height = iSlider_Contrast_Height;
            TextBlock_Contrast.Margin = new Thickness(iSlider_Contrast_TextBox_MarginLeft, iSlider_Contrast_TextBox_MarginTop, 0, 0);
            TextBlock_Contrast.Width = iSlider_Contrast_TextBox_Width;
            TextBlock_Contrast.Height = iSlider_Contrast_TextBox_Height;

            // Reset button
            btnReset.Margin = new Thickness(iBtn_Reset_MarginLeft, iBtn_Reset_MarginTop, 0, 0);
            btnReset.Width = iBtn_Reset_Width;
            btnReset.Height = iBtn_Reset_Height;

            // Auto Brightness Contrast
            CheckBox_AutoBrightnessContrast.Margin = new Thickness(iCheckBox_AutoBrightnessContrast_MarginLeft, iCheckBox_AutoBrightnessContrast_MarginTop, 0, 0);

            // ADF mode : Stop scanning when detect a multi-feed
            CheckBox_UltrasonicMultiFeedDetection.Margin = new Thickness(iCheckBox_UltrasonicMultiFeedDetection_MarginLeft, iCheckBox_UltrasonicMultiFeedDetection_MarginTop, 0, 0);

            // Stop scanning overlap 
            CheckBox_StopScanWhenOverlap.Margin = new Thickness(iCheckBox_StopScanWhenOverlap_MarginLeft, iCheckBox_StopScanWhenOverlap_MarginTop, 0, 0);

            // Remove blank page 
            CheckBox_BlankPageRemoval.Margin = new Thickness(iCheckBox_BlankPageRemoval_MarginLeft, iCheckBox_BlankPageRemoval_MarginTop, 0, 0);

            // Auto De-skew
            CheckBox_AutoDeSkew.Margin = new Thickness(iCheckBox_AutoDeSkew_MarginLeft, iCheckBox_AutoDeSkew_MarginTop, 0, 0);

            // TextEnhanced
            CheckBox_TextEnhanced.Margin = new Thickness(iCheckBox_TextEnhanced_MarginLeft, iCheckBox_TextEnhanced_MarginTop, 0, 0);

            // Preview button
            Button_Preview.Margin = new Thickness(iBtn_Preview_MarginLeft, iBtn_Preview_MarginTop, 0, 0);
            Button_Preview.Width = iBtn_Preview_Width;
            Button_Preview.Height = iBtn_Preview_Height;


            Button_Scan.Margin = new Thickness(iBtn_Scan_MarginLeft, iBtn_Scan_MarginTop, 0, 0);
            Button_Scan.Width = iBtn_Scan_Width;
            Button_Scan.Height = iBtn_Scan_Height;
        }

        /// <summary>
        /// Change File Type
        /// </summary> 
        private void ChangeFileType()
        {
            //bypass
            if (m_nMtwmIni_SettingSection_ScanSource == 0)
            {
                // Flatbed cannot use multi-page TIFF, so a selection of 3 becomes plain TIFF (2).
                if (m_nMtwmIni_SettingSection_FileType == 3)
                {
                    m_nMtwmIni_SettingSection_FileType = 2;
                    ComboBox_FileType.SelectedIndex = m_nMtwmIni_SettingSection_FileType;
                }
            }

            // Items 0 and 1 are shown or hidden below according to the scan mode.
            ComboBoxItem itm1 = ComboBox_FileType.Items[0] as ComboBoxItem;     // jpg
            ComboBoxItem itm2 = ComboBox_FileType.Items[1] as ComboBoxItem;     // bmp

            if (m_nMtwmIni_SettingSection_ScanMode == 2)    // Black White image (Line Art)
            {
                // Line art has no JPEG option. A JPEG choice moves to BMP, and the JPEG item is
                // hidden.
                if (m_nMtwmIni_SettingSection_FileType == 0)   // if (jpg)
                {
                    m_nMtwmIni_SettingSection_FileType = 1;
                    ComboBox_FileType.SelectedIndex = 1;
                }
                itm1.IsEnabled = false;
                itm1.Visibility = System.Windows.Visibility.Collapsed;
                itm2.IsEnabled = true;
                itm2.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                itm1.IsEnabled = true;
                itm1.Visibility = System.Windows.Visibility.Visible;

                itm2.IsEnabled = true;
                itm2.Visibility = System.Windows.Visibility.Visible;

                // ADF colour scanning at 600 dpi hides BMP and moves a BMP selection to JPEG. The
                // resolution is matched as a string, so this depends on the INI listing exactly
                // "600".
                if (m_nMtwmIni_SettingSection_ScanSource != 0 && 
                    m_nMtwmIni_SettingSection_ScanMode == 0 && m_strScanUI_ScanResolution[m_nMtwmIni_SettingSection_ScanResolution] == "600")
                {
                    if(ComboBox_FileType.SelectedIndex == 1)
                        ComboBox_FileType.SelectedIndex = 0;
                    itm2.IsEnabled = false;
                    itm2.Visibility = System.Windows.Visibility.Collapsed;
                }
                
                // Only a type left at -1 by a cleared list falls back to the mode's default.
                if (m_nMtwmIni_SettingSection_FileType < 0)
                {
                    if (m_nMtwmIni_SettingSection_ScanMode == 2)
                        m_nMtwmIni_SettingSection_FileType = 1;
                    else
                        m_nMtwmIni_SettingSection_FileType = 0;
                }
            }
        }

        /// <summary>
        /// handle "Scan Mode" selection changed event
        /// </summary> 
        private void ComboBox_ScanMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes raised while Window_Loaded is still filling the list.
            if (!bWinLoadFinished)
                return;

            int nSelectedIndex;
            int nPreviewScanMode = 2;

            nSelectedIndex = ComboBox_ScanMode.SelectedIndex;

            // A negative source is treated as flatbed.
            if (m_nMtwmIni_SettingSection_ScanSource < 0)
                m_nMtwmIni_SettingSection_ScanSource = 0;

            if (m_nMtwmIni_SettingSection_ScanSource == 0) // Flatbed
            {
                // Preview
                if (Prescan.previewUI != null)
                {
                    // Maps the combo index to a preview mode: Color 0 gives 2, Gray 1 gives 1,
                    // Line Art 2 gives 0. Anything else, such as -1 from a cleared list, is
                    // treated as Color. This mapping runs only while a preview window exists;
                    // without one, the preview mode stays 2.
                    if (nSelectedIndex == 0)             // Color
                        nPreviewScanMode = 2;
                    else if (nSelectedIndex == 1)        // Gray
                        nPreviewScanMode = 1;
                    else if (nSelectedIndex == 2)        // Lineart
                        nPreviewScanMode = 0;
                    else
                    {
                        nSelectedIndex = 0;
                        nPreviewScanMode = 2;
                    }
                }

                // Line art previews through a threshold driven only by brightness, so the contrast
                // slider is disabled for it.
                if (nPreviewScanMode == 0) // Lineart
                {
                    Slider_Contrast.IsEnabled = false;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.LightGray;
                }
                else
                {
                    Slider_Contrast.IsEnabled = true;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.Black;
                }
            }
            else // ADF mode
            {
                if (Prescan.previewUI != null)
                {
                    if (nSelectedIndex == 0)             // Color
                        nPreviewScanMode = 2;
                    else if (nSelectedIndex == 1)        // Gray
                        nPreviewScanMode = 1;
                    else if (nSelectedIndex == 2)        // Lineart
                        nPreviewScanMode = 0;
                    else
                    {
                        nSelectedIndex = 0;
                        nPreviewScanMode = 2;
                    }
                }
            }


            // A real mode change resets both sliders to 0, so the new mode starts from neutral
            // values.
            if (m_nMtwmIni_SettingSection_ScanMode != nSelectedIndex)
            {
                Slider_Brightness.Value = 0;
                Slider_Contrast.Value = 0;
            }
            m_nMtwmIni_SettingSection_ScanMode = nSelectedIndex;
            Console.WriteLine("ComboBox_ScanMode {0:G}", m_nMtwmIni_SettingSection_ScanMode);

            // The allowed file types depend on the mode, so they are re-checked after the field is
            // updated.
            ChangeFileType();

            // The preview switches to the matching mode image first. Any slider not at zero is
            // then reset, so the new image is not shown with old adjustments.
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.DisplayPreviewImageByScanMode(nPreviewScanMode);
                if (Slider_Brightness.Value != 0 || Slider_Contrast.Value != 0)
                {
                    Slider_Brightness.Value = 0;
                    Slider_Contrast.Value = 0;
                }
            }

        }

        /// <summary>
        /// handle "Scan Source" selection changed event
        /// </summary> 
        private void ComboBox_ScanSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bWinLoadFinished)
                return;

            // Handles source changes after load, including the selection made by
            // SetupUIControlSetting.
            int nSelectedIndex = ComboBox_ScanSource.SelectedIndex;

            if (m_nMtwmIni_SettingSection_ScanSource != nSelectedIndex)
            {
                if (m_nMtwmIni_SettingSection_ScanSource == 0) // Flatbed  to ADF 
                {
                    if(nSelectedIndex != 0)
                    {
                        // Leaving flatbed for an ADF source sets resolution index 1 and size index
                        // 1 (A4). Switching back to flatbed, or between ADF sources, keeps the
                        // current values.
                        m_nMtwmIni_SettingSection_ScanResolution = 1;
                        ComboBox_Resolution.SelectedIndex = m_nMtwmIni_SettingSection_ScanResolution;
                        m_nMtwmIni_SettingSection_ScanSize = 1;
                        ComboBox_ScanSize.SelectedIndex = m_nMtwmIni_SettingSection_ScanSize;
                    }
                }

                //reset Brightness and Contrast
                Slider_Brightness.Value = 0;
                // Any source change zeroes both sliders. Contrast is then enabled unless the mode
                // is line art.
                Slider_Contrast.Value = 0;

                if (m_nMtwmIni_SettingSection_ScanMode == 2)  // black and white mode
                {
                    Slider_Contrast.IsEnabled = false;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.LightGray;
                }
                else
                {
                    Slider_Contrast.IsEnabled = true;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.Black;
                }
            }

            // The field must hold the new source before SetupUIGroupControlContent runs, because
            // it lays out by this field and compares it with iPreviousSourceSelection.
            m_nMtwmIni_SettingSection_ScanSource = nSelectedIndex;
            SetupUIGroupControlContent();

            //set previewUI mode
            if (Prescan.previewUI != null)
            {
                // Uses the same reverse mapping as Window_Loaded: mode 0 shows preview 2, mode 1
                // shows 1, mode 2 shows 0.
                int iScanMode = 2;
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 0) iScanMode = 2;
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 1) iScanMode = 1;
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2) iScanMode = 0;

                Prescan.previewUI.DisplayPreviewImageByScanMode(iScanMode);
            }

            // The allowed file types depend on the source, so they are re-checked last.
            ChangeFileType();

            this.Focus();
        }

        /// <summary>
        /// handle "Scan Size" selection changed event
        /// </summary> 
        private void ComboBox_ScanSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bWinLoadFinished)
                return;

            // A negative index from a cleared list falls back to Auto (0).
            int nSelectedIndex = ComboBox_ScanSize.SelectedIndex;
            Console.WriteLine("ComboBox_ScanSize {0:G}", nSelectedIndex);
            if (nSelectedIndex < 0)
                nSelectedIndex = 0;
            m_nMtwmIni_SettingSection_ScanSize = nSelectedIndex;


            // Deskew is tied to Auto size. Any fixed size clears and disables it, and choosing
            // Auto turns it on and enables it.
            if (m_nMtwmIni_SettingSection_ScanSize != (int)CSI.SCAN_SIZE.AUTO)
            {
                m_nMtwmIni_SettingSection_AutoDeSkew = 0;    // Not use auto     
                if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                    CheckBox_AutoDeSkew.IsChecked = false;
                else
                    CheckBox_AutoDeSkew.IsChecked = true;

                CheckBox_AutoDeSkew.IsEnabled = false;
                CheckBox_AutoDeSkew.Foreground = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                // Returning to Auto always turns deskew on, whatever was chosen before.
                m_nMtwmIni_SettingSection_AutoDeSkew = 1;
                if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                    CheckBox_AutoDeSkew.IsChecked = false;
                else
                    CheckBox_AutoDeSkew.IsChecked = true;

                CheckBox_AutoDeSkew.IsEnabled = true;
                CheckBox_AutoDeSkew.Foreground = System.Windows.Media.Brushes.Black;
            }

            ChangeFileType();

            if (Prescan.previewUI != null)
            {
                // The selected index looks up the INI paper name, so the INI list must follow the
                // combo box order. CScanSize turns that name into the crop rectangle passed to the
                // preview.
                Rect outRec = m_ScanSize.ToCrop(m_strScanUI_ScanSize[m_nMtwmIni_SettingSection_ScanSize]);

                Prescan.previewUI.ScanSizeCrop(outRec.X, outRec.Y, outRec.Width, outRec.Height);
            }

        }

        /// <summary>
        /// handle "Scan Resolution" selection changed event
        /// </summary> 
        private void ComboBox_Resolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bWinLoadFinished)
                return;

            // The raw index is stored, including -1 if the list was cleared.
            int nSelectedIndex = ComboBox_Resolution.SelectedIndex;
            m_nMtwmIni_SettingSection_ScanResolution = nSelectedIndex;

            ComboBoxItem itm;

            itm = ComboBox_ScanSize.Items[2] as ComboBoxItem;
            ComboBoxItem itm2 = ComboBox_ScanSize.Items[3] as ComboBoxItem;

            // At index 0 (200 dpi), A5 and B5 are hidden, and a selection of either switches to
            // A4. Any other resolution shows them again.
            if (nSelectedIndex == 0)	// 200 dpi
            {

                if (m_nMtwmIni_SettingSection_ScanSize == 2 ||
                    m_nMtwmIni_SettingSection_ScanSize == 3) // A5 or B5
                        ComboBox_ScanSize.SelectedIndex = 1; // Change to A4

                itm.IsEnabled = false;
                itm2.IsEnabled = false;

                itm.Visibility = Visibility.Collapsed;
                itm2.Visibility = Visibility.Collapsed;
            }
            else
            {
                itm.IsEnabled = true;
                itm2.IsEnabled = true;

                itm.Visibility = System.Windows.Visibility.Visible;
                itm2.Visibility = System.Windows.Visibility.Visible;
            }

            // The allowed file types depend on resolution through the 600 dpi rule in
            // ChangeFileType.
            ChangeFileType();

            Console.WriteLine("change resolution {0:G}", nSelectedIndex);
        }

        /// <summary>
        /// handle "File Type" selection changed event
        /// </summary>
        private void ComboBox_FileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bWinLoadFinished)
                return;

            // Stored unchanged, so -1 from a cleared list reaches the field, where ChangeFileType
            // later replaces it with the mode's default.
            int nSelectedIndex = ComboBox_FileType.SelectedIndex;
            m_nMtwmIni_SettingSection_FileType = nSelectedIndex;
            Console.WriteLine("change File Type {0:G}", m_nMtwmIni_SettingSection_FileType);
        }


        /// <summary>
        /// Convert from a Bitmap to a BitmapSource for WPF usage
        /// </summary> 
        public static BitmapSource CreateBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap)
        {
            // Round-trips the GDI+ bitmap through PNG in memory so WPF can decode it. Returns null
            // when no dispatcher exists or when any step throws.
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            // Prevent exception as we test bitmapsource with NUnit tests
            if (System.Windows.Application.Current.Dispatcher == null)
                return null;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                    // Rewound so the decoder starts at the first byte.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // Decoding runs on the application dispatcher when called from another thread.
                    // Dispatcher.Invoke waits for the result, so the stream is still open inside
                    // the using block.
                    if (InvokeRequired)
                        return (BitmapSource)System.Windows.Application.Current.Dispatcher.Invoke(new Func<Stream, BitmapSource>(CreateBitmapSourceFromBitmap), System.Windows.Threading.DispatcherPriority.Normal, memoryStream);
                    else
                        return CreateBitmapSourceFromBitmap(memoryStream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool InvokeRequired
        {
            get
            {
                // True when the calling thread's dispatcher differs from the application's
                // dispatcher, meaning the call must be marshalled.
                return !(System.Windows.Threading.Dispatcher.CurrentDispatcher == System.Windows.Application.Current.Dispatcher);
            }
        }

        private static BitmapSource CreateBitmapSourceFromBitmap(Stream stream)
        {
            // OnLoad reads every pixel while decoding, so the result no longer needs the stream
            // once decoding is done.
            BitmapDecoder bitmapDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

            // This will disconnect the stream from the image completely...
            WriteableBitmap writable = new WriteableBitmap(bitmapDecoder.Frames.Single());
            // Freezing makes the bitmap read-only and usable from any thread, which matters when
            // it was built on the dispatcher for a caller on another thread.
            writable.Freeze();

            return writable;
        }


        public static System.Drawing.Bitmap SetBrightnessAndContrast(System.Drawing.Bitmap sourceBitmap, int contrast, int brightness)
        {
            // Locks the source as 32-bit ARGB whatever its real format, so GDI+ converts it and
            // each pixel is four bytes in B, G, R, A order.
            System.Drawing.Imaging.BitmapData sourceData = sourceBitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                                        sourceBitmap.Width, sourceBitmap.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            byte[] pixelBuffer = new byte[sourceData.Stride * sourceData.Height];

            // Pixels are copied out and the source is unlocked at once, and all further work uses
            // the managed copy.
            Marshal.Copy(sourceData.Scan0, pixelBuffer, 0, pixelBuffer.Length);

            sourceBitmap.UnlockBits(sourceData);

            // Contrast becomes a squared factor: 0 gives 1, 127 gives 4, and -127 gives 0. A
            // factor of 0 flattens every channel to mid grey (127).
            double contrastLevel = Math.Pow((127.0 + contrast) / 127.0, 2);

            double blue = 0;
            double green = 0;
            double red = 0;

            int k = 0;
            // Steps four bytes at a time across the whole buffer, stride padding included. The
            // alpha byte at k+3 is left as read.
            while (k + 4 <= pixelBuffer.Length)
            {
                // Brightness shifts the byte first; the value is then centred on 0.5, scaled by
                // the contrast factor and shifted back. Example: byte 100 with brightness 0 and
                // contrast 127 gives ((100/255 - 0.5) * 4 + 0.5) * 255 = 17.5, stored as 17.
                blue = ((((pixelBuffer[k] + brightness) / 255.0 - 0.5) * contrastLevel + 0.5) * 255.0);
                green = ((((pixelBuffer[k + 1] + brightness) / 255.0 - 0.5) * contrastLevel + 0.5) * 255.0);
                red = ((((pixelBuffer[k + 2] + brightness) / 255.0 - 0.5) * contrastLevel + 0.5) * 255.0);

                

                // Clamping to 0..255 stops the byte casts from wrapping. For example, byte 200
                // with brightness 100 and contrast 0 reaches 300 before it is clamped to 255.
                if (blue > 255)
                { blue = 255; }
                else if (blue < 0)
                { blue = 0; }

                if (green > 255)
                { green = 255; }
                else if (green < 0)
                { green = 0; }

                if (red > 255)
                { red = 255; }
                else if (red < 0)
                { red = 0; }

                pixelBuffer[k] = (byte)blue;
                pixelBuffer[k + 1] = (byte)green;
                pixelBuffer[k + 2] = (byte)red;

                k += 4;
            }

            // The new bitmap defaults to 32-bit ARGB, so its stride matches the buffer copied back
            // into it.
            System.Drawing.Bitmap resultBitmap = new System.Drawing.Bitmap(sourceBitmap.Width, sourceBitmap.Height);

            System.Drawing.Imaging.BitmapData resultData = resultBitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                                        resultBitmap.Width, resultBitmap.Height),
                                     System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                     System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Marshal.Copy(pixelBuffer, 0, resultData.Scan0, pixelBuffer.Length);
            resultBitmap.UnlockBits(resultData);

            return resultBitmap;
        }

        public static System.Drawing.Bitmap ColorConvertTo1Bit(System.Drawing.Bitmap input, int nThreshold)
        {
            // Bit masks run from most to least significant. Pixel j of a row goes to byte j / 8
            // with mask j % 8, so pixel 10 sets 0x20 in byte 1.
            byte[] bits = new byte[] { (byte)(1 << 7), (byte)(1 << 6), (byte)(1 << 5), (byte)(1 << 4), (byte)(1 << 3), (byte)(1 << 2), (byte)(1 << 1), (byte)(1 << 0) }; // 10000000b, 01000000b, ...


            // The 1-bit output keeps its default two-entry palette, and a set bit selects index 1.
            System.Drawing.Bitmap output = new System.Drawing.Bitmap(input.Width, input.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);


            // Grey levels indexed as [x, y].
            byte[,] gray = new byte[input.Width, input.Height];  // The temporary unsigned bitdepth reduced image


            // Locking as 24-bit RGB makes GDI+ supply three bytes per pixel in B, G, R order.
            System.Drawing.Imaging.BitmapData bmpData1 = input.LockBits(new System.Drawing.Rectangle(0, 0, input.Width, input.Height),
                                                       System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                                       System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            try
            {

                IntPtr ptr1 = bmpData1.Scan0;
                byte[] line1 = new byte[bmpData1.Stride];

                for (int i = 0; i < bmpData1.Height; i++, ptr1 += bmpData1.Stride)
                {
                    System.Runtime.InteropServices.Marshal.Copy(ptr1, line1, 0, line1.Length);
                    for (int j = 0; j < input.Width; j++)
                    {
                        // Only the green byte (offset 1) is kept as the grey level; blue and red
                        // are ignored.
                        gray[j, i] = line1[j * 3 + 1];
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                // Errors are logged and rethrown, and the finally block still unlocks the input.
                throw;
            }

            finally
            {
                input.UnlockBits(bmpData1);
            }

            System.Drawing.Imaging.BitmapData bmpData2 = output.LockBits(new System.Drawing.Rectangle(0, 0, output.Width, output.Height),
                                                       System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                                       System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

            try
            {
                IntPtr ptr2 = bmpData2.Scan0;


                for (int i = 0; i < bmpData2.Height; i++, ptr2 += bmpData2.Stride)
                {
                    // Each row starts from a new zeroed buffer, so only pixels above the threshold
                    // set bits. The whole stride, padding included, is written back.
                    byte[] line2 = new byte[bmpData2.Stride];
                    // The comparison is strictly greater: with threshold 128, grey 128 stays at
                    // index 0 and grey 129 sets the bit.
                    for (int j = 0; j < input.Width; j++)
                        if (gray[j, i] > nThreshold)
                            line2[j / 8] |= bits[j % 8];
                    System.Runtime.InteropServices.Marshal.Copy(line2, 0, ptr2, bmpData2.Stride);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw;
            }

            finally
            {
                output.UnlockBits(bmpData2);
            }
            
            return output;
        }

        // Get Bitmap from BitmapSource

        private System.Drawing.Bitmap BitmapFromBitmapSource(BitmapSource bitmapsource)
        {
            // Encodes the WPF image as BMP into memory and builds a GDI+ bitmap from that stream.
            System.Drawing.Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new System.Drawing.Bitmap(outStream);
            }
            return bitmap;
        }

        private System.Drawing.Bitmap GetPreviewImage()
        {
            // Takes the image the preview window currently holds. The slider handlers dispose the
            // returned bitmap once they are done with it.
            BitmapSource bmp = Prescan.previewUI.GetThePreviewImage();
            return BitmapFromBitmapSource(bmp);
        }

        /// <summary>
        /// Set by both slider handlers and cleared by slider_MouseUp, which redraws once per
        /// completed drag.
        /// </summary>
        public bool sliderValueChanged
        {
            get;
            set;
        }

        /// <summary>
        /// handle "Brightness Slider" value changed event
        /// </summary>
        private void Slider_Brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Rounds half away from zero: 2.4 gives 2, 2.6 gives 3, and -2.6 gives -3.
            double dPos = Slider_Brightness.Value;
            if (dPos > 0) dPos = dPos + 0.5;
            else if (dPos < 0) dPos = dPos - 0.5;
            int iPos = (int)dPos;
            TextBlock_Brightness.Text = iPos.ToString();

            m_nMtwmIni_SettingSection_Brightness = iPos;
            // Each value change rebuilds the preview from its current image, and slider_MouseUp
            // redraws once more when the drag ends.
            sliderValueChanged = true;
            System.Drawing.Bitmap sourceBitmap = GetPreviewImage();


            System.Drawing.Bitmap resultBmp;
            if (ComboBox_ScanMode.SelectedIndex == 2) //lineart
            {
                // In line art, the threshold falls as brightness rises. Brightness 28 gives
                // threshold 100, so a grey of 110 sets its bit, while at brightness 0 (threshold
                // 128) it stays unset.
                resultBmp = ColorConvertTo1Bit(sourceBitmap, 128 - iPos);
            }
            else
            {
                // Colour and grey previews use the contrast slider's value truncated to int.
                resultBmp = SetBrightnessAndContrast(sourceBitmap, (int)Slider_Contrast.Value, iPos );
            }


            Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(resultBmp);
            // Both GDI+ bitmaps are disposed once the WPF copy has been made from them.
            sourceBitmap.Dispose();
            resultBmp.Dispose();
        }

        /// <summary>
        /// handle "Contrast Slider" value changed event
        /// </summary>
        private void Slider_Contrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Uses the same rounding as the brightness slider, while the brightness value is
            // passed truncated to int.
            double dPos = Slider_Contrast.Value;
            if (dPos > 0) dPos = dPos + 0.5;
            else if (dPos < 0) dPos = dPos - 0.5;
            int iPos = (int)dPos;
            TextBlock_Contrast.Text = iPos.ToString();

            m_nMtwmIni_SettingSection_Contrast = iPos;
            sliderValueChanged = true;
            System.Drawing.Bitmap sourceBitmap = GetPreviewImage();
            System.Drawing.Bitmap resultBmp = SetBrightnessAndContrast(sourceBitmap, iPos, (int)Slider_Brightness.Value);
            Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(resultBmp);
            sourceBitmap.Dispose();
            resultBmp.Dispose();
        }

        /// <summary>
        /// handle "Brightness TextBox" inputing text event
        /// </summary>
        private void TextBlock_Brightness_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Rejects each typed chunk that Convert.ToInt32 cannot parse. Digits pass, while a
                // lone minus sign or a letter is marked handled and never reaches the text.
                Convert.ToInt32(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// handle "Contrast TextBox" inputing text event
        /// </summary>
        private void TextBlock_Contrast_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Same digit filter as the brightness box.
                Convert.ToInt32(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// handle "Auto Brightness and Contrast" checkbox click event
        /// </summary>
        private void CheckBox_AutoBrightnessContrast_Click(object sender, RoutedEventArgs e)
        {
            // Checked stores 1 and disables both sliders with their labels and value boxes,
            // matching what SetupUIControlSetting does for a saved value of 1.
            var isClicked = CheckBox_AutoBrightnessContrast.IsChecked;
            if (isClicked == true)
            {
                m_nMtwmIni_SettingSection_AutoBrightnessContrast = 1;
                Label_Brightness.IsEnabled = false;
                Slider_Brightness.IsEnabled = false;
                TextBlock_Brightness.IsEnabled = false;
                Label_Contrast.IsEnabled = false;
                Slider_Contrast.IsEnabled = false;
                TextBlock_Contrast.IsEnabled = false;
            }
            else
            {
                m_nMtwmIni_SettingSection_AutoBrightnessContrast = 0;
                Label_Brightness.IsEnabled = true;
                Slider_Brightness.IsEnabled = true;
                TextBlock_Brightness.IsEnabled = true;
                Label_Contrast.IsEnabled = true;
                Slider_Contrast.IsEnabled = true;
                TextBlock_Contrast.IsEnabled = true;
            }

        }

        /// <summary>
        /// handle "Ultrasonic Multi-Feed Detection" checkbox click event
        /// </summary>
        private void CheckBox_UltrasonicMultiFeedDetection_Click(object sender, RoutedEventArgs e)
        {
            // The overlap option is usable only while multi-feed detection is on. Turning
            // detection off disables the overlap checkbox but leaves its stored value.
            var isClicked = CheckBox_UltrasonicMultiFeedDetection.IsChecked;
            if (isClicked == true)
            {
                m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 1;
                CheckBox_StopScanWhenOverlap.IsEnabled = true;
            }
            else
            {
                m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 0;
                CheckBox_StopScanWhenOverlap.IsEnabled = false;
            }
        }

        /// <summary>
        /// handle "Stop Scanning When Overlap" checkbox click event
        /// </summary>
        private void CheckBox_StopScanWhenOverlap_Click(object sender, RoutedEventArgs e)
        {
            // Each of these click handlers maps its checkbox to 1 or 0 in a settings field, and a
            // null (indeterminate) state counts as 0.
            var isClicked = CheckBox_StopScanWhenOverlap.IsChecked;
            if (isClicked == true)
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 1;
            else
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
        }

        /// <summary>
        /// handle "Remove Blank Page" checkbox click event
        /// </summary>
        private void CheckBox_BlankPageRemoval_Click(object sender, RoutedEventArgs e)
        {
            var isClicked = CheckBox_BlankPageRemoval.IsChecked;
            if (isClicked == true)
                m_nMtwmIni_SettingSection_BlankPageRemoval = 1;
            else
                m_nMtwmIni_SettingSection_BlankPageRemoval = 0;
        }

        /// <summary>
        /// handle "Auto De-skew" checkbox click event
        /// </summary>
        private void CheckBox_AutoDeSkew_Click(object sender, RoutedEventArgs e)
        {
            var isClicked = CheckBox_AutoDeSkew.IsChecked;
            if (isClicked == true)
                m_nMtwmIni_SettingSection_AutoDeSkew = 1;
            else
                m_nMtwmIni_SettingSection_AutoDeSkew = 0;
        }
        /// <summary>
        /// handle "Text Enhanced" checkbox click event
        /// </summary>
        private void CheckBox_TextEnhanced_Click(object sender, RoutedEventArgs e)
        {
            var isClicked = CheckBox_TextEnhanced.IsChecked;
            if (isClicked == true)
                m_nMtwmIni_SettingSection_TextEnhanced = 1;
            else
                m_nMtwmIni_SettingSection_TextEnhanced = 0;
        }

        /// <summary>
        /// handle "Reset" button click event
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Zeroes both sliders and the stored values, then redraws the preview from its current
            // image.
            Slider_Contrast.Value = 0;
            Slider_Brightness.Value = 0;
            m_nMtwmIni_SettingSection_Contrast = 0;
            m_nMtwmIni_SettingSection_Brightness = 0;

            System.Drawing.Bitmap sourceBitmap = GetPreviewImage();

            System.Drawing.Bitmap resultBmp;
            if (ComboBox_ScanMode.SelectedIndex == 2) //lineart
            {
                // Threshold 128 is the line-art value for brightness 0 in
                // Slider_Brightness_ValueChanged.
                resultBmp = ColorConvertTo1Bit(sourceBitmap, 128);
            }
            else
            {
                resultBmp = SetBrightnessAndContrast(sourceBitmap, m_nMtwmIni_SettingSection_Contrast, m_nMtwmIni_SettingSection_Brightness);
            }

            Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(resultBmp);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops the pipe server thread, closes the companion windows and saves the choices to
            // the per-user INI. Brightness and Contrast are not among the keys written here;
            // btnScanDefault_Click is the only code that writes them.
            if (pipeServerThread != null)
            {
                pipeServerThread.Abort();
                pipeServerThread = null;
            }
            
            g_pipeThread = null;


            // The preview window and the scanning dialog are closed along with this window.
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.Close();
            }
            if (Prescan.scanUI != null)
                Prescan.scanUI = null;

            if (Prescan.scanningDlg != null)
            {
                {
                    Prescan.scanningDlg.Close();
                    Prescan.scanningDlg = null;
                }
            }

            // write INI when close window.
            int res;

            // Scan Mode
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanMode", m_nMtwmIni_SettingSection_ScanMode.ToString(), m_strMtwmIni);
            // Scan Source
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanSource", m_nMtwmIni_SettingSection_ScanSource.ToString(), m_strMtwmIni);
            // Scan Size
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanSize", m_nMtwmIni_SettingSection_ScanSize.ToString(), m_strMtwmIni);
            // Scan Resolution
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanRes", m_nMtwmIni_SettingSection_ScanResolution.ToString(), m_strMtwmIni);
            // Scan File Type
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "FileType", m_nMtwmIni_SettingSection_FileType.ToString(), m_strMtwmIni);
            // Auto Brightness and Contrast
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "AutoBrightnessContrast", m_nMtwmIni_SettingSection_AutoBrightnessContrast.ToString(), m_strMtwmIni);
            // Ultrasonic Multi-Feed Detection
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "UltrasonicMultiFeedDetection", m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection.ToString(), m_strMtwmIni);
            // Stop Scanning When Overlap
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "StopScanWhenOverlap", m_nMtwmIni_SettingSection_StopScanWhenOverlap.ToString(), m_strMtwmIni);
            // Blank Page Removal
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "BlankPageRemoval", m_nMtwmIni_SettingSection_BlankPageRemoval.ToString(), m_strMtwmIni);
            // Auto De-Skew
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "AutoDeSkew", m_nMtwmIni_SettingSection_AutoDeSkew.ToString(), m_strMtwmIni);
            // Text Enhanced
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "TextEnhanced", m_nMtwmIni_SettingSection_TextEnhanced.ToString(), m_strMtwmIni);
        }

        /// <summary>
        /// Probes the device up to five times. A return of 0 from ADF_Open closes the device and
        /// waits 300 ms before the next try, so an absent device costs about 1.5 seconds. Any other
        /// return counts as present.
        /// </summary>
        private Boolean IsDeviceExist()
        {
            Boolean bIsDeviceExist = false;
            for (int iRepeat = 0; iRepeat < 5; iRepeat++)
            {
                if (ADF_Open() == 0)
                {
                    ADF_Close();
                    Thread.Sleep(300);
                }
                else
                {
                    // Setting the counter to 5 ends the loop after this pass.
                    iRepeat = 5;
                    bIsDeviceExist = true;
                }
            }
            return bIsDeviceExist;
        }

        /// <summary>
        /// Preview function
        /// </summary>
        private void Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            // If the scan object reports busy, the request is dropped without a message.
            if(mSpiScanObj != null)
            {
                if(mSpiScanObj.bIsScanBusy())
                {
                    Console.WriteLine("Scanner is BUSY!!!");
                    return;
                }
            }

            // An unavailable device shows the busy message, because IsDeviceExist cannot tell a
            // busy scanner from an absent one.
            if (!IsDeviceExist())
            {
                Console.WriteLine("Scanner is busy. Try later!!!");
                MessageBox.Show(local.GetString("strScannerBusy"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Sliders return to 0 so the new preview image starts unadjusted.
                Slider_Brightness.Value = 0;
                Slider_Contrast.Value = 0;

                // Only one scanning dialog is kept in Prescan, and an existing one is brought
                // forward.
                if (Prescan.scanningDlg == null)
                {
                    ScanningDlg OutDialog = new ScanningDlg();

                    OutDialog.Show();
                    Prescan.scanningDlg = OutDialog;
                }
                else
                    Prescan.scanningDlg.Activate();

                Prescan.scanningDlg.DisplayMessage(local.GetString("strScanning"));

                if (mSpiScanObj == null)
                    mSpiScanObj = new CSpiScan();

                // The preview runs on a pool thread so the UI stays responsive. Completion comes
                // back through ScanImageReady and the pipe server.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    local = new PanelScanApp.Localization();
                    mSpiScanObj.StartPreview();
                });

                // Any pipe server thread from the previous run is stopped and cleared, so
                // ScanImageReady starts a new one for this run.
                if(pipeServerThread != null)
                {
                    pipeServerThread.Abort();
                }
                pipeServerThread = null;

                // Both buttons stay disabled, and closing is refused, until m_isScanning is
                // cleared.
                m_isScanning = true;
                Button_Scan.IsEnabled = false;
                Button_Preview.IsEnabled = false;

            }
        }

        /// <summary>
        /// Scan function
        /// </summary>
        /// 
        private void Button_Scan_Click(object sender, RoutedEventArgs e)
        {
            // Clear temp directory

            // Only the program's own ADFScanner folder is cleared; a folder the user browsed to
            // keeps its files.
            if (Directory.Exists(m_strSavePath) && m_strSavePath == m_strLocalAppData + @"\ADFScanner\")
            {
                // Files are deleted. If any entry remains afterwards, such as a subfolder, the
                // scan is abandoned without a message.
                var dir = new DirectoryInfo(m_strSavePath);
                foreach (var file in dir.GetFiles())
                    file.Delete();

                if (Directory.EnumerateFileSystemEntries(m_strSavePath).Any())
                    return;
            }
            else
            {
                // This branch also runs for an existing user-chosen folder, where CreateDirectory
                // does nothing. Either way it then waits 500 ms.
                Directory.CreateDirectory(m_strSavePath);
                Thread.Sleep(500);
            }

            if (Directory.Exists(m_strTempPath))
            {
                // The temp folder is cleared under the same rule: any entry left afterwards stops
                // the scan.
                var dir = new DirectoryInfo(m_strTempPath);
                foreach (var file in dir.GetFiles())
                    file.Delete();

                if (Directory.EnumerateFileSystemEntries(m_strTempPath).Any())
                    return;
            }
            else
            {
                Directory.CreateDirectory(m_strTempPath);
                Thread.Sleep(500);
            }

            // If either folder is still absent, the scan is abandoned without a message.
            if (!Directory.Exists(m_strSavePath))
                return;
            if (!Directory.Exists(m_strTempPath))
                return;

            if (mSpiScanObj != null)
            {
                if (mSpiScanObj.bIsScanBusy())
                {
                    Console.WriteLine("Scanner is BUSY!!!");
                    return;
                }
            }

            if (!IsDeviceExist())
            {
                Console.WriteLine("Scanner is busy. Try later.!!!");
                MessageBox.Show(local.GetString("strScannerBusy"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // From here the steps match Button_Preview_Click, except that StartScan replaces
                // StartPreview and the sliders keep their values.
                if (Prescan.scanningDlg == null)
                {
                    ScanningDlg OutDialog = new ScanningDlg();

                    OutDialog.Show();
                    Prescan.scanningDlg = OutDialog;
                }
                else
                    Prescan.scanningDlg.Activate();

                Prescan.scanningDlg.DisplayMessage(local.GetString("strScanning"));

                if (mSpiScanObj == null)
                    mSpiScanObj = new CSpiScan();

                // The scan runs on a pool thread, and its progress returns through ScanImageReady.
                ThreadPool.QueueUserWorkItem(o =>
                    {
                        local = new PanelScanApp.Localization();
                        mSpiScanObj.StartScan();
                    });

                if (pipeServerThread != null)
                {
                    pipeServerThread.Abort();
                }
                pipeServerThread = null;

                m_isScanning = true;
                Button_Scan.IsEnabled = false;
                Button_Preview.IsEnabled = false;

            }
        }

        /// <summary>
        /// The exit control does nothing while a scan is running or while the scan object reports
        /// busy.
        /// </summary>
        private void imgExitScan_Click(object sender, MouseButtonEventArgs e)
        {
            if (m_isScanning)
                return;

            if (mSpiScanObj != null)
            {
                if (mSpiScanObj.bIsScanBusy())
                {
                    Console.WriteLine("Scanner is BUSY!!!");
                    return;
                }
            }
            Close();  // Exit(x)
        }

        /// <summary>
        /// Brings the preview forward, then this window, then the scanning dialog, so an open
        /// scanning dialog ends up with focus.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.Focus();
            }

            this.Focus();

            if (Prescan.scanningDlg != null)
            {
                Prescan.scanningDlg.Focus();
            }
        }

        /// <summary>
        /// Stops the scan through the scan object, which must already exist, and marks the scan
        /// process finished so OnClosing allows the window to close. TerminateThread below does the
        /// same.
        /// </summary>
        internal void CancelScanning()
        {
            mSpiScanObj.StopScan();
            bScanProcessFinished = true;
        }

        internal void TerminateThread()
        {
            mSpiScanObj.StopScan();
            bScanProcessFinished = true;
        }

        /// <summary>
        /// handle "Window location changed" event
        /// </summary>
        /// 
        private void winOnMoving(object sender, EventArgs e)
        {
            // Keeps the preview window 10 units to the right of this window and aligned with its
            // top.
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.Left = this.Left + this.Width + 10;
                Prescan.previewUI.Top = this.Top;
            }
        }

        /// <summary>
        /// Browse
        /// </summary>

        private void BrowseDir_click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the folder dialog at the current save folder.
            System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();
            folder.SelectedPath = m_strSavePath;
            System.Windows.Forms.DialogResult result = folder.ShowDialog();

            // On OK, a trailing backslash is added so the chosen path has the same form as the
            // default and file names can be appended directly.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                //remember the last selected folder.
                m_strSavePath = folder.SelectedPath + "\\";
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Debug.WriteLine("Window_Closing.....");


            // Closing is refused while a scan runs; the pipe server or ScanImageReady clears the
            // flag.
            if (m_isScanning)
            {
                e.Cancel = true;
            }
            else
            {
                try
                {
                    // Waits up to 30 × 500 ms = 15 seconds for PipeClientStart to create the
                    // writer. It then sends Exit over the client pipe and disposes the writer and
                    // the pipe.
                    for (int i = 0; i < 30; i++)
                    {
                        if (g_sw != null)
                        {
                            g_sw.WriteLine("Exit");
                            g_sw.Dispose();
                            g_pipeStream.Dispose();
                            g_pipeStream = null;
                            g_sw = null;
                            break;
                        }
                        else
                            Thread.Sleep(500);
                    }



                    // The client thread is aborted whether or not Exit was sent.
                    if (g_pipeThread != null)
                    {
                        g_pipeThread.Abort();
                        g_pipeThread = null;
                        g_sw = null;
                    }
                    g_sw = null;
                    Debug.WriteLine("Window_Closing.....end.");
                }
                catch (Exception ex)
                {
                    // If anything above throws, the writer and pipe are disposed and cleared here.
                    g_sw.Dispose();
                    g_pipeStream.Dispose();
                    g_pipeStream = null;
                    g_sw = null;
                    Debug.WriteLine("Windows Closing..." + ex.ToString());
                }
            }

        }

        /// <summary>
        /// Connects to the local pipe ScanningPipeTo on its own thread. The writer is stored in
        /// g_sw only after the connection succeeds, and other code treats null as not connected.
        /// </summary>
        private void PipeClientStart()
        {
            try
            {
                Debug.WriteLine("[ScanUI Client] Pipe Client Start");
                g_pipeStream = new NamedPipeClientStream("ScanningPipeTo");
                // Connect blocks for up to 60 seconds.
                g_pipeStream.Connect(1000 * 60);  //Timeout 60 sec.
                Debug.WriteLine("[ScanUI Client] Pipe Connection established");
                g_sw = new StreamWriter(g_pipeStream);
                // AutoFlush sends each WriteLine at once, so the server receives every message as
                // a complete line.
                g_sw.AutoFlush = true;
                if (g_sw != null)
                {
                    Debug.WriteLine("[ScanUI Client] StreamWriter is not null.");
                }
            }
            catch (System.TimeoutException e)
            {
                Debug.WriteLine(e.ToString());
                // If no server answers in time, the window closes itself after one second.
                // BeginInvoke passes the close to the UI thread, since this thread cannot touch
                // the window.
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() => Close()));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Hosts the pipe ImageProPipeTo for a single run. It waits for one client and reads lines
        /// until ImageTransferFinished or a disconnect, then ends the scanning state and returns.
        /// ScanImageReady starts a new thread for the next run.
        /// </summary>
        private void PipeServerStart()
        {
            
            try
            {
                Debug.WriteLine("PipeServerStart current process id : " + Process.GetCurrentProcess().Id.ToString());
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream("ImageProPipeTo"))
                {
                    Debug.WriteLine("[ScanUI ImageTranfer Server] Pipe Created");
                    // Blocks this thread until a client connects. Preview and Scan abort the
                    // thread if a new run starts while it is still waiting.
                    pipeServer.WaitForConnection();
                    Debug.WriteLine("[ScanUI ImageTranfer Server] Pipe connection established");
                    using (StreamReader sr = new StreamReader(pipeServer))
                    {
                        Debug.WriteLine("[ScanUI ImageTranfer Server] sr is not null..");
                        string data = null;

                        while (true)
                        {
                            // ReadLine returns null once the other end disconnects, which ends
                            // the wait as ImageTransferFinished does.
                            if ((data = sr.ReadLine()) != null || !pipeServer.IsConnected)
                            {
                                Debug.WriteLine("[ScanUI ImageTranfer Server] {0}: {1}", DateTime.Now, data);
                                // ImageTransferFinished (or a disconnect) is the only message acted
                                // on; any other line is logged and dropped.
                                if (data == "ImageTransferFinished" || !pipeServer.IsConnected)
                                {
                                    // On completion the scanning dialog is closed, m_isScanning is
                                    // cleared, and the buttons are re-enabled through the
                                    // dispatcher, since this code runs off the UI thread.
                                    Prescan.scanningDlg.ScanningDlgClose();
                                    m_isScanning = false;
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        Button_Scan.IsEnabled = true;
                                        Button_Preview.IsEnabled = true;

                                    }), null);
                                    sr.Close();
                                    sr.Dispose();
                                    break;
                                }
                                data = null;
                            }

                            // Polls every 200 ms until a line arrives.
                            Thread.Sleep(200);
                            Debug.WriteLine("[ScanUI ImageTranfer Server] Pipe {0}: {1}", DateTime.Now, data);
                        }
                    }
                    Debug.WriteLine("Release Pipe Stream < ScanUI >....");
                    pipeServer.Close();
                    pipeServer.Dispose();
                }
                Debug.WriteLine("ScanUI ImagePipe Connection lost");
            }
            catch (Exception e)
            {
                // Any pipe failure is shown to the user as a message box containing the exception
                // text.
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Called with a status from the scan library. FINISH unlocks the UI directly. SCANNING
        /// (ADF) and IMAGE_PROCESSING_FINISH (flatbed) send a ScannedReady message on the client
        /// pipe and start the server thread that waits for the transfer to finish.
        /// </summary>
        public void ScanImageReady(byte bScanStatus, int nScanMode, int nThreshold, int ADFImageCount, int nResolution)
        {
            try
            {
                String strMsg = String.Empty;

                if (bScanStatus == (byte)IMAGE_PROCESSING_STATUS.FINISH)    // real scan finished
                {
                    // Dispatcher.Invoke blocks the caller until the UI thread has re-enabled the
                    // buttons.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        m_isScanning = false;
                        Button_Preview.IsEnabled = true;
                        Button_Scan.IsEnabled = true;
                    }));
                }
                else if (bScanStatus == (byte)IMAGE_PROCESSING_STATUS.SCANNING)    // ADF scan ready
                {
                    if (g_sw != null)
                    {
                        // Fixed-width fields follow the prefix: mode (D2), threshold (D3), image
                        // count (D3), source flag (01 ADF, 00 flatbed) and resolution (D4). Mode
                        // 0, threshold 128 and 5 images at 300 dpi give
                        // ScannedReady00128005010300. A value wider than its field is not cut, so
                        // 1234 images would shift every later field.
                        strMsg = "ScannedReady" + nScanMode.ToString("D2") + nThreshold.ToString("D3") + ADFImageCount.ToString("D3") + "01" + nResolution.ToString("D4");
                        Debug.WriteLine("Send \"Scanned Ready\" to PipeServer " + strMsg);
                        g_sw.WriteLine(strMsg);
                    }

                    // Only one server thread runs per scan. Preview and Scan clear this field so
                    // the next run gets a new thread.
                    if (pipeServerThread == null)
                    {
                        pipeServerThread = new Thread(new ThreadStart(PipeServerStart));
                        pipeServerThread.Start();
                    }
                }
                else if (bScanStatus == (byte)IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH)    // flatbed scan ready
                {
                    if (g_sw != null)
                    {
                        // Same message, with source flag 00 for flatbed.
                        strMsg = "ScannedReady" + nScanMode.ToString("D2") + nThreshold.ToString("D3") + ADFImageCount.ToString("D3") + "00" + nResolution.ToString("D4");
                        Debug.WriteLine("Send \"Scanned Ready\" to PipeServer " + strMsg);
                        g_sw.WriteLine(strMsg);
                    }

                    if(pipeServerThread == null)
                    {
                        pipeServerThread = new Thread(new ThreadStart(PipeServerStart));
                        pipeServerThread.Start();
                    }
                }
            }
            catch (Exception e)
            {
                // A failed write clears the writer, so later messages in this session are skipped.
                g_sw = null;
                Debug.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Restores defaults: Color, an ADF source, Auto size, resolution index 1, JPEG, and every
        /// adjustment and option off. They are written to the INI first because the rebuild below
        /// resets some fields.
        /// </summary>
        private void btnScanDefault_Click(object sender, RoutedEventArgs e)
        {
            // Default Scan setting
            m_nMtwmIni_SettingSection_ScanMode = 0;

            // Duplex is chosen when the device supports it, otherwise ADF Simplex.
            if (bADFDuplex) 
                m_nMtwmIni_SettingSection_ScanSource = 2; 
            else 
                m_nMtwmIni_SettingSection_ScanSource = 1;

            m_nMtwmIni_SettingSection_ScanSize = 0;
            m_nMtwmIni_SettingSection_ScanResolution = 1;
            m_nMtwmIni_SettingSection_FileType = 0;
            m_nMtwmIni_SettingSection_Brightness = 0;
            m_nMtwmIni_SettingSection_Contrast = 0;
            m_nMtwmIni_SettingSection_AutoBrightnessContrast = 0;
            m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 0;
            m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
            m_nMtwmIni_SettingSection_BlankPageRemoval = 0;
            m_nMtwmIni_SettingSection_AutoDeSkew = 0;
            m_nMtwmIni_SettingSection_TextEnhanced = 0;

            int res;

            // Scan Mode
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanMode", m_nMtwmIni_SettingSection_ScanMode.ToString(), m_strMtwmIni);
            // Scan Source
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanSource", m_nMtwmIni_SettingSection_ScanSource.ToString(), m_strMtwmIni);
            // Scan Size
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanSize", m_nMtwmIni_SettingSection_ScanSize.ToString(), m_strMtwmIni);
            // Scan Resolution
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanRes", m_nMtwmIni_SettingSection_ScanResolution.ToString(), m_strMtwmIni);
            // Scan File Type
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "FileType", m_nMtwmIni_SettingSection_FileType.ToString(), m_strMtwmIni);
            // Brightness and Contrast
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "Brightness", m_nMtwmIni_SettingSection_Brightness.ToString(), m_strMtwmIni);
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "Contrast", m_nMtwmIni_SettingSection_Contrast.ToString(), m_strMtwmIni);
            // The three calls below must run in this order. SetupUIControlContent resets source,
            // mode and size to 0; re-reading the INI brings back the defaults just written;
            // SetupUIControlSetting then selects them in the controls.
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "AutoBrightnessContrast", m_nMtwmIni_SettingSection_AutoBrightnessContrast.ToString(), m_strMtwmIni);
            // Ultrasonic Multi-Feed Detection
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "UltrasonicMultiFeedDetection", m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection.ToString(), m_strMtwmIni);
            // Stop Scanning When Overlap
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "StopScanWhenOverlap", m_nMtwmIni_SettingSection_StopScanWhenOverlap.ToString(), m_strMtwmIni);
            // Blank Page Removal
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "BlankPageRemoval", m_nMtwmIni_SettingSection_BlankPageRemoval.ToString(), m_strMtwmIni);
            // Auto De-Skew
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "AutoDeSkew", m_nMtwmIni_SettingSection_AutoDeSkew.ToString(), m_strMtwmIni);
            // Text Enhanced
            res = (int)WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "TextEnhanced", m_nMtwmIni_SettingSection_TextEnhanced.ToString(), m_strMtwmIni);

            // Modify UI content
            SetupUIControlContent();

            // read Mtwm.ini Setting section
            ReadMtwmIni_SettingSectionNameItem();

            // Update control
            SetupUIControlSetting();

        }
    }
}
