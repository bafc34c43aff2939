using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using Culture = TELRAVIK.Infrastructure.Culture;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.DTO
{
    public abstract class BaseMSChartDTO
    {

        public Color DefaultLabelColor = Color.FromArgb(0, 0, 0);

        public Color DefaultChartColor = Color.FromArgb(89, 89, 89);

        public Color[] DefaultPalletColor;

        public abstract string CreateChart(ChartEnum chartEnum);

        public ICollection<Food> Food
        {
            get;
            set;
        }

        /// <summary>
        /// Width for the chart
        /// </summary>
        public int Width
        {
            get;
            set;
        }

        /// <summary>
        /// Height for the chart
        /// </summary>
        public int Height
        {
            get;
            set;
        }

        /// <summary>
        /// Set the chart layout.
        /// </summary>
        /// <param name="width">Width for the chart</param>
        /// <param name="height">Height for the chart</param>
        public void SetLayout(int width, int height)
        {
            //Set width and height for the chart
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Save chart as a file.
        /// </summary>
        /// <param name="chart">Chart object</param>
        /// <param name="name">File name</param>
        /// <returns>File path.</returns>
        protected string SaveTemporaryFile(Chart chart, string name)
        {
            // Invalid file name characters are replaced with 'o' so the name can be used in a
            // path; the chart title is added to the path unreplaced.
            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalidFileNameChar, 'o');
            }

            // The millisecond part of the clock is the only distinguishing suffix, so two saves
            // with the same name and title in the same millisecond of different seconds write to
            // the same file.
            string filePath = String.Format("{0}{1}{2}{3}.png", Path.GetTempPath(), name, chart.Titles[0].Text, DateTime.Now.Millisecond);
            
            // The bitmap uses Width and Height, so SetLayout must run before the chart is built
            // and saved; at zero the Bitmap constructor throws.
            Bitmap bitmap = new Bitmap(this.Width, this.Height);
            chart.DrawToBitmap(bitmap, new Rectangle(0, 0, this.Width, this.Height));

            bitmap.Save(filePath);

            return filePath;
        }

        /// <summary>
        /// Create and initialize the chart with Format.
        /// </summary>
        /// <param name="title">Chart title</param>
        /// <param name="numberFormat">Number format</param>
        /// <returns>Chart object.</returns>
        protected Chart GetChart(string title, string numberFormat)
        {
            // The title passed in becomes Titles[0], which SaveTemporaryFile reads for the file
            // name.
            Chart chart = new Chart
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Titles =
                {
                    title
                }
            };

            chart.Titles[0].Font = GetTitleFont();
            chart.Titles[0].ForeColor = DefaultLabelColor;

            // The chart is never shown on screen; it is only drawn to a bitmap.
            chart.Visible = false;

            //Set width and height for the chart
            chart.Width = this.Width;
            chart.Height = this.Height;

            chart.Palette = ChartColorPalette.None;
            chart.PaletteCustomColors = GetColorPallet();

            //Format text anti aliasing quality
            chart.TextAntiAliasingQuality = TextAntiAliasingQuality.High;

            //Format rendering type
            chart.AntiAliasing = AntiAliasingStyles.All;

            //We need to set Culture of Chart to display the Portuguese -- Brazil Decimal/Number separator.
            chart.FormatNumber += (sender, e) => { e.LocalizedValue = e.Value.ToString(numberFormat, Culture.CultureInfoUtil.NumberFormat("pt-BR")); };

            return chart;
        }

        #region ColorPallet
        private Color[] GetColorPallet()
        {

            // The palette is built once and cached; charts get the same array, not a copy.
            if (DefaultPalletColor == null)
            {
                Color[] colorArray = new Color[24];
                colorArray[0] = Color.FromArgb(49, 101, 156);
                colorArray[1] = Color.FromArgb(156, 207, 255);
                colorArray[2] = Color.FromArgb(156, 154, 49);
                colorArray[3] = Color.FromArgb(99, 101, 156);
                colorArray[4] = Color.FromArgb(206, 154, 49);
                colorArray[5] = Color.FromArgb(0, 101, 99);
                colorArray[6] = Color.FromArgb(49, 154, 255);
                colorArray[7] = Color.FromArgb(156, 48, 0);
                colorArray[8] = Color.FromArgb(206, 207, 156);
                colorArray[9] = Color.FromArgb(99, 101, 99);
                colorArray[10] = Color.FromArgb(255, 207, 99);
                colorArray[11] = Color.FromArgb(99, 154, 206);
                colorArray[12] = Color.FromArgb(156, 154, 206);
                colorArray[13] = Color.FromArgb(206, 207, 206);
                colorArray[14] = Color.FromArgb(99, 154, 156);
                colorArray[15] = Color.FromArgb(206, 207, 99);
                colorArray[16] = Color.FromArgb(206, 101, 0);
                colorArray[17] = Color.FromArgb(156, 154, 255);
                colorArray[18] = Color.FromArgb(0, 101, 206);
                colorArray[19] = Color.FromArgb(156, 207, 206);
                colorArray[20] = Color.FromArgb(156, 154, 156);
                colorArray[21] = Color.FromArgb(255, 207, 0);
                colorArray[22] = Color.FromArgb(0, 154, 156);
                colorArray[23] = Color.FromArgb(156, 207, 49);
                this.DefaultPalletColor = colorArray;
            }
            return DefaultPalletColor;
        }
        /// <summary>
        /// Create and initialize the chart without Format.
        /// </summary>
        /// <param name="title">Chart title</param>
        /// <returns>Chart object.</returns>
        protected Chart GetChart(string title)
        {
            Chart chart = new Chart
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Titles =
                {
                    title
                }
            };

            chart.Titles[0].Font = GetTitleFont();
            chart.Titles[0].ForeColor = DefaultLabelColor;

            chart.Visible = false;

            //Set width and height for the chart
            chart.Width = this.Width;
            chart.Height = this.Height;

            chart.Palette = ChartColorPalette.None;
            chart.PaletteCustomColors = GetColorPallet();



            //Format text anti aliasing quality
            chart.TextAntiAliasingQuality = TextAntiAliasingQuality.High;

            //Format rendering type
            chart.AntiAliasing = AntiAliasingStyles.All;

            return chart;
        }
        #endregion

        /// <summary>
        /// Retrieve a chart area.
        /// </summary>
        /// <returns>A char area object.</returns>
        protected ChartArea GetChartArea()
        {
            ChartArea chartArea = new ChartArea();

            chartArea.AxisY.LabelStyle.ForeColor = DefaultLabelColor;
            chartArea.AxisX.LabelStyle.ForeColor = DefaultLabelColor;

            chartArea.AxisX.LabelStyle.Font = GetLabelFont();
            chartArea.AxisY.LabelStyle.Font = GetLabelFont();

            chartArea.AxisX.LineColor = DefaultChartColor;
            chartArea.AxisX.MajorGrid.LineColor = DefaultChartColor;
            chartArea.AxisY.LineColor = DefaultChartColor;
            chartArea.AxisY.MajorGrid.LineColor = DefaultChartColor;

            chartArea.AxisX.IsLabelAutoFit = true;
            chartArea.AxisY.IsLabelAutoFit = true;

            chartArea.AxisX.IsMarksNextToAxis = true;
            chartArea.AxisY.IsMarksNextToAxis = true;

            chartArea.AxisX.IsStartedFromZero = true;
            chartArea.AxisY.IsStartedFromZero = true;

            return chartArea;

        }

        /// <summary>
        /// Retrieve a chart legend
        /// </summary>
        /// <returns>A legend object.</returns>
        public Legend GetLegend()
        {
            return new Legend("Default")
            {
                BorderColor = System.Drawing.Color.Black,
                Docking = Docking.Bottom,
                IsDockedInsideChartArea = true,
                TableStyle = LegendTableStyle.Wide,
                Alignment = StringAlignment.Center,
                Font = GetLabelFont(),
                AutoFitMinFontSize = 6,
                IsTextAutoFit = true
            };
        }

        /// <summary>
        /// Retrieve fonts for chart elements.
        /// </summary>
        /// <returns>A chart font.</returns>
        protected Font GetTitleFont()
        {
            return new Font(new System.Drawing.FontFamily("Arial"), 14, FontStyle.Bold, GraphicsUnit.Pixel);
        }

        protected Font GetLabelFont()
        {
            return new Font(new System.Drawing.FontFamily("Arial"), 10, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        #region Pie Chart
        /// <summary>
        /// Create and initialize a Pie Chart.
        /// </summary>
        /// <param name="title">Chart title</param>
        /// <param name="labels">Labels for data series</param>
        /// <param name="values">Values for data series</param>
        /// <returns>Chart object.</returns>
        protected Chart GetPieChart(string title, string[] labels, double[] values)
        {   
            // Pie values are shown with two decimals followed by " %".
            Chart chart = GetChart(title, "n2");

            //Create a new data series
            Series series = new Series();
           
            //Set chart type
            series.ChartType = SeriesChartType.Pie;

            //Show as label the value of the Y data set
            series.IsValueShownAsLabel = true;

            //Format value label
            series["3DLabelLineSize"] = "30";
            //Format value label
            series["PieLabelStyle"] = "Outside";

            //Format legend text
            series.LegendText = "#VALX";

            //Bind data
            series.Points.DataBindXY(labels, new[] { values });
            //Set label for each bar as the "Y1" data value
            series.Label = "#VALY %";
            //Set the font for labels at single bars
            series.Font = GetLabelFont();
     
            // This position is built but never assigned to the chart area.
            ElementPosition plotPosition = new ElementPosition();
            plotPosition.X = 10;
            plotPosition.Y = 10;
            plotPosition.Width = 80;
            plotPosition.Height = 80;
            ChartArea chartArea = GetChartArea();
            chartArea.Area3DStyle.Enable3D = true;
            chartArea.Area3DStyle.Inclination = 50;

            //Add the data series to the chart
            chart.Series.Add(series);
            //Add the chart area to the chart
            chart.ChartAreas.Add(chartArea);
            //Add the chart legend to the chart
            chart.Legends.Add(GetLegend());

            return chart;
        }
        #endregion

        #region Column 100
        /// <summary>
        /// Create and initialize a Column 100 Chart.
        /// </summary>
        /// <param name="title">Chart title</param>
        /// <param name="labels">Labels for data series</param>
        /// <param name="kvpArray">Arrays for data series</param>
        /// <returns>Chart object.</returns>
        protected Chart Get100ColumnChart(string title, string[] labels, ICollection<KeyValuePair<string, double[]>> kvpArray)
        {
            // Without a number format here, axis and value labels use the chart's default number
            // formatting.
            Chart chart = GetChart(title);

            for (int i = 0; i < kvpArray.Count; i++)
            {
                //Create a new data series
                Series series = new Series();
                //Set chart type
                series.ChartType = SeriesChartType.StackedColumn100;
                //Do not show the Y data value as label
                series.IsValueShownAsLabel = false;

                // Each entry is one stacked series whose array must line up with labels; ElementAt
                // walks the collection each time, so a collection without an indexer gives
                // quadratic cost.
                series.Points.DataBindXY(labels, kvpArray.ElementAt(i).Value);

                //Format legend text
                series.LegendText = kvpArray.ElementAt(i).Key;

                //Set the font for labels at single bars
                series.Font = GetLabelFont();

                //Add the data series to the chart
                chart.Series.Add(series);
            }

            //Add the chart legend to the chart
            chart.Legends.Add(GetLegend());

            //Create a chart area
            ChartArea chartArea = GetChartArea();
            //Add the chart area to the chart
            chart.ChartAreas.Add(chartArea);
            //Format label on the "Y" axis with the "{0:#} %" numeric format
            chartArea.AxisY.LabelStyle.Format = "{0:#} %";


            return chart;
        }
        #endregion

        #region Column 
        /// <summary>
        /// Create and initialize a Chart.
        /// </summary>
        /// <param name="title">Chart title</param>
        /// <param name="labels">Labels for data series</param>
        /// <param name="kvpArray">Values for data series</param>
        /// <returns>Chart object.</returns>
        protected Chart GetColumnChart(string title, string[] labels, double[] kvpArray)
        {
            Chart chart = GetChart(title);

            // A single series is added, bound to the full array of values.
            if (kvpArray.Length > 0)
            {
                //Create a new data series
                Series series = new Series();
                //Set chart type
                series.ChartType = SeriesChartType.StackedColumn100;
                //Show as label the value of the Y data set
                series.IsValueShownAsLabel = true;

                series.Points.DataBindXY(labels, new[] { kvpArray });
              
                //Format legend text
                series.LegendText = "1000 kg";

                //Set the font for labels at single bars
                series.Font = GetLabelFont();

                //Add the data series to the chart
                chart.Series.Add(series);
            }

            //Add the chart legend to the chart
            chart.Legends.Add(GetLegend());

            //Create a chart area
            ChartArea chartArea = GetChartArea();
            //Add the chart area to the chart
            chart.ChartAreas.Add(chartArea);
            //Format label on the "Y" axis with the "{0:#} %" numeric format
            chartArea.AxisY.LabelStyle.Format = "{0:#} %";


            return chart;
        }
        #endregion

        #region Waterfall Chart
        /// <summary>
        /// Create and initialize a Waterfall Chart.
        /// </summary>
        /// <param name="title">Chart title</param>
        /// <param name="labels">Labels for data series</param>
        /// <param name="values">Values for data series</param>
        /// <returns>Chart object.</returns>
        protected Chart GetWaterfallChart(string title, string[] labels, double[] values)
        {
            // "C" formats waterfall values as pt-BR currency through the FormatNumber handler.
            Chart chart = GetChart(title, "C");

            //Override generic series
            chart.PaletteCustomColors[0] = Color.FromArgb(79, 129, 189);
            chart.PaletteCustomColors[1] = Color.FromArgb(255, 62, 62);
            chart.PaletteCustomColors[2] = Color.FromArgb(155, 187, 89);


            //Create a new data series
            Series series = new Series();

            //Set chart type
            series.ChartType = SeriesChartType.StackedColumn;

            //Show as label the value of the Y data set
            series.IsValueShownAsLabel = false;

            //Set the font for labels at single bars
            series.Font = GetLabelFont();

            double[] waterfallBasicValues = new double[labels.Length];
            // Series one holds only the first bar, the starting total; every other point is zero
            // so nothing else is drawn.
            waterfallBasicValues[0] = values[0];

            series.Points.DataBindXY(labels, new[] { waterfallBasicValues });
            series.Points[0].IsValueShownAsLabel = true;

            //Add the data series to the chart
            chart.Series.Add(series);

            series = new Series();

            //Set chart type
            series.ChartType = SeriesChartType.StackedColumn;

            //Show as label the value of the Y data set
            series.IsValueShownAsLabel = false;

            series.Color = Color.Transparent;
            series.BorderColor = Color.Transparent;
            //Set the font for labels at single bars
            series.Font = GetLabelFont();

            // Series two is a transparent base that lifts each middle bar to the running total
            // left after the earlier deductions, making the visible piece float.
            waterfallBasicValues = new double[labels.Length];
            double[] informationArray = new double[labels.Length];

            //Create first element for InformationArray.
            informationArray[0] = values[0];

            //Calculate informationArray
            for (int i = 1; i < labels.Length - 1; i++)
            {
                //Subtract the next value to informationArray
                informationArray[i] = informationArray[i - 1] - values[i];
                //Create the informationArray[i] value on waterfallBasicValues.
                waterfallBasicValues[i] = informationArray[i];
            }

            series.Points.DataBindXY(labels, new[] { waterfallBasicValues });

            //Add the data series to the chart
            chart.Series.Add(series);

            series = new Series();

            //Set chart type
            series.ChartType = SeriesChartType.StackedColumn;

            //Show as label the value of the Y data set
            series.IsValueShownAsLabel = false;

            //Set the font for labels at single bars
            series.Font = GetLabelFont();

            //Create the third Series.

            waterfallBasicValues = new double[labels.Length];
            //Calculate the visible part of each bar
            for (int i = 1; i < labels.Length - 1; i++)
            {
                //Test if the informationArray[i] is greather than the values[i]
                //Return to ingredient price
                if (informationArray[i] > values[i])
                {
                    //Value is the unitprice value.
                    waterfallBasicValues[i] = values[i];
                }
                //Return to Food Price
                else
                {
                    waterfallBasicValues[i] = values[i] - Math.Abs(informationArray[i]);
                }
            }

            series.Points.DataBindXY(labels, new[] { waterfallBasicValues });

            //Set only annotations the un-transparent bars. We need do this because a stupid Microsoft Problem
            for (int i = 1; i < labels.Length - 1; i++)
            {
                series.Points[i].IsValueShownAsLabel = true;
                series.Points[i].Label = string.Format("- {0}", values[i].ToString("C", Culture.CultureInfoUtil.GetProvider("pt-BR")));
            }



            //Add the data series to the chart
            chart.Series.Add(series);

            series = new Series();

            //Set chart type
            series.ChartType = SeriesChartType.StackedColumn;

            //Show as label the value of the Y data set
            series.IsValueShownAsLabel = false;

            //Set the font for labels at single bars
            series.Font = GetLabelFont();

            waterfallBasicValues = new double[labels.Length];
            // Series four holds only the last bar, the final total taken from the last value as
            // given, not from the running total.
            waterfallBasicValues[labels.Length - 1] = values[labels.Length - 1];

            series.Points.DataBindXY(labels, new[] { waterfallBasicValues });
            series.Points[labels.Length - 1].IsValueShownAsLabel = true;

            //Add the data series to the chart
            chart.Series.Add(series);


            //Create a chart area
            ChartArea chartArea = GetChartArea();
            //Add the chart area to the chart
            chart.ChartAreas.Add(chartArea);

            return chart;

        }
        #endregion

        #region Food Chart
        /// <summary>
        /// Get a list of food from a formulation
        /// </summary>  
        /// <param name="formulationn">Formulation object</param>
        /// 
        public void GetFoodChart(Formulationn formulationn)
        {
            if (formulationn != null)
            {   
                // The list is rebuilt from scratch on each call, so foods from a previous
                // formulation are dropped.
                this.Food = new List<Food>();
                //Check if there is a Blend in Food List. If yes, descending a level
                foreach (Food food in formulationn.Food)
                {
                    // Only one level is flattened; a blend nested inside a blend is added as a
                    // single food.
                    if (food is Blend)
                    {
                        
                        Blend blend = (Blend) food;
                
                        foreach (KeyValuePair<string, Food> item in blend.Food)
                        {   
                            Food f = item.Value;
                            
                            //Check if is a Relationship, only relationship has a food object
                            if (f != null)
                            {   
                                // The value is only computed when it is absent, so an existing
                                // MixKgDryMatter is kept and a repeat call does not recompute it.
                                // Entries lacking MixKg or DryMatter are left without one.
                                if (!f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixKgDryMatter) && 
                                    f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixKg) && 
                                    f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter))
                                {
                                    // Mix quantity on a dry-matter basis is MixKg times DryMatter,
                                    // e.g. 200 kg mixed at 0.88 dry matter gives 176. Both are
                                    // nullable, so a missing quantity on either side yields null
                                    // rather than zero.
                                    double? _mixKgDryMatterQuantity = f.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity *
                                                                      f.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity;
                                    
                                    //Insert Food MIX KG DRY MATTER to FoodAttribute
                                    f.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter] = new FoodAttribute();

                                    f.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter].Quantity = _mixKgDryMatterQuantity;
                                }

                                // Each ingredient taken out of a blend is given the blend's Mixer,
                                // so the flattened list still tells which mixer it belongs to.
                                f.Mixer = food.Mixer;

                                // Only entries with a food object are added to the flat list.
                                this.Food.Add(item.Value);
                            }
                        }
                    }
                    else
                    {
                        this.Food.Add(food);
                    }
                }


             
            }

            // Food is still null only when no formulation was given on this or any earlier call.
            if(Food != null)
            {   
                // Sorting by ViewerName runs whenever Food is set, including when an earlier call
                // filled it and formulationn is null now.
                this.Food = Food.OrderBy(f => f.ViewerName).ToList();
            }
        }
        #endregion
    }
}
