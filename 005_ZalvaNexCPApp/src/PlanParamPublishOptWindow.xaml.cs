/*
 * Builds a state row for each parameter of one plan on a background worker, using the current
 * client's data, and sorts the rows by each parameter's AutoExecute flag: rows with false go to
 * the left grid and rows with true to the right grid. A new object key marks the latest run, and
 * an older run stops once the key changes. Only the run that still holds the key clears it and
 * reattaches the grids. The buttons set AutoExecute, then move every row whose flag no longer
 * matches its side to the other collection.
 */
using ZalvaNex.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// PlanParamPublishOptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlanParamPublishOptWindow : RGBWindow
    {
        const string SETTING_NODE_NAME = "PlanParamPublishOptWindow";
        List<LotteryData> _dataSource;
        int _planDataCount;
        IDataPlan _currentPlan;

        ObservableCollection<PlanStateInfo> _planStateInfoList = new ObservableCollection<PlanStateInfo>();
        ObservableCollection<PlanStateInfo> _planStateInfoList2 = new ObservableCollection<PlanStateInfo>();
        /// <summary>
        /// Non-null while a computation runs; UpdateUI uses it to decide whether the grids are
        /// detached and whether the progress indicator shows.
        /// </summary>
        object _computeKey = null;
        System.Windows.Data.ListCollectionView _planStateInfoListView;
        System.Windows.Data.ListCollectionView _planStateInfoListView2;

        public PlanParamPublishOptWindow(IDataPlan plan, int planDataCount)
        {
            InitializeComponent();
            _planDataCount = planDataCount;
            _currentPlan = plan;
            IsEnabled = _currentPlan != null;

            _planStateInfoListView = System.Windows.Data.CollectionViewSource.GetDefaultView(_planStateInfoList) as System.Windows.Data.ListCollectionView;
            DataGrid_Main.ItemsSource = _planStateInfoListView;
            _planStateInfoListView2 = System.Windows.Data.CollectionViewSource.GetDefaultView(_planStateInfoList2) as System.Windows.Data.ListCollectionView;
            DataGrid_Main2.ItemsSource = _planStateInfoListView2;

            Loaded += PlanParamViewWindow_Loaded;
        }

        private void PlanParamViewWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            StartCompute();
        }

        public void StartCompute()
        {
            object computeKey = new object();
            // Replacing the key makes any earlier worker's loop break at its next parameter,
            // because that worker's captured key no longer matches.
            _computeKey = computeKey;

            lock (this)
            {
                _dataSource = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.DataSource;
                // Empty data ends the call here, before the left list is cleared and before any
                // worker starts.
                if (_dataSource.Count == 0) return;
                _planStateInfoList.Clear();
                // With the key now set, this detaches both grids and starts the progress
                // indicator, so rows added during the run appear only when the grids are
                // reattached.
                UpdateUI();

            }
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, ex) =>
            {
                lock (this)
                {
                    // The loop runs under the same lock as the setup above, so a second
                    // StartCompute, having already swapped the key, waits at its lock until this
                    // loop breaks.
                    foreach(PlanParameter pItem in _currentPlan.Parameters)
                    {
                        if (computeKey != _computeKey) break;
                        List<DMSMResult> dmsmResultList = DataPlanSubPage.ExecutePlan(_currentPlan, pItem, _dataSource, _planDataCount, false);
                        // The last result is the pending forecast, which is why ClycleCount below
                        // counts one fewer.
                        DMSMResult nextResult = dmsmResultList[dmsmResultList.Count - 1];
                        // Hit rate among settled results: with 10 results, 6 above zero and 1
                        // equal to -1, this is 6/9 ≈ 0.667; if every result is -1, the float
                        // division is 0/0 and gives NaN.
                        float planCorrection = (float)dmsmResultList.Count(x => x.Result > 0) / (float)dmsmResultList.Count(x => x.Result != -1);
                        int[] vs = DataPlanSubPage.GetContinuationProperties(dmsmResultList, pItem.PlanCycle).Data as int[];
                        // For example, a PlanCycle of 5 and a sub-cycle index of 2 give 4
                        // remaining terms.
                        int remainCount = pItem.PlanCycle - DataPlanSubPage.GetLastSubClycleIndex(nextResult.StartTerm) + 1;

                        // Rows are created through the Dispatcher because the collections back the
                        // grids; non-auto parameters go to the left list and auto ones to the
                        // right list.
                        if (!pItem.AutoExecute)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                PlanStateInfo info = new PlanStateInfo()
                                {
                                    Parameter = pItem,
                                    RemainTermCount = remainCount,
                                    Correction = planCorrection,
                                    ClycleCount = dmsmResultList.Count - 1,
                                    MaxError = vs[2],
                                    CurError = vs[3],
                                    MaxRight = vs[0],
                                    CurRight = vs[1],
                                    DMSMResultData = nextResult,
                                    NextData = nextResult.GetDMSMForecastString()
                                };
                                _planStateInfoList.Add(info);
                            }));
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                PlanStateInfo info = new PlanStateInfo()
                                {
                                    Parameter = pItem,
                                    RemainTermCount = remainCount,
                                    Correction = planCorrection,
                                    ClycleCount = dmsmResultList.Count - 1,
                                    MaxError = vs[2],
                                    CurError = vs[3],
                                    MaxRight = vs[0],
                                    CurRight = vs[1],
                                    DMSMResultData = nextResult,
                                    NextData = nextResult.GetDMSMForecastString()
                                };
                                _planStateInfoList2.Add(info);
                            }));
                        }
                    }
                }
                // This action is queued after every row addition, so it runs after them on the
                // dispatcher; only the run whose key is still current clears the key and
                // reattaches the grids.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (computeKey == _computeKey)
                    {
                        _computeKey = null;
                        UpdateUI();
                    }
                }));
            };
            bw.RunWorkerCompleted += (s, ex) =>
            {
                // A successful run has already finished through the queued action above; this
                // handler acts only when DoWork threw, which skips that action.
                if (ex.Error == null) return;
                if (computeKey == _computeKey)
                {
                    _computeKey = null;
                    UpdateUI();
                }
                RGBMessageBox.Show(ex.Error.Message, "信息提示", null);
            };
            bw.RunWorkerAsync();
        }

        void UpdateUI()
        {
            if (_computeKey == null)
            {
                DataGrid_Main.ItemsSource = _planStateInfoListView;
                DataGrid_Main2.ItemsSource = _planStateInfoListView2;
            }
            else
            {
                DataGrid_Main.ItemsSource = null;
                DataGrid_Main2.ItemsSource = null;
            }
            ProgressIndicator_Main.IsIndicating = _computeKey != null;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if (e.Cancel) return;
        }

        /// <summary>
        /// Replaces the right list with the left selection: selected left rows are flagged, every
        /// right row returns to the left unflagged, then all flagged rows move right. For example,
        /// left A and B with A selected and right C give left B and C and right A.
        /// </summary>
        private void Button_Send_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请在左边的公式库中选择要群发的公式。", "信息提示", null);
                return;
            }
            foreach (var pItem in DataGrid_Main.SelectedItems)
            {
                ((PlanStateInfo)pItem).Parameter.AutoExecute = true;
            }
            foreach (var pItem in _planStateInfoList2)
            {
                pItem.Parameter.AutoExecute = false;
                _planStateInfoList.Add(pItem);
            }
            _planStateInfoList2.Clear();
            foreach (var pItem in _planStateInfoList.Where(x=>x.Parameter.AutoExecute).ToList())
            {
                _planStateInfoList.Remove(pItem);
                _planStateInfoList2.Add(pItem);
            }
        }

        /// <summary>
        /// Unlike the send button, rows already on the right stay there, and the selected left rows
        /// are added after them.
        /// </summary>
        private void Button_Append_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataGrid_Main.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请在左边的公式库中选择要群发的公式。", "信息提示", null);
                return;
            }
            foreach (var pItem in DataGrid_Main.SelectedItems)
            {
                ((PlanStateInfo)pItem).Parameter.AutoExecute = true;
            }
            foreach (var pItem in _planStateInfoList.Where(x => x.Parameter.AutoExecute).ToList())
            {
                _planStateInfoList.Remove(pItem);
                _planStateInfoList2.Add(pItem);
            }
        }

        /// <summary>
        /// Selected right rows are unflagged and moved back to the end of the left list.
        /// </summary>
        private void Button_Delete_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataGrid_Main2.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请在右边的列表中选择要取消群发的公式。", "信息提示", null);
                return;
            }
            foreach (var pItem in DataGrid_Main2.SelectedItems)
            {
                ((PlanStateInfo)pItem).Parameter.AutoExecute = false;
            }
            foreach (var pItem in _planStateInfoList2.Where(x=>!x.Parameter.AutoExecute).ToList())
            {
                _planStateInfoList2.Remove(pItem);
                _planStateInfoList.Add(pItem);
            }
        }

        /// <summary>
        /// Moves every right row back to the left list and clears each row's AutoExecute flag.
        /// </summary>
        private void Button_Clear_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (var pItem in _planStateInfoList2)
            {
                pItem.Parameter.AutoExecute = false;
                _planStateInfoList.Add(pItem);
            }
            _planStateInfoList2.Clear();
        }
    }
}
