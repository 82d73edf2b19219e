// Stand-in for Nevron's graphics types: lengths, sizes, fills, strokes and image formats, turned into System.Drawing brushes, pens and formats.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Nevron.GraphicsCore
{
	public enum GradientStyle
	{
		LeftToRight,
		DiagonalUp,
		FromCenter
	}

	public enum GradientVariant
	{
		Variant1
	}

	/// <summary>
	/// A line's dash pattern. Any other value is read as a 16-bit pattern, one bit per pixel
	/// from the lowest, set bits drawn: 0x3333 draws two pixels, leaves two.
	/// </summary>
	public enum LinePattern
	{
		Solid,
		Dash,
		Dot
	}

	public enum PredefinedLightModel
	{
		Candy,
		SideSource
	}

	public enum PredefinedProjection
	{
		Orthogonal,
		Isometric,
		Isometric3
	}

	public enum PredefinedTextLayout
	{
		RotatedVertical
	}

	public enum RenderDevice
	{
		GDIPlus,
		GraphicsLayer
	}

	public enum ShadowType
	{
		None,
		GaussianBlur
	}

	public enum ShapeRenderingMode
	{
		ClassicSmoothingHighQuality
	}

	/// <summary>
	/// What a length is measured in.
	/// </summary>
	public abstract class NMeasureUnit
	{
	}

	public class NGraphicsUnit : NMeasureUnit
	{
		public static readonly NGraphicsUnit Pixel = new NGraphicsUnit();
	}

	public class NRelativeUnit : NMeasureUnit
	{
		public static readonly NRelativeUnit ParentPercentage = new NRelativeUnit();
	}

	public class NLength
	{
		private readonly float value;
		private readonly NMeasureUnit unit;

		public NLength(float value) : this(value, NGraphicsUnit.Pixel)
		{
		}

		public NLength(float value, NMeasureUnit unit)
		{
			this.value = value;
			this.unit = unit;
		}

		/// <summary>
		/// The length in pixels, percentages taken of the parent's length.
		/// </summary>
		internal float ToPixels(float parent)
		{
			return unit is NRelativeUnit ? parent * value / 100f : value;
		}
	}

	public class NMarginsL
	{
		internal readonly NLength Left, Top, Right, Bottom;

		public NMarginsL(NLength left, NLength top, NLength right, NLength bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public class NSizeL
	{
		internal readonly NLength Width, Height;

		public NSizeL(NLength width, NLength height)
		{
			Width = width;
			Height = height;
		}
	}

	public class NSize
	{
		internal readonly Size Size;

		public NSize(Size size)
		{
			Size = size;
		}
	}

	public class NResolution
	{
		internal readonly float Dpi;

		private NResolution(float dpi)
		{
			Dpi = dpi;
		}

		public static NResolution ScreenResolution
		{
			get { return new NResolution(96f); }
		}
	}

	public abstract class NImageFormat
	{
		internal abstract ImageFormat Format { get; }
	}

	public class NPngImageFormat : NImageFormat
	{
		internal override ImageFormat Format { get { return ImageFormat.Png; } }
	}

	public class NJpegImageFormat : NImageFormat
	{
		internal override ImageFormat Format { get { return ImageFormat.Jpeg; } }
	}

	public class NGifImageFormat : NImageFormat
	{
		internal override ImageFormat Format { get { return ImageFormat.Gif; } }
	}

	public abstract class NFillStyle
	{
		internal abstract Brush CreateBrush(RectangleF bounds);

		/// <summary>
		/// The colour that stands for the fill in a legend or on a line.
		/// </summary>
		internal abstract Color MainColor { get; }
	}

	public class NColorFillStyle : NFillStyle
	{
		private readonly Color color;

		public NColorFillStyle(Color color)
		{
			this.color = color;
		}

		internal override Brush CreateBrush(RectangleF bounds)
		{
			return new SolidBrush(color);
		}

		internal override Color MainColor { get { return color; } }
	}

	public class NGradientFillStyle : NFillStyle
	{
		private readonly GradientStyle style;
		private readonly Color begin, end;

		/// <summary>
		/// The variant argument is dropped in this stub, so every GradientVariant draws the same
		/// gradient for a given style, unlike Nevron, where the variant picks among forms of that
		/// style.
		/// </summary>
		public NGradientFillStyle(GradientStyle style, GradientVariant variant, Color begin, Color end)
		{
			this.style = style;
			this.begin = begin;
			this.end = end;
		}

		internal override Brush CreateBrush(RectangleF bounds)
		{
			if (bounds.Width < 1 || bounds.Height < 1)
				return new SolidBrush(end);
			switch (style)
			{
				case GradientStyle.DiagonalUp:
					return new LinearGradientBrush(bounds, begin, end, LinearGradientMode.BackwardDiagonal);
				case GradientStyle.FromCenter:
					GraphicsPath path = new GraphicsPath();
					path.AddRectangle(RectangleF.Inflate(bounds, bounds.Width * 0.2f, bounds.Height * 0.2f));
					PathGradientBrush brush = new PathGradientBrush(path);
					brush.CenterColor = begin;
					brush.SurroundColors = new Color[] { end };
					return brush;
				default:
					return new LinearGradientBrush(bounds, begin, end, LinearGradientMode.Horizontal);
			}
		}

		internal override Color MainColor { get { return begin.ToArgb() == Color.White.ToArgb() ? end : begin; } }
	}

	public abstract class NFrameStyle
	{
	}

	public class NStandardFrameStyle : NFrameStyle
	{
		public NLength InnerBorderWidth { get; set; } = new NLength(0);
	}

	public class NBackgroundStyle
	{
		public NFillStyle FillStyle { get; set; } = new NColorFillStyle(Color.White);
		public NFrameStyle FrameStyle { get; set; } = new NStandardFrameStyle();
	}

	/// <summary>
	/// Lighting of 3D shapes; the flat drawing does not use it.
	/// </summary>
	public class NLightModel
	{
		public Color GlobalAmbientLight { get; set; }
		internal PredefinedLightModel Model;

		public void SetPredefinedLightModel(PredefinedLightModel model)
		{
			Model = model;
		}
	}

	/// <summary>
	/// The 3D view; the flat drawing does not use it.
	/// </summary>
	public class NProjection
	{
		internal PredefinedProjection Projection;

		public void SetPredefinedProjection(PredefinedProjection projection)
		{
			Projection = projection;
		}
	}

	public class NShadowStyle
	{
		public ShadowType Type { get; set; }
	}

	public class NStrokeStyle
	{
		private Color color = Color.Black;

		public NLength Width { get; set; } = new NLength(1);
		public LinePattern Pattern { get; set; }

		public Color Color
		{
			get { return color; }
			set { color = value; ColorSet = true; }
		}

		internal bool ColorSet;

		internal Pen CreatePen(Color color, float minimumWidth)
		{
			Pen pen = new Pen(color, System.Math.Max(minimumWidth, Width.ToPixels(0)));
			switch (Pattern)
			{
				case LinePattern.Solid:
					break;
				case LinePattern.Dash:
					pen.DashStyle = DashStyle.Dash;
					break;
				case LinePattern.Dot:
					pen.DashStyle = DashStyle.Dot;
					break;
				default:
					float[] dashes = Dashes((int)Pattern & 0xFFFF);
					if (dashes != null)
						pen.DashPattern = dashes;
					break;
			}
			return pen;
		}

		/// <summary>
		/// The on and off runs of a 16-bit pattern, starting with an on run, in line widths.
		/// </summary>
		private static float[] Dashes(int bits)
		{
			if (bits == 0 || bits == 0xFFFF)
				return null;
			int shift = 0;
			while (((bits >> shift) & 1) == 0 || ((bits >> ((shift + 15) % 16)) & 1) == 1)
				shift++;
			List<float> runs = new List<float>();
			bool on = true;
			float run = 0;
			for (int i = 0; i < 16; i++)
			{
				bool bit = ((bits >> ((shift + i) % 16)) & 1) == 1;
				if (bit != on)
				{
					runs.Add(run);
					run = 0;
					on = bit;
				}
				run++;
			}
			runs.Add(run);
			if (runs.Count % 2 == 1)
				runs.Add(1);
			return runs.ToArray();
		}
	}
}
