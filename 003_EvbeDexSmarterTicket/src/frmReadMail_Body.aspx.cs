using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;

using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket
{
	public partial class frmReadMail_Body : CustomPage
	{
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected System.Web.UI.WebControls.Label lblDate;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
		protected System.Web.UI.WebControls.Label lblTo;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected System.Web.UI.WebControls.Label lblCC;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel7;
		protected System.Web.UI.WebControls.Label lblSubject;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel8;
		protected System.Web.UI.WebControls.Label lblAttachments;
		protected System.Web.UI.WebControls.Label lblView;
		protected System.Web.UI.WebControls.Label HeaderLabel;
		protected System.Web.UI.WebControls.Label ShowDangerousScriptsLink;
		protected System.Web.UI.WebControls.Image spacer1;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowTo;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowCC;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowSubject;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowAttachments;
		protected System.Web.UI.HtmlControls.HtmlTableRow DangerousScriptsRemoved;

		public frmReadMail_Body()
		{
			// The page skips the base login check; access is decided in Page_Load by the agent and
			// session checks instead.
			DontAuthenticate = true;
			SkinPart = "Plain";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// View state is off, so every request rebuilds the header and body from the data
			// store.
			EnableViewState = false;
			
			if(!IsPostBack)
			{
				string tnum = Request.QueryString["ticketnum"];
				// A missing or non-numeric replyid makes long.Parse throw.
				long replyId = long.Parse(Request.QueryString["replyid"]);

				// If we're NOT an agent, then we need to check if they have the proper session cookies, too
				if(UserHelper.CurrentAgent == null)
				{
					// A caller who is not an agent needs Session["Reply<id>"] set to "1" for this
					// reply, otherwise Response.Redirect ends the request here.
					if(Session["Reply" + replyId] == null || Session["Reply" + replyId].ToString() != "1")
					{
						Response.Redirect(WebPath.VirtualAppPath + "Default.aspx");
					}
				}

				Reply r = Reply.GetQuick(replyId);
				Ticket t = Ticket.Get(r.TicketNumber);

				// When ticketnum is given it must match the reply's ticket; on a mismatch the page
				// renders with no header and no body. When it is absent the check is skipped.
				if(tnum != null)
					if(tnum != r.TicketNumber)
						return;

				// Check for authentication
				bool authenticated = false;
				// An agent with id 0 passes only as primary admin; the session checks below apply
				// otherwise.
				if(UserHelper.CurrentAgent != null && (UserHelper.CurrentAgent.AgentID != 0 || UserHelper.CurrentAgent.IsPrimaryAdmin))
				{
					authenticated = true;
				}
				else if(Session["Authorized" + tnum] != null && Session["Authorized" + tnum].ToString() == "true")
				{
					authenticated = true;
				}
				else if(Session["EmailCurrent"] != null)
				{
					// Get the email address without the friendly part
					if(String.Compare(MailHelper.GetEmailAddress(t.FromAddress.Trim()), Session["EmailCurrent"].ToString().Trim(), true) == 0)
					{
						authenticated = true;
					}
				}
				
				if(!authenticated)
				{
					// A caller who fails every check gets an empty 404, not a redirect.
					Response.StatusCode = 404;
					Response.SuppressContent = true;
					return;
				}

				ShowHeader(t, r);
				ShowMessage(t, r);
			}
		}

		private string CleanEmail(string email)
		{
			email = email.Trim();
			if(email.StartsWith("<") && email.EndsWith(">") && email.Length > 2)
				email = email.Substring(1, email.Length-2);

			email = Common.Text.Encoder.DecodeHeaderString(email);

			return email;
		}

		public void ShowMessage(Ticket ticket, Reply reply)
		{
			// A missing or empty type means "plain"; any value other than plain, raw or header
			// falls through to the HTML view.
			string viewType = Request.QueryString["type"];
			if(viewType == null || viewType == "")
				viewType = "plain";

			if(viewType == "plain")
			{
				// Prefer plain when loading the mail this way
				reply.GetTextPart();
				string msg = reply.BodyText.Trim();

				// If there is no text part, then convert it if there is an html part
				if(msg.Length == 0)
				{
					reply.GetHtmlPart();
					msg = EvbeDex.Web.HtmlConverter.HtmlToPlainText(reply.BodyHtml);
				}

				// Encoding runs before CRLF becomes <br>, so only the inserted breaks act as
				// markup and the message's own tags show as text.
				FooterContent = "<table cellspacing=0 cellpadding=10 border=0><tr><td><font  class='pre'>" + HttpUtility.HtmlEncode(msg).Replace("\r\n", "<br>") + "</font></td></tr></table>";

			}
			else if(viewType == "raw")
			{
				// Whole email
				reply.GetFullMime();
				string msg = reply.FullMimeDecoded.Trim();

				// If there is no mime source, then fall back to the text part
				if(msg.Length == 0)
				{
					reply.GetTextPart();
					msg = HttpUtility.HtmlEncode(reply.BodyText).Replace("\r\n", "<br>");
				}

				FooterContent = "<table cellspacing=0 cellpadding=10 border=0><tr><td><pre>" + HttpUtility.HtmlEncode(msg) + "</pre></td></tr></table>";

			}
			else if(viewType == "header")
			{
				// Whole email
				reply.GetFullMime();
				// This produces the same full MIME output as the raw view.
				string msg = reply.FullMimeDecoded.Trim();

				// If there is no mime source, then fall back to the text part
				if(msg.Length == 0)
				{
					reply.GetTextPart();
					msg = HttpUtility.HtmlEncode(reply.BodyText).Replace("\r\n", "<br>");
				}

				FooterContent = "<table cellspacing=0 cellpadding=10 border=0><tr><td><pre>" + HttpUtility.HtmlEncode(msg) + "</pre></td></tr></table>";

			}
			else
			{
				// Prefer html when loading the mail this way
				reply.GetHtmlPart();
				string msg = reply.BodyHtml.Trim();

				// If there is no html part, then convert it to html if there is a text part
				if(msg.Length == 0)
				{
					reply.GetTextPart();
					// With no HTML part, the text part is encoded and its CRLF line breaks become
					// <br> so it can sit inside the HTML table.
					msg = HttpUtility.HtmlEncode(reply.BodyText).Replace("\r\n", "<br>");
				}

				// Big table to contain the body
				FooterContent = "<table cellspacing=0 cellpadding=10 border=0><tr><td>" + msg + "</td></tr></table>";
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
