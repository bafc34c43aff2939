// Stand-in for the enumerations of System.Windows.Forms.DataVisualization.Charting (Mono's copy
// is not implemented): only the members the program uses.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// How a series is drawn.
    /// </summary>
    public enum SeriesChartType
    {
        /// <summary>Stacked columns of the series' values, on a value axis.</summary>
        StackedColumn,
        /// <summary>Stacked columns scaled so each column is 100 %.</summary>
        StackedColumn100,
        /// <summary>One slice per point of the series.</summary>
        Pie
    }

    /// <summary>
    /// Built-in palettes; None uses Chart.PaletteCustomColors.
    /// </summary>
    public enum ChartColorPalette
    {
        None
    }

    /// <summary>
    /// Text smoothing.
    /// </summary>
    public enum TextAntiAliasingQuality
    {
        Normal,
        High
    }

    /// <summary>
    /// What is drawn smoothed.
    /// </summary>
    public enum AntiAliasingStyles
    {
        None,
        All
    }

    /// <summary>
    /// Side of the chart a legend stands on.
    /// </summary>
    public enum Docking
    {
        Bottom
    }

    /// <summary>
    /// Legend layout: Wide lays the entries side by side.
    /// </summary>
    public enum LegendTableStyle
    {
        Wide
    }

    /// <summary>
    /// Image file formats of Chart.SaveImage.
    /// </summary>
    public enum ChartImageFormat
    {
        Png,
        Bmp
    }
}
