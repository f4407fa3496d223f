/*
 * Lists the ways a condition is presented; Smart shares Auto's value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.CP.App
{
    public enum ConditionPresentType
    {
        Auto,
        Code,
        Chart,
        Smart = Auto
    }
}
