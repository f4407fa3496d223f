/*
 * Shows a chart of the omission values for whichever number is picked in a list, and keeps the
 * window's chart options in the user settings under one node. LoadConfig supplies the title and a
 * dictionary that maps each number to its omission list. Selecting a number runs LoadView, which
 * trims that list to the configured number of draws, optionally sorts it, rebuilds the single
 * chart series and writes the average, maximum and minimum into the heading. Six properties read
 * their stored values lazily, persist every change and are bound two-way to the option controls.
 * Changing the draw count or the order reloads the view, while the chart type, theme, 3D and label
 * options only restyle the chart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Visifire.Charts;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataYiLouZouShiWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DataYiLouZouShiWindow : Controls.RGBRibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Settings node under which every option of this window is read and written.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataYiLouZouShiWindow";
        public new event PropertyChangedEventHandler PropertyChanged;			//属性更改变时发生


        /// <summary>
        /// Keys are the numbers shown in NormListPresenter; LoadView walks each value list in
        /// order.
        /// </summary>
        private Dictionary<int, List<int>> _data;            //当前数据

        /// <summary>
        /// The only series on the chart: LoadView rebuilds its DataPoints, and the ChartType and
        /// ShowChartMark options change its RenderAs and LabelEnabled.
        /// </summary>
        private DataSeries _series;

        public DataYiLouZouShiWindow()
        {
            InitializeComponent();


            _series = new DataSeries() { RenderAs = RenderAs.Line };
            main_chart.Series.Add(_series);
            var axisX = new Axis();
            axisX.TitleFontSize = 12;
            axisX.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            axisX.Title = "X：遗漏序列";
            var axisY = new Axis();
            axisY.TitleFontSize = 12;
            axisY.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            axisY.Title = "Y：遗漏值";
            main_chart.AxesX.Add(axisX);
            main_chart.AxesY.Add(axisY);
            // Combo items must be added before the bindings are set, because the OrderType and
            // Theme getters reset any stored index at or beyond Items.Count to 0.
            cbx_OrderType.Items.Add("按遗漏先后排序");
            cbx_OrderType.Items.Add("按遗漏大小排序");
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "线形图"));
            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");

            // Binding reads each property, which loads it from the settings; ApplyChartType and
            // ApplyChartTheme then push the loaded values onto the chart, since only the setters
            // do that and they do nothing when the value is unchanged.
            BindSettingConfig();
            ApplyChartType();
            ApplyChartTheme();

            // The ShowChartMark getter does not touch the series, so the stored value (true when
            // nothing is stored) is applied here.
            _series.LabelEnabled = ShowChartMark;
        }


        /// <summary>
        /// 数据期数
        /// </summary>
        public int DataDuring
        {
            get
            {
                // -1 marks the value as not read yet; after the first read the field is the only
                // source, and the settings are written only by the setter.
                if (this._dataDuring == -1)
                {
                    this._dataDuring = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("DataDuring", 100, SETTING_NODE_NAME);
                }
                return this._dataDuring;
            }
            set
            {
                // Returning on an unchanged value avoids rewriting the setting and rebuilding the
                // chart when the two-way binding writes back what it has just read.
                if (this._dataDuring == value)
                {
                    return;
                }
                this._dataDuring = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("DataDuring", this._dataDuring.ToString(), SETTING_NODE_NAME);
                // The chart is rebuilt before the notification, because LoadView trims the data by
                // this value.
                this.LoadView();
                this.OnPropertyChanged("DataDuring");
            }
        }

        /// <summary>
        /// 排序方式
        /// </summary>
        public int OrderType
        {
            get
            {
                if (this._orderType == -1)
                {
                    var value = CoreClient.Current.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        this._orderType = 0;
                    }
                    else
                    {
                        this._orderType = Convert.ToInt32(value);
                    }
                    // An index outside the combo's items, such as 5 when there are two items, is
                    // reset to 0 and written back so the stored setting is corrected as well; a
                    // non-numeric stored string makes Convert.ToInt32 throw.
                    if (this._orderType < 0 || this._orderType >= this.cbx_OrderType.Items.Count)
                    {
                        this._orderType = 0;
                        CoreClient.Current.UserLotterySettings.SetAttributeValue("OrderType", this._orderType.ToString(), SETTING_NODE_NAME);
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
                CoreClient.Current.UserLotterySettings.SetAttributeValue("OrderType", this._orderType.ToString(), SETTING_NODE_NAME);
                this.LoadView();
                this.OnPropertyChanged("OrderType");
            }
        }

        /// <summary>
        /// 3D视图
        /// </summary>
        public bool? Show3DChart
        {
            get
            {
                if (!this._show3DChart.HasValue)
                {
                    var value = CoreClient.Current.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        this._show3DChart = false;
                    }
                    else
                    {
                        this._show3DChart = Convert.ToBoolean(value);
                    }
                    // View3D is otherwise set only by the setter, so the first read also applies
                    // the loaded value to the chart.
                    this.main_chart.View3D = this._show3DChart.Value;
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
                CoreClient.Current.UserLotterySettings.SetAttributeValue("Show3DChart", this._show3DChart.ToString(), SETTING_NODE_NAME);
                this.main_chart.View3D = value.Value;
                this.OnPropertyChanged("Show3DChart");
            }
        }


        /// <summary>
        /// 显示统计图数值
        /// </summary>
        public bool? ShowChartMark
        {
            get
            {
                if (!this._showChartMark.HasValue)
                {
                    var value = CoreClient.Current.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        // With nothing stored, value labels default to shown, while Show3DChart
                        // defaults to off.
                        this._showChartMark = true;
                    }
                    else
                    {
                        this._showChartMark = Convert.ToBoolean(value);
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
                CoreClient.Current.UserLotterySettings.SetAttributeValue("ShowChartMark", this._showChartMark.ToString(), SETTING_NODE_NAME);
                this._series.LabelEnabled = value;
                this.OnPropertyChanged("ShowChartMark");
            }
        }



        /// <summary>
        /// 统计图表类型
        /// </summary>
        public int ChartType
        {
            get
            {
                // Unlike OrderType and Theme, the stored chart type is not range-checked;
                // ApplyChartType ignores values other than 0 and 1 and leaves the current
                // RenderAs.
                if (this._chartType == -1)
                {
                    this._chartType = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("ChartType", 0, SETTING_NODE_NAME);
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
                CoreClient.Current.UserLotterySettings.SetAttributeValue("ChartType", this._chartType.ToString(), SETTING_NODE_NAME);
                this.ApplyChartType();
                this.OnPropertyChanged("ChartType");
            }
        }

        /// <summary>
        /// 统计图表主题
        /// </summary>
        public int Theme
        {
            get
            {
                if (this._theme == -1)
                {
                    var value = CoreClient.Current.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        this._theme = 0;
                    }
                    else
                    {
                        this._theme = Convert.ToInt32(value);
                    }
                    // Same reset to 0 and write-back as OrderType, checked against the three theme
                    // items.
                    if (this._theme < 0 || this._theme >= this.cbx_themes.Items.Count)
                    {
                        this._theme = 0;
                        CoreClient.Current.UserLotterySettings.SetAttributeValue("Theme", this._theme.ToString(), SETTING_NODE_NAME);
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
                CoreClient.Current.UserLotterySettings.SetAttributeValue("Theme", this._theme.ToString(), SETTING_NODE_NAME);
                this.ApplyChartTheme();
                this.OnPropertyChanged("Theme");
            }
        }

        #region 入口方法

        /// <summary>
        /// 载入配置
        /// </summary>
        public void LoadConfig(string title, Dictionary<int, List<int>> data)
        {
            // The handler is detached while the list is repopulated, because it dereferences
            // SelectedItem and would otherwise run during the swap.
            this.NormListPresenter.SelectionChanged -= NormListPresenter_SelectionChanged;

            this.Title = title;
            _data = data;

            this.NormListPresenter.ItemsSource = this._data.Keys;

            this.NormListPresenter.SelectedIndex = 0;

            // Calling the handler directly after selecting index 0 draws the chart exactly once,
            // whether or not the selection actually changed.
            this.NormListPresenter_SelectionChanged(null, null);
            this.NormListPresenter.SelectionChanged += NormListPresenter_SelectionChanged;
        }

        private void NormListPresenter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // LoadView then replaces this text with one that also carries the statistics.
            this.TextBlock_NormName.Text = new StringBuilder("号码 ").Append(this.NormListPresenter.SelectedItem.ToString()).ToString();

            this.LoadView();
        }

        #endregion

        private void LoadView()
        {
            // The old points are cleared first, so an empty selection leaves an empty chart.
            this._series.DataPoints.Clear();
            if (this.NormListPresenter.SelectedItem==null)
            {
                return;
            }
            // The selected item is one of _data's int keys, since LoadConfig sets ItemsSource to
            // _data.Keys.
            var num = (int)this.NormListPresenter.SelectedItem;

            var nums = this._data[num];
            List<int> enableDatas = new List<int>();
            // count totals the draws covered so far, each omission value plus one for the draw
            // that ended it; values are taken until count reaches DataDuring.
            int count = 0;
            foreach (var item in nums)
            {
                var count2 = count + item+1;
                if (count2 < this.DataDuring)
                {
                    enableDatas.Add(item);
                    count = count2;
                }
                else if(count2 == this.DataDuring)
                {
                    // When the total lands exactly on DataDuring, a trailing 0 is added; for
                    // example, DataDuring 10 and [3, 5] give counts 4 and 10, so the result is [3,
                    // 5, 0].
                    enableDatas.Add(item);
                    enableDatas.Add(0);
                    count = count2;
                    break;
                }
                else
                {
                    // When an item would overrun, only the remaining draws are kept: DataDuring 10
                    // and [3, 2, 5] give counts 4, 7 and then 13, so the last value becomes 10 - 7
                    // = 3 and the result is [3, 2, 3]. If the list runs out first, all of its
                    // values are used untrimmed.
                    enableDatas.Add(this.DataDuring - count);
                    count = this.DataDuring;
                    break;
                }
            }

            // Order 1 sorts ascending by value; order 0 keeps the list order.
            if (this.OrderType==1)
            {
                enableDatas = enableDatas.OrderBy(x => x).ToList();
            }

            for (int i = 0; i <= enableDatas.Count-1; i++)
            {
                var dataPoint = new DataPoint();
                dataPoint.YValue = enableDatas[i];
                // X labels are the positions 0, 1, 2 and so on in the final list, so after sorting
                // they no longer follow the original order.
                dataPoint.AxisXLabel = i.ToString();
                this._series.DataPoints.Add(dataPoint);
            }

            var title = new StringBuilder("号码 ").Append(this.NormListPresenter.SelectedItem.ToString());
            title.Append("          平均值：");
            // The statistics cover the trimmed list, including any trailing 0 or shortened last
            // value; for [3, 2, 3] the heading shows average 2.67, maximum 3 and minimum 2.
            title.Append(enableDatas.Average().ToString("F2"));
            title.Append("   最大值：");
            title.Append(enableDatas.Max().ToString());
            title.Append("   最小值：");
            title.Append(enableDatas.Min().ToString());
            this.TextBlock_NormName.Text = title.ToString();
        }

        /// <summary>
        /// 绑定配置
        /// </summary>
        private void BindSettingConfig()
        {
            // Each binding uses this window as source in TwoWay mode, so edits in a control go
            // through the property setter (persist and refresh) and OnPropertyChanged updates the
            // control.
            var bind= new Binding("OrderType");
            bind.Source = this;
            bind.Mode = BindingMode.TwoWay;
            this.cbx_OrderType.SetBinding(Controls.RGBComboBox.SelectedIndexProperty, bind);

            bind = new Binding("DataDuring");
            bind.Source = this;
            bind.Mode = BindingMode.TwoWay;
            this.input_During.SetBinding(Controls.NumberEditor.ValueProperty, bind);

            bind = new Binding("Show3DChart");
            bind.Source = this;
            bind.Mode = BindingMode.TwoWay;
            this.ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, bind);
            bind = new Binding("ShowChartMark");
            bind.Source = this;
            bind.Mode = BindingMode.TwoWay;
            this.ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, bind);

            bind = new Binding("ChartType");
            bind.Source = this;
            bind.Mode = BindingMode.TwoWay;
            this.cbx_ChartType.SetBinding(Controls.RGBComboBox.SelectedIndexProperty, bind);

            bind = new Binding("Theme");
            bind.Source = this;
            bind.Mode = BindingMode.TwoWay;
            this.cbx_themes.SetBinding(Controls.RGBComboBox.SelectedIndexProperty, bind);
        }

        /// <summary>
        /// Raises the event declared with new in this class; handlers attached to the base class's
        /// PropertyChanged are not called.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// -1 or null means not loaded yet; each property getter fills its field from the settings
        /// on first read.
        /// </summary>
        private int _dataDuring = -1;
        private int _orderType = -1;
        private bool? _show3DChart = null;
        private bool? _showChartMark = null;
        private int _chartType = -1;
        private int _theme = -1;

        private void ApplyChartType()
        {
            // Index 0 renders columns and 1 renders lines, matching the order of cbx_ChartType's
            // items.
            switch (ChartType)
            {
                case 0:
                    this._series.RenderAs = RenderAs.Column;
                    break;
                case 1:
                    this._series.RenderAs = RenderAs.Line;
                    break;
                default:
                    break;
            }
        }

        private void ApplyChartTheme()
        {
            // Indices 0 to 2 map to the chart themes Theme1 to Theme3 in the order of cbx_themes'
            // items; other values keep the current theme.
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

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            // After each window state change the chart is collapsed and then, in a later
            // dispatcher callback, made visible again, each step followed by UpdateLayout, so it
            // is measured and arranged again at the new window size.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.main_chart.Visibility = Visibility.Collapsed;
                this.main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.main_chart.Visibility = Visibility.Visible;
                    this.main_chart.UpdateLayout();
                }));
            }));
        }
    }
}
