using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Button that opens NavigateUri in the browser after its Click handlers ran.
    /// </summary>
    public class HyperlinkButton : Button
    {
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), new PropertyMetadata(null));

        /// <summary>
        /// 点击时打开的地址
        /// </summary>
        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
                AppServices.OpenUri(NavigateUri);
        }
    }
}
