namespace ZalvaNex.Controls
{
    /// <summary>
    /// 验证的时机
    /// </summary>
    public enum ValidateTime
    {
        /// <summary>
        /// 当输入文本时验证
        /// </summary>
        OnTextInput,
        /// <summary>
        /// 当失去焦点时进行验证
        /// </summary>
        OnLostFocus
    }
}
