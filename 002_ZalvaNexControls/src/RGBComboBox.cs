/*
 * A ComboBox that chooses container styles per item. Items implementing ICommandItemModel get the
 * style found under CommandItemStyleKey; other items keep the style the base preparation gave
 * them.
 */
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls.DataModel;

namespace ZalvaNex.Controls
{
    public class RGBComboBox : ComboBox
    {
        /// <summary>
        /// 带命令的选项（如可删除的历史记录）所用的样式，选项右侧显示执行命令的按钮
        /// </summary>
        public static readonly ComponentResourceKey CommandItemStyleKey = new ComponentResourceKey(typeof(RGBComboBox), "CommandItemStyle");

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // Set as a resource reference, so the style is resolved by key through resource lookup
            // and follows theme dictionary changes.
            if (item is ICommandItemModel)
            {
                ((FrameworkElement)element).SetResourceReference(StyleProperty, CommandItemStyleKey);
            }
        }
    }
}
