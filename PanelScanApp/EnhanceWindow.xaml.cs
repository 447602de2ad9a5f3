/*
 * A dialog whose contrast slider pushes each new value into the edit window found through
 * EditWindow.EditWnd, so the change shows live.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PanelScanApp
{
    /// <summary>
    /// Interaction logic for EnhanceWindow.xaml
    /// </summary>
    public partial class EnhanceWindow : Window
    {
        EditWindow editWnd;

        public EnhanceWindow()
        {
            InitializeComponent();
            editWnd = EditWindow.EditWnd;
        }

        private void contrast_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // SetContrast only updates the handler, so the repaint that follows is needed.
            editWnd.SetContrast((int)e.NewValue);
            editWnd.PaintImage();
        }

    }
}
