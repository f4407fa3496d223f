/*
 * Turns a Thickness into one of its sides plus a settable Offset for binding, and turns a number
 * back into a uniform Thickness.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ZalvaNex.Controls.Primitives
{
    public sealed class ThicknessConverter : IValueConverter
    {
        //Offset for use when trying to compenstate for borders
        public double Offset { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness thickness = (Thickness)value;
            // With no parameter the top side is used, so Thickness(1,5,1,1) with Offset 2 yields
            // 7.
            if (parameter == null) return thickness.Top + this.Offset;

            // Side names match case-insensitively; any other name yields null.
            switch (parameter.ToString().ToLower())
            {
                case "left":
                    return thickness.Left + this.Offset;
                case "top":
                    return thickness.Top + this.Offset;
                case "right":
                    return thickness.Right + this.Offset;
                case "bottom":
                    return thickness.Bottom + this.Offset;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Offset is not subtracted on the way back.
            return new Thickness((double)value);
        }

        #endregion
    }
}
