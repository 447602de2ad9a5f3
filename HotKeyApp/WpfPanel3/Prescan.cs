/*
 * Holds static slots for the scan, preview and scanning dialogs. PreviewUI reads scanUI and clears
 * previewUI when it closes.
 */
using System.Windows;

namespace WpfPanel3
{
    public class Prescan
    {
        // Dialogs
        static internal ScanUI scanUI = null;
        static internal PreviewUI previewUI = null;
        static internal ScanningDlg scanningDlg = null;

        public Prescan()
        {
        }
    }
}
