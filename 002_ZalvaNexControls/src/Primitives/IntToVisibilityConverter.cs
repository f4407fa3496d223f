/*
 * Shows an element when a bound number is positive and collapses it otherwise. IsReversal swaps
 * the two outcomes. ConvertBack maps a Visibility back to 1 or 0 under the same swap.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ZalvaNex.Controls.Primitives
{
    public class IntToVisibilityConverter : IValueConverter
    {
        public bool IsReversal { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToSingle accepts numeric types and numeric strings, and null yields 0. Zero
            // and negatives count as empty, so -2 gives Collapsed unless IsReversal is set.
            var count = System.Convert.ToSingle(value);
            if (!IsReversal)
            {
                if (count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                if (count > 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visibility = (Visibility)value;
            if (!IsReversal)
            {
                // Only 1 or 0 can come back, as a boxed int, and Hidden is treated like Collapsed.
                return visibility == Visibility.Visible ? 1 : 0;
            }
            else
            {
                return visibility == Visibility.Visible ? 0 : 1;
            }
        }
    }
}
