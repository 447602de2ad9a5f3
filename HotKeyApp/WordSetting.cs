namespace HotKeyApp
{
    /// <summary>
    /// The Word scan's settings: the PDF settings dialog editing the [WordSettings] section,
    /// which Form1 reads for Word scans. Word scans always run OCR, so the OCR box is kept on,
    /// also after Default, and not shown; the language list stays enabled.
    /// </summary>
    public class WordSetting : PDFSetting
    {
        public WordSetting() : base("WordSettings")
        {
            Text = rm.GetString("strWordSetting");
            checkBox_ocrPDF.Visible = false;
            checkBox_ocrPDF.Checked = true;
            Btn_PDFSettingDefault.Click += delegate { checkBox_ocrPDF.Checked = true; };
        }
    }
}
