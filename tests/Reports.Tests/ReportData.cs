/*
 * Seeds once the rows the report tests read and deletes them again, and provides the helpers those
 * tests use to read the pages. Every name, ticket number and real name contains a random key, so
 * that Remove can find the rows again through LIKE patterns, and Dispose calls Remove with that
 * key. Grid and Row turn an HTML grid into plain cell texts. Shown and ServerDate format expected
 * values the way the pages do, GetReport posts a report's settings form, and AssertChart fetches
 * the chart picture. xUnit shares one instance across the "report data" collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Reports.Tests
{
	/// <summary>
	/// The reports' preconditions, inserted once with parameterised SQL under unique "report-" names:
	/// two departments (three groups), two agents with active and inactive group memberships,
	/// tickets in every state plus one in the queue, logins over several days, and the event rows
	/// (MicroStats), notes and resolutions the reports read. On Dispose these rows are deleted
	/// again, so the free edition's agent count and the queue are left as they were.
	/// </summary>
	public class ReportData : IDisposable
	{
		/// <summary>
		/// Six hex characters taken from a fresh GUID; tests use them to pick out this run's rows,
		/// and Remove uses them to delete only these rows.
		/// </summary>
		public readonly string Key = Guid.NewGuid().ToString("N").Substring(0, 6);
		/// <summary>
		/// Three, two and one days before today, at midnight, all inside the week-long window the
		/// report settings open with.
		/// </summary>
		public readonly DateTime Day1 = DateTime.Today.AddDays(-3), Day2 = DateTime.Today.AddDays(-2), Day3 = DateTime.Today.AddDays(-1);
		public int North, South, GroupA1, GroupA2, GroupB1, Amy, Bob;
		public string T1, T2, T3, T4, T5, T6, T7;
		public const string AmyPassword = "amy-pass";

		public ReportData()
		{
			AppSetup.EnsureDatabase();
			// Departments start with no front-line group because the groups need the department
			// IDs first; the two updates below set FrontLineGroupID once the groups exist.
			North = Insert("insert into SmarterTicket_Department (DepartmentName, FrontLineGroupID, VisibleToCustomers, EmailAddress, EmailServer, AutoRespMessage, AutoRespTime_min, IsDeleted, UseSmtpAuth, DontAutorespond, ShowInSubmitTicket) values (@n, null, 0, '', '', '', 0, 0, 0, 1, 0)", "@n", Name("north"));
			South = Insert("insert into SmarterTicket_Department (DepartmentName, FrontLineGroupID, VisibleToCustomers, EmailAddress, EmailServer, AutoRespMessage, AutoRespTime_min, IsDeleted, UseSmtpAuth, DontAutorespond, ShowInSubmitTicket) values (@n, null, 0, '', '', '', 0, 0, 0, 1, 0)", "@n", Name("south"));
			GroupA1 = Group("a1", North);
			GroupA2 = Group("a2", North);
			GroupB1 = Group("b1", South);
			Db.Execute("update SmarterTicket_Department set FrontLineGroupID = @g where DepartmentID = @d", "@g", GroupA1, "@d", North);
			Db.Execute("update SmarterTicket_Department set FrontLineGroupID = @g where DepartmentID = @d", "@g", GroupB1, "@d", South);
			Amy = Agent("amy", AmyPassword, "Amy " + Key);
			Bob = Agent("bob", "bob-pass", "Bob " + Key);
			// Amy is active in a1 and inactive in a2, and Bob is active in b1 and inactive in a1,
			// so each has one of two memberships active and a2 has no active agent.
			Member(Amy, GroupA1, true);
			Member(Amy, GroupA2, false);
			Member(Bob, GroupB1, true);
			Member(Bob, GroupA1, false);

			// T1, T3 and T5 are open, T2 and T6 are waiting on the customer, T4 is closed, and T7
			// has no agent, so it sits in b1's queue; T3's zero response time keeps it out of the
			// averages ResponseTimes expects.
			T1 = Ticket(1, Amy, GroupA1, true, false, Day1.AddHours(9), 600);
			T2 = Ticket(2, Amy, GroupA1, true, true, Day2.AddHours(10), 1200);
			T3 = Ticket(3, Amy, GroupA2, true, false, Day2.AddHours(14), 0);
			T4 = Ticket(4, Amy, GroupA1, false, false, Day1.AddHours(11), 300);
			T5 = Ticket(5, Bob, GroupB1, true, false, Day3.AddHours(9), 900);
			T6 = Ticket(6, Bob, GroupB1, true, true, Day3.AddHours(15), 60);
			T7 = Ticket(7, null, GroupB1, true, false, Day3.AddHours(8), 0);

			// Logins: web sessions and group activations on three days; Bob is active in his group now.
			Login(Amy, null, Day1.AddHours(8).AddMinutes(50), Day1.AddHours(12).AddMinutes(10));
			// Amy's a1 activations add up to 180 + 235 = 415 minutes, her a2 activation to 45, and
			// her web logins to 200 + 270 = 470.
			Login(Amy, GroupA1, Day1.AddHours(9), Day1.AddHours(12));
			Login(Amy, null, Day2.AddHours(13), Day2.AddHours(17).AddMinutes(30));
			Login(Amy, GroupA1, Day2.AddHours(13).AddMinutes(5), Day2.AddHours(17));
			Login(Amy, GroupA2, Day2.AddHours(14), Day2.AddHours(14).AddMinutes(45));
			Login(Bob, null, Day3.AddHours(7).AddMinutes(55), Day3.AddHours(16).AddMinutes(5));
			Login(Bob, GroupB1, Day3.AddHours(8), Day3.AddHours(16));
			// No OutTime: this activation began 150 minutes ago and is still open.
			Login(Bob, GroupB1, DateTime.Now.AddMinutes(-150), null);

			// Each code 2 event is followed by a later one whose code ResponseTimeDetail ends on
			// (T1 after 10 minutes, T4 after 40, T2 after 20, T5 after 15); code 13 on T1 and T5
			// and code 14 on T4 pair with the notes and the resolution below.
			Event(T1, Amy, GroupA1, Day1.AddHours(9), 16);
			Event(T1, Amy, GroupA1, Day1.AddHours(9), 2);
			Event(T1, Amy, GroupA1, Day1.AddHours(9).AddMinutes(10), 11);
			Event(T4, Amy, GroupA1, Day1.AddHours(11), 2);
			Event(T4, Amy, GroupA1, Day1.AddHours(11).AddMinutes(25), 14);
			Event(T4, Amy, GroupA1, Day1.AddHours(11).AddMinutes(40), 8);
			Event(T2, Amy, GroupA1, Day2.AddHours(10), 2);
			Event(T2, Amy, GroupA1, Day2.AddHours(10).AddMinutes(20), 3);
			Event(T1, Amy, GroupA1, Day2.AddHours(12), 13);
			Event(T5, Bob, GroupB1, Day3.AddHours(9), 16);
			Event(T5, Bob, GroupB1, Day3.AddHours(9), 2);
			Event(T5, Bob, GroupB1, Day3.AddHours(9).AddMinutes(15), 11);
			Event(T5, Bob, GroupB1, Day3.AddHours(10), 13);
			// The markup in this note is compared verbatim with the grid cell, and Grid strips
			// real tags before it decodes entities, so the two only match if the page writes the
			// markup escaped.
			Db.Execute("insert into SmarterTicket_TicketNote (TicketNumber, NoteText) values (@t, @x)", "@t", T1, "@x", "note <b>one</b> " + Key);
			Db.Execute("insert into SmarterTicket_TicketNote (TicketNumber, NoteText) values (@t, @x)", "@t", T5, "@x", "note two " + Key);
			Db.Execute("insert into SmarterTicket_TicketResolution (TicketNumber, ResolutionText) values (@t, @x)", "@t", T4, "@x", "resolved by restart " + Key);
		}

		public string Name(string part)
		{
			// For example, key "3fa9c1" and part "b1" give "report-3fa9c1-b1", the shape Remove's
			// "report-key-%" pattern relies on.
			return "report-" + Key + "-" + part;
		}

		private static int Insert(string sql, params object[] nameValues)
		{
			// Appends last_insert_id() so that one command returns the new row's auto-increment
			// ID, converted to int.
			return Convert.ToInt32(Db.Scalar(sql + "; select last_insert_id()", nameValues));
		}

		private int Group(string part, int department)
		{
			return Insert("insert into SmarterTicket_AgentGroup (GroupName, GroupDescription, DepartmentID, IsDeleted, GroupAlertAddress, GroupAlertOption) values (@n, '', @d, 0, '', 0)", "@n", Name(part), "@d", department);
		}

		private int Agent(string part, string password, string realName)
		{
			// New agents are non-admins with local authentication and were last active 20 minutes
			// ago.
			return Insert("insert into SmarterTicket_Agent (UserName, IsAdministrator, Password, RealName, Signature, AlertAddress, ShowSidebarHelp, RefreshRate_minutes, WebActive, IsPrimaryAdmin, IsDeleted, LastActive, SignatureIsHtml, MonitorEnabled, MonitorEmailAddress, ForwardingEnabled, IsLDAPAuthenticated) values (@n, 0, @p, @r, '', '', 0, 0, 0, 0, 0, @l, 0, 0, '', 0, 0)",
				"@n", Name(part), "@p", password, "@r", realName, "@l", DateTime.Now.AddMinutes(-20));
		}

		private static void Member(int agent, int group, bool active)
		{
			Db.Execute("insert into SmarterTicket_GroupAgentRelation (AgentID, GroupID, Weight, IsActive, IdleShouldHandoff, IdleShouldAlertAdmin) values (@a, @g, 1, @x, 0, 0)", "@a", agent, "@g", group, "@x", active);
		}

		private string Ticket(int n, int? agent, int group, bool open, bool waiting, DateTime opened, int responseSeconds)
		{
			// The number is the upper-case key, "-RPT-" and n, for example "3FA9C1-RPT-4"; the
			// original group and agent equal the current ones, and a first customer reply is added
			// because ReportTests counts only tickets that have a reply row.
			string number = Key.ToUpperInvariant() + "-RPT-" + n;
			Db.Execute("insert into SmarterTicket_Ticket (TicketNumber, OpenDate, IsOpen, GroupID, AgentID, OriginalGroupID, OriginalAgentID, ResponseTime_Sec, Subject, FromAddress, WaitingOnCustomer, IsPinned, PriorityLevel) values (@t, @o, @open, @g, @a, @g, @a, @r, @s, 'customer@helpdesk.test', @w, 0, 0)",
				"@t", number, "@o", opened, "@open", open, "@g", group, "@a", agent, "@r", responseSeconds, "@s", Name("ticket " + n), "@w", waiting);
			Db.Execute("insert into SmarterTicket_Reply (TicketNumber, AgentID, ReceiveTime, Subject, BodyText, BodyHtml, FromAddress, ToCustomer, FullMimeText, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod) values (@t, @a, @o, @s, 'question', 'question', 'customer@helpdesk.test', 0, '', 'desk@helpdesk.test', 1, 1, 0)",
				"@t", number, "@a", agent, "@o", opened, "@s", Name("ticket " + n));
			return number;
		}

		private static void Login(int agent, int? group, DateTime inTime, DateTime? outTime)
		{
			// A null group marks the row as a web login; otherwise it is an activation in that
			// group.
			Db.Execute("insert into SmarterTicket_AgentLog (AgentID, InTime, OutTime, IsWeb, GroupID) values (@a, @i, @o, @w, @g)", "@a", agent, "@i", inTime, "@o", outTime, "@w", group == null, "@g", group);
		}

		private static void Event(string ticket, int agent, int group, DateTime time, int code)
		{
			// Resolves the TicketID from the ticket number inside the insert, so an unknown number
			// inserts nothing.
			Db.Execute("insert into SmarterTicket_MicroStats (TicketID, AgentID, GroupID, EventTime, EventCode) select TicketID, @a, @g, @e, @c from SmarterTicket_Ticket where TicketNumber = @t", "@a", agent, "@g", group, "@e", time, "@c", code, "@t", ticket);
		}

		public void Dispose()
		{
			Remove(Key);
		}

		/// <summary>Deletes the rows made for the given key: its tickets (also those created through the service), logins, agents, groups and departments.</summary>
		public static void Remove(string key)
		{
			// Matches both the numbers made here and any ticket whose subject carries the
			// "report-key-" prefix.
			string tickets = "select TicketNumber from SmarterTicket_Ticket where TicketNumber like @t or Subject like @k";
			string agents = "select AgentID from SmarterTicket_Agent where UserName like @k";
			object[] p = { "@k", "report-" + key + "-%", "@t", key + "-RPT-%" };
			// Deletion runs children first: event rows while their tickets still resolve the
			// TicketID, then the per-ticket tables and the tickets, then the agents' logs and
			// memberships while the agents still match by name, and last the agents, groups and
			// departments.
			Db.Execute("delete from SmarterTicket_MicroStats where TicketID in (select TicketID from SmarterTicket_Ticket where TicketNumber in (" + tickets + ")) or AgentID in (" + agents + ")", p);
			foreach (string table in new[] { "SmarterTicket_TicketLog", "SmarterTicket_ActionLog", "SmarterTicket_Reply", "SmarterTicket_TicketNote", "SmarterTicket_TicketResolution" })
				Db.Execute("delete from " + table + " where TicketNumber in (select TicketNumber from (" + tickets + ") x)", p);
			Db.Execute("delete from SmarterTicket_Ticket where TicketNumber like @t or Subject like @k", p);
			Db.Execute("delete from SmarterTicket_AgentLog where AgentID in (" + agents + ")", p);
			Db.Execute("delete from SmarterTicket_GroupAgentRelation where AgentID in (" + agents + ")", p);
			Db.Execute("delete from SmarterTicket_Agent where UserName like @k", p);
			Db.Execute("delete from SmarterTicket_AgentGroup where GroupName like @k", p);
			Db.Execute("delete from SmarterTicket_Department where DepartmentName like @k", p);
		}

		// ---- reading the pages ----

		/// <summary>The rows of the grid whose client ID ends with the given ID, as decoded cell texts.</summary>
		public static List<string[]> Grid(string html, string id)
		{
			// The id may carry a naming-container prefix ending in "_", for example
			// "ctl00_Main_HoverGrid1" for "HoverGrid1"; the lazy match stops at the first closing
			// table tag.
			Match table = Regex.Match(html, @"<table[^>]*\bid=""([^""]*_)?" + Regex.Escape(id) + @"""[^>]*>(.*?)</table>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			Assert.True(table.Success, "no grid " + id);
			List<string[]> rows = new List<string[]>();
			foreach (Match tr in Regex.Matches(table.Groups[2].Value, @"<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
			{
				List<string> cells = new List<string>();
				foreach (Match td in Regex.Matches(tr.Groups[1].Value, @"<t[dh][^>]*>(.*?)</t[dh]>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
					cells.Add(Regex.Replace(HttpUtility.HtmlDecode(Regex.Replace(td.Groups[1].Value, "<[^>]+>", "")), @"\s+", " ").Trim());
				rows.Add(cells.ToArray());
			}
			return rows;
		}

		/// <summary>The grid row whose first cell is the given text.</summary>
		public static string[] Row(List<string[]> rows, string first)
		{
			// Empty rows are passed over; on failure the message lists every row, with its cells
			// joined by ";".
			string[] row = rows.Find(r => r.Length > 0 && r[0] == first);
			Assert.True(row != null, "no row " + first + " in: " + string.Join(" | ", rows.ConvertAll(r => string.Join(";", r))));
			return row;
		}

		/// <summary>A count as the grids show it: "-" for none.</summary>
		public static string Shown(long n)
		{
			// N0 follows the test process's culture, so 1234 gives "1,234" under an English
			// culture.
			return n == 0 ? "-" : n.ToString("N0");
		}

		/// <summary>
		/// Asks for a report: sets the settings control's lists (by server ID) and clicks its Get report
		/// button; the column check boxes are cleared first and the given ones checked.
		/// </summary>
		public static string GetReport(WebSession s, Dictionary<string, string> lists, params int[] columns)
		{
			// Every column check box on the form is first set to null, and those named in columns
			// are then overwritten with their value; list entries are mapped from server ID to
			// posted name.
			Dictionary<string, string> changes = new Dictionary<string, string>();
			foreach (string field in s.Fields.Keys)
				if (field.Contains("ColumnsCheckboxList")) changes[field] = null;
			foreach (KeyValuePair<string, string> l in lists)
				changes[s.NameOf(l.Key)] = l.Value;
			foreach (int c in columns)
			{
				// Finds the column box by its value attribute and reads its posted name from the
				// same tag; a missing column fails the test.
				Match box = Regex.Match(s.Html, @"<input[^>]*type=""checkbox""[^>]*name=""([^""]*ColumnsCheckboxList[^""]*)""[^>]*value=""" + c + @"""");
				Assert.True(box.Success, "no column " + c);
				changes[box.Groups[1].Value] = c.ToString();
			}
			return s.Click("GetReportButton", changes);
		}

		/// <summary>A day as the server writes short dates (read from the settings' default start date, a week ago).</summary>
		public static string ServerDate(WebSession s, DateTime day)
		{
			// The last field ending in calStartDate_txtDate holds the default start date, and the
			// first format in which seven days ago renders as exactly that text is used for day;
			// if no format fits, the method throws.
			string shown = null;
			foreach (KeyValuePair<string, string> f in s.Fields)
				if (f.Key.EndsWith("calStartDate_txtDate")) shown = f.Value;
			foreach (string format in new[] { "MM/dd/yyyy", "M/d/yyyy", "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd", "dd.MM.yyyy", "d.M.yyyy" })
				if (DateTime.Today.AddDays(-7).ToString(format, CultureInfo.InvariantCulture) == shown)
					return day.ToString(format, CultureInfo.InvariantCulture);
			throw new InvalidOperationException("unknown date format: " + shown);
		}

		/// <summary>The chart image the page shows, fetched as a browser would; it must be a PNG written into ChartImages/.</summary>
		public static void AssertChart(WebSession s, string imageId)
		{
			// The image id may carry a naming-container prefix; the src must lie under
			// /ChartImages/ and is fetched by a new session without the admin's cookies, and the
			// bytes must begin with the first two bytes of the PNG signature.
			Match img = Regex.Match(s.Html, @"<img[^>]*\bid=""([^""]*_)?" + imageId + @"""[^>]*>", RegexOptions.IgnoreCase);
			Assert.True(img.Success, "no chart image on " + s.Url);
			string src = WebSession.Attr(img.Value, "src");
			Assert.StartsWith("/ChartImages/", src);
			string type;
			byte[] png = new WebSession { }.GetBytes(src, out type);
			Assert.Equal(0x89, png[0]);
			Assert.Equal((byte)'P', png[1]);
		}
	}

	/// <summary>
	/// Binds ReportData to the "report data" collection, so xUnit builds it once before the
	/// collection's first test and disposes it after the last.
	/// </summary>
	[CollectionDefinition("report data")]
	public class ReportDataCollection : ICollectionFixture<ReportData>
	{
	}
}
