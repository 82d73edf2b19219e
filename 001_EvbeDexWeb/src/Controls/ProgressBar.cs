using System;
using System.ComponentModel;
using System.Drawing;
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
			if (Width.IsEmpty) Width = Unit.Pixel(200);
			if (Height.IsEmpty) Height = Unit.Pixel(10);
			if (ForeColor.IsEmpty) ForeColor = Color.Blue;
			if (BackColor.IsEmpty) BackColor = Color.White;
			writer.Write(RenderHtml());
		}

		internal string RenderHtml()
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			if (BorderColor != Color.Empty)
				b.AppendFormat("<table border='0' cellspacing='0' cellpadding='1' bgColor='{0}'><tr><td>", ColorTranslator.ToHtml(BorderColor));
			if (BarImageUrl.Length == 0)
			{
				b.AppendFormat("<table border='0' cellspacing='0' cellpadding='0' height='{0}' bgColor='{1}'><tr>", Height, ColorTranslator.ToHtml(BackColor));
				int sectionsize = (int)(Width.Value / CellCount);
				int fillamount = 0;
				for (int i = 0; i < CellCount; i++)
				{
					string bgcolor = fillamount < Percentage ? " bgColor='" + ColorTranslator.ToHtml(ForeColor) + "'" : "";
					b.Append("<td width='" + sectionsize + (Width.Type == UnitType.Percentage ? "%" : "") + "'" + bgcolor + "></td>");
					fillamount += PercentageStep;
				}
				b.Append("</tr></table>");
			}
			else
			{
				int realval = (int)(((double)Percentage) / 100 * Width.Value);
				b.Append("<table border='0' cellpadding='0' cellSpacing='0' bgColor='" + ColorTranslator.ToHtml(BackColor) + "'><tr><td width='" + Width + "'>");
				b.Append("<img src='" + BarImageUrl + "' width='" + realval + "' height='" + Height + "'>");
				b.Append("</td></tr></table>");
			}
			if (BorderColor != Color.Empty)
				b.Append("</td></tr></table>");
			return b.ToString();
		}
	}
}
