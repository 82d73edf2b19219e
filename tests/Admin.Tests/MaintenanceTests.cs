/*
 * Checks the SystemAdmin database and log pages against rows and files the tests create. Two
 * helpers insert and remove a closed ticket with one raw MIME reply. The compact test starts the
 * job, polls the page until it ends, then checks that the reply's message was stored packed. The
 * status test counts one link's failed records around an orphan note. The log test writes a large
 * .txt file under Config, reads it whole, in part and over a raw socket, then deletes it only
 * through the page's keyed link.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Admin.Tests
{
	/// <summary>Database utilities and status, and the log pages, under SystemAdmin/.</summary>
	public class MaintenanceTests
	{
		/// <summary>
		/// Inserts a closed ticket and one reply from the customer whose FullMimeText holds the
		/// given raw message, with compression method 0.
		/// </summary>
		private static void AddTicket(string ticket, string mime)
		{
			Db.Execute("insert into smarterticket_ticket (TicketNumber, OpenDate, IsOpen, GroupID, ResponseTime_Sec, Subject, FromAddress, WaitingOnCustomer, IsPinned, PriorityLevel) values (@t, now(), 0, 1, 0, 'admin ticket', 'customer@helpdesk.test', 0, 0, 50)", "@t", ticket);
			Db.Execute("insert into smarterticket_reply (TicketNumber, ReceiveTime, Subject, BodyText, BodyHtml, FromAddress, ToCustomer, FullMimeText, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod) values (@t, now(), 'admin ticket', 'body', '', 'customer@helpdesk.test', 0, @m, '', 1, 1, 0)", "@t", ticket, "@m", mime);
		}

		/// <summary>
		/// Replies go first, then the ticket row they refer to.
		/// </summary>
		private static void RemoveTicket(string ticket)
		{
			Db.Execute("delete from smarterticket_reply where TicketNumber = @t", "@t", ticket);
			Db.Execute("delete from smarterticket_ticket where TicketNumber = @t", "@t", ticket);
		}

		[Fact]
		public void CompactingStoresTheRawMessagesPacked()
		{
			string ticket = "ADM-" + AdminSite.NewRun();
			AddTicket(ticket, "From: customer@helpdesk.test\r\nSubject: admin ticket\r\n\r\nbody " + ticket);
			try
			{
				WebSession s = AdminSite.Admin();
				s.Get("SystemAdmin/frmDatabaseUtilities.aspx");
				s.Click("CompactDatabaseButton");
				// Polls at most 120 times, 500 ms apart, about a minute, and stops as soon as the
				// cancel button is gone from the page.
				for (int i = 0; i < 120 && s.Html.IndexOf("CompactDatabaseCancelButton") >= 0; i++)
				{
					Thread.Sleep(500);
					s.Get("SystemAdmin/frmDatabaseUtilities.aspx");
				}
				Assert.Contains("Finished", AdminSite.Text(s.Html));
				// A compacted reply has a non-zero compression method and a non-empty
				// FullMimeData.
				Assert.Equal(1L, Db.Count("select count(*) from smarterticket_reply where TicketNumber = @t and FullMimeCompressionMethod <> 0 and length(FullMimeData) > 0", "@t", ticket));
			}
			finally
			{
				RemoveTicket(ticket);
			}
		}

		/// <summary>
		/// Reads the failure count that the status page prints for one reference. For example,
		/// "...TicketNumber): 3 failed records" gives 3, and it gives 0 when the reference is not
		/// followed by a count.
		/// </summary>
		private static int Failed(string status, string reference)
		{
			Match m = Regex.Match(status, Regex.Escape(reference) + @":\s*(\d+) failed record");
			return m.Success ? int.Parse(m.Groups[1].Value) : 0;
		}

		[Fact]
		public void StatusCountsRowsThatPointNowhere()
		{
			string ticket = "ADM-" + AdminSite.NewRun();
			const string reference = "SmarterTicket_TicketNote.TicketNumber (SmarterTicket_Ticket.TicketNumber)";
			WebSession s = AdminSite.Admin();
			// The count is taken before the change, so the test holds whatever failures the
			// database already has.
			int before = Failed(s.Get("SystemAdmin/frmDbStatus.aspx"), reference);
			Assert.Matches(@"\d+ passed, \d+ failed", s.Html);
			// The note names a ticket number that has no ticket row, so it adds one failed record
			// under this reference.
			Db.Execute("insert into smarterticket_ticketnote (TicketNumber, NoteText) values (@t, 'note of no ticket')", "@t", ticket);
			try
			{
				Assert.Equal(before + 1, Failed(s.Get("SystemAdmin/frmDbStatus.aspx"), reference));
			}
			finally
			{
				Db.Execute("delete from smarterticket_ticketnote where TicketNumber = @t", "@t", ticket);
			}
			// With the orphan note deleted, the count must return to its starting value.
			Assert.Equal(before, Failed(s.Get("SystemAdmin/frmDbStatus.aspx"), reference));
		}

		/// <summary>A page's body as it arrives over one HTTP/1.0 connection (read until the server closes it or 30 s pass), and its Content-Length.</summary>
		private static string Arrived(WebSession s, string path, out int contentLength)
		{
			// The path is resolved against WebSession.BaseUrl, so the socket reaches the same host
			// and port as the session.
			Uri uri = new Uri(new Uri(WebSession.BaseUrl), path);
			using (TcpClient tcp = new TcpClient(uri.Host, uri.Port))
			using (MemoryStream got = new MemoryStream())
			{
				tcp.ReceiveTimeout = 30000;
				// HTTP/1.0 without keep-alive, so the server closes the connection after the
				// response. The session's cookies go along so the admin page is served.
				byte[] request = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Authority + "\r\nCookie: " + s.Cookies.GetCookieHeader(uri) + "\r\n\r\n");
				tcp.GetStream().Write(request, 0, request.Length);
				// An IOException, such as the 30 s receive timeout, ends the read and keeps
				// whatever has already arrived.
				try { tcp.GetStream().CopyTo(got); } catch (IOException) { }
				string response = Encoding.ASCII.GetString(got.ToArray());
				int split = response.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				// The length is taken only from the header block before the first blank line. A
				// response without Content-Length leaves the group empty, and int.Parse throws.
				contentLength = int.Parse(Regex.Match(response.Substring(0, split), @"Content-Length: *(\d+)", RegexOptions.IgnoreCase).Groups[1].Value);
				// ASCII decoding gives one character per byte, so the body's length can be
				// compared with Content-Length.
				return response.Substring(split + 4);
			}
		}

		[Fact]
		public void LogsAreListedReadAndDeleted()
		{
			string run = AdminSite.NewRun();
			string name = "admin-log-" + run + ".txt";
			string path = AdminSite.AppPath(Path.Combine("Config", name));
			// The file starts with a FIRST line and grows to at least 12000 characters before the
			// LAST line, so the two ends are far apart.
			StringBuilder log = new StringBuilder("FIRST-" + run + "\r\n");
			while (log.Length < 12000)
				log.Append("an entry of the admin test log\r\n");
			File.WriteAllText(path, log.Append("LAST-" + run).ToString());
			try
			{
				WebSession s = AdminSite.Admin();
				s.Get("SystemAdmin/frmManageLogs.aspx");
				Assert.Contains("frmManageLogsRead.aspx?filename=" + name, s.Html);
				string whole = s.Get("SystemAdmin/frmManageLogsRead.aspx?filename=" + name);
				Assert.Contains("FIRST-" + run, whole);
				Assert.Contains("LAST-" + run, whole);
				// The whole page arrives: as many bytes as its Content-Length says, ending after the file's last line.
				int contentLength;
				string arrived = Arrived(s, "SystemAdmin/frmManageLogsRead.aspx?filename=" + name, out contentLength);
				Assert.Equal(contentLength, arrived.Length);
				Assert.EndsWith("LAST-" + run + "</pre></body></html>", arrived);
				// With last10=true only the end of the file is shown: the LAST line is present and
				// the FIRST is not.
				string last = s.Get("SystemAdmin/frmManageLogsRead.aspx?filename=" + name + "&last10=true");
				Assert.Contains("LAST-" + run, last);
				Assert.DoesNotContain("FIRST-" + run, last);
				// Only the .txt files of Config are shown.
				Assert.DoesNotContain("<configuration", s.Get("SystemAdmin/frmManageLogsRead.aspx?filename=../web.config"));
				// Only the page's own delete link, which carries the session's key, deletes.
				s.Get("SystemAdmin/frmManageLogs.aspx?delfile=" + name);
				// The delfile link without the key leaves the file on disk.
				Assert.True(File.Exists(path));
				// The link is found in the page as HTML, with &amp; between its key and file name.
				// HtmlDecode turns it into a usable query string.
				s.Get("SystemAdmin/" + WebUtility.HtmlDecode(Regex.Match(s.Html, @"frmManageLogs\.aspx\?key=\w+&amp;delfile=" + Regex.Escape(name)).Value));
				Assert.False(File.Exists(path));
				Assert.DoesNotContain("frmManageLogsRead.aspx?filename=" + name, s.Html);
			}
			finally
			{
				// Runs even after a failed assertion; File.Delete does not throw when the page has
				// already removed the file.
				File.Delete(path);
			}
		}
	}
}
