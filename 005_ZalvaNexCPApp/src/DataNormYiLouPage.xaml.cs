/*
 * Shows, for the chosen statistic norm, how many draws each possible value has gone without
 * appearing, both as a chart and as text, with optional trend and statistics dialogs.
 * UpdateSourceData trims the draw history by BackDataCount and orders it newest-first. LoadData
 * then evaluates the norm's expression over that history and builds per-value gap lists in
 * _showData, and UpdateDataView renders those lists into _series1 and the result text. Display
 * options are properties that lazily read and persist per-user settings under one node, and
 * LoadConfig two-way binds them to the toolbar controls. The constructor runs part of the setup
 * and the first Loaded runs the rest, which must create the chart series before data is shown;
 * data or norm changes that arrive while the page is frozen wait for ApplyChangedGlobalInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Visifire.Charts;

using ZalvaNex.Controls;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public partial class DataNormYiLouPage : UserControl, INotifyPropertyChanged, IPage
    {
        /// <summary>
        /// Node name under which every setting of this page is read from and written to the user's
        /// lottery settings.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataNormYiLouPage";

        /// <summary>
        /// _isLoaded makes the first-load setup run once. _needUpdateData and
        /// _needUpdateShowNormList remember changes skipped while IsFrozen. _needUpdateView lets
        /// UpdateDataViewAsync merge several queued redraws into one.
        /// </summary>
        private bool _isLoaded = false, _needUpdateData = false, _needUpdateShowNormList = false, _needUpdateView = false;

        //数学函数计算工具
        private NumberFunctionHelper _functionHelper;
        //统计指标集合
        private List<LotteryDataNorm> _normList;
        //分组绑定视图
        private Dictionary<string, ICollectionView> _groupNormView;

        //数学计算需要的变量
        private DataVariable[] _variables;
        /// <summary>
        /// One DataVector array per kept draw, newest term first, passed with _variables to
        /// NumberFunctionHelper in LoadData.
        /// </summary>
        private List<DataVector[]> _sourceData;

        //遗漏期数
        private List<int> _dataTerm;

        //指标数值序列
        private List<float> _normData;

        //当前走势项
        private Dictionary<int, List<int>> _showData;

        //主图走势线
        private DataSeries _series1;
        //当前窗口
        private Window _parentWindow;
        //遗漏走势独立窗口
        private DataYiLouZouShiWindow _yilouZouShiWindow;
        /// <summary>
        /// Both dialog fields are non-null only while their window is open, because Closed resets
        /// them, so data changes refresh just the open dialogs.
        /// </summary>
        private DataYiLouTongJiWindow _yilouTongJiWindow;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>当前正在查看的统计指标</summary>
        public LotteryDataNorm CurrentNorm
        {
            // Lazily resolves the norm from the name saved in settings, else the first norm in
            // _normList, and shows its name in the header text; stays null when the list is empty.
            get
            {
                if (_currentNorm == null)
                {
                    string _currentnormName = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("CurrentNorm", SETTING_NODE_NAME);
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
            // A user with a negative ServiceState may only pick norms in the same group as the
            // first listed norm; picking another opens the purchase dialog and leaves _currentNorm
            // unchanged.
            set
            {
                //如果没有付费用户，则不加载需要付费的指标
                if (CoreApp.CurApp.CurClient.ServiceState < 0 && _normList.Count != 0 && value.Group != _normList[0].Group)
                {
                    //未购买 即将统计指标的分组与 购买的时候分同组
                    Window tipWindow = new ServiceBuyWindow();
                    // The dialog is modal and owned by this page's window, so the code below runs
                    // only after it closes.
                    tipWindow.Owner = Window.GetWindow(this);
                    tipWindow.ShowDialog();
                    //未购买 无需变更默认统计指标 仅通知前台控件重新绑定
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Raised through the dispatcher with the unchanged norm so that bindings
                        // re-read CurrentNorm and return to the current selection.
                        OnPropertyChanged("CurrentNorm");
                    }));
                    return;
                }

                // Re-selecting the same norm causes no recalculation and no settings write.
                if (_currentNorm == value)
                {
                    return;
                }

                _currentNorm = value;

                TextBlock_NormName.Text = _currentNorm.Name;
                // Keeps the tree selection in step when the norm is set from code rather than by a
                // click.
                TreeViewHelper.SelectItem(NormListPresenter, _currentNorm);

                // Persisting the name lets the getter restore this norm the next time the page
                // opens.
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentNorm", (value == null ? "" : value.Name), SETTING_NODE_NAME);
                // Recomputes _showData for the new norm and queues a redraw.
                LoadData();
                OnPropertyChanged("CurrentNorm");
            }
        }

        /// <summary>
        /// -1 marks the value as not yet read from settings.
        /// </summary>
        private int _orderType = -1;
        public int OrderType
        {
            get
            {
                if (_orderType == -1)
                {
                    string orderType = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(orderType))
                    {
                        _orderType = 0;
                    }
                    else
                    {
                        _orderType = Convert.ToInt32(orderType);
                    }
                    // Out-of-range saved values fall back to 0 and are written back. The check
                    // counts the combo box items, so the items must be added before LoadConfig
                    // binds this property; otherwise an empty box would reset every saved value to
                    // 0.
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
                if (_orderType == value)
                {
                    return;
                }

                _orderType = value;

                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
                // Only the sort order changes, so the existing _showData is redrawn without
                // recalculating.
                UpdateDataViewAsync(true);
                OnPropertyChanged("OrderType");
            }
        }

        /// <summary>
        /// null means the value has not been read from settings yet.
        /// </summary>
        private bool? _show3DChart;
        public bool? Show3DChart
        {
            get
            {
                if (!_show3DChart.HasValue)
                {
                    string show3DChart = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(show3DChart))
                    {
                        _show3DChart = false;
                    }
                    else
                    {
                        _show3DChart = Convert.ToBoolean(show3DChart);
                    }
                    // The first read also applies the saved value to the chart, so the checkbox
                    // binding in LoadConfig is what sets the initial 3D mode.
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
                if (!_showChartMark.HasValue)
                {
                    string showChartMark = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(showChartMark))
                    {
                        // Value labels are on by default when nothing has been saved.
                        _showChartMark = true;
                    }
                    else
                    {
                        _showChartMark = Convert.ToBoolean(showChartMark);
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

                _showChartMark = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowChartMark", _showChartMark.ToString(), SETTING_NODE_NAME);
                // _series1 is created by InitChartComponent during the first Loaded.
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
                    // Unlike OrderType and Theme, the stored value is not range-checked;
                    // ApplyChartType leaves the series unchanged for values other than 0 and 1.
                    _chartType = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ChartType", 0, SETTING_NODE_NAME);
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

                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ChartType", _chartType.ToString(), SETTING_NODE_NAME);
                // Switches the existing series between column and pie without recalculating data.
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
                    string theme = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(theme))
                    {
                        _theme = 0;
                    }
                    else
                    {
                        _theme = Convert.ToInt32(theme);
                    }
                    // Same fallback as OrderType: an index outside the three theme items resets to
                    // 0 and is saved back.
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

                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
                // Applies the new theme immediately to the chart.
                ApplyChartTheme();
                OnPropertyChanged("Theme");
            }
        }

        /// <summary>
        /// Number of most recent draws to leave out of the calculation; 0 uses the whole history.
        /// </summary>
        private int _backDataCount = -1;
        public int BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {
                    _backDataCount = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("BackDataCount", 0, SETTING_NODE_NAME);
                }

                return _backDataCount;
            }
            set
            {
                if (_backDataCount == value)
                {
                    return;
                }

                _backDataCount = value;

                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("BackDataCount", _backDataCount.ToString(), SETTING_NODE_NAME);
                // Changing it reshapes the history, so the source arrays are rebuilt before
                // LoadData recomputes the gaps.
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("BackDataCount");
            }
        }

        private LotteryDataNorm _currentNorm;

        public DataNormYiLouPage()
        {
            // Creates the named controls that every later step and getter refers to.
            InitializeComponent();

            //如果只有免费功能 显示下注模拟内容
            ChartDataPanel.Visibility = (CoreApp.CurApp.CurClient.ServiceState > (int)CoreClientServiceState.NormalUser || CoreApp.CurApp.CurClient.ServiceState < 0)
                                        ? Visibility.Visible : Visibility.Collapsed;
            // Same rule as ChartDataPanel: shown for service states above NormalUser or below
            // zero.
            DelayPanel.Visibility = (CoreApp.CurApp.CurClient.ServiceState > (int)CoreClientServiceState.NormalUser || CoreApp.CurApp.CurClient.ServiceState < 0)
                                        ? Visibility.Visible : Visibility.Collapsed;


            // Variables are created once here and reused for every norm that LoadData evaluates.
            _variables = CoreApp.CurApp.CurClient.NormManager.NewBasicNormVariables();
            // Fills tbk_TongjiData before the page is shown; Page_Loaded rebuilds the data again
            // before the first calculation.
            UpdateSourceData();

            // Item order defines the OrderType values used in UpdateDataView: 0 sorts by current
            // gap, largest first, and 1 by value, smallest first.
            cbx_OrderType.Items.Add("按遗漏大小排序");
            cbx_OrderType.Items.Add("按号码大小排序");

            // Index 0 renders columns and index 1 a pie, matching ChartType and ApplyChartType;
            // each item pairs an icon path with a caption.
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));

            // Indexes 0 to 2 map to Theme1 to Theme3 in ApplyChartTheme.
            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");

            //设置属性绑定
            LoadConfig();
            // The header text is filled from the full data source, not the trimmed one.
            ShowLatestLotteryNumber();
            // Reading Theme here loads the saved theme index before the chart is first shown.
            ApplyChartTheme();
            // Chart setup and the first calculation wait for Loaded, since they need the chart and
            // the norm list.
            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;
        }

        //更新遗漏走势窗口
        private void UpdateYilouZouShi()
        {
            // Does nothing unless the trend dialog is open.
            if (_yilouZouShiWindow != null)
            {
                Dictionary<string, List<int>> showData = new Dictionary<string, List<int>>(_showData.Count);
                // The zero-padding width is the digit count of the norm's maximum. For example,
                // MaxValue 27 gives width 2, so key 5 becomes "05".
                int strLen = ((int)CurrentNorm.MaxValue).ToString().Length;

                if (CurrentNorm.Map == null)
                {
                    foreach (var pair in _showData)
                    {
                        showData.Add(pair.Key.ToString("D" + strLen), pair.Value);
                    }
                }
                else
                {
                    foreach (var pair in _showData)
                    {
                        string key = null;
                        // A Map entry replaces the padded number with its own label; values
                        // without an entry keep the padded form.
                        if (CurrentNorm.Map.TryGetValue(pair.Key, out key))
                        {
                            showData.Add(key, pair.Value);
                        }
                        else
                        {
                            showData.Add(pair.Key.ToString("D" + strLen), pair.Value);
                        }
                    }
                }

                // Passes the full gap lists and the newest-first term list to the dialog.
                _yilouZouShiWindow.LoadConfig(CurrentNorm.Name + " " + "走势分析",
                                              showData,
                                              _dataTerm);
            }
        }

        //更新遗漏统计窗口
        private void UpdateYilouTongJi()
        {
            // Unlike the trend dialog, this one receives the integer keys unformatted.
            if (_yilouTongJiWindow != null)
            {
                _yilouTongJiWindow.LoadConfig(CurrentNorm.Name + " " + "统计分析",
                                              _showData,
                                              _dataTerm);
            }
        }
        /// <summary>更新原始数据</summary>
        private void UpdateSourceData()
        {
            //从完整数据中去除一部分数据
            List<LotteryData> lotteryDatas = CoreApp.CurApp.CurClient.DataManager.DataSource;
            // Keeps all but the last BackDataCount draws; for example, 100 draws with
            // BackDataCount 10 keeps the first 90. If BackDataCount is not smaller than the count,
            // nothing is kept.
            if (lotteryDatas.Count > BackDataCount)
            {
                lotteryDatas = lotteryDatas.Take(lotteryDatas.Count - BackDataCount).ToList();
            }
            else
            {
                lotteryDatas = new List<LotteryData>();
            }

            // Both lists are sorted the same way, newest term first, so _sourceData[i] and
            // _dataTerm[i] describe the same draw.
            _sourceData = lotteryDatas.OrderByDescending(y => y.Term)
                                      .Select(x => x.Data).ToList();
            _dataTerm = lotteryDatas.OrderByDescending(y => y.Term)
                                    .Select(x => x.Term).ToList();

            if (_dataTerm.Count != 0)
            {
                // _dataTerm[0] is the newest kept term, the point from which gaps are counted.
                tbk_TongjiData.Text = "统计数据：从 " + _dataTerm[0] + " 期开始计算遗漏";
            }
            else
            {
                tbk_TongjiData.Text = "统计数据";
            }
        }
        /// <summary>显示最新的开奖号码</summary>
        private void ShowLatestLotteryNumber()
        {
            List<LotteryData> lotteryDatas = CoreApp.CurApp.CurClient.DataManager.DataSource;
            // An empty history clears the header text.
            if (lotteryDatas.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                return;
            }

            // The last entry of the data source is treated as the latest draw.
            LotteryData latestLotteryData = lotteryDatas[lotteryDatas.Count - 1];

            TextBox_LotteryNumber.Text = "期号：" + latestLotteryData.Term.ToString()
                                       + "    开奖号码：" + latestLotteryData.DataString
                                       + "    开奖时间：" + latestLotteryData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>加载显示设置</summary>
        private void LoadConfig()
        {
            // Each binding is two-way with this page as source. The first read goes through the
            // property getters that load saved settings, and user changes go through the setters
            // that persist them and refresh the view.
            Binding orderType = new Binding("OrderType");
            orderType.Source = this;
            orderType.Mode = BindingMode.TwoWay;
            cbx_OrderType.SetBinding(Selector.SelectedIndexProperty, orderType);

            Binding backDataCount = new Binding("BackDataCount");
            backDataCount.Source = this;
            backDataCount.Mode = BindingMode.TwoWay;
            input_BackCount.SetBinding(NumberEditor.ValueProperty, backDataCount);

            Binding view3d = new Binding("Show3DChart");
            view3d.Source = this;
            view3d.Mode = BindingMode.TwoWay;
            ckb_view3d.SetBinding(ToggleButton.IsCheckedProperty, view3d);

            Binding showNumber = new Binding("ShowChartMark");
            showNumber.Source = this;
            showNumber.Mode = BindingMode.TwoWay;
            ckb_shownumber.SetBinding(ToggleButton.IsCheckedProperty, showNumber);

            Binding chartType = new Binding("ChartType");
            chartType.Source = this;
            chartType.Mode = BindingMode.TwoWay;
            cbx_ChartType.SetBinding(Selector.SelectedIndexProperty, chartType);

            Binding theme = new Binding("Theme");
            theme.Source = this;
            theme.Mode = BindingMode.TwoWay;
            cbx_themes.SetBinding(Selector.SelectedIndexProperty, theme);
        }

        /// <summary>加载统计指标相关的配置</summary>
        private void LoadNormConfig()
        {
            // The norm list must exist before LoadData, because CurrentNorm resolves against
            // _normList.
            UpdateShowNormList();
            LoadData();
        }

        /// <summary>更新分组绑定的统计指标集</summary>
        private void UpdateShowNormList()
        {
            // Reloads the current norms from the norm manager every time.
            _normList = CoreApp.CurApp.CurClient.NormManager.GetDataNormList();

            // The tree and the per-group views are rebuilt from scratch on every call.
            _groupNormView = new Dictionary<string, ICollectionView>();
            NormListPresenter.Items.Clear();
            foreach (var gp in _normList.GroupBy(x => x.Group))
            {
                // One folder node per group key, in the order in which the groups first appear in
                // the list.
                RGBTreeViewItem menu = new RGBTreeViewItem() { Header = gp.Key };

                // Each group gets its own default collection view over a copy of its norms.
                _groupNormView.Add(gp.Key, CollectionViewSource.GetDefaultView(gp.ToList()));

                GlobalResourceService.BindGlobalResource(menu, HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(menu, ItemsControl.ItemTemplateProperty, "NormTemplate");
                menu.ItemsSource = _groupNormView[gp.Key];

                NormListPresenter.Items.Add(menu);
            }

            // If the current norm is no longer in the reloaded list, the first norm is selected in
            // the tree instead.
            if (!_normList.Contains(CurrentNorm) && _normList.Count != 0)
            {
                TreeViewHelper.SelectItem(NormListPresenter, _normList[0]);
            }
            else
            {
                TreeViewHelper.SelectItem(NormListPresenter, CurrentNorm);
            }
        }

        /// <summary>初始化图表组件</summary>
        private void InitChartComponent()
        {
            // Clears everything first so the chart holds exactly one X axis, one Y axis and the
            // single series _series1.
            main_chart.Series.Clear();
            main_chart.AxesX.Clear();
            main_chart.AxesY.Clear();
            main_chart.TrendLines.Clear();

            Axis newXAxis = new Axis();
            newXAxis.TitleFontSize = 12;
            newXAxis.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            newXAxis.Title = "X - 号码";
            Axis newYAxis = new Axis();
            newYAxis.TitleFontSize = 12;
            newYAxis.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            newYAxis.Title = "Y - 遗漏值";

            main_chart.AxesX.Add(newXAxis);
            main_chart.AxesY.Add(newYAxis);

            // The series starts with the saved label and chart-type settings; later changes reach
            // it through the ShowChartMark and ChartType setters.
            _series1 = new DataSeries()
            {
                LabelEnabled = ShowChartMark,
                RenderAs = (ChartType == 0 ? RenderAs.Column : RenderAs.Pie)
            };
            main_chart.Series.Add(_series1);
        }
        /// <summary>加载遗漏数据</summary>
        private void LoadData()
        {
            // Reading CurrentNorm may resolve it lazily from settings here.
            if (CurrentNorm == null)
            {
                _normData = null;
            }
            else
            {
                // The norm's actual expression is evaluated over _sourceData with the shared
                // variables, giving the float sequence _normData.
                _functionHelper = new NumberFunctionHelper(CoreApp.CurApp.CurClient.NormManager.GetActualExpression(CurrentNorm), _variables, _sourceData);
                _normData = _functionHelper.GetData();
            }

            // _showData stays null when there is no norm or no result; below, that hides the chart
            // panel and disables the toolbar.
            _showData = null;
            if (_normData != null)
            {
                int Min = (int)CurrentNorm.MinValue;
                int Max = (int)CurrentNorm.MaxValue;

                // One entry for each integer from MinValue to MaxValue (both truncated to int),
                // each starting with a single gap counter of 0.
                _showData = new Dictionary<int, List<int>>(Max - Min + 1);
                for (int i = Min; i <= Max; i++)
                {
                    _showData.Add(i, new List<int>() { 0 });
                }

                // Walks _normData in order: a matching key starts a new counter and every other
                // key increments its last counter. With keys 0..2 and data 1,0,1,2, key 0 ends as
                // [1,2], key 1 as [0,1,1] and key 2 as [3,0]; Value[0] counts the entries before
                // the first match.
                foreach (var number in _normData)
                {
                    foreach (var kp in _showData)
                    {
                        // The float is compared with the int key, so a value that is not an exact
                        // integer in range matches no key and only lengthens every gap.
                        if (number == kp.Key)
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

            // Queues the redraw; it runs later on the dispatcher.
            ShowDataView();

            // Updated immediately, before the queued redraw runs.
            chartPanel.Visibility = (_showData == null ? Visibility.Collapsed : Visibility.Visible);
            ContentControl_ToolBar.IsEnabled = _showData != null;
        }
        /// <summary>显示计算结果</summary>
        private void ShowDataView()
        {
            UpdateDataViewAsync(true);
        }
        /// <summary>显示计算结果</summary>
        private void UpdateDataView()
        {
            // The series is emptied on every redraw; when _showData is null it stays empty and
            // TextBox_Result keeps its previous text.
            _series1.DataPoints.Clear();

            //数据填充（数据系列）
            if (_showData != null)
            {
                var sourceData = _showData;
                StringBuilder groupYLData = new StringBuilder("\n遗漏详情：");

                // OrderType 0 orders points by current gap, largest first; any other value orders
                // them by value, smallest first.
                foreach (var kp in OrderType == 0 ? sourceData.OrderByDescending(subgp => subgp.Value[0]) : sourceData.OrderBy(subgp => subgp.Key))
                {
                    DataPoint dataPoint1 = new DataPoint();
                    // Only Value[0], the current gap, is plotted; the full lists go only to the
                    // dialogs.
                    dataPoint1.YValue = kp.Value[0];

                    // Labels here are padded to the lottery's NumberStringLen, while the trend
                    // dialog pads to the digit count of MaxValue; Map labels override both.
                    string numStr = kp.Key.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen);
                    if (CurrentNorm.Map != null && CurrentNorm.Map.ContainsKey(kp.Key))
                    {
                        numStr = CurrentNorm.Map[kp.Key];
                    }

                    dataPoint1.AxisXLabel = numStr;
                    _series1.DataPoints.Add(dataPoint1);

                    groupYLData.Append(numStr).Append(":")
                               .Append(kp.Value[0]).Append("  ");
                }

                StringBuilder maxYLData = new StringBuilder("遗漏值从大到小排序：");
                int yilouTotal = 0;
                // This list is always ordered by gap, largest first, whatever OrderType is.
                foreach (var kp in sourceData.OrderByDescending(subgp => subgp.Value[0]))
                {
                    string numStr = kp.Key.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen);
                    if (CurrentNorm.Map != null && CurrentNorm.Map.ContainsKey(kp.Key))
                    {
                        numStr = CurrentNorm.Map[kp.Key];
                    }

                    maxYLData.Append(numStr).Append(" ");
                    yilouTotal += kp.Value[0];
                }
                maxYLData.Append("\n平均遗漏值：");
                // Integer division truncates the average; for example, a total of 23 over 10
                // values shows 2.
                maxYLData.Append(yilouTotal / sourceData.Count);

                // The sorted summary and the average come first, then the per-value details in
                // chart order.
                TextBox_Result.Text = maxYLData.ToString() + groupYLData.ToString();
            }
        }
        /// <summary>
        /// Marks a redraw as pending and posts it to the dispatcher. Several calls before it runs
        /// produce a single UpdateDataView, because the first posted callback clears the flag and
        /// the rest find it false.
        /// </summary>
        private void UpdateDataViewAsync(bool Animated = true)
        {
            _needUpdateView = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_needUpdateView)
                {
                    _needUpdateView = false;
                    // The animation choice of the latest call is applied to the chart just before
                    // the redraw.
                    main_chart.AnimatedUpdate = Animated;
                    UpdateDataView();
                }
            }));
        }
        /// <summary>应用当前的图表主题</summary>
        private void ApplyChartTheme()
        {
            // Theme values outside 0 to 2 leave the chart theme unchanged.
            switch (Theme)
            {
                case 0:
                    this.main_chart.Theme = @"Theme1";
                    break;
                case 1:
                    this.main_chart.Theme = @"Theme2";
                    break;
                case 2:
                    this.main_chart.Theme = @"Theme3";
                    break;
            }
        }
        /// <summary>应用当前的图表样式</summary>
        private void ApplyChartType()
        {
            // Changes only how the existing data points are drawn.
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
        /// <summary>当数据管理器中的开奖数据发生了变化</summary>
        private void OnDataManager_DataSourceChanged()
        {
            // While frozen, only a flag is recorded; ApplyChangedGlobalInfo later replays this
            // method.
            if (IsFrozen)
            {
                _needUpdateData = true;
                return;
            }
            else
            {
                _needUpdateData = false;
            }

            // Refresh order matters: first the header, then the trimmed source data, then the
            // gaps, and finally the open dialogs, which read _showData and _dataTerm.
            ShowLatestLotteryNumber();
            UpdateSourceData();
            LoadData();
            UpdateYilouZouShi();
            UpdateYilouTongJi();
        }
        /// <summary>当指标管理器中的全局统计指标发生了变化</summary>
        private void OnNormManager_NormsCollectionChanged()
        {
            if (IsFrozen)
            {
                _needUpdateShowNormList = true;
                return;
            }
            else
            {
                _needUpdateShowNormList = false;
            }

            // Rebuilds the tree; the data is not recomputed here.
            UpdateShowNormList();
        }
        /// <summary>当选择的统计指标发生了变化</summary>
        void NormListPresenter_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Fires with null while the tree items are cleared and rebuilt.
            if (NormListPresenter.SelectedItem == null)
            {
                return;
            }
            // Selected TreeViewItem nodes are ignored; only a norm item should reach CurrentNorm.
            if (NormListPresenter.SelectedItem is TreeViewItem)
            {
                return;
            }
            CurrentNorm = NormListPresenter.SelectedItem as LotteryDataNorm;
        }
        /// <summary>当页面被加载的时候</summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // StateChanged is subscribed on every Loaded and removed in Page_Unloaded, so repeated
            // load and unload cycles leave one handler.
            _parentWindow = Window.GetWindow(this);
            _parentWindow.StateChanged += this._parentWindow_StateChanged;

            // Everything below runs only on the first load.
            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;

            // Deferred through the dispatcher so the one-time setup runs after the load pass.
            // InitChartComponent must come first because setters and the redraw that LoadData
            // queues use _series1.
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
            // Detaches from the window so this page no longer reacts to its state changes.
            if (_parentWindow != null)
            {
                _parentWindow.StateChanged -= this._parentWindow_StateChanged;
                _parentWindow = null;
            }
        }
        /// <summary>当窗体的状态发生了变化</summary>
        void _parentWindow_StateChanged(object sender, EventArgs e)
        {
            // Hiding the chart and then showing it again on two successive dispatcher passes
            // forces it to lay itself out afresh after the window is minimized, maximized or
            // restored.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                main_chart.Visibility = Visibility.Collapsed;
                main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    main_chart.Visibility = Visibility.Visible;
                    main_chart.UpdateLayout();
                }));
            }));
        }
        /// <summary>通知属性值发生了变化</summary>
        private void OnPropertyChanged(string property)
        {
            // Raises the event only when a listener, such as the bindings set up in LoadConfig, is
            // attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        /// <summary>显示 遗漏走势</summary>
        private void Button_ZouShi_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is created on each click, and Closed resets the field, so later data
            // changes stop pushing updates to it.
            _yilouZouShiWindow = new DataYiLouZouShiWindow();
            _yilouZouShiWindow.Owner = _parentWindow;
            _yilouZouShiWindow.Closed += (isender, ie) => { _yilouZouShiWindow = null; };
            // Content is loaded before ShowDialog, because ShowDialog does not return until the
            // window closes.
            UpdateYilouZouShi();
            _yilouZouShiWindow.ShowDialog();
        }
        /// <summary>显示 遗漏统计</summary>
        private void Button_TongJi_Click(object sender, RoutedEventArgs e)
        {
            // Same lifecycle as the trend dialog: created per click and cleared on Closed.
            _yilouTongJiWindow = new DataYiLouTongJiWindow();
            _yilouTongJiWindow.Owner = _parentWindow;
            _yilouTongJiWindow.Closed += (isender, ie) => { _yilouTongJiWindow = null; };
            UpdateYilouTongJi();
            _yilouTongJiWindow.ShowDialog();
        }
        /// <summary>导出图片</summary>
        private void Button_ExportImage_Click(object sender, RoutedEventArgs e)
        {
            // Hands the export entirely to the chart control.
            main_chart.Export();
        }
        /// <summary>页面已经冻结了，然后需要对某些前发生了改变的全局信息进行应用</summary>
        public void ApplyChangedGlobalInfo()
        {
            // The norm list is replayed before the data so that LoadData works with the current
            // norms.
            if (_needUpdateShowNormList)
            {
                this.OnNormManager_NormsCollectionChanged();
            }

            if (_needUpdateData)
            {
                this.OnDataManager_DataSourceChanged();
            }
        }
        /// <summary>
        /// While true, NotifyChangedGlobalInfo only records pending changes.
        /// </summary>
        public bool IsFrozen { get; set; }
        /// <summary>释放资源</summary>
        public void Release()
        {

        }
        /// <summary>通知全局带为的变化</summary>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Changes before the first Loaded are dropped, since the first load reads the current
            // data and norms anyway.
            if (!_isLoaded)
            {
                return;
            }

            // Other change types are ignored.
            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    this.OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.NormsCollectionChange:
                    this.OnNormManager_NormsCollectionChanged();
                    break;
            }
        }
    }
}
