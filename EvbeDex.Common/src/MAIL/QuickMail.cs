/*
 * Sends mail over SMTP in one call. The SendWithCDO and SendWithAbderaware overloads all lead into
 * Send, which builds a System.Net.Mail message with a UTF-8 subject and body, adds any attachments
 * and hands it to SmtpClient. SendAbderawareMsg instead writes a finished MIME message to memory
 * and relays it unchanged through MailKit. Both paths get host and port from ParseServer and
 * authenticate only when a user name is non-empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using MailFormat = System.Web.Mail.MailFormat;

namespace EvbeDex.Common.MAIL
{
	/// <summary>
	/// Sends a mail in one call through an SMTP server, with SMTP AUTH when a user name is given.
	/// </summary>
	public sealed class QuickMail
	{
		/// <summary>
		/// Every member is static, so the private constructor stops instances from being created.
		/// </summary>
		private QuickMail()
		{
		}

		/// <summary>
		/// The host and port of "host" or "host:port"; the port is 25 when none is given.
		/// </summary>
		private static void ParseServer(string smtpServer, out string host, out int port)
		{
			if (smtpServer == null || smtpServer.Trim().Length == 0)
				throw new ArgumentException("No SMTP server is set.");
			host = smtpServer.Trim();
			port = 25;
			// The last colon splits off the port, so "smtp:587" gives host "smtp" and port 587. A
			// colon at index 0 is not taken as a separator.
			int colon = host.LastIndexOf(':');
			if (colon > 0)
			{
				// A non-numeric port, as in "smtp:abc", makes int.Parse throw FormatException.
				port = int.Parse(host.Substring(colon + 1));
				host = host.Substring(0, colon);
			}
		}

		/// <summary>
		/// Adds the addresses of a list separated by commas or semicolons; a blank list adds none.
		/// </summary>
		private static void AddAddresses(MailAddressCollection collection, string addresses)
		{
			if (addresses == null || addresses.Trim().Length == 0)
				return;
			// MailAddressCollection.Add parses a comma-separated list, so "a@x;b@y" is rewritten
			// to "a@x,b@y" first. A malformed address throws FormatException.
			collection.Add(addresses.Replace(';', ','));
		}

		private static void Send(string smtpServer, string to, string from, string subject, string cc, string bcc, string body, MailFormat format, string smtpAuthUser, string smtpAuthPassword, FileInfo[] attachments)
		{
			using (MailMessage message = new MailMessage())
			{
				message.From = new MailAddress(from);
				AddAddresses(message.To, to);
				AddAddresses(message.CC, cc);
				AddAddresses(message.Bcc, bcc);
				message.Subject = subject ?? "";
				message.SubjectEncoding = System.Text.Encoding.UTF8;
				message.Body = body ?? "";
				message.BodyEncoding = System.Text.Encoding.UTF8;
				// Every format other than Html is sent as plain text.
				message.IsBodyHtml = format == MailFormat.Html;
				if (attachments != null)
				{
					foreach (FileInfo file in attachments)
					{
						if (file != null)
							message.Attachments.Add(new System.Net.Mail.Attachment(file.FullName) { Name = file.Name });
					}
				}
				string host;
				int port;
				// A blank server throws ArgumentException here, and the using block still disposes
				// the message.
				ParseServer(smtpServer, out host, out port);
				using (SmtpClient client = new SmtpClient(host, port))
				{
					client.DeliveryMethod = SmtpDeliveryMethod.Network;
					// With no user name the mail is sent without SMTP AUTH. The password is passed
					// as given and may be null.
					if (smtpAuthUser != null && smtpAuthUser.Length > 0)
						client.Credentials = new NetworkCredential(smtpAuthUser, smtpAuthPassword);
					client.Send(message);
				}
			}
		}

		/// <summary>
		/// Sends a finished MIME message as it is written, to its To, CC and BCC addresses.
		/// </summary>
		public static void SendAbderawareMsg(Abderaware.Net.Mime.Message msg, string smtpServer, string smtpAuthUser, string smtpAuthPassword, int timeoutSeconds)
		{
			List<MimeKit.MailboxAddress> recipients = new List<MimeKit.MailboxAddress>();
			// The envelope recipients come from To, CC and BCC together. A null or blank list adds
			// no one.
			foreach (string list in new string[] { msg.To, msg.CC, msg.BCC })
			{
				if (list != null && list.Trim().Length > 0)
					recipients.AddRange(MimeKit.InternetAddressList.Parse(list.Replace(';', ',')).Mailboxes);
			}
			MimeKit.MailboxAddress sender = MimeKit.MailboxAddress.Parse(msg.From);

			using (MemoryStream raw = new MemoryStream())
			{
				msg.WriteToStream(raw);
				// The stream is rewound so that MimeMessage.Load reads the message from its first
				// byte rather than from the end.
				raw.Position = 0;
				using (MimeKit.MimeMessage message = MimeKit.MimeMessage.Load(raw))
				using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
				{
					string host;
					int port;
					ParseServer(smtpServer, out host, out port);
					// MailKit takes the timeout in milliseconds, so 30 seconds becomes 30000.
					client.Timeout = timeoutSeconds * 1000;
					// SecureSocketOptions.None opens a plain connection with no TLS.
					client.Connect(host, port, MailKit.Security.SecureSocketOptions.None);
					if (smtpAuthUser != null && smtpAuthUser.Length > 0)
						client.Authenticate(smtpAuthUser, smtpAuthPassword);
					// The sender and recipients are passed explicitly, so the envelope uses them
					// rather than the loaded message's headers.
					client.Send(message, sender, recipients);
					// Passing true sends QUIT before the connection closes.
					client.Disconnect(true);
				}
			}
		}

		/// <summary>
		/// This overload sends without CC, BCC, authentication or attachments.
		/// </summary>
		public static void SendWithCDO(string smtpServer, string to, string from, string subject, string body, MailFormat format)
		{
			Send(smtpServer, to, from, subject, null, null, body, format, null, null, null);
		}

		public static void SendWithCDO(string smtpServer, string to, string from, string subject, string cc, string bcc, string body, MailFormat format, string smtpAuthUser, string smtpAuthPassword, FileInfo[] attachments)
		{
			Send(smtpServer, to, from, subject, cc, bcc, body, format, smtpAuthUser, smtpAuthPassword, attachments);
		}

		/// <summary>
		/// Takes the same Send path as SendWithCDO, with no attachments.
		/// </summary>
		public static void SendWithAbderaware(string smtpServer, string to, string from, string subject, string cc, string bcc, string body, MailFormat format, string smtpAuthUser, string smtpAuthPassword)
		{
			Send(smtpServer, to, from, subject, cc, bcc, body, format, smtpAuthUser, smtpAuthPassword, null);
		}
	}
}
