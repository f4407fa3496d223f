/*
 * Keeps the available lottery infos and play types and tracks which of each is current. Each
 * change raises PropertyChanged and then a typed event carrying the new and old values. Draw
 * formatting and term arithmetic both read the current selection, so both must be set before those
 * methods are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public class LotteryInfoManager : NotifyPropertyChangedBase
    {
        private LotteryInfo _currentLotteryInfo;

        private LotteryPlayType _currentPlayType;

        public List<LotteryInfo> AllLotteryInfos { get; private set; }

        public LotteryInfo CurrentLotteryInfo
        {
            get
            {
                return this._currentLotteryInfo;
            }
            set
            {
                // Compares by reference. Assigning the same instance again raises nothing.
                if (this._currentLotteryInfo != value)
                {
                    object obj = this._currentLotteryInfo;
                    this._currentLotteryInfo = value;
                    // PropertyChanged fires before CurrentLotteryInfoChanged, and the event
                    // arguments take the new value first and the old value second.
                    base.RaisePropertyChanged("CurrentLotteryInfo");
                    if (this.CurrentLotteryInfoChanged != null)
                    {
                        this.CurrentLotteryInfoChanged(this, new ValueChangedEventArgs(value, obj));
                    }
                }
            }
        }

        public event EventHandler<ValueChangedEventArgs> CurrentLotteryInfoChanged;

        public List<LotteryPlayType> PlayTypes { get; private set; }

        public LotteryPlayType CurrentPlayType
        {
            get
            {
                return this._currentPlayType;
            }
            set
            {
                // Follows the same reference check and event order as CurrentLotteryInfo.
                if (this._currentPlayType != value)
                {
                    object obj = this._currentPlayType;
                    this._currentPlayType = value;
                    base.RaisePropertyChanged("CurrentPlayType");
                    if (this.CurrentPlayTypeChanged != null)
                    {
                        this.CurrentPlayTypeChanged(this, new ValueChangedEventArgs(value, obj));
                    }
                }
            }
        }

        public event EventHandler<ValueChangedEventArgs> CurrentPlayTypeChanged;

        public LotteryInfoManager(List<LotteryInfo> allLotteryInfos, List<LotteryPlayType> playTypes)
        {
            this.AllLotteryInfos = allLotteryInfos;
            this.PlayTypes = playTypes;
        }

        /// <summary>
        /// Takes the draw values at the play type's NumberIndexs, in that order, pads each with
        /// zeros to NumberStringLen, and joins them with splitString. Example: values rendering as
        /// 3 and 5 with width 2 give "03 05".
        /// </summary>
        public string GetDataStringForCurPlayType(LotteryData data, string splitString = " ")
        {
            string text = "";
            LotteryPlayType currentPlayType = this.CurrentPlayType;
            for (int i = 0; i < currentPlayType.NumberIndexs.Count; i++)
            {
                if (i == 0)
                {
                    text += data.Data[currentPlayType.NumberIndexs[i]].ToString().PadLeft(this.CurrentLotteryInfo.NumberStringLen, '0');
                }
                else
                {
                    text = text + splitString + data.Data[currentPlayType.NumberIndexs[i]].ToString().PadLeft(this.CurrentLotteryInfo.NumberStringLen, '0');
                }
            }
            return text;
        }

        /// <summary>
        /// Adds count to the numeric term. When the lottery has a finite TermClycle, the last
        /// MinTermStringCount digits are treated as a daily sequence and the first six digits as a
        /// yyMMdd date.
        /// </summary>
        public string GetNextDataTerm(string currentTerm, int count)
        {
            int num = Convert.ToInt32(currentTerm) + count;
            string text = num.ToString();
            if (this.CurrentLotteryInfo.TermClycle != int.MaxValue)
            {
                // Sequence digits beyond the cycle roll over into the date. A sequence exactly
                // equal to TermClycle is kept unchanged, because the check is strictly greater
                // than.
                int num2 = Convert.ToInt32(text.Substring(text.Length - this.CurrentLotteryInfo.MinTermStringCount));
                if (num2 > this.CurrentLotteryInfo.TermClycle)
                {
                    // The two-digit year is read as 20yy.
                    DateTime dateTime = Convert.ToDateTime("20" + text.Substring(0, 2) + "-" + text.Substring(2, 2) + "-" + text.Substring(4, 2));
                    // Example: with cycle 120, sequence 121 moves the date one day forward and
                    // becomes 001, while sequence 240 moves it two days and becomes 000.
                    dateTime = dateTime.AddDays((double)(num2 / this.CurrentLotteryInfo.TermClycle));
                    text = string.Concat(new object[]
                    {
                        dateTime.Year.ToString().Substring(2, 2),
                        dateTime.Month.ToString("D2"),
                        dateTime.Day.ToString("D2"),
                        (num2 % this.CurrentLotteryInfo.TermClycle).ToString().PadLeft(this.CurrentLotteryInfo.MinTermStringCount, '0')
                    });
                }
            }
            return text;
        }
    }
}
