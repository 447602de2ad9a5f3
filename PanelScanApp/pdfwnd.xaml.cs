/*
 * WPF dialog that saves scanned files as a PDF, either plain through the PDF class or searchable
 * through the OCR class, and remembers the output folder. Init reads mtwm.ini beside the
 * executable to find a section name and a title. It then switches to a per-user mtwm.ini under the
 * local application data folder, where PDFDefaultPath is read and later written by the browse and
 * default buttons. The caller must pass the file list to InitialSetting before OK is pressed, and
 * bBusy keeps a second OK from starting another run.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace PanelScanApp
{
    /// <summary>
    /// Interaction logic for pdfwnd.xaml
    /// </summary>
    public partial class PDFWnd : System.Windows.Window
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
        string section,
        string key,
        string def,
        StringBuilder retVal,
        int size,
        string filePath);

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(
         string section,
         string key,
         string val,
         string filePath);

        string m_strLocalAppData = string.Empty;
        string m_strLocalAppDataScannerDir = string.Empty;

        string m_strMtwmIni = string.Empty;
        string m_strMtwmIni_SettingSectionName = string.Empty;
        string m_strMtwmIni_DSSectionName = string.Empty;

        string m_strScanUILanguage = string.Empty;
        string m_strScanUITitle = string.Empty;

        string m_strPDFDefaultPath = string.Empty;
        string m_strLang = string.Empty;
        /// <summary>
        /// File list supplied by InitialSetting and handed as-is to the PDF or OCR call.
        /// </summary>
        StringBuilder m_strSelectedFiles;

        Localization local;

        /// <summary>
        /// True while BtnOK_Click is working; together with the disabled OK button it stops a
        /// second run.
        /// </summary>
        internal bool bBusy = false;
        
        public PDFWnd()
        {
            InitializeComponent();
            Init();
            bBusy = false;
            UpdateLocalizeUI();

        }

        private void UpdateLocalizeUI()
        {
            local = new Localization();
            Title = local.GetString("strPDFSetting");
            group_SaveAs.Header = local.GetString("strSaveAs");
            lblFileName.Content = local.GetString("strFileName");
            lblSavePath.Content = local.GetString("strSavePath");
            group_Recognition.Header = local.GetString("strRecognitionOptions");
            Check_IsOpenAfterScan.Content = local.GetString("strOpenDone");
            Check_Searchable.Content = local.GetString("strSearchablePDF");
            txtLanguage.Text = local.GetString("strLanguage");
            BtnDefault.Content = local.GetString("strDefault");
            BtnOK.Content = local.GetString("strOK");
            BtnCancel.Content = local.GetString("strCancel");
        }

        void Init()
        {
            int ret = 0;

            // One 255-character buffer is reused for each read; every call overwrites its
            // contents, and a longer value is cut to fit.
            StringBuilder sb = new StringBuilder(255);

            m_strLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            string strAppPath = AppDomain.CurrentDomain.BaseDirectory;
            m_strMtwmIni = strAppPath + "mtwm.ini";

            // The first two reads come from mtwm.ini in the application folder: DSSectionName
            // names the section, and UITitle within that section names the per-user folder.
            ret = GetPrivateProfileString("CaseInfo", "DSSectionName", "", sb, 255, m_strMtwmIni);
            m_strMtwmIni_DSSectionName = sb.ToString();

            ret = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "UITitle", "", sb, 255, m_strMtwmIni);
            m_strScanUITitle = sb.ToString();

            // From here m_strMtwmIni points at the per-user copy; if UITitle reads Scanner, it
            // becomes the local application data folder plus \Scanner\mtwm.ini, and all later
            // reads and writes use it.
            m_strLocalAppDataScannerDir = m_strLocalAppData + "\\" + m_strScanUITitle;
            m_strMtwmIni = m_strLocalAppDataScannerDir + "\\mtwm.ini";

            ret = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "PDFDefaultPath", "", sb, 255, m_strMtwmIni);
            m_strPDFDefaultPath = sb.ToString();

            // A missing or empty PDFDefaultPath falls back to the Documents folder and is written
            // back so the next run finds it.
            if (m_strPDFDefaultPath == string.Empty)
            {
                m_strPDFDefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                
                long retl = WritePrivateProfileString(m_strMtwmIni_DSSectionName, "PDFDefaultPath", m_strPDFDefaultPath.ToString(), m_strMtwmIni);
            }
        }

        public void InitialSetting(StringBuilder strSelectedFiles)
        {
            m_strSelectedFiles = strSelectedFiles;

            Text_FilePath.Text = m_strPDFDefaultPath;
            // These defaults match BtnDefault_Click, except that the stored folder is not reset
            // here.
            Text_FileName.Text = "Untitled.pdf";
            Check_IsOpenAfterScan.IsChecked = true;
            Check_Searchable.IsChecked = false;
            Combo_Lang.IsEnabled = false;
        }

        private void BtnBrowser_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = m_strPDFDefaultPath;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Text_FilePath.Text = dlg.SelectedPath;
                m_strPDFDefaultPath = dlg.SelectedPath;
                // The chosen folder is saved to the per-user ini at once, before OK is pressed.
                long ret = WritePrivateProfileString(m_strMtwmIni_DSSectionName, "PDFDefaultPath", m_strPDFDefaultPath.ToString(), m_strMtwmIni);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Built from the two boxes with a backslash between them, so C:\Scans and Untitled.pdf
            // give C:\Scans\Untitled.pdf.
            StringBuilder strFilePath = new StringBuilder(Text_FilePath.Text + "\\" + Text_FileName.Text);
            string strLang = string.Empty;

            if (bBusy)
                return;

            bBusy = true;
            BtnOK.IsEnabled = false;

            try
            {
                if (Check_Searchable.IsChecked == true)
                {
                    strLang = Combo_Lang.Text;

                    // An empty language selection falls back to English.
                    if (strLang == string.Empty)
                        strLang = "English";

                    OCR ocr = new OCR();

                    // OCR_Execute and PDF_Execute catch and show their own exceptions, so failures
                    // inside those calls do not reach the catch below.
                    ocr.OCR_Execute(m_strSelectedFiles, strFilePath, new StringBuilder(strLang));
                }
                else
                {
                    PDF pdf = new PDF();
                    pdf.InitSettings();

                    pdf.PDF_Execute(m_strSelectedFiles, strFilePath);
                }

                // The result opens only if the file now exists, so a failed run simply skips this
                // step.
                if (Check_IsOpenAfterScan.IsChecked == true)
                {
                    if (File.Exists(strFilePath.ToString()))
                        Process.Start(strFilePath.ToString());
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(string.Format("OCR/PDF Software Not Found!. Err:{0}", err.Message));
            }

            // The window closes after every attempt, successful or not; the busy flag and button
            // are reset first.
            bBusy = false;
            BtnOK.IsEnabled = true;

            this.Close();
        }

        private void BtnDefault_Click(object sender, RoutedEventArgs e)
        {
            // Resets the stored folder to Documents and writes it to the per-user ini, then
            // restores the same control defaults as InitialSetting.
            m_strPDFDefaultPath =  Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            long ret = WritePrivateProfileString(m_strMtwmIni_DSSectionName, "PDFDefaultPath", m_strPDFDefaultPath.ToString(), m_strMtwmIni);

            Text_FilePath.Text = m_strPDFDefaultPath;
            Text_FileName.Text = "Untitled.pdf";
            Check_IsOpenAfterScan.IsChecked = true;
            Check_Searchable.IsChecked = false;
            Combo_Lang.IsEnabled = false;
        }


        private void Check_Searchable_Checked(object sender, RoutedEventArgs e)
        {
            Combo_Lang.IsEnabled = true;

            Console.WriteLine("Check_Searchable_Checked {0}", Check_Searchable.IsChecked);

            // A new OCR object probes the library and adds its languages to Combo_Lang.
            OCR ocr = new OCR();            
            if (ocr.InitSettings(ref Combo_Lang))
            {
                // On success the displayed language is set to English after InitSettings has
                // selected the first entry.
                Combo_Lang.Text = "English";
            }
            else
            {
                // Unchecking from inside this handler raises Check_Searchable_Unchecked.
                Check_Searchable.IsChecked = false;
                Combo_Lang.IsEnabled = false;
            }
        }

        private void Check_Searchable_Unchecked(object sender, RoutedEventArgs e)
        {
            Combo_Lang.IsEnabled = false;
            Console.WriteLine("Check_Searchable_Unchecked {0}", Check_Searchable.IsChecked);
        }
    }
}
