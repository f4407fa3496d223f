using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 方案类型枚举
    /// </summary>
    public enum PlanType
    {
        /*基本预测类型*/
        /// <summary>
        /// 基本常规预测
        /// </summary>
        BasicNormPlan=0,
        /// <summary>
        /// 单排数字方案
        /// </summary>
        DSPlan          =1,
        /// <summary>
        /// 定位距离单排数字方案
        /// </summary>
        DWDSPlan        =2,
        /// <summary>
        /// 隔数单排数字预测方案
        /// </summary>
        GSPlan          =3,
        /*扩展预测类型*/ 
        /// <summary>
        /// 常规位置类扩展方案
        /// </summary>
        ExtendNormPlan=4,
        /// <summary>
        /// 类型区分为预测单排数字的方案
        /// </summary>
        LXDSPlan        =5,
        /// <summary>
        /// 类型区分为每期预测一个或多个间距的方案
        /// </summary>
        JXPlan          =6,
        /*多参数预测类型*/
        /// <summary>
        /// 多参数预测方案
        /// </summary>
        MCPlan          =7,

        /*专业彩种预测类型*/
        /// <summary>
        /// 北京PK拾跨度预测方案
        /// </summary>
        Extend_QHPlan=8,
        /// <summary>
        /// 浙江11选5龙虎和值预测方案
        /// </summary>
        Extend_LSHZPlan=9,
        /// <summary>
        /// 广东11选5龙虎和值预测方案
        /// </summary>
        Extend_YLHZPlan=10,
        /// <summary>
        /// 山东11选5区间整数预测方案
        /// </summary>
        Extend_SQZYPlan=11,
        /// <summary>
        /// 11选5的单个奖号的方案预测方案
        /// </summary>
        Extend_DXPlan=12,
        /// <summary>
        /// 江苏快三红十大单选预测方案
        /// </summary>
        Extend_HZRDDXPlan=13,
        /// <summary>
        /// 广东11选5龙虎和值单双预测方案
        /// </summary>
        Extend_YLHZDSPlan=14,
        定位 = DSPlan, 公式 = GSPlan, 趣味 = DWDSPlan, 麻吃 = MCPlan,
    }
}
