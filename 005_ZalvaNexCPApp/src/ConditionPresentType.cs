using System.Windows;
using System.Windows.Controls;
using ZalvaNex.CP.Core;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// How a condition is shown: chosen automatically, as codes, or as a chart.
    /// </summary>
    public enum ConditionPresentType
    {
        Auto,
        Code,
        Chart
    }
}
