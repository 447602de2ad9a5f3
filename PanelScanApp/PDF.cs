/*
 * Builds a PDF from the selected files by calling MakePDF in MstPDF.dll, passing a progress
 * callback that prints to the console; a false result or an exception becomes a message box
 * instead of being raised.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Printing;

namespace PanelScanApp
{
    class PDF
    {
        /// <summary>
        /// Signature the library calls back with a status value and a total.
        /// </summary>
        public delegate void PFCALLBACK(Int32 nStatus, Int32 nTotal);
        private Localization local;

        [DllImport("MstPDF.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool MakePDF(StringBuilder szSelectedFiles, StringBuilder szPDFPath, PDF.PFCALLBACK pCallBack);
        
        public PDF()
        {
            local = new Localization();
        }

        public void InitSettings()
        {

        }

        /// <summary>
        /// nStatus is treated as zero-based, so a call with 0 and 3 prints "PDF Progress = 1/3".
        /// </summary>
        void PDFProgress(Int32 nStatus, Int32 nTotal)
        {
            Console.WriteLine("PDF Progress = " + (nStatus + 1) + "/" + nTotal);
        }

        public void PDF_Execute(StringBuilder szSelectedFiles, StringBuilder szPDFPath)
        {
            try
            {
                // The delegate is kept reachable only for the length of this call. Failures show
                // a message instead of propagating; callers look for the file.
                bool bSuccess = PDF.MakePDF(szSelectedFiles, szPDFPath, new PFCALLBACK(PDFProgress));
                if (!bSuccess)
                    System.Windows.Forms.MessageBox.Show(local.GetString("strErrorOccured") + ": " + szPDFPath);
            }
            catch (System.Exception err)
            {
                System.Windows.Forms.MessageBox.Show(local.GetString("strErrorOccured") + ": " + err.Message);
            }

        }
    }
}
