/*
 * Names the kinds of data plan; holds no logic.
 */
namespace ZalvaNex.CP.App
{
    public enum PlanType
    { 
        BasicNormPlan,DSPlan,DWDSPlan,GSPlan,ExtendNormPlan,LXDSPlan,JXPlan,
    }
}
