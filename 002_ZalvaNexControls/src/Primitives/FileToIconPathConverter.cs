/*
 * Picks a bundled icon image path for a file name or path from its extension, matching without
 * regard to case. Missing or unrecognised extensions fall back to a generic icon. Only Convert
 * does any work, and ConvertBack returns its input unchanged.
 */
using System;
using System.Windows.Data;

namespace ZalvaNex.Controls.Primitives
{
    public class FileToIconPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var pattern = "";
            if (value != null)
            {
                var path = value.ToString();
                // The text from the last dot onward, dot included, is the extension. "Report.DOCX"
                // gives ".DOCX", which is lowered to ".docx" and selects doc.png. A null value, or
                // a value with no dot, leaves the pattern empty and reaches the default case.
                var index = path.LastIndexOf('.');
                if (index != -1)
                {
                    pattern = path.Substring(index);
                }
            }

            var baseUrl = "/ZalvaNex.Controls;Component/Themes/Images/";
            switch (pattern.ToLower())
            {
                case ".jpg": case ".png": case ".gif": case ".bmp":
                    return baseUrl + "image.png";
                case ".doc": case ".docx":
                    return baseUrl + "doc.png";
                case ".xls": case ".xlsx":
                    return baseUrl + "xls.png";
                case ".ppt": case ".pptx":
                    return baseUrl + "ppt.png";
                case ".txt":
                    return baseUrl + "txt.png";
                case ".pdf":
                    return baseUrl + "pdf.png";
                case ".rar": case ".zip":
                    return baseUrl + "zip.png";
                default:
                    return baseUrl + "unkown.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
