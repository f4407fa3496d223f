/*
 * A WPF control with no behaviour of its own, whose look comes from a default style keyed to its
 * type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    public class ShapeMenu : Control
    {
        static ShapeMenu()
        {
            // Without this override, the control would take Control's default style key instead of
            // its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShapeMenu), new FrameworkPropertyMetadata(typeof(ShapeMenu)));
        }
    }
}
