using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Tab control over a typed list of RGBTabItem, kept in step with its own Items so that each
    /// tab is its logical child and setting IsSelected on a tab just added selects it.
    /// </summary>
    public class RGBTabControl : TabControl
    {
        public RGBTabControl()
        {
            Items = new ObservableCollection<RGBTabItem>();
            Items.CollectionChanged += Items_CollectionChanged;
        }

        public new ObservableCollection<RGBTabItem> Items { get; private set; }

        public new RGBTabItem SelectedItem
        {
            get { return base.SelectedItem as RGBTabItem; }
            set { base.SelectedItem = value; }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset) base.Items.Clear();
            if (e.OldItems != null)
                foreach (object item in e.OldItems) base.Items.Remove(item);
            if (e.NewItems != null)
                for (int i = 0; i < e.NewItems.Count; i++) base.Items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
        }
    }
}
