/*
 * Shows one selected norm's values as a paged chart over a window of the draw history, along with
 * summary statistics. UpdateSourceData cuts DataManager.DataSource into a window (drop
 * BackDataCount newest entries, then keep the last DataDuring), and LoadData evaluates the current
 * norm's expression over that window into _data. ShowDataView derives the Zhenfu and Yilou series
 * and their statistics, then UpdateDataView copies one page of the selected series into the
 * chart's fixed set of data points. The display settings are lazily loaded from and saved to
 * UserLotterySettings under one node. Global data and norm-list changes are deferred while
 * IsFrozen is set and replayed by ApplyChangedGlobalInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.ComponentModel;
using System.Text;
using Visifire.Charts;
using ZalvaNex.DataEngine;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public partial class DataTendencyPage : UserControl, INotifyPropertyChanged, IPage
    {
        #region Constructors

        public DataTendencyPage()
        {
            InitializeComponent();

            // When ServiceState is 0, 1 or 2, the data panel, the back-count editor and the chart
            // indicator are hidden, and the delay label text is replaced.
            if (CoreApp.CurApp.CurClient.ServiceState < 3 &&
                CoreApp.CurApp.CurClient.ServiceState >= 0)
            {
                ChartDataPanel.Visibility = Visibility.Hidden;
                tbk_Delay.Visibility = Visibility.Hidden;
                input_BackCount.Visibility = Visibility.Hidden;
                main_chart.IndicatorEnabled = false;
                tbk_Deaay2.Text = "近 ";
            }
           
            // The back count is capped one below MaxDataCount and the window size at MaxDataCount,
            // so the editors cannot ask for more entries than the manager keeps.
            input_BackCount.MaxValue = CoreApp.CurApp.CurClient.DataManager.MaxDataCount - 1;
            input_During.MaxValue = CoreApp.CurApp.CurClient.DataManager.MaxDataCount;
            // The variable set is created once and reused by every NumberFunctionHelper built in
            // LoadData.
            _variables = CoreApp.CurApp.CurClient.NormManager.NewBasicNormVariables();
            UpdateSourceData();
            this.DataListController.ItemChanged += DataListController_ItemChanged;
            // The three theme entries must exist before LoadConfig binds Theme and ApplyChartTheme
            // reads it, because the Theme getter resets any index at or beyond Items.Count to 0.
            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");
            ShowLatestLotteryNumber();
            LoadConfig();
            ApplyChartTheme();
            // The heavier setup (chart, norm list, data) waits for Page_Loaded, so the constructor
            // only prepares settings and the source window.
            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;
        }

        #endregion

        #region Private Fields

        private const String SETTING_NODE_NAME = "DataTendency";
        private Boolean _isLoaded;
        /// <summary>
        /// Set while IsFrozen blocks a DataSourceChange, so that ApplyChangedGlobalInfo can replay
        /// it later.
        /// </summary>
        private Boolean _needUpdateData;
        /// <summary>
        /// Set while IsFrozen blocks a NormsCollectionChange, replayed the same way.
        /// </summary>
        private Boolean _needUpdateShowNormList;
        /// <summary>
        /// Coalescing flag for UpdateDataViewAsync; only the first queued refresh that finds it set
        /// actually redraws.
        /// </summary>
        private Boolean _needUpdateView;

        private NumberFunctionHelper _functionHelper;
        private List<LotteryDataNorm> _normList;
        /// <summary>
        /// Maps each norm group key to the collection view used as the ItemsSource of that group's
        /// tree node.
        /// </summary>
        private Dictionary<String, ICollectionView> _groupNormView;
        private DataVariable[] _variables;
        /// <summary>
        /// Per-entry data vectors of the current window, in the same order as _dataTerm; both come
        /// from one filtered list in UpdateSourceData.
        /// </summary>
        private List<DataVector[]> _sourceData;
        /// <summary>
        /// Norm values for the window, produced by _functionHelper; null when no norm is selected.
        /// </summary>
        private List<Single> _data;
        private List<Int32> _dataTerm;

        /// <summary>
        /// Copies taken in ShowDataView; UpdateDataView indexes the three series and this term list
        /// with the same index.
        /// </summary>
        private List<Int32> _showDataTerm;
        // 1、原始数据
        private List<Single> _showData1;
        // 2、振幅数据
        private List<Single> _showData2;
        // 3、遗漏数据
        private List<Int32> _showData3;

        /// <summary>
        /// The single chart series; InitChartComponent fills it with exactly PageSize data points,
        /// which UpdateDataView overwrites in place.
        /// </summary>
        private DataSeries _series;
        private Window _parentWindow;

        #endregion

        #region Public Properties

        public LotteryDataNorm CurrentNorm
        {
            get
            {
                // This resolves lazily: the saved norm name is looked up in _normList, and the
                // first norm is used if there is no match. _normList must already be filled by
                // UpdateShowNormList.
                if (_currentNorm == null)
                {
                    String _currentnormName = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("CurrentNorm", SETTING_NODE_NAME);
                    _currentNorm = _normList.FirstOrDefault(x => x.Name == _currentnormName);
                    if (_currentNorm == null && _normList.Count > 0)
                    {
                        _currentNorm = _normList[0];
                    }
                    if (_currentNorm != null)
                    {
                        // ShowtDataTitle reads CurrentNorm again, but _currentNorm is already set,
                        // so this does not recurse.
                        ShowtDataTitle("");
                    }
                }
                return _currentNorm;
            }
            set
            {
                // When ServiceState is negative and the chosen norm is outside the first norm's
                // group, the purchase dialog is shown and the selection is refused.
                if (CoreApp.CurApp.CurClient.ServiceState < 0 && _normList.Count != 0 && value.Group != _normList[0].Group)
                {
                    (new ServiceBuyWindow() { Owner = Window.GetWindow(this) }).ShowDialog();
                    // The deferred notification makes bound controls read the unchanged norm
                    // again, which reverts what the user picked.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        OnPropertyChanged("CurrentNorm");
                    }));
                    return;
                }

                if (_currentNorm == value)
                {
                    return;
                }
                _currentNorm = value;
                ShowtDataTitle("");
                // This keeps the tree selection in step when the norm is set from code rather than
                // from the tree.
                TreeViewHelper.SelectItem(NormListPresenter, _currentNorm);
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentNorm", value == null ? "" : value.Name, SETTING_NODE_NAME);
                // LoadData recomputes _data for the new norm before listeners are notified.
                LoadData();
                OnPropertyChanged("CurrentNorm");
            }
        }
        private LotteryDataNorm _currentNorm;

        public Boolean? ShowSourceData
        {
            get
            {
                if (!_showSourceData.HasValue)
                {
                    // This defaults to true when nothing is saved, so raw data is the series shown
                    // on first use.
                    _showSourceData = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowSourceData", true, SETTING_NODE_NAME);
                }
                return _showSourceData;
            }
            set
            {
                if (_showSourceData == value)
                {
                    return;
                }
                _showSourceData = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowSourceData", _showSourceData.ToString(), SETTING_NODE_NAME);

                // Only switching a series on changes the chart. Switching it off just saves the
                // flag, and UpdateDataView then falls through to the next series that is on.
                if (value.HasValue && value.Value)
                {
                    // Raw data is drawn as a line, while Zhenfu and Yilou data are drawn as
                    // columns.
                    _series.RenderAs = RenderAs.Line;
                    UpdateDataViewAsync(false);
                    ShowtDataTitle("原始数据");
                }
                OnPropertyChanged("ShowSourceData");
            }
        }
        private Boolean? _showSourceData;

        public Boolean? ShowZhenfuData
        {
            get
            {
                if (!_showZhenfuData.HasValue)
                {
                    _showZhenfuData = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowZhenfuData", false, SETTING_NODE_NAME);
                }
                return _showZhenfuData;
            }
            set
            {
                if (_showZhenfuData == value)
                {
                    return;
                }
                _showZhenfuData = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowZhenfuData", _showZhenfuData.ToString(), SETTING_NODE_NAME);

                if (value.HasValue && value.Value)
                {
                    _series.RenderAs = RenderAs.Column;
                    UpdateDataViewAsync(false);
                    ShowtDataTitle("振幅数据");
                }
                OnPropertyChanged("ShowZhenfuData");
            }
        }
        private Boolean? _showZhenfuData;

        public Boolean? ShowYilouData
        {
            get
            {
                if (!_showYilouData.HasValue)
                {
                    _showYilouData = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowYilouData", false, SETTING_NODE_NAME);
                }
                return _showYilouData;
            }
            set
            {
                if (_showYilouData == value)
                {
                    return;
                }
                _showYilouData = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowYilouData", _showYilouData.ToString(), SETTING_NODE_NAME);

                if (value.HasValue && value.Value)
                {
                    _series.RenderAs = RenderAs.Column;
                    UpdateDataViewAsync(false);
                    ShowtDataTitle("遗漏数据");
                }
                OnPropertyChanged("ShowYilouData");
            }
        }
        private Boolean? _showYilouData;

        public Boolean? Show3DChart
        {
            get
            {
                if (!_show3DChart.HasValue)
                {
                    // An empty or blank saved value means false. Anything else goes through
                    // Convert.ToBoolean, which throws on text other than true or false.
                    String _value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (String.IsNullOrWhiteSpace(_value))
                    {
                        _show3DChart = false;
                    }
                    else
                    {
                        _show3DChart = Convert.ToBoolean(_value);
                    }
                    // The chart's 3D mode is applied the first time the setting is read, so the
                    // binding in LoadConfig also sets up the chart.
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
        private Boolean? _show3DChart;

        public Boolean? ShowChartMark
        {
            get
            {
                if (!_showChartMark.HasValue)
                {
                    // A missing value defaults to true. This getter does not touch the series;
                    // InitChartComponent reads it when building _series.
                    String _value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (String.IsNullOrWhiteSpace(_value))
                    {
                        _showChartMark = true;
                    }
                    else
                    {
                        _showChartMark = Convert.ToBoolean(_value);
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

                _series.LabelEnabled = value;
                OnPropertyChanged("ShowChartMark");
            }
        }
        private Boolean? _showChartMark;

        public Int32 Theme
        {
            get
            {
                // -1 marks the value as not loaded yet. A saved index outside the combo box's
                // items is reset to 0 and saved again, e.g. a stored 5 with three items becomes 0.
                if (_theme == -1)
                {
                    String _value = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (String.IsNullOrWhiteSpace(_value))
                    {
                        _theme = 0;
                    }
                    else
                    {
                        _theme = Convert.ToInt32(_value);
                    }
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
                ApplyChartTheme();

                OnPropertyChanged("Theme");
            }
        }
        private Int32 _theme = -1;

        public Int32 DataDuring
        {
            get
            {
                // The window defaults to 500 entries. The paging controller's current item is set
                // to the window size afterwards on the dispatcher, so the newest page is shown
                // first.
                if (_dataDuring == -1)
                {
                    _dataDuring = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<Int32>("DataDuring", 500, SETTING_NODE_NAME);
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        DataListController.CurrentItem = _dataDuring;
                    }));
                }
                return _dataDuring;
            }
            set
            {
                if (_dataDuring == value)
                {
                    return;
                }
                _dataDuring = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("DataDuring", _dataDuring.ToString(), SETTING_NODE_NAME);
                // A new window size rebuilds the source window before LoadData re-evaluates the
                // norm over it.
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("DataDuring");
            }
        }
        private Int32 _dataDuring = -1;

        public Int32 BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {
                    // Defaults to 0, which keeps the history up to the newest entry.
                    _backDataCount = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<Int32>("BackDataCount", 0, SETTING_NODE_NAME);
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

                // Same rebuild order as DataDuring: window first, then norm values.
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("BackDataCount");
            }
        }
        private Int32 _backDataCount = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Method
        private void UpdateSourceData()
        {
            // The back count drops entries from the end, then the duration keeps the newest
            // remaining ones. E.g. with 1000 entries, BackDataCount 10 and DataDuring 500, Take
            // keeps 990 and Skip(490) leaves indexes 490 to 989.
            var dataList = CoreApp.CurApp.CurClient.DataManager.DataSource;
            if (dataList.Count > BackDataCount)
            {
                dataList = dataList.Take(dataList.Count - BackDataCount).ToList();
            }
            else
            {
                // If the back count is at least the whole history, the window is empty.
                dataList = new List<LotteryData>();
            }
            if (dataList.Count > DataDuring)
            {
                dataList = dataList.Skip(dataList.Count - DataDuring).ToList();
            }
            _sourceData = dataList.Select(x => x.Data).ToList();
            _dataTerm = dataList.Select(x => x.Term).ToList();
            if (_dataTerm.Count != 0)
            {
                // The range label uses the first and last terms of the window, which are its
                // oldest and newest.
                tbk_TongjiData.Text = "统计数据：从 " + _dataTerm[0] + " 期到 " + _dataTerm[_dataTerm.Count - 1] + " 期";
            }
            else
            {
                tbk_TongjiData.Text = "统计数据";
            }
        }
        /// <summary>
        /// extend is appended to the norm name as given. Without it, the label of the first of raw,
        /// Zhenfu and Yilou whose flag is true is appended. If no flag is true, the text stays as
        /// it was.
        /// </summary>
        private void ShowtDataTitle(String extend = "")
        {
            String normName = CurrentNorm != null ? CurrentNorm.Name : "";

            // When ServiceState is 0, 1 or 2, only the norm name is shown, matching the
            // constructor hiding the series options.
            if (CoreApp.CurApp.CurClient.ServiceState <= 2 && CoreApp.CurApp.CurClient.ServiceState >= 0)
            {
                TextBlock_NormName.Text = normName;
            }
            else
            {
                // 展开数据时，不显示当前数据类型描述符
                if (!String.IsNullOrEmpty(extend))
                {
                    TextBlock_NormName.Text = normName + " " + extend;
                    return;
                }
                if (ShowSourceData == true)
                {
                    TextBlock_NormName.Text = normName + " 原始数据";
                    return;
                }
                if (ShowZhenfuData == true)
                {
                    TextBlock_NormName.Text = normName + " 振幅数据";
                    return;
                }
                if (ShowYilouData == true)
                {
                    TextBlock_NormName.Text = normName + " 遗漏数据";
                    return;
                }
            }
        }
        private void ShowLatestLotteryNumber()
        {
            var dataList = CoreApp.CurApp.CurClient.DataManager.DataSource;
            // The last entry of DataSource is taken as the latest draw.
            if (dataList.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
            }
            else
            {
                var data = dataList[dataList.Count - 1];

                TextBox_LotteryNumber.Text = "期号：" + data.Term.ToString() + "    " +
                    "开奖号码：" + data.DataString + "    " +
                    "开奖时间：" + data.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        private void LoadConfig()
        {
            // DataDuring also drives the paging controller's item count one way, so the pager
            // always spans exactly the window.
            input_During.SetBinding(NumberEditor.ValueProperty, new Binding("DataDuring") { Source = this, Mode = BindingMode.TwoWay });
            DataListController.SetBinding(ListSelectController.ItemCountProperty, new Binding("DataDuring") { Source = this, Mode = BindingMode.OneWay });
            input_BackCount.SetBinding(NumberEditor.ValueProperty, new Binding("BackDataCount") { Source = this, Mode = BindingMode.TwoWay });
            ckb_yuanshishow.SetBinding(CheckBox.IsCheckedProperty, new Binding("ShowSourceData") { Source = this, Mode = BindingMode.TwoWay });
            ckb_zhenfushow.SetBinding(CheckBox.IsCheckedProperty, new Binding("ShowZhenfuData") { Source = this, Mode = BindingMode.TwoWay });
            ckb_yiloushow.SetBinding(CheckBox.IsCheckedProperty, new Binding("ShowYilouData") { Source = this, Mode = BindingMode.TwoWay });
            ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, new Binding("Show3DChart") { Source = this, Mode = BindingMode.TwoWay });
            ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, new Binding("ShowChartMark") { Source = this, Mode = BindingMode.TwoWay });
            cbx_themes.SetBinding(Selector.SelectedIndexProperty, new Binding("Theme") { Source = this, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// The norm list must be rebuilt before LoadData, because LoadData reads CurrentNorm, which
        /// searches _normList.
        /// </summary>
        private void LoadNormConfig()
        {
            UpdateShowNormList();
            LoadData();
        }

        private void UpdateShowNormList()
        {
            // The whole tree is rebuilt from a fresh list, with one folder node per Group key and
            // its norms beneath it.
            _normList = CoreApp.CurApp.CurClient.NormManager.GetDataNormList();
            _groupNormView = new Dictionary<String, ICollectionView>();
            NormListPresenter.Items.Clear();
            foreach (var normGroup in _normList.GroupBy(x => x.Group))
            {
                RGBTreeViewItem itemGroup = new RGBTreeViewItem()
                {
                    Header = normGroup.Key,
                };
                _groupNormView.Add(normGroup.Key, CollectionViewSource.GetDefaultView(normGroup.ToList()));
                itemGroup.BindGlobalResource(HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                itemGroup.BindGlobalResource(ItemsControl.ItemTemplateProperty, "NormTemplate");
                itemGroup.ItemsSource = _groupNormView[normGroup.Key];
                NormListPresenter.Items.Add(itemGroup);
            }

            // If the remembered norm is no longer in the fresh list, the first norm is
            // highlighted. Otherwise the current one is highlighted again.
            if (!_normList.Contains(this.CurrentNorm) && _normList.Count != 0)
            {
                TreeViewHelper.SelectItem(NormListPresenter, _normList[0]);
            }
            else
            {
                TreeViewHelper.SelectItem(NormListPresenter, this.CurrentNorm);
            }
        }

        /// <summary>
        /// This has to run before any UpdateDataView call, since that writes into
        /// _series.DataPoints by page index.
        /// </summary>
        private void InitChartComponent()
        {
            main_chart.Series.Clear();
            main_chart.AxesX.Clear();
            main_chart.AxesY.Clear();
            main_chart.TrendLines.Clear();

            _series = new DataSeries()
            {
                RenderAs = CoreApp.CurApp.CurClient.ServiceState <= 2 && CoreApp.CurApp.CurClient.ServiceState >= 0 || ShowSourceData == true ? RenderAs.Line : RenderAs.Column,
                MarkerSize = 10,
                LabelEnabled = ShowChartMark
            };

            // The point count is fixed at the pager's page size, so paging only rewrites values
            // and never adds or removes points.
            for (Int32 i = 0; i < this.DataListController.PageSize; i++)
            {
                _series.DataPoints.Add(new DataPoint());
            }

            main_chart.Series.Add(_series);
            main_chart.TrendLines.Add(new TrendLine() { Orientation = System.Windows.Controls.Orientation.Vertical });
            main_chart.TrendLines.Add(new TrendLine());
        }

        private void LoadData()
        {
            // With no norm, both _data and _dataTerm are cleared, so the next LoadData with a norm
            // rebuilds the window through the null check below.
            if (CurrentNorm == null)
            {
                _data = null;
                _dataTerm = null;
            }
            else
            {
                if (_dataTerm == null)
                {
                    UpdateSourceData();
                }
                // The norm's actual expression is evaluated over the current window's vectors
                // using the shared variable set.
                _functionHelper = new NumberFunctionHelper(CoreApp.CurApp.CurClient.NormManager.GetActualExpression(CurrentNorm), _variables, _sourceData);
                _data = _functionHelper.GetData();
            }
            // Without data the chart is collapsed and the toolbar disabled, but ShowDataView still
            // runs to clear the statistics.
            chartPanel.Visibility = _data == null ? Visibility.Collapsed : Visibility.Visible;
            ContentControl_ToolBar.IsEnabled = _data != null;
            ShowDataView();
        }

        /// <summary>
        /// 获取遗漏数据
        /// </summary>
        private List<Int32> Getyiloudata(List<Single> exps)
        {
            // For each value, this gives how many entries lie between it and the previous equal
            // value, or its own index if none came earlier. The first entry is always 0. E.g.
            // [3,5,3,3] gives [0,1,1,0].
            if (exps == null)
            {
                return null;
            }

            var returnexps = new List<int>(exps.Count);
            if (exps.Count > 0)
            {
                returnexps.Add(0);
            }

            for (var i = 1; i < exps.Count; i++)
            {
                var exptemp = exps[i];
                bool isfind = false;
                // The scan goes backwards, so the nearest earlier match wins; this is quadratic in
                // the window length in the worst case.
                for (var j = i - 1; j > -1; j--)
                {
                    if (exps[j] == exptemp)
                    {
                        returnexps.Add(i - 1 - j);
                        isfind = true;
                        break;
                    }
                }
                if (!isfind)
                {
                    returnexps.Add(i);
                }
            }
            return returnexps;
        }

        /// <summary>
        /// 获取振幅数据
        /// </summary>
        private List<Single> Getzhenfudata(List<Single> exps)
        {
            // Each entry is the absolute change from the previous value, and the first is 0. E.g.
            // [3,5,3] gives [0,2,2].
            if (exps == null)
            {
                return null;
            }

            var returnexps = new List<Single>(exps.Count);
            if (exps.Count > 0)
            {
                returnexps.Add(0);
            }

            for (var i = 1; i < exps.Count; i++)
            {
                returnexps.Add(Math.Abs(exps[i] - exps[i - 1]));
            }
            return returnexps;
        }

        private void ShowDataView()
        {
            StringBuilder sb = new StringBuilder();

            // An empty list is handled here because Average, Max and Min throw on an empty
            // sequence.
            if (_data == null || _data.Count == 0)
            {
                _showDataTerm = null;
                _showData1 = null;
                _showData2 = null;
                _showData3 = null;
                TextBox_ZhuiHaoResult.Text = sb.ToString();
                
            }
            else
            {
                // Copies are taken so the page view works on lists that later reloads do not
                // change in place.
                _showDataTerm = new List<Int32>(_dataTerm);
                _showData1 = new List<Single>(_data);
                // Each statistic is formatted with two decimals and separated by four spaces on
                // one line.
                sb.Append("原始均值：" + _showData1.Average().ToString("f2"));
                sb.Append("    ");
                sb.Append("原始最大值：" + _showData1.Max().ToString("f2"));
                sb.Append("    ");
                sb.Append("原始最小值：" + _showData1.Min().ToString("f2"));
                sb.Append("    ");

                _showData2 = Getzhenfudata(_showData1);
                sb.Append("振幅均值：" + _showData2.Average().ToString("f2"));
                sb.Append("    ");
                sb.Append("振幅最大值：" + _showData2.Max().ToString("f2"));
                sb.Append("    ");
                sb.Append("振幅最小值：" + _showData2.Min().ToString("f2"));
                sb.Append("    ");

                _showData3 = Getyiloudata(_showData1);
                sb.Append("遗漏均值：" + _showData3.Average().ToString("f2"));
                sb.Append("    ");
                sb.Append("遗漏最大值：" + _showData3.Max().ToString("f2"));
                sb.Append("    ");
                sb.Append("遗漏最小值：" + _showData3.Min().ToString("f2"));
                sb.Append("    ");
                TextBox_ZhuiHaoResult.Text = sb.ToString();
            }
            // The chart redraw is queued rather than done directly, so several changes in one
            // dispatcher turn cause one redraw.
            UpdateDataViewAsync(false);
        }

        private void UpdateDataView()
        {
            if (_data == null || _data.Count == 0)
            {
                // When there is no data, every point is zeroed, but the labels keep their previous
                // text.
                for (Int32 i = 0; i < this.DataListController.PageSize; i++)
                {
                    _series.DataPoints[i].YValue = 0;
                }
                return;
            }
            // If all three series flags are off, the chart keeps whatever it last showed.
            if (!ShowSourceData.Value && !ShowZhenfuData.Value && !ShowYilouData.Value)
            {
                return;
            }

            // CurrentItem is taken as one past the last index on the page. E.g. CurrentItem 500
            // with PageSize 30 shows indexes 470 to 499.
            Int32 start = this.DataListController.CurrentItem - this.DataListController.PageSize;

            for (Int32 show = 0, index = start; show < this.DataListController.PageSize; show++, index++)
            {
                // Slots before the first or past the last entry are shown as 0 with "-" labels.
                if (_showData1.Count > index && index >= 0)
                {
                    // Raw values take priority when ServiceState is 0, 1 or 2 or raw data is on;
                    // Zhenfu comes next, and Yilou is the fallback.
                    if (CoreApp.CurApp.CurClient.ServiceState <= 2 && CoreApp.CurApp.CurClient.ServiceState >= 0 || ShowSourceData.Value)
                    {
                        _series.DataPoints[show].YValue = _showData1[index];
                        // If the norm has a Map entry for the value, that text becomes the point
                        // label instead of the number.
                        if (CurrentNorm.Map != null && CurrentNorm.Map.ContainsKey(_showData1[index]))
                        {
                            _series.DataPoints[show].LabelText = CurrentNorm.Map[_showData1[index]];
                        }
                        else
                        {
                            _series.DataPoints[show].LabelText = _series.DataPoints[show].YValue.ToString();
                        }
                        _series.DataPoints[show].AxisXLabel = _showDataTerm[index].ToString();
                    }
                    else if (ShowZhenfuData.Value)
                    {
                        _series.DataPoints[show].YValue = _showData2[index];
                        _series.DataPoints[show].LabelText = _series.DataPoints[show].YValue.ToString();
                        _series.DataPoints[show].AxisXLabel = _showDataTerm[index].ToString();
                    }
                    else
                    {
                        _series.DataPoints[show].YValue = _showData3[index];
                        _series.DataPoints[show].LabelText = _series.DataPoints[show].YValue.ToString();
                        _series.DataPoints[show].AxisXLabel = _showDataTerm[index].ToString();
                    }
                }
                else
                {
                    _series.DataPoints[show].YValue = 0;
                    _series.DataPoints[show].LabelText = "-";
                    _series.DataPoints[show].AxisXLabel = "-";
                }
            }
        }

        private void UpdateDataViewAsync(Boolean Animated = false)
        {
            // The flag is set for every call, but the first queued delegate clears it. Later
            // delegates from the same burst then skip, so one redraw uses the Animated value of
            // the first request.
            _needUpdateView = true;
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (_needUpdateView)
                {
                    _needUpdateView = false;
                    main_chart.AnimatedUpdate = Animated;
                    UpdateDataView();
                }
            }));
        }

        private void OnPropertyChanged(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void Page_Loaded(Object sender, RoutedEventArgs e)
        {
            // The StateChanged handler is attached on every load and removed on unload, so it is
            // attached once per visible period.
            _parentWindow = Window.GetWindow(this);
            _parentWindow.StateChanged += _parentWindow_StateChanged;
            if (_isLoaded)
            {
                return;
            }
            // The one-time setup is guarded by _isLoaded because Loaded fires again each time the
            // page is shown.
            _isLoaded = true;
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The chart is built first so that LoadNormConfig's LoadData can write into
                // _series. It is queued so it runs after this handler returns.
                InitChartComponent();
                ShowLatestLotteryNumber();
                UpdateSourceData();
                LoadNormConfig();
            }));
        }

        private void Page_Unloaded(Object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.StateChanged -= _parentWindow_StateChanged;
                _parentWindow = null;
            }
        }

        private void _parentWindow_StateChanged(Object sender, EventArgs e)
        {
            // After the window's state changes, the chart is hidden and shown again over two
            // dispatcher turns, each followed by UpdateLayout, so it is laid out again at the new
            // size.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                main_chart.Visibility = Visibility.Hidden;
                main_chart.UpdateLayout();
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    main_chart.Visibility = Visibility.Visible;
                    main_chart.UpdateLayout();
                }));
            }));
        }

        private void PlotArea_MouseMove(Object sender, PlotAreaMouseEventArgs e)
        {
            // 因为在图表改变之后有更新过程，图表获取到要显示的线条对象仍缺少点对象，因此数量不一定一致
            if (main_chart.Series.Count == 0 || main_chart.Series[0].DataPoints.Count == 0)
            {
                return;
            }
            // The vertical line follows the pointer's X value and the horizontal line its Y value.
            main_chart.TrendLines[0].Value = e.XValue;
            main_chart.TrendLines[1].Value = e.YValue;
        }

        private void DataListController_ItemChanged(Object sender, RGBValueChangedEventArgs e)
        {
            // Paging is ignored until the chart exists and data has been loaded.
            if (main_chart != null && _data != null)
            {
                UpdateDataViewAsync();
            }
        }

        private void OnDataManager_DataSourceChanged()
        {
            // While frozen, the change is only recorded. ApplyChangedGlobalInfo calls this again
            // once the page is active.
            if (this.IsFrozen)
            {
                _needUpdateData = true;
                return;
            }
            // The latest-draw text, the window and the norm values are all refreshed, in the order
            // that LoadData needs.
            _needUpdateData = false;
            ShowLatestLotteryNumber();
            UpdateSourceData();
            LoadData();
        }

        private void OnNormManager_NormsCollectionChanged()
        {
            if (this.IsFrozen)
            {
                _needUpdateShowNormList = true;
                return;
            }
            _needUpdateShowNormList = false;
            UpdateShowNormList();
        }

        private void ApplyChartTheme()
        {
            // Indexes 0 to 2 map to the three chart themes. Any other value leaves the chart's
            // theme unchanged, though the Theme getter already limits the index to the combo box
            // range.
            switch (Theme)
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
            }
        }
        #endregion

        #region Event Handlers

        private void Button_NormManage_Click(Object sender, RoutedEventArgs e)
        {
            // The dialog is modal, and this handler does not itself refresh the norm list after it
            // closes.
            DataNormEditWindow _window = new DataNormEditWindow()
            {
                Owner = Window.GetWindow(this),
            };
            _window.ShowDialog();
        }

        private void NormListPresenter_SelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // 与 TreeViewHelper.SelectItem 相冲突
            if (NormListPresenter.SelectedItem == null)
            {
                return;
            }

            if (NormListPresenter.SelectedItem is TreeViewItem)
            {
                return;
            }
            // A selection that is not a LotteryDataNorm sets CurrentNorm to null through the as
            // cast.
            this.CurrentNorm = NormListPresenter.SelectedItem as LotteryDataNorm;
        }

        private void Button_ExportImage_Click(Object sender, RoutedEventArgs e)
        {
            main_chart.Export();
        }

        #endregion

        public void ApplyChangedGlobalInfo()
        {
            // The norm list is replayed before the data, so a data reload evaluates the current
            // norm from the updated list. If IsFrozen is still set, each handler just sets its
            // flag again.
            if (_needUpdateShowNormList)
            {
                OnNormManager_NormsCollectionChanged();
            }
            if (_needUpdateData)
            {
                OnDataManager_DataSourceChanged();
            }
        }

        public Boolean IsFrozen { get; set; }

        public void Release()
        {

        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params Object[] p)
        {
            // Notifications before the first load are dropped, since the queued setup in
            // Page_Loaded reads the current data and norms anyway.
            if (!_isLoaded)
            {
                return;
            }
            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.NormsCollectionChange:
                    OnNormManager_NormsCollectionChanged();
                    break;
            }
        }

    }
}
