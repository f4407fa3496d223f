/*
 * Shows a lottery history grid for the selected report. Each draw becomes a row holding the term,
 * the formatted draw numbers, one hit/miss distribution per number group used by the current play
 * type, and one column per report norm. Seven summary rows follow the draws: count, average miss,
 * maximum miss, maximum run, current miss and current run. UpdateSourceData trims the global draw
 * list, LoadData turns it into row lists in _showData, and ShowDataView builds DataGrid columns
 * from generated XAML whose bindings index into those lists by position, so both methods must walk
 * the number groups and norms in the same order. Change notices are deferred while IsFrozen is set
 * and replayed by ApplyChangedGlobalInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Markup;

using ZalvaNex.DataEngine;
using ZalvaNex.CP;
using ZalvaNex;
using System.Text;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 组选复式走势
    /// </summary>
    public partial class DataZHFXPage : UserControl, INotifyPropertyChanged, IPage
    {
        //节点名
        private const string SETTING_NODE_NAME = "DataZHFXPage";
        /// <summary>
        /// Raised by OnPropertyChanged for CurrentReport, DataDuring and BackDataCount; the two-way
        /// bindings made in LoadConfig listen to it for the last two.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by the first Loaded event; until then NotifyChangedGlobalInfo drops every notice
        /// instead of deferring it.
        /// </summary>
        private bool _isLoaded; //是否已加载
        /// <summary>
        /// Set when a report or play-type change arrives while the page is frozen; LoadReports
        /// clears it.
        /// </summary>
        private bool _needUpdateReports;//是否需要更新方案集合
        /// <summary>
        /// Set when the draw source changes while frozen; LoadData clears it, and
        /// ApplyChangedGlobalInfo uses it to retrim the source and rebuild the grid.
        /// </summary>
        private bool _needUpdateData;//是否需要更新数据源
        private List<LotteryReport> _reports;//方案集合
        /// <summary>
        /// Draws left after trimming by BackDataCount and DataDuring, oldest first; row i of
        /// _showData and of normsData both refer to _sourceData[i].
        /// </summary>
        private List<LotteryData> _sourceData; //源数据集合

        /// <summary>
        /// Passed with the expressions and draw data to the norm helper in LoadData.
        /// </summary>
        private ZalvaNex.DataEngine.DataVariable[] _variables;//基础表达式变量
        /// <summary>
        /// Norm values per draw, read as normsData[row][norm] and truncated to int before being
        /// matched against each norm's range.
        /// </summary>
        private List<float[]> normsData;//凭号基本走势数据
        /// <summary>
        /// Grid rows: one list per draw, then the seven summary lists; each inner list is indexed
        /// by column position, the same index the generated bindings use.
        /// </summary>
        private List<List<object>> _showData;//显示数据

        /// <summary>
        /// Summary rows. Each starts with a label or blank for the term column and a blank for the
        /// draw-number column, then gets one entry per later column: an FXCellDataCollection for
        /// chart columns, an empty string for plain norm columns.
        /// </summary>
        private List<object> _tg_blankData;//走势图空数据
        private List<object> _tg_countData;//走势图统计次数数据
        private List<object> _tg_curYiLouData;//走势图当前遗漏数据
        private List<object> _tg_avgYiLouData;//走势图平均遗漏数据
        private List<object> _tg_maxYiLouData;//走势图最大遗漏数据
        private List<object> _tg_curLianXuData;//走势图当前连续数据
        private List<object> _tg_maxLianXuData;//走势图最大连续数据

        /// <summary>
        /// Default collection view over _showData; set as the grid's ItemsSource at the end of
        /// ShowDataView.
        /// </summary>
        private ListCollectionView _showDataView;//显示数据集
        /// <summary>
        /// Keys of number groups sharing at least one index with the current play type;
        /// ShowDataView creates a distribution column only for these.
        /// </summary>
        private List<string> _careNumberGroupKeys;//需要关注的号码组Key集合

        /// <summary>
        /// Row index of the first norm entry. LoadData resets it to 2 plus the number of cared
        /// groups, and UpdateDataView treats indices from 2 up to it as distribution columns.
        /// </summary>
        private int _startNormColIndex = 3;//第一个走势行所在的列数

        /// <summary>
        /// Reusable XAML model for chart column headers; ShowDataView rewrites the title attribute
        /// and the number strip, then parses the text into a new DataTemplate per column.
        /// </summary>
        private XElement _headerXElement;
        private XAttribute _headerTitleXAttribute;
        private XElement _headerNumbersXElement;

        /// <summary>
        /// Reusable XAML model for chart cells, holding a line layer and a number strip, edited and
        /// parsed per column in the same way as the header model.
        /// </summary>
        private XElement _cellXElement;
        private XElement _cellNumbersXElement;
        private XElement _cellLineXElement;

        /// <summary>
        /// WPF presentation namespace given to every generated element so the serialized text names
        /// StackPanel, Border, Line and the rest in that namespace.
        /// </summary>
        private XNamespace _xn = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";//命名空间
        private XNamespace _xnApp = "clr-namespace:ZalvaNex.CP.App;assembly=ZalvaNex.CP.App";//命名空间


        #region 属性...

        /// <summary>
        /// Cached selection; the getter fills it from the saved report name on first read.
        /// </summary>
        private LotteryReport _currentReport;//当前方案

        /// <summary>
        /// 当前计划
        /// </summary>
        public LotteryReport CurrentReport
        {
            get
            {
                // Before LoadReports has filled _reports there is nothing to choose from.
                if (_reports == null)
                {
                    return null;
                }

                if (_currentReport == null)
                {
                    // First read after loading: look up the report name saved under
                    // "CurrentReport"; if several reports share it the first wins, and if none
                    // matches null is returned so LoadReports falls back to the first report.
                    string lastReportName = CoreClient.Current.UserLotterySettings.GetAttributeValue<string>("CurrentReport", "", SETTING_NODE_NAME);
                    _currentReport = _reports.FirstOrDefault(x => x.Name == lastReportName);

                    if (_currentReport != null)
                    {
                        //配置
                        string configPath = CoreClient.Current.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                        // Per-report display options live in ReportConfigs\<name>.xml under the
                        // user lottery folder; when the read yields null the report keeps its
                        // current settings.
                        XElement configData = FileSystem.ReadXElementWithSafe(configPath);
                        if (configData != null)
                        {
                            _currentReport.ApplyConfig(configData);
                        }
                    }
                }

                return _currentReport;
            }
            set
            {
                // Reselecting the same report neither reloads its config nor saves or raises
                // PropertyChanged.
                if (_currentReport == value)
                {
                    return;
                }
                _currentReport = value;

                if (_currentReport != null)
                {
                    //配置
                    string configPath = CoreClient.Current.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                    // Same config load as in the getter, so a report picked in the list also gets
                    // its saved options.
                    XElement configData = FileSystem.ReadXElementWithSafe(configPath);
                    if (configData != null)
                    {
                        _currentReport.ApplyConfig(configData);
                    }
                }

                // Saving the name lets the getter reselect this report the next time the page is
                // created.
                CoreClient.Current.UserLotterySettings.SetAttributeValue("CurrentReport", value.Name, SETTING_NODE_NAME);
                OnPropertyChanged("CurrentReport");
            }
        }

        /// <summary>
        /// -1 marks not yet read; the first get loads the saved span, default 100 draws.
        /// </summary>
        private int _dataDuring = -1;
        /// <summary>
        /// 数据跨度
        /// </summary>
        public int DataDuring
        {
            get
            {
                if (_dataDuring == -1)
                {
                    _dataDuring = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("DataDuring", 100, SETTING_NODE_NAME);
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
                // The value is saved at once, then the source is trimmed again and the whole grid
                // rebuilt, so each change from the bound editor redraws the table.
                CoreClient.Current.UserLotterySettings.SetAttributeValue("DataDuring", _dataDuring.ToString(), SETTING_NODE_NAME);

                //重新处理数据源
                UpdateSourceData();
                //刷新数据
                LoadData();

                OnPropertyChanged("DataDuring");
            }
        }

        /// <summary>
        /// -1 marks not yet read; the saved default 0 holds back no draws.
        /// </summary>
        private int _backDataCount = -1;
        /// <summary>
        /// 回退期数
        /// </summary>
        public int BackDataCount
        {
            get
            {
                if (_backDataCount == -1)
                {
                    _backDataCount = CoreClient.Current.UserLotterySettings.GetAttributeValue<int>("BackDataCount", 0, SETTING_NODE_NAME);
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
                // Saved, then handled like DataDuring: retrim and full rebuild.
                CoreClient.Current.UserLotterySettings.SetAttributeValue("BackDataCount", _backDataCount.ToString(), SETTING_NODE_NAME);
                
                //重新处理数据源
                UpdateSourceData();
                //刷新数据
                LoadData();

                OnPropertyChanged("BackDataCount");
            }
        }

        /// <summary>
        /// 是否已冻结
        /// </summary>
        public bool IsFrozen
        {
            // While true, change notices only set _needUpdateReports or _needUpdateData;
            // ApplyChangedGlobalInfo does the deferred work.
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Builds the page in a set order: the source is trimmed before reports are loaded, because
        /// selecting a report can lead into LoadData, which reads _sourceData.
        /// </summary>
        public DataZHFXPage()
        {
            //初始化界面
            InitializeComponent();

            // The span editor cannot exceed the number of draws the data manager keeps.
            input_During.MaxValue = CoreClient.Current.DataManager.MaxDataCount;

            //如果是本地模式，无回退功能
            if (CoreClient.Current.ServiceState < 3 && CoreClient.Current.ServiceState >= 0)
            {
                // Service states 0 to 2 hide the back-count controls and change the span label
                // text; negative states or states from 3 up keep them.
                ProFunctionPanel.Visibility = Visibility.Collapsed;
                tbk_Delay.Visibility = Visibility.Collapsed;
                input_BackCount.Visibility = Visibility.Collapsed;
                tbk_Deaay2.Text = "近 ";
            }

            //加载基础表达式变量
            _variables = CoreClient.Current.NormManager.NewBasicNormVariables();

            // Reading BackDataCount and DataDuring here loads their saved values on first access.
            UpdateSourceData();
            LoadConfig();
            ShowLatestLotteryNumber();
            // Selecting a report here may rebuild the grid through the list's selection handler.
            LoadReports();

            //事件
            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);
        }

        /// <summary>
        /// Creates the header template tree once; the guard keeps the fields ShowDataView edits
        /// pointing into this one tree. The template is a 50-high Grid with the title in a 26-high
        /// top band and the number strip at the bottom.
        /// </summary>
        private void InitHeaderXmlModel()
        {
            if (_headerNumbersXElement != null)
            {
                return;
            }

            _headerTitleXAttribute = new XAttribute("Text", "");
            _headerNumbersXElement = new XElement(_xn + "StackPanel",
                new XAttribute("Orientation", "Horizontal"),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("HorizontalAlignment", "Center"));

            // The default xmlns is written as a plain attribute so the serialized text carries its
            // namespace declaration and parses on its own.
            _headerXElement = new XElement(_xn + "DataTemplate",
                new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XElement(_xn + "Border",
                    new XAttribute("HorizontalAlignment", "Stretch"),
                    new XAttribute("VerticalAlignment", "Stretch"),
                    new XElement(_xn + "Grid",
                        new XAttribute("HorizontalAlignment", "Center"),
                        new XAttribute("VerticalAlignment", "Center"),
                        new XAttribute("Height", "50"),
                        new XElement(_xn + "Border",
                            new XAttribute("Height", "26"),
                            new XAttribute("HorizontalAlignment", "Stretch"),
                            new XAttribute("VerticalAlignment", "Top"),
                            new XAttribute("BorderThickness", "0"),
                            new XElement(_xn + "TextBlock",
                                _headerTitleXAttribute,
                                new XAttribute("HorizontalAlignment", "Center"),
                                new XAttribute("VerticalAlignment", "Center")
                                )),
                        new XElement(_xn + "Border",
                            new XAttribute("HorizontalAlignment", "Stretch"),
                            new XAttribute("VerticalAlignment", "Bottom"),
                            new XAttribute("BorderThickness", "0"),
                            _headerNumbersXElement
                        ))));
        }

        /// <summary>
        /// Creates the cell template tree once. The line Grid is added before the number strip in
        /// the same Grid, so the trend line renders behind the semi-transparent number cells; the
        /// -1 vertical margins pull each cell one pixel into its neighbours.
        /// </summary>
        private void InitCellXmlModel()
        {
            if (_cellXElement != null)
            {
                return;
            }

            _cellNumbersXElement = new XElement(_xn + "StackPanel",
                new XAttribute("Orientation", "Horizontal"),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("HorizontalAlignment", "Center"));


            _cellLineXElement = new XElement(_xn + "Grid",
                new XAttribute("Margin", "0,-1"),
                new XAttribute("VerticalAlignment", "Center"));

            _cellXElement = new XElement(_xn + "DataTemplate",
                new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XElement(_xn + "Border",
                    new XAttribute("HorizontalAlignment", "Stretch"),
                    new XAttribute("VerticalAlignment", "Stretch"),
                    new XAttribute("Margin", "0,-1"),
                    new XElement(_xn + "Grid",
                        new XAttribute("HorizontalAlignment", "Center"),
                        new XAttribute("VerticalAlignment", "Center"),

                        _cellLineXElement,
                        _cellNumbersXElement
                    )));
        }

        /// <summary>
        /// Reloads the report list from the norm manager and restores the selection.
        /// </summary>
        private void LoadReports()
        {
            // Cleared first; a report change arriving later while frozen sets it again.
            _needUpdateReports = false;

            _reports = CoreClient.Current.NormManager.GetDataReports();
            NormListPresenter.ItemsSource = _reports;
            // Clearing the selection first means assigning the same report again still counts as a
            // selection change.
            NormListPresenter.SelectedItem = null;
            NormListPresenter.SelectedItem = CurrentReport;
            // If the saved name matched no report, the first report is selected; an empty list
            // leaves nothing selected and LoadData is not reached.
            if (_reports.Count != 0 && NormListPresenter.SelectedItem == null)
            {
                NormListPresenter.SelectedItem = _reports[0];
            }
        }

        /// <summary>
        /// Rebuilds _sourceData from the data manager by holding back the newest draws and then
        /// keeping a window of the rest.
        /// </summary>
        private void UpdateSourceData()
        {
            List<LotteryData> curDatas = CoreClient.Current.DataManager.DataSource;
            // Hold back the newest BackDataCount draws; if there are no more draws than that,
            // nothing remains.
            if (curDatas.Count > BackDataCount)
            {
                curDatas = curDatas.Take(curDatas.Count - BackDataCount).ToList();
            }
            else
            {
                curDatas = new List<LotteryData>();
            }
            // Then keep only the newest DataDuring draws. Example: 500 draws, BackDataCount 10,
            // DataDuring 100: Take keeps the first 490, Skip(390) leaves draws 391 to 490.
            if (curDatas.Count > DataDuring)
            {
                curDatas = curDatas.Skip(curDatas.Count - DataDuring).ToList();
            }
            _sourceData = curDatas.ToList();
        }

        private void ShowLatestLotteryNumber()
        {
            // Reads the untrimmed source, so the newest draw is shown regardless of the back-count
            // and span settings.
            List<LotteryData> ls = CoreClient.Current.DataManager.DataSource;
            if (ls.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                return;
            }

            LotteryData latestData = ls[ls.Count - 1];
            // Term, draw string and draw time are joined into one line of text.
            TextBox_LotteryNumber.Text = "期号：" + latestData.Term.ToString() + "    开奖号码：" + latestData.DataString + "    开奖时间：" + latestData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Two-way bindings make every editor change run the DataDuring or BackDataCount setter,
        /// which rebuilds the grid.
        /// </summary>
        private void LoadConfig()
        {
            Binding binding = new Binding("DataDuring");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            input_During.SetBinding(NumberEditor.ValueProperty, binding);

            binding = new Binding("BackDataCount");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            input_BackCount.SetBinding(NumberEditor.ValueProperty, binding);
        }

        /// <summary>
        /// Rebuilds _showData from _sourceData and the current report, then rebuilds the columns.
        /// With no report it returns at once, though the pending-data flag is already cleared.
        /// </summary>
        private void LoadData()
        {
            _needUpdateData = false;
            if (CurrentReport == null)
            {
                return;
            }

            //单元格宽度
            int cellWidth = _sourceData.Count > 1000 ? 36 : 26;

            //初始化整体数据(开奖数据 + 凭号数据)
            int cellCount = 3 + CurrentReport.Norms.Count;
            // Capacity covers the draw rows plus the summary rows.
            _showData = new List<List<object>>(_sourceData.Count + 8);

            //数据:开奖数据部分
            foreach (var item in _sourceData)
            {
                // Row layout: [0] term, [1] draw numbers, then one entry per cared number group,
                // then one entry per norm.
                List<object> lineData = new List<object>(cellCount);

                lineData.Add(item.Term);

                StringBuilder sb = new StringBuilder();
                foreach (int id in CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs)
                {
                    // Each number of the current play type is zero-padded to the lottery's number
                    // length, so length 2 turns 7 into "07"; numbers are separated by single
                    // spaces.
                    sb.Append(((int)item.Data[id].Value).ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen)).Append(" ");
                }
                // Drops the trailing space left by the loop.
                sb.Remove(sb.Length - 1, 1);
                lineData.Add(sb.ToString());

                _showData.Add(lineData);
            }

            // Summary rows go in after all draw rows; they are then extended column by column
            // together with the draw rows, so their entry indices match.
            InitTGData();

            //数据:走势图部分
            _startNormColIndex = 2;
            // Group columns start at index 2; each cared group moves the first norm column one
            // further.
            _careNumberGroupKeys = new List<string>();
            foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
            {
                bool isCareKey = false;
                // A group counts if any one of its indices is used by the current play type.
                foreach (int numberIndex in item.Value)
                {
                    if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(numberIndex))
                    {
                        isCareKey = true;
                        break;
                    }
                }
                if (isCareKey)
                {
                    _startNormColIndex += 1;
                    _careNumberGroupKeys.Add(item.Key);

                    // The column's range runs from the smallest minimum to the largest maximum
                    // over every number in the group, including numbers the play type does not
                    // use.
                    int tgMinValue = int.MaxValue;
                    int tgMaxValue = int.MinValue;
                    foreach (int id in item.Value)
                    {
                        tgMinValue = Math.Min(CoreApp.Current.CurrentLotteryInfo.NumberInfos[id].MinValue, tgMinValue);
                        tgMaxValue = Math.Max(CoreApp.Current.CurrentLotteryInfo.NumberInfos[id].MaxValue, tgMaxValue);
                    }

                    // Only the play type's own numbers in this group are tested for hits.
                    List<int> cns = new List<int>();
                    foreach (int numberIndex in item.Value)
                    {
                        if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(numberIndex))
                        {
                            cns.Add(numberIndex);
                        }
                    }

                    FXCellDataCollection prev = null;
                    // Seven summary collections in fixed order: 0 blank, 1 count, 2 current miss,
                    // 3 miss total that later becomes the average, 4 max miss, 5 current run, 6
                    // max run. cellDataCollectionCount below is the offset of value z inside each.
                    List<FXCellDataCollection> tgDatas = GetTgCellDataColltions(tgMaxValue - tgMinValue + 1);
                    _tg_blankData.Add(tgDatas[0]);
                    _tg_countData.Add(tgDatas[1]);
                    _tg_curYiLouData.Add(tgDatas[2]);
                    _tg_avgYiLouData.Add(tgDatas[3]);
                    _tg_maxYiLouData.Add(tgDatas[4]);
                    _tg_curLianXuData.Add(tgDatas[5]);
                    _tg_maxLianXuData.Add(tgDatas[6]);

                    for (int i = 0; i < _sourceData.Count; i++)
                    {
                        LotteryData line = _sourceData[i];
                        List<DataVector> vDatas = new List<DataVector>(CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Count);
                        foreach (int numberIndex in cns)
                        {
                            vDatas.Add(line.Data[numberIndex]);
                        }

                        // The row list built above; this group's collection is appended after the
                        // entries already in it.
                        List<object> initData = _showData[i];
                        FXCellDataCollection cellDataCollection = new FXCellDataCollection();
                        int cellDataCollectionCount = 0;
                        for (int z = tgMinValue; z <= tgMaxValue; z++)
                        {
                            FXCellData cell = new FXCellData();
                            // A value is hit when any chosen number of this draw equals it; a hit
                            // cell shows the value itself.
                            if (vDatas.FirstOrDefault(x => x.Value == z) != null)
                            {
                                cell.ValueType = 1;
                                cell.ActualValue = z;
                                // Hit: count it, close the miss streak (raise the max, add it to
                                // the total, reset to 0) and extend the current run.
                                tgDatas[1].Data[cellDataCollectionCount].ActualValue += 1;
                                tgDatas[4].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[4].Data[cellDataCollectionCount].ActualValue, tgDatas[2].Data[cellDataCollectionCount].ActualValue);
                                tgDatas[3].Data[cellDataCollectionCount].ActualValue += tgDatas[2].Data[cellDataCollectionCount].ActualValue;
                                tgDatas[2].Data[cellDataCollectionCount].ActualValue = 0;
                                tgDatas[5].Data[cellDataCollectionCount].ActualValue += 1;
                            }
                            else
                            {
                                // Miss: the cell shows how many draws in a row the value has been
                                // missing, restarting at 1 after a hit or on the first row.
                                cell.ValueType = 0;
                                if (prev != null)
                                {
                                    if (prev.Data[cellDataCollectionCount].ValueType == 1)
                                    {
                                        cell.ActualValue = 1;
                                        // A hit in the previous row means a run just ended, so the
                                        // max run is raised before the run is reset below.
                                        tgDatas[6].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[6].Data[cellDataCollectionCount].ActualValue, tgDatas[5].Data[cellDataCollectionCount].ActualValue);
                                    }
                                    else
                                    {
                                        cell.ActualValue = prev.Data[cellDataCollectionCount].ActualValue + 1;
                                    }
                                }
                                else
                                {
                                    cell.ActualValue = 1;
                                }
                                tgDatas[5].Data[cellDataCollectionCount].ActualValue = 0;
                                tgDatas[2].Data[cellDataCollectionCount].ActualValue += 1;
                            }

                            //处理到最后一行时设置一些统计值
                            if (i == _sourceData.Count - 1)
                            {
                                // Last row: close open streaks and publish. Example for one value
                                // over four draws miss, miss, hit, miss: cells show 1, 2, the
                                // value, 1; count 1, max miss 2, current miss 1, miss total 2+1=3,
                                // average Math.Round(3/2)=2, max run 1, current run 0.
                                tgDatas[4].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[4].Data[cellDataCollectionCount].ActualValue, tgDatas[2].Data[cellDataCollectionCount].ActualValue);
                                tgDatas[3].Data[cellDataCollectionCount].ActualValue += tgDatas[2].Data[cellDataCollectionCount].ActualValue;
                                // The divisor is count + 1, the number of miss gaps before,
                                // between and after the hits; Math.Round rounds halves to even, so
                                // 2.5 gives 2 and 1.5 gives 2.
                                tgDatas[3].Data[cellDataCollectionCount].ActualValue = (int)Math.Round((float)tgDatas[3].Data[cellDataCollectionCount].ActualValue / (tgDatas[1].Data[cellDataCollectionCount].ActualValue + 1));
                                tgDatas[6].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[6].Data[cellDataCollectionCount].ActualValue, tgDatas[5].Data[cellDataCollectionCount].ActualValue);

                                // Display strings are only set here; with no draws the loop never
                                // runs and every summary cell keeps its initial "0".
                                tgDatas[1].Data[cellDataCollectionCount].Value = tgDatas[1].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[2].Data[cellDataCollectionCount].Value = tgDatas[2].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[3].Data[cellDataCollectionCount].Value = tgDatas[3].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[4].Data[cellDataCollectionCount].Value = tgDatas[4].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[5].Data[cellDataCollectionCount].Value = tgDatas[5].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[6].Data[cellDataCollectionCount].Value = tgDatas[6].Data[cellDataCollectionCount].ActualValue.ToString();
                            }

                            cell.Value = cell.ActualValue.ToString();
                            cellDataCollection.Data.Add(cell);

                            cellDataCollectionCount += 1;
                        }
                        initData.Add(cellDataCollection);

                        // Kept so the next row can continue miss streaks and notice runs that just
                        // ended.
                        prev = cellDataCollection;
                    }
                }
            }

            //数据:凭号部分
            string[] expressions = CurrentReport.Norms.Select(x => CoreClient.Current.NormManager.GetActualExpression(x.Norm)).ToArray();
            // Builds the helper from the norm expressions, the base variables and the draw data;
            // the result is read below as normsData[row][norm].
            MultNumberFunctionHelper nfHelper = new MultNumberFunctionHelper(expressions, _variables, _sourceData.Select(x => x.Data).ToList());
            normsData = nfHelper.GetData();

            for (int i = 0; i < CurrentReport.Norms.Count; i++)
            {
                ReportNorm item = CurrentReport.Norms[i];
                // Norm bounds are truncated to int to form the column's value range.
                int norm_MinValue = (int)item.Norm.MinValue;
                int norm_MaxValue = (int)item.Norm.MaxValue;

                // ShowType 1 draws a trend chart with hit/miss cells, summary statistics and a
                // connecting line; any other value shows plain text.
                if (item.ShowType == 1)
                {
                    //走势图类型
                    FXCellDataCollection prev = null;
                    List<FXCellDataCollection> tgDatas = GetTgCellDataColltions(norm_MaxValue - norm_MinValue + 1);
                    _tg_blankData.Add(tgDatas[0]);
                    _tg_countData.Add(tgDatas[1]);
                    _tg_curYiLouData.Add(tgDatas[2]);
                    _tg_avgYiLouData.Add(tgDatas[3]);
                    _tg_maxYiLouData.Add(tgDatas[4]);
                    _tg_curLianXuData.Add(tgDatas[5]);
                    _tg_maxLianXuData.Add(tgDatas[6]);

                    for (int i2 = 0; i2 < _sourceData.Count; i2++)
                    {
                        // One norm value per draw, so at most one cell in each row is hit.
                        int value = (int)normsData[i2][i];
                        List<object> initData = _showData[i2];

                        FXCellDataCollection cellDataCollection = new FXCellDataCollection();
                        int cellDataCollectionCount = 0;
                        for (int z = norm_MinValue; z <= norm_MaxValue; z++)
                        {
                            FXCellData cell = new FXCellData();
                            if (value == z)
                            {
                                cell.ValueType = 1;
                                cell.ActualValue = z;

                                // Horizontal centre of the hit cell: cellWidth here (26 or 36)
                                // matches the rendered step in ShowDataView, a 25 or 35 wide cell
                                // plus its 1-pixel right border.
                                cellDataCollection.X = (z - norm_MinValue + 0.5) * cellWidth;
                                // X2 starts at X, so a row with no later hit draws a vertical
                                // lower segment.
                                cellDataCollection.X2 = cellDataCollection.X;

                                if (prev != null)
                                {
                                    // The join point is halfway to the previous row's centre; the
                                    // previous row's lower segment ends there and this row's upper
                                    // segment starts there. Example: previous hit at offset 2 and
                                    // this one at offset 5 with width 26 give X 65 and 143, so X1
                                    // = 104.
                                    cellDataCollection.X1 = (cellDataCollection.X + prev.X) / 2;
                                    prev.X2 = cellDataCollection.X1;
                                }
                                else
                                {
                                    // First row has no previous hit, so its upper segment is
                                    // vertical.
                                    cellDataCollection.X1 = cellDataCollection.X;
                                }

                                tgDatas[1].Data[cellDataCollectionCount].ActualValue += 1;
                                tgDatas[4].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[4].Data[cellDataCollectionCount].ActualValue, tgDatas[2].Data[cellDataCollectionCount].ActualValue);
                                tgDatas[3].Data[cellDataCollectionCount].ActualValue += tgDatas[2].Data[cellDataCollectionCount].ActualValue;
                                tgDatas[2].Data[cellDataCollectionCount].ActualValue = 0;
                                tgDatas[5].Data[cellDataCollectionCount].ActualValue += 1;
                            }
                            else
                            {
                                cell.ValueType = 0;
                                if (prev != null)
                                {
                                    if (prev.Data[cellDataCollectionCount].ValueType == 1)
                                    {
                                        cell.ActualValue = 1;
                                        tgDatas[6].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[6].Data[cellDataCollectionCount].ActualValue, tgDatas[5].Data[cellDataCollectionCount].ActualValue);
                                    }
                                    else
                                    {
                                        cell.ActualValue = prev.Data[cellDataCollectionCount].ActualValue + 1;
                                    }
                                }
                                else
                                {
                                    cell.ActualValue = 1;
                                }
                                tgDatas[5].Data[cellDataCollectionCount].ActualValue = 0;
                                tgDatas[2].Data[cellDataCollectionCount].ActualValue += 1;
                            }

                            string str = cell.ActualValue.ToString();
                            // Hit cells of a norm with a Map show the mapped text when the value
                            // has an entry, else the number; miss cells always show their miss
                            // streak.
                            if (cell.ValueType == 1 && item.Norm.Map != null)
                            {
                                if (item.Norm.Map.TryGetValue(cell.ActualValue, out str))
                                {
                                    cell.Value = str;
                                }
                                else
                                {
                                    cell.Value = cell.ActualValue.ToString();
                                }
                            }
                            else
                            {
                                cell.Value = str;
                            }

                            //处理到最后一行时设置一些统计值
                            if (i2 == _sourceData.Count - 1)
                            {
                                // Same closing of streaks and publishing as for the group columns.
                                tgDatas[4].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[4].Data[cellDataCollectionCount].ActualValue, tgDatas[2].Data[cellDataCollectionCount].ActualValue);
                                tgDatas[3].Data[cellDataCollectionCount].ActualValue += tgDatas[2].Data[cellDataCollectionCount].ActualValue;
                                tgDatas[3].Data[cellDataCollectionCount].ActualValue = (int)Math.Round((float)tgDatas[3].Data[cellDataCollectionCount].ActualValue / (tgDatas[1].Data[cellDataCollectionCount].ActualValue + 1));
                                tgDatas[6].Data[cellDataCollectionCount].ActualValue = Math.Max(tgDatas[6].Data[cellDataCollectionCount].ActualValue, tgDatas[5].Data[cellDataCollectionCount].ActualValue);

                                tgDatas[1].Data[cellDataCollectionCount].Value = tgDatas[1].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[2].Data[cellDataCollectionCount].Value = tgDatas[2].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[3].Data[cellDataCollectionCount].Value = tgDatas[3].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[4].Data[cellDataCollectionCount].Value = tgDatas[4].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[5].Data[cellDataCollectionCount].Value = tgDatas[5].Data[cellDataCollectionCount].ActualValue.ToString();
                                tgDatas[6].Data[cellDataCollectionCount].Value = tgDatas[6].Data[cellDataCollectionCount].ActualValue.ToString();
                            }

                            cellDataCollection.Data.Add(cell);

                            cellDataCollectionCount += 1;
                        }
                        initData.Add(cellDataCollection);

                        prev = cellDataCollection;
                    }
                }
                else
                {
                    //非走势图类型
                    _tg_blankData.Add("");
                    // Plain columns still get an empty entry in every summary row so later column
                    // indices stay aligned with the draw rows.
                    _tg_countData.Add("");
                    _tg_curYiLouData.Add("");
                    _tg_avgYiLouData.Add("");
                    _tg_maxYiLouData.Add("");
                    _tg_curLianXuData.Add("");
                    _tg_maxLianXuData.Add("");

                    // The wider of the two bound strings sets the zero-padding width; bounds 0 and
                    // 27 give "D2", so the value 5 shows as "05".
                    string valueFormatStr = "D" + Math.Max(item.Norm.MaxValue.ToString().Length, item.Norm.MinValue.ToString().Length);
                    for (int i2 = 0; i2 < _sourceData.Count; i2++)
                    {
                        int value = (int)normsData[i2][i];
                        List<object> initData = _showData[i2];
                        if (item.Norm.Map != null)
                        {
                            string maptValue = "";
                            // Mapped text replaces the number when the value has an entry;
                            // otherwise the zero-padded number is shown.
                            if (item.Norm.Map.TryGetValue(value, out maptValue))
                            {
                                initData.Add(maptValue);
                            }
                            else
                            {
                                initData.Add(value.ToString(valueFormatStr));
                            }
                        }
                        else
                        {
                            initData.Add(value.ToString(valueFormatStr));
                        }
                    }
                }
            }

            // Default collection view over the row lists; ShowDataView assigns it to the grid.
            _showDataView = CollectionViewSource.GetDefaultView(_showData) as ListCollectionView;

            //更新显示
            ShowDataView();
        }

        /// <summary>
        /// Creates the seven summary rows with a label in column 0 and a blank under the
        /// draw-number column, and adds them to _showData by reference, so entries LoadData appends
        /// later appear in the grid. Display order differs from creation: blank, count, average
        /// miss, max miss, max run, current miss, current run.
        /// </summary>
        private void InitTGData()
        {
            _tg_blankData = new List<object>();
            _tg_blankData.Add("");//两个统计列空白显示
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
        /// Returns seven new collections of colCount cells each, in the index order LoadData relies
        /// on. The locals reuse the page fields' names but leave those fields untouched.
        /// </summary>
        private List<FXCellDataCollection> GetTgCellDataColltions(int colCount)
        {
            List<FXCellDataCollection> result = new List<FXCellDataCollection>(8);

            FXCellDataCollection _tg_blankData = new FXCellDataCollection();
            FXCellDataCollection _tg_countData = new FXCellDataCollection();
            FXCellDataCollection _tg_curYiLouData = new FXCellDataCollection();
            FXCellDataCollection _tg_avgYiLouData = new FXCellDataCollection();
            FXCellDataCollection _tg_maxYiLouData = new FXCellDataCollection();
            FXCellDataCollection _tg_curLianXuData = new FXCellDataCollection();
            FXCellDataCollection _tg_maxLianXuData = new FXCellDataCollection();

            InitCLData(_tg_blankData, colCount, "");
            result.Add(_tg_blankData);

            InitCLData(_tg_countData, colCount, "0");
            result.Add(_tg_countData);

            InitCLData(_tg_curYiLouData, colCount, "0");
            result.Add(_tg_curYiLouData);

            InitCLData(_tg_avgYiLouData, colCount, "0");
            result.Add(_tg_avgYiLouData);

            InitCLData(_tg_maxYiLouData, colCount, "0");
            result.Add(_tg_maxYiLouData);

            InitCLData(_tg_curLianXuData, colCount, "0");
            result.Add(_tg_curLianXuData);

            InitCLData(_tg_maxLianXuData, colCount, "0");
            result.Add(_tg_maxLianXuData);

            return result;
        }

        /// <summary>
        /// ValueType -1 marks a summary cell, apart from 0 for a miss and 1 for a hit in draw rows;
        /// the collapsed line keeps summary rows free of trend lines. The blank row gets "", the
        /// others "0".
        /// </summary>
        private void InitCLData(FXCellDataCollection item, int count, string defaultValue)
        {
            item.LineVisibility = Visibility.Collapsed;
            for (int i = 0; i < count; i++)
            {
                FXCellData cell = new FXCellData();
                cell.ActualValue = 0;
                cell.Value = defaultValue;
                cell.ValueType = -1;
                item.Data.Add(cell);
            }
        }

        /// <summary>
        /// Rebuilds every grid column to match the row layout LoadData produced; needs
        /// CurrentReport and _careNumberGroupKeys from that run.
        /// </summary>
        private void ShowDataView()
        {
            // Rendered cell width; with its 1-pixel border each value takes 26 or 36 pixels, the
            // step LoadData uses for line coordinates.
            int cellWidth = _sourceData.Count > 1000 ? 35 : 25;
            DataGrid_Main.Columns.Clear();
            DataGridTextColumn col = new DataGridTextColumn() { Header = "期数", Binding = new Binding("[0]"), CellStyle = this.Resources["col1_Style"] as Style };
            DataGrid_Main.Columns.Add(col);
            // Draw-number column, hidden when the report's ShowSourceData option is off.
            col = new DataGridTextColumn() { Header = "开奖数据", Binding = new Binding("[1]"), CellStyle = this.Resources["col2_Style"] as Style, Visibility = CurrentReport.ShowSourceData ? Visibility.Visible : Visibility.Collapsed };
            DataGrid_Main.Columns.Add(col);

            InitHeaderXmlModel();
            InitCellXmlModel();
            // i tracks the row index of the current group column (the first is 2); itgCou counts
            // every group, cared or not, and picks Ball template 1 for the first group and Ball
            // template 2 for all later ones.
            int i = 1;
            int itgCou = 0;//重新计数
            foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
            {
                itgCou += 1;
                // Groups are walked in the same order as in LoadData, so the i-th cared group here
                // binds the entry LoadData appended for it.
                if (_careNumberGroupKeys.Contains(item.Key))
                {
                    i += 1;
                    int tgMinValue = int.MaxValue;
                    int tgMaxValue = int.MinValue;
                    foreach (int id in item.Value)
                    {
                        tgMinValue = Math.Min(CoreApp.Current.CurrentLotteryInfo.NumberInfos[id].MinValue, tgMinValue);
                        tgMaxValue = Math.Max(CoreApp.Current.CurrentLotteryInfo.NumberInfos[id].MaxValue, tgMaxValue);
                    }

                    col = new DataGridTextColumn();
                    col.Visibility = CurrentReport.ShowSourceDataFenBu ? Visibility.Visible : Visibility.Collapsed;

                    // The shared header model is edited in place and parsed right away, so each
                    // column ends up with its own template.
                    _headerTitleXAttribute.Value = item.Key + "数据分布";
                    _headerNumbersXElement.RemoveNodes();
                    // One header box per value in the group's range, cellWidth + 1 wide to line up
                    // with a cell plus its border.
                    for (int z = tgMinValue; z <= tgMaxValue; z++)
                    {
                        _headerNumbersXElement.Add(new XElement(_xn + "Border",
                            new XAttribute("Height", "26"),
                            new XAttribute("Width", (cellWidth + 1).ToString()),
                            new XElement(_xn + "TextBlock",
                                new XAttribute("HorizontalAlignment", "Center"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XAttribute("Text", z.ToString())
                                )));
                    }

                    // XamlReader.Parse builds a separate template from the text, so later edits to
                    // the model leave this column's header as it is.
                    DataTemplate dt = XamlReader.Parse(_headerXElement.ToString()) as DataTemplate;
                    col.HeaderTemplate = dt;

                    _cellNumbersXElement.RemoveNodes();
                    _cellLineXElement.RemoveNodes();

                    int cellCount = 0;
                    for (int z = tgMinValue; z <= tgMaxValue; z++)
                    {
                        // Only the first cell gets a left border, closing the strip on that side;
                        // every cell gets a right border.
                        if (z == tgMinValue)
                        {
                            _cellNumbersXElement.Add(new XElement(_xn + "Border",
                                new XAttribute("Padding", "0,1"),
                                new XAttribute("BorderThickness", "1,0,1,0"),
                                new XAttribute("BorderBrush", "#44889293"),
                                new XElement(_xn + "Border",
                                    new XAttribute("Height", "25"),
                                    new XAttribute("Width", cellWidth.ToString()),
                                    new XAttribute("Background", "#22889293"),
                                    new XAttribute("BorderThickness", "0"),
                                    new XElement(_xn + "ContentControl",
                                        new XAttribute("Content", "{Binding [" + i + "].Data[" + cellCount + "]}"),
                                        new XAttribute("HorizontalAlignment", "Stretch"),
                                        new XAttribute("VerticalAlignment", "Stretch"),
                                        new XAttribute("VerticalContentAlignment", "Stretch"),
                                        new XAttribute("HorizontalContentAlignment", "Stretch"),
                                        new XAttribute("ContentTemplate", "{StaticResource FXCellData_Template_Ball" + (itgCou > 2 ? 2 : itgCou) + "}")
                                        ))));
                        }
                        else
                        {
                            _cellNumbersXElement.Add(new XElement(_xn + "Border",
                                new XAttribute("Padding", "0,1"),
                                new XAttribute("BorderThickness", "0,0,1,0"),
                                new XAttribute("BorderBrush", "#44889293"),
                                new XElement(_xn + "Border",
                                    new XAttribute("Height", "25"),
                                    new XAttribute("Width", cellWidth.ToString()),
                                    new XAttribute("Background", "#22889293"),
                                    new XAttribute("BorderThickness", "0"),
                                    new XElement(_xn + "ContentControl",
                                        new XAttribute("Content", "{Binding [" + i + "].Data[" + cellCount + "]}"),
                                        new XAttribute("HorizontalAlignment", "Stretch"),
                                        new XAttribute("VerticalAlignment", "Stretch"),
                                        new XAttribute("VerticalContentAlignment", "Stretch"),
                                        new XAttribute("HorizontalContentAlignment", "Stretch"),
                                        new XAttribute("ContentTemplate", "{StaticResource FXCellData_Template_Ball" + (itgCou > 2 ? 2 : itgCou) + "}")
                                        ))));
                        }
                        cellCount++;
                    }

                    // The cell template is applied through an RGBDataGridCell style; its binding
                    // paths pick row entry [i] and each cell of it by position.
                    DataTemplate cellDT = XamlReader.Parse(_cellXElement.ToString()) as DataTemplate;
                    Style cellStyle = new Style(typeof(RGBDataGridCell));
                    cellStyle.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, cellDT));
                    col.CellStyle = cellStyle;

                    DataGrid_Main.Columns.Add(col);
                }
            }

            // Norm columns follow the group columns, starting at the index LoadData recorded.
            int startCol = _startNormColIndex;
            for (int i2 = 0; i2 < CurrentReport.Norms.Count; i2++)
            {
                ReportNorm item = CurrentReport.Norms[i2];
                int norm_MinValue = (int)item.Norm.MinValue;
                int norm_MaxValue = (int)item.Norm.MaxValue;
                // Row entry index bound by this column's templates, matching the order of
                // CurrentReport.Norms in LoadData.
                string colIndex = (startCol + i2).ToString();
                if (item.ShowType == 1)
                {
                    col = new DataGridTextColumn();

                    _headerTitleXAttribute.Value = item.Norm.Name;
                    _headerNumbersXElement.RemoveNodes();

                    for (int z = norm_MinValue; z <= norm_MaxValue; z++)
                    {
                        _headerNumbersXElement.Add(new XElement(_xn + "Border",
                            new XAttribute("Height", "26"),
                            new XAttribute("Width", (cellWidth + 1).ToString()),
                            new XElement(_xn + "TextBlock",
                                new XAttribute("HorizontalAlignment", "Center"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XAttribute("Text", z.ToString())
                                )));
                    }

                    DataTemplate dt = XamlReader.Parse(_headerXElement.ToString()) as DataTemplate;
                    col.HeaderTemplate = dt;

                    _cellNumbersXElement.RemoveNodes();
                    _cellLineXElement.RemoveNodes();

                    int cellCount = 0;
                    // Ranges spanning more than 3 (five or more values) get the trend line and
                    // FXCellData_Template; narrower ones get FXCellData_Template2 and no line.
                    string template = (norm_MaxValue - norm_MinValue) > 3 ? "FXCellData_Template" : "FXCellData_Template2";
                    if ((norm_MaxValue - norm_MinValue) > 3)
                    {
                        // Upper half of the row, Y 0 to 13.5, runs from the join with the previous
                        // row (X1) to this hit's centre (X); the second Line covers the lower
                        // half, 13.5 to 27, from X to the join with the next row (X2).
                        _cellLineXElement.Add(new XElement(_xn + "Line",
                            new XAttribute("StrokeThickness", "2"),
                            new XAttribute("Stroke", "#FFF05431"),
                            new XAttribute("Visibility", "{Binding [" + colIndex + "].LineVisibility}"),
                            new XAttribute("X1", "{Binding [" + colIndex + "].X1}"),
                            new XAttribute("X2", "{Binding [" + colIndex + "].X}"),
                            new XAttribute("Y1", "0"),
                            new XAttribute("Y2", "13.5")
                            ));
                        _cellLineXElement.Add(new XElement(_xn + "Line",
                            new XAttribute("StrokeThickness", "2"),
                            new XAttribute("Stroke", "#FFF05431"),
                            new XAttribute("Visibility", "{Binding [" + colIndex + "].LineVisibility}"),
                            new XAttribute("X1", "{Binding [" + colIndex + "].X}"),
                            new XAttribute("X2", "{Binding [" + colIndex + "].X2}"),
                            new XAttribute("Y1", "13.5"),
                            new XAttribute("Y2", "27")
                            ));
                    }
                    for (int z = norm_MinValue; z <= norm_MaxValue; z++)
                    {
                        if (z == norm_MinValue)
                        {
                            _cellNumbersXElement.Add(new XElement(_xn + "Border",
                                new XAttribute("Padding", "0,1"),
                                new XAttribute("BorderThickness", "1,0,1,0"),
                                new XAttribute("BorderBrush", "#44889293"),
                                new XElement(_xn + "Border",
                                    new XAttribute("Height", "25"),
                                    new XAttribute("Width", cellWidth.ToString()),
                                    new XAttribute("Background", "#22889293"),
                                    new XAttribute("BorderThickness", "0"),
                                    new XElement(_xn + "ContentControl",
                                        new XAttribute("Content", "{Binding [" + colIndex + "].Data[" + cellCount + "]}"),
                                        new XAttribute("ToolTip", "{Binding [" + colIndex + "].Data[" + cellCount + "]}"),
                                        new XAttribute("HorizontalAlignment", "Stretch"),
                                        new XAttribute("VerticalAlignment", "Stretch"),
                                        new XAttribute("VerticalContentAlignment", "Stretch"),
                                        new XAttribute("HorizontalContentAlignment", "Stretch"),
                                        new XAttribute("ContentTemplate", "{StaticResource " + template + "}")
                                        ))));
                        }
                        else
                        {
                            _cellNumbersXElement.Add(new XElement(_xn + "Border",
                                new XAttribute("Padding", "0,1"),
                                new XAttribute("BorderThickness", "0,0,1,0"),
                                new XAttribute("BorderBrush", "#44889293"),
                                new XElement(_xn + "Border",
                                    new XAttribute("Height", "25"),
                                    new XAttribute("Width", cellWidth.ToString()),
                                    new XAttribute("Background", "#22889293"),
                                    new XAttribute("BorderThickness", "0"),
                                    new XElement(_xn + "ContentControl",
                                        new XAttribute("Content", "{Binding [" + colIndex + "].Data[" + cellCount + "]}"),
                                        new XAttribute("ToolTip", "{Binding [" + colIndex + "].Data[" + cellCount + "]}"),
                                        new XAttribute("HorizontalAlignment", "Stretch"),
                                        new XAttribute("VerticalAlignment", "Stretch"),
                                        new XAttribute("VerticalContentAlignment", "Stretch"),
                                        new XAttribute("HorizontalContentAlignment", "Stretch"),
                                        new XAttribute("ContentTemplate", "{StaticResource " + template + "}")
                                        ))));
                        }
                        cellCount++;
                    }

                    DataTemplate cellDT = XamlReader.Parse(_cellXElement.ToString()) as DataTemplate;
                    Style cellStyle = new Style(typeof(RGBDataGridCell));
                    cellStyle.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, cellDT));
                    col.CellStyle = cellStyle;

                    DataGrid_Main.Columns.Add(col);
                }
                else
                {
                    //非图
                    col = new DataGridTextColumn() { Header = item.Norm.Name };
                    // Plain text column bound to the padded or mapped string LoadData stored at
                    // this index.
                    XElement element = new XElement(_xn + "DataTemplate",
                        new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                        new XElement(_xn + "Grid",
                            new XElement(_xn + "TextBlock",
                                new XAttribute("Text", "{Binding [" + colIndex + "]}"),
                                new XAttribute("HorizontalAlignment", "Center"),
                                new XAttribute("VerticalAlignment", "Center"))));
                    DataTemplate dt = XamlReader.Parse(element.ToString()) as DataTemplate;
                    Style cellStyle = new Style(typeof(RGBDataGridCell));
                    cellStyle.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, dt));
                    // Ten units of padding on each side of the text.
                    cellStyle.Setters.Add(new Setter(ContentControl.PaddingProperty, new Thickness(10d, 0d, 10d, 0d)));
                    col.CellStyle = cellStyle;
                    DataGrid_Main.Columns.Add(col);
                }
            }

            DataGrid_Main.ItemsSource = _showDataView;

            if (_showData.Count > 0)
            {
                // Scrolls to the last list in _showData, which is the current-run summary row.
                DataGrid_Main.ScrollIntoView(_showData[_showData.Count - 1]);
            }
        }

        #region 私有方法...

        /// <summary>
        /// Applies the report's two visibility options to the existing columns without rebuilding;
        /// with fewer than 3 columns nothing is changed.
        /// </summary>
        private void UpdateDataView()
        {
            //需要时刷新显示
            if (DataGrid_Main.Columns.Count < 3)
            {
                return;
            }
            DataGrid_Main.Columns[1].Visibility = CurrentReport.ShowSourceData ? Visibility.Visible : Visibility.Collapsed;
            // Indices 2 up to the first norm column are the group distribution columns.
            for (int i = 2; i < _startNormColIndex; i++)
            {
                DataGrid_Main.Columns[i].Visibility = CurrentReport.ShowSourceDataFenBu ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 当方案更改时
        /// </summary>
        private void OnNormManager_ReportsCollectionChanged()
        {
            // While frozen, only record that the reports must be reloaded.
            if (this.IsFrozen)
            {
                _needUpdateReports = true;
                return;
            }

            LoadReports();
        }

        /// <summary>
        /// 当前玩法改变时
        /// </summary>
        private void OnCurrentPlayTypeChanged()
        {
            // A play-type change is handled as a report reload; LoadData rebuilds cared groups
            // from the new play type when a report is selected.
            if (this.IsFrozen)
            {
                _needUpdateReports = true;
                return;
            }

            LoadReports();
        }

        /// <summary>
        /// 当数据管理器数据源改变时
        /// </summary>
        private void OnDataManager_DataSourceChanged()
        {
            // The latest-draw line is refreshed even while frozen; only trimming and rebuilding
            // wait.
            ShowLatestLotteryNumber();
            if (this.IsFrozen)
            {
                _needUpdateData = true;
                return;
            }

            UpdateSourceData();
            LoadData();
        }

        private void NormListPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one LoadReports sets briefly, is ignored.
            LotteryReport lr = NormListPresenter.SelectedItem as LotteryReport;
            if (lr == null)
            {
                return;
            }

            // The setter saves the name and applies the stored config before the checkboxes are
            // synced from it.
            this.CurrentReport = lr;

            // Handlers are detached while the checkboxes take the report's values, so syncing
            // neither rewrites the config file nor changes column visibility; they are reattached
            // afterwards.
            CheckBox_ShowSourceData.Checked -= this.CheckBox_ShowSourceData_Checked;
            CheckBox_ShowSourceData.Unchecked -= this.CheckBox_ShowSourceData_Unchecked;
            CheckBox_ShowSourceDataFB.Checked -= this.CheckBox_ShowSourceDataFB_Checked;
            CheckBox_ShowSourceDataFB.Unchecked -= this.CheckBox_ShowSourceDataFB_Unchecked;
            CheckBox_ShowSourceData.IsChecked = CurrentReport.ShowSourceData;
            CheckBox_ShowSourceDataFB.IsChecked = CurrentReport.ShowSourceDataFenBu;
            CheckBox_ShowSourceData.Checked += this.CheckBox_ShowSourceData_Checked;
            CheckBox_ShowSourceData.Unchecked += this.CheckBox_ShowSourceData_Unchecked;
            CheckBox_ShowSourceDataFB.Checked += this.CheckBox_ShowSourceDataFB_Checked;
            CheckBox_ShowSourceDataFB.Unchecked += this.CheckBox_ShowSourceDataFB_Unchecked;

            // Full rebuild for the newly selected report.
            LoadData();
        }

        #region Page事件...

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first Loaded event counts; later loads leave the flag as it is.
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #endregion

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Each checkbox handler updates one report option, writes the report's whole config to
        /// ReportConfigs\&lt;name&gt;.xml and only toggles column visibility instead of rebuilding.
        /// </summary>
        private void CheckBox_ShowSourceData_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceData = true;
                string configPath = CoreClient.Current.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), configPath);

                UpdateDataView();
            }
        }

        /// <summary>
        /// Same as the checked handler with the draw-number column hidden.
        /// </summary>
        private void CheckBox_ShowSourceData_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceData = false;
                string configPath = CoreClient.Current.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), configPath);

                UpdateDataView();
            }
        }

        /// <summary>
        /// Same pattern for the distribution columns' option.
        /// </summary>
        private void CheckBox_ShowSourceDataFB_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceDataFenBu = true;
                string configPath = CoreClient.Current.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), configPath);

                UpdateDataView();
            }
        }

        /// <summary>
        /// Unchecking hides the distribution columns and saves the option.
        /// </summary>
        private void CheckBox_ShowSourceDataFB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                CurrentReport.ShowSourceDataFenBu = false;
                string configPath = CoreClient.Current.UserLotteryFolderPath + "ReportConfigs\\" + _currentReport.Name + ".xml";
                FileSystem.SaveSafeFileForString(CurrentReport.GetConfig().ToString(), configPath);

                UpdateDataView();
            }
        }

        private void DataGrid_Main_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        #region IPage 成员

        /// <summary>
        /// 应用更改的数据信息
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
            //先更新数据源
            if (_needUpdateData)
            {
                // The source is retrimmed first so any data load caused by reloading the reports
                // already sees the new draws.
                UpdateSourceData();
            }

            // LoadReports clears _needUpdateReports.
            if (_needUpdateReports)
            {
                //加载
                LoadReports();
            }

            // LoadData clears _needUpdateData, so if reloading the reports has already rebuilt the
            // grid this step is skipped.
            if (_needUpdateData)
            {
                //刷新
                LoadData();
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Release()
        {
        }

        /// <summary>
        /// 更改全局数据信息
        /// </summary>
        /// <param name="changeType">更改信息类型</param>
        /// <param name="p">数据</param>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Notices before the first Loaded event are dropped, not deferred.
            if (!this._isLoaded)
            {
                return;
            }

            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange://数据源改变
                    OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.CurrentPlayTypeChange://当前玩法改变
                    OnCurrentPlayTypeChanged();
                    break;
                case GlobalInfoType.ReportsCollectionChange://方案集合改变
                    OnNormManager_ReportsCollectionChanged();//当方案更改时
                    break;
                // Norm and plan collection changes need no work on this page.
                case GlobalInfoType.NormsCollectionChange://凭号集合集合改变
                case GlobalInfoType.PlansCollectionChange://计划集合改变
                    break;
            }
        }

        #endregion

        private void Button_PlanManage_Click(object sender, RoutedEventArgs e)
        {
            // Modal editor owned by the window hosting this page; nothing on the page is reloaded
            // here after it closes.
            FXFAEditWindow win = new FXFAEditWindow();
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }
    }
}
