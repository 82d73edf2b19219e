using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using EvbeDex.Tests.Shared;
using Xunit;

// The wizard test points the app at another database for a moment: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Admin.Tests
{
	/// <summary>What the admin page tests share: names unique to the run, the page's result line, the app folder.</summary>
	public static class AdminSite
	{
		public static string NewRun()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		/// <summary>A session signed in as the primary admin, on a database that has the tables.</summary>
		public static WebSession Admin()
		{
			AppSetup.EnsureDatabase();
			return AppSetup.Admin();
		}

		/// <summary>The page's result line ("success: ..." or "failure: ..."), or "" when there is none.</summary>
		public static string Result(WebSession s)
		{
			Match m = Regex.Match(s.Html, @"<div class='tiptext(success|failure)'>(.*?)</div>", RegexOptions.Singleline);
			return m.Success ? m.Groups[1].Value + ": " + HttpUtility.HtmlDecode(m.Groups[2].Value) : "";
		}

		/// <summary>The page as text, tags removed.</summary>
		public static string Text(string html)
		{
			html = Regex.Replace(html, @"<script.*?</script>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			return Regex.Replace(HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")), @"\s+", " ");
		}

		/// <summary>The web application's folder (003_EvbeDexSmarterTicket/src) of this checkout.</summary>
		public static string AppPath(string relative)
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string app = Path.Combine(dir.FullName, "003_EvbeDexSmarterTicket", "src");
				if (Directory.Exists(app))
					return Path.Combine(app, relative);
			}
			throw new DirectoryNotFoundException("003_EvbeDexSmarterTicket/src");
		}

		public static int Id(string sql, params object[] nameValues)
		{
			object o = Db.Scalar(sql, nameValues);
			if (o == null)
				throw new InvalidOperationException("no row for: " + sql);
			return Convert.ToInt32(o);
		}

		/// <summary>A department of its own with one group, written as a precondition.</summary>
		public static int NewDepartment(string name)
		{
			Db.Execute("insert into smarterticket_department (DepartmentName, VisibleToCustomers, EmailAddress, AutoRespMessage, AutoRespTime_min, IsDeleted, UseSmtpAuth, DontAutorespond, ShowInSubmitTicket, AllowNewPopTickets) values (@n, 0, '', '', 0, 0, 0, 1, 0, 0)", "@n", name);
			int dept = Id("select DepartmentID from smarterticket_department where DepartmentName = @n", "@n", name);
			Db.Execute("insert into smarterticket_agentgroup (GroupName, GroupDescription, DepartmentID, IsDeleted, GroupAlertAddress, GroupAlertOption) values (@n, '', @d, 0, '', 0)", "@n", name + "-front", "@d", dept);
			Db.Execute("update smarterticket_department set FrontLineGroupID = (select GroupID from smarterticket_agentgroup where GroupName = @n) where DepartmentID = @d", "@n", name + "-front", "@d", dept);
			return dept;
		}

		public static void DropDepartment(int dept)
		{
			Db.Execute("update smarterticket_agentgroup set IsDeleted = 1 where DepartmentID = @d", "@d", dept);
			Db.Execute("update smarterticket_department set IsDeleted = 1 where DepartmentID = @d", "@d", dept);
		}
	}

	/// <summary>
	/// The free edition allows one agent besides the primary admin: the agents that other tests left
	/// active are set aside (marked deleted) while a test creates its own, and put back after it.
	/// </summary>
	public sealed class AgentSlot : IDisposable
	{
		private readonly string parked;

		public AgentSlot()
		{
			parked = (string)Db.Scalar("select group_concat(AgentID) from smarterticket_agent where IsDeleted = 0 and IsPrimaryAdmin = 0") ?? "";
			Db.Execute("update smarterticket_agent set IsDeleted = 1 where find_in_set(AgentID, @ids)", "@ids", parked);
		}

		public void Dispose()
		{
			Db.Execute("update smarterticket_agent set IsDeleted = 0 where find_in_set(AgentID, @ids)", "@ids", parked);
		}
	}
}
