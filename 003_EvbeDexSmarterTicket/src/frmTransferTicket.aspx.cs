/*
 * Shows a popup that moves one ticket or a batch of tickets to another agent group, optionally to
 * a chosen agent, and sets the new status. On the first request, Page_Load reads the ticketnum or
 * bulk query value and keeps the ticket number or bulk list in view state. It then shows the
 * tickets and fills the group list through LoadTargets. The Show and Hide agent list buttons
 * switch between group-only and agent selection. Either transfer button parses the selected value,
 * turns the status choice into two flags, transfers each ticket, calls ForwardIfNeeded, and
 * redirects to frmTickets.aspx with the incoming mode value.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;

namespace EvbeDex.SmarterTicket
{
	/// <summary>
	/// Popup for transferring a ticket to another group
	/// </summary>
	public class frmTransferTicket : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected System.Web.UI.WebControls.TextBox txtNote;
		protected System.Web.UI.WebControls.DropDownList lstStatus;
		/// <summary>
		/// Group choices, valued "G" plus the group ID; the first item has an empty value and means
		/// no group is chosen.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList TransferToList;
		/// <summary>
		/// Agent choices for the locked group, valued "G{group}_A{agent}", except the auto-assign
		/// item, which carries the bare group value.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList TransferToAgentList;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdTicketNumber;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton TransferToAgentButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton TransferButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton ShowAgentListButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton HideAgentListButton;
		protected System.Web.UI.WebControls.Label lblTicketNumbers;
		protected System.Web.UI.HtmlControls.HtmlTableRow multitransferRow;
		protected EvbeDex.Web.Controls.AutoLabel TicketNumbersLabel;
		protected EvbeDex.Web.Controls.AutoLabel TicketStatusLabel;
		protected EvbeDex.Web.Controls.AutoLabel TransferNoteLabel;
		protected EvbeDex.Web.Controls.AutoLabel TransferToLabel;
		protected System.Web.UI.WebControls.Label lblTicketNumber;

		public frmTransferTicket()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Setup runs only on the first request; on postbacks the lists, labels and view-state
			// properties are restored from view state.
			if(!IsPostBack)
			{
				lstStatus.Items.Add(new ListItem(PageString("StatusActive"),"active"));
				lstStatus.Items.Add(new ListItem(PageString("StatusWaiting"),"waiting"));
				lstStatus.Items.Add(new ListItem(PageString("StatusClosed"),"closed"));

				string TicketNumber = Request.QueryString["ticketnum"];
				string isMulti = Request.QueryString["bulk"];

				// The check ignores case, so "True" also selects bulk mode; the list is read from
				// session once and kept in view state for the click handlers.
				if(isMulti != null && isMulti.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "true")
				{
					BulkTickets = (string[])Session["--BulkTickets--"];
					// A one-ticket batch is displayed like a single ticket, but TicketNumber stays
					// empty, so the handlers still take the bulk branch.
					if(BulkTickets.Length == 1)
					{
						ShowTicket(BulkTickets[0]);
					}
					else
					{
						ShowTickets(BulkTickets);
					}
				}
				else if(TicketNumber != null)// handle single ticket
				{
					this.TicketNumber = TicketNumber;
					TicketAgentId = Ticket.Get(TicketNumber).AgentID;
					ShowTicket(this.TicketNumber);
				}

				// The page starts in group-only mode: the agent list and its transfer button are
				// hidden.
				TransferToAgentButton.Visible = false;
				TransferButton.Visible = true;
				HideAgentListButton.Visible = false;
				ShowAgentListButton.Visible = true;
				TransferToAgentList.Visible = false;
				ShowAgentListButton.Visible = true;
				TransferToList.Enabled = true;
				
				LoadTargets();
			}
		}

		/// <summary>
		/// The subject is HTML-encoded before it goes into the label, e.g. "42 - Printer down".
		/// </summary>
		private void ShowTicket(string ticketNum)
		{
			EvbeDex.SmarterTicket.Data.Ticket ticket = EvbeDex.SmarterTicket.Data.Ticket.Get(ticketNum);
			lblTicketNumber.Text = string.Format("{0} - {1}", ticket.TicketNumber, HttpUtility.HtmlEncode(ticket.DecodedSubject));

			tdTicketNumber.VAlign = "middle";
			multitransferRow.Visible = false;
		}
		/// <summary>
		/// Builds an HTML table with one row per ticket, placed in lblTicketNumbers, while the
		/// single-ticket label is blanked and the multi-ticket row is shown.
		/// </summary>
		private void ShowTickets(string[] ticketNums)
		{
			System.Text.StringBuilder ticketList = new System.Text.StringBuilder();
			// Begin table
			ticketList.Append("<table cellpadding=2 cellspacing=0 border=0 class=settingscontent>");
			foreach(string ticket in ticketNums)
			{
				EvbeDex.SmarterTicket.Data.Ticket ticketInfo = EvbeDex.SmarterTicket.Data.Ticket.Get(ticket);
				
				ticketList.AppendFormat("<tr valign=top><td width=5%></td><td nowrap>{0}</td><td>{1}</td></tr>", ticketInfo.TicketNumber, HttpUtility.HtmlEncode(ticketInfo.DecodedSubject));
			}

			// End table
			ticketList.Append("</table>");

			tdTicketNumber.VAlign = "top";
			lblTicketNumber.Text = "";
			lblTicketNumbers.Text = ticketList.ToString();
			multitransferRow.Visible = true;
		}

		/// <summary>
		/// An empty array is returned when nothing is stored, so the bulk loops in the handlers do
		/// nothing on single-ticket pages.
		/// </summary>
		private string[] BulkTickets
		{
			get
			{
				if(ViewState["___BulkTickets"] != null)
					return (string[])ViewState["___BulkTickets"];
				else
					return new string[] {};
			}
			set
			{
				ViewState["___BulkTickets"] = value;
			}
		}

		/// <summary>
		/// Populate the target list (transfer to list)
		/// </summary>
		private void LoadTargets()
		{
			// CurrentGroupID stays 0 in bulk mode or if the lookup throws, so usually no group is
			// preselected and the placeholder shows first.
			int CurrentGroupID = 0;
			try
			{
				string TicketNumber = Request.QueryString["ticketnum"];
				string isMulti = Request.QueryString["bulk"];
				if(isMulti == null || isMulti.ToLower(System.Globalization.CultureInfo.InvariantCulture) != "true")
				{
					if(TicketNumber != null)// handle single ticket
						CurrentGroupID = Ticket.Get(TicketNumber).GroupID;
				}
			}
			catch
			{
				// do nothing, CurrentGroupID should be 0
			}
			TransferToList.Items.Clear();
			TransferToList.Items.Add(new ListItem(PageString("SelectGroup"),""));
			Department[] Depts = Department.GetAll(false);
			AgentGroup[] Groups = AgentGroup.GetAll(false);
			ListItem li;
			// Groups are listed in department order, and a group appears only if its DepartmentID
			// matches a loaded department, e.g. "Sales / Tier 1" with value "G7".
			foreach(Department Dept in Depts)
			{
				foreach(AgentGroup Group in Groups)
				{
					if(Group.DepartmentID == Dept.DepartmentID)
					{
						li = new ListItem(Dept.DepartmentName + " / " + Group.GroupName, "G" + Group.GroupID);
						if( Group.GroupID == CurrentGroupID )
							li.Selected = true;
						TransferToList.Items.Add(li);
					}
				}
			}
		}


		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so that the Load and click handlers are
		/// attached before those events fire.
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
			this.TransferToAgentButton.Click += new System.EventHandler(this.TransferToAgentButton_Click);
			this.TransferButton.Click += new System.EventHandler(this.TransferButton_Click);
			this.ShowAgentListButton.Click += new System.EventHandler(this.ShowAgentListButton_Click);
			this.HideAgentListButton.Click += new System.EventHandler(this.HideAgentListButton_Click);
			TipText =  "<font color=red>[BLANK RESOURCE]</font>";
			Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// An empty value marks bulk mode in both transfer handlers.
		/// </summary>
		protected string TicketNumber
		{
			get
			{
				if(ViewState["___TicketNumber"] != null)
					return (string)ViewState["___TicketNumber"];
				
				return string.Empty;
			}
			set
			{
				ViewState["___TicketNumber"] = value;
			}
		}

		protected int TicketAgentId
		{
			get
			{
				if(ViewState["___TicketAgentId"] != null)
					return (int)ViewState["___TicketAgentId"];

				return 0;
			}
			set
			{
				ViewState["___TicketAgentId"] = value;
			}
		}

		/// <summary>
		/// Mails the latest reply of a ticket to the agent's forwarding address. It returns quietly
		/// when either ID is 0, the department is missing, the agent is missing, deleted or not
		/// forwarding, or the ticket has no replies.
		/// </summary>
		public static void ForwardIfNeeded(int agentId, int groupId, string ticketNum)
		{
			// Send forward if agent has forwarding enabled
			try
			{
				if(agentId == 0 || groupId == 0)
					return;

				AgentGroup group = AgentGroup.Get(groupId);
				Department dept = Department.Get(group.DepartmentID);
				if(dept == null)
					return;
				
				Agent agent = Agent.Get(agentId);
				
				if(agent != null && !agent.IsDeleted && agent.ForwardingEnabled)
				{
					Reply[] replies = Reply.GetByTicket(ticketNum, true);
					if(replies.Length == 0)
						return;
					Reply latest = replies[0];
					string body = string.Empty;
					// Set subject to ticket subject if subject line doesn't have the ticket number in it
					string subject = latest.Subject;
					// The subject gets a "[number]" prefix only if it lacks one; for example,
					// "Help" on ticket 42 becomes "[42] Help" before the resource format adds the
					// sender.
					if(latest.Subject.IndexOf("[" + latest.TicketNumber + "]") == -1)
						subject = String.Format("[{0}] {1}", latest.TicketNumber, latest.Subject);
					subject = String.Format(ResourceManager.GetGlobalResourceString("frmTransferTicket_ForwardSubject"), subject, latest.FromAddress);
					System.Web.Mail.MailFormat format;
					// The HTML body is preferred and gets the forward suffix; a blank HTML body
					// falls back to plain text with no suffix.
					if(latest.BodyHtml.Trim().Length > 0)
					{
						body = latest.BodyHtml;
						format = System.Web.Mail.MailFormat.Html;
						body = MailHelper.AppendForwardSuffixToHtmlBody(body, latest.TicketNumber);
					}
					else
					{
						body = latest.BodyText;
						format = System.Web.Mail.MailFormat.Text;
					}

					// Send
					MailHelper.SendDepartmentMail(dept, agent.ForwardingAddress, string.Empty, string.Empty, subject, body, format);
					TicketLog.AddEntry(latest.TicketNumber, "forward sent", "Send forward to " +  HttpUtility.HtmlEncode(agent.ForwardingAddress));
				}
			}
			catch(Exception ex)
			{
				// Errors are reported rather than rethrown, so a failed forward does not stop the
				// transfer loop.
				ProblemHandler.ReportProblem(ex, "Failed to send forward on transfer", true, true);
			}
		}

		/// <summary>
		/// Transfers using the agent list: "G7_A12" gives group 7 and agent 12, while the
		/// auto-assign value "G7" gives group 7 with AgentID 0.
		/// </summary>
		private void TransferToAgentButton_Click(object sender, System.EventArgs e)
		{
			if(TransferToAgentList.SelectedIndex == -1 || TransferToAgentList.SelectedValue == "")
			{
				ResultFailure = PageString("ErrorSelectAgent");
			}
			else
			{
				string selectedAgent = TransferToAgentList.SelectedValue;
				int AgentID=0;
				int GroupID=0;
				string[] groupAndAgent = selectedAgent.Split('_');

				if (groupAndAgent.Length == 2)
				{
					// Substring(1) strips the "G" or "A" prefix before the number is parsed.
					GroupID = Convert.ToInt32(groupAndAgent[0].Substring(1));
					AgentID = Convert.ToInt32(groupAndAgent[1].Substring(1));
				}
				else
				{
					GroupID = Convert.ToInt32(selectedAgent.Substring(1));
				}

				// "active" sets active and pending reply, "waiting" sets active but not pending,
				// and "closed" clears both; any other value leaves both unchanged.
				Ticket.BoolOption IsActive = Ticket.BoolOption.Leave;
				Ticket.BoolOption IsPendingReply = Ticket.BoolOption.Leave;
				if(lstStatus.SelectedValue == "active")
				{
					IsActive = Ticket.BoolOption.True;
					IsPendingReply = Ticket.BoolOption.True;
				}
				else if(lstStatus.SelectedValue == "waiting")
				{
					IsActive = Ticket.BoolOption.True;
					IsPendingReply = Ticket.BoolOption.False;
				}
				else if(lstStatus.SelectedValue == "closed")
				{
					IsActive = Ticket.BoolOption.False;
					IsPendingReply = Ticket.BoolOption.False;
				}
				if(TicketNumber.Length > 0)
				{
					if(AgentID == 0)
					{
						// With auto-assign, the ticket is read again to learn which agent and
						// group it received before forwarding.
						Ticket.TransferTicket_AutoAgent(TicketNumber, GroupID, txtNote.Text, IsActive, IsPendingReply);
						Ticket t = Ticket.Get(TicketNumber);
						ForwardIfNeeded(t.AgentID, t.GroupID, TicketNumber);
					}
					else
					{
						Ticket.TransferTicket(TicketNumber, AgentID, GroupID, txtNote.Text, IsActive, IsPendingReply);
						ForwardIfNeeded(AgentID, GroupID, TicketNumber);
					}
				}
				else
				{
					if(AgentID == 0)
					{
						foreach(string ticket in BulkTickets)
						{
							Ticket.TransferTicket_AutoAgent(ticket, GroupID, txtNote.Text, IsActive, IsPendingReply);
							Ticket t = Ticket.Get(ticket);
							ForwardIfNeeded(t.AgentID, t.GroupID, ticket);
						}
					}
					else
					{
						foreach(string ticket in BulkTickets)
						{
							Ticket.TransferTicket(ticket, AgentID, GroupID, txtNote.Text, IsActive, IsPendingReply);
							ForwardIfNeeded(AgentID, GroupID, ticket);
						}

					}
 				}
				// Return to the tickets page
				string QueryString = Request.QueryString["mode"];
				string redirectURL = "frmTickets.aspx?mode=" + QueryString;
				// The mode value is passed through unchanged; if it is absent, the redirect
				// carries an empty mode.
				Response.Redirect(redirectURL);
			}
		}

		/// <summary>
		/// Transfers using the group list, whose values are plain "G" plus the ID, so AgentID
		/// normally stays 0 and auto-assignment decides the agent.
		/// </summary>
		private void TransferButton_Click(object sender, System.EventArgs e)
		{

			if(TransferToList.SelectedIndex == -1 || TransferToList.SelectedValue == "")
			{
				ResultFailure = PageString("ErrorSelectGroup");
			}
			else
			{
				string selectedAgent = TransferToList.SelectedValue;
				int AgentID = 0;
				int GroupID=0;
				string[] groupAndAgent = selectedAgent.Split('_');

				if (groupAndAgent.Length == 2)
				{
					GroupID = Convert.ToInt32(groupAndAgent[0].Substring(1));
					AgentID = Convert.ToInt32(groupAndAgent[1].Substring(1));
				}
				else
				{
					GroupID = Convert.ToInt32(selectedAgent.Substring(1));
				}

				Ticket.BoolOption IsActive = Ticket.BoolOption.Leave;
				Ticket.BoolOption IsPendingReply = Ticket.BoolOption.Leave;
				if(lstStatus.SelectedValue == "active")
				{
					IsActive = Ticket.BoolOption.True;
					IsPendingReply = Ticket.BoolOption.True;
				}
				else if(lstStatus.SelectedValue == "waiting")
				{
					IsActive = Ticket.BoolOption.True;
					IsPendingReply = Ticket.BoolOption.False;
				}
				else if(lstStatus.SelectedValue == "closed")
				{
					IsActive = Ticket.BoolOption.False;
					IsPendingReply = Ticket.BoolOption.False;
				}
				if(TicketNumber.Length > 0)
				{
					if(AgentID == 0)
					{
						// The previous agent is recorded so that a forward goes only when
						// auto-assignment moved the ticket to a different, non-zero agent.
						Ticket t = Ticket.Get(TicketNumber);
						int oldAgentId = t.AgentID;
						Ticket.TransferTicket_AutoAgent(TicketNumber, GroupID, txtNote.Text, IsActive, IsPendingReply);
						t = Ticket.Get(TicketNumber);
						// Only forward if agent changed and there is a new agent (not unassigned)
						if(oldAgentId != t.AgentID && t.AgentID != 0)
							ForwardIfNeeded(t.AgentID, t.GroupID, TicketNumber);
					}
					else
					{
						// In this branch the forward is sent before the transfer call, using the
						// chosen agent and group directly.
						ForwardIfNeeded(AgentID, GroupID, TicketNumber);
						Ticket.TransferTicket(TicketNumber, AgentID, GroupID, txtNote.Text, IsActive, IsPendingReply);
					}
				}
				else
				{
					if(AgentID == 0)
					{
						Ticket t;
						foreach(string ticket in BulkTickets)
						{
							t = Ticket.Get(ticket);
							int oldAgentId = t.AgentID;
							Ticket.TransferTicket_AutoAgent(ticket, GroupID, txtNote.Text, IsActive, IsPendingReply);
							t = Ticket.Get(ticket);
							// Only forward if agent changed and there is a new agent (not unassigned)
							if(oldAgentId != t.AgentID && t.AgentID != 0)
								ForwardIfNeeded(t.AgentID, t.GroupID, ticket);
						}
					}
					else
					{
						foreach(string ticket in BulkTickets)
						{
							ForwardIfNeeded(AgentID, GroupID, ticket);
							Ticket.TransferTicket(ticket, AgentID, GroupID, txtNote.Text, IsActive, IsPendingReply);
						}
					}
				}
				// Return to the tickets page
				string QueryString = Request.QueryString["mode"];
				string redirectURL = "frmTickets.aspx?mode=" + QueryString;
				Response.Redirect(redirectURL);
			}
		}
		/// <summary>
		/// Does nothing until a group is chosen; otherwise it locks the group list so the agent
		/// choices stay tied to that group.
		/// </summary>
		private void ShowAgentListButton_Click(object sender, System.EventArgs e)
		{
			if(TransferToList.SelectedIndex == -1 || TransferToList.SelectedValue == "")
			{
			}
			else
			{
				TransferToList.Enabled = false;
				TransferToAgentButton.Visible = true;
				TransferButton.Visible = false;
				HideAgentListButton.Visible = true;
				TransferToAgentList.Visible = true;
				ShowAgentListButton.Visible = false;
				TransferToAgentList.Items.Clear();
				Agent[] AgentInfos = Agent.GetAll( false );
				Array.Sort(AgentInfos);
				// The auto-assign item reuses the group value, which TransferToAgentButton_Click
				// parses as AgentID 0.
				TransferToAgentList.Items.Add(new ListItem(PageString("AutoAssign"), TransferToList.SelectedValue));
				foreach(Agent AgentInfo in AgentInfos)
				{
					// Memberships are loaded per agent; an agent is listed once for each relation
					// to the selected group, and inactive memberships get a label suffix.
					GroupAgentRelation[] GAB = GroupAgentRelation.GetByAgent(AgentInfo.AgentID);
					foreach(GroupAgentRelation gab in GAB)
					{
						if ("G" + gab.GroupID == TransferToList.SelectedValue)
						{
							string warning = "";
							if(!gab.IsActive)
							{
								warning += " " + PageString("Inactive");
							}

							TransferToAgentList.Items.Add(new ListItem(AgentInfo.FormattedNameRealFirst + warning , "G" + gab.GroupID + "_A" + AgentInfo.AgentID));
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns to group-only mode; the agent list keeps its items but is hidden, and the group
		/// list becomes editable again.
		/// </summary>
		private void HideAgentListButton_Click(object sender, System.EventArgs e)
		{
			TransferToAgentButton.Visible = false;
			TransferButton.Visible = true;
			HideAgentListButton.Visible = false;
			ShowAgentListButton.Visible = true;
			TransferToAgentList.Visible = false;
			TransferToList.Enabled = true;
		}
	}
}
