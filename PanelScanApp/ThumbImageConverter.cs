using System;
using System.Windows.Data;
using System.Globalization;

namespace PanelScanApp
{
    /// <summary>
    /// The thumbnail list's items are file paths. Each is shown through PreviewUI.LoadImage, so
    /// the list does not hold the file open and Delete and Edit can remove it.
    /// </summary>
    public class ThumbImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return WpfPanel3.PreviewUI.LoadImage(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
