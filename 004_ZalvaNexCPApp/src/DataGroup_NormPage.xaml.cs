/*
 * Lets the user build a list of conditions from the data norms that pass CheckNormForPlayType for
 * the current play type, set each condition's value, and turn the list into an XML configuration
 * or a function expression. The constructor binds _allConditions to FilterContainer and fills the
 * grouped norm tree through UpdateShowNormList, which runs again whenever the norm manager reports
 * a change. Conditions are added by CallAddCommand, AddCondition or SetConfig, and each one
 * carries a delete command and a value-selection command. GetConfig and GetFunctionMetadata read
 * _allConditions in order, and SetConfig can only restore norms already present in _normList.
 */
using Ionic.Zip;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// Interaction logic for DataGroup_NormPage.xaml
    /// </summary>
    public partial class DataGroup_NormPage : UserControl, IGroupPage
    {
        /// <summary>
        /// 属性值更改事件。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Holds one item per norm whose CheckNormForPlayType result is 1, and each refresh
        /// replaces it. SetConfig looks up norm names here, so a saved condition for a norm missing
        /// from this list is dropped on load.
        /// </summary>
        private List<ListItemModel> _normList;//基本组号列表。
        /// <summary>
        /// Keyed by each norm's Group name, and a new dictionary is built on every refresh of the
        /// tree.
        /// </summary>
        private Dictionary<string, ICollectionView> _groupNormView;//基本组号视图，字典类型。

        /// <summary>
        /// Every item's Header is a LotteryDataCondition, which GetConfig and GetFunctionMetadata
        /// cast to when they read the list.
        /// </summary>
        private ObservableCollection<ListItemModelExtend> _allConditions = new ObservableCollection<ListItemModelExtend>();//所有组合的基本组号条件集合。

        /// <summary>
        /// 初始化数据方案页面。
        /// </summary>
        public DataGroup_NormPage(LotteryPlayType playType)
        {
            InitializeComponent();

            this.CurrentPlayType = playType;
            // Each change to the norm collection rebuilds the norm tree, while conditions already
            // in _allConditions are kept.
            CoreApp.Current.CurrentClient.NormManager.NormsCollectionChanged += NormManager_NormsCollectionChanged; ;
            // Binding to the observable collection means every Add, Remove or Clear on
            // _allConditions shows up in the condition list at once.
            this.FilterContainer.ItemsSource = this._allConditions;//绑定已弄条件源。

            this.UpdateShowNormList();//刷新显示的基本组号列表。
        }

        /// <summary>
        /// 当前玩法类型
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }

        private void NormManager_NormsCollectionChanged(object sender, EventArgs e)
        {
            this.UpdateShowNormList();//刷新显示的基本组号列表。
        }

        //鼠标左键弹起事件，把选中的基本组号添加到右边的组合条件列表。
        private void NormListPresenter_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Nothing happens when the selected tree node is not a ListItemModel.
            ListItemModel item = this.NormListPresenter.SelectedItem as ListItemModel;//获取选中的模型。
            if (item == null)
            {
                return;
            }

            // CallAddCommand selects the new condition in FilterContainer, so the selected item
            // read next is normally the one just added.
            this.CallAddCommand(item);

            //检查条件显示控列表是否有选择条件，并执行时间。
            ListItemModelExtend newItem = this.FilterContainer.SelectedItem as ListItemModelExtend;
            if (newItem == null)
            {
                return;
            }
            // Command2 is CallSelectCommand, so a click on a norm adds a condition and opens its
            // value dialog straight away.
            newItem.Command2.Execute(newItem);
        }

        //清除所有基本组号条件。
        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Only this button asks for confirmation, while ClearCondition and SetConfig clear the
            // list without asking.
            var result = RGBMessageBox.Show("确定要清除所有基本组号条件吗？", "确认提示",
                Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.YesNo);

            //如果确认提示删除。
            if (result == RGBMesResult.Yes)
            {
                this._allConditions.Clear();
            }
        }

        //按当前的玩法，更新组合对应的基本组号列表。
        private void UpdateShowNormList()
        {
            //获取当前玩法的所有指标。
            List<LotteryDataNorm> norms = CoreApp.Current.CurrentClient.NormManager.GetDataNormList().Where(x => CoreApp.Current.CurrentClient.NormManager.CheckNormForPlayType(x, this.CurrentPlayType).Result == 1).ToList();
            //初始化指标显示项的集合。
            this._normList = new List<ListItemModel>(norms.Count);
            //循环加入数据指标项。
            foreach (LotteryDataNorm x in norms)
            {
                // The description is the norm's Tip followed by a newline and the fixed hint. An
                // empty or blank Tip leaves only the hint.
                this._normList.Add(new ListItemModel()
                {
                    Icon = "/ZalvaNex.CP.App.Style;Component/Images/Norm.png",
                    IconVisibility = Visibility.Visible,
                    Header = x,
                    Discription = (string.IsNullOrWhiteSpace(x.Tip) ? "" : (x.Tip) + '\n') + "双击此指标将添加到右边的组号条件面板中。",
                    CanExecuteCommand = false,
                    Command = new ActionCommand(this.CallAddCommand)
                });
            }

            //针对当前玩法，对指标集合进行分组，返回组名类标集合。
            this._groupNormView = new Dictionary<string, ICollectionView>();
            // Old group nodes are removed first, so a refresh does not show each group twice.
            this.NormListPresenter.Items.Clear();//清除当前列表的所有子项。
            RGBTreeViewItem newTreeViewItem;
            // GroupBy yields each Group key once, so Add below never meets a duplicate key, but a
            // null Group would make Dictionary.Add throw.
            foreach (var group in this._normList.GroupBy(x => (x.Header as LotteryDataNorm).Group))
            {
                newTreeViewItem = new RGBTreeViewItem() { Header = group.Key };//获取指标分组名称。
                //加入当前组合数据仓库。
                this._groupNormView.Add(group.Key, CollectionViewSource.GetDefaultView(group.ToList<ListItemModel>()));

                //绑定全局样式。
                GlobalResourceService.BindGlobalResource(newTreeViewItem, RGBTreeViewItem.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(newTreeViewItem, RGBTreeViewItem.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                GlobalResourceService.BindGlobalResource(newTreeViewItem, RGBTreeViewItem.ItemTemplateProperty, "AddedListBoxItemTemplate");

                // The view wraps a list copied by ToList, so later changes to _normList do not
                // reach this node.
                newTreeViewItem.ItemsSource = this._groupNormView[group.Key];
                this.NormListPresenter.Items.Add(newTreeViewItem);
            }
        }

        //加入指标到组合。
        private void CallAddCommand(object p)
        {
            // Called from the norm item's Command and from the mouse handler, and it ignores
            // anything that is not a norm item.
            ListItemModel item = p as ListItemModel;
            if (item == null)
            {
                return;
            }
            LotteryDataNorm norm = item.Header as LotteryDataNorm;
            if (norm == null)
            {
                return;
            }
            // A new condition is made on every call, so the same norm can appear several times in
            // the list.
            LotteryDataCondition condition = new LotteryDataCondition(norm);

            ListItemModelExtend newItem = new ListItemModelExtend()
            {
                IconVisibility = Visibility.Visible,
                Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                Header = condition,
                Discription = norm.Tip,
                CanExecuteCommand = true,
                Command = new ActionCommand(this.CallDeleteCommand),
                Command2 = new ActionCommand(this.CallSelectCommand)
            };

            this._allConditions.Add(newItem);//加入新的条件。
            //选择新增条件项。
            this.FilterContainer.SelectedItem = newItem;
        }

        //删除选中的指标。
        private void CallDeleteCommand(object p)
        {
            // Removal is by reference, so only this one entry goes, even when the same norm was
            // added more than once.
            ListItemModelExtend item = p as ListItemModelExtend;
            if (item == null)
            {
                return;
            }
            this._allConditions.Remove(item);//删除此条件。
        }

        //选择选中的指标。
        private void CallSelectCommand(object p)
        {
            ListItemModelExtend item = p as ListItemModelExtend;
            if (item == null)
            {
                return;
            }

            LotteryDataCondition condition = item.Header as LotteryDataCondition;
            // The dialog offers the norm's values (named by its map where it has one) and its
            // result is written back to the condition; a cancelled dialog returns null.
            Dictionary<int, string> dicPick = new Dictionary<int, string>();
            // The bounds are cast to int and both ends are included. With MinValue 0 and MaxValue
            // 27 the padding width is 2, the length of "27", so 5 is shown as "05" unless Map
            // names it. If MaxValue is below MinValue, the dialog gets no entries.
            for (int i = (int)condition.Norm.MinValue; i <= (int)condition.Norm.MaxValue; i++)
            {
                dicPick.Add(i, condition.Norm.Map != null && condition.Norm.Map.ContainsKey(i) ? condition.Norm.Map[i] : i.ToString("D" + ((int)condition.Norm.MaxValue).ToString().Length));
            }
            // The current Value and the norm's Tip are passed along, and the title is built from
            // the norm's Name.
            string value = NumberSelectWindow.ShowNumberSelectDaliog(dicPick, condition.Value, condition.Norm.Tip, null, null, condition.Norm.Name + " 设置条件", Window.GetWindow(this));
            if (value != null)
            {
                condition.Value = value;
            }
        }

        #region IGroupPage 接口实现
        /// <summary>
        /// 取得分组方案配置对象。
        /// </summary>
        /// <returns>如果操作成功，Data属性值返回Config类型。</returns>
        public ObjectResult GetConfig()
        {
            // Result is 1 with the XElement in Data, or -1 with a message in Remarks.
            ObjectResult result = new ObjectResult();

            //<Norm_Group RongCuo="">
            //<Basic_Condition Norm="" ExpressionType="" Value="" />
            //</Norm_Group>

            XElement xe_Root = new XElement("Norm_Group");
            // The editor value is cast to int before it is written as the RongCuo attribute.
            int rongCuo = (int)this.NumberEditor_RongCuo.Value;
            xe_Root.Add(new XAttribute("RongCuo",rongCuo));

            // Conditions are written in list order. The first condition whose ToXml returns null
            // stops the loop, and the partly built root is discarded.
            foreach (ListItemModel item in this._allConditions)
            {
                LotteryDataCondition condition = item.Header as LotteryDataCondition;
                XElement xe_Condition = condition.ToXml();
                if (xe_Condition == null)
                {
                    result.Result = -1;
                    result.Remarks="基本组号条件：" + condition.Norm.Name + " 输入错误！";
                    return result;
                }
                xe_Root.Add(xe_Condition);
            }

            result.Result = 1;
            result.Data = xe_Root;
            return result;
        }

        /// <summary>
        /// 从方案配置对象赋值到控件。
        /// </summary>
        public void SetConfig(XElement config)
        {
            // The list is cleared before the null check, so a null config empties the conditions
            // but leaves the RongCuo editor unchanged.
            this._allConditions.Clear();
            if (config == null)
            {
                return;
            }

            XAttribute xeAtt = config.Attribute("RongCuo");
            // A missing attribute gives 0, and text that is not a number makes Convert.ToInt32
            // throw.
            this.NumberEditor_RongCuo.Value = xeAtt == null ? 0 : Convert.ToInt32(xeAtt.Value);//赋值重错值。

            ListItemModel item;
            LotteryDataNorm norm;
            LotteryDataCondition condition;
            ListItemModelExtend newItem;
            foreach (XElement xe in config.Elements("Basic_Condition"))
            {
                // Every Basic_Condition element needs a Norm attribute, or reading .Value here
                // throws.
                string normName = xe.Attribute("Norm").Value;
                // Norms are matched by Name, and the first match wins.
                item = this._normList.FirstOrDefault(x => (x.Header as LotteryDataNorm).Name == normName);
                if (item == null)//没有找到条件。
                {
                    // A norm name not found for the current play type is skipped, and later
                    // Basic_Condition elements are still added.
                    continue;
                }
                norm = item.Header as LotteryDataNorm;
                condition = new LotteryDataCondition(norm);//获取组合条件。
                // LoadXml fills the new condition from the element that was read.
                condition.LoadXml(xe);

                // Built the same way as in CallAddCommand, but loaded items are not selected
                // afterwards.
                newItem = new ListItemModelExtend()
                {
                    IconVisibility = Visibility.Visible,
                    Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                    Header = condition,
                    Discription = norm.Tip,
                    CanExecuteCommand = true,
                    Command = new ActionCommand(this.CallDeleteCommand),
                    Command2 = new ActionCommand(this.CallSelectCommand)
                };

                this._allConditions.Add(newItem);//加入组号条件。
            }
        }

        /// <summary>
        /// 取得分组方案的功能数据源说明。
        /// </summary>
        /// <returns>功能数据源说明，存放Data属性。</returns>
        public ObjectResult GetFunctionMetadata()
        {
            ObjectResult result = new ObjectResult();

            List<string> splitValues = new List<string>(this._allConditions.Count);//分割条件集合。
            string normExpression;//基本组号条件的数据源说明。
            foreach (ListItemModel item in this._allConditions)
            {
                LotteryDataCondition condition = item.Header as LotteryDataCondition;
                normExpression = condition.Expression;
                if (string.IsNullOrWhiteSpace(normExpression))
                {
                    result.Result = -1;
                    result.Remarks = "基本组号条件：" + condition.Norm.Name + " 输入错误！";
                    return result;
                }
                splitValues.Add(normExpression);//加入集合
            }

            // With no conditions, Result is 0 and Data stays unset.
            if (splitValues.Count == 0)
            {
                result.Result = 0;//返回空对象。
            }
            else
            {
                int rongCuo=(int)this.NumberEditor_RongCuo.Value;//重错值
                // With RongCuo 0, the conditions A, B and C give "并(A,B,C)", while a single
                // condition A gives just "A".
                if (rongCuo == 0)//没有分割值。
                {
                    StringBuilder allNormSplitExpression = new StringBuilder();//多个合并
                    if (splitValues.Count > 1)
                    {
                        allNormSplitExpression.Append("并(");
                    }
                    allNormSplitExpression.Append(splitValues.ToSplitString(","));
                    if (splitValues.Count > 1)
                    {
                        allNormSplitExpression.Append(")");
                    }
                    result.Result = 1;
                    result.Data = allNormSplitExpression.ToString();
                }
                else
                {
                    // With RongCuo 1 and three conditions the output is "大等于(相加(A,B,C),2)", since
                    // the threshold is 3 minus 1. A single condition gives just its expression and
                    // ignores RongCuo. With RongCuo 3 and three conditions the threshold written
                    // is 0.
                    StringBuilder splitNormBuilder = new StringBuilder();//多个合并
                    if (splitValues.Count > 1)
                    {
                        splitNormBuilder.Append("大等于(相加(");
                    }
                    splitNormBuilder.Append(splitValues.ToSplitString(","));
                    if (splitValues.Count > 1)
                    {
                        splitNormBuilder.Append("),");
                        splitNormBuilder.Append(splitValues.Count - rongCuo);
                        splitNormBuilder.Append(")");
                    }
                    result.Result = 1;
                    result.Data = splitNormBuilder.ToString();
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// 收到方案页面，其它页面到更改了数据，应用于本页面。
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
        }

        /// <summary>
        /// 增加条件。
        /// </summary>
        public void AddCondition(IGroupCondition groupCondition)
        {
            // Only DataGroupPart_NormCondition is accepted, and any other IGroupCondition is
            // ignored.
            DataGroupPart_NormCondition normCondition = groupCondition as DataGroupPart_NormCondition;
            if (normCondition == null)
            {
                return;
            }
            LotteryDataNorm norm = normCondition.Norm;
            if (norm == null)
            {
                return;
            }
            // Unlike CallAddCommand, ExpressionType and Value are copied from the incoming
            // condition, and the norm does not have to be in _normList.
            LotteryDataCondition condition = new LotteryDataCondition(norm)
            {
                ExpressionType = normCondition.ExpressionType,
                Value = normCondition.Value
            };

            ListItemModelExtend newItem = new ListItemModelExtend()
            {
                IconVisibility = Visibility.Visible,
                Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                Header = condition,
                Discription = norm.Tip,
                CanExecuteCommand = true,
                Command = new ActionCommand(this.CallDeleteCommand),
                Command2 = new ActionCommand(this.CallSelectCommand)
            };

            this._allConditions.Add(newItem);//加入新的条件。
            //选择新增条件项。
            this.FilterContainer.SelectedItem = newItem;
        }

        /// <summary>
        /// 清除条件。
        /// </summary>
        public void ClearCondition() 
        {
            // Clears at once without the confirmation that the clear button shows.
            this._allConditions.Clear();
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
