using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Item container of RGBMenu and RGBContextMenu.
    /// </summary>
    public class SplitMenuItem : MenuItem
    {
    }
}
