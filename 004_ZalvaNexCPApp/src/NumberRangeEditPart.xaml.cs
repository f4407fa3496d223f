/*
 * A user control that shows one NumberRangeItem through data binding and edits its Value with a
 * number-picker dialog. Setting Data rebinds the layout, and the edit button lists every number
 * the item's group can hold before opening the dialog.
 */
using System.Collections.Generic;
using System.Linq;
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
                // Assigning the same item again returns early, so the DataContext is not reset.
                if (this._data == value)
                {
                    return;
                }
                this._data = value;
                // Bindings under LayoutRoot read from the item, so the shown fields follow it.
                this.LayoutRoot.DataContext = this._data;
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog offers the values of Data's number group and writes the choice back to
            // Data.Value (text such as "1-3,5"); a cancelled dialog returns null and changes nothing.
            List<LotteryNumberInfo> infos = CoreApp.Current.CurrentLotteryInfo.NumberGroups[this.Data.Group].Select(x => CoreApp.Current.CurrentLotteryInfo.NumberInfos[x]).ToList();
            Dictionary<int, string> numbers = new Dictionary<int, string>();
            // The range runs inclusively from the smallest MinValue to the largest MaxValue in the
            // group, e.g. infos 1–33 and 1–16 give keys 1 to 33.
            for (int i = infos.Min(x => x.MinValue); i <= infos.Max(x => x.MaxValue); i++)
            {
                // Each number is zero-padded to NumberStringLen digits, e.g. 5 becomes "05" when
                // the length is 2.
                numbers.Add(i, i.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen));
            }
            string value = NumberSelectWindow.ShowNumberSelectDaliog(numbers, this.Data.Value, null, null, null, "基本号码范围选择", Window.GetWindow(this));
            if (value != null)
            {
                this.Data.Value = value;
            }

        }
    }
}
