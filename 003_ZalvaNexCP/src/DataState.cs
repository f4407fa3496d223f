namespace ZalvaNex.CP
{
    /// <summary>
    /// 用户状态（0：禁止 1：可用 2：试用 3：代理商）
    /// </summary>
    public enum DataState
    {
        禁止 = 0,
        可用 = 1,
        试用 = 2,
        代理商 = 3
    }
}
