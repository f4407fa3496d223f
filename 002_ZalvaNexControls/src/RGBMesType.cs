namespace ZalvaNex.Controls
{
    /// <summary>
    /// 显示信息类型 Win7 Style
    /// </summary>
    public enum RGBMesType
    {
        /// <summary>
        /// 无类型
        /// </summary>
        None,
        /// <summary>
        /// 确认
        /// </summary>
        Ok,
        /// <summary>
        /// 警告
        /// </summary>
        Warn,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
        /// <summary>
        /// 提问
        /// </summary>
        Question
    }
}
