/*
 * Plots how often each possible value appears among the selected number positions over a window of
 * recent draws, as columns or a pie. Each display option is read lazily from per-user settings
 * under one node, written back on change, and bound two-way to its toolbar control. Changing the
 * window length or the skip count reslices _sourceData and recounts through LoadData. Changing the
 * sort order only asks for a redraw. The chart is built once, on the first Loaded, and data source
 * changes that arrive while the page is frozen are held until ApplyChangedGlobalInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using ZalvaNex.Controls;
using System.Windows.Data;
using Visifire.Charts;
using System.Text;
using System.Windows.Media;
using System.Drawing.Printing;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using ZalvaNex.DataEngine;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
namespace ZalvaNex.CP.App
{
    public partial class DataLenRePage : UserControl, INotifyPropertyChanged,IPage
    {
        #region 成员变量
        /// <summary>
        /// Every option of this page is stored under this settings node and read back from it.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataLenRePage";
        /// <summary>
        /// Set on the first Loaded. It makes sure the chart is set up only once, and until it is
        /// set NotifyChangedGlobalInfo ignores all changes.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Records that a data source change arrived while the page was frozen, so
        /// ApplyChangedGlobalInfo can run it later.
        /// </summary>
        private bool _needUpdateData;
        /// <summary>
        /// Lets UpdateDataViewAsync merge several requests made in one dispatcher turn into a
        /// single redraw.
        /// </summary>
        private bool _needUpdateView;
        /// <summary>
        /// Counts keyed by value, from the lowest MinValue to the highest MaxValue of the selected
        /// positions. It is null when no position is selected.
        /// </summary>
        private Dictionary<int, int> _showData;
        /// <summary>
        /// The draws inside the window, one DataVector array per draw, indexed by number position.
        /// </summary>
        private List<DataVector[]> _sourceData;
        /// <summary>
        /// The only series on the chart. InitChartComponent creates it again each time it runs.
        /// </summary>
        private DataSeries _series1;
        private Window _parentWindow;
        private LotteryPlayType _currentPlayType;
        /// <summary>
        /// In these int fields, -1 means the value has not yet been read from settings. Each
        /// property getter loads its value on first access.
        /// </summary>
        private int _orderType = -1;
        private int _chartType = -1;
        private int _theme = -1;
        private int _dataDuring = -1;
        private int _backDataCount = -1;
        #endregion
        #region 构造函数
        /// <summary>
        /// 初始化界面
        /// </summary>
        public DataLenRePage()
        {
            InitializeComponent(); 
            // While the client's service state is in this range, the skip-count input and its
            // label are hidden and the lead-in text is replaced.
            if (CoreApp.CurApp.CurClient.ServiceState < (int)ClientServiceState.DataUpdating  && CoreApp.CurApp.CurClient.ServiceState >= (int)ClientServiceState.DataUpdated) { 
                tbk_Delay.Visibility = Visibility.Collapsed;
                input_BackCount.Visibility = Visibility.Collapsed;
                tbk_Deaay2.Text = "近 ";
            }
            // Runs before the chart exists so that the period label gets filled in. It also forces
            // DataDuring and BackDataCount to load from settings.
            UpdateSourceData(); 
            // The window length cannot be larger than the number of draws now available.
            this.input_During.MaxValue = CoreApp.CurApp.CurClient.DataManager.DataSource.Count; 
            // The order of these items matters. Index 0 sorts by count, highest first, and index 1
            // sorts by value, which is how UpdateDataView reads OrderType.
            cbx_OrderType.Items.Add("按冷热排序");
            cbx_OrderType.Items.Add("按号码大小排序");
            // Each entry pairs an image resource path with a caption. Index 0 is column and index
            // 1 is pie, matching ApplyChartType.
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));
            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");
            // Bindings are attached only after the combo boxes are filled. The OrderType and Theme
            // getters check the stored index against Items.Count, so with an empty list every
            // stored value would be reset to 0 and saved.
            LoadConfig();  
            ShowLatestLotteryNumber();
            // The theme can be applied now because it needs only main_chart, not the series.
            ApplyChartTheme();
            Loaded += new RoutedEventHandler(Page_Loaded);
            Unloaded += new RoutedEventHandler(Page_Unloaded);
        }
        /// <summary>
        /// Slices the full data source in two steps: first it drops the latest BackDataCount draws,
        /// then it keeps the last DataDuring of what remains. For example, with 1000 draws,
        /// BackDataCount 10 and DataDuring 500, draws 0..989 survive the first step and draws
        /// 490..989 survive the second. The period label shows the first and last term of the
        /// slice.
        /// </summary>
        private void UpdateSourceData()
        {
            var tmpSource = CoreApp.CurApp.CurClient.DataManager.DataSource;
            // If the skip count is equal to or larger than the number of draws, nothing remains
            // and an empty list is used.
            if (tmpSource.Count > BackDataCount)
                tmpSource = tmpSource.Take(tmpSource.Count - BackDataCount).ToList();
            else tmpSource = new List<LotteryData>();
            // If the window is larger than the remaining draws, all of them are kept.
            if (tmpSource.Count > DataDuring)
                tmpSource = tmpSource.Skip(tmpSource.Count - DataDuring).ToList();
            _sourceData = tmpSource.Select(x => x.Data).ToList();
            // The label is cleared when the slice is empty.
            if (tmpSource.Count != 0)
                run_DataDuring.Text = "   从 " + tmpSource[0].Term + " 期到 " + tmpSource[tmpSource.Count - 1].Term + " 期";
            else run_DataDuring.Text = "";
        }

        #endregion
        #region 成员属性
        /// <summary>
        /// 示图顺序
        /// </summary>
        public int OrderType
        {
            get
            {
                // On first read the stored text is parsed. A missing value becomes 0, and an index
                // outside the combo box items is reset to 0 and saved back.
                if (_orderType == -1)
                {
                    var orderTypeStr = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(orderTypeStr))
                        _orderType = 0;
                    else _orderType = Convert.ToInt32(orderTypeStr);
                    if (_orderType < 0 || _orderType >= cbx_OrderType.Items.Count)
                    {
                        _orderType = 0;
                        CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
                    }
                }
                return _orderType;
            }
            set
            {
                // Returns early on an equal value, so a binding that writes the same value back
                // neither saves the setting again nor redraws.
                if (_orderType == value) return;
                _orderType = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
                // Only the order changes, so a redraw is enough and the counts are not rebuilt.
                UpdateDataViewAsync();
                this.OnPropertyChanged("OrderType");
            }
        }
        private bool? _show3DChart;
        /// <summary>
        /// 是否显示3D视图
        /// </summary>
        public bool? Show3DChart
        {
            get
            {
                // Loading the value also pushes it to the chart, so the first binding read sets
                // the 3D mode. A missing setting means false.
                if (_show3DChart == null)
                {
                    var show3DChart = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(show3DChart)) _show3DChart = false;
                    else _show3DChart = Convert.ToBoolean(show3DChart);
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
        /// <summary>
        /// 是否显示图标
        /// </summary>
        public bool? ShowChartMark
        {
            get
            {
                if (_showChartMark == null)
                {
                    var showChartMark = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    // Labels are shown by default when no setting exists. Unlike Show3DChart,
                    // loading this value does not touch the series; InitChartComponent reads this
                    // property when it creates the series.
                    if (string.IsNullOrWhiteSpace(showChartMark)) _showChartMark = true;
                    else _showChartMark = Convert.ToBoolean(showChartMark);
                }
                return _showChartMark;
            }
            set
            {
                if (_showChartMark == value) return;
                _showChartMark = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowChartMark", _showChartMark.ToString(), SETTING_NODE_NAME);
                // Changes the live series directly, without rebuilding its points.
                _series1.LabelEnabled = value;
                OnPropertyChanged("ShowChartMark");
            }
        }
        /// <summary>
        /// 图表类型
        /// </summary>
        public int ChartType
        {
            get
            {
                if (_chartType == -1)
                {
                    // Read with 0 as the default. InitChartComponent draws any nonzero value as a
                    // pie, while ApplyChartType handles only 0 and 1.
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
                this.OnPropertyChanged("ChartType");
            }
        }
        /// <summary>
        /// 图表主题
        /// </summary>
        public int Theme
        {
            get
            {
                if (_theme == -1)
                {
                    var theme = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(theme))
                        _theme = 0;
                    else _theme = Convert.ToInt32(theme);
                    // Same check as OrderType: an index outside the three theme items falls back
                    // to 0 and is saved.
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
                // ApplyChartTheme reads the property back, so the field must already hold the new
                // value.
                ApplyChartTheme();
                this.OnPropertyChanged("Theme");
            }
        }
        /// <summary>
        /// 跨度
        /// </summary>
        public int DataDuring
        {
            get
            {
                if (_dataDuring == -1)
                {
                    // The window defaults to 500 draws when no setting exists.
                    _dataDuring = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("DataDuring", 500, SETTING_NODE_NAME);
                }
                return _dataDuring;
            }
            set
            {
                if (_dataDuring == value) return;
                _dataDuring = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("DataDuring", _dataDuring.ToString(), SETTING_NODE_NAME);
                // The slice is rebuilt before the recount because LoadData counts from
                // _sourceData.
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("DataDuring");
            }
        }
        /// <summary>
        /// 关后
        /// </summary>
        public int BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {
                    // Defaults to 0, which means the latest draw is included.
                    _backDataCount = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("BackDataCount", 0, SETTING_NODE_NAME);
                }
                return _backDataCount;
            }
            set
            {
                if (_backDataCount == value) return;
                _backDataCount = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("BackDataCount", _backDataCount.ToString(), SETTING_NODE_NAME);
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("BackDataCount");
            }
        }
        /// <summary>
        /// 分析类型
        /// </summary>
        public LotteryPlayType CurrentPlayType
        {
            get
            {
                // Built lazily from a comma-separated list of position indexes stored under
                // CurrentPlayType2. With no stored value, only the first position is analysed.
                if (_currentPlayType == null)
                {
                    var value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("CurrentPlayType2", "", SETTING_NODE_NAME);
                    var numberInfos = CoreApp.Current.CurrentLotteryInfo.NumberInfos;
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        _currentPlayType = new LotteryPlayType(numberInfos[0].Name + " 冷热分析", new List<int> { 0 }, false);
                    }
                    else
                    {
                        // Example: the stored text 0,2 gives indexes [0, 2]. The name is the names
                        // of positions 0 and 2, joined by the separator, followed by the analysis
                        // suffix.
                        var tmp = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();
                        var builder = new StringBuilder();
                        foreach (var index in tmp)
                            builder.Append(numberInfos[index].Name).Append("、");
                        // Removes the separator after the last name. When there are no indexes the
                        // builder is empty and nothing is removed.
                        if (builder.Length > 1) builder.Remove(builder.Length - 1, 1);
                        builder.Append(" 冷热分析");
                        _currentPlayType = new LotteryPlayType(builder.ToString(), tmp, false);
                    }
                }
                return _currentPlayType;
            }
            private set
            {
                // Null is rejected. An empty selection is instead shown as a play type with an
                // empty index list.
                if (value == null) throw new Exception("CurrentPlayType不能为Null！");
                if (_currentPlayType == value) return;
                _currentPlayType = value;
                // Only the indexes are saved, and the getter rebuilds the name from them on the
                // next load.
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentPlayType2", value.NumberIndexs == null ? "" : value.NumberIndexs.ToSplitString(","), SETTING_NODE_NAME);
                this.run_NormName.Text = _currentPlayType.TypeName;
                // The label is updated before the recount, so the name shown and the chart change
                // together.
                LoadData();
                this.OnPropertyChanged("CurrentPlayType");
            }
        }
        #endregion
        #region 成员方法
        /// <summary>
        /// 加载配置
        /// </summary>
        private void LoadConfig()
        {
            // Each control is bound two-way to a property of this page. The first read through the
            // binding triggers the lazy load, and user edits go through the setters, which save
            // the value and refresh the view.
            Binding myBinding = new Binding("DataDuring");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.TwoWay;
            this.input_During.SetBinding(NumberEditor.ValueProperty, myBinding);

            myBinding = new Binding("BackDataCount");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.TwoWay;
            this.input_BackCount.SetBinding(NumberEditor.ValueProperty, myBinding);

            myBinding = new Binding("OrderType");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.TwoWay;
            this.cbx_OrderType.SetBinding(Selector.SelectedIndexProperty, myBinding);

            myBinding = new Binding("Show3DChart");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.TwoWay;
            this.ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, myBinding);

            myBinding = new Binding("ShowChartMark");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.TwoWay;
            this.ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, myBinding);

            myBinding = new Binding("ChartType");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.TwoWay;
            this.cbx_ChartType.SetBinding(Selector.SelectedIndexProperty, myBinding);

            myBinding = new Binding("Theme");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.TwoWay;
            this.cbx_themes.SetBinding(Selector.SelectedIndexProperty, myBinding);
        }
        /// <summary>
        /// 初始化图表组件
        /// </summary>
        private void InitChartComponent()
        {
            // Clears all series, axes and trend lines before adding one X axis, one Y axis and one
            // series, so calling this again still leaves exactly one series.
            this.main_chart.Series.Clear();
            this.main_chart.AxesX.Clear();
            this.main_chart.AxesY.Clear();
            this.main_chart.TrendLines.Clear();

            var axis1 = new Axis();
            axis1.TitleFontSize = 12;
            axis1.TitleFontColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 100, 0));
            axis1.Title = "X - 数值";

            var axis2 = new Axis();
            axis2.TitleFontSize = 12;
            axis2.TitleFontColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 100, 0));
            axis2.Title = "Y - 数值出现次数";

            this.main_chart.AxesX.Add(axis1);
            this.main_chart.AxesY.Add(axis2);

            // The label state and render mode come from the current settings when the series is
            // created.
            _series1 = new DataSeries
            {
                LabelEnabled = ShowChartMark,
                RenderAs = ChartType == 0 ? RenderAs.Column : RenderAs.Pie
            };
            this.main_chart.Series.Add(_series1);
        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        private void LoadData()
        {
            // Counts how often each value occurs, over every selected position of every draw in
            // the window. The dictionary starts with a zero for each value in the combined range,
            // so values that never appear still get a point. For example, positions with ranges
            // 1..33 and 1..16 give keys 1..33.
            if (CurrentPlayType.NumberIndexs != null && CurrentPlayType.NumberIndexs.Count != 0)
            {
                var tmpV = CurrentPlayType.NumberIndexs;
                int min = int.MaxValue, max = int.MinValue;
                foreach (var i in tmpV)
                {
                    min = Math.Min(CoreApp.Current.CurrentLotteryInfo.NumberInfos[i].MinValue, min);
                    max = Math.Max(CoreApp.Current.CurrentLotteryInfo.NumberInfos[i].MaxValue, max);
                }
                _showData = new Dictionary<int, int>(max - min + 1);
                for (int i = min; i <= max; i++)
                    _showData.Add(i, 0);
                foreach (var item in _sourceData)
                {
                    foreach (var i in tmpV)
                    {
                        // Each selected position of each draw adds one to the count for its value.
                        int key = (int)item[i].Value;
                        _showData[key]++;
                    }
                }
            }
            else { _showData = null; }
            // Redraws, then shows or hides the chart, the empty-selection hint and the toolbar,
            // depending on whether any position is selected.
            ShowDataView();
            chartPanel.Visibility = _showData == null ? Visibility.Collapsed : Visibility.Visible;
            TextBlock_EmptyTip.Visibility = _showData == null ? Visibility.Visible : Visibility.Collapsed;
            ContentControl_ToolBar.IsEnabled = _showData != null;
        }
        /// <summary>
        /// 显示数据视图
        /// </summary>
        private void ShowDataView()
        {
            UpdateDataViewAsync();
        }
        /// <summary>
        /// 更新数据视图
        /// </summary>
        private void UpdateDataView()
        {
            // Rebuilds every point from _showData. Order 0 lists values by count, highest first;
            // any other order lists them by value, lowest first.
            _series1.DataPoints.Clear();
            if (_showData != null)
            {
                var tmp = _showData;
                foreach (var subgp in OrderType == 0 ? tmp.OrderByDescending(subgp => subgp.Value) : tmp.OrderBy(subgp => subgp.Key))
                {
                    var dataPoint = new DataPoint();
                    dataPoint.YValue = subgp.Value;
                    // The value becomes the X label and its count becomes the Y value.
                    dataPoint.AxisXLabel = subgp.Key.ToString();
                    _series1.DataPoints.Add(dataPoint);
                }
            }

        }
        /// <summary>
        /// 更新数据视图开启了异步效果
        /// </summary>
        /// <param name="Animated">是否以动画方式更新</param>
        private void UpdateDataViewAsync(bool Animated = true)
        {
            // Sets the flag and queues the work. If several calls happen before the dispatcher
            // runs, the first callback clears the flag and redraws, and the later ones find the
            // flag false and do nothing.
            this._needUpdateView = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this._needUpdateView)
                {
                    this._needUpdateView = false;
                    // Whether this redraw is animated is chosen per call.
                    this.main_chart.AnimatedUpdate = Animated;
                    this.UpdateDataView();
                }
            }));
        }
        /// <summary>
        /// 应用示图的图表主题
        /// </summary>
        private void ApplyChartTheme()
        {
            // Maps the theme index to a chart theme name. Any other index leaves the current theme
            // as it is.
            switch (Theme)
            {
                case 0:
                    main_chart.Theme = "Theme1"; break;
                case 1:
                    main_chart.Theme = "Theme2"; break;
                case 2:
                    main_chart.Theme = "Theme3"; break;

            }
        }
        /// <summary>
        /// 应用图表类型
        /// </summary>
        private void ApplyChartType()
        {
            switch (ChartType)
            {
                case 0:
                    _series1.RenderAs = RenderAs.Column;
                    break;
                case 1:
                    _series1.RenderAs = RenderAs.Pie;
                    break;
            }
        }

        /// <summary>
        /// 数据源发生改变时的处理函数
        /// </summary>
        private void OnDataManager_DataSourceChanged()
        {
            // While the page is frozen the refresh is only recorded. ApplyChangedGlobalInfo calls
            // this method again later.
            if (this.IsFrozen)
            {
                this._needUpdateData = true;
                return;
            }
            this._needUpdateData = false;
            // Updates the latest-draw line first, then rebuilds the slice and the counts.
            ShowLatestLotteryNumber();
            UpdateSourceData();
            LoadData();
        }
        
        
        
        /// <summary>
        /// Shows the term, drawn numbers and draw time of the last entry in the full data source,
        /// whatever the window is. The text is cleared when there is no data.
        /// </summary>
        private void ShowLatestLotteryNumber()
        {
            var data = CoreApp.CurApp.CurClient.DataManager.DataSource;
            if (data.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                return;
            }
            var termData = data[data.Count - 1];
            TextBox_LotteryNumber.Text = "期号：" + termData.Term.ToString() + "    开奖号码：" + termData.DataString + "    开奖时间：" + termData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Turns the list selection into a play type. With nothing selected, an empty play type is
        /// set, which makes LoadData hide the chart.
        /// </summary>
        private void NormListPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NormListPresenter.SelectedItems.Count == 0)
            {
                CurrentPlayType = new LotteryPlayType("", new List<int>(), false);
                return;
            }
            var infos = new List<LotteryNumberInfo>(NormListPresenter.SelectedItems.Count);
            var indexs = new List<int>(NormListPresenter.SelectedItems.Count);
            foreach (LotteryNumberInfo item in NormListPresenter.SelectedItems)
            {
                infos.Add(item);
                // A position's index is where the item sits in the lottery's number list. Indexes
                // are taken in the order the items were selected.
                indexs.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos.IndexOf(item));
            }
            LotteryPlayType v = new LotteryPlayType(infos.ToSplitString("、") + " 冷热分析", indexs, false);
            CurrentPlayType = v;
        }

        /// <summary>
        /// Raises the change event for the named property only, so only bindings to that property
        /// read it again.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
        #region 事件
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribes to the window's state changes on every Loaded, because Unloaded removes the
        /// handler, but sets up the chart only once.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _parentWindow = Window.GetWindow(this);
            _parentWindow.StateChanged += _parentWindow_StateChanged;
            if (_isLoaded) return;
            _isLoaded = true;
            // The setup is queued on the dispatcher instead of running inside the Loaded handler.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                InitChartComponent();
                ShowLatestLotteryNumber();
                UpdateSourceData();
                //显示号码列表

                var numberinfos = CoreApp.Current.CurrentLotteryInfo.NumberInfos.ToList();
                NormListPresenter.ItemsSource = numberinfos;
                // The saved selection is restored before the SelectionChanged handler is attached,
                // so restoring it does not set CurrentPlayType again.
                foreach (var index in CurrentPlayType.NumberIndexs)
                    NormListPresenter.SelectedItems.Add(numberinfos[index]);
                this.run_NormName.Text = CurrentPlayType.TypeName;
                LoadData();

                this.NormListPresenter.SelectionChanged += new SelectionChangedEventHandler(NormListPresenter_SelectionChanged);
            }));
        }

        /// <summary>
        /// Detaches the handler and drops the reference, so the window no longer reaches this page
        /// through the event.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.StateChanged -= _parentWindow_StateChanged;
                _parentWindow = null;
            }
        }

        /// <summary>
        /// After any change of window state, the chart is hidden and then shown again in two
        /// separate dispatcher turns, each followed by a layout pass. This makes the chart lay
        /// itself out again.
        /// </summary>
        private void _parentWindow_StateChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.main_chart.Visibility = System.Windows.Visibility.Collapsed;
                this.main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.main_chart.Visibility = System.Windows.Visibility.Visible;
                    this.main_chart.UpdateLayout();
                }));

            }));
        }
        private void Button_ExportImage_Click(object sender, RoutedEventArgs e)
        {
            // Export is left entirely to the chart control.
            this.main_chart.Export();

        }
        #endregion
        #region ICorePage 成员
        /// <summary>
        /// Runs a data source change that was held back while the page was frozen. Otherwise it
        /// does nothing.
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
            if (this._needUpdateData)
                OnDataManager_DataSourceChanged();
        }
        #endregion
        #region IPage 成员
        /// <summary>
        /// While this is true, data source changes are only recorded.
        /// </summary>
        public bool IsFrozen
        {
            get;
            set;
        }

        /// <summary>
        /// There is nothing to release here. The window handler is removed in Page_Unloaded.
        /// </summary>
        public void Release()
        {

        }

        /// <summary>
        /// Changes that arrive before the first Loaded are dropped, because the Loaded setup reads
        /// the data source at that point anyway. Only data source changes are handled.
        /// </summary>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            if (!_isLoaded)
                return;
            if (changeType == GlobalInfoType.DataSourceChange)
                OnDataManager_DataSourceChanged();
        }

        #endregion
    }
}
