/*
 * Lists tickets whose notes were edited within a date range, narrowed by department, group and
 * agent. Page_Load names the four grid columns, configures the settings control and hooks its
 * button event, and hides the results on the first visit. The click handler reports any error from
 * the control. Otherwise it fetches the matching tickets, reads each ticket's note and binds a
 * four-column table to the grid.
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

namespace EvbeDex.SmarterTicket.Reports 
{
	public class NotesReport : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected System.Web.UI.WebControls.DropDownList FilterList;
		protected System.Web.UI.WebControls.DropDownList TimePeriod;
		protected EvbeDex.Web.Controls.CustomPageTitle titleControl;
		protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;
		protected System.Web.UI.HtmlControls.HtmlTable ResultsTable;
		protected EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl ReportSettingsControl1;
	
		public NotesReport()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{	
			// Headers are set by position, so indices 0 to 3 must follow the grid's column order.
			HoverGrid1.Columns[0].HeaderText = PageString("LastEdited");
			HoverGrid1.Columns[1].HeaderText = PageString("Ticket");
			HoverGrid1.Columns[2].HeaderText = PageString("Agent");
			HoverGrid1.Columns[3].HeaderText = PageString("NoteText");

			ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.All;
			ReportSettingsControl1.ShowGroupByTime = false;
			ReportSettingsControl1.ShowGroupByType = false;
			// Wired again on every request, because event subscriptions do not survive postbacks.
			ReportSettingsControl1.GetReportClicked += new ReportSettingsControl.GetReportClickedHandler(ReportSettingsControl1_GetReportClicked);
			if(!IsPostBack)
			{
				HoverGrid1.Visible = false;
				ResultsTable.Visible = false;
			}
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
			TipText = "<font color=red>[BLANK RESOURCE]</font>";
			Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void ReportSettingsControl1_GetReportClicked(object sender, ReportSettingsControl.ReportSettingsEventArgs e)
		{
			// Display the report.
			if(e.errorText.Length > 0)
			{
				ResultFailure = e.errorText;	// Show error at top in red font.
				HoverGrid1.Visible = false;
				ResultsTable.Visible = false;
				return;
			}

			// These columns are added without a type, so each one holds strings.
			DataTable dt = new DataTable("results");
			dt.Columns.Add("TimePeriod");
			dt.Columns.Add("TicketNumber");
			dt.Columns.Add("LastAgent");
			dt.Columns.Add("BodyText");

			// The filter arguments go in department, group, agent order, which differs from the
			// agent-first order used by the login detail report.
			Ticket[] tickets = MicroStats.GetTicketsWhereNotesEdited(e.dtStart, e.dtStop, e.filterDepartmentID, e.filterGroupID, e.filterAgentID);

			foreach(Ticket ticket in tickets)
			{
				DataRow dr = dt.NewRow();
				// The edit time and editor name come back as custom fields on each ticket rather
				// than as typed properties.
				dr["TimePeriod"] = ticket.GetCustomField("EventTime");
				dr["TicketNumber"] = ticket.TicketNumber;
				dr["LastAgent"] = ticket.GetCustomField("EditorUsername");
				// The note is looked up by ticket number, one separate call for each ticket
				// returned by the query above.
				TicketNote note=TicketNote.Get(ticket.TicketNumber);
				// Encoded so markup in the note is shown as text rather than rendered; for example
				// "<b>" becomes "&lt;b&gt;".
				dr["BodyText"] = HttpUtility.HtmlEncode(note.NoteText);
				dt.Rows.Add(dr);
			}
			HoverGrid1.Visible = true;
			ResultsTable.Visible = true;
			HoverGrid1.DataSource = dt;
			HoverGrid1.DataBind();

		}
	}
}
