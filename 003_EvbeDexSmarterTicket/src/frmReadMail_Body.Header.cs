using System;
using System.Text;
using System.Web;

using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket
{
	public partial class frmReadMail_Body
	{
		/// <summary>
		/// Fills the message header: sender, date, recipient, subject, links to the attachments
		/// (which the reader may then download) and links to the other views of the message.
		/// </summary>
		public void ShowHeader(Ticket t, Reply r)
		{
			lblFrom.Text = HttpUtility.HtmlEncode(CleanEmail(r.FromAddress));
			lblDate.Text = r.ReceiveTime.ToString("f");
			lblTo.Text = HttpUtility.HtmlEncode(CleanEmail(r.ToAddress));
			rowTo.Visible = lblTo.Text.Length > 0;
			rowCC.Visible = false;
			lblSubject.Text = HttpUtility.HtmlEncode(r.DecodedSubject);
			DangerousScriptsRemoved.Visible = false;

			StringBuilder sb = new StringBuilder();
			foreach (Attachment att in Attachment.GetByReply(r.ReplyID))
			{
				Session["Att" + att.AttachmentID] = "1";
				sb.AppendFormat("<a href=\"frmAttachment.aspx?attid={0}\" target=\"_blank\">{1}</a> ", att.AttachmentID, HttpUtility.HtmlEncode(att.FileName));
			}
			lblAttachments.Text = sb.ToString();
			rowAttachments.Visible = sb.Length > 0;

			string url = string.Format("frmReadMail_Body.aspx?ticketnum={0}&amp;replyid={1}&amp;type=", HttpUtility.UrlEncode(t.TicketNumber), r.ReplyID);
			lblView.Text = string.Format("<a href=\"{0}plain\">Text</a> | <a href=\"{0}html\">HTML</a> | <a href=\"{0}raw\">Raw</a>", url);
		}
	}
}
