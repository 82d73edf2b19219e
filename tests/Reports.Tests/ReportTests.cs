/*
 * Opens each report page as the admin, reads its grid through ReportData.Grid, and compares each
 * figure with a count queried from the database, so rows other than the seeded ones are counted on
 * both sides. Current-status pages are read as served. Reports with settings are first posted
 * through ReportData.GetReport, with a filter such as "A" plus an agent ID and the columns to
 * show. The seeded rows make sure the figures checked are not all empty. These tests only read;
 * the shared ReportData removes its rows afterwards.
 */
using System;
using System.Collections.Generic;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Reports.Tests
{
	/// <summary>
	/// Each report as the admin sees it: the figures on the page are those of the rows in the database.
	/// </summary>
	[Collection("report data")]
	public class ReportTests
	{
		private readonly ReportData d;

		public ReportTests(ReportData data)
		{
			d = data;
		}

		private static long Tickets(string where, params object[] nameValues)
		{
			// Counts undeleted tickets that have at least one reply row, plus the caller's
			// condition on alias T with its own parameters.
			return Db.Count("select count(*) from SmarterTicket_Ticket T where T.DeletedDate is null and exists (select 1 from SmarterTicket_Reply R where R.TicketNumber = T.TicketNumber) and " + where, nameValues);
		}

		private static string Status(int agent)
		{
			// Amy, active in one of her two groups, gives "Yes (1/2)"; an agent with no active
			// membership gives "No (0/n)".
			long active = Db.Count("select count(*) from SmarterTicket_GroupAgentRelation where AgentID = @a and IsActive = 1", "@a", agent);
			long all = Db.Count("select count(*) from SmarterTicket_GroupAgentRelation where AgentID = @a", "@a", agent);
			return (active == 0 ? "No" : "Yes") + " (" + active + "/" + all + ")";
		}

		[Fact]
		public void CurrentStatusByAgent()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/CurrentStatusByAgent.aspx");
			ReportData.AssertChart(s, "ChartImage1");
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			// Column 1 is the status, 2 the open tickets not waiting and 3 the waiting ones; from
			// the seeded rows alone Amy has 2 (T1, T3) and 1 (T2), and Bob 1 (T5) and 1 (T6).
			foreach (int agent in new[] { d.Amy, d.Bob })
			{
				string[] row = ReportData.Row(rows, (agent == d.Amy ? "Amy " : "Bob ") + d.Key);
				Assert.Equal(Status(agent), row[1]);
				Assert.Equal(ReportData.Shown(Tickets("T.AgentID = @a and T.IsOpen = 1 and T.WaitingOnCustomer = 0", "@a", agent)), row[2]);
				Assert.Equal(ReportData.Shown(Tickets("T.AgentID = @a and T.IsOpen = 1 and T.WaitingOnCustomer = 1", "@a", agent)), row[3]);
			}
			// The Queue row counts every undeleted open ticket without an agent, T7 among them.
			Assert.Equal(ReportData.Shown(Db.Count("select count(*) from SmarterTicket_Ticket where AgentID is null and IsOpen = 1 and DeletedDate is null")), ReportData.Row(rows, "Queue")[2]);
		}

		[Fact]
		public void CurrentStatusByGroup()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/CurrentStatusByGroup.aspx");
			ReportData.AssertChart(s, "ChartImage1");
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			foreach (int group in new[] { d.GroupA1, d.GroupA2, d.GroupB1 })
			{
				string[] row = ReportData.Row(rows, (string)Db.Scalar("select GroupName from SmarterTicket_AgentGroup where GroupID = @g", "@g", group));
				long loggedIn = Db.Count("select count(*) from SmarterTicket_GroupAgentRelation where GroupID = @g and IsActive = 1", "@g", group);
				// From the seeded rows a1 shows "1 logged in" (Amy), a2 "-" and b1 "1 logged in"
				// (Bob); column 4 counts the group's unassigned open tickets, so b1 includes T7.
				Assert.Equal(loggedIn == 0 ? "-" : loggedIn + " logged in", row[1]);
				Assert.Equal(ReportData.Shown(Tickets("T.GroupID = @g and T.AgentID is not null and T.IsOpen = 1 and T.WaitingOnCustomer = 0", "@g", group)), row[2]);
				Assert.Equal(ReportData.Shown(Tickets("T.GroupID = @g and T.AgentID is not null and T.IsOpen = 1 and T.WaitingOnCustomer = 1", "@g", group)), row[3]);
				Assert.Equal(ReportData.Shown(Db.Count("select count(*) from SmarterTicket_Ticket where GroupID = @g and AgentID is null and IsOpen = 1 and DeletedDate is null", "@g", group)), row[4]);
			}
		}

		[Fact]
		public void CurrentStatusByDepartment()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/CurrentStatusByDepartment.aspx");
			ReportData.AssertChart(s, "ChartImage1");
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			foreach (int dept in new[] { d.North, d.South })
			{
				string[] row = ReportData.Row(rows, (string)Db.Scalar("select DepartmentName from SmarterTicket_Department where DepartmentID = @d", "@d", dept));
				// inDept limits tickets to the department's groups, and the logged-in count sums
				// active memberships over those groups, so North and South each get 1 from the
				// seeded rows.
				string inDept = " and T.GroupID in (select GroupID from SmarterTicket_AgentGroup where DepartmentID = @d)";
				long loggedIn = Db.Count("select count(*) from SmarterTicket_GroupAgentRelation R join SmarterTicket_AgentGroup G on G.GroupID = R.GroupID where G.DepartmentID = @d and R.IsActive = 1", "@d", dept);
				Assert.Equal(loggedIn == 0 ? "-" : loggedIn + " logged in", row[1]);
				Assert.Equal(ReportData.Shown(Tickets("T.AgentID is not null and T.IsOpen = 1 and T.WaitingOnCustomer = 0" + inDept, "@d", dept)), row[2]);
				Assert.Equal(ReportData.Shown(Tickets("T.AgentID is not null and T.IsOpen = 1 and T.WaitingOnCustomer = 1" + inDept, "@d", dept)), row[3]);
				Assert.Equal(ReportData.Shown(Db.Count("select count(*) from SmarterTicket_Ticket T where T.AgentID is null and T.IsOpen = 1 and T.DeletedDate is null" + inDept, "@d", dept)), row[4]);
			}
		}

		[Fact]
		public void ActiveAgents()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/ActiveAgents.aspx");
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			// Active agents are listed under a "department / group" heading row, so Bob's row
			// follows b1's heading, and a2's heading is followed by "No active agents".
			int b1 = rows.FindIndex(r => r[0] == d.Name("south") + " / " + d.Name("b1"));
			Assert.True(b1 >= 0, "no heading for group b1");
			string[] bob = rows[b1 + 1];
			Assert.Equal("Bob " + d.Key, bob[0]);
			// This count is shown as a plain number, not in Shown's form.
			Assert.Equal(Tickets("T.AgentID = @a and T.GroupID = @g and T.IsOpen = 1 and T.WaitingOnCustomer = 0", "@a", d.Bob, "@g", d.GroupB1).ToString(), bob[1]);
			// Bob's group login has been open for about two and a half hours.
			DateTime since = (DateTime)Db.Scalar("select max(InTime) from SmarterTicket_AgentLog where AgentID = @a and GroupID = @g and IsWeb = 0", "@a", d.Bob, "@g", d.GroupB1);
			TimeSpan on = DateTime.Now - since;
			// The page is rendered before the test reads the clock, so its minutes may be one less
			// across a minute boundary: 150 minutes is accepted as "2 h 30 min" or "2 h 29 min".
			Assert.Contains(bob[2], new[] { (int)on.TotalHours + " h " + on.Minutes + " min", (int)on.TotalHours + " h " + (on.Minutes - 1) + " min" });
			int a2 = rows.FindIndex(r => r[0] == d.Name("north") + " / " + d.Name("a2"));
			Assert.Equal("No active agents", rows[a2 + 1][0]);
		}
		private static string HoursMinutes(long minutes)
		{
			// 415 gives "6:55", 5 gives "0:05", and 0 gives "-".
			return minutes < 1 ? "-" : (minutes / 60) + ":" + (minutes % 60).ToString("00");
		}

		private static long LoggedMinutes(int agent, string where, params object[] nameValues)
		{
			// Puts "@a" and the agent first, then the caller's pairs; an open login gives a null
			// difference that sum skips, and no rows give 0 through coalesce.
			object[] all = new object[nameValues.Length + 2];
			all[0] = "@a";
			all[1] = agent;
			nameValues.CopyTo(all, 2);
			return Db.Count("select coalesce(sum(timestampdiff(minute, InTime, OutTime)), 0) from SmarterTicket_AgentLog where AgentID = @a and " + where, all);
		}

		[Fact]
		public void LoginsByAgent()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/LoginsByAgent.aspx");
			// Posted with default settings; Amy's rows must show 6:55 (a1) and 0:45 (a2) of group
			// time, and 7:50 of web time in both.
			ReportData.GetReport(s, new Dictionary<string, string>());
			ReportData.AssertChart(s, "ChartImage1");
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			foreach (int group in new[] { d.GroupA1, d.GroupA2 })
			{
				string[] row = rows.Find(r => r[0] == "Amy " + d.Key && r[1] == d.Name(group == d.GroupA1 ? "a1" : "a2"));
				Assert.NotNull(row);
				Assert.Equal(HoursMinutes(LoggedMinutes(d.Amy, "IsWeb = 0 and GroupID = @g", "@g", group)), row[2]);
				Assert.Equal(HoursMinutes(LoggedMinutes(d.Amy, "IsWeb = 1")), row[3]);
			}
		}

		[Fact]
		public void LoginDetail()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/LoginDetailReport.aspx");
			// "A" plus Amy's ID picks her in the filter; the heading row is dropped so the rows
			// line up with her log rows, read below in InTime order.
			ReportData.GetReport(s, new Dictionary<string, string> { { "FilterList", "A" + d.Amy } });
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			rows.RemoveAt(0);
			List<object[]> logs = new List<object[]>();
			// A reader of its own keeps the column types: InTime, IsWeb, the group name (null for
			// web logins) and the minutes between InTime and OutTime.
			using (var con = new MySqlConnector.MySqlConnection(Db.ConnectionString))
			{
				con.Open();
				var cmd = new MySqlConnector.MySqlCommand("select L.InTime, L.IsWeb, G.GroupName, timestampdiff(minute, L.InTime, L.OutTime) from SmarterTicket_AgentLog L left join SmarterTicket_AgentGroup G on G.GroupID = L.GroupID where L.AgentID = @a order by L.InTime", con);
				cmd.Parameters.AddWithValue("@a", d.Amy);
				using (var r = cmd.ExecuteReader())
					while (r.Read()) logs.Add(new object[] { r.GetDateTime(0), r.GetBoolean(1), r.IsDBNull(2) ? null : r.GetString(2), r.GetInt64(3) });
			}
			Assert.Equal(logs.Count, rows.Count);
			for (int i = 0; i < logs.Count; i++)
			{
				long minutes = (long)logs[i][3];
				Assert.Equal("Amy " + d.Key, rows[i][0]);
				Assert.Equal((bool)logs[i][1] ? "Web login" : "Activated in group " + logs[i][2], rows[i][1]);
				Assert.StartsWith(ReportData.ServerDate(s, (DateTime)logs[i][0]) + " ", rows[i][2]);
				// 200 minutes show as "3h 20m", while 45 show as "45m".
				Assert.Equal(minutes >= 60 ? (minutes / 60) + "h " + (minutes % 60) + "m" : minutes + "m", rows[i][4]);
			}
		}

		[Fact]
		public void ResponseTimes()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/ResponseTimes.aspx?scope=agent");
			ReportData.GetReport(s, new Dictionary<string, string> { { "FilterList", "A" + d.Amy } });
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			// One heading row and 24 hour rows; every cell outside the first column that holds ":"
			// is counted, so the page may show no average beyond those expected.
			Assert.Equal(25, rows.Count);
			int shown = 0;
			foreach (string[] row in rows.GetRange(1, 24))
				foreach (string cell in row)
					if (cell.Contains(":") && cell != row[0]) shown++;
			int expected = 0;
			// Each day from seven days ago through today has a column headed with the server's
			// short date; T1's 600 seconds at 9:00 on Day1 must read "0:10" in rows[10], T4's 300
			// "0:05" and T2's 1200 "0:20", and T3's 0 is excluded.
			for (DateTime day = DateTime.Today.AddDays(-7); day <= DateTime.Today; day = day.AddDays(1))
			{
				int column = Array.IndexOf(rows[0], ReportData.ServerDate(s, day));
				Assert.True(column > 0, "no column for " + day);
				for (int hour = 0; hour < 24; hour++)
				{
					object avg = Db.Scalar("select avg(ResponseTime_Sec) from SmarterTicket_Ticket where OriginalAgentID = @a and ResponseTime_Sec > 0 and DeletedDate is null and OpenDate >= @from and OpenDate < @to",
						"@a", d.Amy, "@from", day.AddHours(hour), "@to", day.AddHours(hour + 1));
					if (avg == null) continue;
					expected++;
					// Convert.ToInt32 rounds the average to whole seconds, and only Hours and
					// Minutes are written.
					TimeSpan t = TimeSpan.FromSeconds(Convert.ToInt32(avg));
					Assert.Equal(t.Hours + ":" + t.Minutes.ToString("00"), rows[hour + 1][column]);
				}
			}
			Assert.True(expected > 0);
			Assert.Equal(expected, shown);
		}

		[Fact]
		public void ResponseTimeDetail()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/ResponseTimeDetailReport.aspx");
			// Posts "0" as the MaxRowsList value; rows are then found by the ticket number in the
			// second column.
			ReportData.GetReport(s, new Dictionary<string, string> { { "MaxRowsList", "0" } });
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			foreach (string ticket in new[] { d.T1, d.T2, d.T4, d.T5 })
			{
				string[] row = rows.Find(r => r.Length > 1 && r[1] == ticket);
				Assert.True(row != null, "no row for " + ticket);
				// From the ticket's "e-mail received" to the next reply, waiting mark or close.
				long minutes = Db.Count("select timestampdiff(minute, S.EventTime, min(E.EventTime)) from SmarterTicket_MicroStats S join SmarterTicket_Ticket T on T.TicketID = S.TicketID join SmarterTicket_MicroStats E on E.TicketID = S.TicketID and E.EventCode in (3, 8, 10, 11, 15) and E.EventTime >= S.EventTime where T.TicketNumber = @t and S.EventCode = 2 group by S.EventTime", "@t", ticket);
				Assert.Equal(HoursMinutes(minutes), row[0]);
				// T4 must read "Closed", T2 "Waiting", T1 and T5 "Open"; the fourth column is the
				// real name of the assigned agent.
				Assert.Equal(Db.Count("select IsOpen from SmarterTicket_Ticket where TicketNumber = @t", "@t", ticket) == 0 ? "Closed" : Db.Count("select WaitingOnCustomer from SmarterTicket_Ticket where TicketNumber = @t", "@t", ticket) == 1 ? "Waiting" : "Open", row[2]);
				Assert.Equal(Db.Scalar("select RealName from SmarterTicket_Agent where AgentID = (select AgentID from SmarterTicket_Ticket where TicketNumber = @t)", "@t", ticket), row[3]);
			}
		}

		[Fact]
		public void CustomBreakdownByDepartment()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/CustomBreakdownReport.aspx?groupBy=department");
			// The headings for columns 2 and 16 are checked next; counting from seven days ago,
			// the seeded events give North 3 and 1 (T1, T4, T2; then T1) and South 1 and 1 (T5).
			ReportData.GetReport(s, new Dictionary<string, string> { { "FilterList", "" } }, 2, 16);
			ReportData.AssertChart(s, "ChartImage1");
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			Assert.Equal(new[] { "Name", "E-mails received", "New tickets received" }, rows[0]);
			foreach (int dept in new[] { d.North, d.South })
			{
				string[] row = ReportData.Row(rows, (string)Db.Scalar("select DepartmentName from SmarterTicket_Department where DepartmentID = @d", "@d", dept));
				for (int i = 0; i < 2; i++)
					Assert.Equal(ReportData.Shown(Db.Count("select count(*) from SmarterTicket_MicroStats where EventCode = @c and AgentID is not null and EventTime >= @from and GroupID in (select GroupID from SmarterTicket_AgentGroup where DepartmentID = @d)",
						"@c", i == 0 ? 2 : 16, "@from", DateTime.Today.AddDays(-7), "@d", dept)), row[i + 1]);
			}
		}

		[Fact]
		public void CustomTrendByAgent()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Reports/CustomTrendReport.aspx?groupBy=agent");
			ReportData.GetReport(s, new Dictionary<string, string> { { "FilterList", "A" + d.Amy }, { "GroupByTimeList", "daily" }, { "TotalOrAverageList", "total" } }, 2, 11, 13);
			ReportData.AssertChart(s, "ChartImage1");
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			Assert.Equal(new[] { "Period", "E-mails received", "E-mails sent", "Notes" }, rows[0]);
			// The heading plus one row per day from seven days ago through today makes 9; Day1
			// must show 2, 1 and "-" for Amy.
			Assert.Equal(9, rows.Count);
			int[] codes = { 2, 11, 13 };
			for (DateTime day = DateTime.Today.AddDays(-7); day <= DateTime.Today; day = day.AddDays(1))
			{
				string[] row = ReportData.Row(rows, ReportData.ServerDate(s, day));
				for (int i = 0; i < codes.Length; i++)
					Assert.Equal(ReportData.Shown(Db.Count("select count(*) from SmarterTicket_MicroStats where AgentID = @a and EventCode = @c and EventTime >= @from and EventTime < @to",
						"@a", d.Amy, "@c", codes[i], "@from", day, "@to", day.AddDays(1))), row[i + 1]);
			}
		}

		private void EditedTexts(string page, int code, string table, string column)
		{
			WebSession s = AppSetup.Admin();
			s.Get(page);
			ReportData.GetReport(s, new Dictionary<string, string> { { "FilterList", "" } });
			List<string[]> rows = ReportData.Grid(s.Html, "HoverGrid1");
			// This fixture's rows are the ones whose ticket number starts with the upper-case key;
			// their count must match the events of the code, which gives 2 notes (T1, T5) and 1
			// resolution (T4).
			List<string[]> mine = rows.FindAll(r => r.Length > 1 && r[1].StartsWith(d.Key.ToUpperInvariant() + "-"));
			Assert.Equal(Db.Count("select count(*) from SmarterTicket_MicroStats S join SmarterTicket_Ticket T on T.TicketID = S.TicketID where S.EventCode = @c and T.TicketNumber like @k", "@c", code, "@k", d.Key + "-%"), mine.Count);
			foreach (string[] row in mine)
			{
				// Column 3 must equal the stored text, column 2 the event agent's real name, and
				// column 0 must start with the event's date in the server's format.
				Assert.Equal(Db.Scalar("select " + column + " from " + table + " where TicketNumber = @t", "@t", row[1]), row[3]);
				Assert.Equal(Db.Scalar("select A.RealName from SmarterTicket_MicroStats S join SmarterTicket_Ticket T on T.TicketID = S.TicketID join SmarterTicket_Agent A on A.AgentID = S.AgentID where S.EventCode = @c and T.TicketNumber = @t", "@c", code, "@t", row[1]), row[2]);
				Assert.StartsWith(ReportData.ServerDate(s, ((DateTime)Db.Scalar("select S.EventTime from SmarterTicket_MicroStats S join SmarterTicket_Ticket T on T.TicketID = S.TicketID where S.EventCode = @c and T.TicketNumber = @t", "@c", code, "@t", row[1])).Date), row[0]);
			}
		}

		[Fact]
		public void Notes()
		{
			EditedTexts("Reports/NotesReport.aspx", 13, "SmarterTicket_TicketNote", "NoteText");
		}

		[Fact]
		public void Resolutions()
		{
			EditedTexts("Reports/ResolutionsReport.aspx", 14, "SmarterTicket_TicketResolution", "ResolutionText");
		}
	}
}
