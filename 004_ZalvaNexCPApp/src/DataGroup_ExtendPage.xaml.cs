/*
 * Lets the user build a list of named group-expression conditions plus a RongCuo number.
 * Conditions come from ExtendConditionEditWindow or, through AddCondition, from a data plan. Each
 * one is wrapped in a ListItemModelExtend whose Header holds the LotteryDataExtendCondition and
 * whose two commands delete or edit it. The shared _allConditions collection is the list's
 * ItemsSource, so every add, remove or clear shows at once. GetConfig and SetConfig save and
 * restore the list and RongCuo as XML, and GetFunctionMetadata joins the conditions' expressions
 * into one expression string.
 */
namespace ZalvaNex.CP.App
{
    using ZalvaNex;
    using ZalvaNex.Controls;
    using ZalvaNex.Controls.DataModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Xml.Linq;

    public partial class DataGroup_ExtendPage : UserControl, IGroupPage, IPage
    {
        /// <summary>
        /// Every item's Header is expected to be a LotteryDataExtendCondition; the name check,
        /// config and metadata code cast it without a type test.
        /// </summary>
        private ObservableCollection<ListItemModelExtend> _allConditions;

        public DataGroup_ExtendPage()
        {
            this._allConditions = new ObservableCollection<ListItemModelExtend>();
            this.InitializeComponent();
            // For ServiceState 0, 1 or 2 the Add button is hidden and the items use the
            // ExtendConditionTemplate2 layout instead.
            if ((CoreClient.Current.ServiceState <= 2) && (CoreClient.Current.ServiceState >= 0))
            {
                this.Button_Add.Visibility = Visibility.Collapsed;
                this.FilterContainer.ItemTemplate = base.Resources["ExtendConditionTemplate2"] as DataTemplate;
            }
            this.FilterContainer.ItemsSource = this._allConditions;
        }

        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            // A null condition asks the dialog for a new one; CheckConditionName is passed so the
            // dialog can reject a name that is already used.
            ExtendConditionEditWindow window = new ExtendConditionEditWindow(null, new Func<string, LotteryDataExtendCondition, bool>(this.CheckConditionName));
            window.Owner = Window.GetWindow(this);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? nullable = window.ShowDialog();
            // True only when the dialog returned true; false or null (closed) adds nothing.
            if (nullable.GetValueOrDefault() && nullable.HasValue)
            {
                LotteryDataExtendCondition condition = window.Condition;
                // Command is bound to delete and Command2 to edit; both handlers take the item
                // itself as the parameter.
                ListItemModelExtend extend = new ListItemModelExtend {
                    IconVisibility = Visibility.Visible,
                    Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                    Header = condition,
                    CanExecuteCommand = true,
                    Command = new ActionCommand(new Action<object>(this.CallDeleteCommand), null),
                    Command2 = new ActionCommand(new Action<object>(this.CallEditCommand), null)
                };
                ListItemModelExtend item = extend;
                this._allConditions.Add(item);
                this.FilterContainer.SelectedItem = item;
            }
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared only after the user answers Yes.
            if (RGBMessageBox.Show("确定要清除所有高级组号条件吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.YesNo) == RGBMesResult.Yes)
            {
                this._allConditions.Clear();
            }
        }

        /// <summary>
        /// Ignores any parameter that is not a list item or whose Header is not a condition.
        /// </summary>
        private void CallEditCommand(object p)
        {
            if (p is ListItemModelExtend)
            {
                LotteryDataExtendCondition condition = (p as ListItemModelExtend).Header as LotteryDataExtendCondition;
                if (condition != null)
                {
                    ExtendConditionEditWindow window = new ExtendConditionEditWindow(condition, new Func<string, LotteryDataExtendCondition, bool>(this.CheckConditionName)) {
                        Owner = Window.GetWindow(this),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    // The dialog result is not checked and the item is not replaced here; the
                    // dialog gets the existing condition object.
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Removes by reference, so only the exact item passed in is taken out of the list.
        /// </summary>
        private void CallDeleteCommand(object p)
        {
            if (!(p is ListItemModelExtend))
            {
                return;
            }
            this._allConditions.Remove(p as ListItemModelExtend);
        }

        /// <summary>
        /// Returns true when no other item has this name. The condition being edited is skipped by
        /// reference, so keeping its own name is allowed; with an empty list the result is true.
        /// </summary>
        private bool CheckConditionName(string name, LotteryDataExtendCondition condition)
        {
            return ((from x in this._allConditions
                where (x.Header != condition) && ((x.Header as LotteryDataExtendCondition).Name == name)
                select x).FirstOrDefault<ListItemModelExtend>() == null);
        }

        /// <summary>
        /// Result is always 1. Children come from each condition's ToXml, while SetConfig reads
        /// back only children named Extend_Condition.
        /// </summary>
        public ObjectResult GetConfig()
        {
            ObjectResult objectResult = new ObjectResult();
            XElement content = new XElement("Extend_Group");
            // The editor value is truncated to an int before it is written.
            int num = (int) this.NumberEditor_RongCuo.Value;
            content.Add(new XAttribute("RongCuo", num));
            foreach (ListItemModelExtend extend in this._allConditions)
            {
                LotteryDataExtendCondition condition = extend.Header as LotteryDataExtendCondition;
                XElement child = condition.ToXml();
                content.Add(child);
            }
            objectResult.Result = 1;
            objectResult.Data = content;
            return objectResult;
        }

        /// <summary>
        /// Result is 0 with no Data when there are no conditions; otherwise Data is the combined
        /// expression.
        /// </summary>
        public ObjectResult GetFunctionMetadata()
        {
            ObjectResult result = new ObjectResult();
            List<string> list = new List<string>(this._allConditions.Count);
            foreach (ListItemModelExtend extend in this._allConditions)
            {
                LotteryDataExtendCondition condition = extend.Header as LotteryDataExtendCondition;
                string item = condition.Value;
                list.Add(item);
            }
            if (list.Count == 0)
            {
                result.Result = 0;
                return result;
            }
            int num = (int) this.NumberEditor_RongCuo.Value;
            // With RongCuo 0, one condition gives its value unchanged and several give 并(A,B,...),
            // with the values joined by ToSplitString using a comma.
            if (num == 0)
            {
                StringBuilder builder = new StringBuilder();
                // The wrapper is added only for two or more values.
                if (list.Count > 1)
                {
                    builder.Append("并(");
                }
                builder.Append(list.ToSplitString(","));
                if (list.Count > 1)
                {
                    builder.Append(")");
                }
                result.Result = 1;
                result.Data = builder.ToString();
                return result;
            }
            // With RongCuo set, three values A,B,C and RongCuo 1 give 大等于(相加(A,B,C),2), the last
            // number being 3 - 1. A single value is returned bare and RongCuo has no effect.
            StringBuilder builder2 = new StringBuilder();
            if (list.Count > 1)
            {
                builder2.Append("大等于(相加(");
            }
            builder2.Append(list.ToSplitString(","));
            if (list.Count > 1)
            {
                builder2.Append("),");
                builder2.Append(list.Count - num);
                builder2.Append(")");
            }
            result.Result = 1;
            result.Data = builder2.ToString();
            return result;
        }

        /// <summary>
        /// Does nothing for a null plan, and adds nothing when the norm check fails.
        /// </summary>
        public void AddCondition(IDataPlan plan, DMSMObject data)
        {
            if (plan != null)
            {
                string groupExpression = plan.GetGroupExpression(data);
                string baseName = plan.Name;
                string name = baseName;
                // Picks the first free name: if P and P_2 are taken, a plan named P becomes P_3.
                for (int i = 2; this._allConditions.Count<ListItemModelExtend>(x => (x.Header as LotteryDataExtendCondition).Name == name) != 0; i++)
                {
                    name = baseName + "_" + i.ToString();
                }
                // On Result 1, Data is taken as the list of norm names the expression depends on
                // and is stored on the condition.
                ObjectResult result = CoreClient.Current.NormManager.CheckNormCode(groupExpression, null);
                List<string> dependencyNormNames = null;
                if (result.Result == 1)
                {
                    dependencyNormNames = result.Data as List<string>;
                }
                else
                {
                    // Shows Data when it is present, otherwise Remarks, and then leaves without
                    // adding anything.
                    RGBMessageBox.Show(((result.Data != null) ? result.Data.ToString() : result.Remarks), result.Remarks, Window.GetWindow(this), RGBMesType.Error);
                    return;
                }
                LotteryDataExtendCondition condition = new LotteryDataExtendCondition {
                    Name = name,
                    Value = groupExpression,
                    DependencyNormNames = dependencyNormNames
                };
                ListItemModelExtend extend = new ListItemModelExtend {
                    IconVisibility = Visibility.Visible,
                    Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                    Header = condition,
                    CanExecuteCommand = true,
                    Command = new ActionCommand(new Action<object>(this.CallDeleteCommand), null),
                    Command2 = new ActionCommand(new Action<object>(this.CallEditCommand), null)
                };
                ListItemModelExtend item = extend;
                this._allConditions.Add(item);
                // The new item is selected so it is the one in view.
                this.FilterContainer.SelectedItem = item;
            }
        }

        public void ApplyChangedGlobalInfo()
        {
        }

        /// <summary>
        /// Unlike the Clear button, this empties the list without asking.
        /// </summary>
        public void ClearCondition()
        {
            this._allConditions.Clear();
        }

        /// <summary>
        /// The list is emptied first, so a null config leaves no conditions but keeps the current
        /// RongCuo value.
        /// </summary>
        public void SetConfig(XElement config)
        {
            this._allConditions.Clear();
            if (config != null)
            {
                XAttribute attribute = config.Attribute("RongCuo");
                // A missing RongCuo attribute resets the editor to 0; Convert.ToInt32 throws
                // FormatException on non-numeric text.
                this.NumberEditor_RongCuo.Value = (attribute == null) ? 0.0 : Convert.ToInt32(attribute.Value);
                // Each condition is rebuilt from its element by LoadXml and wrapped the same way
                // as in Button_Add_Click, but not selected.
                foreach (XElement element in config.Elements("Extend_Condition"))
                {
                    LotteryDataExtendCondition condition = new LotteryDataExtendCondition();
                    condition.LoadXml(element);
                    ListItemModelExtend extend = new ListItemModelExtend {
                        IconVisibility = Visibility.Visible,
                        Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                        Header = condition,
                        CanExecuteCommand = true,
                        Command = new ActionCommand(new Action<object>(this.CallDeleteCommand), null),
                        Command2 = new ActionCommand(new Action<object>(this.CallEditCommand), null)
                    };
                    ListItemModelExtend item = extend;
                    this._allConditions.Add(item);
                }
            }
        }
    }
}
