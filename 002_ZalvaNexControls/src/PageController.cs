/*
 * A lookless pager built on two dependency properties. CurrentPage is coerced against PageCount,
 * and each PageCount change re-applies CurrentPage. The Command moves CurrentPage by name through
 * a lazily built ActionCommand. PageChanged fires from the CurrentPage change callback, so a step
 * that coerces back to the same page raises nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Pager: CurrentPage stays between 1 and PageCount (0 when there are no pages), and every
    /// change of it raises PageChanged.
    /// </summary>
    public class PageController : Control
    {
        static PageController()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageController), new FrameworkPropertyMetadata(typeof(PageController)));
        }

        public event EventHandler<PageChangedEventArgs> PageChanged;

        public static readonly DependencyProperty PageCountProperty =
            DependencyProperty.Register("PageCount", typeof(int), typeof(PageController), new PropertyMetadata(0, OnPageCountChanged));
        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        private static void OnPageCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-setting the current page pulls it into the new range.
            PageController controller = (PageController)sender;
            // Example: PageCount drops from 10 to 4 while CurrentPage is 7. Setting 7 again
            // coerces it to 4 and raises PageChanged.
            controller.CurrentPage = controller.CurrentPage;
        }

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(int), typeof(PageController), new PropertyMetadata(0, OnCurrentPageChanged, CoerceCurrentPage));
        /// <summary>
        /// 当前页，从1开始
        /// </summary>
        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        private static object CoerceCurrentPage(DependencyObject sender, object value)
        {
            int count = ((PageController)sender).PageCount;
            // Examples: count 0 gives 0 whatever was asked; with count 5, 9 gives 5, and 0 or -3
            // gives 1.
            return count <= 0 ? 0 : Math.Max(1, Math.Min(count, (int)value));
        }

        private static void OnCurrentPageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PageController controller = (PageController)sender;
            // e.NewValue is already the coerced page.
            if (controller.PageChanged != null)
                controller.PageChanged(controller, new PageChangedEventArgs((int)e.NewValue));
        }

        private ICommand _command;
        /// <summary>
        /// Takes First, Prev, Next or Last as parameter.
        /// </summary>
        public ICommand Command
        {
            get
            {
                // Built on first access and then reused. It has no canExecute, so bound buttons
                // stay enabled even on the first or last page.
                if (_command == null)
                    _command = new ActionCommand(ExeCommand);
                return _command;
            }
        }

        private void ExeCommand(object para)
        {
            if (para == null) return;
            // Matching is case-insensitive: "Next" and "NEXT" both work. Unknown names do nothing.
            switch (para.ToString().ToLower())
            {
                case "first": CurrentPage = 1; break;
                // On page 1, "prev" asks for 0, which coerces back to 1, so no PageChanged fires.
                case "prev": CurrentPage--; break;
                case "next": CurrentPage++; break;
                case "last": CurrentPage = PageCount; break;
            }
        }
    }
}
