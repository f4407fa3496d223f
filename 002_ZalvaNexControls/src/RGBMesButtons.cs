/*
 * Names the button sets a message box may offer; the extra spellings, such as None and Close,
 * alias existing values.
 */
namespace ZalvaNex.Controls
{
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
        AbortRetryIgnore,
        /// <summary>
        /// All six names equal Ok, so None cannot be told apart from Ok.
        /// </summary>
        OK = Ok, None = Ok, Close = Ok, Confirm = Ok, 确认 = Ok, 按钮_确定 = Ok,
        OKCancel = OkCancel, OKCanel = OkCancel, OKAndCancel = OkCancel, 确定取消 = OkCancel,
        Yes = YesNo, 是否 = YesNo
    }
}
