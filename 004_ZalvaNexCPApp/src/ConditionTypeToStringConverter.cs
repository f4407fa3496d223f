/*
 * Converts between the ConditionType enum and its two display labels for data binding. Convert
 * maps Ding to "定码" and every other value to "杀码", and ConvertBack maps exactly "定码" back to Ding
 * and any other string, including null, to Sha.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ZalvaNex.CP.App
{
    /*
     * 方案过滤器转换器
     * */


    /// <summary>
    /// 针对条件类型ConditionType与字符串之间转换的转换器
    /// </summary>
    public class ConditionTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires value to be a boxed ConditionType; a null or any other type throws
            // here.
            ConditionType type = (ConditionType)value;
            if(type == ConditionType.Ding)
            {
                return "定码";
            }
            return "杀码";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string type = (string)value;
            if (type == "定码")
            {
                return ConditionType.Ding;
            }
            return ConditionType.Sha;
        }
    }
}
