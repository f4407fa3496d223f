/*
 * Builds number-group filter conditions for the selected play type, runs the grouping through
 * groupDataComponent, and saves and reloads named condition sets ("solutions") in an XML file in
 * the user's lottery folder. The constructor runs in this order: play type list, condition pages,
 * solution file, solution list, apply the current solution, show the latest draw. Changing
 * CurrentPlayType rebuilds the pages and the solution list and selects the first solution. Setting
 * CurrentGroupSolution pushes that solution's stored XML into the basic and extend pages. Both
 * selections are saved in UserLotterySettings under the DataGroup node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Media;
using System.Xml.Linq;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataGroupPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataGroupPage : UserControl, INotifyPropertyChanged, IPage
    {
        //节点名
        public const string SETTING_NODE_NAME = "DataGroup";
        public const string GROUP_SOLUTIONS = "GroupSolutions";
        /// <summary>
        /// Element name for one saved solution. It is keyed by both its Name and Type attributes,
        /// with Type set to the play type's TypeName, so the same name can exist once per play
        /// type.
        /// </summary>
        public const string GROUP_SOLUTION = "GroupSolution";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copy of NormManager.PlayTypes, used as the play type combo's items. GetDefaultPlayType
        /// falls back to index 0, so it needs this list to be non-empty.
        /// </summary>
        private List<LotteryPlayType> _playTypeList;
        /// <summary>
        /// Children of DataGroupBasicModels in SysNormConfig. A play type gets a preset-conditions
        /// tab only when one of these has a matching PlayType attribute.
        /// </summary>
        private List<XElement> _playTypeConfigList;
        /// <summary>
        /// Replaced by a new collection on every BindGroupSolutionNames call. Right after binding
        /// it holds at least one entry.
        /// </summary>
        private ObservableCollection<ListItemModel> _groupSolutions;
        /// <summary>
        /// The basic page and tab exist only in the tabbed layout, and only when a matching basic
        /// model was found; otherwise they are null.
        /// </summary>
        private RGBTabItem _basic_GroupTabItem;
        private DataGroup_BasicPage _basic_GroupPage;
        private RGBTabItem _extend_GroupTabItem;
        private DataGroup_ExtendPage _extend_GroupPage;
        /// <summary>
        /// The base-set page is created only by the tabbed layout. BeginExecGroup passes null for
        /// the base set when it is absent.
        /// </summary>
        private RGBTabItem _basicDaDi_GroupTabItem;
        private DataGroup_BasicDaDiPage _basicDaDi_GroupPage;
        /// <summary>
        /// Stays null in the standard layout, so every use checks for null first.
        /// </summary>
        private RGBTabControl _tabControl_Filter;
        /// <summary>
        /// The file name is appended with no separator, so UserLotteryFolderPath must already end
        /// with one.
        /// </summary>
        private string _solutionConfigPath = CoreApp.CurApp.CurClient.UserLotteryFolderPath + @"GroupSolutions.xml";
        /// <summary>
        /// In-memory root of the solutions file. Every change rewrites the whole file through
        /// SaveSolutionConfig.
        /// </summary>
        private XElement _solutionConfig;

        private ListItemModel _currentGroupSolution;
        public ListItemModel CurrentGroupSolution
        {
            get
            {
                // Resolved lazily from the saved setting by matching Header text. For example, a
                // saved value of "A" picks the entry whose Header is "A". If nothing matches the
                // result is null, and the lookup is retried on the next get.
                if (_currentGroupSolution == null)
                {
                    string solutionName = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("CurrentGroupSolution", SETTING_NODE_NAME);
                    // An empty setting falls back to the default placeholder name that
                    // BindGroupSolutionNames adds when no solution is saved.
                    if (string.IsNullOrWhiteSpace(solutionName)) solutionName = "默认方案";
                    _currentGroupSolution = this._groupSolutions.FirstOrDefault(x => x.Header.ToString() == solutionName);
                }
                return _currentGroupSolution;
            }
            set
            {
                // Reference comparison. After BindGroupSolutionNames creates new ListItemModel
                // instances, an entry with the same name still counts as a change.
                if (_currentGroupSolution == value) return;
                _currentGroupSolution = value;
                // A null selection is saved as an empty string, which the getter later treats as
                // the default name.
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentGroupSolution", value == null ? "" : value.Header.ToString(), SETTING_NODE_NAME);
                // Choosing a solution in the combo reaches here through the two-way binding and
                // reloads its conditions into the pages.
                LoadGroupSolution();
                this.OnPropertyChanged("CurrentGroupSolution");
            }
        }

        private LotteryPlayType _currentPlayType;
        public LotteryPlayType CurrentPlayType
        {
            get
            {
                // Initialised by writing the field directly rather than through the setter, so no
                // page rebuild happens here.
                if (_currentPlayType == null)
                {
                    _currentPlayType = this.GetDefaultPlayType();
                }
                return _currentPlayType;
            }
            set
            {
                if (value == null)
                {
                    throw new Exception("CurrentPlayType不能设置为空！");
                }
                if (_currentPlayType == value) return;
                var oldValue = _currentPlayType;
                _currentPlayType = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentPlayType", value.TypeName, SETTING_NODE_NAME);
                // A different instance that IsSame treats as equal is still stored and saved, but
                // it does not rebuild the pages or the solution list.
                if (!LotteryPlayType.IsSame(_currentPlayType, oldValue))
                {
                    this.OnCurrent_CurrentPlayTypeChanged();
                }
                this.OnPropertyChanged("CurrentPlayType");
            }
        }

        public DataGroupPage()
        {
            // The order of the calls below matters. The pages need CurrentPlayType, which needs
            // _playTypeList. The solution list and LoadGroupSolution read _solutionConfig, which
            // must be loaded first.
            InitializeComponent();
            // The play type selector is shown only when there is more than one play type.
            this.PlayTypePanel.Visibility = CoreApp.CurApp.CurClient.NormManager.PlayTypes.Length > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1)
            {
                // Width is 25 per number, with a minimum of 180. For example, 7 numbers give
                // max(180, 175) = 180, and 8 numbers give 200.
                RightContainer.Width = Math.Max(180, CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count * 25);
            }
            else
            {
                RightContainer.Width = 180;
            }
            var infoCount = CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count;
            var maxNumber = CoreApp.Current.CurrentLotteryInfo.NumberInfos.Max(x => x.MaxValue);
            var minNumber = CoreApp.Current.CurrentLotteryInfo.NumberInfos.Min(x => x.MinValue);
            this.InitPlayTypeList();
            this.InitDataGroupPages();
            this.InitSolutionConfig();
            this.BindGroupSolutionNames();
            this.LoadGroupSolution();
            this.ShowLatestLotteryNumber();
        }

        #region 初始化控件

        private LotteryPlayType GetDefaultPlayType()
        {
            string typeName = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("CurrentPlayType", SETTING_NODE_NAME);
            LotteryPlayType playType = null;
            if (!string.IsNullOrWhiteSpace(typeName))
            {
                // A saved TypeName that no longer exists falls through to the first play type.
                playType = _playTypeList.FirstOrDefault(x => x.TypeName == typeName);
            }
            if (playType == null)
            {
                playType = _playTypeList[0];
            }
            return playType;
        }
        /// <summary>
        /// 初始化玩法类型列表
        /// </summary>
        private void InitPlayTypeList()
        {
            // Removing the old binding first keeps the ItemsSource swap from writing a null
            // selection back into CurrentPlayType.
            this.Lottery_PlayTypes.ClearValue(ComboBox.SelectedItemProperty);

            _playTypeConfigList = new List<XElement>();
            // The DataGroupBasicModels node is optional. Without it the list stays empty and no
            // play type gets the preset tab.
            if (CoreApp.CurApp.CurClient.NormManager.SysNormConfig.Element("DataGroupBasicModels") != null)
            {
                _playTypeConfigList.AddRange(CoreApp.CurApp.CurClient.NormManager.SysNormConfig.Element("DataGroupBasicModels").Elements());
            }

            this._playTypeList = new List<LotteryPlayType>(CoreApp.CurApp.CurClient.NormManager.PlayTypes);
            this.Lottery_PlayTypes.ItemsSource = this._playTypeList;

            var binding = new Binding("CurrentPlayType") { Mode = System.Windows.Data.BindingMode.TwoWay, Source = this };
            this.Lottery_PlayTypes.SetBinding(ComboBox.SelectedItemProperty, binding);

            // Covers the case where the binding did not yield a selection after the items were
            // set.
            if (this.Lottery_PlayTypes.SelectedItem == null)
            {
                this.CurrentPlayType = this.GetDefaultPlayType();
            }
        }
        private void InitDataGroupPages()
        {
            // The component gets the play type before any condition page is built.
            this.groupDataComponent.CurrentPlayType = this.CurrentPlayType;

            // A ServiceState outside 0 to 2 gets the tabbed layout, and 0 to 2 gets a single
            // extend page. For example, -1 gives tabs and 1 gives the single page. Negative states
            // still cannot run or save, because those buttons open ServiceBuyWindow instead.
            if (CoreApp.CurApp.CurClient.ServiceState < 0 || CoreApp.CurApp.CurClient.ServiceState > 2)
            {
                this.InitDataGroupPagesForPro();
            }
            else
            {
                this.InitDataGroupPagesForStandard();
            }
        }
        private void InitDataGroupPagesForStandard()
        {
            // The previous page is removed before a new one is added, so repeated play type
            // changes do not stack pages in the grid.
            if (_extend_GroupPage != null)
            {
                this.Grid_Conditions.Children.Remove(_extend_GroupPage);
            }

            _extend_GroupPage = new DataGroup_ExtendPage(this.CurrentPlayType, false, "", true);
            _extend_GroupPage.Margin = new Thickness(0, 4, 3, 3);
            _extend_GroupPage.BorderThickness = new Thickness(0, 0, 0, 0);
            this.Grid_Conditions.Children.Add(_extend_GroupPage);
        }
        private void InitDataGroupPagesForPro()
        {
            // The tab control is created once and reused. Later rebuilds only clear its tabs.
            if (_tabControl_Filter == null)
            {
                _tabControl_Filter = new RGBTabControl();
                _tabControl_Filter.Margin = new Thickness(0, 3, 3, 3);
                _tabControl_Filter.BorderThickness = new Thickness(0, 1, 0, 0);
                _tabControl_Filter.Padding = new Thickness(0);
                this.Grid_Conditions.Children.Add(_tabControl_Filter);
            }
            else
            {
                _tabControl_Filter.Items.Clear();
            }

            // The preset tab is added only when a basic model's PlayType attribute equals the
            // current TypeName.
            var basicModel = _playTypeConfigList.FirstOrDefault(x => x.Attribute("PlayType").Value == CurrentPlayType.TypeName);
            if (basicModel != null)
            {
                _basic_GroupPage = new DataGroup_BasicPage(this.CurrentPlayType, basicModel);
                _basic_GroupTabItem = new RGBTabItem() { Header = "预设条件", Child = _basic_GroupPage };
                this._tabControl_Filter.Items.Add(_basic_GroupTabItem);
            }
            else
            {
                // The fields are cleared so that save, load, run and release skip a basic page
                // left over from the previous play type.
                _basic_GroupPage = null;
                _basic_GroupTabItem = null;
            }

            // The extend tab is titled "扩展条件" when a preset tab sits beside it, and "组号条件" when it
            // is the only condition tab.
            _extend_GroupPage = new DataGroup_ExtendPage(this.CurrentPlayType, true, basicModel != null ? "扩展条件" : "组号条件", basicModel == null);
            _extend_GroupTabItem = new RGBTabItem() { Header = basicModel != null ? "扩展条件" : "组号条件", Child = _extend_GroupPage };
            this._tabControl_Filter.Items.Add(_extend_GroupTabItem);

            // The base-set tab is always added in the tabbed layout.
            _basicDaDi_GroupPage = new DataGroup_BasicDaDiPage(this.CurrentPlayType);
            _basicDaDi_GroupTabItem = new RGBTabItem() { Header = "基础大底", Child = _basicDaDi_GroupPage };
            this._tabControl_Filter.Items.Add(_basicDaDi_GroupTabItem);
        }

        private void InitSolutionConfig()
        {
            if (File.Exists(_solutionConfigPath))
            {
                _solutionConfig = XElement.Load(_solutionConfigPath);
            }
            else
            {
                // A missing file starts as an empty Config root. The file is first written on the
                // next save or delete.
                _solutionConfig = new XElement("Config");
            }
        }
        private void SaveSolutionConfig()
        {
            _solutionConfig.Save(_solutionConfigPath);
        }
        private void DeleteGroupSolution(string name)
        {
            lock (this)
            {
                // Only the entry for the current play type is removed. A solution with the same
                // name under another play type stays.
                var groupSolution = _solutionConfig.Elements(GROUP_SOLUTION).FirstOrDefault(x => x.Attribute("Name").Value == name && x.Attribute("Type").Value == this.CurrentPlayType.TypeName);
                if (groupSolution != null)
                {
                    groupSolution.Remove();
                }
                // The file is rewritten even when no entry matched.
                this.SaveSolutionConfig();
            }
        }

        private ObjectResult SaveSolution(string name)
        {
            // The whole solution is rebuilt from the pages' current state rather than edited in
            // place.
            var element = new XElement(GROUP_SOLUTION, new XAttribute("Name", name), new XAttribute("Type", this.CurrentPlayType.TypeName));

            if (_basic_GroupPage != null)
            {
                var config = _basic_GroupPage.GetConfig();
                // A Result of -1 from the basic page aborts the save before anything is written,
                // and its result carries the message. Only Result 1 adds basic data, and any other
                // value saves the solution without it.
                if (config.Result == -1)
                {
                    return config;
                }
                if (config.Result == 1)
                {
                    element.Add(config.Data as XElement);
                }
            }
            if (_extend_GroupPage != null)
            {
                var config = _extend_GroupPage.GetConfig();
                // LINQ to XML ignores a null passed to Add, so non-XElement data adds nothing.
                element.Add(config.Data as XElement);
            }
            // An existing entry with the same name and play type is replaced in place. Otherwise
            // the new entry is appended.
            var oldElement = _solutionConfig.Elements(GROUP_SOLUTION).FirstOrDefault(x => x.Attribute("Name").Value == name && x.Attribute("Type").Value == this.CurrentPlayType.TypeName);
            if (oldElement != null)
            {
                oldElement.ReplaceWith(element);
            }
            else
            {
                _solutionConfig.Add(element);
            }
            this.SaveSolutionConfig();
            // The list is rebuilt so a newly named solution appears. Selecting it then reapplies
            // the just-saved XML to the pages through the setter.
            this.BindGroupSolutionNames();
            this.CurrentGroupSolution = _groupSolutions.FirstOrDefault(x => x.Header.ToString() == name);
            return new ObjectResult(0, null, null) { Result = 1 };
        }

        private void LoadGroupSolution()
        {
            XElement solutionElement = null;
            if (CurrentGroupSolution != null)
            {
                // Matching needs both the selected Header and the current play type.
                solutionElement = _solutionConfig.Elements(GROUP_SOLUTION).FirstOrDefault(x => x.Attribute("Name").Value == CurrentGroupSolution.Header.ToString() && x.Attribute("Type").Value == this.CurrentPlayType.TypeName);
            }
            if (solutionElement == null)
            {
                // With no stored entry, each page receives null, so even the default placeholder
                // name gives the pages a SetConfig(null) call.
                if (_basic_GroupPage != null)
                {
                    _basic_GroupPage.SetConfig(null);
                }
                if (_extend_GroupPage != null)
                {
                    _extend_GroupPage.SetConfig(null);
                }
            }
            else
            {
                if (_basic_GroupPage != null)
                {
                    // Reads the Basic_Group and Extend_Group child elements from the stored
                    // solution.
                    _basic_GroupPage.SetConfig(solutionElement.Element("Basic_Group"));
                }
                if (_extend_GroupPage != null)
                {
                    _extend_GroupPage.SetConfig(solutionElement.Element("Extend_Group"));
                }
            }
        }

        private void ShowLatestLotteryNumber()
        {
            var dataList = CoreApp.CurApp.CurClient.DataManager.DataSource;
            if (dataList.Count == 0)
            {
                this.TextBox_LotteryNumber.Text = "";
                return;
            }

            // The last entry of DataSource is treated as the latest draw.
            var data = dataList[dataList.Count - 1];
            this.TextBox_LotteryNumber.Text = "期号：" + data.Term + "    开奖号码：" + data.DataString + "    开奖时间：" + data.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }
        #endregion


        private void BeginExecGroup()
        {
            // Each present page returns its conditions as a list of strings in Data, or Result -1
            // with a message in Remarks.
            ObjectResult basicResult = null;
            if (this._basic_GroupPage != null)
            {
                basicResult = this._basic_GroupPage.GetFunctionMetadata();
            }
            ObjectResult extendResult = null;
            if (this._extend_GroupPage != null)
            {
                extendResult = this._extend_GroupPage.GetFunctionMetadata();
            }

            // Basic errors are reported before extend errors. _tabControl_Filter is non-null here
            // because a basic page exists only in the tabbed layout.
            if (basicResult != null && basicResult.Result == -1)
            {
                _tabControl_Filter.SelectedItem = _basic_GroupTabItem;
                RGBMessageBox.Show(basicResult.Remarks, "预设条件错误", Window.GetWindow(this), RGBMesType.错误提示);
                return;
            }
            if (extendResult != null && extendResult.Result == -1)
            {
                // The standard layout has no tabs, so only the message is shown.
                if (_tabControl_Filter != null)
                {
                    _tabControl_Filter.SelectedItem = _extend_GroupTabItem;
                    RGBMessageBox.Show(extendResult.Remarks, _extend_GroupTabItem.Header + "错误", Window.GetWindow(this), RGBMesType.错误提示);
                }
                else
                {
                    RGBMessageBox.Show(extendResult.Remarks, "组号条件错误", Window.GetWindow(this), RGBMesType.错误提示);
                }
                return;
            }

            List<string> conditionss = new List<string>();
            if (basicResult != null)
            {
                var conditions = basicResult.Data as List<string>;
                if (conditions != null && conditions.Count > 0)
                {
                    conditionss.AddRange(conditions);
                }
            }
            if (extendResult != null)
            {
                var conditions = extendResult.Data as List<string>;
                if (conditions != null && conditions.Count > 0)
                {
                    conditionss.AddRange(conditions);
                }
            }
            if (conditionss.Count == 0)
            {
                RGBMessageBox.Show("你还没有设置任何组号条件。", "信息提示", Window.GetWindow(this));
                return;
            }

            StringBuilder sbExpression = new StringBuilder();

            // Two or more conditions are wrapped together. For example, ["A","B"] gives "并(A,B)",
            // while a single ["A"] gives just "A".
            if (conditionss.Count > 1) sbExpression.Append("并(");

            sbExpression.Append(conditionss.ToSplitString(","));

            if (conditionss.Count > 1) sbExpression.Append(")");

            List<List<byte>> basicDaDi = null;
            if (_basicDaDi_GroupPage != null)
            {
                // The base set is null in the standard layout, and it is passed to BeginGroup as
                // is.
                basicDaDi = _basicDaDi_GroupPage.GetBasicDaDi();
            }

            // Completion and busy state are handled by the groupDataComponent_BeginExecGroup and
            // groupDataComponent_ExecGroupCompleted handlers.
            var result = this.groupDataComponent.BeginGroup(sbExpression.ToString(), basicDaDi);
            if (result.Result != 1)
            {
                RGBMessageBox.Show(result.Remarks, "异常错误", Window.GetWindow(this));
            }
        }
        private void BindGroupSolutionNames()
        {
            // Removing the old binding first keeps the ItemsSource swap from pushing a null
            // selection into CurrentGroupSolution, which would save an empty name.
            this.Lottery_Norms.ClearValue(ComboBox.SelectedItemProperty);

            this._groupSolutions = new ObservableCollection<ListItemModel>();
            // Only solutions saved for the current play type are listed.
            var solutionConfigList = this._solutionConfig.Elements(GROUP_SOLUTION).Where(x => x.Attribute("Type").Value == this.CurrentPlayType.TypeName);
            foreach (var item in solutionConfigList)
            {
                this._groupSolutions.Add(new ListItemModel()
                {
                    IconVisibility = Visibility.Collapsed,
                    Header = item.Attribute("Name").Value,
                    CanExecuteCommand = true,
                    Command = new ActionCommand(this.CommandCall, null)
                });
            }
            // A placeholder "默认方案" entry is added so the list is never empty right after binding.
            // It exists only in memory until it is saved.
            if (this._groupSolutions.Count == 0)
            {
                this._groupSolutions.Add(new ListItemModel()
                {
                    IconVisibility = Visibility.Collapsed,
                    Header = "默认方案",
                    CanExecuteCommand = true,
                    Command = new ActionCommand(this.CommandCall, null)
                });
            }
            this.Lottery_Norms.ItemsSource = this._groupSolutions;

            // The new binding reads CurrentGroupSolution, which resolves against the rebuilt
            // _groupSolutions.
            var binding = new Binding("CurrentGroupSolution") { Mode = System.Windows.Data.BindingMode.TwoWay, Source = this };
            this.Lottery_Norms.SetBinding(ComboBox.SelectedItemProperty, binding);
        }

        private void CommandCall(object parameter)
        {
            // Removes the entry from the file for the current play type, then from the list.
            // Deleting the placeholder changes only the list.
            var item = parameter as ListItemModel;
            this.DeleteGroupSolution(item.Header.ToString());
            this._groupSolutions.Remove(item);
        }

        #region 事件处理

        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Relies on _extend_GroupPage existing, which both layouts guarantee after
        /// InitDataGroupPages.
        /// </summary>
        public void AddCondition(IGroupCondition condition, bool clearPrevConditions = false)
        {
            if (clearPrevConditions)
            {
                this.ClearCondition();
            }
            // Incoming conditions always go to the extend page, and its tab is brought to the
            // front when tabs exist.
            this._extend_GroupPage.AddCondition(condition);
            if (_tabControl_Filter != null)
            {
                this._tabControl_Filter.SelectedItem = this._extend_GroupTabItem;
            }
        }

        /// <summary>
        /// 清除条件
        /// </summary>
        public void ClearCondition()
        {
            // Clears only the pages' conditions. Saved solutions and the current selection are
            // left as they are.
            if (_basic_GroupPage != null)
            {
                _basic_GroupPage.ClearCondition();
            }
            if (_extend_GroupPage != null)
            {
                _extend_GroupPage.ClearCondition();
            }
            if (_basicDaDi_GroupPage != null)
            {
                _basicDaDi_GroupPage.ClearCondition();
            }
        }

        private void groupDataComponent_BeginExecGroup(object sender, EventArgs e)
        {
            // Paired with RaiseEndBusy in groupDataComponent_ExecGroupCompleted, using the same id
            // 0.
            CoreApp.Current.RaiseBeginBusy(this, 0, "组号可能需要几十秒的时间，请稍候...");
        }

        private void groupDataComponent_ExecGroupCompleted(object sender, EventArgs e)
        {
            // Shows how many numbers the last grouping produced.
            this.Run_GroupDataCount.Text = this.groupDataComponent.GroupNumbers.Count.ToString();

            CoreApp.Current.RaiseEndBusy(this, 0);
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (RGBMessageBox.Show("确定要清除所有组号条件吗？", "确认提示", Window.GetWindow(this), RGBMesType.询问提示, RGBMesButtons.是否) == RGBMesResult.是)
            {
                this.ClearCondition();
            }
        }

        private void OnDataManager_DataSourceChanged()
        {
            this.ShowLatestLotteryNumber();
        }
        private void OnCurrent_CurrentPlayTypeChanged()
        {
            // The pages are rebuilt for the new play type first, because selecting a solution
            // afterwards loads its XML into those pages.
            this.InitDataGroupPages();
            this.BindGroupSolutionNames();
            // BindGroupSolutionNames always leaves at least one entry, so the first one is
            // selected, and its setter loads it.
            if (_groupSolutions.Count > 0)
            {
                this.CurrentGroupSolution = _groupSolutions[0];
            }
            else
            {
                this.CurrentGroupSolution = null;
            }
        }

        private void Button_Group_Click(object sender, RoutedEventArgs e)
        {
            // Negative ServiceState opens the purchase window instead of grouping.
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                Window win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }
            else
            {
                // BeginInvoke queues BeginExecGroup to run after the current click handling and
                // the focus change have been processed by the dispatcher.
                this.groupDataComponent.Focus();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.BeginExecGroup();
                }));
            }
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                Window win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }
            else
            {
                // The prompt is prefilled with the current solution name, so accepting it
                // unchanged leads to the overwrite question.
                var groupName = AskTextWindow.Show("输入方案名称", "在文本框中输入方案名称", this.CurrentGroupSolution != null ? this.CurrentGroupSolution.Header.ToString() : "");
                // Only names in the current play type's list count as duplicates.
                if (_groupSolutions.Count(x => x.Header.ToString() == groupName) > 0)
                {
                    if (RGBMessageBox.Show("已经存在使用此名称的组号方案，要覆盖保存吗？", "确认提示", Window.GetWindow(this), RGBMesType.询问提示, RGBMesButtons.确定取消) != RGBMesResult.确定)
                    {
                        return;
                    }
                }
                // An empty or blank name, or a cancelled prompt, saves nothing.
                if (!string.IsNullOrWhiteSpace(groupName))
                {
                    try
                    {
                        var result = this.SaveSolution(groupName);
                        if (result.Result != 1)
                        {
                            RGBMessageBox.Show(result.Remarks, "错误提示", Window.GetWindow(this), RGBMesType.错误提示);
                        }
                    }
                    catch
                    {
                        RGBMessageBox.Show("方案名称异常！", "错误提示", Window.GetWindow(this));
                    }
                }
            }
        }

        private void Button_FormatSetting_Click(object sender, RoutedEventArgs e)
        {
            Window win = new SysSettingWindow(1);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void SplitButton_DealGroup_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all split button entries and tells them apart by the element that
            // raised the click.
            if (e.OriginalSource == this.SplitButton_CopyResult)
            {
                this.groupDataComponent.CopyGroupData();
                return;
            }
            if (e.OriginalSource == this.SplitButton_Export)
            {
                this.groupDataComponent.ExportGroupData();
                return;
            }
            if (e.OriginalSource == this.SplitButton_ZhiZhuanZu)
            {
                CoreApp.Current.RaiseBeginBusy(this, 0, "正在执行直转组操作...");
                // The callback ends the busy state and shows the new count. A null result is shown
                // as 0.
                this.groupDataComponent.ZhiZhuanZuAsync(x =>
                    {
                        CoreApp.Current.RaiseEndBusy(this, 0);
                        this.Run_GroupDataCount.Text = x == null ? "0" : x.Count.ToString();
                    });
                return;
            }
            if (e.OriginalSource == this.SplitButton_ZuZhuanZhi)
            {
                CoreApp.Current.RaiseBeginBusy(this, 0, "正在执行组转直操作...");
                this.groupDataComponent.ZuZhuanZhiAsync(x =>
                {
                    CoreApp.Current.RaiseEndBusy(this, 0);
                    this.Run_GroupDataCount.Text = x == null ? "0" : x.Count.ToString();
                });
                return;
            }
        }

        private void Button_DaDi_Click(object sender, RoutedEventArgs e)
        {
            DaDiWindow win = new DaDiWindow(this.CurrentPlayType);
            win.Owner = Window.GetWindow(this);
            // The base-set window is seeded with the current group result only when one exists.
            if (this.groupDataComponent.GroupNumbers != null && this.groupDataComponent.GroupNumbers.Count != 0)
            {
                win.LoadData_A(this.groupDataComponent.GroupNumbers.ToList());
            }
            win.ShowDialog();
        }

        #endregion

        public void ApplyChangedGlobalInfo()
        {

        }

        public bool IsFrozen
        {
            get;
            set;
        }

        public void Release()
        {
            // Forwards release to each condition page that exists.
            if (_basic_GroupPage != null)
            {
                _basic_GroupPage.Release();
            }
            if (_extend_GroupPage != null)
            {
                _extend_GroupPage.Release();
            }
            if (_basicDaDi_GroupPage != null)
            {
                _basicDaDi_GroupPage.Release();
            }
        }

        #region IPage 成员

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Each present condition page receives the notice first. A data source change then
            // also refreshes the latest draw line.
            if (_basic_GroupPage != null)
            {
                _basic_GroupPage.NotifyChangedGlobalInfo(changeType, p);
            }
            if (_extend_GroupPage != null)
            {
                _extend_GroupPage.NotifyChangedGlobalInfo(changeType, p);
            }
            if (_basicDaDi_GroupPage != null)
            {
                _basicDaDi_GroupPage.NotifyChangedGlobalInfo(changeType, p);
            }

            if (changeType == GlobalInfoType.DataSourceChange)
            {
                this.OnDataManager_DataSourceChanged();
            }
        }

        #endregion

    }
}
