/*
 * WPF dialog that runs recognition on a set of files. After construction the caller must pass the
 * file list to InitSetting, which also checks that fr9.dll loads and fills the language box, and
 * closes the window if the library fails. BtnOCR_Click asks the library which output formats it
 * supports and builds a save-dialog filter from them. It then runs ProcOCR with the chosen
 * language and path and may open the result. The window declares its own copies of the library's
 * entry points and format flags rather than using the OCR class.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace PanelScanApp
{
    /// <summary>
    /// Interaction logic for ocrwnd.xaml
    /// </summary>
    public partial class OCRWnd : System.Windows.Window
    {
        const UInt16 OCR_DOC = 0x0001;
        const UInt16 OCR_RTF = 0x0002;
        const UInt16 OCR_XLS = 0x0004;
        const UInt16 OCR_TXT = 0x0008;
        const UInt16 OCR_HTM = 0x0010;
        const UInt16 OCR_PDF = 0x0020;

        /// <summary>
        /// Set by InitSetting and passed unchanged to ProcOCR; it is null until then.
        /// </summary>
        StringBuilder m_SelectedFiles;
        Localization local;

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void GetName(StringBuilder szName);

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int LangList(StringBuilder szLang);

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void OutFilter(ref UInt16 wFilter);

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ProcOCR(StringBuilder szLang, StringBuilder szFileList, StringBuilder szOCRFile);
        
        public OCRWnd()
        {
            InitializeComponent();
            UpdateLocalizeUI();
        }

        private void UpdateLocalizeUI()
        {
            // Creating the Localization sets the thread's culture from languages.ini before any of
            // the strings below are looked up.
            local = new Localization();
            Title = local.GetString("strOCR");
            lblLanguage.Content = local.GetString("strLanguage");
            IsOpenAfterOCR.Content = local.GetString("strOpenAfterOCR");
            BtnOCR.Content = local.GetString("strOK");
            BtnCancel.Content = local.GetString("strCancel");
        }


        public void InitSetting(StringBuilder szSelectedFiles)
        {
            try
            {
                m_SelectedFiles = szSelectedFiles;
                StringBuilder sb = new StringBuilder(100);
                // Called only to check that the library loads; a load failure throws into the
                // catch blocks, which close the window.
                OCRWnd.GetName(sb);

                // A null buffer returns the size to allocate; zero skips filling the list.
                int size = OCRWnd.LangList(null);

                if (size != 0)
                {
                    sb = new StringBuilder(size);
                    OCRWnd.LangList(sb);

                    // Empty entries, such as one left by a trailing '|', are skipped.
                    string[] langList = sb.ToString().Split('|');

                    foreach (string lang in langList)
                    {                        
                        if (lang != String.Empty)
                            lang_ComboBox.Items.Add(lang);
                    }
                }

                lang_ComboBox.SelectedIndex = 0;
            }
            catch (System.BadImageFormatException err)
            {
                System.Windows.MessageBox.Show(local.GetString("strOCRNotInstalled"));
                this.Close();
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(local.GetString("strOCRNotInstalled"));
                this.Close();
            }
        }

        private void BtnOCR_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UInt16 wFilter = 0;
                OCRWnd.OutFilter(ref wFilter);

                StringBuilder sb = new StringBuilder("");

                // Each supported format adds a "label|pattern" pair for the save dialog, with '|'
                // between pairs; if the mask is 0 the filter stays empty.
                if ((wFilter & OCR_DOC) > 0)
                {
                    if (sb.Length != 0) sb.Append("|");
                    sb.Append("Doc file (*.doc)|*.doc");
                }

                if ((wFilter & OCR_RTF) > 0)
                {
                    if (sb.Length != 0) sb.Append("|");
                    sb.Append("Rtf file (*.rtf)|*.rtf");
                }

                if ((wFilter & OCR_XLS) > 0)
                {
                    if (sb.Length != 0) sb.Append("|");
                    sb.Append("Xls file (*.xls)|*.xls");
                }

                if ((wFilter & OCR_TXT) > 0)
                {
                    if (sb.Length != 0) sb.Append("|");
                    sb.Append("Text file (*.txt)|*.txt");
                }

                if ((wFilter & OCR_HTM) > 0)
                {
                    if (sb.Length != 0) sb.Append("|");
                    sb.Append("Html file (*.htm)|*.htm");
                }

                if ((wFilter & OCR_PDF) > 0)
                {
                    if (sb.Length != 0) sb.Append("|");
                    sb.Append("PDF file (*.pdf)|*.pdf");
                }

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = sb.ToString();
                // The dialog opens in the user's Documents folder with a suggested name of
                // Untitled.
                dlg.FileName = "Untitled";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as a cancel.
                if (dlg.ShowDialog() == true)
                {
                    StringBuilder sbOCRPath = new StringBuilder("");
                    sbOCRPath.Append(dlg.FileName);

                    // The language passed to the library is the visible text of the combo box, one
                    // of the names LangList returned.
                    StringBuilder sbLang = new StringBuilder(lang_ComboBox.Text);

                    if (OCRWnd.ProcOCR(sbLang, m_SelectedFiles, sbOCRPath))
                    {
                        // Close does not end this method, so the open-after-OCR check below still
                        // runs; it also runs after a failure, and File.Exists alone decides
                        // whether anything is opened.
                        this.Close();
                    }
                    else
                        System.Windows.MessageBox.Show(local.GetString("strErrorOccured") + ": " + sbOCRPath);

                    if (IsOpenAfterOCR.IsChecked == true)
                    {
                        // Process.Start with a file path opens the file with the program
                        // associated with its extension.
                        if (File.Exists(sbOCRPath.ToString()))
                            Process.Start(sbOCRPath.ToString());
                    }
                }
                else
                {
                    // Cancelling the save dialog ends the whole dialog after a message, not just
                    // the save step.
                    System.Windows.MessageBox.Show(local.GetString("strOCRCancel"));
                    this.Close();
                }
            }
            catch (System.Exception err)
            {
                // The window stays open; InitSetting has already reported a missing engine.
                System.Windows.MessageBox.Show(local.GetString("strErrorOccured") + ": " + err.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }


}
