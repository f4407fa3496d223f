/*
 * Computes, for every possible value of the selected number positions, how many draws have passed
 * since that value last appeared, and shows those miss counts as a column or pie chart and as
 * text. Display settings are read lazily from the user's lottery settings under one node, written
 * back on change, and bound two-way to toolbar controls. Draws flow from the data manager through
 * UpdateSourceData (trim and sort newest first) and LoadData (build the per-value miss lists) into
 * UpdateDataView, which redraws on the dispatcher. The chart series is created on first load, so
 * the views need that load to have run. Data changes that arrive while the page is frozen are held
 * back and replayed when it is switched to.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaNex.DataEngine;
using Visifire.Charts;
using RenderAs = Visifire.Charts.RenderAs;

namespace ZalvaNex.CP.App
{
    /// <summary>
    ///     数据遗漏统计
    /// </summary>
    public partial class DataYiLouPage : UserControl, System.ComponentModel.INotifyPropertyChanged, IPage
    {
        /// <summary>
        /// Node name under which every setting of this page is stored in the user's lottery
        /// settings.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataYiLouPage";

        /// <summary>
        /// Set once the deferred first-load work in Page_Loaded has been scheduled; until then
        /// data-change notifications are ignored.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Records that a data-source change arrived while IsFrozen was true, so
        /// ApplyChangedGlobalInfo can replay it.
        /// </summary>
        private bool _needUpdateData;
        /// <summary>
        /// Lets several UpdateDataViewAsync calls made before the dispatcher runs collapse into a
        /// single redraw.
        /// </summary>
        private bool _needUpdateView;
        /// <summary>
        /// Maps each possible number value to its miss streaks, newest first: element 0 is the
        /// current streak and each later element is an earlier gap. It is null when no position is
        /// selected.
        /// </summary>
        private Dictionary<int, List<int>> _showData;
        /// <summary>
        /// Draw vectors kept after trimming, ordered by term descending. They are index-aligned
        /// with _dataTerm.
        /// </summary>
        private List<DataVector[]> _sourceData;
        private List<int> _dataTerm;
        /// <summary>
        /// The chart's only series, built in InitChartComponent; the chart-mark, chart-type and
        /// redraw code all write to it.
        /// </summary>
        private DataSeries _series1;
        private Window _parentWindow;
        /// <summary>
        /// A value of -1 means the setting has not been read yet; the getter loads it on first
        /// access.
        /// </summary>
        private int _orderType = -1;

        public int OrderType
        {
            get
            {
                if (_orderType == -1)
                {// 延迟读取
                    string strValue = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(strValue))
                    {
                        _orderType = 0;
                    }
                    else
                    {
                        _orderType = Convert.ToInt32(strValue);
                    }
                    // An index outside the combo box items falls back to 0 and is saved back. This
                    // check relies on the constructor adding the items before LoadConfig binds the
                    // property.
                    if (_orderType < 0 || _orderType >= cbx_OrderType.Items.Count)
                    {
                        _orderType = 0;
                        CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(),
                            SETTING_NODE_NAME);
                    }
                }

                return _orderType;
            }
            set
            {
                if (_orderType == value) return;
                _orderType = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
                // Only the order of the points changes, so the miss data is not rebuilt and only
                // the view is redrawn.
                UpdateDataViewAsync();

                OnPropertyChanged("OrderType");
            }
        }

        private bool? _show3DChart;

        public bool? Show3DChart
        {
            get
            {
                if (_show3DChart == null)
                {// 延迟读取
                    string strValue = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(strValue))
                    {
                        _show3DChart = false;
                    }
                    else
                    {
                        _show3DChart = Convert.ToBoolean(strValue);
                    }
                    // The first read also pushes the stored value onto the chart, so the bound
                    // checkbox and the chart start out in agreement.
                    main_chart.View3D = _show3DChart.Value;
                }

                return _show3DChart;
            }
            set
            {
                if (_show3DChart == value) return;
                _show3DChart = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Show3DChart", _show3DChart.ToString(), SETTING_NODE_NAME);
                main_chart.View3D = value.Value;
                OnPropertyChanged("Show3DChart");
            }
        }

        private bool? _showChartMark;

        public bool? ShowChartMark
        {
            get
            {
                if (_showChartMark == null)
                {// 延迟读取
                    string strValue = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(strValue))
                    {
                        // Labels are shown by default when nothing is stored.
                        _showChartMark = true;
                    }
                    else
                    {
                        _showChartMark = Convert.ToBoolean(strValue);
                    }
                }

                return _showChartMark;
            }
            set
            {
                if (_showChartMark == value) return;
                _showChartMark = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowChartMark", _showChartMark.ToString(), SETTING_NODE_NAME);
                // This needs _series1 to exist, which holds only after InitChartComponent has run
                // on first load.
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
                {// 延迟读取
                    // Unlike Theme and OrderType, this value is not range-checked; ApplyChartType
                    // ignores anything other than 0 or 1.
                    _chartType = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ChartType", 0, SETTING_NODE_NAME);
                }

                return _chartType;
            }
            set
            {
                if (_chartType == value) return;
                _chartType = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ChartType", _chartType.ToString(), SETTING_NODE_NAME);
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
                {// 延迟读取
                    string strValue = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(strValue))
                    {
                        _theme = 0;
                    }
                    else
                    {
                        _theme = Convert.ToInt32(strValue);
                    }
                    // An out-of-range stored theme resets to 0 and is saved back, using the three
                    // items the constructor adds before binding.
                    if (_theme < 0 || _theme >= cbx_themes.Items.Count)
                    {
                        _theme = 0;
                        CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
                    }
                }

                return _theme;
            }
            set
            {
                if (_theme == value) return;
                _theme = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
                ApplyChartTheme();
                OnPropertyChanged("Theme");
            }
        }

        private LotteryPlayType _currentPlayType;

        public LotteryPlayType CurrentPlayType
        {
            get
            {
                // The selection is stored as comma-separated position indexes, for example "1,3".
                // The display name joins those positions' names with "、" and appends the suffix.
                if (_currentPlayType == null)
                {// 延迟读取
                    string strNumberIndexs = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<string>("CurrentPlayType2", "", SETTING_NODE_NAME);
                    List<LotteryNumberInfo> numberInfos = CoreApp.Current.CurrentLotteryInfo.NumberInfos;
                    if (string.IsNullOrWhiteSpace(strNumberIndexs))
                    {
                        // With nothing stored, only the first number position is analysed.
                        _currentPlayType = new LotteryPlayType(numberInfos[0].Name + " 遗漏分析", new List<int>(){ 0 }, false);
                    }
                    else
                    {
                        List<int> indexs = strNumberIndexs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();
                        StringBuilder typeBuilder = new StringBuilder();
                        foreach (int index in indexs)
                        {
                            typeBuilder.Append(numberInfos[index].Name).Append("、");
                        }
                        // This strips the trailing "、" added after the last name. The length check
                        // skips the strip when no index was parsed.
                        if (typeBuilder.Length > 1)
                        {
                            typeBuilder.Remove(typeBuilder.Length - 1, 1);
                        }
                        typeBuilder.Append(" 遗漏分析");
                        _currentPlayType = new LotteryPlayType(typeBuilder.ToString(), indexs, false);
                    }
                }

                return _currentPlayType;
            }
            private set
            {
                // Null is rejected because LoadData and the title label dereference the play type.
                if (value == null)
                {
                    throw new Exception("CurrentPlayType不能为Null！");
                }

                // This is a reference comparison, so a new instance with the same indexes still
                // triggers a save and a reload.
                if (_currentPlayType == value) return;
                _currentPlayType = value;
                // An empty index list is saved as an empty string, and the getter reads that back
                // as the default first position on the next start.
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentPlayType2",
                    (value.NumberIndexs != null ? value.NumberIndexs.ToSplitString(",") : ""), SETTING_NODE_NAME);

                TextBlock_NormName.Text = _currentPlayType.TypeName;
                // A new selection changes which values are counted, so the miss lists are rebuilt,
                // not just redrawn.
                LoadData();
                OnPropertyChanged("CurrentPlayType");
            }
        }

        private int _backDataCount = -1;

        public int BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {// 延迟读取
                    // The number of most recent draws to leave out of the statistics; it defaults
                    // to 0.
                    _backDataCount = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("BackDataCount", 0, SETTING_NODE_NAME);
                }

                return _backDataCount;
            }
            set
            {
                if (_backDataCount == value) return;
                _backDataCount = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("BackDataCount", _backDataCount.ToString(), SETTING_NODE_NAME);

                // The trimmed draw list must be rebuilt before LoadData recounts misses from it.
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("BackDataCount");
            }
        }

        public DataYiLouPage()
        {
            InitializeComponent();

            // Both panels use the same ServiceState test: they are shown for values above 2 or
            // below 0.
            ChartDataPanel.Visibility = CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0 ?
                 Visibility.Visible : Visibility.Collapsed;
            DelayPanel.Visibility = CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0 ?
                 Visibility.Visible : Visibility.Collapsed;

            // This runs before the combo boxes are filled; it reads only BackDataCount, which does
            // not depend on them.
            UpdateSourceData();

            cbx_OrderType.Items.Add("按遗漏大小排序");
            cbx_OrderType.Items.Add("按号码大小排序");

            // Each chart-type item pairs an image resource path with its label. The item index is
            // the value of ChartType: 0 is column and 1 is pie.
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>(@"/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>(@"/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));

            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");

            //绑定数据
            LoadConfig();
            // The chart series does not exist yet here. Only the latest-draw text and the theme
            // are applied now; the chart is built in Page_Loaded.
            ShowLatestLotteryNumber();
            ApplyChartTheme();

            //窗口事件处理
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// Keeps the data source minus its last BackDataCount entries, then orders by term
        /// descending. For example, 100 draws with BackDataCount 5 keep the first 95. When the
        /// count does not exceed BackDataCount, nothing is kept.
        /// </summary>
        private void UpdateSourceData()
        {
            List<LotteryData> sourceData = CoreApp.CurApp.CurClient.DataManager.DataSource;
            if (sourceData.Count > BackDataCount)
            {
                sourceData = sourceData.Take(sourceData.Count - BackDataCount).ToList();
            }
            else
            {
                sourceData = new List<LotteryData>();
            }
            _sourceData = sourceData.OrderByDescending(y => y.Term).Select(x => x.Data).ToList();
            // Terms are sorted with the same key as the vectors, so index i of both lists refers
            // to the same draw.
            _dataTerm = sourceData.OrderByDescending(y => y.Term).Select(x => x.Term).ToList();
            if (_dataTerm.Count != 0)
            {
                // The first term after sorting is the newest kept draw, which is where miss
                // counting starts.
                tbk_TongjiData.Text = "统计数据：从 " + _dataTerm[0] + " 期开始计算遗漏";
            }
            else
            {
                tbk_TongjiData.Text = "统计数据";
            }
        }

        private void ShowLatestLotteryNumber()
        {
            List<LotteryData> data = CoreApp.CurApp.CurClient.DataManager.DataSource;
            if (data.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                return;
            }
            // The last entry of the data source is treated as the latest draw.
            LotteryData lotteryData = data[data.Count - 1];
            TextBox_LotteryNumber.Text = "期号：" + lotteryData.Term.ToString() + "    开奖号码：" + lotteryData.DataString +
                "    开奖时间：" + lotteryData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Two-way bindings make each control read its property through the lazy getters and write
        /// changes back through the setters, which save and refresh.
        /// </summary>
        private void LoadConfig()
        {
            Binding bind;

            bind = new Binding("OrderType") { Source = this, Mode = BindingMode.TwoWay };
            this.cbx_OrderType.SetBinding(ComboBox.SelectedIndexProperty, bind);
            bind = new Binding("BackDataCount") { Source = this, Mode = BindingMode.TwoWay };
            this.input_BackCount.SetBinding(ZalvaNex.Controls.NumberEditor.ValueProperty, bind);

            bind = new Binding("Show3DChart") { Source = this, Mode = BindingMode.TwoWay };
            this.ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, bind);
            bind = new Binding("ShowChartMark") { Source = this, Mode = BindingMode.TwoWay };
            this.ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, bind);

            bind = new Binding("ChartType") { Source = this, Mode = BindingMode.TwoWay };
            this.cbx_ChartType.SetBinding(ComboBox.SelectedIndexProperty, bind);

            bind = new Binding("Theme") { Source = this, Mode = BindingMode.TwoWay };
            this.cbx_themes.SetBinding(ComboBox.SelectedIndexProperty, bind);
        }

        /// <summary>
        /// Removes the old series, axes and trend lines before adding fresh ones, so calling this
        /// again does not stack duplicate axes.
        /// </summary>
        private void InitChartComponent()
        {
            // 清理Chart中旧的控件
            main_chart.Series.Clear();
            main_chart.AxesX.Clear();
            main_chart.AxesY.Clear();
            main_chart.TrendLines.Clear();

            // 重新添加控件
            Axis axis1 = new Axis
            {
                TitleFontSize = 12,
                TitleFontColor = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x64, 0x00)),
                Title = "X - 号码"
            };
            Axis axis2 = new Axis
            {
                TitleFontSize = 12,
                TitleFontColor = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x64, 0x00)),
                Title = "Y - 遗漏值"
            };
            main_chart.AxesX.Add(axis1);
            main_chart.AxesY.Add(axis2);

            // The label and render mode start from the saved settings, so the chart matches the
            // toolbar before any setter runs.
            _series1 = new DataSeries
            {
                LabelEnabled = ShowChartMark,
                RenderAs = ChartType == 0 ? RenderAs.Column : RenderAs.Pie,
            };

            main_chart.Series.Add(_series1);
        }

        /// <summary>
        /// Builds a list for every value from the smallest MinValue to the largest MaxValue of the
        /// selected positions. It then walks the draws newest first. A value found among the
        /// selected positions starts a new streak by appending 0; a value not found adds 1 to its
        /// current streak.
        /// </summary>
        private void LoadData()
        {
            if (CurrentPlayType.NumberIndexs != null && CurrentPlayType.NumberIndexs.Count != 0)
            {
                List<int> indexs = CurrentPlayType.NumberIndexs;
                List<LotteryNumberInfo> NumInfos = new List<LotteryNumberInfo>();
                foreach (int index in indexs)
                {
                    NumInfos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                }
                int min = NumInfos.Min(x => x.MinValue);
                int max = NumInfos.Max(x => x.MaxValue);
                // Values are pooled across positions, so selecting two positions counts a value as
                // appearing if either position holds it.
                _showData = new Dictionary<int, List<int>>(max - min + 1);
                for (int i = min; i <= max; i++)
                {
                    // Each value starts with an open current streak of 0.
                    _showData.Add(i, new List<int> { 0 });
                }

                // A reused buffer holding the selected positions' values for the draw being
                // examined.
                List<int> arr2 = new List<int>(indexs.Count);
                for (int i = 0; i < indexs.Count; i++)
                {
                    arr2.Add(0);
                }
                // Trace for values 0 to 2 with one position and draws 1, 1, 0 (newest first): 0
                // becomes [2,0], 1 becomes [0,0,1], and 2 becomes [3]. The current misses are 2, 0
                // and 3.
                foreach (DataVector[] vector in _sourceData)
                {
                    for (int i = 0; i < indexs.Count; i++)
                    {
                        arr2[i] = (int)vector[indexs[i]].Value;
                    }
                    foreach (KeyValuePair<int, List<int>> group in _showData)
                    {
                        if (arr2.Contains(group.Key))
                        {
                            group.Value.Add(0);
                        }
                        else
                        {
                            group.Value[group.Value.Count - 1]++;
                        }
                    }
                }
            }
            else
            {
                _showData = null;
            }

            ShowDataView();

            // With no selection, the chart is hidden, the empty tip is shown and the toolbar is
            // disabled.
            chartPanel.Visibility = _showData == null ? Visibility.Collapsed : Visibility.Visible;
            TextBlock_EmptyTip.Visibility = _showData == null ? Visibility.Visible : Visibility.Collapsed;
            ContentControl_ToolBar.IsEnabled = (_showData != null);
        }

        private DataYiLouZouShiWindow _yilouZouShiWindow;

        /// <summary>
        /// This does nothing unless the trend window is open. Keys become zero-padded strings; for
        /// example, 7 becomes "07" when NumberStringLen is 2.
        /// </summary>
        private void UpdateYilouZouShi()
        {
            if (_yilouZouShiWindow != null)
            {
                Dictionary<string, List<int>> sourceData = new Dictionary<string, List<int>>(_showData.Count);
                foreach (KeyValuePair<int, List<int>> element in _showData)
                {
                    sourceData.Add(element.Key.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen), element.Value);
                }
                _yilouZouShiWindow.LoadConfig(CurrentPlayType.TypeName + " 走势分析", sourceData, _dataTerm);
            }
        }

        private DataYiLouTongJiWindow _yilouTongJiWindow;

        /// <summary>
        /// The statistics window, while open, receives the same miss lists and terms as the chart.
        /// </summary>
        private void UpdateYilouTongJi()
        {
            if (_yilouTongJiWindow != null)
            {
                _yilouTongJiWindow.LoadConfig(CurrentPlayType.TypeName + " 统计分析", _showData, _dataTerm);
            }
        }

        private void ShowDataView()
        {
            UpdateDataViewAsync();
        }

        /// <summary>
        /// Rebuilds the chart points and the text summary from element 0 of each list, which is the
        /// current miss count.
        /// </summary>
        private void UpdateDataView()
        {
            _series1.DataPoints.Clear();
            TextBox_Result.Text = "";

            if (_showData != null)
            {
                Dictionary<int, List<int>> subgroups = _showData;
                StringBuilder sbExportString = new StringBuilder("\n遗漏详情：");
                IEnumerable<KeyValuePair<int, List<int>>> sortedResult;
                // OrderType 0 orders the points by current miss, largest first; any other value
                // orders them by number.
                if (OrderType == 0)
                {
                    sortedResult = subgroups.OrderByDescending(subgp => subgp.Value[0]);
                }
                else
                {
                    sortedResult = subgroups.OrderBy(subgp => subgp.Key);
                }
                foreach (KeyValuePair<int, List<int>> group in sortedResult)
                {
                    DataPoint dataPoint = new DataPoint();
                    dataPoint.YValue = group.Value[0];
                    dataPoint.AxisXLabel = group.Key.ToString();
                    _series1.DataPoints.Add(dataPoint);
                    sbExportString.Append(group.Key.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen)).Append(":").Append(group.Value[0]).Append("  ");
                }

                StringBuilder sortDesc = new StringBuilder("遗漏值从大到小排序：");
                int total = 0;
                // The summary always lists the numbers by descending miss, whatever order the
                // chart uses.
                foreach (KeyValuePair<int, List<int>> group in subgroups.OrderByDescending(subgp => subgp.Value[0]))
                {
                    sortDesc.Append(group.Key).Append(" ");
                    total += group.Value[0];
                }
                sortDesc.Append("\n平均遗漏值：");
                // This is integer division, so the average is truncated. For misses 2, 0 and 3 it
                // prints 5 / 3 = 1.
                sortDesc.Append(total / subgroups.Count);

                TextBox_Result.Text = sortDesc.ToString() + sbExportString.ToString();
            }
        }

        /// <summary>
        /// Sets the flag and queues the work on the dispatcher. The first queued callback clears
        /// the flag and redraws; callbacks queued before it then find the flag false and skip.
        /// </summary>
        private void UpdateDataViewAsync(bool Animated = true)
        {
            _needUpdateView = true;
            Dispatcher.BeginInvoke(new Action(() =>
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
            // Theme indexes 0 to 2 select the chart's three built-in themes; other values leave
            // the theme unchanged.
            switch (this.Theme)
            {
                case 0:
                    main_chart.Theme = "Theme1";
                    break;
                case 1:
                    main_chart.Theme = "Theme2";
                    break;
                case 2:
                    main_chart.Theme = "Theme3";
                    break;
                default:
                    break;
            }
        }

        private void ApplyChartType()
        {
            // Switches the existing series between column and pie without rebuilding the chart.
            switch (this.ChartType)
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

        /// <summary>
        /// While frozen, the change is only recorded. Otherwise the latest-draw text, the trimmed
        /// data, the miss lists and any open analysis windows are all refreshed, in that order.
        /// </summary>
        private void OnDataManager_DataSourceChanged()
        {
            if (this.IsFrozen)
            {
                _needUpdateData = true;
                return;
            }
            _needUpdateData = false;

            ShowLatestLotteryNumber();
            UpdateSourceData();
            LoadData();
            UpdateYilouZouShi();
            UpdateYilouTongJi();
        }

        private void NormListPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection sets an empty index list, which makes LoadData clear the data
            // and show the empty tip.
            if (NormListPresenter.SelectedItems.Count == 0)
            {
                CurrentPlayType = new LotteryPlayType("", new List<int>(), false);
                return;
            }
            List<LotteryNumberInfo> normList = new List<LotteryNumberInfo>(NormListPresenter.SelectedItems.Count);
            List<int> typeList = new List<int>(NormListPresenter.SelectedItems.Count);
            foreach (LotteryNumberInfo lotteryNumberInfo in NormListPresenter.SelectedItems)
            {
                normList.Add(lotteryNumberInfo);
                // Positions are identified by their index in the lottery's number list, in the
                // order the items were selected.
                typeList.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos.IndexOf(lotteryNumberInfo));
            }
            LotteryPlayType typeItem = new LotteryPlayType(normList.ToSplitString("、") + " 遗漏分析", typeList, false);
            CurrentPlayType = typeItem;
        }

        #region 窗口变化处理
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded removes the handler, so each load attaches it once to whichever window now
            // hosts the page.
            _parentWindow = Window.GetWindow(this);
            _parentWindow.StateChanged += _parentWindow_StateChanged;

            // The chart and list set-up below runs on the first load only.
            if (_isLoaded) return;
            _isLoaded = true;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                InitChartComponent();
                ShowLatestLotteryNumber();
                UpdateSourceData();

                List<LotteryNumberInfo> normData = CoreApp.Current.CurrentLotteryInfo.NumberInfos.ToList();
                NormListPresenter.ItemsSource = normData;
                // The saved selection is restored before the handler is attached, so restoring it
                // does not fire SelectionChanged or reset CurrentPlayType.
                foreach (int index in CurrentPlayType.NumberIndexs)
                {
                    NormListPresenter.SelectedItems.Add(normData[index]);
                }

                TextBlock_NormName.Text = CurrentPlayType.TypeName;
                // The handler is not attached yet, so LoadData is called directly to show the
                // restored selection.
                LoadData();

                NormListPresenter.SelectionChanged += NormListPresenter_SelectionChanged;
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
        /// Hides the chart and lays it out, then shows it and lays it out again on a later
        /// dispatcher pass, after the parent window's state changes.
        /// </summary>
        private void _parentWindow_StateChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                main_chart.Visibility = Visibility.Hidden;
                main_chart.UpdateLayout();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    main_chart.Visibility = Visibility.Visible;
                    main_chart.UpdateLayout();
                }));
            }));
        }
        #endregion

        #region INotifyPropertyChanged实现
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region UI事件响应
        private void Button_ZouShi_Click(object sender, RoutedEventArgs e)
        {
            // The window is kept in a field so data changes arriving while it is open are pushed
            // to it. The Closed handler clears the field, which stops those updates.
            _yilouZouShiWindow = new DataYiLouZouShiWindow
            {
                Owner = _parentWindow
            };
            _yilouZouShiWindow.Closed += (isender, ie) =>
            {
                _yilouZouShiWindow = null;
            };
            // The dialog is filled before ShowDialog, because ShowDialog blocks until the window
            // closes.
            UpdateYilouZouShi();
            _yilouZouShiWindow.ShowDialog();
        }

        private void Button_TongJi_Click(object sender, RoutedEventArgs e)
        {
            // This follows the same pattern as the trend window: the field is kept while open and
            // cleared on close.
            _yilouTongJiWindow = new DataYiLouTongJiWindow
            {
                Owner = _parentWindow
            };
            _yilouTongJiWindow.Closed += (isender, ie) =>
            {
                _yilouTongJiWindow = null;
            };
            UpdateYilouTongJi();
            _yilouTongJiWindow.ShowDialog();
        }

        private void Button_ExportImage_Click(object sender, RoutedEventArgs e)
        {
            // Exporting is handled by the chart component itself.
            main_chart.Export();
        }
        #endregion

        #region IPage实现
        /// <summary>
        ///     执行切换之前的方法
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
            // This replays a change deferred while IsFrozen was set, and clears the flag first.
            if (_needUpdateData)
            {
                _needUpdateData = false;
                this.OnDataManager_DataSourceChanged();
            }
        }

        /// <summary>
        /// The host sets this; while true, data-source changes are deferred rather than applied.
        /// </summary>
        public bool IsFrozen { get; set; }

        /// <summary>
        ///     释放Page的所有资源
        /// </summary>
        public void Release()
        {
        }

        /// <summary>
        ///     发送数据变化通知
        /// </summary>
        /// <param name="changeType"></param>
        /// <param name="p"></param>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Changes before the first load are skipped, since the chart series and the list are
            // set up only then.
            if (!_isLoaded) return;
            if (changeType == GlobalInfoType.DataSourceChange)
            {
                this.OnDataManager_DataSourceChanged();
            }
        }
        #endregion
    }
}
