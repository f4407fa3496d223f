/*
 * Charts how often each omission value occurs for one number picked from a list, within a
 * user-chosen span of terms, and keeps the chart options in per-user settings. LoadConfig supplies
 * a dictionary from each number to its raw values, plus the term list. Picking a number, or
 * changing the span or the sort order, rebuilds the single chart series through LoadView. Each
 * option property reads its stored value lazily on first get; its setter saves the new value,
 * applies it to the chart and raises PropertyChanged, so the two-way bindings made in the
 * constructor keep the controls in step. The export button writes the series currently shown to a
 * text file.
 */
using ZalvaNex.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Visifire.Charts;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 遗漏统计窗口
    /// </summary>
    public partial class DataYiLouTongJiWindow : RGBWindow, INotifyPropertyChanged
    {
        #region Member

        /// <summary>
        /// All six option keys of this window are read and written under this node of
        /// UserLotterySettings.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataYiLouTongJiWindow";//统计遗漏的配置路径

        /// <summary>
        /// Keyed by number value; the keys fill NormListPresenter, and each list holds the raw
        /// values that LoadView cuts to the span and counts for that number.
        /// </summary>
        private Dictionary<int, List<int>> _data;//统计数据，分组统计值

        /// <summary>
        /// Term numbers in order; only the first entry and the one at the end of the chosen span
        /// are read, for the caption text.
        /// </summary>
        private List<int> _terms;//传入列表的期号

        /// <summary>
        /// The only series on the chart: LoadView clears and refills it, ApplyChartType and
        /// ShowChartMark change how it renders, and export reads its points back.
        /// </summary>
        private DataSeries _series;//统计图数据对象

        /// <summary>
        /// Rebuilt on every LoadView from the selected number's raw values, cut to the span in
        /// DataDuring.
        /// </summary>
        private List<int> _currentActualData;//当前统计的实际数据

        #region Setting

        /// <summary>
        /// -1 means the value has not yet been read from settings; the int options below use the
        /// same sentinel, and the bool? options use null.
        /// </summary>
        private int _dataDuring = -1;//数据范围选项

        private int _orderType = -1;//排序方式

        private bool? _show3DChart;//显示3D效果

        private bool? _showChartMark;//显示统计值

        private int _chartType = -1;//图表类型

        private int _theme = -1;//图表主题

        #endregion

        #endregion

        /// <summary>
        /// 构造遗漏统计窗口
        /// </summary>
        public DataYiLouTongJiWindow()
        {
            InitializeComponent();
            // The span editor's upper limit comes from the client's maximum data count and is only
            // set when a client exists.
            if (CoreApp.CurApp != null && CoreApp.CurApp.CurClient != null)
            {
                input_During.MaxValue = CoreApp.CurApp.CurClient.DataManager.MaxDataCount;
            }

            // Line is only the starting look; ApplyChartType replaces it with Column or Pie when
            // the stored type is 0 or 1.
            _series = new DataSeries()
            {
                RenderAs = RenderAs.Line
            };
            main_chart.Series.Add(_series);
            Axis x = new Axis();
            x.TitleFontSize = 12;
            x.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            x.Title = "X - 遗漏值";
            Axis y = new Axis();
            y.TitleFontSize = 12;
            y.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            y.Title = "Y - 遗漏次数";
            main_chart.AxesX.Add(x);
            main_chart.AxesY.Add(y);
            // These items must exist before binding, because OrderType's getter checks the stored
            // index against this item count; index 0 sorts by count and index 1 by value.
            cbx_OrderType.Items.Add("按遗漏次数排序");
            cbx_OrderType.Items.Add("按遗漏大小排序");

            // Each item pairs an image path with a caption; index 0 is column and index 1 is pie,
            // matching the cases in ApplyChartType.
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));
            // Three themes, so Theme's getter accepts indexes 0 to 2, which ApplyChartTheme maps
            // to Theme1 to Theme3.
            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");

            // Binding reads each option getter, which loads the stored values, so ApplyChartType
            // and ApplyChartTheme must come after it to act on those loaded values.
            BindSettingConfig();
            ApplyChartType();
            ApplyChartTheme();
            // ShowChartMark's getter does not touch the series, so its stored value is applied to
            // the labels here by hand.
            _series.LabelEnabled = ShowChartMark;
        }

        #region Public

        #region Setting

        /// <summary>
        /// 获取或设置遗漏统计的数据范围选项
        /// </summary>
        public int DataDuring
        {
            get
            {
                // On first read this falls back to the full data source count when no span is
                // stored.
                if (_dataDuring == -1)
                {
                    //取出配置
                    _dataDuring = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("DataDuring", CoreApp.CurApp.CurClient.DataManager.DataSource.Count, SETTING_NODE_NAME);
                }
                return _dataDuring;
            }
            set
            {
                // Returning early on an equal value stops a binding round trip from saving again
                // and rebuilding the chart.
                if (_dataDuring == value)
                {
                    return;
                }
                _dataDuring = value;

                //保存设置
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("DataDuring", _dataDuring.ToString(), SETTING_NODE_NAME);
                // A new span changes which raw values are kept, so the chart is rebuilt before the
                // change is announced.
                LoadView();
                OnPropertyChanged("DataDuring");
            }
        }

        /// <summary>
        /// 获取或设置遗漏排序的方式 1：大小排序 0：统计次数排序
        /// </summary>
        public int OrderType
        {
            get
            {
                if (_orderType == -1)
                {
                    string setting = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    // A missing setting means sort by count.
                    if (string.IsNullOrWhiteSpace(setting))
                    {
                        _orderType = 0;
                    }
                    else
                    {
                        _orderType = Convert.ToInt32(setting);
                    }

                    // A stored index outside the item list, for example 5 with two items, is reset
                    // to 0 and written back, so the next read finds a valid value.
                    if (_orderType < 0 || _orderType >= cbx_OrderType.Items.Count)
                    {
                        _orderType = 0;
                        CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", this._orderType.ToString(), SETTING_NODE_NAME);
                    }
                }
                return _orderType;
            }
            set
            {
                if (_orderType == value)
                {
                    return;
                }
                _orderType = value;

                //保存设置
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", this._orderType.ToString(), SETTING_NODE_NAME);
                // The order only changes how the points are sorted, but LoadView rebuilds the
                // whole series.
                LoadView();
                OnPropertyChanged("OrderType");
            }
        }

        /// <summary>
        /// 获取或设置遗漏统计图表是否显示3D效果
        /// </summary>
        public bool? Show3DChart
        {
            get
            {
                // The first read also pushes the loaded value to main_chart.View3D, so the 3D
                // state is applied as soon as binding reads it.
                if (_show3DChart == null)
                {
                    string setting = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(setting))
                    {
                        _show3DChart = false;
                    }
                    else
                    {
                        _show3DChart = Convert.ToBoolean(setting);
                    }

                    //应用这个设置值
                    main_chart.View3D = _show3DChart.Value;
                }
                return _show3DChart;
            }
            set
            {
                if (_show3DChart == value)
                {
                    return;
                }
                _show3DChart = value;
                //保存设置
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Show3DChart", _show3DChart.ToString(), SETTING_NODE_NAME);
                //应用这个设置值
                main_chart.View3D = value.Value;
                OnPropertyChanged("Show3DChart");
            }
        }

        /// <summary>
        /// 获取或设置遗漏统计图表是否显示统计值
        /// </summary>
        public bool? ShowChartMark
        {
            get
            {
                if (_showChartMark == null)
                {
                    string setting = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(setting))
                    {
                        // With no stored value, labels are shown by default.
                        _showChartMark = true;
                    }
                    else
                    {
                        _showChartMark = Convert.ToBoolean(setting);
                    }
                }
                return _showChartMark;
            }
            set
            {
                if (_showChartMark == value)
                {
                    return;
                }
                // The new value goes to the series labels at once; the getter never does this.
                _showChartMark = value;

                //保存设置
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowChartMark", _showChartMark.ToString(), SETTING_NODE_NAME);
                //应用这个设置值
                _series.LabelEnabled = value;
                OnPropertyChanged("ShowChartMark");
            }
        }

        /// <summary>
        /// 获取或设置遗漏统计图表的类型 0：柱形图 1：饼图
        /// </summary>
        public int ChartType
        {
            get
            {
                if (_chartType == -1)
                {
                    // Defaults to 0, the column chart; the value is not range-checked, and any
                    // value other than 0 or 1 leaves RenderAs unchanged.
                    _chartType = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ChartType", 0, SETTING_NODE_NAME);
                }
                return _chartType;
            }
            set
            {
                if (_chartType == value)
                {
                    return;
                }
                _chartType = value;
                //保存设置
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ChartType", _chartType.ToString(), SETTING_NODE_NAME);
                ApplyChartType();
                OnPropertyChanged("ChartType");
            }
        }

        /// <summary>
        /// 获取或设置遗漏统计图表的主题风格
        /// </summary>
        public int Theme
        {
            get
            {
                if (_theme == -1)
                {
                    string setting = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(setting))
                    {
                        _theme = 0;
                    }
                    else
                    {
                        _theme = Convert.ToInt32(setting);
                    }

                    // Same range check as OrderType, against the three theme items.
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
                if (_theme == value)
                {
                    return;
                }
                _theme = value;
                //保存设置
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
                ApplyChartTheme();
                OnPropertyChanged("Theme");
            }
        }

        #endregion

        /// <summary>
        /// 加载到窗口显示
        /// <param name="title">标题</param>
        /// <param name="data">分组统计值 ，键值为号码值 ，值为号码统计的值</param>
        /// <param name="terms">期号列表</param>
        /// </summary>
        public void LoadConfig(string title, Dictionary<int, List<int>> data, List<int> terms)
        {
            // The handler is detached first, so setting SelectedIndex below does not start a load
            // and repeated calls never attach it twice.
            this.NormListPresenter.SelectionChanged -= NormListPresenter_SelectionChanged;
            Title = title;
            _data = data;
            _terms = terms;
            // 加载归类号码列表
            if (NormListPresenter.ItemsSource == null)
            {
                // ItemsSource is only set on the first call; later calls keep the existing list
                // and selection but still swap in the new data and terms.
                NormListPresenter.ItemsSource = _data.Keys;
                NormListPresenter.SelectedIndex = 0;
            }
            // The handler ignores its arguments and reads SelectedItem, so it is called directly
            // to build the view exactly once for the current selection.
            NormListPresenter_SelectionChanged(null, null);
            this.NormListPresenter.SelectionChanged += NormListPresenter_SelectionChanged;
        }
#endregion

        private void NormListPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Updates the caption with the selected number, then rebuilds the chart for it.
            this.run_NormName.Text = "号码 " + NormListPresenter.SelectedItem.ToString();
            LoadView();
        }

        private void Button_Export_Click(object sender, RoutedEventArgs e)
        {
            if (NormListPresenter.SelectedItem == null)
            {
                return;
            }

            // List items are the int keys of _data, so the cast matches them.
            int normValue = (int)NormListPresenter.SelectedItem;
            //以文本文件保存结果记录，每行一个记录，遗漏值与次数以冒号隔开
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "文本文档(*.txt)|*.txt";
            // For example, the title "A B" with number 5 gives the default name A_B_号码5.
            sfd.FileName = Title.Replace(" ", "_") + "_号码" + normValue;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = sfd.FileName;
                //首先把DataSerier里的数据遍历了到字符串构造器里
                StringBuilder strBuilder = new StringBuilder();
                foreach (DataPoint point in _series.DataPoints)
                {
                    //append 遗漏值，：，统计次数，\r\n
                    strBuilder.Append(point.AxisXLabel);
                    strBuilder.Append(":");
                    strBuilder.Append((int)point.YValue);
                    strBuilder.Append("\r\n");
                }
                //字符创构造器的字符串保存成文本文件
                ZalvaNex.FileSystem.SaveSafeFileForString(strBuilder.ToString(), fileName);
                RGBMessageBox.Show("数据导出成功。", "信息提示");
            }
        }

        #region Private

        private void LoadView()
        {
            // Clearing comes first, so an empty selection leaves an empty chart and never touches
            // _data or _terms.
            _series.DataPoints.Clear();
            if (NormListPresenter.SelectedItem == null)
            {
                //当前选择的对象为null，就不加载图表的数据了
                return;
            }

            int actual = (int)NormListPresenter.SelectedItem;
            var rawData = _data[actual];

            // currentActual counts the terms consumed so far; the loop stops once it reaches
            // DataDuring or the raw values run out, and nothing is added for any remaining terms
            // in that last case.
            int currentActual = 0;
            _currentActualData = new List<int>();
            foreach (var r in rawData)
            {
                // Each raw value r covers r + 1 terms. For example, with DataDuring 10 and raw
                // values 2, 3, 7, the totals are 3, 7 and then 15.
                int tmp = currentActual + r + 1;
                if (tmp < DataDuring)
                {
                    _currentActualData.Add(r);
                    currentActual = tmp;
                }
                else if (tmp == DataDuring)
                {
                    // When a value ends exactly at the span, a 0 is also added for the term that
                    // closes it. For example, span 7 with raw values 2, 3 gives 2, 3, 0.
                    _currentActualData.Add(r);
                    _currentActualData.Add(0);
                    currentActual = tmp;
                    break;
                }
                else
                {
                    // A value that would run past the span is cut to the terms left; in the
                    // example with totals 3, 7 and 15, the 7 becomes 10 - 7 = 3, giving 2, 3, 3.
                    _currentActualData.Add(DataDuring - currentActual);
                    currentActual = DataDuring;
                    break;
                }
            }

            //根据需求统计数据
            if (OrderType == 0)
            {
                //按出现次数排序
                var items = _currentActualData.GroupBy(x => x).OrderByDescending(y => y.Count());
                // Groups sorted by count, highest first; for 2, 3, 3 this gives label 3 with 2 and
                // then label 2 with 1, and ties keep first-appearance order because LINQ ordering
                // is stable.
                foreach (var item in items)
                {
                    DataPoint point = new DataPoint();
                    point.YValue = item.Count();
                    point.AxisXLabel = item.Key.ToString();
                    //加载数据到统计对象里
                    _series.DataPoints.Add(point);
                }
            }
            else
            {
                //按遗漏值大小排序
                var items = _currentActualData.GroupBy(x => x).OrderBy(y => y.Key);
                // Groups sorted by value ascending; for 2, 3, 3 this gives label 2 with 1 and then
                // label 3 with 2.
                foreach (var item in items)
                {
                    DataPoint point = new DataPoint();
                    point.YValue = item.Count();
                    point.AxisXLabel = item.Key.ToString();
                    //加载数据到统计对象里
                    _series.DataPoints.Add(point);
                }
            }

            //显示统计说明
            if (DataDuring > _terms.Count)
            {
                // A span longer than the term list is capped at the last term; otherwise the end
                // is at index DataDuring - 1, so a span of 30 ends at _terms[29].
                this.run_DataDuring.Text = "  统计从 " + _terms[0] + " 期到 " + _terms[_terms.Count - 1] + " 期的遗漏数据";
            }
            else
            {
                this.run_DataDuring.Text = "  统计从 " + _terms[0] + " 期到 " + _terms[DataDuring - 1] + " 期的遗漏数据";
            }
        }

        private void BindSettingConfig()
        {
            // Each option binds two-way with this window as the source, so a control edit runs the
            // property setter, and PropertyChanged pushes value changes back to the control.
            Binding binding = new Binding("OrderType");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            cbx_OrderType.SetBinding(RGBComboBox.SelectedIndexProperty, binding);

            binding = new Binding("DataDuring");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            input_During.SetBinding(NumberEditor.ValueProperty, binding);

            binding = new Binding("Show3DChart");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding("ShowChartMark");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding("ChartType");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            cbx_ChartType.SetBinding(RGBComboBox.SelectedIndexProperty, binding);

            binding = new Binding("Theme");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            cbx_themes.SetBinding(RGBComboBox.SelectedIndexProperty, binding);
        }

        /// <summary>
        /// 改变属性事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 改变属性值，并通知界面更新
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            // The handler is copied into no local, so it is checked for null and invoked directly.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// 应用设置的图表类型
        /// </summary>
        private void ApplyChartType()
        {
            // Only 0 and 1 are handled; any other value keeps the current RenderAs.
            switch (ChartType)
            {
                case 0:
                    this._series.RenderAs = RenderAs.Column;
                    break;
                case 1:
                    this._series.RenderAs = Visifire.Charts.RenderAs.Pie;
                    break;
            }
        }

        /// <summary>
        /// 应用图表的主题风格
        /// </summary>
        private void ApplyChartTheme()
        {
            // Indexes 0 to 2 match the three combo box items; any other value keeps the chart's
            // current theme.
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
            }
        }

        #endregion

        /// <summary>
        /// After any window state change, the chart is collapsed and laid out, then made visible
        /// again in a second queued call, so it is drawn afresh at the new size.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            //重新加载之前的图表
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.main_chart.Visibility = Visibility.Collapsed;
                this.main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.main_chart.Visibility = Visibility.Visible;
                    this.main_chart.UpdateLayout();
                }));
            }));
        }
    }
}
