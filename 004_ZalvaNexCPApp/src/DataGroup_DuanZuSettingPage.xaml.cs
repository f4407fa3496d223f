/*
 * A page where the user builds a list of 断组 conditions per number group, shown in a wrap panel,
 * plus two tolerance editors. The constructor creates one add button for each number group that
 * has more than one member and shares an index with the play type. Clicking a button opens an edit
 * dialog, and the condition it returns is appended and wired for self-deletion. GetConfig and
 * SetConfig round-trip the tolerances and conditions through a DuanZu_Group XML element.
 * GetFunctionMetadata joins the enabled, non-blank condition expressions into one expression
 * string. CheckConditionEmpty runs after every change to the panel to toggle the empty-state
 * visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
	/// <summary>
	/// DataGroupSettingPage.xaml的交互逻辑
	/// </summary>
	public partial class DataGroup_DuanZuSettingPage : UserControl, IGroupPage
	{
		public DataGroup_DuanZuSettingPage(LotteryPlayType playType)
		{
			this.InitializeComponent();

			// CurrentPlayType must be assigned before InitForCurrentPlayType, because the button
			// filter reads its NumberIndexs.
			CurrentPlayType = playType;
			InitForCurrentPlayType();
		}

		public LotteryPlayType CurrentPlayType { get; private set; }

		private void Button_Add_Click(object sender, RoutedEventArgs e)
		{
			var numberInfosGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
			var button = sender as Button;
			// The Tag holds the number group key set in InitForCurrentPlayType.
			string numberGroup = button.Tag.ToString();
			var infos = new List<LotteryNumberInfo>();
			// Only indexes that are in both this group and the play type contribute to the value
			// range.
			foreach (var index in numberInfosGroups[numberGroup])
			{
				if (CurrentPlayType.NumberIndexs.Contains(index))
				{
					infos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
				}
			}

			// The dialog's range spans all collected numbers: for example, ranges 0–9 and 1–11
			// give a minimum of 0 and a maximum of 11.
			DuanZuSettingEditWindow wind = new DuanZuSettingEditWindow(CurrentPlayType, infos.Min(x => x.MinValue), infos.Max(x => x.MaxValue), numberGroup, null);
			wind.Owner = Window.GetWindow(this);
			wind.Title = numberGroup + "断组设置";
			wind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			bool? r = wind.ShowDialog();
			if (r == true && r != null)
			{
				var condition = wind.Condition;
				// Subscribing lets the condition ask this page to remove it through
				// condition_OnAskDelete.
				condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
				WrapPanel_Condition.Children.Add(condition);
				if (WrapPanel_Condition.Children.Count != 0)
				{
					// Scrolls so the newly appended condition is visible.
					ScrollViewer_Condition.ScrollToRightEnd();
				}
				CheckConditionEmpty();
			}
		}

		void condition_OnAskDelete(object sender, EventArgs e)
		{
			var condi = sender as DataGroupPart_DuanZuCondition;
			WrapPanel_Condition.Children.Remove(condi);
			CheckConditionEmpty();
		}

		private void Button_Clear_Click(object sender, RoutedEventArgs e)
		{
			// The Retry button acts as the confirmation; only that result clears the panel.
			var result = RGBMessageBox.Show("确定要清除所有断组设置吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.RetryCancel);
			if (result == RGBMesResult.Retry)
			{
				WrapPanel_Condition.Children.Clear();
				CheckConditionEmpty();
			}
		}

		void CheckConditionEmpty()
		{
			// The border and the tip are shown together when no conditions exist and collapsed
			// together otherwise.
			if (WrapPanel_Condition.Children.Count == 0)
			{
				Border_Condition.Visibility = Visibility.Visible;
				EmptyTip.Visibility = Visibility.Visible;
			}
			else
			{
				Border_Condition.Visibility = Visibility.Collapsed;
				EmptyTip.Visibility = Visibility.Collapsed;
			}
		}

		void InitForCurrentPlayType()
		{
			var numberInfosGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
			StackPanel_Tools.Children.Clear();
			foreach (var numberInfo in numberInfosGroups)
			{
				// Single-member groups get no add button.
				if (numberInfo.Value.Count > 1)
				{
					bool isContains = false;
					foreach (var index in numberInfo.Value)
					{
						if (CurrentPlayType.NumberIndexs.Contains(index))
						{
							isContains = true;
							break;
						}
					}
					if (isContains)
					{
						var key = numberInfo.Key;
						var button = new Button() { IsTabStop = false, Margin = new Thickness(3, 2, 3, 3), Content = "添加" + key + "断组设置", Tag = key };
						button.BindGlobalResource(Button.StyleProperty, "MenuButtonStyle");
						button.ContentTemplate = Resources["AddButtonDataTemplate"] as DataTemplate;
						button.Click += new RoutedEventHandler(Button_Add_Click);
						StackPanel_Tools.Children.Add(button);
					}
				}
			}
		}

		public ObjectResult GetConfig()
		{
			// Result is always 1 here. Attributes hold both tolerances, and each panel child adds
			// its own XML in panel order.
			ObjectResult result = new ObjectResult();
			XElement element = new XElement("DuanZu_Group");
			var rongcuo = (int)NumberEditor_RongCuo.Value;
			var minrongcuo = (int)NumberEditor_RongCuo_0.Value;
			element.Add(new XAttribute("RongCuo", rongcuo));
			element.Add(new XAttribute("MinRongCuo", minrongcuo));
			foreach (DataGroupPart_DuanZuCondition child in WrapPanel_Condition.Children)
			{
				var sub = child.ToXml();
				element.Add(sub);
			}

			result.Result = 1;
			result.Data = element;
			return result;
		}

		public void SetConfig(XElement config)
		{
			// Resetting first means a null config leaves an empty page with both tolerances at
			// zero.
			ClearCondition();

			if (config == null)
			{
				return;
			}
			XAttribute att = config.Attribute("MinRongCuo");
			if (att != null)
			{
				NumberEditor_RongCuo_0.Value = Convert.ToInt32(att.Value);
			}
			att = config.Attribute("RongCuo");
			if (att != null)
			{
				NumberEditor_RongCuo.Value = Convert.ToInt32(att.Value);
			}
			DataGroupPart_DuanZuCondition condition;
			foreach (XElement xmlns in config.Elements("DuanZuSetting"))
			{
				condition = new DataGroupPart_DuanZuCondition(CurrentPlayType, string.Empty);
				condition.LoadXml(xmlns);
				// A condition without a group falls back to the first key in NumberGroups.
				if (condition.NumberGroup == null)
				{
					condition.NumberGroup = CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.First();
				}
				condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
				WrapPanel_Condition.Children.Add(condition);
			}
			CheckConditionEmpty();
		}

		public ObjectResult GetFunctionMetadata()
		{
			ObjectResult result = new ObjectResult();
			List<string> exprs = new List<string>(WrapPanel_Condition.Children.Count);
			foreach (DataGroupPart_DuanZuCondition cond in WrapPanel_Condition.Children)
			{
				if (cond.IsConditionEnabled && !string.IsNullOrWhiteSpace(cond.Expression.Data))
				{
					exprs.Add(cond.Expression.Data);
				}
			}
			// With no usable expression, Result is 0 and Data is left unset.
			if (exprs.Count == 0)
			{
				result.Result = 0;
				return result;
			}

			var rc = (int)NumberEditor_RongCuo.Value;
			var xrrc = (int)NumberEditor_RongCuo_0.Value;

			// With zero tolerance, a single expression is emitted bare and several are wrapped, so
			// A and B become 并(A,B).
			if (rc == 0)
			{
				//并("Tail=1","Tail=2")
				StringBuilder sb = new StringBuilder();
				if (exprs.Count > 1)
				{
					sb.Append("并(");
				}
				sb.Append(exprs.ToSplitString(","));
				if (exprs.Count > 1)
				{
					sb.Append(")");
				}
				result.Result = 1;
				result.Data = sb.ToString();
			}
			else
			{
				// Otherwise the joined expressions are wrapped in a range with bounds of count
				// minus each tolerance. For example, three expressions with RongCuo 1 and
				// MinRongCuo 2 give 范围(相加(A,B,C),2,1).
				StringBuilder sb = new StringBuilder();
				sb.Append("范围(");
				if (exprs.Count > 1)
				{
					sb.Append("相加(");
				}
				sb.Append(exprs.ToSplitString(","));
				if (exprs.Count > 1)
				{
					sb.Append(")");
				}
				sb.Append(",");
				sb.Append(exprs.Count - rc);
				sb.Append(",");
				sb.Append(exprs.Count - xrrc);
				sb.Append(")");
				result.Result = 1;
				result.Data = sb.ToString();
			}

			return result;
		}

		public void AddCondition(IGroupCondition condition)
		{
			// Conditions of any other type are ignored without error.
			var duanZuCondition = condition as DataGroupPart_DuanZuCondition;
			if (duanZuCondition == null)
			{
				return;
			}
			duanZuCondition.OnAskDelete += new EventHandler(condition_OnAskDelete);
			WrapPanel_Condition.Children.Add(duanZuCondition);
			CheckConditionEmpty();
		}

		public void ClearCondition()
		{
			// Both tolerance editors return to zero along with the condition list.
			this.NumberEditor_RongCuo_0.Value = 0;
			this.NumberEditor_RongCuo.Value = 0;
			WrapPanel_Condition.Children.Clear();
			CheckConditionEmpty();
		}

		/// <summary>
		/// These IGroupPage members have empty bodies here, so calling them changes nothing on this
		/// page.
		/// </summary>
		public void ApplyChangedGlobalInfo()
		{
		}

		public bool IsFrozen { get; set; }

		public void Release()
		{
		}

		public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
		{
		}
	}
}
