/*
 * Lets the user edit the list of alarm rule groups for the current lottery and saves that list as
 * XML in the user's lottery folder. A static entry point keeps a single modal instance. Once the
 * window has loaded, the right-hand list is filled from the saved file or, when the file has none,
 * from defaults built from the lottery's numbers, play types and number groups. The left tree is
 * filled with every available norm plus composite templates. Clicking a tree leaf puts a copy of
 * its template in the list, and list items delete themselves through their command. OK writes the
 * whole list back and raises the client's alarm-setting-changed event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using System.Windows.Data;
using ZalvaNex.Controls.DataModel;
using System.Collections;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// AlarmSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmSettingWindow : RGBWindow
    {
        /// <summary>
        /// Holds the open window, if any, so ShowAlarmSettingWindow never creates a second instance
        /// while one is open; the Closed handler clears it.
        /// </summary>
        private static AlarmSettingWindow _curAlarmSettingWindow;
        /// <summary>
        /// Returns the dialog result of a newly shown window, or null when a window is already
        /// open, in which case that window is only brought to the front; Closed is subscribed
        /// before ShowDialog because ShowDialog blocks until the window closes.
        /// </summary>
        public static bool? ShowAlarmSettingWindow()
        {
            if (_curAlarmSettingWindow == null)
            {
                _curAlarmSettingWindow = new AlarmSettingWindow();
                _curAlarmSettingWindow.Closed += CurAlarmSettingWindow_Closed;
                return _curAlarmSettingWindow.ShowDialog();
            }
            else
            {
                _curAlarmSettingWindow.Activate();
                return null;
            }
        }

        static void CurAlarmSettingWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the reference lets the next call create a fresh window instead of
            // activating a closed one.
            _curAlarmSettingWindow = null;
        }

        

        /// <summary>
        /// Plain concatenation adds no separator, so the file lands inside the folder only when
        /// UserLotteryFolderPath ends with one.
        /// </summary>
        private string _settingConfigPath = CoreApp.Current.CurrentClient.UserLotteryFolderPath + "AlarmSetting.xml";
        private bool _isLoaded;
        /// <summary>
        /// Root element read from the file by LoadCurAlarmNorms; OKButton_Click reuses it, or
        /// creates one when it is null, to write the list back.
        /// </summary>
        private XElement _settingConfig;
        /// <summary>
        /// Backing collection of the right-hand list; each item's Header is the AlarmNormGroup it
        /// shows, which the click and OK handlers cast back.
        /// </summary>
        private ObservableCollection<ListItemModel> _alarmNormModels;
        #region 构造
        /// <summary>
        /// Maps each norm group name to the view shown as that folder's children in the left tree.
        /// </summary>
        private Dictionary<string, ICollectionView> _groupNormView;


        /// <summary>
        /// Start at the opposite extremes so the first Math.Max and Math.Min in the constructor
        /// take the first number's own bounds; e.g. numbers that all range 0 to 9 give max 9 and
        /// min 0.
        /// </summary>
        private int _lotteryMaxValue = int.MinValue;
        private int _lotteryMinValue = int.MaxValue;

        private AlarmSettingWindow()
        {
            InitializeComponent();
            // Scans every number of the current lottery for the overall value range, which later
            // decides which play types get composite alarms.
            foreach (LotteryNumberInfo item in CoreApp.Current.CurrentLotteryInfo.NumberInfos)
            {
                _lotteryMaxValue = Math.Max(_lotteryMaxValue, item.MaxValue);
                _lotteryMinValue = Math.Min(_lotteryMinValue, item.MinValue);
            }
            // The lists are built in the Loaded handler, not here.
            this.Loaded += AlarmSettingWindow_Loaded;
        }

        /// <summary>
        /// 当窗体加载完成后执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AlarmSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised more than once for a WPF element, so the flag keeps the lists
            // from being rebuilt.
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            // The collection is created and bound before LoadConfig runs because LoadCurAlarmNorms
            // clears and fills it.
            _alarmNormModels = new ObservableCollection<ListItemModel>();
            ListBox_AlarmNorms.ItemsSource = _alarmNormModels;
            // BeginInvoke queues the loading behind work already on the dispatcher, so the Loaded
            // handler returns before the lists are built.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadConfig();
                }));
        }

        private void LoadConfig()
        {
            // LoadCurAlarmNorms also sets _settingConfig, which the OK handler later rewrites.
            LoadCurAlarmNorms();
            LoadCodeList();
        }

        /// <summary>
        /// Builds the left tree, one folder per distinct norm Group with AlarmNormGroup templates
        /// as children; the "基础系列" group also gets composite templates from play types and number
        /// groups, made by the same rules as the defaults in LoadCurAlarmNorms but without
        /// InitYilouAndSeries.
        /// </summary>
        private void LoadCodeList()
        {
            List<LotteryDataNorm> dataNormList = CoreApp.Current.CurrentClient.NormManager.GetDataNormList();
            _groupNormView = new Dictionary<string, ICollectionView>();
            // Clearing first keeps a rebuild from duplicating folders.
            ListBox_CodeList.Items.Clear();
            foreach (var normGroup in dataNormList.GroupBy(x => x.Group))
            {
                // The "Folder" tag marks folder rows; ListBox_CodeList_MouseLeftButtonUp ignores
                // any tree item whose Tag is set, so only leaves add alarms.
                RGBTreeViewItem item = new RGBTreeViewItem() { Tag = "Folder", Header = normGroup.Key };
                if (normGroup.Key != "基础系列")
                {
                    _groupNormView.Add(normGroup.Key, CollectionViewSource.GetDefaultView(normGroup.Select(x => new AlarmNormGroup(x))));
                }
                else//组装特殊规则集
                {
                    // Starts with one single-norm template per basic norm, then appends the
                    // composites.
                    List<AlarmNormGroup> alarmNormGroups = new List<AlarmNormGroup>(normGroup.Select(x => new AlarmNormGroup(x)));

                    List<string> numberNames = new List<string>();
                    AlarmNormGroup alarmNorm;
                    foreach (LotteryPlayType playType in CoreApp.Current.CurrentClient.NormManager.PlayTypes)
                    {
                        // Play types whose names start with "任选" or "直选" never get a composite.
                        if (playType.TypeName.StartsWith("任选") || playType.TypeName.StartsWith("直选"))
                        {
                            continue;
                        }
                        // Skips play types covering one position or at least as many positions as
                        // the value span; with values 0 to 9 the span is 10, so a three-position
                        // play type is kept while one- and ten-position ones are skipped.
                        if (playType.NumberIndexs.Count >= _lotteryMaxValue - _lotteryMinValue + 1 || playType.NumberIndexs.Count == 1)
                        {
                            //光荣榜中已经有对应的规则集
                            continue;
                        }
                        numberNames.Clear();
                        foreach (int index in playType.NumberIndexs)
                        {
                            // NumberIndexs index into NumberInfos; the composite collects the norm
                            // named after each indexed number.
                            numberNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name);
                        }
                       
                        // Names are derived by replacement, e.g. "常规玩法" becomes "常规警报" then
                        // "综合警报"; this GroupName is also the key the click handler matches against
                        // list items.
                        alarmNorm = new AlarmNormGroup() { GroupName = playType.TypeName.Replace("玩法", "警报").Replace("常规", "综合").Replace("普通", "综合") };

                        foreach (var numberName in numberNames)
                        {
                            // First requires a norm whose Name equals the number's name; without
                            // one it throws and the tree build stops.
                            LotteryDataNorm norm = dataNormList.First(x => x.Name == numberName);
                            alarmNorm.Norms.Add(norm);
                        }

                        alarmNormGroups.Add(alarmNorm);
                    }

                    //添加当前彩种预设综合警报
                    if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count > 1)
                    {
                        // Runs only when the lottery defines more than one number group;
                        // single-index groups are skipped, and a group keyed X over indexes 0, 1,
                        // 2 becomes "X综合警报" over those three numbers' norms.
                        foreach (var group in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
                        {
                            if (group.Value.Count == 1)
                            {
                                continue;
                            }

                            numberNames.Clear();
                            foreach (int index in group.Value)
                            {
                                numberNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name);
                            }

                            alarmNorm = new AlarmNormGroup() { GroupName = group.Key + "综合警报" };

                            foreach (var numberName in numberNames)
                            {
                                LotteryDataNorm norm = dataNormList.First(x => x.Name == numberName);
                                alarmNorm.Norms.Add(norm);
                            }



                            alarmNormGroups.Add(alarmNorm);
                        }
                    }

                    _groupNormView.Add(normGroup.Key, CollectionViewSource.GetDefaultView(alarmNormGroups));
                }
                // Folder header template, child container style and child template are bound to
                // global resources by key.
                GlobalResourceService.BindGlobalResource(item, HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(item, ItemsControl.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                GlobalResourceService.BindGlobalResource(item, ItemsControl.ItemTemplateProperty, "CodeTemplate");
                // Children come from the view stored just above, so each folder shows its own
                // group's templates.
                item.ItemsSource = _groupNormView[normGroup.Key];
                ListBox_CodeList.Items.Add(item);
            }
        }

        /// <summary>
        /// 创建一个警报规则
        /// </summary>
        /// <param name="alarmNorm"></param>
        /// <returns></returns>
        private ListItemModel AddAlarmNorm(AlarmNormGroup alarmNorm)
        {
            // Wraps a group in a list item whose Header is the group itself, whose Discription
            // shows its name and whose command removes it through CallDeleteCommand; the item is
            // returned so the caller can select it.
            ListItemModel item = new ListItemModel()
            {
                IconVisibility = Visibility.Visible,
                Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                Header = alarmNorm,
                Discription = alarmNorm.GroupName,
                CanExecuteCommand = true,
                Command = new ActionCommand(CallDeleteCommand)
            };

            
            _alarmNormModels.Add(item);

            return item;
        }

        /// <summary>
        /// 执行删除一个警报规则
        /// </summary>
        /// <param name="p"></param>
        private void CallDeleteCommand(object p)
        {
            // Anything that is not a ListItemModel is ignored; removing it from the bound
            // collection updates the list.
            var item = p as ListItemModel;
            if (item == null)
            {
                return;
            }
            _alarmNormModels.Remove(item);
        }

        /// <summary>
        /// 加载当前的警报设置
        /// </summary>
        private void LoadCurAlarmNorms()
        {
            // Cleared first so a repeated call replaces the items instead of appending to them.
            _alarmNormModels.Clear();

            List<AlarmNormGroup> alarmNormGroups = new List<AlarmNormGroup>();
            List<LotteryDataNorm> normList = CoreApp.Current.CurrentClient.NormManager.GetDataNormList();
            //读取配置文件
            if (File.Exists(_settingConfigPath))
            {
                // The loaded root is kept for saving; when the file is missing, _settingConfig
                // keeps its previous value, which is null on a fresh window.
                _settingConfig = XElement.Load(_settingConfigPath);
            }
            // A missing file, or a file with no AlarmNormGroup children such as one saved from an
            // empty list, falls back to the defaults below.
            if (_settingConfig != null && _settingConfig.Elements("AlarmNormGroup").Count() != 0)
            {
                foreach (XElement element in _settingConfig.Elements("AlarmNormGroup"))
                {
                    AlarmNormGroup alarmNorm = new AlarmNormGroup();
                    // Groups whose LoadXml returns false are dropped without notice, so the list
                    // can be shorter than the file.
                    if(alarmNorm.LoadXml(element,normList))
                    {
                        alarmNormGroups.Add(alarmNorm);
                    }
                }
            }
            else//组装默认配置
            {
                // Defaults begin with one alarm per lottery number, named after the number plus
                // "警报" and holding that number's norm.
                foreach (LotteryNumberInfo numberInfo in CoreApp.Current.CurrentLotteryInfo.NumberInfos)
                {
                    AlarmNormGroup alarmNorm = new AlarmNormGroup();
                    string numberName = numberInfo.Name;
                    alarmNorm.GroupName = numberName + "警报";
                    LotteryDataNorm norm = normList.First(x => x.Name == numberName);
                    alarmNorm.Norms.Add(norm);
                    // Unlike tree templates, default groups get InitYilouAndSeries right away
                    // because they go straight into the list.
                    alarmNorm.InitYilouAndSeries();
                    alarmNormGroups.Add(alarmNorm);
                }

                List<string> numberNames = new List<string>();
                AlarmNormGroup alarmNorm2;
                // These composites follow the same rules as in LoadCodeList, so a default shares
                // its GroupName with a tree template, and clicking that template selects the
                // existing item.
                foreach (LotteryPlayType playType in CoreApp.Current.CurrentClient.NormManager.PlayTypes)
                {
                    if(playType.TypeName.StartsWith("任选") || playType.TypeName.StartsWith("直选"))
                    {
                        continue;
                    }
                    if (playType.NumberIndexs.Count >= _lotteryMaxValue - _lotteryMinValue + 1 || playType.NumberIndexs.Count == 1)
                    {
                        //光荣榜中已经有对应的规则集
                        continue;
                    }
                    numberNames.Clear();
                    foreach (int index in playType.NumberIndexs)
                    {
                        numberNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name);
                    }
                    alarmNorm2 = new AlarmNormGroup() { GroupName = playType.TypeName.Replace("玩法", "警报").Replace("常规", "综合").Replace("普通", "综合") };

                    foreach (var numberName in numberNames)
                    {
                        LotteryDataNorm norm = normList.First(x => x.Name == numberName);
                        alarmNorm2.Norms.Add(norm);
                    }
                    alarmNorm2.InitYilouAndSeries();
                    alarmNormGroups.Add(alarmNorm2);
                }

                //添加当前彩种预设综合警报
                if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count > 1)
                {
                    foreach (var group in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
                    {
                        if (group.Value.Count == 1)
                        {
                            continue;
                        }

                        numberNames.Clear();
                        foreach (int index in group.Value)
                        {
                            numberNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name);
                        }

                        alarmNorm2 = new AlarmNormGroup() { GroupName = group.Key + "综合警报" };

                        foreach (var numberName in numberNames)
                        {
                            LotteryDataNorm norm = normList.First(x => x.Name == numberName);
                            alarmNorm2.Norms.Add(norm);
                        }

                      
                        alarmNorm2.InitYilouAndSeries();
                        alarmNormGroups.Add(alarmNorm2);
                    }
                }
            }

            // Items are added in file order, or in build order for defaults, and OK saves them in
            // that order.
            foreach (AlarmNormGroup item in alarmNormGroups)
            {
                AddAlarmNorm(item);
            }
        }

       
        #endregion
        /// <summary>
        /// Walks up from the clicked element to its TreeViewItem and ignores folders (Tag set) and
        /// empty rows; it then selects the list item with the same GroupName, or adds and selects
        /// an initialized clone of the template.
        /// </summary>
        private void ListBox_CodeList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement rootElement = e.OriginalSource as UIElement;
            if (rootElement == null)
            {
                return;
            }
            var sourceItem = rootElement.FindFirstParentByType(typeof(TreeViewItem)) as TreeViewItem;
            if (sourceItem == null)
            {
                return;
            }
            if (sourceItem.Tag != null)
            {
                return;
            }
            if (sourceItem.Header == null)
            {
                return;
            }
            var selectedNorm = sourceItem.Header as AlarmNormGroup;
            if (selectedNorm != null)
            {
                // Matching is by GroupName only, so clicking a template already in the list never
                // adds a duplicate.
                ListItemModel selectedModel = _alarmNormModels.FirstOrDefault(x => (x.Header as AlarmNormGroup).GroupName == selectedNorm.GroupName);
                if (selectedModel == null)//创建新的
                {
                    // The list receives a clone rather than the tree's template object, and
                    // InitYilouAndSeries runs on the clone because templates are built without it.
                    AlarmNormGroup norm = selectedNorm.Clone();
                    norm.InitYilouAndSeries();
                    selectedModel = AddAlarmNorm(norm);
                }
                ListBox_AlarmNorms.SelectedItem = selectedModel;
                if (ListBox_AlarmNorms.SelectedItem != null)
                {
                    // Scrolls the chosen item into view, whether it is new or already existed.
                    ListBox_AlarmNorms.ScrollIntoView(ListBox_AlarmNorms.SelectedItem);
                }
            }
            
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // A negative ServiceState opens ServiceBuyWindow instead and leaves both the file and
            // this dialog unchanged.
            if (CoreApp.Current.CurrentClient.ServiceState < 0)
            {
                Window serviceBuyWindow = new ServiceBuyWindow() { Owner = Window.GetWindow(this) };
                serviceBuyWindow.ShowDialog();
                return;
            }
            if (_settingConfig == null)
            {
                _settingConfig = new XElement("Config");
            }
            else
            {
                // RemoveNodes drops the old groups but keeps the root element and its attributes.
                _settingConfig.RemoveNodes();
            }

            IEnumerable<AlarmNormGroup> alarmNorms = _alarmNormModels.Select(x => x.Header as AlarmNormGroup);
            foreach (AlarmNormGroup item in alarmNorms)
            {
                // Groups are written in list order; an empty list writes a root with no groups,
                // which the next load replaces with defaults.
                _settingConfig.Add(item.ToXml());
            }

            // Saving comes before the message and DialogResult, so the change event is raised only
            // after the file holds the new settings.
            _settingConfig.Save(_settingConfigPath);
            RGBMessageBox.Show("警报设置保存成功！", "信息提示", null, RGBMesType.INFORMATION, RGBMesButtons.OK);
            //调用警报设置修改事件
            this.DialogResult = true;
            // Raised after DialogResult is set to true, which closes the modal window and makes
            // ShowAlarmSettingWindow return true.
            CoreApp.Current.CurrentClient.RaiseAlarmSettingChanged(new RGBEventArgs());
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes with false and discards the list's changes; only OK writes the file.
            this.DialogResult = false;
        }

        private void Button_Clear_Click_1(object sender, RoutedEventArgs e)
        {
            // Only empties the list; nothing is saved until OK, and saving an empty list makes the
            // next opening rebuild the defaults.
            _alarmNormModels.Clear();
        }
    }
}
