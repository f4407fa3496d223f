/*
 * Watches lottery draw data for alarm conditions. It builds groups of norms, either from a saved
 * XML setting or from default rules, and waits a few seconds after the data source or the alarm
 * setting changes. It then computes every norm's values on a background worker. For each group it
 * counts how many rows pass before each possible value first appears (omission) and how many
 * leading rows in a row contain it (streak), and it records an AlarmInfo when a count reaches the
 * group's threshold. Alarms are raised through NewAlarm on the UI dispatcher, and a lock on the
 * instance guards the group list and the delay timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ZalvaNex.DataEngine;
using System.Windows.Threading;

namespace ZalvaNex.CP.App
{
    public class LotteryAlarmManager
    {

        /// <summary>
        /// Raised on the application dispatcher thread with every alarm found in one check; the
        /// alarm sound plays only when at least one handler is attached.
        /// </summary>
        public event EventHandler<AlarmEventArgs> NewAlarm;

        public const string SETTING_NODE = "LotteryAlarmManager";

        /// <summary>
        /// XML alarm setting inside the user's lottery folder; the constructor creates its folder
        /// and UpdateGroupNorms reads it.
        /// </summary>
        private string _settingConfigPath = CoreApp.CurApp.CurClient.UserLotteryFolderPath + "AlarmSetting.xml";
        /// <summary>
        /// Kept between calls, so if the file later disappears the previously loaded XML is used
        /// again.
        /// </summary>
        private XElement _settingConfig;

        /// <summary>
        /// Replaced as a whole list under the lock in UpdateGroupNorms; CheckDataAlarmAsync copies
        /// it before handing it to the worker.
        /// </summary>
        private List<AlarmNormGroup> _alarmNormGroupList;

        /// <summary>
        /// These start at opposite extremes so the first number info's bounds replace them. The
        /// span max - min + 1 (for example 0..9 gives 10) is later used to drop play types that
        /// cover every value.
        /// </summary>
        int _lotteryMaxValue = Int32.MinValue;
        int _lotteryMinValue = Int32.MaxValue;

        public LotteryAlarmManager()
        {
            foreach (var item in CoreApp.Current.CurrentLotteryInfo.NumberInfos)
            {
                _lotteryMaxValue = Math.Max(_lotteryMaxValue, item.MaxValue);
                _lotteryMinValue = Math.Min(_lotteryMinValue, item.MinValue);
            }

            //初始化配置文件
            FileSystem.CreateFileFolder(_settingConfigPath);

            // Groups are built before the event subscriptions, so a check started by either event
            // already finds a group list.
            UpdateGroupNorms();

            CoreApp.CurApp.CurClient.AlarmSettingChanged += Current_AlarmSettingChanged;

            CoreApp.CurApp.CurClient.DataManager.DataSourceChanged += DataManager_DataSourceChanged;
        }

        /// <summary>
        /// Rebuilds the groups first, so the delayed check uses the new thresholds.
        /// </summary>
        void Current_AlarmSettingChanged(object sender, RGBEventArgs e)
        {
            UpdateGroupNorms();

            CheckDataAlarmAsync(SETTING_CHANGE_ALARM_DELAY);
        }

        void DataManager_DataSourceChanged(object sender, RGBEventArgs e)
        {
            CheckDataAlarmAsync(DATA_CHANGE_ALARM_DELAY);
        }

        /// <summary>
        /// Delays are in seconds. Several changes within a delay collapse into one check, because
        /// only the latest timer runs it.
        /// </summary>
        const int DATA_CHANGE_ALARM_DELAY = 5;
        const int SETTING_CHANGE_ALARM_DELAY = 5;


        /// <summary>
        /// Runs on a background thread. The argument order must match argObj in
        /// CheckDataAlarmAsync: groups, data terms, term numbers, then basic variables.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var argList = e.Argument as List<object>;
            var groupList = argList[0] as List<AlarmNormGroup>;
            var dataTerms = argList[1] as List<DataVector[]>;
            var dataRecords = argList[2] as List<int>;
            var basicVariables = argList[3] as DataVariable[];

            // Expressions are flattened group by group in norm order, so each data row's columns
            // line up with the groups. For example, groups of 1 and 3 norms use column 0 and
            // columns 1..3.
            var expressions = new List<string>();
            foreach (var group in groupList)
            {
                foreach (var norm in group.Norms)
                {
                    expressions.Add(CoreApp.CurApp.CurClient.NormManager.GetActualExpression(norm));
                }
            }

            var helper = new MultNumberFunctionHelper(expressions.ToArray(), basicVariables, dataTerms);
            var data = helper.GetData();

            // start and end give the inclusive column range of the current group; end begins at -1
            // so the first group starts at column 0.
            int start = 0;
            int end = -1;

            Dictionary<float, int> normToYilouValue = new Dictionary<float, int>();  //norm value --> 该值当前已遗漏值
            Dictionary<float, int> normToSeriesValue = new Dictionary<float, int>(); //norm value --> 该值连出值
            Dictionary<float, int> normToSeriesValue2 = new Dictionary<float, int>(); //norm value --> 该值上一次连出值

            List<AlarmInfo> alarmInfos = new List<AlarmInfo>();
            foreach (var group in groupList)
            {
                start = end + 1;
                end = start + group.Norms.Count - 1;

                normToYilouValue.Clear();
                normToSeriesValue.Clear();
                normToSeriesValue2.Clear();

                // The tracked keys are every integer from the group's smallest norm MinValue to
                // its largest MaxValue, truncated to int; norms spanning 0..9 give ten keys. Row
                // values outside this set, or values that are not whole numbers, are ignored.
                var minValuePossible = Int32.MaxValue;
                var maxValuePossible = Int32.MinValue;
                foreach (var norm in group.Norms)
                {
                    minValuePossible = Math.Min(minValuePossible, (int)norm.MinValue);
                    maxValuePossible = Math.Max(maxValuePossible, (int)norm.MaxValue);
                }

                for (int i = minValuePossible; i <= maxValuePossible; i++)
                {
                    normToYilouValue.Add(i, 0);
                    normToSeriesValue.Add(i, 0);
                }

                // For omission, rows are walked in order and a value's count is the number of rows
                // seen before its first appearance. If 3 first appears in the fourth row, its
                // count is 3; it alarms when 3 >= Yilou and is then removed, so later rows don't
                // count it. Values that never appear raise no alarm.
                if (group.CheckYilou)
                {
                    foreach (var line in data)
                    {
                        // Stop once every tracked value has appeared.
                        if (normToYilouValue.Count == 0)
                        {
                            break;
                        }

                        for (int i = start; i <= end; i++)
                        {
                            var value = line[i];
                            if (normToYilouValue.ContainsKey(value))
                            {
                                if (normToYilouValue[value] >= group.Yilou)
                                {
                                    AlarmInfo info = new AlarmInfo(group, value, normToYilouValue[value], true);

                                    alarmInfos.Add(info);
                                }

                                normToYilouValue.Remove(value);
                            }
                        }

                        // The keys are copied with ToList because the dictionary is changed inside
                        // the loop.
                        foreach (var key in normToYilouValue.Keys.ToList())
                        {
                            normToYilouValue[key] += 1;
                        }

                    }
                }

                // normToSeriesValue holds the values still in an unbroken run from the first row.
                // Values found in the current row gain one and move to normToSeriesValue2. Values
                // left behind have ended their run, so they are checked against Series and
                // dropped. For example, 5 present in rows one to three but not in row four is
                // checked with count 3 at row four.
                if (group.CheckSeries)
                {
                    foreach (var line in data)
                    {
                        // Every run has ended.
                        if (normToSeriesValue.Count == 0)
                        {
                            break;
                        }

                        for (int i = start; i <= end; i++)
                        {
                            var value = line[i];
                            if (normToSeriesValue.ContainsKey(value))
                            {
                                normToSeriesValue[value] += 1;

                                // This Add cannot collide, because the value was just removed from
                                // the current dictionary and a repeat in the same row no longer
                                // finds it.
                                normToSeriesValue2.Add(value, normToSeriesValue[value]);

                                normToSeriesValue.Remove(value);
                            }
                        }

                        foreach (var key in normToSeriesValue.Keys.ToList())
                        {
                            if (normToSeriesValue[key] >= group.Series)
                            {
                                AlarmInfo info = new AlarmInfo(group, key, normToSeriesValue[key], false);
                                alarmInfos.Add(info);
                            }

                            normToSeriesValue.Remove(key);
                        }

                        //switch it
                        var tmp = normToSeriesValue2;
                        // After the swap, the values whose runs continue become current, and the
                        // emptied dictionary becomes the next row's target.
                        normToSeriesValue2 = normToSeriesValue;
                        normToSeriesValue = tmp;

                    }
                }

            }

            // Dispatcher.Invoke blocks the worker until the handlers finish on the UI thread.
            if (alarmInfos.Count != 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (NewAlarm != null)
                        {
                            NewAlarm(this, new AlarmEventArgs(alarmInfos));

                            CoreApp.Current.PlayAlarmSound();
                        }
                    }), new object[0]);
            }
        }

        //初始报警设置
        public void UpdateGroupNorms()
        {
            // The new list is built apart and published only at the end, so readers never see a
            // half-built list.
            var groupList = new List<AlarmNormGroup>();

            var allNormList = CoreApp.CurApp.CurClient.NormManager.GetDataNormList();

            if (File.Exists(_settingConfigPath))
            {
                _settingConfig = XElement.Load(_settingConfigPath);
            }

            // Saved groups win whenever at least one AlarmNormGroup element exists, and any group
            // whose LoadXml returns false is dropped. Otherwise defaults are built, and they are
            // not written back to the file here.
            if (_settingConfig != null && _settingConfig.Elements("AlarmNormGroup").Count() != 0)
            {
                foreach (var alarmNormGroupNode in _settingConfig.Elements("AlarmNormGroup"))
                {
                    var group = new AlarmNormGroup();
                    if (group.LoadXml(alarmNormGroupNode, allNormList))
                    {
                        groupList.Add(group);
                    }
                }
            }
            else
            {
                //如果是第一次加载，则初始化报警组

                //单个号码报警组初始化
                foreach (var numberInfo in CoreApp.Current.CurrentLotteryInfo.NumberInfos)
                {
                    //用于初始化默认组
                    var numberName = numberInfo.Name;
                    var group = new AlarmNormGroup();
                    group.GroupName = numberName + "警报";
                    // First throws if no norm carries the number's name, so each number info needs
                    // a norm of the same name.
                    var norm = allNormList.First(x => x.Name == numberName);
                    group.Norms.Add(norm);
                    group.InitYilouAndSeries();
                    groupList.Add(group);
                }

                //玩法整体报警组初始化
                foreach (var playType in CoreApp.CurApp.CurClient.NormManager.PlayTypes)
                {
                    // No group is built for play types whose names start with 任选 or 直选, for those
                    // covering at least the whole value span, or for those with a single number.
                    if (!playType.TypeName.StartsWith("任选")
                        && !playType.TypeName.StartsWith("直选")
                        && playType.NumberIndexs.Count < _lotteryMaxValue - _lotteryMinValue + 1 //去除全选的情况
                        && playType.NumberIndexs.Count != 1)  //去除只有一个选择的情况
                    {
                        var list = new List<string>();
                        foreach (var numberIndex in playType.NumberIndexs)
                        {
                            list.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[numberIndex].Name);
                        }

                        var group = new AlarmNormGroup();

                        // The group name comes from the play type name, with 玩法 replaced by 警报 and
                        // 常规 or 普通 replaced by 综合.
                        group.GroupName = playType.TypeName.Replace("玩法", "警报").Replace("常规", "综合").Replace("普通", "综合");

                        foreach (var numberName in list)
                        {
                            var norm = allNormList.First(x => x.Name == numberName);
                            group.Norms.Add(norm);
                        }

                        group.InitYilouAndSeries();

                        groupList.Add(group);
                    }
                }

                // Position groups are built only when there is more than one number group;
                // single-member groups are skipped because each number already got its own group
                // above.
                if (CoreApp.CurApp.CurrentLotteryInfo.NumberGroups.Count > 1)
                {
                    //各号码位置整体报警组初始化
                    foreach (var numberGroup in CoreApp.CurApp.CurrentLotteryInfo.NumberGroups)
                    {
                        if (numberGroup.Value.Count == 1)
                        {
                            continue;
                        }

                        var list = new List<string>();
                        foreach (var numberIndex in numberGroup.Value)
                        {
                            list.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[numberIndex].Name);
                        }

                        var group = new AlarmNormGroup();
                        group.GroupName = numberGroup.Key + "综合警报";

                        foreach (var numberName in list)
                        {
                            var norm = allNormList.First(x => x.Name == numberName);
                            group.Norms.Add(norm);
                        }

                        group.InitYilouAndSeries();

                        groupList.Add(group);
                    }
                }
            }

            // Locking on the instance also serializes this with the timer code in
            // CheckDataAlarmAsync and timer_Tick.
            lock (this)
            {
                _alarmNormGroupList = groupList;
            }
        }

        /// <summary>
        /// Does nothing without a client or when alarm monitoring is off. A delay of 0 or less
        /// snapshots the data and starts a worker at once. A positive delay starts a timer on the
        /// calling thread's dispatcher, and the check runs when the latest timer ticks.
        /// </summary>
        public void CheckDataAlarmAsync(int delay = 0)
        {
            if (CoreApp.CurApp.CurClient == null || !CoreApp.CurApp.CurClient.IsAlarmMonitored)
            {
                return;
            }

            if (delay <= 0)
            {
                // The worker gets its own copy of the group list.
                var alarmNormGroupList = new List<AlarmNormGroup>(_alarmNormGroupList);

                // Both lists are ordered by term descending, so index 0 is the newest draw.
                var dataTerms = CoreApp.CurApp.CurClient.DataManager.DataSource.OrderByDescending(y => y.Term).Select(x => x.Data).ToList();
                var dataRecords = CoreApp.CurApp.CurClient.DataManager.DataSource.OrderByDescending(y => y.Term).Select(x => x.Term).ToList();
                var baiscVariables = CoreApp.CurApp.CurClient.NormManager.NewBasicNormVariables();

                var argObj = new List<object>() { alarmNormGroupList, dataTerms, dataRecords, baiscVariables };

                var worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync(argObj);
            }
            else
            {
                lock (this)
                {
                    var dt = new DispatcherTimer();
                    // Recording the newest timer supersedes earlier ones; their ticks only stop
                    // them.
                    computeRemark = dt;
                    dt.Tick += new EventHandler(timer_Tick);
                    dt.Interval = TimeSpan.FromSeconds(delay);
                    dt.Start();
                }
            }
        }

        /// <summary>
        /// Holds the most recently started delay timer, and is null once that timer has fired.
        /// </summary>
        object computeRemark;

        void timer_Tick(object sender, EventArgs e)
        {
            lock (this)
            {
                if (sender is DispatcherTimer dt)
                {
                    dt.Stop();
                    // Only the latest timer starts a check. The check is called with delay 0, so
                    // monitoring is tested again when the timer fires.
                    if (dt == computeRemark)
                    {
                        computeRemark = null;
                        CheckDataAlarmAsync(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Carries the alarm list built by one worker run; the list is passed on as is.
    /// </summary>
    public class AlarmEventArgs : EventArgs
    {
        public List<AlarmInfo> AlarmInfos { get; private set; }

        public AlarmEventArgs(List<AlarmInfo> alarmInfos)
        {
            AlarmInfos = alarmInfos;
        }

    }

}
