/*
 * Watches lottery draw data for alarm conditions set per group of data norms. A missed-count alarm
 * fires when a value has been absent for a set number of draws; a streak alarm fires when a value
 * has appeared in a set number of consecutive draws. UpdateGroupNorms builds the groups from the
 * user's XML settings for the current play type, or from defaults, and swaps them in under a lock.
 * Setting, play type and data source changes schedule a delayed check through a dispatcher timer.
 * The check snapshots the current data and runs worker_DoWork on a background worker, which raises
 * NewAlarm back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 彩票警报器。
    /// </summary>
    public class LotteryAlarmManager
    {
        public const string SETTING_NODE = "LotteryAlarmManager";

        /// <summary>
        /// Settings file in the user's lottery folder; its child elements are matched to play types
        /// by their PlayType attribute.
        /// </summary>
        private string _settingConfigPath = CoreClient.Current.UserLotteryFolderPath + "AlarmSetting.xml";
        private XElement _settingConfig;
        /// <summary>
        /// Replaced as a whole by UpdateGroupNorms and copied before each check, so a running check
        /// keeps the list it started with.
        /// </summary>
        private List<AlarmNormGroup> _alarmNormGroupList;

        /// <summary>
        /// Smallest and largest number value over the current play type's positions, set in the
        /// constructor; they start at opposite extremes so the first position sets both.
        /// </summary>
        private int _lotteryMaxValue = int.MinValue;
        private int _lotteryMinValue = int.MaxValue;

        /// <summary>
        /// 当警报业务产生中心新的警报时发生。
        /// </summary>
        public event EventHandler<AlarmEventArgs> NewAlarm;
        /// <summary>
        /// 初始化一个彩票警报业务实例。
        /// </summary>
        public LotteryAlarmManager()
        {
            // E.g. positions that each range from 0 to 9 give min 0 and max 9, a range of 10
            // values used later when choosing default groups.
            foreach (var item in CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs)
            {
                LotteryNumberInfo numberInfo = CoreApp.Current.CurrentLotteryInfo.NumberInfos[item];
                _lotteryMaxValue = Math.Max(_lotteryMaxValue, numberInfo.MaxValue);
                _lotteryMinValue = Math.Min(_lotteryMinValue, numberInfo.MinValue);
            }
            FileSystem.CreateFileFolder(_settingConfigPath);
            UpdateGroupNorms();

            // Subscribes after the groups are built, so any check these events trigger finds a
            // group list already in place.
            CoreClient.Current.AlarmSettingChanged += Current_AlarmSettingChanged;
            CoreClient.Current.LotteryManager.CurrentPlayTypeChanged += LotteryManager_CurrentPlayTypeChanged;
            CoreClient.Current.DataManager.DataSourceChanged += DataManager_DataSourceChanged;
        }

        /// <summary>
        /// Each change handler waits 5 seconds before checking; setting and play type changes
        /// rebuild the groups first, since both decide which norms are checked.
        /// </summary>
        private void Current_AlarmSettingChanged(object sender, RGBEventArgs e)
        {
            UpdateGroupNorms();
            CheckDataAlarmAsync(5);
        }

        private void LotteryManager_CurrentPlayTypeChanged(object sender, RGBValueChangedEventArgs e)
        {
            UpdateGroupNorms();
            CheckDataAlarmAsync(5);
        }

        private void DataManager_DataSourceChanged(object sender, RGBEventArgs e)
        {
            CheckDataAlarmAsync(5);
        }

        /// <summary>
        /// Runs on the background worker. The argument list is unpacked by position, so it must
        /// keep the order set in CheckDataAlarmAsync: groups, data rows, terms, variables.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<object> args = e.Argument as List<object>;
            List<AlarmNormGroup> normGroups = args[0] as List<AlarmNormGroup>;
            List<DataVector[]> numberss = args[1] as List<DataVector[]>;
            List<int> terms = args[2] as List<int>;
            DataVariable[] variables = args[3] as DataVariable[];

            // All groups' norm expressions are flattened into one array, so each row of normValues
            // holds every group's values side by side.
            List<string> allNorms = new List<string>();
            foreach (var norm in normGroups)
            {
                foreach (var dataNorm in norm.Norms)
                {
                    allNorms.Add(CoreClient.Current.NormManager.GetActualExpression(dataNorm));
                }
            }

            MultNumberFunctionHelper f = new MultNumberFunctionHelper(allNorms.ToArray(), variables, numberss);
            List<float[]> normValues = f.GetData();

            int beginIndex = 0;
            int endIndex = -1;

            Dictionary<float, int> forward = new Dictionary<float, int>();
            Dictionary<float, int> back = new Dictionary<float, int>();
            Dictionary<float, int> temp = new Dictionary<float, int>();

            List<AlarmInfo> alarmInfos = new List<AlarmInfo>();
            foreach (var groupNorm in normGroups)
            {
                // Picks this group's slice of each row; e.g. groups with 1 and 3 norms use indices
                // 0..0 and then 1..3.
                beginIndex = endIndex + 1;
                endIndex = beginIndex + groupNorm.Norms.Count - 1;

                forward.Clear();
                back.Clear();
                temp.Clear();

                // Every integer from the lowest minimum to the highest maximum among the group's
                // norms becomes a key in both tallies, each starting at 0.
                int minNumber = int.MaxValue;
                int maxNumber = int.MinValue;
                foreach (var numberNorm in groupNorm.Norms)
                {
                    minNumber = Math.Min(minNumber, (int)numberNorm.MinValue);
                    maxNumber = Math.Max(maxNumber, (int)numberNorm.MaxValue);
                }

                for (int i = minNumber; i <= maxNumber; i++)
                {
                    forward.Add(i, 0);
                    back.Add(i, 0);
                }

                #region // 遗漏警报线交互计算法

                // Missed-count check over rows taken newest first. forward[v] counts the rows
                // already passed without v. When v appears, a count at or above Yilou raises an
                // alarm, and v is dropped so only its latest absence is measured; e.g. with Yilou
                // 5, a value first seen in the sixth row has count 5 and alarms. A value never
                // seen raises nothing. The loop stops early once every value has been seen.
                if (groupNorm.CheckYilou)
                {
                    foreach (var values in normValues)
                    {
                        if (forward.Count == 0)
                        {
                            break;
                        }
                        for (int i = beginIndex; i <= endIndex; i++)
                        {
                            float value = values[i];
                            // Only values equal to an integer key match; once a value is removed,
                            // later copies in the same or older rows are ignored.
                            if (forward.ContainsKey(value))
                            {
                                if (forward[value] >= groupNorm.Yilou)
                                {
                                    AlarmInfo info = new AlarmInfo(groupNorm, value, forward[value], true);
                                    alarmInfos.Add(info);
                                }
                                forward.Remove(value);
                            }
                        }

                        foreach (float value in forward.Keys.ToList())
                        {
                            forward[value]++;
                        }
                    }
                }
                #endregion

                #region // 连号趋势警报检查

                // Streak check. back holds the values seen in every row so far, with their run
                // lengths. Each row moves the values it contains to temp with their count raised
                // by one. A value left in back has just broken its run and alarms if the run
                // reached Series; e.g. with Series 3, a value in the three newest rows but not the
                // fourth alarms with count 3. A run lasting through the oldest row raises nothing.
                if (groupNorm.CheckSeries)
                {
                    foreach (var values in normValues)
                    {
                        if (back.Count == 0)
                        {
                            break;
                        }
                        for (int i = beginIndex; i <= endIndex; i++)
                        {
                            float value = values[i];
                            if (back.ContainsKey(value))
                            {
                                back[value]++;

                                temp.Add(value, back[value]);
                                back.Remove(value);
                            }
                        }

                        foreach (float value in back.Keys.ToList())
                        {
                            if (back[value] >= groupNorm.Series)
                            {
                                AlarmInfo info = new AlarmInfo(groupNorm, value, back[value], false);
                                alarmInfos.Add(info);
                            }
                            back.Remove(value);
                        }

                        // The swap makes the continuing values the new back and reuses the emptied
                        // old back as temp, so temp is empty again for the next row.
                        var newTemp = temp;
                        temp = back;
                        back = newTemp;
                    }
                }
                #endregion
            }

            // Raised through the application dispatcher so handlers run on the UI thread; the
            // sound plays only when a handler is attached.
            if (alarmInfos.Count != 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (NewAlarm != null)
                    {
                        NewAlarm(this, new AlarmEventArgs(alarmInfos));
                        CoreApp.Current.PlayAlarmSound();
                    }
                }));
            }
        }

        /// <summary>
        /// 更新指标组信息。
        /// </summary>
        public void UpdateGroupNorms()
        {
            // Builds the new list apart from the live one and publishes it at the end, so a check
            // started meanwhile keeps the old list.
            List<AlarmNormGroup> normGroups = new List<AlarmNormGroup>();

            // 加载当前玩法。
            List<LotteryDataNorm> allNorms = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();
            #region // 创建警报规格
            XElement settingNode = null;
            if (File.Exists(_settingConfigPath))
            {
                // The file is read again on each call, so the latest saved settings apply.
                _settingConfig = XElement.Load(_settingConfigPath);
                settingNode = _settingConfig.Elements().FirstOrDefault(x => x.Attribute("PlayType") != null && x.Attribute("PlayType").Value == CoreClient.Current.LotteryManager.CurrentPlayType.TypeName);
            }
            if (settingNode != null)
            {
                foreach (var child in settingNode.Elements())
                {
                    AlarmNormGroup groupNorm = new AlarmNormGroup();
                    // A group whose XML fails to load is skipped, and loading goes on with the
                    // rest.
                    if (groupNorm.LoadXml(child, allNorms))
                    {
                        normGroups.Add(groupNorm);
                    }
                }
            }
            else
            {
                // Without saved settings, each position of the current play type gets a default
                // group using the norm named after that position; First throws if no such norm
                // exists.
                foreach (var item in CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs)
                {
                    AlarmNormGroup normGroup = new AlarmNormGroup();
                    string numberName = CoreApp.Current.CurrentLotteryInfo.NumberInfos[item].Name;
                    normGroup.GroupName = numberName + "警报";
                    LotteryDataNorm norm = allNorms.First(x => x.Name == numberName);
                    normGroup.Norms.Add(norm);
                    normGroup.InitYilouAndSeries();
                    normGroups.Add(normGroup);
                }

                List<string> normNames = new List<string>();
                foreach (var item in CoreClient.Current.LotteryManager.PlayTypes)
                {
                    // Other play types also become default groups, except those with the excluded
                    // name prefixes, those with a single position, and those with at least as many
                    // positions as there are number values (10 or more when values run 0 to 9).
                    if (item.TypeName.StartsWith("任选") || item.TypeName.StartsWith("直选") || item.NumberIndexs.Count >= _lotteryMaxValue - _lotteryMinValue + 1 || item.NumberIndexs.Count == 1)
                    {
                        continue;
                    }
                    normNames.Clear();
                    bool lengthEquals = true;
                    // A play type is kept only when every one of its positions belongs to the
                    // current play type.
                    foreach (var numberIndex in item.NumberIndexs)
                    {
                        if (!CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(numberIndex))
                        {
                            lengthEquals = false;
                            break;
                        }
                        normNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[numberIndex].Name);
                    }

                    if (lengthEquals)
                    {
                        AlarmNormGroup normGroup = new AlarmNormGroup();
                        // The group name is the play type name with words substituted.
                        normGroup.GroupName = item.TypeName.Replace("玩法", "警报").Replace("常规", "综合").Replace("普通", "综合");
                        foreach (var normName in normNames)
                        {
                            var norm = allNorms.First(x => x.Name == normName);
                            normGroup.Norms.Add(norm);
                        }
                        normGroup.InitYilouAndSeries();
                        normGroups.Add(normGroup);
                    }
                }
            }

            #endregion
            
            // Only the reference swap is locked; this method does not touch the list after
            // publishing it.
            lock(this)
            {
                _alarmNormGroupList = normGroups;
            }
        }

        /// <summary>
        /// 异步快速检查数据警告线。
        /// </summary>
        public void CheckDataAlarmAsync(int delay = 0)
        {
            // Returns without doing anything when monitoring is off, which the alarm window's
            // check box controls.
            if (CoreClient.Current == null || !CoreClient.Current.IsAlarmMonitored)
            {
                return;
            }

            // A delay of 0 or less checks at once, snapshotting groups, data and variables on the
            // calling thread before the worker starts.
            if (delay <= 0)
            {
                List<AlarmNormGroup> normGroups = new List<AlarmNormGroup>(_alarmNormGroupList);
                // Data rows are ordered newest term first, which the missed-count and streak
                // counts rely on.
                List<DataVector[]> numberss = CoreClient.Current.DataManager.DataSource.OrderByDescending(y => y.Term).Select(x => x.Data).ToList();
                List<int> terms = CoreClient.Current.DataManager.DataSource.OrderByDescending(y => y.Term).Select(x => x.Term).ToList();
                DataVariable[] variables = CoreClient.Current.NormManager.NewBasicNormVariables();

                List<object> args = new List<object>() { normGroups, numberss, terms, variables };
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync(args);
            }
            else
            {
                // A positive delay debounces: each call starts a new timer and records it as the
                // latest, and an older timer's tick is ignored. E.g. three changes within 5
                // seconds lead to one check, 5 seconds after the last one.
                lock (this)
                {
                    DispatcherTimer timer = new DispatcherTimer();
                    computeRemark = timer;

                    timer.Tick += timer_Tick;
                    timer.Interval = TimeSpan.FromSeconds(delay);
                    timer.Start();
                }
            }
        }
        /// <summary>
        /// Latest pending timer, or null once its check has started.
        /// </summary>
        private object computeRemark = null;

        /// <summary>
        /// Stops whichever timer ticked, so each fires only once; only the latest one clears the
        /// record and runs the immediate check.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            lock (this)
            {
                DispatcherTimer timer = sender as DispatcherTimer;
                timer.Stop();
                if (timer != computeRemark)
                {
                    return;
                }
                computeRemark = null;
                CheckDataAlarmAsync();
            }
        }
    }
}
