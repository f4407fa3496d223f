/*
 * Contract every data plan meets: naming and grouping, pick-count limits and defaults, the current
 * parameter, and the steps of producing picks for a draw, checking them against a later draw and
 * turning them into a condition expression; LoadXml applies configuration.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;

using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public interface IDataPlan
    {
        int Index { get; set; }
        string Name { get; }

        string Group { get; }
        string Description { get; }
        int MaxDMSMCount { get; }
        int MinDMSMCount { get; }
        int DefaultDSCount { get; }
        int DefaultCycle { get; }
        PlanParameter CurParameterCopy { get; set; }
        ObservableCollection<PlanParameter> Parameters { get; }
        DMSMType DSType { get; }
        DMSMObject GetDMSM(LotteryData data);
        ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm);
        string GetGroupExpression(DMSMObject dmsm);
        void LoadXml(XElement config);
    }

    /// <summary>
    /// DM picks numbers expected to appear; SM picks numbers expected not to.
    /// </summary>
    public enum DMSMType
    {
        DM, SM
    }
}
