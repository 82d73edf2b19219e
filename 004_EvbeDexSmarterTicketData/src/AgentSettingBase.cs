/*
 * Maps one row of the SmarterTicket_AgentSettings table, keyed by agent ID and setting name, onto
 * this object and back. Save, Load and the query methods enter a DataLayerImpersonate scope, read
 * DataLayerGenerator_Settings.type, and then take either the SQL Server path through SqlHelper,
 * which MSDE shares, or the MySQL path through MySqlConnection. IsNewRow decides whether Save
 * inserts or updates: it starts true, is reset by Clear, and is cleared by a successful insert and
 * by FillRow. Loading and the list queries pass every result row through FillRow, so column
 * mapping lives in one place.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.ApplicationBlocks.Data;
using CoreLab.MySql;
using System.Collections;
using System.Collections.Specialized;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// <b>Table</b> = SmarterTicket_AgentSettings
	///
	/// <para>
	/// This class stores a custom setting for an agent.
	/// </para>
	///
	///<para>
	///	A row is identified by <b>AgentID</b> and <b>SettingName</b>.  You can use the 
	///	method: <c>Get(AgentID, SettingName)</c> to retrieve a 
	///	single row from the table. 
	/// </para>
	/// </summary>
	public class AgentSettingBase
	{
		/// <summary>
		/// Returns values that the query methods copied into htExtras. The lookup ignores case, and
		/// a name that was never stored gives null rather than an exception.
		/// </summary>
		public object GetCustomField(string fieldName)
		{
			return htExtras[fieldName];
		}

		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws on a key that is already present. The query methods use indexer
			// assignment instead, which overwrites.
			htExtras.Add(fieldName, fieldValue);
		}

		// we're doing this to avoid typos, null issues, etc
		public static readonly int DBNOKEY = 0;
		/// <summary>
		/// True means the next Save runs an insert. False means it updates the row matching AgentID
		/// and SettingName.
		/// </summary>
		protected bool IsNewRow = true;
		/// <summary>
		/// Case-insensitive, so "Total" and "total" name the same extra field.
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

		public int AgentID = DBNOKEY;
		public string SettingName = string.Empty;
		public string SettingValue = string.Empty;

		/// <summary>
		/// Marks the object as new, so a following Save inserts. htExtras is left untouched.
		/// </summary>
		public void Clear()
		{
			AgentID = 0;
			SettingName = string.Empty;
			SettingValue = string.Empty;

			IsNewRow = true;
		}
		
		/// <summary>
		/// A null array adds nothing. Otherwise each parameter is appended in the order given.
		/// </summary>
		protected static void FillMySQLParams (MySqlCommand cmd, params MySqlParameter[] ps) 
		{
			if (ps != null) {
				foreach (MySqlParameter p in ps)
				{
					cmd.Parameters.Add (p);
				}
			}
		}

		/// <summary>
		/// A database type that matches no case writes nothing and raises no error.
		/// </summary>
		public void Save()
		{
			using (new DataLayerImpersonate())
			{
				// determine type =)
				DataLayerGenerator_DatabaseType type = DataLayerGenerator_Settings.type;

				// perform saves
				switch (type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
					{
						Save_SQL();
						break;
					}
                    case DataLayerGenerator_DatabaseType.MSDE:
                    {
                        Save_SQL();
                        break;
                    }
					case DataLayerGenerator_DatabaseType.MySQLDirect:
					{
						Save_MySQLDirect();
						break;
					}
				}
			}
		}

		protected void Save_SQL()
		{
			if ( IsNewRow )
			{	
				// The insert runs when the reader is executed. The single Read only consumes the
				// result before the reader is disposed.
				using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, 
					CommandType.Text, 
					"insert into [dbo].[SmarterTicket_AgentSettings] ([AgentID], [SettingName], [SettingValue]) values (@AgentID, @SettingName, @SettingValue)",
					new SqlParameter("@AgentID", AgentID),
					new SqlParameter("@SettingName", SettingName),
					new SqlParameter("@SettingValue", SettingValue)
					)
				)
				{
					reader.Read();
				}
				// now this isn't a new row anymore
				IsNewRow = false;
			}
			else
			{
				// Matches on both key columns and changes only SettingValue. If AgentID or
				// SettingName were edited after loading, a different row or no row is updated. The
				// affected-row count is not checked.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, 
					CommandType.Text, 
					"update [dbo].[SmarterTicket_AgentSettings] set [SettingValue]=@SettingValue where [AgentID] = @AgentID and [SettingName] = @SettingName",
					new SqlParameter("@AgentID", AgentID),
					new SqlParameter("@SettingName", SettingName),
					new SqlParameter("@SettingValue", SettingValue)
					);
			}
		}

		protected void Save_MySQLDirect ()
		{
			MySqlConnection db = null;
			MySqlCommand cmd = null;
			try 
			{
                if ( IsNewRow )
                {
                    // Inserts hold the shared ensureNoOtherSaves lock, so MySQL inserts from this
                    // process run one at a time. Updates below take no lock.
                    lock (DataLayerGenerator_Settings.ensureNoOtherSaves)
                    {
                        db = new MySqlConnection (DataLayerGenerator_Settings.DBSTRING);
                        db.Open ();
                        cmd = new MySqlCommand ("insert into SmarterTicket_AgentSettings (AgentID, SettingName, SettingValue) values (@AgentID, @SettingName, @SettingValue)", db);
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add ("@AgentID", AgentID);
                        cmd.Parameters.Add ("@SettingName", SettingName);
                        cmd.Parameters.Add ("@SettingValue", SettingValue);
                        cmd.ExecuteNonQuery ();
                    }
                    // now this isn't a new row anymore
                    IsNewRow = false;
                }
                else
                {
                    db = new MySqlConnection (DataLayerGenerator_Settings.DBSTRING);
                    db.Open ();
                    cmd = new MySqlCommand ("update SmarterTicket_AgentSettings set SettingValue=@SettingValue where AgentID = @AgentID and SettingName = @SettingName", db);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add ("@AgentID", AgentID);
                    cmd.Parameters.Add ("@SettingName", SettingName);
                    cmd.Parameters.Add ("@SettingValue", SettingValue);
                    cmd.ExecuteNonQuery ();
                }
			}
			finally
			{
				// Runs even when Open or ExecuteNonQuery throws. The null checks cover a failure
				// before the command or connection was created.
				if (cmd != null) cmd.Dispose ();
				if (db != null) { db.Close (); db.Dispose (); }
			}
		}

		/// <summary>
		/// On success every field is replaced and IsNewRow becomes false, so a later Save updates
		/// this row. When no row matches, an exception propagates.
		/// </summary>
		public void Load(int AgentID_in, string SettingName_in)
		{
			using (new DataLayerImpersonate()) 
			{
				// determine type =)
				DataLayerGenerator_DatabaseType type = DataLayerGenerator_Settings.type;
				
				// perform selects
				switch (type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Load_SQL(AgentID_in, SettingName_in);
						break;
                    case DataLayerGenerator_DatabaseType.MSDE:
                        Load_SQL(AgentID_in, SettingName_in);
                        break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(AgentID_in, SettingName_in);
						break;
				}
			}
		}

		protected void Load_SQL (int AgentID_in, string SettingName_in)
		{
			using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, 
					CommandType.Text, 
					"select * from [dbo].[SmarterTicket_AgentSettings] where [AgentID] = @AgentID and [SettingName] = @SettingName",
					new SqlParameter("@AgentID", AgentID_in),
					new SqlParameter("@SettingName", SettingName_in)
					)
				)
			{
				// The read happens before Clear, so when the row is missing the object keeps its
				// earlier values.
				if (!reader.Read()) throw new Exception("No record present in AgentSettingBase.Load()");
				Clear();
				FillRow(reader);
			}
		}
		
		protected void Load_MySQLDirect (int AgentID_in, string SettingName_in)
		{
			MySqlConnection db = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			try 
			{
				db = new MySqlConnection (DataLayerGenerator_Settings.DBSTRING);
				db.Open ();
                cmd = new MySqlCommand("select * from SmarterTicket_AgentSettings where AgentID = @AgentID and SettingName = @SettingName", db);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams (cmd, new MySqlParameter("@AgentID", AgentID_in), new MySqlParameter("@SettingName", SettingName_in));
				reader = cmd.ExecuteReader ();
				// As in the SQL path, the check comes before Clear, so a missing row leaves the
				// current fields unchanged.
				if ((reader == null) || (!reader.Read())) throw new Exception("No record present in AgentSettingBase.Load()");
				Clear();
				FillRow(reader);
			}
			finally
			{
				if (reader != null) { reader.Close (); reader.Dispose (); }
				if (cmd != null) cmd.Dispose ();
				if (db != null) { db.Close (); db.Dispose (); }
			}
		}

		/// <summary>
		/// Throws through Load when the key has no row instead of returning null. Use
		/// GetItemFromQuery when a null result is wanted.
		/// </summary>
		public static AgentSetting Get(int AgentID_in, string SettingName_in)
		{
            AgentSetting objDataItem = new AgentSetting();
			objDataItem.Load(AgentID_in, SettingName_in);
			return objDataItem;
		}

		public void FillRow(IDataReader reader)
		{
			// On MySQL, NULL columns become DBNOKEY or an empty string, and Convert.ToInt32
			// accepts any convertible numeric type. The SQL Server branch casts directly, so a
			// NULL column or a non-int AgentID throws InvalidCastException.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				object objReturn = reader["AgentID"];
				AgentID = objReturn == DBNull.Value ? DBNOKEY : Convert.ToInt32( objReturn );
				objReturn = reader["SettingName"];
				SettingName = objReturn == DBNull.Value ? string.Empty : objReturn.ToString();
				objReturn = reader["SettingValue"];
				SettingValue = objReturn == DBNull.Value ? string.Empty : objReturn.ToString();
			}
			else
			{
				AgentID = (int)reader["AgentID"];
				SettingName = (string)reader["SettingName"];
				SettingValue = (string)reader["SettingValue"];
			}

			// A filled row counts as existing, so Save on it issues an update.
			IsNewRow = false;
		}

		public static AgentSetting[] GetListFromQuery (string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				// Any type other than MySQLDirect, including an unrecognised one, takes the SQL
				// Server path. No extra columns are captured.
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect (query, new string[]{}, parameters);
					default:
						return GetListFromQuery_SQL (query, new string[]{}, parameters);
				}
			}
		}

		/// <summary>
		/// Runs the caller's query text as given. Each row becomes a new AgentSetting. Each name in
		/// extras must be a column in the result, or the reader indexer throws. No rows yields an
		/// empty array.
		/// </summary>
		public static AgentSetting[] GetListFromQuery_SQL (string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList al = new ArrayList ();
			AgentSetting objDataItem = null;
			using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while (reader.Read())
				{
					objDataItem = new AgentSetting();
					objDataItem.FillRow(reader);
					foreach (string extra in extras) {
                        objDataItem.htExtras[extra] = reader[extra];
					}
					al.Add(objDataItem);
				}
			}
			return (AgentSetting[])al.ToArray(typeof(AgentSetting));
		}

        public static AgentSetting[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			System.Collections.ArrayList al = new ArrayList ();
			AgentSetting objDataItem = null;

			// convert query
			DataLayerGenerator_Settings.ConvertedMySqlDirectData conversion = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect (query, parameters);
			
			// perform select
			MySqlConnection db = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			try 
			{
				db = new MySqlConnection (DataLayerGenerator_Settings.DBSTRING);
				db.Open ();
				cmd = new MySqlCommand (conversion.query, db);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams (cmd, conversion.parameters);
				reader = cmd.ExecuteReader ();
				// Mirrors the SQL Server loop: fill, copy extras by column name, collect.
				while (reader.Read ())
				{
					objDataItem = new AgentSetting();
					objDataItem.FillRow(reader);
					foreach (string extra in extras) 
					{
						objDataItem.htExtras[extra] = reader[extra];
					}
					al.Add(objDataItem);
				}
			}
			finally
			{
				// Closes the reader before disposing the command and connection, including when
				// the query throws.
				if (reader != null) { reader.Close (); reader.Dispose (); }
				if (cmd != null) cmd.Dispose ();
				if (db != null) { db.Close (); db.Dispose (); }
			}

			return (AgentSetting[])al.ToArray(typeof(AgentSetting));
		}

        /// <summary>
        /// Like GetListFromQuery, but copies the named extra columns of each row into htExtras,
        /// where GetCustomField can read them.
        /// </summary>
        public static AgentSetting[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect (query, extras, parameters);
					default:
						return GetListFromQuery_SQL (query, extras, parameters);
				}
			}
		}
		
		/// <summary>
		/// Unlike GetListFromQuery, an unrecognised database type matches no case, leaves the empty
		/// array and so returns null. Null is also returned for zero rows and for more than one.
		/// For example, two matching rows give null, not the first row.
		/// </summary>
		public static AgentSetting GetItemFromQuery (string query, params SqlParameter[] parameters)
		{
			AgentSetting[] retVal = new AgentSetting[]{};
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						retVal = GetListFromQuery_SQL (query, new string[]{}, parameters);
						break;
                    case DataLayerGenerator_DatabaseType.MSDE:
                        retVal = GetListFromQuery_SQL(query, new string[] { }, parameters);
                        break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						retVal = GetListFromQuery_MySQLDirect (query, new string[]{}, parameters);
						break;
				}
			}
			// this is the difference
			return retVal.Length == 1 ? retVal[0] : null;
		}
    }
}
