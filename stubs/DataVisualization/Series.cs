// Stand-in for Series, DataPoint and DataPointCollection of
// System.Windows.Forms.DataVisualization.Charting (Mono's copy is not implemented): only the
// members the program uses.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A data series: its points, how they are drawn and labelled.
    /// </summary>
    public class Series
    {
        private readonly IDictionary<string, string> _customProperties = new Dictionary<string, string>();

        public Series()
        {
            Points = new DataPointCollection(this);
        }

        public SeriesChartType ChartType { get; set; }

        /// <summary>
        /// Shows each point's label (Label, or the Y value) unless the point says otherwise.
        /// </summary>
        public bool IsValueShownAsLabel { get; set; }

        /// <summary>
        /// Legend text; "#VALX" (for a pie) gives one entry per point, named by its X value.
        /// </summary>
        public string LegendText { get; set; }

        /// <summary>
        /// Label of the points: "#VALY" stands for the Y value, "#VALX" for the X value.
        /// </summary>
        public string Label { get; set; }

        public Font Font { get; set; }

        /// <summary>
        /// Colour of the series; Color.Empty takes the palette's colour.
        /// </summary>
        public Color Color { get; set; } = Color.Empty;

        public Color BorderColor { get; set; } = Color.Empty;

        public DataPointCollection Points { get; private set; }

        /// <summary>
        /// Custom drawing properties, such as "PieLabelStyle" (a pie's labels are drawn outside).
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return _customProperties.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                _customProperties[name] = value;
            }
        }
    }

    /// <summary>
    /// A point: its X text and Y value, and its own label settings.
    /// </summary>
    public class DataPoint
    {
        private readonly Series _series;

        private bool? _isValueShownAsLabel;

        internal DataPoint(Series series, string axisLabel, double yValue)
        {
            _series = series;
            AxisLabel = axisLabel;
            YValue = yValue;
        }

        internal string AxisLabel { get; private set; }

        internal double YValue { get; private set; }

        /// <summary>
        /// The series' setting until set for this point.
        /// </summary>
        public bool IsValueShownAsLabel
        {
            get { return _isValueShownAsLabel ?? _series.IsValueShownAsLabel; }
            set { _isValueShownAsLabel = value; }
        }

        /// <summary>
        /// Label of this point; when empty, the series' Label is used.
        /// </summary>
        public string Label { get; set; }
    }

    /// <summary>
    /// The points of a series.
    /// </summary>
    public class DataPointCollection : Collection<DataPoint>
    {
        private readonly Series _series;

        internal DataPointCollection(Series series)
        {
            _series = series;
        }

        /// <summary>
        /// Replaces the points with one point per X value, taking the Y values of the first
        /// collection by position (a missing Y value is 0).
        /// </summary>
        public void DataBindXY(IEnumerable xValue, params IEnumerable[] yValues)
        {
            Clear();
            IEnumerator y = yValues.Length > 0 ? yValues[0].GetEnumerator() : null;
            foreach (object x in xValue)
            {
                double value = y != null && y.MoveNext() ? Convert.ToDouble(y.Current) : 0;
                Add(new DataPoint(_series, Convert.ToString(x), value));
            }
        }
    }
}
