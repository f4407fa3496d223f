/*
 * Holds the draw history of the current user and lottery as a list expected in ascending term
 * order, capped at MaxDataCount, with items chained to their neighbours through PrevData and
 * NextData. LoadData and SaveData read and write the list as XML at DataPath. ImportData and
 * ExportData convert it to and from delimited text, and NewData, EditData and DeleteData change
 * single draws. Changes are announced through RaiseDataChanged, which passes the DataSourceChanged
 * raise to CoreApp.Current.Invoke when it is called on a background thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ZalvaNex;
using ZalvaNex.DataEngine;
using System.Xml.Linq;
using System.Windows.Threading;

namespace ZalvaNex.CP.App
{
    public class LotteryDataSourceManager : NotifyPropertyChangedBase
    {
        #region 构造函数

        /// <summary>
        /// The list is created once with MaxDataCount capacity, and later methods clear and refill
        /// that same instance, so a held DataSource reference stays current.
        /// </summary>
        public LotteryDataSourceManager(int maxDataCount = 1000)
        {
            this.MaxDataCount = maxDataCount;
            this.DataSource = new List<LotteryData>(this.MaxDataCount);
        }

        #endregion

        #region 数据访问、处理

        /// <summary>
        /// 最大读取数据量
        /// </summary>
        public int MaxDataCount { get; private set; }
        /// <summary>
        /// 开奖数据文件路径
        /// </summary>
        public string DataPath
        {
            get
            {
                // The file is per user and per lottery, e.g. "<UserFolderPath><ID>_data.xml";
                // UserFolderPath already ends with a separator.
                return CoreApp.Current.CurrentClient.UserFolderPath + CoreApp.Current.CurrentLotteryInfo.ID + "_data.xml";
            }
        }


        /// <summary>
        /// 最近开奖数据的期号
        /// </summary>
        public int LatestDataTerm
        {
            // 0 while the list is empty, otherwise the last item's term; ImportData uses it as the
            // cut-off for appending.
            get;
            private set;
        }

        public event EventHandler<RGBEventArgs> DataUpdateError;

        public event EventHandler<RGBEventArgs> DataSourceChanged;

        public List<LotteryData> DataSource { get; private set; }


        /// <summary>
        /// 载入开奖数据数据
        /// </summary>
        public void LoadData()
        {
            // State is reset before the file check, so a missing file leaves an empty list and
            // raises no DataSourceChanged.
            this.DataSource.Clear();
            this.LatestDataTerm = 0;
            
            var path = this.DataPath;          

            if (File.Exists(path) == true)//存在数据
            {
                var data = FileSystem.ReadXElementWithSafe(path);

                // A null read skips parsing but still raises the change event with the now empty
                // list.
                if (data != null)
                {
                    this.LoadXmlDataStream(data);                   
                }
                if (this.DataSource.Count != 0)
                {
                    this.LatestDataTerm = DataSource[DataSource.Count - 1].Term;
                }
                this.RaiseDataChanged();
            }
        }
        /// <summary>
        /// 保存所有数据
        /// </summary>
        public void SaveData()
        {
            // Writes the attributes LoadXmlDataStream reads: ID for the term, CPData for the
            // numbers and Date for the draw time. The whole file is rewritten from the full list
            // on each save.
            var xml =new XElement("Data");
            var len = CoreApp.Current.CurrentLotteryInfo.NumberStringLen;
            XElement xitem;
            foreach (var item in this.DataSource )
            {
                xitem = new XElement("Item",
                    new XAttribute("ID", item.Term.ToString()),
                     new XAttribute("CPData", item.Data.ToSplitNumberString(len, ",")),
                    new XAttribute("Date", item.TermDate.ToString("yyyy-MM-dd HH:mm:ss")));

                xml.Add(xitem);
            }
            
            FileSystem.SaveSafeFileForString(xml.ToString(), this.DataPath);
        }
       
        /// <summary>
        /// 将数据进行格式化批量更新
        /// </summary>
        /// <param name="dataString">要批量更新的数据</param>
        /// <param name="dataSplitStrings1">数据期号、开奖号码、时间的分隔字符串数组</param>
        /// <param name="dataSplitStrings2">开奖号码各个位置数字的分隔符；全为空时每个字符是一个号码</param>
        /// <param name="append">是否将数据 追加到 原有数据之后</param>
        public void ImportData(string dataString, string[] dataSplitStrings1, string[] dataSplitStrings2, bool append = true)
        {
            // Each non-empty line is one draw: term, numbers and an optional date (the rest of the
            // line), split by dataSplitStrings1 in that order; numbers are split again by
            // dataSplitStrings2.
            string[] datas = dataString.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            LotteryData first = null;
            List<LotteryData> temp = new List<LotteryData>();
            foreach (var item in datas)
            {
                // Splitting into at most three parts keeps any separator inside the date field,
                // such as a space between date and time. A line with fewer than two fields throws,
                // and DataSource is still unchanged at that point, because it is only replaced
                // after every line parses.
                var tempData = item.Split(dataSplitStrings1, 3, StringSplitOptions.RemoveEmptyEntries);
                // With all separators null or empty, each character is one number, so "01234"
                // gives 0,1,2,3,4; otherwise the field is split and empty pieces are dropped.
                var temp2 = dataSplitStrings2.All(string.IsNullOrEmpty) ? tempData[1].Select(x => x.ToString()).ToArray() : tempData[1].Split(dataSplitStrings2, StringSplitOptions.RemoveEmptyEntries);
                // Links to the previous imported line, so the lines must already be in ascending
                // term order.
                var data = new LotteryData(temp2.Length, first);
                data.Term = Convert.ToInt32(tempData[0]);
                // With no third field, the date is DateTime's default.
                data.TermDate = tempData.Length > 2 ? Convert.ToDateTime(tempData[2]) : default(DateTime);
                for (int i = 0; i < data.Data.Length; i++)
                {
                    data.Data[i].Value = Convert.ToSingle(temp2[i]);
                }
                temp.Add(data);
                first = data;                
            }
            // Append mode keeps only imported terms above LatestDataTerm, in input order, and
            // links the first kept one to the existing last item. Example: with draws up to term
            // 100 loaded, importing 99,100,101,102 appends 101 and 102, and 101's PrevData becomes
            // the stored 100 rather than the imported one.
            var lastD = this.LatestDataTerm;
            List<LotteryData> data2;
            if (append == true)
            {
                data2 = new List<LotteryData>(this.DataSource);
                var set = true;
                LotteryData lastData = null;
                if (data2.Count != 0)
                {
                    lastData = data2[data2.Count - 1];
                }               
                foreach (var item in temp)
                {                    
                    if (item.Term > lastD)
                    {
                        if (set == true)
                        {
                            if (lastData != null)
                            {
                                item.PrevData = lastData;
                            }
                            set = false;
                        }
                        data2.Add(item);
                    }
                }
            }
            else
            {
                // Replace mode takes the imported lines as given, with no term filtering.
                data2 = temp;
            }

            // Oldest entries leave from the front until the cap holds: 1000 stored plus 5 new with
            // a cap of 1000 drops the first 5.
            while (data2.Count > this.MaxDataCount)
            {
                data2.RemoveAt(0);
            }

            // The first kept item must not point back to a dropped or older draw, so its PrevData
            // is cleared.
            if (data2.Count > 0)
            {
                data2[0].PrevData = null;
            }
            this.DataSource.Clear();
            this.DataSource.AddRange(data2);
                        
            this.LatestDataTerm = this.DataSource.Count == 0 ? 0 : this.DataSource[this.DataSource.Count - 1].Term;
            this.RaiseDataChanged();
        }


        /// <summary>
        /// Wraps each separator in a one-element array, so an empty or null dataSplitString2
        /// selects one number per character.
        /// </summary>
        public void ImportData(string dataString, string dataSplitString1, string dataSplitString2, bool append = true)
        {
            this.ImportData(dataString, new string[] { dataSplitString1 }, new string[] { dataSplitString2 }, append);
        }

        /// <summary>
        /// Produces the same layout ImportData reads, one draw per CRLF-terminated line, so an
        /// export can be imported again with the same separators.
        /// </summary>
        public string ExportData(string dataSplitString1="\t",string dataSplitString2=",", bool containTime = true)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var len = CoreApp.Current.CurrentLotteryInfo.NumberStringLen;
            foreach (var item in this.DataSource)
            {
                sb.Append(item.Term.ToString());
                sb.Append(dataSplitString1);
                sb.Append(item.Data.ToSplitNumberString(len, dataSplitString2));
                // Without the time, a re-import of this text gets DateTime's default date.
                if (containTime)
                {
                    sb.Append(dataSplitString1);
                    sb.Append(item.TermDate.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        #region 数据访问、处理-------------增、删、改---自动填入-------------saas


        /// <summary>
        /// 新增开奖数据
        /// </summary>
        /// <param name="newData">新数据项</param>
        public ObjectResult NewData(LotteryData newData)
        {
            ObjectResult result = new ObjectResult();
            // A duplicate term gives Result -1 and leaves the list untouched; success gives 1.
            var data = this.DataSource.Find(x => x.Term == newData.Term);
            if (data != null)
            {
                result.Result = -1;
                result.Remarks = "同一期数据不能重复添加！";
                return result;
            }

            LotteryData prevDataItem=null;
            LotteryData nextDataItem = null;
            // The scan relies on ascending terms: prev ends as the last smaller term and next as
            // the first larger. Example: with terms 10, 12, 15 and a new 13, prev is 12 and next
            // is 15, so 13 is inserted at the index of 15.
            foreach (var item in this.DataSource)//查找出新增数据的上一期数据和下一期数据
            {
                if (item.Term > newData.Term)
                {
                    nextDataItem = item;
                    break;
                }
                else if (item.Term < newData.Term)
                {
                    prevDataItem = item;
                }                   
            }
            newData.PrevData = prevDataItem;//重置数据的前驱和后驱
            newData.NextData = nextDataItem;

            // No larger term makes the new draw the latest, so it goes at the end, even into an
            // empty list; no smaller term puts it first.
            if (nextDataItem == null)
            {
                this.DataSource.Add(newData);
            }
            else if (prevDataItem == null)
            {
                this.DataSource.Insert(0, newData);
            }
            else
            {
                this.DataSource.Insert(this.DataSource.IndexOf(nextDataItem), newData);
            }

            // Trimming a full list drops the oldest draws and cuts the new head's link to them.
            while (this.DataSource.Count > this.MaxDataCount)
            {
                this.DataSource[0].NextData = null;
                this.DataSource.RemoveAt(0);
            }

            this.LatestDataTerm = this.DataSource.Count == 0 ? 0 : this.DataSource[this.DataSource.Count - 1].Term;
            this.RaiseDataChanged();

            result.Result = 1;
            result.Remarks = "开奖数据新增成功。";
            return result;


        }

        /// <summary>
        /// 修改开奖数据
        /// </summary>
        /// <param name="newData">修改写数据</param>
        public ObjectResult EditData(LotteryData newData)
        {
            ObjectResult result = new ObjectResult();
            // Only the number values are copied, indexed over the stored draw's length, so newData
            // needs at least that many. Term and date keep their stored values, so LatestDataTerm
            // does not change.
            var data = this.DataSource.Find(x => x.Term == newData.Term);
            if (data == null)
            {
                result.Result = -1;
                result.Remarks = "要修改的开奖数据不存在！";
                return result;
            }

            for (int i = 0; i < data.Data.Length; i++)
            {
                data.Data[i].Value = newData.Data[i].Value;                                    
            }
            

            this.RaiseDataChanged();

            result.Result = 1;
            result.Remarks = "开奖数据修改成功。";
            return result;
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="term">开奖期数据</param>
        public ObjectResult DeleteData(int term)
        {
            ObjectResult result = new ObjectResult();
            // An unknown term gives -1. Otherwise the removed draw's links are cleared and the
            // following draw's PrevData points to the preceding draw, so the chain skips the gap.
            var data = this.DataSource.Find(x => x.Term == term);
            if (data == null)
            {
                result.Result = -1;
                result.Remarks = "要删除的开奖数据不存在！";
                return result;
            }

            var index = this.DataSource.IndexOf(data);
            LotteryData prevData = null;
            LotteryData nextData = null;
            // At either end a neighbour stays null; deleting the first draw leaves the next one
            // with a null PrevData.
            if (index != 0)
            {
                prevData = this.DataSource[index - 1];
            }
            if (index != this.DataSource.Count - 1)
            {
                nextData = this.DataSource[index + 1];
            }
            data.PrevData = null;
            data.NextData = null;
            if (nextData != null)
            {
                nextData.PrevData = prevData;
            }

            this.DataSource.Remove(data);            
            this.LatestDataTerm = this.DataSource.Count == 0 ? 0 : this.DataSource[this.DataSource.Count - 1].Term;
            this.RaiseDataChanged();

            result.Result = 1;
            result.Remarks = "开奖数据删除成功。";
            return result;
            
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="terms">开奖期数据列表</param>
        public ObjectResult DeleteData(List<int> terms)
        {          

            LotteryData data;
            LotteryData prevData = null;
            LotteryData nextData = null;
            // Terms not in the list are skipped silently, and each found draw is unlinked as in
            // the single-term overload. The result is always 1, with one change event at the end
            // even when nothing was removed.
            foreach (var term in terms)
            {
                data = this.DataSource.Find(x => x.Term == term);
                if (data != null)
                {
                    var index = this.DataSource.IndexOf(data);                    
                    prevData = null;
                    nextData = null;
                    if (index != 0)
                    {
                        prevData = this.DataSource[index - 1];
                    }
                    if (index != this.DataSource.Count - 1)
                    {
                        nextData = this.DataSource[index + 1];
                    }
                    data.PrevData = null;
                    data.NextData = null;
                    if (nextData != null)
                    {
                        nextData.PrevData = prevData;
                    }

                    this.DataSource.Remove(data);
                }
            }
            ObjectResult result = new ObjectResult();
            this.LatestDataTerm = this.DataSource.Count == 0 ? 0 : this.DataSource[this.DataSource.Count - 1].Term;
            this.RaiseDataChanged();

            result.Result = 1;
            result.Remarks = "开奖数据删除成功。";
            return result;

        }

        #endregion
        #endregion

        #region 方法


        /// <summary>
        /// Loads the draws sorted by term.
        /// </summary>
        private void LoadXmlDataStream(XElement dataxml)
        {
            // Appends to DataSource without clearing it, so LoadData clears it first.
            LotteryData first = null;
            List<XElement> temps = new List<XElement>();
            foreach (var item in dataxml.Elements("Item"))
            {
                temps.Add(item);
            }

            // ID is parsed as an int both for sorting and as the term, so a missing or non-numeric
            // ID throws, as does a missing Date.
            foreach (var item in temps.OrderBy(x => Convert.ToInt32(x.Attribute("ID").Value)))
            {
                // CPData may separate numbers with '|' or ','.
                var temp = item.Attribute("CPData").Value.Replace('|', ',');

                var temp2 = temp.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                var data = new LotteryData(temp2.Length, first);
                data.Term = Convert.ToInt32(item.Attribute("ID").Value);
                data.TermDate = Convert.ToDateTime(item.Attribute("Date").Value);
                for (int i = 0; i < data.Data.Length; i++)
                {
                    data.Data[i].Value = Convert.ToSingle(temp2[i]);
                }

                this.DataSource.Add(data);
                first = data;
            }
        }
        

        /// <summary>
        /// 调用数据改变事件
        /// </summary>
        private void RaiseDataChanged()
        {
            // Only the thread's IsBackground flag decides the route: a background thread passes
            // the raise to CoreApp.Current.Invoke, while any foreground thread raises directly on
            // itself.
            if (System.Threading.Thread.CurrentThread.IsBackground==true)
            {
                CoreApp.Current.Invoke(new Action(() =>
                {
                    if (this.DataSourceChanged != null)
                    {
                        DataSourceChanged(this, new RGBEventArgs());
                    }
                }));               
            }
            else if (this.DataSourceChanged != null)
            {
                DataSourceChanged(this, new RGBEventArgs());
            }
           
        }
        #endregion
    }
}
