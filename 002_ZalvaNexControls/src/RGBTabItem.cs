/*
 * A TabItem whose Child property reads and writes Content under another name.
 */
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    public class RGBTabItem : TabItem
    {
        /// <summary>
        /// 选项卡内容页
        /// </summary>
        public object Child
        {
            get { return Content; }
            set { Content = value; }
        }
    }
}
