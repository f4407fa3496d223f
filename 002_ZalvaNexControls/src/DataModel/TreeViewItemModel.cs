/*
 * Adds a replaceable Children collection to the list item model, so each node holds its own
 * subtree of further tree items.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace ZalvaNex.Controls.DataModel
{
    public class TreeViewItemModel : ListItemModel, ITreeViewItemModel
    {
        private ObservableCollection<ITreeViewItemModel> _children;
        /// <summary>
        /// 下级子节点
        /// </summary>
        public ObservableCollection<ITreeViewItemModel> Children
        {
            get
            {
                return _children;
            }
            set
            {
                // Only replacing the whole collection reaches this check and notifies; adding or
                // removing nodes inside the same collection skips it. Children is null until
                // assigned.
                if (_children == value)
                    return;

                _children = value;
                this.RaisePropertyChanged("Children");
            }
        }
    }
}
