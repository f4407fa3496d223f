using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Item container of RGBMenu and RGBContextMenu; its own items get SplitMenuItem containers too.
    /// </summary>
    public class SplitMenuItem : MenuItem
    {
        /// <summary>
        /// 图标；字符串为图片地址
        /// </summary>
        public new object Icon
        {
            get { return base.Icon; }
            set { base.Icon = value is string ? new Image { Source = new BitmapImage(new Uri((string)value, UriKind.RelativeOrAbsolute)), Width = 16, Height = 16 } : value; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SplitMenuItem();
        }
    }
}
