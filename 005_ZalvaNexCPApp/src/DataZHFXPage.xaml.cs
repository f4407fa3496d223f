/*
 * Builds a lottery trend grid for the selected report. User settings pick a window of recent
 * draws, each draw becomes a row list, and seven summary rows are appended after them. A row holds
 * the term, the drawn numbers as text, one hit-or-miss collection per number group touched by the
 * report's norms, then one entry per norm, either a distribution collection or formatted text.
 * DataGrid columns are generated afterwards from XAML assembled with LINQ to XML and bind into
 * rows by list index, so LoadData and ShowDataView must produce entries in the same order. While
 * IsFrozen is set, change notices only raise flags that ApplyChangedGlobalInfo replays later.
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
using System.Windows.Markup;

namespace ZalvaNex.CP.App
{
    public partial class DataZHFXPage : UserControl, INotifyPropertyChanged, IPage
    {
        /// <summary>
        /// Name of the settings node under which this page stores CurrentReport, DataDuring and
        /// BackDataCount.
        /// </summary>
        private const string SETTING_NODE_NAME = "DataZHFXPage";

        #region 字段

        /// <summary>
        /// Positions in CurrentLotteryInfo.NumberInfos of the numbers shown in the number-string
        /// column and used for group distributions. Kept sorted ascending and rebuilt whenever the
        /// current report is assigned or resolved.
        /// </summary>
        private List<int> _keyNumberIndexs;
        /// <summary>
        /// Set by the first Loaded event; until then NotifyChangedGlobalInfo ignores every change
        /// notice.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Set when the report list changes while IsFrozen; LoadReports clears it.
        /// </summary>
        bool _needUpdateReports;
        /// <summary>
        /// Set when the data source changes while IsFrozen; LoadData clears it, and
        /// ApplyChangedGlobalInfo rebuilds only when it is still set.
        /// </summary>
        bool _needUpdateData;
        private List<LotteryReport> _reports;
        /// <summary>
        /// Window of draws shown in the grid, oldest first, as cut by UpdateSourceData from the
        /// DataManager source.
        /// </summary>
        private List<LotteryData> _sourceData;
        /// <summary>
        /// Basic norm variables passed with each draw's data to MultNumberFunctionHelper when norm
        /// values are computed.
        /// </summary>
        private ZalvaNex.DataEngine.DataVariable[] _variables;
        /// <summary>
        /// Computed norm values indexed [row][norm]: row i matches _sourceData[i] and norm j
        /// matches CurrentReport.Norms[j]. Values are truncated to int when read.
        /// </summary>
        private List<float[]> normsData;
        /// <summary>
        /// Grid rows: one list per draw followed by seven summary rows. Index 0 is the term and 1
        /// the number string. Then comes one FXCellDataCollection per cared number group, then one
        /// entry per norm starting at _startNormColIndex.
        /// </summary>
        private List<List<object>> _showData;

        /// <summary>
        /// Summary rows built by InitTGData. LoadData appends one entry to each of them per group
        /// and per norm, so they stay column-aligned with draw rows; text norms get an empty
        /// string.
        /// </summary>
        private List<object> _tg_blankData;
        private List<object> _tg_countData;
        private List<object> _tg_curYiLouData;
        private List<object> _tg_avgYiLouData;
        private List<object> _tg_maxYiLouData;
        private List<object> _tg_curLianXuData;
        private List<object> _tg_maxLianXuData;

        /// <summary>
        /// Default collection view over _showData that becomes the grid's ItemsSource.
        /// </summary>
        private ListCollectionView _showDataView;

        /// <summary>
        /// Keys of the number groups with at least one member in _keyNumberIndexs, in NumberGroups
        /// order. ShowDataView builds one distribution column for each.
        /// </summary>
        private List<string> _careNumberGroupKeys;

        /// <summary>
        /// Reusable header template. The title attribute and the numbers panel are kept so each
        /// column can rewrite them before the whole element is serialized and parsed into its own
        /// DataTemplate.
        /// </summary>
        private System.Xml.Linq.XElement _headerXElement;
        private System.Xml.Linq.XAttribute _headerTitleXAttribute;
        private System.Xml.Linq.XElement _headerNumbersXElement;
        /// <summary>
        /// Reusable cell template: a line layer under a panel of slots, both cleared and refilled
        /// per column before parsing.
        /// </summary>
        private System.Xml.Linq.XElement _cellXElement;
        private System.Xml.Linq.XElement _cellNumbersXElement;
        private System.Xml.Linq.XElement _cellLineXElement;

        /// <summary>
        /// Row-list index of the first norm entry: 2 plus the number of cared groups, reset by
        /// LoadData before use. UpdateDataView treats the columns from 2 up to this index as group
        /// columns.
        /// </summary>
        private int _startNormColIndex = 3;

        /// <summary>
        /// WPF presentation namespace put on every generated element, so the serialized text parses
        /// as WPF XAML.
        /// </summary>
        private System.Xml.Linq.XNamespace _xn = System.Xml.Linq.XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml/presentation");
        private System.Xml.Linq.XNamespace _xnApp = System.Xml.Linq.XNamespace.Get("clr-namespace:ZalvaNex.CP.App;assembly=ZalvaNex.CP.App");
        #endregion

        #region 属性
        private LotteryReport _currentReport;
        /// <summary>
        /// Selected report. The getter lazily resolves the report named in settings, loads its
        /// ReportConfigs file and refreshes _keyNumberIndexs. The setter does the same for the new
        /// value and saves its name. Neither rebuilds the grid; the selection handler calls
        /// LoadData afterwards.
        /// </summary>
        public LotteryReport CurrentReport
        {
            get
            {
                // No report can be resolved before LoadReports has filled _reports.
                if (_reports == null)
                    return null;
                // If the saved name matches no report the field stays null, so every later read
                // repeats this lookup until a report is assigned.
                if (_currentReport == null)
                {
                    string currentReportKey = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<string>("CurrentReport",
                            "",
                            SETTING_NODE_NAME);
                    _currentReport = _reports.FirstOrDefault(x => x.Name == currentReportKey);
                    if (_currentReport != null)
                    {
                        // Per-report display options live in UserLotteryFolderPath +
                        // ReportConfigs\<name>.xml, the same file the checkbox handlers write.
                        // When null comes back, the report keeps the options it already has.
                        System.Xml.Linq.XElement config = ZalvaNex.FileSystem.ReadXElementWithSafe(CoreApp.CurApp.CurClient.UserLotteryFolderPath
                            + "ReportConfigs\\" + _currentReport.Name + ".xml"); ;
                        if (config != null)
                        {
                            _currentReport.ApplyConfig(config);
                        }
                    }
                    // Recomputed even when no report matched, in which case the indexes become
                    // null.
                    _keyNumberIndexs = GetKeyNumberIndexs(_currentReport);
                }
                return _currentReport;
            }
            set
            {
                // Reassigning the same instance does nothing, so its config file is not read
                // again.
                if (_currentReport == value)
                    return;
                _currentReport = value;
                if (_currentReport != null)
                {
                    System.Xml.Linq.XElement config = ZalvaNex.FileSystem.ReadXElementWithSafe(CoreApp.CurApp.CurClient.UserLotteryFolderPath
                            + "ReportConfigs\\" + _currentReport.Name + ".xml"); ;
                    if (config != null)
                    {
                        _currentReport.ApplyConfig(config);
                    }
                }
                // Computed after ApplyConfig, and after the field holds the new report, because
                // GetKeyNumberIndexs reads ShowAllData from _currentReport.
                _keyNumberIndexs = GetKeyNumberIndexs(_currentReport);
                // Saved by name so the getter can find the same report again after LoadReports
                // replaces the list.
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("CurrentReport",
                            value.Name,
                            SETTING_NODE_NAME);
                OnPropertyChanged("CurrentReport");
            }
        }

        /// <summary>
        /// -1 means the value has not been read from settings yet; the getter then loads the stored
        /// value, with 100 as the default.
        /// </summary>
        int _dataDuring = -1;
        /// <summary>
        /// Maximum number of most recent draws shown, bound two-way to input_During. Setting it
        /// saves the value, recuts the window and rebuilds the grid before raising PropertyChanged.
        /// </summary>
        public int DataDuring
        {
            get
            {
                if (_dataDuring == -1)
                {
                    _dataDuring = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("DataDuring",
                            100,
                            SETTING_NODE_NAME);
                }
                return _dataDuring;
            }
            set
            {
                if (_dataDuring == value)
                    return;
                _dataDuring = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("DataDuring",
                            _dataDuring.ToString(),
                            SETTING_NODE_NAME);
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("DataDuring");
            }
        }

        /// <summary>
        /// -1 means the value has not been read yet. The stored default is 0, so no draws are held
        /// back.
        /// </summary>
        int _backDataCount = -1;
        /// <summary>
        /// Number of newest draws left out of the window, bound two-way to input_BackCount. A
        /// change is saved and the grid rebuilt the same way as for DataDuring.
        /// </summary>
        public int BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {
                    _backDataCount = CoreApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<int>("BackDataCount",
                            0,
                            SETTING_NODE_NAME);
                }
                return _backDataCount;
            }
            set
            {
                if (_backDataCount == value)
                    return;
                _backDataCount = value;
                CoreApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("BackDataCount",
                            _backDataCount.ToString(),
                            SETTING_NODE_NAME);
                UpdateSourceData();
                LoadData();
                OnPropertyChanged("BackDataCount");
            }
        }
        #endregion

        #region 事件
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region 构造函数
        /// <summary>
        /// The order of steps matters. _variables and _sourceData must exist before LoadReports,
        /// because selecting a report there can reach LoadData, which reads both. The bindings are
        /// made before the report list is filled.
        /// </summary>
        public DataZHFXPage()
        {
            this.InitializeComponent();

            // Caps the window editor at the largest number of draws the data manager holds.
            this.input_During.MaxValue = CoreApp.CurApp.CurClient.DataManager.MaxDataCount;

            // For service states from TIMEOUT up to but not including BEFORE_ACTIVATED, the extra
            // panel, the delay label and the hold-back editor are hidden and tbk_Deaay2's text is
            // replaced. A BackDataCount saved earlier still trims the data, because
            // UpdateSourceData reads it regardless.
            if (CoreApp.CurApp.CurClient.ServiceState < LotteryServiceState.BEFORE_ACTIVATED && CoreApp.CurApp.CurClient.ServiceState >= LotteryServiceState.TIMEOUT)
            {
                this.ProFunctionPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.tbk_Delay.Visibility = System.Windows.Visibility.Collapsed;
                this.input_BackCount.Visibility = System.Windows.Visibility.Collapsed;
                this.tbk_Deaay2.Text = "近 ";
            }

            this._variables = CoreApp.CurApp.CurClient.NormManager.NewBasicNormVariables();
            this.UpdateSourceData();
            LoadConfig();
            this.ShowLatestLotteryNumber();
            this.LoadReports();

            // The first Loaded event recuts the window and rebuilds the grid.
            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);
        }

        /// <summary>
        /// Returns the NumberInfos positions the report depends on. Without ShowAllData, a position
        /// is taken when its number's Name appears as a substring of any norm's actual expression;
        /// with ShowAllData every position is taken. Example: names A, B, C and one norm whose
        /// expression is A+C give [0, 2]. Returns null for a null report.
        /// </summary>
        private List<int> GetKeyNumberIndexs(LotteryReport report)
        {
            if (report == null)
                return null;
            List<LotteryNumberInfo> nis = new List<LotteryNumberInfo>(CoreApp.Current.CurrentLotteryInfo.NumberInfos);

            List<int> result = new List<int>();

            // Reads ShowAllData from _currentReport, which both callers have just set to the
            // argument.
            if (!this._currentReport.ShowAllData)
            {
                foreach (var item in report.Norms)
                {
                    string exp = CoreApp.CurApp.CurClient.NormManager.GetActualExpression(item.Norm);
                    for (int i = 0; i < nis.Count; i++)
                    {
                        if (!result.Contains(i) && exp.Contains(nis[i].Name))
                        {
                            result.Add(i);
                        }
                    }
                    // Stops scanning norms once every number has been found.
                    if (result.Count == nis.Count)
                        break;
                }
                // Sorted so the number string and the group lookups follow NumberInfos order
                // rather than the order of discovery.
                if (result.Count > 1)
                    result = result.OrderBy(x => x).ToList();
            }
            else
            {
                for (int i = 0; i < nis.Count; i++)
                {
                    result.Add(i);
                }
            }

            return result;
        }
        /// <summary>
        /// Builds the header template once, guarded by the numbers element. It is a 50-high grid
        /// with the title on a 26-high top strip and a horizontal panel of value labels at the
        /// bottom. ShowDataView rewrites the title and the panel for each distribution column.
        /// </summary>
        private void InitHeaderXmlModel()
        {
            if (this._headerNumbersXElement != null)
                return;

            this._headerTitleXAttribute = new System.Xml.Linq.XAttribute("Text", "");
            this._headerNumbersXElement = new System.Xml.Linq.XElement(_xn + "StackPanel",
                new System.Xml.Linq.XAttribute("Orientation", "Horizontal"),
                new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"),
                new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center"));

            // The root declares xmlns and the x prefix so XamlReader.Parse can resolve the
            // serialized text on its own.
            this._headerXElement = new System.Xml.Linq.XElement(_xn + "DataTemplate",
                new System.Xml.Linq.XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new System.Xml.Linq.XElement(_xn + "Border",
                    new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                    new System.Xml.Linq.XAttribute("VerticalAlignment", "Stretch"),
                    new System.Xml.Linq.XElement(_xn + "Grid",
                        new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center"),
                        new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"),
                        new System.Xml.Linq.XAttribute("Height", "50"),
                        new System.Xml.Linq.XElement(_xn + "Border",
                            new System.Xml.Linq.XAttribute("Height", "26"),
                            new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                            new System.Xml.Linq.XAttribute("VerticalAlignment", "Top"),
                            new System.Xml.Linq.XAttribute("BorderThickness", "0"),
                            new System.Xml.Linq.XElement(_xn + "TextBlock",
                                this._headerTitleXAttribute,
                                new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center"),
                                new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"))
                            ),
                        new System.Xml.Linq.XElement(_xn + "Border",
                            new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                            new System.Xml.Linq.XAttribute("VerticalAlignment", "Bottom"),
                            new System.Xml.Linq.XAttribute("BorderThickness", "0"),
                            this._headerNumbersXElement
                            )
                        )
                    )
                    );
        }
        /// <summary>
        /// Builds the cell template once: a centred grid whose first child is the line layer and
        /// whose second is the slot panel, so trend lines are drawn beneath the slots. The negative
        /// vertical margin lets the content extend one pixel past the cell at top and bottom.
        /// </summary>
        private void InitCellXmlModel()
        {
            if (this._cellXElement != null)
                return;

            this._cellNumbersXElement = new System.Xml.Linq.XElement(_xn + "StackPanel",
                new System.Xml.Linq.XAttribute("Orientation", "Horizontal"),
                new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"),
                new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center")
                );

            this._cellLineXElement = new System.Xml.Linq.XElement(_xn + "Grid",
                        new System.Xml.Linq.XAttribute("Margin", "0,-1"),
                        new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"));

            this._cellXElement = new System.Xml.Linq.XElement(
                    _xn + "DataTemplate",
                    new System.Xml.Linq.XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                    new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                    new System.Xml.Linq.XElement(_xn + "Border",
                        new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                        new System.Xml.Linq.XAttribute("VerticalAlignment", "Stretch"),
                        new System.Xml.Linq.XAttribute("Margin", "0,-1"),
                        new System.Xml.Linq.XElement(_xn + "Grid",
                            new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center"),
                            new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"),
                            this._cellLineXElement
                            ,
                            this._cellNumbersXElement
                            )
                        )
                    );
        }
        #endregion
        #region 功能函数
        /// <summary>
        /// Reloads the report list and reselects the saved report. Clearing _currentReport makes
        /// the CurrentReport getter resolve the saved name afresh. Setting SelectedItem to null
        /// first forces a selection change even when the same item is picked again. If the saved
        /// report is missing the first report is selected; with an empty list nothing is selected.
        /// </summary>
        private void LoadReports()
        {
            this._needUpdateReports = false;
            this._reports = CoreApp.CurApp.CurClient.NormManager.GetDataReportList();
            this._currentReport = null;
            this.NormListPresenter.ItemsSource = _reports;
            this.NormListPresenter.SelectedItem = null;
            this.NormListPresenter.SelectedItem = this.CurrentReport;
            if (_reports.Count > 0 && NormListPresenter.SelectedItem == null)
            {
                this.NormListPresenter.SelectedItem = _reports[0];
            }
        }
        /// <summary>
        /// Cuts the window: it first drops the newest BackDataCount draws, then keeps the last
        /// DataDuring of what remains. Example: 500 draws with BackDataCount 10 and DataDuring 100
        /// keep draws 391 to 490. When BackDataCount is not less than the count, the window is
        /// empty.
        /// </summary>
        private void UpdateSourceData()
        {
            List<LotteryData> _list = CoreApp.CurApp.CurClient.DataManager.DataSource;
            if (_list.Count > BackDataCount)
            {
                _list = _list.Take(_list.Count - BackDataCount).ToList();
            }
            else
                _list = new List<LotteryData>();
            if (_list.Count > DataDuring)
                _list = _list.Skip(_list.Count - this.DataDuring).ToList();
            this._sourceData = _list.ToList();
        }
        /// <summary>
        /// Shows the term, numbers and draw time of the newest draw in the whole source, not of the
        /// window, so BackDataCount does not affect it. An empty source clears the text.
        /// </summary>
        private void ShowLatestLotteryNumber()
        {
            List<LotteryData> _list = CoreApp.CurApp.CurClient.DataManager.DataSource;
            if (_list.Count == 0)
            {
                this.TextBox_LotteryNumber.Text = "";
                return;
            };
            var item = _list[_list.Count - 1];
            this.TextBox_LotteryNumber.Text = "期号：" + item.Term.ToString() + "    " + "开奖号码：" + item.DataString + "    " + "开奖时间：" + item.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// Binds the two number editors two-way to DataDuring and BackDataCount. Editing either one
        /// runs the property setter, which saves the value, recuts the window and rebuilds the
        /// grid.
        /// </summary>
        private void LoadConfig()
        {
            System.Windows.Data.Binding b1 = new System.Windows.Data.Binding("DataDuring");
            b1.Source = this;
            b1.Mode = System.Windows.Data.BindingMode.TwoWay;
            input_During.SetBinding(NumberEditor.ValueProperty, b1);

            System.Windows.Data.Binding b2 = new System.Windows.Data.Binding("BackDataCount");
            b2.Source = this;
            b2.Mode = System.Windows.Data.BindingMode.TwoWay;
            input_BackCount.SetBinding(NumberEditor.ValueProperty, b2);
        }
        /// <summary>
        /// Rebuilds _showData for the current report. First come the draw rows with term and number
        /// string, then the summary rows, then one distribution column per cared number group, then
        /// one entry per norm; ShowDataView then regenerates the grid columns. Does nothing without
        /// a current report, and clears _needUpdateData in either case.
        /// </summary>
        private void LoadData()
        {
            this._needUpdateData = false;
            if (CurrentReport == null)
                return;
            // Slot stride for line coordinates. ShowDataView draws each slot 25 or 35 wide plus a
            // 1-pixel right border, giving 26 or 36; the wider size is used above 1000 draws.
            int w = this._sourceData.Count > 1000 ? 36 : 26;
            int maxShowCellCount = 3 + CurrentReport.Norms.Count;
            // Capacity covers every draw row plus the summary rows.
            this._showData = new List<List<object>>(_sourceData.Count + 8);
            foreach (LotteryData item in this._sourceData)
            {
                List<object> items = new List<object>(maxShowCellCount);
                items.Add(item.Term);
                StringBuilder sb = new StringBuilder();
                // Multi-character numbers are zero-padded and space-separated, while
                // single-character ones are run together. Example: NumberStringLen 2 with values 3
                // and 17 gives "03 17"; length 1 with 3, 1, 7 gives "317".
                if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1)
                {
                    foreach (int n in this._keyNumberIndexs)
                    {
                        sb.Append(((int)item.Data[n].Value).ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen)).Append(" ");
                    }
                    // Drops the trailing separator; skipped when there are no key numbers.
                    if (sb.Length > 0)
                        sb.Remove(sb.Length - 1, 1);
                }
                else
                {
                    foreach (int n in this._keyNumberIndexs)
                    {
                        sb.Append(item.Data[n].Value);
                    }
                }
                items.Add(sb.ToString());

                this._showData.Add(items);
            }

            //量统计
            InitTGData();

            // The summary rows must exist before the loops below, which append one summary entry
            // per column. Norm entries start after the term and the number string plus one column
            // per cared group, and those groups are counted here.
            this._startNormColIndex = 2;

            this._careNumberGroupKeys = new List<string>();
            // A group is cared for when at least one of its members is a key number.
            foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
            {
                bool b = false;
                foreach (var n in item.Value)
                {
                    if (this._keyNumberIndexs.Contains(n))
                    {
                        b = true;
                        break;
                    }
                }
                if (b)
                {
                    this._startNormColIndex++;

                    this._careNumberGroupKeys.Add(item.Key);
                    // The slot range spans the minimum and maximum of every member of the group,
                    // including members that are not key numbers.
                    int minValue = int.MaxValue;
                    int maxValue = int.MinValue;
                    foreach (var n in item.Value)
                    {
                        minValue = Math.Min(CoreApp.Current.CurrentLotteryInfo.NumberInfos[n].MinValue, minValue);
                        maxValue = Math.Max(CoreApp.Current.CurrentLotteryInfo.NumberInfos[n].MaxValue, maxValue);
                    }
                    // Only key members are looked up in each draw.
                    List<int> ns = new List<int>();
                    foreach (var n in item.Value)
                    {
                        if (this._keyNumberIndexs.Contains(n))
                        {
                            ns.Add(n);
                        }
                    }
                    // Previous row's cells, used to continue the miss counts; null for the first
                    // draw.
                    FXCellDataCollection lastData = null;

                    // Seven summary collections with one slot per value in range. Index 0 is
                    // blank, 1 the hit count, 2 the current miss, 3 the miss sum and later the
                    // average, 4 the max miss, 5 the current streak and 6 the max streak.
                    List<FXCellDataCollection> tgData = GetTgCellDataColltions(maxValue - minValue + 1);

                    this._tg_blankData.Add(tgData[0]);
                    this._tg_countData.Add(tgData[1]);
                    this._tg_curYiLouData.Add(tgData[2]);
                    this._tg_avgYiLouData.Add(tgData[3]);
                    this._tg_maxYiLouData.Add(tgData[4]);
                    this._tg_curLianXuData.Add(tgData[5]);
                    this._tg_maxLianXuData.Add(tgData[6]);

                    // Draw rows in _showData are indexed in step with _sourceData, because the
                    // summary rows sit after them.
                    for (int i = 0; i < _sourceData.Count; i++)
                    {
                        LotteryData _data = _sourceData[i];
                        List<ZalvaNex.DataEngine.DataVector> vs = new List<ZalvaNex.DataEngine.DataVector>(_keyNumberIndexs.Count);
                        foreach (int index in ns)
                        {
                            vs.Add(_data.Data[index]);
                        }
                        List<object> list = this._showData[i];
                        FXCellDataCollection cells = new FXCellDataCollection();
                        int z = 0;
                        // One slot per value; z is the slot's position within the range.
                        for (int j = minValue; j <= maxValue; j++)
                        {
                            FXCellData cell = new FXCellData();
                            // A slot is hit when any key member of the group drew that value.
                            if (vs.FirstOrDefault(x => x.Value == j) != null)
                            {
                                cell.ValueType = 1;
                                cell.ActualValue = j;

                                // On a hit: count it, fold the running miss into the max and the
                                // sum, reset the current miss and extend the current streak.
                                tgData[1].Data[z].ActualValue++;
                                tgData[4].Data[z].ActualValue = Math.Max(tgData[4].Data[z].ActualValue, tgData[2].Data[z].ActualValue);
                                tgData[3].Data[z].ActualValue += tgData[2].Data[z].ActualValue;
                                tgData[2].Data[z].ActualValue = 0;

                                tgData[5].Data[z].ActualValue++;
                            }
                            else
                            {
                                cell.ValueType = 0;

                                // A missed slot shows how many draws in a row it has gone without
                                // a hit. It is 1 after a hit or on the first draw, otherwise the
                                // previous cell plus one. When the previous draw hit, the streak
                                // that just ended is folded into the max streak first.
                                if (lastData != null)
                                {
                                    if (lastData.Data[z].ValueType == 1)
                                    {
                                        cell.ActualValue = 1;
                                        tgData[6].Data[z].ActualValue = Math.Max(tgData[6].Data[z].ActualValue, tgData[5].Data[z].ActualValue);
                                    }
                                    else
                                        cell.ActualValue = lastData.Data[z].ActualValue + 1;
                                }
                                else
                                {
                                    cell.ActualValue = 1;
                                }

                                // A miss ends the current streak and extends the running miss.
                                tgData[5].Data[z].ActualValue = 0;
                                tgData[2].Data[z].ActualValue++;

                            }
                            cell.Value = cell.ActualValue.ToString();
                            // On the last draw, the trailing runs are folded in and the texts are
                            // written. The average divides the summed miss runs by hits + 1, the
                            // number of gaps, and Math.Round rounds halves to even. Example over
                            // 10 draws with hits on draws 3 and 7: runs 2, 3 and 3 sum to 8, 8 / 3
                            // rounds to 3, max miss is 3 and max streak 1. With no draws this
                            // never runs and every summary shows 0.
                            if(i == _sourceData.Count - 1)
                            {
                                tgData[4].Data[z].ActualValue = Math.Max(tgData[4].Data[z].ActualValue, tgData[2].Data[z].ActualValue);

                                tgData[3].Data[z].ActualValue += tgData[2].Data[z].ActualValue;
                                tgData[3].Data[z].ActualValue = (int)Math.Round((float)tgData[3].Data[z].ActualValue / (tgData[1].Data[z].ActualValue + 1));

                                tgData[6].Data[z].ActualValue = Math.Max(tgData[6].Data[z].ActualValue, tgData[5].Data[z].ActualValue);
                                tgData[1].Data[z].Value = tgData[1].Data[z].ActualValue.ToString();
                                tgData[2].Data[z].Value = tgData[2].Data[z].ActualValue.ToString();
                                tgData[3].Data[z].Value = tgData[3].Data[z].ActualValue.ToString();
                                tgData[4].Data[z].Value = tgData[4].Data[z].ActualValue.ToString();
                                tgData[5].Data[z].Value = tgData[5].Data[z].ActualValue.ToString();
                                tgData[6].Data[z].Value = tgData[6].Data[z].ActualValue.ToString();
                            }
                            cells.Data.Add(cell);

                            z++;
                        }
                        // Appended at the group's column position in the row.
                        list.Add(cells);
                        lastData = cells;
                    }
                }
            }

            // Evaluates every norm expression over each draw's data in one pass; normsData[i][j]
            // is norm j at draw i.
            var p = new ZalvaNex.DataEngine.MultNumberFunctionHelper(CurrentReport.Norms.Select(x => CoreApp.CurApp.CurClient.NormManager.GetActualExpression(x.Norm)).ToArray(),
                this._variables,
                _sourceData.Select(x => x.Data).ToList());
            this.normsData = p.GetData();

            // Each norm adds exactly one entry to every draw row and every summary row, so its
            // column path is _startNormColIndex + j.
            for (int j = 0; j < CurrentReport.Norms.Count; j++)
            {
                ReportNorm norm = CurrentReport.Norms[j];
                // The norm's range is truncated to int and gives one slot per whole value.
                int minValue = (int)norm.Norm.MinValue;
                int maxValue = (int)norm.Norm.MaxValue;
                // ShowType 1 renders a distribution with trend line and summaries; any other value
                // renders the formatted number.
                if (norm.ShowType == 1)
                {
                    FXCellDataCollection lastData = null;

                    List<FXCellDataCollection> tgData = GetTgCellDataColltions((maxValue - minValue) + 1);

                    this._tg_blankData.Add(tgData[0]);
                    this._tg_countData.Add(tgData[1]);
                    this._tg_curYiLouData.Add(tgData[2]);
                    this._tg_avgYiLouData.Add(tgData[3]);
                    this._tg_maxYiLouData.Add(tgData[4]);
                    this._tg_curLianXuData.Add(tgData[5]);
                    this._tg_maxLianXuData.Add(tgData[6]);

                    for (int i = 0; i < _sourceData.Count; i++)
                    {
                        // The computed value is truncated toward zero; a value outside the range
                        // hits no slot.
                        int actData = (int)normsData[i][j];
                        List<object> list = this._showData[i];
                        FXCellDataCollection cells = new FXCellDataCollection();
                        int z = 0;
                        for (int m = minValue; m <= maxValue; m++)
                        {
                            FXCellData cell = new FXCellData();
                            if (actData == m)
                            {
                                cell.ValueType = 1;
                                cell.ActualValue = m;

                                // Line coordinates: X is the centre of the hit slot, X1 the
                                // midpoint towards the previous draw's X, and the previous draw's
                                // X2 is set to the same midpoint, so its lower half-line meets
                                // this row's upper one. Example with w 26 and min 0: a hit at 2
                                // gives X 65, and a next hit at 5 gives X 143 and X1 104, which
                                // also becomes the first row's X2. The first draw starts with X1
                                // equal to X.
                                cells.X = (m - minValue + 0.5) * w;
                                cells.X2 = cells.X;
                                if (lastData != null)
                                {
                                    cells.X1 = (cells.X + lastData.X) / 2;
                                    lastData.X2 = cells.X1;
                                }
                                else
                                {
                                    cells.X1 = cells.X;
                                }

                                // Same summary bookkeeping as for the group columns.
                                tgData[1].Data[z].ActualValue++;
                                tgData[4].Data[z].ActualValue = Math.Max(tgData[4].Data[z].ActualValue, tgData[2].Data[z].ActualValue);
                                tgData[3].Data[z].ActualValue += tgData[2].Data[z].ActualValue;
                                tgData[2].Data[z].ActualValue = 0;

                                tgData[5].Data[z].ActualValue++;
                            }
                            else
                            {
                                cell.ValueType = 0;

                                if (lastData != null)
                                {
                                    if (lastData.Data[z].ValueType == 1)
                                    {
                                        cell.ActualValue = 1;
                                        tgData[6].Data[z].ActualValue = Math.Max(tgData[6].Data[z].ActualValue, tgData[5].Data[z].ActualValue);
                                    }
                                    else
                                        cell.ActualValue = lastData.Data[z].ActualValue + 1;
                                }
                                else
                                {
                                    cell.ActualValue = 1;
                                }

                                tgData[5].Data[z].ActualValue = 0;
                                tgData[2].Data[z].ActualValue++;

                            }
                            // Hit cells show the Map entry for their value when there is one;
                            // misses always show the miss count.
                            string actData2 = cell.ActualValue.ToString();
                            if (cell.ValueType == 1 && norm.Norm.Map != null)
                            {
                                if (norm.Norm.Map.TryGetValue(cell.ActualValue, out actData2))
                                {
                                    cell.Value = actData2;
                                }
                                else
                                {
                                    cell.Value = cell.ActualValue.ToString();
                                }
                            }
                            else
                            {
                                cell.Value = actData2;
                            }

                            // Final draw: fold the trailing runs into the summaries and write
                            // their texts, as for groups.
                            if (i == _sourceData.Count - 1)
                            {
                                tgData[4].Data[z].ActualValue = Math.Max(tgData[4].Data[z].ActualValue, tgData[2].Data[z].ActualValue);
                                tgData[3].Data[z].ActualValue += tgData[2].Data[z].ActualValue;
                                tgData[3].Data[z].ActualValue = (int)Math.Round((float)tgData[3].Data[z].ActualValue / (tgData[1].Data[z].ActualValue + 1));
                                tgData[6].Data[z].ActualValue = Math.Max(tgData[6].Data[z].ActualValue, tgData[5].Data[z].ActualValue);
                                tgData[1].Data[z].Value = tgData[1].Data[z].ActualValue.ToString();
                                tgData[2].Data[z].Value = tgData[2].Data[z].ActualValue.ToString();
                                tgData[3].Data[z].Value = tgData[3].Data[z].ActualValue.ToString();
                                tgData[4].Data[z].Value = tgData[4].Data[z].ActualValue.ToString();
                                tgData[5].Data[z].Value = tgData[5].Data[z].ActualValue.ToString();
                                tgData[6].Data[z].Value = tgData[6].Data[z].ActualValue.ToString();
                            }
                            cells.Data.Add(cell);
                            z++;
                        }

                        list.Add(cells);
                        lastData = cells;
                    }
                }
                else
                {
                    // Text norms have no summaries, but placeholders keep the summary rows aligned
                    // with the norm columns.
                    this._tg_blankData.Add("");
                    this._tg_countData.Add("");
                    this._tg_curYiLouData.Add("");
                    this._tg_avgYiLouData.Add("");
                    this._tg_maxYiLouData.Add("");
                    this._tg_curLianXuData.Add("");
                    this._tg_maxLianXuData.Add("");
                    // Zero-pads to the digit count of the longer bound. Example: a range of 0 to
                    // 27 gives D2, so 5 shows as 05.
                    string format = "D" + Math.Max(norm.Norm.MaxValue.ToString().Length, norm.Norm.MinValue.ToString().Length);
                    for (int i = 0; i < _sourceData.Count; i++)
                    {
                        int actData = (int)normsData[i][j];
                        List<object> list = this._showData[i];

                        // A Map entry replaces the padded number when present.
                        if (norm.Norm.Map != null)
                        {
                            string sn;
                            if (norm.Norm.Map.TryGetValue(actData, out sn))
                                list.Add(sn);
                            else
                                list.Add(actData.ToString(format));
                        }
                        else
                        {
                            list.Add(actData.ToString(format));
                        }
                    }
                }
            }
            // The grid is rebuilt from scratch over the new rows.
            this._showDataView = System.Windows.Data.CollectionViewSource.GetDefaultView(_showData) as System.Windows.Data.ListCollectionView;
            ShowDataView();
        }

        /// <summary>
        /// Creates the seven summary rows and appends them after the draw rows. Each begins with a
        /// label and an empty number-string cell so it lines up with the first two columns. They
        /// are displayed as blank, count, average miss, max miss, max streak, current miss, current
        /// streak, which differs from the index order of GetTgCellDataColltions.
        /// </summary>
        private void InitTGData()
        {
            _tg_blankData = new List<object>();
            _tg_blankData.Add("");
            _tg_blankData.Add("");

            _tg_countData = new List<object>();
            _tg_countData.Add("出现次数");
            _tg_countData.Add("");

            _tg_curYiLouData = new List<object>();
            _tg_curYiLouData.Add("当前遗漏");
            _tg_curYiLouData.Add("");

            _tg_avgYiLouData = new List<object>();
            _tg_avgYiLouData.Add("平均遗漏");
            _tg_avgYiLouData.Add("");

            _tg_maxYiLouData = new List<object>();
            _tg_maxYiLouData.Add("最大遗漏");
            _tg_maxYiLouData.Add("");

            _tg_curLianXuData = new List<object>();
            _tg_curLianXuData.Add("当前连续");
            _tg_curLianXuData.Add("");

            _tg_maxLianXuData = new List<object>();
            _tg_maxLianXuData.Add("最大连续");
            _tg_maxLianXuData.Add("");

            _showData.Add(_tg_blankData);
            _showData.Add(_tg_countData);
            _showData.Add(_tg_avgYiLouData);
            _showData.Add(_tg_maxYiLouData);
            _showData.Add(_tg_maxLianXuData);
            _showData.Add(_tg_curYiLouData);
            _showData.Add(_tg_curLianXuData);


        }
        /// <summary>
        /// Creates the seven summary collections for a column of colCount slots, in the fixed index
        /// order LoadData relies on. The blank one shows empty text and the rest start at 0.
        /// </summary>
        private List<FXCellDataCollection> GetTgCellDataColltions(int colCount)
        {
            List<FXCellDataCollection> result = new List<FXCellDataCollection>(8);

            FXCellDataCollection blankData = new FXCellDataCollection();
            FXCellDataCollection countData = new FXCellDataCollection();
            FXCellDataCollection curYiLouData = new FXCellDataCollection();
            FXCellDataCollection avgYiLouData = new FXCellDataCollection();
            FXCellDataCollection maxYiLouData = new FXCellDataCollection();
            FXCellDataCollection curLianXuData = new FXCellDataCollection();
            FXCellDataCollection maxLianXuData = new FXCellDataCollection();

            InitCLData(blankData, colCount, "");
            result.Add(blankData);

            InitCLData(countData, colCount, "0");
            result.Add(countData);

            InitCLData(curYiLouData, colCount, "0");
            result.Add(curYiLouData);

            InitCLData(avgYiLouData, colCount, "0");
            result.Add(avgYiLouData);

            InitCLData(maxYiLouData, colCount, "0");
            result.Add(maxYiLouData);

            InitCLData(curLianXuData, colCount, "0");
            result.Add(curLianXuData);

            InitCLData(maxLianXuData, colCount, "0");
            result.Add(maxLianXuData);

            return result;
        }
        /// <summary>
        /// Fills a summary collection with count slots. Each slot holds 0 as an accumulator and
        /// ValueType -1, which marks summary cells apart from hits (1) and misses (0). The trend
        /// line is collapsed.
        /// </summary>
        private void InitCLData(FXCellDataCollection item, int count, string defaultValue)
        {
            item.LineVisibility = System.Windows.Visibility.Collapsed;

            for (int i = 0; i < count; i++)
            {
                var _data = new FXCellData();
                _data.ActualValue = 0;
                _data.Value = defaultValue;
                _data.ValueType = -1;
                item.Data.Add(_data);
            }
        }
        /// <summary>
        /// Regenerates all grid columns to match the row layout LoadData produced. Group columns
        /// and distribution norm columns get header and cell templates built by rewriting the
        /// shared XElements and parsing the result with XamlReader, with each slot bound by path to
        /// [column].Data[slot]. Text norms get a simple bound TextBlock. Finally the view becomes
        /// the ItemsSource and the last row is scrolled into view.
        /// </summary>
        private void ShowDataView()
        {
            // Inner slot width. With the 1-pixel right border each slot takes w + 1, matching the
            // 26 or 36 stride LoadData uses for line positions.
            int w = this._sourceData.Count > 1000 ? 35 : 25;
            this.DataGrid_Main.Columns.Clear();
            DataGridTextColumn c = new DataGridTextColumn()
            {
                Header = "期数",
                Binding = new Binding("[0]"),
                CellStyle = this.Resources["col1_Style"] as Style
            };
            this.DataGrid_Main.Columns.Add(c);

            // Number-string column, hidden unless the report's ShowSourceData is set;
            // UpdateDataView toggles it later without a rebuild.
            c = new DataGridTextColumn()
            {
                Header = "开奖数据",
                Binding = new Binding("[1]"),
                CellStyle = this.Resources["col2_Style"] as Style,
                Visibility = CurrentReport.ShowSourceData ? Visibility.Visible : Visibility.Collapsed
            };
            this.DataGrid_Main.Columns.Add(c);

            InitHeaderXmlModel();
            InitCellXmlModel();

            // cellIndex tracks the row-list index of the current group column, so the first cared
            // group is 2. fbIndex counts every group, cared or not: the first uses
            // FXCellData_Template_Ball1 and every later one Ball2.
            int cellIndex = 1;
            int fbIndex = 0;

            // Walks NumberGroups in the same order as LoadData, so cellIndex lines up with the
            // collections it appended.
            foreach (var kp in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
            {
                fbIndex++;
                if (this._careNumberGroupKeys.Contains(kp.Key))
                {
                    cellIndex++;
                    int minValue = int.MaxValue;
                    int maxValue = int.MinValue;

                    foreach (var n in kp.Value)
                    {
                        minValue = Math.Min(CoreApp.Current.CurrentLotteryInfo.NumberInfos[n].MinValue, minValue);
                        maxValue = Math.Max(CoreApp.Current.CurrentLotteryInfo.NumberInfos[n].MaxValue, maxValue);
                    }
                    c = new DataGridTextColumn();
                    c.Visibility = CurrentReport.ShowSourceDataFenBu ? Visibility.Visible : Visibility.Collapsed;
                    // Header title plus one label per value, each w + 1 wide to line up with the
                    // slots below.
                    this._headerTitleXAttribute.Value = kp.Key + "数据分布";
                    this._headerNumbersXElement.RemoveNodes();
                    for (int i = minValue; i <= maxValue; i++)
                    {
                        this._headerNumbersXElement.Add(new System.Xml.Linq.XElement(_xn + "Border",
                                                    new System.Xml.Linq.XAttribute("Height", "26"),
                                                    new System.Xml.Linq.XAttribute("Width", (w + 1).ToString()),
                                                    new System.Xml.Linq.XElement(_xn + "TextBlock",
                                                        new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center"),
                                                        new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"),
                                                        new System.Xml.Linq.XAttribute("Text", i.ToString()))));
                    }
                    // Serializing and parsing here snapshots the template, so later changes to the
                    // shared elements do not affect this column.
                    System.Windows.DataTemplate headerDataTemplate = System.Windows.Markup.XamlReader.Parse(this._headerXElement.ToString()) as System.Windows.DataTemplate;
                    c.HeaderTemplate = headerDataTemplate;

                    // Group columns have no trend line, so the line layer stays empty.
                    this._cellNumbersXElement.RemoveNodes();
                    this._cellLineXElement.RemoveNodes();
                    int z = 0;
                    for (int i = minValue; i <= maxValue; i++)
                    {
                        // Only the first slot gets a left border, so adjacent slots share one
                        // divider.
                        if (i == minValue)
                        {
                            this._cellNumbersXElement.Add(
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                            new System.Xml.Linq.XAttribute("Padding", "0,1"),
                                            new System.Xml.Linq.XAttribute("BorderThickness", "1,0,1,0"),
                                            new System.Xml.Linq.XAttribute("BorderBrush", "#44889293"),
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                                new System.Xml.Linq.XAttribute("Height", "25"),
                                                new System.Xml.Linq.XAttribute("Width", w.ToString()),
                                                new System.Xml.Linq.XAttribute("Background", "#22889293"),
                                                new System.Xml.Linq.XAttribute("BorderThickness", "0"),
                                                new System.Xml.Linq.XElement(_xn + "ContentControl",
                                                    new System.Xml.Linq.XAttribute("Content", "{Binding [" + cellIndex + "].Data[" + z + "]}"),
                                                    new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("HorizontalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("ContentTemplate", "{StaticResource FXCellData_Template_Ball" +
                                                                                (fbIndex > 2 ? 2 : fbIndex) + "}")
                                                    )
                                                )
                                            )
                                        );
                        }
                        else
                        {
                            this._cellNumbersXElement.Add(
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                            new System.Xml.Linq.XAttribute("Padding", "0,1"),
                                            new System.Xml.Linq.XAttribute("BorderThickness", "0,0,1,0"),
                                            new System.Xml.Linq.XAttribute("BorderBrush", "#44889293"),
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                                new System.Xml.Linq.XAttribute("Height", "25"),
                                                new System.Xml.Linq.XAttribute("Width", w.ToString()),
                                                new System.Xml.Linq.XAttribute("Background", "#22889293"),
                                                new System.Xml.Linq.XAttribute("BorderThickness", "0"),
                                                new System.Xml.Linq.XElement(_xn + "ContentControl",
                                                    new System.Xml.Linq.XAttribute("Content", "{Binding [" + cellIndex + "].Data[" + z + "]}"),
                                                    new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("HorizontalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("ContentTemplate", "{StaticResource FXCellData_Template_Ball" +
                                                                                (fbIndex > 2 ? 2 : fbIndex) + "}")
                                                    )
                                                )
                                            )
                                        );
                        }
                        z++;
                    }
                    System.Windows.DataTemplate cellDataTemplate = System.Windows.Markup.XamlReader.Parse(this._cellXElement.ToString()) as System.Windows.DataTemplate;
                    // The cell style sets the parsed template as the content template of each
                    // RGBDataGridCell in this column.
                    Style st = new Style(typeof(RGBDataGridCell));
                    st.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, cellDataTemplate));
                    c.CellStyle = st;
                    this.DataGrid_Main.Columns.Add(c);
                }
            }

            for (int j = 0; j < CurrentReport.Norms.Count; j++)
            {
                ReportNorm norm = CurrentReport.Norms[j];
                int minValue = (int)norm.Norm.MinValue;
                int maxValue = (int)norm.Norm.MaxValue;
                // Row-list index of this norm's entry, used in every binding path.
                string path = (_startNormColIndex + j).ToString();
                if (norm.ShowType == 1)
                {
                    c = new DataGridTextColumn();
                    this._headerTitleXAttribute.Value = norm.Norm.Name;
                    this._headerNumbersXElement.RemoveNodes();
                    for (int i = minValue; i <= maxValue; i++)
                    {
                        this._headerNumbersXElement.Add(new System.Xml.Linq.XElement(_xn + "Border",
                                                    new System.Xml.Linq.XAttribute("Height", "26"),
                                                    new System.Xml.Linq.XAttribute("Width", (w + 1).ToString()),
                                                    new System.Xml.Linq.XElement(_xn + "TextBlock",
                                                        new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center"),
                                                        new System.Xml.Linq.XAttribute("VerticalAlignment", "Center"),
                                                        new System.Xml.Linq.XAttribute("Text", i.ToString()))));
                    }
                    System.Windows.DataTemplate headerDataTemplate = System.Windows.Markup.XamlReader.Parse(this._headerXElement.ToString()) as System.Windows.DataTemplate;
                    c.HeaderTemplate = headerDataTemplate;

                    this._cellNumbersXElement.RemoveNodes();
                    this._cellLineXElement.RemoveNodes();
                    int z = 0;
                    // Ranges wider than 3, that is more than four values, use FXCellData_Template
                    // and get trend lines; narrower ones use FXCellData_Template2 without lines.
                    // Example: 0 to 9 gets lines, 0 to 3 does not.
                    string cellTemplateName = (maxValue - minValue) > 3 ? "FXCellData_Template" : "FXCellData_Template2";

                    // Two half-lines per cell: from X1 at the top to X at mid-height, and from X
                    // to X2 at the bottom. The height of 27 is the 25-high slot plus 1 pixel of
                    // padding above and below. LineVisibility hides both lines on summary rows.
                    if (maxValue - minValue > 3)
                    {
                        //线标
                        this._cellLineXElement.Add(new System.Xml.Linq.XElement(_xn + "Line",
                                            new System.Xml.Linq.XAttribute("StrokeThickness", "2"),
                                            new System.Xml.Linq.XAttribute("Stroke", "#FFF05431"),
                                            new System.Xml.Linq.XAttribute("Visibility", "{Binding [" + path + "].LineVisibility}"),
                                            new System.Xml.Linq.XAttribute("X1", "{Binding [" + path + "].X1}"),
                                            new System.Xml.Linq.XAttribute("X2", "{Binding [" + path + "].X}"),
                                            new System.Xml.Linq.XAttribute("Y1", "0"),
                                            new System.Xml.Linq.XAttribute("Y2", "13.5")));
                        this._cellLineXElement.Add(new System.Xml.Linq.XElement(_xn + "Line",
                                            new System.Xml.Linq.XAttribute("StrokeThickness", "2"),
                                            new System.Xml.Linq.XAttribute("Stroke", "#FFF05431"),
                                            new System.Xml.Linq.XAttribute("Visibility", "{Binding [" + path + "].LineVisibility}"),
                                            new System.Xml.Linq.XAttribute("X1", "{Binding [" + path + "].X}"),
                                            new System.Xml.Linq.XAttribute("X2", "{Binding [" + path + "].X2}"),
                                            new System.Xml.Linq.XAttribute("Y1", "13.5"),
                                            new System.Xml.Linq.XAttribute("Y2", "27")));
                    }

                    for (int m = minValue; m <= maxValue; m++)
                    {
                        if (m == minValue)
                        {
                            // Content and ToolTip both bind to the slot's FXCellData.
                            this._cellNumbersXElement.Add(
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                            new System.Xml.Linq.XAttribute("Padding", "0,1"),
                                            new System.Xml.Linq.XAttribute("BorderThickness", "1,0,1,0"),
                                            new System.Xml.Linq.XAttribute("BorderBrush", "#44889293"),
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                                new System.Xml.Linq.XAttribute("Height", "25"),
                                                new System.Xml.Linq.XAttribute("Width", w.ToString()),
                                                new System.Xml.Linq.XAttribute("Background", "#22889293"),
                                                new System.Xml.Linq.XAttribute("BorderThickness", "0"),
                                                new System.Xml.Linq.XElement(_xn + "ContentControl",
                                                    new System.Xml.Linq.XAttribute("Content", "{Binding [" + path + "].Data[" + z + "]}"),
                                                    new System.Xml.Linq.XAttribute("ToolTip", "{Binding [" + path + "].Data[" + z + "]}"),
                                                    new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("HorizontalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("ContentTemplate", "{StaticResource " + cellTemplateName + "}")
                                                    )
                                                )
                                            )
                                        );
                        }
                        else
                        {
                            this._cellNumbersXElement.Add(
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                            new System.Xml.Linq.XAttribute("Padding", "0,1"),
                                            new System.Xml.Linq.XAttribute("BorderThickness", "0,0,1,0"),
                                            new System.Xml.Linq.XAttribute("BorderBrush", "#44889293"),
                                            new System.Xml.Linq.XElement(_xn + "Border",
                                                new System.Xml.Linq.XAttribute("Height", "25"),
                                                new System.Xml.Linq.XAttribute("Width", w.ToString()),
                                                new System.Xml.Linq.XAttribute("Background", "#22889293"),
                                                new System.Xml.Linq.XAttribute("BorderThickness", "0"),
                                                new System.Xml.Linq.XElement(_xn + "ContentControl",
                                                    new System.Xml.Linq.XAttribute("Content", "{Binding [" + path + "].Data[" + z + "]}"),
                                                    new System.Xml.Linq.XAttribute("ToolTip", "{Binding [" + path + "].Data[" + z + "]}"),
                                                    new System.Xml.Linq.XAttribute("HorizontalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("VerticalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("HorizontalContentAlignment", "Stretch"),
                                                    new System.Xml.Linq.XAttribute("ContentTemplate", "{StaticResource " + cellTemplateName + "}")
                                                    )
                                                )
                                            )
                                        );
                        }
                        z++;
                    }
                    System.Windows.DataTemplate cellDataTemplate = System.Windows.Markup.XamlReader.Parse(this._cellXElement.ToString()) as System.Windows.DataTemplate;
                    Style st = new Style(typeof(RGBDataGridCell));
                    st.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, cellDataTemplate));
                    c.CellStyle = st;
                    this.DataGrid_Main.Columns.Add(c);
                }
                else
                {
                    // Text norm column: a centred TextBlock bound to the row entry, with a
                    // horizontal padding of 10.
                    c = new DataGridTextColumn()
                    {
                        Header = norm.Norm.Name
                    };

                    System.Windows.DataTemplate cellDataTemplate = System.Windows.Markup.XamlReader.Parse(new System.Xml.Linq.XElement(
                                _xn + "DataTemplate",
                                new System.Xml.Linq.XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                                new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                                new System.Xml.Linq.XElement(_xn + "Grid",
                                    new System.Xml.Linq.XElement(_xn + "TextBlock",
                                        new System.Xml.Linq.XAttribute("Text", "{Binding [" + path + "]}"),
                                        new System.Xml.Linq.XAttribute("HorizontalAlignment", "Center"),
                                        new System.Xml.Linq.XAttribute("VerticalAlignment", "Center")
                                        )
                                    )).ToString()) as System.Windows.DataTemplate;

                    Style st = new Style(typeof(RGBDataGridCell));
                    st.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, cellDataTemplate));
                    st.Setters.Add(new Setter(RGBDataGridCell.PaddingProperty, new Thickness(10, 0, 10, 0)));
                    c.CellStyle = st;
                    this.DataGrid_Main.Columns.Add(c);
                }
            }

            // Draw rows come first and summary rows last, so this scrolls to the bottom summary
            // row. There are always at least seven rows here.
            this.DataGrid_Main.ItemsSource = this._showDataView;
            if (_showData.Count > 0)
            {
                DataGrid_Main.ScrollIntoView(_showData[_showData.Count - 1]);
            }
        }
        /// <summary>
        /// Applies ShowSourceData and ShowSourceDataFenBu to the existing columns without
        /// rebuilding. Column 1 is the number string, and columns 2 up to _startNormColIndex - 1
        /// are the group columns in the order ShowDataView added them. Skipped when fewer than
        /// three columns exist.
        /// </summary>
        private void UpdateDataView()
        {
            if (this.DataGrid_Main.Columns.Count < 3)
                return;
            this.DataGrid_Main.Columns[1].Visibility = CurrentReport.ShowSourceData ? Visibility.Visible : Visibility.Collapsed;

            for (int a = 2; a < _startNormColIndex; a++)
            {
                this.DataGrid_Main.Columns[a].Visibility = CurrentReport.ShowSourceDataFenBu ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion
        #region 消息
        /// <summary>
        /// While frozen, only remember that the report list changed; ApplyChangedGlobalInfo reloads
        /// later.
        /// </summary>
        private void OnNormManager_ReportsCollectionChanged()
        {
            if (IsFrozen)
            {
                this._needUpdateReports = true;
                return;
            }
            this.LoadReports();
        }
        /// <summary>
        /// The latest-draw text is refreshed even while frozen; the window and the grid wait for
        /// ApplyChangedGlobalInfo.
        /// </summary>
        private void OnDataManager_DataSourceChanged()
        {
            this.ShowLatestLotteryNumber();
            if (IsFrozen)
            {
                this._needUpdateData = true;
                return;
            }
            UpdateSourceData();
            LoadData();
        }
        #endregion
        #region 事件反射函数
        /// <summary>
        /// Assigns the selected report, then syncs both checkboxes to its options and rebuilds the
        /// grid. The checkbox handlers are detached during the sync, so setting IsChecked neither
        /// rewrites the config file nor toggles columns. A null selection, which LoadReports sets
        /// briefly, is ignored.
        /// </summary>
        private void NormListPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LotteryReport rep = (sender as RGBListBox).SelectedItem as LotteryReport;
            if (rep == null)
                return;
            CurrentReport = rep;

            this.CheckBox_ShowSourceData.Checked -= new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceData_Checked);
            this.CheckBox_ShowSourceData.Unchecked -= new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceData_Unchecked);
            this.CheckBox_ShowSourceDataFB.Checked -= new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceDataFB_Checked);
            this.CheckBox_ShowSourceDataFB.Unchecked -= new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceDataFB_Unchecked);
            this.CheckBox_ShowSourceData.IsChecked = CurrentReport.ShowSourceData;
            this.CheckBox_ShowSourceDataFB.IsChecked = CurrentReport.ShowSourceDataFenBu;
            this.CheckBox_ShowSourceData.Checked += new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceData_Checked);
            this.CheckBox_ShowSourceData.Unchecked += new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceData_Unchecked);
            this.CheckBox_ShowSourceDataFB.Checked += new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceDataFB_Checked);
            this.CheckBox_ShowSourceDataFB.Unchecked += new System.Windows.RoutedEventHandler(this.CheckBox_ShowSourceDataFB_Unchecked);

            this.LoadData();
        }
        /// <summary>
        /// Loaded can fire each time the page enters the visual tree. Only the first time recuts
        /// the window and rebuilds, and it also enables NotifyChangedGlobalInfo.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (this._isLoaded)
                return;
            this._isLoaded = true;
            this.ShowLatestLotteryNumber();
            this.UpdateSourceData();
            this.LoadData();
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Stores the option on the report, saves its config to the file the CurrentReport
        /// accessors read, and shows the number-string column in place.
        /// </summary>
        private void CheckBox_ShowSourceData_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceData = true;
                var path = CoreApp.CurApp.CurClient.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                ZalvaNex.FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), path);
                UpdateDataView();
            }
        }

        /// <summary>
        /// Counterpart of the Checked handler: clears the option, saves it and hides the
        /// number-string column.
        /// </summary>
        private void CheckBox_ShowSourceData_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceData = false;

                var path = CoreApp.CurApp.CurClient.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                ZalvaNex.FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), path);
                UpdateDataView();
            }
        }
        /// <summary>
        /// Same as the number-string handlers, but for ShowSourceDataFenBu, which controls the
        /// group distribution columns.
        /// </summary>
        private void CheckBox_ShowSourceDataFB_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceDataFenBu = true;
                var path = CoreApp.CurApp.CurClient.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                ZalvaNex.FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), path);
                UpdateDataView();
            }
        }

        /// <summary>
        /// Clears ShowSourceDataFenBu, saves the config and hides the group columns.
        /// </summary>
        private void CheckBox_ShowSourceDataFB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceDataFenBu = false;

                var path = CoreApp.CurApp.CurClient.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                ZalvaNex.FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), path);
                UpdateDataView();
            }
        }

        private void DataGrid_Main_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens FXFAEditWindow as a modal dialog owned by the window that holds this page; nothing
        /// is reloaded here when it closes.
        /// </summary>
        private void Button_PlanManage_Click(object sender, RoutedEventArgs e)
        {
            Window win = new FXFAEditWindow();
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();

        }
        #endregion
        #region 接口实现
        /// <summary>
        /// Replays changes deferred while frozen. The window is recut first so a report reload
        /// works on current data, then reports are reloaded, then the grid is rebuilt. LoadData
        /// clears _needUpdateData, so if reloading the reports already reached LoadData the final
        /// check is false and the grid is not rebuilt twice.
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
            if (this._needUpdateData)
                UpdateSourceData();
            if (_needUpdateReports)
            {
                this.LoadReports();
            }
            if (_needUpdateData)
            {
                LoadData();
            }
        }
        /// <summary>
        /// Set by the host. While true, data and report change notices are deferred instead of
        /// applied.
        /// </summary>
        public bool IsFrozen
        {
            get;
            set;
        }
        public void Release()
        {
        }
        /// <summary>
        /// Ignores notices before the first Loaded, since Page_Loaded builds from the current
        /// state. Only data-source and report-list changes are handled; any other type is ignored.
        /// </summary>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            if (!_isLoaded)
                return;

            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    this.OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.ReportsCollectionChange:
                    this.OnNormManager_ReportsCollectionChanged();
                    break;
            }
        }
        #endregion
    }
}
