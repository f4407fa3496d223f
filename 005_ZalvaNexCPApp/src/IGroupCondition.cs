using System;
using System.Xml.Linq;
using System.Security.Cryptography;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 与标准条件交互接口
    /// </summary>
    public interface IGroupCondition
    {
        /// <summary>
        /// 请求删除自身
        /// </summary>
        event EventHandler OnAskDelete;

        /// <summary>
        /// 条件标识
        /// </summary>
        string ConditionTitle { get; }

        /// <summary>
        /// 条件有效性
        /// </summary>
        bool IsConditionEnabled { get; set; }

        /// <summary>
        /// 生成Xml标准条件表达数据文档对象
        /// </summary>
        /// <returns></returns>
        XElement ToXml();

        /// <summary>
        /// 加载标准条件表达数据文档对象
        /// </summary>
        /// <param name="config"></param>
        void LoadXml(XElement config);

        /// <summary>
        /// 条件表达式数据
        /// </summary>
        ConditionExpData Expression { get; }
    }
}
