// Stand-in for Nevron's chart control: holds the panels, charts and settings the code sets up, and writes the chart as an image file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Web.UI.WebControls;
using Nevron.Chart;
using Nevron.GraphicsCore;

namespace Nevron.Chart.WebForm
{
	public class NChartSettings
	{
		public bool EnableJittering { get; set; }
		public RenderDevice RenderDevice { get; set; }
		public ShapeRenderingMode ShapeRenderingMode { get; set; }
	}

	public class NBrowserResponsePairCollection : CollectionBase
	{
	}

	public class NBrowserResponseSettings
	{
		public NBrowserResponsePairCollection BrowserResponsePairs { get; } = new NBrowserResponsePairCollection();
	}

	public class NTemporaryFileSettings
	{
		public bool EnableAutoDelete { get; set; }
		public string VirtualTempDirectory { get; set; } = "";
	}

	public class NServerSettings
	{
		public NBrowserResponseSettings BrowserResponseSettings { get; } = new NBrowserResponseSettings();
		public NTemporaryFileSettings TemporaryFileSettings { get; } = new NTemporaryFileSettings();
	}

	public class NImageExporter
	{
		private readonly NChartControl control;

		internal NImageExporter(NChartControl control)
		{
			this.control = control;
		}

		/// <summary>
		/// Draws the control's charts at the size given and writes them to the file in the
		/// format given, creating the folder if needed.
		/// </summary>
		public void SaveToFile(string path, NSize size, NResolution resolution, NImageFormat format)
		{
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
				Directory.CreateDirectory(folder);
			using (Bitmap bitmap = new Bitmap(Math.Max(1, size.Size.Width), Math.Max(1, size.Size.Height)))
			{
				bitmap.SetResolution(resolution.Dpi, resolution.Dpi);
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.SmoothingMode = SmoothingMode.AntiAlias;
					g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
					ChartPainter.Paint(g, new Rectangle(Point.Empty, bitmap.Size), control);
				}
				bitmap.Save(path, format.Format);
			}
		}
	}

	/// <summary>
	/// A chart area. A new control holds one cartesian chart in Charts; the code may instead
	/// lay out charts and legends in Panels, which then decide what is drawn.
	/// </summary>
	public class NChartControl : WebControl
	{
		private readonly NChartCollection charts = new NChartCollection();
		private readonly NPanelCollection panels = new NPanelCollection();

		public NChartControl()
		{
			charts.Add(new NCartesianChart());
			ImageExporter = new NImageExporter(this);
		}

		public NChartCollection Charts
		{
			get { return charts; }
		}

		public NPanelCollection Panels
		{
			get { return panels; }
		}

		/// <summary>
		/// The legends laid out in Panels, in order.
		/// </summary>
		public NLegendCollection Legends
		{
			get
			{
				List<NLegend> legends = new List<NLegend>();
				FindLegends(panels, legends);
				return new NLegendCollection(legends);
			}
		}

		private static void FindLegends(IEnumerable panels, List<NLegend> legends)
		{
			foreach (NChartPanel p in panels)
			{
				if (p is NLegend)
					legends.Add((NLegend)p);
				else if (p is NDockPanel)
					FindLegends(((NDockPanel)p).ChildPanels, legends);
			}
		}

		public NBackgroundStyle BackgroundStyle { get; } = new NBackgroundStyle();
		public NChartSettings Settings { get; } = new NChartSettings();
		public NServerSettings ServerSettings { get; } = new NServerSettings();
		public NImageExporter ImageExporter { get; private set; }
	}
}
