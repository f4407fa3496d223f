/*
 * Turns a bound integer into a Thickness with Offset times the value on the Left edge when
 * Orientation is Horizontal, or on the Top edge when it is Vertical. All other sides stay zero.
 * ConvertBack divides that same edge by Offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZalvaNex.Controls.Primitives
{
    public class ThicknessOffsetConverter : IValueConverter
    {
        public double Offset { get; set; }

        public Orientation Orientation { get; set; }

        public ThicknessOffsetConverter()
        {
            Offset = 0;
            Orientation = Orientation.Horizontal;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int exactly. With Offset 16, a value of 3 gives Left 48 in
            // the horizontal case.
            var originalValue = (int)value;
            if (Orientation == Orientation.Horizontal)
            {
                return new Thickness(originalValue * Offset, 0, 0, 0);
            }
            else
            {
                return new Thickness(0, originalValue * Offset, 0, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var thickness = (Thickness)value;
            if (Orientation == Orientation.Horizontal)
            {
                // The result is a double, so Left 48 with Offset 16 returns 3.0 rather than an
                // int.
                return thickness.Left / Offset;
            }
            else
            {
                return thickness.Top / Offset;
            }
        }
    }
}
