/*
 * Binding converter that returns the logical negation of a bool value; converting back throws, so
 * it works one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace WpfPanel3
{
    public class ReverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing fails if value is not a boxed bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
