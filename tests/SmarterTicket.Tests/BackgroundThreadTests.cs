/*
 * Runs one pass of each background job against the shared AppDatabase fixture, then checks the
 * rows the job changed and the mail it sent. NewThread finds a job class by name in the
 * application assembly and builds it, public or not, with the given constructor arguments; each
 * job's work method is then invoked by reflection. AddTicket and AddAgent stage rows whose last
 * activity lies a chosen time in the past. MailArrived polls the local mail directories for the
 * message a job should send. Before each test, the constructor starts the app and points the first
 * department at the local SMTP server.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using Xunit;

namespace SmarterTicket.Tests
{
	/// <summary>
	/// One pass of each background job that Global.Application_Start (or the database utilities
	/// page) starts, on rows of different ages and states; mail goes to the local servers of
	/// scripts/mail.sh.
	/// </summary>
	[Collection("Database")]
	public class BackgroundThreadTests : IClassFixture<AppDatabase>
	{
		private readonly AppDatabase db;
		/// <summary>
		/// Ticket numbers and user names carry this tag because one fixture database serves every
		/// test in the class, so rows from earlier tests stay in it.
		/// </summary>
		private readonly string run = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

		public BackgroundThreadTests(AppDatabase db)
		{
			this.db = db;
			// StartApp runs for every test, but CreateTables builds the schema only while the
			// version is 0, so later tests reuse the tables.
			db.StartApp();
			Department dept = Department.GetAll(false)[0];
			dept.EmailSMTPServer = "127.0.0.1";
			dept.Save();
		}

		private static object NewThread(string name, params object[] args)
		{
			// Passing true makes GetType throw on a wrong name, instead of returning null and
			// failing later inside CreateInstance.
			Type type = typeof(Global).Assembly.GetType("EvbeDex.SmarterTicket.HelperClasses.Threads." + name, true);
			// NonPublic lets a non-public constructor be chosen; it is matched to the types of
			// args, such as the single int passed below.
			return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
		}

		private string AddTicket(string name, bool isOpen, bool waiting, DateTime lastEvent)
		{
			Ticket ticket = new Ticket();
			ticket.TicketNumber = "BG-" + run + "-" + name;
			ticket.Subject = "Printer " + name;
			ticket.FromAddress = "customer@helpdesk.test";
			ticket.GroupID = AgentGroup.GetAll()[0].GroupID;
			ticket.IsOpen = isOpen;
			ticket.WaitingOnCustomer = waiting;
			ticket.OpenDate = lastEvent;
			ticket.Save();
			// The ticket is read back by number, and the stored row's TicketID and GroupID go into
			// the event row.
			ticket = Ticket.Get(ticket.TicketNumber);
			// This event row, dated lastEvent, is what makes the ticket look inactive for that
			// long. OpenDate carries the same time.
			DataLayerShortcut.ExecuteNonQuery("insert into SmarterTicket_MicroStats (TicketID, AgentID, GroupID, EventTime, EventCode) values (@ticketid, 0, @groupid, @eventtime, 1)",
				new SqlParameter("@ticketid", ticket.TicketID), new SqlParameter("@groupid", ticket.GroupID), new SqlParameter("@eventtime", lastEvent));
			return ticket.TicketNumber;
		}

		private static Agent AddAgent(string userName, DateTime lastActive, int idleLogoffMinutes)
		{
			Agent agent = new Agent();
			agent.UserName = userName;
			agent.RealName = userName;
			agent.WebActive = true;
			agent.LastActive = lastActive;
			agent.Save();
			GroupAgentRelation rel = new GroupAgentRelation();
			rel.AgentID = agent.AgentID;
			rel.GroupID = AgentGroup.GetAll()[0].GroupID;
			rel.IsActive = true;
			rel.IdleLogoffMinutes = idleLogoffMinutes;
			rel.IdleShouldAlertAdmin = true;
			rel.Save();
			return agent;
		}

		/// <summary>
		/// Waits up to ten seconds for a message with the subject in the local user's Maildir.
		/// </summary>
		private static bool MailArrived(string user, string subject)
		{
			// 20 tries, 500 ms apart, give the ten seconds. A file matches when its raw text holds
			// the "Subject: " header line. Maildir delivers into new and moves seen messages to
			// cur, so both folders are searched.
			for (int i = 0; i < 20; i++)
			{
				foreach (string box in new string[] { "new", "cur" })
				{
					string dir = Path.Combine("/home", user, "Maildir", box);
					if (Directory.Exists(dir) && Directory.GetFiles(dir).Any(f => File.ReadAllText(f).Contains("Subject: " + subject)))
						return true;
				}
				Thread.Sleep(500);
			}
			return false;
		}

		[Fact]
		public void AutoCloseClosesWaitingTicketsInactivePastTheLimitAndMailsTheTemplate()
		{
			Global.Settings.RunAutoClose = true;
			Global.Settings.SendOnAutoClose = true;
			Global.Settings.AutoCloseHours = 1;
			// With AutoCloseHours 1, WAITING-OLD (3 hours idle) is past the limit and
			// WAITING-RECENT (10 minutes) is not. OPEN-OLD is past it, but it is not waiting on
			// the customer.
			string old = AddTicket("WAITING-OLD", true, true, DateTime.Now.AddHours(-3));
			string recent = AddTicket("WAITING-RECENT", true, true, DateTime.Now.AddMinutes(-10));
			string notWaiting = AddTicket("OPEN-OLD", true, false, DateTime.Now.AddHours(-3));

			// The 3600 goes straight to the constructor; RunAutoClose is then called once, outside
			// any thread.
			object thread = NewThread("AutoCloseBackgroundThread", 3600);
			thread.GetType().GetMethod("RunAutoClose").Invoke(thread, null);

			Assert.False(Ticket.Get(old).IsOpen);
			Assert.True(Ticket.Get(recent).IsOpen);
			Assert.True(Ticket.Get(notWaiting).IsOpen);
			// The notice goes to the ticket's FromAddress, whose local user is "customer".
			Assert.True(MailArrived("customer", "[" + old + "] Your ticket has been closed"));
		}

		[Fact]
		public void AutoLogoutLogsOutAgentsIdlePastTheLimitAndMailsTheNotice()
		{
			Global.Settings.DB_Alert_FromAddress = "admin@helpdesk.test";
			// Both agents sit in the first group with a 60-minute idle limit: idle was last active
			// 3 hours ago, busy 5 minutes ago.
			Agent idle = AddAgent("idle-" + run, DateTime.Now.AddHours(-3), 60);
			Agent busy = AddAgent("busy-" + run, DateTime.Now.AddMinutes(-5), 60);

			// A negative delay makes the sleep after the first pass throw, so DoWork runs once.
			object thread = NewThread("AutoLogoutThread", -1);
			// Invoke wraps whatever DoWork throws. Checking the inner type confirms that the
			// expected range error ended the loop, not a failure inside the pass.
			Exception end = Assert.Throws<TargetInvocationException>(() => thread.GetType().GetMethod("DoWork", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(thread, null));
			Assert.IsType<ArgumentOutOfRangeException>(end.InnerException);

			// Logging out clears both the group relation's IsActive and the agent's WebActive.
			Assert.False(GroupAgentRelation.GetByAgent(idle.AgentID)[0].IsActive);
			Assert.False(Agent.Get(idle.AgentID).WebActive);
			Assert.True(GroupAgentRelation.GetByAgent(busy.AgentID)[0].IsActive);
			Assert.True(Agent.Get(busy.AgentID).WebActive);
			Assert.True(MailArrived("admin", "Auto-logout completed for agent " + idle.FormattedNameRealFirst));
		}

		[Fact]
		public void TicketExpirationDeletesClosedTicketsPastTheExpiryButKeepsResolvedOnes()
		{
			string old = AddTicket("CLOSED-OLD", false, false, DateTime.Now.AddDays(-60));
			string resolved = AddTicket("RESOLVED-OLD", false, false, DateTime.Now.AddDays(-60));
			// The resolution row is tied to the ticket only by its number.
			DataLayerShortcut.ExecuteNonQuery("insert into SmarterTicket_TicketResolution (TicketNumber, ResolutionText) values (@ticketnumber, 'New toner.')",
				new SqlParameter("@ticketnumber", resolved));
			string recent = AddTicket("CLOSED-RECENT", false, false, DateTime.Now.AddDays(-2));
			string open = AddTicket("OPEN-OLD", true, false, DateTime.Now.AddDays(-60));

			// What TicketExpirationThread runs every two hours, for AutoDelete_Expiration_Days 30
			// and AutoDelete_ExcludeTixWithResolutions "True" (its first run comes 15 minutes after
			// the start).
			Ticket.DeleteExpiredTickets(new TimeSpan(30, 0, 0, 0), true);

			// With 30 days and resolutions excluded, CLOSED-OLD (closed 60 days, no resolution) is
			// deleted. RESOLVED-OLD is kept for its resolution row, CLOSED-RECENT is only 2 days
			// old, and OPEN-OLD is open.
			Assert.True(Ticket.Get(old).IsDeleted);
			Assert.False(Ticket.Get(resolved).IsDeleted);
			Assert.False(Ticket.Get(recent).IsDeleted);
			Assert.False(Ticket.Get(open).IsDeleted);
		}

		[Fact]
		public void CompactZipsTheRawMimeOfRepliesStoredAsText()
		{
			// 100 copies of a 32-character sentence give a body of 3,200 characters after the
			// headers.
			string mime = "From: customer@helpdesk.test\r\nSubject: Printer\r\n\r\n" + string.Concat(Enumerable.Repeat("The printer prints blank pages. ", 100));
			Reply reply = new Reply();
			reply.TicketNumber = AddTicket("COMPACT", true, false, DateTime.Now);
			reply.ReceiveTime = DateTime.Now;
			reply.FullMimeText = mime;
			// Method 0 marks the MIME as stored as text, which is what the compaction pass picks
			// up.
			reply.FullMimeCompressionMethod = 0;
			reply.Save();

			// This job is reached through its static Current property rather than constructed, and
			// ThreadFunc runs one pass directly.
			object thread = typeof(Global).Assembly.GetType("EvbeDex.SmarterTicket.HelperClasses.Threads.CompactDatabaseThread", true).GetProperty("Current").GetValue(null, null);
			thread.GetType().GetMethod("ThreadFunc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(thread, null);

			Reply stored = Reply.Get(reply.ReplyID);
			// After compaction the method is 1 and the text column is empty, yet FullMimeDecoded
			// still returns the original text.
			Assert.Equal(1, stored.FullMimeCompressionMethod);
			Assert.Equal("", stored.FullMimeText);
			Assert.Equal(mime, stored.FullMimeDecoded);
		}
	}
}
