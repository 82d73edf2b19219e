namespace EvbeDex.SmarterTicket.Customer {
	using System;
	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.SmarterTicket.HelperClasses;

	public partial class ViewTicket {
		/// <summary>
		/// Shows the ticket when the e-mail address given is the one the ticket came from
		/// (letter case aside); the visitor may then read its messages. Otherwise the search form
		/// stays with an error.
		/// </summary>
		private void DisplayTicketButton_Click(object sender, System.EventArgs e) {
			Ticket ticket = null;
			bool match = false;
			try {
				ticket = Ticket.Get(txtTicketNumber.Text.Trim());
				match = !ticket.IsDeleted && string.Compare(MailHelper.GetEmailAddress(ticket.FromAddress.Trim()), txtEmailAddress.Text.Trim(), true) == 0;
			}
			catch {}
			SearchTable.Visible = !match;
			ViewTable.Visible = match;
			ReplyTable.Visible = false;
			if (!match) {
				ResultFailure = PageString("TicketNotFound");
				return;
			}
			Session["Authorized" + ticket.TicketNumber] = "true";
			MessageTitle.Text = Encode(ticket.DecodedSubject);
			StatusLiteral.Text = string.Format("<img src=\"{0}\" align=absmiddle>", Global.GetStatusImagePath(ticket));
			CloseButton.Visible = CloseButtonSep.Visible = ticket.IsOpen;
			LoadTicket(ticket.TicketNumber);
		}

		/// <summary>
		/// Opens the compose area for a reply from the ticket's sender to its department.
		/// </summary>
		private void ReplyButton_Click(object sender, System.EventArgs e) {
			Ticket ticket = Ticket.Get(TicketNumber);
			SearchTable.Visible = false;
			ViewTable.Visible = false;
			ReplyTable.Visible = true;
			From.Text = Encode(ticket.DecodedFrom);
			To.Text = Encode(Department.GetByTicket(TicketNumber).EmailAddress);
			Subject.Text = Encode(ticket.DecodedSubject);
		}

		private string GetContent(string ticketNumber, bool firstOnly, string highlight, out int messageCount) {
			return frmViewTicket.GetContent(ticketNumber, firstOnly, highlight, out messageCount);
		}
	}
}
