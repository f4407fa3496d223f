/*
 * Charts how often each value occurs in a series that a selected norm computes from a window of
 * draw records. Data moves through four stages. UpdateSourceData cuts the record window, LoadData
 * evaluates the norm over it with NumberFunctionHelper, ShowDataView derives the difference and
 * gap series, and UpdateDataView groups one of the three series into chart points on a coalesced
 * dispatcher pass. Each display setting is read lazily from one user-settings node, bound two-way
 * to a toolbar control, and written back by its setter, which re-runs only the stages it affects.
 * Heavy setup waits for the first Loaded event, and global change notices are held while IsFrozen
 * until ApplyChangedGlobalInfo replays them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;
using Visifire.Charts;


namespace ZalvaNex.CP.App
{
    public partial class DataStatisticsPage : UserControl, INotifyPropertyChanged, IPage
    {
        /// <summary>
        /// Every setting this page reads or writes lives under this node of the user settings, so
        /// one page's values never mix with another page's keys.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataStatistics";

        /// <summary>
        /// Set once by the first Loaded event; until then NotifyChangedGlobalInfo drops every
        /// notice, because the deferred init in Page_Loaded reads the current state anyway.
        /// </summary>
        bool _isLoaded;
        /// <summary>
        /// Pending flags raised while IsFrozen is true; ApplyChangedGlobalInfo checks them and
        /// replays the matching handler once the page is thawed.
        /// </summary>
        bool _needUpdateData;
        bool _needUpdateShowNormList;
        /// <summary>
        /// Coalescing flag for UpdateDataViewAsync: any number of queued redraw callbacks collapse
        /// into one UpdateDataView call.
        /// </summary>
        bool _needUpdateView;

        /// <summary>
        /// Rebuilt in LoadData for each norm evaluation; it holds the norm's resolved expression,
        /// _variables and _sourceData.
        /// </summary>
        NumberFunctionHelper _functionHelper;
        List<LotteryDataNorm> _normList;
        /// <summary>
        /// Maps each norm group name to the default collection view of that group's norms; the tree
        /// folders use these views as their ItemsSource.
        /// </summary>
        Dictionary<string, ICollectionView> _groupNormView;

        DataVariable[] _variables;

        /// <summary>
        /// The windowed record data that UpdateSourceData produces, one entry per record; LoadData
        /// evaluates the norm over it.
        /// </summary>
        List<DataVector[]> _sourceData;
        
        /// <summary>
        /// _showData1 is the norm's value series; _showData2 and _showData3 are derived from it in
        /// ShowDataView and have the same length. All three are null together when no norm is
        /// selected.
        /// </summary>
        List<float> _showData1;
        List<float> _showData2;
        List<float> _showData3;

        /// <summary>
        /// The only series on the chart. InitChartComponent creates it, so the ShowChartMark and
        /// ChartType setters and UpdateDataView need the first Loaded pass to have run.
        /// </summary>
        DataSeries _series1;

        /// <summary>
        /// Held only between Loaded and Unloaded so the StateChanged handler can be detached from
        /// the same window it was attached to.
        /// </summary>
        Window _parentWindow = null;

        public event PropertyChangedEventHandler PropertyChanged;

        LotteryDataNorm _currentNorm = null;
        /// <summary>
        /// The norm whose series is charted; changing it persists the norm name and re-runs
        /// LoadData.
        /// </summary>
        public LotteryDataNorm CurrentNorm
        {
            get
            {
                // Lazy resolve on first read: take the saved name, fall back to the first norm if
                // no norm has that name, and stay null if the list is empty. _normList must
                // already be filled, which UpdateShowNormList does.
                if (_currentNorm == null)
                {
                    string _currentnormName = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue("CurrentNorm", SETTING_NODE_NAME);
                    _currentNorm = _normList.FirstOrDefault(x => x.Name == _currentnormName);
                    if (_currentNorm == null && _normList.Count > 0)
                    {
                        _currentNorm = _normList[0];
                    }
                    if (_currentNorm != null)
                    {
                        // Reading CurrentNorm again inside ShowtDataTitle does not recurse,
                        // because _currentNorm is already non-null here.
                        ShowtDataTitle();
                    }
                }

                return _currentNorm;
            }
            set
            {
                // With a negative ServiceState, only norms in the first norm's group may be
                // picked; any other choice opens the purchase dialog and leaves the selection
                // unchanged.
                if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState < 0 && _normList.Count != 0 && value.Group != _normList[0].Group)
                {
                    Window buy = new ServiceBuyWindow();
                    buy.Owner = Window.GetWindow(this);
                    buy.ShowDialog();
                    // Raising the change notice after the dialog, on a later dispatcher pass,
                    // makes bound controls read back the unchanged norm and drop the rejected
                    // choice.
                    Dispatcher.BeginInvoke(new Action(()=> 
                    {
                        OnPropertyChanged("CurrentNorm");
                    }));
                    return;
                }

                // This check also ends the loop that SelectItem can start: a re-raised
                // SelectedItemChanged sets the same norm and returns here.
                if (_currentNorm == value)
                {
                    return;
                }

                _currentNorm = value;
                ShowtDataTitle();
                NormListPresenter.SelectItem(_currentNorm);
                // A null norm is saved as an empty name, which the getter later treats as no match
                // and resolves to the first norm.
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentNorm", (value == null ? "" : value.Name), SETTING_NODE_NAME);
                LoadData();

                OnPropertyChanged("CurrentNorm");
            }
        }

        int _statisticsType = -1;
        /// <summary>
        /// Index into cbx_StatisticsType: 0 counts the raw values, 1 counts the Getzhenfudata
        /// series and 2 counts the Getyiloudata series.
        /// </summary>
        public int StatisticsType
        {
            get
            {
                if (_statisticsType == -1)
                {
                    _statisticsType = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("StatisticsType", 0, SETTING_NODE_NAME);
                    // A stored index outside the combo box items is reset to 0 and saved again.
                    // The items are added in the constructor before LoadConfig, so Items.Count is
                    // 3 by the time the binding reads this.
                    if (_statisticsType >= cbx_StatisticsType.Items.Count || _statisticsType < 0)
                    {
                        _statisticsType = 0;
                        CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("StatisticsType", _statisticsType.ToString(), SETTING_NODE_NAME);
                    }
                }

                return _statisticsType;
            }
            set
            {
                if (_statisticsType == value)
                {
                    return;
                }
                
                _statisticsType = value;
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("StatisticsType", _statisticsType.ToString(), SETTING_NODE_NAME);
                // Only the chart grouping depends on this choice; all three series already exist,
                // so no norm evaluation is needed.
                UpdateDataViewAsync();
                // The title gets the new item's text passed in directly, so it does not depend on
                // the combo box's selected item at this moment.
                ShowtDataTitle(cbx_StatisticsType.Items[value].ToString());

                OnPropertyChanged("StatisticsType");
            }
        }

        int _orderType = -1;
        /// <summary>
        /// Index into cbx_OrderType: 0 orders bars by occurrence count, highest first, and 1 orders
        /// them by value, ascending.
        /// </summary>
        public int OrderType
        {
            get
            {
                if (_orderType == -1)
                {
                    string result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue("OrderType", SETTING_NODE_NAME);
                    // A missing or blank setting means 0; Convert.ToInt32 throws FormatException
                    // for text that is not a number.
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        _orderType = 0;
                    }
                    else
                    {
                        _orderType = Convert.ToInt32(result);
                    }

                    if (_orderType >= cbx_OrderType.Items.Count || _orderType < 0)
                    {
                        _orderType = 0;
                        CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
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
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("OrderType", _orderType.ToString(), SETTING_NODE_NAME);
                UpdateDataViewAsync();

                OnPropertyChanged("OrderType");
            }
        }

        bool? _show3DChart;
        /// <summary>
        /// Nullable only so that null can mark "not read yet"; the stored value defaults to false
        /// when missing.
        /// </summary>
        public bool? Show3DChart
        {
            get
            {
                if (_show3DChart == null)
                {
                    string result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Show3DChart", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        _show3DChart = false;
                    }
                    else
                    {
                        _show3DChart = Convert.ToBoolean(result);
                    }
                    // The first read also pushes the loaded value to the chart, so the chart's 3D
                    // mode matches the saved setting as soon as the binding in LoadConfig reads
                    // it.
                    main_chart.View3D = (bool)_show3DChart;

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
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Show3DChart", _show3DChart.ToString(), SETTING_NODE_NAME);
                main_chart.View3D = (bool)value;

                OnPropertyChanged("Show3DChart");
            }
        }

        bool? _showChartMark;
        /// <summary>
        /// Controls the point labels of _series1 and defaults to true when nothing is stored;
        /// InitChartComponent copies it into the new series.
        /// </summary>
        public bool? ShowChartMark
        {
            get
            {
                if (_showChartMark == null)
                {
                    string result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ShowChartMark", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        _showChartMark = true;
                    }
                    else
                    {
                        _showChartMark = Convert.ToBoolean(result);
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
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ShowChartMark", _showChartMark.ToString(), SETTING_NODE_NAME);
                // Depends on _series1 already existing, so the chart must have gone through
                // InitChartComponent first.
                _series1.LabelEnabled = value;

                OnPropertyChanged("ShowChartMark");

            }
        }

        int _chartType = -1;
        /// <summary>
        /// 0 draws columns and 1 draws a pie. This getter does no range check; ApplyChartType
        /// ignores other values, while InitChartComponent turns any non-zero value into a pie.
        /// </summary>
        public int ChartType
        {
            get
            {
                if (_chartType == -1)
                {
                    _chartType = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("ChartType", 0, SETTING_NODE_NAME);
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
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ChartType", _chartType.ToString(), SETTING_NODE_NAME);
                ApplyChartType();

                OnPropertyChanged("ChartType");
            }
        }

        int _theme = -1;
        public int Theme
        {
            get
            {
                if (_theme == -1)
                {
                    string result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Theme", SETTING_NODE_NAME);
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        _theme = 0;
                    }
                    else
                    {
                        _theme = Convert.ToInt32(result);
                    }

                    // Valid values are 0 to 2, matching the three items of cbx_themes and the
                    // three cases of ApplyChartTheme; anything else is reset to 0 and saved.
                    if (_theme >= cbx_themes.Items.Count || _theme < 0)
                    {
                        _theme = 0;
                        CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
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
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Theme", _theme.ToString(), SETTING_NODE_NAME);
                ApplyChartTheme();

                OnPropertyChanged("Theme");
            }
        }

        int _dataDuring = -1;
        /// <summary>
        /// How many of the newest remaining records, after BackDataCount is dropped, feed the
        /// statistics; it defaults to 500 when not stored.
        /// </summary>
        public int DataDuring
        {
            get
            {
                if (_dataDuring == -1)
                {
                    _dataDuring = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("DataDuring", 500, SETTING_NODE_NAME);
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
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("DataDuring", _dataDuring.ToString(), SETTING_NODE_NAME);
                // The window changes, so the record slice must be cut again before LoadData
                // re-evaluates the norm over it.
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("DataDuring");
            }
        }

        int _backDataCount = -1;
        /// <summary>
        /// How many of the newest records to leave out before the DataDuring window is taken; it
        /// defaults to 0, which keeps the latest record.
        /// </summary>
        public int BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {
                    _backDataCount = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("BackDataCount", 0, SETTING_NODE_NAME);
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
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserLotterySettings.SetAttributeValue("BackDataCount", _backDataCount.ToString(), SETTING_NODE_NAME);
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("BackDataCount");
            }
        }

        public DataStatisticsPage()
        {
            InitializeComponent();

            // For ServiceState 0 to 2, the chart data panel and the record-offset input are hidden
            // and the range label gets a shorter prefix, so only the plain window is used.
            if(CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState < 3 && CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState >= 0)
            {
                ChartDataPanel.Visibility = Visibility.Collapsed;

                tbk_Delay.Visibility = Visibility.Collapsed;
                input_BackCount.Visibility = Visibility.Collapsed;
                tbk_Deaay2.Text = "近 ";
            }

            // One variable set is made here and reused by every NumberFunctionHelper that LoadData
            // builds.
            _variables = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.NewBasicNormVariables();

            UpdateSourceData();

            // The offset is capped one below the maximum record count so that at least one record
            // can stay in the window.
            input_BackCount.MaxValue = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.MaxDataCount - 1;
            input_During.MaxValue = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.MaxDataCount;

            // The items must exist before LoadConfig, because the index getters clamp stored
            // values against Items.Count; an empty combo box would force every saved index back to
            // 0.
            cbx_StatisticsType.Items.Add("原始统计");
            cbx_StatisticsType.Items.Add("振幅统计");
            cbx_StatisticsType.Items.Add("遗漏统计");

            cbx_OrderType.Items.Add("按比例大小排序");
            cbx_OrderType.Items.Add("按数字大小排序");

            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/ColumnChart.png", "柱形图"));
            cbx_ChartType.Items.Add(new KeyValuePair<string, string>("/ZalvaNex.CP.App.Style;Component/Images/PieChart.png", "饼形图"));

            cbx_themes.Items.Add("主题1");
            cbx_themes.Items.Add("主题2");
            cbx_themes.Items.Add("主题3");

            // Binding here makes the getters load the saved values into the controls;
            // ApplyChartTheme then applies the loaded theme because the Theme setter does not run
            // for the initial value.
            LoadConfig();
            ShowLatestLotteryNumber();
            ApplyChartTheme();

            // The norm list, chart series and data wait for the first Loaded event.
            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// Cuts the record window in two steps: drop the last BackDataCount records, then keep only
        /// the last DataDuring of what remains. With 1000 records, BackDataCount 10 and DataDuring
        /// 500, Take keeps indexes 0 to 989 and Skip(490) leaves indexes 490 to 989.
        /// </summary>
        private void UpdateSourceData()
        {
            List<LotteryData> datas = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.DataSource;
            if (datas.Count > BackDataCount)
            {
                datas = datas.Take(datas.Count - BackDataCount).ToList();
            }
            else
            {
                // When BackDataCount is equal to or larger than the record count, the window is
                // empty and the range label is cleared below.
                datas = new List<LotteryData>();
            }

            if (datas.Count > DataDuring)
            {
                datas = datas.Skip(datas.Count - DataDuring).ToList();
            }

            _sourceData = datas.Select(x => x.Data).ToList();

            if (datas.Count != 0)
            {
                // The label shows the first and last term of the window, in list order.
                run_DataDuring.Text = "   从 " + datas[0].Term + " 期到 " + datas[datas.Count - 1].Term + " 期";
            }
            else
            {
                run_DataDuring.Text = "";
            }
        }

        /// <summary>
        /// Builds the title from the norm name. For ServiceState 0 to 2 the name stands alone;
        /// otherwise the extend text, or the current statistics type item, is appended.
        /// </summary>
        private void ShowtDataTitle(string extend = "")
        {
            string result = CurrentNorm != null ? CurrentNorm.Name : "" ;

            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState <= 2 && CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState >= 0)
            {
                run_NormName.Text = result;
                return;
            }
               
            if (!string.IsNullOrEmpty(extend))
            {
                run_NormName.Text = result + " " + extend;
                return;
            }

            if (cbx_StatisticsType.SelectedItem != null)
            {
                run_NormName.Text = result + " " + cbx_StatisticsType.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Shows the last entry of the full data source, not the windowed slice, with its term,
        /// draw string and draw time; an empty source clears the box.
        /// </summary>
        private void ShowLatestLotteryNumber()
        {
            List<LotteryData> datas = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.DataSource;

            if (datas.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                return;
            }
            
            LotteryData newData = datas[datas.Count - 1];
            TextBox_LotteryNumber.Text = "期号：" + newData.Term.ToString() + "    开奖号码：" + newData.DataString + "    开奖时间：" + 
                newData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }


        /// <summary>
        /// Two-way bindings route each control edit into the matching setter, which saves the value
        /// and triggers its refresh. Each getter supplies the control's first value from the
        /// settings.
        /// </summary>
        private void LoadConfig()
        {
            Binding binding1 = new Binding("DataDuring");
            binding1.Source = this;
            binding1.Mode = BindingMode.TwoWay;
            input_During.SetBinding(NumberEditor.ValueProperty, binding1);

            Binding binding2 = new Binding("BackDataCount");
            binding2.Source = this;
            binding2.Mode = BindingMode.TwoWay;
            input_BackCount.SetBinding(NumberEditor.ValueProperty, binding2);

            Binding binding3 = new Binding("StatisticsType");
            binding3.Source = this;
            binding3.Mode = BindingMode.TwoWay;
            cbx_StatisticsType.SetBinding(Selector.SelectedIndexProperty, binding3);


            Binding binding4 = new Binding("OrderType");
            binding4.Source = this;
            binding4.Mode = BindingMode.TwoWay;
            cbx_OrderType.SetBinding(Selector.SelectedIndexProperty, binding4);

            Binding binding5 = new Binding("Show3DChart");
            binding5.Source = this;
            binding5.Mode = BindingMode.TwoWay;
            ckb_view3d.SetBinding(CheckBox.IsCheckedProperty, binding5);

            Binding binding6 = new Binding("ShowChartMark");
            binding6.Source = this;
            binding6.Mode = BindingMode.TwoWay;
            ckb_shownumber.SetBinding(CheckBox.IsCheckedProperty, binding6);

            Binding binding7 = new Binding("ChartType");
            binding7.Source = this;
            binding7.Mode = BindingMode.TwoWay;
            cbx_ChartType.SetBinding(Selector.SelectedIndexProperty, binding7);

            Binding binding8 = new Binding("Theme");
            binding8.Source = this;
            binding8.Mode = BindingMode.TwoWay;
            cbx_themes.SetBinding(Selector.SelectedIndexProperty, binding8);
       
        }

        /// <summary>
        /// The tree is rebuilt before LoadData so that CurrentNorm resolves against the current
        /// norm list.
        /// </summary>
        private void LoadNormConfig()
        {
            UpdateShowNormList();
            LoadData();
        }

        /// <summary>
        /// Fetches the norm list again and rebuilds the tree: one folder for each distinct Group,
        /// in the order each group first appears, holding that group's norms through a collection
        /// view.
        /// </summary>
        private void UpdateShowNormList()
        {
            _normList = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.GetDataNormList();
            
            _groupNormView = new Dictionary<string, ICollectionView>();

            NormListPresenter.Items.Clear();
            foreach (var group in _normList.GroupBy(x => x.Group))
            {
                RGBTreeViewItem folder = new RGBTreeViewItem();
                folder.Header = group.Key;

                // GroupBy keys are distinct, so Add never finds a key that is already in the new
                // dictionary.
                _groupNormView.Add(group.Key, CollectionViewSource.GetDefaultView(group.ToList()));

                GlobalResourceService.BindGlobalResource(folder, HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(folder, ItemsControl.ItemTemplateProperty, "NormTemplate");
                folder.ItemsSource = _groupNormView[group.Key];

                NormListPresenter.Items.Add(folder);
            }

            // If the current norm is no longer in the fetched list, the first norm is selected
            // instead; the selection handler then passes it to CurrentNorm. With an empty list the
            // current value is passed to SelectItem as it is.
            if (!_normList.Contains(CurrentNorm) && _normList.Count != 0)
            {
                NormListPresenter.SelectItem(_normList[0]);
                return;
            }

            NormListPresenter.SelectItem(CurrentNorm);
        }

        /// <summary>
        /// Clears and rebuilds the chart parts, with one X axis for the values, one Y axis for the
        /// occurrence counts and one series. The series takes its label and render settings from
        /// the current properties.
        /// </summary>
        private void InitChartComponent()
        {
            main_chart.Series.Clear();
            main_chart.AxesX.Clear();
            main_chart.AxesY.Clear();
            main_chart.TrendLines.Clear();

            Axis axisX1 = new Axis();
            axisX1.TitleFontSize = 12.0f;
            axisX1.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            axisX1.Title = "X - " + "数值";

            Axis axisY1 = new Axis();
            axisY1.TitleFontSize = 12.0f;
            axisY1.TitleFontColor = new SolidColorBrush(Color.FromArgb(255, 0, 100, 0));
            axisY1.Title = "Y - " + "数值出现次数";

            main_chart.AxesX.Add(axisX1);
            main_chart.AxesY.Add(axisY1);

            _series1 = new DataSeries()
            {
                LabelEnabled = ShowChartMark,
                RenderAs = ChartType == 0 ? RenderAs.Column : RenderAs.Pie,
            };

            main_chart.Series.Add(_series1);
        }

        /// <summary>
        /// Evaluates the current norm's resolved expression over the windowed records to get
        /// _showData1, then derives the other series and schedules a redraw.
        /// </summary>
        private void LoadData()
        {
            if (CurrentNorm == null)
            {
                _showData1 = null;
            }
            else
            {
                _functionHelper = new NumberFunctionHelper(CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.GetActualExpression(CurrentNorm),
                    _variables, _sourceData);

                _showData1 = _functionHelper.GetData();
            }

            ShowDataView();

            // With no norm selected, the chart is hidden and the toolbar disabled, so no setting
            // can be changed without data.
            chartPanel.Visibility = _showData1 == null ? Visibility.Collapsed : Visibility.Visible;
            ContentControl_ToolBar.IsEnabled = _showData1 == null ? false : true;
        }

        /// <summary>
        /// Gap series: for each position it counts the entries since the previous equal value, and
        /// if there is none, the number of entries before it. The first entry is 0. For [3,5,3,3,7]
        /// the result is [0,1,1,0,4]. The backward scan costs O(n²) in the worst case.
        /// </summary>
        private List<float> Getyiloudata(List<float> exps)
        {
            if (exps == null)
            {
                return null;
            }

            List<float> result = new List<float>(exps.Count);
            // The leading 0 keeps the output as long as the input; an empty input gives an empty
            // list, and a null input gives null.
            if(exps.Count!=0)
            {
                result.Add(0);
            }
            for (int i = 1; i < exps.Count; i++)
            {
                float floatValue = exps[i];
                bool add = false;
                for (int k = i - 1; k > -1; k--)
                {
                    if(exps[k] ==floatValue)
                    {
                        // k is the index of the closest earlier equal value, so i-1-k is the
                        // number of entries between the two; adjacent repeats give 0.
                        result.Add(i-1-k);
                        add = true;
                        break;
                    }
                }
                if(add==false)
                {
                    result.Add(i);
                }
            }

            return result;
        }

        /// <summary>
        /// Difference series: the first entry is 0, then the absolute change from the entry before.
        /// For [3,5,3,3,7] the result is [0,2,2,0,4].
        /// </summary>
        private List<float> Getzhenfudata(List<float> exps)
        {
            if (exps == null)
            {
                return null;
            }

            List<float> result = new List<float>(exps.Count);
            if (exps.Count!=0)
            {
                result.Add(0);
            }
            for (int i = 1; i < exps.Count; i++)
            { 
                result.Add(Math.Abs(exps[i] - exps[i-1]));
            }

            return result;
        }

        /// <summary>
        /// Recomputes both derived series from _showData1, so that StatisticsType and OrderType
        /// changes only need a redraw.
        /// </summary>
        private void ShowDataView()
        {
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
        /// Rebuilds the points of _series1 from the series chosen by StatisticsType, grouped by
        /// value and ordered by OrderType.
        /// </summary>
        private void UpdateDataView()
        {
            _series1.DataPoints.Clear();

            if (_showData1 != null)
            {
                List<float> datas = null;

                if (StatisticsType == 0)
                {
                    // Type 0 makes one bar for each whole number from MinValue to MaxValue,
                    // truncated to int, so values that never occur still show with a count of 0.
                    int iStart = (int)CurrentNorm.MinValue;
                    int iEnd = (int)CurrentNorm.MaxValue;

                    Dictionary<int, int> cnumMap = new Dictionary<int, int>(iEnd - iStart + 1);

                    for(int i = iStart; i <= iEnd; i++)
                    {
                        cnumMap.Add(i, 0);
                    }

                    foreach (float exp in _showData1)
                    {
                        // Each value is truncated to int and must fall inside the norm's range; a
                        // value outside it has no key and makes the indexer throw
                        // KeyNotFoundException. For Min 0, Max 2 and data [1,1,2], the counts are
                        // {0:0, 1:2, 2:1}, and ordering by count gives 1, 2, 0.
                        cnumMap[(int)exp]++;
                    }
                    IEnumerable<KeyValuePair<int, int>> groups = null;
                    if (OrderType == 0)
                    {
                        groups = cnumMap.OrderByDescending(subgp => subgp.Value); ;
                    }
                    else
                    {
                        groups = cnumMap.OrderBy(subgp => subgp.Key); ;
                    }

                    foreach (var k in groups)
                    {
                        DataPoint datapoint = new DataPoint();
                        datapoint.YValue = k.Value;

                        // The norm's Map can replace a number with a display label; unmapped
                        // numbers show as digits.
                        if(CurrentNorm.Map !=null && CurrentNorm.Map.ContainsKey((float)k.Key))
                        {
                            datapoint.AxisXLabel = CurrentNorm.Map[(float)k.Key];
                        }
                        else
                        {
                            datapoint.AxisXLabel = k.Key.ToString();
                        }
                        _series1.DataPoints.Add(datapoint);
                    }
                }
                else 
                {
                    // Types 1 and 2 group the actual float values, so only values that occur get a
                    // bar, and Map labels are not used. Any other type leaves the chart empty.
                    switch (StatisticsType)
                    {
                        case 1:
                            {
                                datas = _showData2;
                            }
                            break;
                        case 2:
                            {
                                datas = _showData3;
                            }
                            break;
                        default:
                            {
                                return;
                            }
                    }

                    IEnumerable<IGrouping<float, float>> groups = null;

                    if (OrderType == 0)
                    {
                        groups = datas.GroupBy(subf => subf).OrderByDescending(subgp => subgp.Count());
                    }
                    else
                    {
                        groups = datas.GroupBy(subf => subf).OrderBy(subgp => subgp.Key);
                    }

                    foreach (IGrouping<float, float> g in groups)
                    {
                        DataPoint datapoint = new DataPoint();
                        datapoint.YValue = g.Count();
                        datapoint.AxisXLabel = g.Key.ToString();

                        _series1.DataPoints.Add(datapoint);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the redraw on the dispatcher. The first queued callback clears the flag and
        /// draws, and any later ones find the flag false and skip, so several setters changed in
        /// one pass cause a single redraw. Every call in this class uses the default Animated
        /// value.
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

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Detaching here pairs with the attach in Page_Loaded, so repeated load and unload cycles
        /// never stack handlers on one window.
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
        /// The window handler is attached on every load, but the one-time init runs only on the
        /// first. It is queued so it runs after the Loaded event returns, and the chart series must
        /// exist before LoadNormConfig leads to a redraw.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _parentWindow = Window.GetWindow(this);
            _parentWindow.StateChanged += _parentWindow_StateChanged;
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                InitChartComponent();
                ShowLatestLotteryNumber();
                UpdateSourceData();
                LoadNormConfig();
            }));
        }

        /// <summary>
        /// On every window state change, the chart is collapsed and laid out, then on a second
        /// dispatcher pass made visible and laid out again, so it goes through a fresh layout at
        /// the window's new size.
        /// </summary>
        private void _parentWindow_StateChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                main_chart.Visibility = Visibility.Collapsed;
                main_chart.UpdateLayout();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    main_chart.Visibility = Visibility.Visible;
                    main_chart.UpdateLayout();
                }));
            }));
        }

        /// <summary>
        /// While the page is frozen, the data change is only recorded. Otherwise the latest draw
        /// line, the record window and the norm evaluation are refreshed in that order, each stage
        /// using the one before.
        /// </summary>
        private void OnDataManager_DataSourceChanged()
        {
            if (IsFrozen)
            {
                _needUpdateData = true;
                return;
            }
            _needUpdateData = false;

            ShowLatestLotteryNumber();
            UpdateSourceData();
            LoadData();
        }

        /// <summary>
        /// Follows the same freeze rule as the data handler and rebuilds only the norm tree; any
        /// data reload comes through the resulting selection.
        /// </summary>
        private void OnNormManager_NormsCollectionChanged()
        {
            if (IsFrozen)
            {
                _needUpdateShowNormList = true;
                return;
            }
            _needUpdateShowNormList = false;
            UpdateShowNormList();
        }

        /// <summary>
        /// Maps the stored index to the chart's theme name; values outside 0 to 2 leave the theme
        /// unchanged, which the Theme getter's clamp prevents for stored values.
        /// </summary>
        private void ApplyChartTheme()
        {
            switch (Theme)
            {
                case 0:
                    {
                        main_chart.Theme = "Theme1";
                        break;
                    }
                case 1:
                    {
                        main_chart.Theme = "Theme2";
                        break;
                    }
                case 2:
                    {
                        main_chart.Theme = "Theme3";
                        break;
                    }
            }
        }
        /// <summary>
        /// Switches the series between column and pie drawing in place; other values leave the
        /// current drawing mode.
        /// </summary>
        private void ApplyChartType()
        {
            switch (ChartType)
            {
                case 0:
                    {
                        _series1.RenderAs = RenderAs.Column;
                        break;
                    }
                case 1:
                    {
                        _series1.RenderAs = RenderAs.Pie;
                        break;
                    }
            }
        }

        /// <summary>
        /// Opens the norm editor as a modal dialog owned by this page's window.
        /// </summary>
        private void Button_NormManage_Click(object sender, RoutedEventArgs e)
        {
            Window editWindow = new DataNormEditWindow();
            editWindow.Owner = Window.GetWindow(this);
            editWindow.ShowDialog();
        }

        /// <summary>
        /// Folder nodes of type TreeViewItem are skipped, so only norm items reach CurrentNorm,
        /// whose setter may still reject the choice.
        /// </summary>
        private void NormListPresenter_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(NormListPresenter.SelectedItem == null)
            {
                return;
            }
            if(NormListPresenter.SelectedItem is TreeViewItem)
            {
                return;
            }

            CurrentNorm = NormListPresenter.SelectedItem as LotteryDataNorm;
        }

        private void Button_ExportImage_Click(object sender, RoutedEventArgs e)
        {
            main_chart.Export();
        }

        #region IPage 成员
        /// <summary>
        /// Replays the changes held while the page was frozen: the norm list first, then the data.
        /// IsFrozen must already be false, or each handler just sets its flag again.
        /// </summary>
        public void  ApplyChangedGlobalInfo()
        {
            if (_needUpdateShowNormList)
            {
                OnNormManager_NormsCollectionChanged();
            }
            if (_needUpdateData)
            {
                OnDataManager_DataSourceChanged();
            }
        }
        
        public bool IsFrozen { get; set; }

        public void Release()
        {
        }

        /// <summary>
        /// Notices that arrive before the first Loaded event are dropped. The two known change
        /// types go to their handlers, which apply the IsFrozen rule, and any other type is
        /// ignored.
        /// </summary>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            if (!_isLoaded)
            {
                return;
            }
            switch (changeType)
            {
               case GlobalInfoType.DataSourceChange:
               {
                   {
                       OnDataManager_DataSourceChanged();
                   }
                }
                return;

               case GlobalInfoType.NormsCollectionChange:
               {
                   {
                       OnNormManager_NormsCollectionChanged();
                   }
               }
               return;
            }
        }

        #endregion
    }
}
