/*
 * A WPF page that shows, for the selected norm, how many draws each possible value has gone
 * without appearing, as a Visifire chart plus a text summary. Draw history from DataManager is
 * trimmed by BackDataCount and sorted newest first in UpdateSourceData; LoadData evaluates the
 * norm over it with NumberFunctionHelper and splits the result into per-value gap runs in
 * _showData; UpdateDataView then draws the chart and text. View options are two-way bound
 * properties that are read lazily from and saved to the user settings node. Global changes that
 * arrive while IsFrozen is set are only flagged and are replayed by ApplyChangedGlobalInfo. Heavy
 * setup waits for the first Loaded event, because _series1 and the norm list exist only after it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System;
using Visifire.Charts;
using ZalvaNex.DataEngine;
using ZalvaNex.Controls;
using System.Linq;
using System.Text;

namespace ZalvaNex.CP.App
{
    public partial class DataNormYiLouPage : UserControl, INotifyPropertyChanged, IPage
    {
        /// <summary>
        /// Node name under which every setting of this page is read and written in
        /// UserLotterySettings.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataNormYiLouPage";

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Null until first read; the getter then restores it from settings, so _normList must
        /// already be filled by UpdateShowNormList.
        /// </summary>
        private LotteryDataNorm _currentNorm;

        public LotteryDataNorm CurrentNorm
        {
            get
            {
                if (_currentNorm == null)
                {
                    // The saved norm name is matched against the current list; if no norm matches,
                    // the first norm is used, and if the list is empty the result stays null.
                    string _currentnormName = CoreClient.Current.UserLotterySettings.GetAttributeValue("CurrentNorm", SETTING_NODE_NAME);
                    //根据规范名找到规范对象
                    _currentNorm = _normList.FirstOrDefault(x => x.Name == _currentnormName);
                    if (_currentNorm == null && _normList.Count > 0)
                    {
                        _currentNorm = _normList[0];
                    }
                    if (_currentNorm != null)
                    {
                        TextBlock_NormName.Text = _currentNorm.Name;
                    }
                }
                return _currentNorm;
            }
            set
            {
                // With a negative ServiceState only norms in the same group as the first norm may
                // be chosen. Any other choice opens the purchase dialog and keeps the old norm.
                // The posted PropertyChanged makes bound views read the unchanged value back.
                if (CoreClient.Current.ServiceState < 0)
                {
                    if (_normList.Count > 0)
                    {
                        if (value.Group != _normList[0].Group)
                        {
                            var window = new ServiceBuyWindow();
                            window.Owner = Window.GetWindow(this);
                            window.ShowDialog();
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                OnPropertyChanged("CurrentNorm");
                            }));
                            return;
                        }
                    }
                }
                // Selecting the same norm again is a no-op, so reselection from the tree does not
                // reload data.
                if (_currentNorm == value)
                    return;
                _currentNorm = value;
                TextBlock_NormName.Text = _currentNorm.Name;
                TreeViewHelper.SelectItem(NormListPresenter, _currentNorm);
                // The name is persisted so the getter can restore this norm on the next start;
                // LoadData then recomputes _showData for it.
                CoreClient.Current.UserLotterySettings.SetAttributeValue("CurrentNorm", value == null ? "" : value.Name, SETTING_NODE_NAME);
                LoadData();
                OnPropertyChanged("CurrentNorm");
            }
        }

        private int _orderType = -1;

        public int OrderType
        {
            get
            {
                // -1 marks "not read yet". The stored value is clamped to the combo box items, so
                // the items must be added before the binding first reads this.
                if (_orderType == -1)
                {
                    var value_string = CoreClient.Current.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value_string))
                    {
                        _orderType = 0;
                    }
                    else
                    {
                        // A non-numeric stored value makes Convert.ToInt32 throw here; an empty
                        // value falls back to 0.
                        _orderType = System.Convert.ToInt32(value_string);
                    }
                    // An out-of-range index, e.g. 5 with two sort options, is reset to 0 and
                    // written back so the bad value is not read again.
                    if (_orderType < 0 || _orderType >= cbx_OrderType.Items.Count)
                    {
                        _orderType = 0;
                        CoreClient.Current.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
                    }
                }
                return _orderType;
            }
            set
            {
                if (_orderType == value)
                    return;
                _orderType = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
                // Only the chart order changes, so the view is redrawn without recomputing
                // _showData.
                UpdateDataViewAsync();
                OnPropertyChanged("OrderType");

            }
        }
        private bool? _show3DChart = null;
        public bool? Show3DChart
        {
            get
            {
                // Reading the value also pushes it into main_chart.View3D, so the chart matches
                // the stored setting once this getter has run through the binding.
                if (!_show3DChart.HasValue)
                {
                    var value_string = CoreClient.Current.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value_string))
                    {
                        _show3DChart = false;
                    }
                    else
                    {
                        _show3DChart = System.Convert.ToBoolean(value_string);
                    }
                    main_chart.View3D = _show3DChart.Value;
                }
                return _show3DChart;
            }
            set
            {
                if (_show3DChart == value)
                    return;
                _show3DChart = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("Show3DChart", _show3DChart.ToString(), SETTING_NODE_NAME);
                main_chart.View3D = value.Value;
                OnPropertyChanged("Show3DChart");
            }
        }
        private bool? _showChartMark = null;
        public bool? ShowChartMark
        {
            get
            {
                // Defaults to true when no value is stored, so labels are shown on first use.
                if (!_showChartMark.HasValue)
                {
                    var value_string = CoreClient.Current.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value_string))
                    {
                        _showChartMark = true;
                    }
                    else
                    {
                        _showChartMark = System.Convert.ToBoolean(value_string);
                    }
                }
                return _showChartMark;
            }
            set
            {
                if (_showChartMark == value)
                    return;
                _showChartMark = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("ShowChartMark", _showChartMark.ToString(), SETTING_NODE_NAME);
                // _series1 is created by InitChartComponent, which runs from Page_Loaded;
                // InitChartComponent reads this property again when it builds the series.
                _series1.LabelEnabled = value;
                OnPropertyChanged("ShowChartMark");
            }
        }

        private int _chartType = -1;

        public int ChartType
        {
            get
            {
                if (_chartType == -1)
                {
                    // Unlike OrderType and Theme, this value is not clamped; ApplyChartType
                    // ignores anything except 0 and 1.
                    _chartType = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("ChartType", 0, SETTING_NODE_NAME);
                }
                return _chartType;
            }
            set
            {
                if (_chartType == value)
                    return;
                _chartType = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("ChartType", _chartType.ToString(), SETTING_NODE_NAME);
                ApplyChartType();
                OnPropertyChanged("ChartType");
            }
        }

        private int _theme = -1;

        public int Theme
        {
            get
            {
                // Read and clamped against the three cbx_themes entries in the same way as
                // OrderType; the constructor adds those entries before ApplyChartTheme first reads
                // this.
                if (_theme == -1)
                {
                    var value_string = CoreClient.Current.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value_string))
                    {
                        _theme = 0;
                    }
                    else
                    {
                        _theme = System.Convert.ToInt32(value_string);
                    }
                    if (_theme < 0 || _theme >= cbx_themes.Items.Count)
                    {
                        _theme = 0;
                        CoreClient.Current.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
                    }
                }
                return _theme;
            }
            set
            {
                if (_theme == value)
                    return;
                _theme = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
                ApplyChartTheme();
                OnPropertyChanged("Theme");
            }
        }

        private int _backDataCount = -1;
        public int BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {
                    // Number of most recent draws to leave out of the statistics; 0 uses the whole
                    // history.
                    _backDataCount = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("BackDataCount", 0, SETTING_NODE_NAME);
                }
                return _backDataCount;
            }
            set
            {
                if (_backDataCount == value)
                    return;
                _backDataCount = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("BackDataCount", _backDataCount.ToString(), SETTING_NODE_NAME);
                // The history is trimmed again first, because LoadData works on _sourceData.
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("BackDataCount");
            }
        }

        /// <summary>
        /// Set by the first Page_Loaded so one-time setup runs once, even if the page is loaded
        /// again after being unloaded.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// These flags record global changes that arrived while IsFrozen was true;
        /// ApplyChangedGlobalInfo acts on them and clears them.
        /// </summary>
        private bool _needUpdateLotteryType = false;
        private bool _needUpdateData = false;
        private bool _needUpdateShowNormList = false;
        /// <summary>
        /// Coalesces redraw requests: every UpdateDataViewAsync call sets it, and only the first
        /// queued callback that still sees it set redraws.
        /// </summary>
        private bool _needUpdateView = false;

        private NumberFunctionHelper _functionHelper; // 计算助手
        private List<LotteryDataNorm> _normList;
        private Dictionary<string, ICollectionView> _groupNormView;
        /// <summary>
        /// Basic norm variables, created once and passed to every NumberFunctionHelper built in
        /// LoadData.
        /// </summary>
        private DataVariable[] _variables = null;
        /// <summary>
        /// Draw vectors ordered by term, newest first, after the BackDataCount most recent draws
        /// are removed.
        /// </summary>
        private List<DataVector[]> _sourceData;
        /// <summary>
        /// Term numbers in the same newest-first order as _sourceData, passed to the trend and
        /// statistics windows.
        /// </summary>
        private List<int> _dataTerm;

        private List<float> _normData = null;

        /// <summary>
        /// For each integer from the norm's MinValue to MaxValue, a list of gap runs. Element 0
        /// counts the _normData entries before that value's first match, and each later element
        /// counts the entries after one match up to the next match or the end.
        /// </summary>
        private Dictionary<int, List<int>> _showData = null;

        private DataSeries _series1;

        public DataNormYiLouPage()
        {
            InitializeComponent();
            // The chart data panel and delay panel are shown only when ServiceState is above 2 or
            // below 0.
            ChartDataPanel.Visibility = DelayPanel.Visibility = CoreClient.Current.ServiceState > 2 || CoreClient.Current.ServiceState < 0 ? Visibility.Visible : Visibility.Collapsed;
            _variables = CoreClient.Current.NormManager.NewBasicNormVariables();
            UpdateSourceData();
            // Items are added before LoadConfig, because the bound getters clamp against
            // Items.Count and would otherwise reset OrderType and Theme to 0.
            cbx_OrderType.Items.Add("按遗漏大小排序");
            cbx_OrderType.Items.Add("按号码大小排序");
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));
            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");
            LoadConfig();
            ShowLatestLotteryNumber();
            ApplyChartTheme();
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// Rebuilds _sourceData and _dataTerm from the full history.
        /// </summary>
        private void UpdateSourceData()
        {
            var lotteryList = CoreClient.Current.DataManager.DataSource;
            // The Take keeps the first Count - BackDataCount entries. Example: 100 draws with
            // BackDataCount 10 keeps the first 90. If the count is not larger than BackDataCount,
            // nothing remains.
            if (lotteryList.Count > BackDataCount)
            {
                lotteryList = lotteryList.Take(lotteryList.Count - BackDataCount).ToList();
            }
            else
            {
                lotteryList = new List<LotteryData>();
            }

            // Both lists are sorted the same way, so index i in _sourceData and in _dataTerm
            // refers to the same draw.
            _sourceData = lotteryList.OrderByDescending(y => y.Term).Select(x => x.Data).ToList();
            _dataTerm = lotteryList.OrderByDescending(y => y.Term).Select(x => x.Term).ToList();
            if (_dataTerm.Count != 0)
            {
                // _dataTerm[0] is the highest term kept, the draw from which gaps are counted
                // back.
                this.tbk_TongjiData.Text = "统计数据：从 " + _dataTerm[0] + " 期开始计算遗漏";
            }
            else
            {
                this.tbk_TongjiData.Text = "统计数据";
            }
        }

        private void ShowLatestLotteryNumber()
        {
            var lotteryList = CoreClient.Current.DataManager.DataSource;
            if (lotteryList.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                return;
            }
            // The last entry of DataSource is taken as the latest draw; this ignores
            // BackDataCount.
            var latestLottery = lotteryList[lotteryList.Count - 1];
            TextBox_LotteryNumber.Text = "期号：" + latestLottery.Term.ToString() + "    开奖号码：" + latestLottery.DataString + "    开奖时间：" + latestLottery.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }


        /// <summary>
        /// Binds each option control two-way to this page, so a user change goes through the
        /// property setter, which saves it and updates the view.
        /// </summary>
        private void LoadConfig()
        {
            Binding binding = new Binding("OrderType");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.cbx_OrderType.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, binding);

            binding = new Binding("BackDataCount");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.input_BackCount.SetBinding(NumberEditor.ValueProperty, binding);

            binding = new Binding("Show3DChart");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.ckb_view3d.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);

            binding = new Binding("ShowChartMark");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.ckb_shownumber.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);

            binding = new Binding("ChartType");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.cbx_ChartType.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, binding);

            binding = new Binding("Theme");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.cbx_themes.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, binding);
        }

        /// <summary>
        /// The norm list is rebuilt before LoadData, because LoadData reads CurrentNorm and that
        /// getter searches _normList.
        /// </summary>
        private void LoadNormConfig()
        {
            UpdateShowNormList();
            LoadData();
        }

        private void UpdateShowNormList()
        {
            // Each call replaces the list and the group views, so a tree built earlier no longer
            // shares items with them.
            _normList = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();
            _groupNormView = new Dictionary<string, ICollectionView>();
            NormListPresenter.Items.Clear();
            // One tree folder per distinct Group value, in order of first appearance; each folder
            // lists its norms through a default collection view.
            foreach (var item in _normList.GroupBy(x => x.Group))
            {
                var groupItem = new RGBTreeViewItem();
                groupItem.Header = item.Key;
                _groupNormView.Add(item.Key, System.Windows.Data.CollectionViewSource.GetDefaultView(item.ToList()));
                GlobalResourceService.BindGlobalResource(groupItem, HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(groupItem, ItemsControl.ItemTemplateProperty, "NormTemplate");
                groupItem.ItemsSource = _groupNormView[item.Key];

                NormListPresenter.Items.Add(groupItem);
            }
            // If the cached CurrentNorm is not in the new list, the first norm is selected in the
            // tree. When the selection changes, NormListPresenter_SelectedItemChanged passes it to
            // the CurrentNorm setter.
            if (!_normList.Contains(CurrentNorm) && _normList.Count > 0)
            {
                TreeViewHelper.SelectItem(NormListPresenter, _normList[0]);
            }
            else
            {
                TreeViewHelper.SelectItem(NormListPresenter, CurrentNorm);
            }
        }

        /// <summary>
        /// 初始化图表组件
        /// </summary>
        private void InitChartComponent()
        {
            // Everything is cleared first so the chart holds exactly one series, _series1, which
            // the other methods update.
            main_chart.Series.Clear();
            main_chart.AxesX.Clear();
            main_chart.AxesY.Clear();
            main_chart.TrendLines.Clear();

            Axis X_axis = new Axis();
            X_axis.TitleFontSize = 12;
            X_axis.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            X_axis.Title = "X：号码";


            Axis Y_axis = new Axis();
            Y_axis.TitleFontSize = 12;
            Y_axis.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            Y_axis.Title = "Y：遗漏值";

            main_chart.AxesX.Add(X_axis);

            main_chart.AxesY.Add(Y_axis);


            _series1 = new DataSeries();
            _series1.LabelEnabled = ShowChartMark;
            // ChartType 0 draws columns; any other value draws a pie here.
            _series1.RenderAs = ChartType == 0 ? RenderAs.Column : RenderAs.Pie;
            main_chart.Series.Add(_series1);
        }

        /// <summary>
        /// Recomputes the norm values and gap runs for CurrentNorm, then redraws. A null norm hides
        /// the chart and disables the toolbar.
        /// </summary>
        private void LoadData()
        {
            if (CurrentNorm == null)
            {
                _normData = null;
                _showData = null;
            }
            else
            {
                // The norm's expression is evaluated over the newest-first _sourceData, and
                // GetData yields one float per evaluated entry.
                _functionHelper = new NumberFunctionHelper(CoreClient.Current.NormManager.GetActualExpression(CurrentNorm), this._variables, _sourceData);
                _normData = _functionHelper.GetData();
            }

            if (CurrentNorm != null)
            {
                // Casting truncates fractional bounds; each integer in the inclusive range gets
                // its own gap list.
                var start = (int)CurrentNorm.MinValue;
                var end = (int)CurrentNorm.MaxValue;

                _showData = new Dictionary<int, List<int>>(end - start + 1);
                for (int i = start; i <= end; i++)
                {
                    _showData.Add(i, new List<int> { 0 });
                }

                // Each value either starts a new run for the key it equals or extends the current
                // run of every other key. Example: values [3,5,3,7] with keys 3..7 give key 3
                // [0,1,0], key 5 [1,2], key 4 [4]. A value matching no key extends every list.
                foreach (float num in _normData)
                {
                    float thisnum = (float)num;
                    foreach (var kp in _showData)
                    {
                        if (thisnum == kp.Key)
                        {
                            kp.Value.Add(0);
                        }
                        else
                        {
                            kp.Value[kp.Value.Count - 1]++;
                        }
                    }
                }
            }
            ShowDataView();
            // Reads _showData after the redraw is queued; the chart is shown only when a norm is
            // selected.
            chartPanel.Visibility = this._showData == null ? Visibility.Collapsed : Visibility.Visible;
            ContentControl_ToolBar.IsEnabled = this._showData != null;
        }

        private void ShowDataView()
        {
            UpdateDataViewAsync();
        }

        /// <summary>
        /// Fills _series1 and TextBox_Result from _showData; CurrentNorm must be non-null whenever
        /// _showData is, since its Map is read.
        /// </summary>
        private void UpdateDataView()
        {
            _series1.DataPoints.Clear();
            if (this._showData != null)
            {
                var resultList = this._showData;
                var detailedResult = new StringBuilder("\n遗漏详情：");
                // OrderType 0 sorts by first gap length, largest first; otherwise by value
                // ascending.
                foreach (var subgp in OrderType == 0 ? resultList.OrderByDescending(subgp => subgp.Value[0]) : resultList.OrderBy(subgp => subgp.Key))
                {
                    var dataPoint = new Visifire.Charts.DataPoint();
                    dataPoint.YValue = (double)subgp.Value[0];

                    // The value is zero-padded to the lottery's number length, e.g. key 7 with
                    // length 2 gives "07"; a Map entry for the key replaces that label.
                    string axisXLabel = subgp.Key.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen);
                    if (CurrentNorm.Map != null)
                    {
                        if (CurrentNorm.Map.ContainsKey(subgp.Key))
                        {
                            axisXLabel = CurrentNorm.Map[subgp.Key];
                        }
                    }
                    dataPoint.AxisXLabel = axisXLabel;
                    _series1.DataPoints.Add(dataPoint);

                    detailedResult.Append(axisXLabel).Append(":").Append(subgp.Value[0]).Append("  ");
                }

                var resultBuilder = new StringBuilder("遗漏值从大到小排序：");
                var total = 0;
                // The summary line always lists values by first gap, largest first, whatever
                // OrderType is.
                foreach (var subgp in resultList.OrderByDescending(subgp => subgp.Value[0]))
                {
                    var key = subgp.Key.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen);
                    if (CurrentNorm.Map != null)
                    {
                        if (CurrentNorm.Map.ContainsKey(subgp.Key))
                        {
                            key = CurrentNorm.Map[subgp.Key];
                        }
                    }
                    resultBuilder.Append(key).Append(" ");
                    total += subgp.Value[0];
                }
                resultBuilder.Append("\n平均遗漏值：");
                // Integer division: first gaps totalling 17 over 5 values show an average of 3.
                resultBuilder.Append(total / resultList.Count);
                this.TextBox_Result.Text = resultBuilder.ToString() + detailedResult.ToString();
            }
        }

        /// <summary>
        /// Queues the redraw on the dispatcher, so several calls in one pass redraw only once,
        /// using the Animated value of the first callback that runs.
        /// </summary>
        private void UpdateDataViewAsync(bool Animated = true)
        {
            _needUpdateView = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_needUpdateView)
                {
                    _needUpdateView = false;
                    main_chart.AnimatedUpdate = Animated;
                    UpdateDataView();
                }
            }));
        }

        private void ApplyChartTheme()
        {
            // Theme indexes 0 to 2 map to the chart's three theme names; other values leave the
            // chart theme unchanged.
            switch (Theme)
            {
                case 0:
                    this.main_chart.Theme = "Theme1";
                    break;
                case 1:
                    this.main_chart.Theme = "Theme2";
                    break;
                case 2:
                    this.main_chart.Theme = "Theme3";
                    break;
                default:
                    break;
            }
        }

        private void ApplyChartType()
        {
            // Only the series render mode changes; the data points are kept.
            switch (ChartType)
            {
                case 0:
                    _series1.RenderAs = RenderAs.Column;
                    break;
                case 1:
                    _series1.RenderAs = RenderAs.Pie;
                    break;
                default:
                    break;
            }
        }

        #region 事件


        private void OnCurrent_CurrentPlayTypeChanged()
        {
            // While the page is frozen the norm list is not rebuilt; the flag defers it to
            // ApplyChangedGlobalInfo.
            if (IsFrozen)
            {
                _needUpdateLotteryType = true;
            }
            else
            {
                UpdateShowNormList();
            }
        }

        private void OnDataManager_DataSourceChanged()
        {
            // The latest draw text is refreshed even while frozen; only the statistics are
            // deferred.
            ShowLatestLotteryNumber();
            if (IsFrozen)
            {
                _needUpdateData = true;
            }
            else
            {
                UpdateSourceData();
                LoadData();
            }
        }

        private void OnNormManager_NormsCollectionChanged()
        {
            if (IsFrozen)
            {
                _needUpdateShowNormList = true;
            }
            else
            {
                UpdateShowNormList();
            }
        }
        #endregion

        #region UI事件
        private void NormListPresenter_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Folder nodes are skipped, so only a norm item changes CurrentNorm.
            if (NormListPresenter.SelectedItem == null)
                return;
            if (NormListPresenter.SelectedItem is TreeViewItem)
                return;
            CurrentNorm = NormListPresenter.SelectedItem as LotteryDataNorm;
        }

        Window _parentWindow = null;
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow is resolved on every load, and the handler attached here is removed
            // again in Page_Unloaded.
            _parentWindow = Window.GetWindow(this);
            _parentWindow.StateChanged += _parentWindow_StateChanged;

            if (_isLoaded)
                return;
            _isLoaded = true;
            // Deferred so the template is applied first. InitChartComponent runs before
            // LoadNormConfig because UpdateDataView needs _series1.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                InitChartComponent();
                ShowLatestLotteryNumber();
                UpdateSourceData();
                LoadNormConfig();
            }));
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.StateChanged -= _parentWindow_StateChanged;
                _parentWindow = null;
            }
        }

        /// <summary>
        /// Hides the chart and shows it again in two separate dispatcher passes, with a layout
        /// update in each, forcing the chart to be laid out again after the window state changes.
        /// </summary>
        void _parentWindow_StateChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                main_chart.Visibility = System.Windows.Visibility.Hidden;
                main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    main_chart.Visibility = System.Windows.Visibility.Visible;
                    main_chart.UpdateLayout();
                }));
            }));
        }
        #endregion

        #region INotifyPropertyChanged
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion

        #region IPage Members

        public bool IsFrozen { get; set; }


        /// <summary>
        /// Replays changes deferred while frozen. The norm list is rebuilt once, even when both
        /// list flags are set, and before the data reload.
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
            if (_needUpdateLotteryType || _needUpdateShowNormList)
            {
                _needUpdateLotteryType = false;
                _needUpdateShowNormList = false;
                UpdateShowNormList();
            }
            if (_needUpdateData)
            {
                _needUpdateData = false;
                UpdateSourceData();
                LoadData();
            }
        }

        /// <summary>
        /// Has no work to do; the window handler is detached in Page_Unloaded.
        /// </summary>
        public void Release()
        {
        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Notifications before the first load are dropped; Page_Loaded builds everything from
            // current state anyway.
            if (!_isLoaded)
                return;
            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.CurrentPlayTypeChange:
                    OnCurrent_CurrentPlayTypeChanged();
                    break;
                case GlobalInfoType.NormsCollectionChange:
                    OnNormManager_NormsCollectionChanged();
                    break;

                default:
                    break;
            }
        }

        #endregion

        private void Button_ZouShi_Click(object sender, RoutedEventArgs e)
        {
            // Builds a string-keyed copy of the gap runs for the trend window, sharing the same
            // List<int> instances with _showData.
            var dataDic = new Dictionary<string, List<int>>(_showData.Count);
            var l = (int)CurrentNorm.MaxValue;
            // The padding width is the digit count of MaxValue, e.g. 33 gives 2 and key 5 becomes
            // "05". This differs from the NumberStringLen used in the chart labels.
            var length = l.ToString().Length;
            if (CurrentNorm.Map == null)
            {
                foreach (var kp in _showData)
                {
                    dataDic.Add(kp.Key.ToString("D" + length), kp.Value);
                }
            }
            else
            {
                foreach (var kp in _showData)
                {
                    string origiNum;
                    // Map labels become keys, so they must be distinct; Dictionary.Add throws on a
                    // repeated key.
                    if (CurrentNorm.Map.TryGetValue(kp.Key, out origiNum))
                    {
                        dataDic.Add(origiNum, kp.Value);
                    }
                    else
                    {
                        dataDic.Add(kp.Key.ToString("D" + length), kp.Value);
                    }
                }
            }

            DataYiLouZouShiWindow window = new DataYiLouZouShiWindow();
            window.LoadConfig(CurrentNorm.Name + " 走势分析", dataDic, _dataTerm);
            window.Owner = _parentWindow;
            window.ShowDialog();

        }

        private void Button_TongJi_Click(object sender, RoutedEventArgs e)
        {
            DataYiLouTongJiWindow window = new DataYiLouTongJiWindow();
            // The statistics window receives _showData itself, keyed by integer, together with the
            // newest-first terms.
            window.LoadConfig(this.CurrentNorm.Name + " 统计分析", this._showData, _dataTerm);
            window.Owner = _parentWindow;
            window.ShowDialog();
        }

        private void Button_ExportImage_Click(object sender, RoutedEventArgs e)
        {
            // The export is handled by the chart control itself.
            this.main_chart.Export();
        }
    }
}
