/*
 * Searches in the background for parameter sets of the current plan whose back-tested results pass
 * user-chosen filters, and lists the matches in a grid sorted by correction. StartSearch reads
 * every filter on the UI thread. A BackgroundWorker loop then keeps resetting a cloned parameter,
 * runs the plan over the data source, checks each enabled filter, and posts each match to the
 * dispatcher, which adds it to _planStateInfoList. _gonoISearch and _searchGeneration are shared
 * between the UI and the worker so a run can be ended or replaced by a newer start. Chosen rows
 * are handed to listeners of OnAddPlanParameter or OnAddPlanParameters, and the filter settings
 * and column order are restored in the constructor and saved in OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using ZalvaNex;
using ZalvaNex.Controls;
using ZalvaNex.WinAPI;
using Visifire.Charts;
using System.ComponentModel;


namespace ZalvaNex.CP.App
{
    public partial class PlanISearchWindow : RGBWindow
    {
        #region 变量

        /// <summary>
        /// Settings node used for every value this window reads and writes; LoadColumnOrder and
        /// SaveColumnOrder pass the same name as a literal.
        /// </summary>
        private const string SETTING_NODE_NAME = "PlanISearchWindow";
        /// <summary>
        /// Tri-state outcome: null while a run is in progress, true once the worker has reached the
        /// requested match count, and false initially or after StopSearch. UpdateUI enables
        /// Button_Ok only when this is true and no search is running.
        /// </summary>
        private Nullable<bool> _iSearchSuc = false;
        /// <summary>
        /// Loop flag polled by the worker. StopSearch, OnClosing and the worker itself (once enough
        /// matches are found) clear it.
        /// </summary>
        private bool _gonoISearch;
        /// <summary>
        /// Bumped by every StartSearch. Each worker and each of its dispatcher callbacks compare
        /// the value they captured against it, so a superseded run neither adds rows to the new
        /// list nor marks it finished.
        /// </summary>
        private int _searchGeneration;
        /// <summary>
        /// History data from the data manager; StartSearch returns at once when it holds no rows.
        /// </summary>
        private List<LotteryData> _dataSource;
        /// <summary>
        /// Row count passed to ExecutePlan for every trial; it also caps the cycle-count filter
        /// editor.
        /// </summary>
        private int _planDataCount;
        /// <summary>
        /// Matches found by the current run. The dispatcher adds to it on the UI thread, and the
        /// worker reads it under a lock to skip duplicates.
        /// </summary>
        private ObservableCollection<PlanStateInfo> _planStateInfoList = new ObservableCollection<PlanStateInfo>();
        /// <summary>
        /// Default view over _planStateInfoList; UpdateUI binds it to the grid and sets its sort.
        /// </summary>
        private ListCollectionView _planStateInfoListView;
        /// <summary>
        /// The entry index is the logicType given to CompareValue (0 equal, 1 less or equal, 2
        /// greater or equal) and is the value saved in settings.
        /// </summary>
        private List<string> _logicList;
        #endregion

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="planDataCount"></param>
        public PlanISearchWindow(IDataPlan plan, int planDataCount)
        {
            InitializeComponent();
            // For a licensed user (ServiceState >= 0), the search count
            // cap rises from the XAML limit of 100 to 100000.
            if (CoreApp.CurApp.CurClient.ServiceState >= 0)
            {
                NumberEditor_PSearchCount.MaxValue = 100000;
            }
            _planDataCount = planDataCount;
            // The cycle-count filter cannot ask for more history rows than the plan is run over.
            NumberEditor_ClycleCount.MaxValue = planDataCount;
            // One shared list serves all seven compare boxes, so their SelectedIndex values all
            // use the same encoding.
            _logicList = new List<string>() { "=", "<=", ">=" };
            ComboBox_Correction_Logic.ItemsSource = _logicList;
            ComboBox_ClycleCount_Logic.ItemsSource = _logicList;
            ComboBox_RemainTermCount_Logic.ItemsSource = _logicList;
            ComboBox_MaxError_Logic.ItemsSource = _logicList;//错误值比较方式
            ComboBox_MaxRight_Logic.ItemsSource = _logicList;//正确组数比较方式
            ComboBox_CurError_Logic.ItemsSource = _logicList;//错误值比较方式
            ComboBox_CurRight_Logic.ItemsSource = _logicList;//正确组数比较方式
            //读取上次的设置
            ComboBox_Correction_Logic.SelectedIndex = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_Correction_Logic", 2, SETTING_NODE_NAME);
            // A default applies when nothing was saved. The correction, cycle, remain, MaxRight
            // and CurRight boxes default to index 2 (>=), and the two error boxes default to index
            // 1 (<=).
            ComboBox_ClycleCount_Logic.SelectedIndex = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_ClycleCount_Logic", 2, SETTING_NODE_NAME);
            ComboBox_RemainTermCount_Logic.SelectedIndex = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_RemainTermCount_Logic", 2, SETTING_NODE_NAME);
            ComboBox_MaxError_Logic.SelectedIndex = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_MaxError_Logic", 1, SETTING_NODE_NAME);
            ComboBox_MaxRight_Logic.SelectedIndex = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_MaxRight_Logic", 2, SETTING_NODE_NAME);
            ComboBox_CurError_Logic.SelectedIndex = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_CurError_Logic", 1, SETTING_NODE_NAME);
            ComboBox_CurRight_Logic.SelectedIndex = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_CurRight_Logic", 2, SETTING_NODE_NAME);
            // Correction is stored as a percentage; StartSearch divides it by 100 before
            // comparing.
            NumberEditor_PSearchCount.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("PSearchCount", 10, SETTING_NODE_NAME);
            NumberEditor_ClycleCount.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("ClycleCount", 0, SETTING_NODE_NAME);
            NumberEditor_Correction.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("Correction", 0, SETTING_NODE_NAME);
            NumberEditor_RemainTermCount.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("RemainTermCount", 1, SETTING_NODE_NAME);
            NumberEditor_MaxError.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("MaxError", 3, SETTING_NODE_NAME);
            NumberEditor_MaxRight.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("MaxRight", 3, SETTING_NODE_NAME);
            NumberEditor_CurError.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("CurError", 0, SETTING_NODE_NAME);
            NumberEditor_CurRight.Value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("CurRight", 0, SETTING_NODE_NAME);
            CheckBox_Correction.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_Correction", false, SETTING_NODE_NAME);
            CheckBox_ClycleCount.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_ClycleCount", false, SETTING_NODE_NAME);
            CheckBox_RemainTermCount.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_RemainTermCount", false, SETTING_NODE_NAME);
            CheckBox_MaxError.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_MaxError", false, SETTING_NODE_NAME);
            CheckBox_MaxRight.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_MaxRight", false, SETTING_NODE_NAME);
            CheckBox_CurError.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_CurError", false, SETTING_NODE_NAME);
            CheckBox_CurRight.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_CurRight", false, SETTING_NODE_NAME);
            CheckBox_ShowParam.IsChecked = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_ShowParam", false, SETTING_NODE_NAME);
            CurrentPlan = plan;
            if (CurrentPlan != null)
            {
                // The remain-term filter is capped at the plan cycle of the current parameter;
                // with no plan the editor keeps its own limit.
                NumberEditor_RemainTermCount.MaxValue = CurrentPlan.CurParameterCopy.PlanCycle;
            }
            LoadColumnOrder();
            // With no plan the whole window is disabled, so no search can start; the worker also
            // checks for null on its own.
            IsEnabled = CurrentPlan != null;
            _dataSource = CoreApp.CurApp.CurClient.DataManager.DataSource;
            _planStateInfoListView = CollectionViewSource.GetDefaultView(_planStateInfoList) as ListCollectionView;
        }

        #endregion

        #region 重载
        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call runs first so that a handler cancelling the close leaves the settings
            // untouched and the search running.
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            // Clearing the flag makes a running worker leave its loop at its next check.
            _gonoISearch = false;
            // Numbers are stored as editor text, compare modes as index strings and checkboxes as
            // bool? text; the constructor reads them back with typed GetAttributeValue calls.
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("PSearchCount", NumberEditor_PSearchCount.Text, SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Correction", NumberEditor_Correction.Text, SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ClycleCount", NumberEditor_ClycleCount.Text, SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("RemainTermCount", NumberEditor_RemainTermCount.Text, SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("MaxError", NumberEditor_MaxError.Text, SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("MaxRight", NumberEditor_MaxRight.Text, SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurError", NumberEditor_CurError.Text, SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurRight", NumberEditor_CurRight.Text, SETTING_NODE_NAME);

            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_Correction_Logic", ComboBox_Correction_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_ClycleCount_Logic", ComboBox_ClycleCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_RemainTermCount_Logic", ComboBox_RemainTermCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_MaxError_Logic", ComboBox_MaxError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_MaxRight_Logic", ComboBox_MaxRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_CurError_Logic", ComboBox_CurError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_CurRight_Logic", ComboBox_CurRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);

            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_Correction", CheckBox_Correction.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_ClycleCount", CheckBox_ClycleCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_RemainTermCount", CheckBox_RemainTermCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_MaxError", CheckBox_MaxError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_MaxRight", CheckBox_MaxRight.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_CurError", CheckBox_CurError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_CurRight", CheckBox_CurRight.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_ShowParam", CheckBox_ShowParam.IsChecked.ToString(), SETTING_NODE_NAME);

            SaveColumnOrder();
        }

        #endregion 

        #region 属性

        public IDataPlan CurrentPlan { get; set; }
        /// <summary>
        /// Set only when a listener of OnAddPlanParameter(s) leaves the first event parameter
        /// non-null.
        /// </summary>
        public PlanParameter NewPlanParameter { get; private set; }
        #endregion

        #region Event
        /// <summary>
        /// Raised with a one-element array holding a deep clone of the selected row's parameter.
        /// The window treats a non-null Param[0] after the call as success.
        /// </summary>
        public event EventHandler<RGBEventArgs> OnAddPlanParameter;
        /// <summary>
        /// Raised with deep clones of all selected rows' parameters; only the first entry is
        /// checked for success.
        /// </summary>
        public event EventHandler<RGBEventArgs> OnAddPlanParameters;
        #endregion

        #region 方法

        /// <summary>
        /// 开始反向搜索
        /// </summary>
        private void StartSearch()
        {
            if (_dataSource.Count == 0)
            {
                return;
            }
            // The flag, generation and null outcome are set before UpdateUI, so the grid is
            // detached, Start is disabled and OK stays off for this run.
            _gonoISearch = true;
            int generation = ++_searchGeneration;
            _iSearchSuc = null;
            _planStateInfoList.Clear();
            UpdateUI();
            // All filter values are read here on the UI thread and captured by the worker; a null
            // value means that filter is switched off.
            float? correction = null;
            int correctionLogic = ComboBox_Correction_Logic.SelectedIndex;
            int? clycleCount = null;
            int clycleCountLogic = ComboBox_ClycleCount_Logic.SelectedIndex;
            int? remainTermCount = null;
            int remainTermCountLogic = ComboBox_RemainTermCount_Logic.SelectedIndex;
            float? maxError = null;
            int maxErrorLogic = ComboBox_MaxError_Logic.SelectedIndex;
            float? curError = null;
            int curErrorLogic = ComboBox_CurError_Logic.SelectedIndex;
            float? maxRight = null;
            int maxRightLogic = ComboBox_MaxRight_Logic.SelectedIndex;
            float? curRight = null;
            int curRightLogic = ComboBox_CurRight_Logic.SelectedIndex;
            int maxPCount = (int)NumberEditor_PSearchCount.Value;
            if (CheckBox_Correction.IsChecked == true)
            {
                // Turns the percentage into a fraction, e.g. 60 becomes 0.6, to match
                // planCorrection.
                correction = (float)NumberEditor_Correction.Value / 100.0f;
            }
            if (CheckBox_ClycleCount.IsChecked == true)
            {
                clycleCount = (int)NumberEditor_ClycleCount.Value;
            }
            if (CheckBox_RemainTermCount.IsChecked == true)
            {
                remainTermCount = (int)NumberEditor_RemainTermCount.Value;
            }
            if (CheckBox_MaxError.IsChecked == true)
            {
                maxError = (float)NumberEditor_MaxError.Value;
            }
            if (CheckBox_CurError.IsChecked == true)
            {
                curError = (float)NumberEditor_CurError.Value;
            }
            if (CheckBox_MaxRight.IsChecked == true)
            {
                maxRight = (float)NumberEditor_MaxRight.Value;
            }
            if (CheckBox_CurRight.IsChecked == true)
            {
                curRight = (float)NumberEditor_CurRight.Value;
            }
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate
            {
                // Serialises workers. A new start waits here until the previous worker sees the
                // generation change and finishes, including queueing its final UpdateUI.
                lock (this)
                {
                    if (CurrentPlan == null)
                    {
                        return;
                    }
                    // A deep clone lets the loop reset the modulus without touching the plan's own
                    // parameter copy.
                    PlanParameter p = CurrentPlan.CurParameterCopy.DeepClone();
                    int pCount = 0;
                    // Runs until stopped, until enough matches are found, or until a newer
                    // StartSearch bumps the generation.
                    while (_gonoISearch && generation == _searchGeneration)
                    {
                        p.ResetModulus();
                        string curModulusString = p.GetModulusString();
                        lock (_planStateInfoList)
                        {
                            // A modulus already in the list is skipped. The check only sees rows
                            // the dispatcher has already added.
                            if (_planStateInfoList.FirstOrDefault(x => x.ModulusString == curModulusString) != null)
                            {
                                continue;
                            }  
                        }
                        // The last result is the pending next term; every earlier result is
                        // history.
                        List<DMSMResult> dmsmResultList = DataPlanSubPage.ExecutePlan(CurrentPlan, p, _dataSource, _planDataCount, false);
                        DMSMResult nextResult = dmsmResultList[dmsmResultList.Count - 1];
                        //计算历史正确率
                        float planCorrection = (float)dmsmResultList.Count(x => x.Result > 0) / (float)dmsmResultList.Count(x => x.Result != -1);
                        bool condition1 = !correction.HasValue || CompareValue(planCorrection, correction.Value, correctionLogic);
                        if (condition1)
                        {
                            // The pending last result is not counted, so 21 results are compared
                            // as 20.
                            condition1 = !clycleCount.HasValue || CompareValue(dmsmResultList.Count - 1, clycleCount.Value, clycleCountLogic);
                            if (condition1)
                            {
                                // Continuation statistics: index 0 is max right, 1 current right,
                                // 2 max error and 3 current error, matching the filters below and
                                // the row fields.
                                int[] vs = DataPlanSubPage.GetContinuationProperties(dmsmResultList, p.PlanCycle).Data as int[];
                                bool condition2 = !maxError.HasValue || CompareValue((float)vs[2], maxError.Value, maxErrorLogic);
                                if (condition2)
                                {
                                    condition2 = !curError.HasValue || CompareValue((float)vs[3], curError.Value, curErrorLogic);
                                    if (condition2)
                                    {
                                        condition2 = !maxRight.HasValue || CompareValue((float)vs[0], maxRight.Value, maxRightLogic);
                                        if (condition2)
                                        {
                                            condition2 = !curRight.HasValue || CompareValue((float)vs[1], curRight.Value, curRightLogic);
                                            if (condition2)
                                            {
                                                // Terms left in the current cycle. For example, a
                                                // PlanCycle of 5 and a sub-cycle index of 2 give 5 -
                                                // 2 + 1 = 4.
                                                int remainCount = p.PlanCycle - DataPlanSubPage.GetLastSubClycleIndex(nextResult.StartTerm) + 1;
                                                condition2 = !remainTermCount.HasValue || CompareValue(remainCount, remainTermCount.Value, remainTermCountLogic);
                                                if (condition2)
                                                {
                                                    // Counts matches of this run only. Reaching
                                                    // maxPCount marks success and ends the loop after
                                                    // this match is posted. The generation check keeps a
                                                    // superseded worker from finishing a newer run.
                                                    pCount++;
                                                    if (pCount >= maxPCount && generation == _searchGeneration)
                                                    {
                                                        _iSearchSuc = true;
                                                        _gonoISearch = false;
                                                    }
                                                    // Cloned again because p is reset on the next pass,
                                                    // before the dispatcher callback runs.
                                                    PlanParameter p2 = p.DeepClone();
                                                    Dispatcher.BeginInvoke(new Action(delegate
                                                    {
                                                        // Results queued by a run that has since been
                                                        // replaced are dropped.
                                                        if (generation != _searchGeneration)
                                                        {
                                                            return;
                                                        }
                                                        PlanStateInfo pst = new PlanStateInfo
                                                        {
                                                            Parameter = p2,
                                                            RemainTermCount = remainCount,
                                                            Correction = planCorrection,
                                                            ClycleCount = dmsmResultList.Count - 1,//命中期数比长度少一位
                                                            MaxError = vs[2],
                                                            CurError = vs[3],
                                                            MaxRight = vs[0],
                                                            CurRight = vs[1],
                                                            DMSMResultData = nextResult,
                                                            NextData = nextResult.GetDMSMForecastString()
                                                        };
                                                        // Same lock the worker takes for its duplicate
                                                        // check. The title reads the captured pCount when
                                                        // the callback runs, so it can show a later count
                                                        // than this row's.
                                                        lock (_planStateInfoList)
                                                        {
                                                            _planStateInfoList.Add(pst);
                                                            ProgressIndicator_Main.Title = "正在搜索 - " + pCount.ToString() + "/" + maxPCount.ToString() + "（如长时间未搜索到公式请停止搜索，降低条件再试。）";
                                                        }
                                                    }));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Queued after all matches, so the rows are in the list before the UI is
                    // refreshed. With the flag now false, the grid is reattached with its sort and
                    // the first row in sorted order is selected.
                    Dispatcher.BeginInvoke(new Action(delegate
                    {
                        UpdateUI();
                        if (_planStateInfoList.Count != 0)
                        {
                            DataGrid_Main.SelectedItem = _planStateInfoListView.GetItemAt(0);
                        }
                    }));
                }
            };
            worker.RunWorkerCompleted += (s, ex) =>
            {
                // Only failures are handled here.
                if (ex.Error == null) return;
                // The run is stopped only if it is still the current one, so a failing old run
                // does not end a newer run. The message is shown either way.
                if (generation == _searchGeneration)
                {
                    StopSearch();
                }
                RGBMessageBox.Show(ex.Error.Message, "信息提示", null);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 比较值
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="logicType">0：等于，1：小于等于，2：大于等于</param>
        /// <returns></returns>
        private bool CompareValue(int v1, int v2, int logicType)
        {
            // Any logicType other than 1 or 2, including -1 when nothing is selected, falls
            // through to equality.
            if (logicType == 1)
            {
                return v1 <= v2;
            }
            else if (logicType == 2)
            {
                return v1 >= v2;
            }
            else
            {
                return v1 == v2;
            }
        }

        /// <summary>
        /// 比较值
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="logicType">0：等于，1：小于等于，2：大于等于</param>
        /// <returns></returns>
        private bool CompareValue(float v1, float v2, int logicType)
        {
            // Equality here is an exact float compare, so a correction of 0.6 matches only if the
            // computed ratio is exactly that float.
            if (logicType == 1)
            {
                return v1 <= v2;
            }
            else if (logicType == 2)
            {
                return v1 >= v2;
            }
            else
            {
                return v1 == v2;
            }
        }

        /// <summary>
        /// 结束反向搜索
        /// </summary>
        private void StopSearch()
        {
            // The worker exits at its next loop check. A false outcome keeps OK disabled until a
            // row is selected.
            _gonoISearch = false;
            _iSearchSuc = false;
            UpdateUI();
        }

        /// <summary>
        /// 更新UI
        /// </summary>
        private void UpdateUI()
        {
            // While searching the grid has no items source, so new rows show only after the search
            // ends; the sort is re-added each time the grid is reattached.
            if (_gonoISearch)
            {
                DataGrid_Main.ItemsSource = null;
                _planStateInfoListView.SortDescriptions.Clear();
            }
            else
            {
                DataGrid_Main.ItemsSource = _planStateInfoListView;
                _planStateInfoListView.SortDescriptions.Add(new SortDescription("Correction", ListSortDirection.Descending));
            }
            Button_StartSearch.IsEnabled = !_gonoISearch;
            Button_StopSearch.IsEnabled = _gonoISearch;
            Button_Ok.IsEnabled = !_gonoISearch && _iSearchSuc == true;
            ProgressIndicator_Main.IsIndicating = _gonoISearch;
            // Resets the title; during a run, each posted match overwrites it with the current
            // count.
            this.ProgressIndicator_Main.Title = "正在搜索...（如长时间未搜索到公式请停止搜索，降低条件再试。）";
            SetTongjiData();
        }

        /// <summary>
        /// 设置统计数据内容
        /// </summary>
        private void SetTongjiData()
        {
            // Tallies, across all listed rows, how often each value appears in the next forecast's
            // value list. For example, rows with ["01","05"] and ["05"] give "05：2" then "01：1".
            if (!_gonoISearch && _planStateInfoList.Count != 0)
            {
                Dictionary<string, int> tj = new Dictionary<string, int>();
                foreach (List<string> cls in _planStateInfoList.Select(x => x.DMSMResultData.Data.ValueList))
                {
                    foreach (string s in cls)
                    {
                        if (tj.ContainsKey(s))
                        {
                            tj[s]++;
                        }
                        else
                        {
                            tj[s] = 1;
                        }
                    }
                }
                StringBuilder sb = new StringBuilder();
                foreach (var kv in tj.OrderByDescending(x => x.Value))
                {
                    sb.Append(kv.Key).Append("：").Append(kv.Value).Append("\n");
                }
                TextEditor_DataTongji.Text = sb.ToString();
            }
            else
            {
                TextEditor_DataTongji.Text = "";
            }
        }

        /// <summary>
        /// 设置当前用户正在使用的玩法公式
        /// </summary>
        /// <returns></returns>
        private bool SetPlanCurParameter()
        {
            // Returns false only when no row is selected; it returns true whether or not a
            // listener accepted the parameter.
            PlanStateInfo pi = DataGrid_Main.SelectedItem as PlanStateInfo;
            if (pi == null)
            {
                return false;
            }
            RGBEventArgs args = new RGBEventArgs(new object[] { pi.Parameter.DeepClone() });
            if (OnAddPlanParameter != null)
            {
                OnAddPlanParameter(this, args);
            }
            else
            {
                // With no listener, Param[0] is cleared so no success message appears and
                // NewPlanParameter keeps its value.
                args.Param[0] = null;
            }
            if (args.Param[0] != null)
            {
                this.NewPlanParameter = args.Param[0] as PlanParameter;
                RGBMessageBox.Show("公式添加成功！", "信息提示", null, RGBMesType.Success, RGBMesButtons.OK);
            }
            return true;
        }

        /// <summary>
        /// 设置当前用户正在使用的玩法公式
        /// </summary>
        /// <returns></returns>
        private bool SetPlanCurParameters()
        {
            // False with no selection lets Button_Ok_Click show its hint; otherwise it returns
            // true even if nothing was added.
            if (DataGrid_Main.SelectedItems.Count == 0)
            {
                return false;
            }
            PlanParameter[] ps = new PlanParameter[DataGrid_Main.SelectedItems.Count];
            int i = 0;
            // Clones follow the grid's SelectedItems order.
            foreach (PlanStateInfo pi in DataGrid_Main.SelectedItems)
            {
                ps[i] = pi.Parameter.DeepClone();
                i++;
            }
            RGBEventArgs args = new RGBEventArgs(ps);
            if (OnAddPlanParameters != null)
            {
                OnAddPlanParameters(this, args);
            }
            else
            {
                args.Param[0] = null;
            }
            if (args.Param[0] != null)
            {
                // Only the last parameter in selection order is kept as NewPlanParameter.
                this.NewPlanParameter = ps[ps.Length - 1];
                RGBMessageBox.Show("公式添加成功！", "信息提示", null, RGBMesType.Success, RGBMesButtons.OK);
            }
            
            return true;
        }
        #region 表格辅助方法

        #region 保存列顺序
        /// <summary>
        /// 加载列顺序
        /// </summary>
        private void LoadColumnOrder()
        {
            //加载表格
            string order = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<string>("ColumnOrder", null, "PlanISearchWindow");
            // No saved order leaves the XAML column order as it is.
            if (string.IsNullOrWhiteSpace(order))
            {
                return;
            }
            int index = 0;
            // Headers are matched by their text. Unknown names are skipped without using up an
            // index, so "A,X,B" puts A at 0 and B at 1.
            foreach (string s in order.Split(','))
            {
                string colHeader = s;
                DataGridColumn c = DataGrid_Main.Columns.FirstOrDefault(x => x.Header.ToString() == colHeader);
                if (c != null)
                {
                    c.DisplayIndex = index;
                    index++;
                }
            }
        }

        /// <summary>
        /// 保存列顺序
        /// </summary>
        private void SaveColumnOrder()
        {
            StringBuilder sb = new StringBuilder();
            // Headers are joined in display order, and the trailing comma is then removed so the
            // format matches what LoadColumnOrder splits.
            foreach (var c in DataGrid_Main.Columns.OrderBy(x => x.DisplayIndex))
            {
                sb.Append(c.Header);
                sb.Append(",");
            }
            sb.Remove(sb.Length - 1, 1);
            CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ColumnOrder", sb.ToString(), "PlanISearchWindow");
        }

        #endregion

        #endregion

        #endregion

        #region 事件

        private void DataGrid_Main_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enables OK whenever a row is selected, even though UpdateUI disables it after a run
            // that did not reach its count.
            Button_Ok.IsEnabled = DataGrid_Main.SelectedItem != null;
        }

        private void DataGrid_Main_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click adds only the single selected row's parameter, through
            // OnAddPlanParameter.
            SetPlanCurParameter();
        }

        private void Button_StartSearch_Click(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        private void Button_StopSearch_Click(object sender, RoutedEventArgs e)
        {
            StopSearch();
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Adds every selected row through OnAddPlanParameters.
            if (!SetPlanCurParameters())
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.Information, RGBMesButtons.OK);
            }
        }

        /// <summary>
        /// 复制公式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.Information, RGBMesButtons.OK);
                return;
            }
            StringBuilder sb = new StringBuilder();
            // One forecast line per selected row, in selection order, each ending in CRLF.
            foreach (PlanStateInfo pst in DataGrid_Main.SelectedItems)
            {
                sb.Append(pst.NextData);
                sb.Append("\r\n");
            }
            try
            {
                // Clipboard access can fail while another process holds it; the failure is
                // reported instead of thrown.
                System.Windows.Forms.Clipboard.SetDataObject(sb.ToString());
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n" + ex.Message, "信息提示", null, RGBMesType.Warning, RGBMesButtons.OK);
            }
        }

        /// <summary>
        /// 全选公式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_SelectAll_Click_1(object sender, RoutedEventArgs e)
        {
            this.DataGrid_Main.SelectAll();
        }

        /// <summary>
        /// 复制表格内容的时候，如果排序的话，会有个序号，去掉那个
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_Main_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            // Keeps only the last cell of each copied row and drops every cell before it.
            e.ClipboardRowContent.RemoveRange(0, e.ClipboardRowContent.Count - 1);
        }

        private void CheckBox_ShowParam_Checked(object sender, RoutedEventArgs e)
        {
            // Column 0 holds the parameter; these two handlers toggle it with CheckBox_ShowParam.
            DataGrid_Main.Columns[0].Visibility = Visibility.Visible;
        }

        private void CheckBox_ShowParam_Unchecked(object sender, RoutedEventArgs e)
        {
            DataGrid_Main.Columns[0].Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
