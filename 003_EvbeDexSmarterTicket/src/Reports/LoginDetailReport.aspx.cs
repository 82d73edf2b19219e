/*
 * Builds a table of agent login sessions for the chosen date range and filters. Page_Load labels
 * the five grid columns, sets up the shared settings control and hooks its button event, and hides
 * the results on the first visit. When the button fires, the handler either shows the control's
 * error or loads agent log entries. It turns each entry into a row with display strings and a
 * duration, then binds the table to the grid. TimeSpanToStringRounded supplies the duration text.
 */
using System;
using System.Data;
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
	public class LoginDetailReport : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected EvbeDex.Web.Controls.CustomPageTitle titleControl;
		protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;
		protected System.Web.UI.HtmlControls.HtmlTable ResultsTable;
		protected EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl ReportSettingsControl1;

		public LoginDetailReport()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Headers are set by position, so indices 0 to 4 must follow the grid's column order.
			HoverGrid1.Columns[0].HeaderText = PageString("Agent");
			HoverGrid1.Columns[1].HeaderText = PageString("Action");
			HoverGrid1.Columns[2].HeaderText = PageString("DateIn");
			HoverGrid1.Columns[3].HeaderText = PageString("DateOut");
			HoverGrid1.Columns[4].HeaderText = PageString("TotalTime");

			ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.All;
			ReportSettingsControl1.ShowGroupByTime = false;
			ReportSettingsControl1.ShowGroupByType = false;
			// The handler is attached on every request, postbacks included, because event wiring
			// is not kept between requests. Only the first visit hides the results; later requests
			// keep the visibility the handler last set.
			ReportSettingsControl1.GetReportClicked += new ReportSettingsControl.GetReportClickedHandler(ReportSettingsControl1_GetReportClicked);
			if(!IsPostBack)
			{
				HoverGrid1.Visible = false;
				ResultsTable.Visible = false;
			}
		}

		/// <summary>
		/// Uses the largest unit the span reaches. For example, 1d 2h 30m 10s gives "1d 2h 31m"
		/// because the day branch adds a minute whenever any time has passed, 2h 5m 40s gives "2h
		/// 5m", 5m 59s gives "5m" and 42s gives "42s". Outside the day branch, smaller units are
		/// dropped rather than rounded.
		/// </summary>
		public string TimeSpanToStringRounded(TimeSpan ts)
		{
			string strResult = "";
			if (ts.TotalDays >= 1)
			{
				// ### days
				strResult = String.Format("{0}d {1}h {2}m", ts.Days, ts.Hours, ts.Minutes + (ts.TotalSeconds > 0 ? 1 : 0));
				return strResult;
			}
			if (ts.TotalHours >= 1)
			{
				// ### hours
				strResult = String.Format("{1}h {2}m", ts.Days, ts.Hours, ts.Minutes);
				return strResult;
			}
			if (ts.TotalMinutes >= 1)
			{
				strResult = String.Format("{0}m", ts.Minutes);
				return strResult;
			}
				
			// ### seconds
			strResult = String.Format("{0}s", ts.Seconds);
			return strResult;
		}

		private void ReportSettingsControl1_GetReportClicked(object sender, ReportSettingsControl.ReportSettingsEventArgs e)
		{
			// Any non-empty error text from the settings control stops the report and hides both
			// the grid and the table.
			if(e.errorText.Length > 0)
			{
				ResultFailure = e.errorText;
				HoverGrid1.Visible = false;
				ResultsTable.Visible = false;
				return;
			}

			DataTable dt = new DataTable("results");
			dt.Columns.Add("DateTimeIn", typeof(DateTime));
			dt.Columns.Add("DateTimeOut", typeof(DateTime));
			dt.Columns.Add("SDateTimeIn", typeof(string));
			dt.Columns.Add("SDateTimeOut", typeof(string));
			dt.Columns.Add("TimeSpanMinutes", typeof(int));
			dt.Columns.Add("STimeSpan", typeof(string));
			dt.Columns.Add("Agent");
			dt.Columns.Add("Action");
			dt.Columns.Add("n", typeof(int));

			// Binding a DataTable uses its DefaultView, so rows appear in login-time order; n is 2
			// on every row, so it never separates two rows with the same login time.
			dt.DefaultView.Sort = "DateTimeIn, n";

			AgentLog[] logs = AgentLog.GetAllForTimePeriod(e.dtStart, e.dtStop, e.filterAgentID, e.filterGroupID, e.filterDepartmentID);
			foreach (AgentLog log in logs)
			{
				DataRow dr = dt.NewRow();
				dr["DateTimeIn"] = log.InTime;
				dr["DateTimeOut"] = log.OutTime;
				dr["SDateTimeIn"] = log.InTime.ToShortDateString() + " " + log.InTime.ToShortTimeString();
				// An OutTime of DateTime.MinValue marks a session with no logout, so its duration
				// runs up to the current server time and the out column stays blank.
				if (log.OutTime == DateTime.MinValue)
				{
					dr["SDateTimeOut"] = "";
					dr["TimeSpanMinutes"] = DateTime.Now.Subtract(log.InTime).TotalMinutes;
					dr["STimeSpan"] = TimeSpanToStringRounded(DateTime.Now.Subtract(log.InTime));
				}
				else
				{
					dr["SDateTimeOut"] = log.OutTime.ToShortDateString() + " " + log.OutTime.ToShortTimeString();
					dr["TimeSpanMinutes"] = log.OutTime.Subtract(log.InTime).TotalMinutes;
					dr["STimeSpan"] = TimeSpanToStringRounded(log.OutTime.Subtract(log.InTime));
				}
				// Web logins get a fixed label; otherwise the localized GroupActivate text
				// receives the group name as its {0} argument.
				dr["Agent"] = log.GetCustomField("AgentName");
				if (log.IsWeb)
					dr["Action"] = PageString("WebLogin");
				else
					dr["Action"] = String.Format(PageString("GroupActivate"), log.GetCustomField("GroupName"));
				dr["n"] = 2;
				dt.Rows.Add(dr);
			}

			HoverGrid1.Visible = true;
			ResultsTable.Visible = true;
			HoverGrid1.DataSource = dt;
			HoverGrid1.DataBind();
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
	}
	
}
