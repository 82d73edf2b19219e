/*
 * Shows a login chart by agent for a chosen date range. Page_Load hides the agent, group and
 * department filters and hooks the settings control's button event on every request, and the first
 * visit also hides the result table. On a click, error text from the control becomes the page's
 * failure message. Otherwise the chart is built from the start and stop dates and the table is
 * shown.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.Reports.Controls;
using EvbeDex.SmarterTicket.Reports.Charts;

using Nevron.Chart;
using Nevron.Chart.WebForm;
using Nevron.GraphicsCore;

namespace EvbeDex.SmarterTicket.Reports 
{
	public class LoginsByAgent : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected EvbeDex.SmarterTicket.Reports.Charts.LoginChart LoginChart1;
		protected EvbeDex.Web.Controls.CustomPageTitle titleControl;
		protected System.Web.UI.HtmlControls.HtmlTable ResultsTable;
		protected EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl ReportSettingsControl1;

		public LoginsByAgent()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The filters are hidden because the chart call below takes only the two dates.
			ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.None;
			ReportSettingsControl1.ShowGroupByTime = false;
			ReportSettingsControl1.ShowGroupByType = false;
			// Subscribed again on each request, since event wiring does not carry over between
			// postbacks.
			ReportSettingsControl1.GetReportClicked += new ReportSettingsControl.GetReportClickedHandler(ReportSettingsControl1_GetReportClicked);
			if(!IsPostBack)
				ResultsTable.Visible = false;
		}


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void ReportSettingsControl1_GetReportClicked(object sender, ReportSettingsControl.ReportSettingsEventArgs e)
		{
			// Display the report.
			if(e.errorText.Length > 0)
			{
				ResultFailure = e.errorText;	// Show error at top in red font.
				ResultsTable.Visible = false;
				return;
			}

			// The chart fills itself from the date range, and the table that holds it is made
			// visible only after this call returns.
			LoginChart1.GenerateByAgent(e.dtStart, e.dtStop);
			ResultsTable.Visible = true;
		}
	}

	
}
