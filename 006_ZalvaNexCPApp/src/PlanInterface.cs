using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 云方案的状态
    /// </summary>
    public enum CloudPlanState
    { 
        /// <summary>
        /// 未初始化
        /// </summary>
        Uninitialized,
        /// <summary>
        /// 正常或未评估
        /// </summary>
        Norm,
        /// <summary>
        /// 方案有错误
        /// </summary>
        Error,
        /// <summary>
        /// 用户没有授权对应的方案
        /// </summary>
        Unauthorized
    }

    /// <summary>
    /// 方案数据热区类型
    /// </summary>
    public enum DMSMType
    {
        /// <summary>
        /// 胆码
        /// </summary>
        DM,
        /// <summary>
        /// 杀码
        /// </summary>
        SM,
        D = DM, DS = DM, Dan = DM, DanMa = DM, DingMa = DM, DefinedMulti = DM, 定码 = DM,
        杀码 = SM
    }

    /// <summary>
    /// 彩票在计算组合时需要数字去重
    /// </summary>
    public enum LotteryArrangement
    {
        /// <summary>
        /// 允许数据重复的排列
        /// </summary>
        RepeatPermutation,
        /// <summary>
        /// 数据不能重复的排列
        /// </summary>
        DistrinctPermutation,
        /// <summary>
        /// 允许数据重复的组合
        /// </summary>
        RepeatCombination,
        /// <summary>
        /// 数据不能重复的组合
        /// </summary>
        DistrinctCombination,
        有序重号 = RepeatPermutation, 有序不重 = DistrinctPermutation, 无序重号 = RepeatCombination, 无序号码 = DistrinctCombination
    }

    /// <summary>
    /// The contract that every prediction plan type implements. Name, grouping, cycle limits,
    /// parameter sets and the calculation of DMSM conditions are all reached through it.
    /// </summary>
    public interface IDataPlan
    {
        /// <summary>
        /// 当前方案的序号，对应PlanParameter的ID属性值
        /// </summary>
        Int32 Index { get; set; }
        /// <summary>
        /// 方案名
        /// </summary>
        String Name { get; }
        /// <summary>
        /// 方案的分类
        /// </summary>
        String Group { get; }
        /// <summary>
        /// 方案的名称
        /// </summary>
        String Description { get; }
        /// <summary>
        /// 是否是用户自定义的方案
        /// </summary>
        Boolean IsCustomPlan { get; }
        /// <summary>
        /// The list of selected statistic periods. Implementations can limit changes through
        /// CanScreenDataDuring.
        /// </summary>
        List<Int32> DataDuring { get; set; }
        /// <summary>
        /// The source period options, keyed by period count, with the text shown for each.
        /// </summary>
        Dictionary<Int32, String> SourceDataDuring { get; }
        /// <summary>
        /// 是否可以进行周期截取的设置
        /// </summary>
        Boolean CanScreenDataDuring { get; }
        /// <summary>
        /// 该方案包含的最多DSCombination的个数
        /// </summary>
        Int32 MaxDMSMCount { get; }
        /// <summary>
        /// 该方案包含的最少DSCombination的个数
        /// </summary>
        Int32 MinDMSMCount { get; }
        /// <summary>
        /// 该方案默认DSCombination的个数
        /// </summary>
        Int32 DefaultDSCount { get; }
        /// <summary>
        /// 默认的统计期数
        /// </summary>
        Int32 DefaultCycle { get; }
        /// <summary>
        /// A copy of the current parameter. Callers can edit it without changing the entries in
        /// Parameters.
        /// </summary>
        PlanParameter CurParameterCopy { get; set; }
        List<PlanParameter> Parameters { get; }
        /// <summary>
        /// 方案是否拥有胆码和杀码两个属性
        /// </summary>
        DMSMType DSType { get; }
        /// <summary>
        /// 根据统计对象和设置的参数获取该方案对应的DSCombination条件值
        /// </summary>
        /// <param name="data">统计对象</param>
        /// <param name="planParameter">方案参数</param>
        /// <returns>DSCombination条件值</returns>
        DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter);
        /// <summary>
        /// DSCombination修正
        /// </summary>
        /// <param name="data">统计对象</param>
        /// <param name="dmsm">方案实际要处理的DSCombination</param>
        /// <returns>返回一个ObjectResult对象，VALUE为错误信息, State为是否修正ok</returns>
        ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm);
        /// <summary>
        /// 获取DSCombination的显示
        /// </summary>
        /// <param name="dmsm"></param>
        /// <returns></returns>
        String GetGroupExpression(DMSMObject dmsm);
        /// <summary>
        /// 加载配置串
        /// </summary>
        /// <param name="config"></param>
        void LoadXml(XElement config);
    }
}
