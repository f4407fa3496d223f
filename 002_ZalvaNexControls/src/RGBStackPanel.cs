/*
 * Lays out visible children side by side from the left and gives each the same width: the
 * available width divided by the child count, truncated to a whole number and clamped between
 * ChildMinWidth and ChildMaxWidth. Measure and arrange compute that width the same way. Arrange
 * also publishes the total arranged width as ExtendWidth and sets NeedScrollViewer when the width
 * was pushed to the minimum. Both values are read-only from outside, and each change raises a
 * matching event whose RGBEventArgs carries the new value, so a host can add or remove scrolling.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    public class RGBStackPanel : Panel
    {
        #region Dependency Properties

        /// <summary>
        /// Upper bound on each child's width, default 150; changing it invalidates measure.
        /// </summary>
        public static readonly DependencyProperty ChildMaxWidthProperty = DependencyProperty.Register("ChildMaxWidth",
            typeof(double), typeof(RGBStackPanel), new PropertyMetadata(150.0, new PropertyChangedCallback(OnChildMaxWidthChanged)));

        /// <summary>
        /// Lower bound, default 100. It is applied after the upper bound, so it wins if it exceeds
        /// ChildMaxWidth.
        /// </summary>
        public static readonly DependencyProperty ChildMinWidthProperty = DependencyProperty.Register("ChildMinWidth",
            typeof(double), typeof(RGBStackPanel), new PropertyMetadata(100.0, new PropertyChangedCallback(OnChildMinWidthChanged)));

        /// <summary>
        /// Read-only registration: only this class can set the value, through the private key,
        /// while callers read it through NeedScrollViewerProperty.
        /// </summary>
        private static readonly DependencyPropertyKey NeedScrollViewerKey = DependencyProperty.RegisterReadOnly("NeedScrollViewer", 
            typeof(bool), typeof(RGBStackPanel), new PropertyMetadata(false, new PropertyChangedCallback(OnNeedScrollViewerChanged)));
        public static readonly DependencyProperty NeedScrollViewerProperty = NeedScrollViewerKey.DependencyProperty;

        private static readonly DependencyPropertyKey ExtendWidthKey = DependencyProperty.RegisterReadOnly("ExtendWidth", typeof(double),
            typeof(RGBStackPanel), new PropertyMetadata(0.0, new PropertyChangedCallback(OnExtendWidthChanged)));
        public static readonly DependencyProperty ExtendWidthProperty = ExtendWidthKey.DependencyProperty;

        #endregion

        #region Events

        public event EventHandler<RGBEventArgs> NeedScrollViewerChanged;

        public event EventHandler<RGBEventArgs> ExtendWidthChanged;

        #endregion

        #region Private Methods

        private static void OnChildMaxWidthChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            (s as Panel).InvalidateMeasure();
        }

        private static void OnChildMinWidthChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            (s as Panel).InvalidateMeasure();
        }

        /// <summary>
        /// Dependency property callbacks fire only when the value actually changes, so this event
        /// is raised on changes, not on every arrange.
        /// </summary>
        private static void OnNeedScrollViewerChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var stackPanel = s as RGBStackPanel;
            if (stackPanel.NeedScrollViewerChanged != null)
            {
                stackPanel.NeedScrollViewerChanged(stackPanel, new RGBEventArgs(new object[] { e.NewValue }));
            }
        }

        private static void OnExtendWidthChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var stackPanel = s as RGBStackPanel;
            if (stackPanel.ExtendWidthChanged != null)
            {
                stackPanel.ExtendWidthChanged(stackPanel, new RGBEventArgs(new object[]{e.NewValue}));
            }
        }

        #endregion

        #region Others

        /// <summary>
        /// Gets or sets the MaxWidth of each child
        /// </summary>
        public double ChildMaxWidth
        {
            get { return (double)GetValue(ChildMaxWidthProperty); }
            set { SetValue(ChildMaxWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MinWidth of each child
        /// </summary>
        public double ChildMinWidth
        {
            get { return (double)GetValue(ChildMinWidthProperty); }
            set { SetValue(ChildMinWidthProperty, value); }
        }

        public bool NeedScrollViewer
        {
            get { return (bool)GetValue(NeedScrollViewerProperty); }
            private set { SetValue(NeedScrollViewerKey, value); }
        }

        /// <summary>
        /// Gets the extend width of all visible children
        /// </summary>
        public double ExtendWidth
        {
            get { return (double)GetValue(ExtendWidthProperty); }
            private set { SetValue(ExtendWidthKey, value); }
        }

        #endregion

        #region Panel Overrides

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = availableSize.Width;
            if (Children.Count != 0)
            {
                // The divisor is Children.Count, which includes collapsed children, so a collapsed
                // child still narrows the others. Example: 550 wide with 5 children gives 110,
                // which lies inside the default 100 to 150 range.
                width = (int)(width / Children.Count);
            }
            width = Math.Min(width, this.ChildMaxWidth);
            width = Math.Max(width, this.ChildMinWidth);
            Size availableSize2 = new Size(width, availableSize.Height);
            double extendWidth = 0.0;
            double height = 0.0;
            foreach (UIElement child in base.Children)
            {
                if (child.Visibility != Visibility.Collapsed)
                {
                    // Each child is limited to the common width but may want less, so extendWidth
                    // sums the desired widths here.
                    child.Measure(availableSize2);
                    extendWidth += child.DesiredSize.Width;
                    height = Math.Max(height, child.DesiredSize.Height);
                }
            }
            // Claims the full available width (or the total child width when unbounded), and the
            // height of the tallest visible child.
            return new Size(double.IsInfinity(availableSize.Width) ? extendWidth : availableSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = finalSize.Width;
            double x = 0.0;
            double height = 0.0;

            if (Children.Count != 0)
            {
                width = (int)(width / Children.Count);
            }
            width = Math.Min(width, this.ChildMaxWidth);
            width = Math.Max(width, this.ChildMinWidth);
            foreach (UIElement child in base.Children)
            {
                if (child.Visibility != Visibility.Collapsed)
                {
                    // Arrange ignores desired widths and gives every visible child the full
                    // computed width and the full final height.
                    Rect rect = new Rect(x, 0.0, width, finalSize.Height);
                    child.Arrange(rect);
                    x += rect.Width;
                    height = Math.Max(height, child.DesiredSize.Height);
                }
            }
            ExtendWidth = x;
            // With 8 children in 550 pixels, the share is 68, clamped up to 100, so the row spans
            // 800 and NeedScrollViewer becomes true; it is also true when the share lands exactly
            // on the minimum.
            NeedScrollViewer = width <= this.ChildMinWidth;
            return finalSize;
        }
 
        #endregion
    }
}
