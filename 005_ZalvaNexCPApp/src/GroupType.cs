/*
 * Declares enums for condition, range and global-change kinds; GlobalInfoType values are numbered
 * explicitly.
 */
namespace ZalvaNex.CP.App
{
    public enum ConditionType
    {
        Include,
        Exclude,
        /// <summary>
        /// These two members share the values of Include and Exclude, so they compare equal to
        /// them.
        /// </summary>
        遗漏 = Include,
        杀号 = Exclude
    }

    public enum RangeType
    {
        TuoDan,
        DanMa,
        ShaMa
    }

    public enum GlobalInfoType
    {
        Common = 0,
        DataSourceChange = 1,
        NormsCollectionChange = 2,
        PlansCollectionChange = 3,
        ReportsCollectionChange = 4,
        CloudPlanChange = 5,
        TermPlanChange = 6,
    }
}
