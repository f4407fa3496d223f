/*
 * Enumerates candidate number tuples for a play type on a background worker and writes each tuple
 * into the shared DataVariable slots. It keeps the tuples for which the function returns 1 and
 * hands that list to a callback. Tuples come either from a list the caller supplies or from a
 * chain of per-position units chosen by the lottery's arrangement. InitDataMap gives each position
 * its value range, and InitDataGroup marks where number groups begin. Every run locks the engine
 * instance, stops early when isRunning turns false, caps results at 100000, and on error still
 * calls back with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using ZalvaNex.DataEngine;
using ZalvaNex.CP;

namespace ZalvaNex.CP.App
{
    public class GroupDataEngineBase
    {
        /// <summary>
        /// 计算数据
        /// </summary>
        public void ExecGroup(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack, List<List<byte>> basicData)
        {
            // With no list supplied, the call is handed to the arrangement-based overload, which a
            // subclass may override.
            if (basicData == null)
            {
                ExecGroup(function, variables, playType, isRunning, callBack);
                return;
            }
            
            BackgroundWorker threadWorker = new BackgroundWorker();
            threadWorker.DoWork += new DoWorkEventHandler(
                delegate 
                {
                    // Each call has its own worker. Locking the instance makes a second run on the
                    // same engine wait until the first has finished, so two runs never write into
                    // the variables at once.
                    lock (this)
                    {
                        bool isCountOver = false;
                        List<List<byte>> results = new List<List<byte>>();
                        List<int> indexs = playType.NumberIndexs;
                        foreach (List<byte> item in basicData)
                        {
                            // Returning here ends the run without invoking callBack, so a stopped
                            // run delivers nothing.
                            if (!isRunning.Data)
                                return;
                            // Byte i of a row goes to the variable at playType.NumberIndexs[i], so
                            // rows must be no longer than that index list.
                            for (int i = 0; i < item.Count; i++)
                            {
                                variables[indexs[i]].Data.Value = item[i];
                            }
                            if (function.GetData() == 1)
                            {
                                // The cap is tested only when a new match arrives. With 100000
                                // results already kept, the 100001st match ends the loop and sets
                                // isCountOver. Exactly 100000 matches leave the flag false.
                                if (results.Count >= 100000)
                                {
                                    function.ResetData();
                                    isCountOver = true;
                                    break;
                                }
                                // ToList stores a new list, so the result does not hold the
                                // caller's row objects.
                                results.Add(item.ToList());
                            }
                            // ResetData follows every evaluation, including the one that trips the
                            // cap, so function is reset however the loop ends.
                            function.ResetData();
                        }
                        // callBack runs on the worker thread while the lock is still held.
                        callBack.Invoke(results, isCountOver);
                    }
                }
            );
            // Subscribed before RunWorkerAsync, so the handler is in place when the worker
            // finishes.
            EndOnError(threadWorker, callBack);
            threadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// A worker that throws still ends its run: the caller gets an empty result, and the error
        /// goes on to the thread that started the run.
        /// </summary>
        private static void EndOnError(BackgroundWorker threadWorker, Action<List<List<byte>>, bool> callBack)
        {
            threadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    // Successful runs have already called back from DoWork, so nothing more
                    // happens here when there is no error.
                    if (e.Error != null)
                    {
                        callBack.Invoke(new List<List<byte>>(), false);
                        throw e.Error;
                    }
                }
            );
        }

        /// <summary>
        /// Dispatches on the current lottery's arrangement. An arrangement outside these four
        /// starts no worker and never calls back.
        /// </summary>
        public virtual void ExecGroup(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            switch (((CoreApp)CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp).CurrentLotteryInfo.Arrangement)
            {
                case LotteryArrangement.RepeatPermutation:
                    ExecGroup_0(function, variables, playType, isRunning, callBack);
                    break;
                case LotteryArrangement.DistrinctPermutation:
                    ExecGroup_1(function, variables, playType, isRunning, callBack);
                    break;
                case LotteryArrangement.RepeatCombination:
                    ExecGroup_2(function, variables, playType, isRunning, callBack);
                    break;
                case LotteryArrangement.DistrinctCombination:
                    ExecGroup_3(function, variables, playType, isRunning, callBack);
                    break;
            }
        }

        /// <summary>
        /// Builds one range per play-type position, in NumberIndexs order, from that number's
        /// MinValue and MaxValue cast to byte. Position i of a generated tuple therefore lines up
        /// with variables[NumberIndexs[i]].
        /// </summary>
        private List<NumberDuring> InitDataMap(LotteryPlayType playType)
        {
            List<NumberDuring> dataDurings = new List<NumberDuring>(playType.NumberIndexs.Count);
            foreach (int index in playType.NumberIndexs)
            {
                LotteryNumberInfo number = ((CoreApp)CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp).CurrentLotteryInfo.NumberInfos[index];
                dataDurings.Add(new NumberDuring((byte)number.MaxValue, (byte)number.MinValue));
            }
            return dataDurings;
        }

        private List<NumberDuring> InitDataGroup(LotteryPlayType playType)
        {
            List<NumberDuring> dataGroupDurings = new List<NumberDuring>();
            // With one number group, every position forms a single range from 0 to count-1.
            if (((CoreApp)CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp).CurrentLotteryInfo.NumberGroups.Count == 1)
            {
                dataGroupDurings.Add(new NumberDuring((byte)(playType.NumberIndexs.Count - 1), 0));
            }
            else
            {
                // Otherwise the positions are counted group by group in enumeration order, and
                // each group gets the contiguous range of positions it contributes. For example,
                // with groups {0,1,2} and {3,4} and play indexes 1, 2, 3, the ranges are 0..1 and
                // 2..2.
                int totalCount = 0;
                foreach (List<int> numberIndexs in ((CoreApp)CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp).CurrentLotteryInfo.NumberGroups.Values)
                {
                    int beforeCount = totalCount;
                    foreach (int index in numberIndexs)
                    {
                        if (playType.NumberIndexs.Contains(index))
                            totalCount++;
                    }
                    // A group with none of the play type's numbers adds no range.
                    if (totalCount != beforeCount)
                        dataGroupDurings.Add(new NumberDuring((byte)(totalCount - 1), (byte)beforeCount));
                }
            }
            return dataGroupDurings;
        }

        /// <summary>
        /// 计算数据 -- 一般排列
        /// </summary>
        private void ExecGroup_0(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Each position gets a unit over the shared data array, linked Prev to Next in
            // position order. A unit is flagged as a group start when some group range begins at
            // its index.
            BackgroundWorker threadWorker = new BackgroundWorker();
            threadWorker.DoWork += new DoWorkEventHandler(
                delegate
                {
                    lock (this)
                    {
                        bool isCountOver = false;
                        List<List<byte>> results = new List<List<byte>>();
                        List<int> indexs = playType.NumberIndexs;
                        List<NumberDuring> dataGroupDurings = InitDataGroup(playType);
                        List<NumberDuring> dataDurings = InitDataMap(playType);
                        byte[] data = new byte[dataDurings.Count];
                        GroupDataUnit_RepeatPermutation lastUnit = null;
                        for (int i = 0; i < data.Length; i++)
                        {
                            GroupDataUnit_RepeatPermutation unit = new GroupDataUnit_RepeatPermutation(data, i, dataDurings[i], dataGroupDurings.Count(x => x.MinValue == i) != 0);
                            if (lastUnit != null)
                            {
                                unit.Prev = lastUnit;
                                lastUnit.Next = unit;
                            }
                            lastUnit = unit;
                        }

                        // Calling InitData on the last unit walks back through Prev and sets every
                        // position to its minimum, so the first tuple is made of all minima.
                        lastUnit.InitData();
                        // The do-while form evaluates that first tuple before any step. GoNextData
                        // returns false once the whole chain has run out, for example after 1000
                        // tuples for three positions over 0..9.
                        do
                        {
                            if (!isRunning.Data) return;
                            for (int i = 0; i < indexs.Count; i++)
                            {
                                variables[indexs[i]].Data.Value = data[i];
                            }
                            if (function.GetData() == 1)
                            {
                                if (results.Count >= 100000)
                                {
                                    function.ResetData();
                                    isCountOver = true;
                                    break;
                                }
                                // The data array is overwritten by the next step, so a copy is
                                // stored.
                                results.Add(data.ToList());
                            }
                            function.ResetData();
                        } while (lastUnit.GoNextData());
                        callBack.Invoke(results, isCountOver);
                    }
                }
            );
            EndOnError(threadWorker, callBack);
            threadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 计算数据 -- 区分排列
        /// </summary>
        private void ExecGroup_1(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Same flow as ExecGroup_0; only the unit type differs, and the tuples visited come
            // from that type's InitData and GoNextData.
            BackgroundWorker threadWorker = new BackgroundWorker();
            threadWorker.DoWork += new DoWorkEventHandler(
                delegate
                {
                    lock (this)
                    {
                        bool isCountOver = false;
                        List<List<byte>> results = new List<List<byte>>();
                        List<int> indexs = playType.NumberIndexs;
                        List<NumberDuring> dataGroupDurings = InitDataGroup(playType);
                        List<NumberDuring> dataDurings = InitDataMap(playType);
                        byte[] data = new byte[dataDurings.Count];
                        GroupDataUnit_DistrinctPermutation lastUnit = null;
                        for (int i = 0; i < data.Length; i++)
                        {
                            GroupDataUnit_DistrinctPermutation unit = new GroupDataUnit_DistrinctPermutation(data, i, dataDurings[i], dataGroupDurings.Count(x => x.MinValue == i) != 0);
                            if (lastUnit != null)
                            {
                                unit.Prev = lastUnit;
                                lastUnit.Next = unit;
                            }
                            lastUnit = unit;
                        }

                        lastUnit.InitData();
                        do
                        {
                            if (!isRunning.Data) return;
                            for (int i = 0; i < indexs.Count; i++)
                            {
                                variables[indexs[i]].Data.Value = data[i];
                            }
                            if (function.GetData() == 1)
                            {
                                if (results.Count >= 100000)
                                {
                                    function.ResetData();
                                    isCountOver = true;
                                    break;
                                }
                                results.Add(data.ToList());
                            }
                            function.ResetData();
                        } while (lastUnit.GoNextData());
                        callBack.Invoke(results, isCountOver);
                    }
                }
            );
            EndOnError(threadWorker, callBack);
            threadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 计算数据 -- 一般组合
        /// </summary>
        private void ExecGroup_2(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Same flow as ExecGroup_0, built with GroupDataUnit_RepeatCombination units.
            BackgroundWorker threadWorker = new BackgroundWorker();
            threadWorker.DoWork += new DoWorkEventHandler(
                delegate
                {
                    lock (this)
                    {
                        bool isCountOver = false;
                        List<List<byte>> results = new List<List<byte>>();
                        List<int> indexs = playType.NumberIndexs;
                        List<NumberDuring> dataGroupDurings = InitDataGroup(playType);
                        List<NumberDuring> dataDurings = InitDataMap(playType);
                        byte[] data = new byte[dataDurings.Count];
                        GroupDataUnit_RepeatCombination lastUnit = null;
                        for (int i = 0; i < data.Length; i++)
                        {
                            GroupDataUnit_RepeatCombination unit = new GroupDataUnit_RepeatCombination(data, i, dataDurings[i], dataGroupDurings.Count(x => x.MinValue == i) != 0);
                            if (lastUnit != null)
                            {
                                unit.Prev = lastUnit;
                                lastUnit.Next = unit;
                            }
                            lastUnit = unit;
                        }

                        lastUnit.InitData();
                        do
                        {
                            if (!isRunning.Data) return;
                            for (int i = 0; i < indexs.Count; i++)
                            {
                                variables[indexs[i]].Data.Value = data[i];
                            }
                            if (function.GetData() == 1)
                            {
                                if (results.Count >= 100000)
                                {
                                    function.ResetData();
                                    isCountOver = true;
                                    break;
                                }
                                results.Add(data.ToList());
                            }
                            function.ResetData();
                        } while (lastUnit.GoNextData());
                        callBack.Invoke(results, isCountOver);
                    }
                }
            );
            EndOnError(threadWorker, callBack);
            threadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 计算数据 -- 区分组合
        /// </summary>
        private void ExecGroup_3(NumberFunction function, DataVariable[] variables, LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
            // Same flow as ExecGroup_0, built with GroupDataUnit_DistrinctCombination units.
            BackgroundWorker threadWorker = new BackgroundWorker();
            threadWorker.DoWork += new DoWorkEventHandler(
                delegate
                {
                    lock (this)
                    {
                        bool isCountOver = false;
                        List<List<byte>> results = new List<List<byte>>();
                        List<int> indexs = playType.NumberIndexs;
                        List<NumberDuring> dataGroupDurings = InitDataGroup(playType);
                        List<NumberDuring> dataDurings = InitDataMap(playType);
                        byte[] data = new byte[dataDurings.Count];
                        GroupDataUnit_DistrinctCombination lastUnit = null;
                        for (int i = 0; i < data.Length; i++)
                        {
                            GroupDataUnit_DistrinctCombination unit = new GroupDataUnit_DistrinctCombination(data, i, dataDurings[i], dataGroupDurings.Count(x => x.MinValue == i) != 0);
                            if (lastUnit != null)
                            {
                                unit.Prev = lastUnit;
                                lastUnit.Next = unit;
                            }
                            lastUnit = unit;
                        }

                        lastUnit.InitData();
                        do
                        {
                            if (!isRunning.Data) return;
                            for (int i = 0; i < indexs.Count; i++)
                            {
                                variables[indexs[i]].Data.Value = data[i];
                            }
                            if (function.GetData() == 1)
                            {
                                if (results.Count >= 100000)
                                {
                                    function.ResetData();
                                    isCountOver = true;
                                    break;
                                }
                                results.Add(data.ToList());
                            }
                            function.ResetData();
                        } while (lastUnit.GoNextData());
                        callBack.Invoke(results, isCountOver);
                    }
                }
            );
            EndOnError(threadWorker, callBack);
            threadWorker.RunWorkerAsync();
        }
    }
}
