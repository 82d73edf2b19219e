/*
 * Tests the data layer's MySQL path against a throwaway database. ScratchDatabase creates a
 * uniquely named database through the main catalog, points the data layer's static settings at it,
 * and builds the schema. Each test class points the settings at it again in its constructor, and
 * the fixture drops the database at the end. The tests check how SqlParameters are converted, that
 * converted queries run, that Agent rows round-trip through Save, Load, Get and GetListFromQuery,
 * and the error raised for a missing row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using Xunit;

namespace SmarterTicket.Data.Tests
{
	/// <summary>
	/// One empty throwaway database on the MariaDB of scripts/mariadb.sh (127.0.0.1:3306), with
	/// the tables the setup builds, shared by the tests of a class.
	/// </summary>
	public class ScratchDatabase : IDisposable
	{
		/// <summary>
		/// Twelve hex characters of a GUID give each fixture its own database name.
		/// </summary>
		readonly string database = "smarterticket_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

		static string ConnectionFor(string catalog)
		{
			return new ConnectionString(DataLayerGenerator_DatabaseType.MySQLDirect, catalog, "127.0.0.1:3306", "smarterticket", "smarterticket", true).ToString();
		}

		public ScratchDatabase()
		{
			// The data layer's settings are static, so creating the database first needs them
			// pointed at the existing smarterticket catalog.
			DataLayerGenerator_Settings.type = DataLayerGenerator_DatabaseType.MySQLDirect;
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			DataLayerShortcut.ExecuteNonQuery("create database " + database);
			Use();
			// Builds the tables in the new database, since Use has just switched the settings to
			// it.
			DatabaseManager.CreateOrUpgradeDatabase(false);
		}

		public void Use()
		{
			DataLayerGenerator_Settings.type = DataLayerGenerator_DatabaseType.MySQLDirect;
			// Called again from each test class constructor, because another fixture may have
			// pointed the shared settings elsewhere.
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor(database);
		}

		public void Dispose()
		{
			// Switches back to the main catalog before the drop, so the settings are left on a
			// database that still exists.
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			DataLayerShortcut.ExecuteNonQuery("drop database if exists " + database);
		}
	}

	/// <summary>
	/// xUnit does not run tests of one collection in parallel, which matters because they all share
	/// the static settings.
	/// </summary>
	[Collection("Database")]
	public class DataLayerTests : IClassFixture<ScratchDatabase>
	{
		public DataLayerTests(ScratchDatabase db)
		{
			db.Use();
		}

		[Fact]
		public void ConvertParametersToMySQLDirect_SendsBooleansAsNumbersAndNullAsDBNullInOrder()
		{
			DataLayerGenerator_Settings.ConvertedMySqlDirectData converted = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(
				"select\t@a, @b, @c",
				new SqlParameter("@a", true), new SqlParameter("@b", false), new SqlParameter("@c", SqlDbType.NVarChar) { Value = null });

			// The tab in the query comes back as a space.
			Assert.Equal("select @a, @b, @c", converted.query);
			Assert.Equal(new[] { "@a", "@b", "@c" }, converted.parameters.Select(p => p.ParameterName).ToArray());
			// true and false become 1 and 0, and the null value becomes DBNull, in the same order
			// as the names.
			Assert.Equal(new object[] { 1, 0, DBNull.Value }, converted.parameters.Select(p => p.Value).ToArray());
		}

		[Fact]
		public void DataLayerShortcut_RunsTheConvertedQueryWithItsParameters()
		{
			// The null @parent must be stored as NULL, which the count below finds with "is null".
			DataLayerShortcut.ExecuteNonQuery("insert into SmarterTicket_KBCategory (ParentCategoryID, Title, DisplayOrder, Private)\tvalues (@parent, @title, 1, @private)",
				new SqlParameter("@parent", SqlDbType.Int) { Value = null }, new SqlParameter("@title", "Shortcut"), new SqlParameter("@private", true));

			Assert.Equal(1, DataLayerShortcut.ExecuteScalar("select count(*) from SmarterTicket_KBCategory where ParentCategoryID is null and Title = @title and Private = @private",
				new SqlParameter("@title", "Shortcut"), new SqlParameter("@private", true)));
			Assert.Equal(0, DataLayerShortcut.ExecuteScalar("select count(*) from SmarterTicket_KBCategory where Private = @private",
				new SqlParameter("@private", false)));
		}

		[Fact]
		public void Agent_SaveLoadGetAndGetListFromQuery_RoundTrip()
		{
			Agent agent = new Agent();
			agent.UserName = "roundtrip";
			agent.Password = "secret";
			agent.RealName = "Round Trip";
			agent.IsAdministrator = true;
			agent.RefreshRate_minutes = 5;
			agent.LastActive = new DateTime(2024, 5, 6, 7, 8, 9);
			agent.Save();
			Assert.True(agent.AgentID > 0);

			Agent second = new Agent();
			second.UserName = "second";
			second.Save();
			// Checks that IDs are handed out one after another.
			Assert.Equal(agent.AgentID + 1, second.AgentID);

			Agent loaded = new Agent();
			loaded.Load(agent.AgentID);
			Assert.Equal("roundtrip", loaded.UserName);
			Assert.Equal("Round Trip", loaded.RealName);
			Assert.True(loaded.IsAdministrator);
			Assert.False(loaded.IsDeleted);
			Assert.Equal(5, loaded.RefreshRate_minutes);
			Assert.Equal(agent.LastActive, loaded.LastActive);
			// An unset DeletionDate loads as DateTime.MinValue.
			Assert.Equal(DateTime.MinValue, loaded.DeletionDate);

			loaded.RealName = "Renamed";
			loaded.Save();
			Assert.Equal("Renamed", Agent.Get(agent.AgentID).RealName);

			Agent[] found = Agent.GetListFromQuery("select * from SmarterTicket_Agent where UserName = @name", new SqlParameter("@name", "second"));
			Assert.Equal(new[] { second.AgentID }, found.Select(a => a.AgentID).ToArray());
		}

		[Fact]
		public void Load_OfAMissingRow_Throws()
		{
			// Get of an ID with no row throws a plain Exception with exactly this message.
			Exception e = Assert.Throws<Exception>(() => Agent.Get(987654));
			Assert.Equal("No record present in AgentBase.Load()", e.Message);
		}
	}
}
