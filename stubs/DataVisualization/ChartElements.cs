// Stand-in for the chart elements of System.Windows.Forms.DataVisualization.Charting (Mono's copy
// is not implemented): titles, legends, chart areas with their axes, and the element collections,
// with only the members the program uses. Chart draws them through ZedGraph.
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A chart title.
    /// </summary>
    public class Title
    {
        public Title(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public Font Font { get; set; }

        public Color ForeColor { get; set; } = Color.Black;
    }

    /// <summary>
    /// The chart's titles; the first one is drawn at the top.
    /// </summary>
    public class TitleCollection : Collection<Title>
    {
        /// <summary>
        /// Adds a title with the given text.
        /// </summary>
        public Title Add(string text)
        {
            Title title = new Title(text);
            Add(title);
            return title;
        }
    }

    /// <summary>
    /// The legend: one entry per series (per point for a pie).
    /// </summary>
    public class Legend
    {
        public Legend(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public Color BorderColor { get; set; }

        public Docking Docking { get; set; }

        public bool IsDockedInsideChartArea { get; set; }

        public LegendTableStyle TableStyle { get; set; }

        public StringAlignment Alignment { get; set; }

        public Font Font { get; set; }

        public int AutoFitMinFontSize { get; set; }

        public bool IsTextAutoFit { get; set; }
    }

    public class LegendCollection : Collection<Legend>
    {
    }

    /// <summary>
    /// A position in percent of the chart.
    /// </summary>
    public class ElementPosition
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }
    }

    /// <summary>
    /// Format of an axis' labels; Format is a composite format such as "{0:#} %".
    /// </summary>
    public class LabelStyle
    {
        public Color ForeColor { get; set; } = Color.Black;

        public Font Font { get; set; }

        public string Format { get; set; }
    }

    /// <summary>
    /// The grid lines at an axis' major marks.
    /// </summary>
    public class Grid
    {
        public Color LineColor { get; set; } = Color.Black;
    }

    /// <summary>
    /// An axis of a chart area.
    /// </summary>
    public class Axis
    {
        public LabelStyle LabelStyle { get; } = new LabelStyle();

        public Color LineColor { get; set; } = Color.Black;

        public Grid MajorGrid { get; } = new Grid();

        public bool IsLabelAutoFit { get; set; } = true;

        public bool IsMarksNextToAxis { get; set; } = true;

        public bool IsStartedFromZero { get; set; } = true;
    }

    /// <summary>
    /// The 3D look of a chart area. A pie is drawn flat, whatever is set here.
    /// </summary>
    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }

        public int Inclination { get; set; }
    }

    /// <summary>
    /// The plotting area with its axes.
    /// </summary>
    public class ChartArea
    {
        public Axis AxisX { get; } = new Axis();

        public Axis AxisY { get; } = new Axis();

        public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();
    }

    public class ChartAreaCollection : Collection<ChartArea>
    {
    }

    public class SeriesCollection : Collection<Series>
    {
    }

    /// <summary>
    /// Arguments of Chart.FormatNumber: the handler sets LocalizedValue, the text shown for Value.
    /// </summary>
    public class FormatNumberEventArgs : EventArgs
    {
        internal FormatNumberEventArgs(double value, string localizedValue)
        {
            Value = value;
            LocalizedValue = localizedValue;
        }

        public double Value { get; private set; }

        public string LocalizedValue { get; set; }
    }
}
