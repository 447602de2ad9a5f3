using System.Windows;

namespace PanelScanApp
{
    /// <summary>
    /// Starts the program with MainWindow, the thumbnail list.
    /// </summary>
    public partial class App : Application
    {
    }
}
