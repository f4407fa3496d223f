/*
 * A tab item whose template supplies PART_CloseButton. CloseButtonVisibility defaults to
 * Collapsed, so the button stays hidden unless it is turned on. A click asks the ItemsControl that
 * holds this container to close this tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Tab of the main window; its close button closes it through the owning RGBMainTabControl.
    /// </summary>
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(ButtonBase))]
    public class RGBMainTabItem : RGBTabItem
    {
        static RGBMainTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBMainTabItem), new FrameworkPropertyMetadata(typeof(RGBMainTabItem)));
        }

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(RGBMainTabItem), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// 关闭按钮是否可见
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase button = GetTemplateChild("PART_CloseButton") as ButtonBase;
            if (button != null)
            {
                button.Click += (s, e) =>
                {
                    // If the holder is not an RGBMainTabControl, the cast gives null and the click
                    // does nothing.
                    RGBMainTabControl owner = ItemsControl.ItemsControlFromItemContainer(this) as RGBMainTabControl;
                    if (owner != null) owner.CloseItem(this);
                };
            }
        }
    }
}
