/*
 * Describes a lottery's fixed shape and term numbering. LotteryInfo holds its number slots, the
 * grouping of slot indices, display widths and term-cycle settings, and computes later term
 * numbers. LotteryNumberInfo gives one slot's name and bounds, LotteryPlayType names an ordered
 * set of slot indices, and NumberDuring is a byte-sized bounds pair. NumberGroups and
 * NumberStringLen decide how LotteryData formats a draw, and GetNextDataTerm produces the upcoming
 * term used in plan texts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ZalvaNex;

namespace ZalvaNex.CP.App
{
    public class LotteryInfo : NotifyPropertyChangedBase
    {
        /// <summary>
        /// termClycle defaults to Int32.MaxValue, which means terms are plain integers with no
        /// reset per period. extendProperties is copied into a new list, and an explicit null gives
        /// an empty list.
        /// </summary>
        public LotteryInfo(String id, String name, List<LotteryNumberInfo> numberInfos, Dictionary<String, List<Int32>> numberGroups, LotteryArrangement arrangement, Int32 minTermStringCount, Int32 numberStringLen, Int32 termClycle = Int32.MaxValue, Int32 termFormat = 0, params Object[] extendProperties)
        {
            this.ID = id;
            this.Name = name;
            this.NumberInfos = numberInfos;
            this.NumberGroups = numberGroups;
            this.Arrangement = arrangement;
            this.MinTermStringCount = minTermStringCount;
            this.TermClycle = termClycle;
            this.NumberStringLen = numberStringLen;
            this.TermFormat = termFormat;
            if (extendProperties == null)
                this.ExtendProperties = new List<Object>();
            else
                this.ExtendProperties = new List<Object>(extendProperties);
        }

        public String ID { get; private set; }
        public String Name { get; private set; }
        public List<LotteryNumberInfo> NumberInfos { get; private set; }
        public Int32 MinTermStringCount { get; private set; }
        public Int32 TermClycle { get; private set; }
        public Int32 NumberStringLen { get; private set; }
        public List<Object> ExtendProperties { get; private set; }
        public Dictionary<String, List<Int32>> NumberGroups { get; private set; }
        public Int32 TermFormat { get; private set; }
        public LotteryArrangement Arrangement { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// With a cycle set, the term is split into a prefix and an index within the period, and
        /// count is added to the index. When the index passes TermClycle, the prefix advances by
        /// (index - 1) / TermClycle periods and the index wraps, with 0 mapped back to TermClycle;
        /// the index keeps its original width. Without a cycle, or with a TermFormat other than 0
        /// or 1, count is added to the whole term as an Int32.
        /// </summary>
        public virtual String GetNextDataTerm(String currentTerm, Int32 count)
        {
            if (this.TermClycle != Int32.MaxValue)
            {
                if (this.TermFormat == 0)
                {
                    // Format 0: the first six characters are read as a yyMMdd date. Example:
                    // "230115058" plus 3 with a cycle of 59 gives index 61, moves one day later
                    // and wraps the index to 2, giving "230116002".
                    Int32 len = currentTerm.Length - 6;
                    Int32 termIndex = Convert.ToInt32(currentTerm.Substring(6)) + count;
                    if (termIndex > this.TermClycle)
                    {
                        DateTime time = Convert.ToDateTime("20" + currentTerm.Substring(0, 2) + "-" + currentTerm.Substring(2, 2) + "-" + currentTerm.Substring(4, 2));
                        // AddDays carries over month and year ends, and the year is written back
                        // as its last two digits.
                        time = time.AddDays((Int32)((termIndex - 1) / this.TermClycle));
                        termIndex %= this.TermClycle;
                        if (termIndex == 0) termIndex = this.TermClycle;
                        return time.Year.ToString().Substring(2, 2) + time.Month.ToString("D2") + time.Day.ToString("D2") + termIndex.ToString().PadLeft(len, '0');
                    }
                    else
                    {
                        return currentTerm.Substring(0, 6) + termIndex.ToString().PadLeft(len, '0');
                    }
                }
                else if (this.TermFormat == 1)
                {
                    // Format 1: the first two characters are kept, and characters 2 to 4 form a
                    // three-digit counter. Example: "20023120" plus 1 with a cycle of 120 gives
                    // index 121, counter 23 + 1 = 24 and index 1, so "20024001".
                    Int32 len = currentTerm.Length - 5;
                    Int32 termIndex = Convert.ToInt32(currentTerm.Substring(5)) + count;
                    if (termIndex > this.TermClycle)
                    {
                        Int32 year = Convert.ToInt32(currentTerm.Substring(2, 3));
                        year = year + (Int32)((termIndex - 1) / this.TermClycle);
                        termIndex %= this.TermClycle;
                        if (termIndex == 0) termIndex = this.TermClycle;
                        return currentTerm.Substring(0, 2) + year.ToString("D3") + termIndex.ToString().PadLeft(len, '0');
                    }
                    else
                    {
                        return currentTerm.Substring(0, 5) + termIndex.ToString().PadLeft(len, '0');
                    }
                }
            }
            // Fallback for terms without a cycle; a term outside the Int32 range makes
            // Convert.ToInt32 throw.
            return (Convert.ToInt32(currentTerm) + count).ToString();
        }
    }

    public class LotteryNumberInfo
    {
        public LotteryNumberInfo(String name, Int32 maxValue, Int32 minValue)
        {
            this.Name = name;
            this.MaxValue = maxValue;
            this.MinValue = minValue;
        }

        public String Name { get; private set; }
        public Int32 MaxValue { get; private set; }
        public Int32 MinValue { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public class LotteryPlayType
    {
        public LotteryPlayType(String typeName, IEnumerable<Int32> numberIndexs, Boolean beCombination = false)
        {
            this.TypeName = typeName;
            // The indices are copied, so later changes to the caller's sequence do not affect this
            // play type.
            this.NumberIndexs = new List<Int32>(numberIndexs);
            this.BeCombination = beCombination;
        }

        public String TypeName { get; private set; }
        public List<Int32> NumberIndexs { get; private set; }
        public Boolean BeCombination { get; private set; }

        public override string ToString()
        {
            return this.TypeName;
        }

        /// <summary>
        /// Returns true only when the name, the combination flag and the index lists all match,
        /// element by element and in the same order; [1, 2] and [2, 1] count as different.
        /// </summary>
        public static Boolean IsSame(LotteryPlayType p1, LotteryPlayType p2)
        {
            if (p1.TypeName != p2.TypeName)
                return false;

            if (p1.BeCombination != p2.BeCombination)
                return false;

            if (p1.NumberIndexs.Count != p2.NumberIndexs.Count)
                return false;

            for (Int32 i = 0; i < p1.NumberIndexs.Count; i++)
            {
                if (p1.NumberIndexs[i] != p2.NumberIndexs[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Like IsSame, but ignores TypeName and BeCombination and compares only the ordered index
        /// lists.
        /// </summary>
        public static Boolean IsNumberIndexsSame(LotteryPlayType p1, LotteryPlayType p2)
        {
            if (p1.NumberIndexs.Count != p2.NumberIndexs.Count)
                return false;

            for (Int32 i = 0; i < p1.NumberIndexs.Count; i++)
            {
                if (p1.NumberIndexs[i] != p2.NumberIndexs[i])
                    return false;
            }

            return true;
        }
    }

    public struct NumberDuring
    {
        /// <summary>
        /// Chaining to this() zero-initialises the struct, so its auto-properties can be assigned
        /// inside the constructor.
        /// </summary>
        public NumberDuring(Byte maxValue, Byte minValue)
            : this()
        {
            this.MaxValue = maxValue;
            this.MinValue = minValue;
        }

        public Byte MaxValue { get; set; }
        public Byte MinValue { get; set; }
    }
}
