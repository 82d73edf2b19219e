// Stand-in for Nevron's chart model: charts, axes, legends, panels and series holding the data the code adds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;

namespace Nevron.Chart
{
	public enum BarShape
	{
		Bar
	}

	public enum BoundsMode
	{
		Fit,
		Stretch
	}

	public enum ChartWallType
	{
		Background,
		Bottom,
		Ceiling,
		Left
	}

	public enum LabelFitMode
	{
		Multiline,
		Rotate
	}

	public enum LegendExpandMode
	{
		BoundsMode
	}

	public enum LegendMode
	{
		SeriesDataPointLegendEntries
	}

	/// <summary>
	/// How a bar series stands to the one before it: in its own column (Series), in a column
	/// beside it (Clustered), or stacked on top of it (Stacked).
	/// </summary>
	public enum MultiBarMode
	{
		Series,
		Clustered,
		Stacked
	}

	public enum PieLabelMode
	{
		Spider
	}

	public enum PieStyle
	{
		Cone
	}

	public enum PredefinedChartStyle
	{
		Style3DStockBrokerA
	}

	public enum ScaleLabelAngleMode
	{
		View
	}

	public enum SeriesLegendMode
	{
		DataPoints,
		None
	}

	public enum SeriesType
	{
		Area,
		Bar,
		Line,
		Pie
	}

	public enum StandardAxis
	{
		PrimaryX,
		PrimaryZ
	}

	/// <summary>
	/// Something laid out in the chart control's area: a chart, a legend or a dock panel.
	/// </summary>
	public abstract class NChartPanel
	{
	}

	public class NPanelCollection : CollectionBase
	{
		public void Add(NChartPanel panel)
		{
			List.Add(panel);
		}
	}

	/// <summary>
	/// Takes a strip of its parent's area on the side given by Dock (the whole rest for Fill),
	/// and lays its child panels out inside it, within its margins.
	/// </summary>
	public class NDockPanel : NChartPanel
	{
		private readonly NPanelCollection childPanels = new NPanelCollection();

		public NPanelCollection ChildPanels
		{
			get { return childPanels; }
		}

		public DockStyle Dock { get; set; } = DockStyle.Fill;
		public NMarginsL DockMargins { get; set; }
		public NSizeL Size { get; set; }
	}

	public class NLegendData
	{
		public LegendExpandMode ExpandMode { get; set; }
	}

	/// <summary>
	/// A list of the series (or pie slices) of the charts shown on it, each with its colour.
	/// </summary>
	public class NLegend : NChartPanel
	{
		private readonly NLegendData data = new NLegendData();

		public BoundsMode BoundsMode { get; set; }
		public ContentAlignment ContentAlignment { get; set; } = ContentAlignment.TopRight;
		public DockStyle Dock { get; set; }
		public LegendMode Mode { get; set; }
		public NShadowStyle ShadowStyle { get; } = new NShadowStyle();
		public NStrokeStyle HorizontalBorderStyle { get; } = new NStrokeStyle();
		public NStrokeStyle VerticalBorderStyle { get; } = new NStrokeStyle();
		public NStrokeStyle OuterBottomBorderStyle { get; } = new NStrokeStyle();
		public NStrokeStyle OuterLeftBorderStyle { get; } = new NStrokeStyle();
		public NStrokeStyle OuterRightBorderStyle { get; } = new NStrokeStyle();
		public NStrokeStyle OuterTopBorderStyle { get; } = new NStrokeStyle();

		public NLegendData Data
		{
			get { return data; }
		}
	}

	public class NLegendCollection
	{
		private readonly List<NLegend> list;

		internal NLegendCollection(List<NLegend> list)
		{
			this.list = list;
		}

		public NLegend this[int index]
		{
			get { return list[index]; }
		}
	}

	public class NChartCollection : CollectionBase
	{
		internal void Add(NChart chart)
		{
			List.Add(chart);
		}

		public NChart this[int index]
		{
			get { return (NChart)List[index]; }
		}
	}

	public class NChartWall
	{
		public int Width { get; set; }
	}

	public class NChartWallCollection
	{
		private readonly Dictionary<ChartWallType, NChartWall> walls = new Dictionary<ChartWallType, NChartWall>();

		public NChartWall GetWall(ChartWallType type)
		{
			NChartWall wall;
			if (!walls.TryGetValue(type, out wall))
				walls[type] = wall = new NChartWall();
			return wall;
		}
	}

	public abstract class NScaleConfigurator
	{
	}

	public class NStringList : IEnumerable
	{
		private readonly List<string> list = new List<string>();

		public void Add(string value)
		{
			list.Add(value);
		}

		public void Clear()
		{
			list.Clear();
		}

		internal int Count
		{
			get { return list.Count; }
		}

		internal string this[int index]
		{
			get { return list[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	/// <summary>
	/// A category axis: with AutoLabels off, Labels name the categories in order.
	/// </summary>
	public class NStandardScaleConfigurator : NScaleConfigurator
	{
		private readonly NStringList labels = new NStringList();

		public bool AutoLabels { get; set; } = true;
		public LabelFitMode[] LabelFitModes { get; set; } = new LabelFitMode[0];

		public NStringList Labels
		{
			get { return labels; }
		}
	}

	public class NScaleLabelAngle
	{
		internal readonly float Angle;

		public NScaleLabelAngle(ScaleLabelAngleMode mode, float angle)
		{
			Angle = angle;
		}
	}

	public class NTextStyle
	{
		public NScaleLabelAngle Angle { get; set; }
		public ContentAlignment ContentAlignment { get; set; }
	}

	/// <summary>
	/// An axis of dates: the x values are dates and are labelled as such.
	/// </summary>
	public class NDateTimeScaleConfigurator : NScaleConfigurator
	{
		private readonly NTextStyle labelStyle = new NTextStyle();

		public NTextStyle LabelStyle
		{
			get { return labelStyle; }
		}
	}

	public class NAxis
	{
		public NScaleConfigurator ScaleConfigurator { get; set; }
		public bool Visible { get; set; } = true;
		internal bool Vertical;

		public void SetPredefinedTextLayout(PredefinedTextLayout layout)
		{
			Vertical = layout == PredefinedTextLayout.RotatedVertical;
		}
	}

	public class NDataLabelStyle
	{
		public string Format { get; set; } = "<value>";
		public bool Visible { get; set; } = true;

		/// <summary>
		/// The label of one point: &lt;value&gt;, &lt;label&gt; and &lt;percent&gt; replaced.
		/// </summary>
		internal string Text(double value, string label, double total)
		{
			string percent = total == 0 ? "" : (value * 100 / total).ToString("0.#") + "%";
			return Format.Replace("<value>", value.ToString("0.##")).Replace("<label>", label ?? "").Replace("<percent>", percent);
		}
	}

	public class NSeriesLegend
	{
		public SeriesLegendMode Mode { get; set; }
	}

	/// <summary>
	/// A list of numbers. Values added as objects are converted: dates to their OLE date
	/// number, empty database values to NaN (not drawn).
	/// </summary>
	public class NDataSeriesDouble
	{
		private readonly List<double> list = new List<double>();

		public void Add(double value)
		{
			list.Add(value);
		}

		public void Add(object value)
		{
			if (value == null || value is DBNull)
				list.Add(double.NaN);
			else if (value is DateTime)
				list.Add(((DateTime)value).ToOADate());
			else
				list.Add(Convert.ToDouble(value));
		}

		public void Clear()
		{
			list.Clear();
		}

		public int Count
		{
			get { return list.Count; }
		}

		public double this[int index]
		{
			get { return list[index]; }
			set { list[index] = value; }
		}

		/// <summary>
		/// The index of the largest value (the first if several), or -1 when empty.
		/// </summary>
		public int FindMaxValue()
		{
			int best = -1;
			for (int i = 0; i < list.Count; i++)
				if (!double.IsNaN(list[i]) && (best < 0 || list[i] > list[best]))
					best = i;
			return best;
		}
	}

	public class NDataPoint
	{
		internal readonly double Value;
		internal readonly double XValue = double.NaN;
		internal readonly string Label;
		internal readonly NFillStyle FillStyle;

		public NDataPoint(double value, double xValue)
		{
			Value = value;
			XValue = xValue;
		}

		public NDataPoint(double value, double xValue, string label)
		{
			Value = value;
			XValue = xValue;
			Label = label;
		}

		public NDataPoint(double value, string label)
		{
			Value = value;
			Label = label;
		}

		public NDataPoint(double value, string label, NColorFillStyle fillStyle)
		{
			Value = value;
			Label = label;
			FillStyle = fillStyle;
		}
	}

	/// <summary>
	/// What every series has: its points (Values, XValues, labels and fills kept in step), its
	/// name for the legend, and how it is drawn.
	/// </summary>
	public abstract class NSeriesBase
	{
		private readonly NDataSeriesDouble values = new NDataSeriesDouble();
		private readonly NDataSeriesDouble xValues = new NDataSeriesDouble();
		internal readonly List<string> Labels = new List<string>();
		internal readonly List<NFillStyle> Fills = new List<NFillStyle>();

		public string Name { get; set; } = "";
		public NDataLabelStyle DataLabelStyle { get; } = new NDataLabelStyle();
		public NSeriesLegend Legend { get; } = new NSeriesLegend();
		public NFillStyle FillStyle { get; set; }
		public NStrokeStyle BorderStyle { get; } = new NStrokeStyle();
		public NShadowStyle ShadowStyle { get; } = new NShadowStyle();
		public int DepthPercent { get; set; }
		public bool InflateMargins { get; set; }
		public bool UseXValues { get; set; }

		public NDataSeriesDouble Values
		{
			get { return values; }
		}

		public NDataSeriesDouble XValues
		{
			get { return xValues; }
		}

		public void AddDataPoint(NDataPoint point)
		{
			values.Add(point.Value);
			xValues.Add(point.XValue);
			Labels.Add(point.Label);
			Fills.Add(point.FillStyle);
		}

		internal string LabelAt(int index)
		{
			return index < Labels.Count ? Labels[index] : null;
		}

		internal NFillStyle FillAt(int index)
		{
			return index < Fills.Count ? Fills[index] : null;
		}

		internal double XAt(int index)
		{
			return index < xValues.Count ? xValues[index] : double.NaN;
		}
	}

	public class NBarSeries : NSeriesBase
	{
		public BarShape BarShape { get; set; }
		public int BarEdgePercent { get; set; }
		public int GapPercent { get; set; }
		public int WidthPercent { get; set; } = 70;
		public MultiBarMode MultiBarMode { get; set; }
	}

	public class NLineSeries : NSeriesBase
	{
	}

	public class NAreaSeries : NSeriesBase
	{
	}

	public class NPieSeries : NSeriesBase
	{
		private readonly NDataSeriesDouble detachments = new NDataSeriesDouble();

		public PieLabelMode LabelMode { get; set; }
		public PieStyle PieStyle { get; set; }
		public int PieEdgePercent { get; set; }

		/// <summary>
		/// How far each slice is pulled out, in percent of the radius.
		/// </summary>
		public NDataSeriesDouble Detachments
		{
			get { return detachments; }
		}
	}

	public class NSeriesCollection : CollectionBase
	{
		public NSeriesBase Add(SeriesType type)
		{
			NSeriesBase series;
			switch (type)
			{
				case SeriesType.Bar: series = new NBarSeries(); break;
				case SeriesType.Line: series = new NLineSeries(); break;
				case SeriesType.Area: series = new NAreaSeries(); break;
				default: series = new NPieSeries(); break;
			}
			List.Add(series);
			return series;
		}

		public NSeriesBase this[int index]
		{
			get { return (NSeriesBase)List[index]; }
		}
	}

	/// <summary>
	/// A chart: its series, axes and walls, and the legend that lists its series.
	/// </summary>
	public abstract class NChart : NChartPanel
	{
		private readonly NSeriesCollection series = new NSeriesCollection();
		private readonly NChartWallCollection walls = new NChartWallCollection();
		private readonly Dictionary<StandardAxis, NAxis> axes = new Dictionary<StandardAxis, NAxis>();

		public BoundsMode BoundsMode { get; set; }
		public NLegend DisplayOnLegend { get; set; }
		public NLightModel LightModel { get; } = new NLightModel();
		public NProjection Projection { get; } = new NProjection();
		public PredefinedChartStyle PredefinedChartStyle { get; set; }

		public NSeriesCollection Series
		{
			get { return series; }
		}

		public NChartWallCollection Walls
		{
			get { return walls; }
		}

		public NChartWall Wall(ChartWallType type)
		{
			return walls.GetWall(type);
		}

		public NAxis Axis(StandardAxis axis)
		{
			NAxis a;
			if (!axes.TryGetValue(axis, out a))
			{
				a = new NAxis();
				a.ScaleConfigurator = new NStandardScaleConfigurator();
				axes[axis] = a;
			}
			return a;
		}
	}

	public class NCartesianChart : NChart
	{
	}

	public class NPieChart : NChart
	{
	}
}
