using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 分组统计受限页面接口
    /// </summary>
    public interface IGroupPage : IPage
    {
        /// <summary>
        /// 集群配置
        /// </summary>
        /// <returns></returns>
        ZalvaNex.ObjectResult GetConfig();

        /// <summary>
        /// 配置
        /// </summary>
        /// <param name="config"></param>
        void SetConfig(XElement config);

        /// <summary>
        /// 支持的函数
        /// </summary>
        /// <returns></returns>
        ZalvaNex.ObjectResult GetFunctionMetadata();

        /// <summary>
        /// 加入集群条件
        /// </summary>
        /// <param name="condition"></param>
        void AddCondition(IGroupCondition condition);

        /// <summary>
        /// 清空集群条件
        /// </summary>
        void ClearCondition();
    }
}
