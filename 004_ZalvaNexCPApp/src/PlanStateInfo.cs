namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 方案状态信息的类
    /// </summary>
    public class PlanStateInfo
    {
        /// <summary>
        /// 方案级别、倍投，翻倍等方案设置
        /// </summary>
        public PlanParameter Parameter { get; set; }
        /// <summary>
        /// 赔率，比如1.8%
        /// </summary>
        public double Correction { get; set; }
        /// <summary>
        /// 最大允许错次
        /// </summary>
        public int MaxError { get; set; }
        /// <summary>
        /// 当前错次
        /// </summary>
        public int CurError { get; set; }
        /// <summary>
        /// 最大对次
        /// </summary>
        public int MaxRight { get; set; }
        /// <summary>
        /// 当前对次
        /// </summary>
        public int CurRight { get; set; }
        /// <summary>
        /// 已经循环投注次数
        /// </summary>
        public int ClycleCount { get; set; }
        /// <summary>
        /// 如果投注，还能投注期数（达到最大循环数则为-1）
        /// </summary>
        public int RemainTermCount { get; set; }
        /// <summary>
        /// 下一期的内容
        /// </summary>
        public string NextData { get; set; }
    }
}
