/*
 * Lays out children by docking each one to an edge, stretching it over the space left in the
 * centre, or, when its Dock value matches no docking case, placing it at an absolute Left/Top
 * offset. MeasureOverride and ArrangeOverride both start by sorting Children into six groups by
 * the attached Dock value. They then handle the groups in a fixed order: Top, Bottom, Left, Right,
 * Fill, then the undocked rest. So the group order, not the child order, decides which band is
 * carved off first. Changing any of the three attached properties invalidates the parent's
 * measure, so the panel redoes both passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalvaNex.Controls
{
    public class LayoutPanel : Panel
    {
        /// <summary>
        /// Attached horizontal offset, used only for children whose Dock falls to the default
        /// branch; the metadata gives no default, so it starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left",
                typeof(double), typeof(LayoutPanel),
                new PropertyMetadata(OnLeftPropertyChanged));

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double left)
        {
            element.SetValue(LeftProperty, left);
        }

        private static void OnLeftPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // must be a UIElement
            UIElement element = d as UIElement;
            // Re-measure the child and then its visual parent, so the panel lays out again with
            // the new offset; a child not yet in the visual tree has no parent, and only the child
            // itself is invalidated.
            element.InvalidateMeasure();
            UIElement parent = VisualTreeHelper.GetParent(element) as UIElement;
            if (parent != null)
            {
                parent.InvalidateMeasure();
            }
        }

        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top",
                typeof(double), typeof(LayoutPanel),
                new PropertyMetadata(OnTopPropertyChanged));

        public static double GetTop(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double top)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(TopProperty, top);
        }

        private static void OnTopPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // must be a UIElement
            UIElement element = d as UIElement;
            element.InvalidateMeasure();
            UIElement parent = VisualTreeHelper.GetParent(element) as UIElement;
            if (parent != null)
            {
                parent.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Defaults to LayoutDock.None, which matches no docking case, so a child is placed by
        /// Left/Top until a dock value is set.
        /// </summary>
        public static readonly DependencyProperty DockProperty =
            DependencyProperty.RegisterAttached("Dock",
                typeof(LayoutDock), typeof(LayoutPanel),
                new PropertyMetadata(LayoutDock.None, OnDockPropertyChanged));

        public static LayoutDock GetDock(UIElement element)
        {
            return (LayoutDock)element.GetValue(DockProperty);
        }

        public static void SetDock(UIElement element, LayoutDock dock)
        {
            element.SetValue(DockProperty, dock);
        }

        private static void OnDockPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            // Only the parent is invalidated, because the dock value changes how the panel divides
            // its space, not how the child measures itself.
            element = VisualTreeHelper.GetParent(element) as UIElement;
            if (element != null)
            {
                element.InvalidateMeasure();
            }
        }

        /// <summary>
        /// size is the space still free after each docked child, desiredSize sums the docked bands
        /// along their docking axis, and size2 tracks the largest cross-axis or absolute extent.
        /// The result takes the larger of the two in each dimension.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = availableSize;
            Size desiredSize = new Size(0.0, 0.0);
            Size size2 = new Size(0.0, 0.0);
            List<UIElement> list = null;
            List<UIElement> list2 = null;
            List<UIElement> list3 = null;
            List<UIElement> list4 = null;
            List<UIElement> list5 = null;
            List<UIElement> list6 = null;
            // Grouping is redone on every pass, so it always follows the current Dock values;
            // within a group, children keep their Children order.
            foreach (UIElement element in Children)
            {
                switch (GetDock(element))
                {
                    case LayoutDock.Top:
                        if (list == null)
                        {
                            list = new List<UIElement>();
                        }
                        list.Add(element);
                        break;
                    case LayoutDock.Bottom:
                        if (list2 == null)
                        {
                            list2 = new List<UIElement>();
                        }
                        list2.Add(element);
                        break;
                    case LayoutDock.Left:
                        if (list3 == null)
                        {
                            list3 = new List<UIElement>();
                        }
                        list3.Add(element);
                        break;
                    case LayoutDock.Right:
                        if (list4 == null)
                        {
                            list4 = new List<UIElement>();
                        }
                        list4.Add(element);
                        break;
                    case LayoutDock.Fill:
                        if (list5 == null)
                        {
                            list5 = new List<UIElement>();
                        }
                        list5.Add(element);
                        break;
                    default:
                        if (list6 == null)
                        {
                            list6 = new List<UIElement>();
                        }
                        list6.Add(element);
                        break;
                }
            }
            if (list != null)
            {
                foreach (UIElement element2 in list)
                {
                    element2.Measure(size);
                    // Once either free dimension reaches zero, later docked children are still
                    // measured but add nothing to the totals. Example: with 400x300 available, a
                    // Top child wanting 200x50 leaves 400x250 free, adds 50 to the stacked height
                    // and sets the width extent to 200.
                    if ((size.Height != 0.0) && (size.Width != 0.0))
                    {
                        size.Height = Math.Max(0.0, size.Height - element2.DesiredSize.Height);
                        desiredSize.Height += element2.DesiredSize.Height;
                        size2.Width = Math.Max(size2.Width, element2.DesiredSize.Width);
                    }
                }
            }
            if (list2 != null)
            {
                foreach (UIElement element3 in list2)
                {
                    element3.Measure(size);
                    if ((size.Height != 0.0) && (size.Width != 0.0))
                    {
                        size.Height = Math.Max(0.0, size.Height - element3.DesiredSize.Height);
                        desiredSize.Height += element3.DesiredSize.Height;
                        size2.Width = Math.Max(size2.Width, element3.DesiredSize.Width);
                    }
                }
            }
            if (list3 != null)
            {
                foreach (UIElement element4 in list3)
                {
                    element4.Measure(size);
                    if ((size.Height != 0.0) && (size.Width != 0.0))
                    {
                        size.Width = Math.Max(0.0, size.Width - element4.DesiredSize.Width);
                        desiredSize.Width += element4.DesiredSize.Width;
                        // Side children sit between the Top and Bottom bands, so their height is
                        // added to the stacked band height: with bands of 50 and 40 and a Left
                        // child 100 tall, the height extent becomes 190.
                        size2.Height = Math.Max(size2.Height, desiredSize.Height + element4.DesiredSize.Height);
                    }
                }
            }
            if (list4 != null)
            {
                foreach (UIElement element5 in list4)
                {
                    element5.Measure(size);
                    if ((size.Height != 0.0) && (size.Width != 0.0))
                    {
                        size.Width = Math.Max(0.0, size.Width - element5.DesiredSize.Width);
                        desiredSize.Width += element5.DesiredSize.Width;
                        size2.Height = Math.Max(size2.Height, desiredSize.Height + element5.DesiredSize.Height);
                    }
                }
            }
            // All Fill children are measured against the same leftover size. In an unbounded
            // dimension, the largest Fill child is added to the stacked total; in a bounded one,
            // the total is replaced by the full available size, so a Fill child makes the panel
            // claim all bounded space.
            if (list5 != null)
            {
                Size availableSize2 = size;
                double num = 0.0;
                double num2 = 0.0;
                foreach (UIElement element6 in list5)
                {
                    element6.Measure(availableSize2);
                    if (double.IsNaN(availableSize.Height) || double.IsPositiveInfinity(availableSize.Height))
                    {
                        num = Math.Max(num, element6.DesiredSize.Height);
                    }
                    else
                    {
                        desiredSize.Height = availableSize.Height;
                    }
                    if (double.IsNaN(availableSize.Width) || double.IsPositiveInfinity(availableSize.Width))
                    {
                        num2 = Math.Max(num2, element6.DesiredSize.Width);
                    }
                    else
                    {
                        desiredSize.Width = availableSize.Width;
                    }
                }
                if (num != 0.0)
                {
                    desiredSize.Height += num;
                }
                if (num2 != 0.0)
                {
                    desiredSize.Width += num2;
                }
                size.Height = 0.0;
                size.Width = 0.0;
            }
            // Undocked children are measured against the whole available size, regardless of the
            // docked bands, and the panel grows to cover each one's offset plus its size: a child
            // at Left 30 that wants 100 wide needs width 130.
            if (list6 != null)
            {
                foreach (UIElement element7 in list6)
                {
                    element7.Measure(availableSize);
                    size2.Height = Math.Max(size2.Height, GetTop(element7) + element7.DesiredSize.Height);
                    size2.Width = Math.Max(size2.Width, GetLeft(element7) + element7.DesiredSize.Width);
                }
            }
            return new Size(Math.Max(desiredSize.Width, size2.Width), Math.Max(desiredSize.Height, size2.Height));
        }

        /// <summary>
        /// x and num3 hold the space used up from the left and the top, num2 and num4 the space
        /// used up from the right and the bottom; width and height are what remains between them.
        /// Each docked child gets its desired size along its axis, clipped to what remains, and the
        /// full remaining span across it.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 0.0;
            double width = finalSize.Width;
            double height = finalSize.Height;

            List<UIElement> list = null;
            List<UIElement> list2 = null;
            List<UIElement> list3 = null;
            List<UIElement> list4 = null;
            List<UIElement> list5 = null;
            List<UIElement> list6 = null;
            foreach (UIElement element in Children)
            {
                switch (GetDock(element))
                {
                    case LayoutDock.Top:
                        if (list == null)
                        {
                            list = new List<UIElement>();
                        }
                        list.Add(element);
                        break;
                    case LayoutDock.Bottom:
                        if (list2 == null)
                        {
                            list2 = new List<UIElement>();
                        }
                        list2.Add(element);
                        break;
                    case LayoutDock.Left:
                        if (list3 == null)
                        {
                            list3 = new List<UIElement>();
                        }
                        list3.Add(element);
                        break;
                    case LayoutDock.Right:
                        if (list4 == null)
                        {
                            list4 = new List<UIElement>();
                        }
                        list4.Add(element);
                        break;
                    case LayoutDock.Fill:
                        if (list5 == null)
                        {
                            list5 = new List<UIElement>();
                        }
                        list5.Add(element);
                        break;
                    default:
                        if (list6 == null)
                        {
                            list6 = new List<UIElement>();
                        }
                        list6.Add(element);
                        break;
                }
            }
            // With finalSize 400x300: a Top child wanting 50 gets (0,0,400,50); a Bottom child
            // wanting 40 gets (0,260,400,40); a Left child wanting 100 gets (0,50,100,210); a
            // Right child wanting 80 gets (320,50,80,210); a Fill child gets (100,50,220,210).
            if (list != null)
            {
                foreach (UIElement element2 in list)
                {
                    // x is still 0 here because Left children are placed later, so Top bands span
                    // the full width.
                    double num5 = Math.Min(height, element2.DesiredSize.Height);
                    element2.Arrange(new Rect(x, num3, width, num5));
                    num3 += num5;
                    height = Math.Max(0.0, (finalSize.Height - num3) - num4);
                }
            }
            if (list2 != null)
            {
                foreach (UIElement element3 in list2)
                {
                    double num6 = Math.Min(height, element3.DesiredSize.Height);
                    num4 += num6;
                    // Bottom bands stack upward from the bottom edge, so the offset is taken after
                    // this child's height is added.
                    element3.Arrange(new Rect(x, finalSize.Height - num4, width, num6));
                    height = Math.Max(0.0, (finalSize.Height - num3) - num4);
                }
            }
            if (list3 != null)
            {
                foreach (UIElement element4 in list3)
                {
                    double num7 = Math.Min(width, element4.DesiredSize.Width);
                    // Left children start below the Top bands and span only the height left
                    // between the Top and Bottom bands.
                    element4.Arrange(new Rect(x, num3, num7, height));
                    x += num7;
                    width = Math.Max(0.0, (finalSize.Width - x) - num2);
                }
            }
            if (list4 != null)
            {
                foreach (UIElement element5 in list4)
                {
                    double num8 = Math.Min(width, element5.DesiredSize.Width);
                    num2 += num8;
                    // Right children stack leftward from the right edge and use the same vertical
                    // span as Left children.
                    element5.Arrange(new Rect(finalSize.Width - num2, num3, num8, height));
                    width = Math.Max(0.0, (finalSize.Width - x) - num2);
                }
            }
            if (list5 != null)
            {
                // Every Fill child gets the same remaining rectangle, so several Fill children
                // overlap.
                foreach (UIElement element6 in list5)
                {
                    element6.Arrange(new Rect(x, num3, width, height));
                }
                height = 0.0;
                width = 0.0;
            }
            if (list6 != null)
            {
                foreach (UIElement element7 in list6)
                {
                    // Undocked children are placed at their absolute offsets with their desired
                    // size, independent of the docked bands and possibly overlapping them.
                    element7.Arrange(new Rect((double)element7.GetValue(LeftProperty),
                        (double)element7.GetValue(TopProperty),
                        element7.DesiredSize.Width, element7.DesiredSize.Height));
                }
            }
            // The panel always reports the full final size, whatever space its children used.
            return finalSize;
        }
    }
}
