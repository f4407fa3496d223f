/*
 * Lets the user build a basic group-number filter from two parts: per-group number-range editors
 * and a list of chosen norm conditions with a tolerance value. The constructor hooks play-type and
 * norm-set changes. A play-type change rebuilds both the range editors and the grouped norm tree.
 * A norm-set change rebuilds only the tree. Conditions enter the list through a tree click,
 * AddCondition or SetConfig, and each one gets delete and edit commands. GetConfig and SetConfig
 * turn the page state into XML and back, and GetFunctionMetadata joins both parts into one
 * expression string, using ObjectResult.Result -1 for bad input, 0 for nothing set and 1 for data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using ZalvaNex.Controls;
using System.ComponentModel;
using System.Windows.Data;
using ZalvaNex.Controls.DataModel;

namespace ZalvaNex.CP.App
{
    public partial class DataGroup_BasicPage : UserControl, IGroupPage
    {
        /// <summary>
        /// Holds two range items per shown number group, added in pairs (second constructor
        /// argument 1, then 0). The list is replaced on every InitNumberRangeItems call, and
        /// ClearRangeCondition, GetConfig, SetConfig and GetNumberRangesFunctionMetadata all walk
        /// it in this order.
        /// </summary>
        List<NumberRangeItem> _numberRangeItems = new List<NumberRangeItem>();
        /// <summary>
        /// 全部规格指标列表
        /// </summary>
        List<ListItemModel> _normList;
        /// <summary>
        /// 指标树状列表
        /// </summary>
        Dictionary<string, ICollectionView> _groupNormView;
        /// <summary>
        /// 已选指标列表
        /// </summary>
        ObservableCollection<ListItemModelExtend> _allConditions = new ObservableCollection<ListItemModelExtend>();

        /// <summary>
        /// Subscribes before Init so later changes reach the page. FilterContainer is bound to the
        /// same _allConditions instance, which is only cleared and never reassigned, so the binding
        /// stays valid.
        /// </summary>
        public DataGroup_BasicPage()
        {
            InitializeComponent();

            CoreClient.Current.LotteryManager.CurrentPlayTypeChanged += LotteryManager_CurrentPlayTypeChanged;
            CoreClient.Current.NormManager.NormsCollectionChanged += NormManager_NormsCollectionChanged;
            FilterContainer.ItemsSource = _allConditions;

            Init();
        }

        /// <summary>
        /// Rebuilds range editors and the norm tree for the new play type. New range items start
        /// empty, but entries already in _allConditions are kept.
        /// </summary>
        void LotteryManager_CurrentPlayTypeChanged(object sender, RGBValueChangedEventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Only the norm tree depends on the norm set, so the range editors and their values are
        /// left as they are.
        /// </summary>
        void NormManager_NormsCollectionChanged(object sender, EventArgs e)
        {
            UpdateShowNormList();
        }

        /// <summary>
        /// A click on a norm leaf adds it and then opens its edit dialog. Group folder nodes are
        /// RGBTreeViewItem rather than ListItemModel, so clicks on them stop at the null check.
        /// </summary>
        private void NormListPresenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var node = NormListPresenter.SelectedItem as ListItemModel;
            if (node == null) return;
            CallAddCommand(node);

            // CallAddCommand selects the item it appends, so the selection here is the new
            // condition. Command2 is CallSelectCommand, which shows the modal setting window.
            var addedItem = FilterContainer.SelectedItem as ListItemModelExtend;
            if (addedItem == null) return;
            addedItem.Command2.Execute(addedItem);
            // Add appends to the end, so scrolling to the last item brings the new condition into
            // view.
            if (FilterContainer.Items.Count != 0)
                FilterContainer.ScrollIntoView(FilterContainer.Items[FilterContainer.Items.Count - 1]);
        }

        /// <summary>
        /// After a Yes answer, clears only the selected norm conditions. The range editors keep
        /// their values.
        /// </summary>
        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            var result = RGBMessageBox.Show("确定要清除所有基本组号条件吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.YesNo);
            if (result == RGBMesResult.Yes)
                _allConditions.Clear();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        void Init()
        {
            // Range editors are built first. The norm tree does not depend on them.
            InitNumberRangeItems();
            UpdateShowNormList();
        }
        void InitNumberRangeItems()
        {
            // Range panel visibility depends on whether the value span equals the number of
            // positions. Example: 5 numbers with values 1..5 give span 5 - 1 + 1 = 5, which equals
            // the count, so the panel is hidden. 3 numbers with values 0..9 give span 10, which
            // differs from 3, so one pair of editors is built per group.
            int lotteryNumberCount = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos.Count;
            int max = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos.Max(x => x.MaxValue);
            int min = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos.Min(x => x.MinValue);
            int lotteryRangeCount = max - min + 1;
            if (lotteryRangeCount == lotteryNumberCount)
            {
                StackPanel_NumberRanges.Visibility = Visibility.Collapsed;
                // With an empty list, range metadata comes out as Result 0 and GetConfig writes an
                // empty NumberRangeItems element.
                _numberRangeItems = new List<NumberRangeItem>();
                Grid_Norm.Margin = new Thickness(0);
                GroupTitle_Norm.Visibility = Visibility.Collapsed;
                SplitContainer_Norm.Margin = new Thickness(0);
            }
            else
            {
                StackPanel_NumberRanges.Visibility = Visibility.Visible;
                Grid_Norm.Margin = new Thickness(5);
                GroupTitle_Norm.Visibility = Visibility.Visible;
                SplitContainer_Norm.Margin = new Thickness(5, 0, 5, 0);

                _numberRangeItems = new List<NumberRangeItem>();
                // Rows and children are cleared before rebuilding, so repeated Init calls do not
                // stack old editors in the grid.
                WrapPanel_NumberRanges.RowDefinitions.Clear();

                var gs = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberGroups;
                this.WrapPanel_NumberRanges.Children.Clear();
                int curIndex = 0;
                // Each NumberGroups entry maps a group name to number indexes. A group gets a row
                // only if at least one of its indexes is used by the current play type.
                foreach (var item in gs)
                {
                    bool bl = false;
                    foreach (var index in item.Value)
                    {
                        if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                        {
                            bl = true;
                            break;
                        }
                    }
                    if (bl == false) continue;
   

                    WrapPanel_NumberRanges.RowDefinitions.Add(new RowDefinition());
                    string groupName = item.Key;
                    // Each shown group gets two items that share its name: nr1 goes in the left
                    // column and nr2 in the right. SetConfig tells them apart by Group plus
                    // RangeType.
                    var nr1 = new NumberRangeItem(groupName, 1);
                    var nr2 = new NumberRangeItem(groupName, 0);
                    NumberRangeEditPart brp = new NumberRangeEditPart
                    {
                        Margin = new Thickness(0, 5, 5, 0)
                    };
                    // curIndex counts only groups that were shown, so skipped groups leave no
                    // empty rows.
                    Grid.SetRow(brp, curIndex);
                    brp.Data = nr1;

                    NumberRangeEditPart brp2 = new NumberRangeEditPart
                    {
                        Margin = new Thickness(0, 5, 0, 0)
                    };
                    Grid.SetRow(brp2, curIndex);
                    Grid.SetColumn(brp2, 1);
                    // Incremented once per pair because both editors share a row. brp stays in the
                    // default column 0 and brp2 uses column 1.
                    curIndex++;
                    brp2.Data = nr2;

                    _numberRangeItems.Add(nr1);
                    _numberRangeItems.Add(nr2);

                    WrapPanel_NumberRanges.Children.Add(brp);
                    WrapPanel_NumberRanges.Children.Add(brp2);
                }
            }
        }
        /// <summary>
        /// 更新可用指标列表
        /// </summary>
        void UpdateShowNormList()
        {
            // Rebuilds _normList from the norms of the current play type. SetConfig later looks
            // saved norm names up in this list.
            var currentPlayTypeNorms = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();
            _normList = new List<ListItemModel>(currentPlayTypeNorms.Count);

            foreach (var norm in currentPlayTypeNorms)
            {
                // Each norm becomes a leaf whose Command is CallAddCommand. Header keeps the
                // LotteryDataNorm so later code can cast it back.
                _normList.Add(new ListItemModel
                {
                    Icon = "/ZalvaNex.CP.App.Style;Component/Images/Norm.png",
                    IconVisibility = Visibility.Visible,
                    Header = norm,
                    Discription = (string.IsNullOrWhiteSpace(norm.Tip) ? "" : norm.Tip + "\n") + "双击此指标将添加到右边的组号条件面板中。",
                    CanExecuteCommand = false,
                    Command = new ActionCommand(CallAddCommand)
                });
            }
            // One folder node per distinct LotteryDataNorm.Group, in order of first appearance.
            // Each folder's ItemsSource is the default view over that group's own list.
            _groupNormView = new Dictionary<string, ICollectionView>();
            NormListPresenter.Items.Clear();
            foreach (var item in _normList.GroupBy(x => (x.Header as LotteryDataNorm).Group))
            {
                RGBTreeViewItem rgbTreeViewItem = new RGBTreeViewItem()
                {
                    Header = item.Key
                };
                _groupNormView.Add(item.Key, CollectionViewSource.GetDefaultView(item.ToList()));

                rgbTreeViewItem.BindGlobalResource(HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                rgbTreeViewItem.BindGlobalResource(ItemsControl.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                rgbTreeViewItem.BindGlobalResource(ItemsControl.ItemTemplateProperty, "AddedListBoxItemTemplate");

                rgbTreeViewItem.ItemsSource = _groupNormView[item.Key];

                NormListPresenter.Items.Add(rgbTreeViewItem);
            }
        }
        /// <summary>
        /// 清除范围条件
        /// </summary>
        public void ClearRangeCondition()
        {
            // An empty Value makes GetNumberRangesFunctionMetadata skip the item.
            foreach (var item in _numberRangeItems)
                item.Value = "";
        }
        /// <summary>
        /// 清除规格条件
        /// </summary>
        public void ClearNormCondition()
        {
            _allConditions.Clear();
        }

        /// <summary>
        /// Wraps a norm in a new LotteryDataCondition, appends it and selects it. SetConfig and
        /// AddCondition build the list entry with the same icon and commands. Input that is not a
        /// ListItemModel with a LotteryDataNorm header is ignored.
        /// </summary>
        void CallAddCommand(object p)
        {
            var item = p as ListItemModel;
            if (item == null) return;
            LotteryDataNorm norm = item.Header as LotteryDataNorm;
            if (norm == null) return;
            var condition = new LotteryDataCondition(norm);

            ListItemModelExtend addItem = new ListItemModelExtend
            {
                IconVisibility = Visibility.Visible,
                Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                Header = condition,
                Discription = norm.Tip,
                CanExecuteCommand = true,
                Command = new ActionCommand(CallDeleteCommand),
                Command2 = new ActionCommand(CallSelectCommand)
            };
            _allConditions.Add(addItem);
            FilterContainer.SelectedItem = addItem;
        }
        /// <summary>
        /// Delete command bound to each entry. Removing an entry from the bound collection also
        /// removes its row from FilterContainer.
        /// </summary>
        void CallDeleteCommand(object p)
        {
            ListItemModelExtend item = p as ListItemModelExtend;
            if (item == null) return;
            _allConditions.Remove(item);
        }
        /// <summary>
        /// Opens the setting window for the entry's condition as a modal dialog owned by this
        /// page's window. The title is the norm name.
        /// </summary>
        void CallSelectCommand(object p)
        {
            ListItemModelExtend item = p as ListItemModelExtend;
            if (item == null) return;
            LotteryDataCondition condition = item.Header as LotteryDataCondition;
            var win = new NumberSelectWindow(item.Header as LotteryDataCondition)
            {
                Title = condition.Norm.Name + " 设置条件",
                Owner = Window.GetWindow(this)
            };
            win.ShowDialog();
        }

        /// <summary>
        /// Builds one clause per non-blank range item. With V as nums.ToSplitString(","), a group
        /// with positions N1 and N2 gives 并(不在(N1,V),不在(N2,V)) when RangeType is 0 and
        /// 或(在(N1,V),在(N2,V)) otherwise. A group with one position gives a single 在 or 不在 clause
        /// with no wrapper.
        /// </summary>
        private ObjectResult GetNumberRangesFunctionMetadata()
        {
            ObjectResult result = new ObjectResult();

            List<string> numberFunctionMetadatas = new List<string>(this._numberRangeItems.Count);
            Dictionary<string, List<int>> dicNumberGroups = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberGroups;
            foreach (var item in this._numberRangeItems)
            {
                if (string.IsNullOrWhiteSpace(item.Value)) continue;
                var nums = item.GetActualValue();
                // GetActualValue returns null for text it cannot use. The first such item makes
                // the whole build fail with Result -1 and names the item in Remarks.
                if (nums == null)
                {
                    result.Result = -1;
                    result.Remarks = "基本（形态特征）条件：：" + item.Name + " 输入错误！";
                    return result;
                }
                List<LotteryNumberInfo> ncs = new List<LotteryNumberInfo>();
                // Only positions of this group that the current play type uses become clauses,
                // matching the filter used when the editors were built.
                foreach (var index in dicNumberGroups[item.Group])
                {
                    if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index)) {
                        ncs.Add(CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos[index]);
                    }
                }

                StringBuilder inRangeStringBuilder = new StringBuilder();
                if (ncs.Count > 1)
                {
                    if (item.RangeType == 0)
                        inRangeStringBuilder.Append("并(");
                    else
                        inRangeStringBuilder.Append("或(");
                }
                foreach (var nc in ncs)
                {
                    string group = nc.Name;
                    if (item.RangeType == 0)
                        inRangeStringBuilder.Append("不");
                    inRangeStringBuilder.Append("在(");
                    inRangeStringBuilder.Append(group);
                    inRangeStringBuilder.Append(",");
                    inRangeStringBuilder.Append(nums.ToSplitString(","));
                    inRangeStringBuilder.Append("),");
                }
                //去除最后的一个逗号
                inRangeStringBuilder.Remove(inRangeStringBuilder.Length - 1, 1);
                if (ncs.Count > 1)
                    inRangeStringBuilder.Append(")");
                numberFunctionMetadatas.Add(inRangeStringBuilder.ToString());
            }

            // Every range item was blank, so there is no range part and Result 0 has no Data.
            if (numberFunctionMetadatas.Count == 0)
            {
                result.Result = 0;
                return result;
            }

            // Two or more group clauses R1 and R2 become 并(R1,R2). A single clause is passed
            // through as is.
            StringBuilder numberRangeFunctionMetadataStringBuilder = new StringBuilder();
            if (numberFunctionMetadatas.Count > 1)
                numberRangeFunctionMetadataStringBuilder.Append("并(");
            numberRangeFunctionMetadataStringBuilder.Append(numberFunctionMetadatas.ToSplitString(","));
            if (numberFunctionMetadatas.Count > 1)
                numberRangeFunctionMetadataStringBuilder.Append(")");
            result.Result = 1;
            result.Data = numberRangeFunctionMetadataStringBuilder.ToString();

            return result;
        }
        /// <summary>
        /// 获取规格的功能元数据
        /// </summary>
        /// <returns>-1:规格项目输入不全 0：没有规格项目 1：正常</returns>
        private ObjectResult GetNormsFunctionMetadata()
        {
            // Collects each condition's Expression in list order. The first blank one fails with
            // -1 and names its norm.
            ObjectResult resultExpression = new ObjectResult();

            List<string> normFunctionMetadatas = new List<string>(this._allConditions.Count);
            foreach (var item in this._allConditions)
            {
                var condition = item.Header as LotteryDataCondition;
                string functionMetadata = condition.Expression;
                if (string.IsNullOrWhiteSpace(functionMetadata))
                {
                    resultExpression.Result = -1;
                    resultExpression.Remarks = "基本（形态特征）条件：" + condition.Norm.Name + " 输入错误！";
                    return resultExpression;
                }
                normFunctionMetadatas.Add(functionMetadata);
            }
            if (normFunctionMetadatas.Count == 0)
            {
                resultExpression.Result = 0;
                return resultExpression;
            }
            // The tolerance from NumberEditor_RongCuo picks the form. With 0, expressions E1..E3
            // become 并(E1,E2,E3). With 1, they become 大等于(相加(E1,E2,E3),2), where 2 is the count
            // minus the tolerance. With only one expression, that expression is returned alone and
            // the tolerance is not written.
            int rongcuo = (int)NumberEditor_RongCuo.Value;
            if (rongcuo == 0)
            {
                StringBuilder normFunctionMetadataStringBuilder = new StringBuilder();
                if (normFunctionMetadatas.Count > 1)
                    normFunctionMetadataStringBuilder.Append("并(");
                normFunctionMetadataStringBuilder.Append(normFunctionMetadatas.ToSplitString(","));
                if (normFunctionMetadatas.Count > 1)
                    normFunctionMetadataStringBuilder.Append(")");
                resultExpression.Result = 1;
                resultExpression.Data = normFunctionMetadataStringBuilder.ToString();
                return resultExpression;
            }
            else
            {
                StringBuilder normFunctionMetadataStringBuilder2 = new StringBuilder();
                if (normFunctionMetadatas.Count > 1)
                    normFunctionMetadataStringBuilder2.Append("大等于(相加(");
                normFunctionMetadataStringBuilder2.Append(normFunctionMetadatas.ToSplitString(","));
                if (normFunctionMetadatas.Count > 1)
                {
                    normFunctionMetadataStringBuilder2.Append("),");
                    normFunctionMetadataStringBuilder2.Append(normFunctionMetadatas.Count - rongcuo);
                    normFunctionMetadataStringBuilder2.Append(")");
                }
                resultExpression.Result = 1;
                resultExpression.Data = normFunctionMetadataStringBuilder2.ToString();
                return resultExpression;
            }
        }

        #region IGroupPage
        /// <summary>
        /// Writes a Basic_Group element with a NumberRangeItems child holding each range item's
        /// XML, and a NormItems child carrying the RongCuo attribute plus each condition's XML. Any
        /// element that returns null stops the process with Result -1.
        /// </summary>
        public ObjectResult GetConfig()
        {
            ObjectResult result = new ObjectResult();
            XElement root = new XElement("Basic_Group");
            XElement numberRangeItems = new XElement("NumberRangeItems");

            foreach (var item in _numberRangeItems)
            {
                var element = item.ToXml();
                if (element == null)
                {
                    result.Result = -1;
                    result.Remarks = "基本（形态特征）条件：" + item.Name + " 输入错误！";
                    return result;
                }

                numberRangeItems.Add(element);
            }

            root.Add(numberRangeItems);
            XElement normItems = new XElement("NormItems");

            int rongcuo = (int)NumberEditor_RongCuo.Value;
            normItems.Add(new XAttribute("RongCuo", rongcuo));
            foreach (var item in _allConditions)
            {
                LotteryDataCondition condition = item.Header as LotteryDataCondition;
                var element = condition.ToXml();
                if (element == null)
                {
                    result.Result = -1;
                    result.Remarks = "基本（形态特征）条件：" + condition.Norm.Name + " 输入错误！";
                    return result;
                }
                normItems.Add(element);
            }
            root.Add(normItems);
            result.Result = 1;
            result.Data = root;
            return result;
        }
        /// <summary>
        /// Starts from a cleared page, so a null config leaves everything empty. Range items are
        /// matched to saved elements by Group and RangeType attributes, and items with no match are
        /// blanked.
        /// </summary>
        public void SetConfig(XElement config)
        {
            ClearCondition();

            if (config == null) return;

            XElement numberRangeItems = config.Element("NumberRangeItems");
            if (numberRangeItems != null)
            {
                foreach (var item in _numberRangeItems)
                {
                    var ele = numberRangeItems.Elements().FirstOrDefault(x => x.Attribute("Group").Value == item.Group && x.Attribute("RangeType").Value == item.RangeType.ToString());
                    if (ele != null)
                        item.LoadXml(ele);
                    else
                        item.Value = "";
                }
            }

            XElement normItems = config.Element("NormItems");
            if (normItems != null)
            {
                XAttribute rongcuoAttribute = normItems.Attribute("RongCuo");
                // RongCuo is read only when NormItems exists. A missing attribute gives 0.
                NumberEditor_RongCuo.Value = (rongcuoAttribute == null ? 0 : Convert.ToInt32(rongcuoAttribute.Value));
                foreach (var element in normItems.Elements("Basic_Condition"))
                {
                    string normName = element.Attribute("Norm").Value;
                    // Saved conditions are resolved by norm name against the current _normList.
                    // The first name not found ends the loop, so that condition and any after it
                    // are not loaded.
                    ListItemModel norm = _normList.FirstOrDefault(x => (x.Header as LotteryDataNorm).Name == normName);
                    if (norm == null) break;
                    LotteryDataNorm lotteryDataNorm = norm.Header as LotteryDataNorm;
                    LotteryDataCondition condition = new LotteryDataCondition(lotteryDataNorm);
                    // Condition settings come from the saved element. The entry is built the same
                    // way as in CallAddCommand but is not selected.
                    condition.LoadXml(element);

                    ListItemModelExtend addItem = new ListItemModelExtend
                    {
                        IconVisibility = Visibility.Visible,
                        Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                        Header = condition,
                        Discription = lotteryDataNorm.Tip,
                        CanExecuteCommand = true,
                        Command = new ActionCommand(CallDeleteCommand),
                        Command2 = new ActionCommand(CallSelectCommand)
                    };
                    _allConditions.Add(addItem);
                }
            }
        }
        /// <summary>
        /// Either part's -1 is returned unchanged, with the range check running first. The sum c of
        /// the two Results decides whether a 并 wrapper is needed: both parts set gives c = 2 and
        /// 并(R,N). Exactly one set gives just that part. Neither set leaves the builder empty, and
        /// Result is 0.
        /// </summary>
        public ObjectResult GetFunctionMetadata()
        {
            ObjectResult rangeresult = GetNumberRangesFunctionMetadata();
            if (rangeresult.Result == -1) return rangeresult;
            ObjectResult normresult = GetNormsFunctionMetadata();
            if (normresult.Result == -1) return normresult;

            StringBuilder result = new StringBuilder();
            int c = rangeresult.Result + normresult.Result;
            if (c > 1) result.Append("并(");

            if (rangeresult != null && rangeresult.Result == 1)
                result.Append(rangeresult.Data);
            // The comma is written only together with the wrapper, which happens only when both
            // parts are present, so a lone part never gets a stray separator.
            if (c > 1) result.Append(",");
            if (normresult != null && normresult.Result == 1)
                result.Append(normresult.Data);
            if (c > 1) result.Append(")");

            return new ObjectResult
            {
                Result = result.Length == 0 ? 0 : 1,
                Data = result.ToString()
            };
        }
        public void ApplyChangedGlobalInfo()
        {

        }
        /// <summary>
        /// Accepts only a BasicNormPlan with a norm. A plan whose DSType is Delete becomes a
        /// NotEuqalIn condition, and any other becomes EqualIn. The values come from
        /// data.ActualValue as a List&lt;int&gt; joined with commas. The new entry is appended and
        /// selected, but no dialog is opened.
        /// </summary>
        public void AddCondition(IDataPlan plan, DMSMObject data)
        {
            var norms = plan as BasicNormPlan;
            if (norms == null) return;
            LotteryDataNorm norm = norms.Norm;
            if (norm == null) return;
            var condition = new LotteryDataCondition(norm)
            {
                ExpressionType = plan.DSType == DMSMType.Delete ? ConditionType.NotEuqalIn : ConditionType.EqualIn,
                Value = (data.ActualValue as List<int>).ToSplitString(",")
            };

            ListItemModelExtend addItem = new ListItemModelExtend
            {
                IconVisibility = Visibility.Visible,
                Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                Header = condition,
                Discription = norm.Tip,
                CanExecuteCommand = true,
                Command = new ActionCommand(CallDeleteCommand),
                Command2 = new ActionCommand(CallSelectCommand)
            };
            _allConditions.Add(addItem);
            FilterContainer.SelectedItem = addItem;
        }
        /// <summary>
        /// Blanks every range item and empties the condition list. SetConfig calls this before
        /// loading so nothing from earlier state survives.
        /// </summary>
        public void ClearCondition()
        {
            ClearRangeCondition();
            ClearNormCondition();
        }
        #endregion
    }
}
