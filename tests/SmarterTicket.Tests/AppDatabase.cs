using System;
using System.IO;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;

namespace SmarterTicket.Tests
{
	/// <summary>
	/// The shipped Config\SystemSettings.xml in the tests' app folder (the test output folder, as
	/// WebPath sees it), pointed at an empty throwaway database on the MariaDB of
	/// scripts/mariadb.sh; the database is dropped again on Dispose.
	/// </summary>
	public class AppDatabase : IDisposable
	{
		public readonly string Name = "smarterticket_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
		public readonly string SettingsFile;

		private static string ConnectionFor(string catalog)
		{
			return new ConnectionString(DataLayerGenerator_DatabaseType.MySQLDirect, catalog, "127.0.0.1:3306", "smarterticket", "smarterticket", true).ToString();
		}

		public AppDatabase()
		{
			string shipped = FindRepoFile("003_EvbeDexSmarterTicket/src/Config/SystemSettings.xml");
			string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
			Directory.CreateDirectory(config);
			SettingsFile = Path.Combine(config, "SystemSettings.xml");
			File.WriteAllText(SettingsFile, File.ReadAllText(shipped).Replace("DATABASE=smarterticket;", "DATABASE=" + Name + ";"));

			DataLayerGenerator_Settings.type = DataLayerGenerator_DatabaseType.MySQLDirect;
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			DataLayerShortcut.ExecuteNonQuery("create database " + Name);
		}

		/// <summary>
		/// Loads the settings as Global.Application_Start does, on a database that has the tables.
		/// </summary>
		public void StartApp()
		{
			Global.Settings = new Settings();
			Global.Settings.Load(Settings.SettingsLocation.File);
			CreateTables();
			Global.Settings.Load(Settings.SettingsLocation.Database);
			Licensing.Refresh();
		}

		public void CreateTables()
		{
			if (DatabaseManager.CurrentDatabaseVersion == 0)
				DatabaseManager.CreateOrUpgradeDatabase();
		}

		public void Dispose()
		{
			// A test may have left the data layer on another database type (SettingsTests sets SQL Server).
			DataLayerGenerator_Settings.type = DataLayerGenerator_DatabaseType.MySQLDirect;
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			DataLayerShortcut.ExecuteNonQuery("drop database if exists " + Name);
		}

		private static string FindRepoFile(string relative)
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, relative);
				if (File.Exists(path))
					return path;
			}
			throw new FileNotFoundException(relative);
		}
	}
}
