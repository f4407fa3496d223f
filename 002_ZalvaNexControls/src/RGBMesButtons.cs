namespace ZalvaNex.Controls
{
    /// <summary>
    /// Button set shown on a message box, from Ok to AbortRetryIgnore.
    /// </summary>
    public enum RGBMesButtons
    {
        /// <summary>
        /// 确定
        /// </summary>
        Ok,
        /// <summary>
        /// 确认取消
        /// </summary>
        OkCancel,
        YesNo,
        YesNoCancel,
        RetryCancel,
        AbortRetryIgnore
    }
}
