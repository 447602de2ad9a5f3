namespace HotKeyApp
{
    /// <summary>
    /// The Word scan's settings: the PDF settings dialog editing the [WordSettings] section,
    /// which Form1 reads for Word scans.
    /// </summary>
    public class WordSetting : PDFSetting
    {
        public WordSetting() : base("WordSettings")
        {
            Text = "Word";
        }
    }
}
