/*
 * Edits the alarm settings for the current play type in a modal dialog. Saved alarm groups are
 * read from an XML file in the user's lottery folder, or defaults are built when there are none.
 * They are shown in a list that the user fills by clicking leaf entries of a grouped navigation
 * tree and trims through each item's delete command. On OK, the list replaces this play type's
 * SubConfig section and the whole file is saved. The root XElement loaded at startup is kept and
 * reused at save time, so sections for other play types survive. Loading runs once, queued on the
 * dispatcher after the first Loaded event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using System.Collections.ObjectModel;
using ZalvaNex.CP.App.ConnectionServiceReference;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows.Data;
using System.IO;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 警报设置窗口
    /// </summary>
    public partial class AlarmSettingWindow : RGBRibbonWindow
    {
        #region Static

        /// <summary>
        /// The one open dialog, or null when none is open; only the Closed handler resets it.
        /// </summary>
        private static AlarmSettingWindow _curAlarmSettingWindow;

        /// <summary>
        /// Returns ShowDialog's result only when this call creates the window. If a window already
        /// exists, it is brought forward and null is returned.
        /// </summary>
        public static bool? ShowAlarmSettingWindow()
        {
            if (_curAlarmSettingWindow == null)
            {
                _curAlarmSettingWindow = new AlarmSettingWindow();
                // Subscribed before the modal ShowDialog call so that closing always clears the
                // static field and a later call can open a fresh window.
                _curAlarmSettingWindow.Closed += CurAlarmSettingWindow_Closed;
                return _curAlarmSettingWindow.ShowDialog();
            }
            else
            {
                _curAlarmSettingWindow.Activate();
            }

            return null;
        }
        static void CurAlarmSettingWindow_Closed(object sender, EventArgs e)
        {
            _curAlarmSettingWindow = null;
        }

        #endregion

        /// <summary>
        /// WPF can raise Loaded more than once for the same window; this flag keeps the list from
        /// being rebuilt and reloaded each time.
        /// </summary>
        private bool _isLoaded = false;

        /// <summary>
        /// Built by plain concatenation, so UserLotteryFolderPath must already end with a path
        /// separator.
        /// </summary>
        private string _settingConfigPath = CoreClient.Current.UserLotteryFolderPath + "AlarmSetting.xml";
        /// <summary>
        /// Both bounds start at the opposite extreme so the first Math.Max/Math.Min in the
        /// constructor replaces them.
        /// </summary>
        private int _lotteryMaxValue = int.MinValue;
        private int _lotteryMinValue = int.MaxValue;

        /// <summary>
        /// AlarmSetting xml配置文件。
        /// </summary>
        private XElement _settingConfig;
        /// <summary>
        /// 报警设置数据项。
        /// </summary>
        private ObservableCollection<ListItemModel> _alarmNormModels;

        /// <summary>
        /// 创建报警设置窗口
        /// </summary>
        private AlarmSettingWindow()
        {
            InitializeComponent();
            // Gives the widest value range across the current play type's positions, e.g.
            // positions ranging 0..9 and 1..9 give min 0, max 9, span 10.
            foreach (int index in CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs)
            {
                var info = CoreApp.Current.CurrentLotteryInfo.NumberInfos[index];
                _lotteryMaxValue = Math.Max(_lotteryMaxValue, info.MaxValue);
                _lotteryMinValue = Math.Min(_lotteryMinValue, info.MinValue);
            }
            Loaded += AlarmSettingWindow_Loaded;
        }



        private void AlarmSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            // Created and bound before LoadConfig runs, because AddAlarmNorm appends to this
            // collection.
            _alarmNormModels = new ObservableCollection<ListItemModel>();
            ListBox_AlarmNorms.ItemsSource = _alarmNormModels;
            // BeginInvoke queues the load to run after this handler returns, so the window can
            // render before the list and tree are filled.
            Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    LoadConfig();
                }));
        }

        /// <summary>
        /// 加载当前报警条件及号码导航列表。
        /// </summary>
        private void LoadConfig()
        {
            LoadCurAlarmNorms();

            LoadCodeList();
        }
        /// <summary>
        /// Maps each norm group name to the view used as ItemsSource of that group's folder node in
        /// the navigation tree.
        /// </summary>
        private Dictionary<string, ICollectionView> _groupNormView;
        /// <summary>
        /// 加载玩法分组号码至NaviBar中。
        /// </summary>
        private void LoadCodeList()
        {
            List<LotteryDataNorm> datanorms = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();
            _groupNormView = new Dictionary<string, ICollectionView>();
            ListBox_CodeList.Items.Clear();
            // Each distinct Group value becomes one folder node with a Tag of "Folder", which the
            // click handler uses to tell folders from leaves.
            foreach (var g in datanorms.GroupBy(x => x.Group))
            {
                RGBTreeViewItem item = new RGBTreeViewItem() { Tag = "Folder", Header = g.Key, };
                // Ordinary groups list one AlarmNormGroup per norm; the 基础系列 group also gets
                // combined groups derived from other play types.
                if (g.Key != "基础系列")
                {
                    _groupNormView.Add(g.Key, CollectionViewSource.GetDefaultView(g.Select(x => new AlarmNormGroup(x))));
                }
                else
                {
                    var norms = new List<AlarmNormGroup>(g.Select(x => new AlarmNormGroup(x)));
                    List<string> numberNames = new List<string>();
                    foreach (var playType in CoreClient.Current.LotteryManager.PlayTypes)
                    {

                        // Keeps play types not named 任选 or 直选 whose position count is below the
                        // value span. With span 10, a 10-position play type is skipped;
                        // single-position ones are skipped next because each position already has
                        // its own entry.
                        if (!playType.TypeName.StartsWith("任选") && !playType.TypeName.StartsWith("直选") && playType.NumberIndexs.Count < _lotteryMaxValue - _lotteryMinValue + 1)
                        {
                            if (playType.NumberIndexs.Count == 1)
                            {
                                continue;
                            }
                            numberNames.Clear();
                            bool haveAll = true;
                            // haveAll stays true only if every position of that play type is also
                            // in the current play type; names are collected in position order.
                            foreach (int index in playType.NumberIndexs)
                            {
                                if (!CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                                {
                                    haveAll = false;
                                    break;
                                }
                                numberNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name);
                            }
                            if (haveAll)
                            {
                                AlarmNormGroup alarmNorm = new AlarmNormGroup();
                                //去掉玩法、常规、普通这些字眼。
                                alarmNorm.GroupName = playType.TypeName.Replace("玩法", "警报").Replace("常规", "综合").Replace("普通", "综合");
                                foreach (string numberName in numberNames)
                                {
                                    // First throws if no norm carries this position name, so every
                                    // position name must have a matching data norm.
                                    LotteryDataNorm dataNorm = datanorms.First(x => x.Name == numberName);
                                    alarmNorm.Norms.Add(dataNorm);
                                }
                                norms.Add(alarmNorm);
                            }
                        }
                    }
                    _groupNormView.Add(g.Key, CollectionViewSource.GetDefaultView(norms));
                }
                // Templates and container style are looked up by resource key rather than set
                // directly.
                GlobalResourceService.BindGlobalResource(item, HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(item, ItemsControl.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                GlobalResourceService.BindGlobalResource(item, ItemsControl.ItemTemplateProperty, "CodeTemplate");
                item.ItemsSource = _groupNormView[g.Key];
                ListBox_CodeList.Items.Add(item);
            }
        }

        /// <summary>
        /// 添加报警条件项。
        /// </summary>
        /// <param name="alarmNorm">追加号码范围对象。</param>
        private ListItemModel AddAlarmNorm(AlarmNormGroup alarmNorm)
        {
            // Header holds the group itself; the click handler and the OK handler read it back
            // from there.
            var alarmModel = new ListItemModel()
            {
                IconVisibility = System.Windows.Visibility.Visible,
                Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                Header = alarmNorm,
                Discription = alarmNorm.GroupName,
                CanExecuteCommand = true,
                Command = new ActionCommand(CallDeleteCommand)
            };
            _alarmNormModels.Add(alarmModel);
            return alarmModel;
        }
        /// <summary>
        /// 删除的Command。
        /// </summary>
        /// <param name="p"></param>
        private void CallDeleteCommand(object p)
        {
            var itemModel = p as ListItemModel;
            if (itemModel == null)
            {
                return;
            }
            _alarmNormModels.Remove(itemModel);
        }
        /// <summary>
        /// 加载当前报警条件。
        /// </summary>
        private void LoadCurAlarmNorms()
        {
            // Replaces the list contents from scratch, so calling this again does not duplicate
            // groups.
            _alarmNormModels.Clear();
            List<AlarmNormGroup> alarmNorms = new List<AlarmNormGroup>();
            var datanorms = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();

            XElement alarmConfig = null;
            // When the file is missing, _settingConfig stays null and the OK handler creates a new
            // Config root.
            if (File.Exists(_settingConfigPath))
            {
                _settingConfig = XElement.Load(_settingConfigPath);
                // Picks the first child section whose PlayType attribute equals the current play
                // type name; sections without that attribute are skipped.
                alarmConfig = _settingConfig.Elements().FirstOrDefault(x => x.Attribute("PlayType") != null && x.Attribute("PlayType").Value == CoreClient.Current.LotteryManager.CurrentPlayType.TypeName);
            }
            if (alarmConfig != null)
            {
                foreach (var arg in alarmConfig.Elements())
                {
                    AlarmNormGroup alarmNorm = new AlarmNormGroup();
                    // Groups whose LoadXml returns false are dropped rather than shown.
                    if (alarmNorm.LoadXml(arg, datanorms))
                    {
                        alarmNorms.Add(alarmNorm);
                    }
                }
            }
            else
            {
                // Default set: one group per position named position name plus 警报, for example a
                // position named X yields X警报.
                foreach (var index in CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs)
                {
                    AlarmNormGroup alarmNorm = new AlarmNormGroup();
                    var info = CoreApp.Current.CurrentLotteryInfo.NumberInfos[index];
                    string numberName = info.Name;
                    alarmNorm.GroupName = numberName + "警报";
                    var data = datanorms.First(x => x.Name == numberName);
                    alarmNorm.Norms.Add(data);
                    alarmNorm.InitYilouAndSeries();
                    alarmNorms.Add(alarmNorm);
                }
                // Adds the same combined groups that LoadCodeList offers under 基础系列, using the
                // same filter, but here InitYilouAndSeries is called on each one.
                List<string> numberNames = new List<string>();
                foreach (var playType in CoreClient.Current.LotteryManager.PlayTypes)
                {

                    if (!playType.TypeName.StartsWith("任选") && !playType.TypeName.StartsWith("直选") && playType.NumberIndexs.Count < _lotteryMaxValue - _lotteryMinValue + 1)
                    {
                        if (playType.NumberIndexs.Count == 1)
                        {
                            continue;
                        }
                        numberNames.Clear();
                        bool haveAll = true;
                        foreach (int index in playType.NumberIndexs)
                        {
                            if (!CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                            {
                                haveAll = false;
                                break;
                            }
                            numberNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name);
                        }
                        if (haveAll)
                        {
                            AlarmNormGroup alarmNorm = new AlarmNormGroup();
                            //去掉玩法、常规、普通这些字眼。
                            alarmNorm.GroupName = playType.TypeName.Replace("玩法", "警报").Replace("常规", "综合").Replace("普通", "综合");
                            foreach (string numberName in numberNames)
                            {
                                LotteryDataNorm dataNorm = datanorms.First(x => x.Name == numberName);
                                alarmNorm.Norms.Add(dataNorm);
                            }
                            alarmNorm.InitYilouAndSeries();
                            alarmNorms.Add(alarmNorm);
                        }
                    }
                }
            }
            foreach (AlarmNormGroup alarmNorm in alarmNorms)
            {
                AddAlarmNorm(alarmNorm);
            }
        }

        /// <summary>
        /// 号码导航栏的项的鼠标左键引发动作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ListBox_CodeList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement orig = e.OriginalSource as UIElement;
            if (orig == null)
            {
                return;
            }
            // Walks up from the clicked element to its TreeViewItem, so clicks on any part of an
            // item's template count.
            var item = orig.FindFirstParentByType(typeof(TreeViewItem)) as TreeViewItem;

            // Folder nodes carry Tag "Folder"; only leaf items have a null Tag and an
            // AlarmNormGroup header.
            if (item != null && item.Tag == null && item.Header != null)
            {
                {
                    AlarmNormGroup norm = item.Header as AlarmNormGroup;
                    if (norm != null)
                    {
                        // Duplicates are detected by GroupName; a group already in the list is
                        // only selected, not added again. The cast is valid because AddAlarmNorm
                        // is the only way items are added.
                        var alarmModel = _alarmNormModels.FirstOrDefault(x => (x.Header as AlarmNormGroup).GroupName == norm.GroupName);
                        if (alarmModel == null)
                        {
                            // A clone is added so that later edits to the list entry leave the
                            // tree's instance unchanged and the same entry can be added again
                            // after deletion.
                            AlarmNormGroup cloneNorm = norm.Clone();
                            cloneNorm.InitYilouAndSeries();
                            alarmModel = AddAlarmNorm(cloneNorm);
                        }
                        ListBox_AlarmNorms.SelectedItem = alarmModel;
                        // 确保选中的当前分析对象滚动到可视区域内。
                        if (ListBox_AlarmNorms.SelectedItem != null)
                        {
                            ListBox_AlarmNorms.ScrollIntoView(ListBox_AlarmNorms.SelectedItem);
                        }
                    }
                }
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // A negative service state opens the purchase window and returns without saving; the
            // settings dialog stays open.
            if (CoreClient.Current.ServiceState < 0)
            {
                var serviceBuyWindow = new ServiceBuyWindow() { Owner = Window.GetWindow(this) };
                serviceBuyWindow.ShowDialog();
                return;
            }
            if (_settingConfig == null)
            {
                _settingConfig = new XElement("Config");
            }
            {

                // Only the current play type's SubConfig is touched; sections for other play types
                // in the same file are kept.
                var alarmConfig = _settingConfig.Elements().FirstOrDefault(x => x.Attribute("PlayType") != null && x.Attribute("PlayType").Value == CoreClient.Current.LotteryManager.CurrentPlayType.TypeName);
                if (alarmConfig == null)
                {
                    alarmConfig = new XElement("SubConfig", new XAttribute("PlayType", CoreClient.Current.LotteryManager.CurrentPlayType.TypeName));
                    _settingConfig.Add(alarmConfig);
                }
                else
                {
                    // The existing section is emptied and refilled, so deleted groups disappear
                    // from the file.
                    alarmConfig.RemoveNodes();
                }

                // Groups are written in list order, which is the order LoadCurAlarmNorms restores
                // them in.
                foreach (var alarmNorm in _alarmNormModels.Select(x => x.Header as AlarmNormGroup))
                {
                    alarmConfig.Add(alarmNorm.ToXml());
                }
                // The file is written before DialogResult closes the window and before listeners
                // are told the settings changed.
                _settingConfig.Save(_settingConfigPath);
                RGBMessageBox.Show("警报设置保存成功！", "信息提示", null, RGBMesType.Prompt, RGBMesButtons.OK);
                DialogResult = true;
                CoreClient.Current.RaiseAlarmSettingChanged(new RGBEventArgs());
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing, so unsaved edits are lost; the next dialog reloads from the
            // file.
            DialogResult = false;
        }

        private void Button_Clear_Click_1(object sender, RoutedEventArgs e)
        {
            // Only empties the list; the file keeps its section until OK saves an empty one.
            _alarmNormModels.Clear();
        }


    }
}
