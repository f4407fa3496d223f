/*
 * Runs a background job that tries every digit combination for a play type's number positions. For
 * each combination it writes the digits into the matching variables, evaluates the function, and
 * keeps the combinations for which it returns 1. The result list goes to the callback. The two
 * helpers build the digit choices and place-value divisors that turn a counter into one digit per
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using ZalvaNex.DataEngine;
using System.Runtime.Remoting;

namespace ZalvaNex.CP.App
{
    public class GroupDataEngine : GroupDataEngineBase
    {
        public override void ExecGroup(NumberFunction function, DataVariable[] variables,
            LotteryPlayType playType, BasicDataObject<bool> isRunning, Action<List<List<byte>>, bool> callBack)
        {
                BackgroundWorker worker = new BackgroundWorker();

                worker.DoWork += (s, ex) =>
                    {
                        // Locking the instance means two ExecGroup jobs on the same engine run one
                        // after the other, not interleaved over the shared function and variables.
                        lock (this)
                        {
                            bool isLarge = false;

                            List<List<byte>> result = new List<List<byte>>();
                            List<int> indexs = playType.NumberIndexs;
                            List<List<int>> dataMaps = InitDataMap(playType);
                            List<int> indexUnits = InitDataIndexUnit(playType);
                            byte[] datas = new byte[indexUnits.Count];
                            // There is one iteration per combination, for example 3 positions give
                            // 10^3 = 1000.
                            int length = (int)Math.Pow(10, indexs.Count);

                            for (int i = 0; i < length; i++)
                            {
                                // Cancelling through isRunning returns without invoking the
                                // callback.
                                if (!isRunning.Data)
                                {
                                    return;
                                }
                                int index = i;

                                for (int j = 0; j < datas.Length; j++)
                                {
                                    // Dividing by the place value takes out one digit. With units
                                    // 100, 10, 1, i = 472 yields 4, 7, 2, and the modulo leaves
                                    // the remainder for the next position.
                                    datas[j] = (byte)dataMaps[j][index / indexUnits[j]];

                                    variables[indexs[j]].Data.Value = datas[j];
                                    index %= indexUnits[j];
                                }

                                if (function.GetData() == 1)
                                {
                                    // Collection stops at 100000 matches, and isLarge tells the
                                    // callback that the list was cut short.
                                    if (result.Count >= 100000)
                                    {
                                        function.ResetData();
                                        isLarge = true;
                                        break;
                                    }
                                    // The digits are copied because the datas buffer is
                                    // overwritten on the next iteration.
                                    result.Add(datas.ToList());
                                }
                                function.ResetData();
                            }
                            // The callback runs on the worker's thread, not the caller's.
                            callBack(result, isLarge);
                        }
                    };

                worker.RunWorkerAsync();
        }

        private List<List<int>> InitDataMap(LotteryPlayType playType)
        {
            List<int> indexs = playType.NumberIndexs;
            List<List<int>> data = new List<List<int>>(indexs.Count);

            for (int i = 0; i < indexs.Count; i++)
            {
                List<int> list = new List<int>(10);

                for (int j = 0; j < 10; j++)
                {
                    list.Add(j);
                }
                data.Add(list);
            }

            return data;
        }

        /// <summary>
        /// Place values are built in descending order, so a count of 3 gives 100, 10, 1, and the
        /// first index is the leading digit.
        /// </summary>
        private List<int> InitDataIndexUnit(LotteryPlayType playType)
        {
            List<int> datas = new List<int>(playType.NumberIndexs.Count);

            for (int i = playType.NumberIndexs.Count - 1; i >= 0; i--)
            {
                datas.Add((int)Math.Pow(10, i));
            }

            return datas;
        }
    }
}
