/*
 * Runs a number-filter expression over every digit combination of the current play type and lets
 * the user page through, convert, copy or export the matching numbers. BeginGroup builds fresh
 * variables and a NumberFunction, then ExecGroup enumerates the combinations on a
 * BackgroundWorker, keeps those the function scores 1.0 and assigns the result to _groupNumbers.
 * ZhiZhuanZuAsync and ZuZhuanZhiAsync rewrite that same list into sorted, deduplicated groups or
 * into their distinct orderings. All three workers run under lock(this) and hand page count, text
 * box updates and callbacks back through the Dispatcher, with results capped at MaxGroupDataCount.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using Clipboard = System.Windows.Clipboard;

using ZalvaNex;
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;
using ZalvaNex.WinAPI;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 组号数据控件
    /// </summary>
    public partial class GroupDataComponent : UserControl
    {
        /// <summary>
        /// Numbers shown per page; the page count is the ceiling of result count over this, e.g.
        /// 2500 results give (2500 + 999) / 1000 = 3 pages.
        /// </summary>
        private const int TextBoxContentLen = 1000;
        /// <summary>
        /// Upper bound on any result list; each worker stops adding once it is reached and shows a
        /// notice after the UI update.
        /// </summary>
        private const int MaxGroupDataCount = 100000;

        /// <summary>
        /// 组号更过滤条件注册事件
        /// </summary>
        public event EventHandler BeginExecGroup;

        /// <summary>
        /// 组号更过滤条件结束事件
        /// </summary>
        public event EventHandler ExecGroupCompleted;

        /// <summary>
        /// Set by the worker when its enumeration starts; BeginGroup clears it so a run in progress
        /// returns at its next loop step.
        /// </summary>
        bool _isRuning;
        /// <summary>
        /// Variables bound into the current NumberFunction; the worker compares its captured copy
        /// with this field to detect that a newer BeginGroup replaced it, and nulls it after a full
        /// run.
        /// </summary>
        DataVariable[] _variables;
        /// <summary>
        /// Each entry holds one digit per position; read by paging, copy, export and both
        /// conversions, and null until a first run completes.
        /// </summary>
        List<List<byte>> _groupNumbers;

        /// <summary>
        /// 组号数据控件构造函数
        /// </summary>
        public GroupDataComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取执行组号表达式之后的组号结果数据集
        /// </summary>
        public List<List<byte>> GroupNumbers
        {
            // Returns the field's list itself, so a caller holding it keeps that list after a
            // later run assigns a new one.
            get { return _groupNumbers; }
        }

        private void PageController_Result_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Rebuilds the text box from the page the controller now points at.
            ShowGroupData();
        }

        /// <summary>
        /// 根据当前的页码显示对应的组号数据
        /// </summary>
        private void ShowGroupData()
        {
            if (_groupNumbers.Count != 0)
            {
                // Pages are 1-based: page 3 covers indexes 2000 up to, but not including, the
                // smaller of Count and 3000.
                int begin = (this.PageController_Result.CurrentPage - 1) * TextBoxContentLen;
                int end = _groupNumbers.Count < begin + TextBoxContentLen ? _groupNumbers.Count : begin + TextBoxContentLen;
                StringBuilder sbResult = new StringBuilder();
                for (int i = begin; i < end; i++)
                {
                    // With NumberStringLen above 1 each item gets its own line via
                    // ToSplitNumberString; otherwise items are joined with ToSplitString and
                    // separated by spaces on one line.
                    if (CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberStringLen > 1)
                    {
                        sbResult.Append(_groupNumbers[i].ToSplitNumberString(CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberStringLen, " "));
                        sbResult.Append("\r\n");
                    }
                    else
                    {
                        sbResult.Append(_groupNumbers[i].ToSplitString(""));
                        sbResult.Append(" ");
                    }
                }
                this.TextBox_GroupResult.Foreground = Brushes.Black;
                this.TextBox_GroupResult.Text = sbResult.ToString();
                return;
            }
            // Empty results show a grey placeholder instead of numbers.
            this.TextBox_GroupResult.Foreground = Brushes.Gray;
            this.TextBox_GroupResult.Text = "没有符合过滤条件的组号...";
        }

        /// <summary>
        /// 开始执行组号表达式
        /// </summary>
        /// <param name="groupExpression">组号表达式</param>
        public ObjectResult BeginGroup(string groupExpression)
        {
            try
            {
                // Cleared before taking the lock: a running ExecGroup worker holds lock(this) for
                // its whole loop, so without this the lock below would wait until that run
                // enumerated everything.
                _isRuning = false;
                lock (this)
                {
                    // A new array every call, which also lets an already queued worker see that
                    // its variables are no longer current.
                    _variables = CoreClient.Current.NormManager.NewBasicNormVariables();

                    LotteryData preData = null;
                    if (CoreClient.Current.DataManager.DataSource != null && CoreClient.Current.DataManager.DataSource.Count > 0)
                    {
                        // The latest record supplies previous-period values; with no data every
                        // PrevDataVector stays null.
                        preData = CoreClient.Current.DataManager.DataSource[CoreClient.Current.DataManager.DataSource.Count - 1];
                    }

                    for (int i = 0; i < _variables.Length; i++)
                    {
                        // Value starts at 0 and is overwritten per combination in ExecGroup;
                        // PrevDataVector takes preData.Data at the same index, so the record's
                        // vectors must line up with the variables.
                        _variables[i].Data = new DataVector { Value = 0, PrevDataVector = preData == null ? null : preData.Data[i] };
                    }

                    // Building the function from an invalid expression throws, which the catch
                    // below turns into a result.
                    NumberFunction function = NumberFunction.CreateFunction(groupExpression, _variables, CoreClient.Current.NormManager.GetAllNormMetaData(), null);

                    ExecGroup(function);

                    // Returned before the worker has produced anything; results arrive later
                    // through ExecGroupCompleted.
                    return new ObjectResult { Result = 1 };
                }
            }
            catch (Exception ex)
            {
                // Any failure yields Result -1 with the exception message instead of throwing to
                // the caller.
                return new ObjectResult { Result = -1, Remarks = ex.Message };
            }
        }

        /// <summary>
        /// 异步执行直选数据转组号的过程
        /// </summary>
        /// <param name="action">执行完成之后的回调，回调参数为转组号之后的数据</param>
        public void ZhiZhuanZuAsync(Action<List<List<byte>>> action)
        {
            // Null or empty results skip the worker and pass the same value straight to the
            // callback on the calling thread.
            if (GroupNumbers == null || GroupNumbers.Count == 0)
            {
                if (action != null)
                {
                    action(GroupNumbers);
                }
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ex) =>
            {
                // The lock keeps this from overlapping with ExecGroup or the other conversion
                // while the list is read and replaced.
                lock (this)
                {
                    bool hasMore = false;
                    List<List<byte>> prevItemSource = GroupNumbers;
                    List<List<byte>> newItemSource = new List<List<byte>>();
                    for (int i = 0; i < prevItemSource.Count; i++)
                    {
                        if (newItemSource.Count >= MaxGroupDataCount)
                        {
                            hasMore = true;
                            break;
                        }

                        List<byte> prevItemArray = prevItemSource[i];

                        // Sorting ascending makes every ordering of the same digits identical,
                        // e.g. 3,1,2 and 2,3,1 both become 1,2,3, so the check below keeps only
                        // one.
                        List<byte> list1 = prevItemArray.OrderBy(x => x).ToList();

                        // Linear scan of everything kept so far, so this loop grows quadratically
                        // with the number of groups.
                        if (!this.ContainGroupDatItem(newItemSource, list1))
                        {
                            newItemSource.Add(list1);
                        }
                    }

                    // The new list replaces the old one, which callers still holding it keep.
                    _groupNumbers = newItemSource;

                    // Controls may only be touched on the dispatcher thread, so the notice,
                    // paging, display and callback are queued there.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (hasMore)
                        {
                            RGBMessageBox.Show("组号数据已超过" + MaxGroupDataCount + "条，软件只显示" + MaxGroupDataCount + "条组号数据！", "信息提示",
                               Window.GetWindow(this), RGBMesType.Information, RGBMesButtons.OK);
                        }
                        // Integer ceiling of Count over the page size; an empty list gives 0
                        // pages.
                        PageController_Result.PageCount = (_groupNumbers.Count + TextBoxContentLen - 1) / TextBoxContentLen;

                        this.ShowGroupData();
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
        /// 异步执行组号数据转直选的过程
        /// </summary>
        /// <param name="action">执行完成之后的回调，回调参数为转直选之后的数据</param>
        public void ZuZhuanZhiAsync(Action<List<List<byte>>> action)
        {
            if (GroupNumbers == null || GroupNumbers.Count == 0)
            {
                if (action != null)
                {
                    action(GroupNumbers);
                }
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ex) =>
            {
                lock (this)
                {
                    bool hasMore = false;
                    List<List<byte>> prevItemSource = GroupNumbers;

                    List<List<byte>> newItemSource = new List<List<byte>>();

                    List<List<byte>> outputSource;

                    for (int i = 0; i < prevItemSource.Count; i++)
                    {
                        List<byte> prevItemArray = prevItemSource[i];

                        // An item equal to an ordering already produced from an earlier group has
                        // all its orderings present too, so expanding it again is skipped.
                        if (this.ContainGroupDatItem(newItemSource, prevItemArray))
                        {
                            continue;
                        }

                        outputSource = new List<List<byte>>();
                        // Permutes the item in place and restores it, collecting its distinct
                        // orderings into outputSource.
                        this.GetZhiXuanData(prevItemArray, outputSource, 0, prevItemArray.Count - 1);

                        // A group's orderings are added all or none: if they would bring the total
                        // to the cap or past it, the loop stops before adding them, so the result
                        // stays below MaxGroupDataCount.
                        if ((newItemSource.Count + outputSource.Count) >= MaxGroupDataCount)
                        {
                            hasMore = true;
                            break;
                        }

                        newItemSource.AddRange(outputSource);
                    }

                    _groupNumbers = newItemSource;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (hasMore)
                        {
                            RGBMessageBox.Show("组号数据已超过" + MaxGroupDataCount + "条，软件只显示" + MaxGroupDataCount + "条组号数据！", "信息提示",
                               Window.GetWindow(this), RGBMesType.Information, RGBMesButtons.OK);
                        }
                        PageController_Result.PageCount = (_groupNumbers.Count + TextBoxContentLen - 1) / TextBoxContentLen;

                        this.ShowGroupData();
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
        /// Generates every distinct ordering of lsArray[0..end] by swapping each candidate into
        /// position begin and recursing on the rest, then undoing the swap so lsArray ends as it
        /// started. For 1,1,2 the six swap orders give 112, 121 and 211 twice each, and the
        /// containment check keeps three.
        /// </summary>
        private void GetZhiXuanData(List<byte> lsArray, List<List<byte>> newList, int begin, int end)
        {
            // All positions are fixed, so the current arrangement is copied out.
            if (begin == end)
            {
                List<byte> list = new List<byte>(lsArray.Count);

                for (int k = 0; k <= end; k++)
                {
                    list.Add(lsArray[k]);
                }

                if (!this.ContainGroupDatItem(newList, list))
                {
                    newList.Add(list);
                }
            }
            // When begin equals end this runs once with a no-op swap, and the nested call gets
            // begin past end, where neither branch does anything.
            for (int i = begin; i <= end; i++)
            {
                this.Swap(lsArray, begin, i);

                this.GetZhiXuanData(lsArray, newList, begin + 1, end);

                this.Swap(lsArray, begin, i);
            }
        }

        private void Swap(List<byte> lsArray, int x, int y)
        {
            byte tmp = lsArray[x];
            lsArray[x] = lsArray[y];
            lsArray[y] = tmp;
        }

        /// <summary>
        /// Compares element by element over each stored item's length and returns false for an
        /// empty source; newItem must be at least as long as every stored item.
        /// </summary>
        private bool ContainGroupDatItem(List<List<byte>> dataSource, List<byte> newItem)
        {
            foreach (var item in dataSource)
            {
                bool find = true;
                for (int i = 0; i < item.Count; i++)
                {
                    if (item[i] != newItem[i])
                    {
                        find = false;
                        break;
                    }
                }
                if (find)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 将组号数据复制到剪贴板
        /// </summary>
        public void CopyGroupData()
        {
            // GetGroupData returns an empty string for both null and empty results, so this one
            // check covers both.
            string groupData = GetGroupData();
            if (String.IsNullOrEmpty(groupData))
            {
                RGBMessageBox.Show("没有任何数据！", "信息提示");
                return;
            }
            Clipboard.SetText(GetGroupData());
        }

        /// <summary>
        /// 获取组号数据
        /// </summary>
        public string GetGroupData()
        {
            StringBuilder sb = new StringBuilder();
            // Reads the field once so a worker replacing the list midway does not change what is
            // written.
            var cacheData = GroupNumbers;
            if (cacheData != null && cacheData.Count != 0)
            {
                // Unlike ShowGroupData this covers the whole list and puts each item on its own
                // line in both formats.
                int begin = 0;
                int end = cacheData.Count;
                if (CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberStringLen > 1)
                {
                    for (int i = begin; i < end; i++)
                    {
                        sb.Append(cacheData[i].ToSplitNumberString(CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberStringLen, " "));
                        sb.Append("\r\n");
                    }
                }
                else
                {
                    for (int i = begin; i < end; i++)
                    {
                        sb.Append(cacheData[i].ToSplitString(""));
                        sb.Append("\r\n");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 导出显示的组号数据
        /// </summary>
        public void ExportGroupData()
        {
            // Suggests a file name from the application name and limits the dialog to .txt files.
            SaveFileDialog sfd = new SaveFileDialog() { FileName = Properties.Resources.AppName + "_组号数据", Filter = "文本文档(*.txt)|*.txt" };
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                this.ExportGroupData(sfd.FileName);
            }
        }

        /// <summary>
        /// 导出组号数据到指定文件
        /// </summary>
        public void ExportGroupData(string path)
        {
            string groupData = GetGroupData();
            if (String.IsNullOrEmpty(groupData))
            {
                RGBMessageBox.Show("没有任何数据！", "信息提示");
                return;
            }
            // StreamWriter overwrites any existing file at path; the using block flushes and
            // closes it.
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.Write(groupData);
            }
        }

        private void ExecGroup(NumberFunction function)
        {
            if (function == null)
            {
                return;
            }

            // Captured so the worker can tell whether another BeginGroup has since replaced
            // _variables.
            DataVariable[] variables = _variables;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ex) =>
            {
                lock (this)
                {
                    // A later BeginGroup built other variables before this run took the lock, so
                    // this run is replaced and stops.
                    if (variables != _variables)
                    {
                        return;
                    }
                    _isRuning = true;
                    bool hasMore = false;
                    // Indexes into _variables for the positions this play type uses; the j-th
                    // decoded digit is written to _variables[list[j]].
                    List<int> list = CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs;
                    // The shown list is replaced once the run ends, not filled under the reader.
                    List<List<byte>> groupNumbers = new List<List<byte>>();

                    List<List<int>> dataMap = this.InitDataMap();
                    List<int> dataIndexUnit = this.InitDataIndexUnit();
                    byte[] numberArray = new byte[dataIndexUnit.Count];
                    // 10 to the power of the position count, e.g. 1000 for three positions,
                    // enumerated as i = 0..999.
                    int count = (int)Math.Pow(10, list.Count);
                    for (int i = 0; i < count; i++)
                    {
                        // Ending here leaves _groupNumbers unchanged and fires no
                        // ExecGroupCompleted for the abandoned run.
                        if (!_isRuning)
                        {
                            return;
                        }

                        int value = i;
                        for (int j = 0; j < numberArray.Length; j++)
                        {
                            // Decodes i with descending powers of ten: for 357 with units 100, 10,
                            // 1 this gives 3, then 57 gives 5, then 7 gives 7; dataMap maps each
                            // digit to itself.
                            numberArray[j] = (byte)dataMap[j][value / dataIndexUnit[j]];
                            _variables[list[j]].Data.Value = numberArray[j];
                            value = value % dataIndexUnit[j];
                        }
                        // A combination matches only when the expression returns exactly 1.0.
                        if (function.GetData() == 1.0f)
                        {
                            if (groupNumbers.Count >= MaxGroupDataCount)
                            {
                                // Reset before breaking so the function's state is cleared as on
                                // every other iteration.
                                function.ResetData();
                                hasMore = true;
                                break;
                            }
                            // ToList copies the shared buffer, which the next iteration
                            // overwrites.
                            groupNumbers.Add(numberArray.ToList());
                        }
                        function.ResetData();
                    }

                    // Marks the variables as used up; the next BeginGroup creates new ones.
                    _variables = null;
                    _isRuning = false;
                    _groupNumbers = groupNumbers;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (hasMore)
                        {
                            RGBMessageBox.Show("组号数据已超过" + MaxGroupDataCount + "条，软件只显示" + MaxGroupDataCount + "条组号数据！", "信息提示",
                               Window.GetWindow(this), RGBMesType.Information, RGBMesButtons.OK);
                        }
                        PageController_Result.PageCount = (_groupNumbers.Count + TextBoxContentLen - 1) / TextBoxContentLen;

                        this.ShowGroupData();

                        if (ExecGroupCompleted != null)
                        {
                            ExecGroupCompleted(this, new EventArgs());
                        }
                    }));
                }
            };

            // Raised synchronously on the caller's thread before the worker starts; because
            // BeginGroup still holds the lock, the worker cannot start its loop until BeginGroup
            // returns.
            if (BeginExecGroup != null)
            {
                BeginExecGroup(this, new EventArgs());
            }
            worker.RunWorkerAsync();

        }

        /// <summary>
        /// One list of the digits 0 to 9 per position; index equals value, so decoded digits pass
        /// through unchanged.
        /// </summary>
        private List<List<int>> InitDataMap()
        {
            List<int> indexs = CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs;

            List<List<int>> list = new List<List<int>>(indexs.Count);
            for (int i = 0; i < indexs.Count; i++)
            {
                List<int> tmpList = new List<int>(10);
                for (int j = 0; j < 10; j++)
                {
                    tmpList.Add(j);
                }
                list.Add(tmpList);
            }
            return list;
        }

        /// <summary>
        /// Powers of ten from highest to lowest, one per position: three positions give 100, 10, 1.
        /// </summary>
        private List<int> InitDataIndexUnit()
        {
            List<int> list = new List<int>(CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Count);
            for (int i = CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Count - 1; i > -1; i--)
            {
                list.Add((int)Math.Pow(10, i));
            }
            return list;
        }
    }
}
