using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// SelectItem comes from the TreeViewHelper extension methods.
    /// </summary>
    public class RGBTreeView : TreeView
    {
    }
}
