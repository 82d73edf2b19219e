using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading;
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

		[Fact]
		public void MailCheckerImportsPop3MessageAndWinmailDatAttachment()
		{
			db.StartApp();
			Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments"));
			Department dept = Department.GetAll(false)[0];
			dept.EmailAddress = "support@helpdesk.test";
			dept.EmailServer = "127.0.0.1";
			dept.EmailUserName = "support";
			dept.EmailPassword = "support";
			dept.VisibleToCustomers = true;
			dept.Save();

			string subject = "Printer on fire " + Guid.NewGuid().ToString("N");
			MailMessage mail = new MailMessage("customer@helpdesk.test", "support@helpdesk.test", subject, "Please help.");
			mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(Winmail("REPORT~1.TXT", "Quarterly report.txt", "tnef payload")), "winmail.dat", "application/ms-tnef"));
			new SmtpClient("127.0.0.1", 25).Send(mail);

			Ticket ticket = null;
			for (int i = 0; i < 20 && ticket == null; i++)
			{
				Thread.Sleep(1000);
				int failures;
				MailChecker.ImportFromEmail(new DuplicateEmailChecker(30, 3), dept, out failures);
				foreach (Ticket t in Ticket.GetAll())
					if (t.Subject == subject)
						ticket = t;
			}

			Assert.NotNull(ticket);
			Reply reply = Reply.GetByTicket(ticket.TicketNumber)[0];
			Assert.Equal("customer@helpdesk.test", reply.FromAddress);
			Assert.Equal("Please help.", reply.BodyText.Trim());
			EvbeDex.SmarterTicket.Data.Attachment[] attachments = EvbeDex.SmarterTicket.Data.Attachment.GetByReply(reply.ReplyID);
			Assert.Single(attachments);
			Assert.Equal("Quarterly report.txt", attachments[0].FileName);
			Assert.Equal("tnef payload", File.ReadAllText(AttachmentStore.GetFullAttachmentPath(attachments[0])));
		}

		/// <summary>
		/// A TNEF stream as Outlook writes it for one attachment: a short title and the long file
		/// name in the attachment's MAPI properties.
		/// </summary>
		private static byte[] Winmail(string title, string longName, string content)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(0x223E9F78u);
			w.Write((ushort)0);
			Attribute(w, 1, 0x00089006, new byte[] { 1, 0, 0, 0 });
			Attribute(w, 2, 0x00069002, new byte[14]);
			Attribute(w, 2, 0x00018010, Encoding.ASCII.GetBytes(title + "\0"));
			Attribute(w, 2, 0x0006800F, Encoding.ASCII.GetBytes(content));

			MemoryStream props = new MemoryStream();
			BinaryWriter p = new BinaryWriter(props);
			byte[] name = Encoding.Unicode.GetBytes(longName + "\0");
			p.Write(2);
			p.Write((ushort)0x0003); p.Write((ushort)0x0E20); p.Write(content.Length);
			p.Write((ushort)0x001F); p.Write((ushort)0x3707); p.Write(1); p.Write(name.Length); p.Write(name);
			for (int i = name.Length; i % 4 != 0; i++)
				p.Write((byte)0);
			Attribute(w, 2, 0x00069005, props.ToArray());
			return stream.ToArray();
		}

		private static void Attribute(BinaryWriter w, byte level, uint id, byte[] value)
		{
			int sum = 0;
			foreach (byte b in value)
				sum += b;
			w.Write(level);
			w.Write(id);
			w.Write(value.Length);
			w.Write(value);
			w.Write((ushort)sum);
		}
	}
}
