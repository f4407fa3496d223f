/*
 * Runs every parameter of one plan against the client's draw data on a BackgroundWorker and builds
 * one PlanStateInfo row per parameter, holding its hit ratio, streak figures, remaining count and
 * next forecast. StartCompute stores a fresh key object in _computeKey. The worker and every
 * queued UI callback compare their captured key with it, so starting a new run makes older runs
 * stop and drop their rows. UpdateUI uses the key to detach or attach the grid, sort by Correction
 * and rebuild the value tally. Filter reads the criteria controls, whose values are loaded in the
 * constructor and written back in OnClosing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Text;
using System.Linq;
using ZalvaNex;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// PlanParamViewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlanParamViewWindow : RGBWindow
    {
        /// <summary>
        /// Settings node used for every value read or written here: the constructor,
        /// LoadColumnOrder, SaveColumnOrder and OnClosing all pass it, so a renamed node loses
        /// saved values.
        /// </summary>
        private const string SETTING_NODE_NAME = "PlanParamViewWindow";


        /// <summary>
        /// Backing rows for the grid, which sees them only through _planStateInfoListView. Rows are
        /// added inside Dispatcher callbacks, and Clear runs inside StartCompute, so the collection
        /// is changed on the UI thread.
        /// </summary>
        private ObservableCollection<PlanStateInfo> _planStateInfoList = new ObservableCollection<PlanStateInfo>();

        /// <summary>
        /// Snapshot of DataManager.DataSource taken under the lock in StartCompute. The worker
        /// reads this field, not the live property.
        /// </summary>
        private List<LotteryData> _dataSource;
        /// <summary>
        /// Passed to every ExecutePlan call, and also used as the upper bound of the cycle count
        /// editor.
        /// </summary>
        private int _planDataCount;
        private IDataPlan _currentPlan;
        /// <summary>
        /// Run token compared by reference. Each StartCompute replaces it, and a finished or failed
        /// run sets it to null, which UpdateUI and SetTongjiData read as not computing.
        /// </summary>
        private object _computeKey;
        /// <summary>
        /// Default view of _planStateInfoList. Filter is attached once in the constructor, and the
        /// Correction sort is added or cleared in UpdateUI.
        /// </summary>
        private ListCollectionView _planStateInfoListView;
        /// <summary>
        /// The position of each operator is what CompareValue receives as logicType: 0 is "=", 1 is
        /// "&lt;=", 2 is "&gt;=".
        /// </summary>
        private List<string> _logicList;

        /// <summary>
        /// Raised on the UI thread only when a run reaches the end of its loop without an exception
        /// and is still the newest run.
        /// </summary>
        public event EventHandler ComputeCompleted;

        /// <summary>
        /// Raised with the DMSMObject of each selected row, and the window closes right after. With
        /// no handler attached the button does nothing.
        /// </summary>
        public event EventHandler<RGBEventArgs> OnAppendGroupCondition;

        /// <summary>
        /// Raised with the DMSMObject of each selected row, and the window then closes. Nothing
        /// happens when no handler is attached.
        /// </summary>
        public event EventHandler<RGBEventArgs> OnSendGroupCondition;

        /// <summary>
        /// Raised with the PlanParameter of each removed row. The window stays open.
        /// </summary>
        public event EventHandler<RGBEventArgs> OnDeleteParameters;

        /// <summary>
        /// Loads each filter control from saved settings, applies the saved column order and hooks
        /// the filter; the computation itself waits for Loaded. With nothing saved, most operators
        /// default to index 2 ("&gt;="), MaxError and CurError default to 1 ("&lt;="), and every
        /// criterion starts unchecked.
        /// </summary>
        public PlanParamViewWindow(IDataPlan plan, int planDataCount)
        {
            this.InitializeComponent();
            this._planDataCount = planDataCount;
            // Caps the cycle count criterion at the number of data terms passed in.
            NumberEditor_ClycleCount.MaxValue = planDataCount;

            // One shared list feeds all seven operator combo boxes. Their SelectedIndex, not the
            // text, is what gets saved and compared.
            this._logicList = new List<string>(3) { "=", "<=", ">=" };
            this.ComboBox_Correction_Logic.ItemsSource = this._logicList;
            this.ComboBox_ClycleCount_Logic.ItemsSource = this._logicList;
            this.ComboBox_RemainTermCount_Logic.ItemsSource = this._logicList;
            this.ComboBox_MaxError_Logic.ItemsSource = this._logicList;
            this.ComboBox_MaxRight_Logic.ItemsSource = this._logicList;
            this.ComboBox_CurError_Logic.ItemsSource = this._logicList;
            this.ComboBox_CurRight_Logic.ItemsSource = this._logicList;

            // Example: with no saved value, Correction uses index 2, so a Correction editor value
            // of 60 filters for ratios of 0.6 or more.
            this.ComboBox_Correction_Logic.SelectedIndex = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_Correction_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_ClycleCount_Logic.SelectedIndex = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_ClycleCount_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_RemainTermCount_Logic.SelectedIndex = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_RemainTermCount_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_MaxError_Logic.SelectedIndex = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_MaxError_Logic", 1, SETTING_NODE_NAME);
            this.ComboBox_MaxRight_Logic.SelectedIndex = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_MaxRight_Logic", 2, SETTING_NODE_NAME);
            this.ComboBox_CurError_Logic.SelectedIndex = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_CurError_Logic", 1, SETTING_NODE_NAME);
            this.ComboBox_CurRight_Logic.SelectedIndex = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ComboBox_CurRight_Logic", 2, SETTING_NODE_NAME);

            // Editor values are read as double. Filter later casts them to float or truncates them
            // to int.
            this.NumberEditor_ClycleCount.Value = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("ClycleCount", 0, SETTING_NODE_NAME);
            this.NumberEditor_Correction.Value = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("Correction", 0, SETTING_NODE_NAME);
            this.NumberEditor_RemainTermCount.Value = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("RemainTermCount", 1, SETTING_NODE_NAME);
            this.NumberEditor_MaxError.Value = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("MaxError", 3, SETTING_NODE_NAME);
            this.NumberEditor_MaxRight.Value = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("MaxRight", 3, SETTING_NODE_NAME);
            this.NumberEditor_CurError.Value = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("CurError", 0, SETTING_NODE_NAME);
            this.NumberEditor_CurRight.Value = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<double>("CurRight", 0, SETTING_NODE_NAME);
            this.CheckBox_Correction.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_Correction", false, SETTING_NODE_NAME);
            this.CheckBox_ClycleCount.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_ClycleCount", false, SETTING_NODE_NAME);
            this.CheckBox_RemainTermCount.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_RemainTermCount", false, SETTING_NODE_NAME);
            this.CheckBox_MaxError.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_MaxError", false, SETTING_NODE_NAME);
            this.CheckBox_MaxRight.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_MaxRight", false, SETTING_NODE_NAME);
            this.CheckBox_CurError.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_CurError", false, SETTING_NODE_NAME);
            this.CheckBox_CurRight.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_CurRight", false, SETTING_NODE_NAME);
            this.CheckBox_ShowParam.IsChecked = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<bool>("CheckBox_ShowParam", false, SETTING_NODE_NAME);

            // A null plan disables the whole window. StartCompute then returns early and no rows
            // appear.
            this._currentPlan = plan;
            // Runs before any rows exist, so the saved DisplayIndex values apply to the empty
            // grid's columns.
            this.LoadColumnOrder();
            this.IsEnabled = this._currentPlan != null;

            // With the filter set on the view, each added row is tested as it arrives. Changing a
            // checkbox or editor only takes effect when the view refreshes, through the refresh
            // button or the sort change in UpdateUI.
            this._planStateInfoListView = CollectionViewSource.GetDefaultView(_planStateInfoList) as ListCollectionView;
            this._planStateInfoListView.Filter = this.Filter;

            // Starts the first computation once the window is loaded, so the grid and progress
            // indicator exist when UpdateUI touches them.
            this.Loaded += PlanParamViewWindow_Loaded;
        }

        private void PlanParamViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.StartCompute();
        }

        /// <summary>
        /// The key is replaced before taking the lock, so an older worker still holding the lock
        /// breaks out at its next parameter check. Waiting on the lock therefore means Clear runs
        /// only after that worker has left its loop. Row-adding callbacks from the older run that
        /// are still queued see a different key and add nothing.
        /// </summary>
        public void StartCompute()
        {
            object thisComputeKey = new object();
            this._computeKey = thisComputeKey;

            lock (this)
            {
                this._dataSource = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.DataSource;
                // With no plan or no draw data, the method returns before clearing, so the earlier
                // rows stay and no worker is started.
                if (this._currentPlan == null || this._dataSource.Count == 0)
                {
                    return;
                }

                //清空数据
                this._planStateInfoList.Clear();
                // The key is non-null here, so UpdateUI detaches the grid, clears the sort, shows
                // the progress indicator and empties the tally.
                this.UpdateUI();
            }

            // Finishing step, queued on the Dispatcher after all row-adding callbacks. At equal
            // priority it runs after them, so every row of this run is in the collection before
            // the grid is reattached and sorted.
            System.Action sct = () =>
                {
                    if (thisComputeKey == this._computeKey)
                    {
                        this._computeKey = null;
                        this.UpdateUI();

                        // After UpdateUI the view is sorted by Correction descending, so this
                        // selects the highest-ratio row that passed the filter.
                        if (this._planStateInfoListView.Count != 0)
                        {
                            this.DataGrid_Main.SelectedItem = this._planStateInfoListView.GetItemAt(0);
                        }

                        //執行完成
                        if (this.ComputeCompleted != null)
                        {
                            this.ComputeCompleted(this, new EventArgs());
                        }
                    }
                };

            // DoWork runs off the UI thread, so every control and collection access inside it goes
            // through Dispatcher.BeginInvoke.
            System.ComponentModel.BackgroundWorker bkV = new System.ComponentModel.BackgroundWorker();
            bkV.DoWork += (object s, System.ComponentModel.DoWorkEventArgs ex) =>
            {
                lock (this)
                {
                    // The worker holds the lock for the whole loop. The key check before each
                    // ExecutePlan lets a superseded run stop after at most one more parameter.
                    foreach (PlanParameter pItem in this._currentPlan.Parameters)
                    {
                        if (thisComputeKey != this._computeKey)
                        {
                            break;
                        }

                        List<DMSMResult> dmsmResultList = DataPlanSubPage.ExecutePlan(this._currentPlan, pItem, this._dataSource, this._planDataCount, false);
                        // The last result is taken as the upcoming forecast. ClycleCount below is
                        // Count - 1, so this entry is not counted as a completed cycle.
                        DMSMResult nextResult = dmsmResultList[dmsmResultList.Count - 1];
                        // Ratio of results above 0 to results not equal to -1. Example: 10 results
                        // with 6 above 0, 3 at 0 and 1 at -1 give 6 / 9 ≈ 0.667. If every result
                        // is -1, float division gives 0/0 = NaN, and no comparison in CompareValue
                        // matches NaN.
                        float planCorrection = (float)dmsmResultList.Count(x => x.Result > 0) / (float)dmsmResultList.Count(x => x.Result != -1);

                        // The streak array is read by position when the row is built: [0]
                        // MaxRight, [1] CurRight, [2] MaxError, [3] CurError.
                        var continuationData = DataPlanSubPage.GetContinuationProperties(dmsmResultList, pItem.PlanCycle).Data as int[];

                        // Example: PlanCycle 5 with a last sub-cycle index of 3 gives 5 - 3 + 1 =
                        // 3 remaining terms.
                        int remainCount = pItem.PlanCycle - DataPlanSubPage.GetLastSubClycleIndex(nextResult.StartTerm) + 1;

                        // The row is built on the UI thread because the collection feeds a bound
                        // view. The key is checked again because this callback may run after a
                        // newer StartCompute has cleared the list.
                        this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            if (thisComputeKey != this._computeKey)
                            {
                                return;
                            }

                            PlanStateInfo pState = new PlanStateInfo()
                            {
                                Parameter = pItem,
                                RemainTermCount = remainCount,
                                Correction = planCorrection,
                                ClycleCount = dmsmResultList.Count - 1,
                                MaxError = continuationData[2],
                                CurError = continuationData[3],
                                MaxRight = continuationData[0],
                                CurRight = continuationData[1],
                                DMSMResultData = nextResult,
                                NextData = nextResult.GetDMSMForecastString()
                            };

                            this._planStateInfoList.Add(pState);
                            this.DataGrid_Main.ScrollIntoView(pState);
                        }));
                    }
                }

                // Queued outside the lock, also when the loop broke early. In that case the key
                // differs and sct does nothing. If DoWork throws, this line is never reached, so
                // ComputeCompleted is not raised.
                this.Dispatcher.BeginInvoke(sct);
            };
            // On success this handler does nothing, because sct already finished the run. On
            // failure it clears the key only if this is still the current run, but it always shows
            // the error message.
            bkV.RunWorkerCompleted += (s, ex) =>
            {
                if (ex.Error == null) return;
                if (thisComputeKey == this._computeKey)
                {
                    this._computeKey = null;
                    this.UpdateUI();
                }
                RGBMessageBox.Show(ex.Error.Message, "信息提示", null);
            };

            bkV.RunWorkerAsync();
        }

        /// <summary>
        /// Switches the grid between two states based on the key. While computing, the grid is
        /// detached and unsorted, so rows arriving one by one are not drawn or re-sorted. When
        /// idle, the view is reattached and a Correction-descending sort is added, which also
        /// re-runs Filter. Clearing the sort at the start of each run keeps only one Correction
        /// sort after the next finish.
        /// </summary>
        private void UpdateUI()
        {
            if (this._computeKey == null)
            {
                DataGrid_Main.ItemsSource = this._planStateInfoListView;
                _planStateInfoListView.SortDescriptions.Add(new SortDescription("Correction", ListSortDirection.Descending));
            }
            else
            {
                DataGrid_Main.ItemsSource = null;
                _planStateInfoListView.SortDescriptions.Clear();
            }
            this.ProgressIndicator_Main.IsIndicating = this._computeKey != null;

            this.SetTongjiData();
        }

        /// <summary>
        /// Tallies how often each value string appears in the ValueList of the rows visible in the
        /// filtered view. It prints one "value：count" line per value, highest count first, and only
        /// when not computing and the view has rows. Example: rows with {"01","05"} and {"05","09"}
        /// print "05：2" first, then "01：1" and "09：1" in the order the dictionary yields them.
        /// </summary>
        private void SetTongjiData()
        {
            if (this._computeKey == null && this._planStateInfoListView.Count != 0)
            {
                Dictionary<string, int> valueCounts = new Dictionary<string, int>();
                foreach (PlanStateInfo pState in this._planStateInfoListView)
                {
                    foreach (var v in pState.DMSMResultData.Data.ValueList)
                    {
                        if (valueCounts.ContainsKey(v))
                        {
                            valueCounts[v] += 1;
                        }
                        else
                        {
                            valueCounts[v] = 1;
                        }
                    }
                }

                StringBuilder sb = new StringBuilder();
                foreach (var v in valueCounts.OrderByDescending(x => x.Value))
                {
                    sb.Append(v.Key).Append("：").Append(v.Value).Append("\n");
                }
                this.TextEditor_DataTongji.Text = sb.ToString();
            }
            else
            {
                this.TextEditor_DataTongji.Text = "";
            }
        }

        /// <summary>
        /// Each checked criterion adds one test, and a row must pass all of them. Unchecked
        /// criteria are skipped, so with nothing checked every PlanStateInfo passes. Items of any
        /// other type are rejected. The operator for each test comes from its combo box index
        /// through CompareValue.
        /// </summary>
        private bool Filter(object value)
        {
            PlanStateInfo pState = value as PlanStateInfo;
            if (pState == null)
            {
                return false;
            }

            float? correction = null;
            int correctionLogic = this.ComboBox_Correction_Logic.SelectedIndex;

            int? clycleCount = null;
            int clycleCountLogic = this.ComboBox_ClycleCount_Logic.SelectedIndex;

            int? remainTermCount = null;
            int remainTermCountLogic = this.ComboBox_RemainTermCount_Logic.SelectedIndex;

            float? maxError = null;
            int maxErrorLogic = this.ComboBox_MaxError_Logic.SelectedIndex;

            float? curError = null;
            int curErrorLogic = this.ComboBox_CurError_Logic.SelectedIndex;

            float? maxRight = null;
            int maxRightLogic = this.ComboBox_MaxRight_Logic.SelectedIndex;

            float? curRight = null;
            int curRightLogic = this.ComboBox_CurRight_Logic.SelectedIndex;

            if (this.CheckBox_Correction.IsChecked == true)
            {
                // The editor holds a percentage and Correction is a ratio, so 60 becomes 0.6
                // before comparing.
                correction = (float)this.NumberEditor_Correction.Value / 100f;
            }

            if (this.CheckBox_ClycleCount.IsChecked == true)
            {
                // The cast truncates, so an editor value of 3.7 filters on 3.
                clycleCount = (int)this.NumberEditor_ClycleCount.Value;
            }

            if (this.CheckBox_RemainTermCount.IsChecked == true)
            {
                remainTermCount = (int)this.NumberEditor_RemainTermCount.Value;
            }

            if (this.CheckBox_MaxError.IsChecked == true)
            {
                maxError = (float)this.NumberEditor_MaxError.Value;
            }

            if (this.CheckBox_CurError.IsChecked == true)
            {
                curError = (float)this.NumberEditor_CurError.Value;
            }

            if (this.CheckBox_MaxRight.IsChecked == true)
            {
                maxRight = (float)this.NumberEditor_MaxRight.Value;
            }

            if (this.CheckBox_CurRight.IsChecked == true)
            {
                curRight = (float)this.NumberEditor_CurRight.Value;
            }

            // With "=", the float ratio must match exactly, so a ratio such as 2/3 rarely equals a
            // typed percentage.
            if (correction != null && !this.CompareValue((float)pState.Correction, correction.Value, correctionLogic))
            {
                return false;
            }
            if (clycleCount != null && !this.CompareValue(pState.ClycleCount, clycleCount.Value, clycleCountLogic))
            {
                return false;
            }

            if (maxError != null && !this.CompareValue(pState.MaxError, maxError.Value, maxErrorLogic))
            {
                return false;
            }

            if (curError != null && !this.CompareValue(pState.CurError, curError.Value, curErrorLogic))
            {
                return false;
            }

            if (maxRight != null && !this.CompareValue(pState.MaxRight, maxRight.Value, maxRightLogic))
            {
                return false;
            }

            if (curRight != null && !this.CompareValue(pState.CurRight, curRight.Value, curRightLogic))
            {
                return false;
            }

            if (remainTermCount != null && !this.CompareValue(pState.RemainTermCount, remainTermCount.Value, remainTermCountLogic))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the operator index to a comparison. Any index other than 1 or 2, including 0 and -1
        /// for no selection, falls through to equality. Integer row values are widened to float
        /// before comparing.
        /// </summary>
        private bool CompareValue(float v1, float v2, int logicType)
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
        /// Reads a comma-separated list of column headers and gives each matching column the next
        /// DisplayIndex in list order. Headers that match no column are skipped without using up an
        /// index. Example: "B,X,A" with no column X gives B index 0 and A index 1. An empty or
        /// missing setting leaves the XAML order unchanged.
        /// </summary>
        private void LoadColumnOrder()
        {
            string lastOrder = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<string>("ColumnOrder", null, SETTING_NODE_NAME);

            if (string.IsNullOrWhiteSpace(lastOrder))
            {
                return;
            }

            int index = 0;
            string[] objArray = lastOrder.Split(new char[] { ',' });
            for (int i = 0; i < objArray.Length; i++)
            {
                string colHeader = objArray[i];
                DataGridColumn dCol = ((DataGrid)this.DataGrid_Main).Columns.FirstOrDefault(x => x.Header.ToString() == colHeader);
                if (dCol != null)
                {
                    dCol.DisplayIndex = index;
                    index++;
                }
            }
        }

        /// <summary>
        /// Writes every column header in current display order, joined by commas. The Remove call
        /// drops the comma left after the last header, giving the format LoadColumnOrder splits on.
        /// </summary>
        private void SaveColumnOrder()
        {
            StringBuilder obj = new StringBuilder();

            foreach (var v in ((DataGrid)this.DataGrid_Main).Columns.OrderBy(x => x.DisplayIndex))
            {
                obj.Append(v.Header);
                obj.Append(",");
            }
            obj.Remove(obj.Length - 1, 1);

            ///保存
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ColumnOrder", obj.ToString(), SETTING_NODE_NAME);
        }

        /// <summary>
        /// Refresh re-runs Filter and the sort for every row, so edited criteria take effect. The
        /// tally is then rebuilt from the newly filtered rows.
        /// </summary>
        private void Button_RefreshData_Click(object sender, RoutedEventArgs e)
        {
            this._planStateInfoListView.Refresh();
            this.SetTongjiData();
        }

        /// <summary>
        /// Keeps only the last cell of each copied row by removing the first Count - 1 entries.
        /// Example: a row of 5 cells keeps only the fifth.
        /// </summary>
        private void DataGrid_Main_CopyingRowClipboardContent_1(object sender, DataGridRowClipboardEventArgs e)
        {
            e.ClipboardRowContent.RemoveRange(0, e.ClipboardRowContent.Count - 1);
        } 

        private void Button_SelectAll_Click_1(object sender, RoutedEventArgs e)
        {
            this.DataGrid_Main.SelectAll();
        }

        /// <summary>
        /// Copies the NextData text of each selected row, one per CRLF-terminated line, in
        /// selection order. The Windows Forms clipboard call can fail when another process holds
        /// the clipboard, so the exception is caught and shown.
        /// </summary>
        private void Button_Copy_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.OK, RGBMesButtons.YesNo);
                return;
            }
            StringBuilder obj = new StringBuilder();
            foreach (PlanStateInfo pState in this.DataGrid_Main.SelectedItems)
            {
                obj.Append(pState.NextData);
                obj.Append("\r\n");
            }
            try
            {
                System.Windows.Forms.Clipboard.SetDataObject(obj.ToString());
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n" + ex.Message, "信息提示", null, RGBMesType.Error, RGBMesButtons.YesNo);

            }
        }

        /// <summary>
        /// Collects the DMSMObject of each selected row into one list before raising the event,
        /// then closes the window. Without a subscriber the window stays open and nothing is sent.
        /// </summary>
        private void Button_SendGroup_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.OK, RGBMesButtons.YesNo);
                return;
            }
            if (this.OnSendGroupCondition != null)
            {
                List<DMSMObject> objList = new List<DMSMObject>(this.DataGrid_Main.SelectedItems.Count);
                foreach (PlanStateInfo pState in this.DataGrid_Main.SelectedItems)
                {
                    objList.Add(pState.DMSMResultData.Data);
                }
                this.OnSendGroupCondition(this, new RGBEventArgs(objList));
                this.Close();
            }
        }

        /// <summary>
        /// Same flow as the send button but raises OnAppendGroupCondition, then closes the window.
        /// </summary>
        private void Button_AppendGroup_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.OK, RGBMesButtons.YesNo);
                return;
            }
            if (this.OnAppendGroupCondition != null)
            {
                List<DMSMObject> objList = new List<DMSMObject>(this.DataGrid_Main.SelectedItems.Count);
                foreach (PlanStateInfo pState in this.DataGrid_Main.SelectedItems)
                {
                    objList.Add(pState.DMSMResultData.Data);
                }
                this.OnAppendGroupCondition(this, new RGBEventArgs(objList));
                this.Close();
            }
        }

        /// <summary>
        /// Removes the selected rows from the backing list and reports their parameters. When the
        /// selection covers every row in the view, the first selected row is kept out of the list,
        /// so at least one row remains. The removal and the event happen only when a handler is
        /// attached.
        /// </summary>
        private void Button_Delete_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择至少一个公式。", "信息提示", null, RGBMesType.OK, RGBMesButtons.YesNo);
                return;
            }
            if (this.OnDeleteParameters != null)
            {
                List<PlanStateInfo> pList = new List<PlanStateInfo>(this.DataGrid_Main.SelectedItems.Count);
                foreach (PlanStateInfo pState in this.DataGrid_Main.SelectedItems)
                {
                    pList.Add(pState);
                }

                if (pList.Count == this._planStateInfoListView.Count)
                {
                    pList.RemoveAt(0);
                }

                foreach (PlanStateInfo pState in pList)
                {
                    this._planStateInfoList.Remove(pState);
                }

                this.OnDeleteParameters(this, new RGBEventArgs(pList.Select(x => x.Parameter).ToList()));
            }
        }

        /// <summary>
        /// Columns[1] is the second column in declaration order, not display order, so reordering
        /// columns does not change which column this toggles.
        /// </summary>
        private void CheckBox_ShowParam_Checked(object sender, RoutedEventArgs e)
        {
            ((DataGrid)this.DataGrid_Main).Columns[1].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the same Columns[1] that the Checked handler shows.
        /// </summary>
        private void CheckBox_ShowParam_Unchecked(object sender, RoutedEventArgs e)
        {
            ((DataGrid)this.DataGrid_Main).Columns[1].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves all filter settings and the column order when the window closes. Nothing is saved
        /// if base.OnClosing or a handler cancels the close. Editors are stored as their Text,
        /// combos as index strings and checkboxes through bool? ToString. The constructor reads
        /// them back as double, int and bool.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if (e.Cancel)
            {
                return;
            }

            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Correction", NumberEditor_Correction.Text, SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ClycleCount", NumberEditor_ClycleCount.Text, SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("RemainTermCount", NumberEditor_RemainTermCount.Text, SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("MaxError", NumberEditor_MaxError.Text, SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("MaxRight", NumberEditor_MaxRight.Text, SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurError", NumberEditor_CurError.Text, SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurRight", NumberEditor_CurRight.Text, SETTING_NODE_NAME);

            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_Correction_Logic", this.ComboBox_Correction_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_ClycleCount_Logic", this.ComboBox_ClycleCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_RemainTermCount_Logic", this.ComboBox_RemainTermCount_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_MaxError_Logic", this.ComboBox_MaxError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_MaxRight_Logic", this.ComboBox_MaxRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_CurError_Logic", this.ComboBox_CurError_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ComboBox_CurRight_Logic", this.ComboBox_CurRight_Logic.SelectedIndex.ToString(), SETTING_NODE_NAME);

            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_Correction", this.CheckBox_Correction.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_ClycleCount", this.CheckBox_ClycleCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_RemainTermCount", this.CheckBox_RemainTermCount.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_MaxError", this.CheckBox_MaxError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_MaxRight", this.CheckBox_MaxRight.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_CurError", this.CheckBox_CurError.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_CurRight", this.CheckBox_CurRight.IsChecked.ToString(), SETTING_NODE_NAME);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CheckBox_ShowParam", this.CheckBox_ShowParam.IsChecked.ToString(), SETTING_NODE_NAME);

            // Saved last, after the filter values, so the display order is written as it stands
            // when the window closes.
            this.SaveColumnOrder();
        }

    }
}
