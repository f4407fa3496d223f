/*
 * Page that shows one hyperlink, whose target is read from the LotteryOnline resource when the
 * page is built.
 */
namespace ZalvaNex.CP.App {
    using ZalvaNex;
    using ZalvaNex.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class CaiPiaoOnlinePage : UserControl, IPage
    {
        public CaiPiaoOnlinePage()
        {
            this.InitializeComponent();
            this.HyperlinkButton_CaiPiaoOnline.NavigateUri = new Uri(Properties.Resources.LotteryOnline);
        }

        /// <summary>
        /// Nothing on this page depends on global info, so there is nothing to refresh.
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
        }
    }
}
