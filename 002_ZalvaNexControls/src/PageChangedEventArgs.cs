/*
 * Event data for PageController.PageChanged, holding the page moved to; it is 0 when there are no
 * pages.
 */
using System;

namespace ZalvaNex.Controls
{
    public class PageChangedEventArgs : EventArgs
    {
        public PageChangedEventArgs(int newPage)
        {
            NewPage = newPage;
        }

        /// <summary>
        /// 新的当前页
        /// </summary>
        public int NewPage { get; private set; }
    }
}
