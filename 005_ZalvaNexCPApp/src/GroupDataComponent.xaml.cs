/*
 * Runs a group expression through a group data engine, keeps the resulting number lists and shows
 * them in a text box 1000 per page. Around that list it offers two conversions, formatting to
 * text, parsing from text, copy and export. BeginGroup and BeginGroup2 build variables seeded from
 * the latest draw, compile the expression, raise BeginExecGroup and give the engine a callback
 * tied to a fresh run flag. Only the newest run's callback reaches OnExecGroupCompleted, which
 * replaces the list on the UI thread, resets paging and raises ExecGroupCompleted. ZhiZhuanZuAsync
 * and ZuZhuanZhiAsync rewrite the same list on a background worker and publish the result through
 * the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalvaNex;
using ZalvaNex.CP.App;
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// GroupDataComponent.xaml 的交互逻辑
    /// </summary>
    public partial class GroupDataComponent : UserControl
    {
        /// <summary>
        /// Current result shown by the control. It is null until the first run or conversion
        /// completes, and it is assigned only inside dispatcher callbacks, so only on the UI
        /// thread.
        /// </summary>
        List<List<byte>> _groupNumbers;
        /// <summary>
        /// Engine used by BeginGroup. It is fetched from AppLinker on first use and reused for
        /// later runs.
        /// </summary>
        GroupDataEngineBase _groupDataEngine;
        /// <summary>
        /// Engine used by BeginGroup2. It is constructed directly on first use and kept apart from
        /// the BeginGroup engine.
        /// </summary>
        GroupDataEngineBase _groupDataEngine2;
        /// <summary>
        /// Run flag passed to the engine. Each run gets a new instance, and NewRunCallback compares
        /// references, not values, to tell the newest run from older ones. Setting Data to false on
        /// an instance is how a new run or a completion clears the flag an engine call received.
        /// </summary>
        BasicDataObject<bool> _isRunning = new BasicDataObject<bool>();
        /// <summary>
        /// Play type whose number indexes drive formatting and the label text. Set it through
        /// CurrentPlayType so the label stays in step.
        /// </summary>
        LotteryPlayType _currentPlayType;

        /// <summary>
        /// 开始组号触发事件。
        /// </summary>
        public event EventHandler BeginExecGroup;

        /// <summary>
        /// 组号完成触发事件。
        /// </summary>
        public event EventHandler ExecGroupCompleted;

         /// <summary>
        /// 构造函数。
        /// </summary>
        public GroupDataComponent()
        {
            InitializeComponent();
            // The setter reads CurrentLotteryInfo to build the label, so the current lottery and
            // its play types must already be loaded when this control is created. The first play
            // type is the default.
            this.CurrentPlayType = CoreApp.CurApp.CurClient.NormManager.PlayTypes[0];
        }

        /// <summary>
        /// 获取当前组号数据。
        /// </summary>
        public List<List<byte>> GroupNumbers
        {
            // Returns the field itself, so a caller holding the list does not see later
            // replacements unless it reads the property again.
            get { return _groupNumbers; }
        }

        /// <summary>
        /// 获取或设置当前指定玩法类型。
        /// </summary>
        public LotteryPlayType CurrentPlayType
        {
            get { return _currentPlayType; }
            set
            {
                _currentPlayType = value;

                // Builds the label from the names of the numbers the play type covers, joined by
                // "-". For example, indexes [0, 1, 2] give "name0-name1-name2".
                StringBuilder sb = new StringBuilder();
                LotteryInfo lotteryInfo = ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo;

                foreach (var item in this._currentPlayType.NumberIndexs)
                {
                    sb.Append(lotteryInfo.NumberInfos[item].Name).Append("-");
                }

                // Drops the trailing "-". The play type must cover at least one number, since an
                // empty builder would make Remove(-1, 1) throw.
                sb.Remove(sb.Length - 1, 1);

                this.TextBlock_NumberNames.Text = sb.ToString();
            }
        }

        /// <summary>
        /// 获取或设置只能显示开奖数据的组件可见性。
        /// </summary>
        public Visibility NumberNamesVisibility
        {
            get { return this.TextBlock_NumberNames.Visibility; }
            set { this.TextBlock_NumberNames.Visibility = value; }
        }

        /// <summary>
        /// 解析组号数据。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="playType"></param>
        /// <returns></returns>
        public static List<List<byte>> ParseGroupData(string data, LotteryPlayType playType)
        {
            // Turns text back into number lists, one list per group, mirroring the layouts written
            // by the static GetGroupData. The layout is chosen by group count, separators and
            // number width. A line whose number count differs from the play type's count, or any
            // error caught below, makes the whole result null. Text with no lines gives an empty
            // list, and so does a lottery whose group count is neither 1 nor 2.
            try
            {
                List<List<byte>> result = new List<List<byte>>();
                List<byte> item = null;
                // Every parsed group must hold exactly this many numbers.
                int count = playType.NumberIndexs.Count;
                // Characters per number. It is used both to pick the branch and as the cutting
                // width.
                int len = CoreApp.Current.CurrentLotteryInfo.NumberStringLen;

                if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 1)
                {
                    // Compact form: there is no separator and numbers are one digit wide, so
                    // spaces separate groups and each character is one number. For example, "123
                    // 456" with count 3 gives [1,2,3] and [4,5,6].
                    if (CoreApp.CurApp.CurClient.ZHSplit == "" && len == 1)
                    {
                        foreach (var line in data.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            item = new List<byte>(count);
                            foreach (var point in line)
                            {
                                // A non-digit character makes Convert.ToByte throw, and the catch
                                // below turns that into a null result.
                                item.Add(Convert.ToByte(point.ToString()));
                            }

                            if (item.Count != count)
                            {
                                return null;
                            }

                            result.Add(item);
                        }
                    }
                    else if (CoreApp.CurApp.CurClient.ZHSplit != "")
                    {
                        // One group per line. Within a line, the client separator or any of the
                        // fixed separators splits numbers, so "01,02-03" gives [1,2,3].
                        foreach (var line in data.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            item = new List<byte>(count);

                            foreach (var line2 in line.Split(new string[] { CoreApp.CurApp.CurClient.ZHSplit, " ", ",", "-", "|", "+", ":" }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                item.Add(Convert.ToByte(line2));
                            }

                            if (item.Count != count)
                            {
                                return null;
                            }

                            result.Add(item);
                        }
                    }
                    else
                    {
                        // No separator but numbers wider than one character, so each line is cut
                        // into fixed-width pieces. With len 2, "010203" gives [1,2,3]. A line
                        // whose length is not a multiple of len makes Substring throw, and the
                        // result becomes null.
                        foreach (var line in data.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            item = new List<byte>(count);

                            for (int i = 0; i < line.Length; i += len)
                            {
                                item.Add(Convert.ToByte(line.Substring(i, len)));
                            }

                            if (item.Count != count)
                            {
                                return null;
                            }

                            result.Add(item);
                        }
                    }
                }
                else if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 2)
                {
                    // The compact form, one group per space or line, is used only when all three
                    // separators are empty and numbers are one character wide.
                    if (CoreApp.CurApp.CurClient.ZHSplit == "" && CoreApp.CurApp.CurClient.ZFHSplit == "" && CoreApp.CurApp.CurClient.FHSplit == "" && len == 1)
                    {
                        // Spaces and line breaks both separate groups here, and each character is
                        // one number.
                        foreach (var line in data.Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            item = new List<byte>(count);

                            foreach (var point in line)
                            {
                                item.Add(Convert.ToByte(point.ToString()));
                            }

                            if (item.Count != count)
                            {
                                return null;
                            }

                            result.Add(item);
                        }
                    }
                    else
                    {
                        foreach (var line in data.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            item = new List<byte>(count);

                            // All three client separators and the fixed separators are stripped,
                            // leaving digits that are cut into len-wide pieces. With len 2, "01
                            // 02+03" becomes "010203" and then [1,2,3]. The boundary between the
                            // two number groups is not kept; pieces are read in order.
                            string str = line;
                            if (!String.IsNullOrEmpty(CoreApp.CurApp.CurClient.ZHSplit))
                            {
                                str = str.Replace(CoreApp.CurApp.CurClient.ZHSplit, "");
                            }
                            if (!String.IsNullOrEmpty(CoreApp.CurApp.CurClient.ZFHSplit))
                            {
                                str = str.Replace(CoreApp.CurApp.CurClient.ZFHSplit, "");
                            }
                            if (!String.IsNullOrEmpty(CoreApp.CurApp.CurClient.FHSplit))
                            {
                                str = str.Replace(CoreApp.CurApp.CurClient.FHSplit, "");
                            }
                            str = str.Replace(" ", "").Replace(",", "").Replace("-", "").Replace("|", "").Replace("+", "").Replace(":", "");

                            for (int i = 0; i < str.Length; i += len)
                            {
                                item.Add(Convert.ToByte(str.Substring(i, len)));
                            }

                            if (item.Count != count)
                            {
                                return null;
                            }

                            result.Add(item);
                        }
                    }
                }

                return result;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取指定玩法类型的组号数据。运码分隔符：双元组;投注分隔符：空格;换行符：\r\n。
        /// <remarks>双组的第二组位码如果有多会出现显示异常，其他情况都正确</remarks>
        /// </summary>
        /// <param name="groupNumbers">数字数据坐标（列为数字，行为玩法索引）。</param>
        /// <returns>返回指定的组号数据。</returns>
        public static StringBuilder GetGroupData(List<List<byte>> groupNumbers, int startIndex, int endIndex, LotteryPlayType playType)
        {
            // Formats the groups from startIndex up to but not including endIndex, and the caller
            // must keep both within the list. For two-group lotteries the layout also depends on
            // whether the play type covers every number, reaches the second group, or neither.
            StringBuilder sb = new StringBuilder();

            // Null or empty input returns an empty builder before any index is read.
            if (groupNumbers == null || groupNumbers.Count == 0)
                return sb;

            if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 1)
            {
                // Compact form: each group is written with the empty separator and groups are
                // joined by spaces, matching the compact branch of ParseGroupData.
                if (CoreApp.CurApp.CurClient.ZHSplit == "" && CoreApp.Current.CurrentLotteryInfo.NumberStringLen == 1)
                {
                    for (int i = startIndex; i < endIndex; i++)
                    {
                        sb.Append(groupNumbers[i].ToSplitString(CoreApp.CurApp.CurClient.ZHSplit));
                        sb.Append(" ");
                    }
                }
                else
                {
                    // Other single-group settings: each group is padded to the number width with
                    // ZHSplit between numbers, one group per line.
                    for (int i = startIndex; i < endIndex; i++)
                    {
                        sb.Append(groupNumbers[i].ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.CurApp.CurClient.ZHSplit));
                        sb.Append("\r\n");
                    }
                }
            }
            else if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 2)
            {
                // Index lists of the two number groups, in the collection's order. Their entries
                // are positions within a group's list.
                List<List<int>> numberGroup = CoreApp.Current.CurrentLotteryInfo.NumberGroups.Values.ToList();

                // The second group holds at most one number index.
                if (CoreApp.Current.CurrentLotteryInfo.NumberGroups[CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.ToList()[1]].Count <= 1)
                {
                    // The play type covers every number, so a group's list has one entry per
                    // number and the group index lists can address it directly.
                    if (playType.NumberIndexs.Count == CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count)
                    {
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            List<byte> item = groupNumbers[i];

                            // Writes the first group's numbers padded to NumberStringLen, each
                            // followed by ZHSplit. With len 2, ZHSplit ",", ZFHSplit "+", groups
                            // [0,1,2] and [3], and item [1,2,3,4], the line is "01,02,03+04".
                            foreach (var j in numberGroup[0])
                            {
                                sb.Append(item[j].ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen.ToString()));
                                sb.Append(CoreApp.CurApp.CurClient.ZHSplit);
                            }

                            //移除最后一个分割符。
                            if (CoreApp.CurApp.CurClient.ZHSplit != "")
                            {
                                sb.Remove(sb.Length - CoreApp.CurApp.CurClient.ZHSplit.Length, CoreApp.CurApp.CurClient.ZHSplit.Length);
                            }

                            sb.Append(CoreApp.CurApp.CurClient.ZFHSplit);
                            // Reads the single index of the second group, so that group must hold
                            // one index here.
                            sb.Append(item[numberGroup[1][0]].ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen.ToString()));
                            sb.Append("\r\n");
                        }
                    }
                    else if (CoreApp.CurApp.CurClient.ZHSplit == "" && CoreApp.Current.CurrentLotteryInfo.NumberStringLen == 1)
                    {
                        // Play types covering only part of the numbers fall back to the
                        // single-group layouts.
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            sb.Append(groupNumbers[i].ToSplitString(CoreApp.CurApp.CurClient.ZHSplit));
                            sb.Append(" ");
                        }
                    }
                    else
                    {
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            sb.Append(groupNumbers[i].ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.CurApp.CurClient.ZHSplit));
                            sb.Append("\r\n");
                        }
                    }
                }
                else
                {
                    // The second group has several numbers. The full-cover layout is the same, but
                    // the second group's numbers are joined by FHSplit. With FHSplit " ", groups
                    // [0,1,2] and [3,4], and item [1,2,3,4,5], the line is "01,02,03+04 05".
                    if (playType.NumberIndexs.Count == CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count)
                    {
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            List<byte> item = groupNumbers[i];

                            foreach (var j in numberGroup[0])
                            {
                                sb.Append(item[j].ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen.ToString()));
                                sb.Append(CoreApp.CurApp.CurClient.ZHSplit);
                            }

                            //移除最后一个分割符。
                            if (CoreApp.CurApp.CurClient.ZHSplit != "")
                            {
                                sb.Remove(sb.Length - CoreApp.CurApp.CurClient.ZHSplit.Length, CoreApp.CurApp.CurClient.ZHSplit.Length);
                            }

                            sb.Append(CoreApp.CurApp.CurClient.ZFHSplit);

                            foreach (var j in numberGroup[1])
                            {
                                sb.Append(item[j].ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen.ToString()));
                                sb.Append(CoreApp.CurApp.CurClient.FHSplit);
                            }

                            //移除最后一个分割符。
                            if (CoreApp.CurApp.CurClient.FHSplit != "")
                            {
                                sb.Remove(sb.Length - CoreApp.CurApp.CurClient.FHSplit.Length, CoreApp.CurApp.CurClient.FHSplit.Length);
                            }

                            sb.Append("\r\n");
                        }
                    }
                    else if (playType.NumberIndexs.Contains(CoreApp.Current.CurrentLotteryInfo.NumberGroups.Values.ToList()[1][0])) //表示玩法只包含了组2。
                    {
                        // Play types reaching the second group use FHSplit in place of ZHSplit.
                        // The output is compact when FHSplit is empty and numbers are one digit
                        // wide.
                        if (CoreApp.CurApp.CurClient.FHSplit == "" && CoreApp.Current.CurrentLotteryInfo.NumberStringLen == 1)
                        {
                            for (int i = startIndex; i < endIndex; i++)
                            {
                                sb.Append(groupNumbers[i].ToSplitString(CoreApp.CurApp.CurClient.FHSplit));
                                sb.Append(" ");
                            }
                        }
                        else
                        {
                            for (int i = startIndex; i < endIndex; i++)
                            {
                                sb.Append(groupNumbers[i].ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.CurApp.CurClient.FHSplit));
                                sb.Append("\r\n");
                            }
                        }
                    }
                    else if (CoreApp.CurApp.CurClient.ZHSplit == "" && CoreApp.Current.CurrentLotteryInfo.NumberStringLen == 1)
                    {
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            sb.Append(groupNumbers[i].ToSplitString(CoreApp.CurApp.CurClient.ZHSplit));
                            sb.Append(" ");
                        }
                    }
                    else
                    {
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            sb.Append(groupNumbers[i].ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.CurApp.CurClient.ZHSplit));
                            sb.Append("\r\n");
                        }
                    }
                }
            }

            return sb;
        }

        /// <summary>
        /// 页码事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageController_Result_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Redraws the text box for the page the controller now shows.
            ShowGroupData();
        }

        /// <summary>
        /// 显示当前页的数据，每页显示1000条。
        /// </summary>
        void ShowGroupData()
        {
            // _groupNumbers must be non-null here, because it is read without a check.
            if (_groupNumbers.Count > 0)
            {
                // Page p covers items (p-1)*1000 up to p*1000, cut at the end of the list. For
                // example, 2500 items on page 3 give items 2000 to 2500.
                int startIndex = (PageController_Result.CurrentPage - 1) * 1000;
                int endIndex = _groupNumbers.Count < (startIndex + 1000) ? _groupNumbers.Count : startIndex + 1000;

                StringBuilder contents = GetGroupData(this.GroupNumbers, startIndex, endIndex, this.CurrentPlayType);

                this.TextBox_GroupResult.Foreground = Brushes.Black;
                this.TextBox_GroupResult.Text = contents.ToString();
            }
            else
            {
                // Gray placeholder text marks an empty result; the black foreground above restores
                // normal text for a later non-empty one.
                this.TextBox_GroupResult.Foreground = Brushes.Gray;
                this.TextBox_GroupResult.Text = "没有符合过滤条件的组号...";
            }
        }

        /// <summary>
        /// 根据指定的组号表达式进行组号，如果组号成功返回成功否则返回失败。
        /// </summary>
        /// <param name="groupExpression"></param>
        /// <returns></returns>
        public ObjectResult BeginGroup(string groupExpression, List<List<byte>> basicData = null)
        {
            try
            {
                // Clears the previous run's flag first, so the flag object the earlier engine call
                // received now reads false.
                _isRunning.Data = false;

                DataVariable[] variables;

                // The lock serialises setup with other runs and with the two conversions, which
                // hold the same lock while they scan.
                lock (this)
                {
                    variables = CoreApp.CurApp.CurClient.NormManager.NewBasicNormVariables();

                    LotteryData prevData = null;
                    // Each variable is seeded with value 0 and, when the data source has rows, the
                    // matching entry of the latest row as its previous vector. Variables and row
                    // entries are paired by index, so the row must have at least as many entries
                    // as there are variables.
                    if (CoreApp.CurApp.CurClient.DataManager.DataSource != null && CoreApp.CurApp.CurClient.DataManager.DataSource.Count != 0)
                    {
                        prevData = CoreApp.CurApp.CurClient.DataManager.DataSource[CoreApp.CurApp.CurClient.DataManager.DataSource.Count - 1];
                    }

                    for (int i = 0; i < variables.Length; i++)
                    {
                        variables[i].Data = new DataVector() { Value = 0.0f, PrevDataVector = prevData == null ? null : prevData.Data[i] };
                    }

                    // Any exception from here on is caught below and returned as Result -1 with
                    // its message.
                    NumberFunction function = NumberFunction.CreateFunction(groupExpression, variables, CoreApp.CurApp.CurClient.NormManager.GetAllNormMetaData(), null);

                    // Each run gets a flag of its own, so a completion of an earlier run is ignored.
                    _isRunning = new BasicDataObject<bool>() { Data = true };

                    // BeginExecGroup fires synchronously, inside the lock, before the engine
                    // starts.
                    if (BeginExecGroup != null)
                    {
                        BeginExecGroup(this, new EventArgs());
                    }

                    if (_groupDataEngine == null)
                    {
                        _groupDataEngine = AppLinker.Current.GetGroupDataEngine();
                    }

                    // NewRunCallback is created after the flag is replaced, so the callback binds
                    // to this run. The basicData overload is used only when starting data is
                    // supplied.
                    if (basicData == null)
                    {
                        _groupDataEngine.ExecGroup(function, variables, this.CurrentPlayType, _isRunning, NewRunCallback());
                    }
                    else
                    {
                        _groupDataEngine.ExecGroup(function, variables, this.CurrentPlayType, _isRunning, NewRunCallback(), basicData);
                    }

                }
            }
            catch (Exception ex)
            {
                return new ObjectResult() { Result = -1, Remarks = ex.Message };
            }

            // Result 1 means the run was started. The groups arrive later through the callback and
            // ExecGroupCompleted.
            return new ObjectResult() { Result = 1 };
        }
        /// <summary>
        /// 根据指定的组号表达式进行组号，如果组号成功返回成功否则返回失败。
        /// </summary>
        /// <param name="groupExpression"></param>
        /// <returns></returns>
        public ObjectResult BeginGroup2(string groupExpression, List<List<byte>> basicData = null)
        {
            try
            {
                // Same steps as BeginGroup but with its own directly constructed engine. Both
                // methods share _isRunning, so starting either one supersedes a run begun by the
                // other.
                _isRunning.Data = false;

                DataVariable[] variables;

                lock (this)
                {
                    variables = CoreApp.CurApp.CurClient.NormManager.NewBasicNormVariables();

                    LotteryData prevData = null;
                    if (CoreApp.CurApp.CurClient.DataManager.DataSource != null && CoreApp.CurApp.CurClient.DataManager.DataSource.Count != 0)
                    {
                        prevData = CoreApp.CurApp.CurClient.DataManager.DataSource[CoreApp.CurApp.CurClient.DataManager.DataSource.Count - 1];
                    }

                    for (int i = 0; i < variables.Length; i++)
                    {
                        variables[i].Data = new DataVector() { Value = 0.0f, PrevDataVector = prevData == null ? null : prevData.Data[i] };
                    }

                    NumberFunction function = NumberFunction.CreateFunction(groupExpression, variables, CoreApp.CurApp.CurClient.NormManager.GetAllNormMetaData(), null);

                    // A new flag for this run, which the callback created below captures.
                    _isRunning = new BasicDataObject<bool>() { Data = true };

                    if (BeginExecGroup != null)
                    {
                        BeginExecGroup(this, new EventArgs());
                    }

                    if (_groupDataEngine2 == null)
                    {
                        _groupDataEngine2 = new GroupDataEngineBase();
                    }

                    if (basicData == null)
                    {
                        _groupDataEngine2.ExecGroup(function, variables, this.CurrentPlayType, _isRunning, NewRunCallback());
                    }
                    else
                    {
                        _groupDataEngine2.ExecGroup(function, variables, this.CurrentPlayType, _isRunning, NewRunCallback(), basicData);
                    }

                }
            }
            catch (Exception ex)
            {
                return new ObjectResult() { Result = -1, Remarks = ex.Message };
            }

            return new ObjectResult() { Result = 1 };
        }
        /// <summary>
        /// 排序为指定的组号数据，但不包含了重复的数据记录，异步计算，如果没有数据则不会异步。指定结果事件侦听器。
        /// </summary>
        /// <param name="action"></param>
        public void ZhiZhuanZuAsync(Action<List<List<byte>>> action)
        {
            // With no data, the action runs at once on the calling thread with the current list,
            // which may be null, and no worker starts.
            if (this.GroupNumbers == null || this.GroupNumbers.Count == 0)
            {
                if (action != null)
                {
                    action(this.GroupNumbers);
                }
                return;
            }

            //定义异步工作线程。
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                // The control's lock is held for the whole scan, so BeginGroup and BeginGroup2
                // wait until the conversion has been queued.
                lock (this)
                {
                    bool hasMore = false;

                    // Captures the list being converted so the dispatcher step can tell whether it
                    // was replaced meanwhile.
                    List<List<byte>> newList = this.GroupNumbers;
                    List<List<byte>> groupData = new List<List<byte>>();

                    foreach (var item in newList)
                    {
                        // Stops once 100000 distinct groups are kept. hasMore is set only if
                        // another input group remains, so exactly 100000 groups raise no message.
                        if (groupData.Count >= 100000)
                        {
                            hasMore = true;
                            break;
                        }

                        // Sorting makes every ordering of the same numbers equal, so [3,1,2] and
                        // [2,3,1] both become [1,2,3] and only the first is kept. The linear
                        // duplicate check makes the scan quadratic in the number of kept groups.
                        List<byte> dataItem = item.OrderBy(x => x).ToList();
                        if (!ContainGroupDatItem(groupData, dataItem))
                        {
                            groupData.Add(dataItem);
                        }
                    }

                    // The list is replaced on the UI thread through the dispatcher, and only if no
                    // newer result has replaced the converted list meanwhile.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ReferenceEquals(_groupNumbers, newList))
                        {
                            _groupNumbers = groupData;
                        }

                        if (hasMore == true)
                        {
                            RGBMessageBox.Show("组号数据已超过100000条，软件只显示100000条组号数据！", "信息提示", Window.GetWindow(this), RGBMesType.Exclamation);
                        }

                        // A ceiling division gives the page count, so 2500 groups give 3 pages and
                        // 0 give 0. Paging, the redraw and the action use whatever list is
                        // current, even when the converted one was discarded above.
                        PageController_Result.PageCount = (_groupNumbers.Count + 999) / 1000;
                        ShowGroupData();

                        if (action != null)
                        {
                            action(_groupNumbers);
                        }
                    }));


                }
            };

            worker.RunWorkerAsync();

        }
        /// <summary>
        /// 把组号数据转为直选数据并异步计算，但不包含了重复的数据记录，如果没有数据则不会异步。指定结果事件侦听器。
        /// </summary>
        /// <param name="action"></param>
        public void ZuZhuanZhiAsync(Action<List<List<byte>>> action)
        {
            // Same empty-input shortcut as ZhiZhuanZuAsync.
            if (this.GroupNumbers == null || this.GroupNumbers.Count == 0)
            {
                if (action != null)
                {
                    action(this.GroupNumbers);
                }
                return;
            }

            //定义异步工作线程。
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {

                // Same lock as the other conversion and the run setup.
                lock (this)
                {
                    bool hasMore = false;

                    List<List<byte>> newList = this.GroupNumbers;
                    List<List<byte>> groupData = new List<List<byte>>();

                    foreach (var item in newList)
                    {
                        // An input group already produced as an ordering of an earlier group is
                        // skipped, so groups holding the same numbers expand only once.
                        if (ContainGroupDatItem(groupData, item))
                        {
                            continue;
                        }

                        List<List<byte>> data = new List<List<byte>>();

                        // Expands the group into its distinct orderings, so [1,1,2] gives [1,1,2],
                        // [1,2,1] and [2,1,1]. The swaps leave the input group as it was.
                        GetZhiXuanData(item, data, 0, item.Count - 1);

                        //解决组号数据时卡死的问题。
                        if (groupData.Count + data.Count >= 100000)
                        {
                            hasMore = true;
                            break;
                        }

                        groupData.AddRange(data);
                    }

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Same replacement check, paging, redraw and action as in ZhiZhuanZuAsync.
                        if (ReferenceEquals(_groupNumbers, newList))
                        {
                            _groupNumbers = groupData;
                        }

                        if (hasMore == true)
                        {
                            RGBMessageBox.Show("组号数据已超过100000条，软件只显示100000条组号数据！", "信息提示", Window.GetWindow(this), RGBMesType.Exclamation);
                        }

                        PageController_Result.PageCount = (_groupNumbers.Count + 999) / 1000;
                        ShowGroupData();


                        if (action != null)
                        {
                            action(_groupNumbers);
                        }
                    }));
                }
            };

            worker.RunWorkerAsync();

        }
        /// <summary>
        /// 获取组号数据的所有直选数据。
        /// </summary>
        /// <param name="lsArray"></param>
        /// <param name="newList"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        void GetZhiXuanData(List<byte> lsArray, List<List<byte>> newList, int begin, int end)
        {
            // Recursive swap permutation: positions before begin stay fixed, each candidate for
            // begin is swapped in, the rest is permuted, and the swap is undone. When begin equals
            // end, positions 0 to end form one ordering, added only if newList lacks it, so
            // repeated values yield no copies. [1,2] yields [1,2] then [2,1]. An empty list (end
            // -1) adds nothing.
            if (begin == end)
            {
                List<byte> dataItem = new List<byte>(lsArray.Count);
                for (int i = 0; i <= end; i++)
                {
                    dataItem.Add(lsArray[i]);
                }

                if (!ContainGroupDatItem(newList, dataItem))
                {
                    newList.Add(dataItem);
                }
            }

            // At a leaf this loop still runs once, but its recursive call has begin past end and
            // adds nothing, which ends the recursion.
            for (int i = begin; i <= end; i++)
            {
                Swap(lsArray, begin, i);

                GetZhiXuanData(lsArray, newList, begin + 1, end);

                Swap(lsArray, begin, i);
            }
        }
        /// <summary>
        /// 交换数组中的两个值。
        /// </summary>
        /// <param name="lsArray"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        void Swap(List<byte> lsArray, int x, int y)
        {
            byte temp = lsArray[x];
            lsArray[x] = lsArray[y];
            lsArray[y] = temp;
        }
        /// <summary>
        /// 检查组号数据集中是否存在指定的条目。
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="newItem"></param>
        /// <returns></returns>
        bool ContainGroupDatItem(List<List<byte>> dataSource, List<byte> newItem)
        {
            // Linear scan that compares the first item.Count positions of each stored list with
            // newItem. Lengths are not compared, so all lists are expected to share one length. An
            // empty dataSource gives false.
            foreach (var item in dataSource)
            {
                bool isEqual = true;
                for (int i = 0; i < item.Count; i++)
                {
                    if (item[i] != newItem[i])
                    {
                        isEqual = false;
                        break;
                    }
                }

                if (isEqual == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 复制当前组号数据。
        /// </summary>
        public void CopyGroupData()
        {
            // Formats every stored group, not just the current page.
            string data = GetGroupData();

            if (String.IsNullOrEmpty(data))
            {
                RGBMessageBox.Show("没有任何数据！", "信息提示");
                return;
            }

            try
            {
                // Windows Forms clipboard call with copy set to true, so the text stays after the
                // application exits. It retries up to 3 times, 100 ms apart, while the clipboard
                // is busy; if it still fails, it throws and the warning below is shown.
                System.Windows.Forms.Clipboard.SetDataObject(data, true, 3, 100);
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n" + ex.Message, "信息提示", null, RGBMesType.Warnning);
                return;
            }
        }

        /// <summary>
        /// 获取当前组号数据。
        /// </summary>
        /// <returns></returns>
        public string GetGroupData()
        {
            // Missing or empty data gives an empty string, which CopyGroupData and ExportGroupData
            // treat as no data.
            var groupNumbers = this.GroupNumbers;
            if (groupNumbers == null || groupNumbers.Count == 0)
                return "";

            // The whole list, from 0 up to Count.
            int startIndex = 0, endIndex = groupNumbers.Count;
            StringBuilder sb = GetGroupData(this.GroupNumbers, startIndex, endIndex, this.CurrentPlayType);
            return sb.ToString();
        }

        /// <summary>
        /// 导出当前组号数据。
        /// </summary>
        public void ExportGroupData()
        {
            // Suggests a file name built from the application name and offers only text files.
            // Nothing is written if the dialog is cancelled.
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog()
            {
                FileName = CoreApp.Current.AppName + "_组号数据",
                Filter = "文本文档(*.txt)|*.txt"
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExportGroupData(dlg.FileName);
            }
        }
        /// <summary>
        /// 导出指定路径的组号数据。
        /// </summary>
        /// <param name="path"></param>
        public void ExportGroupData(string path)
        {
            string data = GetGroupData();

            if (String.IsNullOrEmpty(data))
            {
                RGBMessageBox.Show("没有任何数据！", "信息提示");
                return;
            }

            // StreamWriter(path) creates or overwrites the file and writes UTF-8. I/O errors are
            // not caught here and reach the caller.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path))
            {
                sw.Write(data);
            }
        }

        /// <summary>
        /// Creates a completion callback bound to the current run's flag.
        /// </summary>
        private Action<List<List<byte>>, bool> NewRunCallback()
        {
            // Captures the flag that is current when the callback is created. When the callback
            // fires, it forwards the completion only if no newer run has replaced _isRunning, so
            // results of a superseded run are dropped.
            BasicDataObject<bool> runFlag = _isRunning;
            return (groupData, hasMore) =>
            {
                if (ReferenceEquals(runFlag, _isRunning))
                {
                    OnExecGroupCompleted(groupData, hasMore);
                }
            };
        }

        /// <summary>
        /// 当组号完成时触发。
        /// </summary>
        /// <param name="groupData"></param>
        void OnExecGroupCompleted(List<List<byte>> groupData, bool hasMore)
        {
            // Marks this run finished on the flag the engine received.
            _isRunning.Data = false;

            // Work that touches the list and the controls is posted to the dispatcher, so the
            // engine can call back from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _groupNumbers = groupData;

                if (hasMore == true)
                {
                    RGBMessageBox.Show("组号数据已超过100000条，软件只显示100000条组号数据！", "信息提示", Window.GetWindow(this), RGBMesType.Exclamation);
                }

                // A ceiling division gives one page per 1000 groups, so 1001 groups give 2 pages.
                PageController_Result.PageCount = (_groupNumbers.Count + 999) / 1000;
                ShowGroupData();

                // ExecGroupCompleted fires on the UI thread after the list, paging and text box
                // are updated.
                if (ExecGroupCompleted != null)
                {
                    ExecGroupCompleted(this, new EventArgs());
                }

            }));

        }

       
    }
}
