/*
 * Counts, for one key chosen from a caller-supplied dictionary of integer lists, how often each
 * value occurs within a window of DataDuring steps, and charts those counts as a single Visifire
 * series. LoadConfig supplies the data and selects the first key. LoadView rebuilds the chart
 * points whenever the selection, window length or sort order changes. Six display settings are
 * lazily loaded properties backed by CoreClient.Current.UserLotterySettings under one node name,
 * bound two-way to the toolbar controls. Each setter saves the new value, applies it to the chart
 * or reloads the view, and then raises PropertyChanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataYiLouTongJiWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DataYiLouTongJiWindow : Controls.RGBRibbonWindow, System.ComponentModel.INotifyPropertyChanged
    {
        #region 构造函数
        public DataYiLouTongJiWindow()
        {
            this.InitializeComponent();
            // The series starts as a line chart. ApplyChartType below replaces this only when
            // ChartType is 0 or 1, so any other stored value keeps the line rendering.
            _series = new Visifire.Charts.DataSeries() { RenderAs = Visifire.Charts.RenderAs.Line };
            this.main_chart.Series.Add(_series);
            Visifire.Charts.Axis x = new Visifire.Charts.Axis();
            x.TitleFontSize = 12;
            x.TitleFontColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 100, 0));
            x.Title = "X：遗漏值";
            Visifire.Charts.Axis y = new Visifire.Charts.Axis();
            y.TitleFontSize = 12;
            y.TitleFontColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 100, 0));
            y.Title = "Y：遗漏次数";
            this.main_chart.AxesX.Add(x);
            this.main_chart.AxesY.Add(y);

            // The items must be added before BindSettingConfig runs. The OrderType and Theme
            // getters clamp stored indexes against Items.Count, and with no items every stored
            // value would be reset to 0 and saved.
            this.cbx_OrderType.Items.Add("按遗漏次数排序");
            this.cbx_OrderType.Items.Add("按遗漏大小排序");
            // Each item pairs an image path with a caption. The item's position is the ChartType
            // index, so index 0 means column and index 1 means pie in ApplyChartType.
            this.cbx_ChartType.Items.Add(new System.Collections.Generic.KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            this.cbx_ChartType.Items.Add(new System.Collections.Generic.KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));
            this.cbx_themes.Items.Add("主题1");
            this.cbx_themes.Items.Add("主题2");
            this.cbx_themes.Items.Add("主题3");
            this.BindSettingConfig();
            this.ApplyChartType();
            this.ApplyChartTheme();

            // The ShowChartMark getter only loads the flag and does not touch the series, so the
            // stored setting is pushed onto the series once here.
            this._series.LabelEnabled = this.ShowChartMark;
        }
        #endregion

        #region 字段/属性
        /// <summary>
        /// This is the settings node under which every property of this window is read and written.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataYiLouTongJiWindow";
        /// <summary>
        /// The value -1 marks "not yet loaded". A caller that sets -1 would therefore make the next
        /// read reload from settings.
        /// </summary>
        private int _dataDuring = -1;
        public int DataDuring
        {
            get
            {
                if (this._dataDuring == -1)
                {
                    // When nothing is stored, the default is the current size of the core data
                    // source, so the window covers all of it.
                    this._dataDuring = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("DataDuring", CoreClient.Current.DataManager.DataSource.Count, SETTING_NODE_NAME);
                }
                return this._dataDuring;
            }
            set
            {
                if (this._dataDuring == value)
                {
                    return;
                }
                // The field is updated before LoadView runs, because LoadView reads DataDuring for
                // its cut-off.
                this._dataDuring = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("DataDuring", this._dataDuring.ToString(), SETTING_NODE_NAME);
                this.LoadView();
                this.OnPropertyChanged("DataDuring");
            }
        }
        private int _orderType = -1;
        public int OrderType
        {
            get
            {
                if (this._orderType == -1)
                {
                    // The value is read as raw text so that an empty entry can default to index 0
                    // before conversion.
                    string s = CoreClient.Current.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(s))
                    {
                        this._orderType = 0;
                    }
                    else
                    {
                        this._orderType = Convert.ToInt32(s);
                    }
                    // An out-of-range index, for example 5 with two items, is reset to 0 and
                    // written back so the stored value agrees with the combo box.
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
        private bool? _show3DChart = null;
        public bool? Show3DChart
        {
            get
            {
                if (!this._show3DChart.HasValue)
                {
                    string s = CoreClient.Current.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(s))
                    {
                        this._show3DChart = false;
                    }
                    else
                    {
                        this._show3DChart = Convert.ToBoolean(s);
                    }
                    // The first read also applies the loaded value to the chart. Because of this,
                    // the binding set up in the constructor is enough to restore 3D view.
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
        private bool? _showChartMark = null;
        public bool? ShowChartMark
        {
            get
            {
                if (!this._showChartMark.HasValue)
                {
                    string s = CoreClient.Current.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(s))
                    {
                        // When no value is stored, point labels default to shown.
                        this._showChartMark = true;
                    }
                    else
                    {
                        this._showChartMark = Convert.ToBoolean(s);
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
        private int _chartType = -1;
        public int ChartType
        {
            get
            {
                if (this._chartType == -1)
                {
                    // Unlike OrderType and Theme, this value is not range-checked. An unknown
                    // index is stored as is and ignored by ApplyChartType.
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
        private int _theme = -1;
        public int Theme
        {
            get
            {
                if (this._theme == -1)
                {
                    string s = CoreClient.Current.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(s))
                    {
                        this._theme = 0;
                    }
                    else
                    {
                        this._theme = Convert.ToInt32(s);
                    }
                    // The upper bound comes from the three theme items added in the constructor,
                    // which match cases 0 to 2 of ApplyChartTheme.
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
        /// <summary>
        /// Maps each selectable key to the list of values that LoadView walks in order. It is null
        /// until LoadConfig is called.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> _data;
        private Visifire.Charts.DataSeries _series;
        /// <summary>
        /// Holds the window-limited values from the latest LoadView, after the last entry has been
        /// cut off or a closing 0 appended.
        /// </summary>
        private System.Collections.Generic.List<int> _currentActualData;
        #endregion

        #region 方法
        /// <summary>
        /// Title is set before any export, because Button_Export_Click builds the file name from
        /// it.
        /// </summary>
        public void LoadConfig(string title, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> data)
        {
            // The handler is detached while SelectedIndex changes, so that setting index 0 does
            // not load the view twice. Detaching first also means repeated calls leave exactly one
            // subscription.
            this.NormListPresenter.SelectionChanged -= this.NormListPresenter_SelectionChanged;
            this.Title = title;
            this._data = data;
            this.NormListPresenter.ItemsSource = this._data.Keys;
            this.NormListPresenter.SelectedIndex = 0;
            // The handler is called by hand once. Its sender and argument are ignored, so passing
            // nulls is enough to set the caption and load the first key.
            this.NormListPresenter_SelectionChanged(null, null);
            this.NormListPresenter.SelectionChanged += this.NormListPresenter_SelectionChanged;
        }

        private void Button_Export_Click(object sender, RoutedEventArgs e)
        {
            if (this.NormListPresenter.SelectedItem == null)
            {
                return;
            }
            int key = (int)this.NormListPresenter.SelectedItem;
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "文本文档(*.txt)|*.txt";
            // Spaces in the title become underscores, so "a b" with key 7 suggests "a_b_号码7".
            sfd.FileName = this.Title.Replace(" ", "_") + "_号码" + key.ToString();
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string Path = sfd.FileName;
                StringBuilder sb = new StringBuilder();
                // Rows are written in the chart's current point order, so the chosen sort order
                // carries into the file.
                foreach (var item in this._series.DataPoints)
                {
                    sb.Append(item.AxisXLabel);
                    sb.Append(":");
                    // Each line has the form "value:count" and ends with CRLF. The count is cast
                    // back to int from the chart's double YValue.
                    sb.Append((int)item.YValue);
                    sb.Append("\r\n");
                }
                ZalvaNex.FileSystem.SaveSafeFileForString(sb.ToString(), Path);
                ZalvaNex.Controls.RGBMessageBox.Show("数据导出成功。");
            }
        }

        private void LoadView()
        {
            // The points are cleared before the null check. With no selection, for example when a
            // setter fires before LoadConfig, the chart is left empty and _data is never touched.
            this._series.DataPoints.Clear();
            if (this.NormListPresenter.SelectedItem == null)
            {
                return;
            }
            int key = (int)this.NormListPresenter.SelectedItem;
            System.Collections.Generic.List<int> actualData_Full = this._data[key];
            this._currentActualData = new System.Collections.Generic.List<int>();
            int sum = 0;
            // Each entry uses item+1 steps, so sum counts the steps covered so far. For [2,3,5]
            // with DataDuring 7: 2 gives sum 3, then 3 reaches exactly 7, so 3 and a closing 0 are
            // added, giving [2,3,0]. With DataDuring 5, the 3 overshoots (3+3+1=7), so the
            // remainder 5-3=2 is added instead, giving [2,2].
            foreach (int item in actualData_Full)
            {
                int temp = sum + item + 1;
                if (temp < this.DataDuring)
                {
                    this._currentActualData.Add(item);
                    sum = temp;
                }
                else if (temp == this.DataDuring)
                {
                    this._currentActualData.Add(item);
                    this._currentActualData.Add(0);
                    sum = temp;
                    break;
                }
                else
                {
                    // The last entry that crosses the window is cut to the steps that remain
                    // within it.
                    this._currentActualData.Add(this.DataDuring - sum);
                    sum = this.DataDuring;
                    break;
                }
            }
            // Index 0 is the count-ordered entry of cbx_OrderType, and any other index orders by
            // value. Both orders are ascending. Ties keep GroupBy's first-appearance order,
            // because OrderBy is stable.
            if (this.OrderType == 0)
            {
                foreach (var item in this._currentActualData.GroupBy(x => x).OrderBy(y => y.Count()))
                {
                    Visifire.Charts.DataPoint dp = new Visifire.Charts.DataPoint();
                    // Y is the number of times the value occurs and the X label is the value
                    // itself, matching the axis titles set in the constructor. For example, [2,2]
                    // gives a single point "2" with height 2.
                    dp.YValue = item.Count();
                    dp.AxisXLabel = item.Key.ToString();
                    this._series.DataPoints.Add(dp);
                }
            }
            else
            {
                foreach (var item in this._currentActualData.GroupBy(x => x).OrderBy(y => y.Key))
                {
                    Visifire.Charts.DataPoint dp = new Visifire.Charts.DataPoint();
                    dp.YValue = item.Count();
                    dp.AxisXLabel = item.Key.ToString();
                    this._series.DataPoints.Add(dp);
                }
            }
        }

        /// <summary>
        /// Each binding uses this window as its source and TwoWay mode. Setting a binding reads the
        /// property, which runs its lazy load from settings. A change in the control then calls the
        /// property setter, which saves the value and applies it.
        /// </summary>
        private void BindSettingConfig()
        {

            Binding b1 = new Binding("OrderType");
            b1.Source = this;
            b1.Mode = BindingMode.TwoWay;
            this.cbx_OrderType.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, b1);

            Binding b2 = new Binding("DataDuring");
            b2.Source = this;
            b2.Mode = BindingMode.TwoWay;
            this.input_During.SetBinding(Controls.NumberEditor.ValueProperty, b2);

            Binding b3 = new Binding("Show3DChart");
            b3.Source = this;
            b3.Mode = BindingMode.TwoWay;
            this.ckb_view3d.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, b3);

            Binding b4 = new Binding("ShowChartMark");
            b4.Source = this;
            b4.Mode = BindingMode.TwoWay;
            this.ckb_shownumber.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, b4);

            Binding b5 = new Binding("ChartType");
            b5.Source = this;
            b5.Mode = BindingMode.TwoWay;
            this.cbx_ChartType.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, b5);

            Binding b6 = new Binding("Theme");
            b6.Source = this;
            b6.Mode = BindingMode.TwoWay;
            this.cbx_themes.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, b6);
        }

        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        private void NormListPresenter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Updates the caption and reloads the chart. It relies on LoadConfig having set the
            // items and selected one.
            this.TextBlock_NormName.Text = "号码 " + this.NormListPresenter.SelectedItem.ToString();
            this.LoadView();
        }

        private void ApplyChartType()
        {
            switch (this.ChartType)
            {
                default:
                    break;
                case 0:
                    this._series.RenderAs = Visifire.Charts.RenderAs.Column;
                    break;
                case 1:
                    this._series.RenderAs = Visifire.Charts.RenderAs.Pie;
                    break;
            }
        }

        private void ApplyChartTheme()
        {
            switch (this.Theme)
            {
                default:
                    break;
                case 0:
                    this.main_chart.Theme = "Theme1";
                    break;
                case 1:
                    this.main_chart.Theme = "Theme2";
                    break;
                case 2:
                    this.main_chart.Theme = "Theme3";
                    break;
            }
        }

        #endregion

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // After a window state change, the chart is collapsed and then made visible again on
            // two separate dispatcher turns, each followed by UpdateLayout. This makes the chart
            // go through a fresh layout at the new window size.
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

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

    }
}
