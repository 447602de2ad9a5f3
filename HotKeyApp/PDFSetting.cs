/*
 * Dialog that edits one section of HotKeySetting.ini holding scan, detection and save options, and
 * shows them in localized text. The constructor picks a culture and resource strings, reads
 * hardware flags from the ScannerSettings section, fills the combo boxes, then loads the saved
 * values into the controls. Setting a combo box's SelectedIndex fires the handlers wired in the
 * designer, so loading values also runs the rules that link source, size, resolution and detection
 * options. Nothing is saved while the user edits; only OK calls WriteSettings, which stores every
 * control back to the same section.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Resources;
using PanelScanApp;


namespace HotKeyApp
{
    public partial class PDFSetting : Form
    {
        /// <summary>
        /// Handle on HotKeySetting.ini, created in the constructor and used by every read and write
        /// here.
        /// </summary>
        private IniFile ini;
        /// <summary>
        /// Localized string table set by LoadLanguage; it must exist before SetupUIControlContent
        /// and DefaultSettings, which read all their text from it.
        /// </summary>
        protected ResourceManager rm;
        /// <summary>
        /// Font used when the scan size combo box draws its own items.
        /// </summary>
        private System.Drawing.Font g_myFont;

        /// <summary>
        /// True when ScannerSettings/UltrasonicEnable is nonzero; handlers check it so they never
        /// re-enable the hidden multi-feed box.
        /// </summary>
        private bool m_IsUltrasonicEnable = false;
        /// <summary>
        /// False only when ScannerSettings/ADFDuplex reads 0; it decides whether the scan source
        /// list has a third, duplex entry.
        /// </summary>
        private bool m_IsDuplex = true;
        /// <summary>
        /// Result of the OCR check in the constructor; the searchable PDF box can stay checked only
        /// while this is true.
        /// </summary>
        private bool m_IsOCRReady = false;
        // The ini section edited: PDFSettings here, WordSettings for WordSetting.
        private string m_strSection;

        public PDFSetting() : this("PDFSettings")
        {
        }

        /// <summary>
        /// Steps run in a fixed order: controls exist, then the culture and rm are set, then
        /// hardware flags are read, then lists are filled, and only then are saved indexes applied,
        /// because each step relies on the one before.
        /// </summary>
        protected PDFSetting(string strSection)
        {            
            m_strSection = strSection;
            InitializeComponent();
       
            LoadLanguage();       

            g_myFont = new System.Drawing.Font("Arimo", 9, System.Drawing.FontStyle.Regular);
            // The ini path is built from the application's base directory, not the working
            // directory.
            string DllPath = AppDomain.CurrentDomain.BaseDirectory;
            DllPath = Path.Combine(DllPath, "HotKeySetting.ini");
            // The settings file lives next to the executable and is shared with the rest of the
            // program through the ScannerSettings section and the one edited here.
            ini = new IniFile(DllPath);

            // Fallback values used when a key reads back empty.
            String ppath = string.Empty;
            String ocr_state = "0";
            String ocr_lang = "English";
            String szReadScanner = "iDocScan D20";
            String szStr = "A4";

            int iStateIndex = 0;

            // The scanner title read here is not used further in this constructor.
            szReadScanner = ini.IniReadValue("ScannerSettings", "UITitle");
            if (szReadScanner == string.Empty)
                szReadScanner = "iDocScan D20";

            // Any nonzero ADFDuplex value keeps the default of true; a 0 is written back so the
            // key holds an explicit 0.
            if (ini.IniReadValueNum("ScannerSettings", "ADFDuplex") == 0)
            {
                m_IsDuplex = false;
                ini.IniWriteValue("ScannerSettings", "ADFDuplex", "0");
            }

            // Without ultrasonic support the multi-feed option is both disabled and hidden, and
            // its key is written as 0.
            if (ini.IniReadValueNum("ScannerSettings", "UltrasonicEnable") == 0)
            {
                m_IsUltrasonicEnable = false;
                checkBox_MultiFeed.Enabled = false;
                checkBox_MultiFeed.Visible = false;
                ini.IniWriteValue("ScannerSettings", "UltrasonicEnable", "0");
            }
            else
            {                
                m_IsUltrasonicEnable = true;
                checkBox_MultiFeed.Enabled = true;
            }

            // Fills the lists before any SelectedIndex is set; index values read from the ini only
            // mean something against this item order.
            SetupUIControlContent();
          

            // initial the item selection from ini
            // source
            iStateIndex = ini.IniReadValueNum(m_strSection, "ScanSource");
            // The source list has only two entries when duplex is off, so a saved duplex choice
            // (2) becomes ADF simplex (1) and is saved back.
            if (iStateIndex == 2 && m_IsDuplex == false)
            {
                // This assignment fires comboBox_scanSource_SelectedIndexChanged, which rebuilds
                // the size list and resets size to 0, so the saved size must be applied after the
                // source.
                comboBox_scanSource.SelectedIndex = 1;
                ini.IniWriteValue(m_strSection, "ScanSource", "1");
            }
            else
                comboBox_scanSource.SelectedIndex =  iStateIndex;

            // scan mode
            iStateIndex = ini.IniReadValueNum(m_strSection, "ScanMode");
            comboBox_scanMode.SelectedIndex = iStateIndex;  

            // scan size
            iStateIndex = ini.IniReadValueNum(m_strSection, "ScanSize");
            // Applied after the source so the rebuilt size list keeps the saved choice; the size
            // handler also sets the Deskew box, which the ini read below overrides.
            comboBox_scanSize.SelectedIndex = iStateIndex;

            // scan resolution
            iStateIndex = ini.IniReadValueNum(m_strSection, "ScanResolution");
            // If the saved resolution is 100 dpi (index 0), the resolution handler moves a saved
            // A5 or B5 size back to A4.
            comboBox_scanResolution.SelectedIndex = iStateIndex;

            // An empty SavePath falls back to the user's documents folder and is written back, so
            // later reads find a value.
            ppath = ini.IniReadValue(m_strSection, "SavePath");
            if (ppath == string.Empty)
            {
                ppath = Environment.GetFolderPath(
            Environment.SpecialFolder.Personal);
                ini.IniWriteValue(m_strSection, "SavePath", ppath);        
            }

            ocr_state = ini.IniReadValue(m_strSection, "OCR_State");
            if (ocr_state == string.Empty)
            {
                ocr_state = "0";
                ini.IniWriteValue(m_strSection, "OCR_State", ocr_state);
            }

            ocr_lang = ini.IniReadValue(m_strSection, "OCR_Lang");
            if (ocr_lang == string.Empty)
            {
                ocr_lang = "English";
                ini.IniWriteValue(m_strSection, "OCR_Lang", ocr_lang);
            }

            // Populate controls
            textFilePath.Text = ppath;


            // Each detection flag is checked only when its key reads exactly 1; any other value
            // leaves the box unchecked.
            if (ini.IniReadValueNum(m_strSection, "UltrasonicDetect") == 1)
                checkBox_MultiFeed.CheckState = CheckState.Checked;
            else
                checkBox_MultiFeed.CheckState = CheckState.Unchecked;

            if (ini.IniReadValueNum(m_strSection, "RemoveBlankPage") == 1)
                checkBox_BlankRemoval.CheckState = CheckState.Checked;
            else
                checkBox_BlankRemoval.CheckState = CheckState.Unchecked;

            if (ini.IniReadValueNum(m_strSection, "Deskew") == 1)
                checkBox_Deskew.CheckState = CheckState.Checked;
            else
                checkBox_Deskew.CheckState = CheckState.Unchecked;

            if (ini.IniReadValueNum(m_strSection, "TextEnhance") == 1)
                checkBox_TextEnhance.CheckState = CheckState.Checked;
            else
                checkBox_TextEnhance.CheckState = CheckState.Unchecked;

            // check if OCR installed 
            OCR ocr = new OCR();
            // The OCR check passes the language combo box by reference, and its result decides
            // whether the searchable PDF option may be checked.
            m_IsOCRReady = ocr.InitSettings(ref comboBox_Lang);
       
            // With OCR missing, the saved OCR_State is ignored and the box starts unchecked.
            if (m_IsOCRReady == false)
            {
                checkBox_ocrPDF.CheckState = CheckState.Unchecked;
            }
            else
            {
                if (ocr_state == "0")
                    checkBox_ocrPDF.CheckState = CheckState.Unchecked;
                else
                    checkBox_ocrPDF.CheckState = CheckState.Checked;
            }

            // The saved language is applied after the OCR check has run on the combo box.
            comboBox_Lang.Text = ocr_lang;

            // The language list is usable only while searchable PDF is on;
            // checkBox_ocrPDF_CheckedChanged keeps the same rule later.
            if (checkBox_ocrPDF.CheckState == CheckState.Checked)
                comboBox_Lang.Enabled = true;
            else
                comboBox_Lang.Enabled = false;
        }

        /// <summary>
        /// Load the specific resource files(*.resx) dependency on the user UI locale.
        /// If locale is not supported then English language is the default one.
        /// </summary>
        private void LoadLanguage()
        {
            try
            {
                // Matching uses the parent culture, so regional variants share one language: a UI
                // culture of fr-CA has parent fr and becomes fr-FR. A neutral UI culture such as
                // fr has the invariant culture as parent, whose name is empty, so it falls to
                // en-US like any unlisted language.
                CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture.Parent;
                if (String.Compare(ci.Name, "de") == 0)
                {
                    // Both the formatting culture and the UI culture of the current thread are
                    // replaced, so the ResourceManager lookups below pick the matching resources.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                }
                else if (String.Compare(ci.Name, "en") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                }
                else if (String.Compare(ci.Name, "es") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
                }
                else if (String.Compare(ci.Name, "fr") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                }
                else if (String.Compare(ci.Name, "it") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
                }
                else if (String.Compare(ci.Name, "ja") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                }
                else if (String.Compare(ci.Name, "ko") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                }
                else if (String.Compare(ci.Name, "nl") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                }
                else if (String.Compare(ci.Name, "pt") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                }
                else if (String.Compare(ci.Name, "ru") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                }
                else if (String.Compare(ci.Name, "tr") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
                }
                else if (String.Compare(ci.Name, "zh-CHS") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                }
                else if (String.Compare(ci.Name, "zh-CHT") == 0)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
                }
                else
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                }

                // Both branches create the same resource base name; only the thread culture set
                // before it differs.
                rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());
            }
            catch (MissingManifestResourceException ex)
            {
                Debug.WriteLine(ex.Message);
                // On a missing resource error the thread is forced back to en-US and the string
                // table is created again.
                LoadDefaultLanguage();
            }
        }

        private void LoadDefaultLanguage()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Writes a full default set straight to the ini without touching any control; the source
        /// and mode strings come from rm, so they are stored in the current display language.
        /// </summary>
        private void DefaultSettings()
        {

            ini.IniWriteValue(m_strSection, "ScanSource", "0");
            ini.IniWriteValue(m_strSection, "ScanSourceString", rm.GetString("strFlatbed"));

            ini.IniWriteValue(m_strSection, "ScanMode", "0");
            ini.IniWriteValue(m_strSection, "ScanModeString", rm.GetString("strColor"));

            // Index 1 in the size list is A4 and index 1 in the resolution list is 200 dpi,
            // matching the strings written beside them.
            ini.IniWriteValue(m_strSection, "ScanSize", "1");
            ini.IniWriteValue(m_strSection, "ScanSizeString", "A4");

            ini.IniWriteValue(m_strSection, "ScanResolution", "1");
            ini.IniWriteValue(m_strSection, "ScanResolutionString", "200 dpi");

            string ppath = Environment.GetFolderPath(
            Environment.SpecialFolder.Personal);
            ini.IniWriteValue(m_strSection, "SavePath", ppath);

            ini.IniWriteValue(m_strSection, "OCR_Lang", "English");
            ini.IniWriteValue(m_strSection, "OCR_State", "1");

            ini.IniWriteValue(m_strSection, "UltrasonicDetect", "0");
            ini.IniWriteValue(m_strSection, "RemoveBlankPage", "0");
            ini.IniWriteValue(m_strSection, "Deskew", "0");
            ini.IniWriteValue(m_strSection, "TextEnhance", "0");
        }

        /// <summary>
        /// Each combo box is saved twice: its index, which the constructor reads back, and its
        /// display text, which is in the current language. Check boxes are saved as 1 or 0.
        /// </summary>
        private void WriteSettings()
        {
            // Write to ini file 

            // Scan source            
            ini.IniWriteValue(m_strSection, "ScanSource", comboBox_scanSource.SelectedIndex.ToString());
            ini.IniWriteValue(m_strSection, "ScanSourceString", comboBox_scanSource.Text);

            // Scan mode 
            ini.IniWriteValue(m_strSection, "ScanMode", comboBox_scanMode.SelectedIndex.ToString());
            ini.IniWriteValue(m_strSection, "ScanModeString", comboBox_scanMode.Text);

            // Scan size
            ini.IniWriteValue(m_strSection, "ScanSize", comboBox_scanSize.SelectedIndex.ToString());
            ini.IniWriteValue(m_strSection, "ScanSizeString", comboBox_scanSize.Text);

            // Scan resolution
            ini.IniWriteValue(m_strSection, "ScanResolution", comboBox_scanResolution.SelectedIndex.ToString());
            ini.IniWriteValue(m_strSection, "ScanResolutionString", comboBox_scanResolution.Text);

            ini.IniWriteValue(m_strSection, "SavePath", textFilePath.Text);

            // The OCR language is stored as the combo box text, not an index.
            ini.IniWriteValue(m_strSection, "OCR_Lang", comboBox_Lang.Text);

            if (checkBox_ocrPDF.CheckState == CheckState.Checked)
                ini.IniWriteValue(m_strSection, "OCR_State", "1");
            else
                ini.IniWriteValue(m_strSection, "OCR_State", "0");

            if (checkBox_MultiFeed.CheckState == CheckState.Checked)
                ini.IniWriteValue(m_strSection, "UltrasonicDetect", "1");
            else
                ini.IniWriteValue(m_strSection, "UltrasonicDetect", "0");

            if (checkBox_BlankRemoval.CheckState == CheckState.Checked)
                ini.IniWriteValue(m_strSection, "RemoveBlankPage", "1");
            else
                ini.IniWriteValue(m_strSection, "RemoveBlankPage", "0");

            if (checkBox_Deskew.CheckState == CheckState.Checked)
                ini.IniWriteValue(m_strSection, "Deskew", "1");
            else
                ini.IniWriteValue(m_strSection, "Deskew", "0");

            if (checkBox_TextEnhance.CheckState == CheckState.Checked)
                ini.IniWriteValue(m_strSection, "TextEnhance", "1");
            else
                ini.IniWriteValue(m_strSection, "TextEnhance", "0");

        }
        // Setup dynamic user UI strings to current user display language
        private void SetupUIControlContent()
        {
            object[] obj;

            // The order of these arrays fixes what each saved index means: source 0 flatbed, 1 ADF
            // simplex, 2 ADF duplex when present; mode 0 color, 1 gray, 2 line art; size 0 auto, 1
            // A4, 2 A5, 3 B5, 4 Letter, 5 name card, 6 long sheet; resolution 0 to 3 are 100, 200,
            // 300 and 600 dpi.
            if (m_IsDuplex)
                obj = new object[] {rm.GetString("strFlatbed"),rm.GetString("strADFSimplex"),rm.GetString("strADFDuplex") };
            else
                obj = new object[] {rm.GetString("strFlatbed"),rm.GetString("strADFSimplex")};

            comboBox_scanSource.Items.AddRange(obj);               

            obj = new object[]  { rm.GetString("strColor"),rm.GetString("strGray"),rm.GetString("strLineArt")};
            comboBox_scanMode.Items.AddRange(obj);                  

            // This size list is replaced as soon as a source is selected, since the source handler
            // rebuilds it.
            obj = new object[] {rm.GetString("strAuto"), "A4", "A5", "B5","Letter",  rm.GetString("strNameCard"), rm.GetString("strLongSheet")};
            comboBox_scanSize.Items.AddRange(obj);
                      
            obj = new object[] { "100 dpi", "200 dpi", "300 dpi","600 dpi" };
            comboBox_scanResolution.Items.AddRange(obj);

            // Scan Setting
            this.Text = rm.GetString("strPDFSetting");
            groupBox_Property.Text = rm.GetString("strProperties");   
            label_ScanSource.Text = rm.GetString("strScanSource");
            label_ScanMode.Text = rm.GetString("strScanMode");
            label_ScanSize.Text = rm.GetString("strScanSize");
            label_Resolution.Text = rm.GetString("strResolution");
     
            groupBox_Detection.Text = rm.GetString("strDetection");
            checkBox_MultiFeed.Text = rm.GetString("strStopScanning");
            checkBox_BlankRemoval.Text = rm.GetString("strRemoveBlankPage");
            checkBox_Deskew.Text = rm.GetString("strDeskew");

            /// Save as 
            groupBox_SaveAs.Text = rm.GetString("strSave");
            label_SavePath.Text = rm.GetString("strSavePath");
            checkBox_ocrPDF.Text = rm.GetString("strSearchablePDF");
            label_OCRLang.Text = rm.GetString("strLanguage");

            Btn_PDFSettingBrowser.Text = rm.GetString("strBrowse");
            Btn_PDFSettingDefault.Text = rm.GetString("strDefault");
            Btn_PDFSettingOK.Text = rm.GetString("strOK");
            Btn_PDFSettingCancel.Text = rm.GetString("strCancel");

            checkBox_TextEnhance.Text = rm.GetString("strTextEnhanced");           
        }
       
        // OK button
        private void Btn_PDFSettingOK_Click(object sender, EventArgs e)
        {            
            // Settings reach the ini only here; the dialog then closes.
            WriteSettings();
            this.Close();
        }

        // Cancel button
        private void Btn_PDFSettingCancel_Click(object sender, EventArgs e)
        {           
            // Closes without writing, so every control change since opening, including Default, is
            // discarded.
            this.Close();
        }

        // Apply button
        private void Btn_PDFSettingApply_Click(object sender, EventArgs e)
        {
            // Saves without closing.
            WriteSettings();
        }
       
        // Default button
        private void Btn_PDFSettingDefault_Click(object sender, EventArgs e)
        {            
            // Default chooses the widest ADF source the scanner offers; the source handler then
            // rebuilds the size list and re-enables ADF detection options. These values differ
            // from those written by DefaultSettings and are saved only if OK is pressed.
            if (m_IsDuplex)
                comboBox_scanSource.SelectedIndex = 2;
            else
                comboBox_scanSource.SelectedIndex = 1;

            comboBox_scanMode.SelectedIndex = 0;
            // The source handler has already set size to 0, so this assignment normally changes
            // nothing and fires no handler.
            comboBox_scanSize.SelectedIndex = 0;
            comboBox_scanResolution.SelectedIndex = 1;
            textFilePath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            comboBox_Lang.Text = "English";
            checkBox_ocrPDF.CheckState = CheckState.Unchecked;

            // The multi-feed box is only touched when ultrasonic support exists.
            if (m_IsUltrasonicEnable)
                checkBox_MultiFeed.CheckState = CheckState.Unchecked;
            checkBox_BlankRemoval.CheckState = CheckState.Unchecked;
            // Deskew is checked last, after the source and size handlers have enabled and checked
            // it for Auto on ADF.
            checkBox_Deskew.CheckState = CheckState.Checked;
            checkBox_TextEnhance.CheckState = CheckState.Unchecked;
        }
       
        // Save to location
        private void Btn_PDFSettingBrowser_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current path, and the text box is read-only, so this dialog
            // is the only way the user changes the save path.
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.SelectedPath = textFilePath.Text;

            DialogResult result = folderBrowserDialog.ShowDialog();

            // Cancelling the dialog keeps the old path.
            if (result == DialogResult.OK)
            {              
                textFilePath.Clear();
                string Path = folderBrowserDialog.SelectedPath;              
                textFilePath.Text = Path;
            }
        }
        
        // Scan source selection
        private void comboBox_scanSource_SelectedIndexChanged(object sender, EventArgs e)
        {

            object[] obj;
            // Flatbed gets five sizes and ADF gets seven, adding name card and long sheet. In both
            // cases size resets to Auto (0), which fires the size handler, so any earlier size
            // choice is lost on a source change.
            if (comboBox_scanSource.SelectedIndex == 0)
            {
                // Flatbed scaning                
                comboBox_scanSize.Items.Clear();

                {
                    obj = new object[] {
                                    rm.GetString("strAuto"),
                                    "A4",
                                    "A5",
                                    "B5",
                                    "Letter" };
                }

                comboBox_scanSize.Items.AddRange(obj);
                comboBox_scanSize.SelectedIndex = 0;

                // On flatbed, every detection option is cleared and disabled; multi-feed is only
                // touched when ultrasonic support exists.
                if (m_IsUltrasonicEnable)
                {
                    checkBox_MultiFeed.Checked = false;
                    checkBox_MultiFeed.Enabled = false;                
                }

                checkBox_BlankRemoval.Checked = false;
                checkBox_Deskew.Checked = false;
                checkBox_BlankRemoval.Enabled = false;
                checkBox_Deskew.Enabled = false;                
            }
            else
            {
                //ADF scaning
                comboBox_scanSize.Items.Clear();

                {
                     obj = new object[] {rm.GetString("strAuto"),
                                                "A4",
                                                "A5",
                                                "B5",
                                                "Letter",                
                                                 rm.GetString("strNameCard"),
                                                 rm.GetString("strLongSheet")
                                                };
                }

                comboBox_scanSize.Items.AddRange(obj);
                comboBox_scanSize.SelectedIndex = 0;
                // On ADF, blank page removal and multi-feed (when supported) become available
                // again.
                checkBox_BlankRemoval.Enabled = true;

                if (m_IsUltrasonicEnable)
                    checkBox_MultiFeed.Enabled = true;           

                if (comboBox_scanSize.SelectedIndex == 0)
                {
                    checkBox_Deskew.Enabled = true;
                }
                else
                    checkBox_Deskew.Enabled = false;             
            }
        }

        // Resolution selection
        private void comboBox_scanResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            // At 100 dpi, A5 (2) and B5 (3) are not allowed: picking 100 dpi while one of them is
            // selected moves the size to A4 (1).
            if (comboBox_scanResolution.SelectedIndex == 0)
            {
                if (comboBox_scanSize.SelectedIndex == 2 || comboBox_scanSize.SelectedIndex == 3)
                {
                    comboBox_scanSize.SelectedIndex = 1;
                }
            }
        }

        // Draw scan size selection
        private void comboBox_scanSize_DrawItem(object sender, DrawItemEventArgs e)
        {
            // At 100 dpi, A5 and B5 are drawn in light gray with no highlight or focus box so they
            // look unavailable; every other item is drawn normally in black.
            if (comboBox_scanResolution.SelectedIndex == 0 &&
                 (e.Index == 2 || e.Index == 3))
            {
                e.Graphics.DrawString(comboBox_scanSize.Items[e.Index].ToString(), g_myFont, System.Drawing.Brushes.LightGray, e.Bounds);
            }
            else
            {
                e.DrawBackground();
                e.Graphics.DrawString(comboBox_scanSize.Items[e.Index].ToString(), g_myFont, System.Drawing.Brushes.Black, e.Bounds);
                e.DrawFocusRectangle();

            }
        }
        
        // Scan size selection
        private void comboBox_scanSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking A5 or B5 at 100 dpi jumps back to A4. That assignment runs this handler
            // again with index 1, which passes the check and goes on to the Deskew rule.
            if (comboBox_scanResolution.SelectedIndex == 0 &&
                 (comboBox_scanSize.SelectedIndex == 2 || comboBox_scanSize.SelectedIndex == 3))
                comboBox_scanSize.SelectedIndex = 1;

            // Deskew is offered, and turned on, only for Auto size from an ADF source: for example
            // ADF simplex with Auto enables and checks it, while Letter or any flatbed size clears
            // and disables it.
            if (comboBox_scanSize.SelectedIndex == 0 && comboBox_scanSource.SelectedIndex != 0)
            {           
                    checkBox_Deskew.Enabled = true;
                    checkBox_Deskew.Checked = true;
            }
            else
            {
                checkBox_Deskew.Checked = false;                
                checkBox_Deskew.Enabled = false;
            }
        }
        
        // checkBox_ocrPDF selection
        private void checkBox_ocrPDF_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box without OCR installed is undone at once: setting it back to
            // unchecked runs this handler again, which disables the language list, and then a
            // message is shown.
            if (checkBox_ocrPDF.CheckState == CheckState.Checked)
            {
                if (m_IsOCRReady == false)
                {
                    checkBox_ocrPDF.CheckState = CheckState.Unchecked;
                    MessageBox.Show(rm.GetString("strOCRNotInstalled"));                                        
                }
                else
                    comboBox_Lang.Enabled = true;
            }
            else
                comboBox_Lang.Enabled = false;
        }      
    }
}
