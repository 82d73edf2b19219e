/*
 * Shows one ticket to an agent and applies ticket actions requested in the query string. Page_Load
 * registers client script for the delete confirmation text and the ticket number, and it rebuilds
 * the status menu. Only on the first request does it run DoActionIfPassed, which can close,
 * reopen, pin, reprioritise or delete the ticket, and some of those actions redirect away.
 * LoadTicket(bool) then fills the title, the content, the latest transfer note and the
 * related-links bar for the ticket number held in ViewState. Button handlers change the ticket or
 * the view state and then reload or redirect.
 */
namespace EvbeDex.SmarterTicket {
	using System;
	using System.ComponentModel;
	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using System.Web.Mail;
	using System.Web;
	using EvbeDex.Web;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using EvbeDex.SmarterTicket.Skins._controls;
	using EvbeDex.Common.Text;
	using System.Text;

	public partial class frmViewTicket : CustomPage {
		protected LinkButton				btnShowFullHistory;
		protected Label						lblAltMenu;
		protected HtmlTableRow				trNotes;
		protected Label						lblDeleted;
		protected HtmlTableRow				trDeleted;
		protected HtmlTableRow				trShowTicket;
		protected Label						lblDelTickNum;
		protected Label						lblDelSubject;
		protected Label						lblDelSentFrom;
		protected Label						lblDelConfirm;
		protected LinkButton				btnDelTicketApproval;
		protected LinkButton				btnDelTicketCancel;
		protected HtmlTableRow				trDelTickets;
		protected Label						MessageTitle;
		protected HtmlTableCell				NextPrevCell;
		protected DropDownList				MessagesList;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator6;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator2;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator3;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator4;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator1;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator5;
		protected global::EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackTextImageButton;
		protected Label TipTextLabel;
		protected HtmlTableRow TipTextRow;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton DeleteImageButton;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton TakeOwnershipButton;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton ReplyButton;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton TransferButton;
		protected Label lblContent;
		protected System.Web.UI.WebControls.Literal LastTicketNoteBox;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator7;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton PrintImageButton;
		protected EvbeDex.Web.Controls.AutoLabel		TicketNumberLabel;
		protected EvbeDex.Web.Controls.AutoLabel		SubjectLabel;
		protected EvbeDex.Web.Controls.AutoLabel		SentFromLabel;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackToTicketsButton;
		protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator BackToTicketsButtonSep;
		protected HtmlTableRow trQuickLinks;
		protected System.Web.UI.WebControls.Literal QuickLinkBox;
		protected HtmlTableCell QuickLinksCell;
		protected HtmlTable QuickLinksTable;
		protected System.Web.UI.WebControls.Literal	StatusLiteral;

		protected global::EvbeDex.SmarterTicket.Skins._controls.ButtonBarMenu		StatusMenuControl;
		
		/// <summary>
		/// Backed by ViewState, so the flag survives postbacks; it reads false until it is set.
		/// </summary>
		protected bool NoteCounted {
			get {
				object bob = ViewState["___NoteCounted"];
				return ((bob != null) && (bool) bob);
			}
			set { ViewState["___NoteCounted"] = value; }
		}

		protected bool ResolutionCounted {
			get {
				object bob = ViewState["___ResolutionCounted"];
				return ((bob != null) && (bool) bob);
			}
			set { ViewState["___ResolutionCounted"] = value; }
		}
		
		/// <summary>
		/// Unlike the other flags, this one reads true when unset. btnShowFullHistory_Click sets it
		/// to false.
		/// </summary>
		protected bool FirstOnly {
			get {
				object bob = ViewState["___FirstOnly"];
				return ((bob == null) || ((bool) bob));
			}
			set { ViewState["___FirstOnly"] = value; }
		}
		
		/// <summary>
		/// Reads an empty string until a value is stored in ViewState.
		/// </summary>
		protected string TicketNumber {
			get {
				object bob = ViewState["___TicketNumber"];
				return (bob == null) ? string.Empty : (string) bob;
			}
			set { ViewState["___TicketNumber"] = value; }
		}
		
		public frmViewTicket() {
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e) {
            // CRLF and double quotes are escaped so the resource text stays inside the JavaScript
            // string literal.
            RegisterClientScriptBlock("DeleteMessage", string.Format(@"<script language=javascript>
<!--
var DeleteConfirmation = ""{0}"";
//-->
</script>", PageString("DeleteConfirmation").Replace("\r\n", "\\r\\n").Replace("\"", "\\\"")));
            // Returning false cancels the postback, so printing happens only in the browser.
            PrintImageButton.Attributes["onClick"] = "javascript:void print_iframe('contentframe'); return false;";
			// The query value goes through JsStringContent, so only letters, digits, space, '-',
			// '_' and '.' appear literally inside the script string.
			Page.RegisterClientScriptBlock("setticket", "<script language=javascript>\r\n<!--\r\nvar Ticket = \"" + JsStringContent(Request.QueryString["ticketnum"]) + "\";\r\n//-->\r\n</script>");
			MENU_Functions.BuildTicketStatusButtonMenu(StatusMenuControl.TheMenu, this, "frmViewTicket.aspx?mode=" + Request.QueryString["mode"]);
			// Running the action only on the first request stops a postback from repeating it.
			if (!IsPostBack) {
				BackTextImageButton.NavigateURL = "frmTickets.aspx?mode=" + Request.QueryString["mode"];
				DoActionIfPassed();
			}
			LoadTicket();
		}

		/// <summary>
		/// Does nothing when ticketnum is absent or when the action matches none of the known
		/// values.
		/// </summary>
		private void DoActionIfPassed() {
			string ticketnum = Request.QueryString["ticketnum"];
			string queue = Request.QueryString["mode"];

			if (ticketnum != null) {
				string action = Request.QueryString["action"];
				
				// Response.Redirect(string) ends the response, so for close and delete the page
				// never reaches LoadTicket.
				if (action == "close") {
					Ticket.CloseTicketNow(UserHelper.CurrentAgent, ticketnum, false);
					
					if (Global.Settings.SendOnManualClose)
						MailHelper.SendClosingEmail(ticketnum);
					
					Response.Redirect("frmTickets.aspx?mode=" + queue);
					return;
				} else if (action == "open") {
					Ticket.OpenTicketNow(ticketnum);
				} else if (action == "setwaitingtrue") {
					// The ticket is opened first and then set to waiting.
					Ticket.OpenTicketNow(ticketnum);
					Ticket.SetToWaitNow(ticketnum, false);
				} else if (action == "setwaitingfalse") {
					Ticket.OpenTicketNow(ticketnum);
				} else if (action == "pinon") {
					// The pin actions load the ticket, change one flag and save it.
					Ticket t = (Ticket) TicketBase.Get(ticketnum);
					t.IsPinned = true;
					t.Save();
				} else if (action == "pinoff") {
					Ticket t = (Ticket) TicketBase.Get(ticketnum);
					t.IsPinned = false;
					t.Save();
				} else if (action == "p25" || action == "p50" || action == "p75" || action == "p100") {
					Ticket t = (Ticket) TicketBase.Get(ticketnum);
					t.PriorityLevel = int.Parse(action.Substring(1)); // cut off the 'p' and so '25', '50', '75', or '100' remains
					t.Save();
				} else if (action == "delete") {
					DeletionHelper.DeleteTicket(ticketnum, UserHelper.CurrentAgent.AgentID);

					Response.Redirect("frmTickets.aspx?mode=" + queue);	
				}
			}
		}
		
		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
            TakeOwnershipButton.Click += new EventHandler(TakeOwnershipButton_Click);
            btnShowFullHistory.Click += new EventHandler(btnShowFullHistory_Click);
			TipText = "<font color=red>[BLANK RESOURCE]</font>";
			Title = "<font color=red>[BLANK RESOURCE]</font>";
			Load += new EventHandler(Page_Load);
		}
		#endregion
		
		/// <summary>
		/// The ticket is loaded by the ViewState ticket number. firstOnly is passed straight to
		/// GetContent, and the loaded ticket is returned to the caller.
		/// </summary>
		private Ticket LoadTicket(bool firstOnly)
		{
			string TheHistory = PageString("History");
			string TheNotes = PageString("Notes");
			string TheResolutions = PageString("Resolutions");
			string TheTransferNotes = PageString("TransferNotes");
			bool foundTransferNote = false;
			
			//ticket details and info
			Ticket TheTicket = new Ticket();
			TheTicket.Load(TicketNumber);
			MessageTitle.Text = string.Format(PageString("TicketTitle"), TheTicket.TicketNumber);

			int totalCount;
			this.lblContent.Text = GetContent(TicketNumber, firstOnly, "", out totalCount);
			
			TicketLog[] transferStrings = TicketLog.GetByTicket(TicketNumber);
			
			// for each transfer
			this.QuickLinksCell.Attributes["class"] = "innerpagedatagridareabottomborderwhite";
			this.QuickLinksTable.Attributes["class"] = "settingscontentminibar";
			// Each transfer note that is not blank overwrites LastTicketNoteBox, so the last one
			// in the array is shown. The quick-link label is bolded only once.
			foreach (TicketLog tl in transferStrings) {
				if (tl.Transfer_Note.Trim().Length > 0) {
					string agName = System.String.Empty;
					// If the agent lookup throws, the name stays empty and the " - " prefix is
					// left off.
					try {
						Agent ag = AgentBase.Get(tl.Transfer_FromAgentID);
						agName = ag.FormattedNameRealFirst;
					} catch (Exception) {}
					if (agName.Length > 0)
						agName = " - " + agName;
					// The note and the agent name are HTML-encoded before going into the resource
					// format string.
					this.LastTicketNoteBox.Text = "<br>" + System.String.Format(PageString("LastTransferNote"), HttpUtility.HtmlEncode(tl.Transfer_Note.Trim()), HttpUtility.HtmlEncode(agName), this.ShortDateTimeString(tl.DateTime));
					this.QuickLinksCell.Attributes["class"] = "innerpagedatagridareabottomborder";
					this.QuickLinksTable.Attributes["class"] = "settingscontenthilight";
					if (!foundTransferNote) {
						TheTransferNotes = "<b>" + TheTransferNotes + "</b>";
						foundTransferNote = true;
					}
				}
			}
			
			// add a quicklink for Notes and Resolutions if one exists
			bool NotesExist = false;
			bool ResolutionsExist = false;
			// A lookup that throws counts as "no note"; the same holds for resolutions below.
			try {
				TicketNote tkts = TicketNoteBase.Get(TicketNumber);
				if (tkts.NoteText.Trim().Length > 0)
					NotesExist = true;
			} catch (Exception) {}
			try {
				TicketResolution tkts = TicketResolutionBase.Get(TicketNumber);
				if (tkts.ResolutionText.Trim().Length > 0)		
					ResolutionsExist = true;
			} catch (Exception) {}
			if (NotesExist || ResolutionsExist) {
				if (NotesExist) 
					TheNotes = "<b>" + TheNotes + "</b>";
				if (ResolutionsExist) 
					TheResolutions = "<b>" + TheResolutions + "</b>";
				this.QuickLinksCell.Attributes["class"] = "innerpagedatagridareabottomborder";
				this.QuickLinksTable.Attributes["class"] = "settingscontenthilight";
			}

			// When no address can be parsed, the customer link text switches to the
			// similar-tickets resource.
			string strEmail = EmailParser.GetEmailAddressNoEx(TheTicket.FromAddress);
			string strLinkText = PageString("ShowCustomerTickets");
			if (strEmail == null || strEmail.Trim().Length == 0)
				strLinkText = PageString("SimilarTickets");
			// Argument {4} is the ticket number passed to each sidebar script call; {1}, {2}, {3}
			// and {5} are the link labels, which may be bolded.
			QuickLinkBox.Text = string.Format("{0}: [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenNotes('{4}')\">{2}</a>]   [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenResolutions('{4}')\">{3}</a>]   [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenHistory('{4}')\">{1}</a>]   [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenTransferNotes('{4}')\">{5}</a>] ", PageString("RelatedLinks"), TheHistory, TheNotes, TheResolutions, TicketNumber, TheTransferNotes);
			// HttpUtility.UrlEncode returns null for null input, and string.Format turns that into
			// an empty email parameter.
			QuickLinkBox.Text += string.Format("  [<a class=quickbarlink target=_blank href=\"frmTickets.aspx?mode=esearch&sort=ElapsedTimeSeconds&email={0}\">{1}</a>] ", HttpUtility.UrlEncode(strEmail), strLinkText);
			// Substring starts at the '@', so the domain search value keeps the '@' followed by
			// the domain part.
			if (strEmail != null && strEmail.Length > 0 && strEmail.IndexOf("@") != -1) {
				try {
					QuickLinkBox.Text	+= string.Format("  [<a class=quickbarlink target=_blank href=\"frmTickets.aspx?mode=esearch&sort=ElapsedTimeSeconds&email={0}\">{1}</a>] ", HttpUtility.UrlEncode(strEmail.Substring(strEmail.IndexOf("@"))), PageString("ShowDomainsTickets"));
				} 
				catch {}
			}
			
			return TheTicket;
		}
		/// <summary>
		/// Clears the first-only flag, hides the button and reloads the content with the flag now
		/// false.
		/// </summary>
		private void btnShowFullHistory_Click(object sender, System.EventArgs e) {
			FirstOnly = false;
			btnShowFullHistory.Visible = false;
			LoadTicket();
		}
		/// <summary>
		/// Swaps the ticket row for the deleted-summary row; subject and sender are HTML-encoded
		/// before display.
		/// </summary>
		private void ShowDeleted(Ticket tkt) {
			trDeleted.Visible = true;
			trShowTicket.Visible = false;
			lblDelTickNum.Text = tkt.TicketNumber;
			lblDelSubject.Text = HttpUtility.HtmlEncode(tkt.DecodedSubject);
			lblDelSentFrom.Text = HttpUtility.HtmlEncode(tkt.FromAddress);
			Agent agDelete = AgentBase.Get(tkt.DeletedAgentID);
			lblDeleted.Text = string.Format(PageString("TicketDeletedSummary"), tkt.DeletedDate, agDelete.UserName, agDelete.RealName);
		}
		/// <summary>
		/// After deleting, the frompage query value picks the list page to return to; any other
		/// value goes back to this page for the same ticket.
		/// </summary>
		private void btnDelTicketApproval_Click(object sender, System.EventArgs e) {
			DeletionHelper.DeleteTicket(TicketNumber, UserHelper.CurrentAgent.AgentID, false, false);
			
			string frompage = Request.QueryString["frompage"];
			string tmpUrl = "frmViewTicket.aspx?ticketnum=" + TicketNumber;
			if (frompage == "mytickets") 
				tmpUrl = WebPath.VirtualAppPath + "Agent/frmTickets.aspx";
			else if (frompage == "queue") 
				tmpUrl = WebPath.VirtualAppPath + "Agent/frmSearchTickets.aspx?queueonly=true";
			else if (frompage == "search") 
				tmpUrl = WebPath.VirtualAppPath + "Agent/frmSearchTickets.aspx";
			
			Response.Redirect(tmpUrl);
		}

        /// <summary>
        /// Transfers the ticket to the current agent while keeping its group, then shows Reply in
        /// place of Take Ownership.
        /// </summary>
        private void TakeOwnershipButton_Click(object sender, EventArgs e)
        {
            Ticket tkt = TicketBase.Get(TicketNumber);
            Ticket.TransferTicket(TicketNumber, UserHelper.CurrentAgent.AgentID, tkt.GroupID, string.Format("Ownership taken by {0}", UserHelper.CurrentAgent.FormattedNameRealFirst), false);
            ReplyButton.Visible = true;
            TakeOwnershipButton.Visible = false;
        }
        private static string JsStringContent(string s) {
			if (s == null)
				return string.Empty;
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s) {
				if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' || c == '.')
					sb.Append(c);
				else
					sb.AppendFormat("\\u{0:x4}", (int) c);
			}
			return sb.ToString();
		}
        /// <summary>
        /// Joins the short date and the short time with a space, both in the current culture.
        /// </summary>
        private string ShortDateTimeString(DateTime dt) {
			return dt.ToShortDateString() + " " + dt.ToShortTimeString();
		}
		
		/// <summary>
		/// Works like the "close" query action, but uses the ticket number from ViewState.
		/// </summary>
		private void CloseButton_Click(object sender, EventArgs e) {
			Ticket.CloseTicketNow(UserHelper.CurrentAgent, TicketNumber, false);
					
			if (Global.Settings.SendOnManualClose) 
				MailHelper.SendClosingEmail(TicketNumber);
					
			Response.Redirect("frmTickets.aspx?mode=" + Request.QueryString["mode"]);
		}
	}
}
