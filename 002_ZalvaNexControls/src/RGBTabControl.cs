using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Tab control over a typed list of RGBTabItem, which is its items source.
    /// </summary>
    public class RGBTabControl : TabControl
    {
        public RGBTabControl()
        {
            Items = new ObservableCollection<RGBTabItem>();
            ItemsSource = Items;
        }

        public new ObservableCollection<RGBTabItem> Items { get; private set; }

        public new RGBTabItem SelectedItem
        {
            get { return base.SelectedItem as RGBTabItem; }
            set { base.SelectedItem = value; }
        }
    }
}
