/*
 * Gives names to the integer codes for client service states, core client states, lottery service
 * states and the success value of a result, so callers compare against names rather than raw
 * numbers.
 */
namespace ZalvaNex.CP.App {
    /// <summary>
    /// 服务状态分界：0～2为基础版本，大于2或小于0（试用）可使用专业功能
    /// </summary>
    public enum ClientServiceState {
        DataUpdated = 0,
        DataUpdating = 3
    }

    public enum CoreClientServiceState {
        NormalUser = 2
    }

    public static class LotteryServiceState {
        public const int TIMEOUT = 0;
        public const int BEFORE_ACTIVATED = 3;
    }

    /// <summary>
    /// ObjectResult.Result 的取值
    /// </summary>
    public static class ClientResult {
        public const int Success = 1;
    }
}
