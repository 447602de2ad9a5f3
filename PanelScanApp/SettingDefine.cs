namespace PanelScanApp
{
    public class SettingDefine
    {
        /// <summary>
        /// Preview modes, as the scan window hands them to PreviewUI: 0 line art, 1 gray, 2 the
        /// colour image; 9 is the other mode the preview shows in gray.
        /// </summary>
        public enum nScanMode
        {
            Binary = 0,
            Grey = 1,
            Image = 2,
            BW = 3,
            Color = 9
        }
    }
}
