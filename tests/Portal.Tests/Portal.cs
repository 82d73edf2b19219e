using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvbeDex.Tests.Shared;
using MimeKit;
using Xunit;

namespace Portal.Tests
{
	[CollectionDefinition("Portal")]
	public class PortalCollection : ICollectionFixture<Portal>
	{
	}

	/// <summary>
	/// What the portal's jobs need: the database, alert mail through the local SMTP server (set on
	/// the admin's e-mail settings page), a department "portal-desk" shown on the portal with its
	/// front line group "portal-group" and an issue type of that group, and the hosted copy of the
	/// app whose captcha codes can be read, with issue types switched on. The department is marked
	/// deleted again at the end, so the mail checker leaves it alone.
	/// </summary>
	public class Portal : IDisposable
	{
		public const string Customer = "customer@helpdesk.test";
		public readonly int GroupId;
		public readonly int DepartmentId;
		public readonly int IssueTypeId;
		public readonly HostedPortal Hosted;

		public Portal()
		{
			AppSetup.EnsureDatabase();
			if (Db.Count("select count(*) from SmarterTicket_GlobalSettings where SettingName = 'Alert_SMTPServer' and SettingValue <> ''") == 0)
			{
				WebSession admin = AppSetup.Admin();
				admin.Get("SystemAdmin/frmEmailSettings.aspx");
				admin.Click("SaveButton", new Dictionary<string, string> { { "AlertSMTPServer", "127.0.0.1" }, { "AlertFromAddress", "support@helpdesk.test" } });
			}

			object group = Db.Scalar("select GroupID from SmarterTicket_AgentGroup where GroupName = 'portal-group'");
			if (group == null)
			{
				Db.Execute("insert into SmarterTicket_AgentGroup (GroupName, GroupDescription, DepartmentID, IsDeleted, GroupAlertAddress, GroupAlertOption) values ('portal-group', 'customer portal tests', 0, 0, '', 0)");
				group = Db.Scalar("select GroupID from SmarterTicket_AgentGroup where GroupName = 'portal-group'");
				Db.Execute("insert into SmarterTicket_Department (DepartmentName, FrontLineGroupID, VisibleToCustomers, EmailAddress, EmailServer, EmailUserName, EmailPassword, AutoRespMessage, AutoRespTime_min, IsDeleted, UseSmtpAuth, DontAutorespond, ShowInSubmitTicket, EmailSMTPServer, AllowNewPopTickets)"
					+ " values ('portal-desk', @g, 1, 'support@helpdesk.test', '127.0.0.1', 'portal-desk', 'portal-desk', '<p>Thank you. Your ticket number is #TICKETNUMBER#.</p>', 60, 0, 0, 0, 1, '127.0.0.1', 1)", "@g", group);
				Db.Execute("update SmarterTicket_AgentGroup set DepartmentID = (select DepartmentID from SmarterTicket_Department where DepartmentName = 'portal-desk') where GroupID = @g", "@g", group);
			}
			GroupId = Convert.ToInt32(group);
			DepartmentId = Convert.ToInt32(Db.Scalar("select DepartmentID from SmarterTicket_Department where DepartmentName = 'portal-desk'"));
			Db.Execute("update SmarterTicket_Department set IsDeleted = 0 where DepartmentID = @d", "@d", DepartmentId);
			if (Db.Scalar("select IssueClassID from SmarterTicket_IssueClass where Description = 'portal-printer problem'") == null)
				Db.Execute("insert into SmarterTicket_IssueClass (Description, GroupID, PriorityLevel) values ('portal-printer problem', @g, 75)", "@g", GroupId);
			IssueTypeId = Convert.ToInt32(Db.Scalar("select IssueClassID from SmarterTicket_IssueClass where Description = 'portal-printer problem'"));
			Hosted = new HostedPortal();
			Hosted.SetSetting("DB_EnableIssueClassifications", true);
		}

		public void Dispose()
		{
			Hosted.Dispose();
			Db.Execute("update SmarterTicket_Department set IsDeleted = 1 where DepartmentID = @d", "@d", DepartmentId);
		}

		/// <summary>The captcha answer for the hosted page last requested by the session.</summary>
		public string Captcha(WebSession s)
		{
			Match img = Regex.Match(s.Html, @"CaptchaImage\.aspx\?guid=([0-9a-f-]+)");
			Assert.True(img.Success, "no captcha picture on " + s.Url);
			return Hosted.CaptchaCode(img.Groups[1].Value);
		}

		/// <summary>Submits a ticket from the customer to portal-desk on the hosted portal; returns its number.</summary>
		public string Submit(string subject, string body)
		{
			WebSession s = new WebSession();
			s.Get(Hosted.Url + "Customer/SubmitTicket.aspx");
			s.Click("SendTextImageButton", new Dictionary<string, string> {
				{ "EmailAddress", Customer }, { "lstDepartments", DepartmentId.ToString() }, { "Subject", subject },
				{ "txtBody", body }, { "CaptchaControl1$answer", Captcha(s) } });
			return TicketNumber(s.Html);
		}

		public static string TicketNumber(string html)
		{
			Match m = Regex.Match(html, @"Your ticket number is ([0-9A-F]{3}-[0-9A-F]{8}-[0-9A-F]{4})");
			Assert.True(m.Success, "no ticket number shown");
			return m.Groups[1].Value;
		}

		/// <summary>
		/// Waits for a message whose subject and decoded text contain all the given texts in the
		/// local user's POP3 mailbox (password = user name) and returns them; the mailbox is left as
		/// it was.
		/// </summary>
		public static string Mail(string user, params string[] texts)
		{
			string raw = Mailbox.Find(user, r => Array.TrueForAll(texts, t => Text(r).Contains(t)), 60);
			Assert.True(raw != null, "no mail for " + user + " with " + string.Join(", ", texts));
			return Text(raw);
		}

		private static string Text(string raw)
		{
			MimeMessage message = MimeMessage.Load(new MemoryStream(Encoding.GetEncoding(28591).GetBytes(raw)));
			return message.Subject + "\n" + message.TextBody + "\n" + message.HtmlBody;
		}
	}
}
