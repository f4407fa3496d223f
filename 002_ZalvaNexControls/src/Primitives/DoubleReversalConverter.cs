/*
 * Subtracts a bound double from MaxValue in both directions. Applying it twice gives back the
 * original value, so a two-way binding round-trips.
 */
using System;
using System.Windows.Data;

namespace ZalvaNex.Controls.Primitives
{
    public class DoubleReversalConverter : IValueConverter
    {
        public double MaxValue { get; set; }

        public DoubleReversalConverter()
        {
            // The default of 1 suits values from 0 to 1, where 0.25 becomes 0.75.
            MaxValue = 1;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed double, and any other type throws.
            var originalValue = (double)value;
            return MaxValue - originalValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var originalValue = (double)value;
            return MaxValue - originalValue;
        }
    }
}
