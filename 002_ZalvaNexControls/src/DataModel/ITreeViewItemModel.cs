/*
 * Adds child nodes of the same interface type, so items can nest into a tree.
 */
using System.Collections.ObjectModel;

namespace ZalvaNex.Controls.DataModel
{
    public interface ITreeViewItemModel : IListItemModel
    {
        /// <summary>
        /// 下级子节点
        /// </summary>
        ObservableCollection<ITreeViewItemModel> Children { get; set; }
    }
}
