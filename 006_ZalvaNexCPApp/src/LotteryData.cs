/*
 * Represents one drawn term as an array of DataVector values and keeps terms in a doubly linked
 * chain, so each vector is also linked to the vector at the same position in the neighbouring
 * terms. Setting PrevData or NextData on one term updates the other term through the paired
 * setter. The equality guard at the top of each setter stops that mutual call from recursing.
 * DataString formats the values using separators from the current client and a layout from the
 * current lottery info, and ToString prefixes that text with the term.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public class LotteryData
    {
        /// <summary>
        /// Allocates one empty DataVector per position before linking, because the PrevData setter
        /// walks this.Data and reads prevData.Data at the same indices. prevData must therefore
        /// hold at least dataNum vectors.
        /// </summary>
        public LotteryData(Int32 dataNum, LotteryData prevData)
        {
            this.Data = new DataVector[dataNum];
            for (Int32 i = 0; i < dataNum; i++)
                this.Data[i] = new DataVector();
            this.PrevData = prevData;
        }

        public Int32 Term { get; set; }

        public DateTime TermDate { get; set; }

        public DataVector[] Data { get; private set; }

        private LotteryData _prevData;
        public LotteryData PrevData
        {
            get { return this._prevData; }
            set
            {
                if (this._prevData == value)
                    return;

                // Keeps the old neighbour so it can be unlinked after the new link is in place.
                // Example: moving A's prev from P to Q first links A's vectors to Q's. It then
                // sets Q.NextData = A, whose setter calls back here and stops at the guard.
                // Finally it clears P.NextData, but only if P still points at A.
                var _preData = this._prevData;
                this._prevData = value;
                if (this._prevData != null)
                {
                    for (Int32 i = 0; i < this.Data.Length; i++)
                        this.Data[i].PrevDataVector = this._prevData.Data[i];
                    this._prevData.NextData = this;
                }
                else
                {
                    for (Int32 i = 0; i < this.Data.Length; i++)
                        this.Data[i].PrevDataVector = null;
                }
                // The check avoids clearing a link that the old neighbour has already moved to
                // another term.
                if (_preData != null && _preData.NextData == this)
                    _preData.NextData = null;
            }
        }

        private LotteryData _nextData;
        public LotteryData NextData
        {
            get { return this._nextData; }
            set
            {
                if (this._nextData == value)
                    return;

                // Mirrors PrevData: it links vectors forward position by position, then makes the
                // new neighbour point back, and detaches the old neighbour only if that neighbour
                // still points here.
                var _aftData = this._nextData;
                this._nextData = value;
                if (this._nextData != null)
                {
                    for (Int32 i = 0; i < this.Data.Length; i++)
                        this.Data[i].NextDataVector = this._nextData.Data[i];
                    this._nextData.PrevData = this;
                }
                else
                {
                    for (Int32 i = 0; i < this.Data.Length; i++)
                        this.Data[i].NextDataVector = null;
                }
                if (_aftData != null && _aftData.PrevData == this)
                    _aftData.PrevData = null;
            }
        }

        #region 常用

        public String DataString
        {
            get
            {
                if (this.Data == null)
                    return "";

                // An empty separator is replaced by a single space, so numbers are always
                // separated and each removal below strips exactly one trailing separator.
                var zh = CoreApp.Current.CurrentClient.ZHSplit;
                if (zh == "") zh = " ";
                var zfh = CoreApp.Current.CurrentClient.ZFHSplit;
                if (zfh == "") zfh = " ";
                var fh = CoreApp.Current.CurrentClient.FHSplit;
                if (fh == "") fh = " ";

                var sb = new StringBuilder();

                // Single group: every vector's ToString is left-padded with '0' to
                // NumberStringLen. Example: values 3, 15 and 7 with length 2 and a space separator
                // give "03 15 07" once the trailing separator is removed.
                if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 1)
                {
                    foreach (var item in this.Data)
                    {
                        sb.Append(item.ToString().PadLeft(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, '0'));
                        sb.Append(zh);
                    }

                    if (zh != "")
                        sb.Remove(sb.Length - zh.Length, zh.Length);

                }
                else if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 2)
                {
                    // Two groups: the second key in the dictionary's enumeration order decides the
                    // layout. If it has at most one index, that number is written once after the
                    // ZFH separator; otherwise its numbers are joined by the FH separator. Values
                    // are cast to Int32 and formatted with "D" plus NumberStringLen, so 7 with
                    // length 2 becomes "07".
                    var numberIndexGroupLst = CoreApp.Current.CurrentLotteryInfo.NumberGroups.Values.ToList();
                    if (CoreApp.Current.CurrentLotteryInfo.NumberGroups[CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.ToList()[1]].Count <= 1)
                    {
                        foreach (var index in numberIndexGroupLst[0])
                        {
                            sb.Append(((Int32)this.Data[index].Value).ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen));
                            sb.Append(zh);
                        }

                        if (zh != "")
                            sb.Remove(sb.Length - zh.Length, zh.Length);

                        sb.Append(zfh);
                        sb.Append(((Int32)this.Data[numberIndexGroupLst[1][0]].Value).ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen));
                    }
                    else
                    {
                        foreach (var index in numberIndexGroupLst[0])
                        {
                            sb.Append(((Int32)this.Data[index].Value).ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen));
                            sb.Append(zh);
                        }

                        if (zh != "")
                            sb.Remove(sb.Length - zh.Length, zh.Length);

                        sb.Append(zfh);
                        foreach (var index in numberIndexGroupLst[1])
                        {
                            sb.Append(((Int32)this.Data[index].Value).ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen));
                            sb.Append(fh);
                        }

                        if (fh != "")
                            sb.Remove(sb.Length - fh.Length, fh.Length);
                    }
                }

                // With a group count other than one or two, nothing is appended and the result is
                // an empty string.
                return sb.ToString();
            }
        }
        #endregion

        public override String ToString()
        {
            return this.Term.ToString() + " | " + this.DataString;
        }
    }
}
