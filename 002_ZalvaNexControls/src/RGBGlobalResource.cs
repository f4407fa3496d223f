namespace ZalvaNex.Controls
{
    /// <summary>
    /// Keys of the application-wide theme resources.
    /// </summary>
    public static class RGBGlobalResource
    {
        /// <summary>
        /// 主题主色画刷
        /// </summary>
        public const string MainBrushKey = "MainBrush";
    }
}
