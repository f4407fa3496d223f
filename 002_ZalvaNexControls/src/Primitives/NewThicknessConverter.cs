/*
 * Adds a fixed Offset to each side of a bound Thickness. ConvertBack subtracts the same Offset
 * again, so a two-way binding round-trips.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ZalvaNex.Controls.Primitives
{
    public sealed class NewThicknessConverter : IValueConverter
    {
        public Thickness Offset { get; set; }

        public NewThicknessConverter()
        {
            // With a zero offset, values pass through unchanged until Offset is set.
            Offset = new Thickness(0);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var originalValue = (Thickness)value;
            // Each side is added on its own, so (1,2,3,4) with Offset (5,0,0,-1) gives (6,2,3,3).
            return new Thickness(originalValue.Left + Offset.Left, originalValue.Top + Offset.Top, originalValue.Right + Offset.Right, originalValue.Bottom + Offset.Bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var originalValue = (Thickness)value;
            return new Thickness(originalValue.Left - Offset.Left, originalValue.Top - Offset.Top, originalValue.Right - Offset.Right, originalValue.Bottom - Offset.Bottom);
        }
    }
}
