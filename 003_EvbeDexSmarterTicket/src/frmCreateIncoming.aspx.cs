/*
 * Lets a visitor or a logged-in agent create a new ticket from the web. A visitor picks a
 * customer-visible department; the ticket goes to that department's front-line group and any
 * available agent. A logged-in agent can instead send it to one of their own groups and becomes
 * its assignee. Global.Settings.UseNiceBox chooses between the rich editor and a plain text box,
 * which in turn sets the focus script, the spell-checker target and how the body is stored. The
 * send handler validates the input and saves a Ticket with its first Reply. It then assigns the
 * ticket and records its original group. Finally it forwards the mail and sends an autoresponse,
 * each in its own try block, and swaps the button bar to links for viewing the result.
 */
using System;
using System.Web;
using System.Web.Mail;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket
{
	public class frmCreateIncoming : CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected EvbeDex.Web.Controls.AutoRadioButton rbAutoAssign;
		protected System.Web.UI.WebControls.DropDownList lstDepartments;
		protected EvbeDex.Web.Controls.AutoRadioButton rbSendToMe;
		protected System.Web.UI.WebControls.DropDownList lstGroups;
		protected System.Web.UI.WebControls.TextBox EmailAddress;
		protected System.Web.UI.WebControls.TextBox Subject;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected System.Web.UI.HtmlControls.HtmlTable MainTable;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SendImagebutton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator ViewTicketImageButtonSep;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton ViewTicketImageButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator MyTicketsImageButtonSep;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton MyTicketsImageButton;
		protected EvbeDex.Web.Controls.AutoLabel SendTicketToLabel;
		protected EvbeDex.Web.Controls.AutoLabel YourEmailLabel;
		protected EvbeDex.Web.Controls.AutoLabel CustomerEmailLabel;
		protected EvbeDex.Web.Controls.AutoLabel SubjectLabel;
		protected FreeTextBoxControls.FreeTextBox txtBody;
		protected System.Web.UI.WebControls.TextBox txtBodyPlain;
		protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator2;
		protected EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected System.Web.UI.HtmlControls.HtmlTableRow trManualAssign;
		public frmCreateIncoming()
		{
			SkinPart = "Standard";
		}

		#region Web Form Designer generated code

		private void Page_Load(object sender, System.EventArgs e)
		{
			FreeTextBoxHelper.Setup(txtBody);

			if (Global.Settings.UseNiceBox)
				SendImagebutton.NavigateURL = "javascript:DoSend()";
			else
				SendImagebutton.NavigateURL = "";

			// Setup spell check
			SpellCheckHelper.SetupDictionaryControl(RapidSpellWebLauncher2);

			// Put user code to initialize the page here
			if (!IsPostBack)
			{
				MainTable.Visible = true;
				// The placeholder has an empty value, which the send handler treats as "no
				// department chosen".
				lstDepartments.Items.Add( new ListItem(GlobalString("@chooseone_listitem"), "" ));
				Department[] depts = Department.GetAll(false);
				foreach( Department dept in depts )
				{
					// Only departments that are visible to customers and have a nonzero front-line
					// group are offered, since auto-assign routes to FrontLineGroupID.
					if (dept.VisibleToCustomers && dept.FrontLineGroupID != 0)
						lstDepartments.Items.Add( new ListItem(dept.DepartmentName, dept.DepartmentID.ToString() ));
				}
				// A count of 1 means only the placeholder was added: the form is hidden and the
				// no-recipients message is shown.
				if (lstDepartments.Items.Count <= 1)
				{
					MainTable.Visible = false;
					ResultFailure = PageString("NoRecipients");
				}

				// The editor break mode follows the agent's HTMLBreakMode setting. "paragraph"
				// gives paragraphs; any other value gives line breaks.
				if (UserHelper.CurrentAgent != null && ((Agent)UserHelper.CurrentAgent).AgentID != 0)
				{
					string s = AgentSetting.GetSetting(((Agent)UserHelper.CurrentAgent).AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode);
					if (s == "paragraph")
						txtBody.BreakMode = FreeTextBoxControls.BreakMode.Paragraph;
					else
						txtBody.BreakMode = FreeTextBoxControls.BreakMode.LineBreak;
				}
					
				InitTextBox();

				// Visitors get the customer layout; agents get the assignment controls, unless
				// they have no groups.
				if (UserHelper.CurrentAgent != null)
					ShowInfo(((Agent) UserHelper.CurrentAgent).AgentID);
				else
					ShowInfo();
			}
		}

		private void InitTextBox()
		{
			if (Global.Settings.UseNiceBox)
			{
				// On the rich-editor path the plain box is hidden. The script starts a 50 ms
				// interval on load and clears it on the first tick, so editor focus is set once
				// after the page loads.
				this.txtBody.DownLevelCols = 80;
				this.txtBody.DownLevelRows = 14;
				this.txtBodyPlain.Visible = false;
				this.AutoFocusControl = "";
				// Set focus to body text area
				string strScript = "<script language=javascript>\r\n<!--\r\n"
					+ "var timerID = null;" 
					+ "function SetFTBFocus() { clearInterval(timerID); "
					+ "FTB_API['txtBody'].Focus(); }\r\n"
					+ "window.onload = function() { timerID = "
					+ "window.setInterval(SetFTBFocus, 50); }\r\n"
					+ "//-->\r\n"
					+ "</script>";
				this.RegisterClientScriptBlock("focusarea", strScript); 

				// The spell checker is pointed at the control that is visible. IgnoreXML is on for
				// the HTML editor and off for the plain box.
				this.RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBody";
				this.RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.FreeTextBox;
				this.RapidSpellWebLauncher2.IgnoreXML = true;
				// Skips the plain-text setup below.
				return;
			}
			this.AutoFocusControl = "txtBodyPlain";
			this.RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBodyPlain";
			this.RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.ASPTextBox;
			this.RapidSpellWebLauncher2.IgnoreXML = false;
			this.txtBody.Visible = false;
			this.txtBodyPlain.Visible = true;
		}
		protected override void OnInit(EventArgs e)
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
			this.SendImagebutton.Click+=new EventHandler(SendImagebutton_Click);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.frmCreateIncoming_PreRender);
		}
		#endregion

		private void ShowInfo()
		{
			ShowInfo(0);
		}

		private void ShowInfo(int agentId)
		{
			// Customer mode. The assignment controls are hidden and rbAutoAssign is checked, so
			// the send handler always routes by department. The address field is labelled as the
			// submitter's own.
			if (agentId == 0)
			{
				rbAutoAssign.Visible = false;
				rbSendToMe.Visible = false;
				lstGroups.Visible = false;
				rbAutoAssign.Checked = true;
				trManualAssign.Visible = false;
				YourEmailLabel.Visible = true;
				CustomerEmailLabel.Visible = false;
			}
			else
			{
				// Agent mode. The address field is labelled as the customer's, and the group list
				// is filled from the agent's memberships.
				rbAutoAssign.Visible = true;
				rbSendToMe.Visible = true;
				lstGroups.Visible = true;
				trManualAssign.Visible = true;
				YourEmailLabel.Visible = false;
				CustomerEmailLabel.Visible = true;
				PopulateGroups(agentId);
			}
		}

		private void PopulateGroups(int agentId)
		{
			// Add only the agent's groups.  (Their full names include the dept)
			lstGroups.Items.Clear();
			// Each entry reads "Department / Group" with the group ID as its value; for example,
			// "Sales / Tier 1".
			foreach (AgentGroup agentsGroup in AgentGroup.GetByAgent(agentId))
			{
				Department dept = Department.GetByGroupId(agentsGroup.GroupID);
				lstGroups.Items.Add(new ListItem(string.Format("{0} / {1}", dept.DepartmentName, agentsGroup.GroupName), agentsGroup.GroupID.ToString()));
			}
			// An agent with no groups falls back to customer mode, hiding the manual assignment
			// row.
			if (lstGroups.Items.Count == 0)
			{
				ShowInfo(0);
				return;
			}

			// The placeholder's value "0" is rejected by validation when send-to-me is checked.
			lstGroups.Items.Insert(0, new ListItem(GlobalString("@chooseone_listitem"), "0"));
			// Two items means the placeholder plus one group. That group is pre-selected and the
			// list is hidden. With more groups the placeholder stays selected and a colon is
			// appended to the radio text.
			if (lstGroups.Items.Count == 2)
			{
				// Don't show if they only have 1 group
				lstGroups.SelectedIndex = 1;
				lstGroups.Visible = false;
			}
			else
			{
				lstGroups.SelectedIndex = 0;
				rbSendToMe.Text += ":";
			}
		}

		private string NewTicketNumber
		{
			get
			{
				// Kept in ViewState so it survives postbacks; it reads as an empty string until a
				// ticket is sent.
				object o = ViewState["___NewTicketNumber"];
				if (o != null)
					return (string)o; 
				return string.Empty;
			}
			set
			{
				ViewState["___NewTicketNumber"] = value; 
			}
		}

		private void frmCreateIncoming_PreRender(object sender, System.EventArgs e)
		{
			// PreRender runs after the click handler, so the separators reflect the button
			// visibility that a successful send has just set.
			ViewTicketImageButtonSep.Visible = ViewTicketImageButton.Visible && SendImagebutton.Visible;
			MyTicketsImageButtonSep.Visible = MyTicketsImageButton.Visible;
		}

		private void SendImagebutton_Click(object sender, System.EventArgs e)
		{
			// Trimmed values are written back, so the checks and the saved ticket use the same
			// text. Checks run in the order recipient, address, subject, body; the first failure
			// sets ResultFailure and stops. In the recipient test, && binds tighter than ||.
			EmailAddress.Text = EmailAddress.Text.Trim();
			Subject.Text = Subject.Text.Trim();
			// validate it
			if ( 
				( lstDepartments.SelectedValue.Length == 0 || lstDepartments.SelectedValue == "0")
				&& rbAutoAssign.Checked
				|| 
				(rbSendToMe.Checked && (lstGroups.SelectedValue == "0"
				|| lstGroups.SelectedValue.Length == 0))
				)
			{
				// You must choose a recipient.
				ResultFailure = PageString("ErrorChooseRecipient");
				return;
			}			
			if (EmailAddress.Text.Length == 0)
			{
				// You must enter a valid e-mail address
				ResultFailure = PageString("ErrorEmailInvalid");
				return;
			}
			if (Subject.Text.Length == 0)
			{
				// You must enter a subject
				this.ResultFailure = PageString("ErrorSubjectRequired");
				return;
			}
			// Only the editor that is active is checked for an empty body.
			if (Global.Settings.UseNiceBox)
			{
				if (txtBody.Text.Trim().Length == 0)
				{
					// You must enter a Message text.
					this.ResultFailure = GetPageResourceString("ErrorMessage");
					return;
				}
			}
			else if (txtBodyPlain.Text.Trim().Length == 0)
			{
				// You must enter a Message text.
				this.ResultFailure = GetPageResourceString("ErrorMessage");
				return;
			}
			Department department=null;
			int groupId = 0;
			int agentId = 0;
			// First, figure out the appropriate group & dept
			if (rbAutoAssign.Checked)
			{
				// Auto-assign uses the chosen department's front-line group. If GetAvailableAgent
				// returns null, agentId stays 0.
				department = DepartmentBase.Get(Convert.ToInt32(lstDepartments.SelectedValue));
				groupId = department.FrontLineGroupID;
				Agent frontAgent = AgentGroup.GetAvailableAgent(groupId);
				if (frontAgent != null)
					agentId = frontAgent.AgentID;
			}
			else
			{
				// Manual assignment uses the selected group with the current agent as assignee,
				// and takes the department from that group.
				groupId = int.Parse(lstGroups.SelectedValue);
				agentId = ((Agent) UserHelper.CurrentAgent).AgentID;
				department = Department.GetByGroupId(groupId);
			}

			Ticket ticket = new Ticket();
			ticket.OpenDate = DateTime.Now;
			// The ticket number is generated from the open date; the reply reuses it below.
			ticket.TicketNumber = Ticket.GenerateTicketNumber(ticket.OpenDate);
			ticket.Subject = Subject.Text.Trim();
			ticket.IsOpen = true;
			ticket.FromAddress = EmailAddress.Text;


			Reply reply = new Reply();
			reply.AgentID = agentId;
			string bodyhtml;
			if (Global.Settings.UseNiceBox)
			{
				bodyhtml = txtBody.Text.Trim();
				// When this exact FONT/HR markup is present, the closing </font> is inserted just
				// before it. Otherwise </font> is appended after the whole body. The text from
				// GetDivBlock is prefixed in both cases.
				int position = bodyhtml.IndexOf("<FONT face=\"Tahoma, Arial, Sans-Serif\" size=2>\r\n<HR align=center width=\"100%\" SIZE=2>");
				if (position != -1)
					bodyhtml = DefaultFTBStyleSheet.GetDivBlock() + bodyhtml.Insert(position, "</font>");
				else
					bodyhtml = DefaultFTBStyleSheet.GetDivBlock() + txtBody.Text.Trim() + "</font>";

				reply.BodyHtml = bodyhtml;
				// The plain-text body is derived from the final HTML.
				reply.BodyText = HtmlConverter.HtmlToPlainText(bodyhtml);
			}
			else
			{
				// The plain box is HTML-encoded and each CRLF becomes <br>, so "a<b\r\nc" is
				// stored as "a&lt;b<br>\r\nc".
				reply.BodyHtml = HttpUtility.HtmlEncode(txtBodyPlain.Text.Trim()).Replace("\r\n", "<br>\r\n");
				reply.BodyText = txtBodyPlain.Text.Trim();
			}
			
			reply.ReceiveTime = ticket.OpenDate;
			reply.Subject = Subject.Text.Trim();
			reply.FromCustomer = true;
			reply.FromAddress = EmailAddress.Text;
			// The raw content is the plain body, limited by DB_MaxRawContentSizeKB.
			reply.SetFullMimeDecodedWithLimit(reply.BodyText, Global.Settings.DB_MaxRawContentSizeKB);
			reply.ToAddress = department.EmailAddress;
			reply.ToCustomer = false;
			reply.InitialFromCustomer = true;
			reply.TicketNumber = ticket.TicketNumber;
			// The ticket is saved before its reply; both carry the same TicketNumber.
			ticket.Save();
			reply.Save();
			
			Ticket.AssignTicket(ticket.TicketNumber, agentId, groupId, Ticket.BoolOption.Leave, Ticket.BoolOption.Leave);
			// The ticket is reloaded so the object holds what AssignTicket stored before
			// OriginalGroupID is set and saved again.
			ticket.Load(ticket.TicketNumber);
			// Set the original group assignment so that it is known where this ticket
			// originated historically
			ticket.OriginalGroupID = groupId;
			ticket.Save();

			// Forward any new incoming customer ticket e-mails
			try
			{
				// Forwarding happens only when an agent was assigned and has it enabled. The
				// subject looks like "[number] subject from address". The HTML body is used when
				// it is non-empty, otherwise the text body.
				if (agentId != 0)
				{
					Agent agent = Agent.Get(agentId);
					if (agent != null && agent.ForwardingEnabled)
					{
						string ForwardingSub = string.Format("[{0}] {1}",reply.TicketNumber, reply.Subject);
						string ForwardingBody;
						MailFormat ForwardingMailFormat;
						if (reply.BodyHtml.Trim().Length != 0)
						{
							ForwardingBody = reply.BodyHtml;
							ForwardingMailFormat = MailFormat.Html;
							ForwardingBody = MailHelper.AppendForwardSuffixToHtmlBody(ForwardingBody + "<br />", reply.TicketNumber);
						}
						else
						{
							ForwardingBody = reply.BodyText;
							ForwardingMailFormat = MailFormat.Text;
							ForwardingBody = MailHelper.AppendForwardSuffixToTextBody(ForwardingBody, reply.TicketNumber);
						}
						MailHelper.SendDepartmentMail(department , agent.ForwardingAddress, string.Empty, string.Empty, ForwardingSub + " from " + reply.FromAddress, ForwardingBody, ForwardingMailFormat);
						TicketLog.AddEntry(reply.TicketNumber, "forward sent", "Send forward to " + HttpUtility.HtmlEncode(agent.ForwardingAddress));
					}
				}
			}
			catch (Exception exc)
			{
				// The failure is reported rather than rethrown, so the ticket still counts as
				// created and the autoresponse still runs.
				ProblemHandler.ReportProblem(exc, "Failed to forward a ticket to an agent's external mail account", true, true);
			}

			// Send autoresponse
			try
			{
				// Skipped for departments marked DontAutorespond. A failure here is reported and
				// does not stop the success display.
				if (! department.DontAutorespond)
					MailHelper.SendAutoResponse(department, reply.TicketNumber, EmailAddress.Text, Subject.Text);
			}
			catch (Exception exc)
			{
				ProblemHandler.ReportProblem(exc, "Failed to send autoresponse mail for a customer submitted ticket (" + ticket.TicketNumber + ")", true, true);
			}
			
			// Switches to the post-send state: the send button is hidden, and links to the new
			// ticket and to the ticket list are shown.
			this.NewTicketNumber = reply.TicketNumber;
			ResultSuccess = string.Format(PageString("Success"), reply.TicketNumber);
			SendImagebutton.Visible = false;
			ViewTicketImageButton.Visible = true;
			ViewTicketImageButton.NavigateURL = "frmViewTicket.aspx?ticketnum=" + this.NewTicketNumber;
			MyTicketsImageButton.Visible = true;
			MyTicketsImageButton.NavigateURL = "frmTickets.aspx";
			Iconbarseparator2.Visible = false;
			SkinImage1.Visible = false;
			Globalizedlabel6.Visible = false;
		}
	}
}
