/*
 * A lookless control whose only state is Title. Its look comes from the theme style keyed to
 * GroupTitle, which the static constructor registers.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// 分组标题
    /// </summary>
    public class GroupTitle : Control
    {
        static GroupTitle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupTitle), new FrameworkPropertyMetadata(typeof(GroupTitle)));
        }

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(GroupTitle), new PropertyMetadata(""));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
