/*
 * Lets a visitor get an email listing the tickets sent from an address they type in. The button
 * handler looks up the tickets for that address and builds a plain-text list and an HTML list. It
 * puts one of the two into the "GetTickets" template's [%TicketList%] placeholder, depending on
 * whether the template is HTML. It then sends the message through QuickMail, using SMTP
 * credentials only when the alert settings enable them. On success the entry row is swapped for
 * the result row; any failure shows a resource message and is reported through ProblemHandler.
 */
namespace EvbeDex.SmarterTicket.Customer {
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.ComponentModel;
	using EvbeDex.SmarterTicket.Data;
	using System.Web.Mail;
	using System.Text;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.Web;
	using EvbeDex.Common.MAIL;

	public class GetTickets : CustomPage {
		protected global::System.Web.UI.WebControls.TextBox txtUser;
		protected global::System.Web.UI.WebControls.TextBox txtPass;
		protected global::System.Web.UI.WebControls.CheckBox chkRememberMe;
		protected global::System.Web.UI.WebControls.ImageButton btnEnterClick;
		protected global::System.Web.UI.WebControls.LinkButton btnGo;
		protected global::System.Web.UI.WebControls.TextBox EmailAddress;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow ResultRow;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow EntryRow;
		protected global::System.Web.UI.WebControls.Label EmailSentText;
		protected global::System.Web.UI.WebControls.Label EnterEmailAddressText;
		protected global::EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SearchButton;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton GetTicketsButton;
		protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackTextImageButton;
		protected global::System.Web.UI.WebControls.HyperLink HyperLink1;

		/// <summary>
		/// The skin part and the DontAuthenticate flag are set in the constructor, so both are in
		/// place before any page lifecycle event runs.
		/// </summary>
		public GetTickets() {
			SkinPart = "Standard";
			DontAuthenticate = true;
		}

		/// <summary>
		/// Labels are refilled on every request, but row visibility is only reset on the first
		/// request; on a postback the rows keep their view-state values until the click handler
		/// changes them.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			EmailSentText.Text = GetPageResourceString("EmailSent");
			EnterEmailAddressText.Text = GetPageResourceString("EnterEmailAddressField");
			if (!IsPostBack) {
				ResultRow.Visible = false;
				EntryRow.Visible = true;
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Click and Load handlers are attached
		/// before those events can fire.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.GetTicketsButton.Click += new EventHandler(this.GetTicketsButton_Click);
			TipText = "<font color=red>[BLANK RESOURCE]</font>";
			Title = "<font color=red>[BLANK RESOURCE]</font>";
			Load += new EventHandler(Page_Load);
		}
		#endregion
		
		private void CancelButton_Click(object sender, System.EventArgs e) {
			Response.Redirect("../Default.aspx");
		}
	
		private void GetTicketsButton_Click(object sender, System.EventArgs e) {
			try {
				// An address of only whitespace counts as empty, and the handler returns before
				// any template or ticket lookup.
				if (EmailAddress.Text.Trim().Length == 0) {
					ResultFailure = GetPageResourceString("EnterEmailAddress");
					return;
				}
				
				// grab our email template
				EmailTemplate et = EmailTemplateBase.Get("GetTickets");
								
				// grab our tickets for this email
				Ticket[] tickets = Ticket.GetByFromEmail(EmailAddress.Text.Trim(), false);
				// sb collects the plain-text list and sb1 the HTML table; both get every ticket so
				// that either template format can be filled later.
				StringBuilder sb = new StringBuilder();
				StringBuilder sb1 = new StringBuilder();

				// see if no tickets were found
				if (tickets.Length == 0) {
					// When no tickets match, no email is sent and the entry row stays visible.
					ResultFailure = GetPageResourceString("NoneFound");
					return;
				}

				// build our summary
				sb1.Append("<table cellspacing=\"0\" cellpadding=\"4\" border=\"0\" style=\"font: 9pt 'arial unicode ms',arial;\">");
				// Each ticket is formatted inside its own try block, so one ticket that throws is
				// left out instead of stopping the whole send.
				foreach (Ticket tkt in tickets) {
					try {
						//create the ticket urls/locs we want to send
						string ticketUrlOpen = "[" + GlobalString("Customer.ViewTicket_StatusOpen") + "]";
						string ticketUrlClosed = "[" + GlobalString("Customer.ViewTicket_StatusClosed") + "]";
						// The address is URL-encoded so it survives as the email query parameter
						// of the ViewTicket link.
						string ticketUrl = string.Format("{0}/Customer/ViewTicket.aspx?ticketnum={1}&email={2}", WebPath.HttpAbsoluteRootPathNS, tkt.TicketNumber, HttpUtility.UrlEncode(EmailAddress.Text.Trim()));
					
						//create the email text
						sb.AppendFormat("{0}: {2} {4} {1}\r\n{3}\r\n\r\n", tkt.TicketNumber, tkt.DecodedSubject, tkt.OpenDate.ToShortDateString(), ticketUrl, tkt.IsOpen ? ticketUrlOpen : ticketUrlClosed);
						// Both formats use the same argument order: {0} ticket number, {1}
						// subject, {2} open date, {3} URL, {4} status tag. The text line reads
						// "number: date status subject", followed by the URL and a blank line.
						sb1.AppendFormat("<tr><td nowrap><a target=\"_new\" href=\"{3}\" style=\"font: 9pt 'courier new';\">{0}</a></td><td nowrap>{2}</td><td style='text-align: center;' nowrap>{4}</td><td>{1}</td></tr>", tkt.TicketNumber, tkt.DecodedSubject, tkt.OpenDate.ToShortDateString(), ticketUrl, tkt.IsOpen ? ticketUrlOpen : ticketUrlClosed);
					} catch {}
				}
				sb1.Append("</table>");
				
				// then send a list of those tickets
				string toAddress = EmailAddress.Text.Trim();
				string fromSmtpServer = Global.Settings.DB_Alert_SMTPServer;
				string fromAddress = Global.Settings.DB_Alert_FromAddress;
				string templateBody;
				MailFormat fmt;
				// The template's HTML flag picks both the list that replaces the placeholder and
				// the MailFormat passed to the sender.
				if (et.TemplateIsHTML) {
					templateBody = et.TemplateBody.Replace("[%TicketList%]", sb1.ToString());
					fmt = MailFormat.Html;
				} else {
					templateBody = et.TemplateBody.Replace("[%TicketList%]", sb.ToString());
					fmt = MailFormat.Text;
				}
					
				// authReq stays false when the setting is empty or when Convert.ToBoolean rejects
				// it, because that exception is swallowed.
				bool authReq = false;
				try {
					// see if SMTP authorization is required
					if (Global.Settings.DB_Alert_SmtpAuthEnabled.Length > 0) {
						authReq = Convert.ToBoolean(Global.Settings.DB_Alert_SmtpAuthEnabled);
					}
				} catch {}
					
				// Username and password are passed only when authentication is enabled; otherwise
				// nulls go in their place.
				if (authReq) 
					QuickMail.SendWithCDO(fromSmtpServer, toAddress, fromAddress, et.TemplateSubject, null, null, templateBody, fmt, Global.Settings.DB_Alert_SmtpAuthUsername, Global.Settings.DB_Alert_SmtpAuthPassword, null);
				else 
					QuickMail.SendWithCDO(fromSmtpServer, toAddress, fromAddress, et.TemplateSubject, null, null, templateBody, fmt, null, null, null);
					
				// The entry row and the button are hidden after a send, so the same postback
				// cannot trigger a second send.
				ResultRow.Visible = true;
				EntryRow.Visible = false;
				GetTicketsButton.Visible = false;
			} catch (Exception exc) {
				// Every exception in the handler, template and lookup failures included, ends here
				// with a generic message.
				ResultFailure = PageString("ErrorProblemSending");
				ProblemHandler.ReportProblem(exc, "GetTickets failed", true, false);
			}
		}
	}
}
