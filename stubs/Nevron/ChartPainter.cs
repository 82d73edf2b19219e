// Stand-in for Nevron's renderer: draws the charts of a chart control flat with System.Drawing (pies, bars, lines and areas with axes and legends).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Nevron.Chart;
using Nevron.GraphicsCore;

namespace Nevron.Chart.WebForm
{
	internal static class ChartPainter
	{
		private static readonly Color[] palette = { Color.FromArgb(56, 89, 150), Color.DarkGreen, Color.DarkGoldenrod, Color.DarkRed, Color.DarkCyan, Color.DarkMagenta, Color.DarkOrange, Color.SteelBlue };

		internal static void Paint(Graphics g, Rectangle bounds, NChartControl control)
		{
			using (Brush background = control.BackgroundStyle.FillStyle.CreateBrush(bounds))
				g.FillRectangle(background, bounds);

			List<KeyValuePair<NChartPanel, RectangleF>> placed = new List<KeyValuePair<NChartPanel, RectangleF>>();
			if (control.Panels.Count > 0)
				Layout(control.Panels, bounds, placed);
			else
				foreach (NChart chart in control.Charts)
					placed.Add(new KeyValuePair<NChartPanel, RectangleF>(chart, RectangleF.Inflate(bounds, -5, -5)));

			using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
			{
				foreach (KeyValuePair<NChartPanel, RectangleF> p in placed)
				{
					NChart chart = p.Key as NChart;
					if (chart == null)
						continue;
					if (chart is NPieChart)
						PaintPie(g, p.Value, chart, font);
					else
						PaintCartesian(g, p.Value, chart, font);
				}
				foreach (KeyValuePair<NChartPanel, RectangleF> p in placed)
				{
					NLegend legend = p.Key as NLegend;
					if (legend == null)
						continue;
					List<KeyValuePair<string, Color>> entries = new List<KeyValuePair<string, Color>>();
					foreach (KeyValuePair<NChartPanel, RectangleF> c in placed)
					{
						NChart chart = c.Key as NChart;
						if (chart != null && chart.DisplayOnLegend == legend)
							AddLegendEntries(chart, entries);
					}
					PaintLegend(g, p.Value, entries, font);
				}
			}
		}

		/// <summary>
		/// Gives each panel its rectangle: a dock panel takes a strip off the side it is docked
		/// to (its Size, or a quarter) or, docked Fill, the rest; charts and legends fill the
		/// rectangle of the panel holding them.
		/// </summary>
		private static void Layout(IEnumerable panels, RectangleF area, List<KeyValuePair<NChartPanel, RectangleF>> placed)
		{
			foreach (NChartPanel panel in panels)
			{
				NDockPanel dock = panel as NDockPanel;
				if (dock == null)
				{
					placed.Add(new KeyValuePair<NChartPanel, RectangleF>(panel, area));
					continue;
				}
				RectangleF r = area;
				float w = dock.Size != null ? dock.Size.Width.ToPixels(area.Width) : area.Width / 4;
				float h = dock.Size != null ? dock.Size.Height.ToPixels(area.Height) : area.Height / 4;
				switch (dock.Dock)
				{
					case DockStyle.Left:
						r.Width = w;
						area.X += w;
						area.Width -= w;
						break;
					case DockStyle.Right:
						r.X = area.Right - w;
						r.Width = w;
						area.Width -= w;
						break;
					case DockStyle.Top:
						r.Height = h;
						area.Y += h;
						area.Height -= h;
						break;
					case DockStyle.Bottom:
						r.Y = area.Bottom - h;
						r.Height = h;
						area.Height -= h;
						break;
				}
				if (dock.DockMargins != null)
				{
					float left = dock.DockMargins.Left.ToPixels(r.Width), top = dock.DockMargins.Top.ToPixels(r.Height);
					float right = dock.DockMargins.Right.ToPixels(r.Width), bottom = dock.DockMargins.Bottom.ToPixels(r.Height);
					r = new RectangleF(r.X + left, r.Y + top, Math.Max(1, r.Width - left - right), Math.Max(1, r.Height - top - bottom));
				}
				Layout(dock.ChildPanels, r, placed);
			}
		}

		private static Color SeriesColor(NSeriesBase s, int index)
		{
			if (s is NLineSeries && s.BorderStyle.ColorSet)
				return s.BorderStyle.Color;
			return s.FillStyle != null ? s.FillStyle.MainColor : palette[index % palette.Length];
		}

		private static NFillStyle SeriesFill(NSeriesBase s, int index)
		{
			return s.FillStyle ?? new NColorFillStyle(palette[index % palette.Length]);
		}

		private static void AddLegendEntries(NChart chart, List<KeyValuePair<string, Color>> entries)
		{
			for (int i = 0; i < chart.Series.Count; i++)
			{
				NSeriesBase s = chart.Series[i];
				if (s.Legend.Mode == SeriesLegendMode.None)
					continue;
				if (s is NPieSeries)
				{
					for (int j = 0; j < s.Values.Count; j++)
						entries.Add(new KeyValuePair<string, Color>(s.LabelAt(j) ?? "", (s.FillAt(j) ?? SeriesFill(s, j)).MainColor));
				}
				else
					entries.Add(new KeyValuePair<string, Color>(s.Name, SeriesColor(s, i)));
			}
		}

		private static void PaintLegend(Graphics g, RectangleF r, List<KeyValuePair<string, Color>> entries, Font font)
		{
			float y = r.Top;
			foreach (KeyValuePair<string, Color> e in entries)
			{
				if (y > r.Bottom)
					break;
				using (Brush b = new SolidBrush(e.Value))
					g.FillRectangle(b, r.X, y + 2, 10, 10);
				g.DrawRectangle(Pens.Black, r.X, y + 2, 10, 10);
				RectangleF text = new RectangleF(r.X + 14, y, Math.Max(1, r.Width - 14), r.Bottom - y);
				SizeF size = g.MeasureString(e.Key, font, (int)text.Width);
				g.DrawString(e.Key, font, Brushes.Black, text);
				y += Math.Max(size.Height, 14) + 3;
			}
		}

		private static void PaintPie(Graphics g, RectangleF r, NChart chart, Font font)
		{
			foreach (NSeriesBase s in chart.Series)
			{
				NPieSeries pie = s as NPieSeries;
				if (pie == null)
					continue;
				double total = 0;
				for (int i = 0; i < pie.Values.Count; i++)
					if (pie.Values[i] > 0)
						total += pie.Values[i];
				if (total <= 0)
					continue;
				float radius = Math.Min(r.Width, r.Height) * 0.32f;
				PointF center = new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
				float angle = -90;
				for (int i = 0; i < pie.Values.Count; i++)
				{
					double v = pie.Values[i];
					if (!(v > 0))
						continue;
					float sweep = (float)(v / total * 360);
					double mid = (angle + sweep / 2) * Math.PI / 180;
					float detach = i < pie.Detachments.Count ? (float)pie.Detachments[i] * radius / 100 : 0;
					float cx = center.X + (float)Math.Cos(mid) * detach, cy = center.Y + (float)Math.Sin(mid) * detach;
					RectangleF box = new RectangleF(cx - radius, cy - radius, 2 * radius, 2 * radius);
					using (Brush brush = (pie.FillAt(i) ?? SeriesFill(pie, i)).CreateBrush(box))
						g.FillPie(brush, box.X, box.Y, box.Width, box.Height, angle, sweep);
					using (Pen pen = pie.BorderStyle.CreatePen(pie.BorderStyle.Color, 0.5f))
						g.DrawPie(pen, box.X, box.Y, box.Width, box.Height, angle, sweep);
					if (pie.DataLabelStyle.Visible)
					{
						string text = pie.DataLabelStyle.Text(v, pie.LabelAt(i), total);
						PointF edge = new PointF(cx + (float)Math.Cos(mid) * radius, cy + (float)Math.Sin(mid) * radius);
						PointF outside = new PointF(cx + (float)Math.Cos(mid) * radius * 1.15f, cy + (float)Math.Sin(mid) * radius * 1.15f);
						g.DrawLine(Pens.Gray, edge, outside);
						SizeF size = g.MeasureString(text, font);
						float x = Math.Cos(mid) >= 0 ? outside.X + 2 : outside.X - size.Width - 2;
						g.DrawString(text, font, Brushes.Black, x, outside.Y - size.Height / 2);
					}
					angle += sweep;
				}
			}
		}

		private static double NiceStep(double raw)
		{
			if (raw <= 0 || double.IsNaN(raw) || double.IsInfinity(raw))
				return 1;
			double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
			double f = raw / power;
			return (f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10) * power;
		}

		private static double Value(NSeriesBase s, int i)
		{
			return i < s.Values.Count ? s.Values[i] : double.NaN;
		}

		/// <summary>
		/// Bars by category (each bar series its own column, or stacked on the column before),
		/// lines and areas by category or, with UseXValues, by x value.
		/// </summary>
		private static void PaintCartesian(Graphics g, RectangleF r, NChart chart, Font font)
		{
			List<NSeriesBase> series = new List<NSeriesBase>();
			foreach (NSeriesBase s in chart.Series)
				if (!(s is NPieSeries))
					series.Add(s);

			NAxis xAxis = chart.Axis(StandardAxis.PrimaryX);
			NStandardScaleConfigurator categories = xAxis.ScaleConfigurator as NStandardScaleConfigurator;
			NDateTimeScaleConfigurator dates = xAxis.ScaleConfigurator as NDateTimeScaleConfigurator;
			int count = 0;
			bool byX = false;
			double xMin = double.MaxValue, xMax = double.MinValue;
			List<List<NBarSeries>> columns = new List<List<NBarSeries>>();
			foreach (NSeriesBase s in series)
			{
				count = Math.Max(count, s.Values.Count);
				NBarSeries bar = s as NBarSeries;
				if (bar != null)
				{
					if (bar.MultiBarMode == MultiBarMode.Stacked && columns.Count > 0)
						columns[columns.Count - 1].Add(bar);
					else
						columns.Add(new List<NBarSeries> { bar });
				}
				else if (s.UseXValues)
				{
					byX = true;
					for (int i = 0; i < s.XValues.Count; i++)
					{
						double x = s.XValues[i];
						if (!double.IsNaN(x))
						{
							xMin = Math.Min(xMin, x);
							xMax = Math.Max(xMax, x);
						}
					}
				}
			}
			if (xMin > xMax)
				byX = false;
			else if (xMin == xMax)
				xMax = xMin + 1;

			double min = 0, max = 0;
			foreach (NSeriesBase s in series)
				if (!(s is NBarSeries))
					for (int i = 0; i < s.Values.Count; i++)
						if (!double.IsNaN(s.Values[i]))
						{
							min = Math.Min(min, s.Values[i]);
							max = Math.Max(max, s.Values[i]);
						}
			foreach (List<NBarSeries> stack in columns)
				for (int i = 0; i < count; i++)
				{
					double sum = 0;
					foreach (NBarSeries s in stack)
					{
						double v = Value(s, i);
						if (!double.IsNaN(v))
							sum += v;
					}
					min = Math.Min(min, sum);
					max = Math.Max(max, sum);
				}
			// The value range comes from the data alone: it starts at zero and is widened to whole
			// multiples of a rounded step near a fifth of the span. No y axis setting is read
			// here, unlike Nevron, where the primary Y axis' own scale settings and view decide
			// the range.
			double step = NiceStep((max - min) / 5);
			min = Math.Floor(min / step) * step;
			max = Math.Max(min + step, Math.Ceiling(max / step) * step);

			// Category (or x) labels.
			string[] labels = new string[count];
			for (int i = 0; i < count; i++)
			{
				string label = categories != null && !categories.AutoLabels && i < categories.Labels.Count ? categories.Labels[i] : null;
				foreach (NSeriesBase s in series)
					if (label == null)
						label = s.LabelAt(i);
				labels[i] = label ?? (i + 1).ToString(CultureInfo.CurrentCulture);
			}
			List<double> xTicks = new List<double>();
			if (byX)
			{
				double xStep = dates != null ? Math.Max(1, Math.Ceiling((xMax - xMin) / 6)) : NiceStep((xMax - xMin) / 6);
				for (double x = Math.Ceiling(xMin / xStep) * xStep; x <= xMax + xStep / 1000; x += xStep)
					xTicks.Add(x);
			}
			Func<double, string> xText = x => dates != null ? DateTime.FromOADate(x).ToString("d", CultureInfo.CurrentCulture) : x.ToString("0.##", CultureInfo.CurrentCulture);

			float yLabelWidth = 0;
			for (double v = min; v <= max + step / 1000; v += step)
				yLabelWidth = Math.Max(yLabelWidth, g.MeasureString(v.ToString("0.##", CultureInfo.CurrentCulture), font).Width);
			yLabelWidth += 6;

			string[] shown = byX ? xTicks.ConvertAll(x => xText(x)).ToArray() : labels;
			float slotGuess = Math.Max(1, (r.Width - yLabelWidth - 10) / Math.Max(1, shown.Length));
			float widest = 0;
			foreach (string s in shown)
				widest = Math.Max(widest, g.MeasureString(s, font).Width);
			float angle = 0;
			if (xAxis.Vertical)
				angle = -90;
			else if (dates != null && dates.LabelStyle.Angle != null)
				angle = -dates.LabelStyle.Angle.Angle;
			else if (categories != null && Array.IndexOf(categories.LabelFitModes, LabelFitMode.Rotate) >= 0 && widest > slotGuess)
				angle = -90;
			if (angle != 0 && angle != -90)
				yLabelWidth = Math.Max(yLabelWidth, Math.Min(r.Width / 4, widest * (float)Math.Cos(angle * Math.PI / 180)));
			float xLabelHeight = angle == 0 ? g.MeasureString("Xg", font).Height * (widest > slotGuess ? 2 : 1) + 6
				: Math.Min(r.Height / 3, widest * (float)Math.Abs(Math.Sin(angle * Math.PI / 180)) + g.MeasureString("Xg", font).Height + 6);

			RectangleF plot = new RectangleF(r.X + yLabelWidth, r.Y + 8, Math.Max(1, r.Width - yLabelWidth - 10), Math.Max(1, r.Height - 8 - xLabelHeight));
			Func<double, float> mapY = v => plot.Bottom - (float)((v - min) / (max - min)) * plot.Height;
			float slot = plot.Width / Math.Max(1, count);
			Func<NSeriesBase, int, float> mapX = (s, i) => byX && s.UseXValues && !(s is NBarSeries)
				? plot.Left + (float)((s.XAt(i) - xMin) / (xMax - xMin)) * plot.Width
				: plot.Left + slot * (i + 0.5f);

			// Grid and axes.
			using (Pen grid = new Pen(Color.Gainsboro))
			{
				for (double v = min; v <= max + step / 1000; v += step)
				{
					float y = mapY(v);
					g.DrawLine(grid, plot.Left, y, plot.Right, y);
					string text = v.ToString("0.##", CultureInfo.CurrentCulture);
					SizeF size = g.MeasureString(text, font);
					g.DrawString(text, font, Brushes.Black, plot.Left - size.Width - 3, y - size.Height / 2);
				}
			}
			g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
			g.DrawLine(Pens.Black, plot.Left, mapY(Math.Max(min, 0)), plot.Right, mapY(Math.Max(min, 0)));

			if (byX)
			{
				foreach (double x in xTicks)
					DrawXLabel(g, xText(x), font, plot.Left + (float)((x - xMin) / (xMax - xMin)) * plot.Width, plot.Bottom + 3, plot.Width / Math.Max(1, xTicks.Count), angle);
			}
			else
			{
				for (int i = 0; i < count; i++)
					DrawXLabel(g, labels[i], font, plot.Left + slot * (i + 0.5f), plot.Bottom + 3, slot, angle);
			}

			// Bars.
			for (int c = 0; c < columns.Count; c++)
			{
				NBarSeries first = columns[c][0];
				float group = slot * Math.Max(10, Math.Min(100, first.WidthPercent)) / 100f;
				float width = group / columns.Count;
				for (int i = 0; i < count; i++)
				{
					float left = plot.Left + slot * i + (slot - group) / 2 + width * c;
					double baseValue = 0;
					foreach (NBarSeries s in columns[c])
					{
						double v = Value(s, i);
						if (double.IsNaN(v))
							continue;
						float y1 = mapY(baseValue), y2 = mapY(baseValue + v);
						RectangleF bar = new RectangleF(left, Math.Min(y1, y2), Math.Max(1, width), Math.Abs(y1 - y2));
						int index = series.IndexOf(s);
						if (bar.Height > 0)
						{
							using (Brush brush = (s.FillAt(i) ?? SeriesFill(s, index)).CreateBrush(bar))
								g.FillRectangle(brush, bar);
							using (Pen pen = s.BorderStyle.CreatePen(s.BorderStyle.Color, 0.5f))
								g.DrawRectangle(pen, bar.X, bar.Y, bar.Width, bar.Height);
						}
						if (s.DataLabelStyle.Visible)
							DrawValue(g, s.DataLabelStyle.Text(v, s.LabelAt(i), 0), font, left + width / 2, Math.Min(y1, y2));
						baseValue += v;
					}
				}
			}

			// Areas and lines.
			for (int k = 0; k < series.Count; k++)
			{
				NSeriesBase s = series[k];
				if (s is NBarSeries)
					continue;
				List<PointF> points = new List<PointF>();
				for (int i = 0; i < s.Values.Count; i++)
				{
					double v = s.Values[i];
					float x = mapX(s, i);
					if (!double.IsNaN(v) && !float.IsNaN(x))
						points.Add(new PointF(x, mapY(v)));
				}
				if (points.Count == 0)
					continue;
				if (s is NAreaSeries && points.Count > 1)
				{
					List<PointF> shape = new List<PointF>(points);
					float baseline = mapY(Math.Max(min, 0));
					shape.Add(new PointF(points[points.Count - 1].X, baseline));
					shape.Add(new PointF(points[0].X, baseline));
					RectangleF box = new RectangleF(plot.Left, plot.Top, plot.Width, plot.Height);
					using (Brush brush = SeriesFill(s, k).CreateBrush(box))
						g.FillPolygon(brush, shape.ToArray());
				}
				using (Pen pen = s.BorderStyle.CreatePen(s is NLineSeries ? SeriesColor(s, k) : s.BorderStyle.Color, s is NLineSeries ? 1.5f : 0.5f))
				{
					if (points.Count > 1)
						g.DrawLines(pen, points.ToArray());
					else
						g.DrawEllipse(pen, points[0].X - 2, points[0].Y - 2, 4, 4);
				}
				if (s.DataLabelStyle.Visible)
					for (int i = 0; i < s.Values.Count; i++)
						if (!double.IsNaN(s.Values[i]))
							DrawValue(g, s.DataLabelStyle.Text(s.Values[i], s.LabelAt(i), 0), font, mapX(s, i), mapY(s.Values[i]));
			}
		}

		private static void DrawValue(Graphics g, string text, Font font, float x, float top)
		{
			SizeF size = g.MeasureString(text, font);
			g.DrawString(text, font, Brushes.Black, x - size.Width / 2, top - size.Height);
		}

		/// <summary>
		/// A label centred under x: level and wrapped within the slot, or turned by angle degrees.
		/// </summary>
		private static void DrawXLabel(Graphics g, string text, Font font, float x, float top, float slot, float angle)
		{
			if (angle == 0)
			{
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Center;
					g.DrawString(text, font, Brushes.Black, new RectangleF(x - slot / 2, top, Math.Max(1, slot), 100), format);
				}
				return;
			}
			SizeF size = g.MeasureString(text, font);
			System.Drawing.Drawing2D.GraphicsState state = g.Save();
			g.TranslateTransform(x, top);
			g.RotateTransform(angle);
			g.DrawString(text, font, Brushes.Black, -size.Width, -size.Height / 2);
			g.Restore(state);
		}
	}
}
