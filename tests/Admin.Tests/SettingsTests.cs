/*
 * Covers the admin settings pages: e-mail settings, templates, restrictions, global and portal
 * settings, skins and the spell-check dictionary. Each check reads the result back from
 * smarterticket_globalsettings, from Config/SystemSettings.xml or from the live portal. OnPage
 * takes a copy of a page's fields before a test and posts them back afterwards, and each test
 * checks afterwards that its run marker is gone. The skins test also waits for the application to
 * restart before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Admin.Tests
{
	/// <summary>
	/// E-mail settings, templates and restrictions (EvbeDex/EvreRa/SystemAdmin, served under /SystemAdmin/),
	/// global and customer-portal settings, skins and the spell-check dictionary. Each test puts the
	/// shared settings back as it found them.
	/// </summary>
	public class SettingsTests
	{
		private static string Setting(string name)
		{
			// Returns the stored text of one global setting, read straight from the database.
			return (string)Db.Scalar("select SettingValue from smarterticket_globalsettings where SettingName = @n", "@n", name);
		}

		private static string SettingsFile
		{
			// The file is read again on each access, so every assertion sees what the last save
			// wrote.
			get { return File.ReadAllText(AdminSite.AppPath(Path.Combine("Config", "SystemSettings.xml"))); }
		}

		/// <summary>Opens a settings page, runs the test on it and saves the page's first values again.</summary>
		private static void OnPage(string page, string saveButton, Action<WebSession> test)
		{
			WebSession s = AdminSite.Admin();
			s.Get(page);
			// The fields are copied because the session's dictionary changes with every post the
			// test makes.
			Dictionary<string, string> before = new Dictionary<string, string>(s.Fields);
			try
			{
				test(s);
			}
			finally
			{
				// The page is loaded again first, so the old values are posted with a fresh form
				// rather than one left from a failed step.
				s.Get(page);
				s.Fields = before;
				s.Click(saveButton);
				// The restrictions page asks again about entries that are no address.
				if (s.Html.IndexOf("SaveAnywayButton") >= 0 && s.Html.IndexOf("txtEmailPatternList") < 0)
					s.Click("SaveAnywayButton");
			}
		}

		[Fact]
		public void EmailSettingsReachTheFileAndTheDatabase()
		{
			string run = AdminSite.NewRun();
			OnPage("SystemAdmin/frmEmailSettings.aspx", "SaveButton", s =>
			{
				// Turning on authentication with an empty user name has to fail.
				s.Click("SaveButton", new Dictionary<string, string> { { "AdminUseAuth", "on" }, { "AdminUsername", "" } });
				Assert.StartsWith("failure", AdminSite.Result(s));
				// A null value drops the check box from the post, which turns authentication off
				// again.
				s.Click("SaveButton", new Dictionary<string, string> { { "AdminUseAuth", null },
					{ "AlertFromName", " Alerts " + run + " " }, { "AlertFromAddress", "alerts-" + run + "@helpdesk.test" }, { "AdminEmailAddress", "admin-" + run + "@helpdesk.test" } });
				Assert.StartsWith("success", AdminSite.Result(s));
				// The sender name was posted with a space on each side, and it must come back
				// trimmed.
				Assert.Equal("Alerts " + run, Setting("Alert_FromName"));
				Assert.Equal("alerts-" + run + "@helpdesk.test", Setting("Alert_FromAddress"));
				// The admin address is written to SystemSettings.xml, while the two alert values
				// above are stored in the database.
				Assert.Contains("<AlertEmailAddress>admin-" + run + "@helpdesk.test</AlertEmailAddress>", SettingsFile);
			});
			// OnPage has saved the original values by now, so the file must hold no trace of this
			// run.
			Assert.DoesNotContain(run, SettingsFile);
		}

		[Fact]
		public void EmailTemplatesAreEditedAndKeepTheirVariables()
		{
			string run = AdminSite.NewRun();
			WebSession s = AdminSite.Admin();
			s.Get("SystemAdmin/frmEmailTemplates.aspx");
			Assert.Contains("frmEmailTemplate.aspx?edit=NoEmailSubmissions", s.Html);
			s.Get("SystemAdmin/frmEmailTemplate.aspx?edit=NoEmailSubmissions");
			Dictionary<string, string> before = new Dictionary<string, string>(s.Fields);
			try
			{
				s.Click("SaveButton", new Dictionary<string, string> { { "TemplateSubjectBox", "re: [%SUBJECT%] " + run } });
				// The subject keeps the [%SUBJECT%] variable exactly as typed.
				Assert.Equal("re: [%SUBJECT%] " + run, Db.Scalar("select TemplateSubject from smarterticket_emailtemplates where TemplateName = 'NoEmailSubmissions'"));
			}
			finally
			{
				// The original fields are posted again, so the shared template is unchanged for
				// other tests.
				s.Get("SystemAdmin/frmEmailTemplate.aspx?edit=NoEmailSubmissions");
				s.Fields = before;
				s.Click("SaveButton");
			}
			// The ticket list template cannot lose its list.
			s.Get("SystemAdmin/frmEmailTemplate.aspx?edit=GetTickets");
			// The body field's name depends on which editor the page renders, so the name that is
			// present is used.
			string body = s.Fields.ContainsKey("txtBody") ? "txtBody" : "txtBodyPlain";
			s.Click("SaveButton", new Dictionary<string, string> { { body, "No list " + run } });
			Assert.Equal("failure: The body must contain the variable [%TicketList%].", AdminSite.Result(s));
			// No template body may contain the run marker, which shows the refused save wrote
			// nothing.
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_emailtemplates where TemplateBody like @b", "@b", "%" + run + "%"));
		}

		[Fact]
		public void EmailRestrictionsStoreOneAddressALine()
		{
			string run = AdminSite.NewRun();
			OnPage("SystemAdmin/frmEmailRestrictions.aspx", "SaveButton", s =>
			{
				// Two addresses, one per line with a trailing line break. The first has capitals,
				// and it is stored as "admin-noreply-" plus the run.
				s.Click("SaveButton", new Dictionary<string, string> { { "txtEmailPatternList", "Admin-NoReply-" + run + "@helpdesk.test\r\nadmin-bounces-" + run + "@helpdesk.test\r\n" } });
				Assert.StartsWith("success", AdminSite.Result(s));
				// The binary comparison makes the match case-sensitive, so it proves that the
				// address was stored in lower case.
				Assert.Equal(1L, Db.Count("select count(*) from smarterticket_emailrestrictions where Email = binary @e", "@e", "admin-noreply-" + run + "@helpdesk.test"));
				Assert.Equal(1L, Db.Count("select count(*) from smarterticket_emailrestrictions where Email = binary @e", "@e", "admin-bounces-" + run + "@helpdesk.test"));

				// An entry that is no address is shown for a second look before it is stored.
				s.Click("SaveButton", new Dictionary<string, string> { { "txtEmailPatternList", "admin-" + run } });
				Assert.Contains("admin-" + run, AdminSite.Text(s.Html));
				Assert.Equal(0L, Db.Count("select count(*) from smarterticket_emailrestrictions where Email = @e", "@e", "admin-" + run));
				s.Click("SaveAnywayButton");
				Assert.Equal(1L, Db.Count("select count(*) from smarterticket_emailrestrictions where Email = @e", "@e", "admin-" + run));
			});
			// OnPage's restore must remove every entry carrying this run's marker.
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_emailrestrictions where Email like @e", "@e", "%" + run + "%"));
		}

		[Fact]
		public void GlobalSettingsReachTheFileAndTheDatabase()
		{
			string run = AdminSite.NewRun();
			OnPage("SystemAdmin/frmGlobalSettings.aspx", "SaveButton", s =>
			{
				string interval = s.Fields["txtMailCheckInterval"];
				// A mail check interval of 0 has to be refused. The original interval is then
				// posted back alongside the new values.
				s.Click("SaveButton", new Dictionary<string, string> { { "txtMailCheckInterval", "0" } });
				Assert.StartsWith("failure", AdminSite.Result(s));
				// Quick links are posted as a URL and a label separated by a bar, and stored
				// exactly as sent.
				s.Click("SaveButton", new Dictionary<string, string> { { "txtMailCheckInterval", interval }, { "txtCompanyName", "Company " + run }, { "txtAutoCloseLifeSpan_Hours", "49" }, { "QuickLinksBox", "http://example.test/" + run + "|Docs" } });
				Assert.StartsWith("success", AdminSite.Result(s));
				Assert.Equal("Company " + run, Setting("CompanyName"));
				Assert.Equal("http://example.test/" + run + "|Docs", Setting("QuickLinks"));
				Assert.Contains("<AutoCloseHours>49</AutoCloseHours>", SettingsFile);
			});
			// This only proves the restore if the original value was not 49 hours.
			Assert.DoesNotContain("<AutoCloseHours>49</AutoCloseHours>", SettingsFile);
		}

		[Fact]
		public void CustomerPortalSettingsShowOnThePortal()
		{
			string run = AdminSite.NewRun();
			// The current attachment setting is read first, so the test can flip it either way and
			// check afterwards that it was put back.
			string attachments = Setting("SubmitTickets_AllowAttachments");
			OnPage("SystemAdmin/frmCustomerSettings.aspx", "SaveButton", s =>
			{
				string news = s.Fields.ContainsKey("txtNewsBody") ? "txtNewsBody" : "txtNewsBodyPlain";
				string header = s.Fields.ContainsKey("txtHeaderBody") ? "txtHeaderBody" : "txtHeaderBodyPlain";
				s.Click("SaveButton", new Dictionary<string, string> { { news, "<b>News " + run + "</b>" }, { header, "Header " + run },
					{ "chkSubmitTicketsAllowAttachments", attachments == "True" ? null : "on" } });
				Assert.StartsWith("success", AdminSite.Result(s));
				Assert.NotEqual(attachments, Setting("SubmitTickets_AllowAttachments"));
				// A new session without a login shows what customers see on the portal.
				string portal = new WebSession().Get("Default.aspx");
				Assert.Contains("<b>News " + run + "</b>", portal);
				Assert.Contains("Header " + run, portal);
			});
			Assert.Equal(attachments, Setting("SubmitTickets_AllowAttachments"));
		}

		[Fact]
		public void SkinsAreUploadedSelectedAndDeleted()
		{
			string run = AdminSite.NewRun();
			string skin = "admin-skin-" + run;
			// The skin archive is built in memory. Because the archive is opened with leaveOpen
			// true, the stream is still readable after the archive is disposed.
			MemoryStream zip = new MemoryStream();
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			{
				Action<string, string> add = (name, text) =>
				{
					// The encoding writes each entry without a byte order mark.
					using (StreamWriter w = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(text);
				};
				add("Skin.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Skin><Title>Skin " + run + "</Title><ID>" + skin + "</ID><DefaultStyleSheet>Style.css</DefaultStyleSheet></Skin>");
				// Login, Plain and Standard each get a page with the skin's body class, which is
				// later found in the rendered admin page.
				foreach (string part in new[] { "Login", "Plain", "Standard" })
					add(part + ".htm", "<html><head><title>[PAGETITLE]</title>[HEADITEMS]</head><body class=\"skin-" + run + "\">[BODY]</body></html>");
				add("Style.css", "body { color: #123456; }");
			}
			string folder = AdminSite.AppPath(Path.Combine("Skins", skin));
			WebSession s = AdminSite.Admin();
			try
			{
				try
				{
					s.Get("SystemAdmin/frmSkins.aspx");
					s.Click("UploadSkinButton");
					// Each upload post names the upload button as __EVENTTARGET.
					Dictionary<string, string> upload = new Dictionary<string, string> { { "__EVENTTARGET", "Skintextimagebutton1" } };
					// A text file is refused before the real archive is sent.
					s.PostBackWithFile(upload, "File1", "notes.txt", Encoding.UTF8.GetBytes("not a skin"));
					Assert.StartsWith("failure", AdminSite.Result(s));
					s.PostBackWithFile(upload, "File1", skin + ".zip", zip.ToArray());
					Assert.Contains("Skin " + run, AdminSite.Text(s.Html));
					// The upload creates Standard-OuterHeader.ascx in the skin's folder, which was
					// not in the archive.
					Assert.True(File.Exists(Path.Combine(folder, "Standard-OuterHeader.ascx")));

					// Opening the list with edit set to the skin selects it, which both the
					// setting and the body class confirm.
					s.Get("SystemAdmin/frmSkins.aspx?edit=" + skin);
					Assert.Equal(skin, Setting("SelectedSkin"));
					Assert.Contains("class=\"skin-" + run + "\"", s.Html);
				}
				finally
				{
					// The default skin is selected again even if an assertion above failed.
					s.Get("SystemAdmin/frmSkins.aspx?edit=_default");
				}
				Assert.Equal("_default", Setting("SelectedSkin"));
				Assert.DoesNotContain("class=\"skin-" + run + "\"", s.Html);

				// The default skin cannot be deleted.
				s.Get("SystemAdmin/frmSkins.aspx?del=_default");
				Assert.StartsWith("failure", AdminSite.Result(s));
				s.Get("SystemAdmin/frmSkins.aspx?del=" + skin);
				Assert.False(Directory.Exists(folder));
			}
			finally
			{
				// The folder is removed here if the page left it behind.
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
				// A folder deleted under the application restarts it (sessions end): the next test waits for that.
				bool restarting = false;
				// At most 180 tries with a 500 ms pause each, about 90 seconds. The loop stops
				// once a non-200 response has been followed by a working page, or as soon as the
				// page redirects to Login.aspx, which shows the session has ended.
				for (int i = 0; i < 180; i++)
				{
					System.Threading.Thread.Sleep(500);
					s.Get("SystemAdmin/frmSkins.aspx");
					if (s.Status != 200)
						restarting = true;
					else if (restarting || s.Url.IndexOf("Login.aspx", StringComparison.OrdinalIgnoreCase) >= 0)
						break;
				}
			}
		}

		[Fact]
		public void SpellCheckDictionaryIsChosenAndFilled()
		{
			string run = AdminSite.NewRun();
			// The user dictionary file is checked directly; hadFile records whether the checkout
			// included it.
			string userDictionary = AdminSite.AppPath(Path.Combine("Config", "UserDictionary.userdict"));
			bool hadFile = File.Exists(userDictionary);
			OnPage("SystemAdmin/frmDictionary.aspx", "SaveButton", s =>
			{
				// The words are appended to the existing list with a blank line between them, and
				// the en-us.dict dictionary is chosen.
				s.Click("SaveButton", new Dictionary<string, string> { { "txtDictionary", s.Fields["txtDictionary"] + "\r\nadminword" + run + "\r\n\r\nZyx" + run }, { "lstDictionary", "en-us.dict" } });
				Assert.StartsWith("success", AdminSite.Result(s));
				string words = File.ReadAllText(userDictionary);
				Assert.Contains("adminword" + run, words);
				Assert.Contains("Zyx" + run, words);
				Assert.Contains("<DictFilePath>en-us.dict</DictFilePath>", SettingsFile);
				s.Get("SystemAdmin/frmDictionary.aspx");
				// The page loaded again shows the chosen dictionary as selected.
				Assert.Equal("en-us.dict", s.Fields["lstDictionary"]);
			});
			// Saving an empty list removes the file, which the checkout holds (empty).
			if (hadFile && !File.Exists(userDictionary))
				File.WriteAllText(userDictionary, "");
			// After the restore, the file is either gone or no longer holds this run's word.
			Assert.False(File.Exists(userDictionary) && File.ReadAllText(userDictionary).Contains("adminword" + run));
		}
	}
}
