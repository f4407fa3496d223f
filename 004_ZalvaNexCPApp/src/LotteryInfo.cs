using System.Collections.Generic;
using System.Windows;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 彩种信息类
    /// </summary>
    public class LotteryInfo : ZalvaNex.NotifyPropertyChangedBase
    {
        /// <summary>
        /// 初始化 ZalvaNex.CP.App.LotteryInfo 类
        /// </summary>
        /// <param name="id">彩种编号</param>
        /// <param name="name">彩种名称</param>
        /// <param name="numberInfos">彩号信息集合（包含单个彩号出现次数的最大引用量）</param>
        /// <param name="minTermStringCount">表示期号所需最小位数</param>
        /// <param name="numberStringLen">开奖号码中彩号拼接成字符串的总长度（包括彩号与彩号间的分隔符以及起始结束标识等字符）</param>
        /// <param name="termClycle">每多少期重新编号一次</param>
        public LotteryInfo(string id, string name, List<LotteryNumberInfo> numberInfos, int minTermStringCount, int numberStringLen, int termClycle = int.MaxValue)
        {
            // The same NumberInfos list may be passed to several lottery infos, so a change to one
            // entry shows in every lottery that shares it.
            this.ID = id;
            this.Name = name;
            this.NumberInfos = numberInfos;
            this.MinTermStringCount = minTermStringCount;
            // TermClycle defaults to int.MaxValue, which means term numbers never restart within
            // the range of an int.
            this.TermClycle = termClycle;
            this.NumberStringLen = numberStringLen;
        }

        /// <summary>
        /// 获取彩种编号
        /// </summary>
        public string ID { get; private set; }
        /// <summary>
        /// 获取彩种名称
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// 获取彩号信息集合
        /// </summary>
        public List<LotteryNumberInfo> NumberInfos { get; private set; }
        /// <summary>
        /// 获取表示期号所需最小位数
        /// </summary>
        public int MinTermStringCount { get; private set; }
        /// <summary>
        /// 获取每多少期重新编号一次
        /// </summary>
        public int TermClycle { get; private set; }
        /// <summary>
        /// 获取开奖号码中彩号拼接成字符串的总长度（包括彩号与彩号间的分隔符以及起始结束标识等字符）
        /// </summary>
        public int NumberStringLen { get; private set; }

        /// <summary>
        /// 返回彩种名称
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returning the name lets list controls show the lottery directly. The name is also
            // the key used to restore the chosen lottery from user settings.
            return this.Name;
        }
    }
}
