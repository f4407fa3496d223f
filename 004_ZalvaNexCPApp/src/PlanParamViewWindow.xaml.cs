/*
 * Shows, for one plan, a row per entry in its parameter list with statistics from running the plan
 * under that parameter, and lets the user filter, copy, send, append or delete those rows.
 * StartCompute clears the rows and then works through the parameters on a BackgroundWorker,
 * marshalling each finished row onto the UI thread. A fresh _computeKey object marks each run, so
 * a newer run makes older workers and their queued callbacks stop. When the run that still holds
 * the key finishes, it puts back the saved parameter, sorts by Correction and fills the value
 * statistics. Filter conditions, column order and checkbox states are read from the settings node
 * in the constructor and written back in OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;
using ZalvaNex.CP.App;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 历史计划参数查看窗口
    /// </summary>
    public partial class PlanParamViewWindow : RGBRibbonWindow
    {
        /// <summary>
        /// 当前窗口设置在配置文件中的节点名称
        /// </summary>
        private const string SETTING_NODE_NAME = "PlanParamViewWindow";

        /// <summary>
        /// 当前历史彩霸数据总数
        /// </summary>
        private int _planDataCount;

        /// <summary>
        /// 历史计划参数状态类对象集合
        /// </summary>
        private ObservableCollection<PlanStateInfo> _planStateInfoList = new ObservableCollection<PlanStateInfo>();

        /// <summary>
        /// 当前绑定到触发显示此窗口的彩票计划对象
        /// </summary>
        private IDataPlan _currentPlan;

        /// <summary>
        /// 在读取计划参数组成员数据之前，保存当前的参数值，结束后应复原
        /// </summary>
        private PlanParameter _curParam;

        /// <summary>
        /// 计算参数组数据时的标识，添加计算完成回调对象
        /// </summary>
        private object _computeKey;

        /// <summary>
        /// 彩票数据集合
        /// </summary>
        private List<LotteryData> _dataSource;

        /// <summary>
        /// 列表集合的过滤视图
        /// </summary>
        private System.Windows.Data.ListCollectionView _planStateInfoListView;

        /// <summary>
        /// 逻辑关系
        /// </summary>
        private List<string> _logicList;

        /// <summary>
        /// 初始化类的新实例
        /// </summary>
        /// <param name="plan">彩票计划对象</param>
        /// <param name="planDataCount">当前参与计算的历史彩霸总数</param>
        public PlanParamViewWindow(IDataPlan plan, int planDataCount)
        {
            // Named controls exist only after InitializeComponent, so every control access below
            // must come after it.
            InitializeComponent();

            _planDataCount = planDataCount;
            // Caps the cycle-count condition at the number of history records used in the
            // calculation.
            this.NumberEditor_ClycleCount.MaxValue = planDataCount;

            // The list position is the logic code CompareValue takes: 0 is "=", 1 is "<=", 2 is
            // ">=". All seven condition combo boxes share this one list.
            _logicList = new List<string>(3) { "=", "<=", ">=" };
            ComboBox_Correction_Logic.ItemsSource = _logicList;
            ComboBox_ClycleCount_Logic.ItemsSource = _logicList;
            ComboBox_RemainTermCount_Logic.ItemsSource = _logicList;
            ComboBox_MaxError_Logic.ItemsSource = _logicList;
            ComboBox_MaxRight_Logic.ItemsSource = _logicList;
            ComboBox_CurError_Logic.ItemsSource = _logicList;
            ComboBox_CurRight_Logic.ItemsSource = _logicList;

            // Restores each saved logic index. The defaults are 2 (">=") for correction, cycle
            // count, remaining count and right counts, and 1 ("<=") for the error counts.
            this.ComboBox_Correction_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue("ComboBox_Correction_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_ClycleCount_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue("ComboBox_ClycleCount_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_RemainTermCount_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue("ComboBox_RemainTermCount_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_MaxError_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue("ComboBox_MaxError_Logic", 1, SETTING_NODE_NAME);
            this.ComboBox_MaxRight_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue("ComboBox_MaxRight_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_CurError_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue("ComboBox_CurError_Logic", 1, SETTING_NODE_NAME);
            this.ComboBox_CurRight_Logic.SelectedIndex = CoreClient.Current.UserLotterySettings.GetAttributeValue("ComboBox_CurRight_Logic", 2, SETTING_NODE_NAME);

            // Correction is entered as a percentage here; Filter divides it by 100 before
            // comparing it with the row ratio.
            this.NumberEditor_ClycleCount.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue("ClycleCount", 0d, SETTING_NODE_NAME);
            this.NumberEditor_Correction.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue("Correction", 0d, SETTING_NODE_NAME);
            this.NumberEditor_RemainTermCount.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue("RemainTermCount", 1d, SETTING_NODE_NAME);
            this.NumberEditor_MaxError.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue("MaxError", 3d, SETTING_NODE_NAME);
            this.NumberEditor_MaxRight.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue("MaxRight", 3d, SETTING_NODE_NAME);
            this.NumberEditor_CurError.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue("CurError", 0d, SETTING_NODE_NAME);
            this.NumberEditor_CurRight.Value = CoreClient.Current.UserLotterySettings.GetAttributeValue("CurRight", 0d, SETTING_NODE_NAME);

            // Every condition checkbox defaults to unchecked, so a first open filters nothing out.
            CheckBox_Correction.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_Correction", false, SETTING_NODE_NAME);
            CheckBox_ClycleCount.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_ClycleCount", false, SETTING_NODE_NAME);
            CheckBox_RemainTermCount.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_RemainTermCount", false, SETTING_NODE_NAME);
            CheckBox_MaxError.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_MaxError", false, SETTING_NODE_NAME);
            CheckBox_MaxRight.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_MaxRight", false, SETTING_NODE_NAME);
            CheckBox_CurError.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_CurError", false, SETTING_NODE_NAME);
            CheckBox_CurRight.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_CurRight", false, SETTING_NODE_NAME);
            CheckBox_ShowParam.IsChecked = CoreClient.Current.UserLotterySettings.GetAttributeValue("CheckBox_ShowParam", false, SETTING_NODE_NAME);
            _currentPlan = plan;

            // Column order is applied before any rows exist, using the headers saved by
            // SaveColumnOrder.
            LoadColumnOrder();

            // Without a plan the window is disabled, and StartCompute also returns early.
            this.IsEnabled = _currentPlan != null;
            // The grid binds to the default view rather than to the list, so Filter and the later
            // sort act on the view while rows are added to the underlying collection.
            _planStateInfoListView = System.Windows.Data.CollectionViewSource.GetDefaultView(_planStateInfoList) as System.Windows.Data.ListCollectionView;
            _planStateInfoListView.Filter = this.Filter;
            this.DataGrid_Main.ItemsSource = _planStateInfoListView;

            // The calculation waits until Loaded, so the grid and progress indicator are in place
            // before dispatcher callbacks start touching them.
            this.Loaded += this.PlanParamViewWindow_Loaded;
        }

        //窗口开启完毕后启动计算任务
        void PlanParamViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            StartCompute();
        }

        /// <summary>
        /// 完成计算后调用的回调方法
        /// </summary>
        public event EventHandler ComputeCompleted;

        /// <summary>
        /// 开始计算
        /// </summary>
        public void StartCompute()
        {
            // Locking this serializes setup against the worker loop, which takes the same lock for
            // each parameter. A restart on the UI thread therefore waits for the parameter that is
            // currently running.
            lock (this)
            {
                // With no plan or no lottery data, no run is started and the existing rows stay as
                // they are.
                if (_currentPlan == null || CoreClient.Current.DataManager.DataSource.Count == 0)
                {//数据未就绪则返
                    return;
                }

                _dataSource = CoreClient.Current.DataManager.DataSource;

                // The plan's own parameter is saved only when no run is active. A restart during a
                // run would otherwise save the clone the worker installed instead of the original.
                if (_computeKey == null)
                {
                    _curParam = _currentPlan.CurParameterCopy;
                }
                // A new token replaces the old one. Any older worker sees the mismatch at its next
                // parameter and stops, and its queued UI callbacks return without adding rows.
                _computeKey = new object();

                _planStateInfoList.Clear();

                // With a key set, UpdateUI removes the sort so rows stay in arrival order, turns
                // on the progress indicator and empties the statistics text.
                this.UpdateUI();
            }

            // The worker and its callbacks compare against this captured token to tell whether
            // they still own the run.
            object tempKey = _computeKey;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += delegate(object s, DoWorkEventArgs ex)
            {
                // The lock is taken per parameter, not around the whole loop, so a restart can
                // take over between parameters.
                foreach (PlanParameter param in _currentPlan.Parameters)
                {
                    lock (this)
                    {
                        if (tempKey != _computeKey)
                        {
                            break;
                        }

                        // ExecutePlan receives only the plan, so the parameter being tested is
                        // installed on the plan before the call.
                        _currentPlan.CurParameterCopy = param.DeepClone();

                        List<DMSMResult> dmsmResultList = DataPlanSubPage.ExecutePlan(_currentPlan, _dataSource, _planDataCount, false);

                        // The last result is the forecast row. That is why ClycleCount below is
                        // Count - 1.
                        DMSMResult nextResult = dmsmResultList[dmsmResultList.Count - 1];
                        // Ratio of results above zero to results not equal to -1, cast to float to
                        // avoid integer division. Example: 10 results, 6 positive, 3 zero, 1 at -1
                        // gives 6/9 ≈ 0.667.
                        float planCorrection = (float)(dmsmResultList.Count(x => x.Result > 0)) / (dmsmResultList.Count(x => x.Result != -1));

                        // The array order used below is [0] MaxRight, [1] CurRight, [2] MaxError,
                        // [3] CurError.
                        int[] ps = DataPlanSubPage.GetContinuationProperties(dmsmResultList, _currentPlan.CurParameterCopy.PlanCycle).Data as int[];
                        // Example: PlanCycle 5 and a sub-cycle index of 3 give 5 - 3 + 1 = 3
                        // remaining terms.
                        int remainCount = _currentPlan.CurParameterCopy.PlanCycle - DataPlanSubPage.GetLastSubClycleIndex(nextResult.StartTerm) + 1;

                        // The parameter is captured now because CurParameterCopy is replaced on
                        // the next iteration or restored at the end, before the queued callback
                        // runs.
                        PlanParameter p = _currentPlan.CurParameterCopy;
                        // The row is added through the dispatcher because the view bound to the
                        // grid must only be changed on the UI thread.
                        this.Dispatcher.BeginInvoke(new Action(delegate()
                        {
                            // Drops results from a run that a newer StartCompute has replaced.
                            if (tempKey != _computeKey)
                            {
                                return;
                            }

                            PlanStateInfo psi = new PlanStateInfo()
                            {
                                Parameter = p,
                                RemainTermCount = remainCount,
                                Correction = planCorrection,
                                ClycleCount = dmsmResultList.Count - 1,

                                MaxError = ps[2],
                                CurError = ps[3],
                                MaxRight = ps[0],
                                CurRight = ps[1],

                                DMSMResultData = nextResult,
                                NextData = nextResult.GetDMSMForecastString(),
                            };

                            // Adding the row runs Filter on it, so rows that fail the current
                            // conditions are stored but not shown. ScrollIntoView follows the
                            // progress.
                            _planStateInfoList.Add(psi);
                            DataGrid_Main.ScrollIntoView(psi);
                        }));
                    }
                }

                // Queued after every per-row callback of this run, so it runs once they have all
                // been processed.
                this.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    // Only the run that still owns the key finishes up. A replaced run leaves the
                    // restore and the sort to the newer run.
                    if (tempKey == _computeKey)
                    {
                        _computeKey = null;
                        // Puts back the parameter saved before the first run, undoing the
                        // per-parameter swaps.
                        _currentPlan.CurParameterCopy = _curParam;

                        // With the key cleared, UpdateUI sorts by Correction descending, hides the
                        // indicator and fills the statistics.
                        this.UpdateUI();

                        if (_planStateInfoListView.Count != 0)
                        {
                            // After the sort, the first visible row is the one with the highest
                            // Correction.
                            DataGrid_Main.SelectedItem = _planStateInfoListView.GetItemAt(0);
                        }

                        if (ComputeCompleted != null)
                        {
                            // Raised on the UI thread and only by a run that was not replaced.
                            ComputeCompleted(this, new EventArgs());
                        }
                    }
                }));
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 根据当前的操作状态更新界面的显示数据
        /// </summary>
        private void UpdateUI()
        {
            // The sort is applied only when idle, because during a run rows are meant to appear in
            // the order they are computed.
            if (_computeKey == null)
            {
                this._planStateInfoListView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Correction", System.ComponentModel.ListSortDirection.Descending));
            }
            else
            {
                this._planStateInfoListView.SortDescriptions.Clear();
            }

            ProgressIndicator_Main.IsIndicating = _computeKey != null;

            this.SetTongjiData();
        }

        /// <summary>
        /// 设置统计信息的数据
        /// </summary>
        private void SetTongjiData()
        {
            // Statistics cover only the rows that pass the filter, and only when no run is active.
            if (_computeKey == null && this._planStateInfoListView.Count != 0)
            {
                Dictionary<string, int> m = new Dictionary<string, int>();
                foreach (PlanStateInfo psi in _planStateInfoListView)
                {
                    // Counts each value across the data of all visible rows. Example: rows with
                    // values {1,2} and {2,3} give 2 a count of 2, and 1 and 3 a count of 1.
                    List<string> s = psi.DMSMResultData.Data.ValueList;
                    foreach (string value in s)
                    {
                        if (m.ContainsKey(value))
                        {
                            m[value] = m[value] + 1;
                        }
                        else
                        {
                            m[value] = 1;
                        }
                    }
                }
                StringBuilder sb = new StringBuilder();
                // Lines are ordered by count, highest first, one "value：count" per line.
                foreach (KeyValuePair<string, int> kp in m.OrderByDescending<KeyValuePair<string, int>, int>(x => x.Value))
                {
                    sb.Append(kp.Key).Append("：").Append(kp.Value).Append("\n");
                }

                this.TextEditor_DataTongji.Text = sb.ToString();
            }
            else
            {
                this.TextEditor_DataTongji.Text = string.Empty;
            }
        }

        /// <summary>
        /// 过滤集合数据
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool Filter(object value)
        {
            // Anything that is not a PlanStateInfo is hidden.
            PlanStateInfo item = value as PlanStateInfo;
            if (item == null)
            {
                return false;
            }

            // A null bound means that condition's checkbox is off and the condition is skipped.
            float? correction = null, maxError = null, curError = null, maxRight = null, curRight = null;
            int? clyCount = null, rtCount = null;
            int clyLog = this.ComboBox_Correction_Logic.SelectedIndex, ccLog = this.ComboBox_ClycleCount_Logic.SelectedIndex, rtLog = this.ComboBox_RemainTermCount_Logic.SelectedIndex;
            int meLog = this.ComboBox_MaxError_Logic.SelectedIndex, ceLog = this.ComboBox_CurError_Logic.SelectedIndex;
            int mrLog = this.ComboBox_MaxRight_Logic.SelectedIndex, crLog = this.ComboBox_CurRight_Logic.SelectedIndex;

            if (CheckBox_Correction.IsChecked == true)
            {
                // Converts the percentage to the ratio stored in Correction. Example: 60 becomes
                // 0.6.
                correction = (float)this.NumberEditor_Correction.Value / 100;
            }

            if (CheckBox_ClycleCount.IsChecked == true)
            {
                clyCount = (int)this.NumberEditor_ClycleCount.Value;
            }

            if (CheckBox_RemainTermCount.IsChecked == true)
            {
                rtCount = (int)this.NumberEditor_RemainTermCount.Value;
            }

            if (CheckBox_MaxError.IsChecked == true)
            {
                maxError = (float)this.NumberEditor_MaxError.Value;
            }

            if (CheckBox_CurError.IsChecked == true)
            {
                curError = (float)this.NumberEditor_CurError.Value;
            }

            if (CheckBox_MaxRight.IsChecked == true)
            {
                maxRight = (float)this.NumberEditor_MaxRight.Value;
            }

            if (CheckBox_CurRight.IsChecked == true)
            {
                curRight = (float)this.NumberEditor_CurRight.Value;
            }


            // Conditions combine with AND: the first enabled condition that fails hides the row.
            if (correction.HasValue && !CompareValue((float)item.Correction, correction.Value, clyLog))
            {
                return false;
            }

            if (clyCount.HasValue && !CompareValue(item.ClycleCount, clyCount.Value, ccLog))
            {
                return false;
            }

            if (maxError.HasValue && !CompareValue(item.MaxError, maxError.Value, meLog))
            {
                return false;
            }

            if (curError.HasValue && !CompareValue(item.CurError, curError.Value, ceLog))
            {
                return false;
            }

            if (maxRight.HasValue && !CompareValue(item.MaxRight, maxRight.Value, mrLog))
            {
                return false;
            }

            if (curRight.HasValue && !CompareValue(item.CurRight, curRight.Value, crLog))
            {
                return false;
            }

            // Remaining term count is checked last, against its own logic selection.
            if (rtCount.HasValue && !CompareValue(item.RemainTermCount, rtCount.Value, rtLog))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 比较数字的大小
        /// </summary>
        /// <param name="v1">数字1</param>
        /// <param name="v2">数字2</param>
        /// <param name="logicType">计算方法:0=,1,<=,2>=</param>
        /// <returns></returns>
        private bool CompareValue(float v1, float v2, int logicType)
        {
            // Codes follow _logicList. Any other value, including -1 when nothing is selected,
            // uses equality.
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
                // Equality compares floats exactly. With "=", a Correction row matches only if its
                // ratio equals the entered percentage divided by 100 exactly.
                return v1 == v2;
            }
        }

        /// <summary>
        /// 加载列顺序
        /// </summary>
        private void LoadColumnOrder()
        {
            // The stored value is a comma-separated list of column headers in display order, as
            // written by SaveColumnOrder.
            string order = CoreClient.Current.UserLotterySettings.GetAttributeValue<string>("ColumnOrder", null, SETTING_NODE_NAME);
            if (string.IsNullOrWhiteSpace(order))
            {
                return;
            }
            string[] cors = order.Split(',');
            int index = 0;
            foreach (string colHeader in cors)
            {
                // Columns are matched by header text. A header with no matching column is skipped
                // and does not use up an index, and columns not listed keep their current
                // position.
                DataGridColumn c = this.DataGrid_Main.Columns.FirstOrDefault(x => x.Header.ToString() == colHeader);
                if (c != null)
                {
                    c.DisplayIndex = index++;
                }
            }
        }

        /// <summary>
        /// 保存列顺序
        /// </summary>
        private void SaveColumnOrder()
        {
            StringBuilder sb = new StringBuilder();
            // Headers are written in display order, each followed by a comma.
            foreach (DataGridColumn c in this.DataGrid_Main.Columns.OrderBy(x => x.DisplayIndex))
            {
                sb.Append(c.Header);
                sb.Append(",");
            }
            // Drops the trailing comma left by the loop.
            sb.Remove(sb.Length - 1, 1);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ColumnOrder", sb.ToString(), SETTING_NODE_NAME);
        }

        private void Button_RefreshData_Click(object sender, RoutedEventArgs e)
        {
            // Reruns Filter on all rows with the current condition controls, then recomputes the
            // statistics for the new set of visible rows.
            _planStateInfoListView.Refresh();
            this.SetTongjiData();
        }

        private void DataGrid_Main_CopyingRowClipboardContent_1(object sender, DataGridRowClipboardEventArgs e)
        {
            // Keeps only the last cell of each copied row and removes all earlier cells.
            e.ClipboardRowContent.RemoveRange(0, e.ClipboardRowContent.Count - 1);
        }

        private void Button_SelectAll_Click_1(object sender, RoutedEventArgs e)
        {
            this.DataGrid_Main.SelectAll();
        }

        private void Button_Copy_Click_1(object sender, RoutedEventArgs e)
        {
            // All of the row actions below start by requiring at least one selected row.
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示");
                return;
            }

            // One NextData string per selected row, each followed by CRLF, in selection order.
            StringBuilder sb = new StringBuilder();
            foreach (PlanStateInfo psi in this.DataGrid_Main.SelectedItems)
            {
                sb.Append(psi.NextData);
                sb.Append("\r\n");
            }

            try
            {
                // The clipboard can be held by another process, so a failure is reported to the
                // user instead of being thrown.
                System.Windows.Forms.Clipboard.SetDataObject(sb.ToString());
            }
            catch (Exception e2)
            {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n" + e2.Message, "信息提示", null, RGBMesType.Worry);
            }
        }

        /// <summary>
        /// 发送组件条件
        /// </summary>
        public event EventHandler<RGBEventArgs> OnAppendGroupCondition;

        /// <summary>
        /// Raised with the data of the selected rows, after which the window closes.
        /// </summary>
        public event EventHandler<RGBEventArgs> OnSendGroupCondition;

        private void Button_SendGroup_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示");
                return;
            }

            // With no subscriber the click does nothing and the window stays open.
            if (OnSendGroupCondition != null)
            {
                // Each selected row contributes the Data object of its forecast result.
                List<DMSMObject> datas = new List<DMSMObject>(this.DataGrid_Main.SelectedItems.Count);
                foreach (PlanStateInfo psi in this.DataGrid_Main.SelectedItems)
                {
                    datas.Add(psi.DMSMResultData.Data);
                }
                OnSendGroupCondition(this, new RGBEventArgs(datas));

                this.Close();
            }
        }

        private void Button_AppendGroup_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示");
                return;
            }

            // Same flow as send, but raises the append event.
            if (OnAppendGroupCondition != null)
            {
                List<DMSMObject> datas = new List<DMSMObject>(this.DataGrid_Main.SelectedItems.Count);
                foreach (PlanStateInfo psi in this.DataGrid_Main.SelectedItems)
                {
                    datas.Add(psi.DMSMResultData.Data);
                }
                OnAppendGroupCondition(this, new RGBEventArgs(datas));

                this.Close();
            }
        }

        /// <summary>
        /// 删除条件
        /// </summary>
        public event EventHandler<RGBEventArgs> OnDeleteParameters;

        private void Button_Delete_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示");
                return;
            }
            if (OnDeleteParameters != null)
            {
                List<PlanStateInfo> datas = new List<PlanStateInfo>(this.DataGrid_Main.SelectedItems.Count);
                foreach (PlanStateInfo psi in this.DataGrid_Main.SelectedItems)
                {
                    datas.Add(psi);
                }

                //添加判断，如果当前删除数量被筛选到和总数相同则不能删除最后一个
                if (datas.Count == _planStateInfoListView.Count)
                {
                    // Keeps the first selected row out of the deletion so the visible list never
                    // ends up empty. Example: 5 visible rows, all selected, removes 4.
                    datas.RemoveAt(0);
                }

                //立即移除此参数记录
                foreach (PlanStateInfo psi in datas)
                {
                    // Rows leave the list, and so the grid, before subscribers are told.
                    _planStateInfoList.Remove(psi);
                }

                // Subscribers receive the parameters of the removed rows, not the rows.
                OnDeleteParameters(this, new RGBEventArgs(datas.Select(x => x.Parameter).ToList()));
            }
        }

        /// <summary>
        /// 显示参数属性列
        /// </summary>
        private void CheckBox_ShowParam_Checked(object sender, RoutedEventArgs e)
        {
            // Uses Columns index 1, which is a position in the collection and does not change when
            // display order changes.
            this.DataGrid_Main.Columns[1].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 隐藏参数属性列
        /// </summary>
        private void CheckBox_ShowParam_Unchecked(object sender, RoutedEventArgs e)
        {
            this.DataGrid_Main.Columns[1].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 正在关闭
        /// </summary>
        /// <param name="e">System.ComponentModel.CancelEventArgs参数</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // If the base class or a handler cancels the close, nothing is saved.
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }

            // Numeric values are saved as editor text and read back as doubles in the constructor.
            CoreClient.Current.UserLotterySettings.SetAttributeValue("Correction", NumberEditor_Correction.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ClycleCount", NumberEditor_ClycleCount.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("RemainTermCount", NumberEditor_RemainTermCount.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("MaxError", NumberEditor_MaxError.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("MaxRight", NumberEditor_MaxRight.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CurError", NumberEditor_CurError.Text, SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CurRight", NumberEditor_CurRight.Text, SETTING_NODE_NAME);

            // Logic selections are saved as index strings, matching the integer reads in the
            // constructor.
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ComboBox_Correction_Logic", this.ComboBox_Correction_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ComboBox_ClycleCount_Logic", this.ComboBox_ClycleCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ComboBox_RemainTermCount_Logic", this.ComboBox_RemainTermCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ComboBox_MaxError_Logic", this.ComboBox_MaxError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ComboBox_MaxRight_Logic", this.ComboBox_MaxRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ComboBox_CurError_Logic", this.ComboBox_CurError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("ComboBox_CurRight_Logic", this.ComboBox_CurRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);

            // IsChecked is a nullable bool: true and false become "True" and "False", and null
            // becomes an empty string.
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_Correction", CheckBox_Correction.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_ClycleCount", CheckBox_ClycleCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_RemainTermCount", CheckBox_RemainTermCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_MaxError", CheckBox_MaxError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_MaxRight", CheckBox_MaxRight.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_CurError", CheckBox_CurError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_CurRight", CheckBox_CurRight.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreClient.Current.UserLotterySettings.SetAttributeValue("CheckBox_ShowParam", CheckBox_ShowParam.IsChecked.ToString(), SETTING_NODE_NAME);

            // Column order is saved last, from the grid's current display indexes.
            SaveColumnOrder();
        }
    }
}
