/*
 * Drives a scanner settings window. It reads device capabilities and saved choices from an INI
 * file and shows them in combo boxes, sliders and check boxes. It enforces rules between source,
 * mode, size, resolution and file type, and writes the choices back when the window closes. On
 * load, the INI beside the executable names the sections to read; after that, a per-user copy
 * under LocalAppData is used for all reads and writes. The preview window and the scanning dialog
 * are reached through the static Prescan fields. A scan starts thread-pool workers that drain
 * string queues, and a set of finished flags coordinates them and blocks closing.
 */
#pragma warning disable 1591

namespace WpfPanel3 {
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using PanelScanApp;

    public partial class ScanUI : Window {
        /// <summary>
        /// Folder of the executable. The INI and image names are appended to it directly, so it is
        /// expected to end with a path separator.
        /// </summary>
        internal string              m_strAppPath;
        /// <summary>
        /// Output folder for scanned pages. vSaveScanPathToIniFile and BrowseDir_click leave it
        /// ending in a backslash, and vCreateMultiPDFList joins file names to it by plain
        /// concatenation, which relies on that.
        /// </summary>
        internal string              m_strSavePath;
        internal string              m_strLocalAppData;
        /// <summary>
        /// Per-user folder named after the UI title inside LocalAppData; for example, a title
        /// "Scanner" gives LocalAppData\Scanner. It holds the working mtwm.ini and MSTC0000.jpg
        /// copied from the install folder.
        /// </summary>
        internal string              m_strLocalAppDataScannerDir;
        /// <summary>
        /// Path of the INI in use. The constructor points it at the file beside the executable,
        /// which is read only for the section names and device flags. Window_Loaded then switches
        /// it to the per-user copy, so every later read and write, including those in
        /// Window_Closed, goes there.
        /// </summary>
        private  string              m_strMtwmIni;
        /// <summary>
        /// Section names read from the CaseInfo section. The setting section holds the user's
        /// choices; the DS section holds device capabilities, the UI title, the language and the
        /// default save path.
        /// </summary>
        private  string              m_strMtwmIni_SettingSectionName;
        private  string              m_strMtwmIni_DSSectionName;
        private  string              m_strScanUILanguage;
        private  string              m_strScanUITitle;
        /// <summary>
        /// Each Support group keeps a count, the raw space-separated string from the INI and the
        /// array that ReadMtwmIni_DSSectionNameItem splits it into. The array length is the count,
        /// not the number of tokens found.
        /// </summary>
        private  int                 m_nMtwmIni_SupportModeCount;
        private  string              m_strMtwmIni_SupportMode;
        internal string[]            m_strScanUI_ScanMode;
        private  int                 m_nMtwmIni_SupportSourceCount;
        private  string              m_strMtwmIni_SupportSource;
        internal string[]            m_strScanUI_ScanSource;
        internal int                 m_nMtwmIni_SupportSizeCount;
        private  string              m_strMtwmIni_SupportSize;
        /// <summary>
        /// Paper names, indexed in step with ComboBox_ScanSize and passed to CScanSize.ToCrop to
        /// get the preview crop rectangle for the selected size.
        /// </summary>
        internal string[]            m_strScanUI_ScanSize;
        private  int                 m_nMtwmIni_SupportResolutionCount;
        private  string              m_strMtwmIni_SupportResolution;
        /// <summary>
        /// Resolution strings such as "300". They become the resolution items and are converted
        /// with Convert.ToInt32 wherever a dpi value is needed.
        /// </summary>
        internal string[]            m_strScanUI_ScanResolution;
        /// <summary>
        /// Prescan values passed to the CScanSize constructor; each is 0 when its key is missing.
        /// </summary>
        internal int                 m_nMtwmIni_PreScanDpi;
        internal int                 m_nMtwmIni_PreScanWidth;
        internal int                 m_nMtwmIni_PreScanHeight;
        internal string              m_strMtwmIni_PreScanFile;
        internal string              strScanDefaultPath;
        /// <summary>
        /// Current choices, held as combo indexes or 0/1 flags. Scan mode is 0 colour, 1 gray, 2
        /// line art. Scan source is 0 flatbed, 1 ADF simplex, 2 ADF duplex. File type follows the
        /// ComboBox_FileType order built in SetupUIControlContent.
        /// </summary>
        internal int                 m_nMtwmIni_SettingSection_ScanMode;
        internal int                 m_nMtwmIni_SettingSection_ScanSource;
        internal int                 m_nMtwmIni_SettingSection_ScanSize;
        internal int                 m_nMtwmIni_SettingSection_ScanResolution;
        internal int                 m_nMtwmIni_SettingSection_Brightness;
        internal int                 m_nMtwmIni_SettingSection_Contrast;
        internal int                 m_nMtwmIni_SettingSection_AutoBrightnessContrast;
        internal int                 m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection;
        internal int                 m_nMtwmIni_SettingSection_StopScanWhenOverlap;
        internal int                 m_nMtwmIni_SettingSection_BlankPageRemoval;
        internal int                 m_nMtwmIni_SettingSection_AutoDeSkew;
        internal int                 m_nMtwmIni_SettingSection_FileType;
        internal int                 m_nMtwmIni_SettingSection_TextEnhanced;
        /// <summary>
        /// Both flags start true and are cleared in Window_Loaded only when the INI value is
        /// exactly "FALSE". The comparison is case-sensitive, so "false" or a missing key keeps
        /// them true. bADFDuplex decides whether the duplex source item exists; bUltrasonic decides
        /// whether the multi-feed check box is usable.
        /// </summary>
        internal bool bADFDuplex = true;  
        internal bool bUltrasonic = true;
        /// <summary>
        /// Selection handlers return at once until this is true, because filling and selecting
        /// items during load would otherwise run their cross-field rules against settings that are
        /// only partly read.
        /// </summary>
        internal bool bWinLoadFinished = false;
        /// <summary>
        /// Stage flags for a scan, where true means idle. vStartImageBKProcessing sets the ones it
        /// needs to false, each worker sets its own back to true, and OnClosing refuses to close
        /// while any is false.
        /// </summary>
        internal bool bScanProcessFinished = true;
        internal bool bImageProcessFinished = true;
        internal bool bMultiTiffProcessFinished = true;
        internal bool bMultiPDFProcessFinished = true;
        /// <summary>
        /// Pages handed to vImageThumbnailProcessing since the last scan started;
        /// vStartImageBKProcessing resets it to 0.
        /// </summary>
        internal int iPageAvailableCount = 0;
        /// <summary>
        /// Source index that SetupUIGroupControlContent last laid out for. It lets a move between
        /// ADF simplex and duplex skip the rebuild, since both share one layout.
        /// </summary>
        internal int iPreviousSourceSelection = 0;
        /// <summary>
        /// Path of the multi-page TIFF being built. vCreateMultiTiffFromList sets it from the first
        /// page and appends later pages to it; vStartImageBKProcessing empties it before each
        /// multi-TIFF scan.
        /// </summary>
        private string strMultiTiffFileName = string.Empty;
        /// <summary>
        /// Set by either slider's value handler and cleared by slider_MouseUp, which then renders
        /// the preview once more.
        /// </summary>
        private bool  bSliderValueChanged;
        /// <summary>
        /// Preview control size in pixels, passed to CScanSize together with the prescan size.
        /// </summary>
        private int m_nImagePreviewCtrlW = 425;
        private int m_nImagePreviewCtrlH = 592;
        /// <summary>
        /// Auto-crop background colour and thresholds from the AutoCrop section, handed to
        /// CScanSize.PrescanAutoCrop_SetBGInfo during load.
        /// </summary>
        internal byte                m_nBgR;
        internal byte                m_nBgG;
        internal byte                m_nBgB;
        internal float               m_fColorThreshold;
        internal float               m_fGrayThreshold;
        /// <summary>
        /// Created on the first preview or scan and reused after that. Its busy state gates the
        /// preview, scan and exit buttons, and CancelScanning and TerminateThread need it to exist.
        /// </summary>
        private CSpiScan mSpiScanObj = null;
        internal CScanSize m_ScanSize;
        /// <summary>
        /// Hand-off queues between threads. cqScanList receives page names from
        /// DoCreateThumbnailInBackground, and vImageThumbnailProcessing feeds the TIFF or PDF queue
        /// when a multi-page file is wanted. vStartImageBKProcessing creates each queue on first
        /// use and keeps it for later scans.
        /// </summary>
        private ConcurrentQueue<string> cqScanList = null;
        private ConcurrentQueue<string> cqTiffFilesList = null;
        private ConcurrentQueue<string> cqPDFFilesList = null;
        /// <summary>
        /// The PDF source list passed to PDF_Execute, with each path followed by "|", for example
        /// "a.jpg|b.jpg|". It is recreated for every PDF scan.
        /// </summary>
        private StringBuilder m_strPDFFiles;
        /// <summary>
        /// Every path appended to m_strPDFFiles, kept so the page files can be deleted after the
        /// PDF is written. It is cleared only after PDF_Execute and the deletions complete without
        /// an exception.
        /// </summary>
        private List<string> listPDFSrcFiles = new List<string>();
        private static System.Drawing.Image.GetThumbnailImageAbort thumbnailAbortCallback;

        /// <summary>
        /// Win32 INI writer; it creates the section or key when it does not exist yet.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section , string key , string val , string filePath);

        /// <summary>
        /// Win32 INI reader. It copies the value into retVal, up to size characters, or copies def
        /// when the key or file is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section , string key , string def , StringBuilder retVal , 
            int size , string filePath);

        /// <summary>
        /// Returns the key's value as an integer, or def when the key is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section , string key , int def , string filePath);

        /// <summary>
        /// IsDeviceExist treats a return of 0 from ADF_Open as a failed try and any other value as
        /// a device that answered.
        /// </summary>
        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Open();

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Close();

        /// <summary>
        /// String table for every label. UpdateLocalizeUI creates it during Window_Loaded, so any
        /// code that reads it must run after that.
        /// </summary>
        PanelScanApp.Localization local;

        public bool sliderValueChanged
        {
            get { return bSliderValueChanged; }
            set { bSliderValueChanged = value; }
        }

        /// <summary>
        /// Stores the paths and the first INI location only. All INI reading and control filling is
        /// left to Window_Loaded.
        /// </summary>
        public ScanUI(string strAppPath, string strSavePath) {
           
            InitializeComponent();
            Console.WriteLine("Scan UI");
            bWinLoadFinished = false;
            m_strAppPath = strAppPath;
            m_strSavePath = strSavePath;
            m_strLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            m_strMtwmIni = strAppPath + "Mtwm.ini";
            // This label shows the save path passed in. txtScanPath, filled later from the INI, is
            // the path a scan actually uses.
            txtSavePath.Text = "Default File Locations:" + m_strSavePath;
            sliderValueChanged = false;
        }

        /// <summary>
        /// Builds a new Localization each time and sets the strings of the few controls not covered
        /// by SetupUIControlContent. It must run before that method, which reads local.
        /// </summary>
        private void UpdateLocalizeUI()
        {
            local = new PanelScanApp.Localization();
            lblExitScan.Content = local.GetString("strExit");
            imgExitScan.ToolTip = local.GetString("strExit");
            btnReset.Content = local.GetString("strReset");
            CheckBox_AutoDeSkew.ToolTip = local.GetString("strDeskewToolTip");
        }
        /// <summary>
        /// Returns the UI title read in Window_Loaded; it is null before that has run.
        /// </summary>
        public string getUiTitle()
        {
            return m_strScanUITitle;
        }
        /// <summary>
        /// Loading runs in a fixed order, and later steps read fields the earlier ones fill. First
        /// come the section names and device flags from the install INI, then the per-user folder
        /// and copy, then capabilities and auto-crop values, then CScanSize. After that the
        /// controls are laid out and filled, and finally the stored settings are pushed into them.
        /// </summary>
        private void Window_Loaded(object sender , RoutedEventArgs e) {
            System.Console.WriteLine("Window_Loaded");
            int iRetVal;
            StringBuilder retVal = new StringBuilder(255);

            // retVal is reused for every read, and each call overwrites it. These reads still use
            // the INI beside the executable, since m_strMtwmIni is repointed only further down.
            iRetVal = GetPrivateProfileString("CaseInfo" , "SettingSectionName" , "" , retVal , 255 , m_strMtwmIni);
            m_strMtwmIni_SettingSectionName = retVal.ToString();

            iRetVal = GetPrivateProfileString("CaseInfo" , "DSSectionName" , "" , retVal , 255 , m_strMtwmIni);
            m_strMtwmIni_DSSectionName = retVal.ToString();

            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName , "Language" , "" , retVal , 255 , m_strMtwmIni);
            m_strScanUILanguage = retVal.ToString();

            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName , "UITitle" , "" , retVal , 255 , m_strMtwmIni);
            m_strScanUITitle = retVal.ToString();

            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "ADFDuplex", "", retVal, 255, m_strMtwmIni);
            string strTemp = retVal.ToString();
            if (0 == String.Compare(strTemp, "FALSE"))
                bADFDuplex = false;

            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "Ultrasonic", "", retVal, 255, m_strMtwmIni);
            strTemp = retVal.ToString();
            if (0 == String.Compare(strTemp, "FALSE"))
                bUltrasonic = false;
            Console.WriteLine("bUltrasonic is {0}", bUltrasonic);

            Title = m_strScanUITitle;
            // Other windows reach this instance through the static Prescan.scanUI, which
            // Window_Closed clears again.
            Prescan.scanUI = this;

            UpdateLocalizeUI();
            m_strLocalAppDataScannerDir = m_strLocalAppData + "\\" + m_strScanUITitle;
            bool bPathExists = System.IO.Directory.Exists(m_strLocalAppDataScannerDir);

            // The INI and the image are copied only when missing, so settings saved in the
            // per-user INI survive later runs.
            if (!bPathExists)
            {
                System.IO.Directory.CreateDirectory(m_strLocalAppDataScannerDir);
                System.IO.File.Copy(m_strAppPath + "Mtwm.ini" , m_strLocalAppDataScannerDir + "\\mtwm.ini");
                System.IO.File.Copy(m_strAppPath + "MSTC0000.jpg" , m_strLocalAppDataScannerDir + "\\MSTC0000.jpg");
            }
            else {
                bPathExists = System.IO.File.Exists(m_strLocalAppDataScannerDir + "\\mtwm.ini");
                if (!bPathExists)
                    System.IO.File.Copy(m_strAppPath + "Mtwm.ini" , m_strLocalAppDataScannerDir + "\\mtwm.ini");

                bPathExists = System.IO.File.Exists(m_strLocalAppDataScannerDir + "\\MSTC0000.jpg");
                if (!bPathExists)
                    System.IO.File.Copy(m_strAppPath + "MSTC0000.jpg" , m_strLocalAppDataScannerDir + "\\MSTC0000.jpg");
            }
            // From here on, all INI access goes to the per-user copy.
            m_strMtwmIni = m_strLocalAppDataScannerDir + "\\mtwm.ini";
            // Unlike the INI, the image is overwritten with the install copy on every load.
            System.IO.File.Copy(m_strAppPath + "MSTC0000.jpg" , m_strLocalAppDataScannerDir + "\\MSTC0000.jpg" , true);
            // Capabilities and auto-crop values must be read before CScanSize is built, because
            // its constructor and PrescanAutoCrop_SetBGInfo take them.
            ReadMtwmIni_DSSectionNameItem();
            ReadMtwmIni_AutoCropNameItem();

            iPreviousSourceSelection = 0;
            m_ScanSize = new CScanSize(m_nMtwmIni_PreScanDpi , m_nMtwmIni_PreScanWidth , m_nMtwmIni_PreScanHeight ,
                                  m_nImagePreviewCtrlW, m_nImagePreviewCtrlH);

            m_ScanSize.PrescanAutoCrop_SetBGInfo(m_nBgR , m_nBgG , m_nBgB , m_fColorThreshold , m_fGrayThreshold);
            // SetupUIControlContent resets the source field to 0 and calls
            // SetupUIGroupControlContent. That lays out the flatbed group, which opens or
            // activates the preview window checked just below.
            SetupUIControlPosition();
            SetupUIControlContent();

            // The preview window numbers modes in reverse of the mode combo: combo 0 (colour) maps
            // to 2, 1 (gray) to 1, and 2 (line art) to 0.
            if (Prescan.previewUI != null) {
                int nModeIndex = 2;

                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 0) nModeIndex = 2;  // color
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 1) nModeIndex = 1;  // gray
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2) nModeIndex = 0;  // lineart
                Prescan.previewUI.DisplayPreviewImageByScanMode(nModeIndex);
            }
            this.Focus();

            // Set before SetupUIControlSetting, so the SelectedIndex assignments there run the
            // selection handlers. Those handlers apply the deskew, size, resolution and file-type
            // rules to the stored values.
            bWinLoadFinished = true;
            Console.WriteLine("bWinLoadFinished = true");
            // The stored settings overwrite the zeros that SetupUIControlContent put into the
            // source, mode and size fields.
            ReadMtwmIni_SettingSectionNameItem();
            SetupUIControlSetting();
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
        }

        /// <summary>
        /// Renders the preview once more after a drag ends, from the stored contrast and
        /// brightness. It does so only when a slider value changed since the last mouse-up.
        /// </summary>
        private  void slider_MouseUp(object sender , MouseButtonEventArgs e)
        {
            if (sliderValueChanged)
            {
                sliderValueChanged = false;
                // Marking the event handled stops it from travelling further up the element tree.
                e.Handled = true;

                Bitmap img = GetPreviewImage();
                Bitmap cntImg = SetBrightnessAndContrast(img, m_nMtwmIni_SettingSection_Contrast, m_nMtwmIni_SettingSection_Brightness);
                Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(cntImg);
            }
        }

        /// <summary>
        /// Cancels the close while any scan stage flag is false. The Close call in
        /// imgExitScan_Click also passes through here.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Console.WriteLine("OnClosing = true");
            if (!bImageProcessFinished || !bScanProcessFinished || !bMultiTiffProcessFinished || !bMultiPDFProcessFinished)
            {
                System.Console.WriteLine("Scanner is busy now!!!");
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Splits each space-separated capability list into an array of the declared count. For
        /// SupportRes "150 300 600" with count 3, the loop takes "150", then "300", then finds no
        /// space and stores "600". With a count of 4, the extra slot gets "600" again because str
        /// keeps the last token; tokens beyond the count are ignored.
        /// </summary>
        private void ReadMtwmIni_DSSectionNameItem()
        {
            int    iRetVal , iTmp;
            StringBuilder retVal = new StringBuilder(255);

            m_nMtwmIni_SupportModeCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName , "SupportModeCount" , 0 , m_strMtwmIni);
            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName , "SupportMode" , "" , retVal , 255 , m_strMtwmIni);
            m_strMtwmIni_SupportMode = retVal.ToString();
            m_strScanUI_ScanMode = new string[m_nMtwmIni_SupportModeCount];
            string str = m_strMtwmIni_SupportMode;
            for (int i = 0; i < m_nMtwmIni_SupportModeCount; i++) {
                iTmp = str.IndexOf(" ");
                // A space at index 0 matches neither branch, so that slot stays null and str does
                // not advance for the following slots.
                if( iTmp > 0 )
                {
                    m_strScanUI_ScanMode[i] = str.Substring(0 , iTmp);
                    str = str.Substring(iTmp + 1);
                }
                if ((iTmp == -1) && (str.Length > 0)) 
                {
                    m_strScanUI_ScanMode[i] = str;
                }
            }

            m_nMtwmIni_SupportSourceCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName , "SupportSourceCount" , 0 , m_strMtwmIni);
            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName , "SupportSource" , "" , retVal , 255 , m_strMtwmIni);
            m_strMtwmIni_SupportSource = retVal.ToString();
            m_strScanUI_ScanSource = new string[m_nMtwmIni_SupportSourceCount];
            str = m_strMtwmIni_SupportSource;

            for (int i = 0; i < m_nMtwmIni_SupportSourceCount; i++) {
                iTmp = str.IndexOf(" ");
                if (iTmp > 0) 
                {
                    m_strScanUI_ScanSource[i] = str.Substring(0 , iTmp);
                    str = str.Substring(iTmp + 1);
                }
                if ((iTmp == -1) && (str.Length > 0)) 
                {
                    m_strScanUI_ScanSource[i] = str;
                }
            }

            // Paper sizes come from the fixed SupportSize section under the keys Count and
            // PaperName, not from the DS section like the other lists.
            m_nMtwmIni_SupportSizeCount = GetPrivateProfileInt("SupportSize" , "Count" , 0 , m_strMtwmIni);
            iRetVal = GetPrivateProfileString("SupportSize" , "PaperName" , "" , retVal , 255 , m_strMtwmIni);
            m_strMtwmIni_SupportSize = retVal.ToString();
            m_strScanUI_ScanSize = new string[m_nMtwmIni_SupportSizeCount];
            str = m_strMtwmIni_SupportSize;
            for (int i = 0; i < m_nMtwmIni_SupportSizeCount; i++) {
                iTmp = str.IndexOf(" ");
                if (iTmp > 0) 
                {
                    m_strScanUI_ScanSize[i] = str.Substring(0 , iTmp);
                    str = str.Substring(iTmp + 1);
                }
                if ((iTmp == -1) && (str.Length > 0)) 
                {
                    m_strScanUI_ScanSize[i] = str;
                }
            }

            m_nMtwmIni_SupportResolutionCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName , "SupportResCount" , 0 , m_strMtwmIni);
            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName , "SupportRes" , "" , retVal , 255 , m_strMtwmIni);
            m_strMtwmIni_SupportResolution = retVal.ToString();
            m_strScanUI_ScanResolution = new string[m_nMtwmIni_SupportResolutionCount];
            str = m_strMtwmIni_SupportResolution;
            for (int i = 0; i < m_nMtwmIni_SupportResolutionCount; i++) {
                iTmp = str.IndexOf(" ");
                if (iTmp > 0) 
                {
                    m_strScanUI_ScanResolution[i] = str.Substring(0 , iTmp);
                    str = str.Substring(iTmp + 1);
                }
                if ((iTmp == -1) && (str.Length > 0)) 
                {
                    m_strScanUI_ScanResolution[i] = str;
                }
            }

            m_nMtwmIni_PreScanDpi = GetPrivateProfileInt(m_strMtwmIni_DSSectionName , "PreScanDpi" , 0 , m_strMtwmIni);
            m_nMtwmIni_PreScanWidth = GetPrivateProfileInt(m_strMtwmIni_DSSectionName , "PreScanWidth" , 0 , m_strMtwmIni);
            m_nMtwmIni_PreScanHeight = GetPrivateProfileInt(m_strMtwmIni_DSSectionName , "PreScanHeight" , 0 , m_strMtwmIni);
            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName , "PreScanFile" , "" , retVal , 255 , m_strMtwmIni);
            m_strMtwmIni_PreScanFile = retVal.ToString();

            iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName , "ScanDefaultPath" , "" , retVal , 255 , m_strMtwmIni);
            strScanDefaultPath = retVal.ToString();

            // With no stored path, the default becomes the Pictures folder plus the UI title, with
            // %VAR% tokens expanded. It is written back so later loads read it directly.
            if (String.IsNullOrEmpty(strScanDefaultPath))
            {
                iRetVal = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "UITitle", "", retVal, 255, m_strMtwmIni);
                string strTemp = retVal.ToString();

                string strDefScanPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) +"\\" + strTemp + "\\";
                strScanDefaultPath = Environment.ExpandEnvironmentVariables(strDefScanPath);


                long lRet = WritePrivateProfileString(m_strMtwmIni_DSSectionName , "ScanDefaultPath" , strScanDefaultPath.ToString() ,m_strMtwmIni);
            }

            // Collapses doubled backslashes that appear when stored parts already end or start
            // with one. "C:\\Pics\\" becomes "C:\Pics\"; a network share keeps its leading "\\".
            string strScanPath = strScanDefaultPath.ToString().Replace("\\\\" , "\\");
            if (strScanDefaultPath.ToString().StartsWith("\\\\")) strScanPath = "\\" + strScanPath;
            txtScanPath.Text = strScanPath;
        }

        /// <summary>
        /// The integer casts keep only the low byte, so a stored 300 becomes 44. The thresholds are
        /// parsed with the invariant culture, so "0.5" means one half in any locale. A missing or
        /// non-numeric value makes float.Parse throw, and the exception propagates out of
        /// Window_Loaded.
        /// </summary>
        private void ReadMtwmIni_AutoCropNameItem()
        {
            int iRetVal;
            StringBuilder retVal = new StringBuilder(255);

            m_nBgR = (byte)GetPrivateProfileInt("AutoCrop" , "BgR" , 0 , m_strMtwmIni);
            m_nBgG = (byte)GetPrivateProfileInt("AutoCrop" , "BgG" , 0 , m_strMtwmIni);
            m_nBgB = (byte)GetPrivateProfileInt("AutoCrop" , "BgB" , 0 , m_strMtwmIni);

            iRetVal = GetPrivateProfileString("AutoCrop" , "ColorThreshold" , "" , retVal , 255 , m_strMtwmIni);
            String strTemp = retVal.ToString();
            m_fColorThreshold = float.Parse(strTemp , System.Globalization.CultureInfo.InvariantCulture);

            iRetVal = GetPrivateProfileString("AutoCrop" , "GrayThreshold" , "" , retVal , 255 , m_strMtwmIni);
            strTemp = retVal.ToString();
            m_fGrayThreshold = float.Parse(strTemp , System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the stored choices. Every key defaults to 0 except ScanMode, which defaults to 1
        /// (gray).
        /// </summary>
        private void ReadMtwmIni_SettingSectionNameItem()
        {
            m_nMtwmIni_SettingSection_ScanMode = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "ScanMode" , 1 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_ScanSource = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "ScanSource" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_ScanSize = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "ScanSize" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_ScanResolution = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "ScanRes" , 0 , m_strMtwmIni);

            m_nMtwmIni_SettingSection_FileType = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "FileType" , 0 , m_strMtwmIni);

            m_nMtwmIni_SettingSection_Brightness = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "Brightness" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_Contrast = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "Contrast" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_AutoBrightnessContrast = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "AutoBrightnessContrast" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "UltrasonicMultiFeedDetection" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_StopScanWhenOverlap = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "StopScanWhenOverlap" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_BlankPageRemoval = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "BlankPageRemoval" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_AutoDeSkew = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName , "AutoDeSkew" , 0 , m_strMtwmIni);
            m_nMtwmIni_SettingSection_TextEnhanced = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "TextEnhanced", 0, m_strMtwmIni);
            // When the device has an ultrasonic sensor but detection is off, stop-on-overlap is
            // cleared as well. Its check box is enabled only while detection is checked, as
            // SetupUIControlSetting and CheckBox_UltrasonicMultiFeedDetection_Click arrange.
            if (bUltrasonic == true && m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 0)
            {
                    m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
            }
        }

        /// <summary>
        /// Rebuilds every combo box from scratch with localised text and resets the source, mode
        /// and size fields to 0. The resolution and file-type fields keep their values. Item
        /// positions matter here, because other methods hide, show or select items by index.
        /// </summary>
        private void SetupUIControlContent()
        {
            //Setup UI control value.
            //Scan source item
            Label_ScanSource.Content = local.GetString("strScanSource");
            ComboBox_ScanSource.Items.Clear();

            // Without duplex support the source list has only two items, so index 2 never exists;
            // btnScanDefault_Click then picks simplex instead.
            if (bADFDuplex == true)
            {
                string[] ScanSource = { local.GetString("strFlatbed"), local.GetString("strADFSimplex"), local.GetString("strADFDuplex") };
                for (int i = 0; i < ScanSource.Length; i++)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = ScanSource[i];
                    cbi.IsEnabled = true;
                    ComboBox_ScanSource.Items.Add(cbi);
                }
            }
            else
            {
                string[] ScanSource = { local.GetString("strFlatbed"), local.GetString("strADFSimplex") };
                for (int i = 0; i < ScanSource.Length; i++)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = ScanSource[i];
                    cbi.IsEnabled = true;
                    ComboBox_ScanSource.Items.Add(cbi);
                }
            }
            m_nMtwmIni_SettingSection_ScanSource = 0;

            //Scan mode item
            Label_ScanMode.Content = local.GetString("strScanMode");
            ComboBox_ScanMode.Items.Clear();
            string[] ScanMode = { local.GetString("strColor"), local.GetString("strGray"), local.GetString("strLineArt") };
            for (int j = 0; j < ScanMode.Length; j++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = ScanMode[j];
                cbi.IsEnabled = true;
                ComboBox_ScanMode.Items.Add(cbi);
            }
            m_nMtwmIni_SettingSection_ScanMode = 0;

            //Scan size item
            Label_ScanSize.Content = local.GetString("strScanSize");
            ComboBox_ScanSize.Items.Clear();
            // The order is fixed: 0 Auto, 1 A4, 2 A5, 3 B5, 4 Letter, 5 Custom, 6 name card, 7
            // long sheet. SetupUIGroupControlContent always hides 5 and shows 6 and 7 only for
            // ADF. ComboBox_Resolution_SelectionChanged hides 2 and 3 at the first resolution.
            string[] ScanSize = { local.GetString("strAuto"),"A4" , "A5" , "B5" , "Letter" , local.GetString("strCustom"),local.GetString("strNameCard"),local.GetString("strLongSheet")};
            for (int k = 0; k < ScanSize.Length; k++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = ScanSize[k];
                cbi.IsEnabled = true;
                ComboBox_ScanSize.Items.Add(cbi);
            }
            m_nMtwmIni_SettingSection_ScanSize = 0;

            // Resolution item
            Label_Resolution.Content = local.GetString("strResolution");
            ComboBox_Resolution.Items.Clear();
            for (int k = 0; k < m_nMtwmIni_SupportResolutionCount; k++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                // The values are strings, so the G format adds nothing: "300" becomes "300 dpi".
                // The loop relies on the array holding the declared count.
                string strValue = String.Format("{0:G} dpi", m_strScanUI_ScanResolution[k]);
                cbi.Content = strValue;
                cbi.IsEnabled = true;
                ComboBox_Resolution.Items.Add(cbi);
            }

            // File type
            Label_FileType.Content = local.GetString("strFileType");
            ComboBox_FileType.Items.Clear();
            string strMultiTiffItem = local.GetString("strMultiTiff") + "(*.tif)";
            // Positions 0 to 5 are the file-type values used throughout: 0 JPEG, 1 BMP, 2 TIFF, 3
            // multi-page TIFF, 4 PDF, 5 PNG.
            string[] FileType = { "JPEG(*.jpg)", "BMP(*.bmp)", "TIFF(*.tif)", strMultiTiffItem ,"PDF(*.pdf)", "PNG(*.png)"};
            for (int k = 0; k < FileType.Length; k++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = FileType[k];
                cbi.IsEnabled = true;
                ComboBox_FileType.Items.Add(cbi);
            }

            Console.WriteLine("SetupUIControlContent Initialize.");

            // With the source field just reset to 0, this lays out the flatbed group.
            SetupUIGroupControlContent();
        }

        /// <summary>
        /// Shows one of two layouts. Flatbed shows the sliders and preview button, hides the ADF
        /// check boxes, sizes 5 and up and multi-TIFF, shows resolutions 4 and up, and opens or
        /// activates the preview window. ADF shows the detection check boxes, hides the sliders and
        /// preview button, and closes the preview window. It also shows name card and long sheet,
        /// hides resolutions 4 and up, and offers multi-TIFF.
        /// </summary>
        private void SetupUIGroupControlContent()
        {
            //Item group box.
            groupScansource.Header = local.GetString("strProperties");
            btnScanDefault.Content = local.GetString("strDefault");

            if (m_nMtwmIni_SettingSection_ScanSource == 0) //Flatbed is selected
            {
                iPreviousSourceSelection = m_nMtwmIni_SettingSection_ScanSource;

                //Item group box.
                Group_Item.Header = local.GetString("strImageControl");

                //Brightness
                Label_Brightness.Content = local.GetString("strBrightness");
                Label_Brightness.Visibility = Visibility.Visible;
                Slider_Brightness.Value = m_nMtwmIni_SettingSection_Brightness;
                Slider_Brightness.Visibility = Visibility.Visible;
                TextBlock_Brightness.Text = m_nMtwmIni_SettingSection_Brightness.ToString();
                TextBlock_Brightness.Visibility = Visibility.Visible;

                //Contrast
                Label_Contrast.Content = local.GetString("strContrast");
                Label_Contrast.Visibility = Visibility.Visible;
                Slider_Contrast.Value = m_nMtwmIni_SettingSection_Contrast;
                Slider_Contrast.Visibility = Visibility.Visible;
                TextBlock_Contrast.Text = m_nMtwmIni_SettingSection_Contrast.ToString();
                TextBlock_Contrast.Visibility = Visibility.Visible;

                // Ultrasonic Multifeed detection Check
                if (bUltrasonic)
                    CheckBox_UltrasonicMultiFeedDetection.IsEnabled = true;
                else
                    CheckBox_UltrasonicMultiFeedDetection.IsEnabled = false;
                CheckBox_UltrasonicMultiFeedDetection.Content = local.GetString("strStopScanning");
                // In flatbed the multi-feed, blank-page, deskew and text check boxes are hidden;
                // their checked states are left as they are for when ADF is chosen.
                CheckBox_UltrasonicMultiFeedDetection.Visibility = Visibility.Hidden;
                CheckBox_StopScanWhenOverlap.Content = local.GetString("strStopScanning");
                CheckBox_StopScanWhenOverlap.Visibility = Visibility.Hidden;
                CheckBox_BlankPageRemoval.Content = local.GetString("strRemoveBlankPage");
                CheckBox_BlankPageRemoval.Visibility = Visibility.Hidden;

                CheckBox_AutoDeSkew.Content = local.GetString("strDeskew");
                CheckBox_AutoDeSkew.Visibility = Visibility.Hidden;
                CheckBox_TextEnhanced.Content = local.GetString("strTextEnhanced");
                CheckBox_TextEnhanced.Visibility = Visibility.Hidden;

                //Reset button
                btnReset.Visibility = Visibility.Visible;

                //Preview button
                lblBtnPreview.Content = local.GetString("strPreview");
                Button_Preview.Visibility = Visibility.Visible;

                //Scan button
                lblBtnScan.Content = local.GetString("strScan");
                Button_Scan.Visibility = Visibility.Visible;

                //SavePath button
                lblScanPath.Content = local.GetString("strSavePath");

                //Limit page size
                int nTempItem = 6;
                for (int k = nTempItem; k < ComboBox_ScanSize.Items.Count; k++)
                {
                    ComboBoxItem cmbSize = ComboBox_ScanSize.Items[k] as ComboBoxItem;
                    cmbSize.IsEnabled = false;
                    cmbSize.Visibility = Visibility.Collapsed;
                }

                nTempItem = 5;
                ComboBoxItem cmbSizeTemp = ComboBox_ScanSize.Items[nTempItem] as ComboBoxItem;
                cmbSizeTemp.IsEnabled = false;
                cmbSizeTemp.Visibility = Visibility.Collapsed;

                //Limit resolution
                cmbSizeTemp = ComboBox_Resolution.Items[4] as ComboBoxItem;
                cmbSizeTemp.IsEnabled = true;
                cmbSizeTemp.Visibility = Visibility.Visible;

                if (m_nMtwmIni_SupportResolutionCount > 5)
                {
                    for (int k = 5; k < m_nMtwmIni_SupportResolutionCount; k++)
                    {
                        cmbSizeTemp = ComboBox_Resolution.Items[k] as ComboBoxItem;
                        cmbSizeTemp.IsEnabled = true;
                        cmbSizeTemp.Visibility = Visibility.Visible;
                    }
                }

                //Not support multi-TIFF
                cmbSizeTemp = ComboBox_FileType.Items[3] as ComboBoxItem;
                cmbSizeTemp.IsEnabled = false;
                cmbSizeTemp.Visibility = Visibility.Collapsed;

                // Preview UI
                if (Prescan.previewUI == null)
                {
                    PreviewUI ImgPreview = new PreviewUI();
                    ImgPreview.Show();
                    Prescan.previewUI = ImgPreview;
                }
                else {
                    Prescan.previewUI.Activate();
                }

                Group_Item.Visibility = Visibility.Visible;

            }
            else if (m_nMtwmIni_SettingSection_ScanSource == 1 || m_nMtwmIni_SettingSection_ScanSource == 2)
            {
                // source is ADF
                if (iPreviousSourceSelection == 1 || iPreviousSourceSelection == 2)
                {
                    // Moving between simplex and duplex only records the new index, since the ADF
                    // layout is already in place.
                    iPreviousSourceSelection = m_nMtwmIni_SettingSection_ScanSource;
                    return;
                }

                iPreviousSourceSelection = m_nMtwmIni_SettingSection_ScanSource;
                //Item group box.
                Group_Item.Header = local.GetString("strDetection");

                //Brightness
                Label_Brightness.Content = local.GetString("strBrightness");
                Label_Brightness.Visibility = Visibility.Hidden;
                Slider_Brightness.Value = m_nMtwmIni_SettingSection_Brightness;
                Slider_Brightness.Visibility = Visibility.Hidden;
                TextBlock_Brightness.Text = m_nMtwmIni_SettingSection_Brightness.ToString();
                TextBlock_Brightness.Visibility = Visibility.Hidden;

                //Contrast
                Label_Contrast.Content = local.GetString("strContrast");
                Label_Contrast.Visibility = Visibility.Hidden;
                Slider_Contrast.Value = m_nMtwmIni_SettingSection_Contrast;
                Slider_Contrast.Visibility = Visibility.Hidden;
                TextBlock_Contrast.Text = m_nMtwmIni_SettingSection_Contrast.ToString();
                TextBlock_Contrast.Visibility = Visibility.Hidden;

                //ADF functionality
                if (bUltrasonic)
                {
                    CheckBox_UltrasonicMultiFeedDetection.Visibility = Visibility.Visible;
                }
                else
                {
                    CheckBox_UltrasonicMultiFeedDetection.Visibility = Visibility.Hidden;
                }
                CheckBox_UltrasonicMultiFeedDetection.Content = local.GetString("strStopScanning");
                CheckBox_StopScanWhenOverlap.Content = local.GetString("strStopScanning");
                CheckBox_StopScanWhenOverlap.Visibility = Visibility.Hidden;
                CheckBox_BlankPageRemoval.Content = local.GetString("strRemoveBlankPage");
                CheckBox_BlankPageRemoval.Visibility = Visibility.Visible;
                CheckBox_AutoDeSkew.Content = local.GetString("strDeskew");
                CheckBox_AutoDeSkew.Visibility = Visibility.Visible;
                CheckBox_TextEnhanced.Content = local.GetString("strTextEnhanced");
                CheckBox_TextEnhanced.Visibility = Visibility.Visible;

                // BlankPageRemoval check
                if (m_nMtwmIni_SettingSection_BlankPageRemoval == 0)
                    CheckBox_BlankPageRemoval.IsChecked = false;
                else
                    CheckBox_BlankPageRemoval.IsChecked = true;

                // AutoDeskew Check
                if (m_nMtwmIni_SettingSection_ScanSize != 0)
                {
                    // For a fixed page size, deskew is forced off and greyed out, and the check
                    // that follows therefore always clears the box. For Auto, the stored value is
                    // shown and the box stays usable.
                    m_nMtwmIni_SettingSection_AutoDeSkew = 0;
                    if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                        CheckBox_AutoDeSkew.IsChecked = false;
                    else
                        CheckBox_AutoDeSkew.IsChecked = true;

                    CheckBox_AutoDeSkew.IsEnabled = false;
                    CheckBox_AutoDeSkew.Foreground = System.Windows.Media.Brushes.LightGray;
                }
                else {
                    if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                        CheckBox_AutoDeSkew.IsChecked = false;
                    else
                        CheckBox_AutoDeSkew.IsChecked = true;

                    CheckBox_AutoDeSkew.IsEnabled = true;
                    CheckBox_AutoDeSkew.Foreground = System.Windows.Media.Brushes.Black;
                }

                //Reset button
                btnReset.Visibility = Visibility.Hidden;

                //Preview button
                lblBtnPreview.Content = local.GetString("strPreview");

                //Scan button
                lblBtnScan.Content = local.GetString("strScan");
                Button_Preview.Visibility = Visibility.Hidden;

                //Scan button
                lblBtnScan.Content = local.GetString("strScan");
                Button_Scan.Visibility = Visibility.Visible;

                //SavePath button
                lblScanPath.Content = local.GetString("strSavePath");

                // Preview UI
                if (Prescan.previewUI != null)
                {
                    // The preview window is closed for ADF, which has no preview button.
                    Prescan.previewUI.Close();
                }

                //Limit page size
                int nTempItem = 6;
                for (int k = nTempItem; k < ComboBox_ScanSize.Items.Count; k++)
                {
                    ComboBoxItem cmbSize = ComboBox_ScanSize.Items[k] as ComboBoxItem;
                    cmbSize.IsEnabled = true;
                    cmbSize.Visibility = Visibility.Visible;
                }

                nTempItem = 5;
                ComboBoxItem cmbSizeTemp = ComboBox_ScanSize.Items[nTempItem] as ComboBoxItem;
                cmbSizeTemp.IsEnabled = false;
                cmbSizeTemp.Visibility = Visibility.Collapsed;

                //Limit resolution
                cmbSizeTemp = ComboBox_Resolution.Items[4] as ComboBoxItem;
                cmbSizeTemp.IsEnabled = false;
                cmbSizeTemp.Visibility = Visibility.Collapsed;

                if (m_nMtwmIni_SupportResolutionCount > 5)
                {
                    for (int k = 5; k < m_nMtwmIni_SupportResolutionCount; k++)
                    {
                        cmbSizeTemp = ComboBox_Resolution.Items[k] as ComboBoxItem;
                        cmbSizeTemp.IsEnabled = false;
                        cmbSizeTemp.Visibility = Visibility.Collapsed;
                    }
                }
                // ADF hides resolutions 4 and up, so a stored index above 3 falls back to 1; for
                // example, 4 becomes 1.
                if (m_nMtwmIni_SettingSection_ScanResolution > 3)
                    m_nMtwmIni_SettingSection_ScanResolution = 1;

                //Support multi-TIFF
                cmbSizeTemp = ComboBox_FileType.Items[3] as ComboBoxItem;
                cmbSizeTemp.IsEnabled = true;
                cmbSizeTemp.Visibility = Visibility.Visible;

            }
            Console.WriteLine("SetupUIGroupControlContent Scan Source:{0:G}", m_nMtwmIni_SettingSection_ScanSource);
        }

        /// <summary>
        /// Pushes the stored choices into the controls. Source is set first so its layout, which
        /// hides or shows size and resolution items, is in place before the other indexes are
        /// chosen. Each assignment runs its selection handler, which may rewrite fields before the
        /// next line reads them.
        /// </summary>
        private void SetupUIControlSetting()
        {
            // The size handler turns deskew on for Auto; a stored Auto keeps the stored deskew.
            int nStoredAutoDeSkew = m_nMtwmIni_SettingSection_AutoDeSkew;
            // ScanSourceItem
            ComboBox_ScanSource.SelectedIndex = m_nMtwmIni_SettingSection_ScanSource;
            ComboBox_ScanMode.SelectedIndex = m_nMtwmIni_SettingSection_ScanMode;
            ComboBox_ScanSize.SelectedIndex = m_nMtwmIni_SettingSection_ScanSize;
            if (m_nMtwmIni_SettingSection_ScanSize == 0) m_nMtwmIni_SettingSection_AutoDeSkew = nStoredAutoDeSkew;
            ComboBox_Resolution.SelectedIndex = m_nMtwmIni_SettingSection_ScanResolution;

            ComboBox_FileType.SelectedIndex = m_nMtwmIni_SettingSection_FileType;

            Console.WriteLine("SetupUIControlSetting Source:{0:G} Mode:{1:G} Size:{2:G} Resolution:{3:G} FileType:{4:G}" ,
                m_nMtwmIni_SettingSection_ScanSource , 
                m_nMtwmIni_SettingSection_ScanMode ,
                m_nMtwmIni_SettingSection_ScanSize ,
                m_nMtwmIni_SettingSection_ScanResolution,
                m_nMtwmIni_SettingSection_FileType);

            // Auto brightness and contrast greys out both slider rows; a value of 0 leaves them
            // usable.
            if (m_nMtwmIni_SettingSection_AutoBrightnessContrast == 0)
            {
                Label_Brightness.IsEnabled = true;
                Slider_Brightness.IsEnabled = true;
                TextBlock_Brightness.IsEnabled = true;
                Label_Contrast.IsEnabled = true;
                Slider_Contrast.IsEnabled = true;
                TextBlock_Contrast.IsEnabled = true;
            }
            else {
                Label_Brightness.IsEnabled = false;
                Slider_Brightness.IsEnabled = false;
                TextBlock_Brightness.IsEnabled = false;
                Label_Contrast.IsEnabled = false;
                Slider_Contrast.IsEnabled = false;
                TextBlock_Contrast.IsEnabled = false;
            }

            // In line-art mode the contrast slider is disabled. For other modes this re-enables
            // it, and it runs after the block above.
            if (m_nMtwmIni_SettingSection_ScanMode == 2)  // lineArt
            {
                Slider_Contrast.IsEnabled = false;
                Slider_Contrast.Foreground = System.Windows.Media.Brushes.LightGray; ;
            }
            else {
                Slider_Contrast.IsEnabled = true;
                Slider_Contrast.Foreground = System.Windows.Media.Brushes.Black;
            }


            // Ultrasonic detection setting state
            if (bUltrasonic)
            {
                CheckBox_UltrasonicMultiFeedDetection.IsEnabled = true;
            }
            else
            {
                // Without an ultrasonic sensor, detection is forced off and its box disabled, so a
                // stored 1 is neither shown nor written back by Window_Closed.
                CheckBox_UltrasonicMultiFeedDetection.IsEnabled = false;
                m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 0;
            }          

            if (m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 0)
                CheckBox_UltrasonicMultiFeedDetection.IsChecked = false;
            else
                CheckBox_UltrasonicMultiFeedDetection.IsChecked = true;

            // StopScanWhenOverlap: Stop scan when multi-feed is detected
            if (m_nMtwmIni_SettingSection_StopScanWhenOverlap == 0)
                CheckBox_StopScanWhenOverlap.IsChecked = false;
            else
                CheckBox_StopScanWhenOverlap.IsChecked = true;

            // BlankPageRemoval check
            if (m_nMtwmIni_SettingSection_BlankPageRemoval == 0)
                CheckBox_BlankPageRemoval.IsChecked = false;
            else
                CheckBox_BlankPageRemoval.IsChecked = true;

            // AutoDeskew Check
            if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                CheckBox_AutoDeSkew.IsChecked = false;
            else
                CheckBox_AutoDeSkew.IsChecked = true;

            if (m_nMtwmIni_SettingSection_TextEnhanced == 0)
                CheckBox_TextEnhanced.IsChecked = false;
            else
                CheckBox_TextEnhanced.IsChecked = true;

            // Stop-on-overlap can be changed only while detection is checked;
            // CheckBox_UltrasonicMultiFeedDetection_Click keeps this in step afterwards.
            if(CheckBox_UltrasonicMultiFeedDetection.IsChecked == true)
            {
                CheckBox_StopScanWhenOverlap.IsEnabled = true;
            }
            else 
            { 
                CheckBox_StopScanWhenOverlap.IsEnabled = false;
            }

        }

        /// <summary>
        /// Places the window so its right edge sits at the screen centre. On a 1920 by 1080 screen,
        /// Left is 960 - 353 = 607 and Top is (1080 - 615) / 2 = 232.5. winOnMoving later docks the
        /// preview window 10 pixels right of this one. The remaining margins are offsets inside
        /// each control's parent.
        /// </summary>
        private void SetupUIControlPosition() 
        {
            double dScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double dScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            //Adjust UI Setting Paramters.
            //ScanSourceWindow Width Left Height Top
            int iScanSourceWindowWidth = 353;
            int iScanSourceWindowHeight = 615;

            this.Left = dScreenWidth / 2 - iScanSourceWindowWidth;
            this.Top = (dScreenHeight - iScanSourceWindowHeight) / 2;
            this.Width = iScanSourceWindowWidth;
            this.Height = iScanSourceWindowHeight;
    
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            
            int iScanSourceGroupMarginLeft = 20;
            int iScanSourceGroupMarginTop = 60;
            int iGroupItemWidth = 306;
            int iGroupItemHeight = 146;
            Group_Item.Margin = new System.Windows.Thickness(iScanSourceGroupMarginLeft, iScanSourceGroupMarginTop, 0, 0);
            Group_Item.Width = iGroupItemWidth;
            Group_Item.Height = iGroupItemHeight;


            //Slider Location
            int iSliderLabelMarginLeft = 4;
            int iSliderLabelMarginTop = 0;
            int iSliderMarginLeft = 4;
            int iSliderMarginTop = 20;
            int iSliderWidth = 228;
            int iSliderHeight = 24;
            Label_Brightness.Margin = new System.Windows.Thickness(iSliderLabelMarginLeft, iSliderLabelMarginTop, 0, 0);
            Slider_Brightness.Margin = new System.Windows.Thickness(iSliderMarginLeft, iSliderMarginTop, 0, 0);
            Slider_Brightness.Width = iSliderWidth;
            Slider_Brightness.Height = iSliderHeight;

           //Brightness Textblock
            int iTextBlockMarginLeft = 136;
            int iTextBlockMarginTop = 20;
            int iTextBlockWidth = 40;
            int iTextBlockHeight = 24;
            TextBlock_Brightness.Margin = new System.Windows.Thickness(iTextBlockMarginLeft, iTextBlockMarginTop, 0, 0);
            TextBlock_Brightness.Width = iTextBlockWidth;
            TextBlock_Brightness.Height = iTextBlockHeight;

            // Contrast position
            int iContrastGroupMargin = 46;
            int iContrastSliderMarginLeft = 4;
            int iContrastSliderMarginTop = 66;
            int iContrastSliderWidth = 228;
            int iContrastSliderHeight = 24;
            Label_Contrast.Margin = new System.Windows.Thickness(iSliderLabelMarginLeft, iContrastGroupMargin, 0, 0);
            Slider_Contrast.Margin = new System.Windows.Thickness(iContrastSliderMarginLeft, iContrastSliderMarginTop, 0, 0);
            Slider_Contrast.Width = iContrastSliderWidth;
            Slider_Contrast.Height = iContrastSliderHeight;

            int iContrastTextBlockMarginLeft = 136;
            int iContrastTextBlockMarginTop = 66;
            int iContrastTextBlockWidth = 40;
            int iContrastTextBlockHeight = 24;
            TextBlock_Contrast.Margin = new System.Windows.Thickness(iContrastTextBlockMarginLeft, iContrastTextBlockMarginTop, 0, 0);
            TextBlock_Contrast.Width = iContrastTextBlockWidth;
            TextBlock_Contrast.Height = iContrastTextBlockHeight;

            //ResetButtonLabel Location
            int iResetButtonMarginLeft = 4;
            int iResetButtonMarginTop = 96;
            int iResetButtonWidth = 80;
            int iResetButtonHeight = 24;
            btnReset.Margin = new System.Windows.Thickness(iResetButtonMarginLeft, iResetButtonMarginTop, 0, 0);
            btnReset.Width = iResetButtonWidth;
            btnReset.Height = iResetButtonHeight;

            // - Auto Brightness Contrast
            int iAutoBrightMarginLeft = 14;
            int iAutoBrightMarginTop = 102;
            CheckBox_AutoBrightnessContrast.Margin = new System.Windows.Thickness(iAutoBrightMarginLeft, iAutoBrightMarginTop, 0, 0);

            // Ultrasonic
            int iUltrasonicMarginLeft = 10;
            int iUltrasonicMarginTop = 70;
            CheckBox_UltrasonicMultiFeedDetection.Margin = new System.Windows.Thickness(iUltrasonicMarginLeft, iUltrasonicMarginTop, 0, 0);
            int iStopScanWhenOverlapMarginLeft = 40;
            int iStopScanWhenOverlapMarginTop = 30;
            CheckBox_StopScanWhenOverlap.Margin = new System.Windows.Thickness(iStopScanWhenOverlapMarginLeft, iStopScanWhenOverlapMarginTop, 0, 0);

            // BlankPageRemoval
            int iBlankPageRemovalMarginLeft = 10;
            int iBlankPageRemovalMarginTop = 40;
            CheckBox_BlankPageRemoval.Margin = new System.Windows.Thickness(iBlankPageRemovalMarginLeft, iBlankPageRemovalMarginTop, 0, 0);

            //AutoDeSkew
            int iAutoDeSkewMarginLeft = 10;
            int iAutoDeSkewMarginTop = 10;
            CheckBox_AutoDeSkew.Margin = new System.Windows.Thickness(iAutoDeSkewMarginLeft, iAutoDeSkewMarginTop, 0, 0);
            //Text_Enhanced
            int iTextEnhancedMarginLeft = 10;
            int iTextEnhancedMarginTop = 100;
            // Without the ultrasonic check box, text enhancement moves up from 100 to 70, which is
            // the ultrasonic box's own top margin.
            if (bUltrasonic == false)
                iTextEnhancedMarginTop = 70;
            CheckBox_TextEnhanced.Margin = new System.Windows.Thickness(iTextEnhancedMarginLeft, iTextEnhancedMarginTop, 0, 0);

            //Preview button
            int iPreviewButtonMarginLeft = 14;
            int iPreviewButtonMarginTop = 446;
            int iPreviewButtonWidth = 160;
            int iPreviewButtonHeight = 76 ;
            Button_Preview.Margin = new System.Windows.Thickness(iPreviewButtonMarginLeft, iPreviewButtonMarginTop, 0, 0);
            Button_Preview.Width = iPreviewButtonWidth;
            Button_Preview.Height = iPreviewButtonHeight;

            // Scan Button.
            int iScanButtonMarginLeft = 176;
            int iScanButtonMarginTop = 446;
            int iScanButtonWidth = 160;
            int iScanButtonHeight = 76;
            Button_Scan.Margin = new System.Windows.Thickness(iScanButtonMarginLeft, iScanButtonMarginTop, 0, 0);
            Button_Scan.Width = iScanButtonWidth;
            Button_Scan.Height = iScanButtonHeight;

            //Save Path information
            int iScanPathLabelMarginLeft = 23;
            int iScanPathLabelMarginTop = 402;
            int iScanPathLabelWidth = 84;
            int iScanPathLabelHeight = 24;
            lblScanPath.Margin = new System.Windows.Thickness(iScanPathLabelMarginLeft, iScanPathLabelMarginTop, 0, 0);
            lblScanPath.Width = iScanPathLabelWidth;
            lblScanPath.Height = iScanPathLabelHeight;

            int iScanPathMarginLeft = 112;
            int iScanPathMarginTop = 402;
            int iScanPathWidth = 183;
            int iScanPathHeight = 36;
            txtScanPath.Margin = new System.Windows.Thickness(iScanPathMarginLeft, iScanPathMarginTop, 0, 0);
            txtScanPath.Width = iScanPathWidth;
            txtScanPath.Height = iScanPathHeight;

            int iBrowserButtonMarginLeft = 295;
            int iBrowserButtonMarginTop = 402;
            int iBrowserButtonWidth = 30;
            int iBrowserButtonHeight = 24;
            btnBrowser.Margin = new System.Windows.Thickness(iBrowserButtonMarginLeft, iBrowserButtonMarginTop, 0, 0);
            btnBrowser.Width = iBrowserButtonWidth;
            btnBrowser.Height = iBrowserButtonHeight;
        }

        /// <summary>
        /// Keeps the file-type list consistent with source, mode and resolution, and changes the
        /// selection when the current type is not allowed. Setting SelectedIndex here runs
        /// ComboBox_FileType_SelectionChanged, which stores the same value. Example: 1200 dpi gray
        /// with PDF selected switches to JPEG and hides PDF; in line art it switches to BMP
        /// instead.
        /// </summary>
        private void ChangeFileType() {
            // A SelectedIndex of -1 is treated as the first resolution. The string must parse as
            // an integer or Convert.ToInt32 throws.
            if (m_nMtwmIni_SettingSection_ScanResolution < 0)
                m_nMtwmIni_SettingSection_ScanResolution = 0;
            int nScanResol = System.Convert.ToInt32(m_strScanUI_ScanResolution[m_nMtwmIni_SettingSection_ScanResolution]);

            if (m_nMtwmIni_SettingSection_ScanSource == 0) 
            {
                //ADF still support Multi-TIFF and Multi-PDF.
                if (m_nMtwmIni_SettingSection_FileType == 3)
                {
                    // Flatbed does not offer multi-page TIFF, so a stored multi-TIFF choice falls
                    // back to single-page TIFF (2).
                    m_nMtwmIni_SettingSection_FileType = 2;
                    //change to TIFF.
                    ComboBox_FileType.SelectedIndex = m_nMtwmIni_SettingSection_FileType;
                }
            }

            ComboBoxItem cmbFileType = ComboBox_FileType.Items[0] as ComboBoxItem;        // JPG item
            ComboBoxItem cmbFileType1 = ComboBox_FileType.Items[1] as ComboBoxItem;        // BMP item

            // Line art hides JPEG and moves a JPEG choice to BMP; other modes show both.
            if (m_nMtwmIni_SettingSection_ScanMode == 2)  // lineart
            {
                if (m_nMtwmIni_SettingSection_FileType == 0) // JPEG
                 {
                     m_nMtwmIni_SettingSection_FileType = 1;
                     ComboBox_FileType.SelectedIndex = 1;
                }

                cmbFileType.IsEnabled = false;
                cmbFileType.Visibility = Visibility.Collapsed;

                cmbFileType1.IsEnabled = true;
                cmbFileType1.Visibility = Visibility.Visible;
            } 
            else 
            {
                cmbFileType.IsEnabled = true;
                cmbFileType.Visibility = Visibility.Visible;

                cmbFileType1.IsEnabled = true;
                cmbFileType1.Visibility = Visibility.Visible;
            }

           
            // Above 600 dpi PDF is not supported
            ComboBoxItem cmbFileTypePDFItem = ComboBox_FileType.Items[4] as ComboBoxItem;  
            // The cut-off is strictly above 600 dpi: 600 keeps PDF, while 1200 hides it.
            if (nScanResol > 600)
            {
                if (m_nMtwmIni_SettingSection_FileType == 4)
                {
                    if (m_nMtwmIni_SettingSection_ScanMode == 2)
                    {
                        m_nMtwmIni_SettingSection_FileType = 1;
                        ComboBox_FileType.SelectedIndex = 1;
                    }
                    else
                    {
                        m_nMtwmIni_SettingSection_FileType = 0;
                        ComboBox_FileType.SelectedIndex = 0;
                    }
                }

                cmbFileTypePDFItem.IsEnabled = false;
                cmbFileTypePDFItem.Visibility = Visibility.Collapsed;

            }
            else
            {
                cmbFileTypePDFItem.IsEnabled = true;
                cmbFileTypePDFItem.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Stores the new mode, resets the sliders on a real change, reapplies the file-type rules
        /// and switches the preview image. A selection outside 0 to 2 is changed to 0 only while a
        /// preview exists.
        /// </summary>
        private void ComboBox_ScanMode_SelectionChanged(object sender , SelectionChangedEventArgs e) {
            if (bWinLoadFinished != true) return;
            int nIndex;
            int nPrevScanMode = 2;

            nIndex = ComboBox_ScanMode.SelectedIndex;
            if (m_nMtwmIni_SettingSection_ScanSource < 0)
                m_nMtwmIni_SettingSection_ScanSource = 0;

            if (m_nMtwmIni_SettingSection_ScanSource == 0) 
            {
                // nPrevScanMode is worked out only while a preview exists. The contrast lock below
                // follows nPrevScanMode, not nIndex.
                if (Prescan.previewUI != null)
                {
                    if (nIndex == 0) nPrevScanMode = 2;  // 0:color , we set 2 (color)
                    else if (nIndex == 1) nPrevScanMode = 1;  // 1:gray,  we set 1 (gray)
                    else if (nIndex == 2) nPrevScanMode = 0;  // 2:lineart, we set 0 (lineart)
                    else 
                    {
                        nIndex = 0;
                        nPrevScanMode = 2;
                    }
                }

                if (nPrevScanMode == 0)  // lineart
                {
                    Slider_Contrast.IsEnabled = false;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.LightGray;;
                }
                else {
                    Slider_Contrast.IsEnabled = true;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.Black;
                }
            } 
            else 
            {
                if (Prescan.previewUI != null)
                {
                    if (nIndex == 0) nPrevScanMode = 2;  // 0:color , we set 2 (color)
                    else if (nIndex == 1) nPrevScanMode = 1;  // 1:gray,  we set 1 (gray)
                    else if (nIndex == 2) nPrevScanMode = 0;  // 2:lineart, we set 0 (lineart)
                    else
                    {
                        nIndex = 0;
                        nPrevScanMode = 2;
                    }
                }
            }


            // Compared before the field is updated, so this sees the previous mode. Zeroing the
            // sliders runs their value handlers.
            if (m_nMtwmIni_SettingSection_ScanMode != nIndex)
            {
                Slider_Brightness.Value = 0;
                Slider_Contrast.Value = 0;
            }

            m_nMtwmIni_SettingSection_ScanMode = nIndex;

            Console.WriteLine("ComboBox_ScanMode {0:G}" , m_nMtwmIni_SettingSection_ScanMode);
            // Called after the field is updated, so the line-art and PDF rules use the new mode.
            ChangeFileType();

            // The preview shows its stored image for the new mode, then both sliders are zeroed if
            // either is not already at zero.
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.DisplayPreviewImageByScanMode(nPrevScanMode);
                if (Slider_Brightness.Value != 0 || Slider_Contrast.Value != 0)
                {
                    Slider_Brightness.Value = 0;
                    Slider_Contrast.Value = 0;
                }
            }
        }

        /// <summary>
        /// Applies a source change. On leaving flatbed the resolution drops to index 1, the sliders
        /// are zeroed and the contrast slider follows the mode. The field is stored before
        /// SetupUIGroupControlContent, which lays out from it. ChangeFileType runs last so the
        /// flatbed multi-TIFF rule sees the new source.
        /// </summary>
        private void ComboBox_ScanSource_SelectionChanged(object sender , SelectionChangedEventArgs e) {
            if (bWinLoadFinished != true) return;
            int nIndex = ComboBox_ScanSource.SelectedIndex;

            if ( m_nMtwmIni_SettingSection_ScanSource != nIndex)
            {
                if ((m_nMtwmIni_SettingSection_ScanSource == 0) && (nIndex != 0))
                {
                    // This selection runs the resolution handler while the source field still
                    // holds the old value.
                    m_nMtwmIni_SettingSection_ScanResolution = 1; // default 300 dpi
                    ComboBox_Resolution.SelectedIndex = m_nMtwmIni_SettingSection_ScanResolution;
                }

                Slider_Brightness.Value = 0;
                Slider_Contrast.Value = 0;

                if (m_nMtwmIni_SettingSection_ScanMode == 2)  // lineart
                {
                    Slider_Contrast.IsEnabled = false;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.LightGray; ;
                }
                else {
                    Slider_Contrast.IsEnabled = true;
                    Slider_Contrast.Foreground = System.Windows.Media.Brushes.Black;
                }
            }

            m_nMtwmIni_SettingSection_ScanSource = nIndex;
            SetupUIGroupControlContent();

            // Redraws the preview for the current mode, using the same reversed numbering as
            // Window_Loaded.
            if (Prescan.previewUI != null)
            {
                int nModeIndex = 2;

                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 0) nModeIndex = 2;  // color
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 1) nModeIndex = 1;  // gray
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2) nModeIndex = 0;  // lineart
                Prescan.previewUI.DisplayPreviewImageByScanMode(nModeIndex);
            }
            ChangeFileType();

            this.Focus();
        }

        /// <summary>
        /// Stores the page size and ties deskew to it. Auto (0) turns deskew on and enables its
        /// box; every fixed size turns it off and greys it out. When a preview exists, it is
        /// cropped to the rectangle CScanSize computes for the paper name at the same index, so
        /// m_strScanUI_ScanSize needs an entry for each selectable position.
        /// </summary>
        private void ComboBox_ScanSize_SelectionChanged(object sender , SelectionChangedEventArgs e) {
            if (bWinLoadFinished != true) return;
            int nIndex = ComboBox_ScanSize.SelectedIndex;
            Console.WriteLine("ComboBox_ScanSize {0:G}" , nIndex);

            // A negative index, meaning nothing is selected, is treated as Auto.
            if (nIndex < 0)
                nIndex = 0;
            m_nMtwmIni_SettingSection_ScanSize = nIndex;

            if (m_nMtwmIni_SettingSection_ScanSize != 0)
            {
                m_nMtwmIni_SettingSection_AutoDeSkew = 0;
                if (m_nMtwmIni_SettingSection_AutoDeSkew == 0)
                    CheckBox_AutoDeSkew.IsChecked = false;
                else
                    CheckBox_AutoDeSkew.IsChecked = true;

                CheckBox_AutoDeSkew.IsEnabled = false;
                CheckBox_AutoDeSkew.Foreground = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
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
                Rect cropRect= m_ScanSize.ToCrop(m_strScanUI_ScanSize[m_nMtwmIni_SettingSection_ScanSize]);
                Prescan.previewUI.ScanSizeCrop(cropRect.X, cropRect.Y, cropRect.Width, cropRect.Height);
            }
        }

        /// <summary>
        /// Stores the resolution. At the first resolution it hides A5 and B5 (positions 2 and 3),
        /// moving a selection of either to Auto; that runs the size handler and so turns deskew on.
        /// Any other index, including -1, shows both again.
        /// </summary>
        private void ComboBox_Resolution_SelectionChanged(object sender , SelectionChangedEventArgs e) {
            if (bWinLoadFinished != true) return;
            int nIndex = ComboBox_Resolution.SelectedIndex;
            m_nMtwmIni_SettingSection_ScanResolution = nIndex;

            ComboBoxItem cmbSizeTemp = ComboBox_ScanSize.Items[2] as ComboBoxItem;
            ComboBoxItem cmbSizeTemp1 = ComboBox_ScanSize.Items[3] as ComboBoxItem;

            if (nIndex == 0)
            {                
                if (m_nMtwmIni_SettingSection_ScanSize == 2 || m_nMtwmIni_SettingSection_ScanSize == 3)
                    ComboBox_ScanSize.SelectedIndex = 0;

                cmbSizeTemp.IsEnabled = false;
                cmbSizeTemp1.IsEnabled = false;
                cmbSizeTemp.Visibility = Visibility.Collapsed;
                cmbSizeTemp1.Visibility = Visibility.Collapsed;
            }
            else
            {
                cmbSizeTemp.IsEnabled = true;
                cmbSizeTemp1.IsEnabled = true;
                cmbSizeTemp.Visibility = Visibility.Visible;
                cmbSizeTemp1.Visibility = Visibility.Visible;
            }

            // Resolution decides the PDF limit, so the file-type rules run again.
            ChangeFileType();
            Console.WriteLine("change resolution {0:G}" , nIndex);
        }

        /// <summary>
        /// Stores the file type as selected; -1 means nothing is selected.
        /// </summary>
        private void ComboBox_FileType_SelectionChanged(object sender , SelectionChangedEventArgs e) {
            if (bWinLoadFinished != true) return;
            int nIndex = ComboBox_FileType.SelectedIndex;
            m_nMtwmIni_SettingSection_FileType = nIndex;

            Console.WriteLine("change File Type {0:G}" , m_nMtwmIni_SettingSection_FileType);
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a frozen WPF image by encoding it to PNG in memory and
        /// decoding it. The decode runs on the application's dispatcher when this is called from
        /// another thread. A null bitmap throws ArgumentNullException, and any failure while
        /// encoding or decoding returns null.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            if (Application.Current.Dispatcher == null)
                return null;

            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    // The stream is passed into the invoked call, and the using block disposes it
                    // only after that call has returned.
                    return InvokeRequired ?
                        (System.Windows.Media.Imaging.BitmapSource)Application.Current.Dispatcher.Invoke(
                            new Func<System.IO.Stream, BitmapSource>(CreateBitmapSourceFromBitmap),
                            System.Windows.Threading.DispatcherPriority.Normal, memoryStream) :
                        CreateBitmapSourceFromBitmap(memoryStream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether invocation is required.
       /// </summary>
        private static bool InvokeRequired
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so this is true on any
            // thread other than the one that owns the application.
            get { return System.Windows.Threading.Dispatcher.CurrentDispatcher != Application.Current.Dispatcher; }
        }

        /// <summary>
        /// The OnLoad cache option reads the whole stream before returning, so the caller may
        /// dispose it. Freezing makes the result readable from any thread.
        /// </summary>
        static System.Windows.Media.Imaging.BitmapSource CreateBitmapSourceFromBitmap(Stream stream)
        {
            var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
            var writeable = new System.Windows.Media.Imaging.WriteableBitmap(decoder.Frames.Single());
            writeable.Freeze();

            return writeable;
        }

        #region ----- Image Process

        /// <summary>
        /// Adds brightness to each colour channel in 0-255 units, stretches the result around
        /// mid-grey by ((127 + contrast) / 127) squared, and clamps to 0-255. Example: channel 100,
        /// brightness 20 and contrast 127 give ((120 / 255 - 0.5) * 4 + 0.5) * 255 = 97.5, stored
        /// as 97. The source bitmap is only read, and the caller owns both bitmaps.
        /// </summary>
        public static System.Drawing.Bitmap SetBrightnessAndContrast(Bitmap sourceBitmap, int contrast, int brightness)
        {
            // Get source bitmap pixel data.
            System.Drawing.Imaging.BitmapData sourceData = sourceBitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // With 32bpp ARGB the stride is exactly four bytes per pixel, so the buffer holds no
            // row padding and the step of 4 visits every pixel.
            byte[] pixelBuffer = new byte[sourceData.Stride * sourceData.Height];

            System.Runtime.InteropServices.Marshal.Copy(sourceData.Scan0, pixelBuffer, 0, pixelBuffer.Length);
            sourceBitmap.UnlockBits(sourceData);

            // Contrast 0 gives a factor of 1, 127 gives 4, and -127 gives 0, which turns every
            // channel into 127. Squaring makes -254 give 1 again.
            double contrastLevel = Math.Pow(((double)(127 + contrast)) / 127, 2);
            double blue = 0;
            double green = 0;
            double red = 0;

            // In memory the bytes are blue, green, red and alpha; alpha at k + 3 is copied back
            // unchanged.
            for (int k = 0; (k + 4) <= pixelBuffer.Length; k += 4)
            {
                blue =  (((pixelBuffer[k] + brightness) / 255D - 0.5) * contrastLevel + 0.5) * 255;
                green = (((pixelBuffer[k + 1] + brightness) / 255D - 0.5) * contrastLevel + 0.5) * 255;
                red =  (((pixelBuffer[k + 2] + brightness) / 255D - 0.5) * contrastLevel + 0.5) * 255;


                // Clamping keeps each value inside 0-255 before the byte cast. A brightness of 100
                // on a channel of 200 would otherwise reach 300.
                if (blue > 255) { blue = 255; }
                else if (blue < 0) { blue = 0; }
                if (green > 255) { green = 255; }
                else if (green < 0) { green = 0; }
                if (red > 255) { red = 255; }
                else if (red < 0) { red = 0; }

                pixelBuffer[k] = (byte)blue;
                pixelBuffer[k + 1] = (byte)green;
                pixelBuffer[k + 2] = (byte)red;
            }

            // A new Bitmap defaults to 32bpp ARGB, which matches the locked format, so the buffer
            // copies straight back.
            Bitmap resultBitmap = new Bitmap(sourceBitmap.Width, sourceBitmap.Height);
            System.Drawing.Imaging.BitmapData resultData = resultBitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, resultBitmap.Width, resultBitmap.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            System.Runtime.InteropServices.Marshal.Copy(pixelBuffer, 0, resultData.Scan0, pixelBuffer.Length);
            resultBitmap.UnlockBits(resultData);

            return resultBitmap;
        }

        /// <summary>
        /// Produces a 1-bit image by testing each pixel's green byte against the threshold: values
        /// strictly above it set the pixel's bit, all others leave it clear. With threshold 128,
        /// green 129 sets the bit and 128 does not. The brightness slider passes 128 minus its
        /// value, so brightness 20 lowers the threshold to 108.
        /// </summary>
        public static Bitmap ColorConvertTo1Bit(Bitmap input, int nThreshold)
        {
            // The masks run from the most significant bit down. Pixel x lands in byte x / 8 under
            // mask arrBit[x % 8], so x = 9 sets 64 in byte 1.
            byte[] arrBit = new byte[] { 128, 64, 32, 16, 8, 4, 2, 1 };
            Bitmap output = new Bitmap(input.Width, input.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            // Green values are copied into this array first, so the input can be unlocked before
            // the output is locked.
            byte[,] arr = new byte[input.Width, input.Height];
            {
                // Locking as 24bpp makes GDI+ supply three bytes per pixel in blue, green, red
                // order whatever the input format, so x * 3 + 1 is green.
                System.Drawing.Imaging.BitmapData data = input.LockBits(new System.Drawing.Rectangle(0, 0, input.Width, input.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                try
                {
                    IntPtr ptr = data.Scan0;
                    byte[] rgbValues = new byte[data.Stride];
                    for (int y = 0; y < data.Height; y++, ptr += data.Stride)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, rgbValues.Length);
                        for (int x = 0; x < input.Width; x++)
                        {
                            arr[x, y] = rgbValues[x * 3 + 1];
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                    throw ex;
                }
                finally
                {
                    input.UnlockBits(data);
                }
            }
            {
                System.Drawing.Imaging.BitmapData data = output.LockBits(new System.Drawing.Rectangle(0, 0, output.Width, output.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                try
                {
                    IntPtr ptr = data.Scan0;
                    for (int y = 0; y < data.Height; y++, ptr += data.Stride)
                    {
                        // A fresh zeroed row for every line, so only bits above the threshold need
                        // to be set.
                        byte[] rgbValues = new byte[data.Stride];
                        {
                            for (int x = 0; x < input.Width; x++)
                            {
                                if (arr[x, y] > nThreshold)
                                    rgbValues[x / 8] |= arrBit[x % 8];
                            }
                        }
                        System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr, data.Stride);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                    throw ex;
                }
                finally
                {
                    output.UnlockBits(data);
                }
            }
            return output;
        }
        /// <summary>
        /// Converts a WPF image to a GDI+ bitmap by encoding it as BMP into memory and decoding
        /// that stream.
        /// </summary>
        private Bitmap BitmapFromBitmapSource(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            Bitmap bitmap;
            using (var outStream = new MemoryStream())
            {
                System.Windows.Media.Imaging.BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new Bitmap(outStream);
            }
            return bitmap;
        }

        /// <summary>
        /// Needs Prescan.previewUI to exist; the caller owns the returned bitmap.
        /// </summary>
        private Bitmap GetPreviewImage()
        {
            System.Windows.Media.Imaging.BitmapSource bitmapSource = Prescan.previewUI.GetThePreviewImage();
            return BitmapFromBitmapSource(bitmapSource);
        }

        /// <summary>
        /// Rounds the slider value half away from zero (12.6 gives 13, -12.6 gives -13, 12.4 gives
        /// 12), shows it, stores it and re-renders the preview on every change. Line art uses the
        /// 1-bit conversion with threshold 128 minus the brightness. Other modes use
        /// SetBrightnessAndContrast with the contrast slider's value truncated, not rounded.
        /// </summary>
        private void Slider_Brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double dVal = Slider_Brightness.Value;
            if (dVal > 0.0)
                dVal += 0.5;
            else
                dVal -= 0.5;

            int iVal = (int)dVal;
            TextBlock_Brightness.Text = iVal.ToString();
            m_nMtwmIni_SettingSection_Brightness = iVal;
            sliderValueChanged = true;

            Bitmap img = GetPreviewImage();
            Bitmap cntImg;
            int iConvert = (int)Slider_Contrast.Value;
            if (ComboBox_ScanMode.SelectedIndex != 2)  // Not Lineart
            {
                cntImg = SetBrightnessAndContrast(img, iConvert, iVal);
            }
            else
            {
                cntImg = ColorConvertTo1Bit(img, 128 - iVal);
            }
            Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(cntImg);
            img.Dispose();
            cntImg.Dispose();
        }

        /// <summary>
        /// Uses the same rounding as the brightness handler. It always calls
        /// SetBrightnessAndContrast, with the brightness slider's value truncated.
        /// </summary>
        private void Slider_Contrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double dVal = Slider_Contrast.Value;
            if (dVal > 0.0)
                dVal += 0.5;
            else
                dVal -= 0.5;

            int iVal = (int)dVal;
            TextBlock_Contrast.Text = iVal.ToString();
            m_nMtwmIni_SettingSection_Contrast = iVal;
            sliderValueChanged = true;
            Bitmap img = GetPreviewImage();
            Bitmap cntImg = SetBrightnessAndContrast(img, iVal, (int)Slider_Brightness.Value);
            Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(cntImg);
            img.Dispose();
            cntImg.Dispose();
        }

        #endregion
        /// <summary>
        /// Blocks any typed text that Convert.ToInt32 cannot parse by marking the input handled:
        /// "5" passes, while "a" or a lone "-" is rejected.
        /// </summary>
        private void TextBlock_Brightness_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int i_Val = Convert.ToInt32(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same integer filter for the contrast text box.
        /// </summary>
        private void TextBlock_Contrast_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int i_Val = Convert.ToInt32(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        private void CheckBox_AutoBrightnessContrast_Click(object sender , RoutedEventArgs e) {
            if (CheckBox_AutoBrightnessContrast.IsChecked == true)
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
        /// Stop-on-overlap is enabled only while detection is checked. Unchecking detection leaves
        /// the stored stop-on-overlap value, which ReadMtwmIni_SettingSectionNameItem clears on the
        /// next load when the device has ultrasonic support.
        /// </summary>
        private void CheckBox_UltrasonicMultiFeedDetection_Click(object sender , RoutedEventArgs e) {
            if (CheckBox_UltrasonicMultiFeedDetection.IsChecked == true)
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

        private void CheckBox_StopScanWhenOverlap_Click(object sender , RoutedEventArgs e) 
        {
            if (CheckBox_StopScanWhenOverlap.IsChecked == true)
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 1;
            else
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
        }

        private void CheckBox_BlankPageRemoval_Click(object sender , RoutedEventArgs e) {
            if (CheckBox_BlankPageRemoval.IsChecked == true)
                m_nMtwmIni_SettingSection_BlankPageRemoval = 1;
            else
                m_nMtwmIni_SettingSection_BlankPageRemoval = 0;
        }

        /// <summary>
        /// The size handler also writes this field: picking a fixed size clears it, and picking
        /// Auto sets it to 1.
        /// </summary>
        private void CheckBox_AutoDeSkew_Click(object sender , RoutedEventArgs e) {
            if (CheckBox_AutoDeSkew.IsChecked == true)
                m_nMtwmIni_SettingSection_AutoDeSkew = 1;
            else
                m_nMtwmIni_SettingSection_AutoDeSkew = 0;
        }

        private void CheckBox_TextEnhanced_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox_TextEnhanced.IsChecked == true)
                m_nMtwmIni_SettingSection_TextEnhanced = 1;
            else
                m_nMtwmIni_SettingSection_TextEnhanced = 0;
        }

        /// <summary>
        /// Zeroes both sliders and their fields, then redraws the preview unadjusted, or as a 1-bit
        /// image at threshold 128 in line art. Setting the slider values runs their value handlers
        /// first, so the preview may be rendered more than once.
        /// </summary>
        private void btnReset_Click(object sender , RoutedEventArgs e) 
        {
            Slider_Contrast.Value = 0;
            Slider_Brightness.Value = 0;
            m_nMtwmIni_SettingSection_Contrast = 0;
            m_nMtwmIni_SettingSection_Brightness = 0;

            Bitmap img = GetPreviewImage();
            Bitmap cntImg;
            if (ComboBox_ScanMode.SelectedIndex != 2)  // Not Lineart
            {
                cntImg = SetBrightnessAndContrast(img, m_nMtwmIni_SettingSection_Contrast, m_nMtwmIni_SettingSection_Brightness);
            }
            else
            {
                cntImg = ColorConvertTo1Bit(img, 128);
            }
            Prescan.previewUI.Image_Preview.Source = CreateBitmapSourceFromBitmap(cntImg);
        }

        /// <summary>
        /// Closes the preview, clears the static reference other windows use, and writes the
        /// current choices to the per-user INI. Brightness and contrast are not written here; their
        /// stored values change only in btnScanDefault_Click.
        /// </summary>
        private void Window_Closed(object sender , EventArgs e) {
            if (Prescan.previewUI != null) {
                Prescan.previewUI.Close();
            }

            if (Prescan.scanUI != null){
                Prescan.scanUI = null;
            }

            long lRet;
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanMode" , m_nMtwmIni_SettingSection_ScanMode.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanSource" , m_nMtwmIni_SettingSection_ScanSource.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanSize" , m_nMtwmIni_SettingSection_ScanSize.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanRes" , m_nMtwmIni_SettingSection_ScanResolution.ToString() , m_strMtwmIni);

            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "FileType" , m_nMtwmIni_SettingSection_FileType.ToString() , m_strMtwmIni);

            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "AutoBrightnessContrast" , m_nMtwmIni_SettingSection_AutoBrightnessContrast.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "UltrasonicMultiFeedDetection" , m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "StopScanWhenOverlap" , m_nMtwmIni_SettingSection_StopScanWhenOverlap.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "BlankPageRemoval" , m_nMtwmIni_SettingSection_BlankPageRemoval.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "AutoDeSkew" , m_nMtwmIni_SettingSection_AutoDeSkew.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "TextEnhanced", m_nMtwmIni_SettingSection_TextEnhanced.ToString(), m_strMtwmIni);
        }

        #region --- Scan Action
        /// <summary>
        /// Tries ADF_Open up to five times. A result of 0 counts as a failed try, which closes,
        /// waits 200 ms and tries again, so a missing device costs about one second. Any other
        /// result ends the loop through i = 5 and reports the device as present.
        /// </summary>
        private bool IsDeviceExist()
        {
            bool bExist = false;
            for (int i = 0; i < 5; i++)
            {
                if (ADF_Open() == 0)
                {
                    ADF_Close();
                    Thread.Sleep(200);
                }
                else
                {
                    i = 5;
                    bExist = true;
                }
            }
            return bExist;
        }

        /// <summary>
        /// Refuses while a scan runs or no device answers. Otherwise it zeroes the sliders, shows
        /// or activates the scanning dialog and starts the preview on a thread-pool thread, so the
        /// window keeps responding.
        /// </summary>
        private void Button_Preview_Click(object sender , RoutedEventArgs e) {
            if (mSpiScanObj != null)
            {
                if (mSpiScanObj.bIsScanBusy() == true)
                {
                    System.Console.WriteLine("Scanner is BUSY!!!");
                    return;
                }
            }

            if (!IsDeviceExist())
            {
                MessageBox.Show(local.GetString("strScannerBusy"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Slider_Brightness.Value = 0;
            Slider_Contrast.Value = 0;
            if (Prescan.scanningDlg == null)
            {
                ScanningDlg scanningDlg = new ScanningDlg();
                scanningDlg.Show();
                Prescan.scanningDlg = scanningDlg;
            }
            else {
                Prescan.scanningDlg.Activate();
            }

            if (mSpiScanObj == null)
                mSpiScanObj = new CSpiScan();

            // mSpiScanObj is created on the UI thread just above, before the worker reads it.
            ThreadPool.QueueUserWorkItem(o => {
                mSpiScanObj.StartPreview();
            });
        }

        private void Button_Scan_Click(object sender , RoutedEventArgs e) {
            if (mSpiScanObj != null)
            {
                // Besides the scanner's own busy state, a scan is refused while the page,
                // multi-TIFF or PDF worker of an earlier scan is still running.
                if (mSpiScanObj.bIsScanBusy() == true || bMultiTiffProcessFinished == false || bImageProcessFinished == false ||
                    bMultiPDFProcessFinished == false)
                {
                    System.Diagnostics.Debug.WriteLine("Scanner is BUSY!!!");
                    return;
                }
            }

            if (!IsDeviceExist())
            {
                MessageBox.Show(local.GetString("strScannerBusy"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (Prescan.scanningDlg == null)
            {
                ScanningDlg scanningDlg = new ScanningDlg();
                scanningDlg.Show();
                Prescan.scanningDlg = scanningDlg;
            }
            else
            {
                Prescan.scanningDlg.Activate();
            }

            if (mSpiScanObj == null)
                mSpiScanObj = new CSpiScan();

            // The workers, queues and flags must be in place before the scan starts delivering
            // page names through DoCreateThumbnailInBackground.
            vStartImageBKProcessing();

            // The text box path becomes m_strSavePath here, before any page is processed, and is
            // saved to both INI files.
            vSaveScanPathToIniFile(txtScanPath.Text);


            ThreadPool.QueueUserWorkItem(o => {
                mSpiScanObj.StartScan();
            });
        }

        /// <summary>
        /// Refuses to close while the scanner is busy; OnClosing also blocks while background
        /// stages are unfinished.
        /// </summary>
        private void imgExitScan_Click(object sender , MouseButtonEventArgs e) {
            if (mSpiScanObj != null)
            {
                if (mSpiScanObj.bIsScanBusy() == true)
                {
                    System.Console.WriteLine("Scanner is BUSY!!!");
                    return;
                }
            }

            this.Close();
        }

        /// <summary>
        /// Focus goes to the preview, then to this window, then to the scanning dialog, so the
        /// dialog ends up focused whenever it exists.
        /// </summary>
        private void Window_Activated(object sender , EventArgs e) {
            if (Prescan.previewUI != null) {
                Prescan.previewUI.Focus();
            }

            this.Focus();

            if (Prescan.scanningDlg != null) {
                Prescan.scanningDlg.Focus();
            }
        }

        /// <summary>
        /// Both methods stop the scan and mark scanning finished, which lets
        /// vCreateThumbnailFromList exit once its queue is empty. They need mSpiScanObj to exist.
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

        #endregion

        /// <summary>
        /// Keeps the preview docked 10 pixels to the right with the same top edge. A window at Left
        /// 607 with width 353 puts the preview at 970.
        /// </summary>
        private void winOnMoving(Object sender , EventArgs e)
        {
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.Left = this.Left + this.Width + 10;
                Prescan.previewUI.Top = this.Top;
            }
        }

        /// <summary>
        /// Sets the save path directly, with a trailing backslash. It does not change txtScanPath
        /// or the INI.
        /// </summary>
        private void BrowseDir_click(object sender , RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowseDlg = new System.Windows.Forms.FolderBrowserDialog();

            //Set default directory.
            folderBrowseDlg.SelectedPath = m_strSavePath;
            System.Windows.Forms.DialogResult result = folderBrowseDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                m_strSavePath = folderBrowseDlg.SelectedPath + "\\";
            }
        }


 
        /// <summary>
        /// Opens the file with FileShare.ReadWrite, so the length can be read while another handle
        /// still has the file open for writing.
        /// </summary>
        private long GetFileSize(string strFilePath)
        {
            using (FileStream fstrm = new FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return fstrm.Length;
            }
        }

        /// <summary>
        /// Finishes one scanned page on a worker thread. The scanner's copy lives in
        /// %LocalAppData%\ADFtemp (strDstFileName), and the result goes to the save folder
        /// (strSrcFileName). The page passes through optional image processing, high-resolution
        /// conversion and format conversion. It is then queued for the multi-page TIFF or PDF
        /// worker or gets a thumbnail in the thumb subfolder.
        /// </summary>
        private void vImageThumbnailProcessing(string strName)
        {
            string strTempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ADFtemp\\";
            string strSrcFileName = Path.Combine(m_strSavePath, strName);
            string strDstFileName = Path.Combine(strTempPath, strName);
            string strDstFileNameTiff = Path.GetFileNameWithoutExtension(strName) + ".tif";

            string strPicFileName = Path.Combine(m_strSavePath, strName);
            int nResol = System.Convert.ToInt32(m_strScanUI_ScanResolution[m_nMtwmIni_SettingSection_ScanResolution]);

            Stopwatch timer = new Stopwatch();

            iPageAvailableCount++;
            Console.WriteLine("vImageThumbnailProcessing in {0}", strName);

            int nRetVal = 0;

            if (mSpiScanObj.IsImageProcessNeeded())
            {
                int iRetRepeatCount = 0;             
                // Waits for the scanner's temp file to exist and exceed 62 bytes, checking five
                // times 100 ms apart. If the file never does, the page is dropped without a
                // message.
                while (true)
                {
                    if (iRetRepeatCount >= 5)  // not exist
                    {
                        return;
                    }

                    if (File.Exists(strDstFileName) != true)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(strDstFileName);
                        if (fileInfo.Length > 62)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                    iRetRepeatCount++;
                }

                ImageProcess imgProc = new ImageProcess();

                bool bCrop = false;
                bool bAutoDeSkew = false;

                bool bBlankPageRemoval = false;

                if (mSpiScanObj.IsRemoveBlankNeeded())
                    bBlankPageRemoval = true;

                if (mSpiScanObj.IsDeskewNeeded())
                    bAutoDeSkew = true;

                if (mSpiScanObj.IsCropNeeded())
                    bCrop = true;
                
                timer.Start();

                // Flatbed pages are processed here with GDI+. ADF pages go to
                // vImageProcessForOneImage, and a nonzero result from it ends the page.
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 0)
                {
                    MemoryStream fs = null;
                    Bitmap srcImg = null;
                    Bitmap dstImg = null;
                    try
                    {
                        // The file is read into memory first, so the temp file is not held open
                        // while the bitmap is in use.
                        fs = new MemoryStream(File.ReadAllBytes(strDstFileName));
                        srcImg = new Bitmap(fs);

                        dstImg = srcImg;
                        // Deskew and crop run together and only when both are requested. Gray and
                        // line-art pages are then converted to gray at the scan resolution.
                        if (bCrop == true && bAutoDeSkew == true)
                            dstImg = imgProc.AutoDeskewCropOnFlatbedScan(srcImg);

                        if (dstImg != null)
                        { 
                            int nMode = Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode;
                            if (nMode != 0) //gray or mono to gray
                            {
                                dstImg = imgProc.MakeGrayscale(dstImg);
                                dstImg.SetResolution(nResol, nResol);
                                System.Diagnostics.Debug.WriteLine("Convert to gray by calling MakeGrayscale" + strDstFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine("AutoDeskewCropOnFlatbedScan File convert failed: " + strDstFileName);
                    }
                    finally
                    {
                        // The save runs in finally, so a page is still written when a step fails
                        // after the bitmap was loaded. File type 0, and 4 for PDF, save as JPEG; 1
                        // saves BMP; 2 and 3 save TIFF; 5 saves PNG.
                        System.Drawing.Imaging.ImageFormat imgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        if (m_nMtwmIni_SettingSection_FileType == 1)
                            imgFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                        else if (m_nMtwmIni_SettingSection_FileType == 2)
                            imgFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                        else if (m_nMtwmIni_SettingSection_FileType == 3)
                            imgFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                        else if (m_nMtwmIni_SettingSection_FileType == 5)
                            imgFormat = System.Drawing.Imaging.ImageFormat.Png;

                        System.Diagnostics.Debug.WriteLine("AutoDeskewCropOnFlatbedScan File convert finished: " + strSrcFileName);
                        if (dstImg != null)
                            dstImg.Save(strSrcFileName, imgFormat);

                        if (fs != null) fs.Dispose();
                        if (srcImg != null) srcImg.Dispose();
                        if (dstImg != null) dstImg.Dispose();
                    }
                }
                else {
                    nRetVal = imgProc.vImageProcessForOneImage(strDstFileName, strSrcFileName, bCrop, bAutoDeSkew, bBlankPageRemoval);
                }

                timer.Stop();
                System.Console.WriteLine("Total vImageProcessForOneImage Time: {0} ms" ,  timer.ElapsedMilliseconds);

                // A result missing from the save folder is filled in by copying the temp file,
                // except when the page is going into a PDF.
                if (nRetVal == 0)
                {
                    if (mSpiScanObj.IsConvertJPG2MultiPDF())
                    { 
                    }
                    else {
                        if (File.Exists(strSrcFileName) == false)
                        {
                            File.Copy(strDstFileName, strSrcFileName, true);
                            System.Diagnostics.Debug.WriteLine("(1) Copy files from temp to picture:" + strDstFileName);
                        }
                    }
                }
                else 
                {
                    return;
                }

                Thread.Sleep(100);
            }

            // A failed high-resolution conversion is reported as low memory and ends the page.
            if (mSpiScanObj.IsHighResolutionConvert())
            {
                ImageProcess imgProc = new ImageProcess();
                timer.Start();

                System.Diagnostics.Debug.WriteLine("High Resolution Image Conversion {0} to {1} DPI.", strSrcFileName , nResol.ToString());
                
                nRetVal = imgProc.CreateLargeScaleImage(strSrcFileName, m_nMtwmIni_SettingSection_ScanMode, nResol);
                timer.Stop();

                if (nRetVal != 0)
                {
                    MessageBox.Show(local.GetString("strInsufficientMemory"));
                    return;
                }
                System.Console.WriteLine("High Resolution Image Conversion elapsed Time {0} ms" , timer.ElapsedMilliseconds);
            }

            // Only one target format is used even when several checks are true: TIFF wins over
            // BMP, and BMP over PNG.
            if (mSpiScanObj.IsConvertJPG2Tiff() || mSpiScanObj.IsConvertBMP2JPG() || mSpiScanObj.isConvertJPG2PNG())
            {
                // Convert file from jpeg to tif.
                ImageProcess imgProc = new ImageProcess();
                string strDstExtension = "bmp";
                System.Drawing.Imaging.ImageFormat dstImgFormat = System.Drawing.Imaging.ImageFormat.Bmp;

                if (mSpiScanObj.IsConvertJPG2Tiff())  
                {
                    strDstExtension = "tif";
                    dstImgFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                } 
                else if (mSpiScanObj.IsConvertBMP2JPG())
                {
                    strDstExtension = "bmp";
                    dstImgFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                }
                else if (mSpiScanObj.isConvertJPG2PNG())
                {
                    strDstExtension = "png";
                    dstImgFormat = System.Drawing.Imaging.ImageFormat.Png;
                }

                MemoryStream fs = null;
                Bitmap origBitmap = null;
                bool bSaved = false;

                // The converted file keeps the name with the new extension; for example,
                // img001.jpg becomes img001.tif.
                string strDstFileName1 = Path.ChangeExtension(strSrcFileName, strDstExtension);                    

                timer.Start();

                System.Diagnostics.Debug.WriteLine("Convert JPG file to TIFF/BMP/PNG.");

                try
                {
                    if (File.Exists(strSrcFileName) == false)
                    {
                        File.Copy(strDstFileName, strSrcFileName, true);
                        System.Diagnostics.Debug.WriteLine("(2) Copy files from temp to picture:" + strDstFileName);
                    }
               
                    fs = new MemoryStream(File.ReadAllBytes(strSrcFileName));
                    origBitmap = new System.Drawing.Bitmap(fs);

                    if (mSpiScanObj.IsConvertGray2OneBit())  // Grayscale to Black/White
                    {
                        System.Diagnostics.Debug.WriteLine("Convert Gray to One Bit.");

                        // Above 600 dpi, 8-bit indexed images and all other images each use a
                        // fixed threshold of 128. At 600 dpi or below, CopyToBpp does the
                        // conversion.
                        if (nResol > 600)  //convert to 1bit will cause rolling or distortion if resolution is 600dpi. do not do this.
                        {
                            int nThreshold = 128;
                            if (origBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                                origBitmap = ImageProcess.GrayConvertTo1Bit(origBitmap, nThreshold);
                            else
                                origBitmap = ImageProcess.ColorConvertTo1Bit(origBitmap, nThreshold);
                        }
                        else {
                            origBitmap = ImageProcess.CopyToBpp(origBitmap, 1);
                        }


                        origBitmap.SetResolution(nResol, nResol);
                        if (mSpiScanObj.IsConvertJPG2Tiff()) 
                        {
                            // One-bit TIFFs are written by MakeOneTiff1bppFile; everything else
                            // uses the GDI+ encoder for the chosen format.
                            if (origBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                imgProc.MakeOneTiff1bppFile(origBitmap, strDstFileName1);
                            else
                                origBitmap.Save(strDstFileName1, dstImgFormat);
                        }
                        else
                            origBitmap.Save(strDstFileName1, dstImgFormat);
                    }
                    else 
                    {
                        System.Diagnostics.Debug.WriteLine("Save file using .NET framework.");
                        origBitmap.SetResolution(nResol, nResol);
                        origBitmap.Save(strDstFileName1, dstImgFormat);
                    }
                    // Set only after the save returned, so a failed conversion keeps the original
                    // file.
                    bSaved = true;
                }
                catch (System.OutOfMemoryException)                
                {
                    // This failure and any other are both shown to the user as insufficient
                    // memory.
                    MessageBox.Show(local.GetString("strInsufficientMemory"));
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(local.GetString("strInsufficientMemory"));
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                    if (origBitmap != null) origBitmap.Dispose();
                    timer.Stop();
                    System.Console.WriteLine("JPG==>TIFF/BMP/PNG conversion elapsed Time {0} ms" , timer.ElapsedMilliseconds);

                    Thread.Sleep(100);
                    // Deletes the source after a saved conversion unless PDF needs it. From here on
                    // the page is the converted file, so its thumbnail or queue entry uses the new
                    // extension.
                    if (bSaved && File.Exists(strSrcFileName))
                    {
                        if (mSpiScanObj.IsConvertJPG2MultiPDF() != true)
                        {
                            File.Delete(strSrcFileName);
                            System.Diagnostics.Debug.WriteLine("JPG==>TIFF/BMP/PNG conversion File Delete: " + strSrcFileName);
                        }
                    }

                    strSrcFileName = strDstFileName1;
                    strName = Path.ChangeExtension(strName, strDstExtension);
                }
            }
            // Each page takes one route: PDF, multi-page TIFF, or a single file with a thumbnail.
            // A missing final file is first copied from the temp file, so the queued path exists.
            if (mSpiScanObj.IsConvertJPG2MultiPDF())
            {
                //Is convert Jpg to multi-TIFF or multi-PDF, source is jpg
                if (File.Exists(strSrcFileName) == false)
                {
                    File.Copy(strDstFileName, strSrcFileName, true);
                    System.Diagnostics.Debug.WriteLine("ConvertJPG2MultiPDF---Copy files from temp to picture:" + strDstFileName);
                }
                cqPDFFilesList.Enqueue(strSrcFileName);
                System.Diagnostics.Debug.WriteLine("Add to Multi-PDF Files List:" + strSrcFileName);
            }
            else if (mSpiScanObj.IsConvertJPG2MultiTiff())
            {
                //Is convert Jpg to multi-TIFF or multi-PDF, source is jpg
                if (strSrcFileName != String.Empty)
                {
                    if (File.Exists(strSrcFileName) == false)
                    {
                        File.Copy(strDstFileName, strSrcFileName, true);
                        System.Diagnostics.Debug.WriteLine("(3) Copy files from temp to picture:" + strDstFileName);
                    }
                    cqTiffFilesList.Enqueue(strSrcFileName);
                    System.Diagnostics.Debug.WriteLine("Add {0} to Multi-Tiff Files List" ,strSrcFileName);
                }
            }
            else
            {

                // A thumbnail is named after the page plus ".thumb", for example
                // thumb\img001.tif.thumb, and an existing one is kept.
                string strThumbDir = Path.Combine(m_strSavePath, "thumb");
                string strThumbFile = Path.Combine(strThumbDir, strName) + ".thumb";

                if ((File.Exists(strThumbFile) != true) && (mSpiScanObj.IsConvertJPG2MultiPDF() != true))
                {
                    // No thumbnail is made for 1-bit conversions, or for pages above 600 dpi that
                    // went through image processing.
                    if (mSpiScanObj.IsConvertGray2OneBit() != true && (nResol <= 600 || mSpiScanObj.IsImageProcessNeeded()!= true))
                    {
                        Console.WriteLine("Create Thumbnail Image in thumb folder: " + strName);
                        timer.Start();
                        CreateThumbnailImage(strSrcFileName, strThumbFile);
                        timer.Stop();
                        System.Console.WriteLine("Thumbnail create elapsed Time {0} ms" , timer.ElapsedMilliseconds);
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// Drains cqScanList every 50 ms until the queue is empty and scanning has finished, so
        /// pages queued after the scanner stops are still handled. It closes the scanning dialog
        /// only if the TIFF and PDF workers are also done; otherwise the one still running closes
        /// it when it ends.
        /// </summary>
        private void vCreateThumbnailFromList(Object threadContext)
        {
            while (!cqScanList.IsEmpty || !this.bScanProcessFinished)
            {
                if (!cqScanList.IsEmpty)
                {
                    string strFileName;
                    if (cqScanList.TryDequeue(out strFileName))
                    {
                        vImageThumbnailProcessing(strFileName);
                    }
                }

                Thread.Sleep(50);
            }
            // Set only after the queue is drained. The TIFF and PDF workers wait for this flag
            // before finishing their files.
            bImageProcessFinished = true;
            System.Console.WriteLine("vCreateThumbnailFromList is finished.");

            if (Prescan.scanningDlg != null)
            {
                if (bImageProcessFinished == true && bMultiTiffProcessFinished == true && bMultiPDFProcessFinished == true)
                    Prescan.scanningDlg.ScanningDlgClose();
	        }
        }

        /// <summary>
        /// Collects PDF page paths until the page worker has finished. It then builds one PDF in
        /// the save folder, deletes the page files and opens the PDF with its associated program.
        /// </summary>
        private void vCreateMultiPDFList(Object threadContext)
        {
            string strPDFFile;

            while (!cqPDFFilesList.IsEmpty || !this.bImageProcessFinished)
            {
                if (!cqPDFFilesList.IsEmpty)
                {
                    if (cqPDFFilesList.TryDequeue(out strPDFFile))
                    {
                        listPDFSrcFiles.Add(strPDFFile);
                        m_strPDFFiles.Append(strPDFFile);
                        m_strPDFFiles.Append("|");
                    }
                }
            }

            // The base name of the PDF comes from mSpiScanObj.GetFileName, with ".pdf" added.
            string strFolder = mSpiScanObj.GetFileName();

            StringBuilder strSaveFile = new StringBuilder(m_strSavePath + "\\" + strFolder + ".pdf");
            if (!string.IsNullOrEmpty(m_strPDFFiles.ToString()))
            {
                try
                {
                    System.Diagnostics.Debug.WriteLine("PDF file is : " + strSaveFile.ToString());
                    PDF objPDF = new PDF();
                    objPDF.PDF_Execute(m_strPDFFiles, strSaveFile);

                    //File Delete list files
                    System.Diagnostics.Debug.WriteLine("File Delete PDF source files");
                    // For each page, the page itself and files with the same base name and a .jpg
                    // or .bmp extension in the save folder are deleted. For p1.tif, that also
                    // removes p1.jpg and p1.bmp.
                    for (int k = 0; k < listPDFSrcFiles.Count; k++)
                    {
                        string strPDFSrcFileName = listPDFSrcFiles[k];
                        string strShortName = Path.GetFileName(strPDFSrcFileName);
                        string strPicFileName = m_strSavePath + strShortName;
                        string strJPG1FileName = m_strSavePath + Path.GetFileNameWithoutExtension(strShortName) + ".jpg";
                        string strBMP1FileName = m_strSavePath + Path.GetFileNameWithoutExtension(strShortName) + ".bmp";
                        if (File.Exists(strPDFSrcFileName))
                        {
                            File.Delete(strPDFSrcFileName);
                            System.Diagnostics.Debug.WriteLine("File Delete 7: " + strPDFSrcFileName);
                        }

                        if (File.Exists(strPicFileName))
                        {
                            File.Delete(strPicFileName);
                            System.Diagnostics.Debug.WriteLine("File Delete 8: " + strPicFileName);
                        }

                        if (File.Exists(strJPG1FileName))
                        {
                            File.Delete(strJPG1FileName);
                            System.Diagnostics.Debug.WriteLine("File Delete 9: " + strJPG1FileName);
                        }

                        if (File.Exists(strBMP1FileName))
                        {
                            File.Delete(strBMP1FileName);
                            System.Diagnostics.Debug.WriteLine("File Delete 10: " +strBMP1FileName);
                        }
                    }
                    listPDFSrcFiles.Clear();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error convert to PDF. " + ex.Message.ToString());
                }
            }

            bMultiPDFProcessFinished = true ;
            System.Diagnostics.Debug.WriteLine("vCreateMultiPDFList is finished.");

            if (Prescan.scanningDlg != null)
            {
                // bMultiTiffProcessFinished is not checked here; vStartImageBKProcessing leaves it
                // true whenever a PDF is being built.
                if (bImageProcessFinished == true && bMultiPDFProcessFinished == true) 
                    Prescan.scanningDlg.ScanningDlgClose();
            }

            // Opens the PDF with its associated program when the file exists.
            if (File.Exists(strSaveFile.ToString()))
               System.Diagnostics.Process.Start(strSaveFile.ToString());
        }

        /// <summary>
        /// Collects multi-TIFF pages until the page worker finishes. The first page creates the
        /// file, named like the page with a .tif extension, and gets the thumbnail; later pages are
        /// appended. EndTiffImage finishes the file once at least one page was taken, and line-art
        /// pages are reduced to 1 bit before they are added.
        /// </summary>
        private void vCreateMultiTiffFromList(Object threadContext)
        {
            int nCount = 0;
            string strDstFileName;
            // Holds the value from the resolution list, for example 300, and is used as the dpi
            // for SetResolution.
            int  mBitPerPixel = System.Convert.ToInt32(m_strScanUI_ScanResolution[m_nMtwmIni_SettingSection_ScanResolution]);
            ImageProcess imgProc = new ImageProcess(mBitPerPixel, m_nMtwmIni_SettingSection_ScanMode);

            while (!cqTiffFilesList.IsEmpty || !this.bImageProcessFinished)
            {
                if (!cqTiffFilesList.IsEmpty)
                {
                    if (cqTiffFilesList.TryDequeue(out strDstFileName))
                    {
                        nCount++;

                        Console.WriteLine("remove {0}:{1} from vCreateMultiTiffFromList." , nCount , strDstFileName);

                        MemoryStream fs = null;
                        Bitmap origBitmap = null;
                        bool bAdded = false;

                        try
                        {
                            fs = new MemoryStream(File.ReadAllBytes(strDstFileName));
                            origBitmap = new System.Drawing.Bitmap(fs);

                            if (nCount == 1)
                            {
                                // For example, a first page img001.jpg gives img001.tif.
                                strMultiTiffFileName = Path.ChangeExtension(strDstFileName, "tif");
                                                                
                                if (m_nMtwmIni_SettingSection_ScanMode == 2)
                                {
                                    Bitmap bmpOneBit = ImageProcess.CopyToBpp(origBitmap , 1);
                                    origBitmap.Dispose();
                                    origBitmap = bmpOneBit;
                                    origBitmap.SetResolution(mBitPerPixel , mBitPerPixel);
                                }
                                imgProc.MakeFirstTiffPage(origBitmap , strMultiTiffFileName);
                                System.Diagnostics.Debug.WriteLine("multiTiffImage.MakeFirstTiffPage");

                                string strThumbFileName = Path.GetFileName(strMultiTiffFileName);
                                string strThumbDir = Path.Combine(m_strSavePath , "thumb");
                                string strThumbFile = Path.Combine(strThumbDir , strThumbFileName) + ".thumb";

                                if (File.Exists(strThumbFile) == false)
                                {
                                    GC.Collect();
                                    Console.WriteLine("Create Thumbnail for Multi-TIFF image in thumb folder: {0}" , strThumbFileName);
                                    CreateThumbnailImage(strDstFileName , strThumbFile);
                                }
                            }
                            else
                            {
                                if (strMultiTiffFileName != string.Empty)
                                {
                                    if (m_nMtwmIni_SettingSection_ScanMode == 2)
                                    {
                                        Bitmap bmpOneBit = ImageProcess.CopyToBpp(origBitmap , 1);
                                        origBitmap.Dispose();
                                        origBitmap = bmpOneBit;
                                        origBitmap.SetResolution(mBitPerPixel , mBitPerPixel);
                                    }
                                    imgProc.AddTiffPage(origBitmap , strMultiTiffFileName);
                                    System.Diagnostics.Debug.WriteLine("multiTiffImage.AddTiffPage {0}" , nCount);
                                }
                            }
                            bAdded = true;
                            GC.Collect();
                        }
                        catch (System.OutOfMemoryException ex)
                        {
                            System.Diagnostics.Debug.WriteLine("Page{0}-{1}: OutOfMemoryException-{2}" , nCount , local.GetString("strInsufficientMemory") , ex.Message);
                            MessageBox.Show(local.GetString("strInsufficientMemory"));
                        }
                        catch (System.Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine("Page{0}-{1}: Exception-{2}" , nCount , local.GetString("strInsufficientMemory") , ex.Message);
                            MessageBox.Show(local.GetString("strErrorOccured") + ": " + ex.Message);
                        }
                        finally
                        {
                            if (fs != null) fs.Dispose();
                            if (origBitmap != null) origBitmap.Dispose();
                            Thread.Sleep(100);
                            // Each page file is deleted once it is added; a page that failed
                            // stays, and the user is told.
                            if (bAdded && File.Exists(strDstFileName))
                            {
                                File.Delete(strDstFileName);
                                System.Diagnostics.Debug.WriteLine("File Delete 6: " + strDstFileName);
                            }
                        }
                    }
                }
                Thread.Sleep(50);
            }

            if (nCount > 0)
            {
                imgProc.EndTiffImage();
                System.Diagnostics.Debug.WriteLine("multiTiffImage.EndTiffImage");
            }
            bMultiTiffProcessFinished = true;
            System.Console.WriteLine("vCreateMultiTiffFromList is finished.");

            if (Prescan.scanningDlg != null)
            {
                if (bImageProcessFinished == true && bMultiTiffProcessFinished == true)
                    Prescan.scanningDlg.ScanningDlgClose();
            }
        }

        /// <summary>
        /// Starts the background workers for one scan. Each flag is set before its worker is
        /// queued, because a worker that saw bScanProcessFinished or bImageProcessFinished still
        /// true with an empty queue would exit at once. Besides the page worker, only the worker
        /// for the chosen file type starts: 3 starts multi-page TIFF, 4 starts PDF.
        /// </summary>
        private void vStartImageBKProcessing()
        {
            if (cqScanList == null)
                cqScanList = new ConcurrentQueue<string>();

            bScanProcessFinished = false;
            bImageProcessFinished = false;
            bMultiTiffProcessFinished = true;
            bMultiPDFProcessFinished = true;
            iPageAvailableCount = 0;

            // The page worker runs for every scan, whatever the file type.
            ThreadPool.QueueUserWorkItem(new WaitCallback(vCreateThumbnailFromList));

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 3)
            {
                bMultiTiffProcessFinished = false;
                strMultiTiffFileName = string.Empty;

                if (cqTiffFilesList == null)
                    cqTiffFilesList = new ConcurrentQueue<string>();

                ThreadPool.QueueUserWorkItem(new WaitCallback(vCreateMultiTiffFromList));
            }

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 4)
            {
                bMultiPDFProcessFinished = false;

                m_strPDFFiles= new StringBuilder(""); 

                if (cqPDFFilesList == null)
                    cqPDFFilesList = new ConcurrentQueue<string>();

                ThreadPool.QueueUserWorkItem(new WaitCallback(vCreateMultiPDFList));
            }
        }

        /// <summary>
        /// Reads the whole file first so it is not held open. Any failure while building the image
        /// returns null, but a missing file throws from ReadAllBytes.
        /// </summary>
        private  BitmapImage GetImage(string filepath)
        {
            byte[] imageData = File.ReadAllBytes(filepath);      
            BitmapImage imageSource = null;            
            try
            {
                using (MemoryStream stream = new MemoryStream(imageData))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    imageSource = new BitmapImage { StreamSource = stream };
                }
            }
            catch (Exception) { }
                      
            return imageSource;
        }

        /// <summary>
        /// Returns null for a missing file; otherwise it returns a bitmap copy whose source stream
        /// has been disposed.
        /// </summary>
        private System.Drawing.Image LoadImageFromFile(string srcFileName)
        {
            if( File.Exists(srcFileName) == false )
                return null;

            MemoryStream srcFileStream = new MemoryStream(File.ReadAllBytes(srcFileName));
            System.Drawing.Image streamImage = System.Drawing.Image.FromStream(srcFileStream);
            // The copy no longer reads from the stream, so both can be disposed here.
            System.Drawing.Image srcImage = new System.Drawing.Bitmap(streamImage);
            streamImage.Dispose();
            srcFileStream.Dispose();

            return srcImage;
        }

        // #129099 Display thumbnail image error.
        private void CreateThumbnailImage(string srcFileName , string thumbFileName) {
            // Makes a thumbnail whose shorter side is 120 pixels and keeps the aspect ratio: a
            // 2400 by 3300 page gives 120 by 165, and a 3300 by 2400 page gives 165 by 120.
            // Failures are only logged, so a missing thumbnail file is the only sign.
            System.Drawing.Image srcImg = null;
            try
            {
            Debug.WriteLine("CreateThumbnailImage -------" + thumbFileName);
                
            // 1-bit files are opened with Image.FromFile, which keeps the file open until the
            // image is disposed; other files are loaded through memory.
            if (mSpiScanObj.IsConvertGray2OneBit())
                srcImg = System.Drawing.Image.FromFile(srcFileName);
            else
                srcImg = LoadImageFromFile(srcFileName);
            
            if (srcImg == null)
                {
                    Debug.WriteLine("CreateThumbnailImage file not found :" + thumbFileName);
                    return;
                }

            int nThumbWidth = 120;
            int nThumbHeight = 120;

            if ( srcImg.Width > srcImg.Height) {
                nThumbWidth = srcImg.Width * nThumbHeight / srcImg.Height;
            } else if ( srcImg.Width < srcImg.Height) {
                nThumbHeight = srcImg.Height * nThumbWidth / srcImg.Width;
            }

            System.Drawing.Image thumb = srcImg.GetThumbnailImage(nThumbWidth , nThumbHeight ,
                new System.Drawing.Image.GetThumbnailImageAbort(() => false),
                IntPtr.Zero);

            thumb.Save(thumbFileName);
            thumb.Dispose();

            srcImg.Dispose();
            }
            catch (OutOfMemoryException oEx)
            {
                Debug.WriteLine("[OutOfMemoryException] CreateThumbnailImage failed. " + oEx.Message);
            }
            catch (Exception ex) 
            {
                Debug.WriteLine("[Exception] CreateThumbnailImage failed. " + ex.Message);
            }
            finally
            {
                // Also after a failure, so the source file is not left locked.
                if (srcImg != null) srcImg.Dispose();
            }
        }

        /// <summary>
        /// Entry point for each new page name; an empty name is ignored. cqScanList must already
        /// exist, which vStartImageBKProcessing ensures before the scan starts.
        /// </summary>
        public void DoCreateThumbnailInBackground(string strFileName) 
        {
            if (strFileName != String.Empty)
            {
                cqScanList.Enqueue(strFileName);
                System.Console.WriteLine("Add {0} to Scan List" , strFileName);
            }
        }

        /// <summary>
        /// WaitCallback-shaped variant that takes one page name as its state object and processes
        /// it on the calling pool thread.
        /// </summary>
        private void ThreadCreateThumbnailCallBack(Object threadContext)
        {
            string strFileName = (string)threadContext;
            iPageAvailableCount++;
            vImageThumbnailProcessing(strFileName);
        }

        /// <summary>
        /// Normalises the folder to end in exactly one backslash, so "D:\Scans" and "D:\Scans\"
        /// both become "D:\Scans\", and "\\server\share" becomes "\\server\share\". It writes the
        /// result to the per-user INI file and to the one beside the executable, then points the
        /// main window at the folder and its thumb subfolder.
        /// </summary>
        private void vSaveScanPathToIniFile(string strPath)
        {
            m_strSavePath = strPath + "\\";
            long lRet;

            string baseDir = System.AppDomain.CurrentDomain.BaseDirectory;
            string strMtwmIniPath = baseDir + "Mtwm.ini";

            m_strSavePath = m_strSavePath.Replace("\\\\" , "\\");
            if (strPath.StartsWith("\\\\")) m_strSavePath = "\\" + m_strSavePath;   // a network share keeps its leading \\
            lRet = WritePrivateProfileString(m_strMtwmIni_DSSectionName , "ScanDefaultPath" , m_strSavePath.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_DSSectionName , "ScanDefaultPath" , m_strSavePath.ToString() , strMtwmIniPath);

            PanelScanApp.MainWindow.MainWnd.srcFolderName = m_strSavePath;
            PanelScanApp.MainWindow.MainWnd.thumbFolderName = m_strSavePath + "thumb";
        }

        /// <summary>
        /// The only folder rejected is the root of drive C, compared case-insensitively. No
        /// file-system permission is checked.
        /// </summary>
        private bool HasWritePermissionToFolder(string strDir) 
        {
            if (strDir.ToLower().Equals("c:\\"))
                return false;
            else 
                return true;
        }

        /// <summary>
        /// Seeds the dialog with the save path minus any trailing '*', space, quote or backslash,
        /// so "D:\Scans\" becomes "D:\Scans". A pick only updates txtScanPath; m_strSavePath and
        /// the INI follow on the next scan. Picking C:\ offers the Pictures folder instead.
        /// </summary>
        private void btnBrowser_Click(object sender , RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog folderBrowseDlg = new System.Windows.Forms.FolderBrowserDialog();
            
            string strTemp;

            strTemp = m_strSavePath;
            char[] charsToTrim = { '*', ' ', '\'', '\\' };
            strTemp = strTemp.TrimEnd(charsToTrim);
            folderBrowseDlg.SelectedPath = strTemp.ToString();
            System.Diagnostics.Debug.WriteLine("Current directory is : " + folderBrowseDlg.SelectedPath ) ;
            System.Windows.Forms.DialogResult result = folderBrowseDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string strTemp2 = folderBrowseDlg.SelectedPath.ToString();
                if (HasWritePermissionToFolder(strTemp2))
                    txtScanPath.Text = folderBrowseDlg.SelectedPath;
                else
                {
                    string strMessageBox = local.GetString("strNoPermissionToWrite");
                    MessageBoxResult yesno = MessageBox.Show(strMessageBox , local.GetString("strSaveAs") , System.Windows.MessageBoxButton.YesNo);
                    if (yesno == MessageBoxResult.Yes)
                    {
                        string strToBeAssign = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                        txtScanPath.Text = strToBeAssign.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Restores the defaults: colour, ADF duplex (or simplex without duplex), Auto size,
        /// resolution index 1, JPEG and deskew on, with every other option off. The save path is
        /// reset to the Pictures folder plus the UI title.
        /// </summary>
        private void btnScanDefault_Click(object sender , RoutedEventArgs e) {
            m_nMtwmIni_SettingSection_ScanMode = 0;
            if (bADFDuplex == true)
                m_nMtwmIni_SettingSection_ScanSource = 2;  // ADFDuplex
            else
                m_nMtwmIni_SettingSection_ScanSource = 1;  // ADFSimplex

            m_nMtwmIni_SettingSection_ScanSize = 0;
            m_nMtwmIni_SettingSection_ScanResolution = 1;
            m_nMtwmIni_SettingSection_FileType = 0; // JPEG
            m_nMtwmIni_SettingSection_Brightness = 0;
            m_nMtwmIni_SettingSection_Contrast = 0;
            m_nMtwmIni_SettingSection_AutoBrightnessContrast = 0;
            m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 0;
            m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
            m_nMtwmIni_SettingSection_BlankPageRemoval = 0;
            m_nMtwmIni_SettingSection_AutoDeSkew = 1;
            m_nMtwmIni_SettingSection_TextEnhanced = 0;

            long lRet;
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanMode" , m_nMtwmIni_SettingSection_ScanMode.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanSource" , m_nMtwmIni_SettingSection_ScanSource.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanSize" , m_nMtwmIni_SettingSection_ScanSize.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "ScanRes" , m_nMtwmIni_SettingSection_ScanResolution.ToString() , m_strMtwmIni);

            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "FileType" , m_nMtwmIni_SettingSection_FileType.ToString() , m_strMtwmIni);

            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "Brightness" , m_nMtwmIni_SettingSection_Brightness.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "Contrast" , m_nMtwmIni_SettingSection_Contrast.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "AutoBrightnessContrast" , m_nMtwmIni_SettingSection_AutoBrightnessContrast.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "UltrasonicMultiFeedDetection" , m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "StopScanWhenOverlap" , m_nMtwmIni_SettingSection_StopScanWhenOverlap.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "BlankPageRemoval" , m_nMtwmIni_SettingSection_BlankPageRemoval.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "AutoDeSkew" , m_nMtwmIni_SettingSection_AutoDeSkew.ToString() , m_strMtwmIni);
            lRet = WritePrivateProfileString(m_strMtwmIni_SettingSectionName , "TextEnhanced" , m_nMtwmIni_SettingSection_TextEnhanced.ToString(), m_strMtwmIni);

            string strTemp = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\" + m_strScanUITitle + "\\";
            strScanDefaultPath = Environment.ExpandEnvironmentVariables(strTemp);

            lRet = WritePrivateProfileString(m_strMtwmIni_DSSectionName , "ScanDefaultPath" , strScanDefaultPath.ToString() , m_strMtwmIni);

            string strScanPath = strScanDefaultPath.ToString().Replace("\\\\" , "\\");
            txtScanPath.Text = strScanPath;
            // This also writes the path to the install-folder INI and sets m_strSavePath and the
            // main window's folders.
            vSaveScanPathToIniFile(txtScanPath.Text);

            // SetupUIControlContent zeroes the source, mode and size fields. The settings just
            // written are therefore read back before SetupUIControlSetting pushes them into the
            // controls.
            SetupUIControlContent();

            ReadMtwmIni_SettingSectionNameItem();
            SetupUIControlSetting();
        }
    }
}
#pragma warning restore 1591
