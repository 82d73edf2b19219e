/*
 * Renders pie, bar, area and line charts from a DataTable into image files under the web
 * application's ChartImages folder and returns each file's virtual path. Every Generate method
 * builds a fresh NChartControl and lays it out: the pie through SetupChartNoLegend, bar and line
 * through SetupLegendAndChart, and area inline. It then adds points from the table's DefaultView
 * rows up to numtoshow, runs the optional SetCustomChartProperties callback, exports the image and
 * disposes the control in a finally block. Each Generate call also invokes CleanImages, which uses
 * the static dateLastClean timestamp to prune old images at most once an hour per process. All
 * paths come from VR and Server.MapPath, so every public method needs a live HttpContext.
 */
#region

using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using Nevron.Chart;
using Nevron.Chart.WebForm;
using Nevron.GraphicsCore;
using Nevron.UI.WebForm.Controls;
using Control = System.Web.UI.Control;
using Unit = System.Web.UI.WebControls.Unit;

#endregion

namespace EvbeDex.SmarterTicket.HelperClasses
{
    /// <summary>
    /// Stateless apart from the static cleanup timestamp and colour table, so callers use only the
    /// static methods and never need an instance.
    /// </summary>
    public class ChartHelper
    {
        #region Enums

        /// <summary>
        /// Standard is the only value, and GeneratePieChart builds the same chart whichever value
        /// is passed.
        /// </summary>
        public enum PieChartTemplate
        {
            Standard
        }

        /// <summary>
        /// DateOnX turns on the series' x values and rotates the X axis text vertically, and it
        /// adds points without a text label; Standard adds labelled points.
        /// </summary>
        public enum AreaChartTemplate
        {
            Standard,
            DateOnX
        }

        /// <summary>
        /// Standard leaves legend entries off and data labels on; Stacked and SideBySide turn
        /// legend entries on, hide data labels and set the multi-bar mode on every series after the
        /// first.
        /// </summary>
        public enum BarChartTemplate
        {
            Standard,
            Stacked,
            SideBySide
        }

        /// <summary>
        /// Standard adds category labels to the X axis; DateOnX plots the raw X field values and
        /// adds no axis labels.
        /// </summary>
        public enum LineChartTemplate
        {
            Standard,
            DateOnX
        }

        #endregion

        /// <summary>
        /// Runs after all data points are added and just before export, so anything it sets on the
        /// control or chart overrides the helper's own settings.
        /// </summary>
        public delegate void SetCustomChartProperties(NChartControl chartcontrol, NChart chart);

        /// <summary>
        /// Builds a 3D pie from labelfield/valuefield, keeps the first numtoshow rows as coloured
        /// slices (0 keeps all), folds the positive remainder into one silver slice titled
        /// otherstring, pulls the largest slice out, and returns the saved image's virtual path.
        /// The control is disposed even when export throws, and the exception then reaches the
        /// caller with no path returned.
        /// </summary>
        public static string GeneratePieChart(PieChartTemplate template, Size sz, DataTable dt, string labelfield, string valuefield, int numtoshow, SetCustomChartProperties propfunc, string imageformat, string otherstring)
        {
            var c = new NChartControl();

            // The name is a new GUID plus imageformat exactly as passed, e.g.
            // "/app/ChartImages/<guid>.png"; the extension is not lowercased, while the switch
            // below compares a lowercased copy.
            string s = VR + "ChartImages/" + Guid.NewGuid() + "." + imageformat;
            // Pruning runs before this image is written; the new file is younger than 30 minutes,
            // so the same run would not delete it anyway.
            CleanImages();
            try
            {
                // The chart goes into the helper's dock panel, which also sets the Candy light
                // model that the calls below then replace.
                NPieChart chart = new NPieChart();
                SetupChartNoLegend(c, chart, sz);
                chart.Projection.SetPredefinedProjection(PredefinedProjection.Isometric3);

                // Set a default light model.
                chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.Candy);

                // These later calls are the ones in effect: an isometric projection lit by the
                // side-source model, with ambient light set to mid-grey afterwards.
                chart.Projection.SetPredefinedProjection(PredefinedProjection.Isometric);
                chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.SideSource);

                // Modify the light model a little: lower the glance intensity of all lights.
                chart.LightModel.GlobalAmbientLight = Color.FromArgb(100, 100, 100);

                // Create a pie series.
                NPieSeries ps = (NPieSeries)chart.Series.Add(SeriesType.Pie);
                // Set the pie borders.
                ps.BorderStyle.Color = Color.Black;
                ps.BorderStyle.Width = new NLength(1);
                ps.BorderStyle.Pattern = LinePattern.Solid;

                // Label format.
                ps.LabelMode = PieLabelMode.Spider;
                // Spider labels show only the row's label text, not its value.
                ps.DataLabelStyle.Format = "<label>";
                ps.PieStyle = PieStyle.Cone;
                // Together with PieStyle.Cone this sets how much of each slice is drawn as edge,
                // as a percentage.
                ps.PieEdgePercent = 30;

                // We will calculate also the value of the other series;

                DataView dv;
                // DefaultView is shared with the table, so setting ApplyDefaultSort here changes
                // it for every other user of dt.DefaultView. With an empty Sort it orders rows by
                // the primary key if the table has one; otherwise rows keep table order, and that
                // order decides which rows fall into "other".
                dv = dt.DefaultView;
                dv.ApplyDefaultSort = true;

                int ctr = 0;
                double other = 0;
                foreach (DataRowView vw in dv)
                {
                    ctr++;
                    // ctr is 1-based, so numtoshow 3 keeps rows 1 to 3; e.g. values 10, 8, 6, 4, 2
                    // give three slices plus an "other" slice of 4 + 2 = 6.
                    if (ctr <= numtoshow || numtoshow == 0)
                    {
                        // Slice colours cycle through piecolors by position: slice 9 reuses index
                        // (9 - 1) % 8 = 0.
                        NDataPoint dp = new NDataPoint(Convert.ToDouble(vw[valuefield]), vw[labelfield].ToString(), new NColorFillStyle(piecolors[(ctr - 1) % piecolors.Length]));

                        ps.AddDataPoint(dp);
                    }
                    else
                    {
                        other += Convert.ToDouble(vw[valuefield]);
                    }
                }

                // A zero or negative remainder adds no slice, so with numtoshow 0 the "other"
                // slice never appears.
                if (other > 0)
                {
                    NDataPoint dp = new NDataPoint(other, otherstring, new NColorFillStyle(Color.Silver));
                    ps.AddDataPoint(dp);
                }

                // Initialize the Detachments collection with zeroes;
                ps.Detachments.Clear();

                // One detachment per value, including the "other" slice, so the indexes line up
                // with ps.Values before one entry is raised below.
                for (int i = 0; i < ps.Values.Count; i++)
                {
                    ps.Detachments.Add(0.0f);
                }

                // Detach the pie with the max value
                if (ps.Values.Count > 0)
                {
                    // Only one index comes back, so if several slices tie for the largest value
                    // just that slice is pulled out by 10.
                    int nMaxIndex = ps.Values.FindMaxValue();
                    ps.Detachments[nMaxIndex] = 10f;
                }

                // Assign some custom properties if any
                if (propfunc != null)
                {
                    // The callback receives the control and the pie chart after the data and
                    // detachments are in place.
                    propfunc(c, chart);
                }

                // Only "jpg" (any case) gives JPEG; every other format string falls through to PNG
                // data written under the requested extension.
                switch (imageformat.ToLower(CultureInfo.InvariantCulture))
                {
                    case "jpg":
                        try
                        {
                            // Export is first tried with GDI+; if that throws, the same export is
                            // repeated with the GraphicsLayer device, and a second failure
                            // propagates after the control is disposed.
                            c.Settings.RenderDevice = RenderDevice.GDIPlus;
                            c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NJpegImageFormat());
                        }
                        catch
                        {
                            c.Settings.RenderDevice = RenderDevice.GraphicsLayer;
                            c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NJpegImageFormat());
                        }
                        break;

                    default:
                        try
                        {
                            c.Settings.RenderDevice = RenderDevice.GDIPlus;
                            c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NPngImageFormat());
                        }
                        catch
                        {
                            c.Settings.RenderDevice = RenderDevice.GraphicsLayer;
                            c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NPngImageFormat());
                        }
                        break;
                }
            }
            finally
            {
                (c).Dispose();
            } // End Try    

            // Virtual path, not physical, so a page can use it directly as an image URL.
            return s;
        }

        /// <summary>
        /// Gives the control a white background, a borderless frame, pixel size from sz, server
        /// temp settings pointing at ChartImages, and a single dock panel filling the control that
        /// holds only the given chart. Existing charts and panels are cleared first, so the control
        /// ends up drawing exactly this chart.
        /// </summary>
        private static void SetupChartNoLegend(NChartControl NChartControl1, NChart chart, Size sz)
        {
            var nStandardFrameStyle1 = new NStandardFrameStyle();
            nStandardFrameStyle1.InnerBorderWidth = new NLength(0);
            NChartControl1.BackgroundStyle.FrameStyle = nStandardFrameStyle1;
            NChartControl1.BackgroundStyle.FillStyle = new NColorFillStyle(Color.FromArgb(255, 255, 255));

            // Auto-delete is off, so old images are removed only by CleanImages.
            NChartControl1.ServerSettings.TemporaryFileSettings.EnableAutoDelete = false;
            NChartControl1.Settings.ShapeRenderingMode = ShapeRenderingMode.ClassicSmoothingHighQuality;
            NChartControl1.Settings.EnableJittering = true;
            NChartControl1.ServerSettings.TemporaryFileSettings.VirtualTempDirectory = VR + "ChartImages";
            // Clearing the response pairs keeps the control from attaching browser-specific output
            // settings; the helpers export to file directly.
            NChartControl1.ServerSettings.BrowserResponseSettings.BrowserResponsePairs.Clear();

            NChartControl1.Width = Unit.Pixel(sz.Width);
            NChartControl1.Height = Unit.Pixel(sz.Height);
            NChartControl1.BorderWidth = Unit.Pixel(0);

            var nDockPanel1 = new NDockPanel();
            nDockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            nDockPanel1.DockMargins = new NMarginsL(new NLength(5, NGraphicsUnit.Pixel), new NLength(5, NGraphicsUnit.Pixel), new NLength(0, NGraphicsUnit.Pixel), new NLength(5, NGraphicsUnit.Pixel));
            // Removes the control's default chart so that only the chart passed in is drawn.
            NChartControl1.Charts.Clear();
            nDockPanel1.ChildPanels.Add(chart);

            //this code ensures the light model is normal - it accounts for a defect in use of the pie chart.. their lighting engine turns suddenly at certain angles (like 12,3,6, and 9 o'clock) and so to compensate for this you must either lighten or darken the image
            chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.Candy);

            // Panels are cleared before the dock panel is added, so no earlier panel remains.
            NChartControl1.Panels.Clear();
            NChartControl1.Panels.Add(nDockPanel1);
        }

        /// <summary>
        /// Same control setup as SetupChartNoLegend, plus a legend: a right-docked panel 25% of the
        /// control's width and full height holds the legend, the chart sits in a fill-docked panel,
        /// and the chart is bound to that legend. Both panels are added after clearing, legend
        /// panel first.
        /// </summary>
        private static void SetupLegendAndChart(NChartControl NChartControl1, NChart chart, Size sz)
        {
            var nStandardFrameStyle1 = new NStandardFrameStyle();
            nStandardFrameStyle1.InnerBorderWidth = new NLength(0);
            NChartControl1.BackgroundStyle.FrameStyle = nStandardFrameStyle1;
            NChartControl1.BackgroundStyle.FillStyle = new NColorFillStyle(Color.FromArgb(255, 255, 255));

            NChartControl1.ServerSettings.TemporaryFileSettings.EnableAutoDelete = false;
            NChartControl1.Settings.ShapeRenderingMode = ShapeRenderingMode.ClassicSmoothingHighQuality;
            NChartControl1.Settings.EnableJittering = true;
            NChartControl1.ServerSettings.TemporaryFileSettings.VirtualTempDirectory = VR + "ChartImages";
            NChartControl1.ServerSettings.BrowserResponseSettings.BrowserResponsePairs.Clear();

            NChartControl1.Width = Unit.Pixel(sz.Width);
            NChartControl1.Height = Unit.Pixel(sz.Height);
            NChartControl1.BorderWidth = Unit.Pixel(0);


            var nDockPanel1 = new NDockPanel();
            nDockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            nDockPanel1.DockMargins = new NMarginsL(new NLength(5, NGraphicsUnit.Pixel), new NLength(5, NGraphicsUnit.Pixel), new NLength(0, NGraphicsUnit.Pixel), new NLength(5, NGraphicsUnit.Pixel));
            NChartControl1.Charts.Clear();

            NLegend legend1 = new NLegend();
            legend1.ContentAlignment = ContentAlignment.TopRight;
            // Legend entries are built per data point of each series; the bar and line series
            // decide whether they contribute through their own Legend.Mode.
            legend1.Mode = LegendMode.SeriesDataPointLegendEntries;
            legend1.Data.ExpandMode = LegendExpandMode.BoundsMode;
            legend1.ShadowStyle.Type = ShadowType.None;
            legend1.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.BoundsMode = BoundsMode.Fit;
            legend1.HorizontalBorderStyle.Width = new NLength(0);
            legend1.OuterBottomBorderStyle.Width = new NLength(0);
            legend1.OuterLeftBorderStyle.Width = new NLength(0);
            legend1.OuterRightBorderStyle.Width = new NLength(0);
            legend1.OuterTopBorderStyle.Width = new NLength(0);
            legend1.VerticalBorderStyle.Width = new NLength(0);

            //custom docking layout
            //create a docking panel for the legend and the chart itself
            var dpLegend = new NDockPanel();
            // Width and height are relative to the parent, so a 400-pixel-wide control gives the
            // legend about 100 pixels before margins.
            dpLegend.Size = new NSizeL(new NLength(25, NRelativeUnit.ParentPercentage), new NLength(100f, NRelativeUnit.ParentPercentage));
            dpLegend.DockMargins = new NMarginsL(new NLength(5, NGraphicsUnit.Pixel), new NLength(20, NGraphicsUnit.Pixel), new NLength(10, NGraphicsUnit.Pixel), new NLength(5, NGraphicsUnit.Pixel));
            dpLegend.Dock = System.Windows.Forms.DockStyle.Right;

            ///set the elements in the docking panel
            dpLegend.ChildPanels.Add(legend1);
            nDockPanel1.ChildPanels.Add(chart);

            chart.BoundsMode = BoundsMode.Stretch;
            chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.Candy);

            // Without this binding the chart's series would not appear in legend1.
            chart.DisplayOnLegend = legend1;
            NChartControl1.Panels.Clear();
            NChartControl1.Panels.Add(dpLegend);
            NChartControl1.Panels.Add(nDockPanel1);
        }

        /// <summary>
        /// Draws one bar series per comma-separated column in valuefields over the rows of dt, with
        /// labelfield as the X axis categories, and returns the saved image's virtual path.
        /// numtoshow limits the rows used (0 means all), and the template sets how series relate
        /// and whether legend entries and data labels show.
        /// </summary>
        public static string GenerateBarChart(BarChartTemplate template, Size sz, DataTable dt, string labelfield, string valuefields, int numtoshow, SetCustomChartProperties propfunc, string imageformat)
        {
            var c = new NChartControl();

            // Names are not trimmed, so "Open,Closed" works but "Open, Closed" looks for a column
            // named " Closed" and fails on the first row.
            string[] vs = valuefields.Split(',');

            string s = $"{VR}ChartImages/{Guid.NewGuid()}.{imageformat}";
            CleanImages();

            // We will use a cartesian chart
            try
            {
                NChart chart = new NCartesianChart();
                // Setup the chart control
                SetupLegendAndChart(c, chart, sz);

                // The axis labels are set by hand below, so automatic labels are switched off and
                // the list cleared.
                var scale = chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator as NStandardScaleConfigurator;

                scale.AutoLabels = false;
                scale.Labels.Clear();
                var alms = new System.Collections.ArrayList();

                alms.Add(LabelFitMode.Multiline);

                // The row count is taken from the whole table, not from numtoshow, so a six-row
                // table shown with numtoshow 3 still allows rotated labels.
                if (dt.Rows.Count >= 5)
                {
                    alms.Add(LabelFitMode.Rotate);
                    chart.BoundsMode = BoundsMode.Stretch;
                }

                // Multiline is always tried; Rotate is added only for five or more rows.
                scale.LabelFitModes = (LabelFitMode[])alms.ToArray(typeof (LabelFitMode));

                // Create a default chart and series
                int ctr = 0;
                foreach (string v in vs)
                {
                    ctr++;
                    // Series order follows valuefields, and ctr (1-based) drives both the
                    // multi-bar mode and the fill colour.
                    NBarSeries bs = (NBarSeries)chart.Series.Add(SeriesType.Bar);
                    // The column name doubles as the series name, with underscores shown as
                    // spaces, e.g. "Open_Tickets" becomes "Open Tickets".
                    bs.Name = v.Replace("_", " ");
                    // Do not show legend entries for all series
                    bs.BarShape = BarShape.Bar;
                    bs.Legend.Mode = SeriesLegendMode.None;
                    // Modify the bar series
                    bs.DataLabelStyle.Format = "<value>";

                    switch (template)
                    {
                        // The first series keeps its default mode and later series stack on it;
                        // with only one column nothing is stacked.
                        case BarChartTemplate.Stacked:
                            if (ctr > 1)
                            {
                                bs.MultiBarMode = MultiBarMode.Stacked;
                            }

                            bs.Legend.Mode = SeriesLegendMode.DataPoints;
                            c.Legends[0].Mode = LegendMode.SeriesDataPointLegendEntries;
                            bs.DataLabelStyle.Visible = false;
                            break;

                        // Later series are clustered beside the first one per category.
                        case BarChartTemplate.SideBySide:
                            if (ctr > 1)
                            {
                                bs.MultiBarMode = MultiBarMode.Clustered;
                            }

                            bs.Legend.Mode = SeriesLegendMode.DataPoints;
                            c.Legends[0].Mode = LegendMode.SeriesDataPointLegendEntries;

                            bs.DataLabelStyle.Visible = false;
                            break;
                    }

                    bs.BarEdgePercent = 15;
                    bs.BarShape = BarShape.Bar;
                    bs.DepthPercent = 50;
                    bs.GapPercent = 0;
                    bs.WidthPercent = 40;

                    // Colours repeat every three series: series 1 and 4 fade to pale yellow, 2 and
                    // 5 to pink, 3 and 6 to red.
                    switch (ctr % 3)
                    {
                        case 1:
                            bs.FillStyle = new NGradientFillStyle(GradientStyle.LeftToRight, GradientVariant.Variant1, Color.White, Color.FromArgb(255, 255, 128));
                            break;

                        case 2:
                            bs.FillStyle = new NGradientFillStyle(GradientStyle.LeftToRight, GradientVariant.Variant1, Color.White, Color.FromArgb(255, 128, 255));
                            break;

                        case 0:
                            bs.FillStyle = new NGradientFillStyle(GradientStyle.LeftToRight, GradientVariant.Variant1, Color.White, Color.Red);
                            break;
                    }

                    // These axis and wall settings are applied again on every pass of the loop;
                    // their effect is the same as setting them once.
                    chart.Axis(StandardAxis.PrimaryZ).Visible = false;
                    chart.Walls.GetWall(ChartWallType.Background).Width = 0;
                    chart.Walls.GetWall(ChartWallType.Ceiling).Width = 0;
                    bs.InflateMargins = true;

                    // Set the dataset

                    DataView dtv;
                    dtv = dt.DefaultView;
                    // The view is re-read for every series, so every series walks the rows in the
                    // same order and the values line up with the category labels.
                    dtv.ApplyDefaultSort = true;

                    int ctr2 = 0;
                    foreach (DataRowView vw in dtv)
                    {
                        ctr2++;
                        if (ctr2 <= numtoshow || numtoshow == 0)
                        {
                            // Axis labels are added only while filling the first series, so one
                            // label is made per row shown, not one per series.
                            if (ctr == 1)
                            {
                                scale.Labels.Add(vw[labelfield].ToString());
                            }

                            bs.AddDataPoint(new NDataPoint(Convert.ToDouble(vw[v]), vw[labelfield].ToString()));
                        }
                    }
                } // End ctr loop

                // Assign some custom properties if any
                if (propfunc != null)
                {
                    // Runs after every series is filled, so it can restyle any of them.
                    propfunc(c, chart);
                }

                // "jpg" and "gif" (any case) pick their formats, anything else writes PNG data;
                // unlike the pie there is no fallback render device.
                switch (imageformat.ToLower(CultureInfo.InvariantCulture))
                {
                    case "jpg":
                        c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NJpegImageFormat());
                        break;

                    case "gif":
                        c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NGifImageFormat());
                        break;

                    default:
                        c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NPngImageFormat());
                        break;
                }
            }
            finally
            {
                (c).Dispose();
            }

            return s;
        }

        /// <summary>
        /// Draws a single area series from yvaluefield (height) and xvaluefield (position) on the
        /// control's default chart, on a light grey background, and returns the saved image's
        /// virtual path. numtoshow limits the rows used, 0 meaning all.
        /// </summary>
        public static string GenerateAreaChart(AreaChartTemplate template, Size sz, DataTable dt, string labelfield, string xvaluefield, string yvaluefield, int numtoshow, SetCustomChartProperties propfunc, string imageformat)
        {
            // Here pruning runs before the path is built and before the control exists; the order
            // has no effect on which files are pruned.
            CleanImages();

            string s = VR + "ChartImages/" + Guid.NewGuid() + "." + imageformat;

            var c = new NChartControl();

            // Control backstyle
            c.BackgroundStyle.FillStyle = new NColorFillStyle(Color.FromArgb(224, 224, 224));
            // Size is set directly because this chart does not use either layout helper.
            c.Width = Unit.Pixel(sz.Width);
            c.Height = Unit.Pixel(sz.Height);

            try
            {
                c.ServerSettings.TemporaryFileSettings.EnableAutoDelete = false;
                c.Settings.ShapeRenderingMode = ShapeRenderingMode.ClassicSmoothingHighQuality;
                c.Settings.EnableJittering = true;

                c.ServerSettings.TemporaryFileSettings.VirtualTempDirectory = VR + "ChartImages";
                c.ServerSettings.BrowserResponseSettings.BrowserResponsePairs.Clear();

                // Get reference to the default 2D chart
                var chart1 = c.Charts[0];
                // Uses the chart the control creates by default, so Charts[0] must exist, which
                // holds for a new control since nothing has cleared it.
                chart1.BoundsMode = BoundsMode.Stretch;
                chart1.Projection.SetPredefinedProjection(PredefinedProjection.Orthogonal);

                // Set a default light model.
                chart1.LightModel.SetPredefinedLightModel(PredefinedLightModel.Candy);


                // Create an area series.
                NAreaSeries ns = (NAreaSeries)chart1.Series.Add(SeriesType.Area);
                ns.Legend.Mode = SeriesLegendMode.None;
                ns.DataLabelStyle.Format = "<value>";
                ns.DepthPercent = 50;
                // Setup a gradient fill style
                ns.FillStyle = new NGradientFillStyle(GradientStyle.LeftToRight, GradientVariant.Variant1, Color.White, Color.FromArgb(255, 255, 128));

                // Hide the z axis
                chart1.Axis(StandardAxis.PrimaryZ).Visible = false;
                chart1.Walls.GetWall(ChartWallType.Background).Width = 0;
                chart1.Walls.GetWall(ChartWallType.Ceiling).Width = 0;

                // Keep this off to make the area series attached to the boundaries of the data
                ns.InflateMargins = false;

                // Only DateOnX changes the setup; Standard keeps horizontal axis text and leaves
                // UseXValues unchanged.
                switch (template)
                {
                    case AreaChartTemplate.DateOnX:
                        chart1.Axis(StandardAxis.PrimaryX).SetPredefinedTextLayout(PredefinedTextLayout.RotatedVertical);
                        ns.UseXValues = true;
                        break;
                }

                // Set the dataset

                DataView dtv;
                dtv = dt.DefaultView;
                dtv.ApplyDefaultSort = true;

                int ctr2 = 0;
                foreach (DataRowView vw in dtv)
                {
                    ctr2++;
                    if (ctr2 <= numtoshow || numtoshow == 0)
                    {
                        switch (template)
                        {
                            case AreaChartTemplate.DateOnX:
                                // Adds the point as (value, x value) with no text, which is why
                                // labelfield is not read for DateOnX.
                                ns.AddDataPoint(new NDataPoint(Convert.ToDouble(vw[yvaluefield]), Convert.ToDouble(vw[xvaluefield])));
                                break;

                            default:
                                // Same value and x value, plus the row's label text.
                                ns.AddDataPoint(new NDataPoint(Convert.ToDouble(vw[yvaluefield]), Convert.ToDouble(vw[xvaluefield]), vw[labelfield].ToString()));
                                break;
                        }
                    }
                }

                // Assign some custom properties if any
                if (propfunc != null)
                {
                    propfunc(c, chart1);
                }

                switch (imageformat.ToLower(CultureInfo.InvariantCulture))
                {
                    case "jpg":
                        c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NJpegImageFormat());
                        break;

                    default:
                        c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NPngImageFormat());
                        break;
                }
            }
            finally
            {
                (c).Dispose();
            }

            return s;
        }

        /// <summary>
        /// Draws one line series per comma-separated column in YValueFields against XValueField and
        /// returns the saved image's virtual path. Standard puts labelfield values on the X axis
        /// and converts fields to double; DateOnX feeds the raw field values into the series' X and
        /// Y lists and adds no axis labels. numtoshow limits the rows used, 0 meaning all.
        /// </summary>
        public static string GenerateLineChart(LineChartTemplate template, Size sz, DataTable dt, string labelfield, string XValueField, string YValueFields, int numtoshow, SetCustomChartProperties propfunc, string imageformat)
        {
            string[] ys = YValueFields.Split(',');

            var c = new NChartControl();
            string s = VR + "ChartImages/" + Guid.NewGuid() + "." + imageformat;
            CleanImages();

            // We will use a cartesian chart
            try
            {
                NChart chart = new NCartesianChart();
                // Setup the chart control

                SetupLegendAndChart(c, chart, sz);

                var scale = chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator as NStandardScaleConfigurator;

                scale.AutoLabels = false;
                scale.Labels.Clear();
                var alms = new System.Collections.ArrayList();

                alms.Add(LabelFitMode.Multiline);

                // Rotation is allowed only for Standard with five or more table rows; DateOnX
                // still switches to stretch bounds.
                if (dt.Rows.Count >= 5)
                {
                    if (template == LineChartTemplate.Standard)
                        alms.Add(LabelFitMode.Rotate);
                    chart.BoundsMode = BoundsMode.Stretch;
                }

                scale.LabelFitModes = (LabelFitMode[])alms.ToArray(typeof (LabelFitMode));

                // Create a default chart and series
                int ctr = 0;
                foreach (string y in ys)
                {
                    ctr++;
                    // Each name must match a column exactly, with no spaces around the commas.
                    NLineSeries ls = (NLineSeries)chart.Series.Add(SeriesType.Line);
                    ls.Name = y.Replace("_", " ");
                    ls.Legend.Mode = SeriesLegendMode.DataPoints;
                    // Modify the line series
                    ls.DataLabelStyle.Format = "<value>";

                    switch (template)
                    {
                        case LineChartTemplate.Standard:
                            c.Legends[0].Mode = LegendMode.SeriesDataPointLegendEntries;
                            ls.DataLabelStyle.Visible = false;
                            break;

                        // Only here does the series plot against its own x values instead of point
                        // order.
                        case LineChartTemplate.DateOnX:
                            ls.UseXValues = true;

                            c.Legends[0].Mode = LegendMode.SeriesDataPointLegendEntries;

                            ls.DataLabelStyle.Visible = false;
                            break;
                    }

                    ls.DepthPercent = 50;
                    chart.Axis(StandardAxis.PrimaryZ).Visible = false;
                    chart.Walls.GetWall(ChartWallType.Background).Width = 0;
                    chart.Walls.GetWall(ChartWallType.Ceiling).Width = 0;
                    ls.InflateMargins = true;

                    // Set the dataset

                    DataView dtv;
                    dtv = dt.DefaultView;
                    dtv.ApplyDefaultSort = true;

                    int ctr2 = 0;
                    foreach (DataRowView vw in dtv)
                    {
                        ctr2++;
                        if (ctr2 <= numtoshow || numtoshow == 0)
                        {
                            // Labels come from the first series only, one per row shown.
                            if (ctr == 1)
                            {
                                if (template == LineChartTemplate.Standard)
                                    scale.Labels.Add(vw[labelfield].ToString());
                            }

                            switch (template)
                            {
                                // Values are added unconverted, so the column types must be ones
                                // the series accepts; x and y are added in pairs, keeping both
                                // lists the same length.
                                case LineChartTemplate.DateOnX:
                                    ls.XValues.Add(vw[XValueField]);
                                    ls.Values.Add(vw[y]);
                                    break;

                                default:
                                    // The X field is turned into text and then parsed with the
                                    // current culture, so a value such as "1,5" reads differently
                                    // under different cultures.
                                    ls.AddDataPoint(new NDataPoint(Convert.ToDouble(vw[y]), Convert.ToDouble(vw[XValueField].ToString()), vw[labelfield].ToString()));
                                    break;
                            }
                        }
                    }
                } // End ctr

                // Assign some custom properties if any
                if (propfunc != null)
                {
                    propfunc(c, chart);
                }

                // Only "jpg" (any case) gives JPEG, everything else PNG, and no fallback render
                // device is tried.
                switch (imageformat.ToLower(CultureInfo.InvariantCulture))
                {
                    case "jpg":
                        c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NJpegImageFormat());
                        break;

                    default:
                        c.ImageExporter.SaveToFile(System.Web.HttpContext.Current.Server.MapPath(s), new NSize(sz), NResolution.ScreenResolution, new NPngImageFormat());
                        break;
                }
            }
            finally
            {
                c.Dispose();
            }

            return s;
        }

        /// <summary>
        /// Deletes images older than 30 minutes from ChartImages, at most once per hour per
        /// process; the first call after start-up always runs because dateLastClean starts at
        /// DateTime.MinValue. All errors are swallowed, so a missing folder or a locked file never
        /// breaks chart generation.
        /// </summary>
        protected static void CleanImages()
        {
            // clean out image folder every so often
            TimeSpan ts = DateTime.Now.Subtract(dateLastClean);
            // Local times are compared throughout, the same as for the stored timestamp and the
            // file write times.
            if (ts.TotalHours >= 1)
            {
                // The timestamp moves before the folder is read, so a failed pass is not retried
                // until another hour has gone by.
                dateLastClean = DateTime.Now;

                try
                {
                    // Uses VR, so the folder is resolved within the current application.
                    var di = new System.IO.DirectoryInfo(System.Web.HttpContext.Current.Server.MapPath(VR + "ChartImages"));
                    System.IO.FileInfo[] fll = di.GetFiles();
                    foreach (System.IO.FileInfo f in fll)
                    {
                        TimeSpan ft = DateTime.Now.Subtract(f.LastWriteTime);

                        // The lowercase compare keeps aboutthisfolder.txt in any letter case;
                        // other files must be over 30 minutes old.
                        if (f.Name.ToLower(CultureInfo.InvariantCulture) != "aboutthisfolder.txt" && ft.TotalMinutes > 30)
                        {
                            // Only the name length is checked: 40 characters (a 36-character GUID
                            // plus a four-character extension such as ".png" or ".jpg") or 43
                            // characters ("NChart_" plus 32 hex digits plus ".png"). Any other
                            // file of one of those lengths is deleted too.
                            if (f.Name.Length == "6dc29266-1556-4d98-933d-d6a2cccf6f51.png".Length || f.Name.Length == "NChart_0a34608e227d49509354e37bd4c1501e.png".Length)
                            {
                                try
                                {
                                    // A file that cannot be deleted, e.g. one still being served,
                                    // is skipped and the loop continues.
                                    f.Delete();
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Eight colours used in order for pie slices and reused from the start after the eighth
        /// slice.
        /// </summary>
        private static Color[] piecolors = new[] {Color.FromArgb(56, 89, 150), Color.DarkGreen, Color.DarkGoldenrod, Color.DarkRed, Color.DarkCyan, Color.DarkMagenta, Color.DarkOrange, Color.DarkRed};

        /// <summary>
        /// Static and shared by all requests in the process; it is read and written without a lock.
        /// </summary>
        protected static DateTime dateLastClean = DateTime.MinValue;

        /// <summary>
        /// Application root path that always ends in "/", so "ChartImages" can be appended
        /// directly: "/" stays "/", and "/app" becomes "/app/".
        /// </summary>
        private static string VR
        {
            get
            {
                string s = System.Web.HttpContext.Current.Request.ApplicationPath;

                // The root application reports "/", which already ends in a slash and is left as
                // is.
                if (!s.EndsWith("/"))
                {
                    s += "/";
                }

                return s;
            }
        }
    }
}
