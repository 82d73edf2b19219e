/*
 * Renders a progress bar as HTML tables: either a row of CellCount cells whose leading ones take
 * ForeColor, or one image stretched to Percentage of Width. Settings live in ViewState and read
 * back a default when unset. Render fills in missing size and colours, then writes the string
 * RenderHtml builds. A set BorderColor wraps either form in an outer table whose one-pixel padding
 * shows that colour as a frame.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// A bar of CellCount cells, filled up to Percentage (or an image stretched to Percentage of the width).
	/// </summary>
	[Designer(typeof(ProgressBarDesigner))]
	public class ProgressBar : WebControl
	{
		public string BarImageUrl
		{
			get { object o = ViewState["BarImageUrl"]; return o == null ? string.Empty : (string)o; }
			set { ViewState["BarImageUrl"] = value; }
		}

		public int CellCount
		{
			get { object o = ViewState["CellCount"]; return o == null ? 10 : (int)o; }
			set { ViewState["CellCount"] = value; }
		}

		public int PercentageStep
		{
			get { object o = ViewState["PercentageStep"]; return o == null ? 10 : (int)o; }
			set { ViewState["PercentageStep"] = value; }
		}

		public int Percentage
		{
			get { object o = ViewState["Percentage"]; return o == null ? 0 : (int)o; }
			set { ViewState["Percentage"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The defaults are written into the control's own properties before RenderHtml reads
			// them, so a direct call of RenderHtml gets none of them.
			if (Width.IsEmpty) Width = Unit.Pixel(200);
			if (Height.IsEmpty) Height = Unit.Pixel(10);
			if (ForeColor.IsEmpty) ForeColor = Color.Blue;
			if (BackColor.IsEmpty) BackColor = Color.White;
			writer.Write(RenderHtml());
		}

		/// <summary>
		/// The bar's HTML; the designer shows the same.
		/// </summary>
		internal string RenderHtml()
		{
			StringBuilder b = new StringBuilder();

			ProgressBar ctrl = this;

			if(ctrl.BorderColor != Color.Empty)
			{
				b.AppendFormat("<table border='0' cellspacing='0' cellpadding='1' bgColor='{0}'><tr><td>", System.Drawing.ColorTranslator.ToHtml(ctrl.BorderColor));
			}

			if(ctrl.BarImageUrl.Length == 0)
			{
				b.AppendFormat("<table border='0' cellspacing='0' cellpadding='0' height='{0}' bgColor='{1}'><tr>", ctrl.Height, System.Drawing.ColorTranslator.ToHtml(ctrl.BackColor));
				// Cell width is cut to a whole number: Width 200 with 10 cells gives 20, and Width
				// 250 with 3 cells gives 83.
				int sectionsize = (int)(ctrl.Width.Value / ctrl.CellCount);
				int fillamount = 0;
				int step = ctrl.PercentageStep;
				string bgcolor;
				for(int i=0; i < ctrl.CellCount; i++)
				{
					
					// Filling follows PercentageStep, not CellCount. With step 10 and Percentage
					// 35, fillamount is 0, 10, 20 and 30 on cells 0 to 3, which are coloured, and
					// 40 on cell 4, which is not.
					if(fillamount < ctrl.Percentage)
					{
						bgcolor = " bgColor='" + System.Drawing.ColorTranslator.ToHtml(ctrl.ForeColor) + "'";
					}
					else
					{
						bgcolor = "";
					}
					if(i == 0)
					{
						// Only the first cell carries the height and the '%' suffix for a
						// percentage Width.
						b.Append("<td height='" + ctrl.Height + "' width='" + sectionsize + (ctrl.Width.Type == UnitType.Percentage ? "%" : "") + "'" + bgcolor + ">" + "</td>");
					}
					else
					{
						b.Append("<td width='" + sectionsize + "'" + bgcolor + ">" + "</td>");
					}
					fillamount += step;
				}
				b.Append("</tr></table>");
			}
			else
			{
				double calc = ((double)ctrl.Percentage)/100;
				// Percentage 35 on a Width of 200 gives an image 70 wide.
				int realval = (int)(calc * ctrl.Width.Value);
				b.Append("<table border='0' cellpadding='0' cellSpacing='0' bgColor='" +
					System.Drawing.ColorTranslator.ToHtml(ctrl.BackColor) + "'><tr><td width='" + ctrl.Width + "'>");
				b.Append("<img src='" + ctrl.BarImageUrl + "' width='" + realval + "' height='" + ctrl.Height + "'>");
				b.Append("</td></tr></table>");
			}

			if(ctrl.BorderColor != Color.Empty)
			{
				b.Append("</td></tr></table>");
			}
			return b.ToString();
		}
	}
}
