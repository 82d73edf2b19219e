using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Text;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Builds the HTML preview shown for a ProgressBar on the design surface.
	/// </summary>
	public class ProgressBarDesigner : ControlDesigner 
	{
		public override string GetDesignTimeHtml()
		{
			// The control renders the same HTML at run time.
			return ((ProgressBar) Component).RenderHtml();
		}
	}
}
