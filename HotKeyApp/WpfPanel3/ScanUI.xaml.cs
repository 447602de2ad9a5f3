/*
 * Drives a WPF scanner-settings window backed by INI files read and written through the kernel32
 * profile functions. The constructor sets the thread culture and the resource manager.
 * Window_Loaded resolves section names from the application-folder Mtwm.ini, seeds a per-user
 * copy, reads capabilities, crop values and last-used choices from it, and then lays out and fills
 * the controls. Handlers keep the m_nMtwmIni_SettingSection_* fields in step with the controls,
 * and Window_Closed writes them back. The preview window, the scanning dialog and this window
 * reach each other through the shared Prescan fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Windows.Threading;

namespace WpfPanel3
{
    /// <summary>
    /// ScanUI.xaml 的互動邏輯
    /// </summary>
    public partial class ScanUI : Window
    {
        //MTWM.ini setting item ---- string name ---- Section name = "CaseInfo" 
        //  >> Key Name = "SettingSectionName" >> KeyValuse = setting section name
        //  >> Key Name = "DSSectionName" >> KeyValuse = ds section name
        internal string m_strAppPath;          //software path
        internal string m_strSavePath;
        /// <summary>
        /// Per-user base folder; Window_Loaded appends the window title to it to form
        /// m_strLocalAppDataScannerDir, where the working INI copy lives.
        /// </summary>
        internal string m_strLocalAppData;
        internal string m_strLocalAppDataScannerDir;
        /// <summary>
        /// Path used by every profile call. It points at Mtwm.ini in the application folder only
        /// long enough to read the CaseInfo and title keys; Window_Loaded then repoints it at the
        /// per-user copy for all later reads and for the writes on close.
        /// </summary>
        private string m_strMtwmIni;
        /// <summary>
        /// Section holding the last-used choices; its name comes from CaseInfo, and the same
        /// section is used for loading and for saving.
        /// </summary>
        private string m_strMtwmIni_SettingSectionName;
        /// <summary>
        /// Section holding the device capability keys, the pre-scan values and the Language and
        /// UITitle keys.
        /// </summary>
        private string m_strMtwmIni_DSSectionName;
        private string m_strScanUILanguage;
        /// <summary>
        /// Becomes both the window title and the per-user folder name, so an empty UITitle makes
        /// the folder the LocalAppData root itself.
        /// </summary>
        private string m_strScanUITitle;

        //MTWM.ini ds setting item ---- string name ---- Section name = "DSSectionName"
        //  >> Key Name = "SupportModeCount" >> KeyValuse = how many mode scanner support
        //  >> Key Name = "SupportMode"      >> KeyValuse = what kind of mode scanner support
        //  >> Key Name = "SupportSourceCount" >> KeyValuse = how many source scanner support
        //  >> Key Name = "SupportSource"      >> KeyValuse = what kind of source scanner support
        //  >> Key Name = "SupportResCount" >> KeyValuse = how many kind resolution of scanner support
        //  >> Key Name = "SupportRes"   >> KeyValuse = what kind resolution of scanner support 
        //  >> Key Name = "PreScanDpi"    >> KeyValuse = pre-scan dpi
        //  >> Key Name = "PreScanWidth"  >> KeyValuse = pre-scan width
        //  >> Key Name = "PreScanHeight" >> KeyValuse = pre-scan height 
        //  >> Key Name = "PreScanFile"  >> KeyValuse = pre-scan image name (ex. Prescan.jpg)
        //  Section name = "SupportSize"
        //  >> Key Name = "Count"     >> KeyValuse = how many kind of paper size scanner support
        //  >> Key Name = "PaperName"    >> KeyValuse = what kind of paper size scanner support

        private int m_nMtwmIni_SupportModeCount;
        /// <summary>
        /// Each capability comes as a count key plus a space-separated list;
        /// ReadMtwmIni_DSSectionNameItem splits the list into an array whose length is the count.
        /// </summary>
        private string m_strMtwmIni_SupportMode;
        internal string[] m_strScanUI_ScanMode;

        private int m_nMtwmIni_SupportSourceCount;
        private string m_strMtwmIni_SupportSource;
        /// <summary>
        /// Source names by position. A source combo index is used directly as an index into this
        /// array, so the INI order has to match the fixed combo order Reflective, ADFSimplex,
        /// ADFDuplex.
        /// </summary>
        internal string[] m_strScanUI_ScanSource;

        /// <summary>
        /// Paper size count, which is also the size combo's item count while its last entry is
        /// present; SetupUIGroupControlContent compares against it to decide whether to trim or
        /// restore that entry.
        /// </summary>
        internal int m_nMtwmIni_SupportSizeCount;
        private string m_strMtwmIni_SupportSize;
        internal string[] m_strScanUI_ScanSize;

        private int m_nMtwmIni_SupportResolutionCount;
        private string m_strMtwmIni_SupportResolution;
        /// <summary>
        /// Resolution strings, shown in the combo unchanged.
        /// </summary>
        internal string[] m_strScanUI_ScanResolution;

        /// <summary>
        /// Pre-scan dpi, width and height, handed to CScanSize; a missing key reads as 0.
        /// </summary>
        internal int m_nMtwmIni_PreScanDpi;
        internal int m_nMtwmIni_PreScanWidth;
        internal int m_nMtwmIni_PreScanHeight;
        internal string m_strMtwmIni_PreScanFile;

        //pre-scan value we keep last time setting it
        internal int m_nMtwmIni_SettingSection_ScanMode;
        /// <summary>
        /// Saved choices that Window_Closed writes back. Source, size and resolution are positions
        /// in their combo boxes and arrays, not names or dpi values.
        /// </summary>
        internal int m_nMtwmIni_SettingSection_ScanSource;
        internal int m_nMtwmIni_SettingSection_ScanSize;
        internal int m_nMtwmIni_SettingSection_ScanResolution;
        internal int m_nMtwmIni_SettingSection_Brightness;
        internal int m_nMtwmIni_SettingSection_Contrast;
        internal int m_nMtwmIni_SettingSection_AutoBrightnessContrast;
        /// <summary>
        /// When this loads as 0, the two settings after it are forced to 0 as well.
        /// </summary>
        internal int m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection;
        internal int m_nMtwmIni_SettingSection_StopScanWhenOverlap;
        internal int m_nMtwmIni_SettingSection_BlankPageRemoval;

        //MTWM.ini autocrop setting item ---- string name ---- Section name = "AutoCrop"
        internal byte m_nBgR;
        /// <summary>
        /// Background colour and thresholds from the AutoCrop section, passed once to
        /// CScanSize.PrescanAutoCrop_SetBGInfo.
        /// </summary>
        internal byte m_nBgG;
        internal byte m_nBgB;
        internal float m_fColorThreshold;
        internal float m_fGrayThreshold;

        /// <summary>
        /// Built in Window_Loaded before the combos are filled, because the size handler uses it as
        /// soon as a size is selected while a preview window exists.
        /// </summary>
        internal CScanSize m_ScanSize = null;
        
        //Load RC file
        private ResourceManager rm;

        /// <summary>
        /// Preview control size in pixels, passed to CScanSize together with the pre-scan values.
        /// </summary>
        private int m_nImagePreviewCtrlW = 425;
        private int m_nImagePreviewCtrlH = 585;
        
        //Spi Scan Library
        private CSpiScan mSpiScanObj = null;
        /// <summary>
        /// A new thread is created for each scan started from the Scan button, while mSpiScanObj is
        /// created once and then reused.
        /// </summary>
        private Thread mSpiScanThread = null;
        
        
        /// <summary>
        /// Culture and resources are set before anything else. strAppPath is joined to the file
        /// name by plain concatenation, so it must end with a separator; for example, C:\App\ gives
        /// C:\App\Mtwm.ini.
        /// </summary>
        public ScanUI(string strAppPath, string strSavePath)
        {
            LoadLanguage();
            m_strAppPath = strAppPath;
            m_strSavePath = strSavePath;
            m_strLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            m_strMtwmIni = strAppPath + "Mtwm.ini";

            // Makes this instance reachable through Prescan.scanUI from construction on;
            // Window_Loaded sets it again.
            Prescan.scanUI = this;
        }
        #region Get info from Windows API or getprivateini
        /// <summary>
        /// All INI access goes through these Win32 calls, which return the default passed in when
        /// the key is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);

        /// <summary>
        /// Picks one culture, applies it to both CurrentCulture and CurrentUICulture of the calling
        /// thread only, and then creates rm. If Languages.ini exists in the base folder, its Lang
        /// key decides. Otherwise the parent of the current UI culture decides, so de-AT falls back
        /// through its parent de to de-DE. Any unlisted code ends in en-US.
        /// </summary>
        private void LoadLanguage()
        {
            try
            {
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages.ini")))//如果语言文件存在就采用相应的语言
                {
                    // Capacity 255 matches the size passed to the call, so longer values come back
                    // cut short.
                    StringBuilder temp = new StringBuilder(255);
                    GetPrivateProfileString("Settings", "Lang", "en",
                        temp, 255, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages.ini"));
                    string lang = temp.ToString();
                    // An empty Lang value, as in a line reading just Lang=, is treated the same as
                    // en.
                    if (lang == String.Empty)
                        lang = "en";

                    //根据Languages.ini文件动态设置线程错误采用的语言
                    if (string.Compare(lang, "de") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                    }
                    else if (string.Compare(lang, "en") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    }
                    else if (string.Compare(lang, "es") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
                    }
                    else if (string.Compare(lang, "fr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                    }
                    else if (string.Compare(lang, "it") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
                    }
                    else if (string.Compare(lang, "ja") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                    }
                    else if (string.Compare(lang, "ko") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                    }
                    else if (string.Compare(lang, "nl") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                    }
                    else if (string.Compare(lang, "pt") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                    }
                    else if (string.Compare(lang, "ru") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                    }
                    else if (string.Compare(lang, "tr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
                    }
                    else if (string.Compare(lang, "sc") == 0)
                    {
                        // Lang=sc selects zh-CN and Lang=tc selects zh-TW; each other code is a
                        // two-letter language paired with one country.
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                    }
                    else if (string.Compare(lang, "tc") == 0)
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
                else//Language file not exist, so we load default language
                {
                    // Using the parent lets a regional UI language match on its language part;
                    // fr-CA, for example, has the parent fr and becomes fr-FR. Chinese is matched
                    // by the parent names zh-CHS and zh-CHT rather than by zh.
                    CultureInfo culture = Thread.CurrentThread.CurrentUICulture.Parent;

                    if (string.Compare(culture.Name, "de") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                    }
                    else if (string.Compare(culture.Name, "en") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    }
                    else if (string.Compare(culture.Name, "es") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
                    }
                    else if (string.Compare(culture.Name, "fr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                    }
                    else if (string.Compare(culture.Name, "it") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
                    }
                    else if (string.Compare(culture.Name, "ja") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                    }
                    else if (string.Compare(culture.Name, "ko") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                    }
                    else if (string.Compare(culture.Name, "nl") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                    }
                    else if (string.Compare(culture.Name, "pt") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                    }
                    else if (string.Compare(culture.Name, "ru") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                    }
                    else if (string.Compare(culture.Name, "tr") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
                    }
                    else if (string.Compare(culture.Name, "zh-CHS") == 0)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                    }
                    else if (string.Compare(culture.Name, "zh-CHT") == 0)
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

                // Created after the culture is set; a GetString call without a culture argument
                // uses the calling thread's CurrentUICulture at the time of that call.
                rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());
            }
            catch (MissingManifestResourceException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                LoadDefaultLanguage();
            }
        }

        /// <summary>
        /// Forces en-US on the calling thread and recreates rm over the same resource set.
        /// </summary>
        private void LoadDefaultLanguage()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

            rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Loads in a fixed order: section names and the title from the application-folder INI,
        /// then the per-user copy, then the three INI sections, then CScanSize, and finally layout,
        /// content and selections. SetupUIControlContent must run before SetupUIControlSetting,
        /// because the latter selects indexes in the lists the former fills.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int get_successflag;
            // One buffer serves every read; each call overwrites it, so each value is copied out
            // with ToString right after its call.
            StringBuilder strRetVal = new StringBuilder(255);

            // These reads still use the application-folder file, because m_strMtwmIni holds the
            // constructor's path at this point.
            get_successflag = GetPrivateProfileString("CaseInfo", "SettingSectionName", "", strRetVal, 255, m_strMtwmIni);
            m_strMtwmIni_SettingSectionName = strRetVal.ToString();

            get_successflag = GetPrivateProfileString("CaseInfo", "DSSectionName", "", strRetVal, 255, m_strMtwmIni);
            m_strMtwmIni_DSSectionName = strRetVal.ToString();

            // Language and UITitle live in the DS section, so the DS section name has to be read
            // first.
            get_successflag = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "Language", "", strRetVal, 255, m_strMtwmIni);
            m_strScanUILanguage = strRetVal.ToString();
            get_successflag = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "UITitle", "", strRetVal, 255, m_strMtwmIni);
            m_strScanUITitle = strRetVal.ToString();
            this.Title = m_strScanUITitle;

            Prescan.scanUI = this;

            //check Local AppData Folder exist or not??
            m_strLocalAppDataScannerDir = m_strLocalAppData + "\\" + m_strScanUITitle;
            // On first run this creates the folder and seeds it with both files; File.Copy throws
            // if a source file is missing from the application folder.
            bool result = Directory.Exists(m_strLocalAppDataScannerDir);
            if(!result)
            {
                Directory.CreateDirectory(m_strLocalAppDataScannerDir);
                File.Copy((m_strAppPath + "Mtwm.ini"), m_strLocalAppDataScannerDir + "\\mtwm.ini");
                File.Copy((m_strAppPath + "MSTC0000.jpg"), m_strLocalAppDataScannerDir + "\\MSTC0000.jpg");
            }
            else//Local AppData path exist, check file exist or not?? if file not exist, we copy from application root directory
            {
                 // Each file is copied only when it is absent, so choices saved in the per-user
                 // copy survive later runs, and a changed Mtwm.ini in the application folder does
                 // not replace an existing copy.
                 result = File.Exists(m_strLocalAppDataScannerDir + "\\mtwm.ini");
                 if(!result)
                     File.Copy((m_strAppPath + "Mtwm.ini"), m_strLocalAppDataScannerDir + "\\mtwm.ini");
                 result = File.Exists(m_strLocalAppDataScannerDir + "\\MSTC0000.jpg");
                 if(!result)
                     File.Copy((m_strAppPath + "MSTC0000.jpg"), m_strLocalAppDataScannerDir + "\\MSTC0000.jpg");
            }

            // From here on, every read and the writes in Window_Closed use the per-user copy.
            m_strMtwmIni = m_strLocalAppDataScannerDir + "\\mtwm.ini"; //we read file from local app data directory
            // The three readers only fill fields; the controls are set up after all of them,
            // because SetupUIControlContent indexes the DS arrays with the saved setting indexes.
            ReadMtwmIni_DSSectionNameItem();
            ReadMtwmIni_AutoCropNameItem();
            ReadMtwmIni_SettingSectionNameItem();

            // Combines the pre-scan dpi and size with the 425×585 preview control; the size
            // handler later asks it for crop rectangles.
            m_ScanSize = new CScanSize(m_nMtwmIni_PreScanDpi, 
                                       m_nMtwmIni_PreScanWidth, 
                                       m_nMtwmIni_PreScanHeight,
                                       m_nImagePreviewCtrlW,
                                       m_nImagePreviewCtrlH);
            m_ScanSize.PrescanAutoCrop_SetBGInfo(m_nBgR, m_nBgG, m_nBgB, m_fColorThreshold, m_fGrayThreshold);
            // An already open preview is redrawn with mode value 2, the same value the source
            // handler passes.
            if (Prescan.previewUI != null)
            {
                int showimagemode = 2;
                Prescan.previewUI.DisplayPreviewImageByScanMode(showimagemode);
            }

            SetupUIControlPosition();
            SetupUIControlContent();
            SetupUIControlSetting();

            this.Focus();
        }
        
        /// <summary>
        /// Builds four arrays with the same split: the text up to each space fills one slot in
        /// turn, and the remaining text fills the final slot. For SupportSource "Reflective
        /// ADFSimplex ADFDuplex" with a count of 3, this yields exactly those three names. With a
        /// count of 2, ADFDuplex is left out. With a count of 4, the remainder is never cleared, so
        /// the fourth slot repeats ADFDuplex. A count of 0 or a missing key gives an empty array.
        /// </summary>
        private void ReadMtwmIni_DSSectionNameItem()
        {
            int get_successflag;
            int i;
            int nSpacePosition;
            StringBuilder strRetVal = new StringBuilder(255);

            m_nMtwmIni_SupportModeCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "SupportModeCount", 0, m_strMtwmIni);

            get_successflag = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "SupportMode", "", strRetVal, 255, m_strMtwmIni);
            m_strMtwmIni_SupportMode = strRetVal.ToString();
            m_strScanUI_ScanMode = new string[m_nMtwmIni_SupportModeCount];
            //to split
            string strTemp2 = m_strMtwmIni_SupportMode;
            for (i = 0; i < m_nMtwmIni_SupportModeCount; i++)
            {
                nSpacePosition = strTemp2.IndexOf(" ");
                // A space at position 0 matches neither branch, which leaves the slot null and the
                // text unchanged. For "A  B" with two spaces, every slot after A stays null.
                if (nSpacePosition > 0)
                {
                    m_strScanUI_ScanMode[i] = strTemp2.Substring(0, nSpacePosition);
                    strTemp2 = strTemp2.Substring(nSpacePosition + 1);
                }
                // With no space left, the remaining text is the final token.
                if (nSpacePosition == -1 && strTemp2.Length > 0)//end of string
                {
                    m_strScanUI_ScanMode[i] = strTemp2;
                }
            }

            m_nMtwmIni_SupportSourceCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "SupportSourceCount", 0, m_strMtwmIni);
            get_successflag = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "SupportSource", "", strRetVal, 255, m_strMtwmIni);
            m_strMtwmIni_SupportSource = strRetVal.ToString();
            m_strScanUI_ScanSource = new string[m_nMtwmIni_SupportSourceCount];
            //to split
            string strTemp = m_strMtwmIni_SupportSource;
            for (i = 0; i < m_nMtwmIni_SupportSourceCount; i++)
            {
                nSpacePosition = strTemp.IndexOf(" ");
                if (nSpacePosition > 0)
                {
                    m_strScanUI_ScanSource[i] = strTemp.Substring(0, nSpacePosition);
                    strTemp = strTemp.Substring(nSpacePosition + 1);
                }
                if (nSpacePosition == -1 && strTemp.Length > 0)//end of string
                {
                    m_strScanUI_ScanSource[i] = strTemp;
                }
            }

            // Paper sizes come from the fixed section SupportSize, with keys Count and PaperName,
            // not from the DS section.
            m_nMtwmIni_SupportSizeCount = GetPrivateProfileInt("SupportSize", "Count", 0, m_strMtwmIni);
            get_successflag = GetPrivateProfileString("SupportSize", "PaperName", "", strRetVal, 255, m_strMtwmIni);
            m_strMtwmIni_SupportSize = strRetVal.ToString();
            m_strScanUI_ScanSize = new string[m_nMtwmIni_SupportSizeCount];
            //to split
            strTemp = m_strMtwmIni_SupportSize;
            for (i = 0; i < m_nMtwmIni_SupportSizeCount; i++)
            {
                nSpacePosition = strTemp.IndexOf(" ");
                if (nSpacePosition > 0)
                {
                    m_strScanUI_ScanSize[i] = strTemp.Substring(0, nSpacePosition);
                    strTemp = strTemp.Substring(nSpacePosition + 1);
                }
                if (nSpacePosition == -1 && strTemp.Length > 0)//end of string
                {
                    m_strScanUI_ScanSize[i] = strTemp;
                }
            }

            m_nMtwmIni_SupportResolutionCount = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "SupportResCount", 0, m_strMtwmIni);
            get_successflag = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "SupportRes", "", strRetVal, 255, m_strMtwmIni);
            m_strMtwmIni_SupportResolution = strRetVal.ToString();
            m_strScanUI_ScanResolution = new string[m_nMtwmIni_SupportResolutionCount];
            //to split
            strTemp = m_strMtwmIni_SupportResolution;
            for (i = 0; i < m_nMtwmIni_SupportResolutionCount; i++)
            {
                nSpacePosition = strTemp.IndexOf(" ");
                if (nSpacePosition > 0)
                {
                    m_strScanUI_ScanResolution[i] = strTemp.Substring(0, nSpacePosition);
                    strTemp = strTemp.Substring(nSpacePosition + 1);
                }
                if (nSpacePosition == -1 && strTemp.Length > 0)//end of string
                {
                    m_strScanUI_ScanResolution[i] = strTemp;
                }
            }

            // Missing pre-scan keys read as 0, and CScanSize receives those zeros.
            m_nMtwmIni_PreScanDpi = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "PreScanDpi", 0, m_strMtwmIni);
            m_nMtwmIni_PreScanWidth = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "PreScanWidth", 0, m_strMtwmIni);
            m_nMtwmIni_PreScanHeight = GetPrivateProfileInt(m_strMtwmIni_DSSectionName, "PreScanHeight", 0, m_strMtwmIni);

            get_successflag = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "PreScanFile", "", strRetVal, 255, m_strMtwmIni);
            m_strMtwmIni_PreScanFile = strRetVal.ToString();
        }

        private void ReadMtwmIni_AutoCropNameItem()
        {
            int get_successflag;
            StringBuilder strRetVal = new StringBuilder(255);

            // The cast keeps only the low byte, so values above 255 wrap; 300, for example,
            // becomes 44. A missing key gives 0.
            m_nBgR = (byte)(GetPrivateProfileInt("AutoCrop", "BgR", 0, m_strMtwmIni));
            m_nBgG = (byte)(GetPrivateProfileInt("AutoCrop", "BgG", 0, m_strMtwmIni));
            m_nBgB = (byte)(GetPrivateProfileInt("AutoCrop", "BgB", 0, m_strMtwmIni));

            get_successflag = GetPrivateProfileString("AutoCrop", "ColorThreshold", "", strRetVal, 255, m_strMtwmIni);
            string strTemp = strRetVal.ToString();
            // Parsed with the invariant culture, so a dot is the decimal separator whatever
            // culture LoadLanguage set; 0.35 reads as 0.35 under de-DE too. A missing key yields
            // an empty string, which float.Parse rejects with a FormatException, so both
            // thresholds must be present.
            m_fColorThreshold = float.Parse(strTemp, CultureInfo.InvariantCulture);
            get_successflag = GetPrivateProfileString("AutoCrop", "GrayThreshold", "", strRetVal, 255, m_strMtwmIni);
            string strTemp2 = strRetVal.ToString();
            m_fGrayThreshold = float.Parse(strTemp2, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Loads the last-used choices; when a key is missing, ScanMode defaults to 1 and every
        /// other key to 0.
        /// </summary>
        private void ReadMtwmIni_SettingSectionNameItem()
        {
            m_nMtwmIni_SettingSection_ScanMode = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanMode", 1, m_strMtwmIni);
            m_nMtwmIni_SettingSection_ScanSource = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanSource", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_ScanSize = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanSize", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_ScanResolution = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "ScanRes", 0, m_strMtwmIni);

            m_nMtwmIni_SettingSection_Brightness = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "Brightness", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_Contrast = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "Contrast", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_AutoBrightnessContrast = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "AutoBrightnessContrast", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "UltrasonicMultiFeedDetection", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_StopScanWhenOverlap = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "StopScanWhenOverlap", 0, m_strMtwmIni);
            m_nMtwmIni_SettingSection_BlankPageRemoval = GetPrivateProfileInt(m_strMtwmIni_SettingSectionName, "BlankPageRemoval", 0, m_strMtwmIni);

            // Multi-feed detection off also turns off stopping on a multi-feed and blank page
            // removal, whatever the file says. UltrasonicMultiFeedDetection=0 with
            // BlankPageRemoval=1, for example, loads 0 for both.
            if (m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 0)
            {
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
                m_nMtwmIni_SettingSection_BlankPageRemoval = 0;
            }
        }
        #endregion
        #region setup control content
        /// <summary>
        /// Fills the four combo boxes and their labels. Five mode entries are listed when the saved
        /// source name is Reflective and three otherwise, and in both cases the mode is set back to
        /// 0. The saved source index must lie inside m_strScanUI_ScanSource, or the lookup throws.
        /// </summary>
        private void SetupUIControlContent()
        {
            int i;
            // Keeps its value between iterations, so a name outside the six known ones repeats the
            // previous item, or A4 for the first. PaperName "Legal A5", for example, lists A4 and
            // A5.
            string strScanSize = "A4";
            Label_ScanMode.Content = "Scan Mode";
            // When an item was selected, clearing raises the mode SelectionChanged handler with
            // index -1 before the new list is added.
            ComboBox_ScanMode.Items.Clear();
            
            //set validate scan mode item
            if (m_strScanUI_ScanSource[m_nMtwmIni_SettingSection_ScanSource] == "Reflective")
            {
                string[] strItems_Flatbed = { "Color48", "Color24", "Gray16", "Gray", "Lineart"};
                foreach (string strItem in strItems_Flatbed)
                {
                    ComboBox_ScanMode.Items.Add(strItem);
                }
                m_nMtwmIni_SettingSection_ScanMode = 0;
            }
            else//m_strScanSource = "ADF", reflective duplex and adf duplex share source mode
            {
                string[] strItems_ADF = { "Color24", "Gray", "Lineart" };
                foreach (string strItem in strItems_ADF)
                {
                    ComboBox_ScanMode.Items.Add(strItem);
                }
                m_nMtwmIni_SettingSection_ScanMode = 0;
            }
            ComboBox_ScanMode.SelectedIndex = m_nMtwmIni_SettingSection_ScanMode;
            
            //set validate scan source item
            Label_ScanSource.Content = "Scan Source";
            ComboBox_ScanSource.Items.Clear();
            string[] strItems = { "Reflective", "ADFSimplex", "ADFDuplex" };
            foreach (string strItem in strItems)
            {
                ComboBox_ScanSource.Items.Add(strItem);
            }
            
            Label_ScanSize.Content = "Scan Size";
            ComboBox_ScanSize.Items.Clear();
            //set validate scan size item
            for (i = 0; i < m_nMtwmIni_SupportSizeCount; i++)
            {
                if (m_strScanUI_ScanSize[i] == "Auto")
                    strScanSize = "Auto";
                else if (m_strScanUI_ScanSize[i] == "A4")
                    strScanSize = "A4";
                else if (m_strScanUI_ScanSize[i]== "A5")
                    strScanSize = "A5";
                else if (m_strScanUI_ScanSize[i] == "B5")
                    strScanSize = "B5";
                else if (m_strScanUI_ScanSize[i] == "Letter")
                    strScanSize = "Letter";
                else if (m_strScanUI_ScanSize[i]== "Custom")
                    strScanSize = "Custom";
                ComboBox_ScanSize.Items.Add(strScanSize);
            }
            
            Label_Resolution.Content = "Resolution";
            ComboBox_Resolution.Items.Clear();
            //set validate resolution item
            for (i = 0; i < m_nMtwmIni_SupportResolutionCount; i++)
            {
                // Each combo position matches the same position in m_strScanUI_ScanResolution,
                // which is the index the handler stores.
                ComboBox_Resolution.Items.Add(m_strScanUI_ScanResolution[i]);
            }

            //group control content
            SetupUIGroupControlContent();
        }

        /// <summary>
        /// Switches the shared group box between two layouts by the selected source name.
        /// Reflective shows brightness, contrast, Auto and Preview and opens or activates the
        /// preview window; ADFSimplex and ADFDuplex show the three detection check boxes, close the
        /// preview and drop the last paper size. The tests are separate ifs, so a name matching
        /// none leaves every control as it was.
        /// </summary>
        private void SetupUIGroupControlContent()
        {
            if (m_strScanUI_ScanSource[m_nMtwmIni_SettingSection_ScanSource] == "Reflective")//flatbed scan source
            {
                Group_Item.Header = "Image Control";

                Label_Brightness.Content = "Brightness";
                Label_Brightness.Visibility = System.Windows.Visibility.Visible;
                Slider_Brightness.Value = m_nMtwmIni_SettingSection_Brightness;
                Slider_Brightness.Visibility = System.Windows.Visibility.Visible;
                TextBlock_Brightness.Text = m_nMtwmIni_SettingSection_Brightness.ToString();
                TextBlock_Brightness.Visibility = System.Windows.Visibility.Visible;

                Label_Contrast.Content = "Contrast";
                Label_Contrast.Visibility = System.Windows.Visibility.Visible;
                Slider_Contrast.Value = m_nMtwmIni_SettingSection_Contrast;
                Slider_Contrast.Visibility = System.Windows.Visibility.Visible;
                TextBlock_Contrast.Text = m_nMtwmIni_SettingSection_Contrast.ToString();
                TextBlock_Contrast.Visibility = System.Windows.Visibility.Visible;

                CheckBox_AutoBrightnessContrast.Content = "Auto";
                CheckBox_AutoBrightnessContrast.Visibility = System.Windows.Visibility.Visible;

                CheckBox_UltrasonicMultiFeedDetection.Content = "Ultrasonic Multi-Feed Detection";
                CheckBox_UltrasonicMultiFeedDetection.Visibility = System.Windows.Visibility.Hidden;
                CheckBox_StopScanWhenOverlap.Content = "Stop scanning when a multi-feed is detected";
                CheckBox_StopScanWhenOverlap.Visibility = System.Windows.Visibility.Hidden;
                CheckBox_BlankPageRemoval.Content = "Blank page removal";
                CheckBox_BlankPageRemoval.Visibility = System.Windows.Visibility.Hidden;

                Button_Preview.Content = "Preview";
                Button_Preview.Visibility = System.Windows.Visibility.Visible;

                Button_Scan.Visibility = System.Windows.Visibility.Visible;

                // After an ADF source removed the last entry, the size list is one item short, and
                // Custom is appended so the list matches the INI count again. This relies on
                // Custom being the last PaperName entry. With a count of 6, for example, ADF trims
                // the list to 5 and Reflective brings it back to 6.
                if (ComboBox_ScanSize.Items.Count != m_nMtwmIni_SupportSizeCount)//file "Mtwm.ini" content has changed
                {
                    string strScanSize = "Custom";
                    ComboBox_ScanSize.Items.Add(strScanSize);//we need Add 'Custom' element into List, so next we can remove it
                }
                
                //Display Preview Image
                if (Prescan.previewUI == null)
                {
                    // One preview window at a time, kept in Prescan.previewUI, where the handlers,
                    // Window_Activated, winOnMoving and Window_Closed find it.
                    PreviewUI pre = new PreviewUI();
                    pre.Show();
                    Prescan.previewUI = pre;
                }
                else
                {
                    Prescan.previewUI.Activate();
                }
            }
            if (m_strScanUI_ScanSource[m_nMtwmIni_SettingSection_ScanSource] == "ADFSimplex")//ADF scan source
            {
                Group_Item.Header = "Detection";

                Label_Brightness.Content = "Brightness";
                Label_Brightness.Visibility = System.Windows.Visibility.Hidden;
                Slider_Brightness.Value = m_nMtwmIni_SettingSection_Brightness;
                Slider_Brightness.Visibility = System.Windows.Visibility.Hidden;
                TextBlock_Brightness.Text = m_nMtwmIni_SettingSection_Brightness.ToString();
                TextBlock_Brightness.Visibility = System.Windows.Visibility.Hidden;

                Label_Contrast.Content = "Contrast";
                Label_Contrast.Visibility = System.Windows.Visibility.Hidden;
                Slider_Contrast.Value = m_nMtwmIni_SettingSection_Contrast;
                Slider_Contrast.Visibility = System.Windows.Visibility.Hidden;
                TextBlock_Contrast.Text = m_nMtwmIni_SettingSection_Contrast.ToString();
                TextBlock_Contrast.Visibility = System.Windows.Visibility.Hidden;

                CheckBox_AutoBrightnessContrast.Content = "Auto";
                CheckBox_AutoBrightnessContrast.Visibility = System.Windows.Visibility.Hidden;

                CheckBox_UltrasonicMultiFeedDetection.Content = "Ultrasonic Multi-Feed Detection";
                CheckBox_UltrasonicMultiFeedDetection.Visibility = System.Windows.Visibility.Visible;
                CheckBox_StopScanWhenOverlap.Content = "Stop scanning when a multi-feed is detected";
                CheckBox_StopScanWhenOverlap.Visibility = System.Windows.Visibility.Visible;
                CheckBox_BlankPageRemoval.Content = "Blank page removal";
                CheckBox_BlankPageRemoval.Visibility = System.Windows.Visibility.Visible;

                Button_Preview.Content = "Preview";
                Button_Preview.Visibility = System.Windows.Visibility.Hidden;

                Button_Scan.Visibility = System.Windows.Visibility.Visible;

                //close scan preview image
                if (Prescan.previewUI != null)
                {
                    Prescan.previewUI.Close();
                }

                //Auto Crop item, ADF scanner is not support, so we disable it
                if (ComboBox_ScanSize.Items.Count == m_nMtwmIni_SupportSizeCount)
                {
                    //file "Mtwm.ini" content not changed, remove last item
                    if (m_strScanUI_ScanSize[m_nMtwmIni_SettingSection_ScanSize] == "Custom")
                    {
                        ComboBox_ScanSize.SelectedIndex = 0;
                        m_nMtwmIni_SettingSection_ScanSize = 0;
                    }
                    // Removes the last item only while the list is still full, so moving between
                    // ADFSimplex and ADFDuplex trims once. The branch above moves a saved Custom
                    // selection to size 0 before its item is removed.
                    ComboBox_ScanSize.Items.RemoveAt(m_nMtwmIni_SupportSizeCount - 1);
                }
            }
            // Same layout and the same trimming as ADFSimplex.
            if(m_strScanUI_ScanSource[m_nMtwmIni_SettingSection_ScanSource] == "ADFDuplex")
            {
                Group_Item.Header = "Detection";

                Label_Brightness.Content = "Brightness";
                Label_Brightness.Visibility = System.Windows.Visibility.Hidden;
                Slider_Brightness.Value = m_nMtwmIni_SettingSection_Brightness;
                Slider_Brightness.Visibility = System.Windows.Visibility.Hidden;
                TextBlock_Brightness.Text = m_nMtwmIni_SettingSection_Brightness.ToString();
                TextBlock_Brightness.Visibility = System.Windows.Visibility.Hidden;

                Label_Contrast.Content = "Contrast";
                Label_Contrast.Visibility = System.Windows.Visibility.Hidden;
                Slider_Contrast.Value = m_nMtwmIni_SettingSection_Contrast;
                Slider_Contrast.Visibility = System.Windows.Visibility.Hidden;
                TextBlock_Contrast.Text = m_nMtwmIni_SettingSection_Contrast.ToString();
                TextBlock_Contrast.Visibility = System.Windows.Visibility.Hidden;

                CheckBox_AutoBrightnessContrast.Content = "Auto";
                CheckBox_AutoBrightnessContrast.Visibility = System.Windows.Visibility.Hidden;

                CheckBox_UltrasonicMultiFeedDetection.Content = "Ultrasonic Multi-Feed Detection";
                CheckBox_UltrasonicMultiFeedDetection.Visibility = System.Windows.Visibility.Visible;
                CheckBox_StopScanWhenOverlap.Content = "Stop scanning when a multi-feed is detected";
                CheckBox_StopScanWhenOverlap.Visibility = System.Windows.Visibility.Visible;
                CheckBox_BlankPageRemoval.Content = "Blank page removal";
                CheckBox_BlankPageRemoval.Visibility = System.Windows.Visibility.Visible;

                Button_Preview.Content = "Preview";
                Button_Preview.Visibility = System.Windows.Visibility.Hidden;

                Button_Scan.Visibility = System.Windows.Visibility.Visible;

                //close scan preview image
                if (Prescan.previewUI != null)
                {
                    Prescan.previewUI.Close();
                }
                
                //Auto Crop item, ADF scanner is not support, so we disable it
                if (ComboBox_ScanSize.Items.Count == m_nMtwmIni_SupportSizeCount)
                {
                    //file "Mtwm.ini" content not changed, remove last item
                    if (m_strScanUI_ScanSize[m_nMtwmIni_SettingSection_ScanSize] == "Custom")
                    {
                        ComboBox_ScanSize.SelectedIndex = 0;
                        m_nMtwmIni_SettingSection_ScanSize = 0;
                    }
                    ComboBox_ScanSize.Items.RemoveAt(m_nMtwmIni_SupportSizeCount - 1);
                }
            }
        }
        #endregion

        #region setup control setting
        /// <summary>
        /// Applies the saved choices to the controls. Setting SelectedIndex raises a combo's
        /// SelectionChanged handler whenever the index changes, so these lines also run those
        /// handlers. The source combo has no selection after SetupUIControlContent, so a valid
        /// saved source index fires its handler, which rebuilds the mode list and selects mode 0
        /// again.
        /// </summary>
        private void SetupUIControlSetting()
        {
            //"ScanMode" combobox
            ComboBox_ScanMode.SelectedIndex = m_nMtwmIni_SettingSection_ScanMode;
            //"ScanSource" combobox
            ComboBox_ScanSource.SelectedIndex = m_nMtwmIni_SettingSection_ScanSource;
            //"ScanSize" combobox
            ComboBox_ScanSize.SelectedIndex = m_nMtwmIni_SettingSection_ScanSize;
            //"Resolution" combobox
            ComboBox_Resolution.SelectedIndex = m_nMtwmIni_SettingSection_ScanResolution;
            
            //"Auto Brightness/Contrast" checkbox
            if (m_nMtwmIni_SettingSection_AutoBrightnessContrast == 0)
            {
                // Programmatic IsChecked changes do not raise the Click handler, so the brightness
                // and contrast controls are enabled or disabled here to match the stored flag.
                Label_Brightness.IsEnabled = true;
                Slider_Brightness.IsEnabled = true;
                TextBlock_Brightness.IsEnabled = true;
                Label_Contrast.IsEnabled = true;
                Slider_Contrast.IsEnabled = true;
                TextBlock_Contrast.IsEnabled = true;
                CheckBox_AutoBrightnessContrast.IsChecked = false;//false->CheckBox Unchecked
            }
            else
            {
                Label_Brightness.IsEnabled = false;
                Slider_Brightness.IsEnabled = false;
                TextBlock_Brightness.IsEnabled = false;
                Label_Contrast.IsEnabled = false;
                Slider_Contrast.IsEnabled = false;
                TextBlock_Contrast.IsEnabled = false;
                CheckBox_AutoBrightnessContrast.IsChecked = true;//true->CheckBox Checked
            }

            // Any nonzero stored value counts as checked.
            if (m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 0)
                CheckBox_UltrasonicMultiFeedDetection.IsChecked = false;
            else
                CheckBox_UltrasonicMultiFeedDetection.IsChecked = true;
            
            if (m_nMtwmIni_SettingSection_StopScanWhenOverlap == 0)
                CheckBox_StopScanWhenOverlap.IsChecked = false;
            else
                CheckBox_StopScanWhenOverlap.IsChecked = true;

            if (m_nMtwmIni_SettingSection_BlankPageRemoval == 0)
                CheckBox_BlankPageRemoval.IsChecked = false;
            else
                CheckBox_BlankPageRemoval.IsChecked = true;

            if (CheckBox_UltrasonicMultiFeedDetection.IsChecked == true)
            {
                CheckBox_UltrasonicMultiFeedDetection.IsEnabled = true;
            }
            else
            {
                CheckBox_UltrasonicMultiFeedDetection.IsEnabled = true;
            }
        }
        #endregion

        #region setup control position
        /// <summary>
        /// Sets the window and the group box contents at fixed pixel positions. The brightness and
        /// contrast controls and the three ADF check boxes occupy the same area of Group_Item, both
        /// starting 10 pixels from its top. This works because SetupUIGroupControlContent keeps
        /// only one set visible.
        /// </summary>
        private void SetupUIControlPosition()
        {
            double ScreenWidth = SystemParameters.PrimaryScreenWidth;
            double ScreenHeight = SystemParameters.PrimaryScreenHeight;

            //[MainWindow Option]
            int m_nWindow_Width = 363;
            int m_nWindow_Height = 615;

            //[Item Option]
            int m_nItem_Left = 20;
            int m_nItem_Top = 210;
            int m_nItem_Width = 316;
            int m_nItem_Height = 205;

            //[ItemBrightness]
            int m_nItemLabel_Brightness_Left = 10;
            int m_nItemLabel_Brightness_Top = 10;
            int m_nItemSlider_Brightness_Left = 10;
            int m_nItemSlider_Brightness_Top = 40;
            int m_nItemSlider_Brightness_Width = 187;
            int m_nItemSlider_Brightness_Height = 24;
            int m_nItemTextBlock_Brightness_Left = 202;
            int m_nItemTextBlock_Brightness_Top = 40;
            int m_nItemTextBlock_Brightness_Width = 44;
            int m_nItemTextBlock_Brightness_Height = 24;

            //[ItemContrast]
            int m_nItemLabel_Contrast_Left = 10;
            int m_nItemLabel_Contrast_Top = 69;
            int m_nItemSlider_Contrast_Left = 10;
            int m_nItemSlider_Contrast_Top = 99;
            int m_nItemSlider_Contrast_Width = 187;
            int m_nItemSlider_Contrast_Height = 24;
            int m_nItemTextBlock_Contrast_Left = 202;
            int m_nItemTextBlock_Contrast_Top = 99;
            int m_nItemTextBlock_Contrast_Width = 44;
            int m_nItemTextBlock_Contrast_Height = 24;

            //[ItemAutoBrightnessContrast]
            int m_nItemCheckbox_Left = 10;
            int m_nItemCheckbox_Top = 128;

            //[ItemUltrasonicMultiFeedDetection]
            int m_nItemUltrasonicMultiFeedDetection_Left = 10;
            int m_nItemUltrasonicMultiFeedDetection_Top = 10;

            //[ItemStopScanWhenOverlap]
            int m_nItemStopScanWhenOverlap_Left = 10;
            int m_nItemStopScanWhenOverlap_Top = 60;

            //[ItemBlankPageRemoval]
            int m_nItemBlankPageRemoval_Left = 10;
            int m_nItemBlankPageRemoval_Top = 110;

            //[Main control]
            double nLeft = ScreenWidth / 2 - m_nWindow_Width;
            double nTop = (ScreenHeight - m_nWindow_Height) / 2;

            // The window's right edge sits at the screen's horizontal centre, and the window is
            // centred vertically. On a 1920×1080 screen, Left = 960 − 363 = 597 and Top = (1080 −
            // 615) / 2 = 232.5.
            this.Left = nLeft;
            this.Top = nTop;
            this.Width = m_nWindow_Width;
            this.Height = m_nWindow_Height;
            // Manual start location makes WPF keep the Left and Top set above.
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            #region Image Control & Detection
            Group_Item.Margin = new Thickness(m_nItem_Left, m_nItem_Top, 0, 0);
            Group_Item.Width = m_nItem_Width;
            Group_Item.Height = m_nItem_Height;

            //Brightness
            Label_Brightness.Margin = new Thickness(m_nItemLabel_Brightness_Left, m_nItemLabel_Brightness_Top, 0, 0);
            Slider_Brightness.Margin = new Thickness(m_nItemSlider_Brightness_Left, m_nItemSlider_Brightness_Top, 0, 0);
            Slider_Brightness.Width = m_nItemSlider_Brightness_Width;
            Slider_Brightness.Height = m_nItemSlider_Brightness_Height;
            TextBlock_Brightness.Margin = new Thickness(m_nItemTextBlock_Brightness_Left, m_nItemTextBlock_Brightness_Top, 0, 0);
            TextBlock_Brightness.Width = m_nItemTextBlock_Brightness_Width;
            TextBlock_Brightness.Height = m_nItemTextBlock_Brightness_Height;
            //Contrast
            Label_Contrast.Margin = new Thickness(m_nItemLabel_Contrast_Left, m_nItemLabel_Contrast_Top, 0, 0);
            Slider_Contrast.Margin = new Thickness(m_nItemSlider_Contrast_Left, m_nItemSlider_Contrast_Top, 0, 0);
            Slider_Contrast.Width = m_nItemSlider_Contrast_Width;
            Slider_Contrast.Height = m_nItemSlider_Contrast_Height;
            TextBlock_Contrast.Margin = new Thickness(m_nItemTextBlock_Contrast_Left, m_nItemTextBlock_Contrast_Top, 0, 0);
            TextBlock_Contrast.Width = m_nItemTextBlock_Contrast_Width;
            TextBlock_Contrast.Height = m_nItemTextBlock_Contrast_Height;
            CheckBox_AutoBrightnessContrast.Margin = new Thickness(m_nItemCheckbox_Left, m_nItemCheckbox_Top, 0, 0);

            //ADF
            CheckBox_UltrasonicMultiFeedDetection.Margin = new Thickness(m_nItemUltrasonicMultiFeedDetection_Left, m_nItemUltrasonicMultiFeedDetection_Top, 0, 0);
            CheckBox_StopScanWhenOverlap.Margin = new Thickness(m_nItemStopScanWhenOverlap_Left, m_nItemStopScanWhenOverlap_Top, 0, 0);
            CheckBox_BlankPageRemoval.Margin = new Thickness(m_nItemBlankPageRemoval_Left, m_nItemBlankPageRemoval_Top, 0, 0);
            #endregion
        }
        #endregion


        #region setup scanner source modified
        /// <summary>
        /// Rebuilds the mode list by source position: 0 gets the five flatbed modes, 1 and 2 get
        /// the three ADF modes, and the mode resets to 0. Any other index, such as -1 when nothing
        /// is selected, leaves the list empty.
        /// </summary>
        private void SetupScanSourceModified()
        {
            ComboBox_ScanMode.Items.Clear();

            //validate scan mode item modified
            switch (m_nMtwmIni_SettingSection_ScanSource)
            {
                case 0: // Falt-bed
                    string[] strItems_Flatbed = { "Color48", "Color24", "Gray16", "Gray", "Lineart" };
                    foreach (string strItem in strItems_Flatbed)
                    {
                        ComboBox_ScanMode.Items.Add(strItem);
                    }
                    m_nMtwmIni_SettingSection_ScanMode = 0;
                    break;
                case 1:
                case 2:
                    string[] strItems_ADF = { "Color24", "Gray", "Lineart" };
                    foreach (string strItem in strItems_ADF)
                    {
                        ComboBox_ScanMode.Items.Add(strItem);
                    }
                    m_nMtwmIni_SettingSection_ScanMode = 0;
                    break;
            }
            // Selecting index 0 raises the mode handler, which stores 0 as the mode to save.
            ComboBox_ScanMode.SelectedIndex = m_nMtwmIni_SettingSection_ScanMode;
        }
        #endregion
        #region scan mode changed event
        private void ComboBox_ScanMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int showimagemode = 2;

            int index = ComboBox_ScanMode.SelectedIndex;
            // A -1 source is clamped to 0 so the array lookup below cannot go out of range; the
            // clamped value is also what Window_Closed later saves.
            if (m_nMtwmIni_SettingSection_ScanSource < 0)
                m_nMtwmIni_SettingSection_ScanSource = 0;
            if (m_strScanUI_ScanSource[m_nMtwmIni_SettingSection_ScanSource] == "Reflective")
            {
                //"Color48", "Color24", "Gray16", "Gray", "Lineart"
                if (Prescan.previewUI != null)
                {
                    if (index == 0)
                        showimagemode = 10;
                    else if (index == 1)
                        showimagemode = 2;
                    else if (index == 2)
                        showimagemode = 9;
                    else if (index == 3)
                        showimagemode = 1;
                    else if (index == 4)
                        showimagemode = 0;
                }
            }
            else
            {
                //"Color24", "Gray", "Lineart" 
                if (Prescan.previewUI != null)
                {
                    if (index == 0)
                        showimagemode = 2;
                    else if (index == 1)
                        showimagemode = 1;
                    else if (index == 2)
                        showimagemode = 0;
                    else
                        index = 0;
                }
            }
            // The raw selection is stored, including -1 while the list is empty. The one exception
            // is the ADF branch with a preview window open, where an index beyond 2 is replaced by
            // 0.
            m_nMtwmIni_SettingSection_ScanMode = index;
        }
        #endregion
        #region scan source changed event
        /// <summary>
        /// Handles a source change in order: store the index, redraw an open preview, switch the
        /// group layout, and rebuild the mode list for the new source. Switching the layout may
        /// open or close the preview and trim or restore the size list. Focus then returns to this
        /// window.
        /// </summary>
        private void ComboBox_ScanSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ComboBox_ScanSource.SelectedIndex;
            m_nMtwmIni_SettingSection_ScanSource = index;

            //show scan preview if Reflective
            if (Prescan.previewUI != null)// if the preview status is in the screen
            {
                int mode = 2;
                Prescan.previewUI.DisplayPreviewImageByScanMode(mode);
            }
            SetupUIGroupControlContent();
			
            SetupScanSourceModified();

            this.Focus();
        }
        #endregion

        #region scan size changed event
        /// <summary>
        /// Stores the size index. While a preview window exists, it also asks m_ScanSize for the
        /// crop rectangle of that paper name and passes its position and size to the preview.
        /// </summary>
        private void ComboBox_ScanSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ComboBox_ScanSize.SelectedIndex;
            m_nMtwmIni_SettingSection_ScanSize = index;
            //show scan preview if Reflective
            if (Prescan.previewUI != null)
            {
               
                // The combo position indexes m_strScanUI_ScanSize directly, which holds because
                // the combo was filled from that array in the same order.
                Rect CropSize = m_ScanSize.ToCrop(m_strScanUI_ScanSize[m_nMtwmIni_SettingSection_ScanSize]);
                Prescan.previewUI.ScanSizeCrop(CropSize.X, CropSize.Y, CropSize.Width, CropSize.Height);
            }
            Console.WriteLine( "Alex change Scan Size {0:G}", m_nMtwmIni_SettingSection_ScanSize );
        }
        #endregion
        #region resolution changed event
        /// <summary>
        /// Stores the list position, not the dpi string, so reordering SupportRes changes what a
        /// saved index means.
        /// </summary>
        private void ComboBox_Resolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ComboBox_Resolution.SelectedIndex;
            m_nMtwmIni_SettingSection_ScanResolution = index;

            Console.WriteLine("resolution changed {0:G}", index);
        }
        #endregion
        #region Brightness value changed event
        /// <summary>
        /// Rounds half away from zero before truncating. 12.5 becomes 13.0 and gives 13; −12.5
        /// becomes −13.0 and gives −13; 12.4 becomes 12.9 and truncates to 12. The rounded integer
        /// is both shown and stored.
        /// </summary>
        private void Slider_Brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double fBrightness = Slider_Brightness.Value;
            if (fBrightness > 0)
                fBrightness += 0.5;
            else
                fBrightness -= 0.5;
            int nBrightness = (int)fBrightness;
            TextBlock_Brightness.Text = nBrightness.ToString();
            m_nMtwmIni_SettingSection_Brightness = nBrightness;
        }
        #endregion
        #region Contrast value changed event
        /// <summary>
        /// Same rounding as brightness; −0.4, for example, becomes −0.9 and truncates to 0.
        /// </summary>
        private void Slider_Contrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double fContrast = Slider_Contrast.Value;
            if (fContrast > 0)
                fContrast += 0.5;
            else
                fContrast -= 0.5;
            int nContrast = (int)fContrast;
            TextBlock_Contrast.Text = nContrast.ToString();
            m_nMtwmIni_SettingSection_Contrast = nContrast;
        }
        #endregion

        /// <summary>
        /// Runs on user clicks. It keeps the stored flag at 1 or 0 and disables the manual
        /// brightness and contrast controls while Auto is on.
        /// </summary>
        private void CheckBox_AutoBrightnessContrast_Click(object sender, RoutedEventArgs e)
        {
            //checkbox Auto Brightness/Contrast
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
        /// Stores 1 or 0 only; the two dependent settings are cleared at the next load when this
        /// one is saved as 0.
        /// </summary>
        private void CheckBox_UltrasonicMultiFeedDetection_Click(object sender, RoutedEventArgs e)
        {
            //checkbox Ultrasonic Multi-Feed Detection
            if (CheckBox_UltrasonicMultiFeedDetection.IsChecked == true)
            {
                m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 1;
            }
            else
            {
                m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection = 0;
            }
        }

        /// <summary>
        /// Stores 1 for checked and 0 otherwise.
        /// </summary>
        private void CheckBox_StopScanWhenOverlap_Click(object sender, RoutedEventArgs e)
        {
            //checkbox Stop Scan When Overlap
            if (CheckBox_StopScanWhenOverlap.IsChecked == true)
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 1;
            else
                m_nMtwmIni_SettingSection_StopScanWhenOverlap = 0;
        }

        /// <summary>
        /// Stores 1 for checked and 0 otherwise.
        /// </summary>
        private void CheckBox_BlankPageRemoval_Click(object sender, RoutedEventArgs e)
        {
            //checkbox Blank Page Removal
            if (CheckBox_BlankPageRemoval.IsChecked == true)
                m_nMtwmIni_SettingSection_BlankPageRemoval = 1;
            else
                m_nMtwmIni_SettingSection_BlankPageRemoval = 0;
        }

        /// <summary>
        /// Closes the preview, removes this window from Prescan, and then saves the current field
        /// values.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            //close preview window if scanner window closed
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.Close();
            }
            if (Prescan.scanUI != null)
            {
                Prescan.scanUI = null;
            }

            // The values (combobox indexes, slider values) are stored in decimal text, in the
            // per-user copy and in the section named by CaseInfo.
            // ReadMtwmIni_SettingSectionNameItem reads them back as integers on the next load.
            long rval;
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanMode", m_nMtwmIni_SettingSection_ScanMode.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanSource", m_nMtwmIni_SettingSection_ScanSource.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanSize", m_nMtwmIni_SettingSection_ScanSize.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "ScanRes", m_nMtwmIni_SettingSection_ScanResolution.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "Brightness", m_nMtwmIni_SettingSection_Brightness.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "Contrast", m_nMtwmIni_SettingSection_Contrast.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "AutoBrightnessContrast", m_nMtwmIni_SettingSection_AutoBrightnessContrast.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "UltrasonicMultiFeedDetection", m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "StopScanWhenOverlap", m_nMtwmIni_SettingSection_StopScanWhenOverlap.ToString(), m_strMtwmIni);
            rval = WritePrivateProfileString(m_strMtwmIni_SettingSectionName, "BlankPageRemoval", m_nMtwmIni_SettingSection_BlankPageRemoval.ToString(), m_strMtwmIni);
        }
        #region button preview
        private void Button_Preview_Click(object sender, RoutedEventArgs e)
    	{
        }
        #endregion

        #region ADFAPI link to DLL
        /// <summary>
        /// Native device calls; both scan paths treat a return of 0 from ADF_Open as no device.
        /// </summary>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_Open();

        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_Close();
        #endregion

        #region button scan
        /// <summary>
        /// Refuses to start without a device. It shows or brings forward the single scanning dialog
        /// kept in Prescan.scanningDlg, then runs CSpiScan.StartScan on a new thread, reusing one
        /// CSpiScan for all scans.
        /// </summary>
        private void Button_Scan_Click(object sender, RoutedEventArgs e)
        {
            if (ADF_Open() == 0)
            {
                Console.WriteLine("Device not found!!!");
                MessageBox.Show("Device not found!!!", "ADF Scanner", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (Prescan.scanningDlg == null)
            {
                ScanningDlg scandlg = new ScanningDlg();
                scandlg.Show();
                Prescan.scanningDlg = scandlg;
            }
            else
            {
                Prescan.scanningDlg.Activate();
            }

            if (mSpiScanObj == null)
                mSpiScanObj = new CSpiScan();
            // A fresh Thread object is needed for each scan, because a Thread can be started only
            // once.
            mSpiScanThread = new Thread(mSpiScanObj.StartScan);
            mSpiScanThread.Start();

            // Waits on the UI thread until the new scan thread has started (it may already have
            // ended).
            do
            {
                //check if scanning thread has started
            }
            while (mSpiScanThread.ThreadState == ThreadState.Unstarted);
        }
        #endregion

        /// <summary>
        /// Tries to open the device up to five times, 300 ms apart. A busy device therefore costs
        /// about 1.5 s of sleep on the calling thread before the localized strScannerBusy message
        /// appears, the scanning dialog closes and false is returned. On success, the scan is
        /// queued to the thread pool and true comes back at once, before the scan runs.
        /// </summary>
        public Boolean NoUIScan( int nSource )
        {
            int nOpenTimes = 0;
            for (int i = 0; i < 5; ++i) {
	            if (ADF_Open() == 0)
	            {
	                nOpenTimes ++;
	                Thread.Sleep(300);
	                // nOpenTimes counts only failures, and the loop stops at the first success, so
	                // reaching 5 means all five attempts failed.
	                if (nOpenTimes == 5) 
	                {
	                    MessageBox.Show(rm.GetString("strScannerBusy"));
	                    //Delete current figure
	                    if (Prescan.scanningDlg != null)
	                    {
	                        Prescan.scanningDlg.ScanningDlgClose();
	                    }
	                    return false;
	                }
	            } 
	            else // scanner open successful
	            {
	                break;
	            }
            } 

            if (mSpiScanObj == null)
                mSpiScanObj = new CSpiScan();

            ThreadPool.QueueUserWorkItem(o => 
            {
                // LoadLanguage changes only the thread that calls it, so it runs here to set the
                // pool thread's culture and rm before the scan starts with the requested source.
                LoadLanguage();
                mSpiScanObj.NoUIStartScan(nSource); 
            });

            return true;
        }

        /// <summary>
        /// Asks for focus in the order preview, this window, scanning dialog, so when a scanning
        /// dialog exists it is the last to request focus.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            
            //preview activate
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.Focus();
            }
            //scan window activate
            this.Focus();

            //scanning dialog activate
            if (Prescan.scanningDlg != null)
            {
                Prescan.scanningDlg.Focus();
            }
        }

        /// <summary>
        /// Forwards a stop request to the CSpiScan instance created by an earlier scan.
        /// </summary>
        internal void CancelScanning()
        {
            mSpiScanObj.StopScan();
        }

        internal void TerminateThread()
        {
        }

        /// <summary>
        /// Keeps the preview docked 10 pixels to the right of this window, at the same top. With
        /// Left 597 and Width 363, for example, the preview goes to Left 970.
        /// </summary>
        private void winOnMoving(object sender, EventArgs e)
        {
            if (Prescan.previewUI != null)
            {
                Prescan.previewUI.Left = this.Left + this.Width + 10;
                Prescan.previewUI.Top = this.Top;
            }
        }
    }
}
