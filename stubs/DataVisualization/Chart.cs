// Stand-in for System.Windows.Forms.DataVisualization.Charting.Chart (Mono's copy is not
// implemented): the members the program uses, drawing pie, stacked column and 100 % stacked
// column charts through ZedGraph.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using ZedGraph;
using SeriesItem = System.Windows.Forms.DataVisualization.Charting.Series;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A chart control: titles, series, chart areas and legends, drawn at the control's size.
    /// </summary>
    public class Chart : Control
    {
        public TitleCollection Titles { get; } = new TitleCollection();

        public SeriesCollection Series { get; } = new SeriesCollection();

        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();

        public LegendCollection Legends { get; } = new LegendCollection();

        public ChartColorPalette Palette { get; set; }

        /// <summary>
        /// Colours given to the series (to the points of a pie) in turn. The array is kept, not
        /// copied, so changing an item changes the colours of this chart.
        /// </summary>
        public Color[] PaletteCustomColors { get; set; } = new Color[0];

        public TextAntiAliasingQuality TextAntiAliasingQuality { get; set; }

        public AntiAliasingStyles AntiAliasing { get; set; }

        /// <summary>
        /// Raised for every number shown (value labels and value-axis labels); the handler may
        /// replace the text in LocalizedValue.
        /// </summary>
        public event EventHandler<FormatNumberEventArgs> FormatNumber;

        /// <summary>
        /// Saves the chart, at the control's Width and Height, to the stream.
        /// </summary>
        public void SaveImage(Stream imageStream, ChartImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                Draw(bitmap, new Rectangle(0, 0, Width, Height));
                bitmap.Save(imageStream, format == ChartImageFormat.Bmp ? ImageFormat.Bmp : ImageFormat.Png);
            }
        }

        /// <summary>
        /// Draws the chart into the bitmap, in the target rectangle.
        /// </summary>
        public new void DrawToBitmap(Bitmap bitmap, Rectangle targetBounds)
        {
            Draw(bitmap, targetBounds);
        }

        private void Draw(Bitmap bitmap, Rectangle bounds)
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = AntiAliasing == AntiAliasingStyles.All ? SmoothingMode.AntiAlias : SmoothingMode.None;
                g.TextRenderingHint = TextAntiAliasingQuality == TextAntiAliasingQuality.High ? TextRenderingHint.AntiAlias : TextRenderingHint.SystemDefault;

                GraphPane pane = new GraphPane(bounds, Titles.Count > 0 ? Titles[0].Text : string.Empty, string.Empty, string.Empty);
                pane.IsFontsScaled = false;
                pane.Border.IsVisible = false;
                pane.Fill = new Fill(Color.White);
                pane.Chart.Fill = new Fill(Color.White);
                pane.Title.IsVisible = Titles.Count > 0;
                if (Titles.Count > 0)
                {
                    pane.Title.FontSpec = GetFontSpec(Titles[0].Font, Titles[0].ForeColor);
                }

                SetLegend(pane);

                if (Series.Any(s => s.ChartType == SeriesChartType.Pie))
                {
                    AddPie(pane);
                }
                else
                {
                    AddColumns(pane);
                }

                pane.AxisChange(g);
                pane.Draw(g);
            }
        }

        private void SetLegend(GraphPane pane)
        {
            Legend legend = Legends.FirstOrDefault();
            pane.Legend.IsVisible = legend != null;
            if (legend != null)
            {
                pane.Legend.Position = legend.Alignment == StringAlignment.Center ? LegendPos.BottomCenter : LegendPos.Bottom;
                pane.Legend.IsHStack = legend.TableStyle == LegendTableStyle.Wide;
                pane.Legend.Border.Color = legend.BorderColor;
                pane.Legend.FontSpec = GetFontSpec(legend.Font, Color.Black);
            }
        }

        /// <summary>
        /// One slice per point of the pie series, coloured from the palette in turn.
        /// </summary>
        private void AddPie(GraphPane pane)
        {
            SeriesItem series = Series.First(s => s.ChartType == SeriesChartType.Pie);
            for (int i = 0; i < series.Points.Count; i++)
            {
                DataPoint point = series.Points[i];
                string legend = series.LegendText == null ? point.AxisLabel : series.LegendText.Replace("#VALX", point.AxisLabel);
                PieSlice slice = new PieSlice(point.YValue, GetColor(series, i), legend);
                slice.LabelText = GetLabel(series, point);
                slice.LabelType = point.IsValueShownAsLabel ? PieLabelType.Name : PieLabelType.None;
                slice.LabelDetail.FontSpec = GetFontSpec(series.Font, Color.Black);
                slice.Border.Color = Color.White;
                pane.CurveList.Add(slice);
            }
        }

        /// <summary>
        /// Stacked columns, one bar list per series over the X values of the first series; the
        /// value labels are placed at the middle of each piece.
        /// </summary>
        private void AddColumns(GraphPane pane)
        {
            bool percent = Series.Any(s => s.ChartType == SeriesChartType.StackedColumn100);
            pane.BarSettings.Type = percent ? BarType.PercentStack : BarType.Stack;

            string[] labels = Series.Count > 0 ? Series[0].Points.Select(p => p.AxisLabel).ToArray() : new string[0];
            double[] totals = new double[labels.Length];
            foreach (SeriesItem series in Series)
            {
                for (int j = 0; j < labels.Length && j < series.Points.Count; j++)
                {
                    totals[j] += Math.Abs(series.Points[j].YValue);
                }
            }

            ChartArea chartArea = ChartAreas.FirstOrDefault() ?? new ChartArea();
            SetAxis(pane.XAxis, chartArea.AxisX);
            SetAxis(pane.YAxis, chartArea.AxisY);
            // ZedGraph turns the value axis' labels by 90 degrees, which writes them level.
            pane.YAxis.Scale.FontSpec.Angle = 90;
            if (percent)
            {
                pane.YAxis.Scale.Max = 100;
            }
            pane.XAxis.Type = AxisType.Text;
            pane.XAxis.Scale.TextLabels = labels;
            pane.XAxis.MajorTic.IsBetweenLabels = true;

            double[] bottoms = new double[labels.Length];
            for (int i = 0; i < Series.Count; i++)
            {
                SeriesItem series = Series[i];
                double[] values = Enumerable.Range(0, labels.Length).Select(j => j < series.Points.Count ? series.Points[j].YValue : 0).ToArray();
                Color color = GetColor(series, i);

                BarItem bar = pane.AddBar(series.LegendText ?? string.Empty, null, values, color);
                bar.Bar.Fill = new Fill(color);
                Color borderColor = series.BorderColor.IsEmpty ? color : series.BorderColor;
                bar.Bar.Border.IsVisible = borderColor.A > 0;
                bar.Bar.Border.Color = borderColor;
                bar.Label.IsVisible = color.A > 0 && !string.IsNullOrEmpty(series.LegendText);

                for (int j = 0; j < values.Length; j++)
                {
                    if (j < series.Points.Count && series.Points[j].IsValueShownAsLabel)
                    {
                        double middle = bottoms[j] + values[j] / 2;
                        if (percent)
                        {
                            middle = totals[j] == 0 ? 0 : middle / totals[j] * 100;
                        }
                        TextObj text = new TextObj(GetLabel(series, series.Points[j]), j + 1, middle, CoordType.AxisXYScale, AlignH.Center, AlignV.Center);
                        text.FontSpec = GetFontSpec(series.Font, Color.Black);
                        text.ZOrder = ZOrder.A_InFront;
                        pane.GraphObjList.Add(text);
                    }
                    bottoms[j] += values[j];
                }
            }

            string format = chartArea.AxisY.LabelStyle.Format;
            pane.YAxis.ScaleFormatEvent += (graphPane, axis, value, index) =>
                string.IsNullOrEmpty(format) ? FormatValue(value) : string.Format(format, value);
        }

        private void SetAxis(ZedGraph.Axis axis, Axis chartAxis)
        {
            axis.Title.IsVisible = false;
            axis.Color = chartAxis.LineColor;
            axis.MajorGrid.IsVisible = true;
            axis.MajorGrid.Color = chartAxis.MajorGrid.LineColor;
            axis.MajorGrid.DashOff = 0;
            axis.Scale.FontSpec = GetFontSpec(chartAxis.LabelStyle.Font, chartAxis.LabelStyle.ForeColor);
            axis.MinorTic.IsAllTics = false;
        }

        /// <summary>
        /// The series' own colour, or the palette's colour for position index.
        /// </summary>
        private Color GetColor(SeriesItem series, int index)
        {
            if (!series.Color.IsEmpty)
            {
                return series.Color;
            }
            return PaletteCustomColors.Length > 0 ? PaletteCustomColors[index % PaletteCustomColors.Length] : Color.SteelBlue;
        }

        /// <summary>
        /// The point's label, else the series' label, else the Y value, with "#VALY" and "#VALX"
        /// replaced by the point's values.
        /// </summary>
        private string GetLabel(SeriesItem series, DataPoint point)
        {
            string label = !string.IsNullOrEmpty(point.Label) ? point.Label : !string.IsNullOrEmpty(series.Label) ? series.Label : "#VALY";
            return label.Replace("#VALY", FormatValue(point.YValue)).Replace("#VALX", point.AxisLabel);
        }

        /// <summary>
        /// The text of a number, as the FormatNumber handlers give it.
        /// </summary>
        private string FormatValue(double value)
        {
            FormatNumberEventArgs e = new FormatNumberEventArgs(value, value.ToString());
            FormatNumber?.Invoke(this, e);
            return e.LocalizedValue;
        }

        /// <summary>
        /// ZedGraph font of a font (sizes in points), without frame or background.
        /// </summary>
        private static FontSpec GetFontSpec(Font font, Color color)
        {
            FontSpec fontSpec = font == null
                ? new FontSpec("DejaVu Sans", 8, color, false, false, false)
                : new FontSpec(font.FontFamily.Name, font.SizeInPoints, color, font.Bold, font.Italic, font.Underline);
            fontSpec.Border.IsVisible = false;
            fontSpec.Fill.IsVisible = false;
            return fontSpec;
        }

        /// <summary>
        /// A pie slice whose legend shows its name while the slice itself shows LabelText: the
        /// label is built from the slice's name while it is drawn.
        /// </summary>
        private class PieSlice : PieItem
        {
            public PieSlice(double value, Color color, string name) : base(value, color, 0, name)
            {
            }

            public string LabelText { get; set; }

            public override void Draw(Graphics g, GraphPane pane, int pos, float scaleFactor)
            {
                string name = Label.Text;
                Label.Text = LabelText;
                try
                {
                    base.Draw(g, pane, pos, scaleFactor);
                }
                finally
                {
                    Label.Text = name;
                }
            }
        }
    }
}
