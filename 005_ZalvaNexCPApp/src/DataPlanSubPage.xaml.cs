/*
 * Hosts one forecasting plan in a WPF page: it runs the plan over the latest lottery data, shows
 * every cycle in a grid with a summary of accuracy and streaks, and hands the newest forecast to a
 * grouping component or to listeners of SendGroupExpression. Setting CurrentPlan starts
 * everything: ApplyCurrentPlan loads the plan's XML settings file, rebuilds the formula list and
 * runs ExecuteCurrentPlan, which calls the static ExecutePlan and then UpdateCurrentPlanView.
 * Edits to formulas (parameters) go through UpdatePlanParameter, which updates both the in-memory
 * plan and the XML element and can save the file. Control events are detached while values are set
 * in code and attached again afterwards. _isISearch defers data refreshes while a formula search
 * runs.
 */
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using ZalvaNex.CP.App;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;


namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 数据预测子页面
    /// </summary>
    public partial class DataPlanSubPage : UserControl,IPage
    {
        private const string SETTING_NODE_NAME = "DataPlanSubPage";

        /// <summary>
        /// True while the control handlers are attached; besides guarding AttachEvents and
        /// DetachEvents, it also decides whether AllowQunFa writes its value to the settings file.
        /// </summary>
        private bool _hasAttachEvents = false;
        /// <summary>
        /// Set while a formula search (dialog or background) runs; it makes SelectionChanged on the
        /// formula list a no-op and makes data-source changes only set _needUpdateData.
        /// </summary>
        private bool _isISearch = false;

        /// <summary>
        /// Full path of the current plan's XML settings file; empty when no plan is set.
        /// </summary>
        private string _dataPlanConfigPath = "";
        /// <summary>
        /// Records that the data source changed during a search so that the search code can run the
        /// plan once it ends; ExecuteCurrentPlan clears it.
        /// </summary>
        private bool _needUpdateData;
        /// <summary>
        /// Set when the grid was rebuilt while the page was hidden, so that the visibility handler
        /// scrolls to the last row later.
        /// </summary>
        private bool _needScroll = false;

        /// <summary>
        /// Item models shown in the formula list; each Header is the PlanParameter object held in
        /// CurrentPlan.Parameters, not a copy.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ListItemModel> _parameters = new System.Collections.ObjectModel.ObservableCollection<ListItemModel>();

        /// <summary>
        /// Reference to the data manager's current list, refreshed by ShowLatestLotteryNumber;
        /// every plan run and format method reads it.
        /// </summary>
        private List<LotteryData> _dataSource;
        /// <summary>
        /// Root element of the loaded settings file: attributes hold page settings and child
        /// PlanParameter elements hold saved formulas.
        /// </summary>
        private XElement _dataPlanConfig;
        /// <summary>
        /// Result of the last successful plan run, oldest cycle first; its last entry is the
        /// still-open forecast.
        /// </summary>
        private List<DMSMResult> _DMSMResultList;
        /// <summary>
        /// Forecast data of the last cycle in _DMSMResultList, passed to grouping and to
        /// TransferGroup when no other forecast is given.
        /// </summary>
        private DMSMObject _nextDMSM = null;

        /// <summary>
        /// Kept after its dialog closes; once set, data-source changes are routed through its
        /// ComputeCompleted event before the plan reruns.
        /// </summary>
        private PlanParamViewWindow _planParamViewWindow = null;
        /// <summary>
        /// Number positions used for automatic group positioning; built once from the first group
        /// expression and, in this class, never cleared.
        /// </summary>
        private LotteryPlayType _currentPlayType = null;

        /// <summary>
        /// Raised by TransferGroup with the plan, a forecast and a flag telling whether earlier
        /// conditions are cleared.
        /// </summary>
        public event EventHandler<RGBEventArgs> SendGroupExpression;
        private bool _allowQunFa = true;

        /// <summary>
        /// Builds the page and sets button visibility and panel width from the client's service
        /// state and the app's extended properties.
        /// </summary>
        public DataPlanSubPage()
        {
            InitializeComponent();
            // Scrolling is deferred to this handler when the grid is rebuilt while the page is
            // hidden.
            this.IsVisibleChanged += DataPlanSubPage_IsVisibleChanged;

            // The append-group button is hidden when HideSouShui is set or when ServiceState is 0
            // or 1.
            _hideSuoShui = CoreApp.CurApp.ExtendProperties.HideSouShui || (CoreApp.CurApp.CurClient.ServiceState <= 1 && CoreApp.CurApp.CurClient.ServiceState >= 0);
            this.SplitButton_AppendGroup.Visibility = _hideSuoShui ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1)
            {
                // Each number position gets 25 pixels with a 180 floor: 10 positions give 250, 5
                // positions give 180.
                this.RightContainer.Width = Math.Max(180, CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count * 25);
            }
            else
            {
                this.RightContainer.Width = 180;
            }

            // With large group data the grouping panel and its buttons are hidden, and
            // UpdateCurrentPlanView later skips grouping entirely.
            if (CoreApp.CurApp.ExtendProperties.HasLargeGroupData)
            {
                this.RightContainer.Visibility = System.Windows.Visibility.Collapsed;
                this.SplitButton_CopyResult.Visibility = System.Windows.Visibility.Collapsed;
                this.SplitButton_Export.Visibility = System.Windows.Visibility.Collapsed;
                this.SplitButton_ZhiZhuanZu.Visibility = System.Windows.Visibility.Collapsed;
                this.SplitButton_ZuZhuanZhi.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The same test (ServiceState above 2 or negative) also switches the format methods to
            // mapped names and removal rules, and shows per-term hit counts in the summary.
            bool isSuoShui = CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0;
            this.Button_DataFilter.Visibility = isSuoShui ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.SplitButton_ViewAllFormula.Visibility = isSuoShui ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // The list binds to the observable collection, so adding or removing items updates it
            // without resetting ItemsSource.
            this.Lottery_Formula.ItemsSource = _parameters;
            this.CheckBox_AllowQunFa.IsChecked = AllowQunFa;

            // Loads _dataSource before any plan is set; ExecutePlan and the format methods read it
            // without a null check.
            ShowLatestLotteryNumber();

            if (CoreApp.CurApp.ExtendProperties.AllowWebSendPlan)
            {
                // The bottom margin is added only when web sending is allowed and ServiceState is
                // negative or above 3.
                if (CoreApp.CurApp.CurClient.ServiceState < 0 || CoreApp.CurApp.CurClient.ServiceState > 3)
                {
                    this.RichTextBox_PlanResult.Margin = new Thickness(0, 0, 0, 20);
                }
            }

            if (CoreApp.CurApp.ExtendProperties.HideContactInfo)
            {
                this.SplitButton_FenXi.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Whether the plan takes part in group sending (QunFa); the setter persists the value only
        /// after events are attached, so loading it from the settings file does not write it back.
        /// </summary>
        public bool AllowQunFa
        {
            get 
            {
                return _allowQunFa;
            }
            private set
            {
                _allowQunFa = value;
                if (_hasAttachEvents)
                {
                    UpdatePlanConfig(true, "AllowQunFa", value.ToString());
                }
            }
        }

        private int _planDataCount = 20;
        private readonly bool _hideSuoShui = false;

        /// <summary>
        /// Number of most recent terms whose cycles are shown; changing it reruns the plan with
        /// resetDataCounting so the start moves to the last PlanDataCount terms.
        /// </summary>
        public int PlanDataCount
        {
            get 
            {
                return _planDataCount;
            }
            set
            {
                if (_planDataCount == value) return;
                _planDataCount = value;
                this.ExecuteCurrentPlan(null, true);                
            }
        }

        private bool _autoPostionGroup = true;
        /// <summary>
        /// Chooses between position-aware grouping (BeginGroup2) and grouping with the first play
        /// type (BeginGroup); a change rebuilds the view and grouping.
        /// </summary>
        public bool AutoPostionGroup
        {
            get { return _autoPostionGroup; }
            set
            {
                if (_autoPostionGroup == value) return;
                _autoPostionGroup = value;
                this.UpdateCurrentPlanView();
            }
        }
        
        /// <summary>
        /// Term number that follows the last drawn term, set on each successful plan run.
        /// </summary>
        public int PlanDataTerm { get; private set; }
        /// <summary>
        /// False while grouping for the current forecast is still running; set true when grouping
        /// ends, is skipped or no plan is shown.
        /// </summary>
        public bool HasGroupCompleted{ get; private set;}

        private IDataPlan _currentPlan = null;
        /// <summary>
        /// Setting a different plan runs ApplyCurrentPlan, which loads its settings and executes
        /// it; setting the same instance does nothing.
        /// </summary>
        public IDataPlan CurrentPlan
        {
            get { return _currentPlan; }
            set
            {
                if (_currentPlan == value) return;
                
                _currentPlan = value;
                this.ApplyCurrentPlan();
            }
        }
        /// <summary>
        /// 获取方案正确率
        /// </summary>
        public float PlanCorrection{get;private set;}

        /// <summary>
        /// Builds a one-line text from the plan name, the D or kill marker, the code count, the
        /// cycle and the forecast text shown on the page, so it reflects the last
        /// UpdateCurrentPlanView and is empty after the view was cleared.
        /// </summary>
        public string GetDMSMForecastString()
        {
            StringBuilder b = new StringBuilder();
            b.Append("【");
            b.Append(CurrentPlan.Name);
            b.Append("】");
            b.Append(CurrentPlan.DSType == DMSMType.D ? "定" : "杀");
            b.Append(CurrentPlan.CurParameterCopy.DMSMCount);
            b.Append("码 ");
            b.Append(CurrentPlan.CurParameterCopy.PlanCycle);
            b.Append("期计划：");
            b.Append(this.run_CurrentForecast.Text);
            return b.ToString();
        }

        /// <summary>
        /// Raises SendGroupExpression for the current plan; without a given forecast it sends
        /// _nextDMSM, and it does nothing when no plan is set or nobody listens.
        /// </summary>
        public void TransferGroup(bool clearPrevConditions,DMSMObject nextDMSM=null)
        {
            if (CurrentPlan == null) return;
            if (this.SendGroupExpression != null)
            {
                SendGroupExpression(this, new RGBEventArgs(CurrentPlan, nextDMSM==null ? _nextDMSM : nextDMSM, clearPrevConditions));
            }
        }
        /// <summary>
        /// Export and GetGroupData act only while the grouping panel is visible; GetGroupData
        /// returns null otherwise.
        /// </summary>
        public void ExportGroupData(string path)
        {
            if (this.RightContainer.Visibility == System.Windows.Visibility.Visible)
            {
                groupDataComponent.ExportGroupData(path);
            }
        }
        public string GetGroupData()
        {
            if (this.RightContainer.Visibility == System.Windows.Visibility.Visible)
                return groupDataComponent.GetGroupData();
            return null;
        }

        /// <summary>
        /// 获取当前方案的数据
        /// </summary>
        /// <returns></returns>
        public string GetFormatPlanData(int Count = -1)
        {
            // Returns empty text when no plan is set or there is no data; Count of -1 or at least
            // the number of cycles means all cycles are used.
            if (CurrentPlan == null || _dataSource.Count == 0) return "";
            StringBuilder sb = new StringBuilder();
            List<DMSMResult> tempList = null;

            // Removal rules and name mapping apply only when ServiceState is above 2 or negative.
            bool isSuoShui = CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0;

            // Both branches apply the same removal rules; the second first keeps only the last
            // Count cycles, for example the last 5 of 20.
            if (Count == -1 || Count >= _DMSMResultList.Count)
            {
                // Keeps only cycles after the last miss (Result 0): for results 1,0,1,-1 the last
                // miss is at index 1, so Skip(2) leaves 1,-1; with no miss the list is kept whole.
                if (isSuoShui && CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveAllError)
                {
                    //去除所有错误
                    int index = this._DMSMResultList.FindLastIndex(x => x.Result == 0);
                    if (index == -1)
                    {
                        tempList = this._DMSMResultList;
                    }
                    else
                    {
                        tempList = this._DMSMResultList.Skip(index + 1).ToList();
                    }
                }
                else if (isSuoShui && CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveError)
                {
                    //去除连续2个及以上错误
                    int index = this._DMSMResultList.Count - 1;
                    int consecutiveFalse = 0;
                    while (index >= 0 && consecutiveFalse < 2)
                    {
                        if (this._DMSMResultList[index].Result == 0)
                        {
                            consecutiveFalse++;
                        }
                        else
                        {
                            consecutiveFalse = 0;
                        }
                        index--;
                    }
                    // No adjacent pair of misses was found, so every cycle is kept.
                    if (consecutiveFalse < 2)
                    {
                        tempList = _DMSMResultList;
                    }
                    else
                    {
                        // When the loop stops, index points one before the first miss of the pair,
                        // so index + 3 lands on the first hit after it.
                        tempList = this._DMSMResultList.Skip(index + 3).ToList();
                    }
                }
                else
                {
                    tempList = _DMSMResultList;
                }
            }
            else
            {
                // Takes the last Count cycles: with 20 cycles and Count 5 it skips 15.
                List<DMSMResult> tempList2 = _DMSMResultList.Skip(this._DMSMResultList.Count - Count).ToList();
                if (isSuoShui && CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveAllError)
                {
                    //去除所有错误
                    int index = tempList2.FindLastIndex(x => x.Result == 0);
                    if (index == -1)
                    {
                        tempList = tempList2;
                    }
                    else
                    {
                        tempList = tempList2.Skip(index + 1).ToList();
                    }
                }
                else if (isSuoShui && CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveError)
                {
                    //去除连续2个及以上错误
                    int index = tempList2.Count - 1;
                    int consecutiveFalse = 0;
                    while (index >= 0 && consecutiveFalse < 2)
                    {
                        if (tempList2[index].Result == 0)
                        {
                            consecutiveFalse++;
                        }
                        else
                        {
                            consecutiveFalse = 0;
                        }
                        index--;
                    }
                    if (consecutiveFalse < 2)
                    {
                        tempList = tempList2;
                    }
                    else
                    {
                        tempList = tempList2.Skip(index + 3).ToList();
                    }
                }
                else
                {
                    tempList = tempList2;
                }
            }
            
            // Map from plan name to the name used in group-send text; it is only consulted under
            // the ServiceState condition.
            var dict = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.GetPlanMapNames();

            // Each line is: the cycle's term range without spaces, a space, the configured nick,
            // the plan label and then the forecast, end and result text.
            foreach (DMSMResult result in tempList)
            {
                sb.Append(result.GetPlanRegionString().Replace(" ", ""));
                sb.Append(" ");
                sb.Append(CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PlanNick);
                if(isSuoShui)
                {
                    // A mapped name wins; otherwise a trailing "定码" or "杀码" (two characters) is
                    // cut from the plan name.
                    if(dict.ContainsKey(CurrentPlan.Name))
                        sb.Append(dict[CurrentPlan.Name]);
                    else
                    {
                        if (CurrentPlan.Name.EndsWith("定码"))
                            sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                        else if(CurrentPlan.Name.EndsWith("杀码"))
                            sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                        else
                            sb.Append(CurrentPlan.Name);
                    }
                }
                else
                {
                    if (CurrentPlan.Name.EndsWith("定码"))
                        sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                    else if (CurrentPlan.Name.EndsWith("杀码"))
                        sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                    else
                        sb.Append(CurrentPlan.Name);
                }
                
                // Short forecasts (30 characters or fewer) go inline in brackets, with a kill
                // marker for non-D plans; longer ones are written after a line break only for the
                // open cycle (-1) and left out for settled cycles.
                string dataInfo = result.GetQunFaForecastString();
                if (result.Result == -1)
                {
                    if (dataInfo.Length <= 30)
                    {
                        sb.Append(CurrentPlan.DSType == DMSMType.D ? "【" : " 杀【");
                        sb.Append(dataInfo);
                        sb.Append("】");
                        sb.Append(result.GetPlanEndString_S());
                        sb.Append(result.GetPlanResultString(false));
                    }
                    else
                    {
                        sb.Append(" ");
                        sb.Append(result.GetPlanEndString_S());
                        sb.Append(result.GetPlanResultString(false));
                        sb.Append(CurrentPlan.DSType == DMSMType.D ? "\r\n" : " \r\n杀\r\n");
                        sb.Append(dataInfo);
                        sb.Append("");
                    }
                }
                else
                {
                    if (dataInfo.Length <= 30)
                    {
                        sb.Append(CurrentPlan.DSType == DMSMType.D ? "【" : " 杀【");
                        sb.Append(dataInfo);
                        sb.Append("】");
                        sb.Append(result.GetPlanEndString_S());
                        sb.Append(result.GetPlanResultString(false));
                    }
                    else
                    {
                        sb.Append(" ");
                        sb.Append(result.GetPlanEndString_S());
                        sb.Append(result.GetPlanResultString(false));
                    }
                }
                // Every cycle ends with CRLF, so the text ends with a line break.
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// 获取当前方案的数据格式2
        /// </summary>
        /// <returns></returns>
        public string GetFormatPlanData2()
        {
            // Runs each parameter marked AutoExecute on the current data and writes one line per
            // parameter with its latest cycle; unlike GetFormatPlanData it does not use the shown
            // result list.
            if (CurrentPlan == null || _dataSource.Count == 0) return "";
            StringBuilder sb = new StringBuilder();

            List<LotteryData> dataSource = this._dataSource;

            var dict = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.GetPlanMapNames();

            foreach (var param in CurrentPlan.Parameters.Where(x =>x.AutoExecute).ToList())
            {
                // Each run updates that parameter's LatestStartTerm, as ExecutePlan does for every
                // parameter it runs.
                List<DMSMResult> result = DataPlanSubPage.ExecutePlan(CurrentPlan,param, dataSource, this.PlanDataCount,false);
                // The last cycle of each run is the open forecast for the next term.
                DMSMResult dmsmInfo = result[result.Count-1];

                // The label is the last underscore-separated part of the parameter name: "公式_3"
                // gives "3".
                string[] finalParams = param.Name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

                sb.Append(finalParams[finalParams.Length-1]);
                sb.Append("方案 ");
                sb.Append(CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PlanNick);
                // Same name rules as GetFormatPlanData: mapped name under the ServiceState
                // condition, otherwise the plan name without a trailing "定码" or "杀码".
                if (CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0)
                {
                    if (dict.ContainsKey(CurrentPlan.Name))
                        sb.Append(dict[CurrentPlan.Name]);
                    else
                    {
                        if (CurrentPlan.Name.EndsWith("定码"))
                            sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                        else if(CurrentPlan.Name.EndsWith("杀码"))
                            sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                        else
                            sb.Append(CurrentPlan.Name);
                    }
                }
                else
                {
                    if (CurrentPlan.Name.EndsWith("定码"))
                        sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                    else if (CurrentPlan.Name.EndsWith("杀码"))
                        sb.Append(CurrentPlan.Name.Substring(0, CurrentPlan.Name.Length - 2));
                    else
                        sb.Append(CurrentPlan.Name);
                }
                // Same 30-character rule as GetFormatPlanData: long forecasts are written on their
                // own line only when the cycle is still open.
                string dataInfo = dmsmInfo.GetQunFaForecastString();
                if (dmsmInfo.Result == -1)
                {
                    if (dataInfo.Length <= 30)
                    {
                        sb.Append(CurrentPlan.DSType == DMSMType.D ? "【" : " 杀【");
                        sb.Append(dataInfo);
                        sb.Append("】");
                        sb.Append(dmsmInfo.GetPlanEndString_S());
                        sb.Append(dmsmInfo.GetPlanResultString(false));
                    }
                    else
                    {
                        sb.Append(" ");
                        sb.Append(dmsmInfo.GetPlanEndString_S());
                        sb.Append(dmsmInfo.GetPlanResultString(false));
                        sb.Append(CurrentPlan.DSType == DMSMType.D ? "\r\n" : " \r\n杀\r\n");
                        sb.Append(dataInfo);
                        sb.Append("");
                    }
                }
                else
                {
                    if (dataInfo.Length <= 30)
                    {
                        sb.Append(CurrentPlan.DSType == DMSMType.D ? "【" : " 杀【");
                        sb.Append(dataInfo);
                        sb.Append("】");
                        sb.Append(dmsmInfo.GetPlanEndString_S());
                        sb.Append(dmsmInfo.GetPlanResultString(false));
                    }
                    else
                    {
                        sb.Append(" ");
                        sb.Append(dmsmInfo.GetPlanEndString_S());
                        sb.Append(dmsmInfo.GetPlanResultString(false));
                    }
                }
                sb.Append("\r\n");
            }

            // Trim removes the final CRLF, so unlike GetFormatPlanData the text has no trailing
            // line break.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// 获取分隔符字符串
        /// </summary>
        /// <param name="splitChar"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private string GetSplitString(string splitChar, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.Append(splitChar);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 执行当前方案
        /// </summary>
        /// <param name="resetDataCounting">是否需要重置回初始数据</param>
        private void ExecuteCurrentPlan(List<LotteryData> dataSource=null,bool resetDataCounting=false)
        {
            // Cleared first, so a data change noted during a search does not cause a second run.
            this._needUpdateData = false;
            if (CurrentPlan == null) return;
            if (dataSource == null) dataSource = this._dataSource;
            List<DMSMResult> DMSMResultList = DataPlanSubPage.ExecutePlan(CurrentPlan,CurrentPlan.CurParameterCopy, dataSource, this.PlanDataCount,resetDataCounting);
            if (DMSMResultList != null)
            {
                if(DMSMResultList.Count==0)
                {
                    // ExecutePlan adds at least one cycle when it returns a list, so an empty list
                    // is reported as an error here.
                    throw new Exception("ExecuteCurrentPlan方法错误");
                }
                this._DMSMResultList = DMSMResultList;
                // The last cycle holds the forecast for the coming term, which grouping and
                // TransferGroup use.
                this._nextDMSM = this._DMSMResultList[this._DMSMResultList.Count-1].Data;
                // The next term after the last drawn one, as the lottery info computes it.
                PlanDataTerm = Convert.ToInt32(CoreApp.Current.CurrentLotteryInfo.GetNextDataTerm(dataSource[dataSource.Count-1].Term.ToString(), 1));
                this.HasGroupCompleted = false;
                // Hits divided by settled cycles, open ones left out: results 1,0,2,-1 give 2 of
                // 3, about 0.667.
                PlanCorrection = (float)this._DMSMResultList.Count(x => x.Result > 0) / (float)this._DMSMResultList.Count(x => x.Result != -1);

                // With a negative ServiceState and accuracy under FirstPlanCorrection, a service
                // window is shown and the view is cleared; the parameter is not saved.
                if (CoreApp.CurApp.CurClient.ServiceState < 0 && this.PlanCorrection < CoreApp.CurApp.ExtendProperties.FirstPlanCorrection)
                {
                    Window win = new ServiceBuyWindow();
                    win.Owner = Window.GetWindow(this);
                    win.ShowDialog();
                    this.UpdateCurrentPlanView(false);
                    return;
                }

                // Saving here also stores the LatestStartTerm that ExecutePlan just wrote, so the
                // next run keeps the same cycle alignment.
                this.UpdatePlanParameter(CurrentPlan.CurParameterCopy);//记录
                this.UpdateCurrentPlanView();
            }
        }

        /// <summary>
        /// 获取方案正确率
        /// </summary>
        private float GetPlanCorrection(IDataPlan plan, List<LotteryData> dataSource = null)
        {
            if (dataSource == null) dataSource = this._dataSource;
            List<DMSMResult> DMSMResultList = DataPlanSubPage.ExecutePlan(plan, plan.CurParameterCopy, dataSource, this.PlanDataCount, false);
            if (DMSMResultList == null || DMSMResultList.Count == 0) return 0;
            //防止组连对数量过大
            if (plan is BasicNormPlan && plan.MaxDMSMCount <= 3)
            {
                int groupCount = 0;
                int maxCount = 0;
                int tempCount = 0;
                string lastValueStr = "";
                string valueStr;
                // tempCount counts repeats after the first cycle of a run: values A,A,A,B give
                // tempCount 2 when B starts a second run.
                foreach (var x in DMSMResultList)
                {
                    valueStr = (x.Data.ActualValue as List<int>).ToSplitString(",");
                    if (lastValueStr != valueStr)
                    {
                        if (tempCount > maxCount) maxCount = tempCount;
                        tempCount = 0;
                        groupCount++;
                        lastValueStr = valueStr;
                    }
                    else
                    {
                        tempCount++;
                    }
                }
                // The final run has no following change, so its repeat count is checked after the
                // loop.
                if (tempCount > maxCount) maxCount = tempCount;
                if (groupCount < 8 || maxCount > 5)
                    return 0;
            }
            // Same ratio as PlanCorrection: hits over cycles that are not open (-1).
            return (float)DMSMResultList.Count(x => x.Result > 0) / (float)DMSMResultList.Count(x => x.Result != -1);
        }

        /// <summary>
        /// Rebuilds the grid, the plan title, the forecast line, the statistics line and the
        /// grouping for _DMSMResultList; with showCurrentView false it only clears the text and
        /// marks grouping as done.
        /// </summary>
        private void UpdateCurrentPlanView(bool showCurrentView=true)
        {
            if (CurrentPlan == null)
            {
                // No plan means nothing to group, so waiting code must not wait for a grouping
                // event.
                this.HasGroupCompleted = true;
                return;
            }
            run_PlanState.Text = "";
            run_CurrentForecast.Text = "";
            run_CurrentPlanInfo.Text = "";
            if (!showCurrentView)
            {
                this.HasGroupCompleted = true;
                return;
            }
            // Assume a pending scroll; it is cleared below if the page is visible and scrolls
            // right away.
            this._needScroll = true;

            var planDataList = new System.Collections.ObjectModel.ObservableCollection<PlanResultView>();

            foreach (var result in _DMSMResultList)
            {
                PlanResultView view = new PlanResultView
                {
                    TermDuration = result.GetPlanRegionString(),
                    EndTerm = result.GetPlanEndString(),
                    Result = result.GetPlanResultString(true),
                    Data = result.GetDMSMForecastString()
                };
                // An open cycle has no result text, so "..." is shown in its place.
                if (string.IsNullOrWhiteSpace(view.Result)) view.Result = "...";
                planDataList.Add(view);
            }

            // The default view of an ObservableCollection is a ListCollectionView, which the
            // visibility handler casts back to find the last row.
            this.DataGrid_Main.ItemsSource = System.Windows.Data.CollectionViewSource.GetDefaultView(planDataList);

            //----------------------------------
            StringBuilder info = new StringBuilder();
            info.Append("【");
            info.Append(CoreApp.Current.CurrentLotteryInfo.Name);
            info.Append("】 预测 【");
            info.Append(this.CurrentPlan.Name);
            info.Append("】 ");
            info.Append(CurrentPlan.DSType == DMSMType.D ? "定" : "杀");
            info.Append(CurrentPlan.CurParameterCopy.DMSMCount);
            info.Append("码 ");
            info.Append(CurrentPlan.CurParameterCopy.PlanCycle);
            info.Append("期计划");

            run_CurrentPlanInfo.Text = info.ToString();

            DMSMResult result2 = this._DMSMResultList[this._DMSMResultList.Count-1];
            // The forecast line adds the sub-term number of the last cycle from
            // GetLastSubClycleIndex.
            run_CurrentForecast.Text = result2.GetDMSMForecastString() + "    第 "+DataPlanSubPage.GetLastSubClycleIndex(result2.StartTerm).ToString()+" 期";
            //------
            StringBuilder info2 = new StringBuilder();
            info2.Append(this.PlanCorrection.ToString("P2"));
            info2.Append(" 正确率；当前已完成 ");
            // The last entry is the open forecast, so it is not counted as completed.
            info2.Append(_DMSMResultList.Count - 1);
            info2.Append(" 个周期；错误 ");
            info2.Append(this._DMSMResultList.Count(x => x.Result == 0));
            // Returns [max hit streak, current hit streak, max miss streak, current miss streak,
            // then hits per sub-term], sized 4 plus the cycle length.
            int[] contProperties = DataPlanSubPage.GetContinuationProperties(_DMSMResultList, this.CurrentPlan.CurParameterCopy.PlanCycle).Data as int[];
            info2.Append(" 个；最大连对 ");
            info2.Append(contProperties[0]);
            info2.Append(" 个，当前连对 ");
            info2.Append(contProperties[1]);
            info2.Append(" 个，最大连错 ");
            info2.Append(contProperties[2]);
            info2.Append(" 个，当前连错 ");
            info2.Append(contProperties[3]);

            if (CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                // Per-sub-term counts are listed only under the ServiceState condition; entry i is
                // printed as term i-3, so index 4 is term 1.
                if (contProperties.Length > 4)
                {
                    info2.Append(" 个；");
                    //第1期中0次，第3期中2次，第6期中9次，第10期中1次。
                    for (int i = 4; i < contProperties.Length; i++)
                    {
                        info2.Append("第 ");
                        info2.Append(i-3);
                        info2.Append(" 期中 ");
                        info2.Append(contProperties[i]);
                        info2.Append(" 次，");
                    }
                    //结束字符
                    info2.Remove(info2.Length - 1, 1);
                    info2.Append("。");
                }
                else
                {
                    info2.Append(" 个。");
                }
            }
            else
            {
                info2.Append(" 个。");
            }

            run_PlanState.Text = info2.ToString();
            //----------------------

            if (this.IsVisible)
            {
                this._needScroll = false;

                // Scrolling is queued so it runs after the DataGrid has generated rows for the new
                // items.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (planDataList != null && planDataList.Count > 0)
                        this.DataGrid_Main.ScrollIntoView(planDataList[planDataList.Count - 1]);
                }));
            }

            if (CoreApp.CurApp.ExtendProperties.HasLargeGroupData)
            {
                this.HasGroupCompleted = true;
                return;
            }

            // Grouping runs only when the panel is visible; otherwise it is marked as done so
            // nothing waits for ExecGroupCompleted.
            if (this.RightContainer.Visibility == System.Windows.Visibility.Visible)
            {
                // The group expression is built from the forecast of the coming term.
                var groupXpr = CurrentPlan.GetGroupExpression(this._nextDMSM);

                //看是否需要设定位置
                if (this.AutoPostionGroup)
                {
                    // Norm names in the expression are replaced by their actual expressions, then
                    // every number position whose name appears is collected; the result is cached
                    // for later runs.
                    if (_currentPlayType == null)
                    {
                        var xprString = groupXpr;
                        foreach (var x in CoreApp.CurApp.CurClient.NormManager.GetDataNormList())
                        {
                            if (xprString.Contains(x.Name))
                            {
                                xprString = xprString.Replace(x.Name, CoreApp.CurApp.CurClient.NormManager.GetActualExpression(x));
                            }
                        }

                        List<int> nIndexList = new List<int>();
                        for (int i = 0; i < CoreApp.CurApp.CurrentLotteryInfo.NumberInfos.Count; i++)
                        {
                            if (!xprString.Contains(CoreApp.CurApp.CurrentLotteryInfo.NumberInfos[i].Name)) continue;
                            nIndexList.Add(i);
                        }
                        this._currentPlayType = new LotteryPlayType("", nIndexList);
                    }
                    // Grouping finishes asynchronously; groupDataComponent_ExecGroupCompleted then
                    // sets HasGroupCompleted and the count text.
                    groupDataComponent.CurrentPlayType = _currentPlayType;

                    //实际表达式
                    this.groupDataComponent.BeginGroup2(groupXpr, null);
                }
                else
                {
                    // Without automatic positioning, the first play type of the norm manager is
                    // used.
                    groupDataComponent.CurrentPlayType = CoreApp.CurApp.CurClient.NormManager.PlayTypes[0];

                    this.groupDataComponent.BeginGroup(groupXpr, null);
                }
                this.groupDataComponent.NumberNamesVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.HasGroupCompleted = true;
            }
        }

        /// <summary>
        /// Opens the search dialog; _isISearch keeps list selection events and data refreshes from
        /// running the plan while the dialog is open, and the plan runs once afterwards.
        /// </summary>
        private void ISearchCurrentPlanFormula()
        {
            _isISearch = true;
            var iSearchWindow = new PlanISearchWindow(this.CurrentPlan, this.PlanDataCount);
            // These handlers save formulas chosen inside the dialog while it is still open.
            iSearchWindow.OnAddPlanParameter += new EventHandler<RGBEventArgs>(iSearchWindow_OnAddPlanParameter);
            iSearchWindow.OnAddPlanParameters += new EventHandler<RGBEventArgs>(iSearchWindow_OnAddPlanParameters);
            iSearchWindow.Owner = Window.GetWindow(this);
            iSearchWindow.ShowDialog();

            // When the dialog picked a formula, it is recorded as current, selected in the list
            // and cloned into the working copy before the plan runs.
            if (iSearchWindow.NewPlanParameter != null)
            {
                if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
                {
                    _isISearch = false;                
                    return;
                }
                var newParam = iSearchWindow.NewPlanParameter;
                UpdatePlanConfig(true, "CurParameterCopy", newParam.Name);

                // This selection does not run the plan, because SelectionChanged returns while
                // _isISearch is set.
                Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == newParam.Name);

                // The stored parameter is cloned so later edits to the working copy do not change
                // the saved formula until UpdatePlanParameter.
                this.CurrentPlan.CurParameterCopy = this.CurrentPlan.Parameters.FirstOrDefault(x => x.Name == newParam.Name).DeepClone();

                ExecuteCurrentPlan(null,false);
            }
            else if (_needUpdateData)
            {
                ExecuteCurrentPlan(null,false);
            }

            _isISearch = false;
        }

        /// <summary>
        /// Saves one formula from the search dialog under a user-given name; writing null into the
        /// first element of e.Param tells the dialog that saving was cancelled.
        /// </summary>
        void iSearchWindow_OnAddPlanParameter(object sender, RGBEventArgs e)
        {
            var newParam = ((object[])e.Param)[0] as PlanParameter;
            if (newParam == null) return;
            if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
            {
                return;
            }
            //换一个方案名
            var fName = AskTextWindow.Show("输入公式名称", "", "公式" + (this.CurrentPlan.Parameters.Count + 1).ToString(), null, Window.GetWindow(this));
            if (string.IsNullOrWhiteSpace(fName))
            {
                ((object[])e.Param)[0] = null;
                return;
            }
            else
            {
                fName = fName.Trim();
                newParam.Name = fName;
                // An existing name is overwritten only after confirmation; the list item already
                // exists, so only the stored parameter is updated.
                if (this.CurrentPlan.Parameters.Count(x => x.Name == fName) != 0)
                {
                    if (RGBMessageBox.Show("已经存在使用此名称的公式，确定要覆盖保存吗？", "公式名称提示", Window.GetWindow(this), RGBMesType.Ask, RGBMesButtons.YesNo) != RGBMesResult.Yes)
                    {
                        ((object[])e.Param)[0] = null;
                        return;
                    }
                    UpdatePlanParameter(newParam);
                    return;
                }
                // A new name adds a list item whose Header is the stored parameter, not newParam,
                // which UpdatePlanParameter clones.
                UpdatePlanParameter(newParam);
                _parameters.Add(NewPlanFormulaItemModel(this.CurrentPlan.Parameters.FirstOrDefault(x => x.Name == fName)));
            }
        }

        /// <summary>
        /// Saves several formulas from the search dialog under one base name; with more than one,
        /// each gets "_1", "_2" and so on, with a single one keeping the plain base name.
        /// </summary>
        void iSearchWindow_OnAddPlanParameters(object sender, RGBEventArgs e)
        {
            if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
            {
                return;
            }
            //换一个方案名
            string fName = AskTextWindow.Show("输入公式主体名称", "每一个公式的实际名称会在主体名称后面追加数字序列", "公式" + (this.CurrentPlan.Parameters.Count + 1).ToString(), null, Window.GetWindow(this));
            if (string.IsNullOrWhiteSpace(fName))
            {
                ((object[])e.Param)[0] = null;
                return;
            }

            fName = fName.Trim();

            // First pass: checks the names before anything is saved. A confirmed overwrite ends
            // the check, so later names are not asked about; refusing cancels the whole set.
            int index = 1;
            foreach (PlanParameter newParam in (object[])e.Param)
            {
                var ftName = fName;
                if (((object[])e.Param).Length > 1)
                {
                    ftName = fName + "_" + index.ToString();
                }
                if (this.CurrentPlan.Parameters.Count(x => x.Name == ftName) != 0)
                {
                    if (RGBMessageBox.Show("已经存在使用此名称的公式，确定要覆盖保存吗？", "公式名称提示", Window.GetWindow(this), RGBMesType.Ask, RGBMesButtons.YesNo) == RGBMesResult.Yes)
                    {
                        break;
                    }
                    else
                    {
                        ((object[])e.Param)[0] = null;
                        return;
                    }
                }
                index++;
            }

            // Second pass: renames and saves each formula; only the last one (index equal to the
            // array length) writes the file.
            index = 1;
            foreach (PlanParameter newParam in (object[])e.Param)
            {
                var fName2 = fName;
                if (((object[])e.Param).Length > 1)
                {
                    fName2 = fName + "_" + index.ToString();
                }

                newParam.Name = fName2;

                if (this.CurrentPlan.Parameters.Count(x => x.Name == newParam.Name) != 0)
                {
                    UpdatePlanParameter(newParam,index == ((object[])e.Param).Length);
                }
                else
                {
                    UpdatePlanParameter(newParam,index == ((object[])e.Param).Length);
                    _parameters.Add(NewPlanFormulaItemModel(this.CurrentPlan.Parameters.FirstOrDefault(x => x.Name == newParam.Name)));
                }
           
                index++;
            }
        }

        /// <summary>
        /// Tries working-copy coefficients in a background thread for FirstSearchTime seconds and
        /// keeps the best-scoring set; isFirstTime decides whether the result is saved under its
        /// own name or the user is asked for one.
        /// </summary>
        private void AutoSearchCurrentPlanFormula(bool isFirstTime=false)
        {
            _isISearch = true;

            var _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += new DoWorkEventHandler((s, ex) =>
            {
                // The same lock as UpdatePlanParameter and DeletePlanParameter, so parameters are
                // not saved while the search changes the working copy.
                lock (this)
                {
                    if (CurrentPlan == null)
                    {
                        _isISearch = false;
                        return;
                    }

                    var maxCorrection = 0F;

                    byte[] maxModules = null;

                    DateTime startTime = DateTime.Now;
                    DateTime endTime = DateTime.Now;
                    TimeSpan timeSpan = TimeSpan.FromSeconds(CoreApp.CurApp.ExtendProperties.FirstSearchTime);

                    // Captures the current data reference, so every candidate is scored on the
                    // same list even if a refresh replaces _dataSource.
                    var tempDataSource = this._dataSource;

                    // Each pass resets the coefficients and scores them; only a strictly better
                    // score is kept, and a perfect score of 1.0 ends the search early.
                    while ((endTime - startTime) < timeSpan)
                    {
                        CurrentPlan.CurParameterCopy.ResetModulus();
                        var planCorrection = GetPlanCorrection(CurrentPlan, tempDataSource);
                        if (planCorrection > maxCorrection)
                        {
                            maxModules = CurrentPlan.CurParameterCopy.Modulus.ToArray();
                            maxCorrection = planCorrection;
                            if (maxCorrection == 1.0F) break;
                        }
                        endTime = DateTime.Now;
                    }
                    // The best coefficients are copied back into the working copy; when no pass
                    // scored above 0, the last reset coefficients stay.
                    if (maxModules!=null)
                    {
                        for (int i = 0; i < maxModules.Length; i++)
                        {
                            CurrentPlan.CurParameterCopy.Modulus[i] = maxModules[i];
                        }
                    }

                    // Everything after the search runs on the UI thread, because it shows dialogs
                    // and changes the list.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (!(bool)ex.Argument)
                                {
                                    if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
                                    {
                                        return;
                                    }
                                    //换一个方案名
                                    var fName = AskTextWindow.Show("输入公式名称", "", this.CurrentPlan.CurParameterCopy.Name,null, Window.GetWindow(this));
                                    // Cancelling the name dialog restores the working copy from
                                    // the stored parameter of the same name, dropping the found
                                    // coefficients.
                                    if (string.IsNullOrWhiteSpace(fName))
                                    {
                                        CurrentPlan.CurParameterCopy = this.CurrentPlan.Parameters.FirstOrDefault(x => x.Name == CurrentPlan.CurParameterCopy.Name).DeepClone();
                                    }
                                    else
                                    {
                                        fName = fName.Trim();

                                        var newParam = CurrentPlan.CurParameterCopy.DeepClone();
                                        newParam.Name = fName;

                                        // Checked before saving, because UpdatePlanParameter adds
                                        // the name to Parameters.
                                        bool needAddItemModel = this.CurrentPlan.Parameters.Count(x => x.Name == fName) == 0;

                                        UpdatePlanParameter(newParam);


                                        if (needAddItemModel)
                                        {
                                            _parameters.Add(NewPlanFormulaItemModel(this.CurrentPlan.Parameters.FirstOrDefault(x => x.Name == fName)));
                                        }

                                        // Selecting the item runs the plan again through
                                        // SelectionChanged, unless _isISearch is still set, which
                                        // it is at this point.
                                        Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == fName);
                                    }
                                }
                                else
                                {
                                    // On the first run the found coefficients are saved under the
                                    // working copy's own name, the default formula created by
                                    // ApplyCurrentPlan.
                                    UpdatePlanParameter(CurrentPlan.CurParameterCopy);
                                }

                                // The busy indicator raised before RunWorkerAsync ends here,
                                // followed by one plan run with the new coefficients.
                                CoreApp.Current.RaiseEndBusy(this);
                                _isISearch = false;

                                ExecuteCurrentPlan(null,false);
                            }));
                }
            });
            CoreApp.Current.RaiseBeginBusy(this, 0, "计划初始化...", null);
            // isFirstTime travels as the worker argument and is read back as ex.Argument on the UI
            // thread.
            _backgroundWorker.RunWorkerAsync(isFirstTime);
        }

        /// <summary>
        /// Performs the scroll that UpdateCurrentPlanView deferred while the page was hidden.
        /// </summary>
        private void DataPlanSubPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                if (this._needScroll)
                {
                    this._needScroll = false;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ListCollectionView planDataList = this.DataGrid_Main.ItemsSource as ListCollectionView;
                            if (planDataList != null && planDataList.Count > 0)
                                this.DataGrid_Main.ScrollIntoView(planDataList.GetItemAt(planDataList.Count - 1));
                        }));
                }
            }
        }

        /// <summary>
        /// Called on new data: during a search it only notes the change; when the parameter
        /// overview window has been opened, that window recomputes first and the plan runs when it
        /// reports completion.
        /// </summary>
        private void OnDataManager_DataSourceChanged()
        {
            ShowLatestLotteryNumber();
            if (this._isISearch)
            {
                this._needUpdateData = true;
                return;
            }
            if (this._planParamViewWindow != null)
            {
                // The handler removes itself, so each data change adds one subscription and
                // triggers one run.
                this._planParamViewWindow.ComputeCompleted += _planParamViewWindow_ComputeCompleted;
                this._planParamViewWindow.StartCompute();
            }
            else
            {
                this.ExecuteCurrentPlan(null, false);
            }
        }

        void _planParamViewWindow_ComputeCompleted(object sender, EventArgs e)
        {
            this._planParamViewWindow.ComputeCompleted -= _planParamViewWindow_ComputeCompleted;
            this.ExecuteCurrentPlan(null, false);
        }


        #region DataPlanSubPage事件

        /// <summary>
        /// Both checkbox handlers go through the AllowQunFa setter, which saves the value.
        /// </summary>
        private void CheckBox_AllowQunFa_Unchecked(object sender, RoutedEventArgs e)
        {
            AllowQunFa = false;
        }

        private void CheckBox_AllowQunFa_Checked(object sender, RoutedEventArgs e)
        {
            AllowQunFa = true;
        }

        /// <summary>
        /// Applies a new cycle length to the working copy, saves it and reruns the plan; with a
        /// negative ServiceState the value is reset to the old one instead.
        /// </summary>
        private void NumericUpDown_PlanCycle_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The comparison lets the reset to the old value, and updates made in code that
            // already match, pass without a run.
            if (CurrentPlan.CurParameterCopy != null && CurrentPlan.CurParameterCopy.PlanCycle != (int)NumericUpDown_PlanCycle.Value)
            {

                if (CoreApp.CurApp.CurClient.ServiceState < 0)
                {
                    Window win = new ServiceBuyWindow();
                    win.Owner = Window.GetWindow(this);
                    win.ShowDialog();
                    // Setting the old value raises ValueChanged again, which passes the check
                    // above without doing anything.
                    this.NumericUpDown_PlanCycle.Value = (double)e.OldValue;
                    return;
                }

                this.CurrentPlan.CurParameterCopy.PlanCycle = (int)NumericUpDown_PlanCycle.Value;

                this.UpdatePlanParameter(CurrentPlan.CurParameterCopy);

                this.ExecuteCurrentPlan(null,false);
            }
        }

        /// <summary>
        /// Same flow as the cycle handler, for the number of codes.
        /// </summary>
        private void NumericUpDown_DMSMCount_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (CurrentPlan.CurParameterCopy != null && CurrentPlan.CurParameterCopy.DMSMCount != (int)NumericUpDown_DMSMCount.Value)
            {
                if (CoreApp.CurApp.CurClient.ServiceState < 0)
                {
                    Window win = new ServiceBuyWindow();
                    win.Owner = Window.GetWindow(this);
                    win.ShowDialog();
                    this.NumericUpDown_DMSMCount.Value = (double)e.OldValue;
                    return;
                }

                this.CurrentPlan.CurParameterCopy.DMSMCount = (int)NumericUpDown_DMSMCount.Value;
                this.UpdatePlanParameter(CurrentPlan.CurParameterCopy);
                this.ExecuteCurrentPlan(null, false);
            }
        }

        /// <summary>
        /// Makes the selected formula current: clones it into the working copy, limits its code
        /// count, updates the counters, records the choice and reruns the plan.
        /// </summary>
        private void Lottery_Formula_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._isISearch) return;

            var model = Lottery_Formula.SelectedItem as ListItemModel;
            // Removing the selected item leaves no selection, so the first item is chosen, which
            // raises this handler again.
            if (model == null) 
            {
                Lottery_Formula.SelectedItem = _parameters[0];
                return;
            }

            this.CurrentPlan.CurParameterCopy = (model.Header as PlanParameter).DeepClone();

            // A stored count above the plan's current maximum is lowered and saved; for example a
            // maximum of 5 turns 7 into 5.
            if (CurrentPlan.CurParameterCopy.DMSMCount > CurrentPlan.MaxDMSMCount)
            {
                this.CurrentPlan.CurParameterCopy.DMSMCount = CurrentPlan.MaxDMSMCount;
                this.UpdatePlanParameter(CurrentPlan.CurParameterCopy);
            }

            // The counters already match the copy, so their ValueChanged handlers find nothing to
            // change.
            NumericUpDown_DMSMCount.Value = CurrentPlan.CurParameterCopy.DMSMCount;
            NumericUpDown_PlanCycle.Value = CurrentPlan.CurParameterCopy.PlanCycle;

            this.UpdatePlanConfig(true, "CurParameterCopy", this.CurrentPlan.CurParameterCopy.Name);

            this.ExecuteCurrentPlan(null, false);
        }

        /// <summary>
        /// Removes formulas deleted in the overview window; the list keeps at least one item, and
        /// only the last listed formula writes the file.
        /// </summary>
        private void _planParamViewWindow_OnDeleteParameters(object sender, RGBEventArgs e)
        {
            var parames = ((object[])e.Param)[0] as List<PlanParameter>;
            int index = 1;
            foreach (var param in parames)
            {
                if (_parameters.Count == 1) break;
                // List items are matched by the ToString text of the header and of the deleted
                // parameter.
                var item = _parameters.FirstOrDefault(x => x.Header.ToString() == param.ToString());
                if (item != null)
                {
                    this.DeletePlanParameter(param.Name,index ==parames.Count);
                    _parameters.Remove(item);
                }
                index++;
            }
            if (Lottery_Formula.SelectedItem == null) Lottery_Formula.SelectedIndex = 0;
        }

        /// <summary>
        /// Sends several forecasts: the first clears earlier group conditions and the rest are
        /// appended.
        /// </summary>
        void _planParamViewWindow_OnSendGroupCondition(object sender, RGBEventArgs e)
        {
            var result = ((object[])e.Param)[0] as List<DMSMObject>;
            bool firstTime = true;
            foreach (var item in result)
            {
                this.TransferGroup(firstTime,item);
                firstTime = false;
            }
        }

        /// <summary>
        /// 追加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _planParamViewWindow_OnAppendGroupCondition(object sender, RGBEventArgs e)
        {
            // Every forecast is appended, keeping the existing conditions.
            var result = ((object[])e.Param)[0] as List<DMSMObject>;
            foreach (var item in result)
            {
                this.TransferGroup(false, item);
            }
        }
 
        /// <summary>
        /// One handler for the formula menu; the clicked item is told apart by OriginalSource.
        /// </summary>
        private void SplitButton_FormulaManage_Click_1(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == SplitButton_SearchFormula)
            {
                // With a negative ServiceState a service window is shown instead of the search.
                if (CoreApp.CurApp.CurClient.ServiceState < 0)
                {
                    Window win = new ServiceBuyWindow();
                    win.Owner = Window.GetWindow(this);
                    win.ShowDialog();
                    return;
                }
                this.ISearchCurrentPlanFormula();
                
            }
            else if (e.OriginalSource == SplitButton_Save)
            {
                if (CurrentPlan == null || CurrentPlan.CurParameterCopy == null)
                {
                    return;
                }

                if (CoreApp.CurApp.CurClient.ServiceState < 0)
                {
                    Window win = new ServiceBuyWindow();
                    win.Owner = Window.GetWindow(this);
                    win.ShowDialog();
                    return;
                }

                //换一个方案名
                var fName = AskTextWindow.Show("输入公式名称", "", this.CurrentPlan.CurParameterCopy.Name + "_New", null, Window.GetWindow(this));
                
                if (string.IsNullOrWhiteSpace(fName))
                {
                    return;
                }
                fName = fName.Trim();
                var newParam = CurrentPlan.CurParameterCopy.DeepClone();
                newParam.Name = fName;
                // An existing name is overwritten only after confirmation; a new name also gets a
                // list item.
                if (this.CurrentPlan.Parameters.Count(x => x.Name == fName) != 0)
                {
                    if (RGBMessageBox.Show("已经存在使用此名称的公式，确定要覆盖保存吗？", "公式名称提示", Window.GetWindow(this), RGBMesType.Ask, RGBMesButtons.YesNo) != RGBMesResult.Yes)
                    {
                        return;
                    }
                    else
                    {
                        UpdatePlanParameter(newParam);
                    }
                }
                else
                {
                    UpdatePlanParameter(newParam);
                    _parameters.Add(NewPlanFormulaItemModel(this.CurrentPlan.Parameters.FirstOrDefault(x => x.Name == fName)));
                }

                // The clone becomes the working copy, and selecting its item runs
                // SelectionChanged, which clones it again and reruns the plan.
                CurrentPlan.CurParameterCopy = newParam;
                Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == CurrentPlan.CurParameterCopy.Name);
                
            }
            else if (e.OriginalSource == SplitButton_ViewAllFormula)
            {
                // The window stays referenced after it closes, and later data changes are routed
                // through it.
                this._planParamViewWindow = new PlanParamViewWindow(CurrentPlan, this.PlanDataCount);
                this._planParamViewWindow.Owner = Window.GetWindow(this);
                this._planParamViewWindow.OnAppendGroupCondition += _planParamViewWindow_OnAppendGroupCondition;
                this._planParamViewWindow.OnSendGroupCondition += _planParamViewWindow_OnSendGroupCondition;
                this._planParamViewWindow.OnDeleteParameters += _planParamViewWindow_OnDeleteParameters;

                this._planParamViewWindow.ShowDialog();

                //强制全部保存所有参数
                for (var i = 0; i < CurrentPlan.Parameters.Count; i++)
                {
                    var param = CurrentPlan.Parameters[i];
                    UpdatePlanParameter(param, i == CurrentPlan.Parameters.Count - 1);
                }

            }
            else if (e.OriginalSource==SplitButton_FormulaPublishOpt)
            {
                var win = new PlanParamPublishOptWindow(this.CurrentPlan, this.PlanDataCount);
                win.Owner = Window.GetWindow(this);

                win.ShowDialog();

                //强制全部保存所有参数
                for (int i = 0; i < CurrentPlan.Parameters.Count; i++)
                {
                    PlanParameter param = CurrentPlan.Parameters[i];
                    UpdatePlanParameter(param, i == CurrentPlan.Parameters.Count - 1);
                }
            }
        }

        /// <summary>
        /// Copies the pattern of settled cycles to the clipboard as 1 for a hit and 0 for a miss:
        /// results 1,0,2,-1 give "101".
        /// </summary>
        private void SplitButton_FenXi_Click_1(object sender, RoutedEventArgs e)
        {
            // The download item only opens an external page and returns before any data is copied.
            if (e.OriginalSource == SplitButton_DownloadQSZJ)
            {
                AppServices.OpenUri(new Uri("http://www.downloads.example/softview.aspx#qszj", UriKind.RelativeOrAbsolute));
                return;
            }

            StringBuilder sb = new StringBuilder();
            foreach (var result in this._DMSMResultList)
            {
                if (result.Result < 0) continue;
                sb.Append(result.Result > 0 ? 1 : 0);
            }

            try
            {
                // The clipboard call retries 3 times, 100 ms apart, when the clipboard is busy.
                System.Windows.Forms.Clipboard.SetDataObject(sb.ToString(), true, 3, 100);

                RGBMessageBox.Show("计划趋势数据已复制到剪贴板；请打开《趋势专家》软件进行趋势分析。", "信息提示");
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("计划分析失败：剪贴板被其他线程或应用程序占用，无法调用。\n" + ex.Message, "信息提示", null, RGBMesType.Error);
            }
        }

        /// <summary>
        /// One handler for the grouping menu; the clicked item is told apart by OriginalSource.
        /// </summary>
        private void SplitButton_TransferGroup_Click(object sender, RoutedEventArgs e)
        {
            // Over sends the forecast after clearing earlier conditions; Append keeps them.
            if(e.OriginalSource==SplitButton_OverGroup)
            {
                this.TransferGroup(true);
            }
            else if (e.OriginalSource==SplitButton_AppendGroup)
            {
                this.TransferGroup(false);
            }
            else if (e.OriginalSource == SplitButton_ZhiZhuanZu)//直转组
            {
                // The conversion runs asynchronously; its callback ends the busy indicator and
                // shows the new group count.
                CoreApp.Current.RaiseBeginBusy(this, 0, "正在执行直转组操作...", null);

                groupDataComponent.ZhiZhuanZuAsync(x =>
                {
                    CoreApp.Current.RaiseEndBusy(this);
                    this.Run_GroupDataCount.Text = " - " + groupDataComponent.GroupNumbers.Count.ToString() + " 组号码";
                });
            }
            else if (e.OriginalSource == SplitButton_ZuZhuanZhi)
            {
                CoreApp.Current.RaiseBeginBusy(this, 0, "正在执行组转直操作...", null);

                groupDataComponent.ZuZhuanZhiAsync(x =>
                {
                    CoreApp.Current.RaiseEndBusy(this);
                    this.Run_GroupDataCount.Text = " - " + groupDataComponent.GroupNumbers.Count.ToString() + " 组号码";
                });
            }
            else if (e.OriginalSource == SplitButton_Copy)
            {
                // Copies plan text in the group-send format, limited to the configured DataCount.
                CopyPlanData();
            }
            else if (e.OriginalSource == SplitButton_Export)
            {
                if (this.CurrentPlan == null) return;
                groupDataComponent.ExportGroupData();
            }
            else if (e.OriginalSource == SplitButton_CopyResult)
            {
                if (this.CurrentPlan == null) return;
                groupDataComponent.CopyGroupData();
            }
        }

        #endregion

        /// <summary>
        /// Prepares the page for CurrentPlan: loads its settings file, makes sure a working copy
        /// exists, rebuilds the formula list and counters with events detached, and then runs the
        /// plan or, for a newly created default formula, a first automatic search.
        /// </summary>
        private void ApplyCurrentPlan()
        {
            this.DetachEvents();
            var AlreadyAddNewPlanParameter = false;
            LayoutRoot.DataContext = this.CurrentPlan;
            // Settings are kept per plan in PlanParameters, or in PlanParametersDemo when
            // ServiceState is negative; the folder is created even when no plan is set.
            var configFolderPath = CoreApp.CurApp.CurClient.UserLotteryFolderPath + (CoreApp.CurApp.CurClient.ServiceState >= 0 ? "PlanParameters\\" : "PlanParametersDemo\\");
            if (!Directory.Exists(configFolderPath)) Directory.CreateDirectory(configFolderPath);
            if (CurrentPlan == null)
            {
                _dataPlanConfigPath = "";
                return;
            }
            this.Button_DataFilter.IsEnabled = CurrentPlan.CanScreenDataDuring;
            
            // Custom plans cannot switch or search formulas.
            this.Lottery_Formula.IsEnabled = !CurrentPlan.IsCustomPlan;
            this.SplitButton_SearchFormula.IsEnabled = !CurrentPlan.IsCustomPlan;
            this._dataPlanConfigPath = configFolderPath + CurrentPlan.Name + ".xml";
            // Must run before the default formula is created, because UpdatePlanParameter writes
            // into _dataPlanConfig.
            LoadPlanConfig();

            this.TextBlock_DSCountTitle.Text = CurrentPlan.DSType == DMSMType.D ? "定码个数" : "杀码个数";
            this.CheckBox_AllowQunFa.IsChecked = AllowQunFa;

            // Without a stored current formula, the first one is used; if there are none, a
            // formula named "默认" with the plan's default count and cycle is created.
            if (CurrentPlan.CurParameterCopy == null)
            {
                if (CurrentPlan.Parameters.Count == 0)
                {
                    CurrentPlan.Parameters.Add(new PlanParameter(CurrentPlan.MaxDMSMCount) { Name = "默认", DMSMCount = _currentPlan.DefaultDSCount, PlanCycle = _currentPlan.DefaultCycle });
                    // Staged without saving; the next UpdatePlanConfig call saves it together with
                    // the current-formula attribute.
                    UpdatePlanParameter(CurrentPlan.Parameters[0],save:false);
                    AlreadyAddNewPlanParameter = true;
                }
                CurrentPlan.CurParameterCopy = CurrentPlan.Parameters[0].DeepClone();
                UpdatePlanConfig(true, "CurParameterCopy", CurrentPlan.CurParameterCopy.Name);
            }

            // The list is rebuilt from the plan's parameters so each item's Header is the stored
            // parameter object.
            this._parameters.Clear();
            foreach (var param in CurrentPlan.Parameters)
            {
                this._parameters.Add(this.NewPlanFormulaItemModel(param));
            }

            Lottery_Formula.SelectedItem = _parameters.FirstOrDefault(x => (x.Header as PlanParameter).Name == CurrentPlan.CurParameterCopy.Name);

            NumericUpDown_DMSMCount.MaxValue = CurrentPlan.MaxDMSMCount;
            NumericUpDown_DMSMCount.MinValue = CurrentPlan.MinDMSMCount;
            // Equal minimum and maximum counts leave nothing to choose, so the counter is
            // read-only.
            NumericUpDown_DMSMCount.IsReadOnly = CurrentPlan.MaxDMSMCount == CurrentPlan.MinDMSMCount;

            if (this.CurrentPlan.CurParameterCopy != null)
            {
                // A stored count above the plan maximum is lowered and saved.
                if (CurrentPlan.CurParameterCopy.DMSMCount > CurrentPlan.MaxDMSMCount)
                {
                    this.CurrentPlan.CurParameterCopy.DMSMCount = CurrentPlan.MaxDMSMCount;
                    this.UpdatePlanParameter(CurrentPlan.CurParameterCopy);
                }
                NumericUpDown_DMSMCount.Value = CurrentPlan.CurParameterCopy.DMSMCount;
                NumericUpDown_PlanCycle.Value = CurrentPlan.CurParameterCopy.PlanCycle;
            }
            //恢复事件
            this.AttachEvents();

            if (AlreadyAddNewPlanParameter)
            {
                AutoSearchCurrentPlanFormula(true);
            }
            else
            {
                this.ExecuteCurrentPlan(null, false);
            }

        }

        /// <summary>
        /// Sets one attribute of the settings root, adding it when missing, and optionally writes
        /// the file; it does nothing before a settings element is loaded.
        /// </summary>
        private void UpdatePlanConfig(bool save = true, string xattbute=null, string value=null)
        {
            if (_dataPlanConfig != null)
            {
                if (!string.IsNullOrWhiteSpace(xattbute))
                {
                    XAttribute x = _dataPlanConfig.Attribute(xattbute);
                    if (x == null)
                    {
                        x = new XAttribute(xattbute, value);
                        _dataPlanConfig.Add(x);
                    }
                    else
                    {
                        x.Value = value;
                    }
                }
                if (save)
                {
                    // The whole settings element is serialized and written to the plan's file.
                    FileSystem.SaveSafeFileForString(_dataPlanConfig.ToString(), _dataPlanConfigPath);
                }
            }
        }

        /// <summary>
        /// Reads the settings file, or starts with an empty Config root when the file is missing or
        /// cannot be parsed; formulas and page settings are taken from it only when the plan has no
        /// formulas in memory yet.
        /// </summary>
        private void LoadPlanConfig()
        {
            if (File.Exists(_dataPlanConfigPath))
            {
                try
                {
                    _dataPlanConfig = XElement.Load(_dataPlanConfigPath);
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

            // So a plan already holding formulas keeps them, and its AllowQunFa and DataDuring are
            // not read again from the file.
            if (CurrentPlan.Parameters.Count == 0)
            {
                CurrentPlan.Parameters.Clear();
                foreach (var elem in _dataPlanConfig.Elements("PlanParameter"))
                {
                    var param = new PlanParameter(CurrentPlan.MaxDMSMCount);
                    param.LoadXml(elem);
                    CurrentPlan.Parameters.Add(param);
                }

                var xa = _dataPlanConfig.Attribute("CurParameterCopy");
                // The current formula is found by the CurParameterCopy attribute, or by the name
                // "默认" when the attribute is missing.
                var cparam = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == (xa == null ? "默认" : xa.Value));
                if (cparam != null)
                    this.CurrentPlan.CurParameterCopy = cparam.DeepClone();

                xa = _dataPlanConfig.Attribute("AllowQunFa");
                if (xa != null)
                {
                    // This runs while events are detached, so the setter does not write the value
                    // back to the file.
                    AllowQunFa = Convert.ToBoolean(xa.Value);
                }
                else
                {
                    AllowQunFa = true;
                }

                xa = _dataPlanConfig.Attribute("DataDuring");
                // The data range is a comma list of integers, for example "1,3,5"; missing or
                // blank means null, which the filter dialog reads as the whole source range.
                if (xa != null && !string.IsNullOrWhiteSpace(xa.Value))
                {
                    CurrentPlan.DataDuring = xa.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();
                }
                else
                {
                    CurrentPlan.DataDuring = null;
                }
            }
        }

        /// <summary>
        /// Stores a formula by name in both the plan and the settings element: an existing
        /// parameter is reloaded from the new XML so list items that hold it stay valid, while a
        /// new name adds a clone.
        /// </summary>
        private void UpdatePlanParameter(PlanParameter newParameterCopy, bool save=true)
        {
            // Shares this lock with the background search and with DeletePlanParameter.
            lock (this)
            {
                XElement newParamElem = newParameterCopy.ToXml();

                var param = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == newParameterCopy.Name);
                if (param != null)
                {
                    param.LoadXml(newParamElem);
                }
                else
                {
                    CurrentPlan.Parameters.Add(newParameterCopy.DeepClone());
                }

                // The settings element with the same Name attribute is replaced; otherwise the new
                // element is appended.
                var elem = _dataPlanConfig.Elements("PlanParameter").FirstOrDefault(x => x.Attribute("Name").Value == newParameterCopy.Name);

                if (elem != null)
                {
                    elem.ReplaceWith(newParamElem);
                }
                else
                {
                    _dataPlanConfig.Add(newParamElem);
                }

                if (save)
                    UpdatePlanConfig();
            }
        }

        /// <summary>
        /// Removes a formula by name from the plan and from the settings element; names that are
        /// not found are skipped.
        /// </summary>
        private void DeletePlanParameter(string parameterName,bool save=true)
        {
            lock (this)
            {
                var param = CurrentPlan.Parameters.FirstOrDefault(x => x.Name == parameterName);
                if (param != null)
                {
                    CurrentPlan.Parameters.Remove(param);
                }
                var elem = _dataPlanConfig.Elements("PlanParameter").FirstOrDefault(x => x.Attribute("Name").Value == parameterName);

                if (elem != null)
                {
                    elem.Remove();
                }

                if (save)
                    UpdatePlanConfig();
            }
        }

        /// <summary>
        /// The flag makes both methods safe to call twice and lets the AllowQunFa setter know
        /// whether changes come from the user.
        /// </summary>
        private void AttachEvents()
        {
            if (this._hasAttachEvents) return;
            this.Lottery_Formula.SelectionChanged += Lottery_Formula_SelectionChanged;
            this.NumericUpDown_DMSMCount.ValueChanged += NumericUpDown_DMSMCount_ValueChanged;
            this.NumericUpDown_PlanCycle.ValueChanged += NumericUpDown_PlanCycle_ValueChanged;
            this.CheckBox_AllowQunFa.Checked += CheckBox_AllowQunFa_Checked;
            this.CheckBox_AllowQunFa.Unchecked += CheckBox_AllowQunFa_Unchecked;
            this._hasAttachEvents = true;
        }

        private void DetachEvents()
        {
            if (!this._hasAttachEvents) return;
            this.Lottery_Formula.SelectionChanged -= Lottery_Formula_SelectionChanged;
            this.NumericUpDown_DMSMCount.ValueChanged -= NumericUpDown_DMSMCount_ValueChanged;
            this.NumericUpDown_PlanCycle.ValueChanged -= NumericUpDown_PlanCycle_ValueChanged;
            this.CheckBox_AllowQunFa.Checked -= CheckBox_AllowQunFa_Checked;
            this.CheckBox_AllowQunFa.Unchecked -= CheckBox_AllowQunFa_Unchecked;
            this._hasAttachEvents = false;
        }

        /// <summary>
        /// Delete command of a list item: refuses to remove the last formula; deletes by the
        /// header's ToString text and selects the first item if the selection was removed.
        /// </summary>
        private void DeleteCommand(object p)
        {
            if (this._parameters.Count == 1)
            {
                RGBMessageBox.Show("当前计划只有一个公式，不能删除！", "信息提示", Window.GetWindow(this), RGBMesType.Ask,RGBMesButtons.Yes);
                return;
            }
            var model = p as ListItemModel;
            this.DeletePlanParameter(model.Header.ToString());
            _parameters.Remove(model);
            // Selecting index 0 raises SelectionChanged, which makes that formula current and
            // reruns the plan.
            if (Lottery_Formula.SelectedItem == null) Lottery_Formula.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a list item whose Header is the given parameter and whose command deletes it.
        /// </summary>
        private ListItemModel NewPlanFormulaItemModel(PlanParameter data)
        {
            var model = new ListItemModel();
            model.Icon = "/ZalvaNex.CP.App.Style;Component/Images/Formula.png";
            model.IconVisibility = System.Windows.Visibility.Visible;
            model.Header = data;
            model.CanExecuteCommand = true;
            model.Command = new ActionCommand(DeleteCommand);
            return model;
        }

        /// <summary>
        /// Only caches the data manager's current list; the grid is updated by the next plan run.
        /// </summary>
        private void ShowLatestLotteryNumber()
        {
            this._dataSource = CoreApp.CurApp.CurClient.DataManager.DataSource;
        }

        private bool CheckPlanName(string v)
        {
            return true;
        }

        /// <summary>
        /// Copies the group-send text for the last DataCount cycles; clipboard errors are shown in
        /// a message box.
        /// </summary>
        private void CopyPlanData()
        {
            if (CurrentPlan == null)
            {
                return;
            }

            try
            {
                System.Windows.Forms.Clipboard.SetDataObject(this.GetFormatPlanData(CoreApp.CurApp.CurClient.PlanQunFaFormatManager.DataCount));
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n" + ex.Message, "信息提示", null, RGBMesType.Error);
            }
        }

        /// <summary>
        /// Computes streaks and per-sub-term hits from settled cycles. Hit, hit, miss, hit with
        /// cycle 2 gives max hit streak 2, current hit streak 1, max miss streak 1, current miss
        /// streak 0.
        /// </summary>
        public static ObjectResult GetContinuationProperties(List<DMSMResult> dmsmResult,int clycle)
        {
            var last = dmsmResult[dmsmResult.Count - 1];
            ObjectResult result = new ObjectResult();
            result.Result = 1;

            // Four streak slots plus one hit counter for each sub-term of the cycle.
            int[] datas = new int[4 + clycle];

            result.Data = datas;
            int maxFalseCont = 0;
            int cont = 0;
            foreach (var p in dmsmResult.Where(x =>  x.Result != -1))
            {
                // ActualEndTermIndex is zero-based within the cycle, so a hit on the first
                // sub-term goes to index 4.
                var f = p.ActualEndTermIndex.Value + 1;
                if (p.Result>0)
                    datas[3 + f]++;

                // Each hit closes a miss streak and each miss closes a hit streak; slots 1 and 3
                // are rewritten after the loop with the streaks still running.
                if (p.Result>0)
                {
                    cont++;
                    datas[2] = Math.Max(datas[2], maxFalseCont);
                    datas[3] = maxFalseCont;
                    maxFalseCont = 0;
                }
                else
                {
                    maxFalseCont++;
                    datas[0] = Math.Max(datas[0], cont);
                    datas[1] = cont;
                    cont = 0;
                }
            }
            // The last streak has no closing event, so both maximums are updated once more and the
            // current values are set.
            datas[2] = Math.Max(datas[2], maxFalseCont);
            datas[3] = maxFalseCont;

            datas[0] = Math.Max(datas[0], cont);
            datas[1] = cont;

            return result;
        }

        //获取最后一个子周期索引
        public static int GetLastSubClycleIndex(int startTerm)
        {
            var terms=CoreApp.CurApp.CurClient.DataManager.DataSource.Select(x => x.Term).ToList();
            if(terms.Count>0)
            {
                var index = terms.IndexOf(startTerm);
                if (index == -1) return 1;
                return terms.Count - index + 1;
            }
            return 1;
        }

        /// <summary>
        /// 二次验算
        /// </summary>
        /// <param name="planParameter"></param>
        /// <param name="lotteryDataSource"></param>
        /// <returns></returns>
        public static List<DMSMResult> ExecutePlan(IDataPlan plan, PlanParameter planParameter, List<LotteryData> lotteryDataSource, int planDataCount,bool resetDataCounting=false)
        {
            if (plan == null)
            {
                return null;
            }
            if (planParameter == null)
            {
                return null;
            }
            // Locking on the plan keeps concurrent runs, such as the background search, from
            // mixing state on the same plan.
            lock (plan)
            {
            int lotteryDataSourceCount = lotteryDataSource.Count;
            LotteryData startData = null;
            // With fewer rows than planDataCount, the walk starts at the second row; with one row
            // or none it returns null.
            if (lotteryDataSourceCount < planDataCount)
            {
                if (lotteryDataSourceCount > 1)
                {
                    startData = lotteryDataSource[1];
                }
                else
                {
                    return null;
                }
            }
            else if (planParameter.LatestStartTerm == 0 | resetDataCounting)
            {
                startData = lotteryDataSource[lotteryDataSourceCount - planDataCount];
            }
            else
            {
                // A saved start term keeps cycle boundaries stable as new terms arrive; if that
                // term is no longer in the data, the default start is used.
                startData = lotteryDataSource.FirstOrDefault(x => x.Term == planParameter.LatestStartTerm);
                if (startData == null)
                {
                    startData = lotteryDataSource[lotteryDataSourceCount - planDataCount];
                }
            }

            var startIndex = lotteryDataSource.IndexOf(startData);
            if (startIndex == -1)
            {
                return null;
            }

            //第一个子周期要跳一次
            if (startIndex == 0)
            {
                startIndex += planParameter.PlanCycle;
            }

            int newLatestStartTerm = 0;

            List<DMSMResult> returnResult = new List<DMSMResult>();

            LotteryData data = null;
            DMSMResult dmsmResult = null;

            ObjectResult iResult = new ObjectResult();
            
            //整个剩余的周期算一遍。
            int index=-1;
            // The upper bound is inclusive. The extra pass at i == count stands for the coming
            // term, which has only its term number, and so produces the open forecast for it.
            // No correctness check runs on that pass.
            for (int i = startIndex; i <= lotteryDataSourceCount; i++)
            {
                if (i < lotteryDataSourceCount)
                {
                    data = lotteryDataSource[i];
                }
                else
                {
                    data = new LotteryData(0, null) { Term = Convert.ToInt32(CoreApp.Current.CurrentLotteryInfo.GetNextDataTerm(data.Term.ToString(), 1)) };
                }
                index ++;
                // A new cycle starts at the beginning or after the previous one settled; the loop
                // treats Result -1 as still open.
                if (dmsmResult == null || dmsmResult.Result != -1)
                {
                    iResult.Result = 0;
                    index=0;
                    // EndTerm is PlanCycle-1 terms after the start, so a cycle of 3 starting at T
                    // ends at T+2.
                    dmsmResult = new DMSMResult
                    {
                        StartTerm = data.Term,
                        EndTerm = Convert.ToInt32(CoreApp.Current.CurrentLotteryInfo.GetNextDataTerm(data.Term.ToString(), planParameter.PlanCycle-1)),
                        Data=plan.GetDMSM(lotteryDataSource[i - 1], planParameter)
                    };

                    // Only cycles starting in the last planDataCount terms are returned: with 100
                    // rows and 20, starts at index 80 or later; the first such start is kept as
                    // the next LatestStartTerm.
                    if (lotteryDataSourceCount - i <= planDataCount)
                    {
                        if (newLatestStartTerm == 0)
                        {
                            newLatestStartTerm = data.Term;
                        }
                        returnResult.Add(dmsmResult);
                    }
                }

                // The pass for the coming term has no drawn data, so nothing is checked and its
                // cycle stays open.
                if (i < lotteryDataSourceCount)
                {
                    iResult = plan.CheckDMSMCorrection(data, dmsmResult.Data);
                    // A positive check settles the cycle as a hit, recording the term and its
                    // zero-based position in the cycle; the next row starts a new cycle.
                    if (iResult.Result > 0)
                    {
                        dmsmResult.Result = iResult.Result;
                        dmsmResult.ActualEndTerm = data.Term;
                        dmsmResult.ActualEndTermIndex = index;
                        dmsmResult.ActualEndData = iResult.Data.ToString();
                    }
                    else if(index==planParameter.PlanCycle-1)
                    {
                        dmsmResult.Result = 0;
                        dmsmResult.ActualEndTerm = data.Term;
                        dmsmResult.ActualEndTermIndex = index;
                        dmsmResult.ActualEndData = iResult.Data.ToString();
                    }
                }
            }

            // Written into the parameter passed in, which callers save so the next run starts from
            // the same term.
            planParameter.LatestStartTerm = newLatestStartTerm;

            // When no cycle started inside the window, the last cycle built is returned so callers
            // always get at least one entry.
            if (returnResult.Count == 0)
            {
                returnResult.Add(dmsmResult);
            }

            return returnResult;
            }
        }

        /// <summary>
        /// Selects all rows and sends Ctrl+C from a background task after 100 ms, so the grid has
        /// focus and its own copy runs.
        /// </summary>
        private void ContextMenuItem1_Click(object sender, RoutedEventArgs e)
        {
            this.DataGrid_Main.SelectAll();
            this.DataGrid_Main.Focus();
            System.Threading.Tasks.Task.Run(CopyData);
            
        }

        /// <summary>
        /// Copies only the rows already selected.
        /// </summary>
        private void ContextMenuItem2_Click(object sender, RoutedEventArgs e)
        {
            System.Threading.Tasks.Task.Run(CopyData);
        }

        /// <summary>
        /// SendKeys sends to the active window, so the short delay lets the grid's focus settle
        /// first.
        /// </summary>
        private void CopyData()
        {
            Thread.Sleep(100);
            System.Windows.Forms.SendKeys.SendWait("^c");
        }

        private void DataGrid_Main_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DataGrid_Main.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Called when grouping ends; waiting code reads HasGroupCompleted and the row shows the
        /// group count.
        /// </summary>
        private void groupDataComponent_ExecGroupCompleted(object sender, EventArgs e)
        {
            this.HasGroupCompleted = true;
            this.Run_GroupDataCount.Text = " - " + groupDataComponent.GroupNumbers.Count.ToString() + " 组号码";

        }

        /// <summary>
        /// Lets the user choose the data range used by the plan; on OK it saves the range, limits
        /// the code count to the new maximum and reruns the plan.
        /// </summary>
        private void Button_DataFilter_Click(object sender, RoutedEventArgs e)
        {
            var dataDuring = CurrentPlan.DataDuring;
            if (dataDuring == null)
            {
                // With no saved range, every key of SourceDataDuring is preselected.
                dataDuring = new List<int>(CurrentPlan.SourceDataDuring.Keys);
            }


            var newDataDuring = NumberSelectWindow.ShowNumberSelectDaliog(CurrentPlan.SourceDataDuring, dataDuring, CurrentPlan.Description,2, null, "选择" + CurrentPlan.Name + "数据范围", Window.GetWindow(this));
            if (newDataDuring != null)
            {
                // Events are detached so setting the counter's maximum and value does not rerun
                // the plan before the new range is applied.
                DetachEvents();
                UpdatePlanConfig(true,"DataDuring",newDataDuring.ToSplitString(","));
                CurrentPlan.DataDuring = newDataDuring;
                // MaxDMSMCount is read after DataDuring is assigned, so the counter takes the
                // limit for the new range.
                NumericUpDown_DMSMCount.MaxValue = CurrentPlan.MaxDMSMCount;
                if (this.CurrentPlan.CurParameterCopy.DMSMCount > CurrentPlan.MaxDMSMCount)
                {
                    this.CurrentPlan.CurParameterCopy.DMSMCount = CurrentPlan.MaxDMSMCount;
                    this.UpdatePlanParameter(CurrentPlan.CurParameterCopy);
                    NumericUpDown_DMSMCount.Value = CurrentPlan.CurParameterCopy.DMSMCount;
                }
                AttachEvents();
                ExecuteCurrentPlan();
            }

        }

        #region IPage成员
        public void ApplyChangedGlobalInfo()
        {
        }

        public bool IsFrozen { get; set; }
        /// <summary>
        /// Only data-source changes are handled; other notification types are ignored.
        /// </summary>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            if (changeType == GlobalInfoType.DataSourceChange)
            {
                this.OnDataManager_DataSourceChanged();
                return;
            }
        }

        #endregion

        public void Release()
        {
        }
    }
}
