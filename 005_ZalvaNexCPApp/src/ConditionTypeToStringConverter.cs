/*
 * WPF value converter between ConditionType and two fixed display strings: Include shows as "定码"
 * and every other value shows as "杀码".
 */
using System;
using System.Windows.Data;

namespace ZalvaNex.CP.App
{
    public class ConditionTypeToStringConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed ConditionType; null or any other type throws here.
            ConditionType type = (ConditionType)value;
            if (type == ConditionType.Include)
            {
                return "定码";
            }
            else
            {
                return "杀码";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the exact text "定码" maps back to Include; any other string, null included,
            // yields Exclude.
            string str = (string)value;
            if (str == "定码")
            {
                return ConditionType.Include;
            }
            else
            {
                return ConditionType.Exclude;
            }
        }

        #endregion
    }
}
