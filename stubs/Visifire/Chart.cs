// Stand-in for Visifire's chart control: holds titles, axes, series and trend lines, draws the series plainly (columns, lines, pie) and exports itself as PNG.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Visifire.Charts
{
    /// <summary>
    /// This stub has only three chart types, whereas Visifire's RenderAs also offers others such as
    /// Bar, Area, Doughnut and Point.
    /// </summary>
    public enum RenderAs { Column, Line, Pie }

    public class Chart : FrameworkElement
    {
        private static readonly string[] Palettes = { "#4F81BD #C0504D #9BBB59 #8064A2 #F79646", "#1F77B4 #FF7F0E #2CA02C #D62728 #9467BD", "#5B9BD5 #ED7D31 #A5A5A5 #FFC000 #70AD47" };
        private readonly StackPanel _titlePanel = new StackPanel();
        private string _theme = "Theme1";

        public Chart()
        {
            Series = new ObservableCollection<DataSeries>();
            AxesX = new ObservableCollection<Axis>();
            AxesY = new ObservableCollection<Axis>();
            TrendLines = new ObservableCollection<TrendLine>();
            Titles = new ObservableCollection<Title>();
            Series.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (DataSeries series in e.NewItems) series.Chart = this;
                InvalidateVisual();
            };
            AxesX.CollectionChanged += (s, e) => InvalidateVisual();
            AxesY.CollectionChanged += (s, e) => InvalidateVisual();
            Titles.CollectionChanged += (s, e) =>
            {
                _titlePanel.Children.Clear();
                foreach (Title title in Titles) _titlePanel.Children.Add(title);
            };
            AddVisualChild(_titlePanel);
        }

        public ObservableCollection<DataSeries> Series { get; }
        public ObservableCollection<Axis> AxesX { get; }
        public ObservableCollection<Axis> AxesY { get; }
        public ObservableCollection<TrendLine> TrendLines { get; }
        public ObservableCollection<Title> Titles { get; }
        /// <summary>
        /// This value is stored but never read, so the stub always draws flat shapes, whereas
        /// Visifire renders a 3D view when it is true.
        /// </summary>
        public bool View3D { get; set; }
        /// <summary>
        /// This value is ignored here, and every change simply redraws, without the animation that
        /// Visifire plays on data updates.
        /// </summary>
        public bool AnimatedUpdate { get; set; }
        /// <summary>
        /// This value is ignored in this stub, which draws no indicator, unlike Visifire, which
        /// shows one when it is true.
        /// </summary>
        public bool IndicatorEnabled { get; set; }

        /// <summary>Theme1..Theme3 pick the colour palette of the series.</summary>
        public string Theme
        {
            get { return _theme; }
            set { _theme = value; InvalidateVisual(); }
        }

        /// <summary>Saves the chart as it is shown to a PNG file the user chooses.</summary>
        public void Export()
        {
            if (ActualWidth < 1 || ActualHeight < 1) return;
            SaveFileDialog dialog = new SaveFileDialog { Filter = "PNG|*.png", FileName = "Chart" };
            if (dialog.ShowDialog() != true) return;
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(dialog.FileName)) encoder.Save(stream);
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index) { return _titlePanel; }

        protected override Size MeasureOverride(Size availableSize)
        {
            _titlePanel.Measure(availableSize);
            return _titlePanel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _titlePanel.Arrange(new Rect(0, 0, finalSize.Width, _titlePanel.DesiredSize.Height));
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            Rect plot = new Rect(new Point(44, _titlePanel.DesiredSize.Height + 16), new Point(Math.Max(44, RenderSize.Width - 12), Math.Max(_titlePanel.DesiredSize.Height + 16, RenderSize.Height - 40)));
            if (plot.Width < 1 || plot.Height < 1) return;
            int themeIndex = Math.Max(0, Array.IndexOf(new[] { "Theme1", "Theme2", "Theme3" }, Theme));
            Brush[] palette = Palettes[themeIndex].Split(' ').Select(c => (Brush)new BrushConverter().ConvertFromString(c)).ToArray();
            Axis axisX = AxesX.FirstOrDefault(), axisY = AxesY.FirstOrDefault();
            if (axisX != null && !string.IsNullOrEmpty(axisX.Title))
            {
                FormattedText text = Text(axisX.Title, axisX.TitleFontSize, axisX.TitleFontColor);
                dc.DrawText(text, new Point(plot.Left + (plot.Width - text.Width) / 2, RenderSize.Height - text.Height - 2));
            }
            if (axisY != null && !string.IsNullOrEmpty(axisY.Title))
            {
                FormattedText text = Text(axisY.Title, axisY.TitleFontSize, axisY.TitleFontColor);
                dc.PushTransform(new RotateTransform(-90, 2, plot.Top + (plot.Height + text.Width) / 2));
                dc.DrawText(text, new Point(2, plot.Top + (plot.Height + text.Width) / 2));
                dc.Pop();
            }
            for (int s = 0; s < Series.Count; s++)
            {
                DataSeries series = Series[s];
                DataPoint[] points = series.DataPoints.ToArray();
                if (points.Length == 0) continue;
                if (series.RenderAs == RenderAs.Pie) DrawPie(dc, plot, series, points, palette);
                else DrawXY(dc, plot, series, points, palette[s % palette.Length]);
            }
        }

        private void DrawPie(DrawingContext dc, Rect plot, DataSeries series, DataPoint[] points, Brush[] palette)
        {
            double total = points.Sum(p => Math.Max(0, p.YValue)), radius = Math.Min(plot.Width, plot.Height) / 2, angle = -Math.PI / 2;
            if (total <= 0) return;
            Point center = new Point(plot.Left + plot.Width / 2, plot.Top + plot.Height / 2);
            for (int i = 0; i < points.Length; i++)
            {
                double sweep = Math.Max(0, points[i].YValue) / total * 2 * Math.PI;
                StreamGeometry slice = new StreamGeometry();
                using (StreamGeometryContext g = slice.Open())
                {
                    g.BeginFigure(center, true, true);
                    g.LineTo(new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)), true, false);
                    g.ArcTo(new Point(center.X + radius * Math.Cos(angle + sweep), center.Y + radius * Math.Sin(angle + sweep)), new Size(radius, radius), 0, sweep > Math.PI, SweepDirection.Clockwise, true, false);
                }
                dc.DrawGeometry(palette[i % palette.Length], new Pen(Brushes.White, 1), slice);
                if (series.LabelEnabled == true && sweep > 0)
                {
                    FormattedText text = Text(points[i].AxisXLabel + ": " + Label(points[i]), 11, Brushes.Black);
                    double middle = angle + sweep / 2;
                    dc.DrawText(text, new Point(center.X + radius * 0.7 * Math.Cos(middle) - text.Width / 2, center.Y + radius * 0.7 * Math.Sin(middle) - text.Height / 2));
                }
                angle += sweep;
            }
        }

        private void DrawXY(DrawingContext dc, Rect plot, DataSeries series, DataPoint[] points, Brush brush)
        {
            Pen axisPen = new Pen(Brushes.Gray, 1);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.BottomRight);
            dc.DrawLine(axisPen, plot.TopLeft, plot.BottomLeft);
            double max = Math.Max(points.Max(p => p.YValue), 0);
            if (max <= 0) max = 1;
            FormattedText maxText = Text(max.ToString(CultureInfo.CurrentCulture), 10, Brushes.Gray);
            dc.DrawText(maxText, new Point(plot.Left - maxText.Width - 3, plot.Top - maxText.Height / 2));
            double slot = plot.Width / points.Length;
            int labelStep = (int)Math.Ceiling(points.Length * 40 / plot.Width);
            Point[] centers = points.Select((p, i) => new Point(plot.Left + slot * (i + 0.5), plot.Bottom - Math.Max(0, p.YValue) / max * plot.Height)).ToArray();
            for (int i = 0; i < points.Length; i++)
            {
                if (series.RenderAs == RenderAs.Column) dc.DrawRectangle(brush, null, new Rect(new Point(centers[i].X - slot * 0.35, centers[i].Y), new Point(centers[i].X + slot * 0.35, plot.Bottom)));
                else
                {
                    if (i > 0) dc.DrawLine(new Pen(brush, 2), centers[i - 1], centers[i]);
                    dc.DrawEllipse(brush, null, centers[i], series.MarkerSize / 2, series.MarkerSize / 2);
                }
                if (i % labelStep == 0 && !string.IsNullOrEmpty(points[i].AxisXLabel))
                {
                    FormattedText text = Text(points[i].AxisXLabel, 10, Brushes.Black);
                    dc.DrawText(text, new Point(centers[i].X - text.Width / 2, plot.Bottom + 2));
                }
                if (series.LabelEnabled == true)
                {
                    FormattedText text = Text(Label(points[i]), 10, Brushes.Black);
                    dc.DrawText(text, new Point(centers[i].X - text.Width / 2, centers[i].Y - text.Height - series.MarkerSize / 2));
                }
            }
        }

        private static string Label(DataPoint point)
        {
            return point.LabelText ?? point.YValue.ToString(CultureInfo.CurrentCulture);
        }

        private FormattedText Text(string text, double size, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), size, brush ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
