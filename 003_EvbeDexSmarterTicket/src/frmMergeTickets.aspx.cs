/*
 * Shows the tickets queued in session for merging, lets the agent pick one as the primary ticket,
 * and merges the rest into it. On the first request it saves the referring URL and the queued
 * ticket numbers in session state. It then builds a DataTable of display fields, many of them
 * ready-made HTML fragments, and binds it to the grid. The merge handler reads ticket numbers back
 * from the grid's fourth column, passes them to Ticket.MergeTickets, and either reports the errors
 * or redirects to the primary ticket. Cancel returns to the saved referrer.
 */
namespace EvbeDex.SmarterTicket
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing.Printing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Security;
	using EvbeDex.Web.Controls;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.Data;
	using MetaBuilders.WebControls;

	/// <summary>
	/// Summary description for frmMergeTickets.
	/// </summary>
	public class frmMergeTickets : CustomPage
	{
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent wires the Load and button handlers during Init, so they are attached
		/// before Load and the postback click events are raised.
		/// </summary>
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
			this.btnMerge.Click += new System.EventHandler(this.btnMerge_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		#region Control Declaration
		protected UserControls.SkinTextImageButton btnMerge;
		protected UserControls.SkinTextImageButton btnCancel;
		
		//Standard globals
		protected CustomPageTitle lblTitle;

		#endregion		

		#region Control Declaration
		protected EvbeDex.Web.Controls.HoverGrid dgMain;
		#endregion

		protected RowSelectorColumn RowSelectorColumn;

		/// <summary>
		/// The member names are turned into image file names by ToString, so renaming one changes
		/// which Dot image is requested.
		/// </summary>
		private enum TicketStatusImage { Green, Yellow, Red };

		public frmMergeTickets()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The referrer is saved only on the first request, because on a postback the referrer
			// would be this page itself.
			if(!IsPostBack)
			{
				SessionAccess.SetValue(SessionAccess.Key.MergingTickets_UrlReferrer, Request.UrlReferrer == null ? null : Request.UrlReferrer.AbsoluteUri);

				// If nothing is queued, the empty array default gives an empty grid.
				string[] ticketNumbers = SessionAccess.GetValue(SessionAccess.Key.TicketsToMerge, new string[0]) as string[];
				ShowMergingTickets(ticketNumbers, true);
			}
		}

		private void ShowMergingTickets(string[] ticketNumbers, bool showRadioButtons)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("TicketNumber");
			dt.Columns.Add("OpenDate");
			dt.Columns.Add("FromAddress");
			dt.Columns.Add("Subject");
			dt.Columns.Add("Status_Priority");
			dt.Columns.Add("Unread");
			dt.Columns.Add("CurrentDepartment");
			dt.Columns.Add("CurrentGroup");
			dt.Columns.Add("CurrentAgent");
			int index = 0;
			foreach (String s in ticketNumbers)
			{
				index++;
				Ticket ticket = Ticket.Get(s);

				DataRow dr = dt.NewRow();

				bool closed = false;
				bool customerHasResponded = false;
				// Red stays when a ticket has no replies, even if the ticket is open.
				TicketStatusImage ticketStatus = TicketStatusImage.Red;
				Department p = Department.GetByTicket(ticket.TicketNumber);

				// Note: This piece of code to get "CustomerHasResponded" taken
				// from frmTickets.GetTasks().
				Reply[] replies = Reply.GetQuickListByTicket(ticket.TicketNumber, true);
				// Only the first reply in the list decides the colour. An open ticket whose first
				// reply came from the customer is Green. An open ticket whose first reply did not
				// is Yellow. A closed ticket is Red.
				if(replies.Length > 0)
				{
					customerHasResponded = replies[0].FromCustomer;

					if(customerHasResponded && ticket.IsOpen)
						ticketStatus = TicketStatusImage.Green;
					else if(ticket.IsOpen)
						ticketStatus = TicketStatusImage.Yellow;
					else
						ticketStatus = TicketStatusImage.Red;
				}
					

				dr["TicketNumber"] = ticket.TicketNumber;
				dr["OpenDate"] = ticket.OpenDate;
				// Text fields are HTML-encoded because other columns in the same table hold raw
				// img markup.
				dr["FromAddress"] = HttpUtility.HtmlEncode(ticket.FromAddress);
				dr["Subject"] = HttpUtility.HtmlEncode(ticket.Subject) + (ticket.IsPinned ? string.Format("&nbsp;<img src=\"{0}/Images/Misc/PinOn.gif\"/>", SmarterTicket.Global.SelectedSkinVPath) : string.Empty);
				// For a Yellow ticket, the first image path is {skin}/Images/Misc/DotYellowOn.gif,
				// followed by the Priority_ image for the ticket's priority.
				dr["Status_Priority"] = string.Format("<img src=\"{0}/Images/Misc/Dot{1}On.gif\"/>/<img src=\"{0}/Images/Misc/Priority_{2}.gif\"/>", SmarterTicket.Global.SelectedSkinVPath, ticketStatus.ToString(), ticket.Priority.ToString());
				dr["Unread"] = ticket.IsUnreadForThisAgent(ticket.AgentID) ? string.Format("<img src=\"{0}/Images/Misc/Unread.gif\"/>", SmarterTicket.Global.SelectedSkinVPath) : "&nbsp";
				dr["CurrentDepartment"] = p.DepartmentName;
				dr["CurrentGroup"] = AgentGroup.Get(ticket.GroupID).GroupName;
				dr["CurrentAgent"] = (ticket.AgentID > 0) ? Agent.Get(ticket.AgentID).UserName : string.Empty;
					
				dt.Rows.Add(dr);
			}

			// These indexes depend on the grid's column layout: column 0 is the row selector and
			// column 3 holds the ticket number that btnMerge_Click reads.
			dgMain.Columns[2].HeaderText = this.PageString("ColumnHeader_Status");
			dgMain.Columns[3].HeaderText = this.PageString("ColumnHeader_TicketNumber");
			dgMain.Columns[4].HeaderText = this.PageString("ColumnHeader_OpenDate");
			dgMain.Columns[5].HeaderText = this.PageString("ColumnHeader_FromAddress");
			dgMain.Columns[6].HeaderText = this.PageString("ColumnHeader_Subject");
			dgMain.Columns[7].HeaderText = this.PageString("ColumnHeader_CurrentDepartment");
			dgMain.Columns[8].HeaderText = this.PageString("ColumnHeader_CurrentGroup");
			dgMain.Columns[9].HeaderText = this.PageString("ColumnHeader_CurrentAgent"); 

			dgMain.DataSource = dt;
			dgMain.DataBind();
			// When showRadioButtons is false, the selector and both buttons are hidden and the
			// list is read-only.
			RowSelectorColumn _rsc = dgMain.Columns[0] as RowSelectorColumn;
			_rsc.Visible = showRadioButtons;
			if (showRadioButtons)
			{
				btnMerge.Visible = true;
				btnCancel.Visible = true;
			}
			else
			{
				btnMerge.Visible = false;
				btnCancel.Visible = false;
			}
		}	

		private void btnMerge_Click(object sender, System.EventArgs e)
		{
			RowSelectorColumn _rsc = dgMain.Columns[0] as RowSelectorColumn;
			// With no row selected, the failure message is shown and the queued ticket list stays
			// in session.
			if (_rsc.SelectedIndexes.Length == 0)
			{
				ResultFailure = PageString("NoPrimaryTicketSelection");
				return;
			}

			// The queued list is cleared before the merge is attempted, so it stays cleared even
			// when the merge fails.
			SessionAccess.SetValue(SessionAccess.Key.TicketsToMerge, null);

			// Only the first selected index is used as the primary ticket.
			int primaryTicketSelection = _rsc.SelectedIndexes[0];
			String primaryTicketnumber = dgMain.Items[primaryTicketSelection].Cells[3].Text;

			//get all other ticket numbers
			ArrayList ticketNumbers = new ArrayList();
			foreach (DataGridItem dgi in dgMain.Items)
			{
				// Every row other than the primary becomes a ticket to merge into it.
				if (dgi.ItemIndex != primaryTicketSelection)
					ticketNumbers.Add(dgi.Cells[3].Text);
			}

			try
			{
				// MergeTickets reports problems as an array of exceptions. A non-empty array means
				// each exception is logged, the failure message is shown, and no redirect happens.
				Exception[] exResult = (Exception[])Ticket.MergeTickets(UserHelper.CurrentAgent.AgentID, primaryTicketnumber, ticketNumbers.ToArray(typeof(String)) as string[]);
				if(exResult != null && exResult.Length > 0)
				{
					//handle exceptions and notify user of failure
					foreach (Exception subException in exResult)
					{
						ProblemHandler.ReportProblem(subException, "Error merging tickets.", true, false);
					}
					ResultFailure = PageString("MergeFailure");
				}
				else
				{
					// On success the page moves to the ticket list in mode=mt for the primary
					// ticket.
					Response.Redirect("frmTickets.aspx?mode=mt&ticket=" + primaryTicketnumber, true);
				}
			}
			catch (Exception ex)
			{
				ProblemHandler.ReportProblem(ex, "Could not merge tickets.", true, false);
				ResultFailure = PageString("MergeFailure");
			}			
		}	

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			SendBack();
		}
		
		private void SendBack()
		{
			// If no referrer was saved on first load, the fallback is frmTickets.aspx. The key is
			// cleared before redirecting so a later merge does not reuse it.
			string backUrl = SessionAccess.GetValue(SessionAccess.Key.MergingTickets_UrlReferrer, "frmTickets.aspx") as string;
			SessionAccess.SetValue(SessionAccess.Key.MergingTickets_UrlReferrer, null);
			Response.Redirect(backUrl, true);
		}	
	}
}
