/*
 * Shows a fixed-size settings dialog for a scanner and keeps its choices in HotKeySetting.ini in
 * the application's base directory. The constructor builds the controls, picks a thread culture
 * and resource manager, fills the combo boxes with localized items, and then loads each saved
 * index into them. Those assignments fire the selection handlers, which rebuild the scan size list
 * and enable, disable or reset dependent options as they go. The handlers share one set of rules:
 * line art excludes JPG, flatbed excludes multi-page TIFF, and 100 dpi excludes A5 and B5; the
 * owner-drawn lists grey out the excluded items. User edits reach the file only through
 * WriteSettings, which OK calls before closing.
 */
using System;
using System.IO;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Collections.Generic;


namespace HotKeyApp
{
    /// <summary>
    /// Holds no separate settings model: the combo box indices and check states are the settings,
    /// read from the ini file and written back to it by list position.
    /// </summary>
    public class ScanSetting : Form
    {
        #region Variable Declaration

        /* Global Variables */
        private IniFile ini;
        /// <summary>
        /// Set in the constructor from UltrasonicEnable; when false the multi-feed box stays hidden
        /// and disabled, and the source and Default handlers leave it alone.
        /// </summary>
        private bool m_IsUltrasonicEnable = false;
        /// <summary>
        /// Starts true and turns false only when ADFDuplex reads 0; it decides whether the source
        /// list gets a third ADF duplex entry, so it must be settled before SetupUIControlContent
        /// runs.
        /// </summary>
        private bool m_IsDuplex = true;
        /// <summary>
        /// Created by LoadLanguage or LoadDefaultLanguage; all localized text in the dialog comes
        /// from it, so it must exist before SetupUIControlContent.
        /// </summary>
        private ResourceManager rm;
        /// <summary>
        /// Font used when the two owner-drawn combo boxes paint their items.
        /// </summary>
        private Font g_myFont;
        private ToolTip m_toolTip;

        private System.Windows.Forms.GroupBox groupBox_Property;
        private System.Windows.Forms.Label label_ScanSource;
        private System.Windows.Forms.Label label_ScanSize;
        private System.Windows.Forms.Label label_ScanMode;
        private System.Windows.Forms.Label label_Resolution;
        private System.Windows.Forms.ComboBox comboBox_scanResolution;
        private System.Windows.Forms.ComboBox comboBox_scanSize;
        private System.Windows.Forms.ComboBox comboBox_scanMode;
        private System.Windows.Forms.ComboBox comboBox_scanSource;
        private System.Windows.Forms.GroupBox groupBox_SaveAs;
        private System.Windows.Forms.Label label_SavePath;
        private System.Windows.Forms.ComboBox comboBox_fileFormat;
        private System.Windows.Forms.Label label_FileType;
        private System.Windows.Forms.Button Btn_ScanSettingBrowser;
        /// <summary>
        /// Read-only, so after loading the save path changes only through the Browse dialog or the
        /// Default button.
        /// </summary>
        private System.Windows.Forms.TextBox textFilePath;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Button Btn_ScanSettingDefault;
        private System.Windows.Forms.Button Btn_ScanSettingOK;
        private System.Windows.Forms.Button Btn_ScanSettingCancel;
        private System.Windows.Forms.GroupBox groupBox_Detection;
        private System.Windows.Forms.CheckBox checkBox_Deskew;
        private System.Windows.Forms.CheckBox checkBox_BlankRemoval;
        private System.Windows.Forms.CheckBox checkBox_MultiFeed;
        private System.Windows.Forms.CheckBox checkBox_TextEnhance;

        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// Order matters here: the language and resource manager come before SetupUIControlContent,
        /// the duplex and ultrasonic flags come before the lists are filled, and the scan source
        /// index is set before scan size because the source handler replaces the size list and
        /// resets it to 0. Some corrections are written to the ini file during construction, so
        /// they persist even if the dialog is later cancelled.
        /// </summary>
        public ScanSetting()
        {
            
            /* Call initial of windows form */
            InitializeComponent();

            /* Transfer language string */
            LoadLanguage();

            /* Create font */
            g_myFont = new Font("Arimo", 9f, FontStyle.Regular);

            /* Initialize IniFile */
            String iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "HotKeySetting.ini");

            // Every read and write below goes to the file at the path built above.
            ini = new IniFile(iniPath);
            String TempPath = String.Empty;
            String FileFormat = "JPG";
            String UITitle = "iDocScan D20";
            String docSize = "A4";
            int intTemp = 0;

            /* Read UI Title & Duplex */
            UITitle = ini.IniReadValue("ScannerSettings", "UITitle");
            if (UITitle == String.Empty)
                UITitle = "iDocScan D20"; 
            // A stored 0 removes the duplex entry from the source list and is written back, so the
            // key is present in the file afterwards.
            if (ini.IniReadValueNum("ScannerSettings", "ADFDuplex") == 0)
            {
                m_IsDuplex = false;
                ini.IniWriteValue("ScannerSettings", "ADFDuplex", "0");
            }

            /* Check Ultrasonic is enable */
            if (ini.IniReadValueNum("ScannerSettings", "UltrasonicEnable") == 0)
            {
                // Without ultrasonic support the multi-feed box is disabled and hidden, and 0 is
                // written back for the key.
                m_IsUltrasonicEnable = false;
                checkBox_MultiFeed.Enabled = false;
                checkBox_MultiFeed.Visible = false;
                ini.IniWriteValue("ScannerSettings", "UltrasonicEnable", "0");
            }
            else
            {
                /* if is enable */
                m_IsUltrasonicEnable = true;
                // With ultrasonic support the box is enabled here, though a flatbed source
                // selected below disables it again.
                checkBox_MultiFeed.Enabled = true;
            }

            // Fills the lists now that rm and m_IsDuplex are known; setting an index of 0 or more
            // on an empty list would throw, so this must precede the assignments below.
            SetupUIControlContent();

            /* Initial Scan Source */
            intTemp = ini.IniReadValueNum("ScanSettings", "ScanSource");
            // A saved duplex choice (2) cannot be shown when the list has only two entries, so it
            // falls back to ADF simplex (1) and the file is corrected. Setting the index fires the
            // source handler, which reloads the size list (5 entries for flatbed, 7 otherwise),
            // selects size 0 and sets the detection boxes.
            if (intTemp == 2 && m_IsDuplex == false)
            {
                comboBox_scanSource.SelectedIndex = 1;
                ini.IniWriteValue("ScanSettings", "ScanSource", "1");
            }
            else
                comboBox_scanSource.SelectedIndex = intTemp;


            /* Initial Scan Mode */
            intTemp = ini.IniReadValueNum("ScanSettings", "ScanMode");
            // Fires FileTypeConfirm through the mode handler; no file format is selected yet, so
            // neither of its rules matches at this point.
            comboBox_scanMode.SelectedIndex = intTemp;

            /* Initial Scan Size */		
            intTemp = ini.IniReadValueNum("ScanSettings", "ScanSize");
            // The saved size must fit the list the source handler just loaded: 0 to 4 for flatbed,
            // 0 to 6 otherwise. The size handler runs here before any resolution is selected, so
            // only its Deskew rule applies: size 1 with source 1 unchecks and disables Deskew.
            comboBox_scanSize.SelectedIndex = intTemp;

            /* Initial Resolution */
            intTemp = ini.IniReadValueNum("ScanSettings", "ScanResolution");
            // Selecting 100 dpi (index 0) fires the resolution handler, which moves a loaded A5 or
            // B5 (size 2 or 3) to A4 (1).
            comboBox_scanResolution.SelectedIndex = intTemp;

            /* Initial File Format */
            intTemp = ini.IniReadValueNum("ScanSettings", "FileFormat");		
            // The format handler applies the same exclusions as FileTypeConfirm, so a saved JPG
            // with line art becomes BMP and a saved multi-page TIFF with flatbed becomes JPG; the
            // adjusted index is not written back here.
            comboBox_fileFormat.SelectedIndex = intTemp;

            /* Initial Saved Path */
            TempPath = ini.IniReadValue("ScanSettings", "SavePath");
            // An empty saved path falls back to the user's Personal folder, which is also stored
            // in the file.
            if (TempPath == String.Empty)
            {
                TempPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                ini.IniWriteValue("ScanSettings", "SavePath", TempPath);
            }

            textFilePath.Text = TempPath;

            /* Initial Ultrasonic Detect */
            if (ini.IniReadValueNum("ScanSettings", "UltrasonicDetect") == 1)
                checkBox_MultiFeed.CheckState = CheckState.Checked;
            else
                checkBox_MultiFeed.CheckState = CheckState.Unchecked;

            /* Initial Remove Blank Page */
            if (ini.IniReadValueNum("ScanSettings", "RemoveBlankPage") == 1)
                checkBox_BlankRemoval.CheckState = CheckState.Checked;
            else
                checkBox_BlankRemoval.CheckState = CheckState.Unchecked;

            /* Initial Deskew */
            if (ini.IniReadValueNum("ScanSettings", "Deskew") == 1)
                checkBox_Deskew.CheckState = CheckState.Checked;
            else
                checkBox_Deskew.CheckState = CheckState.Unchecked;

            /* Initial Text Enhance */
            if (ini.IniReadValueNum("ScanSettings", "TextEnhance") == 1)
                checkBox_TextEnhance.CheckState = CheckState.Checked;
            else
                checkBox_TextEnhance.CheckState = CheckState.Unchecked;

        }

        /* Transfer language string */
        private void LoadLanguage()
        {
            // The parent of the current UI culture picks the language: with a UI culture of fr-CA
            // the parent is fr, so both thread cultures become fr-FR. A UI culture that is already
            // neutral has the invariant culture as parent, whose name matches none of the branches
            // and lands in the en-US branch, as does any language not listed.
            try
            {
                /* Get Language Culture*/
                CultureInfo ci = Thread.CurrentThread.CurrentUICulture.Parent;

                /* Decide which language file will be loading */
                if (string.Compare(ci.Name, "de") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                }
                else if (string.Compare(ci.Name, "en") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                }
                else if (string.Compare(ci.Name, "es") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
                }
                else if (string.Compare(ci.Name, "fr") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                }
                else if (string.Compare(ci.Name, "it") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
                }
                else if (string.Compare(ci.Name, "ja") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                }
                else if (string.Compare(ci.Name, "ko") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                }
                else if (string.Compare(ci.Name, "nl") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                }
                else if (string.Compare(ci.Name, "pt") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                }
                else if (string.Compare(ci.Name, "ru") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                }
                else if (string.Compare(ci.Name, "tr") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
                }
                else if (string.Compare(ci.Name, "zh-CHS") == 0)
                {
                    // The two Chinese branches match the parent names zh-CHS and zh-CHT as written
                    // and map them to zh-CN and zh-TW.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                }
                else if (string.Compare(ci.Name, "zh-CHT") == 0)
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
                }
                else
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                }

                // Created after the cultures are set; GetString calls without a culture argument
                // look up strings for the thread's CurrentUICulture, so the choice above decides
                // the dialog's language.
                rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());

            }

            catch (MissingManifestResourceException ex)
            {
                // On a missing resource the message goes to the debug output and the dialog falls
                // back to en-US.
                Debug.WriteLine(ex.Message);
                LoadDefaultLanguage();
            }

        }

        /// <summary>
        /// Forces en-US for both thread cultures and rebuilds the resource manager from the same
        /// base name.
        /// </summary>
        private void LoadDefaultLanguage()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            rm = new ResourceManager("HotKeyApp.Resources", Assembly.GetExecutingAssembly());
        }

        /* Write default setting to ini file */
        private void DefaultSettings()
        {
            /* Set default Scan Source = Flatbed */
             ini.IniWriteValue("ScanSettings", "ScanSource", 
                "0");

             // Each setting is written as a pair, the list index and a display string; the source
             // and mode strings come from rm, so their text depends on the current culture.
             ini.IniWriteValue("ScanSettings", "ScanSourceString",
                 rm.GetString("strFlatbed"));


            /* Set default Scan Mode = Color */
             ini.IniWriteValue("ScanSettings", "ScanMode", "0");
             ini.IniWriteValue("ScanSettings", "ScanModeString",
                 rm.GetString("strColor"));


            /* Set default Scan Size = A4 */
             ini.IniWriteValue("ScanSettings", "ScanSize", "1");
             // Index 1 in the size list is A4, so this pair matches the order in
             // SetupUIControlContent.
             ini.IniWriteValue("ScanSettings", "ScanSizeString", "A4");


            /* Set default Resolution = 200 dpi */
             ini.IniWriteValue("ScanSettings", "ScanResolution", "1");
             // Index 1 in the resolution list is 200 dpi.
             ini.IniWriteValue("ScanSettings", "ScanResolutionString", "200 dpi");

            /* Set default file path = user path */
            String tempPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

             /* Set default Ultrasonic Detect = Disable */
             ini.IniWriteValue("ScanSettings", "UltrasonicDetect", "0");

             /* Set default Remove Blank Page = Disable */
             ini.IniWriteValue("ScanSettings", "RemoveBlankPage", "0");

             /* Set default Deskew = Disable */
             ini.IniWriteValue("ScanSettings", "Deskew", "0");

             /* Set default Text Enhance = Disable */
             ini.IniWriteValue("ScanSettings", "TextEnhance", "0");
        }

        /* Write setting to ini file */
        private void WriteSettings()
        {
            /* Set Scan Source */
            ini.IniWriteValue("ScanSettings", "ScanSource",
                comboBox_scanSource.SelectedIndex.ToString());
            // The String keys store the selected item's displayed text next to its index; for
            // source and mode that text is localized, so it is saved in whatever language the
            // dialog showed.
            ini.IniWriteValue("ScanSettings", "ScanSourceString",
                comboBox_scanSource.Text);

            /* Set Scan Mode */
            ini.IniWriteValue("ScanSettings", "ScanMode", comboBox_scanMode.SelectedIndex.ToString());
            ini.IniWriteValue("ScanSettings", "ScanModeString", comboBox_scanMode.Text);

            /* Set Scan Size */
            ini.IniWriteValue("ScanSettings", "ScanSize", comboBox_scanSize.SelectedIndex.ToString());
            ini.IniWriteValue("ScanSettings", "ScanSizeString", comboBox_scanSize.Text);

            /* Set Resolution */
            ini.IniWriteValue("ScanSettings", "ScanResolution", comboBox_scanResolution.SelectedIndex.ToString());
            ini.IniWriteValue("ScanSettings", "ScanResolutionString", comboBox_scanResolution.Text);

            /* Set File Format */
            ini.IniWriteValue("ScanSettings", "FileFormat", comboBox_fileFormat.SelectedIndex.ToString());

            /* Set Path */
            ini.IniWriteValue("ScanSettings", "SavePath", textFilePath.Text);

            /* Set Ultrasonic Detect */
            if (checkBox_MultiFeed.CheckState == CheckState.Checked)
                ini.IniWriteValue("ScanSettings", "UltrasonicDetect", "1");
            else
                ini.IniWriteValue("ScanSettings", "UltrasonicDetect", "0");

            /* Set Remove Blank Page */
            if (checkBox_BlankRemoval.CheckState == CheckState.Checked)
                ini.IniWriteValue("ScanSettings", "RemoveBlankPage", "1");
            else
                ini.IniWriteValue("ScanSettings", "RemoveBlankPage", "0");

            /* Set Deskew */
            if (checkBox_Deskew.CheckState == CheckState.Checked)
                ini.IniWriteValue("ScanSettings", "Deskew", "1");
            else
                ini.IniWriteValue("ScanSettings", "Deskew", "0");

            /* Set Text Enhance */
            if (checkBox_TextEnhance.CheckState == CheckState.Checked)
                ini.IniWriteValue("ScanSettings", "TextEnhance", "1");
            else
                ini.IniWriteValue("ScanSettings", "TextEnhance", "0");

        }

        /// <summary>
        /// Appends items, so it runs once; list positions are the indices the ini file stores and
        /// the handlers test, and reordering an array here shifts the meaning of saved values.
        /// </summary>
        private void SetupUIControlContent()
        {
            /* Scan Source */
            Object[] tmpScanSourceTxt;
            // Source indices: 0 flatbed, 1 ADF simplex, 2 ADF duplex, the last present only when
            // duplex is on.
            if (m_IsDuplex)
            {
                tmpScanSourceTxt = new Object[] {
                    rm.GetString("strFlatbed"),
                    rm.GetString("strADFSimplex"),
                    rm.GetString("strADFDuplex")
                };
            }

            else
            {
                tmpScanSourceTxt = new Object[] {
                    rm.GetString("strFlatbed"),
                    rm.GetString("strADFSimplex")
                };
            }

            comboBox_scanSource.Items.AddRange(tmpScanSourceTxt);

            /* Scan Mode */
            Object[] tmpScanModeTxt = new Object[] {
                rm.GetString("strColor"),
                rm.GetString("strGray"),
                rm.GetString("strLineArt")
            };
            // Mode indices: 0 color, 1 gray, 2 line art; line art is the mode that excludes JPG.
            comboBox_scanMode.Items.AddRange(tmpScanModeTxt);

            /* Scan Size */
            Object[] tmpScanSizeTxt = new Object[] {
                rm.GetString("strAuto"),
				        "A4",
                "A5",
                "B5",
                "Letter",
                rm.GetString("strNameCard"),
                rm.GetString("strLongSheet")
            };
            // Size indices 0 to 6; this list is replaced by the source handler as soon as a source
            // is selected, and the flatbed version drops name card and long sheet.
            comboBox_scanSize.Items.AddRange(tmpScanSizeTxt);

            /* Resolution */
            Object[] tmpResolutionTxt = new Object[] {
                "100 dpi",
                "200 dpi",
                "300 dpi",
                "600 dpi"
            };
            // Resolution indices 0 to 3; index 0 (100 dpi) excludes sizes 2 and 3.
            comboBox_scanResolution.Items.AddRange(tmpResolutionTxt);

            /* File Format */
            String MultiPageTxt = rm.GetString("strMultiTiff") + "(*.tif)";
            // Format indices: 0 JPG, 1 BMP, 2 TIFF, 3 multi-page TIFF, 4 PNG; index 3 carries a
            // localized label plus the extension.
            Object[] tmpFileFormatTxt = new Object[] {
                "JPG(*.jpg)",
                "BMP(*.bmp)",
                "TIFF(*.tif)",
                MultiPageTxt,
                "PNG(*.png)"
            };
            comboBox_fileFormat.Items.AddRange(tmpFileFormatTxt);

            /* Button Text */
            this.Text = rm.GetString("strScanSetting");
            // Together with the title above, replaces the English captions set by
            // InitializeComponent with strings from rm.
            groupBox_Property.Text = rm.GetString("strProperties");
            label_ScanSource.Text = rm.GetString("strScanSource");
            label_ScanMode.Text = rm.GetString("strScanMode");
            label_ScanSize.Text = rm.GetString("strScanSize");
            label_Resolution.Text = rm.GetString("strResolution");
            groupBox_Detection.Text = rm.GetString("strDetection");
            checkBox_MultiFeed.Text = rm.GetString("strStopScanning");
            checkBox_BlankRemoval.Text = rm.GetString("strRemoveBlankPage");
            checkBox_Deskew.Text = rm.GetString("strDeskew");
            groupBox_SaveAs.Text = rm.GetString("strSave");
            label_FileType.Text = rm.GetString("strFileType");
            label_SavePath.Text = rm.GetString("strSavePath");
            Btn_ScanSettingBrowser.Text = rm.GetString("strBrowse");
            Btn_ScanSettingDefault.Text = rm.GetString("strDefault");
            Btn_ScanSettingOK.Text = rm.GetString("strOK");
            Btn_ScanSettingCancel.Text = rm.GetString("strCancel");
            checkBox_TextEnhance.Text = rm.GetString("strTextEnhanced");

        }

        /*  Ok button event handler  */
        private void Btn_ScanSettingOK_Click(System.Object sender,
                                    System.EventArgs e)
        {
            // Writes before closing, since Close alone keeps none of the edits.
            WriteSettings();
            Close();
        }

        /*  Cancel button event handler  */
        private void Btn_ScanSettingCancel_Click(System.Object sender,
                                    System.EventArgs e)
        {
            // Closes without writing, so control edits are dropped; corrections the constructor
            // already wrote to the file remain.
            Close();
        }

        /*  Apply button event handler  */
        private void Btn_ScanSettingApply_Click(System.Object sender,
                                    System.EventArgs e)
		{
            
           // Writes the current choices and leaves the dialog open.
           WriteSettings();
		}

        /*  Default button event handler  */
        private void Btn_ScanSettingDefault_Click(System.Object sender,
                                    System.EventArgs e)
        {
            /* Set default Scan Source = ADF */
            if(m_IsDuplex)
                comboBox_scanSource.SelectedIndex = 2;
            else
                comboBox_scanSource.SelectedIndex = 1;
            
            /* Set default Scan Mode = Color */
            comboBox_scanMode.SelectedIndex = 0;

            /* Set default Scan Size = Auto */
            comboBox_scanSize.SelectedIndex = 0;

            /* Set default Resolution = 200 dpi */
            comboBox_scanResolution.SelectedIndex = 1;

            /* Set default file path = user path */
            textFilePath.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            /* Set default File Format = JPG */
            comboBox_fileFormat.SelectedIndex = 0;

            /* Set default Ultrasonic Detect = Disable */
            if(m_IsUltrasonicEnable)
                checkBox_MultiFeed.CheckState = CheckState.Unchecked;

            /* Set default Remove Blank Page = Disable */
            checkBox_BlankRemoval.CheckState = CheckState.Unchecked;

            /* Set default Deskew = Enable */
            checkBox_Deskew.CheckState = CheckState.Checked;

            /* Set default Text Enhance = Disable */
            checkBox_TextEnhance.CheckState = CheckState.Unchecked;
        }


        
        /// <summary>
        /// Opens the folder dialog at the current path; only an OK result replaces the path, so
        /// cancelling keeps the old one.
        /// </summary>
        private void Btn_ScanSettingBrowser_Click(System.Object sender,
                                    System.EventArgs e)
        {
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.SelectedPath = textFilePath.Text;

            DialogResult mResult = folderBrowserDialog.ShowDialog();
            if (mResult == System.Windows.Forms.DialogResult.OK)
            {
                textFilePath.Clear();
                String strDesktopPath = folderBrowserDialog.SelectedPath;
                textFilePath.Text = strDesktopPath;
            }
                                     
        }

        /// <summary>
        /// Changing the source rebuilds the size list and resets it to Auto (0), so any earlier
        /// size is lost. Flatbed (0) gets five sizes and turns off Blank Page Removal, Deskew and,
        /// when supported, multi-feed; a feeder source gets all seven sizes and re-enables them,
        /// with Deskew checked by the size handler. FileTypeConfirm runs last so the format follows
        /// the new source.
        /// </summary>
        private void comboBox_scanSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            /* Flatbed */
            if (comboBox_scanSource.SelectedIndex == 0)
            {
                // Clearing sets SelectedIndex to -1, so the assignment of 0 below counts as a
                // change and fires the size handler.
                comboBox_scanSize.Items.Clear();
                Object[] tmpScanSizeTxt = new Object[] {
                        rm.GetString("strAuto"),
						"A4",
                        "A5",
                        "B5",
                        "Letter"
				};
                this.comboBox_scanSize.Items.AddRange(tmpScanSizeTxt);
                // The size handler runs here with source 0 and unchecks and disables Deskew; the
                // lines below repeat that.
                comboBox_scanSize.SelectedIndex = 0;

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
                comboBox_scanSize.Items.Clear();
                Object[] tmpScanSizeTxt = new Object[] {
                    rm.GetString("strAuto"),
					"A4",
                    "A5",
                    "B5",
                    "Letter",
                    rm.GetString("strNameCard"),
                    rm.GetString("strLongSheet")
				};
                this.comboBox_scanSize.Items.AddRange(tmpScanSizeTxt);
                comboBox_scanSize.SelectedIndex = 0;
                checkBox_BlankRemoval.Enabled = true;

                if (m_IsUltrasonicEnable)
                    checkBox_MultiFeed.Enabled = true;

                // The size is 0 at this point, so Deskew stays enabled.
                if (comboBox_scanSize.SelectedIndex == 0)
                    checkBox_Deskew.Enabled = true;
                else
                    checkBox_Deskew.Enabled = false;
            }

            // With a flatbed source this turns a selected multi-page TIFF (3) into JPG (0).
            FileTypeConfirm();
        }

        /// <summary>
        /// At 100 dpi (index 0) A5 and B5 (sizes 2 and 3) are not allowed, so either moves to A4
        /// (1); that assignment fires the size handler, which then unchecks and disables Deskew.
        /// </summary>
        private void comboBox_scanResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox_scanResolution.SelectedIndex == 0)
            {
                if (comboBox_scanSize.SelectedIndex == 2 ||
                    comboBox_scanSize.SelectedIndex == 3)
                {
                    comboBox_scanSize.SelectedIndex = 1;
                }
            }
            // FileTypeConfirm does not read the resolution; it re-applies the mode and source
            // rules.
            FileTypeConfirm();
        }

        /// <summary>
        /// Paints the size list by hand: at 100 dpi, A5 and B5 are drawn light gray with no
        /// background or focus rectangle so they look unavailable, while the size handler is what
        /// refuses them when picked.
        /// </summary>
        private void comboBox_scanSize_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (comboBox_scanResolution.SelectedIndex == 0
                && (e.Index == 2 || e.Index == 3))
            {
                e.Graphics.DrawString(comboBox_scanSize.Items[e.Index].ToString(),
                    g_myFont, Brushes.LightGray, e.Bounds);
                return;
            }
            // Other items get the normal background, black text in g_myFont and the focus cue.
            e.DrawBackground();
            e.Graphics.DrawString(comboBox_scanSize.Items[e.Index].ToString(),
            g_myFont, Brushes.Black, e.Bounds);
            e.DrawFocusRectangle();
        }


        private void comboBox_scanSize_MeasureItem(object sender, MeasureItemEventArgs e)
        {
        }

        /// <summary>
        /// Rejects A5 and B5 at 100 dpi, then sets Deskew: it is enabled and checked only for Auto
        /// size (0) with a feeder source, and unchecked and disabled otherwise, so any other size
        /// or a flatbed source clears the user's Deskew choice.
        /// </summary>
        private void comboBox_scanSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox_scanResolution.SelectedIndex == 0)
            {
                // Assigning 1 re-enters this handler, which sets Deskew for A4 before this call
                // resumes with the new index.
                if (comboBox_scanSize.SelectedIndex == 2 || comboBox_scanSize.SelectedIndex == 3)
                    comboBox_scanSize.SelectedIndex = 1;
            }

            // Example: size 4 (Letter) with source 1 unchecks and disables Deskew; size 0 with
            // source 1 checks it.
            if (comboBox_scanSize.SelectedIndex == 0
                && comboBox_scanSource.SelectedIndex != 0)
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

		/// <summary>
		/// Line art (2) turns a selected JPG into BMP through FileTypeConfirm.
		/// </summary>
		private void comboBox_scanMode_SelectedIndexChanged(object sender, EventArgs e)
		{
            FileTypeConfirm();
		}

        /// <summary>
        /// Moves the file format off a choice the current mode or source excludes: line art with
        /// JPG (0) moves to BMP (1); otherwise flatbed with multi-page TIFF (3) moves to JPG (0).
        /// The flatbed rule is reached only when the mode is not line art. Each assignment fires
        /// the format handler, which finds nothing left to change.
        /// </summary>
        private void FileTypeConfirm()
        {
            if( comboBox_scanMode.SelectedIndex == 2)
			{
				if( comboBox_fileFormat.SelectedIndex == 0)
				{
					comboBox_fileFormat.SelectedIndex = 1 ;
				}
			}
			else
			{
                if (comboBox_scanSource.SelectedIndex == 0)
				{
					if( comboBox_fileFormat.SelectedIndex == 3)
					{
						comboBox_fileFormat.SelectedIndex = 0;
					}
				}
                
			}
        }
        /* File Format ComboBox Event handler */
        private void comboBox_fileFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same rules as FileTypeConfirm, applied when the user picks a format; the assignment
            // re-enters this handler once and the second pass makes no change, since BMP and JPG
            // trip neither rule here.
            if (comboBox_scanMode.SelectedIndex == 2)
            {
                if (comboBox_fileFormat.SelectedIndex == 0)
                {
                    comboBox_fileFormat.SelectedIndex = 1;
                }

            }
            else
            {
                if (comboBox_scanSource.SelectedIndex == 0)
                {
                    if (comboBox_fileFormat.SelectedIndex == 3)
                    {
                        comboBox_fileFormat.SelectedIndex = 0;
                    }
                }

            }

        }


        /// <summary>
        /// Greys out the formats the rules exclude, JPG (0) under line art and multi-page TIFF (3)
        /// under flatbed, drawing them without background or focus rectangle; other items are drawn
        /// in black with g_myFont.
        /// </summary>
        private void comboBox_fileFormat_DrawItem(object sender, DrawItemEventArgs e)
        {
            if(comboBox_scanMode.SelectedIndex == 2 && e.Index == 0)
            {
                e.Graphics.DrawString(comboBox_fileFormat.Items[e.Index].ToString(),
                    g_myFont, Brushes.LightGray, e.Bounds);
                return;
            }
            else if(comboBox_scanSource.SelectedIndex == 0 && e.Index == 3)
            {
                e.Graphics.DrawString(comboBox_fileFormat.Items[e.Index].ToString(),
                    g_myFont, Brushes.LightGray, e.Bounds);
                return;
            }
            else if (comboBox_scanResolution.SelectedIndex == 3
                  && comboBox_scanSource.SelectedIndex != 0
                  && comboBox_scanMode.SelectedIndex == 0
                  && e.Index == 1)
            {
                // BMP (1) at 600 dpi in color from a feeder source is drawn the same way as the
                // default path below.
                e.DrawBackground();
                e.Graphics.DrawString(comboBox_fileFormat.Items[e.Index].ToString(),
                    g_myFont, Brushes.Black, e.Bounds);
                e.DrawFocusRectangle();
                return;
            }
            e.DrawBackground();
            e.Graphics.DrawString(comboBox_fileFormat.Items[e.Index].ToString(),
                g_myFont, Brushes.Black, e.Bounds);
            e.DrawFocusRectangle();
        }


        /// <summary>
        /// Disposes the designer component container when disposing, then lets the base form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScanSetting));
            this.groupBox_Property = new System.Windows.Forms.GroupBox();
            this.label_Resolution = new System.Windows.Forms.Label();
            this.comboBox_scanResolution = new System.Windows.Forms.ComboBox();
            this.comboBox_scanSize = new System.Windows.Forms.ComboBox();
            this.comboBox_scanMode = new System.Windows.Forms.ComboBox();
            this.comboBox_scanSource = new System.Windows.Forms.ComboBox();
            this.label_ScanSize = new System.Windows.Forms.Label();
            this.label_ScanMode = new System.Windows.Forms.Label();
            this.label_ScanSource = new System.Windows.Forms.Label();
            this.groupBox_SaveAs = new System.Windows.Forms.GroupBox();
            this.Btn_ScanSettingBrowser = new System.Windows.Forms.Button();
            this.textFilePath = new System.Windows.Forms.TextBox();
            this.label_SavePath = new System.Windows.Forms.Label();
            this.comboBox_fileFormat = new System.Windows.Forms.ComboBox();
            this.label_FileType = new System.Windows.Forms.Label();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.Btn_ScanSettingDefault = new System.Windows.Forms.Button();
            this.Btn_ScanSettingOK = new System.Windows.Forms.Button();
            this.Btn_ScanSettingCancel = new System.Windows.Forms.Button();
            this.groupBox_Detection = new System.Windows.Forms.GroupBox();
            this.checkBox_TextEnhance = new System.Windows.Forms.CheckBox();
            this.checkBox_Deskew = new System.Windows.Forms.CheckBox();
            this.checkBox_BlankRemoval = new System.Windows.Forms.CheckBox();
            this.checkBox_MultiFeed = new System.Windows.Forms.CheckBox();
            this.groupBox_Property.SuspendLayout();
            this.groupBox_SaveAs.SuspendLayout();
            this.groupBox_Detection.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Property
            // 
            this.groupBox_Property.Controls.Add(this.label_Resolution);
            this.groupBox_Property.Controls.Add(this.comboBox_scanResolution);
            this.groupBox_Property.Controls.Add(this.comboBox_scanSize);
            this.groupBox_Property.Controls.Add(this.comboBox_scanMode);
            this.groupBox_Property.Controls.Add(this.comboBox_scanSource);
            this.groupBox_Property.Controls.Add(this.label_ScanSize);
            this.groupBox_Property.Controls.Add(this.label_ScanMode);
            this.groupBox_Property.Controls.Add(this.label_ScanSource);
            this.groupBox_Property.Font = new System.Drawing.Font("Arimo", 9F);
            this.groupBox_Property.Location = new System.Drawing.Point(12, 12);
            this.groupBox_Property.Name = "groupBox_Property";
            this.groupBox_Property.Size = new System.Drawing.Size(900, 270);
            this.groupBox_Property.TabIndex = 0;
            this.groupBox_Property.TabStop = false;
            this.groupBox_Property.Text = "Properties";
            // 
            // label_Resolution
            // 
            this.label_Resolution.AutoSize = true;
            this.label_Resolution.Font = new System.Drawing.Font("Arimo", 9F);
            this.label_Resolution.Location = new System.Drawing.Point(40, 220);
            this.label_Resolution.Name = "label_Resolution";
            this.label_Resolution.Size = new System.Drawing.Size(126, 27);
            this.label_Resolution.TabIndex = 1;
            this.label_Resolution.Text = "Resolution";

            // 
            // comboBox_scanResolution
            // 
            this.comboBox_scanResolution.Font = new System.Drawing.Font("Arimo", 9F);
            this.comboBox_scanResolution.FormattingEnabled = true;
            this.comboBox_scanResolution.Location = new System.Drawing.Point(454, 212);
            this.comboBox_scanResolution.Name = "comboBox_scanResolution";
            this.comboBox_scanResolution.Size = new System.Drawing.Size(380, 35);
            this.comboBox_scanResolution.TabIndex = 2;
            this.comboBox_scanResolution.SelectedIndexChanged += new System.EventHandler(this.comboBox_scanResolution_SelectedIndexChanged);
            // 
            // comboBox_scanSize
            // 
            this.comboBox_scanSize.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.comboBox_scanSize.Font = new System.Drawing.Font("Arimo", 9F);
            this.comboBox_scanSize.FormattingEnabled = true;
            this.comboBox_scanSize.Location = new System.Drawing.Point(454, 151);
            this.comboBox_scanSize.Name = "comboBox_scanSize";
            this.comboBox_scanSize.Size = new System.Drawing.Size(380, 36);
            this.comboBox_scanSize.TabIndex = 2;
            this.comboBox_scanSize.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBox_scanSize_DrawItem);
            this.comboBox_scanSize.SelectedIndexChanged += new System.EventHandler(this.comboBox_scanSize_SelectedIndexChanged);
            // 
            // comboBox_scanMode
            // 
            this.comboBox_scanMode.Font = new System.Drawing.Font("Arimo", 9F);
            this.comboBox_scanMode.FormattingEnabled = true;
            this.comboBox_scanMode.Location = new System.Drawing.Point(454, 92);
            this.comboBox_scanMode.Name = "comboBox_scanMode";
            this.comboBox_scanMode.Size = new System.Drawing.Size(380, 35);
            this.comboBox_scanMode.TabIndex = 2;
            this.comboBox_scanMode.SelectedIndexChanged += new System.EventHandler(this.comboBox_scanMode_SelectedIndexChanged);
            // 
            // comboBox_scanSource
            // 
            this.comboBox_scanSource.Font = new System.Drawing.Font("Arimo", 9F);
            this.comboBox_scanSource.FormattingEnabled = true;
            this.comboBox_scanSource.Location = new System.Drawing.Point(454, 32);
            this.comboBox_scanSource.Name = "comboBox_scanSource";
            this.comboBox_scanSource.Size = new System.Drawing.Size(380, 35);
            this.comboBox_scanSource.TabIndex = 2;
            this.comboBox_scanSource.SelectedIndexChanged += new System.EventHandler(this.comboBox_scanSource_SelectedIndexChanged);
            // 
            // label_ScanSize
            // 
            this.label_ScanSize.AutoSize = true;
            this.label_ScanSize.Font = new System.Drawing.Font("Arimo", 9F);
            this.label_ScanSize.Location = new System.Drawing.Point(40, 160);
            this.label_ScanSize.Name = "label_ScanSize";
            this.label_ScanSize.Size = new System.Drawing.Size(120, 27);
            this.label_ScanSize.TabIndex = 1;
            this.label_ScanSize.Text = "Scan Size";
            // 
            // label_ScanMode
            // 
            this.label_ScanMode.AutoSize = true;
            this.label_ScanMode.Font = new System.Drawing.Font("Arimo", 9F);
            this.label_ScanMode.Location = new System.Drawing.Point(40, 100);
            this.label_ScanMode.Name = "label_ScanMode";
            this.label_ScanMode.Size = new System.Drawing.Size(133, 27);
            this.label_ScanMode.TabIndex = 1;
            this.label_ScanMode.Text = "Scan Mode";
            // 
            // label_ScanSource
            // 
            this.label_ScanSource.AutoSize = true;
            this.label_ScanSource.Font = new System.Drawing.Font("Arimo", 9F);
            this.label_ScanSource.Location = new System.Drawing.Point(40, 40);
            this.label_ScanSource.Name = "label_ScanSource";
            this.label_ScanSource.Size = new System.Drawing.Size(150, 27);
            this.label_ScanSource.TabIndex = 1;
            this.label_ScanSource.Text = "Scan Source";
            // 
            // groupBox_SaveAs
            // 
            this.groupBox_SaveAs.Controls.Add(this.Btn_ScanSettingBrowser);
            this.groupBox_SaveAs.Controls.Add(this.textFilePath);
            this.groupBox_SaveAs.Controls.Add(this.label_SavePath);
            this.groupBox_SaveAs.Controls.Add(this.comboBox_fileFormat);
            this.groupBox_SaveAs.Controls.Add(this.label_FileType);
            this.groupBox_SaveAs.Font = new System.Drawing.Font("Arimo", 9F);
            this.groupBox_SaveAs.Location = new System.Drawing.Point(12, 538);
            this.groupBox_SaveAs.Name = "groupBox_SaveAs";
            this.groupBox_SaveAs.Size = new System.Drawing.Size(900, 160);
            this.groupBox_SaveAs.TabIndex = 1;
            this.groupBox_SaveAs.TabStop = false;
            this.groupBox_SaveAs.Text = "Save as";
            // 
            // Btn_ScanSettingBrowser
            // 
            this.Btn_ScanSettingBrowser.Font = new System.Drawing.Font("Arimo", 9F);
            this.Btn_ScanSettingBrowser.Location = new System.Drawing.Point(724, 94);
            this.Btn_ScanSettingBrowser.Name = "Btn_ScanSettingBrowser";
            this.Btn_ScanSettingBrowser.Size = new System.Drawing.Size(160, 46);
            this.Btn_ScanSettingBrowser.TabIndex = 4;
            this.Btn_ScanSettingBrowser.Text = "Browse";
            this.Btn_ScanSettingBrowser.UseVisualStyleBackColor = true;
            this.Btn_ScanSettingBrowser.Click += new System.EventHandler(this.Btn_ScanSettingBrowser_Click);
            // 
            // textFilePath
            // 
            this.textFilePath.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.textFilePath.Font = new System.Drawing.Font("Arimo", 9F);
            this.textFilePath.Location = new System.Drawing.Point(338, 97);
            this.textFilePath.Name = "textFilePath";
            this.textFilePath.ReadOnly = true;
            this.textFilePath.Size = new System.Drawing.Size(380, 35);
            this.textFilePath.TabIndex = 3;
            // 
            // label_SavePath
            // 
            this.label_SavePath.AutoSize = true;
            this.label_SavePath.Font = new System.Drawing.Font("Arimo", 9F);
            this.label_SavePath.Location = new System.Drawing.Point(40, 100);
            this.label_SavePath.Name = "label_SavePath";
            this.label_SavePath.Size = new System.Drawing.Size(122, 27);
            this.label_SavePath.TabIndex = 1;
            this.label_SavePath.Text = "Save Path";
            // 
            // comboBox_fileFormat
            // 
            this.comboBox_fileFormat.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBox_fileFormat.Font = new System.Drawing.Font("Arimo", 9F);
            this.comboBox_fileFormat.FormattingEnabled = true;
            this.comboBox_fileFormat.Location = new System.Drawing.Point(338, 37);
            this.comboBox_fileFormat.Name = "comboBox_fileFormat";
            this.comboBox_fileFormat.Size = new System.Drawing.Size(320, 36);
            this.comboBox_fileFormat.TabIndex = 2;
            this.comboBox_fileFormat.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBox_fileFormat_DrawItem);
            this.comboBox_fileFormat.SelectedIndexChanged += new System.EventHandler(this.comboBox_fileFormat_SelectedIndexChanged);
            // 
            // label_FileType
            // 
            this.label_FileType.AutoSize = true;
            this.label_FileType.Font = new System.Drawing.Font("Arimo", 9F);
            this.label_FileType.Location = new System.Drawing.Point(40, 40);
            this.label_FileType.Name = "label_FileType";
            this.label_FileType.Size = new System.Drawing.Size(110, 27);
            this.label_FileType.TabIndex = 1;
            this.label_FileType.Text = "File Type";
            // 
            // Btn_ScanSettingDefault
            // 
            this.Btn_ScanSettingDefault.Font = new System.Drawing.Font("Arimo", 9F);
            this.Btn_ScanSettingDefault.Location = new System.Drawing.Point(12, 704);
            this.Btn_ScanSettingDefault.Name = "Btn_ScanSettingDefault";
            this.Btn_ScanSettingDefault.Size = new System.Drawing.Size(170, 58);
            this.Btn_ScanSettingDefault.TabIndex = 2;
            this.Btn_ScanSettingDefault.Text = "Default";
            this.Btn_ScanSettingDefault.UseVisualStyleBackColor = true;
            this.Btn_ScanSettingDefault.Click += new System.EventHandler(this.Btn_ScanSettingDefault_Click);
            // 
            // Btn_ScanSettingOK
            // 
            this.Btn_ScanSettingOK.Font = new System.Drawing.Font("Arimo", 9F);
            this.Btn_ScanSettingOK.Location = new System.Drawing.Point(566, 704);
            this.Btn_ScanSettingOK.Name = "Btn_ScanSettingOK";
            this.Btn_ScanSettingOK.Size = new System.Drawing.Size(170, 58);
            this.Btn_ScanSettingOK.TabIndex = 2;
            this.Btn_ScanSettingOK.Text = "OK";
            this.Btn_ScanSettingOK.UseVisualStyleBackColor = true;
            this.Btn_ScanSettingOK.Click += new System.EventHandler(this.Btn_ScanSettingOK_Click);
            // 
            // Btn_ScanSettingCancel
            // 
            this.Btn_ScanSettingCancel.Font = new System.Drawing.Font("Arimo", 9F);
            this.Btn_ScanSettingCancel.Location = new System.Drawing.Point(742, 704);
            this.Btn_ScanSettingCancel.Name = "Btn_ScanSettingCancel";
            this.Btn_ScanSettingCancel.Size = new System.Drawing.Size(170, 58);
            this.Btn_ScanSettingCancel.TabIndex = 2;
            this.Btn_ScanSettingCancel.Text = "Cancel";
            this.Btn_ScanSettingCancel.UseVisualStyleBackColor = true;
            this.Btn_ScanSettingCancel.Click += new System.EventHandler(this.Btn_ScanSettingCancel_Click);
            // 
            // groupBox_Detection
            // 
            this.groupBox_Detection.Controls.Add(this.checkBox_TextEnhance);
            this.groupBox_Detection.Controls.Add(this.checkBox_Deskew);
            this.groupBox_Detection.Controls.Add(this.checkBox_BlankRemoval);
            this.groupBox_Detection.Controls.Add(this.checkBox_MultiFeed);
            this.groupBox_Detection.Font = new System.Drawing.Font("Arimo", 9F);
            this.groupBox_Detection.Location = new System.Drawing.Point(12, 288);
            this.groupBox_Detection.Name = "groupBox_Detection";
            this.groupBox_Detection.Size = new System.Drawing.Size(900, 244);
            this.groupBox_Detection.TabIndex = 3;
            this.groupBox_Detection.TabStop = false;
            this.groupBox_Detection.Text = "Detection";
            // 
            // checkBox_TextEnhance
            // 
            this.checkBox_TextEnhance.AutoSize = true;
            this.checkBox_TextEnhance.Location = new System.Drawing.Point(45, 140);
            this.checkBox_TextEnhance.Name = "checkBox_TextEnhance";
            this.checkBox_TextEnhance.Size = new System.Drawing.Size(243, 31);
            this.checkBox_TextEnhance.TabIndex = 4;
            this.checkBox_TextEnhance.Text = "Text Enhancement";
            this.checkBox_TextEnhance.UseVisualStyleBackColor = true;
            // 
            // checkBox_Deskew
            // 
            this.checkBox_Deskew.AutoSize = true;
            this.checkBox_Deskew.Location = new System.Drawing.Point(45, 34);
            this.checkBox_Deskew.Name = "checkBox_Deskew";
            this.checkBox_Deskew.Size = new System.Drawing.Size(128, 31);
            this.checkBox_Deskew.TabIndex = 3;
            this.checkBox_Deskew.Text = "Deskew";
            this.checkBox_Deskew.UseVisualStyleBackColor = true;
            // 
            // checkBox_BlankRemoval
            // 
            this.checkBox_BlankRemoval.AutoSize = true;
            this.checkBox_BlankRemoval.Location = new System.Drawing.Point(45, 87);
            this.checkBox_BlankRemoval.Name = "checkBox_BlankRemoval";
            this.checkBox_BlankRemoval.Size = new System.Drawing.Size(268, 31);
            this.checkBox_BlankRemoval.TabIndex = 3;
            this.checkBox_BlankRemoval.Text = "Blank Page Removal";
            this.checkBox_BlankRemoval.UseVisualStyleBackColor = true;
            // 
            // checkBox_MultiFeed
            // 
            this.checkBox_MultiFeed.AutoSize = true;
            this.checkBox_MultiFeed.Location = new System.Drawing.Point(45, 193);
            this.checkBox_MultiFeed.Name = "checkBox_MultiFeed";
            this.checkBox_MultiFeed.Size = new System.Drawing.Size(375, 31);
            this.checkBox_MultiFeed.TabIndex = 3;
            this.checkBox_MultiFeed.Text = "Stop scanning after Multi-Feed";
            this.checkBox_MultiFeed.UseVisualStyleBackColor = true;
            // 
            // ScanSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(924, 795);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox_Detection);
            this.Controls.Add(this.Btn_ScanSettingCancel);
            this.Controls.Add(this.Btn_ScanSettingOK);
            this.Controls.Add(this.Btn_ScanSettingDefault);
            this.Controls.Add(this.groupBox_SaveAs);
            this.Controls.Add(this.groupBox_Property);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScanSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ScanSetting";
            this.groupBox_Property.ResumeLayout(false);
            this.groupBox_Property.PerformLayout();
            this.groupBox_SaveAs.ResumeLayout(false);
            this.groupBox_SaveAs.PerformLayout();
            this.groupBox_Detection.ResumeLayout(false);
            this.groupBox_Detection.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
