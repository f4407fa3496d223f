// Stand-in for Visifire's chart data classes: series, data points, axes, titles, trend lines and plot-area mouse arguments, holding what the callers set.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Visifire.Charts
{
    public class DataSeries
    {
        private RenderAs _renderAs;
        private bool? _labelEnabled;
        private double _markerSize = 6;

        public DataSeries()
        {
            DataPoints = new ObservableCollection<DataPoint>();
            DataPoints.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (DataPoint point in e.NewItems) point.Series = this;
                Changed();
            };
        }

        internal Chart Chart { get; set; }

        public ObservableCollection<DataPoint> DataPoints { get; }

        public RenderAs RenderAs
        {
            get { return _renderAs; }
            set { _renderAs = value; Changed(); }
        }

        public bool? LabelEnabled
        {
            get { return _labelEnabled; }
            set { _labelEnabled = value; Changed(); }
        }

        public double MarkerSize
        {
            get { return _markerSize; }
            set { _markerSize = value; Changed(); }
        }

        internal void Changed()
        {
            if (Chart != null) Chart.InvalidateVisual();
        }
    }

    public class DataPoint
    {
        private double _yValue;
        private string _axisXLabel;
        private string _labelText;

        internal DataSeries Series { get; set; }

        public double YValue
        {
            get { return _yValue; }
            set { _yValue = value; Changed(); }
        }

        public string AxisXLabel
        {
            get { return _axisXLabel; }
            set { _axisXLabel = value; Changed(); }
        }

        public string LabelText
        {
            get { return _labelText; }
            set { _labelText = value; Changed(); }
        }

        private void Changed()
        {
            if (Series != null) Series.Changed();
        }
    }

    public class Axis
    {
        public Axis()
        {
            TitleFontSize = 12;
        }

        public string Title { get; set; }
        public double TitleFontSize { get; set; }
        public Brush TitleFontColor { get; set; }
    }

    public class Title : Decorator
    {
        private object _text;

        public Title()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
        }

        /// <summary>A string or an element (e.g. a TextBlock) shown above the plot.</summary>
        public object Text
        {
            get { return _text; }
            set
            {
                _text = value;
                Child = value as UIElement ?? new TextBlock { Text = Convert.ToString(value) };
            }
        }
    }

    /// <summary>
    /// This type only holds its settings, because the stub Chart keeps trend lines but never draws
    /// them, while Visifire draws each one across the plot area.
    /// </summary>
    public class TrendLine
    {
        public System.Windows.Controls.Orientation Orientation { get; set; }
        public object Value { get; set; }
    }

    public class PlotAreaMouseEventArgs : EventArgs
    {
        public PlotAreaMouseEventArgs(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; private set; }
        public double YValue { get; private set; }
    }
}
