using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using CoreLab.MySql;
using System.Collections;
using System.Data.Common;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Base for a GlobalSetting row keyed by SettingName; Get and the list methods build
	/// GlobalSetting instances, so GlobalSetting must derive from this class and have a public
	/// parameterless constructor.
	/// </summary>
	public class GlobalSettingBase
	{
		public static readonly int DBNOKEY=0;
		
		/// <summary>
		/// Whether this class is filled with a new row or one pulled in from the database
		/// </summary>
		protected bool IsNewRow=true;

		/// <summary>
		/// Keys are case-insensitive, so GetCustomField("Total") finds a value stored under
		/// "TOTAL".
		/// </summary>
		protected Hashtable htExtras = System.Collections.Specialized.CollectionsUtil.CreateCaseInsensitiveHashtable();

		/// <summary>
		/// Gets an optional custom field value that was passed into GetListFromQueryWithCustomFields.  Returns null if the
		/// field does not exist.
		/// </summary>
		/// <param name="fieldName">Name of the custom field to get</param>
		/// <returns>Returns null if the custom field does not exist</returns>
		public object GetCustomField(string fieldName)
		{
			return (htExtras[fieldName]);
		}

		/// <summary>
		/// Adds a custom field to this object.  This does not interact with the database at all, it's just a way to store additional data client side
		/// </summary>
		/// <param name="fieldName">Name of the custom field</param>
		/// <param name="fieldValue">Value of the custom field</param>
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws on a duplicate key, unlike the indexer used when list queries
			// fill extras, so adding a field name already present fails.
			htExtras.Add(fieldName,fieldValue);
		}

		public string SettingName=string.Empty;
		public string SettingValue=string.Empty;

		public void Clear()
		{
			 SettingName=string.Empty;
			 SettingValue=string.Empty;


			// After Clear, the next Save inserts rather than updates.
			IsNewRow=true;
		}

		/// <summary>
		/// Convenience method to add an array of MySqlParameters to a command
		/// </summary>
		/// <param name="cmd">MySqlCommand object to fill the parameters for</param>
		/// <param name="ps">MySqlParameter array of parameters to fill</param>
		protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			if (ps != null)
			{
				foreach (MySqlParameter p in ps)
					cmd.Parameters.Add(p);
			}
		}

		/// <summary>
		/// Save the current row to the datastore
		/// </summary>
		public void Save()
		{
			using (new DataLayerImpersonate())
			{
				// Any other database type falls through without saving and without an error.
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
					case DataLayerGenerator_DatabaseType.MSDE:
						Save_SQL();
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Save_MySQLDirect();
						break;
				}
			}
		}

		/// <summary>
		/// Save the current row to a SQL datastore
		/// </summary>
		protected void Save_SQL()
		{
			SqlDataReader reader;
			// A second Save on a new object updates, because the flag is cleared only after the
			// insert completes; if the insert throws, the flag stays true.
			if (IsNewRow)
			{
				
				reader=SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text,"insert into [dbo].[SmarterTicket_GlobalSettings] ([SettingName], [SettingValue]) values (@SettingName, @SettingValue)",
					new SqlParameter("@SettingName",SettingName),new SqlParameter("@SettingValue",SettingValue));
				// The reader is opened only to run the insert and is disposed straight away; the
				// row is not read back.
				using (reader) 
				{
					reader.Read();
				}
				IsNewRow=false;
			}
			else
			{
				// The update matches on SettingName, so changing SettingName on a loaded object
				// updates whatever row has the new name, or no row at all.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text,"update [dbo].[SmarterTicket_GlobalSettings] set [SettingValue]=@SettingValue where [SettingName] = @SettingName",
					new SqlParameter("@SettingName",SettingName),new SqlParameter("@SettingValue",SettingValue));
			}
		}

		/// <summary>
		/// Save current row to a MySQL datastore
		/// </summary>
		protected void Save_MySQLDirect()
		{
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			try
			{
				if (IsNewRow)
				{
					// Only the insert runs under the shared ensureNoOtherSaves lock, so it is
					// serialized with other code that takes the same lock; updates are not.
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						conn.Open();
						cmd = new MySqlCommand("insert into SmarterTicket_GlobalSettings (SettingName, SettingValue) values (@SettingName, @SettingValue)",conn);
						cmd.CommandType=CommandType.Text;
						cmd.Parameters.Add("@SettingName",SettingName);
						cmd.Parameters.Add("@SettingValue",SettingValue);
						cmd.ExecuteNonQuery();
					}
					// This is set only after the insert returns, so a failed insert leaves the
					// object new for a retry.
					IsNewRow=false;
				}
				else
				{
					conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd = new MySqlCommand("update SmarterTicket_GlobalSettings set SettingValue=@SettingValue where SettingName = @SettingName",conn);
					cmd.CommandType=CommandType.Text;
					cmd.Parameters.Add("@SettingName",SettingName);
					cmd.Parameters.Add("@SettingValue",SettingValue);
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				// The command is disposed before the connection is closed; the null checks cover a
				// failure before either was created.
				if (cmd != null)
					cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
		/// <summary>
		/// Loads this class with the given SettingName_in
		/// </summary>
		/// <param name="SettingName_in">SettingName to load for</param>
		public void Load(string SettingName_in)
		{
			// Like Save, any database type outside the listed cases does nothing, and the object
			// keeps its previous values.
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(SettingName_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(SettingName_in);
						break;
				}
			}
		}

		/// <summary>
		/// Loads this class with the given SettingName_in via SQL
		/// </summary>
		/// <param name="SettingName_in">SettingName to load for</param>
		protected void Load_SQL(string SettingName_in)
		{
			SqlDataReader reader;
			reader=SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text,"select * from [dbo].[SmarterTicket_GlobalSettings] where [SettingName] = @SettingName",
				new SqlParameter("@SettingName",SettingName_in));
			using (reader) 
			{
				// A missing row throws, and the current field values are left unchanged.
				if (!reader.Read())
					throw(new Exception("No record present in GlobalSettingBase.Load()"));
				// Clear runs before FillRow so stale values do not survive, and FillRow then marks
				// the row as loaded.
				Clear();
				FillRow(reader);
			}
		}

		/// <summary>
		/// Loads this class with the given SettingName_in via MySQL
		/// </summary>
		/// <param name="SettingName_in">SettingName to load for</param>
		protected void Load_MySQLDirect(string SettingName_in)
		{
			MySqlConnection conn=null;
			MySqlCommand cmd=null;
			MySqlDataReader reader=null;
			
			try
			{
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new MySqlCommand("select * from SmarterTicket_GlobalSettings where SettingName = @SettingName",conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd,new MySqlParameter("@SettingName",SettingName_in));
				reader = cmd.ExecuteReader();
				// A null reader is treated like no row.
				if (reader == null || !reader.Read())
					throw(new Exception("No record present in GlobalSettingBase.Load()"));
				Clear();
				FillRow(reader);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
				if (cmd != null)
					cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets a new / refreshed GlobalSetting object.
		/// </summary>
		public static GlobalSetting Get(string SettingName_in)
		{
			GlobalSetting o=new GlobalSetting();
			o.Load(SettingName_in);
			return o;
		}
		
		/// <summary>
		/// The MySQL branch maps DBNull to an empty string. The SQL Server branch casts directly,
		/// so a NULL column throws InvalidCastException there.
		/// </summary>
		public void FillRow(IDataReader reader)
		{
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				object o;
			
				o=reader["SettingName"];
				SettingName = (o==DBNull.Value) ? string.Empty:o.ToString();
				
				o=reader["SettingValue"];
				SettingValue = (o==DBNull.Value) ? string.Empty:o.ToString();
				
			}
			else
			{
				SettingName=(string)reader["SettingName"];
				SettingValue=(string)reader["SettingValue"];
				
			}
			IsNewRow=false;
		}
 
		/// <summary>
		/// Return a list of GlobalSetting that can be enumerated.
		/// </summary>
		public static GlobalSetting[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						// Passing an empty extras array means no custom fields are copied.
						return (GetListFromQuery_MySQLDirect(query,new string[0],parameters));
					default:
						return (GetListFromQuery_SQL(query,new string[0],parameters));
				}
			}
		}

		/// <summary>
		/// Return a list of GlobalSetting that can be enumerated, from a SQL datasource.
		/// </summary>
		public static GlobalSetting[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			System.Collections.ArrayList list=new System.Collections.ArrayList();
			GlobalSetting bi=null;

			using(SqlDataReader reader=SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while (reader.Read()) 
				{
					bi=new GlobalSetting();
					bi.FillRow(reader);
					foreach (string s in extras)
						bi.htExtras[s] = reader[s];
					list.Add(bi);
				}
			}
			// No rows gives an empty array, never null.
			return ((GlobalSetting[])list.ToArray(typeof(GlobalSetting)));
		}

		/// <summary>
		/// Return a list of GlobalSetting that can be enumerated, from a MySQL datasource.
		/// </summary>
		public static GlobalSetting[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			System.Collections.ArrayList list=new System.Collections.ArrayList();
			GlobalSetting bi=null;

			//Convert any parameters from SQL to MySQL format
			DataLayerGenerator_Settings.ConvertedMySqlDirectData convdata = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			try
			{
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new MySqlCommand(convdata.query, conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, convdata.parameters);
				reader = cmd.ExecuteReader();

				while (reader.Read()) 
				{
					bi=new GlobalSetting();
					bi.FillRow(reader);
					foreach (string s in extras)
						bi.htExtras[s] = reader[s];
					list.Add(bi);
				}
			}
			finally {
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
				if (cmd != null)
					cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			
			return ((GlobalSetting[])list.ToArray(typeof(GlobalSetting)));
		}

		/// <summary>
		/// Return a list of GlobalSetting that can be enumerated, with custom fields filled in
		/// </summary>
		/// <param name="query">dataset query defining which global tables are used and which filter is used</param>
		/// <param name="extras">Custom fields that are inside the dataset query -- these are stored client-side and can be grabbed back with the GetCustomField</param>
		/// <param name="parameters">parameters used in the dataset query -- this uses the SqlParameter type, but these are converted to MySqlParameters when appropriate</param>
		public static GlobalSetting[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return (GetListFromQuery_MySQLDirect(query,extras,parameters));
					default:
						return (GetListFromQuery_SQL(query,extras,parameters));
				}
			}
		}		

		/// <summary>
		/// Return a single row by a given query.  Typically this is used for a where condition -- ex: where MyUserName="BubbaBobJoe"
		/// </summary>
		public static GlobalSetting GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			GlobalSetting[] list=new GlobalSetting[0];

			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
					case DataLayerGenerator_DatabaseType.MSDE:
						list = GetListFromQuery_SQL(query,new string[0],parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						list = GetListFromQuery_MySQLDirect(query,new string[0],parameters);
						break;
				}
			}

			// Both zero matches and more than one match return null, so a null result cannot tell
			// "none" from "ambiguous". An unlisted database type also ends here with an empty
			// list.
			if (list.Length!=1)
				return null;

			return list[0];
		}		
	}
}
