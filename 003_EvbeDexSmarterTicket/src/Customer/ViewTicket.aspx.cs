namespace EvbeDex.SmarterTicket.Customer {
	using System;
	using System.ComponentModel;
	using System.Data.Common;
	using System.Web;
	using System.Web.Mail;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.UserControls;
	using EvbeDex.Web.Controls;
	
	/// <summary>
	///		Summary description for ViewTicket.
	/// </summary>
	public partial class ViewTicket : CustomPage {
		
		#region Controls
		protected CustomPageTitle Custompagetitle1;
		protected SkinTextImageButton BackTextImageButton;
		protected EvbeDex.Web.Controls.AutoLabel TicketInformationLabel;
		protected EvbeDex.Web.Controls.AutoLabel EnterTicketNumberLabel;
		protected TextBox txtTicketNumber;
		protected EvbeDex.Web.Controls.AutoLabel EnterEmailLabel;
		protected TextBox txtEmailAddress;
		protected EvbeDex.Web.Controls.AutoLabel NoteLabel;
		protected EvbeDex.Web.Controls.AutoLabel NoteBodyLabel;
		protected Label MessageTitle;
		protected Literal StatusLiteral;
		protected DropDownList MessagesList;
		protected SkinTextImageButton ReplyButton;
		protected IconBarSeparator CloseButtonSep;
		protected SkinTextImageButton CloseButton;
		protected SkinTextImageButton BackToSearchButton;
		protected Label lblContent;
		protected CustomPageTitle Custompagetitle3;
		protected FreeTextBoxControls.FreeTextBox txtBody;
		protected TextBox txtBodyPlain;
		protected HtmlTable SearchTable;
		protected HtmlTable ViewTable;
		protected HtmlTableRow ComposeButtonRow;
		protected HtmlTable ReplyTable;
		protected HtmlTableRow Tr1;
		protected EvbeDex.Web.Controls.AutoLabel ChooseReplyLabel;
		protected SkinTextImageButton BackToViewTicket;
		protected SkinTextImageButton SendResponseButton;
		protected SkinTextImageButton DisplayTicketButton;
		protected AutoLabel FromLabel;
		protected DropDownList lstFrom;
		protected Label lblFrom;
		protected AutoLabel EncodingLabel;
		protected DropDownList TextEncodingDropDown;
		protected EvbeDex.Web.Controls.AutoLabel ToLabel;
		protected EvbeDex.Web.Controls.AutoLabel CcLabel;
		protected TextBox txtCC;
		protected AutoLabel BccLabel;
		protected TextBox txtBcc;
		protected AutoLabel SubjectLabel;
		protected Literal LastTicketNoteBox;
		protected HtmlTableRow trNotes;
		protected HtmlTableCell QuickLinksCell;
		protected HtmlTable QuickLinksTable;
		protected Label From;
		protected Label To;
		protected Label Subject;
		protected IconBarSeparator Iconbarseparator2;
		protected SkinImage SkinImage1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;
		protected HtmlTableRow trReply;
		#endregion // Controls

		/// <summary>
		/// Because no sign-in is required, later postbacks act on the ticket number kept in view
		/// state rather than on a user identity.
		/// </summary>
		public ViewTicket()	{
			//Have the base page setup the skin part
			base.SkinPart = "Standard";
			//This will cause the page to not attempt to authenticate a user.  Anyone can get to it.
			DontAuthenticate = true;
		}

		private void Page_Load(object sender, System.EventArgs e) {
			FreeTextBoxHelper.Setup(txtBody);
			SpellCheckHelper.SetupDictionaryControl(RapidSpellWebLauncher2);
			if (!IsPostBack) {
				SearchTable.Visible = true;	
				ViewTable.Visible = false;
				ReplyTable.Visible = false;
				InitTextBox();
				// The break mode follows the signed-in agent's setting only for a non-zero agent
				// ID. Any value other than "paragraph", including a missing setting, gives line
				// breaks.
				if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.AgentID != 0)
				{
					string fonttype = AgentSetting.GetSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode);
					if (fonttype == "paragraph")
					{
						txtBody.BreakMode = FreeTextBoxControls.BreakMode.Paragraph;
					}
					else
					{
						txtBody.BreakMode = FreeTextBoxControls.BreakMode.LineBreak;
					}
				}
				// The search fields are prefilled and the ticket is shown at once only when both
				// ticketnum and email arrive with the request. If either is missing, the search
				// table stays in view.
				string prevTicketNum = base.Request["ticketnum"];
				string prevEmail = base.Request["email"];
				if (prevTicketNum != null && prevEmail != null)
				{
					this.txtTicketNumber.Text = prevTicketNum;
					this.txtEmailAddress.Text = prevEmail;
					this.DisplayTicketButton_Click(null, null);
				}
				
			}
			
			// Page_Load runs before the button click handlers. On a postback this sees the
			// visibility left by the previous request, not changes made by this request's click.
			// The script clears its timer on the first tick, so focus is set once, 50 ms after
			// load.
			if (Global.Settings.UseNiceBox && ReplyTable.Visible) 
			{
				RegisterClientScriptBlock("focusarea", @"<script language=javascript>
<!--
var timerID = null;function SetFTBFocus() { clearInterval(timerID); FTB_API['txtBody'].Focus(); }
window.onload = function() { timerID = window.setInterval(SetFTBFocus, 50); }
//-->
</script>"); 
			}
		}
	
		
		/// <summary>
		/// InitializeComponent wires the button handlers and Page_Load. Without it, none of them
		/// run.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Windows Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.DisplayTicketButton.Click += new System.EventHandler(this.DisplayTicketButton_Click);
			this.ReplyButton.Click += new System.EventHandler(this.ReplyButton_Click);
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			this.BackToSearchButton.Click += new System.EventHandler(this.BackToSearchButton_Click);
			this.SendResponseButton.Click += new System.EventHandler(this.SendResponseButton_Click);
			this.BackToViewTicket.Click += new System.EventHandler(this.BackToViewTicket_Click);
			base.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			base.Title = "<font color=red>[BLANK RESOURCE]</font>";
			base.Load += new System.EventHandler(this.Page_Load);

		}
		
		/// <summary>
		/// Exactly one of the two editors stays visible, and the spell checker is pointed at it.
		/// The names "frmMain.txtBody" and "frmMain.txtBodyPlain" must match the rendered form and
		/// control IDs.
		/// </summary>
		private void InitTextBox() {
			if (Global.Settings.UseNiceBox) {
				txtBody.DownLevelCols = 80;
				txtBody.DownLevelRows = 14;
				txtBodyPlain.Visible = false;
				// This is left empty because the rich editor gets its focus from the script in
				// Page_Load.
				AutoFocusControl = "";
				RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBody";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.htmlRapidComponent;
				RapidSpellWebLauncher2.IgnoreXML = true;
			}
			else {
				AutoFocusControl = "txtBodyPlain";
				RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBodyPlain";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.htmlTextbox;
				RapidSpellWebLauncher2.IgnoreXML = false;
				txtBody.Visible = false;
				txtBodyPlain.Visible = true;
			}
		}
		
		/// <summary>
		/// This holds the ticket last displayed, so close and reply postbacks act on it. It is
		/// empty until a ticket has been loaded.
		/// </summary>
		protected string TicketNumber {
			get {
				object val = this.ViewState["___TicketNumber"]; 
				if (val != null) 
					return (string)val; 
				return string.Empty;
			}
			set {
				this.ViewState["___TicketNumber"] = value;
			}
		}

		/// <summary>
		/// This is false until LoadTicket has run in this page's view state.
		/// </summary>
		protected bool ShowTicket {
			get {
				object val = this.ViewState["___ShowTicket"];
				if (val == null)
					return false;
				return (bool)val;
			}
			set {
				this.ViewState["___ShowTicket"] = value;
			}
		}

		/// <summary>
		/// Both view state values are set before the content is built, so they hold even if
		/// building the content throws.
		/// </summary>
		private void LoadTicket(string ticketNumber) {
			// Set Viewstate
			ShowTicket = true;
			TicketNumber = ticketNumber;
			
			Ticket ticket = new Ticket();
			ticket.Load(ticketNumber);
			int messageCount;
			this.lblContent.Text = GetContent(ticketNumber, true, "", out messageCount);
		}

		private static string Encode(string text) {
			return HttpUtility.HtmlEncode(text);
		}
		private void CloseButton_Click(object sender, System.EventArgs e) {
			Ticket.CloseTicketNow(null, this.TicketNumber, false, false, true);
			DisplayTicketButton_Click(this, null);
			this.trNotes.Visible = true;
			this.LastTicketNoteBox.Text = GetPageResourceString("TicketHasBeenClosed");
		}

		private void BackToSearchButton_Click(object sender, System.EventArgs e) {
			SearchTable.Visible = true;	
			ViewTable.Visible = false;
			ReplyTable.Visible = false;
		}

		private void BackToViewTicket_Click(object sender, System.EventArgs e) {
			SearchTable.Visible = false;	
			ViewTable.Visible = true;
			ReplyTable.Visible = false;
			DisplayTicketButton_Click(this, null);
		}

		private void SendResponseButton_Click(object sender, System.EventArgs e) {
			// The ticket number comes from view state, so it is empty if no ticket was displayed
			// in this page.
			Ticket ticket = Ticket.Get(TicketNumber);
			Department dept = Department.GetByTicket(TicketNumber);
			Reply reply = new Reply();
			reply.AgentID = ticket.AgentID;
			reply.TicketNumber = ticket.TicketNumber;
			// Only the field matching the visible editor is filled.
			if (Global.Settings.UseNiceBox) {
				reply.BodyHtml = txtBody.Text;
			}
			else {
				reply.BodyText = txtBodyPlain.Text;
			}
			reply.ReceiveTime = System.DateTime.Now;
			reply.Subject = ticket.Subject;
			// The reply is recorded as coming from the ticket's original sender address and going
			// to the department, whatever was typed.
			reply.FromCustomer = true;
			reply.FromAddress = ticket.FromAddress;
			reply.ToCustomer = false;
			reply.ToAddress = dept.EmailAddress;
			reply.Save();
			// Now make sure the current agent is still allowed to 
			// view this ticket.  This must be done before opening the ticket
			// because the ticket may not be visible to the current agent when
			// it is closed.
			Agent agent = null;
			int agentId = 0;
			try 
			{
				agent = Agent.Get(ticket.AgentID);
			}
			catch {}
			// GroupAgentRelation is only consulted when an agent was found. A failed or empty
			// agent lookup goes straight to finding a replacement in the ticket's group.
			if (null == agent || 
					!(GroupAgentRelation.Get(ticket.AgentID, ticket.GroupID)).IsActive)
			{
				// This agent doesn't have access to the group anymore
				// Try to find a new agent in the group
				Agent availableAgent = AgentGroup.GetAvailableAgent(ticket.GroupID);
				if (null == availableAgent)
				{
					// No agents are effectively a member of the group, 
					// set the AgentID to 0 and keep the associations
					// so they are put back when an agent regains access
					// to the group
					agentId = 0;
				}
				else
				{
					agentId = availableAgent.AgentID;
				}
			}
			else
			{
				// The agent who is supposed to have the ticket is still able
				//	to view the ticket
				agentId = ticket.AgentID;
			}
			// Now figure out if the currently assigned agent is supposed to get the ticket
			//	or if a different one should be chosen

			if (agentId != ticket.AgentID)
			{
				// The originally assigned agent wasn't still member of the 
				// ticket's group or wasn't still allowed to view it.
				// re-assign the ticket
				Ticket.AssignTicket(ticket.TicketNumber, agentId, ticket.GroupID, Ticket.BoolOption.False, Ticket.BoolOption.False);
			}
			// else - the reassociation hasn't taken place

			Ticket.OpenTicketNow(ticket);
			// A failed forward is reported and swallowed. The saved reply, any reassignment and
			// the reopening all stand.
			try 
			{
				// An agentId of 0 means no agent in the group could take the ticket, so nothing is
				// forwarded.
				if (agentId != 0)
				{
                    // We only try to route if we're sure we know who should get it
					Agent toAgent = Agent.Get(agentId);
					if (toAgent != null && toAgent.ForwardingEnabled) 
					{
						// Create the Forwarded Email
						string body;
						MailFormat format;
						// The subject takes the form "[ticket number] original subject". The
						// sender's address is appended in brackets when the mail is sent.
						string subject = String.Format(@"[{0}] {1}", reply.TicketNumber, reply.Subject);
					
						// Format
						if (reply.BodyHtml.Trim().Length > 0) 
						{
							// This branch is taken only when BodyHtml has non-whitespace content.
							// The plain box fills only BodyText, so those replies take the text
							// branch.
							body = reply.BodyHtml;
							format =  MailFormat.Html;
							body = MailHelper.AppendForwardSuffixToHtmlBody(body, reply.TicketNumber);
						}
						else 
						{
							body = reply.BodyText;
							format =  MailFormat.Text;
							body = MailHelper.AppendForwardSuffixToTextBody(body, reply.TicketNumber);
						
						}
					
						// Send it
						MailHelper.SendDepartmentMail(dept, toAgent.ForwardingAddress, String.Empty, String.Empty, subject + " from (" + reply.FromAddress + ")", body, format);

						// Complete
						TicketLog.AddEntry(reply.TicketNumber, "forward sent", "Send forward to " + HttpUtility.HtmlEncode(toAgent.ForwardingAddress));					
					}
				}
			}
			catch (Exception exc)
			{
				ProblemHandler.ReportProblem(exc, "Failed to forward a ticket to an agent's external mail account", true, true);
			}
			
			this.txtBodyPlain.Text = this.txtBody.Text = String.Empty;
			SearchTable.Visible = false;	
			ViewTable.Visible = true;
			ReplyTable.Visible = false;
			
			DisplayTicketButton_Click(sender, e);
			this.trNotes.Visible = true;
			this.LastTicketNoteBox.Text = GetPageResourceString("ReplyHasBeenSent");
            
            // The request ends with a redirect to the default page.
            Response.Redirect("../Default.aspx");
		}
	}
}
