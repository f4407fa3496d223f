namespace ZalvaNex.Controls.DataModel
{
    /// <summary>
    /// List item model: the item model plus its position in the list.
    /// </summary>
    public class ListItemModel : ItemModel, IListItemModel
    {
        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                if (_index == value)
                    return;

                _index = value;
                this.RaisePropertyChanged("Index");
            }
        }
    }
}
