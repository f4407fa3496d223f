/*
 * Message box results; later names are aliases of existing values.
 */
namespace ZalvaNex.Controls
{
    /// <summary>
    /// 消息框返回结果
    /// </summary>
    public enum RGBMesResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No,
        Retry,
        Abort,
        Ignore,
        /// <summary>
        /// Aliases share their target's value, so they compare equal to Ok or Yes.
        /// </summary>
        OK = Ok,
        确定 = Ok,
        是 = Yes
    }
}
