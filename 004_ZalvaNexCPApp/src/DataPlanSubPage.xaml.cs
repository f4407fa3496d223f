/*
 * Shows a prediction plan for the current lottery, lets the user pick, tune, search for and save
 * the plan's formula parameters, and turns the newest prediction into group data or clipboard
 * text. Any change to the plan, a formula, a numeric control or the draw list leads to
 * ExecuteCurrentPlan. That method runs the static ExecutePlan over a snapshot of the draws, stores
 * the per-prediction results and the correction rate, saves the parameter, and redraws the grid
 * and summary text through UpdateCurrentPlanView. Formulas live in the plan's Parameters list, in
 * the bound _parameters list and in an XML config per plan, and UpdatePlanParameter keeps all
 * three in step. UI handlers are detached while ApplyCurrentPlan fills the controls, so the
 * programmatic changes do not re-run the plan or write the config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Windows.Forms;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using System.IO;
using System.Threading;

namespace ZalvaNex.CP.App
{
    public partial class DataPlanSubPage : System.Windows.Controls.UserControl
    {
        private const string SETTING_NODE_NAME = "DataPlanSubPage";

        #region 成员变量 - 附加事件

        /// <summary>
        /// True only between AttachEvents and DetachEvents; while false, the control handlers are
        /// unhooked and the AllowQunFa setter does not write to the config.
        /// </summary>
        private bool _hasAttachEvents;

        #endregion

        #region 成员变量 - 管理状态

        /// <summary>
        /// Set while a formula search (dialog or background auto search) runs; draw-list changes
        /// are then deferred through _needUpdateData instead of re-running the plan at once.
        /// </summary>
        private bool _isISearch; //正在执行iSearch
        /// <summary>
        /// Records that the draw list changed during a search, so ApplyChangedGlobalInfo or the end
        /// of ISearchCurrentPlanFormula re-runs the plan once.
        /// </summary>
        private bool _needUpdateData;

        #endregion

        #region 成员变量 -  数据源

        /// <summary>
        /// Holds the DataManager's own list reference, refreshed by ShowLatestLotteryNumber; each
        /// plan run works on a ToList snapshot of it.
        /// </summary>
        private List<LotteryData> _dataSource;

        #endregion

        #region 成员变量 - 数据计划配置

        private string _dataPlanConfigPath = "";
        private XElement _dataPlanConfig;

        #endregion

        /// <summary>
        /// 执行计划后的结果列表
        /// </summary>
        private List<DMSMResult> _DMSMResultList;

        /// <summary>
        /// 下一个预测的对象
        /// </summary>
        private DMSMObject _NextDMSM;

        /// <summary>
        /// Backing field of CurrentPlan; ApplyCurrentPlan reads it directly to set the layout's
        /// DataContext, including when it is null.
        /// </summary>
        private IDataPlan _currentPlan;

        #region 自定义事件定义

        public event EventHandler<RGBEventArgs> SendGroupExpression;

        #endregion

        #region - 构造数据绑定对象 -

        /// <summary>
        /// 计划参数
        /// </summary>
        private ObservableCollection<ListItemModel> _parameters = new ObservableCollection<ListItemModel>();

        /// <summary>
        /// 随机数生成器
        /// </summary>
        private Random _random = new Random();

        private bool _allowQunFa = true;
        /// <summary>
        /// 开启群发模式
        /// </summary>
        public bool AllowQunFa
        {
            get { return _allowQunFa; }
            // The config write is skipped while events are detached, so LoadPlanConfig can set the
            // value from the file without saving straight back.
            private set
            {
                _allowQunFa = value;
                if (_hasAttachEvents)
                    this.UpdatePlanConfig(true, "AllowQunFa", value.ToString());
            }
        }

        private int _planDataCount = 20;

        /// <summary>
        /// 用于评价计划的数据期数
        /// </summary>
        public int PlanDataCount
        {
            get { return _planDataCount; }
            set
            {
                if (_planDataCount == value) return;
                _planDataCount = value;

                // Passes resetDataCounting so ExecutePlan starts from the newest PlanDataCount
                // draws instead of the stored LatestStartTerm.
                ExecuteCurrentPlan(null, true);
            }
        }

        #endregion

        #region 公共属性 - PlanCorrection

        /// <summary>
        /// 计划的准确率
        /// </summary>
        public float PlanCorrection { get; private set; }

        #endregion

        #region - 构造方法 -

        /// <summary>
        /// 载入计划视图
        /// </summary>
        public DataPlanSubPage()
        {
            InitializeComponent();
            if (!CoreApp.Current.HideSouShui)
            {
                // When souShui is not hidden, the append button shows only for ServiceState above
                // 1 or below 0.
                SplitButton_AppendGroup.Visibility = CoreClient.Current.ServiceState > 1 || CoreClient.Current.ServiceState < 0 ?
                    Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                SplitButton_AppendGroup.Visibility = Visibility.Collapsed;
            }

            if (CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberStringLen > 1)
            {
                // Width grows with the number of positions, e.g. 10 positions give max(180, 250) =
                // 250 and 5 positions give 180.
                RightContainer.Width = Math.Max(180, CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos.Count * 25);
            }
            else
            {
                RightContainer.Width = 180;
            }

            // With large group data the group panel and its group conversion and copy buttons are
            // hidden, and UpdateCurrentPlanView also skips building the group expression.
            if (CoreApp.Current.HasLargeGroupData)
            {
                RightContainer.Visibility = Visibility.Collapsed;
                SplitButton_CopyResult.Visibility = Visibility.Collapsed;
                SplitButton_ZhiZhuanZu.Visibility = Visibility.Collapsed;
                SplitButton_ZuZhuanZhi.Visibility = Visibility.Collapsed;
            }

            // The formula list is bound once to _parameters; later formula changes edit that
            // collection instead of rebinding.
            Lottery_Formula.ItemsSource = _parameters;
            CheckBox_AllowQunFa.IsChecked = AllowQunFa;
            ShowLatestLotteryNumber();

            // Keeps this page alive on the DataManager event until Release removes the handler.
            CoreClient.Current.DataManager.DataSourceChanged += DataManager_DataSourceChanged;
        }

        #endregion

        #region 公共属性 - 当前使用的计划 -

        public IDataPlan CurrentPlan
        {
            get { return _currentPlan; }
            set
            {
                // Assigning the same plan again is a no-op, so config loading and plan execution
                // in ApplyCurrentPlan only run for a real change.
                if (_currentPlan == value) return;
                _currentPlan = value;

                ApplyCurrentPlan();
            }
        }

        #endregion

        #region ApplyChangedGlobalInfo -
        /// <summary>
        /// 应用最新更改的计划信息
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
            // Consumes the flag set by DataManager_DataSourceChanged during a search and re-runs
            // the plan once on the latest draws.
            if (_needUpdateData)
            {
                _needUpdateData = false;
                ExecuteCurrentPlan(null);
            }
        }
        #endregion

        #region GetDMSMForecastString -
        /// <summary>
        /// 获取完整的定码(杀码)预测字符串(定码：杀码：直选(####.##-####.##))
        /// </summary>
        public string GetDMSMForecastString()
        {
            // Builds e.g. "【name】定5码 3期计划：" followed by the forecast text already shown in the
            // view; if the view was cleared, that tail is empty.
            StringBuilder builder = new StringBuilder();
            builder.Append("【");
            builder.Append(CurrentPlan.Name);
            builder.Append("】");
            builder.Append(CurrentPlan.DSType == DMSMType.DS ? "定" : "杀");
            builder.Append(CurrentPlan.CurParameterCopy.DMSMCount);
            builder.Append("码 ");
            builder.Append(CurrentPlan.CurParameterCopy.PlanCycle);
            builder.Append("期计划：");

            // Reuses run_CurrentForecast, so the result depends on UpdateCurrentPlanView having
            // run for the current plan.
            builder.Append(run_CurrentForecast.Text);

            return builder.ToString();
        }
        #endregion

        #region Release -

        public void Release()
        {
            // Must be called when the page is discarded; otherwise the DataManager keeps calling
            // DataManager_DataSourceChanged on it.
            CoreClient.Current.DataManager.DataSourceChanged -= DataManager_DataSourceChanged;
        }

        #endregion

        #region TransferGroup -

        /// <summary>
        /// 执行直转组
        /// </summary>
        public void TransferGroup(bool clearPrevConditions)
        {
            // Nothing is sent without a plan; the event carries the plan, the open prediction
            // _NextDMSM and whether earlier conditions should be cleared.
            if (CurrentPlan == null) return;

            if (this.SendGroupExpression != null)
            {
                SendGroupExpression(this, new RGBEventArgs(CurrentPlan, _NextDMSM, clearPrevConditions));
            }
        }

        #endregion

        #region ExportGroupData -

        /// <summary>
        /// 导出组号数据
        /// </summary>
        /// <param name="path">请接完整路径，内部不进行有效性验证</param>
        public void ExportGroupData(string path)
        {
            groupDataComponent.ExportGroupData(path);
        }

        #endregion
        #region GetFormatPlanData -
        /// <summary>
        /// 获取当前计划的数据，数据结距根据UI中选择的样式获取。
        /// </summary>
        /// <returns>未指定格式器或当前数据为空时返回String.Empty</returns>
        public string GetFormatPlanData(int Count = -1)
        {
            // Returns an empty string when there is no plan or no draw data.
            if (CurrentPlan == null || CoreClient.Current.DataManager.DataSource.Count == 0) return "";
            StringBuilder builder = new StringBuilder();

            List<DMSMResult> listsource = null;
            // isPaid is true for ServiceState above 2 or below 0; only then are the two
            // error-trimming options honoured.
            bool isPaid = CoreClient.Current.ServiceState > 2 || CoreClient.Current.ServiceState < 0;
            // Count of -1, or a Count not smaller than the result list, formats the whole list;
            // otherwise only the last Count results are taken.
            if (Count == -1 || Count >= _DMSMResultList.Count)
            {
                if (isPaid && CoreClient.Current.PlanQunFaFormatManager.RemoveAllError)
                {
                    //只显示每一个连错后的第一个命中结果
                    int idx = _DMSMResultList.FindLastIndex(x => x.Result == 0);
                    // Keeps only results after the last miss, e.g. Result values [1,0,1,1,-1] give
                    // idx 1 and keep [1,1,-1]; with no miss the whole list is kept.
                    if (idx == -1) listsource = _DMSMResultList;
                    else listsource = _DMSMResultList.Skip(idx + 1).ToList();
                }
                else if (isPaid && CoreClient.Current.PlanQunFaFormatManager.RemoveError)
                {
                    //连续有2个错误后的第一个命中结果开始显示
                    int idx = _DMSMResultList.Count - 1;
                    // Scans backward counting consecutive misses; a hit resets the count, and the
                    // scan stops once two misses in a row are found.
                    int curConCount = 0;
                    for (; idx >= 0 && curConCount < 2; idx--)
                    {
                        if (_DMSMResultList[idx].Result == 0) curConCount++;
                        else curConCount = 0;
                    }
                    // After the loop idx sits one before the earlier miss, so Skip(idx + 3) starts
                    // just after the pair; e.g. [1,0,0,1,-1] ends with idx 0 and keeps [1,-1].
                    if (curConCount < 2) listsource = _DMSMResultList;
                    else listsource = _DMSMResultList.Skip(idx + 3).ToList();
                }
                else listsource = _DMSMResultList;
            }
            else
            {
                // Takes the newest Count results, then applies the same trimming rules as the
                // full-list branch above.
                List<DMSMResult> tls = _DMSMResultList.Skip(_DMSMResultList.Count - Count).ToList();
                if (isPaid && CoreClient.Current.PlanQunFaFormatManager.RemoveAllError)
                {
                    //只显示每一个连错后的第一个命中结果
                    int idx = tls.FindLastIndex(x => x.Result == 0);
                    if (idx == -1) listsource = tls;
                    else listsource = tls.Skip(idx + 1).ToList();
                }
                else if (isPaid && CoreClient.Current.PlanQunFaFormatManager.RemoveError)
                {
                    //连续有2个错误后的第一个命中结果开始显示
                    int idx = tls.Count - 1;
                    int curConCount = 0;
                    for (; idx >= 0 && curConCount < 2; idx--)
                    {
                        if (tls[idx].Result == 0) curConCount++;
                        else curConCount = 0;
                    }
                    if (curConCount < 2) listsource = tls;
                    else listsource = tls.Skip(idx + 3).ToList();
                }
                else listsource = tls;
            }

            // Map from plan name to a replacement name, used only under the same ServiceState
            // condition as isPaid.
            var maps = CoreClient.Current.PlanQunFaFormatManager.GetPlanMapNames();

            foreach (DMSMResult cur in listsource)
            {
                // Each line starts with the period range, with its spaces removed, followed by a
                // space and the configured nickname.
                builder.Append(cur.GetPlanRegionString().Replace(" ",""));
                builder.Append(" ");
                builder.Append(CoreClient.Current.PlanQunFaFormatManager.PlanNick);

                // Mapped names apply only for this ServiceState range; otherwise, or with no
                // mapping, a trailing "定码" or "杀码" (two characters) is cut from the plan name.
                if (CoreClient.Current.ServiceState > 2 || CoreClient.Current.ServiceState < 0)
                {
                    if (maps.ContainsKey(CurrentPlan.Name))
                    {
                        builder.Append(maps[CurrentPlan.Name]);
                    }
                    else
                    {
                        if (CurrentPlan.Name.EndsWith("定码") || CurrentPlan.Name.EndsWith("杀码"))
                        {
                            builder.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                        }
                        else
                        {
                            builder.Append(CurrentPlan.Name);
                        }
                    }
                }
                else
                {
                    if (CurrentPlan.Name.EndsWith("定码") || CurrentPlan.Name.EndsWith("杀码"))
                    {
                        builder.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                    }
                    else
                    {
                        builder.Append(CurrentPlan.Name);
                    }
                }

                // Forecasts up to 30 characters go inline in brackets, with a "杀" prefix for kill
                // plans, before the end term and result.
                var forecast = cur.GetQunFaForecastString();
                if (cur.Result == -1)
                {
                    if (forecast.Length <= 30)
                    {
                        builder.Append(CurrentPlan.DSType == DMSMType.DS? "【" : " 杀【");
                        builder.Append(forecast);
                        builder.Append("】");
                        builder.Append(cur.GetPlanEndString_S());
                        builder.Append(cur.GetPlanResultString(false));
                    }
                    else
                    {
                        builder.Append(" ");
                        builder.Append(cur.GetPlanEndString_S());
                        builder.Append(cur.GetPlanResultString(false));
                        // A long forecast is printed only for the still-open prediction (Result
                        // -1), after the result, on its own line following a line break.
                        builder.Append(CurrentPlan.DSType == DMSMType.DS ? "\r\n" : " \r\n杀\r\n");
                        builder.Append(forecast);
                        builder.Append("");
                    }
                }
                else
                {
                    if(forecast.Length <= 30)
                    {
                        builder.Append(CurrentPlan.DSType == DMSMType.DS ? "【" : " 杀【");
                        builder.Append(forecast);
                        builder.Append("】");
                        builder.Append(cur.GetPlanEndString_S());
                        builder.Append(cur.GetPlanResultString(false));
                    }
                    else
                    {
                        // For a finished prediction with a long forecast, only the end term and
                        // result are written and the forecast is left out.
                        builder.Append(" ");
                        builder.Append(cur.GetPlanEndString_S());
                        builder.Append(cur.GetPlanResultString(false));
                    }
                }
               

                // Every result, including the open one, ends with a CRLF line break.
                builder.Append("\r\n");
            }

            return builder.ToString();
        }
        #endregion


        private void ExecuteCurrentPlan(List<LotteryData> dataSource = null, bool resetDataCounting = false)
        {
            if (dataSource == null)
            {
                // Runs on a copy, so draws added while the plan runs do not change the list being
                // iterated.
                dataSource = _dataSource.ToList();
            }

            // ExecutePlan returns null with no plan, no current parameter or under two draws; the
            // page then keeps its previous results and view.
            var execPlanResult = ExecutePlan(CurrentPlan, dataSource, PlanDataCount, resetDataCounting);
            if (execPlanResult != null)
            {
                // An empty result list is shown as an error with the plan name and counts, and
                // leaves the stored results unchanged.
                if (execPlanResult.Count == 0)
                {
                    RGBMessageBox.Show("CurrentPlan：" + CurrentPlan.Name + "\ndataSource.Count：" + dataSource.Count + "\nPlanDataCount：" + PlanDataCount, "ExecuteCurrentPlan方法错误", Window.GetWindow(this), RGBMesType.Error, RGBMesButtons.OK);
                    return;
                }
                _DMSMResultList = execPlanResult;
                // The last entry is always the open prediction for the next draw, so its data
                // becomes the prediction used for group transfer.
                _NextDMSM = _DMSMResultList[_DMSMResultList.Count - 1].Data;
                // Correction is hits over resolved predictions, e.g. 15 hits among 19 resolved and
                // one open gives about 0.789; with none resolved, float division yields NaN
                // instead of throwing.
                PlanCorrection = (float)_DMSMResultList.Count(x => x.Result > 0) / (float)_DMSMResultList.Count(x => x.Result != -1);

                // For ServiceState below 0, a rate under FirstPlanCorrection shows the purchase
                // window and clears the view instead of drawing results.
                if (CoreClient.Current.ServiceState < 0 && PlanCorrection < CoreApp.Current.FirstPlanCorrection)
                {
                    ServiceBuyWindow window = new ServiceBuyWindow();
                    window.Owner = Window.GetWindow(this);
                    window.ShowDialog();

                    UpdateCurrentPlanView(false);
                }
                else
                {
                    // Saves the current parameter so the LatestStartTerm that ExecutePlan just
                    // wrote is persisted with it.
                    UpdatePlanParameter(CurrentPlan.CurParameterCopy);
                    UpdateCurrentPlanView();
                }
            }
        }

        private float GetPlanCorrection(IDataPlan plan, List<LotteryData> dataSource = null)
        {
            if (dataSource == null)
            {
                dataSource = _dataSource.ToList();
            }

            // Same evaluation as ExecuteCurrentPlan but without touching any page state; it still
            // updates the plan's LatestStartTerm inside ExecutePlan.
            var planResult = ExecutePlan(plan, dataSource, PlanDataCount);
            if (planResult == null || planResult.Count == 0)
            {
                return 0f;
            }
            // Returns 0 for no result; otherwise hits divided by resolved predictions, as in
            // ExecuteCurrentPlan.
            return (float)planResult.Count(x => x.Result > 0) / (float)planResult.Count(x => x.Result != -1);
        }

        /// <summary>
        /// 更新VIEW 视图
        /// </summary>
        private void UpdateCurrentPlanView(bool showCurrentView = true)
        {
            // The three summary texts are always cleared, so a call with showCurrentView false
            // leaves the page blank.
            this.run_PlanState.Text = "";
            this.run_CurrentForecast.Text = "";
            this.run_CurrentPlanInfo.Text = "";
            
            if (!showCurrentView)
            {
                return;
            }

            ObservableCollection<PlanResultView> planDataList = new ObservableCollection<PlanResultView>();

            PlanResultView view;
            foreach (DMSMResult d in _DMSMResultList)
            {
                view = new PlanResultView()
                {
                    TermDuration = d.GetPlanRegionString(),
                    EndTerm = d.GetPlanEndString(),
                    Result = d.GetPlanResultString(),
                    Data = d.GetDMSMForecastString()
                };
                // The open prediction has no result text and shows "..." instead.
                if (string.IsNullOrWhiteSpace(view.Result)) view.Result = "...";
                planDataList.Add(view);
            }

            // Each call replaces the grid source with a new collection built from _DMSMResultList.
            this.DataGrid_Main.ItemsSource = CollectionViewSource.GetDefaultView(planDataList);

            StringBuilder builder = new StringBuilder();
            builder.Append("【");
            builder.Append(CoreClient.Current.LotteryManager.CurrentLotteryInfo.Name);
            builder.Append("】 预测 【");
            builder.Append(CurrentPlan.Name);
            builder.Append("】 ");
            builder.Append(CurrentPlan.DSType == DMSMType.DS ? "定" : "杀");
            builder.Append(CurrentPlan.CurParameterCopy.DMSMCount);
            builder.Append("码 ");
            builder.Append(CurrentPlan.CurParameterCopy.PlanCycle);
            builder.Append("期计划");
            run_CurrentPlanInfo.Text = builder.ToString();

            // Requires a non-empty _DMSMResultList; ExecuteCurrentPlan only calls this after
            // checking the count.
            DMSMResult last = _DMSMResultList[_DMSMResultList.Count - 1];
            // Appends the period index within the current cycle from GetLastSubClycleIndex.
            run_CurrentForecast.Text = last.GetDMSMForecastString() + "    第 " + GetLastSubClycleIndex(last.StartTerm) + " 期";//第 3 期

            builder.Clear();
            builder.Append(PlanCorrection.ToString("P2"));
            builder.Append(" 正确率；当前共有 ");
            // Count minus one leaves out the still-open prediction.
            builder.Append(_DMSMResultList.Count - 1);
            builder.Append(" 个计划；错误 ");
            builder.Append(_DMSMResultList.Count(x => x.Result == 0));

            // region holds max and current consecutive hits, max and current consecutive misses,
            // then one hit count per period in the cycle.
            int[] region = GetContinuationProperties(_DMSMResultList, CurrentPlan.CurParameterCopy.PlanCycle).Data as int[];

            builder.Append(" 个；最大连对 ");
            builder.Append(region[0]);
            builder.Append(" 个，当前连对 ");
            builder.Append(region[1]);
            builder.Append(" 个，最大连错 ");
            builder.Append(region[2]);
            builder.Append(" 个，当前连错 ");
            builder.Append(region[3]);

            if (CoreClient.Current.ServiceState > 2 || CoreClient.Current.ServiceState < 0)
            {
                builder.Append(" 个；");

                // Per-period hit counts start at index 4, so region[4] is reported as period 1.
                for (int i = 4; i < region.Length; i++)
                {
                    builder.Append("第 ");
                    builder.Append(i - 3);
                    builder.Append(" 期中 ");
                    builder.Append(region[i]);
                    builder.Append(" 次，");
                }

                // Drops the trailing "，" left by the last per-period entry before adding the final
                // "。".
                builder.Remove(builder.Length - 1, 1);

                builder.Append("。");
            }
            else
            {
                builder.Append(" 个。");
            }

            run_PlanState.Text = builder.ToString();

            // Scrolling is queued on the dispatcher so it runs after the grid has taken the new
            // items; it shows the newest row.
            Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        if (planDataList != null && planDataList.Count > 0)
                        {
                                DataGrid_Main.ScrollIntoView(planDataList[planDataList.Count - 1]);
                        }
                    })
                );

            // Rebuilds the group numbers from the open prediction unless large group data is
            // enabled.
            if (!CoreApp.Current.HasLargeGroupData)
            {
                string groupExpression = CurrentPlan.GetGroupExpression(_NextDMSM);
                groupDataComponent.BeginGroup(groupExpression);
            }
        }


        private void ISearchCurrentPlanFormula()
        {
            // Blocks Lottery_Formula_SelectionChanged and defers data-change re-runs while the
            // modal search window is open.
            _isISearch = true;

            PlanISearchWindow window = new PlanISearchWindow(CurrentPlan, PlanDataCount);
            window.OnAddPlanParameter += iSearchWindow_OnAddPlanParameter;
            window.OnAddPlanParameters += iSearchWindow_OnAddPlanParameters;
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();

            // A non-null NewPlanParameter means a result was picked; its name is stored as the
            // selected formula and its stored copy becomes the working copy.
            if (window.NewPlanParameter != null)
            {
                //保持新的设置
                if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
                {
                    _isISearch = false;
                    return;
                }

                var newParam = window.NewPlanParameter;

                // The selection below happens while _isISearch is true, so the selection handler
                // does not re-run the plan; ExecuteCurrentPlan is called explicitly afterwards.
                UpdatePlanConfig(true, "CurParameterCopy", newParam.Name);
                Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == newParam.Name);

                CurrentPlan.CurParameterCopy = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == newParam.Name).DeepClone();

                ExecuteCurrentPlan();
            }
            else
            {
                //直接退出，不保存结果
                CurrentPlan.CurParameterCopy = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == CurrentPlan.CurParameterCopy.Name).DeepClone();

                // Without a pick, the working copy is reset to the stored parameter of the same
                // name, undoing edits made during the search; a run happens only if the draws
                // changed meanwhile.
                if (_needUpdateData)
                {
                    ExecuteCurrentPlan();
                }
            }

            _isISearch = false;
        }

        private void iSearchWindow_OnAddPlanParameter(object sender, RGBEventArgs e)
        {
            // The first element of the argument array carries the found parameter; writing null
            // back into it marks that nothing was added.
            PlanParameter newParam = (e.Param as object[])[0] as PlanParameter;
            if (newParam == null) return;
            if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null) return;

            // Asks for a name with "公式N" proposed, where N is one more than the current formula
            // count.
            string name = AskTextWindow.Show("输入公式名称", "", "公式" + (CurrentPlan.Parameters.Count + 1), null, Window.GetWindow(this));
            if (string.IsNullOrWhiteSpace(name))
            {
                (e.Param as object[])[0] = null;
                return;
            }
            name = name.Trim();
            newParam.Name = name;

            // A duplicate name is only overwritten after confirmation; an overwrite updates the
            // stored parameter in place and adds no new list item.
            bool hasName = CurrentPlan.Parameters.Count(x => x.Name == name) != 0;
            if (hasName)
            {
                if (RGBMessageBox.Show("已经存在使用此名称的公式，确定要覆盖保存吗？", "公式名称提示", Window.GetWindow(this), RGBMesType.Confirm, RGBMesButtons.OKCancel)
                    == RGBMesResult.OK)
                {
                    UpdatePlanParameter(newParam);
                }
                else
                {
                    (e.Param as object[])[0] = null;
                }
                return;
            }
            else
            {
                UpdatePlanParameter(newParam);
            }

            // A new name is saved first, then the stored instance found by name is added to the
            // bound list.
            _parameters.Add(NewPlanFormulaItemModel(CurrentPlan.Parameters.FirstOrDefault(x => x.Name == name)));
        }

        private void iSearchWindow_OnAddPlanParameters(object sender, RGBEventArgs e)
        {
            // Each parameter in the array is saved as "name_1", "name_2" and so on, in array
            // order.
            if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null) return;

            string name = AskTextWindow.Show("输入公式主体名称", "每一个公式的实际名称会在主体名称后面追加数字序列", "公式" + (CurrentPlan.Parameters.Count + 1), null, Window.GetWindow(this));
            if (string.IsNullOrWhiteSpace(name))
            {
                (e.Param as object[])[0] = null;
                return;
            }
            name = name.Trim();

            int num = 1;
            // First pass only checks the generated names; one confirmation allows overwriting for
            // the whole batch, while cancelling nulls the first slot and saves nothing.
            foreach (PlanParameter param in e.Param as object[])
            {
                if (CurrentPlan.Parameters.Count(x => x.Name == name + "_" + num) != 0)
                {
                    //存在重复的名称
                    if (RGBMessageBox.Show("已经存在使用此名称的公式，确定要覆盖保存吗？", "公式名称提示", Window.GetWindow(this), RGBMesType.Confirm, RGBMesButtons.OKCancel)
                        == RGBMesResult.OK)
                    {
                        break;
                    }
                    (e.Param as object[])[0] = null;
                    return;
                }
                num++;
            }

            // Second pass renames each parameter object in place and saves it; only names that did
            // not exist yet get a new list item.
            num = 1;
            foreach (PlanParameter param in e.Param as object[])
            {
                PlanParameter newParam = param;
                newParam.Name = name + "_" + num;
                num++;

                bool hasName = CurrentPlan.Parameters.Count(x => x.Name == newParam.Name) != 0;
                if (hasName)
                {
                    UpdatePlanParameter(newParam);
                }
                else
                {
                    UpdatePlanParameter(newParam);
                    _parameters.Add(NewPlanFormulaItemModel(
                        CurrentPlan.Parameters.FirstOrDefault(x => x.Name == newParam.Name)
                        ));
                }
            }
        }

        /// <summary>
        /// 执行自动搜索使用最多的计划公式
        /// </summary>
        /// <param name="isFirstTime">指示是否第一次搜索，如果是第一次搜索则直接保存搜索结果，如果不是第一次搜索则会以弹出式窗口的方式询问是否将当前的搜索结果添加到公式列表中，该方法会占用大量CPU，请合理使用</param>
        private void AutoSearchCurrentPlanFormula(bool isFirstTime = false)
        {
            _isISearch = true;

            // The search runs on a background worker with the page shown as busy; the UI part is
            // marshalled back through the Dispatcher when it ends.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ex) =>
                {
                    // Holds the page lock for the whole search, the same lock UpdatePlanParameter
                    // and DeletePlanParameter take.
                    lock (this)
                    {
                        if (CurrentPlan == null)
                        {
                            _isISearch = false;
                            return;
                        }

                        float maxPolit = 0f;
                        byte[] temp = null;
                        DateTime now = DateTime.Now;
                        DateTime now2 = DateTime.Now;

                        // The search lasts FirstSearchTime seconds unless a perfect score ends it
                        // earlier.
                        TimeSpan totalTime = TimeSpan.FromSeconds(CoreApp.Current.FirstSearchTime);

                        // One snapshot of the draws is shared by every trial, so all candidates
                        // are scored on the same data.
                        var execSource = _dataSource.ToList();
                        while ((now2 - now) < totalTime)
                        {
                            //随机产生公式系数进行判断
                            _random.NextBytes(CurrentPlan.CurParameterCopy.Modulus);

                            // Each trial fills the working copy's Modulus with random bytes and
                            // scores it with GetPlanCorrection over PlanDataCount draws.
                            float p = GetPlanCorrection(CurrentPlan, execSource);
                            if (p > maxPolit)
                            {
                                temp = (byte[])CurrentPlan.CurParameterCopy.Modulus.Clone();
                                maxPolit = p;

                                // A correction of exactly 1 cannot be beaten, so the search stops
                                // there.
                                if (maxPolit == 1f)
                                {
                                    break;
                                }
                            }

                            now2 = DateTime.Now;
                        }
                        // The best bytes are copied back element by element into the existing
                        // Modulus array.
                        if (temp != null)
                        {
                            for (int i = 0; i < temp.Length; i++)
                            {
                                CurrentPlan.CurParameterCopy.Modulus[i] = temp[i];
                            }
                        }

                        // The follow-up runs on the UI thread because it shows dialogs and edits
                        // bound collections.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            bool first = (bool)ex.Argument;
                            // The worker argument is isFirstTime: a first search saves the result
                            // directly, later searches ask for a name.
                            if (!first)
                            {
                                if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
                                    return;

                                string name = AskTextWindow.Show("输入公式名称", "", CurrentPlan.CurParameterCopy.Name, null, Window.GetWindow(this));
                                if (string.IsNullOrWhiteSpace(name))
                                {
                                    // An empty name discards the search by resetting the working
                                    // copy to the stored parameter of the same name.
                                    CurrentPlan.CurParameterCopy = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == CurrentPlan.CurParameterCopy.Name).DeepClone();
                                }
                                else
                                {
                                    name = name.Trim();
                                    PlanParameter newParam = CurrentPlan.CurParameterCopy.DeepClone();
                                    newParam.Name = name;
                                    // Existence is checked before UpdatePlanParameter adds the
                                    // name, so a list item is added only for a new formula.
                                    bool oldExisted = CurrentPlan.Parameters.Count(x => x.Name == name) != 0;
                                    UpdatePlanParameter(newParam);

                                    if (!oldExisted)
                                    {
                                        _parameters.Add(NewPlanFormulaItemModel(CurrentPlan.Parameters.FirstOrDefault(x => x.Name == name)));
                                    }
                                    Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == name);
                                }
                            }
                            else
                            {
                                // On the first search the found coefficients are saved under the
                                // working copy's own name.
                                UpdatePlanParameter(CurrentPlan.CurParameterCopy);
                            }

                            // 结束模拟忙...
                            CoreApp.Current.RaiseEndBusy(this);

                            // The flag is cleared before the final run so the run and later data
                            // changes are not deferred.
                            _isISearch = false;

                            ExecuteCurrentPlan();
                        }));
                    }
                };

            //开始模似忙...
            CoreApp.Current.RaiseBeginBusy(this, 0, "计划初始化...");
            // isFirstTime travels as the worker argument and is read back from ex.Argument in the
            // UI callback.
            worker.RunWorkerAsync(isFirstTime);
        }


        private void DataManager_DataSourceChanged(object sender, RGBEventArgs e)
        {
            // Always takes the new list reference, even when the run is deferred.
            ShowLatestLotteryNumber();

            // During a search only the need to re-run is recorded.
            if (_isISearch)
            {
                _needUpdateData = true;
                return;
            }

            ExecuteCurrentPlan(null);
        }

        private void CheckBox_AllowQunFa_Unchecked(object sender, RoutedEventArgs e)
        {
            this.AllowQunFa = false;
        }

        private void CheckBox_AllowQunFa_Checked(object sender, RoutedEventArgs e)
        {
            this.AllowQunFa = true;
        }

        private void NumericUpDown_PlanCycle_ValueChanged(object sender, ZalvaNex.Controls.ValueChangedEventArgs e)
        {
            // Reacts only when the control differs from the working copy, so writing the old value
            // back below triggers this handler again with no effect.
            if (CurrentPlan.CurParameterCopy != null &&
                    CurrentPlan.CurParameterCopy.PlanCycle != (int)NumericUpDown_PlanCycle.Value)
            {
                // For ServiceState below 0, the change is refused after showing the purchase
                // window.
                if (CoreClient.Current.ServiceState < 0)
                {
                    var window = new ServiceBuyWindow();
                    window.Owner = Window.GetWindow(this);
                    window.ShowDialog();
                    //强制等于原值
                    this.NumericUpDown_PlanCycle.Value = (double)e.OldValue;
                }
                else
                {
                    // The new cycle is saved to the stored parameter and config before the plan is
                    // re-run.
                    CurrentPlan.CurParameterCopy.PlanCycle = (int)NumericUpDown_PlanCycle.Value;
                    UpdatePlanParameter(CurrentPlan.CurParameterCopy);
               
                    ExecuteCurrentPlan(null);
                }
            }
        }

        private void NumericUpDown_DMSMCount_ValueChanged(object sender, ZalvaNex.Controls.ValueChangedEventArgs e)
        {
            if (CurrentPlan.CurParameterCopy != null &&
                       CurrentPlan.CurParameterCopy.DMSMCount != (int)NumericUpDown_DMSMCount.Value)
            {
                if (CoreClient.Current.ServiceState < 0)
                {
                    var window = new ServiceBuyWindow();
                    window.Owner = Window.GetWindow(this);
                    window.ShowDialog();
                    //强制等于原值
                    this.NumericUpDown_DMSMCount.Value = (double)e.OldValue;
                }
                else
                {
                    // Same flow as the cycle handler: save the new count, then re-run the plan.
                    CurrentPlan.CurParameterCopy.DMSMCount = (int)NumericUpDown_DMSMCount.Value;
                    UpdatePlanParameter(CurrentPlan.CurParameterCopy);
                
                    ExecuteCurrentPlan(null);
                }
            }
        }

        private void Lottery_Formula_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made by the search code are ignored here, because the search runs
            // the plan itself.
            if (_isISearch) return;

            ListItemModel model = Lottery_Formula.SelectedItem as ListItemModel;
            // A cleared selection falls back to the first formula; that assignment fires this
            // handler again with a real item.
            if (model == null)
            {
                Lottery_Formula.SelectedItem = _parameters[0];
                return;
            }

            // The working copy is a deep clone, so later edits stay off the stored formula until
            // UpdatePlanParameter saves them.
            this.CurrentPlan.CurParameterCopy = (model.Header as PlanParameter).DeepClone();
            NumericUpDown_DMSMCount.Value = CurrentPlan.CurParameterCopy.DMSMCount;
            NumericUpDown_PlanCycle.Value = CurrentPlan.CurParameterCopy.PlanCycle;

            // The selected formula's name is saved as the one to restore the next time this plan
            // is loaded.
            UpdatePlanConfig(true, "CurParameterCopy", CurrentPlan.CurParameterCopy.Name);

            ExecuteCurrentPlan();
        }

        private void SplitButton_SearchFormula_Click(object sender, RoutedEventArgs e)
        {
            // The formula search dialog is not offered for ServiceState below 0.
            if (CoreClient.Current.ServiceState < 0)
            {
                var window = new ServiceBuyWindow();
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
                return;
            }
            ISearchCurrentPlanFormula();
        }

        private void SplitButton_Save_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
                return;

            if (CoreClient.Current.ServiceState < 0)
            {
                var window = new ServiceBuyWindow();
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
                return;
            }

            // Proposes the working copy's current name; an empty or blank answer cancels the save.
            string name = AskTextWindow.Show("输入公式名称", "", CurrentPlan.CurParameterCopy.Name, null, Window.GetWindow(this));
            if (string.IsNullOrWhiteSpace(name))
                return;

            name = name.Trim();

            PlanParameter newParam = CurrentPlan.CurParameterCopy.DeepClone();
            newParam.Name = name;

            // Overwriting an existing name needs confirmation; a new name is saved and added to
            // the bound list.
            bool hasName = CurrentPlan.Parameters.Count(x => x.Name == name) != 0;
            if (hasName)
            {
                if (RGBMessageBox.Show("已经存在使用此名称的公式，确定要覆盖保存吗？", "公式名称提示", Window.GetWindow(this), RGBMesType.Confirm, RGBMesButtons.OKCancel)
                    == RGBMesResult.OK)
                {
                    UpdatePlanParameter(newParam);
                }
                else
                {
                    return;
                }
            }
            else
            {
                UpdatePlanParameter(newParam);
                _parameters.Add(NewPlanFormulaItemModel(newParam));
            }
            
            // The saved clone becomes the working copy, and the list selects the item with that
            // name.
            CurrentPlan.CurParameterCopy = newParam;
            Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == CurrentPlan.CurParameterCopy.Name);
        }

        private void SplitButton_TransferGroup_Click(object sender, RoutedEventArgs e)
        {
            // All split-button items share this handler and are told apart by the event's original
            // source.
            if (e.OriginalSource == SplitButton_OverGroup)
            {
                TransferGroup(true);
            }
            else if (e.OriginalSource == SplitButton_AppendGroup)
            {
                TransferGroup(false);
            }
            else if (e.OriginalSource == SplitButton_ZhiZhuanZu)
            {
                CoreApp.Current.RaiseBeginBusy(this, 0, "正在执行直转组操作...");
                // The conversion runs asynchronously; the busy state ends and the group count is
                // refreshed in the callback.
                groupDataComponent.ZhiZhuanZuAsync(
                    x =>
                    {
                        CoreApp.Current.RaiseEndBusy(this);
                        Run_GroupDataCount.Text = " - " + this.groupDataComponent.GroupNumbers.Count + " 组号码";
                    });
            }
            else if (e.OriginalSource == SplitButton_ZuZhuanZhi)
            {
                CoreApp.Current.RaiseBeginBusy(this, 0, "正在执行组转直操作...");
                groupDataComponent.ZuZhuanZhiAsync(
                    x =>
                    {
                        CoreApp.Current.RaiseEndBusy(this);
                        Run_GroupDataCount.Text = " - " + this.groupDataComponent.GroupNumbers.Count + " 组号码";
                    });
            }
            else if (e.OriginalSource == SplitButton_Copy)
            {
                CopyPlanData();
            }
            else if (e.OriginalSource == SplitButton_Export)
            {
                if (CurrentPlan == null) return;
                // Proposes a file name from the plan name and limits the dialog to .txt files.
                SaveFileDialog sf =
                    new SaveFileDialog()
                    {
                        FileName = CurrentPlan.Name + "_组号数据",
                        Filter = "文本文档(*.txt)|*.txt"
                    };
                if (sf.ShowDialog() == DialogResult.OK)
                {
                    ExportGroupData(sf.FileName);
                }
            }
            //只复制当前条件下的结果集
            else if (e.OriginalSource == SplitButton_CopyResult)
            {
                groupDataComponent.CopyGroupData();
            }
        }

        /// <summary>
        /// 应用当前计划
        /// </summary>
        private void ApplyCurrentPlan()
        {
            // Handlers are detached so the programmatic selection and numeric updates below do not
            // run the plan or save.
            DetachEvents();
            bool needAutoSearch = false;

            LayoutRoot.DataContext = _currentPlan;

            // Parameter files go to a separate demo folder when ServiceState is below 0; the
            // folder is created if missing.
            string cpPath = CoreClient.Current.UserLotteryFolderPath + (CoreClient.Current.ServiceState >= 0 ? @"PlanParameters\" : @"PlanParametersDemo\");
            if (!Directory.Exists(cpPath)) Directory.CreateDirectory(cpPath);
            if (CurrentPlan == null)
            {
                // With no plan the path is cleared and events stay detached.
                _dataPlanConfigPath = "";
                return;
            }
            // Each plan has its own XML file named after the plan.
            _dataPlanConfigPath = cpPath + CurrentPlan.Name + ".xml";
            LoadPlanConfig();

            TextBlock_DSCountTitle.Text = CurrentPlan.DSType == DMSMType.DS ? "定码个数" : "杀码个数";
            CheckBox_AllowQunFa.IsChecked = AllowQunFa;

            // With no working copy after loading, the first stored formula is used; a plan with no
            // formulas gets a "默认" formula from its defaults.
            if (CurrentPlan.CurParameterCopy == null)
            {
                if (CurrentPlan.Parameters.Count == 0)
                {
                    CurrentPlan.Parameters.Add(
                        new PlanParameter(CurrentPlan.MaxDMSMCount)
                        {
                            Name = "默认",
                            DMSMCount = CurrentPlan.DefaultDSCount,
                            PlanCycle = CurrentPlan.DefaultCycle
                        });
                    // Added without saving, because the auto search that follows saves the found
                    // coefficients.
                    UpdatePlanParameter(CurrentPlan.Parameters[0], false);
                    needAutoSearch = true;
                }
                // The working copy is a deep clone of the first formula, and its name is stored as
                // the selected one.
                CurrentPlan.CurParameterCopy = CurrentPlan.Parameters[0].DeepClone();
                UpdatePlanConfig(true, "CurParameterCopy", CurrentPlan.CurParameterCopy.Name);
            }

            // The bound list is rebuilt from the plan's parameters in their stored order.
            _parameters.Clear();

            foreach (PlanParameter param in CurrentPlan.Parameters)
            {
                _parameters.Add(NewPlanFormulaItemModel(param));
            }

            // Selecting here does not fire the handler because events are still detached.
            Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == CurrentPlan.CurParameterCopy.Name);

            //填充数据
            NumericUpDown_DMSMCount.MaxValue = CurrentPlan.MaxDMSMCount;
            NumericUpDown_DMSMCount.MinValue = CurrentPlan.MinDMSMCount;

            if (CurrentPlan.CurParameterCopy != null)
            {
                NumericUpDown_DMSMCount.Value = CurrentPlan.CurParameterCopy.DMSMCount;
                NumericUpDown_PlanCycle.Value = CurrentPlan.CurParameterCopy.PlanCycle;
            }
            
            // Handlers are reattached only after every control holds the plan's values.
            AttachEvents();

            // A newly created default formula is tuned by the timed auto search, which then runs
            // the plan; otherwise the plan runs straight away.
            if (!needAutoSearch)
            {
                ExecuteCurrentPlan();
            }
            else
            {
                AutoSearchCurrentPlanFormula(true);
            }
        }

        /// <summary>
        /// 更新数据计划配置，包括：更改当前显示的Parameter，是否开启群发模式等
        /// </summary>
        private void UpdatePlanConfig(bool save = true, string xattbute = null, string value = null)
        {
            // Does nothing until LoadPlanConfig has created the config element.
            if (_dataPlanConfig != null)
            {
                if (!string.IsNullOrWhiteSpace(xattbute))
                {
                    XAttribute xa = _dataPlanConfig.Attribute(xattbute);
                    if (xa == null)
                    {
                        xa = new XAttribute(xattbute, value);
                        _dataPlanConfig.Add(xa);
                    }
                    else
                    {
                        xa.Value = value;
                    }
                }

                // The whole config element is written to the plan's file on each save.
                if (save)
                    FileSystem.SaveSafeFileForString(_dataPlanConfig.ToString(), _dataPlanConfigPath, null);
            }
        }

        private void LoadPlanConfig()
        {
            // An unreadable file is replaced by an empty "Config" element, as is a missing one.
            if (File.Exists(_dataPlanConfigPath))
            {
                try
                {
                    _dataPlanConfig = XElement.Load(_dataPlanConfigPath);
                    // The file is removed after reading; it is written again on the next
                    // UpdatePlanConfig save.
                    File.Delete(_dataPlanConfigPath);
                }
                catch
                {
                    _dataPlanConfig = new XElement("Config");
                }
            }
            else
            {
                _dataPlanConfig = new XElement("Config");
            }

            // Formulas, the selected formula and AllowQunFa are read from the file only while the
            // plan has no parameters in memory.
            if (CurrentPlan.Parameters.Count != 0)
                return;

            CurrentPlan.Parameters.Clear();

            PlanParameter param;
            // Each PlanParameter element becomes a parameter sized by the plan's MaxDMSMCount.
            foreach (XElement node in _dataPlanConfig.Elements("PlanParameter"))
            {
                param = new PlanParameter(CurrentPlan.MaxDMSMCount);
                param.LoadXml(node);

                CurrentPlan.Parameters.Add(param);
            }

            // The working copy comes from the stored CurParameterCopy name, or "默认" when that
            // attribute is missing; if no formula matches it stays unset.
            XAttribute xa = _dataPlanConfig.Attribute("CurParameterCopy");
            PlanParameter param2 = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == (xa == null ? "默认" : xa.Value));
            if (param2 != null)
            {
                CurrentPlan.CurParameterCopy = param2.DeepClone();
            }

            // A missing attribute means AllowQunFa is on; the setter does not save because events
            // are detached here.
            xa = _dataPlanConfig.Attribute("AllowQunFa");
            if (xa != null)
            {
                AllowQunFa = Convert.ToBoolean(xa.Value);
            }
            else
            {
                AllowQunFa = true;
            }
        }

        private void UpdatePlanParameter(PlanParameter newParameterCopy, bool save = true)
        {
            lock (this)
            {
                // The parameter is serialized once; the same node updates the in-memory formula
                // and the config.
                XElement node = newParameterCopy.ToXml();
                // An existing formula with the same name is overwritten in place; a new one is
                // stored as a deep clone, so the caller's object stays separate.
                PlanParameter param = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == newParameterCopy.Name);
                if (param != null)
                {
                    param.LoadXml(node);
                }
                else
                {
                    CurrentPlan.Parameters.Add(newParameterCopy.DeepClone());
                }

                // Config entries are matched by their Name attribute; the old entry is replaced or
                // the new node appended.
                XElement old = _dataPlanConfig.Elements("PlanParameter").FirstOrDefault(x => x.Attribute("Name").Value == newParameterCopy.Name);
                if (old != null) old.ReplaceWith(node);
                else _dataPlanConfig.Add(node);

                if (save)
                    UpdatePlanConfig();
            }
        }

        private void DeletePlanParameter(string parameterName, bool save = true)
        {
            lock (this)
            {
                // Removes the formula from the plan and its entry from the config, matched by
                // name; a missing name is skipped in either place.
                PlanParameter old = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == parameterName);
                if (old != null)
                {
                    CurrentPlan.Parameters.Remove(old);
                }

                XElement node = _dataPlanConfig.Elements("PlanParameter").FirstOrDefault(x => x.Attribute("Name").Value == parameterName);
                if (node != null)
                    node.Remove();

                if (save)
                    UpdatePlanConfig();
            }
        }

        #region 附加事件

        /// <summary>
        /// 附加事件
        /// </summary>
        private void AttachEvents()
        {
            // The flag makes repeated calls safe without subscribing a handler twice.
            if (_hasAttachEvents) return;

            Lottery_Formula.SelectionChanged += Lottery_Formula_SelectionChanged;
            NumericUpDown_DMSMCount.ValueChanged += NumericUpDown_DMSMCount_ValueChanged;
            NumericUpDown_PlanCycle.ValueChanged += NumericUpDown_PlanCycle_ValueChanged;
            this.CheckBox_AllowQunFa.Checked += CheckBox_AllowQunFa_Checked;
            this.CheckBox_AllowQunFa.Unchecked += CheckBox_AllowQunFa_Unchecked;
            
            _hasAttachEvents = true;
        }

        /// <summary>
        /// 释放事件
        /// </summary>
        private void DetachEvents()
        {
            // Does nothing when nothing is attached, so ApplyCurrentPlan can call it on first use.
            if (!_hasAttachEvents) return;

            Lottery_Formula.SelectionChanged -= Lottery_Formula_SelectionChanged;
            NumericUpDown_DMSMCount.ValueChanged -= NumericUpDown_DMSMCount_ValueChanged;
            NumericUpDown_PlanCycle.ValueChanged -= NumericUpDown_PlanCycle_ValueChanged;
            this.CheckBox_AllowQunFa.Checked -= CheckBox_AllowQunFa_Checked;
            this.CheckBox_AllowQunFa.Unchecked -= CheckBox_AllowQunFa_Unchecked;

            _hasAttachEvents = false;
        }

        #endregion

        #region 项控制命令

        private void DeleteCommand(object p)
        {
            // The last remaining formula cannot be deleted.
            if (_parameters.Count == 1)
            {
                RGBMessageBox.Show("当前计划只有一个公式，不能删除！", "信息提示", Window.GetWindow(this), RGBMesType.Confirm);
                return;
            }

            ListItemModel model = p as ListItemModel;

            // The formula is deleted by the string form of the item's header.
            DeletePlanParameter(model.Header.ToString());
            _parameters.Remove(model);
            // Selecting the first item fires the selection handler, which makes that formula
            // current and re-runs the plan.
            Lottery_Formula.SelectedIndex = 0;
        }

        #endregion

        #region 辅助方法

        private ListItemModel NewPlanFormulaItemModel(PlanParameter data)
        {
            ListItemModel model = new ListItemModel();
            model.Icon = "/ZalvaNex.CP.App.Style;Component/Images/Formula.png";
            model.IconVisibility = Visibility.Visible;

            model.Header = data;
            model.CanExecuteCommand = true;
            // Every list item carries its own delete command that receives the item.
            model.Command = new ActionCommand(DeleteCommand);

            return model;
        }

        private void ShowLatestLotteryNumber()
        {
            // Only refreshes the reference; no draw is displayed here.
            _dataSource = CoreClient.Current.DataManager.DataSource;
        }

        private bool CheckPlanName(string v)
        {
            return true;
        }

        private void CopyPlanData()
        {
            if (CurrentPlan == null) return;

            // Copies the formatted results, limited to the configured DataCount.
            System.Windows.Clipboard.SetText(GetFormatPlanData(CoreClient.Current.PlanQunFaFormatManager.DataCount));
        }

        #endregion

        #region 静态方法 - GetContinuationProperties

        public static ObjectResult GetContinuationProperties(List<DMSMResult> dmsmResult, int clycle)
        {
            // Expects a non-empty result list.
            DMSMResult last = dmsmResult[dmsmResult.Count - 1];

            // Period counts are measured as positions in the current draw list by term.
            List<int> countSource = CoreClient.Current.DataManager.DataSource.Select(x => x.Term).ToList();

            ObjectResult rt = new ObjectResult();
            rt.Result = 1;

            // Layout: [0] max consecutive hits, [1] current hits streak, [2] max consecutive
            // misses, [3] current misses streak, then one hit count per period for periods 1 to
            // cycle.
            int[] data = new int[4 + clycle];

            rt.Data = data;

            int correct = 0;
            int error = 0;

            int curDataNum;
            foreach (DMSMResult cur in dmsmResult.Where( x=> x.Result != -1 ))
            {
                // Number of draws from start to actual end, e.g. a hit on the second draw gives 2
                // and increments data[5].
                curDataNum = countSource.IndexOf(cur.ActualEndTerm.Value) - countSource.IndexOf(cur.StartTerm) + 1;

                // Only hits are tallied per period; the open prediction is filtered out above.
                if (cur.Result > 0) data[3 + curDataNum]++;

                // A hit closes any miss streak and a miss closes any hit streak, e.g. hit, hit,
                // miss gives max hits 2 and a current miss streak of 1.
                if (cur.Result > 0)
                {
                    correct++;
                    data[2] = Math.Max(data[2], error);
                    data[3] = error;
                    error = 0;
                }
                else
                {
                    error++;
                    data[0] = Math.Max(data[0], correct);
                    data[1] = correct;
                    correct = 0;
                }
            }

            // The streaks still running at the end are folded in, so [1] and [3] describe the
            // newest results.
            data[2] = Math.Max(data[2], error);
            data[3] = error;
            data[0] = Math.Max(data[0], correct);
            data[1] = correct;

            return rt;
        }

        #endregion

        #region 获取当前子期数

        public static int GetLastSubClycleIndex(int startTerm)
        {
            // Returns 1 when the list is empty or the start term is not in it, which includes a
            // prediction starting at the next, not yet drawn term.
            List<int> countSource = CoreClient.Current.DataManager.DataSource.Select(x => x.Term).ToList();
            if (countSource.Count != 0)
            {
                int idx = countSource.IndexOf(startTerm);
                // A start at index idx gives count - idx + 1, e.g. a start at draw 97 of 100 means
                // the next draw is period 4 of the cycle.
                if (idx == -1) return 1;
                else return countSource.Count - idx +1;
            }
            return 1;
        }

        #endregion

        #region 执行计划 -

        /// <summary>
        /// 执行指定的计划
        /// </summary>
        public static List<DMSMResult> ExecutePlan(IDataPlan plan, List<LotteryData> lotteryDataSource, int planDataCount, bool resetDataCounting = false)
        {
            // Runs a plan over the draw list (oldest first) and returns one DMSMResult per
            // prediction whose start lies in the last planDataCount draws. Returns null when the
            // plan or its current parameter is missing, or when the list has fewer than two draws. The last entry
            // is always the still-open prediction for the draw after the newest one.
            if (plan == null) return null;
            if (plan.CurParameterCopy == null) return null;

            int count = lotteryDataSource.Count;
            LotteryData startLottery = null;

            // With fewer draws than planDataCount, evaluation starts at index 1 so that the first
            // prediction has a previous draw to work from. Fewer than two draws give null.
            if (count < planDataCount)
            {
                // Short lists start at index 1 so the first prediction has a previous draw.
                if (count > 1) startLottery = lotteryDataSource[1]; 
                else return null;
            }
            else if (plan.CurParameterCopy.LatestStartTerm == 0 || resetDataCounting)
            {
                // With no stored start or a reset, the window begins planDataCount draws before
                // the end, e.g. index 80 of 100 for 20.
                startLottery = lotteryDataSource[count - planDataCount];
            }
            else
            {
                // Otherwise the run resumes at the stored start term so prediction cycles line up
                // with earlier runs; a term no longer in the list falls back to the window start.
                startLottery = lotteryDataSource.FirstOrDefault(x => x.Term == plan.CurParameterCopy.LatestStartTerm);
                if (startLottery == null) startLottery = lotteryDataSource[count - planDataCount];
            }

            int startIdx = lotteryDataSource.IndexOf(startLottery);
            if (startIdx == -1) return null;
            // Starting at index 0 would leave no previous draw, so the start moves forward by one
            // cycle.
            if (startIdx == 0) startIdx += plan.CurParameterCopy.PlanCycle;

            int planDataTerm = 0;
            List<DMSMResult> rt = new List<DMSMResult>();

            LotteryData curLottery = null;
            LotteryData prevLottery = null;

            DMSMResult currentPlan = null;
            ObjectResult check = new ObjectResult();
            int subClycle = -1;
            // Runs one step past the last draw to open the prediction for the next term.
            for (int i = startIdx; i <= count; i++)
            {
                if (i < count)
                {
                    curLottery = lotteryDataSource[i];
                }
                else
                {
                    // The extra step builds a placeholder draw with the next term whose vectors
                    // only link to the newest real draw.
                    LotteryData td = new LotteryData();
                    td.Term = Convert.ToInt32(CoreClient.Current.LotteryManager.GetNextDataTerm(curLottery.Term.ToString(), 1));
                    td.Data = new DataEngine.DataVector[curLottery.Data.Length];
                    for (int j = 0; j < td.Data.Length; j++)
                    {
                        td.Data[j] = new DataEngine.DataVector();
                        td.Data[j].PrevDataVector = curLottery.Data[j];
                    }

                    curLottery = td;
                }

                if (i > 0)
                {
                    prevLottery = lotteryDataSource[i - 1];
                }
                else
                {
                    prevLottery = null;
                }

                // subClycle counts draws since the current prediction started; it is reset to 0
                // whenever a new prediction starts.
                subClycle++;
                // A new prediction starts only after the previous one has a result, so predictions
                // never overlap.
                if ((currentPlan == null) || currentPlan.Result != -1)
                {
                    check.Result = 0;
                    subClycle = 0;

                    //查找是计划执行的新一期
                    currentPlan = new DMSMResult()
                    {
                        StartTerm = curLottery.Term,
                        EndTerm = Convert.ToInt32(CoreClient.Current.LotteryManager.GetNextDataTerm(curLottery.Term.ToString(), plan.CurParameterCopy.PlanCycle - 1)),
                        Data = plan.GetDMSM(prevLottery) //在实际的计划中prevLottery为空会抛出异常，说明参数设定不正确
                    };

                    // Predictions starting in the last planDataCount draws are returned;
                    // planDataTerm keeps the first kept start term.
                    if ((count - i) <= planDataCount)
                    {
                        if (planDataTerm == 0) planDataTerm = curLottery.Term;
                        rt.Add(currentPlan);
                    }
                }

                if (i < count)
                {
                    // Only real draws are checked; the placeholder leaves the open prediction at
                    // -1.
                    check = plan.CheckDMSMCorrection(curLottery, currentPlan.Data);

                    //验证成功
                    if (check.Result > 0)
                    {
                        currentPlan.Result = check.Result;
                        currentPlan.ActualEndTerm = curLottery.Term;
                        currentPlan.ActualEndTermIndex = subClycle;
                        currentPlan.ActualEndData = ((object)check.Data).ToString();
                    }
                    else if (subClycle == plan.CurParameterCopy.PlanCycle - 1)
                    {
                        // With no hit by the last period of the cycle, e.g. the third draw when
                        // PlanCycle is 3, the prediction is marked a miss.
                        currentPlan.Result = 0;
                        currentPlan.ActualEndTerm = curLottery.Term;
                        currentPlan.ActualEndTermIndex = subClycle;
                        currentPlan.ActualEndData = ((object)check.Data).ToString();
                    }
                }
            }

            // The first kept start term is saved so the next run can resume from it; 0 is saved
            // when nothing was kept.
            plan.CurParameterCopy.LatestStartTerm = planDataTerm;

            return rt;
        }

        #endregion

        #region ContextMenu事件处理方法
        private void ContextMenuItem1_Click(object sender, RoutedEventArgs e)
        {
            // Selects all rows and focuses the grid before the simulated copy keystroke.
            this.DataGrid_Main.SelectAll();
            this.DataGrid_Main.Focus();
            Action action = new Action(CopyData);
            // The copy runs off the UI thread so the grid can take focus during the wait.
            action.BeginInvoke(null, null);
        }

        private void ContextMenuItem2_Click(object sender, RoutedEventArgs e)
        {
            Action action = new Action(CopyData);
            action.BeginInvoke(null, null);
        }


        private void CopyData()
        {
            // The pause gives the selection and focus time to apply before Ctrl+C is sent.
            Thread.Sleep(100);
            // Sends Ctrl+C to the focused window, so the grid's own copy fills the clipboard.
            SendKeys.SendWait("^c");
        }
        #endregion

        #region DataGrid_Main_MouseRightButtonDown
        private void DataGrid_Main_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The context menu is opened by hand on a right click.
            DataGrid_Main.ContextMenu.IsOpen = true;
        }
        #endregion

        private void groupDataComponent_ExecGroupCompleted(object sender, EventArgs e)
        {
            // Refreshes the group count text whenever group building finishes.
            Run_GroupDataCount.Text = " - " + this.groupDataComponent.GroupNumbers.Count + " 组号码";
        }
    }
}
