using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvbeDex.Tests.Shared;

namespace Agent.Tests
{
	/// <summary>
	/// What the agent tests share: one agent created through the
	/// admin pages for the run (and soft-deleted after it, so that the free edition's single
	/// agent slot is free again), and the department that replies are sent from.
	/// </summary>
	public class AgentSite : IDisposable
	{
		public const string Customer = "customer@helpdesk.test";
		public readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 6);
		public readonly string AgentName;
		public readonly string AgentPassword = "agent-pw";
		private int agentId;

		public AgentSite()
		{
			AppSetup.EnsureDatabase();
			// Replies go out from the first department through the local SMTP server.
			Db.Execute("update smarterticket_department set EmailAddress = @a, EmailSMTPServer = @s where DepartmentID = 1",
				"@a", "support@helpdesk.test", "@s", "127.0.0.1");
			// The admin replies from that department as a member of its first group, one that
			// gets no tickets assigned (the admin pages' job, here a precondition).
			Db.Execute("insert ignore into smarterticket_groupagentrelation (AgentID, GroupID, Weight, IsActive, IdleLogoffMinutes, IdleShouldHandoff, IdleShouldAlertAdmin) values (1, 1, 1, 0, 0, 0, 0)");
			AgentName = "agent-" + Run;
		}

		/// <summary>The agent, created through SystemAdmin/frmAgent when first asked for, in groups 1 and 2 (not receiving).</summary>
		public int AgentId
		{
			get
			{
				if (agentId != 0)
					return agentId;
				WebSession admin = AppSetup.Admin();
				admin.Get("SystemAdmin/frmAgent.aspx");
				admin.Click("SaveTextImageButton", new Dictionary<string, string> {
					{ "ucAgent$txtName", AgentName }, { "ucAgent$txtPassword", AgentPassword },
					{ "ucAgent$txtRealName", "Agent " + Run }, { "ucAgent$txtRowsPerPage", "14" } });
				object id = Db.Scalar("select AgentID from smarterticket_agent where UserName = @u and IsDeleted = 0", "@u", AgentName);
				if (id == null)
					throw new InvalidOperationException("the agent could not be created; the free edition allows one besides the primary admin, and "
						+ Db.Count("select count(*) from smarterticket_agent where IsDeleted = 0 and IsPrimaryAdmin = 0") + " are there");
				agentId = Convert.ToInt32(id);
				// Group membership is the admin pages' job; here it is a precondition. Not receiving,
				// the agent gets no tickets assigned but those given to him.
				foreach (int group in new[] { 1, 2 })
					Db.Execute("insert ignore into smarterticket_groupagentrelation (AgentID, GroupID, Weight, IsActive, IdleLogoffMinutes, IdleShouldHandoff, IdleShouldAlertAdmin) values (@a, @g, 1, 0, 0, 0, 0)",
						"@a", agentId, "@g", group);
				return agentId;
			}
		}

		public WebSession AgentSession()
		{
			// The agent is made when first needed.
			return AgentId > 0 ? AppSetup.Login(AgentName, AgentPassword) : null;
		}

		/// <summary>The agent is deleted as the admin pages do it, which frees the free edition's agent slot.</summary>
		public void Dispose()
		{
			if (agentId != 0)
				Db.Execute("update smarterticket_agent set UserName = concat(UserName, ' (deleted)'), IsDeleted = 1, DeletionDate = now() where AgentID = @a", "@a", agentId);
		}

		/// <summary>Creates a ticket on a customer's behalf through frmCreateIncoming and returns its number.</summary>
		public string CreateTicket(WebSession s, string subject, string body = null)
		{
			s.Get("Agent/frmCreateIncoming.aspx");
			s.Click("SendImagebutton", new Dictionary<string, string> {
				{ "lstDepartments", "1" }, { "EmailAddress", Customer }, { "Subject", subject }, { "txtBody", "<p>" + (body ?? "Body of " + subject) + "</p>" } });
			Match m = Regex.Match(s.Html, @"frmViewTicket\.aspx\?ticketnum=([\w-]+)");
			if (!m.Success)
				throw new InvalidOperationException("no ticket created: " + Text(s.Html));
			return m.Groups[1].Value;
		}

		/// <summary>Lists the tickets whose subject contains the text, through the sidebar's quick search.</summary>
		public static void Find(WebSession s, string subject)
		{
			s.Get("Agent/frmTickets.aspx");
			s.PostBack(new Dictionary<string, string> { { s.NameOf("txtSearchString"), subject }, { s.NameOf("lstSearchType"), "3" } }, "headerinnercontrol$searchbar1$searchButton");
		}

		/// <summary>The value of the first department's entry in the reply page's From list.</summary>
		public static string FromFirstDepartment(string html)
		{
			return Regex.Match(html, @"<option[^>]*value=""(1\|[^""]*)""").Groups[1].Value;
		}

		/// <summary>The post name of the row check box of a ticket in the frmTickets grid.</summary>
		public static string RowCheckBox(string html, string ticketNumber)
		{
			foreach (Match m in Regex.Matches(html, @"<tr\b.*?</tr>", RegexOptions.Singleline))
				if (m.Value.Contains("Ticket='" + ticketNumber + "'"))
					return Regex.Match(m.Value, @"name=""([^""]*chkSelect)""").Groups[1].Value;
			throw new InvalidOperationException("ticket " + ticketNumber + " is not listed");
		}

		public static object TicketField(string ticketNumber, string column)
		{
			return Db.Scalar("select " + column + " from smarterticket_ticket where TicketNumber = @t", "@t", ticketNumber);
		}

		/// <summary>The page's text without tags, scripts and runs of white space.</summary>
		public static string Text(string html)
		{
			html = Regex.Replace(html, @"<(script|style)\b.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			return Regex.Replace(System.Web.HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")), @"\s+", " ");
		}

		/// <summary>
		/// The first message in a local mailbox (POP3 on 127.0.0.1:110, password = user name)
		/// that contains the marker; waits up to 30 seconds for it. Messages are left on the server.
		/// </summary>
		public static string Mail(string user, string marker)
		{
			return Mailbox.Find(user, raw => raw.Contains(marker), 30);
		}
	}
}
