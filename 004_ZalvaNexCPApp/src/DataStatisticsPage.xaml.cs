/*
 * Drives a statistics page that evaluates the selected norm's expression over the most recent rows
 * of the lottery data source and charts how often each resulting value occurs. Each user setting
 * is a property that loads lazily from the user settings node on first read, writes back on change
 * and is two-way bound to a toolbar control. Its setter then triggers either a full recompute
 * (LoadData) or only a redraw. LoadData computes the raw value list, ShowDataView derives two more
 * lists from it, and UpdateDataViewAsync queues one coalesced redraw that groups the chosen list
 * into chart points. The chart and norm tree are built only after the first Loaded event. Changes
 * from the global managers that arrive while the page is hidden are recorded as flags and replayed
 * in ApplyChangedGlobalInfo.
 */
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;
using Visifire.Charts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 数据统计UserControl
    /// </summary>
    public partial class DataStatisticsPage : UserControl, INotifyPropertyChanged ,IPage
    {
        #region 配置定义

        /// <summary>
        /// -1 marks the value as not yet read from settings; the getter replaces it on first
        /// access.
        /// </summary>
        private int _statisticsType = -1;
        public int StatisticsType
        {
            get
            {
                if (_statisticsType == -1)
                {
                    _statisticsType = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("StatisticsType", 0, SETTING_NODE_NAME);
                    // The stored index is checked against the combo box items, so the items must
                    // exist before the first read; the constructor adds them before LoadConfig
                    // binds. An out-of-range value, for example 5 with three items, falls back to
                    // 0 and is written back to settings.
                    if (_statisticsType < 0 || _statisticsType >= cbx_StatisticsType.Items.Count)
                    {
                        _statisticsType = 0;
                        CoreClient.Current.UserLotterySettings.SetAttributeValue("StatisticsType", _statisticsType.ToString(), SETTING_NODE_NAME);
                    }
                }
                return _statisticsType;
            }
            set
            {
                if (_statisticsType == value)
                    return;

                _statisticsType = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("StatisticsType", _statisticsType.ToString(), SETTING_NODE_NAME);

                // Only a redraw is queued: the three value lists are already computed, so
                // switching statistics type just picks another list in UpdateDataView.
                UpdateDataViewAsync();

                // The title suffix is the text of the newly selected item, so value is used
                // directly as an index into the combo box items.
                ShowtDataTitle(cbx_StatisticsType.Items[value].ToString());

                OnPropertyChanged("StatisticsType");
            }
        }
        private int _orderType = -1;
        public int OrderType
        {
            get
            {
                if (_orderType == -1)
                {
                    string strOrder = CoreClient.Current.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    // A missing or blank setting gives 0; a non-numeric stored value makes
                    // Convert.ToInt32 throw.
                    if (string.IsNullOrWhiteSpace(strOrder))
                        _orderType = 0;
                    else
                        _orderType = Convert.ToInt32(strOrder);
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
                // Ordering is applied inside UpdateDataView, so a redraw is enough and no
                // recompute is needed.
                UpdateDataViewAsync();
                OnPropertyChanged("OrderType");
            }
        }

        private bool? _show3DChart = null;
        public bool? Show3DChart
        {
            get
            {
                if (_show3DChart == null)
                {
                    string str3DChart = CoreClient.Current.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(str3DChart))
                        _show3DChart = false;
                    else
                        _show3DChart = Convert.ToBoolean(str3DChart);

                    // The first read also pushes the stored value to the chart; this happens when
                    // the two-way binding in LoadConfig reads the property.
                    main_chart.View3D = _show3DChart.Value;
                }
                return _show3DChart;
            }
            set
            {
                if (_show3DChart == value)
                    return;
                _show3DChart = value;
                // Stored as the text of the bool? value ("True" or "False"), which
                // Convert.ToBoolean reads back in the getter.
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
                if (_showChartMark == null)
                {
                    string strShowNumber = CoreClient.Current.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    // Unlike the 3D setting, a missing value defaults to showing labels.
                    if (string.IsNullOrWhiteSpace(strShowNumber))
                        _showChartMark = true;
                    else
                        _showChartMark = Convert.ToBoolean(strShowNumber);
                }
                return _showChartMark;
            }
            set
            {
                if (_showChartMark == value)
                    return;
                _showChartMark = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("ShowChartMark", _showChartMark.ToString(), SETTING_NODE_NAME);
                // _series1 is created in InitChartComponent, which runs after the first Loaded
                // event and also copies this property into the new series.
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
                    // Not range-checked here; InitChartComponent renders any value other than 0 as
                    // a pie, while ApplyChartType leaves the series unchanged for values outside 0
                    // and 1.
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

                // Changes the render mode of the existing series in place rather than rebuilding
                // the chart.
                ApplyChartType();
                OnPropertyChanged("ChartType");
            }
        }
        private int _theme = -1;
        public int Theme
        {
            get
            {
                if (_theme == -1)
                {
                    string strTheme = CoreClient.Current.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(strTheme))
                        _theme = 0;
                    else
                        _theme = Convert.ToInt32(strTheme);
                    // Checked against the three theme items added in the constructor; an
                    // out-of-range value resets to 0 and is saved.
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

        private int _dataDuring = -1;
        public int DataDuring
        {
            get
            {
                // Defaults to 50 rows when no setting exists; the value is bounded only by
                // input_During.MaxValue in the editor, not here.
                if (_dataDuring == -1)
                    _dataDuring = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("DataDuring", 50, SETTING_NODE_NAME);
                return _dataDuring;
            }
            set
            {
                if (_dataDuring == value)
                    return;
                _dataDuring = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("DataDuring", _dataDuring.ToString(), SETTING_NODE_NAME);

                // Unlike the display settings, changing the row count needs a full recompute,
                // because the window of source rows fed to the expression changes.
                LoadData();
                OnPropertyChanged("DataDuring");
            }
        }

        private LotteryDataNorm _currentNorm = null;
        public LotteryDataNorm CurrentNorm
        {
            get
            {
                if (_currentNorm == null)
                {
                    // Resolves the saved norm name against _normList, which UpdateShowNormList
                    // fills. If no norm has that name, the first norm is used; with an empty list
                    // the field stays null and the next read tries again.
                    string _currentnormName = CoreClient.Current.UserLotterySettings.GetAttributeValue("CurrentNorm", SETTING_NODE_NAME);
                    _currentNorm = _normList.FirstOrDefault(x => x.Name == _currentnormName);
                    if (_currentNorm == null && _normList.Count > 0)
                    {
                        _currentNorm = _normList[0];
                    }
                    // The field is assigned before ShowtDataTitle runs, so that method's own read
                    // of CurrentNorm returns the cached norm instead of reloading it.
                    if (_currentNorm != null)
                        ShowtDataTitle("");
                }
                return _currentNorm;
            }
            set
            {
                // With a negative ServiceState, choosing a norm outside the group "基础系列" opens
                // ServiceBuyWindow modally and keeps the old norm. The deferred PropertyChanged
                // lets listeners read the unchanged value back after the current selection event
                // has finished.
                if (CoreClient.Current.ServiceState < 0 && value.Group != "基础系列")
                {
                    var w = new ServiceBuyWindow() { Owner = Window.GetWindow(this) };
                    w.ShowDialog();
                    this.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged("CurrentNorm"); }));
                    return;
                }
                // This equality check also ends recursion: SelectItem below raises
                // SelectedItemChanged, which assigns the same norm back here and returns.
                if (_currentNorm == value)
                    return;
                _currentNorm = value;
                ShowtDataTitle("");
                NormListPresenter.SelectItem(_currentNorm);
                // A null norm is saved as an empty name.
                CoreClient.Current.UserLotterySettings.SetAttributeValue("CurrentNorm", value == null ? "" : value.Name, SETTING_NODE_NAME);

                LoadData();
                OnPropertyChanged("CurrentNorm");
            }
        }
        #endregion 配置定义

        #region 全局常量定义
        /// <summary>
        /// Settings node under which every property of this page is read and written.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataStatistics";
        #endregion 全局常量定义

        #region 构造与初始化

        /// <summary>
        /// 初始化 DataStatisticsPage 类的新实例。
        /// </summary>
        public DataStatisticsPage()
        {
            InitializeComponent();
            // The extra panels are shown only when ServiceState is above 2 or below 0. The same
            // range selects the full title in ShowtDataTitle and the statistics-type switch in
            // UpdateDataView.
            ProFunctionPanel.Visibility = CoreClient.Current.ServiceState > 2 || CoreClient.Current.ServiceState < 0 ? Visibility.Visible : System.Windows.Visibility.Collapsed;
            ChartDataPanel.Visibility = CoreClient.Current.ServiceState > 2 || CoreClient.Current.ServiceState < 0 ? Visibility.Visible : System.Windows.Visibility.Collapsed;
            this._variables = CoreClient.Current.NormManager.NewBasicNormVariables();
            // Snapshot of the data vectors; it is refreshed only in DataManager_DataSourceChanged
            // and ApplyChangedGlobalInfo, not read live.
            this._sourceData = CoreClient.Current.DataManager.DataSource.Select(x => x.Data).ToList();
            // Caps the row-count editor at the number of rows available at construction.
            this.input_During.MaxValue = CoreClient.Current.DataManager.DataSource.Count;
            this.cbx_StatisticsType.Items.Add("原始统计");
            this.cbx_StatisticsType.Items.Add("振幅统计");
            this.cbx_StatisticsType.Items.Add("遗漏统计");
            this.cbx_OrderType.Items.Add("按比例大小排序");
            this.cbx_OrderType.Items.Add("按数字大小排序");

            this.cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            this.cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));

            this.cbx_themes.Items.Add("主题1");
            this.cbx_themes.Items.Add("主题2");
            this.cbx_themes.Items.Add("主题3");
            // Bindings are set after the combo box items exist, because the getters they trigger
            // validate indexes against those items.
            LoadConfig();
            ShowLatestLotteryNumber();
            // Applies the theme read through the Theme getter; no series exists yet at this point.
            ApplyChartTheme();

            // Chart building and norm loading wait for Loaded; see Page_Loaded.
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// Builds the heading as the norm name plus a suffix. With ServiceState 0 to 2 only the
        /// name is shown. Otherwise a non-empty extend is appended; failing that, the selected
        /// statistics type text is appended. With nothing selected, the heading keeps its previous
        /// text.
        /// </summary>
        private void ShowtDataTitle(string extend = "")
        {
            string normName = CurrentNorm != null ? CurrentNorm.Name : "";
            if (CoreClient.Current.ServiceState <= 2 && CoreClient.Current.ServiceState >= 0)
            {
                TextBlock_NormName.Text = normName;
                return;
            }
            else if (!string.IsNullOrEmpty(extend))
            {
                TextBlock_NormName.Text = normName + " " + extend;
                return;
            }

            if (cbx_StatisticsType.SelectedItem != null)
                TextBlock_NormName.Text = normName + " " + cbx_StatisticsType.SelectedItem.ToString();
        }

        private void ShowLatestLotteryNumber()
        {
            var dataSource = CoreClient.Current.DataManager.DataSource;
            if (dataSource.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                return;
            }
            // The last entry is treated as the latest draw; its date is formatted with the zh-cn
            // culture regardless of the system culture.
            var nowLottery = dataSource[dataSource.Count - 1];
            TextBox_LotteryNumber.Text = "期号：" + nowLottery.Term.ToString() + "    开奖号码：" + nowLottery.DataString
              + "    开奖时间：" + nowLottery.TermDate.ToString(new CultureInfo("zh-cn"));
        }

        /// <summary>
        /// 在页面开始进行前台与后台数据直接的绑定。
        /// </summary>
        private void LoadConfig()
        {
            // Each two-way binding reads its property once now, which triggers the lazy load from
            // settings, and later routes user edits into the setters.
            this.input_During.SetBinding(NumberEditor.ValueProperty, new Binding("DataDuring") { Source = this, Mode = BindingMode.TwoWay });
            this.cbx_StatisticsType.SetBinding(Selector.SelectedIndexProperty, new Binding("StatisticsType") { Source = this, Mode = BindingMode.TwoWay });
            this.cbx_OrderType.SetBinding(Selector.SelectedIndexProperty, new Binding("OrderType") { Source = this, Mode = BindingMode.TwoWay });
            this.ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, new Binding("Show3DChart") { Source = this, Mode = BindingMode.TwoWay });
            this.ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, new Binding("ShowChartMark") { Source = this, Mode = BindingMode.TwoWay });
            this.cbx_ChartType.SetBinding(Selector.SelectedIndexProperty, new Binding("ChartType") { Source = this, Mode = BindingMode.TwoWay });
            this.cbx_themes.SetBinding(Selector.SelectedIndexProperty, new Binding("Theme") { Source = this, Mode = BindingMode.TwoWay });
        }

        private void LoadNormConfig()
        {
            UpdateShowNormList();
            // Called here as well because selecting a norm that is already current returns early
            // in the CurrentNorm setter and would not reload the data.
            LoadData();
        }

        private List<LotteryDataNorm> _normList;
        private Dictionary<string, System.ComponentModel.ICollectionView> _groupNormView;
        private void UpdateShowNormList()
        {
            // Rebuilds the tree from scratch: one folder item per distinct Group, each holding a
            // default collection view over that group's norms in list order.
            this._normList = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();
            this._groupNormView = new Dictionary<string, ICollectionView>();
            this.NormListPresenter.Items.Clear();
            foreach (var pair in _normList.GroupBy(x => x.Group))
            {
                var item = new RGBTreeViewItem() { Header = pair.Key };
                // GroupBy keys are distinct, so Add cannot meet a duplicate key within one
                // rebuild; the dictionary is replaced on each call.
                _groupNormView.Add(pair.Key, CollectionViewSource.GetDefaultView(pair.ToList()));
                GlobalResourceService.BindGlobalResource(item, TreeViewItem.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(item, TreeViewItem.ItemTemplateProperty, "NormTemplate");
                item.ItemsSource = _groupNormView[pair.Key];
                this.NormListPresenter.Items.Add(item);
            }
            // Reading CurrentNorm here may load it from settings against the new list. If the
            // current norm is not in the list, the first norm is selected, which passes through
            // SelectedItemChanged and the CurrentNorm setter into LoadData.
            if (!_normList.Contains(CurrentNorm) && _normList.Count != 0)
                NormListPresenter.SelectItem(_normList[0]);
            else
                NormListPresenter.SelectItem(CurrentNorm);
        }

        /// <summary>
        /// 控件初始化程序代码
        /// </summary>
        private void InitChartComponent()
        {
            // Clears all series, axes and trend lines so that a repeated call starts from an empty
            // chart and still ends with a single series.
            this.main_chart.Series.Clear();
            this.main_chart.AxesX.Clear();
            this.main_chart.AxesY.Clear();
            this.main_chart.TrendLines.Clear();
            Visifire.Charts.Axis axisKeys = new Visifire.Charts.Axis()
            {
                TitleFontSize = 12,
                TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0)),
                Title = "X：数值"
            };
            Visifire.Charts.Axis axisValues = new Visifire.Charts.Axis()
            {
                TitleFontSize = 12,
                TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0)),
                Title = "Y：数值出现次数"
            };

            this.main_chart.AxesX.Add(axisKeys);
            this.main_chart.AxesY.Add(axisValues);

            // The one series that UpdateDataView fills; ChartType 0 gives columns, any other value
            // a pie, and labels follow ShowChartMark.
            _series1 = new Visifire.Charts.DataSeries()
            {
                LabelEnabled = ShowChartMark,
                RenderAs = ChartType == 0 ? RenderAs.Column : RenderAs.Pie
            };
            this.main_chart.Series.Add(_series1);
        }
        #endregion 构造与初始化

        /// <summary>
        /// One entry per source row holding that row's data vectors, in data source order.
        /// </summary>
        private List<DataVector[]> _sourceData;
        private NumberFunctionHelper _functionHelper;
        private DataVariable[] _variables;
        private Visifire.Charts.DataSeries _series1;

        /// <summary>
        /// _showData1 holds one expression value per row; _showData2 and _showData3 are derived
        /// from it in ShowDataView and have the same length.
        /// </summary>
        private List<float> _showData1;
        private List<float> _showData2;
        private List<float> _showData3;

        /// <summary>
        /// Recomputes the raw values for the current norm, derives the other lists and queues a
        /// redraw. The chart panel and toolbar are then shown or disabled depending on whether any
        /// data exists.
        /// </summary>
        private void LoadData()
        {
            if (CurrentNorm == null)
            {
                _showData1 = null;
            }
            else
            {
                // Only the last DataDuring rows are passed: with 200 rows and DataDuring 50,
                // Skip(150) keeps rows 150 to 199. If DataDuring exceeds the row count, the
                // negative skip keeps every row.
                this._functionHelper = new NumberFunctionHelper(
                CoreClient.Current.NormManager.GetActualExpression(CurrentNorm),
                this._variables,
                _sourceData.Skip(_sourceData.Count - DataDuring).ToList(),
                null);
                _showData1 = _functionHelper.GetData();
            }
            ShowDataView();

            this.chartPanel.Visibility = (_showData1 == null ? Visibility.Collapsed : Visibility.Visible);
            this.ContentControl_ToolBar.IsEnabled = !(_showData1 == null);
        }
        /// <summary>
        /// For each position, records how many entries lie between it and the previous equal value,
        /// or its own index when the value has not appeared before; the first entry is 0. Example:
        /// [3,5,3,3,7] gives [0,1,1,0,4]. The 3 at index 2 finds a 3 at index 0, so it stores 2-1-0
        /// = 1.
        /// </summary>
        private List<float> Getyiloudata(List<float> exps)
        {
            if (exps == null)
                return null;
            List<float> newexps = new List<float>(exps.Count);
            if (exps.Count != 0)
                newexps.Add(0);
            for (int i = 1; i < exps.Count; i++)
            {
                float current = exps[i];
                bool found = false;
                // Scans backwards so the nearest earlier match wins; the nested scan makes this
                // quadratic in the row count.
                for (int j = i - 1; j > -1; j--)
                {
                    if (exps[j] == current)
                    {
                        newexps.Add(i - 1 - j);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    newexps.Add(i);
                }
            }
            return newexps;
        }

        /// <summary>
        /// Returns the absolute difference between each value and the one before it, with 0 for the
        /// first entry. Example: [3,5,3,3,7] gives [0,2,2,0,4]. A null input yields null and an
        /// empty input yields an empty list.
        /// </summary>
        private List<float> Getzhenfudata(List<float> exps)
        {
            if (exps == null)
                return null;

            List<float> newexps = new List<float>(exps.Count);
            if (exps.Count != 0)
                newexps.Add(0);
            for (int i = 1; i < exps.Count; i++)
            {
                float current = exps[i];
                newexps.Add(Math.Abs(current - exps[i - 1]));
            }
            return newexps;
        }

        private void ShowDataView()
        {
            // Null raw data also clears the derived lists, so no stale values remain for
            // UpdateDataView.
            if (_showData1 == null)
            {
                _showData2 = null;
                _showData3 = null;
            }
            else
            {
                _showData2 = Getzhenfudata(_showData1);
                _showData3 = Getyiloudata(_showData1);
            }
            UpdateDataViewAsync();
        }
        /// <summary>
        /// Groups the chosen list by value and adds one point per distinct value, with its
        /// occurrence count as Y. It needs _series1 from InitChartComponent, since it clears the
        /// series first.
        /// </summary>
        private void UpdateDataView()
        {
            _series1.DataPoints.Clear();
            if (_showData1 != null)
            {
                List<float> expvalues = _showData1;
                // When ServiceState is 0 to 2, the raw list is charted whatever StatisticsType
                // holds.
                if (CoreClient.Current.ServiceState > 2 || CoreClient.Current.ServiceState < 0)
                {
                    switch (StatisticsType)
                    {
                        case 0: expvalues = _showData1; break;
                        case 1: expvalues = _showData2; break;
                        case 2: expvalues = _showData3; break;
                        // An unknown statistics type leaves the chart empty, since the points were
                        // already cleared.
                        default: return;
                    }
                }
                IEnumerable<IGrouping<float, float>> gdatas = null;
                // OrderType 0 sorts groups by count ascending; any other value sorts by the value
                // itself. For [0,1,1,0,4] with type 0 the points are 4 (count 1), then 0 and 1
                // (count 2 each) in first-appearance order, because OrderBy is stable.
                if (OrderType == 0)
                    gdatas = expvalues.GroupBy(subf => subf).OrderBy(subgp => subgp.Count());
                else
                    gdatas = expvalues.GroupBy(subf => subf).OrderBy(subgp => subgp.Key);
                foreach (var gdata in gdatas)
                {
                    var point = new Visifire.Charts.DataPoint();
                    point.YValue = gdata.Count();
                    // Map labels apply only when StatisticsType is 0; in every other case the X
                    // label is the number's own text.
                    if (StatisticsType == 0  && CurrentNorm.Map != null && CurrentNorm.Map.ContainsKey(gdata.Key))
                        point.AxisXLabel = this.CurrentNorm.Map[gdata.Key];
                    else
                        point.AxisXLabel = gdata.Key.ToString();

                    _series1.DataPoints.Add(point);
                }
            }
        }

        #region INotifyPropertyChanged 成员

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by each request and cleared by the first queued callback that runs. Several requests
        /// made before the dispatcher reaches them therefore produce one redraw, and the later
        /// callbacks find the flag false and do nothing.
        /// </summary>
        private bool _needUpdateView = false;

        /// <summary>
        /// 异步触发图标刷新
        /// </summary>
        /// <param name="Animated">是否启用动画效果</param>
        private void UpdateDataViewAsync(bool Animated = true)
        {
            _needUpdateView = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_needUpdateView)
                {
                    _needUpdateView = false;
                    // The animation flag applies to this redraw; every caller in this class uses
                    // the default true.
                    this.main_chart.AnimatedUpdate = Animated;
                    UpdateDataView();
                }
            }));
        }

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        private Window _parentWindow = null;
        private bool _isLoaded = false;
        /// <summary>
        /// Only the window subscription is undone here; the manager handlers added in Page_Loaded
        /// stay attached and flag pending work while the page is hidden.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.StateChanged -= _parentWindow_StateChanged;
                _parentWindow = null;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is looked up and subscribed on every load, pairing with the removal in
            // Page_Unloaded.
            _parentWindow = Window.GetWindow(this);
            _parentWindow.StateChanged += new EventHandler(_parentWindow_StateChanged);

            // The rest runs once per instance, so manager events are subscribed only once however
            // often the page is loaded.
            if (_isLoaded)
                return;
            _isLoaded = true;

            CoreClient.Current.LotteryManager.CurrentPlayTypeChanged += Current_CurrentPlayTypeChanged;
            CoreClient.Current.DataManager.DataSourceChanged += DataManager_DataSourceChanged;
            CoreClient.Current.NormManager.NormsCollectionChanged += NormManager_NormsCollectionChanged;

            // Deferred through the dispatcher so that chart setup and norm loading run after the
            // current Loaded handling. InitChartComponent must come first because loading data
            // redraws into _series1.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.InitChartComponent();
                this.LoadNormConfig();
            }));
        }

        /// <summary>
        /// Hides the chart and lays it out, then shows it again on a later dispatcher pass, so each
        /// window state change lays the chart out twice.
        /// </summary>
        void _parentWindow_StateChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.main_chart.Visibility = Visibility.Hidden;
                this.main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.main_chart.Visibility = Visibility.Visible;
                    this.main_chart.UpdateLayout();
                }));
            }));
        }

        private bool _needUpdateLotteryType = false;
        void Current_CurrentPlayTypeChanged(object sender, RGBValueChangedEventArgs e)
        {
            // While hidden, the change is only flagged; ApplyChangedGlobalInfo rebuilds the list
            // later.
            if (!this.IsVisible)
            {
                _needUpdateLotteryType = true;
                return;
            }
            UpdateShowNormList();
        }

        private bool _needUpdateData = false;
        void DataManager_DataSourceChanged(object sender, RGBEventArgs e)
        {
            // The latest-draw text is updated even while hidden; only the recompute is deferred.
            ShowLatestLotteryNumber();
            if (!this.IsVisible)
            {
                _needUpdateData = true;
                return;
            }
            // Takes a fresh snapshot before recomputing, since _sourceData does not follow the
            // data source by itself.
            this._sourceData = CoreClient.Current.DataManager.DataSource.Select(x => x.Data).ToList();
            LoadData();
        }
        private bool _needUpdateShowNormList = false;
        void NormManager_NormsCollectionChanged(object sender, EventArgs e)
        {
            // While hidden, only a flag is set; ApplyChangedGlobalInfo rebuilds the tree later.
            if (!this.IsVisible)
            {
                _needUpdateShowNormList = true;
                return;
            }
            UpdateShowNormList();
        }

        /// <summary>
        /// 应用数据图样式到图标
        /// </summary>
        private void ApplyChartTheme()
        {
            // Indexes 0 to 2 select the three chart themes; any other value keeps the current
            // theme.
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

        /// <summary>
        /// 应用数据图表类型到图标
        /// </summary>
        private void ApplyChartType()
        {
            // Changes the render mode of _series1 in place; values other than 0 and 1 leave it as
            // it is.
            switch (ChartType)
            {
                case 0:
                    this._series1.RenderAs = RenderAs.Column;
                    break;
                case 1:
                    this._series1.RenderAs = RenderAs.Pie;
                    break;
                default:
                    break;
            }
        }

        #region 事件响应
        /// <summary>
        /// 启动数据视图管理对话框
        /// </summary>
        private void Button_NormManage_Click(object sender, RoutedEventArgs e)
        {
            // Modal dialog; this method does not reload the norm list after it closes.
            var dialog = new DataNormEditWindow() { Owner = System.Windows.Window.GetWindow(this) };
            dialog.ShowDialog();
        }

        private void NormListPresenter_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.NormListPresenter.SelectedItem == null)
                return;

            // Group folders are TreeViewItem instances and are skipped, so only norm entries reach
            // the CurrentNorm setter.
            if (this.NormListPresenter.SelectedItem is TreeViewItem)
                return;
            CurrentNorm = this.NormListPresenter.SelectedItem as LotteryDataNorm;
        }
        #endregion 事件响应

        #region

        /// <summary>
        /// Replays work flagged while the page was hidden. Play type and norm collection changes
        /// both need only a list rebuild, so one call clears both flags. A pending data change
        /// takes a fresh snapshot and recomputes.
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
                this._sourceData = CoreClient.Current.DataManager.DataSource.Select(x => x.Data).ToList();
                LoadData();
            }
        }
        #endregion

        #endregion
    }
}
