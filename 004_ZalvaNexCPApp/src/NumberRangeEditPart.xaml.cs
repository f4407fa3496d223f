using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZalvaNex.CP.App
{
    public partial class NumberRangeEditPart : UserControl
    {
        private NumberRangeItem _data;

        public NumberRangeEditPart()
        {
            InitializeComponent();
        }

        public NumberRangeItem Data
        {
            get
            {
                return this._data;
            }
            set
            {
                // Reference equality: assigning the same instance skips rebinding, so
                // LayoutRoot.DataContext is only reset when a different object is set.
                if (this._data == value)
                {
                    return;
                }
                this._data = value;
                this.LayoutRoot.DataContext = this._data;
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets the current Data instance; with Data still null the window receives
            // null. Owner keeps the modal dialog centered over and above this control's window.
            NumberSelectWindow window = new NumberSelectWindow(this.Data) 
            {
                Title = "基本号码范围选择",
                Owner = Window.GetWindow(this)
            };
            window.ShowDialog();

        }
    }
}
