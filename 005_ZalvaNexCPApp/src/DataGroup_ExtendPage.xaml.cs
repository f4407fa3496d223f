/*
 * A WPF control that collects filter conditions for one play type in a wrap panel, saves and
 * restores them as XML, and turns them into expression strings. Construction hides buttons for
 * non-pro or single-number play types. It can also pre-create fixed number-range panels, fills the
 * norm tree, and builds per-group menu entries. Each add path appends a condition control,
 * subscribes to its delete request, scrolls to the end and refreshes the empty tip.
 * GetFunctionMetadata gathers enabled expressions and may wrap them in a tolerance range, and
 * norm-collection changes rebuild the tree and drop stale norm conditions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using System.Windows;
using System.Text;

namespace ZalvaNex.CP.App
{
	/// <summary>
	/// DataGroup_ExtendPage.xaml 的交互逻辑
	/// </summary>
	public partial class DataGroup_ExtendPage : UserControl, IGroupPage
	{
		#region 属性
		/// <summary>
		/// GetConfig writes this as the root element name, but SetConfig reads attributes and
		/// children from whatever element it is given without checking its name.
		/// </summary>
		public const string EXTEND_GROUP = "Extend_Group";

		//全部指标
		private List<ListItemModel> _normList;
		//显示的指标
		private Dictionary<string, ICollectionView> _groupNormView;
        //条件名称
		private string _conditionName;
		//是否添加胆码条件
		private bool _addDMCondition;
		//添加的条件面板
		private List<DataGroupPart_NumberRange> _numberRangeItems;
		//是否是专业版
		private bool _isPro = true;

		public LotteryPlayType CurrentPlayType { get; private set; }
		#endregion

		#region 构造函数
		/// <summary>
		/// The fields are assigned before Init runs because Init reads _isPro, _conditionName,
		/// _addDMCondition and CurrentPlayType.
		/// </summary>
		public DataGroup_ExtendPage(LotteryPlayType playType, bool isPro = true, string conditionName = "扩展条件", bool addDMCondition = false)
		{
			this.InitializeComponent();
			_isPro = isPro;
			_conditionName = conditionName;
			_addDMCondition = addDMCondition;
			CurrentPlayType = playType;
			// Init must come after InitializeComponent, because it touches the named XAML
			// elements.
			Init();
		}
		#endregion

		#region //输出设置
		private void Button_AddOutputCondition_Click(object sender, RoutedEventArgs e)
		{
			var dic = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
			SplitMenuItem btn = e.OriginalSource as SplitMenuItem;
			if (btn == null || btn.Tag == null) return;
			// Tag is read from the clicked item, which is a submenu entry or the top-level item.
			// Nothing happens if the top-level item was clicked and InitOutputCondition never set a
			// blank-named group's Tag on it.
			string group = btn.Tag.ToString();
			List<LotteryNumberInfo> numberInfos = new List<LotteryNumberInfo>();
			// Only the group's indexes that this play type uses are kept. For example, if a group
			// holds indexes 0..4 and the play uses 0, 1 and 2, each ranging 0..9, the dialog
			// receives min 0 and max 9. The menu is built only from groups sharing at least one
			// index with the play type, so the list is non-empty here.
			foreach (var index in dic[group]) //只选择玩法用到的号码
			{
				if (CurrentPlayType.NumberIndexs.Contains(index))
					numberInfos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
			}

			OutputSettingEditWindow win = new OutputSettingEditWindow(CurrentPlayType, numberInfos.Min(x => x.MinValue), numberInfos.Max(x => x.MaxValue), group);
			win.Owner = Window.GetWindow(this);
			win.Title = group + "出号设置";
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			if (win.ShowDialog() == true)
			{
				DataGroupPart_OutputCondition condition = win.Condition;
				// The clicked item's group is stored on the condition so that its XML records
				// which number group it applies to.
				condition.NumberGroup = group;
				condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
				this.WrapPanel_Condition.Children.Add(condition);
				if (WrapPanel_Condition.Children.Count > 0)
					ScrollViewer_Condition.ScrollToRightEnd();
				// Hides the empty tip now that the panel has at least one child.
				CheckConditionEmpty();
			}
		}
		#endregion

		#region //断组设置
		/// <summary>
		/// Works like the output handler, but opens the break-group dialog. NumberGroup is not
		/// assigned here, so the condition keeps whatever group the dialog gave it.
		/// </summary>
		private void Button_AddDuanZuCondition_Click(object sender, RoutedEventArgs e)
		{
			var dic = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
			SplitMenuItem btn = e.OriginalSource as SplitMenuItem;
			if (btn == null || btn.Tag == null) return;
			string group = btn.Tag.ToString();
			List<LotteryNumberInfo> numberInfos = new List<LotteryNumberInfo>();
			foreach (var index in dic[group]) //只选择玩法用到的号码
			{
				if (CurrentPlayType.NumberIndexs.Contains(index))
					numberInfos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
			}

			DuanZuSettingEditWindow win = new DuanZuSettingEditWindow(CurrentPlayType, numberInfos.Min(x => x.MinValue), numberInfos.Max(x => x.MaxValue), group);
			win.Owner = Window.GetWindow(this);
			win.Title = group + "断组设置";
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			if (win.ShowDialog() == true)
			{
				DataGroupPart_DuanZuCondition condition = win.Condition;
				condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
				this.WrapPanel_Condition.Children.Add(condition);
				if (WrapPanel_Condition.Children.Count > 0)
					ScrollViewer_Condition.ScrollToRightEnd();
				CheckConditionEmpty();
			}
		}
		#endregion

		#region //扩展条件
		private void Button_AddCodeCondition_Click_1(object sender, RoutedEventArgs e)
		{
			// The dialog starts with no existing condition to edit, and the new condition comes
			// back through win.Condition when the dialog returns true.
			ExtendConditionEditWindow win = new ExtendConditionEditWindow(CurrentPlayType, null);
			win.Owner = Window.GetWindow(this);
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			if (win.ShowDialog() == true)
			{
				DataGroupPart_ExtendCondition condition = win.Condition;
				// Non-pro users keep the added condition but cannot edit it afterwards.
				if (!_isPro) condition.CanConditionEdit = false;
				this.WrapPanel_Condition.Children.Add(condition);
				condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
				if (WrapPanel_Condition.Children.Count > 0)
					ScrollViewer_Condition.ScrollToRightEnd();
				CheckConditionEmpty();
			}
		}
		#endregion

		#region //指标
		private void Button_AddNormGroup_Click(object sender, RoutedEventArgs e)
		{
			// A click on the SplitButton_AddZXPaiChu control itself adds a preset condition
			// directly, without a dialog. Any other source, such as a submenu item, opens the
			// editor window instead.
			if (e.OriginalSource == SplitButton_AddZXPaiChu)
			{
				DataGroupPart_NormGroupCondition condition = new DataGroupPart_NormGroupCondition(this.CurrentPlayType);
				condition.ConditionTitle = "直选排除";
				condition.GroupLuoJi = 3;
				if (!_isPro) condition.CanConditionEdit = false;
				// The preset is built as the same XML shape a saved condition has: one
				// Norm_Condition per play-type number name, in NumberIndexs order. LoadXml then
				// reads it as if it were a saved condition.
				var xele = new XElement("NormGroupCondition");
				foreach (var index in CurrentPlayType.NumberIndexs)
				{
					xele.Add(new XElement("Norm_Condition", new XAttribute("Norm", CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name)));
				}
				condition.LoadXml(xele);
				this.WrapPanel_Condition.Children.Add(condition);
				condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
				if (WrapPanel_Condition.Children.Count > 0)
					ScrollViewer_Condition.ScrollToRightEnd();
				CheckConditionEmpty();
			}
			else
			{
				// The dialog is owned by the host window so it stays modal over this page.
				NormGroupConditionEditWindow win = new NormGroupConditionEditWindow(this.CurrentPlayType);
				win.Owner = Window.GetWindow(this);
				if (win.ShowDialog() == true)
				{
					DataGroupPart_NormGroupCondition condition = win.Condition;
					if (!_isPro) condition.CanConditionEdit = false;
					this.WrapPanel_Condition.Children.Add(condition);
					condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
					if (WrapPanel_Condition.Children.Count > 0)
						ScrollViewer_Condition.ScrollToRightEnd();
					CheckConditionEmpty();
				}
			}
		}
		#endregion

		private void NormListPresenter_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Clicking a group node gives a selection that is not a ListItemModel, so only leaf
			// norm items get past these checks.
			ListItemModel selectedItem = NormListPresenter.SelectedItem as ListItemModel;
			if (selectedItem == null)
				return;
			LotteryDataNorm seletedNorm = selectedItem.Header as LotteryDataNorm;
			if (seletedNorm == null)
				return;
			DataGroupPart_NormCondition condition = new DataGroupPart_NormCondition(seletedNorm, ConditionPresentType.Auto);
			// The number-selection window waits for Loaded so that the condition is already in the
			// visual tree when it opens.
			condition.Loaded += new RoutedEventHandler(condition_Loaded);
			condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
			this.WrapPanel_Condition.Children.Add(condition);
			CheckConditionEmpty();
			if (WrapPanel_Condition.Children.Count > 0)
				ScrollViewer_Condition.ScrollToRightEnd();
		}

		/// <summary>
		/// Every condition type added by this page raises OnAskDelete with itself as the sender, so
		/// one handler serves all of them.
		/// </summary>
		private void condition_OnAskDelete(object sender, EventArgs e)
		{
			UIElement condition = sender as UIElement;
			this.WrapPanel_Condition.Children.Remove(condition);
			CheckConditionEmpty();
		}

		void condition_Loaded(object sender, RoutedEventArgs e)
		{
			var cd = sender as DataGroupPart_NormCondition;
			if (cd != null)
			{
				// Unsubscribing matters because WPF can raise Loaded again when the control
				// re-enters the visual tree, and this keeps the selection window to the first load
				// only.
				cd.Loaded -= new RoutedEventHandler(condition_Loaded);
				cd.ShowNumberSelectWindow();
			}
		}

		private void Button_Clear_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is cleared unless the user answers Yes. The message uses _conditionName, so
			// it matches the page's caption.
			if (RGBMessageBox.Show("确定要清空" + _conditionName + "吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.YesNo) == RGBMesResult.Yes)
			{
				ClearCondition();
				CheckConditionEmpty();
			}
		}

		#region
		private void Init()
		{
			// Non-pro mode leaves only the output and norm-list paths visible. SetConfig still
			// restores every condition kind.
			if (!_isPro)
			{
				this.SplitButton_AddNormGroup.Visibility = Visibility.Collapsed;
				this.SplitButton_AddDuanZuCondition.Visibility = Visibility.Collapsed;
				this.Button_AddCodeCondition.Visibility = Visibility.Collapsed;
				this.Button_Clear.Visibility = Visibility.Collapsed;
			}
			// Play types with a single number lose the norm-group submenu, output and break-group
			// buttons. The output and break-group menus would list only groups that have more than
			// one index anyway.
			if (CurrentPlayType != null && CurrentPlayType.NumberIndexs.Count == 1)
			{
				this.SplitButton_AddNormGroup.Items.Clear();
				this.SplitButton_AddOutputCondition.Visibility = Visibility.Collapsed;
				this.SplitButton_AddDuanZuCondition.Visibility = Visibility.Collapsed;
			}
			TextBlock_ClearTitle.Text = "清空" + _conditionName;
			TextBlock_RongCuoTitle.Text = _conditionName + "容错";
			// Running this before the other init steps puts the fixed number-range panels first in
			// the wrap panel.
			if (_addDMCondition)
				InitDMCondition();
			UpdateShowNormList();
			InitOutputCondition();
			InitDuanZuCondition();
		}

		/// <summary>
		/// Returns early when the values across all numbers span exactly as many values as the play
		/// type has numbers. For example, numbers ranging 0..4 give a span of 5, so a five-number
		/// play gets no panels.
		/// </summary>
		private void InitDMCondition()
		{
			int itemCount = CurrentPlayType.NumberIndexs.Count;
			if ((CoreApp.Current.CurrentLotteryInfo.NumberInfos.Max(x => x.MaxValue) - CoreApp.Current.CurrentLotteryInfo.NumberInfos.Min(x => x.MinValue) + 1 == itemCount))
				return;
			_numberRangeItems = new List<DataGroupPart_NumberRange>();
			foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
			{
				// A group qualifies once any of its indexes belongs to the play type. The break
				// stops scanning at the first match.
				bool flag = false;
				foreach (var index in item.Value)
				{
					if (CurrentPlayType.NumberIndexs.Contains(index))
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					string group = item.Key;
					// A group with five indexes gets three panels (DanMa, TuoDan, ShaMa). A
					// single-index group gets only the ShaMa panel.
					if (item.Value.Count > 1)//大于1个球才需要胆码
					{
						DataGroupPart_NumberRange dataGroupPart_NumberRange1 = new DataGroupPart_NumberRange(CurrentPlayType, group, RangeType.DanMa, ConditionPresentType.Chart);//胆码
						_numberRangeItems.Add(dataGroupPart_NumberRange1);
						this.WrapPanel_Condition.Children.Add(dataGroupPart_NumberRange1);
						DataGroupPart_NumberRange dataGroupPart_NumberRange5 = new DataGroupPart_NumberRange(CurrentPlayType, group, RangeType.TuoDan, ConditionPresentType.Chart);//托码
						_numberRangeItems.Add(dataGroupPart_NumberRange5);
						this.WrapPanel_Condition.Children.Add(dataGroupPart_NumberRange5);
					}
					DataGroupPart_NumberRange dataGroupPart_NumberRange2 = new DataGroupPart_NumberRange(CurrentPlayType, group, RangeType.ShaMa, ConditionPresentType.Chart);//杀号
					_numberRangeItems.Add(dataGroupPart_NumberRange2);
					this.WrapPanel_Condition.Children.Add(dataGroupPart_NumberRange2);
				}
			}
		}

		private void InitOutputCondition()
		{
			foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
			{
				// Groups with one index are skipped entirely, even if the play uses that index.
				if (item.Value.Count > 1) //大于1个球才需要输出
				{
					bool flag = false;
					foreach (var index in item.Value)
					{
						if (CurrentPlayType.NumberIndexs.Contains(index))
						{
							flag = true;
							break;
						}
					}
					if (flag)
					{
						string group = item.Key;
						// A blank-named group gets no submenu item. Its key goes on the split
						// button's own Tag, so clicking the top-level button adds a condition for
						// it. A later blank group would overwrite that Tag.
						if (string.IsNullOrWhiteSpace(group))
						{
							SplitButton_AddOutputCondition.Tag = group;
							continue;
						}
						SplitMenuItem mi = new SplitMenuItem();
						mi.Header = group + "出号设置";
						mi.Tag = group;
						this.SplitButton_AddOutputCondition.Items.Add(mi);
					}
				}
			}
		}
		private void InitDuanZuCondition()
		{
			foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
			{
				// Same selection rules as InitOutputCondition, with a blank-named group landing on
				// SplitButton_AddDuanZuCondition's Tag.
				if (item.Value.Count > 1) //大于1个球才需要断组
				{
					bool flag = false;
					foreach (var index in item.Value)
					{
						if (CurrentPlayType.NumberIndexs.Contains(index))
						{
							flag = true;
							break;
						}
					}
					if (flag)
					{
						string group = item.Key;
						if (string.IsNullOrWhiteSpace(group))
						{
							SplitButton_AddDuanZuCondition.Tag = group;
							continue;
						}
						SplitMenuItem mi = new SplitMenuItem();
						mi.Header = group + "断组设置";
						mi.Tag = group;
						this.SplitButton_AddDuanZuCondition.Items.Add(mi);
					}
				}
			}
		}

		private void OnNormManager_NormsCollectionChanged()
		{
			// The list must be rebuilt first, because RemoveInvalidNormCondition checks the panel
			// against the new _normList.
			UpdateShowNormList();
			RemoveInvalidNormCondition();
		}

		private void UpdateShowNormList()
		{
			List<LotteryDataNorm> list = CoreApp.CurApp.CurClient.NormManager.GetDataNormList();
			this._normList = new List<ListItemModel>(list.Count);
			foreach (var item in list)
			{
				// Only norms whose check returns Result 1 for this play type are offered. Any
				// other result hides the norm.
				if (CoreApp.CurApp.CurClient.NormManager.CheckNormForPlayType(item, CurrentPlayType).Result == 1)
				{
					this._normList.Add(new ListItemModel()
					{
						Icon = "/ZalvaNex.CP.App.Style;Component/Images/Norm.png",
						IconVisibility = Visibility.Visible,
						Header = item,
						Discription = (string.IsNullOrWhiteSpace(item.Tip) ? "" : item.Tip + "\n") + "点击此指标将添加到右边的组号条件面板中。",
						CanExecuteCommand = false
					});
				}
			}

			// Both the dictionary and the tree items are reset, so repeated calls replace the
			// nodes instead of adding duplicates.
			this._groupNormView = new Dictionary<string, ICollectionView>();
			this.NormListPresenter.Items.Clear();
			// LINQ grouping yields each distinct Group once, in order of first appearance, so each
			// Add below gets a new key.
			foreach (var groupItems in from x in _normList group x by (x.Header as LotteryDataNorm).Group)
			{
				RGBTreeViewItem gudBlockItem = new RGBTreeViewItem() { Header = groupItems.Key };
				this._groupNormView.Add(groupItems.Key, CollectionViewSource.GetDefaultView(groupItems.ToList()));
				gudBlockItem.BindGlobalResource(RGBTreeViewItem.HeaderTemplateProperty, "FolderTemplate");
				gudBlockItem.BindGlobalResource(RGBTreeViewItem.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
				gudBlockItem.BindGlobalResource(RGBTreeViewItem.ItemTemplateProperty, "AddedListBoxItemTemplate");
				gudBlockItem.ItemsSource = this._groupNormView[groupItems.Key];
				this.NormListPresenter.Items.Add(gudBlockItem);
			}
		}

		private void RemoveInvalidNormCondition()
		{
			List<UIElement> removeCds = new List<UIElement>();
			// Removals are collected first, because changing Children while enumerating it would
			// throw.
			foreach (UIElement item in WrapPanel_Condition.Children)
			{
				if (item is DataGroupPart_NormCondition)
				{
					// A norm condition stays only while its Norm matches some Header in the
					// rebuilt list. Other condition kinds are never removed here.
					if (_normList.FirstOrDefault(x => x.Header == (item as DataGroupPart_NormCondition).Norm) == null)
						removeCds.Add(item);
				}
			}
			foreach (UIElement item in removeCds)
			{
				WrapPanel_Condition.Children.Remove(item);
			}
			CheckConditionEmpty();
		}

		private void CheckConditionEmpty()
		{
			// The border and the tip are shown together only when the panel has no children at
			// all; number-range panels also count as children.
			if (WrapPanel_Condition.Children.Count == 0)
			{
				this.Border_Condition.Visibility = Visibility.Visible;
				this.EmptyTip.Visibility = Visibility.Visible;
			}
			else
			{
				this.Border_Condition.Visibility = Visibility.Collapsed;
				this.EmptyTip.Visibility = Visibility.Collapsed;
			}
		}

		private void ResetConditionPanel()
		{
			List<UIElement> removeElements = new List<UIElement>();
			foreach (UIElement item in WrapPanel_Condition.Children)
			{
				// Number-range panels are kept but re-enabled and emptied. Every other child is
				// queued for removal after the loop.
				DataGroupPart_NumberRange cd = item as DataGroupPart_NumberRange;
				if (cd == null)
					removeElements.Add(item);
				else
				{
					cd.IsConditionEnabled = true;
					cd.Value = "";
				}
			}
			foreach (UIElement item in removeElements)
			{
				WrapPanel_Condition.Children.Remove(item);
			}
		}

		private string GetGroupName(List<string> norms)
		{
			// With a single number group, its key is returned without checking the names.
			if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 1)
				return CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.First();
			foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
			{
				List<string> numbers = new List<string>(item.Value.Count);
				foreach (var index in item.Value)
				{
					numbers.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name);
				}
				bool isInclude = true;
				// The first group whose number names include every name in norms wins. An empty
				// norms list therefore matches the first group, and null is returned when no group
				// contains them all.
				foreach (var name in norms)//这里省略了一个指标属于多个号码组的情况，绝大多数情况不可能出现这种情况
				{
					if (!numbers.Contains(name))
					{
						isInclude = false;
						break;
					}
				}
				if (isInclude)
					return item.Key;
			}
			return null;
		}
		#endregion

		#region IGroupPage 成员

		public ObjectResult GetConfig()
		{
			ObjectResult or = new ObjectResult(0, null);
			XElement xele = new XElement(EXTEND_GROUP);
			// The tolerance editors' values are cast to int before being stored as attributes.
			int rc = (int)NumberEditor_RongCuo.Value;
			int mrc = (int)NumberEditor_RongCuo_0.Value;
			xele.Add(new XAttribute("RongCuo", rc));
			xele.Add(new XAttribute("MinRongCuo", mrc));
			// Every panel child is cast to IGroupCondition, and the children's XML is appended in
			// panel order, so SetConfig restores them in that order.
			foreach (IGroupCondition item in WrapPanel_Condition.Children)
			{
				var xe = item.ToXml();
				xele.Add(xe);
			}
			or.Result = 1;
			or.Data = xele;
			return or;
		}

		public void SetConfig(XElement config)
		{
			// Clearing first resets the number-range panels and removes everything else, so a null
			// config leaves the page empty with zero tolerance.
			ClearCondition();
			if (config == null) return;
			XAttribute minRCAttri = config.Attribute("MinRongCuo");
			if (minRCAttri != null)
				NumberEditor_RongCuo_0.Value = Convert.ToInt32(minRCAttri.Value);
			XAttribute rcAttri = config.Attribute("RongCuo");
			if (rcAttri != null)
				NumberEditor_RongCuo.Value = Convert.ToInt32(rcAttri.Value);
			// Children are dispatched by element name, and names matching no branch are ignored.
			foreach (XElement xl in config.Elements())
			{
				if (xl.Name == "Norm_Condition")
				{
					string normName = xl.Attribute("Norm").Value;
					ListItemModel item = _normList.FirstOrDefault(x => (x.Header as LotteryDataNorm).Name == normName);
					// A saved norm that is no longer offered for this play type is dropped without
					// notice.
					if (item != null)
					{
						DataGroupPart_NormCondition condition = new DataGroupPart_NormCondition(item.Header as LotteryDataNorm, ConditionPresentType.Auto);
						condition.LoadXml(xl);
						condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
						this.WrapPanel_Condition.Children.Add(condition);
					}
					continue;
				}
				if (xl.Name == "NumberRangeItem")
				{
					// Saved range data goes into the matching pre-created panel, found by Group
					// and by the RangeType name as text. Without a match, the element is ignored.
					DataGroupPart_NumberRange condition = _numberRangeItems.FirstOrDefault(x => x.Group == xl.Attribute("Group").Value && x.RangeType.ToString() == xl.Attribute("RangeType").Value);
					if (condition != null)
						condition.LoadXml(xl);
					continue;
				}
				if (xl.Name == "NormGroupCondition")
				{
					DataGroupPart_NormGroupCondition condition = new DataGroupPart_NormGroupCondition(this.CurrentPlayType);
					if (!_isPro) condition.CanConditionEdit = false;
					condition.LoadXml(xl);
					condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
					this.WrapPanel_Condition.Children.Add(condition);
					continue;
				}
				if (xl.Name == "OutputSetting")
				{
					// The group starts empty, and LoadXml may fill it from the XML. If it is still
					// null afterwards, the first group in NumberGroups is used.
					DataGroupPart_OutputCondition condition = new DataGroupPart_OutputCondition(this.CurrentPlayType, "");
					condition.LoadXml(xl);
					if (condition.NumberGroup == null)
						condition.NumberGroup = CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.First();
					condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
					this.WrapPanel_Condition.Children.Add(condition);
					continue;
				}
				if (xl.Name == "DuanZuSetting")
				{
					// Same group fallback as for OutputSetting.
					DataGroupPart_DuanZuCondition condition = new DataGroupPart_DuanZuCondition(this.CurrentPlayType, "");
					condition.LoadXml(xl);
					if (condition.NumberGroup == null)
						condition.NumberGroup = CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.First();
					condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
					this.WrapPanel_Condition.Children.Add(condition);
					continue;
				}
				if (xl.Name == "Extend_Condition")
				{
					DataGroupPart_ExtendCondition condition = new DataGroupPart_ExtendCondition(this.CurrentPlayType);
					if (!_isPro) condition.CanConditionEdit = false;
					condition.LoadXml(xl);
					condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
					this.WrapPanel_Condition.Children.Add(condition);
					continue;
				}
			}
			CheckConditionEmpty();
		}

		public ObjectResult GetFunctionMetadata()
		{
			ObjectResult or = new ObjectResult(0, null);
			List<string> mds = new List<string>(WrapPanel_Condition.Children.Count);
			// Disabled conditions are skipped. A Result of -1 stops at once and reports the
			// condition's title with its remarks, while a Result of 0 adds nothing.
			foreach (IGroupCondition item in WrapPanel_Condition.Children)
			{
				if (item.IsConditionEnabled)
				{
					var exp = item.Expression;
					if (exp.Result == -1)
					{
						or.Result = -1;
						or.Remarks = item.ConditionTitle + "：" + exp.Remarks;
						return or;
					}
					if (exp.Result != 0)
						mds.Add(exp.Data.ToString());
				}
			}
			// With no collected expressions, the result keeps Result 0 and null Data.
			if (mds.Count > 0)
			{
				var rc = (int)NumberEditor_RongCuo.Value;
				var mrc = (int)NumberEditor_RongCuo_0.Value;
				// With zero tolerance, the raw expression list is returned unchanged.
				if (rc == 0)
				{
					or.Result = 1;
					or.Data = mds;
				}
				else
				{
					// Three expressions a, b and c with rc 1 and mrc 0 give 范围(相加(a,b,c),2,3),
					// using the expressions joined by ToSplitString with a comma. A single
					// expression skips 相加 and gives 范围(a,1-rc,1-mrc).
					StringBuilder sb = new StringBuilder();
					sb.Append("范围(");
					if (mds.Count > 1)
						sb.Append("相加(");
					sb.Append(mds.ToSplitString( ","));
					if (mds.Count > 1)
						sb.Append(")");
					sb.Append(",");
					sb.Append(mds.Count - rc);
					sb.Append(",");
					sb.Append(mds.Count - mrc);
					sb.Append(")");
					or.Result = 1;
					or.Data = new List<string>() { sb.ToString() };
				}
			}
			return or;
		}
		/// <summary>
		/// 增加条件
		/// </summary>
		/// <param name="condition"></param>
		public void AddCondition(IGroupCondition condition)
		{
			// Callers supply an IGroupCondition that is also a UIElement. It gets the same delete
			// handling as the page's own conditions.
			this.WrapPanel_Condition.Children.Add(condition as UIElement);
			condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
			if (WrapPanel_Condition.Children.Count > 0)
				ScrollViewer_Condition.ScrollToRightEnd();
			CheckConditionEmpty();
		}
		/// <summary>
		/// 清空所有条件
		/// </summary>
		public void ClearCondition()
		{
			// Both tolerance editors go back to zero before the panel is reset.
			this.NumberEditor_RongCuo_0.Value = 0;
			this.NumberEditor_RongCuo.Value = 0;
			ResetConditionPanel();
			CheckConditionEmpty();
		}

		public bool IsFrozen { get; set; }

		#endregion

		public void ApplyChangedGlobalInfo()
		{

		}

		public void Release()
		{

		}

		public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
		{
			// Only norm-collection changes are handled. Every other change type is ignored.
			if (changeType == GlobalInfoType.NormsCollectionChange)
			{
				OnNormManager_NormsCollectionChanged();
			}
		}
	}
}
