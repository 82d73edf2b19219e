/*
 * Drives the running web app through WebSession as a browser would and checks each outcome on the
 * page and, where a page changes data, in the database through Db. Tests that alter shared rows
 * (the primary admin, the admin's group memberships, a directory-backed agent) restore them in
 * finally blocks so that later tests see the original state. The "Portal" collection supplies a
 * shared Portal fixture, whose GroupId gives the admin a group to be active in. The error-page
 * test also reads the app's dated log file from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Portal.Tests
{
	/// <summary>
	/// Sign-in, sign-out and the plumbing pages of the started app, as a browser uses them.
	/// </summary>
	[Collection("Portal")]
	public class SignInTests
	{
		/// <summary>
		/// The app's source folder, reached by climbing five directories up from the test binaries;
		/// the error-page test reads the dated error log in its Config folder.
		/// </summary>
		private static readonly string AppFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../003_EvbeDexSmarterTicket/src"));

		private readonly Portal portal;

		public SignInTests(Portal portal)
		{
			this.portal = portal;
		}

		/// <summary>
		/// Returns the remember-me settings cookie the session holds for the base URL, or null when
		/// there is none.
		/// </summary>
		private static Cookie Remembered(WebSession s)
		{
			return s.Cookies.GetCookies(new Uri(WebSession.BaseUrl)).Cast<Cookie>().FirstOrDefault(c => c.Name == "smarterticketsettings");
		}

		[Fact]
		public void LoginPageRendersItsFormInTheDefaultSkin()
		{
			// A fresh session carries no cookies, so this is the login page as an anonymous
			// visitor gets it.
			WebSession s = new WebSession();
			s.Get("Login.aspx");
			Assert.Equal(200, s.Status);
			Assert.Contains("<form method=\"post\" action=\"Login.aspx\" id=\"frmMain\">", s.Html);
			Assert.Contains("Skins/_default/Style.css", s.Html);
			Assert.True(s.Fields.ContainsKey("txtUserName") && s.Fields.ContainsKey("txtPassword"));
		}

		[Fact]
		public void MenuShowsThePrimaryAdminsItemsAndHidesTheSwitchedOffArchives()
		{
			WebSession s = AppSetup.Admin();
			s.Get("Agent/frmTickets.aspx");
			Assert.Contains("SystemAdmin/frmMrsSettings.aspx", s.Html);
			Assert.Contains("Reports/CustomTrendReport.aspx?groupBy=department", s.Html);
			Assert.DoesNotContain("frmArchives.aspx", s.Html);
		}

		[Fact]
		public void FirstAdminLoginCreatesThePrimaryAdminAndAWrongPasswordIsRefused()
		{
			// A wrong password must leave the browser on the login page with the error text, and
			// this is checked before any rows are changed.
			WebSession wrong = AppSetup.Login("admin", AppSetup.AdminPassword + "x");
			Assert.EndsWith("/Login.aspx", wrong.Url);
			Assert.Contains("The user name or password is not correct.", wrong.Html);

			// Takes the current primary admin out of play (not primary, and deleted) so that no
			// primary admin exists; signing in as admin with the configured password must then
			// create a new primary admin row with a different AgentID.
			long admin = Db.Count("select AgentID from SmarterTicket_Agent where IsPrimaryAdmin = 1 and IsDeleted = 0");
			Db.Execute("update SmarterTicket_Agent set IsPrimaryAdmin = 0, IsDeleted = 1 where AgentID = @a", "@a", admin);
			try
			{
				WebSession s = AppSetup.Login("admin", AppSetup.AdminPassword);
				Assert.Contains("/Agent/frmTickets.aspx", s.Url);
				Assert.Equal(1, Db.Count("select count(*) from SmarterTicket_Agent where IsPrimaryAdmin = 1 and IsAdministrator = 1 and UserName = 'admin' and AgentID <> @a", "@a", admin));
			}
			finally
			{
				// The new admin's log rows are deleted first, while the subquery can still find
				// that admin, then the admin row itself; last, the original admin gets back its
				// primary, undeleted state.
				Db.Execute("delete from SmarterTicket_AgentLog where AgentID in (select AgentID from SmarterTicket_Agent where IsPrimaryAdmin = 1 and AgentID <> @a)", "@a", admin);
				Db.Execute("delete from SmarterTicket_Agent where IsPrimaryAdmin = 1 and AgentID <> @a", "@a", admin);
				Db.Execute("update SmarterTicket_Agent set IsPrimaryAdmin = 1, IsDeleted = 0 where AgentID = @a", "@a", admin);
			}
		}

		[Fact]
		public void RememberMeCookieSignsInANewBrowserSession()
		{
			WebSession s = new WebSession();
			s.Get("Login.aspx");
			// Ticking chkAutoLogin makes the app store the sign-in in a cookie, which the
			// assertion below requires to expire more than five years from now.
			s.Click("LoginImageButton", new Dictionary<string, string> { { "txtUserName", "admin" }, { "txtPassword", AppSetup.AdminPassword }, { "chkAutoLogin", "on" } });
			Cookie cookie = Remembered(s);
			Assert.NotNull(cookie);
			Assert.True(cookie.Expires > DateTime.Now.AddYears(5));

			// A new session that holds only that cookie is sent from Login.aspx straight on to the
			// ticket list, so the cookie alone signs it in.
			WebSession later = new WebSession();
			later.Cookies.Add(cookie);
			later.Get("Login.aspx");
			Assert.Contains("/Agent/frmTickets.aspx", later.Url);

			// An ordinary sign-in without the box overwrites the cookie with the value "empty".
			WebSession forgotten = AppSetup.Login("admin", AppSetup.AdminPassword);
			Assert.Equal("empty", Remembered(forgotten).Value);
		}

		[Fact]
		public void DirectoryAgentSignsInWithTheDirectorysPasswordOnly()
		{
			// testdiragent's password is held by the directory stand-in (stubs/LdapServer/users.txt).
			WebSession admin = AppSetup.Admin();
			// The admin creates the agent through the agent form with AuthModeAD against the
			// localhost directory and a local password that differs from the directory's; the
			// query confirms the row was saved as directory-authenticated.
			admin.Get("SystemAdmin/frmAgent.aspx");
			admin.Click("SaveTextImageButton", new Dictionary<string, string> {
				{ "ucAgent$txtName", "testdiragent" }, { "ucAgent$txtPassword", "not-the-directorys" }, { "ucAgent$txtRealName", "Directory agent" },
				{ "ucAgent$txtRowsPerPage", "14" }, { "ucAgent$AuthMode", "AuthModeAD" }, { "ucAgent$txtAuthModeADDomain", "localhost" } });
			object id = Db.Scalar("select AgentID from SmarterTicket_Agent where UserName = 'testdiragent' and IsDeleted = 0 and IsLDAPAuthenticated = 1");
			Assert.NotNull(id);
			try
			{
				// The local password is refused and the directory's password (equal to the user
				// name) is accepted, so only the directory decides.
				WebSession wrong = AppSetup.Login("testdiragent", "not-the-directorys");
				Assert.EndsWith("/Login.aspx", wrong.Url);
				WebSession s = AppSetup.Login("testdiragent", "testdiragent");
				Assert.Contains("/Agent/frmTickets.aspx", s.Url);
			}
			finally
			{
				// Renames the agent with a suffix and marks it deleted, so that a later run's
				// lookup by name and IsDeleted = 0 finds only its own new row.
				Db.Execute("update SmarterTicket_Agent set UserName = concat(UserName, ' (deleted)'), IsDeleted = 1, DeletionDate = now() where AgentID = @a", "@a", id);
			}
		}

		[Fact]
		public void LogoutCanStopTicketsAndEndsTheSession()
		{
			long admin = Db.Count("select AgentID from SmarterTicket_Agent where IsPrimaryAdmin = 1 and IsDeleted = 0");
			List<long> active = new List<long>();
			// Records the admin's active groups from a group_concat list; a null result (no active
			// group) becomes an empty list.
			foreach (string g in ((string)Db.Scalar("select group_concat(GroupID) from SmarterTicket_GroupAgentRelation where AgentID = @a and IsActive = 1", "@a", admin) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				active.Add(long.Parse(g));
			// Deleting first and then inserting leaves exactly one active membership in the portal
			// group, with no idle logoff, so the logout page has a group to offer to stop.
			Db.Execute("delete from SmarterTicket_GroupAgentRelation where AgentID = @a and GroupID = @g", "@a", admin, "@g", portal.GroupId);
			Db.Execute("insert into SmarterTicket_GroupAgentRelation (AgentID, GroupID, Weight, IsActive, IdleLogoffMinutes, IdleShouldHandoff, IdleShouldAlertAdmin) values (@a, @g, 0, 1, 0, 0, 0)", "@a", admin, "@g", portal.GroupId);
			try
			{
				WebSession s = AppSetup.Admin();
				// Reads the database's own clock, with milliseconds, after signing in, so the web
				// log row opened by that sign-in has an InTime before it whatever the test
				// machine's clock says.
				DateTime before = (DateTime)Db.Scalar("select now(3)");
				s.Get("Logout.aspx");
				Assert.Contains("Stop receiving tickets in all groups", s.Html);
				// chkGoInactive is resolved from its server ID to its posted name; after logout no
				// membership may be active, no earlier web log row may still be open, and the
				// ticket list must send the browser back to the login page.
				s.Click("OKButton", new Dictionary<string, string> { { s.NameOf("chkGoInactive"), "on" } });
				Assert.EndsWith("/Default.aspx", s.Url);
				Assert.Equal(0, Db.Count("select count(*) from SmarterTicket_GroupAgentRelation where AgentID = @a and IsActive = 1", "@a", admin));
				Assert.Equal(0, Db.Count("select count(*) from SmarterTicket_AgentLog where AgentID = @a and IsWeb = 1 and InTime < @t and OutTime is null", "@a", admin, "@t", before));
				s.Get("Agent/frmTickets.aspx");
				Assert.Contains("/Login.aspx", s.Url);
			}
			finally
			{
				// Removes the temporary portal-group membership, then reactivates only the groups
				// recorded before the test.
				Db.Execute("delete from SmarterTicket_GroupAgentRelation where AgentID = @a and GroupID = @g", "@a", admin, "@g", portal.GroupId);
				foreach (long g in active)
					Db.Execute("update SmarterTicket_GroupAgentRelation set IsActive = 1 where AgentID = @a and GroupID = @g", "@a", admin, "@g", g);
			}
		}

		[Fact]
		public void KeepAliveAndPingKeepTheSignedInSession()
		{
			WebSession s = AppSetup.Admin();
			s.Get("frmKeepAlive.aspx");
			// The keep-alive page reloads itself every 540 seconds and prints a time with
			// milliseconds and a number; after it and Ping, the session must still reach the
			// ticket list.
			Assert.Contains("<meta http-equiv=\"refresh\" content=\"540\">", s.Html);
			Assert.Matches(@"<body>\d\d:\d\d:\d\d\.\d{3} - \d+</body>", s.Html);
			s.Get("Ping.aspx");
			Assert.Equal(200, s.Status);
			s.Get("Agent/frmTickets.aspx");
			Assert.Contains("/Agent/frmTickets.aspx", s.Url);
		}

		[Fact]
		public void ErrorPageNamesTheFailedPageAndLogsTheError()
		{
			WebSession s = new WebSession();
			// A non-numeric category ID makes the page fail with status 500, which gives frmError
			// a FormatException to log.
			s.Get("Customer/KBCategory.aspx?categoryid=portal-not-a-number");
			Assert.Equal(500, s.Status);
			// The log name carries today's date as yyyy.MM.dd; its length is taken before the
			// error page is requested, so only what that request appends is read below, and a
			// missing file counts as empty.
			string log = Path.Combine(AppFolder, "Config", "ErrorLog " + DateTime.Now.ToString("yyyy.MM.dd") + ".txt");
			long length = File.Exists(log) ? new FileInfo(log).Length : 0;
			s.Get("frmError.aspx?aspxerrorpath=/Customer/KBCategory.aspx");
			Assert.Contains("An error occurred while processing the request.", s.Html);
			Assert.Contains("/Customer/KBCategory.aspx", s.Html);
			Assert.Contains("javascript:history.back()", s.Html);
			// FileShare.ReadWrite allows the file to be opened while the app may still hold it for
			// writing; reading starts at the remembered length.
			using (FileStream f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				f.Seek(length, SeekOrigin.Begin);
				string added = new StreamReader(f).ReadToEnd();
				Assert.Contains("Exception caught by frmError.aspx", added);
				Assert.Contains("FormatException", added);
			}
		}

		[Fact]
		public void AboutShowsProductVersionAndCopyright()
		{
			WebSession s = new WebSession();
			s.Get("About/About.aspx");
			Assert.Matches(@"SmarterTicket \w+ Edition v\.\d+\.\d+\.\d+", s.Html);
			Assert.Contains("Copyright &#169; 2005-" + DateTime.Now.Year, s.Html);
			Assert.Contains("EvbeDex. All rights reserved.", s.Html);
		}

		[Fact]
		public void CheckUpRendersAllItsResultsWhenTheInternetIsAway()
		{
			WebSession s = new WebSession();
			s.Get("About/CheckUp.aspx");
			// With no internet reachable, the outside web check must show FAIL while the Config
			// write and SQL checks pass and the page still finishes.
			Assert.Contains("/Config/ write test: <font color=green>pass</font>", s.Html);
			Assert.Contains("Web test (Google): <font color=red>**FAIL**</font>", s.Html);
			Assert.Contains("SQL Connect test: <font color=green>pass</font>", s.Html);
			Assert.Contains("Test finished:", s.Html);
			// The chart link follows an escaped "PNG->" label; the fetched picture must start with
			// the PNG signature bytes 0x89 and 'P'.
			Match chart = Regex.Match(s.Html, @"PNG-&gt;<img src=""(/ChartImages/[0-9a-f-]+\.png)""");
			Assert.True(chart.Success, "no chart picture");
			string type;
			byte[] png = s.GetBytes(chart.Groups[1].Value, out type);
			Assert.Equal(0x89, png[0]);
			Assert.Equal((byte)'P', png[1]);
		}
	}
}
