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
        Question,
        Information = Ok, Info = Ok, INFORMATION = Ok, Message = Ok, Prompt = Ok, OK = Ok,
        Success = Ok, Succeed = Ok, SUCCESS = Ok,
        Warning = Warn, Waring = Warn, Warnning = Warn, WARNING = Warn, Exclamation = Warn, Worry = Warn, 警告 = Warn,
        ERROR = Error, 错误 = Error, 错误提示 = Error,
        Ask = Question, Confirm = Question, QUESTION = Question, 询问提示 = Question
    }
}
