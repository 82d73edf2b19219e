/*
 * Each public static builder opens a TestDatabase, saves agents, tickets and replies through small
 * helpers, and joins what the code under test produced into one string. The matching Fact runs
 * that builder through app.Call inside the hosted application, splits the string and compares the
 * parts. Values the Fact cannot know beforehand, such as the first group's name, generated reply
 * IDs or times based on the current clock, are sent back in the same string.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using Xunit;

namespace SmarterTicket.Tests
{
	/// <summary>
	/// Ticket list rows, archive XML and the ticket page's message content, on tickets saved in
	/// MariaDB. The methods returning strings run inside the hosted application (HostedApp).
	/// </summary>
	[Collection("Database")]
	public class TicketViewTests : IClassFixture<HostedApp>
	{
		private readonly HostedApp app;

		public TicketViewTests(HostedApp app)
		{
			this.app = app;
		}

		/// <summary>
		/// Saves a new agent with only a user name, so AgentID is set for tickets to reference.
		/// </summary>
		private static Agent AddAgent(string userName)
		{
			Agent agent = new Agent();
			agent.UserName = userName;
			agent.Save();
			return agent;
		}

		/// <summary>
		/// Every ticket gets the same "Name &lt;address&gt;" sender, whose angle brackets later
		/// show up HTML-encoded in the list row.
		/// </summary>
		private static Ticket AddTicket(string number, int groupId, int agentId, bool isOpen, bool waiting, int priority, DateTime opened)
		{
			Ticket ticket = new Ticket();
			ticket.TicketNumber = number;
			ticket.Subject = "Subject of " + number;
			ticket.FromAddress = "Carol <carol@example.com>";
			ticket.GroupID = groupId;
			ticket.AgentID = agentId;
			ticket.IsOpen = isOpen;
			ticket.WaitingOnCustomer = waiting;
			ticket.PriorityLevel = priority;
			ticket.OpenDate = opened;
			ticket.Save();
			return ticket;
		}

		/// <summary>
		/// The from and to addresses swap with fromCustomer, and ToCustomer is always its inverse.
		/// </summary>
		private static Reply AddReply(string number, DateTime received, string text, bool fromCustomer)
		{
			Reply reply = new Reply();
			reply.TicketNumber = number;
			reply.ReceiveTime = received;
			reply.Subject = "Subject of " + number;
			reply.BodyText = text;
			reply.FromAddress = fromCustomer ? "carol@example.com" : "support@example.com";
			reply.ToAddress = fromCustomer ? "support@example.com" : "carol@example.com";
			reply.FromCustomer = fromCustomer;
			reply.ToCustomer = !fromCustomer;
			reply.Save();
			return reply;
		}

		/// <summary>
		/// Drops the fraction of a second and the Kind, e.g. 10:15:30.482 becomes 10:15:30.
		/// </summary>
		private static DateTime Second(DateTime d)
		{
			return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);
		}

		/// <summary>
		/// Returns four lines: the sorted ticket order, fields of T-OPEN's list row, fields of
		/// T-OPEN's customer row, and the group name with the expected last-activity time.
		/// </summary>
		public static string ListRows()
		{
			using (new TestDatabase())
			{
				// This relies on the test database holding at least one agent group.
				AgentGroup group = AgentGroup.GetAll()[0];
				Agent alice = AddAgent("alice");
				DateTime now = Second(DateTime.Now);
				// Status codes in the sorted output are 0 for the open ticket, 1 for the one
				// waiting on the customer and 2 for the closed one.
				AddTicket("T-CLOSED", group.GroupID, alice.AgentID, false, false, 100, now.AddDays(-3));
				AddTicket("T-WAIT", group.GroupID, alice.AgentID, true, true, 100, now.AddDays(-2));
				AddTicket("T-OPEN", group.GroupID, alice.AgentID, true, false, 25, now.AddDays(-1));
				// The later reply, two hours ago, is the one LastActivity should report, as the
				// fourth line passes on.
				AddReply("T-OPEN", now.AddHours(-5), "first", true);
				AddReply("T-OPEN", now.AddHours(-2), "second", false);

				Ticket[] tickets = Ticket.GetByAgent_extras(0, true, true, true, false, 0, 0, "", false);
				// The "queue" mode string shows up again as mode=queue in each row's ViewUrl.
				DataTable dt = TicketHelper.TicketsToDatatable(tickets, "queue");
				// The ticket list's default order.
				dt.DefaultView.Sort = "Status, Priority desc, ElapsedTimeSeconds desc";
				// Produces e.g. "T-OPEN:0,T-WAIT:1,T-CLOSED:2", one Ticket_Number:Status pair per
				// row in view order.
				string order = string.Join(",", dt.DefaultView.Cast<DataRowView>().Select(r => r["Ticket_Number"] + ":" + r["Status"]));

				DataRow open = dt.Select("Ticket_Number = 'T-OPEN'")[0];
				// Only the ending of StatusImage is compared, so any path prefix before the image
				// is ignored.
				string openRow = string.Join("|", open["GroupName"], open["AgentName"], open["Replies"], open["From"], open["Unread"],
					((DateTime)open["LastActivity"]).ToString("s"), open["ViewUrl"], ((string)open["StatusImage"]).EndsWith("Images/Misc/DotGreenOn.gif"));

				// A customer's tickets come without the list query's extra fields.
				DataRow mine = TicketHelper.GetCustomerTickets("esearch", "carol@example.com").Select("Ticket_Number = 'T-OPEN'")[0];
				string customerRow = string.Join("|", mine["GroupName"], mine["AgentName"], mine["Replies"]);

				return order + "\n" + openRow + "\n" + customerRow + "\n" + group.GroupName + "|" + now.AddHours(-2).ToString("s");
			}
		}

		[Fact]
		public void TicketsToDatatable_ListsSavedTicketsForTheTicketGrid()
		{
			// The builder runs inside the hosted application, and its lines come back here for
			// checking.
			string[] lines = app.Call(GetType(), "ListRows").Split('\n');
			string[] expect = lines[3].Split('|');

			Assert.Equal("T-OPEN:0,T-WAIT:1,T-CLOSED:2", lines[0]);
			// Replies counts both saved replies, From arrives HTML-encoded and Unread is True for
			// T-OPEN.
			Assert.Equal(expect[0] + "|alice|2|Carol &lt;carol@example.com&gt;|True|" + expect[1] + "|frmViewTicket.aspx?mode=queue&ticketnum=T-OPEN|True", lines[1]);
			// Group, agent and reply count are still filled for the customer query, even without
			// the list query's extra fields.
			Assert.Equal(expect[0] + "|alice|2", lines[2]);
		}

		public static string ArchiveXml()
		{
			using (new TestDatabase())
			{
				AgentGroup group = AgentGroup.GetAll()[0];
				Agent alice = AddAgent("alice");
				DateTime opened = new DateTime(2024, 3, 1, 9, 30, 0);
				Ticket ticket = AddTicket("T-ARCH", group.GroupID, alice.AgentID, false, false, 50, opened);
				// This log entry becomes the single History/Log element with Category "email out".
				TicketLog.AddEntry("T-ARCH", "email out", "Reply sent");
				// The < and & in the body check that the writer escapes them and that reading the
				// XML gives the original text back.
				Reply reply = AddReply("T-ARCH", new DateTime(2024, 3, 1, 14, 5, 9), "Fixed <now> & done", false);

				Assembly web = typeof(TicketHelper).Assembly;
				// The archiving types are found by name in the assembly that holds TicketHelper;
				// the true argument makes GetType throw if a name is missing.
				Type writerType = web.GetType("EvbeDex.SmarterTicket.HelperClasses.Archiving.TicketXmlWriter", true);
				// The writer gets every agent and group, so it can write names instead of IDs,
				// such as "alice" for the ticket's agent.
				object writer = Activator.CreateInstance(writerType, new object[] { Agent.GetAll(true), AgentGroup.GetAll(true) });
				Type apsType = web.GetType("EvbeDex.SmarterTicket.HelperClasses.Archiving.AttachmentProcessStatus", true);
				Array aps = Array.CreateInstance(apsType, 2);
				// Arguments are directory, file name, whether the file was included and the
				// failure details; the null details come out as an empty Details attribute.
				aps.SetValue(Activator.CreateInstance(apsType, "dir", "log.txt", true, null), 0);
				aps.SetValue(Activator.CreateInstance(apsType, "dir", "big.zip", false, "Archiving attachment failed: disk"), 1);

				XmlDocument t = new XmlDocument();
				// The parameter types pick the TicketToXml overload that takes a single Ticket.
				t.LoadXml((string)writerType.GetMethod("TicketToXml", new Type[] { typeof(Ticket) }).Invoke(writer, new object[] { ticket }));
				string replyXml = (string)writerType.GetMethod("ReplyToXml").Invoke(writer, new object[] { reply, aps });

				// The archive's reply reader takes the file as written.
				string file = Path.GetTempFileName();
				File.WriteAllText(file, replyXml);
				Type archivedReply = web.GetType("EvbeDex.SmarterTicket.HelperClasses.Archiving.ArchivedReply", true);
				// The properties are read only after the file is deleted, so their values must
				// come from what this constructor already took in.
				object read = Activator.CreateInstance(archivedReply, file, "/v");
				File.Delete(file);
				XmlDocument r = new XmlDocument();
				r.LoadXml(replyXml);

				// The field order here matches the pipe-separated string expected in the Fact
				// below.
				return string.Join("|",
					t.SelectSingleNode("Ticket/@Number").Value, t.SelectSingleNode("Ticket/@Group").Value == group.GroupName,
					t.SelectSingleNode("Ticket/@Agent").Value, t.SelectSingleNode("Ticket/@OpenDate").Value, t.SelectSingleNode("Ticket/@Note").Value,
					t.SelectSingleNode("Ticket/@DeletedDate").Value, t.SelectNodes("Ticket/History/Log").Count,
					t.SelectSingleNode("Ticket/History/Log/@Category").Value, t.SelectSingleNode("Ticket/History/Log/@Transfer_Note").Value,
					archivedReply.GetProperty("TicketNumber").GetValue(read, null), ((DateTime)archivedReply.GetProperty("DateReceived").GetValue(read, null)).ToString("s"),
					archivedReply.GetProperty("IsFromCustomer").GetValue(read, null), r.SelectSingleNode("Reply/@ToCustomer").Value,
					r.SelectSingleNode("Reply/@Agent").Value, r.SelectSingleNode("Reply/Body/@Text").Value,
					string.Join(";", r.SelectNodes("Reply/Attachments/Attachment").Cast<XmlNode>().Select(a => a.Attributes["Filename"].Value + "," + a.Attributes["Included"].Value + "," + a.Attributes["Details"].Value)));
			}
		}

		[Fact]
		public void TicketXmlWriter_WritesWhatTheArchivePagesRead()
		{
			// OpenDate is written as "yyyy-MM-dd HH:mm:ss", while the reader's DateReceived is
			// formatted with "s". Note, DeletedDate and the reply's Agent are empty because none
			// was set.
			Assert.Equal("T-ARCH|True|alice|2024-03-01 09:30:00|||1|email out||T-ARCH|2024-03-01T14:05:09|False|True||Fixed <now> & done|log.txt,true,;big.zip,false,Archiving attachment failed: disk",
				app.Call(GetType(), "ArchiveXml"));
		}

		/// <summary>
		/// Returns the reply IDs, both message counts, both content strings and the session grants
		/// taken after each call.
		/// </summary>
		public static string Content()
		{
			using (new TestDatabase())
			{
				AgentGroup group = AgentGroup.GetAll()[0];
				// Agent ID 0 leaves the ticket without an agent.
				AddTicket("T-VIEW", group.GroupID, 0, true, false, 50, DateTime.Now.AddDays(-1));
				Reply first = AddReply("T-VIEW", DateTime.Now.AddHours(-3), "My printer <HP> fails", true);
				Reply second = AddReply("T-VIEW", DateTime.Now.AddHours(-1), "Restart the printer\r\nthen try again", false);

				int all, one;
				// A visitor may open only the messages the page has shown (frmReadMail_Body checks).
				string latest = frmViewTicket.GetContent("T-VIEW", true, "", out one);
				// The grants are captured here, before the full call adds more.
				string grantedFirst = "" + HttpContext.Current.Session["Reply" + first.ReplyID] + "," + HttpContext.Current.Session["Reply" + second.ReplyID];
				// The filter "PRINTER" matches "printer" in either case and wraps each match in
				// <b>.
				string full = frmViewTicket.GetContent("T-VIEW", false, "PRINTER", out all);
				string granted = "" + HttpContext.Current.Session["Reply" + first.ReplyID] + "," + HttpContext.Current.Session["Reply" + second.ReplyID];
				// The Fact splits on '\n', which works only because the CRLF in the second body
				// comes back as <br/>.
				return string.Join("\n", first.ReplyID, second.ReplyID, all, full, one, latest, grantedFirst, granted);
			}
		}

		[Fact]
		public void GetContent_ShowsTheTicketsMessagesNewestFirst()
		{
			string[] parts = app.Call(GetType(), "Content").Split('\n');
			string first = parts[0], second = parts[1];
			string full = parts[3], latest = parts[5];

			// Both calls report 2 messages, even the one that shows only the latest.
			Assert.Equal("2", parts[2]);
			Assert.Equal("2", parts[4]);
			// The newest reply comes first in "contentframe", and later frames get a numeric
			// suffix. Body text is HTML-encoded (&lt;HP&gt;) and the filter matches are bolded.
			Assert.Equal(
				"<iframe id=\"contentframe\" name=\"contentframe\" src=\"/Agent/frmReadMail_Body.aspx?ticketnum=T-VIEW&amp;replyid=" + second + "\" class=\"full\" style=\"border:0px;height:100%\" frameborder=\"no\" scrolling=\"auto\">Restart the <b>printer</b><br/>then try again</iframe>"
				+ "<iframe id=\"contentframe1\" name=\"contentframe1\" src=\"/Agent/frmReadMail_Body.aspx?ticketnum=T-VIEW&amp;replyid=" + first + "\" class=\"full\" style=\"border:0px;height:100%\" frameborder=\"no\" scrolling=\"auto\">My <b>printer</b> &lt;HP&gt; fails</iframe>",
				full);
			Assert.Contains("replyid=" + second + "\"", latest);
			Assert.DoesNotContain("replyid=" + first + "\"", latest);
			// Without a filter, the latest message is shown with no <b> markup.
			Assert.Contains(">Restart the printer<br/>then try again</iframe>", latest);
			// After the latest-only call, only the second reply is granted, so the first value is
			// empty.
			Assert.Equal(",1", parts[6]);
			Assert.Equal("1,1", parts[7]);
		}
	}
}
