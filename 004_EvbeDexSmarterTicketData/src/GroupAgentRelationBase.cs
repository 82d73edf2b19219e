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
	/// Base for a GroupAgentRelation row. It has loading, listing and single-item lookup but no
	/// Save or Load, so rows are only read here.
	/// </summary>
	public class GroupAgentRelationBase
	{
		public static readonly int DBNOKEY=0;
		
		/// <summary>
		/// Whether this class is filled with a new row or one pulled in from the database
		/// </summary>
		protected bool IsNewRow=true;

		/// <summary>
		/// Keys are case-insensitive, the same as in GlobalSettingBase.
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
			// This throws on a duplicate field name, including a name already filled by a
			// custom-field query.
			htExtras.Add(fieldName,fieldValue);
		}

		public int AgentID=0;
		public int GroupID=0;
		public int Weight=0;
		public bool IsActive=false;
		/// <summary>
		/// FillRow stores a NULL IdleLogoffMinutes as 0, so 0 cannot tell "no limit set" from a
		/// stored zero.
		/// </summary>
		public int IdleLogoffMinutes=0;
		public bool IdleShouldHandoff=false;
		public bool IdleShouldAlertAdmin=false;

		public void Clear()
		{
			 AgentID=0;
			 GroupID=0;
			 Weight=0;
			 IsActive=false;
			 IdleLogoffMinutes=0;
			 IdleShouldHandoff=false;
			 IdleShouldAlertAdmin=false;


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

		public void FillRow(IDataReader reader)
		{
			object o;
			// The MySQL branch goes through Convert, so numeric or tinyint columns map to int and
			// bool, and NULL maps to 0 or false.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				o=reader["AgentID"];
				AgentID = (o==DBNull.Value) ? 0:Convert.ToInt32(o);
				
				o=reader["GroupID"];
				GroupID = (o==DBNull.Value) ? 0:Convert.ToInt32(o);
				
				o=reader["Weight"];
				Weight = (o==DBNull.Value) ? 0:Convert.ToInt32(o);
				
				o=reader["IsActive"];
				IsActive = (o==DBNull.Value) ?  false:Convert.ToBoolean(o);
				
				o=reader["IdleLogoffMinutes"];
				IdleLogoffMinutes = (o==DBNull.Value) ? 0:Convert.ToInt32(o);
				
				o=reader["IdleShouldHandoff"];
				IdleShouldHandoff = (o==DBNull.Value) ?  false:Convert.ToBoolean(o);
				
				o=reader["IdleShouldAlertAdmin"];
				IdleShouldAlertAdmin = (o==DBNull.Value) ?  false:Convert.ToBoolean(o);
				
			}
			else
			{
				// On SQL Server the ID and weight columns must come back as int and not NULL, or
				// the cast throws. IdleLogoffMinutes is the only column checked for DBNull.
				AgentID=(int)reader["AgentID"];
				GroupID=(int)reader["GroupID"];
				Weight=(int)reader["Weight"];
				// Convert.ToBoolean turns a DBNull into false instead of throwing.
				IsActive=Convert.ToBoolean(reader["IsActive"]);
				o=reader["IdleLogoffMinutes"];
				IdleLogoffMinutes = (o==DBNull.Value) ? 0: (int) o;
				IdleShouldHandoff=Convert.ToBoolean(reader["IdleShouldHandoff"]);
				IdleShouldAlertAdmin=Convert.ToBoolean(reader["IdleShouldAlertAdmin"]);
				
			}
			IsNewRow=false;
		}
 
		/// <summary>
		/// Return a list of GroupAgentRelation that can be enumerated.
		/// </summary>
		public static GroupAgentRelation[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return (GetListFromQuery_MySQLDirect(query,new string[0],parameters));
					default:
						return (GetListFromQuery_SQL(query,new string[0],parameters));
				}
			}
		}

		/// <summary>
		/// Return a list of GroupAgentRelation that can be enumerated, from a SQL datasource.
		/// </summary>
		public static GroupAgentRelation[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			System.Collections.ArrayList list=new System.Collections.ArrayList();
			GroupAgentRelation bi=null;

			using(SqlDataReader reader=SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while (reader.Read()) 
				{
					bi=new GroupAgentRelation();
					bi.FillRow(reader);
					foreach (string s in extras)
						bi.htExtras[s] = reader[s];
					list.Add(bi);
				}
			}
			return ((GroupAgentRelation[])list.ToArray(typeof(GroupAgentRelation)));
		}

		/// <summary>
		/// Return a list of GroupAgentRelation that can be enumerated, from a MySQL datasource.
		/// </summary>
		public static GroupAgentRelation[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			System.Collections.ArrayList list=new System.Collections.ArrayList();
			GroupAgentRelation bi=null;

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
					bi=new GroupAgentRelation();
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
			
			return ((GroupAgentRelation[])list.ToArray(typeof(GroupAgentRelation)));
		}

		/// <summary>
		/// Return a list of GroupAgentRelation that can be enumerated, with custom fields filled in
		/// </summary>
		/// <param name="query">dataset query defining which global tables are used and which filter is used</param>
		/// <param name="extras">Custom fields that are inside the dataset query -- these are stored client-side and can be grabbed back with the GetCustomField</param>
		/// <param name="parameters">parameters used in the dataset query -- this uses the SqlParameter type, but these are converted to MySqlParameters when appropriate</param>
		public static GroupAgentRelation[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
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
		public static GroupAgentRelation GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			GroupAgentRelation[] list=new GroupAgentRelation[0];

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

			// A count other than one returns null, so a query that matches several relations
			// yields null, not the first one.
			if (list.Length!=1)
				return null;

			return list[0];
		}		
	}
}
