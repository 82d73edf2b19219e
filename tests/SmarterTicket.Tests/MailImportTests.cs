/*
 * Sends real mail through the local SMTP server into a POP3 mailbox and runs the application's
 * mail checker to import it. It then checks tickets, replies, attachments and the mail the app
 * sends back. Mailbox starts the app, points the first department at the local mail servers and
 * empties both test mailboxes. Import sends a message and reruns ImportFromEmail once a second
 * until a condition holds. Pop3 and WaitForMail fetch the app's outgoing mail, and every Pop3 call
 * deletes all it reads, so only the first call to see a message can find it. Winmail and Attribute
 * build a TNEF attachment byte by byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using Xunit;

namespace SmarterTicket.Tests
{
	[Collection("Database")]
	public class MailImportTests : IClassFixture<AppDatabase>
	{
		private readonly AppDatabase db;

		public MailImportTests(AppDatabase db)
		{
			this.db = db;
		}

		// The tests' own mailboxes (scripts/mail.sh): the running app's mail checker empties "support".
		private const string Support = "testsupport@helpdesk.test";
		private const string Customer = "testcustomer@helpdesk.test";

		/// <summary>The first department (CreateDepartmentDefaults), pointed at the tests' POP3 mailbox.</summary>
		private Department Mailbox(bool autoRespond)
		{
			db.StartApp();
			Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments"));
			Department dept = Department.GetAll(false)[0];
			dept.EmailAddress = Support;
			dept.EmailServer = "127.0.0.1";
			dept.EmailSMTPServer = "127.0.0.1";
			dept.EmailUserName = "testsupport";
			dept.EmailPassword = "testsupport";
			dept.VisibleToCustomers = true;
			// The flag is inverted: Mailbox(true) lets the department auto-respond.
			dept.DontAutorespond = !autoRespond;
			dept.Save();
			// Both mailboxes are emptied so mail left by earlier tests is neither imported nor
			// matched. A null subject makes Pop3 match nothing.
			Pop3("testsupport", null);
			Pop3("testcustomer", null);
			return dept;
		}

		/// <summary>Sends a mail to the department and runs the mail checker until it is imported.</summary>
		private static void Import(Department dept, MailMessage mail, Func<bool> imported)
		{
			new SmtpClient("127.0.0.1", 25).Send(mail);
			// Up to 20 rounds, one second apart. The condition is checked before each round, and
			// the checker runs again in case the mail has not yet reached the mailbox. Each round
			// uses a new DuplicateEmailChecker.
			for (int i = 0; i < 20 && !imported(); i++)
			{
				Thread.Sleep(1000);
				int failures;
				MailChecker.ImportFromEmail(new DuplicateEmailChecker(30, 3), dept, out failures);
			}
		}

		private static Ticket Import(Department dept, MailMessage mail)
		{
			// The GUID in each test's subject makes Find's exact subject match unique.
			Import(dept, mail, () => Find(mail.Subject) != null);
			return Find(mail.Subject);
		}

		private static Ticket Find(string subject)
		{
			// The first ticket whose subject equals the text exactly, or null if there is none.
			return Ticket.GetAll().FirstOrDefault(t => t.Subject == subject);
		}

		/// <summary>Reads and deletes the messages of a local mailbox over POP3; returns the one with the subject, or null.</summary>
		private static MimeKit.MimeMessage Pop3(string user, string subject)
		{
			MimeKit.MimeMessage found = null;
			using (MailKit.Net.Pop3.Pop3Client pop = new MailKit.Net.Pop3.Pop3Client())
			{
				// Plain connection on port 110; the password equals the user name.
				pop.Connect("127.0.0.1", 110, MailKit.Security.SecureSocketOptions.None);
				pop.Authenticate(user, user);
				// Deleting by index inside the loop leaves Count and the indexes unchanged, since
				// POP3 only marks messages and removes them when Disconnect(true) quits.
				for (int i = 0; i < pop.Count; i++)
				{
					MimeKit.MimeMessage m = pop.GetMessage(i);
					if (subject != null && m.Subject == subject)
						found = m;
					pop.DeleteMessage(i);
				}
				pop.Disconnect(true);
			}
			return found;
		}

		private static MimeKit.MimeMessage WaitForMail(string user, string subject)
		{
			MimeKit.MimeMessage m = null;
			// Up to ten polls 500 ms apart, about five seconds, before giving up with null.
			for (int i = 0; i < 10 && m == null; i++)
			{
				Thread.Sleep(500);
				m = Pop3(user, subject);
			}
			return m;
		}

		[Fact]
		public void MailCheckerImportsPop3MessageAndWinmailDatAttachment()
		{
			Department dept = Mailbox(false);
			string subject = "Printer on fire " + Guid.NewGuid().ToString("N");
			MailMessage mail = new MailMessage(Customer, Support, subject, "Please help.");
			mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(Encoding.ASCII.GetBytes("paper jam at 10:02")), "printer.log", "text/plain"));
			// Besides the plain attachment, a winmail.dat whose TNEF content the importer is
			// expected to unpack into the file it carries.
			mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(Winmail("REPORT~1.TXT", "Quarterly report.txt", "tnef payload")), "winmail.dat", "application/ms-tnef"));

			Ticket ticket = Import(dept, mail);

			Assert.NotNull(ticket);
			Reply reply = Reply.GetByTicket(ticket.TicketNumber)[0];
			Assert.Equal(Customer, reply.FromAddress);
			Assert.Equal("Please help.", reply.BodyText.Trim());
			EvbeDex.SmarterTicket.Data.Attachment[] attachments = EvbeDex.SmarterTicket.Data.Attachment.GetByReply(reply.ReplyID);
			// The plain attachment comes first. The file from winmail.dat follows, named by its
			// long name rather than its short title.
			Assert.Equal(new[] { "printer.log", "Quarterly report.txt" }, attachments.Select(a => a.FileName));
			Assert.Equal("paper jam at 10:02", File.ReadAllText(AttachmentStore.GetFullAttachmentPath(attachments[0])));
			Assert.Equal("tnef payload", File.ReadAllText(AttachmentStore.GetFullAttachmentPath(attachments[1])));
		}

		[Fact]
		public void ReplyWithTicketNumberInSubjectIsThreadedOntoTheTicket()
		{
			Department dept = Mailbox(false);
			string subject = "Screen flickers " + Guid.NewGuid().ToString("N");
			Ticket ticket = Import(dept, new MailMessage(Customer, Support, subject, "It flickers."));
			Assert.NotNull(ticket);
			// The ticket is closed and the count taken, so the test can show that the reply
			// neither adds a ticket nor stays on a closed one.
			Ticket.CloseTicketNow(null, ticket.TicketNumber, false);
			int tickets = Ticket.GetAll().Length;

			string replySubject = "Re: [" + ticket.TicketNumber + "] " + subject;
			// Imported means a second reply appears on the same ticket.
			Import(dept, new MailMessage(Customer, Support, replySubject, "Still flickers."), () => Reply.GetByTicket(ticket.TicketNumber).Length > 1);

			Assert.Equal(tickets, Ticket.GetAll().Length);
			Reply[] replies = Reply.GetByTicket(ticket.TicketNumber);
			Assert.Equal(2, replies.Length);
			Assert.Equal("Still flickers.", replies[1].BodyText.Trim());
			// The threaded reply has reopened the closed ticket.
			Assert.True(Ticket.Get(ticket.TicketNumber).IsOpen);
		}

		[Fact]
		public void NewTicketIsAutoRespondedByMailUnlessTheSenderIsRestricted()
		{
			Department dept = Mailbox(true);
			string subject = "Cannot log in " + Guid.NewGuid().ToString("N");
			Ticket ticket = Import(dept, new MailMessage(Customer, Support, subject, "Password refused."));
			Assert.NotNull(ticket);

			// The auto-response subject is lower-case "re: " followed by the bracketed ticket
			// number and the original subject.
			MimeKit.MimeMessage response = WaitForMail("testcustomer", "re: [" + ticket.TicketNumber + "] " + subject);
			Assert.NotNull(response);
			Assert.Equal(Support, response.From.Mailboxes.First().Address);
			Assert.Contains("Your ticket number is [" + ticket.TicketNumber + "]", response.TextBody);

			// The restrictions page's list: no auto-response to a listed sender, the ticket is still made.
			EmailRestriction.RefreshRestrictionList(EmailRestriction.Restriction.DisableAutoResponse, new string[] { Customer });
			subject = "Cannot log out " + Guid.NewGuid().ToString("N");
			ticket = Import(dept, new MailMessage(Customer, Support, subject, "Session stays."));
			Assert.NotNull(ticket);
			// WaitForMail returning null after its five seconds is the evidence that no
			// auto-response was sent.
			Assert.Null(WaitForMail("testcustomer", "re: [" + ticket.TicketNumber + "] " + subject));
		}

		[Fact]
		public void AgentGetsAlertMailForATicketAssignedToHimWhileAway()
		{
			Department dept = Mailbox(false);
			GlobalSetting.SetSetting(GlobalSettingKeys.Alert_SMTPServer, "127.0.0.1");
			GlobalSetting.SetSetting(GlobalSettingKeys.Alert_FromAddress, Support);
			Agent agent = new Agent();
			agent.UserName = "mail-alerted";
			agent.AlertAddress = Customer;
			agent.Save();
			GroupAgentRelation relation = new GroupAgentRelation();
			relation.AgentID = agent.AgentID;
			// An active relation with weight 1 in the front-line group is what the test relies on
			// for the new ticket to be assigned to this agent.
			relation.GroupID = dept.FrontLineGroupID;
			relation.Weight = 1;
			relation.IsActive = true;
			relation.Save();

			string subject = "Monitor dark " + Guid.NewGuid().ToString("N");
			Ticket ticket = Import(dept, new MailMessage(Customer, Support, subject, "No picture."));

			Assert.Equal(agent.AgentID, ticket.AgentID);
			// The alert goes to the agent's AlertAddress, which is the test customer's mailbox.
			MimeKit.MimeMessage alert = WaitForMail("testcustomer", "Ticket received for 'mail-alerted'");
			Assert.NotNull(alert);
			Assert.Contains("[" + ticket.TicketNumber + "]", alert.TextBody);
		}

		[Fact]
		public void ProblemReportIsMailedToTheAlertAddressThroughQuickMail()
		{
			Mailbox(false);
			Global.Settings.EmailErrorReporting = "all";
			Global.Settings.AlertEmailAddress = Customer;
			string problem = "Disk full " + Guid.NewGuid().ToString("N");

			ProblemHandler.ReportProblem(problem, false, true);

			// The report's subject includes ProblemHandler.DnsName.
			MimeKit.MimeMessage report = WaitForMail("testcustomer", "SmarterTicket Problem (" + ProblemHandler.DnsName + ")");
			Assert.NotNull(report);
			Assert.Equal(Customer, report.From.Mailboxes.First().Address);
			Assert.Contains(problem, report.TextBody);
		}

		/// <summary>
		/// A TNEF stream as Outlook writes it for one attachment: a short title and the long file
		/// name in the attachment's MAPI properties.
		/// </summary>
		private static byte[] Winmail(string title, string longName, string content)
		{
			// The stream starts with a fixed 32-bit value and a 16-bit zero, followed by level-1
			// and level-2 attributes written by Attribute.
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(0x223E9F78u);
			w.Write((ushort)0);
			Attribute(w, 1, 0x00089006, new byte[] { 1, 0, 0, 0 });
			Attribute(w, 2, 0x00069002, new byte[14]);
			// The short title is written as null-terminated ASCII.
			Attribute(w, 2, 0x00018010, Encoding.ASCII.GetBytes(title + "\0"));
			Attribute(w, 2, 0x0006800F, Encoding.ASCII.GetBytes(content));

			MemoryStream props = new MemoryStream();
			BinaryWriter p = new BinaryWriter(props);
			// UTF-16 with a terminator: "Quarterly report.txt" is 20 characters plus the null, so
			// 42 bytes.
			byte[] name = Encoding.Unicode.GetBytes(longName + "\0");
			// A count of 2, then two property records: an integer holding the content length, and
			// a string with a value count of 1, its byte length and its bytes.
			p.Write(2);
			p.Write((ushort)0x0003); p.Write((ushort)0x0E20); p.Write(content.Length);
			p.Write((ushort)0x001F); p.Write((ushort)0x3707); p.Write(1); p.Write(name.Length); p.Write(name);
			// Pads the string to a multiple of 4 bytes; 42 bytes become 44.
			for (int i = name.Length; i % 4 != 0; i++)
				p.Write((byte)0);
			Attribute(w, 2, 0x00069005, props.ToArray());
			return stream.ToArray();
		}

		private static void Attribute(BinaryWriter w, byte level, uint id, byte[] value)
		{
			// The checksum is the sum of every value byte, truncated to 16 bits when written: { 1,
			// 0, 0, 0 } gives 1, and a sum of 70000 gives 4464.
			int sum = 0;
			foreach (byte b in value)
				sum += b;
			// BinaryWriter writes little-endian: a level byte, a 32-bit id, a 32-bit length, the
			// value, then the 16-bit checksum.
			w.Write(level);
			w.Write(id);
			w.Write(value.Length);
			w.Write(value);
			w.Write((ushort)sum);
		}
	}
}
