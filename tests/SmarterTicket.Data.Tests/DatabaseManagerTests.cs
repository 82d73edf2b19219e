/*
 * Checks that the schema setup builds an empty database up to the last version with its starting
 * rows, that a second run adds nothing, and that two age-based ticket queries pick the right rows.
 * Each test gets its own database. The constructor connects to the default catalog through the
 * static data layer settings, creates a randomly named database and repoints the settings to it.
 * Dispose switches back and drops it. Because those settings are static, the shared collection
 * keeps these tests from running in parallel with the others in it.
 */
using System;
using System.Linq;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using Xunit;

namespace SmarterTicket.Data.Tests
{
	/// <summary>
	/// Runs against the MariaDB that scripts/mariadb.sh starts (127.0.0.1:3306). Each test gets an
	/// empty throwaway database, made the way the setup page builds its connection string.
	/// </summary>
	[Collection("Database")]
	public class DatabaseManagerTests : IDisposable
	{
		/// <summary>
		/// Twelve hex characters of a new GUID. xUnit makes a new instance for each test, so each
		/// test gets its own name, which holds only letters, digits and underscores and is spliced
		/// unquoted into the SQL.
		/// </summary>
		string database = "smarterticket_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

		static string ConnectionFor(string catalog)
		{
			return new ConnectionString(DataLayerGenerator_DatabaseType.MySQLDirect, catalog, "127.0.0.1:3306", "smarterticket", "smarterticket", true).ToString();
		}

		public DatabaseManagerTests()
		{
			DataLayerGenerator_Settings.type = DataLayerGenerator_DatabaseType.MySQLDirect;
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			// Creating the database needs a connection to a catalog that already exists, so the
			// switch to the new database comes only after this line.
			DataLayerShortcut.ExecuteNonQuery("create database " + database);
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor(database);
		}

		public void Dispose()
		{
			// The connection has to leave the test database before the drop statement removes it.
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			DataLayerShortcut.ExecuteNonQuery("drop database if exists " + database);
		}

		[Fact]
		public void CreateOrUpgradeDatabase_OnEmptyDatabase_ReachesLastVersionWithDefaultsAndRerunChangesNothing()
		{
			Assert.Equal(0, DatabaseManager.CurrentDatabaseVersion);

			DatabaseManager.CreateOrUpgradeDatabase();

			Assert.Equal(DatabaseManager.MaxDatabaseVersion, DatabaseManager.CurrentDatabaseVersion);
			Assert.Equal(new[] { "AutoClose", "GetTickets" }, EmailTemplate.GetAll().Select(t => t.TemplateName).OrderBy(n => n).ToArray());
			Department department = Department.GetAll().Single();
			Assert.Equal("Support", department.DepartmentName);
			AgentGroup[] groups = AgentGroup.GetAll();
			Assert.Equal(new[] { "Level 1", "Level 2" }, groups.Select(g => g.GroupName).ToArray());
			Assert.All(groups, g => Assert.Equal(department.DepartmentID, g.DepartmentID));
			// The first group returned, "Level 1", is the department's front-line group.
			Assert.Equal(groups[0].GroupID, department.FrontLineGroupID);

			// A rerun on an up-to-date database must leave the counts at two templates, one
			// department and two groups.
			DatabaseManager.CreateOrUpgradeDatabase();

			Assert.Equal(DatabaseManager.MaxDatabaseVersion, DatabaseManager.CurrentDatabaseVersion);
			Assert.Equal(2, EmailTemplate.GetAll().Length);
			Assert.Single(Department.GetAll());
			Assert.Equal(2, AgentGroup.GetAll().Length);
		}

		static Ticket AddTicket(string number, DateTime opened, bool isOpen)
		{
			Ticket ticket = new Ticket();
			ticket.TicketNumber = number;
			ticket.OpenDate = opened;
			ticket.IsOpen = isOpen;
			ticket.Save();
			return ticket;
		}

		static void AddEvent(Ticket ticket, DateTime when)
		{
			MicroStats stat = new MicroStats();
			stat.TicketID = ticket.TicketID;
			stat.EventTime = when;
			stat.EventCode = 1;
			stat.SaveNew();
		}

		[Fact]
		public void GetAllClosedAndGetWaiting_PickTicketsByAge()
		{
			DatabaseManager.CreateOrUpgradeDatabase(false);
			DateTime now = DateTime.Now;
			AddTicket("old-closed", now.AddDays(-30), false);
			AddTicket("new-closed", now.AddDays(-1), false);
			Ticket oldQuiet = AddTicket("old-quiet", now.AddDays(-30), true);
			AddEvent(oldQuiet, now.AddDays(-20));
			Ticket oldBusy = AddTicket("old-busy", now.AddDays(-30), true);
			AddEvent(oldBusy, now.AddDays(-1));
			AddTicket("new-quiet", now.AddDays(-1), true);

			// With the cutoff 10 days ago, only old-closed (closed, opened 30 days ago) qualifies.
			// new-closed was opened one day ago, and the open tickets are not returned.
			Assert.Equal(new[] { "old-closed" }, Ticket.GetAllClosed(now.AddDays(-10)).Select(t => t.TicketNumber).ToArray());
			// Of the open tickets, only old-quiet qualifies, with its last event 20 days ago.
			// old-busy had an event one day ago, and new-quiet was opened one day ago.
			Assert.Equal(new[] { "old-quiet" }, Ticket.GetWaiting(now.AddDays(-10), now.AddDays(-5)).Select(t => t.TicketNumber).ToArray());
		}
	}
}
