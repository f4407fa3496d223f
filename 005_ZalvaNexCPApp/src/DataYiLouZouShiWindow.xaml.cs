/*
 * Shows a chart of omission lengths for one or more keys chosen from a supplied map, with the
 * average, maximum and minimum and the span of terms covered. The caller passes the map and the
 * term list to LoadConfig, which fills the key list and runs LoadView once. LoadView turns each
 * selected key's history into omission counts limited to the configured number of draws, may sort
 * them, and writes them into the single chart series. Six display options are properties that load
 * lazily from UserLotterySettings under one node, save on change and are two-way bound to the
 * option controls. Changing the duration or the order rebuilds the chart, while chart type, theme,
 * 3D and labels only restyle it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaNex.Controls;
using Visifire.Charts;
using System.ComponentModel;
namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 遗漏走势窗口
    /// </summary>
    /// <remarks>
    /// 显示遗漏走势统计数据
    /// </remarks>
    public partial class DataYiLouZouShiWindow : RGBWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// 设置节点名称
        /// </summary>
        private const string SETTING_NODE_NAME = "DataYiLouZouShiWindow";

        #region [ 字段 ]
        /// <summary>
        /// 遗漏统计数据
        /// </summary>
        /// <remarks>
        /// Key - 号码名称，value - 遗漏历史列表
        /// </remarks>
        private Dictionary<string, List<int>> _data;

        /// <summary>
        /// 统计的期段集合
        /// </summary>
        private List<int> _terms;

        /// <summary>
        /// 图表数据序列
        /// </summary>
        private DataSeries _series;

        /// <summary>
        /// 统计时长（n 表示统计最近 N 期数据，0 表示所有数据）
        /// </summary>
        private int _dataDuring = -1;

        /// <summary>
        /// 遗漏序列排序类型（0 表示按遗漏先后排序，1 表示按遗漏大小排序）
        /// </summary>
        private int _orderType = -1;

        /// <summary>
        /// 显示 3D 图表
        /// </summary>
        private bool? _show3DChart;

        /// <summary>
        /// 显示图表标记
        /// </summary>
        private bool? _showChartMark;

        /// <summary>
        /// 呈现的图表类型
        /// </summary>
        private int _chartType = -1;

        /// <summary>
        /// 呈现的图表主题
        /// </summary>
        private int _theme = -1;
        #endregion

        #region [ 构造 ]
        /// <summary>
        /// 构造遗漏走势窗口
        /// </summary>
        public DataYiLouZouShiWindow()
        {
            InitializeComponent();

            // - 设置窗口最大统计期段
            if (CoreApp.CurApp != null && CoreApp.CurApp.CurClient != null)
            {
                // Caps the duration editor at the number of draws the client's data manager holds;
                // without a current app or client the editor keeps its own maximum.
                input_During.MaxValue = CoreApp.CurApp.CurClient.DataManager.MaxDataCount;
            }

            // - 初始化图表
            this._series = new DataSeries()
            {
                RenderAs = RenderAs.Line
            };
            // This one series is reused for every view: LoadView only clears and refills its
            // points, and the chart-type and label options restyle it in place, so it stays a line
            // series until ApplyChartType runs.
            main_chart.Series.Add(this._series);
            // X positions are indexes into the omission list and Y values are omission counts,
            // matching the points LoadView adds.
            Axis _x_axis = new Axis()
            {
                TitleFontSize = 12,
                TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0)),
                Title = "X - 遗漏序列"
            };
            Axis _y_axis = new Axis()
            {
                TitleFontSize = 12,
                TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0)),
                Title = "Y - 遗漏值"
            };
            main_chart.AxesX.Add(_x_axis);
            main_chart.AxesY.Add(_y_axis);

            // - 加载用户配置
            this.cbx_OrderType.Items.Add("按遗漏先后排序");
            this.cbx_OrderType.Items.Add("按遗漏大小排序");
            // Item index 0 is the column chart and index 1 the line chart, the same mapping
            // ApplyChartType uses for ChartType.
            this.cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            this.cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "线形图"));
            // Three theme entries, indexed 0 to 2 as ApplyChartTheme expects.
            this.cbx_themes.Items.Add("主题1");
            this.cbx_themes.Items.Add("主题2");
            this.cbx_themes.Items.Add("主题3");
            // The combo items must exist before binding, because the OrderType and Theme getters,
            // first read by these bindings, reset any stored index that is not below the item
            // count to 0 and save it; binding with no items would discard every saved choice.
            BindSettingConfig();
            // Bindings only read the properties, so the saved chart type, theme and label setting
            // are applied to the chart here; 3D needs no call because the Show3DChart getter
            // applies it when the binding first reads it.
            ApplyChartType();
            ApplyChartTheme();
            this._series.LabelEnabled = this.ShowChartMark;
        }
        #endregion

        #region [ 属性 ]
        /// <summary>
        /// 统计时长
        /// </summary>
        /// <remarks>
        /// n 表示统计最近 N 期数据；0 表示所有数据。
        /// </remarks>
        public int DataDuring
        {
            get
            {
                // -1 means not loaded yet, which keeps it apart from 0 (all draws); the first read
                // fetches the saved value, with 100 as the default.
                if (this._dataDuring == -1)
                {
                    this._dataDuring = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("DataDuring", 100, SETTING_NODE_NAME);
                }
                return this._dataDuring;
            }
            set
            {
                // Setting the same value returns early, so nothing is saved or rebuilt; the other
                // setters follow the same rule.
                if (this._dataDuring == value)
                {
                    return;
                }
                this._dataDuring = value;
                // Saved as text under this window's node, then the chart is rebuilt for the new
                // range before listeners are notified.
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("DataDuring", this._dataDuring.ToString(), SETTING_NODE_NAME);
                LoadView();
                OnPropertyChanged("DataDuring");
            }
        }

        /// <summary>
        /// 遗漏序列排序类型
        /// </summary>
        /// <remarks>
        /// 0 表示按遗漏先后排序；1 表示按遗漏大小排序。
        /// </remarks>
        public int OrderType
        {
            get
            {
                if (this._orderType == -1)
                {
                    // Read as text so that a blank entry can fall back to 0 (chronological order).
                    string _text = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(_text))
                    {
                        this._orderType = 0;
                    }
                    else
                    {
                        this._orderType = Convert.ToInt32(_text);
                    }
                    // An index outside the combo items, such as 5 with two entries, is reset to 0
                    // and the reset is saved, so the bound combo always gets a valid
                    // SelectedIndex.
                    if (this._orderType < 0 || this._orderType >= cbx_OrderType.Items.Count)
                    {
                        this._orderType = 0;
                        CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", this._orderType.ToString(), SETTING_NODE_NAME);
                    }
                }
                return this._orderType;
            }
            set
            {
                if (this._orderType == value)
                {
                    return;
                }
                this._orderType = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", this._orderType.ToString(), SETTING_NODE_NAME);
                // Needs a full rebuild because LoadView applies the sort while it builds the point
                // list.
                LoadView();
                OnPropertyChanged("OrderType");
            }
        }

        /// <summary>
        /// 显示 3D 图表
        /// </summary>
        public bool? Show3DChart
        {
            get
            {
                if (!this._show3DChart.HasValue)
                {
                    // null means not loaded; blank text gives false, and Convert.ToBoolean reads
                    // the "True" or "False" text that the setter writes through bool?.ToString.
                    string _text3d = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(_text3d))
                    {
                        this._show3DChart = false;
                    }
                    else
                    {
                        this._show3DChart = Convert.ToBoolean(_text3d);
                    }
                    // Applied inside the getter, so the first read (made by the binding in
                    // BindSettingConfig) already sets the chart's 3D mode.
                    main_chart.View3D = this._show3DChart.Value;
                }
                return this._show3DChart;
            }
            set
            {
                if (this._show3DChart == value)
                {
                    return;
                }
                this._show3DChart = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Show3DChart", this._show3DChart.ToString(), SETTING_NODE_NAME);
                // 3D mode is a chart-wide flag and needs no data rebuild.
                main_chart.View3D = value.Value;
                OnPropertyChanged("Show3DChart");
            }
        }

        /// <summary>
        /// 展示图表标记点数值
        /// </summary>
        public bool? ShowChartMark
        {
            get
            {
                if (!this._showChartMark.HasValue)
                {
                    string _text = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(_text))
                    {
                        // Unlike 3D, a blank setting defaults to showing labels; this getter does
                        // not touch the series, so the constructor sets LabelEnabled itself.
                        this._showChartMark = true;
                    }
                    else
                    {
                        this._showChartMark = Convert.ToBoolean(_text);
                    }
                }
                return this._showChartMark;
            }
            set
            {
                if (this._showChartMark == value)
                {
                    return;
                }
                this._showChartMark = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowChartMark", this._showChartMark.ToString(), SETTING_NODE_NAME);
                // Set on the shared series, so it persists across the clear and refill in
                // LoadView.
                this._series.LabelEnabled = value;
                OnPropertyChanged("ShowChartMark");
            }
        }

        /// <summary>
        /// 呈现的图表类型
        /// </summary>
        /// <remarks>
        /// 0 - 表示柱形图
        /// 1 - 表示线形图
        /// </remarks>
        public int ChartType
        {
            get
            {
                if (this._chartType == -1)
                {
                    // Read through the typed accessor with 0 (column chart) as the default; there
                    // is no range check, and ApplyChartType ignores values other than 0 and 1.
                    this._chartType = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ChartType", 0, SETTING_NODE_NAME);
                }
                return this._chartType;
            }
            set
            {
                if (this._chartType == value)
                {
                    return;
                }
                this._chartType = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ChartType", this._chartType.ToString(), SETTING_NODE_NAME);
                // Restyles the existing series; its points are kept.
                ApplyChartType();
                OnPropertyChanged("ChartType");
            }
        }

        /// <summary>
        /// 呈现的图表主题
        /// </summary>
        public int Theme
        {
            get
            {
                if (this._theme == -1)
                {
                    string _text = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(_text))
                    {
                        this._theme = 0;
                    }
                    else
                    {
                        this._theme = Convert.ToInt32(_text);
                    }
                    // Same load-and-reset rule as OrderType, checked against the three theme
                    // entries.
                    if (this._theme < 0 || this._theme >= cbx_themes.Items.Count)
                    {
                        this._theme = 0;
                        CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", this._theme.ToString(), SETTING_NODE_NAME);
                    }
                }
                return this._theme;
            }
            set
            {
                if (this._theme == value)
                {
                    return;
                }
                this._theme = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", this._theme.ToString(), SETTING_NODE_NAME);
                ApplyChartTheme();
                OnPropertyChanged("Theme");
            }
        }
        #endregion
        #region [ 事件 ]
        /// <summary>
        /// 属性值更改时发生的事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region [ 方法 ]
        /// <summary>
        /// 加载配置
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="data">遗漏数据集合</param>
        /// <param name="terms">统计期段集合</param>
        public void LoadConfig(string title, Dictionary<string, List<int>> data, List<int> terms)
        {
            // Detaching first keeps exactly one subscription across repeated calls and stops the
            // ItemsSource and SelectedIndex changes below from running LoadView an extra time;
            // removing a handler that is not attached has no effect.
            this.NormListPresenter.SelectionChanged -= new SelectionChangedEventHandler(NormListPresenter_SelectionChanged);
            this.Title = title;
            this._data = data;
            this._terms = terms;
            // The key list is filled only on the first call; later calls swap in new data and
            // terms but keep the old keys and selection, so the new map must contain every
            // selected key or the lookup in LoadView throws.
            if (NormListPresenter.ItemsSource == null)
            {
                NormListPresenter.ItemsSource = this._data.Keys.ToList();
                NormListPresenter.SelectedIndex = 0;
            }
            // Called directly so the view shows the new data once, whether or not the selection
            // changed.
            NormListPresenter_SelectionChanged(null, null);
            this.NormListPresenter.SelectionChanged += new SelectionChangedEventHandler(NormListPresenter_SelectionChanged);
        }

        /// <summary>
        /// 号码列表选项改变事件
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">事件参数</param>
        private void NormListPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.NormListPresenter.SelectedItem != null)
            {
                // The heading lists every selected key, not only SelectedItem, passed to
                // ToSplitString with a space separator.
                this.run_NormName.Text = "号码 " + this.NormListPresenter.SelectedItems.ToSplitString(" ");
            }
            else
            {
                this.run_NormName.Text = "";
            }
            LoadView();
        }

        /// <summary>
        /// 加载视图
        /// </summary>
        private void LoadView()
        {
            // Cleared first so that an empty selection leaves an empty chart.
            _series.DataPoints.Clear();

            // Returns before _data or _terms are used, so option setters that call LoadView while
            // nothing is selected only clear the chart.
            if (NormListPresenter.SelectedItem == null)
            {
                tbk_ResltData.Text = "";
                return;
            }

            // 0 counts every draw supplied.
            int dataDuring = this.DataDuring == 0 ? _terms.Count : this.DataDuring;

            // - 单个号码的遗漏序列
            List<int> _omitList = new List<int>();
            // For one key each history entry h stands for h missed draws plus the hitting draw, so
            // it uses h+1 draws; entries are copied until dataDuring draws are used. Example with
            // dataDuring 10 and history [3,2,6]: totals 4 and 7 keep 3 and 2, the next would reach
            // 14, so the 3 remaining draws are added as a final omission, giving [3,2,3].
            if (NormListPresenter.SelectedItems.Count == 1)
            {
                string _normName = NormListPresenter.SelectedItem.ToString();
                List<int> _historyOmitData = _data[_normName];
                // Running count of draws covered; if the history runs out first, the list just
                // ends with fewer than dataDuring draws.
                int _total_oct = 0;
                foreach (int _hod in _historyOmitData)
                {
                    int _tmp_total_oct = _total_oct + _hod + 1;
                    if (_tmp_total_oct < dataDuring)
                    {
                        _omitList.Add(_hod);
                        _total_oct = _tmp_total_oct;
                    }
                    else if (_tmp_total_oct == dataDuring)
                    {
                        // A hit on exactly the last counted draw adds a trailing 0 for the current
                        // omission: history [3,5] with dataDuring 10 gives [3,5,0].
                        _omitList.Add(_hod); _omitList.Add(0);
                        _total_oct = _tmp_total_oct;
                        break;
                    }
                    else
                    {
                        _omitList.Add(dataDuring - _total_oct);
                        _total_oct = dataDuring;
                        break;
                    }
                }
            }
            else
            {
                // - 多个号码依据同一期统计数据统一统计
                List<List<int>> _normsHistoryOmit = new List<List<int>>();
                // For several keys each history is expanded into one flag per draw, 0 for a miss
                // and 1 for a hit, and cut at dataDuring draws as in the single-key path, so
                // position i is the i-th counted draw for every key.
                foreach (string _normName in this.NormListPresenter.SelectedItems)
                {
                    List<int> _historyOmitData = _data[_normName];
                    List<int> _omitArray = new List<int>(dataDuring);
                    int _total_oct = 0;
                    foreach (int _hod in _historyOmitData)
                    {
                        int _tmp_total_oct = _total_oct + _hod + 1;
                        if (_tmp_total_oct < dataDuring)
                        {
                            for (int i = 0; i < _hod; i++)
                            {
                                _omitArray.Add(0);
                            }
                            _omitArray.Add(1);
                            _total_oct = _tmp_total_oct;
                        }
                        else if (_tmp_total_oct == dataDuring)
                        {
                            for (int i = 0; i < _hod; i++)
                            {
                                _omitArray.Add(0);
                            }
                            _omitArray.Add(1);
                            _total_oct = _tmp_total_oct;
                            break;
                        }
                        else
                        {
                            // A cut-off final omission adds only misses, with no closing hit.
                            for (int i = 0; i < dataDuring - _total_oct; i++)
                            {
                                _omitArray.Add(0);
                            }
                            _total_oct = dataDuring;
                            break;
                        }
                    }
                    _normsHistoryOmit.Add(_omitArray);
                }
                //统计一组号码期内是否至少有一期有数据
                int _omited = 0;
                // Only positions present in every array are compared, so the shortest array limits
                // the result. A draw counts as a hit for the group when any selected key hits;
                // misses add to _omited and each group hit closes one omission. Example: flags
                // [0,1,1] and [0,0,1] give one miss then two hits, so the list becomes [1,0].
                for (int i = 0; i < _normsHistoryOmit.Min(x => x.Count); i++)
                {
                    bool _isOmit = true;
                    foreach (List<int> _omitArray in _normsHistoryOmit)
                    {
                        if (_omitArray[i] == 1)
                        {
                            _isOmit = false;
                            break;
                        }
                    }

                    if (!_isOmit)
                    {
                        _omitList.Add(_omited);
                        _omited = 0;
                    }
                    else
                    {
                        _omited++;
                    }
                }
                // A run of misses at the end is kept as the current omission; unlike the
                // single-key path, no trailing 0 is added when the last draw is a hit.
                if (_omited != 0) _omitList.Add(_omited);
            }

            // - 判断排序类型，按遗漏大小降序排序
            if (this.OrderType == 1) _omitList = _omitList.OrderByDescending(x => x).ToList();

            // - 视图加数据
            for (int i = 0; i <= _omitList.Count - 1; i++)
            {
                // X labels are list positions after any sort, so in descending order they no
                // longer follow draw order.
                DataPoint _dp = new DataPoint();
                _dp.YValue = _omitList[i];
                _dp.AxisXLabel = i.ToString();
                _series.DataPoints.Add(_dp);
            }

            // - 数据统计
            StringBuilder _resltText = new StringBuilder();
            _resltText.Append("平均值：");
            // Average (two decimals), maximum and minimum are taken from the same list the chart
            // shows, including any cut-off final omission or trailing 0.
            _resltText.Append(_omitList.Average(x => x).ToString("F2"));
            _resltText.Append("   最大值：");
            _resltText.Append(_omitList.Max());
            _resltText.Append("   最小值：");
            _resltText.Append(_omitList.Min());

            // The range text runs from the first term to either the last term or the term at
            // position dataDuring-1; with duration 0, dataDuring already equals the term count, so
            // the second branch shows the last term.
            if (dataDuring > _terms.Count)
            {
                run_DataDuring.Text = string.Concat("  统计从 ",
                    _terms[0],
                    " 期到 ",
                    _terms[_terms.Count - 1],
                    " 期的遗漏数据");
            }
            else
            {
                run_DataDuring.Text = string.Concat("  统计从 ",
                    _terms[0],
                    " 期到 ",
                    _terms[dataDuring - 1],
                    " 期的遗漏数据");
            }

            this.tbk_ResltData.Text = _resltText.ToString();
        }

        /// <summary>
        /// 绑定设置
        /// </summary>
        private void BindSettingConfig()
        {
            // - 遗漏统计数据排序选项（0 表示按遗漏先后排序；1 表示按遗漏大小排序）
            var _orderTypeOption = new Binding("OrderType");
            // Every binding here is two-way with this window as the source, so control edits go
            // through the property setters, which save and apply them.
            _orderTypeOption.Source = this;
            _orderTypeOption.Mode = BindingMode.TwoWay;
            this.cbx_OrderType.SetBinding(Selector.SelectedIndexProperty, _orderTypeOption);

            // - 统计时长（n 表示统计最近 N 期数据，0 表示所有数据）
            var _durationOption = new Binding("DataDuring");
            _durationOption.Source = this;
            _durationOption.Mode = BindingMode.TwoWay;
            // The editor's value is the DataDuring count; its maximum was set in the constructor.
            input_During.SetBinding(NumberEditor.ValueProperty, _durationOption);

            //- 图表 3D 显示选项
            var _3dViewOption = new Binding("Show3DChart");
            _3dViewOption.Source = this;
            _3dViewOption.Mode = BindingMode.TwoWay;
            // CheckBox.IsChecked is bool?, which matches the nullable Show3DChart and
            // ShowChartMark properties.
            ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, _3dViewOption);

            //- 图表标记点数值
            var _chartMarkOption = new Binding("ShowChartMark");
            _chartMarkOption.Source = this;
            _chartMarkOption.Mode = BindingMode.TwoWay;
            ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, _chartMarkOption);

            //- 图表类型
            var _chartTypeOption = new Binding("ChartType");
            _chartTypeOption.Source = this;
            _chartTypeOption.Mode = BindingMode.TwoWay;
            this.cbx_ChartType.SetBinding(Selector.SelectedIndexProperty, _chartTypeOption);

            //- 图表主题
            var _themesOption = new Binding("Theme");
            _themesOption.Source = this;
            _themesOption.Mode = BindingMode.TwoWay;
            this.cbx_themes.SetBinding(Selector.SelectedIndexProperty, _themesOption);
        }

        /// <summary>
        /// 触发一个属性更改事件
        /// </summary>
        /// <param name="property">属性名称。</param>
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// 应用图表类型
        /// </summary>
        private void ApplyChartType()
        {
            // Values other than 0 and 1 leave the series as it is, which at start-up is the line
            // rendering set in the constructor.
            switch (this.ChartType)
            {
                case 0: // - 柱形图
                    this._series.RenderAs = RenderAs.Column;
                    break;
                case 1: // - 线形图
                    this._series.RenderAs = RenderAs.Line;
                    break;
            }
        }

        /// <summary>
        /// 应用图表主题
        /// </summary>
        private void ApplyChartTheme()
        {
            // The Theme getter limits a loaded index to 0..2, so a loaded value always matches one
            // of these cases.
            switch (this.Theme)
            {
                case 0: // - 主题一
                    this.main_chart.Theme = "Theme1";
                    break;
                case 1: // - 主题二
                    this.main_chart.Theme = "Theme2";
                    break;
                case 2: // - 主题三
                    this.main_chart.Theme = "Theme3";
                    break;
            }
        }

        /// <summary>
        /// On each window state change, queues two dispatcher callbacks: the first hides the chart
        /// and updates its layout, and the second, queued only when the first runs, shows it and
        /// updates the layout again, so the chart goes through a fresh layout pass after the state
        /// change.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.main_chart.Visibility = System.Windows.Visibility.Hidden;
                this.main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.main_chart.Visibility = System.Windows.Visibility.Visible;
                    this.main_chart.UpdateLayout();
                }));
            }));
        }
        #endregion
    }
}
