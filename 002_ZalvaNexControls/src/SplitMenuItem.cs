using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Item container of RGBMenu and RGBContextMenu; its own items get SplitMenuItem containers too.
    /// </summary>
    public class SplitMenuItem : MenuItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SplitMenuItem();
        }
    }
}
