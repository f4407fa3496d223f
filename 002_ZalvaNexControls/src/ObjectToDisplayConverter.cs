using System;
using System.Globalization;
using System.Windows.Data;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Shows an object as its text; null shows as empty.
    /// </summary>
    public class ObjectToDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
