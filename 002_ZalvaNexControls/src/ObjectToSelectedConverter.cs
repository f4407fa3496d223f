using System;
using System.Globalization;
using System.Windows.Data;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// True when the value equals the parameter; checking it selects the parameter.
    /// </summary>
    public class ObjectToSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, true) ? parameter : Binding.DoNothing;
        }
    }
}
