/*
 * Maps one row of the SmarterTicket_AgentLog table to public fields and reads or writes it on SQL
 * Server, MSDE or MySQL. It picks the branch from DataLayerGenerator_Settings.type on every call.
 * Each public entry point runs inside a DataLayerImpersonate scope, then calls a backend-specific
 * helper that opens its own connection. FillRow turns reader rows into field values and clears
 * IsNewRow, so a loaded object is later saved with an update, while a fresh or cleared one is
 * inserted and takes the new key. Zero and DateTime.MinValue stand for database NULL on OutTime
 * and GroupID in both directions.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

using CoreLab.MySql;

using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Fields are public and unvalidated; IsNewRow decides whether Save inserts or updates, and
	/// htExtras holds extra query columns by name.
	/// </summary>
	public class AgentLogBase
	{
		//************************************************************
		// Constructors
		//************************************************************
		public AgentLogBase() {}
		
		//************************************************************
		// Enumerations/Constants
		//************************************************************
		public static readonly int	  DBNOKEY		= 0;
		
		//************************************************************
		// Public Properties
		//************************************************************
		public int AgentLogID		= 0;
		public int AgentID		= 0;
		public DateTime InTime		= DateTime.MinValue;
		/// <summary>
		/// DateTime.MinValue is written as NULL and a NULL OutTime reads back as DateTime.MinValue,
		/// so an entry with no out time round-trips unchanged.
		/// </summary>
		public DateTime OutTime		= DateTime.MinValue;
		public bool IsWeb		= false;
		/// <summary>
		/// Zero is saved as NULL and NULL reads back as zero, so zero means no group.
		/// </summary>
		public int GroupID		= 0;
		
		// used to determine insert or update
		protected bool IsNewRow		= true;
		
		// use a case insensitive hashtable to store customized fields
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

		/// <summary>
		/// Returns null for a name that was never added, since Hashtable indexing does not throw on
		/// a missing key; lookup ignores case.
		/// </summary>
		public object GetCustomField(string fieldName)
		{
			return htExtras[fieldName];
		}

		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws ArgumentException when the key already exists, and with this
			// case-insensitive table "Total" and "total" count as the same key.
			htExtras.Add(fieldName, fieldValue);
		}
		
		//************************************************************
		// Public Methods
		//************************************************************
		public void Clear()
		{
			AgentLogID = 0;
			AgentID = 0;
			InTime = DateTime.MinValue;
			OutTime = DateTime.MinValue;
			IsWeb = false;
			GroupID = 0;
			// Resetting IsNewRow makes the next Save insert a new row rather than update the old
			// one; htExtras is not emptied here.
			IsNewRow = true;
		}
		
		/// <summary>
		/// A null or empty ps adds nothing; parameters are appended in the order given.
		/// </summary>
		protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			if (ps != null)
				foreach(MySqlParameter p in ps) cmd.Parameters.Add(p);
		}
		
		public void Save()
		{
			using (new DataLayerImpersonate())
			{
				// A type other than the three listed falls through the switch, so Save then writes
				// nothing and raises no error.
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: Save_SQL(); break;
					case DataLayerGenerator_DatabaseType.MSDE: Save_SQL(); break;
					case DataLayerGenerator_DatabaseType.MySQLDirect: Save_MySQLDirect(); break;
				}
			}
		}

		protected void Save_SQL()
		{
			// After the insert the generated key is stored and IsNewRow turns false, so calling
			// Save twice on a new object inserts once and then updates.
			if(IsNewRow)
			{
				// The insert and Scope_Identity run as one batch on one connection, so the key
				// read back is the one this insert produced; the reader's single row carries it.
				using(SqlDataReader result = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_AgentLog] ([AgentID], [InTime], [OutTime], [IsWeb], [GroupID]) values (@AgentID, @InTime, @OutTime, @IsWeb, @GroupID);  select Scope_Identity() as AgentLogID;", 
					new SqlParameter("@AgentID", AgentID), 
					new SqlParameter("@InTime", InTime), 
					OutTime == DateTime.MinValue ? new SqlParameter("@OutTime", DBNull.Value) : new SqlParameter("@OutTime", OutTime), 
					new SqlParameter("@IsWeb", IsWeb), 
					GroupID == 0 ? new SqlParameter("@GroupID", DBNull.Value) : new SqlParameter("@GroupID", GroupID))) 
				{
					// Scope_Identity returns a numeric (decimal) value, so it goes through
					// ToString and int.Parse rather than an int cast.
					result.Read(); AgentLogID = int.Parse(result["AgentLogID"].ToString());
				}
				IsNewRow = false;
			}
			else
			{
				// The update matches on AgentLogID, so a key of 0 or one that no longer exists
				// changes no row and raises no error.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_AgentLog] set [AgentID]=@AgentID, [InTime]=@InTime, [OutTime]=@OutTime, [IsWeb]=@IsWeb, [GroupID]=@GroupID where [AgentLogID] = @AgentLogID", 
					new SqlParameter("@AgentID", AgentID), 
					new SqlParameter("@InTime", InTime), 
					OutTime == DateTime.MinValue ? new SqlParameter("@OutTime", DBNull.Value) : new SqlParameter("@OutTime", OutTime), 
					new SqlParameter("@IsWeb", IsWeb), 
					GroupID == 0 ? new SqlParameter("@GroupID", DBNull.Value) : new SqlParameter("@GroupID", GroupID),
					new SqlParameter("@AgentLogID", AgentLogID));
			}
		}

		/// <summary>
		/// Both branches open a fresh connection per call; the insert branch holds the shared lock
		/// from opening the connection until the new key is read.
		/// </summary>
		protected void Save_MySQLDirect()
		{
			MySqlConnection conn = null;
			MySqlCommand cmd = null;

			try
			{
				if(IsNewRow)
				{
					// use a lock statement on the static object to ensure no other SaveS are executing while
					// we retrieve the insert ID - this ensures that we're getting the right insert ID
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                        conn.Open();
					
						cmd = new MySqlCommand("insert into SmarterTicket_AgentLog (AgentID, InTime, OutTime, IsWeb, GroupID) values (@AgentID, @InTime, @OutTime, @IsWeb, @GroupID)", conn);
						cmd.CommandType = CommandType.Text;

						cmd.Parameters.Add("@AgentID", AgentID);
						cmd.Parameters.Add("@InTime", InTime);
						if (OutTime == DateTime.MinValue) cmd.Parameters.Add("@OutTime", DBNull.Value); else cmd.Parameters.Add("@OutTime", OutTime);
						// The boolean goes to the provider as 1 or 0 instead of a bool value.
						cmd.Parameters.Add("@IsWeb", IsWeb  == true ? 1 : 0);
						if (GroupID == 0) cmd.Parameters.Add("@GroupID", DBNull.Value); else cmd.Parameters.Add("@GroupID", GroupID);
						
						cmd.ExecuteNonQuery();
						// InsertId is read from the same command right after the insert and before
						// the lock is released.
						AgentLogID = Convert.ToInt32(cmd.InsertId);
					}

					IsNewRow = false;
				}
				else
				{
					// Updates run outside the lock, since they need no generated key.
					conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					
					cmd = new MySqlCommand("update SmarterTicket_AgentLog set AgentID=@AgentID, InTime=@InTime, OutTime=@OutTime, IsWeb=@IsWeb, GroupID=@GroupID where AgentLogID = @AgentLogID", conn);
					cmd.CommandType = CommandType.Text;

					cmd.Parameters.Add("@AgentLogID", AgentLogID);
					cmd.Parameters.Add("@AgentID", AgentID);
					cmd.Parameters.Add("@InTime", InTime);
					if (OutTime == DateTime.MinValue) cmd.Parameters.Add("@OutTime", DBNull.Value); else cmd.Parameters.Add("@OutTime", OutTime);
					cmd.Parameters.Add("@IsWeb", IsWeb  == true ? 1 : 0);
					if (GroupID == 0) cmd.Parameters.Add("@GroupID", DBNull.Value); else cmd.Parameters.Add("@GroupID", GroupID);

					// The finally block disposes the command and closes the connection on success
					// or exception alike.
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				if (cmd != null) cmd.Dispose();
				if (conn != null) { conn.Close(); conn.Dispose(); }
			}
		}
		
		
		/// <summary>
		/// Replaces this object's mapped fields with the row keyed by AgentLogID_in; like Save, an
		/// unlisted backend type does nothing.
		/// </summary>
		public void Load(int AgentLogID_in)
		{
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: Load_SQL(AgentLogID_in); break;
					case DataLayerGenerator_DatabaseType.MSDE: Load_SQL(AgentLogID_in); break;
					case DataLayerGenerator_DatabaseType.MySQLDirect: Load_MySQLDirect(AgentLogID_in); break;
				}
			}
		}

		protected void Load_SQL(int AgentLogID_in)
		{
			using(SqlDataReader result = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_AgentLog] where [AgentLogID] = @AgentLogID", 
				new SqlParameter("@AgentLogID", AgentLogID_in))) 
			{
				// A missing row throws before Clear runs, so the object keeps its previous values;
				// only the first returned row is used.
				if (result.Read() == false) throw new Exception("No record present in AgentLogBase.Load()");

				// Clear resets the mapped fields before FillRow overwrites them; FillRow then
				// marks the object as existing.
				Clear();
				FillRow(result);
			}
		}
		
		protected void Load_MySQLDirect(int AgentLogID_in)
		{
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader result = null;
			try
			{
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				
				cmd = new MySqlCommand("select * from SmarterTicket_AgentLog where AgentLogID = @AgentLogID", conn);
				cmd.CommandType = CommandType.Text;

				FillMySQLParams(cmd, new MySqlParameter("@AgentLogID", AgentLogID_in));

				result = cmd.ExecuteReader();
				
				// Only the first row is read; any further rows are ignored.
				if (result == null || result.Read() == false) throw new Exception("No record present in AgentLogBase.Load()");

				Clear();
				FillRow(result);
			}
			finally
			{
				// The reader is closed before the command and connection, in reverse order of
				// creation.
				if(result != null) { result.Close(); result.Dispose(); }
				if (cmd != null) cmd.Dispose();
				if (conn != null) { conn.Close(); conn.Dispose(); }
			}
		}

		
		/// <summary>
		/// Builds a new AgentLog and loads it; a missing row's exception reaches the caller, and an
		/// unlisted backend type returns an object with default values.
		/// </summary>
		public static AgentLog Get(int AgentLogID_in)
		{
			AgentLog returnVal = new AgentLog();
			returnVal.Load(AgentLogID_in);
			return returnVal;
		}
		
		public void FillRow(IDataReader reader)
		{
			object o;

			// The MySQL branch guards every column against DBNull and converts via Convert; the
			// SQL branch casts AgentLogID, AgentID and InTime directly, so a NULL in those columns
			// throws InvalidCastException there.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				o = reader["AgentLogID"];
				AgentLogID = (o == System.DBNull.Value ? 0 : Convert.ToInt32(o));
				o = reader["AgentID"];
				AgentID = (o == System.DBNull.Value ? 0 : Convert.ToInt32(o));
				o = reader["InTime"];
				InTime = (o == System.DBNull.Value ? DateTime.MinValue : (DateTime)o);
				o = reader["OutTime"];
				OutTime = (o == System.DBNull.Value ? DateTime.MinValue : (DateTime)o);
				o = reader["IsWeb"];
				// Convert.ToBoolean turns a numeric 0 or 1 column value into false or true,
				// matching the 1 or 0 written by Save_MySQLDirect.
				IsWeb = (o == System.DBNull.Value ? false : Convert.ToBoolean(o));
				o = reader["GroupID"];
				GroupID = (o == System.DBNull.Value ? 0 : Convert.ToInt32(o));
			}
			else
			{
				AgentLogID = (int)reader["AgentLogID"];
				AgentID = (int)reader["AgentID"];
				InTime = (DateTime)reader["InTime"];
				o = reader["OutTime"];
				OutTime = (o == System.DBNull.Value ? DateTime.MinValue : (DateTime)o);
				IsWeb = Convert.ToBoolean(reader["IsWeb"]);
				o = reader["GroupID"];
				GroupID = (o == System.DBNull.Value ? 0 : (int)o);
			}
			// Marking the row as existing makes a following Save issue an update keyed by
			// AgentLogID.
			IsNewRow = false;
		}

		/// <summary>
		/// The query must return every column FillRow reads; unknown backend types fall back to the
		/// SQL Server path through the default case.
		/// </summary>
		public static AgentLog[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: return GetListFromQuery_SQL(query, new string[] {}, parameters);
					case DataLayerGenerator_DatabaseType.MSDE: return GetListFromQuery_SQL(query, new string[] {}, parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect: return GetListFromQuery_MySQLDirect(query, new string[] {}, parameters);
					default: return GetListFromQuery_SQL(query, new string[] {}, parameters);
				}
			}
		}
		/// <summary>
		/// Each row becomes a new AgentLog; for example extras {"TicketCount"} copies that column
		/// into htExtras, so GetCustomField("ticketcount") returns it. Every name in extras must be
		/// a column of the result.
		/// </summary>
		public static AgentLog[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList returnList = new ArrayList();

			AgentLog newAgentLog = null;

			using(SqlDataReader result = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters)) 
			{
				while(result.Read())
				{
					newAgentLog = new AgentLog();
					newAgentLog.FillRow(result);
					foreach(string e in extras)
					{
						// Indexer assignment overwrites instead of throwing, unlike
						// AddCustomField; a NULL column is stored as DBNull.Value, not null.
						newAgentLog.htExtras[e] = result[e];
					}
					returnList.Add(newAgentLog);
				}
			}

			// An empty result yields a zero-length array rather than null.
			return (AgentLog[])returnList.ToArray(typeof(AgentLog));
		}

		public static AgentLog[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList returnList = new ArrayList();
			AgentLog newAgentLog = null;

			// The SqlParameter array and query text go through ConvertParametersToMySQLDirect, and
			// the query and MySqlParameter array it returns are what the command below runs.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData convMySql = 
				DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader result = null;
			try
			{
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                conn.Open();
				
				cmd = new MySqlCommand(convMySql.query, conn);
				cmd.CommandType = CommandType.Text;

				FillMySQLParams(cmd, convMySql.parameters);

				result = cmd.ExecuteReader();

				while(result.Read())
				{
					newAgentLog = new AgentLog();
					newAgentLog.FillRow(result);
					foreach(string e in extras)
					{
						newAgentLog.htExtras[e] = result[e];
					}
					returnList.Add(newAgentLog);
				}
			}
			finally 
			{
				if(result != null) { result.Close(); result.Dispose(); }
				if (cmd != null) cmd.Dispose();
				if (conn != null) { conn.Close(); conn.Dispose(); }
			}

			return (AgentLog[])returnList.ToArray(typeof(AgentLog));
		}

		/// <summary>
		/// Works like GetListFromQuery but also copies the named extra columns into each item's
		/// htExtras.
		/// </summary>
		public static AgentLog[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: return GetListFromQuery_SQL(query, extras, parameters);
					case DataLayerGenerator_DatabaseType.MSDE: return GetListFromQuery_SQL(query, extras, parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect: return GetListFromQuery_MySQLDirect(query, extras, parameters);
					default: return GetListFromQuery_SQL(query, extras, parameters);
				}
			}
		}
		
		/// <summary>
		/// Has no default case, unlike GetListFromQuery, so a backend type outside the switch
		/// leaves returnItems empty and yields null.
		/// </summary>
		public static AgentLog GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			AgentLog[] returnItems = new AgentLog[] {};

			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: returnItems = GetListFromQuery_SQL(query, new string[] {}, parameters); break;
					case DataLayerGenerator_DatabaseType.MSDE: returnItems =  GetListFromQuery_SQL(query, new string[] {}, parameters); break;
					case DataLayerGenerator_DatabaseType.MySQLDirect: returnItems =  GetListFromQuery_MySQLDirect(query, new string[] {}, parameters); break;
				}
			}
			
			// Anything but exactly one row gives null; for example a query matching two rows
			// returns null, not the first of them.
			if(returnItems.Length != 1) return null;
			return returnItems[0];
		}
	}
}
