using System;

namespace ZalvaNex.CP
{
    /// <summary>
    /// 彩票基础数据
    /// </summary>
    public class CPData
    {
        /// <summary>
        /// This ID holds the lottery type number, matching the CPType values, not a row key.
        /// </summary>
        public int ID { get; set; }        //彩票类型
        /// <summary>
        /// Data is a compressed string and has to be decompressed before use.
        /// </summary>
        public string Data { get; set; }        //基础数据压缩字符串
        public DateTime CreateTime { get; set; }        //创建时间
    }
}
