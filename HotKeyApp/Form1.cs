/*
 * Runs a tray-resident scanner front end: a DispatcherTimer polls the device every three seconds
 * and turns a reported key value into an image scan, a PDF scan or the launch of an external panel
 * program. The tray menu and the three buttons also start image, PDF and Word scans. Each scan
 * start reads its section of HotKeySetting.ini into per-scan member flags, shows the shared
 * progress dialog and starts a no-UI scan whose callback, CallbackAfterScan, counts pages and
 * decides when DoImageProcess runs, either inline or on imgProcessThread. DoImageProcess
 * post-processes the pages through ImageProcessing and then opens the save folder, builds a PDF,
 * or runs OCR into a PDF or RTF. The flags m_bImgProcess, m_bIsFinishScan and m_nADFScanCount are
 * written by the scan starters, the callback and the processing code and gate one another.
 * LoadLanguage must run before anything reads rm, and LoadSettings must run before any scan so
 * that the temp folders exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using WpfPanel3;
using PanelScanApp;
using System.Windows.Threading;

namespace HotKeyApp
{
    public class Form1 : Form
    {
        /// <summary>
        /// Created by checkTimer during Load and stopped and cleared by Exit_Click. A
        /// DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
        /// deviceCheck runs on the UI thread and may touch the tray icon directly.
        /// </summary>
        static DispatcherTimer g_timer = null;

        /// <summary>
        /// Replaced at every scan start with a new ScanUI built for that start's target folder: the
        /// temp folder whenever post-processing is needed, otherwise the final save folder.
        /// </summary>
        private ScanUI m_ScanUI;
        /// <summary>
        /// This instance is used for polling (GetScannerStatus, GetKeyStatus) and for the busy
        /// check at each scan start. Callback registration is done on a separate, newly created
        /// CSpiScan after the scan has begun.
        /// </summary>
        private CSpiScan m_SpiScan = new CSpiScan();
        /// <summary>
        /// Chooses the branch in DoImageProcess. The values "Scan", "PDF" and "Word" are set by
        /// NormalScan, PDFScan and WordScan respectively, and any value other than "PDF" or "Word"
        /// takes the image branch.
        /// </summary>
        private string m_strScanType = "Scan";
        /// <summary>
        /// Counts pages reported by CallbackAfterScan with status 0 or 1. It is reset to 0 at every
        /// scan start. ImageProcessing keeps looping until it has handled at least this many files,
        /// so an undercount ends processing early and an overcount keeps it waiting.
        /// </summary>
        private int m_nADFScanCount = 0;
        /// <summary>
        /// Folder that DeleteLastErrorImage searches when a page fails. NormalScan sets it to the
        /// configured save folder plus a backslash. PDFScan and WordScan set it to the temp folder.
        /// </summary>
        private string m_strSavePath = String.Empty;
        /// <summary>
        /// Both temp paths are set in LoadSettings and end in a backslash, because callers build
        /// file paths by plain concatenation (folder + file name). CleanTempFolder empties both.
        /// </summary>
        private string m_strTempPath = String.Empty;
        private string m_strProcessedTempPath = String.Empty;
        /// <summary>
        /// The three processing switches are reloaded from the ini at every scan start. AutoCrop
        /// comes from ScanSize 0. Blank-page removal and deskew are forced off when ScanSource is
        /// 0.
        /// </summary>
        private bool m_bAutoCrop = false;
        private bool m_bBlankPageRemoval = false;
        private bool m_bDeskew = false;
        /// <summary>
        /// True for the whole of DoImageProcess. While it is set, deviceCheck dispatches no button
        /// and every scan entry point returns at once.
        /// </summary>
        private bool m_bImgProcess = false;
        private bool m_bIsScannerBusy = false;
        /// <summary>
        /// False from a successful scan start until the callback reports a final status, and true
        /// otherwise. It starts true so that the first scan can begin. ImageProcessing keeps
        /// polling the source folder while it is false.
        /// </summary>
        private bool m_bIsFinishScan = true;
        /// <summary>
        /// While true, the next key value is only observed and never dispatched. Values 255 and
        /// 0xF0 set it. Any poll that reaches the ready branch clears it afterwards, so the first
        /// ready value after the scanner appears or leaves the 0xF0 state is ignored.
        /// </summary>
        private bool m_bIsFirstCheckDevice = true;
        /// <summary>
        /// Forces the ready or not-ready balloon on the very first poll, even when
        /// m_bIsScannerReady already matches the state just observed.
        /// </summary>
        private bool m_bIsFirstActive = true;
        /// <summary>
        /// Last readiness seen by deviceCheck. Balloons are shown only when a poll changes it, plus
        /// once on the first poll.
        /// </summary>
        private bool m_bIsScannerReady = false;
        private string m_strUITitle = String.Empty;
        /// <summary>
        /// Worker that runs DoImageProcess when pages need post-processing. CallbackAfterScan
        /// starts one only while this is null, so one worker serves all pages of a scan. The
        /// reference is cleared only at the next scan start, which also aborts the worker if it is
        /// still running.
        /// </summary>
        private Thread imgProcessThread = null;
        /// <summary>
        /// 0 when the ini ScanSource is 0, and 1 for any other value. With 0, CallbackAfterScan
        /// processes inline after the single completed page.
        /// </summary>
        private int m_nScanSource = 0;
        /// <summary>
        /// Raw ScanMode value from the ini. 1 makes the flatbed auto-crop path convert to
        /// grayscale, and 2 turns on line-art conversion.
        /// </summary>
        private int m_nScanMode = 0;
        /// <summary>
        /// Passed to the ImageProcess constructor and used with SetResolution whenever a page is
        /// converted, so saved files carry this DPI.
        /// </summary>
        private int m_nScanResolution = 200;
        /// <summary>
        /// NormalScan sets at most one of TIFF, multi-TIFF, BMP or PNG, from FileFormat. PDFScan
        /// and WordScan set none except BMP, which they set together with line art when ScanMode is
        /// 2.
        /// </summary>
        private bool m_bIsTiff = false;
        private bool m_bIsMultiTiff = false;
        private bool m_bIsBMP = false;
        private bool m_bIsLineart = false;
        /// <summary>
        /// Set only when ScanSource is 0 and auto size is chosen. ImageProcessing then takes the
        /// one-call deskew-and-crop path and returns after the first file.
        /// </summary>
        private bool m_bIsAutoCropOnFlatbed = false;
        //sometimes we don't want to show the form.
        private bool m_bIsVisibleAllowed = false;
        /// <summary>
        /// Result of OCR.InitSettings taken during LoadSettings. When false, the Word edit button
        /// and WordScan show a message instead of going on.
        /// </summary>
        private bool m_IsOCRReady = false;
        private bool m_bIsPNG = false;

        /// <summary>
        /// Win32 profile reader used only by LoadLanguage. It copies the supplied default into the
        /// buffer when the section or key is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Builds the controls, then places the window at the bottom-right of the primary screen's
        /// work area. For example, a 1920×1040 work area and an 811×492 window give (1109, 548).
        /// The culture and rm are set here, before Form1_Load reads any localized string.
        /// </summary>
        public Form1()
        {
            
            InitializeComponent();

            int x = Screen.PrimaryScreen.WorkingArea.Size.Width - this.Width;
            int y = Screen.PrimaryScreen.WorkingArea.Size.Height - this.Height;
            this.SetDesktopLocation(x, y);
            this.m_bIsFirstCheckDevice = true;
            this.m_bIsFirstActive = true;
            LoadLanguage();
        }

        /// <summary>
        /// Every window message goes first to Program.Singleton.OnWndProc and then to the default
        /// handling. Keep base.WndProc last so the form still processes each message after the
        /// hand-off.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            Program.Singleton.OnWndProc(this, m, true);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Shown fires once, at the first display. If SetVisibleAllow(true) has not been called
        /// beforehand, the window is hidden straight away, so the app starts in the tray.
        /// Afterwards the flag is true, so later Show calls from the tray icon keep the window
        /// visible.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            if (!m_bIsVisibleAllowed)
            {
                this.Hide();
            }
            m_bIsVisibleAllowed = true;
        }

        /// <summary>
        /// Lets the caller allow the first showing. It has an effect only if called before
        /// Form1_Shown runs.
        /// </summary>
        public void SetVisibleAllow(bool isAllowed)
        {
            m_bIsVisibleAllowed = isAllowed;
        }

        /// <summary>
        /// Only the title is set here. deviceCheck fills BalloonTipText just before each
        /// ShowBalloonTip.
        /// </summary>
        private void SetBalloonTip()
        {
            notifyIcon1.BalloonTipTitle = m_strUITitle;
        }

        /// <summary>
        /// Makes sure both temp folders exist, then turns the numeric ScanSource, ScanMode,
        /// ScanSize and ScanResolution values of the Scan, PDF and Word sections into a "source /
        /// mode / size / resolution" summary for each panel. An empty or nonexistent SavePath is
        /// replaced by a default and written back to the ini. The resolved paths are not kept in
        /// fields. Scans reread the ini, so this method mainly refreshes what is shown; it runs on
        /// Load and after each Edit dialog closes.
        /// </summary>
        private void LoadSettings()
        {
            // The trailing backslash matters: ImageProcessing and DeleteLastErrorImage append bare
            // file names to these paths.
            m_strTempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ADFHKtemp\\";
            if (!Directory.Exists(m_strTempPath))
                Directory.CreateDirectory(m_strTempPath);

            m_strProcessedTempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ADFHKtemp1\\";
            if (!Directory.Exists(m_strProcessedTempPath))
                Directory.CreateDirectory(m_strProcessedTempPath);

            // The ini is read from the program's base directory, not from the working directory.
            IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
            string strSource = "Flatbed";
            string strMode = "Color";
            string strSize = "A4";
            string strResolution = "200 dpi";
            string strUITitle = "iDocScan D20";
            string strSavePath = string.Empty;
            string strParameters = string.Empty;

            // Numeric indexes are mapped through the Get*String helpers, which fall back to a
            // default label when an index is out of range.
            strSource = GetScanSourceString(ini.IniReadValueNum("ScanSettings", "ScanSource"));
            strMode = GetScanModeString(ini.IniReadValueNum("ScanSettings", "ScanMode"));
            strSize = GetScanSizeString(ini.IniReadValueNum("ScanSettings", "ScanSize"));
            strResolution = GetResolutionString(ini.IniReadValueNum("ScanSettings", "ScanResolution"));
            strSavePath = ini.IniReadValue("ScanSettings", "SavePath");
            // Both an empty value and a folder that no longer exists are replaced with My
            // Pictures, and the replacement is saved so that the next scan reads a valid folder.
            if (strSavePath == String.Empty)
            {
                strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                ini.IniWriteValue("ScanSettings", "SavePath", strSavePath);
            }
            else
            {
                if (!Directory.Exists(strSavePath))
                {
                    strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    ini.IniWriteValue("ScanSettings", "SavePath", strSavePath);
                }
            }
            // For example, ScanSize 1 and ScanResolution 2 end the summary with "A4 / 300 dpi".
            // The source and mode parts come from rm and follow the current language.
            strParameters = strSource + " / " + strMode + " / " + strSize + " / " + strResolution;
            textBox_ScanParameter.Text = strParameters;

            // PDF
            strParameters = String.Empty;
            strSource = GetScanSourceString(ini.IniReadValueNum("PDFSettings", "ScanSource"));
            strMode = GetScanModeString(ini.IniReadValueNum("PDFSettings", "ScanMode"));
            strSize = GetScanSizeString(ini.IniReadValueNum("PDFSettings", "ScanSize"));
            strResolution = GetResolutionString(ini.IniReadValueNum("PDFSettings", "ScanResolution"));
            // The PDF and Word sections fall back to the Personal (documents) folder instead of My
            // Pictures, with the same empty-or-missing rule.
            strSavePath = ini.IniReadValue("PDFSettings", "SavePath");
            if (strSavePath == String.Empty)
            {
                strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                ini.IniWriteValue("PDFSettings", "SavePath", strSavePath);
            }
            else
            {
                if (!Directory.Exists(strSavePath))
                {
                    strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    ini.IniWriteValue("PDFSettings", "SavePath", strSavePath);
                }
            }
            strParameters = strSource + " / " + strMode + " / " + strSize + " / " + strResolution;
            textBox_PDFParameter.Text = strParameters;

            // Word
            strParameters = String.Empty;
            strSource = GetScanSourceString(ini.IniReadValueNum("WordSettings", "ScanSource"));
            strMode = GetScanModeString(ini.IniReadValueNum("WordSettings", "ScanMode"));
            strSize = GetScanSizeString(ini.IniReadValueNum("WordSettings", "ScanSize"));
            strResolution = GetResolutionString(ini.IniReadValueNum("WordSettings", "ScanResolution"));
            strSavePath = ini.IniReadValue("WordSettings", "SavePath");
            if (strSavePath == String.Empty)
            {
                strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                ini.IniWriteValue("WordSettings", "SavePath", strSavePath);
            }
            else
            {
                if (!Directory.Exists(strSavePath))
                {
                    strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    ini.IniWriteValue("WordSettings", "SavePath", strSavePath);
                }
            }
            strParameters = strSource + " / " + strMode + " / " + strSize + " / " + strResolution;
            textBox_WordParameter.Text = strParameters;

            // UI Title
            strUITitle = ini.IniReadValue("ScannerSettings", "UITitle");
            // An empty UITitle falls back to the built-in name. The result becomes the tray
            // tooltip here and the balloon title in SetBalloonTip.
            if (strUITitle == String.Empty)
                strUITitle = "iDocScan D20";
            m_strUITitle = strUITitle;
            this.notifyIcon1.Text = strUITitle;

            // OCR settings
            OCR ocr = new OCR();
            // The combo box is a throwaway argument for InitSettings. Only the boolean result is
            // kept.
            System.Windows.Forms.ComboBox cbTemp = new System.Windows.Forms.ComboBox();
            m_IsOCRReady = ocr.InitSettings(ref cbTemp);

        }

        /// <summary>
        /// LoadSettings runs first, so the temp folders exist and the summaries are filled. The
        /// icons are built before checkTimer, so the first tick already has both icons to assign.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            LoadSettings();

            // Both tray icons are built at 16×16 from embedded resources. deviceCheck switches
            // between them according to the key value.
            icon_NotFound = new Icon(HotKeyApp.Resource1.APP_Icon_Button_none, new System.Drawing.Size(16, 16));
            icon_Ready = new Icon(HotKeyApp.Resource1.APP_Icon_Button, new System.Drawing.Size(16, 16));
            BtnScan.Text = rm.GetString("strScan");
            BtnPDF.Text = rm.GetString("strPDF");
            this.Text = rm.GetString("strButtonSettings");
            Btn_ScanEdit.Text = rm.GetString("strEdit");
            Btn_PDFEdit.Text = rm.GetString("strEdit");
            Btn_WordEdit.Text = rm.GetString("strEdit");
            BtnExit.Text = rm.GetString("strExit");
            SetBalloonTip();
            checkTimer();
        }

        /// <summary>
        /// Chooses the thread culture used for all later rm lookups. If Languages.ini exists, its
        /// Settings/Lang code is mapped to a full culture, for example "sc" to zh-CN, and an
        /// unknown code such as "xx" to en-US. Without the file, the parent of the OS UI culture is
        /// matched the same way, so de-AT has parent "de" and gives de-DE. Both CurrentCulture and
        /// CurrentUICulture are set on the calling thread only.
        /// </summary>
        private void LoadLanguage()
        {
            try
            {
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages.ini")))
                {
                    StringBuilder languageBuilder = new StringBuilder(255);
                    // Reads at most 255 characters, with "en" as the default when the key is
                    // missing.
                    GetPrivateProfileString("Settings", "Lang", "en", languageBuilder, 255, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages.ini"));
                    string lang = languageBuilder.ToString();
                    // An empty value, for example "Lang=" with nothing after it, is treated as
                    // English.
                    if (lang == String.Empty)
                        lang = "en";

                    if (String.Compare(lang, "de") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                    }
                    else if (String.Compare(lang, "en") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    }
                    else if (String.Compare(lang, "es") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
                    }
                    else if (String.Compare(lang, "fr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                    }
                    else if (String.Compare(lang, "it") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
                    }
                    else if (String.Compare(lang, "ja") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                    }
                    else if (String.Compare(lang, "ko") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                    }
                    else if (String.Compare(lang, "nl") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                    }
                    else if (String.Compare(lang, "pt") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                    }
                    else if (String.Compare(lang, "ru") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                    }
                    else if (String.Compare(lang, "tr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
                    }
                    else if (String.Compare(lang, "sc") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                    }
                    else if (String.Compare(lang, "tc") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    }
                }
                else
                {
                    //! if there is no above ini file, set the language according to OS language.
                    CultureInfo parentCI = Thread.CurrentThread.CurrentUICulture.Parent;
                    if (String.Compare(parentCI.Name, "de") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                    }
                    else if (String.Compare(parentCI.Name, "en") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    }
                    else if (String.Compare(parentCI.Name, "es") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
                    }
                    else if (String.Compare(parentCI.Name, "fr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                    }
                    else if (String.Compare(parentCI.Name, "it") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
                    }
                    else if (String.Compare(parentCI.Name, "ja") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                    }
                    else if (String.Compare(parentCI.Name, "ko") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                    }
                    else if (String.Compare(parentCI.Name, "nl") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                    }
                    else if (String.Compare(parentCI.Name, "pt") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                    }
                    else if (String.Compare(parentCI.Name, "ru") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                    }
                    else if (String.Compare(parentCI.Name, "tr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
                    }
                    else if (String.Compare(parentCI.Name, "zh-CHS") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                    }
                    else if (String.Compare(parentCI.Name, "zh-CHT") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    }
                }
                // Created after the culture is chosen. GetString picks the resource set for the
                // thread's CurrentUICulture at the time of each call.
                rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());
            }
            //! if there are no language dll files corresponding to above cases, set the default language.
            catch (System.Resources.MissingManifestResourceException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                // On a missing resource set the thread falls back to en-US and rm is recreated.
                LoadDefaultLanguage();
            }
        }

        private void LoadDefaultLanguage()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// One three-second timer drives all device polling. It is called once from Form1_Load, and
        /// each call would create a new timer with its own handler.
        /// </summary>
        private void checkTimer()
        {
            g_timer = new System.Windows.Threading.DispatcherTimer();
            g_timer.Tick += new EventHandler(deviceCheck);
            g_timer.Interval = new TimeSpan(0, 0, 3);
            g_timer.Start();
        }

        /// <summary>
        /// Each tick returns early, changing nothing, while GetScannerStatus is true or if either
        /// device call throws. Otherwise key value 255 shows the not-found icon, 0xF0 shows the
        /// ready icon and rearms m_bIsFirstCheckDevice, and any other value shows the ready icon
        /// and may dispatch a button action. For example, the polls 255, 0x00, 0x10 give: not
        /// found, ready with a balloon but nothing dispatched, then an image scan.
        /// </summary>
        private void deviceCheck(Object Sender, EventArgs e)
        {
            Byte keyStatus = 0;
            try
            {
                // A scan in progress suspends polling, so the icon and flags keep their last
                // values until the scanner reports idle.
                if (!m_SpiScan.GetScannerStatus())
                {
                    System.Console.WriteLine("GetScannerStatus is not scanning.");
                    keyStatus = m_SpiScan.GetKeyStatus();
                }
                else
                    return;
            }
            catch
            {
                // Device errors are swallowed, and the next tick three seconds later tries again.
                return;
            }
            System.Console.WriteLine("device check !!!!!! = " + keyStatus);
            System.Console.WriteLine(System.DateTime.Now.ToString("MMddyy-HHmmss"));
            if (keyStatus == 255)
            {
                notifyIcon1.Icon = icon_NotFound;
                m_bIsFirstCheckDevice = true;
                // The not-ready balloon appears only when the state changes from ready to not
                // ready, or on the very first poll.
                if (m_bIsScannerReady || m_bIsFirstActive)
                {
                    notifyIcon1.BalloonTipText = rm.GetString("strScannerNotReady");
                    notifyIcon1.ShowBalloonTip(3000);
                }
                m_bIsScannerReady = false;
                m_bIsFirstActive = false;
            }
            else if (keyStatus == 0xF0)
            {
                notifyIcon1.Icon = icon_Ready;
                m_bIsFirstCheckDevice = true;
            }
            else 
            {
                notifyIcon1.Icon = icon_Ready;
                // The ready balloon appears only when the state changes from not ready to ready,
                // or on the very first poll.
                if (!m_bIsScannerReady || m_bIsFirstActive)
                {
                    notifyIcon1.BalloonTipText = rm.GetString("strScannerReady");
                    notifyIcon1.ShowBalloonTip(3000);
                }
                m_bIsScannerReady = true;
                m_bIsFirstActive = false;

                // Do button scan when m_bImgProcess is false
                if (!m_bImgProcess && !m_bIsFirstCheckDevice)
                {
					switch (keyStatus)
					{
						// 0x10 starts an image scan and 0x04 a PDF scan, each guarded again inside
						// its handler. 0x01 launches the program configured under PanelSettings.
						// Other values only reset m_bIsScannerBusy.
						case 0x10:
							m_bIsScannerBusy = true;
							m_nADFScanCount = 0;
							HKButtonScan();
							break;
						case 0x04:
							m_bIsScannerBusy = true;
							m_nADFScanCount = 0;
							HKButtonPDF();
							break;
						case 0x01:
							m_bIsScannerBusy = false;
							m_nADFScanCount = 0;
							HKButtonPanel();
							break;
						case 0xF0:
							Console.WriteLine("Scanner is busy.");
							m_bIsScannerBusy = true;
							m_nADFScanCount = 0;
							break;
						case 0xFF:
							m_bIsScannerBusy = false;
							m_nADFScanCount = 0;
							break;
						default:
							m_bIsScannerBusy = false;
							break;
					}
				}

                // Clearing the flag after the switch means the value read on the first ready poll
                // is only observed, and dispatching starts with the next poll.
                if (keyStatus != 0xFF && keyStatus != 0xF0)
                    m_bIsFirstCheckDevice = false;
                Console.WriteLine("IsFirstCheckDevice = {0}", m_bIsFirstCheckDevice);
            }
        }

        /// <summary>
        /// Only Application.Exit and Windows shutdown may really close the form. Any other close,
        /// such as the title-bar X, is cancelled, so the app stays in the tray. The window is
        /// hidden in every case.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.ApplicationExitCall || e.CloseReason == CloseReason.WindowsShutDown)
                e.Cancel = false;
            else
                e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// The timer is stopped first so that no tick runs during shutdown. Close raises
        /// FormClosing with UserClosing, which is cancelled and only hides the form.
        /// Application.Exit then closes with ApplicationExitCall, which Form1_FormClosing allows.
        /// </summary>
        private void Exit_Click(object sender, EventArgs e)
        {
            if (g_timer != null)
            {
                g_timer.Stop();
                g_timer = null;
            }
            this.Close();
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// A left click restores a minimized window and shows it. Any other button opens the
        /// context menu with its bottom edge at the cursor. For example, a cursor at y=1060 and a
        /// 38-pixel menu put the menu at y=1022.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {// to open the window of the app. by taskbar when the restore button is pressed.
                if (this.WindowState == FormWindowState.Minimized)
                    this.WindowState = FormWindowState.Normal;
                Show();
            }
            else
            {
                Point p = Cursor.Position;
                 p.Y = p.Y - contextMenuStrip1.Size.Height;
                 contextMenuStrip1.Show(p);
            }
        }

        /// <summary>
        /// The dialog is modal, so LoadSettings runs only after it closes and the summary shows any
        /// saved changes. The dialog is disposed after the reload.
        /// </summary>
        private void Btn_ScanEdit_Click(object sender, EventArgs e)
        {
            // show Form2 dialog box.
            ScanSetting frmSetting = new ScanSetting();
            frmSetting.ShowDialog();
            LoadSettings();
            frmSetting.Dispose();
        }

        private void Btn_ScanAdd_Click(object sender, EventArgs e)
        {
            ScanSetting frmSetting = new ScanSetting();
            frmSetting.ShowDialog();
            frmSetting.Dispose();
        }

        /// <summary>
        /// Same flow as the image Edit button, for the PDF section.
        /// </summary>
        private void Btn_PDFEdit_Click(object sender, EventArgs e)
        {
            // show Form2 dialog box.
            PDFSetting frmPDF = new PDFSetting();
            frmPDF.ShowDialog();
            LoadSettings();
            frmPDF.Dispose();
        }

        private void Btn_PDFAdd_Click(object sender, EventArgs e)
        {
            PDFSetting frmPDF = new PDFSetting();
            frmPDF.ShowDialog();
            frmPDF.Dispose();
        }


        /// <summary>
        /// The Word settings can be edited only after OCR.InitSettings succeeded during
        /// LoadSettings.
        /// </summary>
        private void Btn_WordEdit_Click(object sender, EventArgs e)
        {
            if (!m_IsOCRReady)
                System.Windows.Forms.MessageBox.Show(rm.GetString("strOCRNotInstalled"));
            else
            {
                // show Form2 dialog box.
                WordSetting frmWord = new WordSetting();
                frmWord.ShowDialog();
                LoadSettings();
                frmWord.Dispose();
            }
        }

        

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //! Callback function to handle the events after scanning
        //! nStatus = 0 : scan is completed succesfully. Normal.
        //! nStatus = 1 : scan is completed succesfully. ADF
        //! nStatus = 2 : double feed occurred.
        //! nStatus = 3 : scanner is out of paper.
        //! nStatus = 4 : paper is skewed.
        //! nStatus = 5 : paper is jammed.
        //! nStatus = 6 : cover is open.
        //! nStatus = 7 : calibration is required.
        //! nStatus = 8 : scanner is not found.
        private void CallbackAfterScan(int nStatus, string strFile)
        {
            try
            {
                string strMessage;
                switch (nStatus)
                {
                    case 0: // scan completed.
                        // The failed-page statuses do not increment the count, so ImageProcessing
                        // waits only for pages that were reported complete.
                        m_nADFScanCount++;
                        if (Prescan.scanningDlg != null)
                        {
                            strMessage = rm.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strMessage);
                            // For source 0 the finish flag is set before DoImageProcess runs
                            // inline, because ImageProcessing would otherwise keep polling for
                            // further pages on this thread.
                            if (m_nScanSource == 0)
                            {
                                m_bIsFinishScan = true;
                                DoImageProcess();
                            }
                            else
                            {
                                // With no post-processing requested, DoImageProcess runs inline
                                // and only opens the folder or builds the document. Otherwise a
                                // worker is started, unless an earlier status 1 already started
                                // one. That worker sees m_bIsFinishScan become true at the end of
                                // this case and stops once it has handled every counted page.
                                if (!m_bAutoCrop && !m_bBlankPageRemoval && !m_bDeskew && !m_bIsTiff && !m_bIsMultiTiff && !m_bIsBMP && !m_bIsLineart && !m_bIsPNG)
                                    DoImageProcess();
                                else
                                {
                                    if (imgProcessThread == null)
                                    {
                                        imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                                        imgProcessThread.Start();
                                    }
                                }
                            }
                        }
                        // For example, three ADF pages with auto-crop give: status 1 (count 1,
                        // worker starts), status 1 (count 2), status 0 (count 3, worker reused).
                        // The flag set here then lets the worker's loop end after its third file.
                        m_bIsFinishScan = true;
                        break;
                    case 1: // scan completed as ADF
                        m_nADFScanCount++;
                        // Tells ImageProcessing that more pages may still arrive, so it keeps
                        // polling even when it has caught up with the count.
                        m_bIsFinishScan = false;
                        // The progress text is the localized "strScannedPages" string with the
                        // running count appended, for example that string followed by 4 on the
                        // fourth page.
                        strMessage = rm.GetString("strScannedPages") + m_nADFScanCount;
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.DisplayMessage(strMessage);
                        }
                        // The worker starts on the first ADF page only when some processing is
                        // needed, so pages are cropped or converted while later ones are still
                        // scanning. Without processing, pages wait in place for the final status.
                        if (m_bAutoCrop || m_bBlankPageRemoval || m_bDeskew || m_bIsTiff || m_bIsMultiTiff || m_bIsBMP || m_bIsLineart || m_bIsPNG)
                        {
                            if (imgProcessThread == null)
                            {
                                imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                                imgProcessThread.Start();
                            }
                        }
                        break;
                    case 2: // double feed error
                        // The image of the failed page is removed first, so neither processing nor
                        // the PDF or OCR step picks it up.
                        DeleteLastErrorImage(strFile);
                        MessageBox.Show(rm.GetString("strDoubleFeedOccurred"));
                        // A zero count means nothing usable was scanned, so the dialog is simply
                        // closed. Otherwise the earlier pages are processed just as in a normal
                        // finish.
                        if (m_nADFScanCount != 0)
                        {
                            strMessage = rm.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strMessage);
                            if (!m_bAutoCrop && !m_bBlankPageRemoval && !m_bDeskew && !m_bIsTiff && !m_bIsMultiTiff && !m_bIsBMP && !m_bIsLineart && !m_bIsPNG)
                                DoImageProcess();
                            else
                            {
                                if (imgProcessThread == null)
                                {
                                    imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                                    imgProcessThread.Start();
                                }
                            }
                        }
                        else
                        {
                            if (Prescan.scanningDlg != null)
                            {
                                Prescan.scanningDlg.ScanningDlgClose();
                            }
                        }
                        // Setting the flag ends any worker's waiting loop once the counted pages
                        // are done.
                        m_bIsFinishScan = true;
                        break;
                    case 3: //no paper
                        // Nothing is processed after a paper-out status. Files already in the temp
                        // folder stay until CleanTempFolder runs, at the end of processing or at
                        // the next scan start.
                        MessageBox.Show(rm.GetString("strNoPaper"));
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                        }
                        m_bIsFinishScan = true;
                        break;
                    case 4: //paper skewe
                        // Handled like a double feed: the failed page is deleted and any earlier
                        // pages are still processed.
                        DeleteLastErrorImage(strFile);
                        MessageBox.Show(rm.GetString("strPaperSkew"));
                        if (m_nADFScanCount != 0)
                        {
                            strMessage = rm.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strMessage);
                            if (!m_bAutoCrop && !m_bBlankPageRemoval && !m_bDeskew && !m_bIsTiff && !m_bIsMultiTiff && !m_bIsBMP && !m_bIsLineart && !m_bIsPNG)
                                DoImageProcess();
                            else
                            {
                                if (imgProcessThread == null)
                                {
                                    imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                                    imgProcessThread.Start();
                                }
                            }
                        }
                        else
                        {
                            if (Prescan.scanningDlg != null)
                            {
                                Prescan.scanningDlg.ScanningDlgClose();
                            }
                        }
                        m_bIsFinishScan = true;
                        break;
                    case 5: //papar jam
                        // Handled like a double feed: the failed page is deleted and any earlier
                        // pages are still processed.
                        DeleteLastErrorImage(strFile);
                        MessageBox.Show(rm.GetString("strPaperJam"));
                        if (m_nADFScanCount != 0)
                        {
                            strMessage = rm.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strMessage);
                            if (!m_bAutoCrop && !m_bBlankPageRemoval && !m_bDeskew && !m_bIsTiff && !m_bIsMultiTiff && !m_bIsBMP && !m_bIsLineart && !m_bIsPNG)
                                DoImageProcess();
                            else
                            {
                                if (imgProcessThread == null)
                                {
                                    imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                                    imgProcessThread.Start();
                                }
                            }
                        }
                        else
                        {
                            if (Prescan.scanningDlg != null)
                            {
                                Prescan.scanningDlg.ScanningDlgClose();
                            }
                        }
                        m_bIsFinishScan = true;
                        break;
                    case 6: //cover open
                        // Handled like a double feed: the failed page is deleted and any earlier
                        // pages are still processed.
                        DeleteLastErrorImage(strFile);
                        MessageBox.Show(rm.GetString("strCoverOpen"));
                        if (m_nADFScanCount != 0)
                        {
                            strMessage = rm.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strMessage);
                            if (!m_bAutoCrop && !m_bBlankPageRemoval && !m_bDeskew && !m_bIsTiff && !m_bIsMultiTiff && !m_bIsBMP && !m_bIsLineart && !m_bIsPNG)
                                DoImageProcess();
                            else
                            {
                                if (imgProcessThread == null)
                                {
                                    imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                                    imgProcessThread.Start();
                                }
                            }
                        }
                        else
                        {
                            if (Prescan.scanningDlg != null)
                            {
                                Prescan.scanningDlg.ScanningDlgClose();
                            }
                        }
                        m_bIsFinishScan = true;
                        break;
                    case 7: // calibration required
                        // Calibration and scanner-not-found statuses only report the problem and
                        // close the progress dialog.
                        MessageBox.Show(rm.GetString("strCalibrationRequired"));
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                        }
                        m_bIsFinishScan = true;
                        break;
                    case 8: // Scanner not found
                        MessageBox.Show(rm.GetString("strScannerNotFound"));
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                        }
                        m_bIsFinishScan = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception thrown while handling a status closes the progress dialog without
                // any message.
                Prescan.scanningDlg.ScanningDlgClose();
            }
        }

        /// <summary>
        /// Deletes the named file under m_strSavePath and a companion file whose name keeps the
        /// first 17 characters, puts "B" in position 17 and keeps the four characters from position
        /// 18. For example, "xxxxxxxxxxxxxxxxxA.jpg" also removes "xxxxxxxxxxxxxxxxxB.jpg". strFile
        /// must be at least 22 characters long, or Substring throws ArgumentOutOfRangeException,
        /// which CallbackAfterScan's handler catches. Missing files are skipped.
        /// </summary>
        private void DeleteLastErrorImage(string strFile)
        {
            string strPath = m_strSavePath + strFile;
            if (File.Exists(strPath))
                File.Delete(strPath);

            string strCut = strFile.Substring(0, 17);
            string strExt = strFile.Substring(18, 4);
            strPath = m_strSavePath + strCut + "B" + strExt;
            if (File.Exists(strPath))
                File.Delete(strPath);
        }

        private void DoImageProcess()
        {
            // Turns the pages in the temp folder into the final output for the current scan type.
            // m_bImgProcess stays true for the whole run, which blocks button dispatch and new
            // scans. It is cleared, the temp folders emptied and the progress dialog closed, on
            // success and on failure alike; a failure is shown.
            m_bImgProcess = true;
            try
            {
                string strSavePath, strOCR_State, strOCR_Lang;
                // PDF branch: an empty or "0" OCR_State builds an image-only PDF, and any other
                // value runs OCR with OCR_Lang (English by default). TIFF and PNG are not checked
                // here because PDFScan always clears those flags. Whenever crop, blank removal,
                // deskew or line art applies, pages go through the processed temp folder first.
                if (m_strScanType == "PDF")
                {
                    IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
                    strSavePath = ini.IniReadValue("PDFSettings", "SavePath");
                    if (strSavePath == String.Empty)
                        strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    strOCR_State = ini.IniReadValue("PDFSettings", "OCR_State");
                    if (strOCR_State == String.Empty)
                        strOCR_State = "0";
                    strOCR_Lang = ini.IniReadValue("PDFSettings", "OCR_Lang");
                    if (strOCR_Lang == String.Empty)
                        strOCR_Lang = "English";
                    if (m_bAutoCrop || m_bBlankPageRemoval || m_bDeskew || m_bIsBMP || m_bIsLineart)
                    {
                        ImageProcessing(m_strTempPath, m_strProcessedTempPath);
                        if (strOCR_State == "0")
                            ImagesCombinePDF(m_strProcessedTempPath, strSavePath);
                        else
                            ImageOCRPDF(m_strProcessedTempPath, strSavePath, strOCR_Lang, m_strScanType);
                    }
                    else
                    {
                        if (strOCR_State == "0")
                            ImagesCombinePDF(m_strTempPath, strSavePath);
                        else
                            ImageOCRPDF(m_strTempPath, strSavePath, strOCR_Lang, m_strScanType);
                    }
                }
                else if (m_strScanType == "Word")
                {
					IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
					strSavePath = ini.IniReadValue("WordSettings", "SavePath");
					if (strSavePath == String.Empty)
						strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					strOCR_Lang = ini.IniReadValue("WordSettings", "OCR_Lang");
                    if (strOCR_Lang == String.Empty)
                        strOCR_Lang = "Chinese Simplified";
                    if (m_bAutoCrop || m_bBlankPageRemoval || m_bDeskew || m_bIsBMP || m_bIsLineart)
                    {
                        ImageProcessing(m_strTempPath, m_strProcessedTempPath);
                        ImageOCRPDF(m_strProcessedTempPath, strSavePath, strOCR_Lang, m_strScanType);
                    }
                    else
                    {
                        ImageOCRPDF(m_strTempPath, strSavePath, strOCR_Lang, m_strScanType);
                    }
                }
                else
                {
                    IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
                    strSavePath = ini.IniReadValue("ScanSettings", "SavePath") + "\\";
                    if (strSavePath == String.Empty)
                    {
                        strSavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\";
                    }
                    if (m_bAutoCrop || m_bBlankPageRemoval || m_bDeskew || m_bIsTiff || m_bIsMultiTiff || m_bIsBMP || m_bIsLineart || m_bIsPNG)
                    {
                        ImageProcessing(m_strTempPath, strSavePath);
						if (Directory.Exists(strSavePath))
                            Process.Start(strSavePath);
                    }
                    else
                    {
						if (Directory.Exists(strSavePath))
                            Process.Start(strSavePath);
                    }
                }
                // The temp folders are emptied before the flag clears, so a scan that starts once
                // processing ends finds no leftover pages.
                CleanTempFolder();
                m_bImgProcess = false;
                if (Prescan.scanningDlg != null)
                    Prescan.scanningDlg.ScanningDlgClose();
            }
            catch (Exception ex)
            {
                m_bImgProcess = false;
                CleanTempFolder();
                if (Prescan.scanningDlg != null)
                    Prescan.scanningDlg.ScanningDlgClose();
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the file cannot be opened exclusively for reading, for example while
        /// the scanner is still writing it. Only IOException counts as locked; other exceptions,
        /// such as access denied, reach the caller. The stream is closed in finally, so the check
        /// itself leaves no lock behind.
        /// </summary>
        public Boolean CheckFileBeingUsed(FileInfo file)
        {
            FileStream stream = null;
            bool fileIsLocked = false;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                fileIsLocked = false;
            }
            catch (IOException)
            {
                fileIsLocked = true;
                System.Console.WriteLine("File is being used = " + fileIsLocked);
                return fileIsLocked;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            System.Console.WriteLine("File is being used = " + fileIsLocked);
            return fileIsLocked;
        }

        // Do the image processing for the scanned bitmap files
        // crop vertically, straight, remove blank page, multiTiff, 
        private void ImageProcessing(string strSrcFilePath, string strDesFilePath)
        {
            // Works in passes: each pass pauses briefly, lists the .jpg and .bmp files in
            // strSrcFilePath, and handles them one by one. Each handled source file is deleted and
            // counted, including blank pages that are dropped. A file that is too small or locked
            // ends the pass early, and the next pass relists the folder. The loop ends once
            // nCountFile has reached m_nADFScanCount and the scan is finished. For example, a
            // count of 3 with the finish flag set ends after the third file. An exception stops
            // everything and shows a message box.
            MemoryStream ms = null;
            Bitmap bmp, outputData;
            ImageProcess imgProc = new ImageProcess(m_nScanResolution, m_nScanMode);
            int nCountFile = 0;
            int nSavedFiles = 0;
            int nLastImageSizeCount = 0;
            // Persists across passes, so a multi-page TIFF collects pages from every pass into one
            // file.
            bool nFirstTiffPage = true;
            bool bIsColorImage = true;
            string strMultiTiffFilePath = String.Empty;

            try
            {
                // Overwritten per page on the crop path: 5 for 1-bpp pages and 100 for all others.
                // The initial 40 is not read on the paths below.
                int cutPos = 40;
                var directory = new DirectoryInfo(strSrcFilePath);
                // Extensions are compared after lowercasing, so ".JPG" matches as well. Other
                // files in the folder, such as .tif, are left untouched.
                var extensions = new string[] { ".jpg", ".bmp"};
                do
                {
                    // Each pass starts with a 200 ms pause, so an idle wait for the next ADF page
                    // relists the folder about five times a second.
                    System.Threading.Thread.Sleep(200);
                    System.Console.WriteLine("Do image crop .....foreach file....");
                    // foreach file
                    var files = (from file in directory.EnumerateFiles()
                                where extensions.Contains(file.Extension.ToLower())
                                select file).ToArray();
                    foreach (FileInfo fi in files)
                    {
                        // A file of 64 bytes or less is treated as not yet written. It is deleted
                        // and counted from the tenth consecutive sighting on, once the scan has
                        // finished. Until then the pass waits 500 ms and starts over.
                        if (fi.Length <= 64)
                        {
                            Console.WriteLine(fi.Name + " image size <= 0");
                            nLastImageSizeCount++;
                            if (m_bIsFinishScan && nLastImageSizeCount >= 10)
                            {
                                File.Delete(fi.FullName);
                                Debug.WriteLine(fi.FullName + " deleted...");
                                nCountFile++;
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }
                            break;
                        }
                        Debug.WriteLine(fi.FullName + " image size > 0");
                        // check whether the file is being used
                        if (CheckFileBeingUsed(fi))
                        {
                            Debug.WriteLine(fi.FullName + " is being used....");
                            System.Threading.Thread.Sleep(1000);
                            break;
                        }
                        Debug.WriteLine(fi.Name + " is not used....");
                        // Once a complete, unlocked file is found, the run of too-small sightings
                        // starts again from zero.
                        nLastImageSizeCount = 0;
                        // The bytes are copied into memory first. A Bitmap built from a file path
                        // keeps that file locked, and the source must be deleted after saving.
                        ms = new MemoryStream(File.ReadAllBytes(fi.FullName));
                        if (ms == null)
                        {
                            break;
                        }
                        bmp = new Bitmap(ms);
                        if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                            bIsColorImage = true;
                        else
                            bIsColorImage = false;

                        // Flatbed auto-size path: the image is deskewed and cropped in one call.
                        // The method then returns after this first file, finishing a multi-page
                        // TIFF itself, without updating nCountFile or reaching the loop's end.
                        if (m_bIsAutoCropOnFlatbed)
                        {
                            // Line art is reduced to 1 bpp, and ScanMode 1 is converted to
                            // grayscale. Both reset the DPI to m_nScanResolution, because the
                            // converted bitmap is a new image.
                            outputData = imgProc.AutoDeskewCropOnFlatbedScan(bmp);
                            if (m_bIsLineart)
                            {
                                outputData = ImageProcess.CopyToBpp(outputData, 1);
                                outputData.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                            }
                            else if (m_nScanMode == 1)
                            {
                                outputData = imgProc.MakeGrayscale(outputData);
                                outputData.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                            }

                            // The output format follows one rule on every path: BMP, PNG or TIFF
                            // replace the extension (p1.jpg becomes p1.png). A 1-bpp image goes
                            // through MakeOneTiff1bppFile for single TIFF. Multi-TIFF appends
                            // pages. With no format set, the source name is kept.
                            if (m_bIsBMP)
                            {
                                outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                            }
                            else if (m_bIsPNG)
                            {
                                outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                            }
                            else if (m_bIsTiff)
                            {
                                if(outputData.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                    outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                                else
                                    imgProc.MakeOneTiff1bppFile(outputData, Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"));
                            }
                            else if (m_bIsMultiTiff)
                            {
								// Multi-page TIFF: the first saved page creates the file, named
								// after that page's source with a .tif extension. Every later page
								// in this call is appended to the same path, and EndTiffImage
								// finishes it.
								if (nFirstTiffPage)
								{
									strMultiTiffFilePath = Path.ChangeExtension(strDesFilePath + fi.Name, ".tif");
									imgProc.MakeFirstTiffPage(outputData, strMultiTiffFilePath);
									nFirstTiffPage = false;
								}
								else
								{
									imgProc.AddTiffPage(outputData, strMultiTiffFilePath);
								}
                            }
                            else
                            {
                                // Only the exact extensions ".BMP" and ".bmp" are saved as bitmap.
                                // Every other extension, including mixed case such as ".Bmp", is
                                // written as JPEG under its original name.
                                if (Path.GetExtension(fi.FullName) == ".BMP" || Path.GetExtension(fi.FullName) == ".bmp")
                                    outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Bmp);
                                else
                                    outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }

                            bmp.Dispose();
                            ms.Close();
                            ms.Dispose();
                            File.Delete(fi.FullName);
                            if (m_bIsMultiTiff)
                                imgProc.EndTiffImage();
                            return;
                        }

                        // Crop path: the boundaries are found on a reduced, filtered copy
                        // (outputData), while the cut is made on the full page (bmp). Deskew, when
                        // enabled, rotates both so that the boundaries found on the copy still fit
                        // the page.
                        if (m_bAutoCrop)
                        {
                            outputData = imgProc.CreateSmallImageForDeskew6(bmp);
                            // Image Processing for OCR ---------------------------------------
                            if (bmp.HorizontalResolution == 200)
                                outputData = imgProc.Contrast(outputData, 0, -25);
                            else if (bmp.HorizontalResolution == 300)
                                outputData = imgProc.Contrast(outputData, 0, -10);
                            else if (bmp.HorizontalResolution == 600)
                                outputData = imgProc.Contrast(outputData, 0, -20);
                            // Image Processing for OCR ---------------------------------------
                            outputData = imgProc.ConvolutionFilterForMean3x3Blur(outputData, 1D / 9, 0);
                            outputData = imgProc.ConvolutionFilter(outputData, false);

                            if (m_bDeskew)
                            {
                                // GetSkewAngle7 runs on the analysis copy before either DoSkew
                                // call, and its return value is not used here. Keep the
                                // measurement ahead of both rotations when changing this block.
                                imgProc.GetSkewAngle7(outputData);
                                outputData = imgProc.DoSkew(outputData);
                                bmp = imgProc.DoSkew(bmp);
                            }
                            int topmost = 0;
                            int bottommost = 0;
                            int leftmost = 0;
                            int rightmost = 0;

                            // The threshold depends on the full page's format: 5 for 1-bpp pages
                            // and 100 for every other format.
                            if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                cutPos = 5;
                            else
                                cutPos = 100;
                            outputData = imgProc.CalculateCropPosColorWithFilter(outputData, cutPos, ref topmost, ref bottommost, ref leftmost, ref rightmost);
                            Debug.WriteLine("CalculateCropPosColorWithFilter topmost = " + topmost +
                                ", bottommost = " + bottommost + ", leftmost = " + leftmost + ", rightmost = " + rightmost);

                            //! Don't do crop if smaller than minimum scan area
                            if (topmost == 0 && bottommost == outputData.Height &&
                                leftmost == 0 && rightmost == outputData.Width)
                            {
                                outputData = bmp;
                            }
                            else
                            {
                                // The bounds measured on the analysis copy are passed together
                                // with the full page, and the crop is made on the full page.
                                outputData = imgProc.CropWhiteSpace(outputData, bmp, topmost, bottommost, leftmost, rightmost);
                            }

                            // The blank test runs on the cropped result. A blank page is not
                            // saved, but its source is still deleted and counted below, so the
                            // loop's page count still matches.
                            if (m_bBlankPageRemoval)
                            {
                                if (!imgProc.IsBlankPage(outputData))
                                {
                                    if (outputData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                    {
                                        if (m_bIsLineart)
                                        {
                                            outputData = ImageProcess.CopyToBpp(outputData, 1);
                                            outputData.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                                        }

                                        if (m_bIsBMP)
                                        {
                                            outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                                        }
                                        else if (m_bIsPNG)
                                        {
                                            outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                                        }
                                        else if (m_bIsTiff)
                                        {
                                            if (outputData.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                                outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                                            else
                                                imgProc.MakeOneTiff1bppFile(outputData, Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"));
                                        }
                                        else if (m_bIsMultiTiff)
                                        {
                                            if (nFirstTiffPage)
                                            {
                                                strMultiTiffFilePath = Path.ChangeExtension(strDesFilePath + fi.Name, ".tif");
                                                imgProc.MakeFirstTiffPage(outputData, strMultiTiffFilePath);
												nFirstTiffPage = false;
                                            }
                                            else
                                            {
                                                imgProc.AddTiffPage(outputData, strMultiTiffFilePath);
                                            }
                                        }
                                        else
                                        {
                                            if(Path.GetExtension(fi.FullName) == ".BMP" || Path.GetExtension(fi.FullName) == ".bmp")
                                                outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Bmp);
                                            else
                                                outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }
                                    }
                                    else
                                    {
                                        if (m_bIsLineart)
                                        {
                                            outputData = ImageProcess.CopyToBpp(outputData, 1);
                                            outputData.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                                        }

                                        if (m_bIsBMP)
                                        {
                                            outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                                        }
                                        else if (m_bIsPNG)
                                        {
                                            outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                                        }
                                        else if (m_bIsTiff)
                                        {
                                            if (outputData.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                                outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                                            else
                                                imgProc.MakeOneTiff1bppFile(outputData, Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"));
                                        }
                                        else if (m_bIsMultiTiff)
                                        {
                                            if (nFirstTiffPage)
                                            {
                                                strMultiTiffFilePath = Path.ChangeExtension(strDesFilePath + fi.Name, ".tif");
                                                imgProc.MakeFirstTiffPage(outputData, strMultiTiffFilePath);
                                                nFirstTiffPage = false;
                                            }
                                            else
                                            {
                                                imgProc.AddTiffPage(outputData, strMultiTiffFilePath);
                                            }
                                        }
                                        else
                                        {
                                            if (Path.GetExtension(fi.FullName) == ".BMP" || Path.GetExtension(fi.FullName) == ".bmp")
                                                outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Bmp);
                                            else
                                                outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }
                                    }
                                    // After each page kept by the blank check, the loop pauses 200
                                    // ms before it goes on.
                                    System.Threading.Thread.Sleep(200);
                                    nSavedFiles++;
                                }
                                else
                                    Debug.WriteLine("File " + fi.Name + " is blank page.");
                            }
                            else
                            {
                                if (outputData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                {
                                    if (m_bIsLineart)
                                    {
                                        outputData = ImageProcess.CopyToBpp(outputData, 1);
                                        outputData.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                                    }

                                    if (m_bIsBMP)
                                    {
                                        outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                                    }
                                    else if (m_bIsPNG)
                                    {
                                        outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                                    }
                                    else if (m_bIsTiff)
                                    {
                                        if (outputData.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                            outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                                        else
                                            imgProc.MakeOneTiff1bppFile(outputData, Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"));
                                    }
                                    else if (m_bIsMultiTiff)
                                    {
                                        if (nFirstTiffPage)
                                        {
                                            strMultiTiffFilePath = Path.ChangeExtension(strDesFilePath + fi.Name, ".tif");
                                            imgProc.MakeFirstTiffPage(outputData, strMultiTiffFilePath);
                                            nFirstTiffPage = false;
                                        }
                                        else
                                        {
                                            imgProc.AddTiffPage(outputData, strMultiTiffFilePath);
                                        }
                                    }
                                    else
                                    {
                                        if (Path.GetExtension(fi.FullName) == ".BMP" || Path.GetExtension(fi.FullName) == ".bmp")
                                            outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Bmp);
                                        else
                                            outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                }
                                else
                                {
                                    if (m_bIsLineart)
                                    {
                                        outputData = ImageProcess.CopyToBpp(outputData, 1);
                                        outputData.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                                    }

                                    if (m_bIsBMP)
                                    {
                                        outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                                    }
                                    else if (m_bIsPNG)
                                    {
                                        outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                                    }
                                    else if (m_bIsTiff)
                                    {
                                        if (outputData.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                            outputData.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                                        else
                                            imgProc.MakeOneTiff1bppFile(outputData, Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"));
                                    }
                                    else if (m_bIsMultiTiff)
                                    {
                                        if (nFirstTiffPage)
                                        {
                                            strMultiTiffFilePath = Path.ChangeExtension(strDesFilePath + fi.Name, ".tif");
                                            imgProc.MakeFirstTiffPage(outputData, strMultiTiffFilePath);
                                            nFirstTiffPage = false;
                                        }
                                        else
                                        {
                                            imgProc.AddTiffPage(outputData, strMultiTiffFilePath);
                                        }
                                    }
                                    else
                                    {
                                        if (Path.GetExtension(fi.FullName) == ".BMP" || Path.GetExtension(fi.FullName) == ".bmp")
                                            outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Bmp);
                                        else
                                            outputData.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                }
                                nSavedFiles++;
                            }
                            // If no crop was made, outputData is bmp itself, and this call
                            // disposes the page as well.
                            outputData.Dispose();
                        }
                        // Just do blank page detection
                        else if (m_bBlankPageRemoval)
                        {
                            
                            // Blank-only path: the test runs on a reduced copy, but the full page
                            // is what gets saved. With no format or line art requested, the source
                            // file is copied byte for byte, overwriting any file of the same name.
                            outputData = imgProc.CreateSmallImage(bmp);
                            if (!imgProc.IsBlankPage(outputData))
                            {
                                if (m_bIsLineart)
                                {
                                    bmp = ImageProcess.CopyToBpp(bmp, 1);
                                    bmp.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                                }

                                if (m_bIsBMP)
                                {
                                    bmp.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                                }
                                else if (m_bIsPNG)
                                {
                                    bmp.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                                }
                                else if (m_bIsTiff)
                                {
                                    if (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                        bmp.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                                    else
                                        imgProc.MakeOneTiff1bppFile(bmp, Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"));
                                }
                                else if (m_bIsMultiTiff)
                                {
                                    if (nFirstTiffPage)
                                    {
                                        strMultiTiffFilePath = Path.ChangeExtension(strDesFilePath + fi.Name, ".tif");
                                        imgProc.MakeFirstTiffPage(bmp, strMultiTiffFilePath);
                                        nFirstTiffPage = false;
                                    }
                                    else
                                    {
                                        imgProc.AddTiffPage(bmp, strMultiTiffFilePath);
                                    }
                                }
                                else
                                    File.Copy(fi.FullName, strDesFilePath + fi.Name, true);
                                nSavedFiles++;
                            }
                            else
                                Debug.WriteLine("File " + fi.Name + " is blank page.");
                            outputData.Dispose();
                        }
                        // Not do anything
                        else
                        {
                            // With no crop or blank check, only line-art conversion and the
                            // requested format are applied; with no format the page keeps its
                            // source type, as above.
                            if (m_bIsLineart)
                            {
                                bmp = ImageProcess.CopyToBpp(bmp, 1);
                                bmp.SetResolution((float)m_nScanResolution, (float)m_nScanResolution);
                            }

                            if (m_bIsBMP)
                            {
                                bmp.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                            }
                            else if (m_bIsPNG)
                            {
                                bmp.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                            }
                            else if (m_bIsTiff)
                            {
                                if (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                    bmp.Save(Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                                else
                                    imgProc.MakeOneTiff1bppFile(bmp, Path.ChangeExtension(strDesFilePath + fi.Name, ".tif"));
                            }
                            else if (m_bIsMultiTiff)
                            {
                                if (nFirstTiffPage)
                                {
                                    strMultiTiffFilePath = Path.ChangeExtension(strDesFilePath + fi.Name, ".tif");
                                    imgProc.MakeFirstTiffPage(bmp, strMultiTiffFilePath);
                                    nFirstTiffPage = false;
                                }
                                else
                                {
                                    imgProc.AddTiffPage(bmp, strMultiTiffFilePath);
                                }
                            }
                            else
                            {
                                if (Path.GetExtension(fi.FullName) == ".BMP" || Path.GetExtension(fi.FullName) == ".bmp")
                                    bmp.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Bmp);
                                else
                                    bmp.Save(strDesFilePath + fi.Name, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                        }

                        // Removing the source from the folder keeps the next pass's listing from
                        // handling it twice. The count rises for saved and blank pages alike.
                        bmp.Dispose();
                        ms.Close();
                        ms.Dispose();
                        File.Delete(fi.FullName);
                        nCountFile++;
                        Debug.WriteLine("Image Processing : m_nADFScanCount = " + m_nADFScanCount + ", nCountFile = " + nCountFile + ", nSavedFiles = " + nSavedFiles);
                        
                    } // end of foreach file
                    Debug.WriteLine("Out of foreach m_nADFScanCount = " + m_nADFScanCount + ", nCountFile = " + nCountFile + ", m_bIsFinishScan = " + m_bIsFinishScan);
                } while (nCountFile < m_nADFScanCount || m_bIsFinishScan == false);
                // Multi-TIFF is finalized once, after the loop, so pages from every pass end up in
                // one file.
                if (m_bIsMultiTiff)
                    imgProc.EndTiffImage();
                Debug.WriteLine("Image Crop is finished.");
            }
            catch (System.Exception ex)
            {
                // On failure the memory stream is released, and the full exception text is shown.
                // Remaining source files are removed by CleanTempFolder in DoImageProcess.
                if (ms != null)
                {
                    ms.Close();
                    ms.Dispose();
                }
                MessageBox.Show(ex.ToString()); 
            }
        }

        /// <summary>
        /// Every scan entry point follows the same guards: it returns while processing runs or a
        /// scan is unfinished, drops any worker left from the previous scan, resets the page count
        /// and empties the temp folders before starting.
        /// </summary>
        private void HKButtonScan()
        {
            if (m_bImgProcess)
                return;
            if (!m_bIsFinishScan)
                return;
            m_nADFScanCount = 0;
            // Clearing the reference is required, because CallbackAfterScan starts a new worker
            // only while this field is null.
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }
            // Emptying the temp folders first keeps leftover pages from being counted or combined
            // into the new output.
            CleanTempFolder();
            NormalScan();
        }

        /// <summary>
        /// Same guards as HKButtonScan, for the Scan button.
        /// </summary>
        private void BtnScan_Click(object sender, EventArgs e)
        {
            if (m_bImgProcess)
                return;
            if (!m_bIsFinishScan)
                return;
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }
            m_nADFScanCount = 0;
            CleanTempFolder();
            NormalScan();
        }

        /// <summary>
        /// Same guards, then a PDF scan. deviceCheck reaches this method for key value 0x04.
        /// </summary>
        private void HKButtonPDF()
        {
            if (m_bImgProcess)
                return;
            if (!m_bIsFinishScan)
                return;
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }
            m_nADFScanCount = 0;
            CleanTempFolder();
            PDFScan();
        }

        /// <summary>
        /// Same guards as HKButtonPDF, for the PDF button.
        /// </summary>
        private void BtnPDF_Click(object sender, EventArgs e)
        {
            if (m_bImgProcess)
                return;

            if (!m_bIsFinishScan)
                return;
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }
            m_nADFScanCount = 0;
            CleanTempFolder();
            PDFScan();
        }

        /// <summary>
        /// Same guards, then a Word scan, which WordScan further gates on OCR being ready.
        /// </summary>
        private void HKButtonWord()
        {
            if (m_bImgProcess)
                return;
            if (!m_bIsFinishScan)
                return;
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }
            m_nADFScanCount = 0;
            CleanTempFolder();
            WordScan();
        }

        /// <summary>
        /// Same guards as HKButtonWord, for the Word button.
        /// </summary>
        private void BtnWord_Click(object sender, EventArgs e)
        {
            if (m_bImgProcess)
                return;
            if (!m_bIsFinishScan)
                return;
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }
            m_nADFScanCount = 0;
            CleanTempFolder();
            WordScan();
        }

        /// <summary>
        /// Returns at once if the scanner reports a scan in progress. Otherwise it resets the
        /// format flags, loads ScanSettings into the member flags, shows or activates the progress
        /// dialog and starts a no-UI scan. The callback is registered and m_bIsFinishScan cleared
        /// only if NoUIScan returns true.
        /// </summary>
        private void NormalScan()
        {
            if (m_SpiScan.GetScannerStatus())
                return;

            m_strScanType = "Scan";
            m_bIsTiff = false;
            m_bIsMultiTiff = false;
            m_bIsBMP = false;
            m_bIsLineart = false;
            m_bIsAutoCropOnFlatbed = false;
            m_bIsPNG = false;
            IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
            // A backslash is appended to the stored path here, and DeleteLastErrorImage and the
            // file names saved later rely on it.
            string strDesPath = ini.IniReadValue("ScanSettings", "SavePath") + "\\";
            if (strDesPath == String.Empty)
            {
                strDesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\";
                ini.IniWriteValue("ScanSettings", "SavePath", strDesPath);
            }
            m_strSavePath = strDesPath;
            // ScanSize 0, shown as the auto size label, turns on auto-crop, and any other size
            // turns it off.
            int nScanSize = ini.IniReadValueNum("ScanSettings", "ScanSize");
            if (nScanSize == 0)
                m_bAutoCrop = true;
            else
                m_bAutoCrop = false;
            int nBlankPageRemoval = ini.IniReadValueNum("ScanSettings", "RemoveBlankPage");
            if (nBlankPageRemoval == 1)
                m_bBlankPageRemoval = true;
            else
                m_bBlankPageRemoval = false;
            int nDeskew = ini.IniReadValueNum("ScanSettings", "Deskew");
            if (nDeskew == 1)
                m_bDeskew = true;
            else
                m_bDeskew = false;
            int nScanSource = ini.IniReadValueNum("ScanSettings", "ScanSource");
            // With source 0, blank removal and deskew are forced off whatever the ini says, and
            // auto size switches to the one-call flatbed crop in ImageProcessing.
            if (nScanSource == 0)
            {
                m_nScanSource = 0;
                m_bBlankPageRemoval = false;
                m_bDeskew = false;
                if (m_bAutoCrop)
                    m_bIsAutoCropOnFlatbed = true;
            }
            else
                m_nScanSource = 1;

            // FileFormat 1 selects BMP, 2 TIFF, 3 multi-page TIFF and 4 PNG. Any other value, such
            // as 0, keeps each page's scanned format.
            int nFileFormat = ini.IniReadValueNum("ScanSettings", "FileFormat");
            if (nFileFormat == 2)
                m_bIsTiff = true;
            else if (nFileFormat == 3)
                m_bIsMultiTiff = true;
            else if (nFileFormat == 1)
                m_bIsBMP = true;
            else if (nFileFormat == 4)
                m_bIsPNG = true;

            m_nScanMode = ini.IniReadValueNum("ScanSettings", "ScanMode");
            if (m_nScanMode == 2)
                m_bIsLineart = true;
            // The DPI is read as a number from the ScanResolutionString key, not from the
            // ScanResolution index used for the summary text.
            m_nScanResolution = ini.IniReadValueNum("ScanSettings", "ScanResolutionString");

            try
            {
                if (!Directory.Exists(m_strTempPath))
                    Directory.CreateDirectory(m_strTempPath);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString()); 
            }

            // The dialog is kept in the static Prescan.scanningDlg. CallbackAfterScan and
            // DoImageProcess update and close it, and a dialog left open is reused and brought to
            // the front.
            if (Prescan.scanningDlg == null)
            {
                ScanningDlg scanningDlg = new ScanningDlg();
                scanningDlg.Show();
                Prescan.scanningDlg = scanningDlg;
                Prescan.scanningDlg.DisplayMessage(rm.GetString("strScanning"));
            }
            else
            {
                Prescan.scanningDlg.Activate();
            }

            // Pages go to the temp folder whenever any processing or format change applies.
            // Otherwise they are scanned straight into the save folder, and DoImageProcess only
            // opens it.
            if (m_bAutoCrop || m_bBlankPageRemoval || m_bDeskew || m_bIsTiff || m_bIsMultiTiff || m_bIsBMP || m_bIsLineart || m_bIsPNG)
                m_ScanUI = new ScanUI(null, m_strTempPath);
            else
                m_ScanUI = new ScanUI(null, strDesPath);

            // Noui app. scan
            if (!m_ScanUI.NoUIScan(0))
                return;
                
            // move outside of the NoUIScan function
            CSpiScan scanSpi = new CSpiScan();
            // The callback is registered on a new CSpiScan after the scan has begun, so page
            // events reach CallbackAfterScan.
            scanSpi.CallbackAfterScan(CallbackAfterScan);

            // Blocks further scan starts until CallbackAfterScan reports a final status.
            m_bIsFinishScan = false;
        }

        /// <summary>
        /// Like NormalScan but for PDFSettings. Pages always go to the temp folder, no file format
        /// is read, and line art also selects BMP so that processing runs.
        /// </summary>
        private void PDFScan()
        {
            if (m_SpiScan.GetScannerStatus())
                return;

            m_strScanType = "PDF";
            m_bIsTiff = false;
            m_bIsMultiTiff = false;
            m_bIsBMP = false;
            m_bIsLineart = false;
            m_bIsAutoCropOnFlatbed = false;
            m_bIsPNG = false;

            IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
            // This value is used only to store a default when SavePath is empty. DoImageProcess
            // rereads the PDF SavePath when it builds the file.
            string strDesPath = ini.IniReadValue("PDFSettings", "SavePath");
            if (strDesPath == String.Empty)
            {
                strDesPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
                ini.IniWriteValue("PDFSettings", "SavePath", strDesPath);
            }
            // For PDF jobs the failed-page cleanup looks in the temp folder, where this scan
            // writes its pages.
            m_strSavePath = m_strTempPath;
            int nScanSize = ini.IniReadValueNum("PDFSettings", "ScanSize");
            if (nScanSize == 0)
                m_bAutoCrop = true;
            else
                m_bAutoCrop = false;
            int nBlankPageRemoval = ini.IniReadValueNum("PDFSettings", "RemoveBlankPage");
            if (nBlankPageRemoval == 1)
                m_bBlankPageRemoval = true;
            else
                m_bBlankPageRemoval = false;
            int nDeskew = ini.IniReadValueNum("PDFSettings", "Deskew");
            if (nDeskew == 1)
                m_bDeskew = true;
            else
                m_bDeskew = false;
            m_nScanMode = ini.IniReadValueNum("PDFSettings", "ScanMode");
            if (m_nScanMode == 2)
            {
                m_bIsBMP = true;
                m_bIsLineart = true;
            }
            m_nScanResolution = ini.IniReadValueNum("PDFSettings", "ScanResolutionString");
            int nScanSource = ini.IniReadValueNum("PDFSettings", "ScanSource");

            if (nScanSource == 0)
            {
                m_nScanSource = 0;
                m_bBlankPageRemoval = false;
                m_bDeskew = false;
                if(m_bAutoCrop)
                    m_bIsAutoCropOnFlatbed = true;
            }
            else
                m_nScanSource = 1;

            try
            {
                if (!Directory.Exists(m_strTempPath))
                    Directory.CreateDirectory(m_strTempPath);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString()); 
            }

            if (Prescan.scanningDlg == null)
            {
                ScanningDlg scanningDlg = new ScanningDlg();
                scanningDlg.Show();
                Prescan.scanningDlg = scanningDlg;
                Prescan.scanningDlg.DisplayMessage(rm.GetString("strScanning"));
            }
            else
            {
                Prescan.scanningDlg.Activate();
            }

            // The temp folder is always the target here, because the pages are combined or OCRed
            // afterwards.
            m_ScanUI = new ScanUI(null, m_strTempPath);

            // Noui app. scan
            if (!m_ScanUI.NoUIScan(1))
                return;

            // move outside of the NoUIScan function
            CSpiScan scanSpi = new CSpiScan();
            scanSpi.CallbackAfterScan(CallbackAfterScan);

            m_bIsFinishScan = false;
        }

        /// <summary>
        /// Like PDFScan but for WordSettings, with job 2 for NoUIScan. If OCR is not ready, only a
        /// message is shown and nothing else changes.
        /// </summary>
        private void WordScan()
        {
            if (!m_IsOCRReady)
            {
                MessageBox.Show(rm.GetString("strOCRNotInstalled"));
            }
            else
            {
                if (m_SpiScan.GetScannerStatus())
                    return;

                m_strScanType = "Word";
                m_bIsTiff = false;
                m_bIsMultiTiff = false;
                m_bIsBMP = false;
                m_bIsLineart = false;
                m_bIsAutoCropOnFlatbed = false;
                m_bIsPNG = false;

                IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
                string strDesPath = ini.IniReadValue("WordSettings", "SavePath");
                if (strDesPath == String.Empty)
                {
                    strDesPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
					ini.IniWriteValue("WordSettings", "SavePath", strDesPath);
				}
                // For Word jobs the failed-page cleanup looks in the temp folder, where this scan
                // writes its pages.
                m_strSavePath = m_strTempPath;
                int nScanSize = ini.IniReadValueNum("WordSettings", "ScanSize");
                if (nScanSize == 0)
                    m_bAutoCrop = true;
                else
                    m_bAutoCrop = false;
                int nBlankPageRemoval = ini.IniReadValueNum("WordSettings", "RemoveBlankPage");
                if (nBlankPageRemoval == 1)
                    m_bBlankPageRemoval = true;
                else
                    m_bBlankPageRemoval = false;
                int nDeskew = ini.IniReadValueNum("WordSettings", "Deskew");
                if (nDeskew == 1)
                    m_bDeskew = true;
                else
                    m_bDeskew = false;
                m_nScanMode = ini.IniReadValueNum("WordSettings", "ScanMode");
                if (m_nScanMode == 2)
                {
                    m_bIsBMP = true;
                    m_bIsLineart = true;
                }
                m_nScanResolution = ini.IniReadValueNum("WordSettings", "ScanResolutionString");
                int nScanSource = ini.IniReadValueNum("WordSettings", "ScanSource");

                if (nScanSource == 0)
                {
                    m_nScanSource = 0;
                    m_bBlankPageRemoval = false;
                    m_bDeskew = false;
                    if (m_bAutoCrop)
                        m_bIsAutoCropOnFlatbed = true;
                }
                else
                    m_nScanSource = 1;

                try
                {
                    if (!Directory.Exists(m_strTempPath))
                        Directory.CreateDirectory(m_strTempPath);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }

                if (Prescan.scanningDlg == null)
                {
                    ScanningDlg scanningDlg = new ScanningDlg();
                    scanningDlg.Show();
                    Prescan.scanningDlg = scanningDlg;
                    Prescan.scanningDlg.DisplayMessage(rm.GetString("strScanning"));
                }
                else
                {
                    Prescan.scanningDlg.Activate();
                }

                m_ScanUI = new ScanUI(null, m_strTempPath);

                // Noui app. scan
                if (!m_ScanUI.NoUIScan(2))
                    return;

                // move outside of the NoUIScan function
                CSpiScan scanSpi = new CSpiScan();
                scanSpi.CallbackAfterScan(CallbackAfterScan);

                m_bIsFinishScan = false;
            }
        }

        /// <summary>
        /// Starts the program stored under PanelSettings/Path. Any failure, including an empty or
        /// missing path, is shown as the full exception text in a message box.
        /// </summary>
        private void HKButtonPanel()
        {
            try
            {
                string destProgram = String.Empty;
                IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
                destProgram = ini.IniReadValue("PanelSettings", "Path");
                Process.Start(destProgram);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString()); 
            }
        }

        private void ImagesCombinePDF(string strImagesFolder, string strPDFPath)
        {
            // Output is named from the current time as MMddyy-HHmmss.pdf in strPDFPath. Source
            // paths are joined with '|', including a trailing one, e.g. C:\t\a.jpg|C:\t\b.jpg|.
            // Only .jpg, .bmp and .tif files are included, and the file opens only if PDF_Execute
            // produced it.
            string strDate = System.DateTime.Now.ToString("MMddyy-HHmmss");
            StringBuilder strPDF = new StringBuilder(strPDFPath + "\\" + strDate + ".pdf");
            StringBuilder strFiles = new StringBuilder("");
            var directory = new DirectoryInfo(strImagesFolder);
            var extensions = new string[] { ".jpg", ".bmp", ".tif" };
            var files = (from file in directory.EnumerateFiles()
                         where extensions.Contains(file.Extension.ToLower())
                         select file).ToArray();
            foreach (FileInfo fi in files)
            {
                strFiles.Append(fi.FullName);
                strFiles.Append("|");
            }
            // Files are passed in the order EnumerateFiles returns them, with no sorting, so that
            // order sets the page order. InitSettings is called on the new PDF object before
            // PDF_Execute.
            PDF pdf = new PDF();
            pdf.InitSettings();
            pdf.PDF_Execute(strFiles, strPDF);
            try
            {
                if (File.Exists(strPDF.ToString()))
                    Process.Start(strPDF.ToString());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }
            
        }

        /// <summary>
        /// Builds the same '|'-joined list of .jpg, .bmp and .tif files as ImagesCombinePDF and
        /// passes it with the language name to OCR_Execute. The output is named MMddyy-HHmmss in
        /// strPDFPath, with .rtf for scan type "Word" and .pdf otherwise. The result opens only if
        /// the file exists afterwards.
        /// </summary>
        private void ImageOCRPDF(string strImagesFolder, string strPDFPath, string strOCR_Lang, string strScanType)
        {
            string strDate = System.DateTime.Now.ToString("MMddyy-HHmmss");
            StringBuilder strPDF;
            if(strScanType == "Word")
                strPDF = new StringBuilder(strPDFPath + "\\" + strDate + ".rtf");
            else
                strPDF = new StringBuilder(strPDFPath + "\\" + strDate + ".pdf");
            StringBuilder strFiles = new StringBuilder("");
            var directory = new DirectoryInfo(strImagesFolder);
            var extensions = new string[] { ".jpg", ".bmp", ".tif" };
            var files = (from file in directory.EnumerateFiles()
                         where extensions.Contains(file.Extension.ToLower())
                         select file).ToArray();
            foreach (FileInfo fi in files)
            {
                strFiles.Append(fi.FullName);
                strFiles.Append("|");
            }
            OCR ocr = new OCR();
            ocr.OCR_Execute(strFiles, strPDF, new StringBuilder(strOCR_Lang));
            try
            {
                if (File.Exists(strPDF.ToString()))
                    Process.Start(strPDF.ToString());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }
        }
        
        /// <summary>
        /// Deletes the files, but not the subfolders, in the temp folder and then in the processed
        /// temp folder. A missing temp folder returns before the second one is checked. Any
        /// exception, such as a locked file, silently stops the cleanup and leaves the remaining
        /// files in place.
        /// </summary>
        private void CleanTempFolder()
        {
            try
            {
                if (!Directory.Exists(m_strTempPath))
                    return;
                
                DirectoryInfo dir = new DirectoryInfo(m_strTempPath);
                FileInfo[] files = dir.GetFiles("*.*");
                foreach (FileInfo file in files)
                {
                    file.Delete();
                }

                if (!Directory.Exists(m_strProcessedTempPath))
                    return;

                dir = new DirectoryInfo(m_strProcessedTempPath);
                files = dir.GetFiles("*.*");
                foreach (FileInfo file in files)
                {
                    file.Delete();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to localized source labels. Any other value returns the literal
        /// "Flatbed", which is not localized.
        /// </summary>
        private string GetScanSourceString(int nScanSource)
        {
            switch (nScanSource)
            {
                case 0:
                    return rm.GetString("strFlatbed");
                case 1:
                    return rm.GetString("strADFSimplex");
                case 2:
                    return rm.GetString("strADFDuplex");
                default:
                    return "Flatbed";
            }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to localized color, gray and line-art labels. Any other value returns
        /// the literal "Color".
        /// </summary>
        private string GetScanModeString(int nScanMode)
        {
            switch (nScanMode)
            {
                case 0:
                    return rm.GetString("strColor");
                case 1:
                    return rm.GetString("strGray");
                case 2:
                    return rm.GetString("strLineArt");
                default:
                    return "Color";
            }
        }

        /// <summary>
        /// 0, 5 and 6 use localized labels, while 1 to 4 return fixed paper names. Any other value,
        /// such as 9, returns "A4".
        /// </summary>
        private string GetScanSizeString(int nScanSize)
        {
            switch (nScanSize)
            {
                case 0:
                    return rm.GetString("strAuto");
                case 1:
                    return "A4";
                case 2:
                    return "A5";
                case 3:
                    return "B5";
                case 4:
                    return "Letter";
                case 5:
                    return rm.GetString("strNameCard");
                case 6:
                    return rm.GetString("strLongSheet");
                default:
                    return "A4";
            }
        }

        /// <summary>
        /// Maps the index to a DPI label: 3 gives "600 dpi", and an out-of-range value such as 7
        /// gives "200 dpi".
        /// </summary>
        private string GetResolutionString(int nResolution)
        {
            switch (nResolution)
            {
                case 0:
                    return "100 dpi";
                case 1:
                    return "200 dpi";
                case 2:
                    return "300 dpi";
                case 3:
                    return "600 dpi";
                default:
                    return "200 dpi";
            }
        }

        /// <summary>
        /// Owns the tray icon and context menu created in InitializeComponent, so Dispose releases
        /// them together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases the designer components when disposing, then lets the base class release the
        /// window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        

        /// <summary>
        /// Builds three identical panels, each holding a large action button, a read-only summary
        /// box and an Edit button, plus a tray icon whose context menu holds Exit. The designer
        /// texts are placeholders; Form1_Load and LoadSettings replace most of them with localized
        /// strings and ini values. The form is a fixed, topmost dialog that is placed by code
        /// rather than by Windows.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.BtnExit = new System.Windows.Forms.ToolStripMenuItem();
            this.textBox_PDFParameter = new System.Windows.Forms.TextBox();
            this.Btn_PDFEdit = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.BtnPDF = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Btn_ScanEdit = new System.Windows.Forms.Button();
            this.BtnScan = new System.Windows.Forms.Button();
            this.textBox_ScanParameter = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.Btn_WordEdit = new System.Windows.Forms.Button();
            this.textBox_WordParameter = new System.Windows.Forms.TextBox();
            this.BtnWord = new System.Windows.Forms.Button();
            this.contextMenuStrip1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "ADF HotKey Scan";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BtnExit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(127, 38);
            // 
            // BtnExit
            // 
            this.BtnExit.Name = "BtnExit";
            this.BtnExit.Size = new System.Drawing.Size(126, 34);
            this.BtnExit.Text = "Exit";
            this.BtnExit.Click += new System.EventHandler(this.Exit_Click);
            // 
            // textBox_PDFParameter
            // 
            this.textBox_PDFParameter.Font = new System.Drawing.Font("Arimo", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_PDFParameter.Location = new System.Drawing.Point(279, 22);
            this.textBox_PDFParameter.Name = "textBox_PDFParameter";
            this.textBox_PDFParameter.ReadOnly = true;
            this.textBox_PDFParameter.Size = new System.Drawing.Size(466, 32);
            this.textBox_PDFParameter.TabIndex = 5;
            // 
            // Btn_PDFEdit
            // 
            this.Btn_PDFEdit.BackColor = System.Drawing.Color.LightGray;
            this.Btn_PDFEdit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Btn_PDFEdit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Btn_PDFEdit.Font = new System.Drawing.Font("Arimo", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Btn_PDFEdit.ForeColor = System.Drawing.Color.Black;
            this.Btn_PDFEdit.Location = new System.Drawing.Point(595, 65);
            this.Btn_PDFEdit.Name = "Btn_PDFEdit";
            this.Btn_PDFEdit.Size = new System.Drawing.Size(150, 40);
            this.Btn_PDFEdit.TabIndex = 4;
            this.Btn_PDFEdit.Text = "Edit";
            this.Btn_PDFEdit.UseVisualStyleBackColor = false;
            this.Btn_PDFEdit.Click += new System.EventHandler(this.Btn_PDFEdit_Click);
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = global::HotKeyApp.Properties.Resources.button_bk1;
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.Btn_PDFEdit);
            this.panel2.Controls.Add(this.textBox_PDFParameter);
            this.panel2.Controls.Add(this.BtnPDF);
            this.panel2.Location = new System.Drawing.Point(12, 153);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(765, 133);
            this.panel2.TabIndex = 3;
            // 
            // BtnPDF
            // 
            this.BtnPDF.BackColor = System.Drawing.Color.Transparent;
            this.BtnPDF.BackgroundImage = global::HotKeyApp.Properties.Resources.button;
            this.BtnPDF.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtnPDF.FlatAppearance.BorderSize = 0;
            this.BtnPDF.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnPDF.Font = new System.Drawing.Font("Arimo", 10.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnPDF.Location = new System.Drawing.Point(14, 13);
            this.BtnPDF.Name = "BtnPDF";
            this.BtnPDF.Size = new System.Drawing.Size(250, 103);
            this.BtnPDF.TabIndex = 6;
            this.BtnPDF.Text = "PDF";
            this.BtnPDF.UseVisualStyleBackColor = false;
            this.BtnPDF.Click += new System.EventHandler(this.BtnPDF_Click);
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::HotKeyApp.Properties.Resources.button_bk1;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Controls.Add(this.Btn_ScanEdit);
            this.panel1.Controls.Add(this.BtnScan);
            this.panel1.Controls.Add(this.textBox_ScanParameter);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(765, 125);
            this.panel1.TabIndex = 2;
            // 
            // Btn_ScanEdit
            // 
            this.Btn_ScanEdit.BackColor = System.Drawing.Color.LightGray;
            this.Btn_ScanEdit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Btn_ScanEdit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Btn_ScanEdit.Font = new System.Drawing.Font("Arimo", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Btn_ScanEdit.ForeColor = System.Drawing.Color.Black;
            this.Btn_ScanEdit.Location = new System.Drawing.Point(595, 63);
            this.Btn_ScanEdit.Name = "Btn_ScanEdit";
            this.Btn_ScanEdit.Size = new System.Drawing.Size(150, 40);
            this.Btn_ScanEdit.TabIndex = 4;
            this.Btn_ScanEdit.Text = "Edit";
            this.Btn_ScanEdit.UseVisualStyleBackColor = false;
            this.Btn_ScanEdit.Click += new System.EventHandler(this.Btn_ScanEdit_Click);
            // 
            // BtnScan
            // 
            this.BtnScan.BackColor = System.Drawing.Color.Transparent;
            this.BtnScan.BackgroundImage = global::HotKeyApp.Properties.Resources.button;
            this.BtnScan.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtnScan.FlatAppearance.BorderSize = 0;
            this.BtnScan.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnScan.Font = new System.Drawing.Font("Arimo", 10.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnScan.Location = new System.Drawing.Point(14, 11);
            this.BtnScan.Name = "BtnScan";
            this.BtnScan.Size = new System.Drawing.Size(250, 103);
            this.BtnScan.TabIndex = 7;
            this.BtnScan.Text = "Scan";
            this.BtnScan.UseVisualStyleBackColor = false;
            this.BtnScan.Click += new System.EventHandler(this.BtnScan_Click);
            // 
            // textBox_ScanParameter
            // 
            this.textBox_ScanParameter.Font = new System.Drawing.Font("Arimo", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_ScanParameter.Location = new System.Drawing.Point(279, 20);
            this.textBox_ScanParameter.Name = "textBox_ScanParameter";
            this.textBox_ScanParameter.ReadOnly = true;
            this.textBox_ScanParameter.Size = new System.Drawing.Size(466, 32);
            this.textBox_ScanParameter.TabIndex = 6;
            // 
            // panel3
            // 
            this.panel3.BackgroundImage = global::HotKeyApp.Properties.Resources.button_bk1;
            this.panel3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel3.Controls.Add(this.Btn_WordEdit);
            this.panel3.Controls.Add(this.textBox_WordParameter);
            this.panel3.Controls.Add(this.BtnWord);
            this.panel3.Location = new System.Drawing.Point(12, 302);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(765, 133);
            this.panel3.TabIndex = 4;
            // 
            // Btn_WordEdit
            // 
            this.Btn_WordEdit.BackColor = System.Drawing.Color.LightGray;
            this.Btn_WordEdit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Btn_WordEdit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Btn_WordEdit.Font = new System.Drawing.Font("Arimo", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Btn_WordEdit.ForeColor = System.Drawing.Color.Black;
            this.Btn_WordEdit.Location = new System.Drawing.Point(595, 65);
            this.Btn_WordEdit.Name = "Btn_WordEdit";
            this.Btn_WordEdit.Size = new System.Drawing.Size(150, 40);
            this.Btn_WordEdit.TabIndex = 4;
            this.Btn_WordEdit.Text = "Edit";
            this.Btn_WordEdit.UseVisualStyleBackColor = false;
            this.Btn_WordEdit.Click += new System.EventHandler(this.Btn_WordEdit_Click);
            // 
            // textBox_WordParameter
            // 
            this.textBox_WordParameter.Font = new System.Drawing.Font("Arimo", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_WordParameter.Location = new System.Drawing.Point(279, 22);
            this.textBox_WordParameter.Name = "textBox_WordParameter";
            this.textBox_WordParameter.ReadOnly = true;
            this.textBox_WordParameter.Size = new System.Drawing.Size(466, 32);
            this.textBox_WordParameter.TabIndex = 5;
            // 
            // BtnWord
            // 
            this.BtnWord.BackColor = System.Drawing.Color.Transparent;
            this.BtnWord.BackgroundImage = global::HotKeyApp.Properties.Resources.button;
            this.BtnWord.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtnWord.FlatAppearance.BorderSize = 0;
            this.BtnWord.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnWord.Font = new System.Drawing.Font("Arimo", 10.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnWord.Location = new System.Drawing.Point(14, 13);
            this.BtnWord.Name = "BtnWord";
            this.BtnWord.Size = new System.Drawing.Size(250, 103);
            this.BtnWord.TabIndex = 6;
            this.BtnWord.Text = "Word";
            this.BtnWord.UseVisualStyleBackColor = false;
            this.BtnWord.Click += new System.EventHandler(this.BtnWord_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.WindowFrame;
            this.ClientSize = new System.Drawing.Size(795, 453);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Button Settngs";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
        }

        delegate void CallbackDelegate();

        // notify icon
        private NotifyIcon notifyIcon1;
        /// <summary>
        /// Opened by notifyIcon1_MouseClick for any button other than left. Its height decides how
        /// far above the cursor it appears.
        /// </summary>
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem BtnExit;
        private Button Btn_PDFEdit;
        private TextBox textBox_ScanParameter;
        private TextBox textBox_PDFParameter;

        /// <summary>
        /// Assigned in Form1_Load and swapped by deviceCheck: icon_NotFound for key value 255, and
        /// icon_Ready for every other value.
        /// </summary>
        private Icon icon_NotFound;
        private Icon icon_Ready;
        /// <summary>
        /// Set by LoadLanguage or LoadDefaultLanguage in the constructor, and used for every
        /// user-visible string after that.
        /// </summary>
        private ResourceManager rm;

        private Panel panel1;
        private Panel panel2;
        private Button Btn_ScanEdit;

        private Panel panel3;
        private Button Btn_WordEdit;
        private TextBox textBox_WordParameter;
        private Button BtnScan;
        private Button BtnPDF;
        private Button BtnWord; 
    }
}
