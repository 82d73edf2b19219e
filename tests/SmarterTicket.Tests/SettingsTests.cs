/*
 * Checks that loading settings first from the file and then from the database points the data
 * layer at the file's MySQL connection string. It also checks that values saved to both places
 * come back the same in a fresh Settings. The data-layer type and connection string are reset
 * beforehand, so the asserts can only pass if Load changed them.
 */
using System;
using System.Xml;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using Xunit;

namespace SmarterTicket.Tests
{
	[Collection("Database")]
	public class SettingsTests : IClassFixture<AppDatabase>
	{
		private readonly AppDatabase db;

		public SettingsTests(AppDatabase db)
		{
			this.db = db;
		}

		[Fact]
		public void StartupPointsDataLayerAtFileDatabaseAndSavesReadBack()
		{
			DataLayerGenerator_Settings.type = DataLayerGenerator_DatabaseType.Microsoft_Sql_Server;
			Constants.SqlConString = null;
			XmlDocument file = new XmlDocument();
			// The file is read directly so the expected connection string comes from the same file
			// Settings loads.
			file.Load(db.SettingsFile);

			// As Global.Application_Start does
			Global.Settings = new Settings();
			Global.Settings.Load(Settings.SettingsLocation.File);
			Global.Settings.Load(Settings.SettingsLocation.Database);

			// Load(File) switches the data-layer type from the SQL Server value set above to
			// MySQLDirect.
			Assert.Equal(DataLayerGenerator_DatabaseType.MySQLDirect, DataLayerGenerator_Settings.type);
			Assert.Equal(file.DocumentElement["ConnectionString"].InnerText, Constants.SqlConString);
			Assert.Equal("admin", Global.Settings.AdminPassword);

			// The tables must exist before Save(Database) can write rows.
			db.CreateTables();
			Global.Settings.SmtpServer = "smtp.helpdesk.test";
			// An empty string checks that a blank value survives the round trip rather than being
			// dropped.
			Global.Settings.ReplyPadding = "";
			Global.Settings.DB_CompanyName = "Acme";
			Global.Settings.DB_KBMaxSearchResults = 7;
			Global.Settings.Save(Settings.SettingsLocation.File);
			Global.Settings.Save(Settings.SettingsLocation.Database);

			// A new instance rules out reading back values cached in Global.Settings.
			Settings read = new Settings();
			read.Load(Settings.SettingsLocation.File);
			read.Load(Settings.SettingsLocation.Database);
			Assert.Equal("smtp.helpdesk.test", read.SmtpServer);
			Assert.Equal("", read.ReplyPadding);
			Assert.Equal("Acme", read.DB_CompanyName);
			Assert.Equal(7, read.DB_KBMaxSearchResults);
		}
	}
}
