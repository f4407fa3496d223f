namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 彩票号码信息类
    /// </summary>
    public class LotteryNumberInfo
    {
        /// <param name="name">号码列名称</param>
        /// <param name="maxValue">最大值</param>
        /// <param name="minValue">最小值</param>
        public LotteryNumberInfo(string name, int maxValue, int minValue)
        {
            // Values are stored as given; nothing checks that minValue is not greater than
            // maxValue.
            this.Name = name;
            this.MaxValue = maxValue;
            this.MinValue = minValue;
        }

        #region 属性
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 最大值
        /// </summary>
        public int MaxValue { get; private set; }

        /// <summary>
        /// 最小值
        /// </summary>
        public int MinValue { get; private set; }
        #endregion
    }
}
