/*
 * Wraps the fr9.dll recognition library. InitSettings first checks that the library loads, then
 * fills a WPF or Windows Forms combo box with the languages it reports. OCR_Execute hands it a
 * language, a file list and an output path. Failures are shown in message boxes and end in a false
 * result or a plain return, not an exception, using strings from a Localization created with the
 * object.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Printing;

namespace PanelScanApp
{
    class OCR
    {
        /// <summary>
        /// Bit flags tested against the mask the library fills in through OutFilter; each set bit
        /// stands for one output format.
        /// </summary>
        const UInt16 OCR_DOC = 0x0001;
        const UInt16 OCR_RTF = 0x0002;
        const UInt16 OCR_XLS = 0x0004;
        const UInt16 OCR_TXT = 0x0008;
        const UInt16 OCR_HTM = 0x0010;
        const UInt16 OCR_PDF = 0x0020;

        private Localization local;

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void GetName(StringBuilder szName);

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int LangList(StringBuilder szLang);

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void OutFilter(ref UInt16 wFilter);

        [DllImport("fr9.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ProcOCR(StringBuilder szLang, StringBuilder szFileList, StringBuilder szOCRFile);

        public OCR()
        {
            local = new Localization();
        }

        public bool InitSettings(ref System.Windows.Controls.ComboBox lang_ComboBox)
        {
            // A ref parameter cannot be captured by an anonymous method, so the box is copied to a
            // local that the select-first delegate closes over.
            System.Windows.Controls.ComboBox comboBox = lang_ComboBox;
            return InitSettings(lang_ComboBox.Items, delegate { comboBox.SelectedIndex = 0; });
        }

        public bool InitSettings(ref System.Windows.Forms.ComboBox lang_ComboBox)
        {
            System.Windows.Forms.ComboBox comboBox = lang_ComboBox;
            return InitSettings(lang_ComboBox.Items, delegate { comboBox.SelectedIndex = 0; });
        }

        /// <summary>
        /// Fills a WPF or Windows Forms combo box's items with the recognition languages and
        /// selects the first.
        /// </summary>
        private bool InitSettings(System.Collections.IList langItems, Action selectFirst)
        {          
            try
            {
                StringBuilder sb = new StringBuilder(100);
                // Called only as a probe: if fr9.dll cannot be found or loaded, the call throws
                // and the method reports the engine as not installed.
                OCR.GetName(sb);

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(local.GetString("strOCRNotInstalled"));
                return false;
            }

            try
            {
                // With a null buffer the return value is taken as the buffer size needed; zero
                // leaves the box empty, though select-first still runs.
                int size = OCR.LangList(null);
                
                if (size != 0)
                {
                    StringBuilder sb = new StringBuilder(size);
                    OCR.LangList(sb);

                    // The list is '|'-separated; for example "English|German|" splits into
                    // English, German and an empty entry, which is skipped.
                    string[] langList = sb.ToString().Split('|');

                    foreach (string lang in langList)
                    {
                        if (lang != String.Empty)
                            langItems.Add(lang);
                    }
                }
                selectFirst();
                return true;
            }
            catch (System.BadImageFormatException err)
            {
                // Raised when the library's bitness does not match the process; the exception text
                // is appended to the not-installed message.
                System.Windows.Forms.MessageBox.Show(local.GetString("strOCRNotInstalled") + err.Message);
                return false;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
        }

        public void OCR_Execute(StringBuilder szSelectedFiles, StringBuilder strfileFullPath, StringBuilder strLang)
        {
            try
            {
                UInt16 wFilter = 0;
                // With bits 0x0001 and 0x0020 set, for instance, the checks below build "Doc file
                // (*.doc)|*.doc|PDF file (*.pdf)|*.pdf", with a '|' added only between pairs.
                OCR.OutFilter(ref wFilter);

                StringBuilder sb = new StringBuilder("");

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

                StringBuilder strOCRPath = strfileFullPath;
                StringBuilder strLanguage = strLang;

                // ProcOCR takes the language first, then the file list, then the output path; only
                // a false result is reported, and success shows nothing.
                if (OCR.ProcOCR(strLanguage, szSelectedFiles, strOCRPath))
                {
                    
                }
                else
                    System.Windows.Forms.MessageBox.Show(local.GetString("strErrorOccured") + ": " + strOCRPath);
            }
            catch (System.Exception err)
            {
                // Any exception, a library that fails to load among them, is shown as the
                // not-installed message followed by the exception text.
                System.Windows.Forms.MessageBox.Show(local.GetString("strOCRNotInstalled") + err.Message);
            }
        }
    }
}
