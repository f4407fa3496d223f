using System.Windows;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 页面事件基类
    /// </summary>
    public interface IPage
    {
        /// <summary>
        /// 冻结页面响应
        /// </summary>
        bool IsFrozen { get; set; }

        /// <summary>
        /// 释放资源
        /// </summary>
        void Release();

        /// <summary>
        /// 通知全局信息变更
        /// </summary>
        /// <param name="changeType"></param>
        /// <param name="p"></param>
        void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p);

        /// <summary>
        /// 执行全局信息变更
        /// </summary>
        void ApplyChangedGlobalInfo();
    }
}
