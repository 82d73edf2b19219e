namespace EvbeDex.SmarterTicket {
	using System;
	using System.Text;
	using System.Web;
	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.Web;

	public partial class frmViewTicket {
		/// <summary>
		/// Loads the ticket named in the query string: a deleted one shows its deletion summary,
		/// any other is marked read for this agent and shown with its messages.
		/// </summary>
		private Ticket LoadTicket() {
			if (TicketNumber.Length == 0)
				TicketNumber = Request.QueryString["ticketnum"];
			Ticket ticket = Ticket.Get(TicketNumber);
			if (ticket.IsDeleted) {
				ShowDeleted(ticket);
				return ticket;
			}
			Agent agent = UserHelper.CurrentAgent;
			TicketRead.Add(agent.AgentID, ticket.TicketID);

			string query = "?mode=" + HttpUtility.UrlEncode(Request.QueryString["mode"]) + "&ticketnum=" + HttpUtility.UrlEncode(TicketNumber);
			ReplyButton.NavigateURL = "frmTicketReply.aspx" + query;
			TransferButton.NavigateURL = "frmTransferTicket.aspx" + query;
			DeleteImageButton.NavigateURL = "frmViewTicket.aspx" + query + "&action=delete";
			// Only the owning agent replies; anyone else first takes the ticket over.
			ReplyButton.Visible = ticket.AgentID == agent.AgentID;
			TakeOwnershipButton.Visible = !ReplyButton.Visible;
			StatusLiteral.Text = string.Format("<img src=\"{0}\" align=absmiddle> <img src=\"{1}\" align=absmiddle>", Global.GetStatusImagePath(ticket), Global.GetPriorityImagePath(ticket));
			btnShowFullHistory.Visible = FirstOnly;

			LoadTicket(FirstOnly);
			return ticket;
		}

		/// <summary>
		/// Renders the ticket's messages, newest first (only the newest with firstOnly), each in a
		/// frame showing frmReadMail_Body; the frame holds the message text, with the highlight
		/// term marked, for browsers without frames. The first frame is "contentframe", which
		/// the print button prints. Readers of this page may open the messages shown.
		/// </summary>
		public static string GetContent(string ticketNumber, bool firstOnly, string highlight, out int totalCount) {
			Reply[] replies = Reply.GetByTicket(ticketNumber, true);
			totalCount = replies.Length;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < replies.Length && (i == 0 || !firstOnly); i++) {
				Reply r = replies[i];
				string text = r.BodyText.Trim().Length > 0 ? r.BodyText : HtmlConverter.HtmlToPlainText(r.BodyHtml);
				text = HtmlConverter.PlainTextToHtml(text);
				if (highlight != null && highlight.Length > 0) {
					string term = HttpUtility.HtmlEncode(highlight);
					text = System.Text.RegularExpressions.Regex.Replace(text, System.Text.RegularExpressions.Regex.Escape(term), "<b>$0</b>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				}
				if (HttpContext.Current != null && HttpContext.Current.Session != null)
					HttpContext.Current.Session["Reply" + r.ReplyID] = "1";
				string name = i == 0 ? "contentframe" : "contentframe" + i;
				sb.AppendFormat("<iframe id=\"{0}\" name=\"{0}\" src=\"{1}Agent/frmReadMail_Body.aspx?ticketnum={2}&amp;replyid={3}\" class=\"full\" style=\"border:0px;height:100%\" frameborder=\"no\" scrolling=\"auto\">{4}</iframe>",
					name, WebPath.VirtualAppPath, HttpUtility.UrlEncode(ticketNumber), r.ReplyID, text);
			}
			return sb.ToString();
		}
	}
}
