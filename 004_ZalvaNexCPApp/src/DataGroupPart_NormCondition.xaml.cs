/*
 * Provides one editable lottery filter condition tied to a LotteryDataNorm, shown either as a
 * free-text field or as a panel of toggle buttons, one per integer from the norm's minimum to its
 * maximum. The choice is kept as compact text such as "1-3,5,7,8". Value converts between that
 * text and the button states, and button events set dirty flags so the text is rebuilt only when
 * read. Expression turns the same text, plus the include/exclude choice, into a nested expression
 * string around the norm's own expression, again only once a change has marked it stale. ToXml and
 * LoadXml save and restore the condition type, the value and the enabled flag through these
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
	/// <summary>
	/// DataGroupPart_NormCondition.xaml 的交互逻辑
	/// </summary>
	public partial class DataGroupPart_NormCondition : UserControl, IGroupCondition
	{
		public const string NORM_CONDITION = "Norm_Condition";

		/// <summary>
		/// A null norm throws. Init then picks text mode or button mode, so Value and the selection
		/// helpers see buttons only when Init built them.
		/// </summary>
		public DataGroupPart_NormCondition(LotteryDataNorm norm,
			ConditionPresentType presentType = ConditionPresentType.Auto)
		{
			InitializeComponent();

			if (norm == null)
			{
				throw new Exception("norm不能为 null ！");
			}
			this.Norm = norm;
			this.PresentType = presentType;

			this.Init();
		}

		#region IGroupCondition Member

		//条件删除事件
		private EventHandler _askDeleteHandler;
		/// <summary>
		/// Raised with this control as sender when the close button is clicked; the control does
		/// not remove itself.
		/// </summary>
		public event EventHandler OnAskDelete
		{
			add { _askDeleteHandler += value; }
			remove { _askDeleteHandler -= value; }
		}

		public string ConditionTitle
		{
			get
			{
				if (this.Norm == null)
				{
					return null;
				}
				else
				{
					return this.Norm.Name;
				}
			}
		}
		public ConditionPresentType PresentType { get; private set; }
		/// <summary>
		/// Backed by the close button's visibility, so collapsing that button is what turns
		/// deletion off.
		/// </summary>
		public bool CanConditionDelete
		{
			get
			{
				return (this.CloseButton.Visibility == Visibility.Visible);
			}
			set
			{
				this.CloseButton.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
			}
		}
		public LotteryDataNorm Norm { get; private set; }
		public bool IsConditionEnabled
		{
			get { return this.CheckBox_IsConditionEnabled.IsChecked.Value; }
			set { this.CheckBox_IsConditionEnabled.IsChecked = value; }
		}

		/// <summary>
		/// Selected index 1 reads as Exclude; every other index, including no selection, reads as
		/// Include. The setter writes the enum's numeric value as the index and marks the
		/// expression stale.
		/// </summary>
		public ConditionType ExpressionType
		{
			get { return ((this.RGBComboBox_ConditionType.SelectedIndex == 1)
				? ConditionType.Exclude : ConditionType.Include); }
			set
			{
				this.RGBComboBox_ConditionType.SelectedIndex = (int)value;
				_needUpdateExpression = true;
			}
		}
		/// <summary>
		/// Set by button state changes so the Value getter knows its text lags behind the buttons.
		/// </summary>
		private bool _needUpdateValue;
		/// <summary>
		/// Null in text mode. In button mode it maps each integer from _minDataValue to
		/// _maxDataValue to its button, and whether it is null decides which path Value and
		/// ShowNumberSelectWindow take.
		/// </summary>
		private Dictionary<int, ToggleButton> _buttons;
		private int _maxDataValue;
		private int _minDataValue;
		private int _numberLen;
		public string Value
		{
			get
			{
				// Checked keys are sorted and collapsed into runs: three or more consecutive
				// numbers become "a-b", two stay "a,b", and a lone number stays alone. For checked
				// 1,2,3,5,7,8 the loop collects 1 and 2, writes "1-3," at the gap before 5, then
				// "5,", and the last element closes the 7,8 run, giving "1-3,5,7,8". With nothing
				// checked the text becomes empty.
				if (_needUpdateValue)
				{
					_needUpdateValue = false;

					IEnumerable<int> query = _buttons.Where(x => x.Value.IsChecked.Value == true)
							.Select(y => y.Key)
							.OrderBy(z => z);
					List<int> sort = query.ToList();

					StringBuilder sb = new StringBuilder();
					List<int> intervalList = new List<int>();
					for (int i = 0; i < sort.Count; i++)
					{
						var n1 = sort[i];
						if (i < sort.Count - 1)
						{
							int n2 = sort[i + 1];

							if (n2 - n1 != 1)
							{
								// intervalList holds the run's earlier members and n1 ends the
								// run, so a count above one means at least three numbers.
								if (intervalList.Count == 0)
								{
									sb.Append(n1);
								}
								else
								{
									if (intervalList.Count > 1)
									{
										sb.Append(intervalList[0])
											.Append("-")
											.Append(n1);
									}
									else
									{
										sb.Append(intervalList[0])
											.Append(",")
											.Append(n1);
									}
									intervalList.Clear();
								}
								sb.Append(",");
							}
							else
							{
								intervalList.Add(n1);
							}
						}
						else
						{
							// Last element: any open run is closed the same way, without a
							// trailing comma.
							if (intervalList.Count == 0)
							{
								sb.Append(n1);
							}
							else
							{
								if (intervalList.Count > 1)
								{
									sb.Append(intervalList[0])
										.Append("-")
										.Append(n1);
								}
								else
								{
									sb.Append(intervalList[0])
										.Append(",")
										.Append(n1);
								}
								intervalList.Clear();
							}
						}
					}


					this.TextEditor_Number.Text = sb.ToString();
				}
				return this.TextEditor_Number.Text;
			}
			set
			{
				// In text mode, unchanged text returns early so the expression is not marked
				// stale.
				if (_buttons == null && this.TextEditor_Number.Text == value)
				{
					return;
				}
				this.TextEditor_Number.Text = value;

				if (_buttons != null)
				{
					// The buttons are cleared and then rechecked from the text. Any button whose
					// state changes raises Checked or Unchecked, which sets _needUpdateValue
					// again, so the next read may rebuild the text from the buttons.
					_needUpdateValue = false;

					foreach (ToggleButton btn in _buttons.Values)
					{
						btn.IsChecked = false;
					}

					string id = this.TextEditor_Number.Text;
					// Accepts the "a-b,c" form written by the getter. A range splits at the first
					// minus after its leading character, and a piece that is not an integer makes
					// Convert.ToInt32 throw.
					string[] array = id.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string item in array)
					{
						if (item.IndexOf('-', 1) > 0)
						{
							string[] array2 = SplitRange(item);
							int n1 = Convert.ToInt32(array2[0]);
							int n2 = Convert.ToInt32(array2[1]);

							for (int i = n1; i <= n2; i++)
							{
								//检查跨界
								if (i >= _minDataValue && i <= _maxDataValue)
								{
									_buttons[i].IsChecked = true;
								}
							}
						}
						else
						{
							int n = Convert.ToInt32(item);
							if (n >= _minDataValue && n <= _maxDataValue)
							{
								_buttons[n].IsChecked = true;
							}
						}
					}
				}
				_needUpdateExpression = true;
			}
		}
		private bool _needUpdateExpression = true;
		private ConditionExpData _expression;
		/// <summary>
		/// Rebuilt by GetExpression only when Value, ExpressionType, a button or the combo box has
		/// marked it stale; the flag starts true, so the first read always builds it.
		/// </summary>
		public ConditionExpData Expression
		{
			get
			{
				if (_needUpdateExpression)
				{
					GetExpression();

					_needUpdateExpression = false;
				}
				return _expression;
			}
			private set
			{
				if (_expression.Equals(value))
				{
					return;
				}
				_expression = value;
			}
		}

		#endregion

		/// <summary>
		/// Fills the title and tooltip, then chooses the mode. Without a Map, PresentType Code, or
		/// Auto with a span above nine, keeps the text field and leaves _buttons null. With bounds
		/// 0 and 9 the span is 9, so ten buttons are built; with 0 and 10 the text field stays.
		/// </summary>
		private void Init()
		{
			TextBlock_ConditionName.Text = this.Norm.Name;

			this.Grid_ContentRoot.ToolTip = this.Norm.Tip;

			//非数值型，隐藏菜单项“单双”、“大小”
			if (this.Norm.Map != null)
			{
				// Odd/even and big/small selection parse button labels as integers, which mapped
				// labels need not be.
				this.MenuItem_SelectDan.Visibility = System.Windows.Visibility.Collapsed;
				this.MenuItem_SelectShuang.Visibility = System.Windows.Visibility.Collapsed;
				this.MenuItem_SelectDa.Visibility = System.Windows.Visibility.Collapsed;
				this.MenuItem_SelectXiao.Visibility = System.Windows.Visibility.Collapsed;
			}

			this.RGBComboBox_ConditionType.SelectionChanged += RGBComboBox_ConditionType_SelectionChanged;

			if (this.Norm.Map == null)
			{
				if (this.PresentType == ConditionPresentType.Code ||
					(this.PresentType == ConditionPresentType.Auto && (this.Norm.MaxValue - this.Norm.MinValue) > 9))
				{
					//宽选为 按条件，且数显范围大于 9 则 不显示数字选择面板 
					return;
				}
			}

			_needUpdateValue = true;

			this.Grid_Number.Visibility = Visibility.Collapsed;
			this.Grid_SelectNumber.Visibility = Visibility.Visible;

			// The float bounds are truncated to int by the cast.
			_maxDataValue = (int)(this.Norm.MaxValue);
			_minDataValue = (int)(this.Norm.MinValue);
			Dictionary<float, string> map = this.Norm.Map;

			// For bounds 1 and 33 the length is 2, so labels read "01" to "33". The sign is not
			// counted, so -5 with "d1" shows as "-5".
			_numberLen = Math.Max(Math.Abs(_maxDataValue).ToString().Length, Math.Abs(_minDataValue).ToString().Length);

			_buttons = new Dictionary<int, ToggleButton>((_maxDataValue - _minDataValue + 1));
			for (int i = _minDataValue; i <= _maxDataValue; i++)
			{
				ToggleButton btn = new ToggleButton()
				{
					Content = i.ToString("d" + _numberLen)
				};
				GlobalResourceService.SetStyleKey(btn, "ToggleButton_Select");
				// A map entry for the value replaces the padded number as the label.
				if (map != null && map.ContainsKey(i))
				{
					btn.Content = map[i];
				}

				btn.Checked += new RoutedEventHandler(button_Checked);
				btn.Unchecked += new RoutedEventHandler(button_Unchecked);
				this.WrapPanel_Number.Children.Add(btn);

				_buttons.Add(i, btn);
			}
		}
		/// <summary>
		/// Example for Include, Value "1-3,5,7" and norm expression E: the range gives
		/// 并(大等于(E,1),小等于(E,3)), and the singles give 在(E, followed by 5 and 7 joined by
		/// ToSplitString. Because both a range and singles are present, the whole is wrapped in
		/// 或(...). Exclude wraps the result in 不(...). Blank Value yields
		/// default(ConditionExpData).
		/// </summary>
		private void GetExpression()
		{
			if (string.IsNullOrWhiteSpace(this.Value))
			{
				this.Expression = default(ConditionExpData);
				return;
			}

			StringBuilder sb = new StringBuilder();
			if (ExpressionType == ConditionType.Exclude)
			{
				sb.Append("不(");
			}

			string[] strValue = this.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

			List<String> intervalList = strValue.Where(x => x.IndexOf('-', 1) > 0).ToList(); //查找表达式中首位之后包含 “-”的项
			List<float> singleList = strValue.Where(x => x.IndexOf('-', 1) < 0).Select(x => Convert.ToSingle(x)).ToList();

			// 或 wraps the parts only when more than one will be written: two or more ranges, or
			// ranges plus singles.
			if (intervalList.Count > 1 ||
				(intervalList.Count != 0 && singleList.Count != 0))
			{
				sb.Append("或(");
			}

			//范围的双限定 - 条件
			foreach (string item in intervalList)
			{
				//例如： 并(大等于(红球0,0),小等于(红球0,9))
				string[] array = SplitRange(item);
				List<float> array2 = array.Select(x => Convert.ToSingle(x)).ToList();

				sb.Append("并(");
				sb.Append("大等于(").Append(this.Norm.Expression).Append(",").Append(array2[0]).Append(")");
				sb.Append(",");
				sb.Append("小等于(").Append(this.Norm.Expression).Append(",").Append(array2[1]).Append(")");
				sb.Append("),");
			}
			// Each range ends with "),", so with no singles the last comma is removed.
			if (singleList.Count == 0)
			{
				sb.Remove(sb.Length - 1, 1);
			}
			else
			{
				sb.Append("在(");
				sb.Append(this.Norm.Expression).Append(",").Append(singleList.ToSplitString(",")); //添加精确数值的表达式: 在(expre,interval)
				sb.Append(")");
			}

			if (intervalList.Count > 1 ||
				(intervalList.Count != 0 && singleList.Count != 0))
			{
				sb.Append(")");
			}

			if (ExpressionType == ConditionType.Exclude)
			{
				sb.Append(")");
			}

			this.Expression = new ConditionExpData(1, sb.ToString());
		}
		/// <summary>
		/// Splits at the first minus after index 0, so "2-5" gives "2" and "5", and "-3--1" gives
		/// "-3" and "-1". Callers pass only items that contain such a minus.
		/// </summary>
		private static string[] SplitRange(string item)
		{
			int index = item.IndexOf('-', 1);
			return new string[] { item.Substring(0, index), item.Substring(index + 1) };
		}
		public override string ToString()
		{
			return this.Norm.Name;
		}

		/// <summary>
		/// State 1 gives a flat look: no delete button, no enable box, only a bottom border,
		/// automatic width and hidden part backgrounds. State 2 only hides the enable box, and any
		/// other state shows it. No state restores what state 1 collapsed.
		/// </summary>
		public void UpdateUIState(int state)
		{
			if (state == 1)
			{
				//隐藏样式
				this.Margin = new Thickness(0, 0, 0, -1);
				CanConditionDelete = false;

				CheckBox_IsConditionEnabled.Visibility = Visibility.Collapsed;

				Border_Content.BorderThickness = new Thickness(0, 0, 0, 1);
				Border_Content.BorderBrush = new SolidColorBrush(StyleService.GetColor("#55b6babf"));
				Width = double.NaN;

				this.Border_PartTitleBack.Visibility = Visibility.Collapsed;
				this.Border_PartContentBack.Visibility = Visibility.Collapsed;
				this.Border_PartTitleSplit.Visibility = Visibility.Collapsed;
			}
			else if (state == 2)
			{
				CheckBox_IsConditionEnabled.Visibility = Visibility.Collapsed;
			}
			else
			{
				CheckBox_IsConditionEnabled.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Reading Value here rebuilds the text from the buttons when it is stale. The Norm
		/// attribute is written, but LoadXml does not read it; the norm comes from the constructor.
		/// </summary>
		public XElement ToXml()
		{
			XElement xmlValue = new XElement(NORM_CONDITION, new XAttribute("Norm", Norm.Name)
				, new XAttribute("ExpressionType", (int)this.ExpressionType)
				, new XAttribute("Value", Value)
				, new XAttribute("IsConditionEnabled", IsConditionEnabled.ToString())
				);
			return xmlValue;
		}

		/// <summary>
		/// Each attribute is optional, and a missing one leaves the current state. Value relies on
		/// the buttons that Init already built in the constructor.
		/// </summary>
		public void LoadXml(XElement xml)
		{
			XAttribute attrib = xml.Attribute("ExpressionType");
			if (attrib != null)
			{
				this.ExpressionType = (ConditionType)Convert.ToInt32(attrib.Value);
			}

			attrib = xml.Attribute("Value");
			if (attrib != null)
			{
				this.Value = attrib.Value;
			}

			attrib = xml.Attribute("IsConditionEnabled");
			if (attrib != null)
			{
				this.IsConditionEnabled = Convert.ToBoolean(attrib.Value);
			}
		}

		/// <summary>
		/// Text mode only. Labels are padded to the digit count of MaxValue or taken from the Map
		/// when it has an entry. A null dialog result leaves Value unchanged.
		/// </summary>
		public void ShowNumberSelectWindow()
		{
			//自由选号已经存在具体数值，不能修改了
			if (_buttons != null)
			{
				return;
			}

			Dictionary<int, string> dicPick = new Dictionary<int, string>();
			if (this.Norm.Map == null)
			{
				for (int i = (int)this.Norm.MinValue; i <= (int)this.Norm.MaxValue; i++)
				{
					dicPick.Add(i, i.ToString("D" + ((int)this.Norm.MaxValue).ToString().Length));
				}
			}
			else
			{
				for (int i = (int)this.Norm.MinValue; i <= (int)this.Norm.MaxValue; i++)
				{
					if (this.Norm.Map.ContainsKey(i))
					{
						dicPick.Add(i, this.Norm.Map[i]);
					}
					else
					{
						dicPick.Add(i, i.ToString("D" + ((int)this.Norm.MaxValue).ToString().Length));
					}
				}
			}

			string value = NumberSelectWindow.ShowNumberSelectDaliog(dicPick,
				this.Value, this.Norm.Tip, null, null, this.Norm.Name + " 设置条件",
				Window.GetWindow(this));
			if (value != null)
			{
				this.Value = value;
			}
		}

		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseEnter(e);

			// The reveal animations run only in button mode.
			if (this.Grid_SelectNumber.Visibility == Visibility.Visible)
			{
				this.BeginStoryboard(this.FindResource("Storyboard_ShowSelectPanel_Begin") as System.Windows.Media.Animation.Storyboard);
			}
		}
		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseLeave(e);


			if (this.Grid_SelectNumber.Visibility == Visibility.Visible)
			{
				this.BeginStoryboard(this.FindResource("Storyboard_ShowSelectPanel_End") as System.Windows.Media.Animation.Storyboard);
			}
		}

		private void button_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			// Both handlers only mark Value and Expression stale; the text is rebuilt on the next
			// read.
			_needUpdateValue = true;
			_needUpdateExpression = true;
		}

		private void button_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			_needUpdateValue = true;
			_needUpdateExpression = true;
		}

		private void EditButton_Click_1(object sender, System.Windows.RoutedEventArgs e)
		{
			ShowNumberSelectWindow();
		}

		private void CloseButton_Click_1(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this._askDeleteHandler != null)
			{
				this._askDeleteHandler(this, new EventArgs());
			}
		}

		private void RGBComboBox_ConditionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//条件类型改变，需要重绘或改变数据
			this._needUpdateExpression = true;

			if (this.RGBComboBox_ConditionType.SelectedItem == null)
			{
				return;
			}
			// The item text "杀码" turns the combo text red; any other item turns it black.
			if (this.RGBComboBox_ConditionType.SelectedItem.ToString() == "杀码")
			{
				this.RGBComboBox_ConditionType.Foreground = System.Windows.Media.Brushes.Red;
			}
			else
			{
				this.RGBComboBox_ConditionType.Foreground = System.Windows.Media.Brushes.Black;
			}
		}

		#region 按钮事件

		/// <summary>
		/// Each state change fires the button handlers, which mark the value stale. In text mode
		/// the panel is empty and these helpers do nothing.
		/// </summary>
		private void SelectAll()
		{
			foreach (ToggleButton item in this.WrapPanel_Number.Children)
			{
				item.IsChecked = true;
			}
		}
		private void SelectNone()
		{
			foreach (ToggleButton item in this.WrapPanel_Number.Children)
			{
				item.IsChecked = false;
			}
		}
		private void SelectBack()
		{
			foreach (ToggleButton item in this.WrapPanel_Number.Children)
			{
				item.IsChecked = !item.IsChecked.Value;
			}
		}

		private void Button_SelectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectAll();
		}
		private void Button_SelectNone_Click(object sender, RoutedEventArgs e)
		{
			SelectNone();
		}
		private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
		{
			SelectBack();
		}

		#endregion

		#region 菜单按钮

		private void MenuItem_SelectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectAll();
		}
		private void MenuItem_SelectNone_Click(object sender, RoutedEventArgs e)
		{
			SelectNone();
		}
		private void MenuItem_SelectBack_Click(object sender, RoutedEventArgs e)
		{
			SelectBack();
		}

		private void MenuItem_SelectDan_Click(object sender, RoutedEventArgs e)
		{
			int value;
			foreach (ToggleButton item in this.WrapPanel_Number.Children)
			{
				// Content is the padded label, such as "07", which converts to 7; odd values are
				// checked and the rest unchecked.
				value = Convert.ToInt32(item.Content);
				item.IsChecked = ((value % 2) == 1);
			}
		}
		private void MenuItem_SelectShuang_Click(object sender, RoutedEventArgs e)
		{
			int value;
			foreach (ToggleButton item in this.WrapPanel_Number.Children)
			{
				value = Convert.ToInt32(item.Content);
				item.IsChecked = ((value % 2) == 0);
			}
		}

		private void MenuItem_SelectDa_Click(object sender, RoutedEventArgs e)
		{
			// mid is the float average of the bounds. For 0 and 9 it is 4.5, so 5 to 9 count as
			// big and 0 to 4 as small; for 1 and 9 it is 5, and 5 falls in neither.
			float mid = (this.Norm.MaxValue + this.Norm.MinValue) / 2;
			int value;
			foreach (ToggleButton item in this.WrapPanel_Number.Children)
			{
				value = Convert.ToInt32(item.Content);
				item.IsChecked = (value > mid);
			}
		}
		private void MenuItem_SelectXiao_Click(object sender, RoutedEventArgs e)
		{
			float mid = (this.Norm.MaxValue + this.Norm.MinValue) / 2;
			int value;
			foreach (ToggleButton item in this.WrapPanel_Number.Children)
			{
				value = Convert.ToInt32(item.Content);
				item.IsChecked = (value < mid);
			}
		}


		private void UserControl_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The context menu opens only in button mode.
			if (this.Grid_SelectNumber.Visibility != Visibility.Visible)
			{
				return;
			}
			if (this.ContextMenu != null)
			{
				this.ContextMenu.IsOpen = true;
			}
		}

		#endregion
	}
}
