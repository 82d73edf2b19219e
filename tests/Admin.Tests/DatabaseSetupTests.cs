/*
 * Drives the admin pages through a session signed in as the primary admin and checks their effects
 * in the database and in the app's config files. The wizard test points the app at a throwaway
 * database, and its finally block points it back at smarterticket before dropping that database.
 * The activation test submits a key made up for the run and checks the refusal, the log line and
 * that no key was stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Admin.Tests
{
	/// <summary>The database setup wizard (SystemAdmin/frmMrsSettings.aspx) and the activation page.</summary>
	public class DatabaseSetupTests
	{
		/// <summary>
		/// Read on every access rather than kept, so each assert sees what the last click wrote to
		/// SystemSettings.xml.
		/// </summary>
		private static string SettingsFile
		{
			get { return File.ReadAllText(AdminSite.AppPath(Path.Combine("Config", "SystemSettings.xml"))); }
		}

		[Fact]
		public void WizardCreatesAThrowawayDatabaseAndIsPutBack()
		{
			string name = "smarterticket_test_" + AdminSite.NewRun();
			// Created empty here; the wizard is only expected to write its name to the settings
			// and then create the tables in it.
			Db.Execute("create database " + name);
			WebSession s = AdminSite.Admin();
			try
			{
				// First-run path: the settings reach the file, then the embedded scripts make the tables.
				s.Get("SystemAdmin/frmMrsSettings.aspx?nodb=true");
				s.Click("NextImageButton", new Dictionary<string, string> { { "txtDbName", name } });
				Assert.Contains("DATABASE=" + name + ";", SettingsFile);
				s.Click("NextInitButton");
				Assert.StartsWith("success", AdminSite.Result(s));
				Assert.Equal("18", Convert.ToString(Db.Scalar("select VersionNumber from " + name + ".smarterticket_constants where PK = 1")));
				Assert.Equal(1L, Db.Count("select count(*) from " + name + ".smarterticket_department where DepartmentName = 'Support'"));

				// A password the server refuses is not saved, and the app keeps its database.
				s.Get("SystemAdmin/frmMrsSettings.aspx");
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtDbName", "smarterticket" }, { "txtSqlPassword", "wrong" } });
				Assert.StartsWith("failure", AdminSite.Result(s));
				Assert.Contains("DATABASE=" + name + ";", SettingsFile);
				WebSession portal = new WebSession();
				portal.Get("Customer/KB.aspx");
				Assert.Equal(200, portal.Status);
			}
			finally
			{
				// Runs even when an assert above fails, so the app is pointed back at
				// smarterticket before the throwaway database is dropped.
				s.Get("SystemAdmin/frmMrsSettings.aspx");
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtDbName", "smarterticket" }, { "txtSqlPassword", "" } });
				Db.Execute("drop database if exists " + name);
			}
			// These follow the finally block, so they check the restoring save, not the refused
			// password.
			Assert.StartsWith("success", AdminSite.Result(s));
			Assert.Contains("DATABASE=smarterticket;", SettingsFile);
		}

		[Fact]
		public void ActivationShowsTheFreeEditionAndTheServiceRefusal()
		{
			string key = "ADMIN-" + AdminSite.NewRun().ToUpperInvariant();
			WebSession s = AdminSite.Admin();
			s.Get("SystemAdmin/frmActivation.aspx");
			Assert.Contains("free edition", AdminSite.Text(s.Html));
			s.Click("ActivateImageButton");
			s.Click("btnActivationStep1", new Dictionary<string, string> { { "txtLKey", key } });
			// The stand-in answered the lookup (a lost connection gives another message) and said no.
			Assert.Equal("failure: This license key does not exist.", AdminSite.Result(s));
			// The key is unique to this run, so a matching log line can only come from this
			// request.
			Assert.Contains("GetLicenseInformation " + key + ": unknown key", File.ReadAllText(AdminSite.AppPath(Path.Combine("Config", "ActivationLog.txt"))));
			s.Get("SystemAdmin/frmActivation.aspx");
			Assert.Contains("free edition", AdminSite.Text(s.Html));
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_globalsettings where SettingName = 'LicenseKey' and SettingValue <> ''"));
		}
	}
}
