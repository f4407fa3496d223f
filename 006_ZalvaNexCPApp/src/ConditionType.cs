namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 条件表达式类型
    /// </summary>
    public enum ConditionType
    {
        /// <summary>
        /// 包含
        /// </summary>
        Include,
        /// <summary>
        /// 不包含
        /// </summary>
        Exclude,
    }
}
