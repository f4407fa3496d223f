/*
 * Declares three enums: include or exclude for a condition, three range kinds, and three
 * presentation modes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.CP.App
{
    public enum ConditionType { Include, Exclude }
    public enum RangeType { TuoDan, DanMa, ShaMa }
    public enum ConditionPresentType { Auto, Code, Chart }                
}
