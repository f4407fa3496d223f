namespace ZalvaNex.Controls
{
    /// <summary>
    /// SplitControl显示的状态
    /// </summary>
   public enum SplitState
    {
       /// <summary>
       /// 吸附在左侧
       /// </summary>
       HorLeft,
        /// <summary>
        /// 吸附在中部
        /// </summary>
       HorCenter,
        /// <summary>
        /// 吸附在右侧
        /// </summary>
       HorRight,

       /// <summary>
       /// 吸附在上侧
       /// </summary>
       VerTop,
        /// <summary>
        /// 吸附在中部
        /// </summary>
       VerCenter,
        /// <summary>
        /// 吸附在下侧
        /// </summary>
       VerBottom, 
    }
}
