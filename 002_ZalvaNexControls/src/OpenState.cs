namespace ZalvaNex.Controls
{
    /// <summary>
    /// 窗口所处的工作状态
    /// </summary>
    public enum OpenState
    {
        /// <summary>
        /// 打开状态
        /// </summary>
        Open,
        /// <summary>
        /// 打开,但是会显示列表
        /// </summary>
        OpenMode,
        /// <summary>
        /// 详细打开状态
        /// </summary>
        DetailOpen,
        /// <summary>
        /// 详细打开状态,但是会显示列表
        /// </summary>
        DetailOpenMode,
        /// <summary>
        /// 关闭
        /// </summary>
        Closed
    }
}
