using System;
using System.Collections.Generic;

namespace EvbeDex.Tests.Shared
{
	/// <summary>
	/// Brings the started app's database to its first-run state through the app's own path (the first
	/// "admin" login leads to the database setup wizard, which creates the schema), and signs in.
	/// </summary>
	public static class AppSetup
	{
		private static readonly object locker = new object();

		public const string AdminPassword = "admin";

		public static void EnsureDatabase()
		{
			lock (locker)
			{
				if (Db.Count("select count(*) from information_schema.tables where table_schema = database() and table_name = 'smarterticket_constants'") > 0)
					return;
				WebSession s = new WebSession();
				s.Get("Login.aspx");
				s.PostBack(new Dictionary<string, string> { { "txtUserName", "admin" }, { "txtPassword", AdminPassword } }, "LoginImageButton");
				if (s.Url.IndexOf("frmMrsSettings.aspx", StringComparison.OrdinalIgnoreCase) < 0)
					throw new InvalidOperationException("the first admin login did not lead to the setup wizard: " + s.Url);
				s.Click("NextImageButton");
				s.Click("NextInitButton");
				if (Db.Count("select count(*) from information_schema.tables where table_schema = database() and table_name = 'smarterticket_constants'") == 0)
					throw new InvalidOperationException("the setup wizard did not create the database: " + s.Html);
			}
		}

		/// <summary>A session signed in as the primary admin (through the login form).</summary>
		public static WebSession Admin()
		{
			EnsureDatabase();
			return Login("admin", AdminPassword);
		}

		/// <summary>A session signed in through the login form.</summary>
		public static WebSession Login(string user, string password)
		{
			WebSession s = new WebSession();
			s.Get("Login.aspx");
			s.PostBack(new Dictionary<string, string> { { "txtUserName", user }, { "txtPassword", password } }, "LoginImageButton");
			return s;
		}
	}
}
