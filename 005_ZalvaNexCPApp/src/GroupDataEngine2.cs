/*
 * Enumerates candidate number sets for the current lottery's play type and keeps each one for
 * which a formula evaluates to exactly 1. ExecGroup picks one of four generators from the
 * lottery's arrangement. Each generator runs on a BackgroundWorker: it writes the candidate's slot
 * values into the formula's variables, evaluates the formula, collects the matches and hands them
 * to the callback. The generators differ only in how the next candidate is produced: odometer
 * order over every slot's range, no value repeated across slots, non-decreasing values within each
 * group of slots, or strictly increasing values within each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaNex.CP;
using ZalvaNex.DataEngine;
using System.ComponentModel;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 组生成（清除前面记录）
    /// 数据组分配成功后，生成数据
    /// </summary>
    public class GroupDataEngine2 : GroupDataEngineBase
    {
        /// <summary>
        /// 执行组组生成
        /// </summary>
        /// <param name="function">函数</param>
        /// <param name="variables">函数参数列表</param>
        /// <param name="playType">玩法</param>
        /// <param name="isRunning">进度指示器-是否手动结束</param>
        /// <param name="callBack">动作完成后回调函数</param>
        public override void ExecGroup(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Only the current lottery's arrangement chooses the generator. An arrangement outside
            // the four handled cases starts no worker, and the callback is then never called.
            var curLottery = ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo;
            switch (curLottery.Arrangement)
            {
                case LotteryArrangement.无序号码:
                    {
                        ExecGroup_0(function, variables, playType, isRunning, callBack);
                        break;
                    }
                case LotteryArrangement.无序重号:
                    {
                        ExecGroup_1(function, variables, playType, isRunning, callBack);
                        break;
                    }
                case LotteryArrangement.有序不重:
                    {
                        ExecGroup_2(function, variables, playType, isRunning, callBack);
                        break;
                    }
                case LotteryArrangement.有序重号:
                    {
                        ExecGroup_3(function, variables, playType, isRunning, callBack);
                        break;
                    }
            }
        }

        /// <summary>
        /// Visits every combination of slot values, each slot running independently from its
        /// MinValue to its MaxValue. A play type of 3 slots over 0..9 therefore yields 1000
        /// candidates. The work runs on a BackgroundWorker thread, and the callback is invoked on
        /// that same thread.
        /// </summary>
        private void ExecGroup_0(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += (s, ex) =>
            {
                // All four generators lock on this engine, so runs started on the same instance
                // execute one after another rather than overlapping.
                lock (this)
                {
                    bool moreResultFlag = false;//更多结果，再此基础上增加一位的情况
                    List<List<byte>> groupResult = new List<List<byte>>();
                    // Slot k of data belongs to the play type's k-th number index, so data has the
                    // same length and order as NumberIndexs.
                    List<int> numberIndexs = playType.NumberIndexs;
                    List<NumberDuring> dataMap = this.InitDataMap_0(playType);
                    byte[] data = this.InitDataItem_0(dataMap);
                    //生成数据
                    do
                    {
                        // This is checked before each candidate. When isRunning is cleared, the
                        // worker returns without calling the callback, and the matches gathered so
                        // far are dropped.
                        if (!isRunning.Data)
                        {
                            return;
                        }

                        //将数据赋给函数参数
                        for (int k = 0; k < numberIndexs.Count; k++)
                        {
                            // Each slot value is copied into the formula variable at the matching
                            // number index before the formula is evaluated.
                            variables[numberIndexs[k]].Data.Value = (float)data[k];
                        }

                        // Only an exact result of 1 counts as a match. ResetData is called after
                        // every evaluation, matched or not, and also on the break path.
                        if (function.GetData() == 1f)
                        {
                            // With 100000 matches already held, the next match is not stored.
                            // Instead it sets moreResultFlag and stops the walk, so the callback
                            // receives at most 100000 sets and learns that more exist.
                            if ((groupResult.Count) >= 100000)
                            {
                                function.ResetData();
                                moreResultFlag = true;
                                break;
                            }
                            else
                            {
                                // ToList takes a copy of the current values, because data is
                                // overwritten in place by the next step.
                                groupResult.Add(data.ToList());
                            }
                        }
                        function.ResetData();
                    }
                    while (GoNextData_0(dataMap, data));
                    // Called inside the lock on the worker thread, once the walk is exhausted or
                    // the cap is hit.
                    callBack(groupResult, moreResultFlag);
                }
            };
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// 初始化数据映射数据
        /// </summary>
        private List<NumberDuring> InitDataMap_0(LotteryPlayType playType)
        {
            // NumberDuring takes the maximum first and the minimum second. Both values are cast to
            // byte, so anything above 255 wraps.
            List<NumberDuring> dataMap = new List<NumberDuring>(playType.NumberIndexs.Count);
            foreach (int ind in playType.NumberIndexs)
            {
                // NumberInfos is indexed by the play type's number index, giving each slot its own
                // value range.
                LotteryNumberInfo numInfo = ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberInfos[ind];
                dataMap.Add(new NumberDuring((byte)numInfo.MaxValue, (byte)numInfo.MinValue));
            }
            return dataMap;
        }

        private byte[] InitDataItem_0(List<NumberDuring> dataMap)
        {
            // Every slot starts at its own minimum, which is the first candidate in odometer
            // order.
            byte[] data = new byte[dataMap.Count];

            //初始化
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = dataMap[i].MinValue;
            }
            return data;
        }

        /// <summary>
        /// 无序重号_递增次序数据
        /// </summary>
        private bool GoNextData_0(List<NumberDuring> dataMap, byte[] data)
        {
            // Performs an odometer step from the last slot: the first slot found below its maximum
            // rises by one, and every slot after it has just been reset to its minimum. With
            // ranges 0..1 and 0..2, {0,2} resets slot 1 to 0 and raises slot 0, giving {1,0}.
            // After the final candidate all slots wrap to their minimums and false ends the loop.
            for (int i = data.Length - 1; i > -1; i--)
            {
                if (data[i] < dataMap[i].MaxValue)
                {
                    data[i]++;
                    //添加退出准备
                    return true;
                }
                data[i] = dataMap[i].MinValue;
            }
            return false;
        }

        /// <summary>
        /// 1.无序不重 11改为1
        /// </summary>
        /// <param name="function">函数</param>
        /// <param name="variables">函数参数列表</param>
        /// <param name="playType">玩法</param>
        /// <param name="isRunning">进度指示器-是否手动结束</param>
        /// <param name="callBack">动作完成后回调函数</param>
        private void ExecGroup_1(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Uses the same driver as ExecGroup_0, but GoNextData_1 only produces candidates in
            // which no slot repeats a value held by an earlier slot.
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += (s, ex) =>
            {
                lock (this)
                {
                    bool moreResultFlag = false;//更多结果，再此基础上增加一位的情况
                    List<List<byte>> groupResult = new List<List<byte>>();
                    List<int> numberIndexs = playType.NumberIndexs;

                    //将单元格组中存在的号码项个数合并后，重新统计
                    List<NumberDuring> groupDuring = new List<NumberDuring>();
                    // The group entries hold slot positions, not values: MinValue is a group's
                    // first slot in data and MaxValue its last. A lottery with one group makes all
                    // slots one group. Otherwise each group in NumberGroups, in dictionary value
                    // order, claims as many slots as it has numbers in NumberIndexs, and groups
                    // with none are skipped. For example, groups {0,1,2} and {3,4} with
                    // NumberIndexs {0,1,3} give the slot ranges 0..1 and 2..2.
                    if (((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberGroups.Count == 1)
                    {
                        groupDuring.Add(new NumberDuring((byte)(numberIndexs.Count - 1), 0));
                    }
                    else
                    {
                        int sum = 0;//累和工具
                        foreach (List<int> group in ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberGroups.Values)
                        {
                            int beforeSum = sum;

                            foreach (int num in group)
                            {
                                if (numberIndexs.Contains(num))
                                {
                                    sum++;
                                }
                            }

                            if (sum != beforeSum)
                            {
                                groupDuring.Add(new NumberDuring((byte)(sum - 1), (byte)beforeSum));
                            }
                        }
                    }

                    //对于此玩法中所有单元的具体数值取值范围映射表
                    List<NumberDuring> dataMap = this.InitDataMap_1(playType);

                    //用于存储生成数据的数组
                    byte[] data = this.InitDataItem_1(dataMap, groupDuring);

                    //生成数据
                    do
                    {
                        if (!isRunning.Data)
                        {
                            return;
                        }

                        #region 将数据赋给函数参数
                        for (int k = 0; k < numberIndexs.Count; k++)
                        {
                            variables[numberIndexs[k]].Data.Value = (float)data[k];
                        }
                        #endregion

                        #region 判定再添加
                        if (function.GetData() == 1f)
                        {
                            if ((groupResult.Count) >= 100000)
                            {
                                function.ResetData();
                                moreResultFlag = true;
                                break;
                            }
                            else
                            {
                                groupResult.Add(data.ToList());
                            }
                        }
                        function.ResetData();
                        #endregion
                    }
                    while (GoNextData_1(dataMap, data, groupDuring));
                    callBack(groupResult, moreResultFlag);
                }
            };
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// 1.无序不重_生成号码数据
        /// </summary>
        private List<NumberDuring> InitDataMap_1(LotteryPlayType playType)
        {
            List<NumberDuring> dataMap = new List<NumberDuring>(playType.NumberIndexs.Count);
            foreach (int ind in playType.NumberIndexs)
            {
                LotteryNumberInfo numInfo = ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberInfos[ind];
                dataMap.Add(new NumberDuring((byte)numInfo.MaxValue, (byte)numInfo.MinValue));
            }
            return dataMap;
        }

        /// <summary>
        /// 1.无序不重_生成存储数据
        /// </summary>
        private byte[] InitDataItem_1(List<NumberDuring> dataMap, List<NumberDuring> groupDuring)
        {
            byte[] data = new byte[dataMap.Count];

            //初始化
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = dataMap[i].MinValue;
            }

            // After the minimums are set, each group's slots are moved to the first values not
            // held by any earlier slot, so the first candidate already has no repeats. For
            // example, three slots over 0..9 in one group start as {0,1,2}.
            for (int i = 0; i < groupDuring.Count; i++)
            {
                this.GoNextData_1b(dataMap, data, groupDuring[i], groupDuring[i].MinValue);
            }
            return data;
        }

        /// <summary>
        /// 1.无序不重_递增次序数据
        /// 01组，且组内无重(如果有11,则变为1ok)
        /// </summary>
        private bool GoNextData_1(List<NumberDuring> dataMap, byte[] data, List<NumberDuring> groups)
        {
            //优化
            if (groups.Count == 1)
            {
                // With a single group, the whole array advances as one unit.
                return GoNextData_1a(dataMap, data, groups[0]);
            }

            //有多组时，从后往前依次递增
            for (int i = groups.Count - 1; i > -1; i--)
            {
                // Groups advance right to left like odometer digits. A group that cannot advance
                // has already been reset to its minimums by GoNextData_1a, and the loop moves on
                // to the group before it.
                if (GoNextData_1a(dataMap, data, groups[i]))
                {
                    if (i == groups.Count - 1)
                    {
                        return true;
                    }
                    else
                    {
                        for (int k = (i + 1); k < groups.Count; k++)
                        {
                            // Each later group is refilled by GoNextData_1b, starting at the slot
                            // just after group i and running to group k's last slot. For k beyond
                            // i+1, the slots of the groups in between are walked again, and slots
                            // already holding unused values keep them.
                            this.GoNextData_1b(dataMap, data, groups[k], groups[i].MaxValue + 1);
                        }
                        return true;
                    }
                }
            }
            // False means every group has wrapped, which ends the enumeration.
            return false;
        }

        /// <summary>
        /// 1.无序不重_递增次序单组数据
        /// </summary>
        private bool GoNextData_1a(List<NumberDuring> dataMap, byte[] data, NumberDuring groupInfo)
        {
            // Walks from the group's last slot towards its first. A slot that runs out of values
            // is reset to its minimum, and the slot before it is tried next.
            byte selectedNumber = 0;
            int index;
            //此处从组末进行循环递增步骤，每次递增后均进行组内重复检查
            for (index = groupInfo.MaxValue; index >= groupInfo.MinValue; index--)
            {
                //单位数字不到达最高值
                while (data[index] < dataMap[index].MaxValue)
                {
                    // Tries the next value above the slot's current one. A value held by any
                    // earlier slot is stored anyway and skipped on the next pass of the while
                    // loop. For example, one group of three slots over 0..2 at {0,2,1}: slot 2
                    // finds 2 taken and resets, slot 1 resets, and slot 0 takes 1. GoNextData_1b
                    // then fills slots 1 and 2 with 0 and 2, giving {1,0,2}.
                    selectedNumber = (byte)(data[index] + 1);

                    //检测此组内数字是否存在重复
                    if (!HasNumber(selectedNumber, data, index - 1))
                    {
                        data[index] = selectedNumber;
                        if (index == groupInfo.MaxValue)
                        {
                            return true;
                        }
                        else //未到组末，执行到组内后续项号码排列
                        {
                            // The later slots of the group were reset earlier in this walk, so
                            // GoNextData_1b fills them with the lowest values that are still free.
                            return GoNextData_1b(dataMap, data, groupInfo, index + 1);
                        }
                    }
                    else
                    {
                        //继续递增
                        data[index] = selectedNumber;
                    }
                }//end while

                //当前单元已经到达最大值，还原最小值，并往前一位单元递增
                data[index] = dataMap[index].MinValue;
            }//end for

            //存在这个情况说明此组数据已经不能递增了
            return false;
        }

        /// <summary>
        /// 1.无序不重_到达组内末尾号码递增处理
        /// </summary>
        private bool GoNextData_1b(List<NumberDuring> dataMap, byte[] data, NumberDuring groupInfo, int index)
        {
            // Places a value in slot index that no earlier slot holds, then recurses until the
            // group's last slot is filled. The first try keeps the slot's current value, and each
            // later try adds one. It returns false when the slot reaches its MaxValue without a
            // free value, and the slot is left at that maximum.
            byte selectedNumber = 0;
            bool hasSet = false;
            while (data[index] < dataMap[index].MaxValue)
            {
                if (hasSet)
                {
                    selectedNumber = (byte)(data[index] + 1);
                }
                else
                {
                    selectedNumber = data[index];
                    hasSet = true;
                }

                if (!HasNumber(selectedNumber, data, index - 1))
                {
                    data[index] = selectedNumber;
                    if (index == groupInfo.MaxValue)
                    {
                        return true;
                    }
                    else//执行下一项
                    {
                        return GoNextData_1b(dataMap, data, groupInfo, index + 1);
                    }
                }
                else
                {
                    data[index] = selectedNumber;
                }
            }
            return false;
        }

        /// <summary>
        /// 测试数组从0索引开始的指定数量的成员中，是否存在number号码
        /// </summary>
        private bool HasNumber(byte number, byte[] data, int maxIndex)
        {
            // A negative maxIndex means there are no earlier slots, as for slot 0. The search
            // covers data[0..maxIndex] across all groups, not only the current one.
            if (maxIndex < 0)
            {
                return false;
            }

            for (int i = 0; i <= maxIndex; i++)
            {
                if (data[i] == number)
                {
                    return true;
                }
            }
            return false;
        }
        #region
        /// <summary>
        /// 2.有序不重 0,0  ,0,2,1
        /// </summary>
        /// <param name="function">函数</param>
        /// <param name="variables">函数参数列表</param>
        /// <param name="playType">玩法</param>
        /// <param name="isRunning">进度指示器-是否手动结束</param>
        /// <param name="callBack">动作完成后回调函数</param>
        private void ExecGroup_2(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Uses the same driver, but GoNextData_2 produces candidates whose values never drop
            // from one slot to the next inside a group.
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += (s, ex) =>
            {
                lock (this)
                {
                    bool moreResultFlag = false;//更多结果，再此基础上增加一位的情况
                    List<List<byte>> groupResult = new List<List<byte>>();
                    List<int> numberIndexs = playType.NumberIndexs;

                    //将单元格组中存在的号码项个数合并后，重新统计
                    List<NumberDuring> groupDuring = new List<NumberDuring>();
                    // Group slot ranges are built exactly as in ExecGroup_1.
                    if (((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberGroups.Count == 1)
                    {
                        groupDuring.Add(new NumberDuring((byte)(numberIndexs.Count - 1), 0));
                    }
                    else
                    {
                        int sum = 0;//累和工具
                        foreach (List<int> group in ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberGroups.Values)
                        {
                            int beforeSum = sum;

                            foreach (int num in group)
                            {
                                if (numberIndexs.Contains(num))
                                {
                                    sum++;
                                }
                            }

                            if (sum != beforeSum)
                            {
                                groupDuring.Add(new NumberDuring((byte)(sum - 1), (byte)beforeSum));
                            }
                        }
                    }

                    //对于此玩法中所有单元的具体数值取值范围映射表
                    List<NumberDuring> dataMap = this.InitDataMap_2(playType);

                    //用于存储生成数据的数组
                    byte[] data = this.InitDataItem_2(dataMap, groupDuring);

                    //生成数据
                    do
                    {
                        if (!isRunning.Data)
                        {
                            return;
                        }

                        #region 将数据赋给函数参数
                        for (int k = 0; k < numberIndexs.Count; k++)
                        {
                            variables[numberIndexs[k]].Data.Value = (float)data[k];
                        }
                        #endregion

                        #region 判定再添加
                        if (function.GetData() == 1f)
                        {
                            if ((groupResult.Count) >= 100000)
                            {
                                function.ResetData();
                                moreResultFlag = true;
                                break;
                            }
                            else
                            {
                                groupResult.Add(data.ToList());
                            }
                        }
                        function.ResetData();
                        #endregion
                    }
                    while (GoNextData_2(dataMap, data, groupDuring));
                    callBack(groupResult, moreResultFlag);
                }
            };
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// 2.有序不重_生成号码数据
        /// </summary>
        private List<NumberDuring> InitDataMap_2(LotteryPlayType playType)
        {
            List<NumberDuring> dataMap = new List<NumberDuring>(playType.NumberIndexs.Count);
            foreach (int ind in playType.NumberIndexs)
            {
                LotteryNumberInfo numInfo = ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberInfos[ind];
                dataMap.Add(new NumberDuring((byte)numInfo.MaxValue, (byte)numInfo.MinValue));
            }
            return dataMap;
        }

        /// <summary>
        /// 2.有序不重_生成存储数据
        /// </summary>
        private byte[] InitDataItem_2(List<NumberDuring> dataMap, List<NumberDuring> groups)
        {
            // Only the minimums are set. When a group's slots share the same minimum, this is
            // already the first non-decreasing candidate.
            byte[] data = new byte[dataMap.Count];

            //初始化
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = dataMap[i].MinValue;
            }
            return data;
        }

        /// <summary>
        /// 2.有序不重_递增次序数据
        /// </summary>
        private bool GoNextData_2(List<NumberDuring> dataMap, byte[] data, List<NumberDuring> groups)
        {
            //优化
            if (groups.Count == 1)
            {
                // With a single group, the whole array advances as one unit.
                return GoNextData_2a(dataMap, data, groups[0]);
            }

            //有多组时，从后往前依次递增
            for (int i = groups.Count - 1; i > -1; i--)
            {
                // Groups advance right to left. Later groups are not refilled here, because
                // GoNextData_2a reset them to their minimums when they wrapped.
                if (GoNextData_2a(dataMap, data, groups[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 2.有序不重_递增次序单组数据
        /// </summary>
        private bool GoNextData_2a(List<NumberDuring> dataMap, byte[] data, NumberDuring groupInfo)
        {
            //此处从组末进行循环递增步骤，每次递增后均进行组内重复检查
            for (int index = groupInfo.MaxValue; index >= groupInfo.MinValue; index--)
            {
                //单位数字不到达最高值
                if (data[index] < dataMap[index].MaxValue)
                {
                    //继续递增
                    data[index]++;
                    // At the group's last slot nothing follows, so the step is complete.
                    if (index == groupInfo.MaxValue)
                    {
                        return true;
                    }
                    else //未到组末，执行到组内后续项号码排列
                    {
                        // The slots after index were reset to their minimums during this walk, so
                        // GoNextData_2b lifts each one to at least its predecessor. With three
                        // slots over 0..9, {0,9,9} resets slots 2 and 1, raises slot 0 to 1, and
                        // then becomes {1,1,1}.
                        return GoNextData_2b(dataMap, data, groupInfo, index + 1);
                    }
                }

                //当前单元已经到达最大值，还原最小值，并往前一位单元递增
                data[index] = dataMap[index].MinValue;
            }//end for

            //存在这个情况说明此组数据已经不能递增了
            return false;
        }

        /// <summary>
        /// 2.有序不重_到达组内末尾号码递增处理
        /// </summary>
        private bool GoNextData_2b(List<NumberDuring> dataMap, byte[] data, NumberDuring groupInfo, int index)
        {
            // The group's first slot has no predecessor inside the group, so it is passed over.
            if (index == groupInfo.MinValue)
            {
                if (index >= groupInfo.MaxValue)
                {
                    return true;
                }
                return GoNextData_2b(dataMap, data, groupInfo, index + 1);
            }
            // A slot below its predecessor is raised to match it, and the walk continues. A slot
            // already at or above its predecessor ends the walk with true, and the slots after it
            // are left as they are.
            if (data[index] < data[index - 1])
            {
                data[index] = data[index - 1];
                if (index == groupInfo.MaxValue)
                {
                    return true;
                }
                else
                {
                    return GoNextData_2b(dataMap, data, groupInfo, index + 1);
                }
            }
            else
            {
                return true;
            }
        }
        #endregion
        /// <summary>
        /// 3.有序重号 002,001
        /// </summary>
        /// <param name="function">函数</param>
        /// <param name="variables">函数参数列表</param>
        /// <param name="playType">玩法</param>
        /// <param name="isRunning">进度指示器-是否手动结束</param>
        /// <param name="callBack">动作完成后回调函数</param>
        private void ExecGroup_3(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Uses the same driver, but GoNextData_3 produces strictly increasing values inside
            // each group, so no value repeats within a group.
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += (s, ex) =>
            {
                lock (this)
                {
                    bool moreResultFlag = false;//更多结果，再此基础上增加一位的情况
                    List<List<byte>> groupResult = new List<List<byte>>();
                    List<int> numberIndexs = playType.NumberIndexs;

                    //将单元格组中存在的号码项个数合并后，重新统计
                    List<NumberDuring> groupDuring = new List<NumberDuring>();
                    // Group slot ranges are built exactly as in ExecGroup_1.
                    if (((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberGroups.Count == 1)
                    {
                        groupDuring.Add(new NumberDuring((byte)(numberIndexs.Count - 1), 0));
                    }
                    else
                    {
                        int sum = 0;//累和工具
                        foreach (List<int> group in ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberGroups.Values)
                        {
                            int beforeSum = sum;

                            foreach (int num in group)
                            {
                                if (numberIndexs.Contains(num))
                                {
                                    sum++;
                                }
                            }

                            if (sum != beforeSum)
                            {
                                groupDuring.Add(new NumberDuring((byte)(sum - 1), (byte)beforeSum));
                            }
                        }
                    }

                    //对于此玩法中所有单元的具体数值取值范围映射表
                    List<NumberDuring> dataMap = this.InitDataMap_3(playType);

                    //用于存储生成数据的数组
                    byte[] data = this.InitDataItem_3(dataMap, groupDuring);

                    //生成数据
                    do
                    {
                        if (!isRunning.Data)
                        {
                            return;
                        }

                        #region 将数据赋给函数参数
                        for (int k = 0; k < numberIndexs.Count; k++)
                        {
                            variables[numberIndexs[k]].Data.Value = (float)data[k];
                        }
                        #endregion

                        #region 判定再添加
                        if (function.GetData() == 1f)
                        {
                            if ((groupResult.Count) >= 100000)
                            {
                                function.ResetData();
                                moreResultFlag = true;
                                break;
                            }
                            else
                            {
                                groupResult.Add(data.ToList());
                            }
                        }
                        function.ResetData();
                        #endregion
                    }
                    while (GoNextData_3(dataMap, data, groupDuring));
                    callBack(groupResult, moreResultFlag);
                }
            };
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// 3.有序重号_生成号码数据
        /// </summary>
        private List<NumberDuring> InitDataMap_3(LotteryPlayType playType)
        {
            List<NumberDuring> dataMap = new List<NumberDuring>(playType.NumberIndexs.Count);
            foreach (int ind in playType.NumberIndexs)
            {
                LotteryNumberInfo numInfo = ((CoreApp)CoreApp.CurApp).CurrentLotteryInfo.NumberInfos[ind];
                dataMap.Add(new NumberDuring((byte)numInfo.MaxValue, (byte)numInfo.MinValue));
            }
            return dataMap;
        }

        /// <summary>
        /// 3.有序不重_生成存储数据
        /// </summary>
        private byte[] InitDataItem_3(List<NumberDuring> dataMap, List<NumberDuring> groups)
        {
            byte[] data = new byte[dataMap.Count];

            //初始化
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = dataMap[i].MinValue;
            }

            for (int i = 0; i < groups.Count; i++)
            {
                // Starting at each group's first slot, GoNextData_3b sets every following slot to
                // one above its predecessor. With three slots over 0..9 the first candidate is
                // {0,1,2}.
                this.GoNextData_3b(dataMap, data, groups[i], groups[i].MinValue);
            }
            return data;
        }

        /// <summary>
        /// 3.有序不重_递增次序数据
        /// 01组，且组内无重(如果有11,则变为1ok)
        /// </summary>
        private bool GoNextData_3(List<NumberDuring> dataMap, byte[] data, List<NumberDuring> groups)
        {
            //优化
            if (groups.Count == 1)
            {
                // With a single group, the whole array advances as one unit.
                return GoNextData_3a(dataMap, data, groups[0]);
            }

            //有多组时，从后往前依次递增
            for (int i = groups.Count - 1; i > -1; i--)
            {
                // Groups advance right to left. A group that cannot advance is reset to its
                // minimums, and the loop moves on to the group before it.
                if (GoNextData_3a(dataMap, data, groups[i]))
                {
                    if (i == groups.Count - 1)
                    {
                        return true;
                    }
                    else
                    {
                        for (int k = (i + 1); k < groups.Count; k++)
                        {
                            // After group i advances, each later group is rebuilt strictly
                            // increasing, starting at its own first slot.
                            this.GoNextData_3b(dataMap, data, groups[k], groups[k].MinValue);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 3.有序不重_递增次序单组数据
        /// </summary>
        private bool GoNextData_3a(List<NumberDuring> dataMap, byte[] data, NumberDuring groupInfo)
        {
            int index;
            //此处从组末进行循环递增步骤，每次递增后均进行组内重复检查
            for (index = groupInfo.MaxValue; index >= groupInfo.MinValue; index--)
            {
                //单位数字不到达最高值
                if (data[index] < dataMap[index].MaxValue)
                {
                    //继续递增
                    data[index]++;
                    if (index == groupInfo.MaxValue)
                    {
                        return true;
                    }
                    else //未到组末，执行到组内后续项号码排列
                    {
                        // If the later slots cannot fit strictly above the new value, no larger
                        // value here can fit them either. The slot then falls through to its
                        // reset, and the previous slot rises. With three slots over 0..4, {0,3,4}:
                        // slot 2 resets, slot 1 rises to 4 but leaves no room, so slot 1 resets
                        // and slot 0 rises, giving {1,2,3}.
                        if (GoNextData_3b(dataMap, data, groupInfo, index + 1))
                        {
                            return true;
                        }
                    }
                }

                //当前单元已经到达最大值，还原最小值，并往前一位单元递增
                data[index] = dataMap[index].MinValue;
            }//end for

            //存在这个情况说明此组数据已经不能递增了
            return false;
        }

        /// <summary>
        /// 3.有序不重_到达组内末尾号码递增处理
        /// </summary>
        private bool GoNextData_3b(List<NumberDuring> dataMap, byte[] data, NumberDuring groupInfo, int index)
        {
            // The group's first slot has no predecessor inside the group, so it is passed over.
            if (index == groupInfo.MinValue)
            {
                if (index >= groupInfo.MaxValue)
                {
                    return true;
                }
                return GoNextData_3b(dataMap, data, groupInfo, index + 1);
            }
            // A slot that is not above its predecessor is set to the predecessor plus one. A slot
            // already above its predecessor ends the walk with true, without visiting later slots.
            if (data[index] <= data[index - 1])
            {
                // When the predecessor is already at or above this slot's own maximum, there is no
                // room above it, so the slot is reset and the failure travels back to the caller.
                if (data[index - 1] >= dataMap[index].MaxValue)
                {
                    data[index] = dataMap[index].MinValue;
                    return false;
                }
                data[index] = (byte)(data[index - 1] + 1);
                if (index == groupInfo.MaxValue)
                {
                    return true;
                }
                else
                {
                    if (GoNextData_3b(dataMap, data, groupInfo, index + 1))
                    {
                        return true;
                    }
                    // When a later slot cannot be placed, this slot is reset too, so a failed step
                    // leaves the tail at its minimums for GoNextData_3a.
                    data[index] = dataMap[index].MinValue;
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
    }//end class-GroupDataEngine2
}//end namespace-ZalvaNex.CP.App
