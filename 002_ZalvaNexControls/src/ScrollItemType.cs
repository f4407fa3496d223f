namespace ZalvaNex.Controls
{
    /// <summary>
    /// 如何滚动
    /// </summary>
    public enum ScrollItemType
    {
        /// <summary>
        /// 当前的项目
        /// </summary>
        Current,
        /// <summary>
        /// 下一个
        /// </summary>
        Next,
        /// <summary>
        /// 上一个
        /// </summary>
        Prev,
        /// <summary>
        /// 第一个
        /// </summary>
        First,
        /// <summary>
        /// 最后一个
        /// </summary>
        Last,
    }
}
