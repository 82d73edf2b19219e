/*
 * Renders one stored reply into the ContentSpace literal, choosing what to show from the type
 * query value: the decoded MIME source, the HTML body, or the plain-text body. The page is set not
 * to require authentication. A session check in Page_Load takes that role: a visitor who is not an
 * agent must have a "Reply{id}" session entry equal to "1" or is redirected to Default.aspx. An
 * HTML body has its cid: references replaced with attachment links and goes through HtmlFilter
 * unless nofilter=true. If filtering changed anything, a notice with a link to the unfiltered view
 * is placed above it.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Mail;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;
using System.Globalization;

namespace EvbeDex.SmarterTicket
{
	public class frmDynamicText : CustomPage
	{
		protected System.Web.UI.WebControls.Literal ContentSpace;


		public frmDynamicText()
		{
			DontAuthenticate = true;
			SkinPart = "Plain";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			string type = Request.QueryString["type"];

			// Without a type value nothing is rendered and the literal stays empty.
			if (type != null)
			{
				string replyid = Request.QueryString["replyid"];
				if (Request.QueryString["fromCust"] == "true")
				{
					try
					{
						string ticketnum = Request.QueryString["ticketnum"];
						
						ReplyBase.Get(Convert.ToInt64(replyid));
					}
					catch
					{
					}
				}

				// Convert.ToInt64 turns a missing replyid into 0, so the later replyid != null
				// tests are what stop a branch from loading reply 0; a non-numeric value throws a
				// FormatException here.
				long ReplyID = Convert.ToInt64(replyid);
				// Someone who is not an agent sees only a reply that a ticket page has shown him
				if (UserHelper.CurrentAgent == null && (Session["Reply" + ReplyID] == null || Session["Reply" + ReplyID].ToString() != "1"))
					Response.Redirect(WebPath.VirtualAppPath + "Default.aspx");

				// Type matching lower-cases with the invariant culture, so "FullMime" and
				// "FULLMIME" both match; the MIME text is HTML-encoded inside pre, so headers and
				// tags show as text.
				if (type.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "fullmime" && replyid != null) 
					ContentSpace.Text = "<pre>" + HttpUtility.HtmlEncode(ReplyBase.Get(ReplyID).FullMimeDecoded) + "</pre>";

				if (type.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "html" && replyid != null)
				{
					string body = ReplyBase.Get(ReplyID).BodyHtml;
					foreach (EvbeDex.SmarterTicket.Data.Attachment attach in EvbeDex.SmarterTicket.Data.Attachment.GetByReply(ReplyID))
					{
						// Only attachments with a ContentID are inline parts; each "cid:<id>"
						// reference in the body is rewritten to that attachment's link path so
						// embedded images resolve.
						if (attach.ContentID.Length > 0)
							body = body.Replace("cid:" + attach.ContentID, HelperClasses.AttachmentStore.GetAttachmentLinkPath(attach));
					}

					if (Request.QueryString["nofilter"] == "true")
						ContentSpace.Text = body;
					else
					{
						ContentSpace.Text = SmarterTicket.HelperClasses.HtmlFilter.filter(body, 15);
						// Any difference from the unfiltered body means the filter removed
						// something. Type is always in the query here, so appending
						// "&nofilter=true" to PathAndQuery reloads the same reply unfiltered.
						if (ContentSpace.Text != body)
							ContentSpace.Text = "<p style=\"background-color:white; color:black;\">" + string.Format(PageString("ScriptingElements"),"<a style=\"background-color:white; color:blue;\" href=\"" + Request.Url.PathAndQuery + "&nofilter=true\">","</a>") + "<hr></p>" + ContentSpace.Text;
					}
				}

				// Encoding happens before the CRLF-to-<br> swap, so only the inserted tags stay
				// live markup; bare LF line ends are left unchanged.
				if (type.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "text" && replyid != null) 
					ContentSpace.Text = "<p style=\"font-size: 10pt; font-family: 'Courier New',Monospace;\">" + HttpUtility.HtmlEncode(ReplyBase.Get(ReplyID).BodyText).Replace("\r\n", "<br>\r\n") + "</p>";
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
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
