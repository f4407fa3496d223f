/*
 * Shows a modal dialog with one toggle button per dictionary entry, lets the user check some of
 * them, and returns the checked keys. The static entry points build the window, show it modally,
 * and hand back the keys only when OK passes the count checks. Cancelling or closing the window
 * gives null. The string overload first expands text such as "1,3-5" into a list, and afterwards
 * compresses the sorted result back into the same comma-and-range form. The above-middle,
 * below-middle, odd and even shortcut buttons stay visible only when every label is the plain
 * number of its own key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ZalvaNex.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace ZalvaNex.CP.App
{
	/// <summary>
	/// NumberSelectWindow.xaml 的交互逻辑
	/// </summary>
	public partial class NumberSelectWindow : RGBWindow
	{
		public static List<int> ShowNumberSelectDaliog(Dictionary<int, string> sDataDuring, List<int> selectedNumbers, string tip = null, int? minSelectCount = null, int? maxSelectCount = null, string windowTitle = "选择号码",Window owner = null)
		{
			NumberSelectWindow window = new NumberSelectWindow(sDataDuring, selectedNumbers, tip, minSelectCount, maxSelectCount);
			window.Title = windowTitle;
			if (owner != null) window.Owner = owner;
			bool? ret = window.ShowDialog();
			// _selectNumbers is assigned only by BuildCondition on a successful OK, so any other
			// way of closing the dialog returns null.
			if (ret.HasValue && ret.Value) return window._selectNumbers;
			return null;
		}

		public static string ShowNumberSelectDaliog(Dictionary<int, string> sDataDuring, string selectedNumbersString, string tip = null, int? minSelectCount = null, int? maxSelectCount = null, string windowTitle = "选择号码", Window owner = null)
		{
			List<int> selectedNumbers = null;
			if (!string.IsNullOrWhiteSpace(selectedNumbersString))
			{
				selectedNumbers = new List<int>();
				// Each comma part is either a single number or a "start-end" range with both ends
				// included, so "1,3-5" becomes [1,3,4,5]. A reversed range such as "5-3" adds
				// nothing, and duplicates are kept.
				string[] cs = selectedNumbersString.Split(new char[]{ ','}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string c in cs)
				{
					if (c.Contains("-"))
					{
						string[] c1 = c.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
						int iStart = Convert.ToInt32(c1[0]);
						int iEnd = Convert.ToInt32(c1[1]);
						for (int i = iStart; i <= iEnd; i++)
						{
							selectedNumbers.Add(i);
						}
					}
					else
					{
						int i = Convert.ToInt32(c);
						selectedNumbers.Add(i);
					}
				}
			}
			List<int> vals = ShowNumberSelectDaliog(sDataDuring, selectedNumbers, tip, minSelectCount, maxSelectCount, windowTitle, owner);
			if (vals == null) return null;
			StringBuilder sb = new StringBuilder();
			List<int> list = new List<int>();
			// This walk depends on vals being sorted ascending, which BuildCondition guarantees.
			// list collects the members of the current consecutive run except its last one. For
			// [1,2,3,5,7,8] the output is "1-3,5,7,8": a run of three or more becomes a range, but
			// a run of two is written as "7,8".
			for (int i = 0; i < vals.Count; i++)
			{
				int val = vals[i];
				if (i < vals.Count - 1)
				{
					if (vals[i + 1] - val != 1)
					{
						if (list.Count == 0)
						{
							sb.Append(val);
						}
						else
						{
							if (list.Count>1)
							{
								sb.Append(list[0]).Append("-").Append(val);
							}
							else
							{
								sb.Append(list[0]).Append(",").Append(val);
							}
							list.Clear();
						}
						sb.Append(",");
					}
					else
					{
						list.Add(val);
					}
				}
				else
				{
					// The last element has no successor to compare with, so it closes any pending
					// run without a trailing comma.
					if (list.Count == 0)
					{
						sb.Append(val);
					}
					else
					{
						if (list.Count > 1)
						{
							sb.Append(list[0]).Append("-").Append(val);
						}
						else
						{
							sb.Append(list[0]).Append(",").Append(val);
						}
						list.Clear();
					}
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// ctor
		/// </summary>
		public NumberSelectWindow()
		{
			this.InitializeComponent();
		}

		private List<int> _sSelectNumbers;
		private Dictionary<int, string> _sDataDuring;
		private int? _minSelectCount;
		private int? _maxSelectCount;
		/// <summary>
		/// The fields are set before Init runs, because Init reads _sDataDuring and
		/// _sSelectNumbers.
		/// </summary>
		private NumberSelectWindow(Dictionary<int, string> sDataDuring, List<int> sSelectNumbers, string tip = null, int? minSelectCount = null, int? maxSelectCount = null)
			: this()
		{
			this._sDataDuring = sDataDuring;
			this._sSelectNumbers = sSelectNumbers;
			this._minSelectCount = minSelectCount;
			this._maxSelectCount = maxSelectCount;
			if (tip != null) TextBlock_Tip.Text = tip;
			else TextBlock_Tip.Visibility = Visibility.Collapsed;
			foreach (KeyValuePair<int, string> kv in this._sDataDuring)
			{
				int tmp = 0;
				// The shortcut handlers read each button's Content as an int and compare numbers.
				// They are hidden as soon as one label does not parse to its own key.
				if (!int.TryParse(kv.Value, out tmp) || tmp != kv.Key)
				{
					this.Button_SelectDa.Visibility = Visibility.Collapsed;
					this.Button_SelectXiao.Visibility = Visibility.Collapsed;
					this.Button_SelectDan.Visibility = Visibility.Collapsed;
					this.Button_SelectShuang.Visibility = Visibility.Collapsed;
					break;
				}
			}
			this.Init();
		}

		private List<int> _selectNumbers;
		private Dictionary<int, ToggleButton> _buttons;
		/// <summary>
		/// Enumerable.Min and Max throw on an empty dictionary, so at least one entry is required.
		/// Buttons are added in dictionary order, and _buttons maps each key to its button so
		/// BuildCondition can read the checked keys.
		/// </summary>
		private void Init()
		{
			_minDataValue = this._sDataDuring.Keys.Min();
			_maxDataValue = this._sDataDuring.Keys.Max();
			_buttons = new Dictionary<int, ToggleButton>(_sDataDuring.Count);
			foreach (KeyValuePair<int, string> kv in this._sDataDuring)
			{
				ToggleButton btn = new ToggleButton();
				btn.Content = kv.Value;
				if (_sSelectNumbers != null && _sSelectNumbers.Contains(kv.Key)) btn.IsChecked = true;
				GlobalResourceService.SetStyleKey(btn, "ToggleButton_Select");
				this.NumbersPanel.Children.Add(btn);
				this._buttons.Add(kv.Key, btn);
			}
			// The select-all, select-none and other shortcuts are only offered when there are more
			// than three numbers.
			StackPanel_SelectData.Visibility = NumbersPanel.Children.Count > 3 ? Visibility.Visible : Visibility.Collapsed;
		}

		private int _maxDataValue;
		private int _minDataValue;
		private bool BuildCondition()
		{
			// Checked keys are sorted ascending no matter what order the buttons were added in,
			// which the string overload's range compression relies on.
			List<int> vals = this._buttons.Where(x => x.Value.IsChecked == true).Select(y => y.Key).OrderBy(z => z).ToList<int>();
			if (this._minSelectCount.HasValue && vals.Count < this._minSelectCount.Value)
			{
				RGBMessageBox.Show("至少保留" + this._minSelectCount.Value.ToString() + "个数据！", "信息提示");
				return false;
			}
			if (this._maxSelectCount.HasValue && vals.Count > this._maxSelectCount.Value)
			{
				RGBMessageBox.Show("最多选择" + this._maxSelectCount.Value.ToString() + "个数据！", "信息提示");
				return false;
			}
			// The result is stored only when both limits pass, so a failed OK keeps the dialog
			// open and leaves earlier state unchanged.
			this._selectNumbers = vals;
			return true;
		}

		private void Button_OK_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult to true closes the modal window and makes ShowDialog return
			// true.
			if (this.BuildCondition()) this.DialogResult = true;
		}

		private void Button_Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void Button_SelectAll_Click(object sender, RoutedEventArgs e)
		{
			foreach (object child in NumbersPanel.Children)
			{
				((ToggleButton)child).IsChecked = true;
			}
		}

		private void Button_SelectNone_Click(object sender, RoutedEventArgs e)
		{
			foreach (object child in NumbersPanel.Children)
			{
				((ToggleButton)child).IsChecked = false;
			}
		}

		private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
		{
			foreach (ToggleButton child in NumbersPanel.Children)
			{
				// Flips every button. IsChecked.Value assumes no button is in the indeterminate
				// (null) state.
				child.IsChecked = child.IsChecked.Value ? false : true;
			}
		}

		private void Button_SelectDa_Click(object sender, RoutedEventArgs e)
		{
			// The midpoint is a float so that half values work. For keys 1..10 it is 5.5, and this
			// selects 6..10. For keys 1..9 it is 5, and 5 is left unchecked by both this button
			// and the below-middle one.
			float middle = (_maxDataValue + _minDataValue) / 2f;
			foreach (ToggleButton child in NumbersPanel.Children)
			{
				int val = Convert.ToInt32(child.Content);
				child.IsChecked = val > middle ? true : false;
			}
		}

		private void Button_SelectXiao_Click(object sender, RoutedEventArgs e)
		{
			float middle = (_maxDataValue + _minDataValue) / 2f;
			foreach (ToggleButton child in NumbersPanel.Children)
			{
				int val = Convert.ToInt32(child.Content);
				child.IsChecked = val < middle ? true : false;
			}
		}

		private void Button_SelectDan_Click(object sender, RoutedEventArgs e)
		{
			foreach (ToggleButton child in NumbersPanel.Children)
			{
				int val = Convert.ToInt32(child.Content);
				// Checks numbers with a remainder of 1 when divided by 2, and unchecks all the
				// others.
				child.IsChecked = val % 2 == 1 ? true : false;
			}
		}

		private void Button_SelectShuang_Click(object sender, RoutedEventArgs e)
		{
			foreach (ToggleButton child in NumbersPanel.Children)
			{
				int val = Convert.ToInt32(child.Content);
				child.IsChecked = val % 2 == 0 ? true : false;
			}
		}

	}
}
