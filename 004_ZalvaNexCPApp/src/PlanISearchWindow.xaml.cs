/*
 * Searches for plan parameters at random: it fills the current plan's parameter copy with random
 * bytes, runs the plan over a snapshot of the loaded data, and keeps each parameter set whose
 * results pass the user's optional filters. StartSearch reads every filter from the UI thread into
 * locals. A BackgroundWorker then loops until it is stopped, the quota of matches is reached, or a
 * newer search starts. Each match is cloned and posted to the dispatcher, which adds it to the
 * observable list behind the grid. UpdateUI switches buttons and sorting between the running and
 * idle states. Filter choices are loaded from user settings in the constructor and saved in
 * OnClosing, and the selected rows go to subscribers of the two add events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 播放公式智能查找窗口类。
    /// </summary>
    public partial class PlanISearchWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Settings node under which every value this window loads in the constructor and saves in
        /// OnClosing is stored.
        /// </summary>
        private const string SETTING_NODE_NAME = "PlanISearchWindow";
        private Random _random = new Random();
        /// <summary>
        /// Keeps the worker loop running while true; cleared by StopSearch, by OnClosing, or by the
        /// worker itself once the quota is met.
        /// </summary>
        private bool _gonoISearch = false;
        /// <summary>
        /// Incremented by each StartSearch; a worker stops, and its pending grid rows are dropped,
        /// as soon as this differs from the value it captured; volatile so the worker thread sees
        /// the new value.
        /// </summary>
        private volatile int _searchVersion = 0;
        /// <summary>
        /// Null while a search runs, true once the quota was reached, false after a manual stop;
        /// UpdateUI enables Ok only for true.
        /// </summary>
        private bool? _iSearchSuc = false;
        /// <summary>
        /// Copied with ToList in the constructor, so searches run against the data as it was when
        /// the window opened.
        /// </summary>
        private List<LotteryData> _dataSource = null;
        /// <summary>
        /// Passed to ExecutePlan on every candidate and also used as the upper limit of the
        /// cycle-count editor.
        /// </summary>
        private int _planDataCount = 0;
        /// <summary>
        /// Rows are added here; the grid shows them through the default view so sorting can change
        /// without reordering this list.
        /// </summary>
        private ObservableCollection<PlanStateInfo> _planStateInfoList = new ObservableCollection<PlanStateInfo>();
        private ListCollectionView _planStateInfoListView = null;
        /// <summary>
        /// Entry positions carry meaning: index 0 "=", 1 "&lt;=", 2 "&gt;=", matching the logicType
        /// values CompareValue tests.
        /// </summary>
        private List<string> _logicList = null;

        #region 自定义事件

        /// <summary>
        /// 添加播放公式参数事件。
        /// </summary>
        public event EventHandler<RGBEventArgs> OnAddPlanParameter;

        /// <summary>
        /// 批量添加播放公式参数事件。
        /// </summary>
        public event EventHandler<RGBEventArgs> OnAddPlanParameters;

        #endregion

        /// <summary>
        /// 播放公式智能查找窗口构造函数。
        /// </summary>
        public PlanISearchWindow(IDataPlan plan, int planDataCount)
        {
            InitializeComponent();

            this._planDataCount = planDataCount;
            // The cycle-count filter cannot ask for more cycles than the data count given to the
            // plan.
            this.NumberEditor_ClycleCount.MaxValue = planDataCount;

            // One shared list backs all seven comparison combo boxes, so their SelectedIndex
            // values all mean the same operator.
            this._logicList = new List<string>(3) { "=", "<=", ">=" };
            this.ComboBox_Correction_Logic.ItemsSource = this._logicList;
            this.ComboBox_ClycleCount_Logic.ItemsSource = this._logicList;
            this.ComboBox_RemainTermCount_Logic.ItemsSource = this._logicList;
            this.ComboBox_MaxError_Logic.ItemsSource = this._logicList;
            this.ComboBox_MaxRight_Logic.ItemsSource = this._logicList;
            this.ComboBox_CurError_Logic.ItemsSource = this._logicList;
            this.ComboBox_CurRight_Logic.ItemsSource = this._logicList;

            //读取上次配置
            this.ComboBox_Correction_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>
                (@"ComboBox_Correction_Logic", 2, SETTING_NODE_NAME);
            // Unsaved defaults are index 2 (">=") for correction, cycle count, remaining terms and
            // right streaks, and index 1 ("<=") for the error streaks.
            this.ComboBox_ClycleCount_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>
                (@"ComboBox_ClycleCount_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_RemainTermCount_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>
                (@"ComboBox_RemainTermCount_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_MaxError_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>
                (@"ComboBox_MaxError_Logic", 1, SETTING_NODE_NAME);
            this.ComboBox_MaxRight_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>
                (@"ComboBox_MaxRight_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_CurError_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>
                (@"ComboBox_CurError_Logic", 1, SETTING_NODE_NAME);
            this.ComboBox_CurRight_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>
                (@"ComboBox_CurRight_Logic", 2, SETTING_NODE_NAME);

            // Unsaved defaults: quota 10 matches, remaining terms 1, max error and max right 3,
            // the rest 0.
            this.NumberEditor_PSearchCount.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"PSearchCount", 10, SETTING_NODE_NAME);
            this.NumberEditor_ClycleCount.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"ClycleCount", 0, SETTING_NODE_NAME);
            this.NumberEditor_Correction.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"Correction", 0, SETTING_NODE_NAME);
            this.NumberEditor_RemainTermCount.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"RemainTermCount", 1, SETTING_NODE_NAME);
            this.NumberEditor_MaxError.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"MaxError", 3, SETTING_NODE_NAME);
            this.NumberEditor_MaxRight.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"MaxRight", 3, SETTING_NODE_NAME);
            this.NumberEditor_CurError.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"CurError", 0, SETTING_NODE_NAME);
            this.NumberEditor_CurRight.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue<double>
                (@"CurRight", 0, SETTING_NODE_NAME);

            // Every filter starts unchecked, so a first search with default settings accepts each
            // candidate.
            this.CheckBox_Correction.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue<bool>
                (@"CheckBox_Correction", false, SETTING_NODE_NAME);
            this.CheckBox_ClycleCount.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue<bool>
                (@"CheckBox_ClycleCount", false, SETTING_NODE_NAME);
            this.CheckBox_RemainTermCount.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue<bool>
                (@"CheckBox_RemainTermCount", false, SETTING_NODE_NAME);
            this.CheckBox_MaxError.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue<bool>
                (@"CheckBox_MaxError", false, SETTING_NODE_NAME);
            this.CheckBox_MaxRight.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue<bool>
                (@"CheckBox_MaxRight", false, SETTING_NODE_NAME);
            this.CheckBox_CurError.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue<bool>
                (@"CheckBox_CurError", false, SETTING_NODE_NAME);
            this.CheckBox_CurRight.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue<bool>
                (@"CheckBox_CurRight", false, SETTING_NODE_NAME);


            // The remaining-term filter is capped at the plan cycle; with no plan the whole window
            // is disabled below and no search can start.
            this.CurrentPlan = plan;
            if (this.CurrentPlan != null)
            {
                this.NumberEditor_RemainTermCount.MaxValue = this.CurrentPlan.CurParameterCopy.PlanCycle;
            }

            this.IsEnabled = (this.CurrentPlan != null);

            // Takes the data snapshot the worker reads, so the worker never touches the live
            // collection.
            this._dataSource = CoreClient.Current.DataManager.DataSource.ToList();
            // For an ObservableCollection the default view is a ListCollectionView, which gives
            // the GetItemAt and SortDescriptions used later.
            this._planStateInfoListView = CollectionViewSource.GetDefaultView(this._planStateInfoList) as ListCollectionView;
            this.DataGrid_Main.ItemsSource = this._planStateInfoListView;
        }

        #region 窗口关闭事件处理

        /// <summary>
        /// 处理窗口关闭事件(将本次设置值写入配置文件)。
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Numbers are saved as the editor text; the constructor reads them back as double.
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"PSearchCount", this.NumberEditor_PSearchCount.Text, SETTING_NODE_NAME);

            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"Correction", this.NumberEditor_Correction.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"ClycleCount", this.NumberEditor_ClycleCount.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"RemainTermCount", this.NumberEditor_RemainTermCount.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"MaxError", this.NumberEditor_MaxError.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"MaxRight", this.NumberEditor_MaxRight.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CurError", this.NumberEditor_CurError.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CurRight", this.NumberEditor_CurRight.Text, SETTING_NODE_NAME);

            // Combo box choices are saved as their index, so the order of _logicList must stay
            // fixed for saved settings to keep their meaning.
            CoreClient.Current.UserLotterySettings.SetAttributeValue
                (@"ComboBox_Correction_Logic", this.ComboBox_Correction_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue
                (@"ComboBox_ClycleCount_Logic", this.ComboBox_ClycleCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue
                (@"ComboBox_RemainTermCount_Logic", this.ComboBox_RemainTermCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue
                (@"ComboBox_MaxError_Logic", this.ComboBox_MaxError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue
                (@"ComboBox_MaxRight_Logic", this.ComboBox_MaxRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue
                (@"ComboBox_CurError_Logic", this.ComboBox_CurError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue
                (@"ComboBox_CurRight_Logic", this.ComboBox_CurRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);


            // Checkbox states are saved as the text of IsChecked and read back as bool.
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CheckBox_Correction", this.CheckBox_Correction.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CheckBox_ClycleCount", this.CheckBox_ClycleCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CheckBox_RemainTermCount", this.CheckBox_RemainTermCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CheckBox_MaxError", this.CheckBox_MaxError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CheckBox_MaxRight", this.CheckBox_MaxRight.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CheckBox_CurError", this.CheckBox_CurError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue(@"CheckBox_CurRight", this.CheckBox_CurRight.IsChecked.ToString(), SETTING_NODE_NAME);

            // Clearing the flag makes a running worker leave its loop at its next check instead of
            // running on after the window is gone.
            this._gonoISearch = false;
            base.OnClosing(e);
        }

        #endregion

        /// <summary>
        /// 当前播放公式。
        /// </summary>
        public IDataPlan CurrentPlan
        {
            // The search writes random bytes straight into this plan's CurParameterCopy.Modulus,
            // so after a search the plan holds the last candidate tried.
            get;
            set;
        }

        /// <summary>
        /// 新计划参数。
        /// </summary>
        public PlanParameter NewPlanParameter
        {
            // Set from the handler's returned parameter by SetPlanCurParameter, or to the last
            // selected clone by SetPlanCurParameters.
            get;
            private set;
        }

        #region 私有方法

        /// <summary>
        /// 开始查找。
        /// </summary>
        private void StartSearch()
        {
            // Checks the live data manager, not the snapshot; with no data nothing starts and the
            // UI is left as it was.
            if (CoreClient.Current.DataManager.DataSource.Count == 0)
            {
                return;
            }

            // Raising the flag and the version before clearing the list means rows still queued by
            // an older worker see a new version and discard themselves.
            this._gonoISearch = true;
            int version = ++this._searchVersion;
            this._iSearchSuc = null;
            this._planStateInfoList.Clear();

            // With the flag now true, UpdateUI removes sorting so new rows appear in arrival
            // order, and it switches the buttons to the running state.
            this.UpdateUI();

            // Each filter value stays null unless its checkbox is ticked, and null means the
            // filter is skipped; the operator indices are read either way.
            double? correction = null;
            int correctionLogic = this.ComboBox_Correction_Logic.SelectedIndex;
            int? clycleCount = null;
            int clycleCountLogic = this.ComboBox_ClycleCount_Logic.SelectedIndex;
            int? remainTermCount = null;
            int remainTermCountLogic = this.ComboBox_RemainTermCount_Logic.SelectedIndex;
            double? maxError = null;
            int maxErrorLogic = this.ComboBox_MaxError_Logic.SelectedIndex;
            double? curError = null;
            int curErrorLogic = this.ComboBox_CurError_Logic.SelectedIndex;
            double? maxRight = null;
            int maxRightLogic = this.ComboBox_MaxRight_Logic.SelectedIndex;
            double? curRight = null;
            int curRightLogic = this.ComboBox_CurRight_Logic.SelectedIndex;
            // The quota is truncated to an int; a quota of 0 or less still keeps one match, since
            // the first match already satisfies foundCount >= maxPCount.
            int maxPCount = (int)this.NumberEditor_PSearchCount.Value;

            if (this.CheckBox_Correction.IsChecked == true)
            {
                // The editor takes a percentage, while the computed correction is a ratio, so 60
                // becomes 0.6.
                correction = this.NumberEditor_Correction.Value / 100;
            }
            if (this.CheckBox_ClycleCount.IsChecked == true)
            {
                clycleCount = (int)this.NumberEditor_ClycleCount.Value;
            }
            if (this.CheckBox_RemainTermCount.IsChecked == true)
            {
                remainTermCount = (int)this.NumberEditor_RemainTermCount.Value;
            }
            if (this.CheckBox_MaxError.IsChecked == true)
            {
                maxError = this.NumberEditor_MaxError.Value;
            }
            if (this.CheckBox_CurError.IsChecked == true)
            {
                curError = this.NumberEditor_CurError.Value;
            }
            if (this.CheckBox_MaxRight.IsChecked == true)
            {
                maxRight = this.NumberEditor_MaxRight.Value;
            }
            if (this.CheckBox_CurRight.IsChecked == true)
            {
                curRight = this.NumberEditor_CurRight.Value;
            }

            // Everything the worker needs was copied into locals above, because control properties
            // may only be read on the UI thread.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, ex) =>
                {
                    // Locking the window serializes workers: a new search's worker waits until the
                    // previous one sees the changed version and leaves its loop.
                    lock (this)
                    {
                        // Returns before the loop and before the final UI update is posted.
                        if (this.CurrentPlan == null)
                        {
                            return;
                        }
                        
                        int foundCount = 0;
                        // Runs until stopped, until the quota is met, or until StartSearch has
                        // begun a newer search.
                        while (this._gonoISearch && version == this._searchVersion)
                        {
                            // The candidate is made by overwriting the plan's Modulus array in
                            // place with random bytes, then evaluating the plan as it now stands.
                            this._random.NextBytes(this.CurrentPlan.CurParameterCopy.Modulus);

                            // The last entry of the result list is treated as the upcoming
                            // forecast, and the others as completed cycles.
                            List<DMSMResult> dmsmResultList = DataPlanSubPage.ExecutePlan(this.CurrentPlan, this._dataSource, this._planDataCount, false);
                            DMSMResult nextResult = dmsmResultList[dmsmResultList.Count - 1];
                            // Correction is the count of results above 0 divided by the count not
                            // equal to -1; for example 6 positives among 9 such results gives
                            // 0.667. With no such results this is 0/0, a NaN, which fails every
                            // comparison.
                            float planCorrection = dmsmResultList.Count(x => x.Result > 0) / (float)dmsmResultList.Count(x => x.Result != -1);
                            // Filters are nested so each is tested only if the previous ones pass,
                            // and the streak properties are computed only for candidates that pass
                            // correction and cycle count.
                            if (correction == null || this.CompareValue(planCorrection, correction.Value, correctionLogic))
                            {
                                // The cycle count excludes the final forecast entry, hence Count -
                                // 1; both operands are int, so the int overload is used.
                                if (clycleCount == null || this.CompareValue(dmsmResultList.Count - 1, clycleCount.Value, clycleCountLogic))
                                {
                                    // Array positions used below: [0] max right, [1] current
                                    // right, [2] max error, [3] current error; as ints they are
                                    // compared through the double overload.
                                    int[] continuousTermProperty = DataPlanSubPage.GetContinuationProperties(dmsmResultList, this.CurrentPlan.CurParameterCopy.PlanCycle).Data as int[];
                                    if (maxError == null || this.CompareValue(continuousTermProperty[2], maxError.Value, maxErrorLogic))
                                    {
                                        if (curError == null || this.CompareValue(continuousTermProperty[3], curError.Value, curErrorLogic))
                                        {
                                            if (maxRight == null || this.CompareValue(continuousTermProperty[0], maxRight.Value, maxRightLogic))
                                            {
                                                if (curRight == null || this.CompareValue(continuousTermProperty[1], curRight.Value, curRightLogic))
                                                {
                                                    // Worked example: a PlanCycle of 5 and a last
                                                    // sub-cycle index of 3 give 5 - 3 + 1 = 3 remaining
                                                    // terms.
                                                    int remainCount = this.CurrentPlan.CurParameterCopy.PlanCycle - DataPlanSubPage.GetLastSubClycleIndex(nextResult.StartTerm) + 1;
                                                    if (remainTermCount == null || this.CompareValue(remainCount, remainTermCount.Value, remainTermCountLogic)) //符合残期筛选条件  
                                                    {
                                                        foundCount++;
                                                        // The version check keeps a stale worker from ending
                                                        // a newer search or marking it successful; the match
                                                        // that meets the quota is still added below.
                                                        if (foundCount >= maxPCount && version == this._searchVersion)
                                                        {
                                                            this._iSearchSuc = true;
                                                            this._gonoISearch = false;
                                                        }

                                                        // Cloned now because the next iteration overwrites
                                                        // Modulus in the same parameter object.
                                                        PlanParameter resultParameter = this.CurrentPlan.CurParameterCopy.DeepClone();
                                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                                            {
                                                                // Rows from a search that has since been restarted
                                                                // are dropped, so the cleared grid only fills with
                                                                // the current search's matches.
                                                                if (version != this._searchVersion)
                                                                {
                                                                    return;
                                                                }
                                                                PlanStateInfo item = new PlanStateInfo()
                                                                {
                                                                    Parameter = resultParameter,
                                                                    RemainTermCount = remainCount,
                                                                    Correction = planCorrection,
                                                                    ClycleCount = dmsmResultList.Count - 1,
                                                                    MaxError = continuousTermProperty[2],
                                                                    CurError = continuousTermProperty[3],
                                                                    MaxRight = continuousTermProperty[0],
                                                                    CurRight = continuousTermProperty[1],
                                                                    NextData = nextResult.GetDMSMForecastString()
                                                                };
                                                                this._planStateInfoList.Add(item);
                                                                // Keeps the newest match visible while the unsorted
                                                                // list grows.
                                                                this.DataGrid_Main.ScrollIntoView(item);
                                                            }));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Posted once the loop ends; if the loop ended because a newer search
                        // began, UpdateUI still sees the flag set and keeps the running state.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.UpdateUI();
                                if (this._planStateInfoList.Count != 0)
                                {
                                    // After UpdateUI has applied the descending correction sort,
                                    // item 0 of the view is the match with the highest correction.
                                    this.DataGrid_Main.SelectedItem = this._planStateInfoListView.GetItemAt(0);
                                }
                            }));
                    }
                };
            bw.RunWorkerAsync();
        }
        /// <summary>
        /// logicType is a combo box index: 1 is "&lt;=", 2 is "&gt;=", and any other value,
        /// including 0 and the -1 of an empty selection, is equality.
        /// </summary>
        private bool CompareValue(int v1, int v2, int logicType)
        {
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
        /// Chosen when either argument is floating point, which covers correction (a float widened
        /// to double) and the streak values compared against double filter values.
        /// </summary>
        private bool CompareValue(double v1, double v2, int logicType)
        {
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
        /// 停止查找。
        /// </summary>
        private void StopSearch()
        {
            // Only raises the stop request; the worker leaves its loop at its next check and then
            // posts its own UpdateUI.
            this._gonoISearch = false;
            this._iSearchSuc = false;

            this.UpdateUI();
        }

        /// <summary>
        /// 更新UI(按钮使能开)。
        /// </summary>
        private void UpdateUI()
        {
            // When idle, rows are shown sorted by Correction, highest first; while running the
            // sort is removed so additions are not re-sorted.
            if (this._gonoISearch == false)
            {
                this._planStateInfoListView.SortDescriptions.Add(new SortDescription("Correction", ListSortDirection.Descending));
            }
            else
            {
                this._planStateInfoListView.SortDescriptions.Clear();
            }

            this.Button_StartSearch.IsEnabled = !this._gonoISearch;
            this.Button_StopSearch.IsEnabled = this._gonoISearch;
            // Ok is enabled here only when idle after a search that met its quota; a selection
            // change can enable it separately.
            this.Button_Ok.IsEnabled = !this._gonoISearch && this._iSearchSuc == true;
            this.Button_Cancel.IsEnabled = !this._gonoISearch;
            // The progress indicator runs exactly while the search flag is set.
            this.ProgressIndicator_Main.IsIndicating = this._gonoISearch;
        }

        /// <summary>
        /// 将当前选择的的配置赋值给计划。
        /// </summary>
        /// <returns></returns>
        private bool SetPlanCurParameter()
        {
            // Fails when nothing is selected, or the selection is not a result row; the caller
            // then reports nothing was added.
            if (this.DataGrid_Main.SelectedItem is PlanStateInfo == false)
            {
                return false;
            }

            PlanStateInfo selectedStateInfo = this.DataGrid_Main.SelectedItem as PlanStateInfo;
            // The handler gets a clone, so changes it makes do not alter the parameter stored in
            // the grid row.
            RGBEventArgs e = new RGBEventArgs(selectedStateInfo.Parameter.DeepClone());

            // A handler reports a refusal by setting Param[0] to null; with no subscriber that
            // value is nulled here, so nothing counts as added.
            if (this.OnAddPlanParameter != null)
            {
                this.OnAddPlanParameter(this, e);
            }
            else
            {
                e.Param[0] = null;
            }

            if (e.Param[0] != null)
            {
                this.NewPlanParameter = e.Param[0] as PlanParameter;
                RGBMessageBox.Show("公式添加成功！", "信息提示", null, RGBMesType.Info, RGBMesButtons.Ok);
            }

            // Returns true whenever a row was selected, whether or not the handler accepted it.
            return true;
        }

        /// <summary>
        /// 将当前选择的的配置批量赋值给计划。
        /// </summary>
        /// <returns></returns>
        private bool SetPlanCurParameters()
        {
            // SelectedItems can hold several rows, unlike SetPlanCurParameter, which uses only
            // SelectedItem.
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                return false;
            }

            PlanParameter[] parameters = new PlanParameter[this.DataGrid_Main.SelectedItems.Count];
            int index = 0;
            // Each selected row is cloned in selection order, so the array matches what the user
            // picked.
            foreach (PlanStateInfo psInfo in this.DataGrid_Main.SelectedItems)
            {
                parameters[index] = psInfo.Parameter.DeepClone();
                index++;
            }
            RGBEventArgs e = new RGBEventArgs(parameters);

            if (this.OnAddPlanParameters != null)
            {
                this.OnAddPlanParameters(this, e);
            }
            else
            {
                // With no subscriber, Param[0] is nulled so no success message is shown and
                // NewPlanParameter stays unchanged.
                e.Param[0] = null;
            }

            if (e.Param[0] != null)
            {
                // After a batch add, NewPlanParameter refers to the last clone in the array.
                this.NewPlanParameter = parameters[parameters.Length - 1];
                RGBMessageBox.Show("公式批量添加成功！", "信息提示", null, RGBMesType.Info, RGBMesButtons.Ok);
            }

            // True means rows were selected, not that the handler accepted them.
            return true;
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// DataGrid选择变化事件处理。
        /// </summary>
        private void DataGrid_Main_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enables Ok as soon as a row is selected, even though the batch method needs only one
            // selected row.
            this.Button_Ok.IsEnabled = (this.DataGrid_Main.SelectedItem != null);
        }

        /// <summary>
        /// DataGrid双击事件处理。
        /// </summary>
        private void DataGrid_Main_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking adds just the clicked row; the result is ignored, so nothing is
            // reported when no result row is selected.
            this.SetPlanCurParameter();
        }

        /// <summary>
        /// 开始查找按钮事件处理。
        /// </summary>
        private void Button_StartSearch_Click(object sender, RoutedEventArgs e)
        {
            this.StartSearch();
        }
        
        /// <summary>
        /// 停止查找按钮事件处理。
        /// </summary>
        private void Button_StopSearch_Click(object sender, RoutedEventArgs e)
        {
            this.StopSearch();
        }

        /// <summary>
        /// 确定按钮事件处理。
        /// </summary>
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // A false result only means no rows were selected; a refusal by the handler shows no
            // message here.
            if (!this.SetPlanCurParameters())
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.Warning, RGBMesButtons.Ok);
            }
        }

        /// <summary>
        /// 复制选择的公式按钮事件处理。
        /// </summary>
        private void Button_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the forecast text of each selected row, one line per row.
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.Warning, RGBMesButtons.Ok);
                return;
            }

            StringBuilder sb = new StringBuilder();
            foreach (PlanStateInfo item in this.DataGrid_Main.SelectedItems)
            {
                sb.Append(item.NextData);
                sb.Append("\r\n");
            }

            // Clipboard access can throw, for example when the clipboard is in use, so the failure
            // is shown instead of raised.
            try
            {
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("复制失败:" + ex.Message, "信息提示", null, RGBMesType.Error, RGBMesButtons.Ok);
            }
        }

        /// <summary>
        /// 复制所有的公式按钮事件处理。
        /// </summary>
        private void Button_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            // Walks the underlying list, so rows are copied in the order they were found, not in
            // the grid's sorted order.
            StringBuilder sb = new StringBuilder();
            foreach (PlanStateInfo item in this._planStateInfoList)
            {
                sb.Append(item.NextData);
                sb.Append("\r\n");
            }

            try
            {
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("复制失败:" + ex.Message, "信息提示", null, RGBMesType.Error, RGBMesButtons.Ok);
            }
        }

        /// <summary>
        /// 取消按钮事件处理。
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through OnClosing, which saves the settings and stops any running
            // search.
            this.Close();
        }

        /// <summary>
        /// DataGrid复制内容事件处理。
        /// </summary>
        private void DataGrid_Main_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            // Removes every cell except the last, so copied rows contain only the final column.
            e.ClipboardRowContent.RemoveRange(0, e.ClipboardRowContent.Count - 1); ;
        }
        
        #endregion

    }
}
