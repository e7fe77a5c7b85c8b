using System;
using System.Globalization;
using System.Windows.Data;

namespace PhoenixConnection
{
    /// <summary>
    /// Shows a flag's opposite, so that a pair of menu items (scientific or fixed format) can
    /// share one view model flag.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
