using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{	
	/// <summary>
	/// Holds one row of the ticket read table, an AgentID and TicketID pair, with only query and
	/// fill routines; it has no Save or Load.
	/// </summary>
	public class TicketReadBase
	{
		public static readonly int DBNOKEY = 0;

		protected bool IsNewRow = true;
		/// <summary>
		/// Case-insensitive, so a custom field is found under any casing of its name.
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

		// Field Delcarations
		public int AgentID = 0;
		public int TicketID = 0;

		/// <summary>
		/// Get a non-table field value from this TicketRead
		/// </summary>
		/// <param name="fieldName">Name of the extra field</param>
		/// <returns>The value of the field</returns>
		public object GetCustomField(string fieldName)
		{
			// Returns null both for an unknown name and for a field stored as null.
			return htExtras[fieldName];
		}

		/// <summary>
		/// Add a non-existing table field to this TicketRead object
		/// </summary>
		/// <param name="fieldName">Name of the extra field</param>
		/// <param name="fieldValue">Value to save in the field</param>
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws if the name already exists, including extras filled by a query.
			htExtras.Add(fieldName, fieldValue);
		}
		
		/// <summary>
		/// Resets object key fields to empty values.
		/// </summary>
		public void Clear()
		{
			AgentID = 0;
			TicketID = 0;
			// Zero is the empty value for both IDs, matching DBNOKEY.
			IsNewRow = true;
		}

		protected static void FillMySQLParams(CoreLab.MySql.MySqlCommand cmd, params CoreLab.MySql.MySqlParameter[] ps)
		{
			// A null array adds nothing, so a command without parameters passes through unchanged.
			if (ps == null)
				return;
			foreach (CoreLab.MySql.MySqlParameter p in ps)
			{
				cmd.Parameters.Add(p);
			}
		}

		/// <summary>
		/// Takes in a row and sets all current member fields (excluding foreign key objects) to the value of those
		/// appropriate fields in the row.
		/// </summary>
		/// <param name="reader">The grouping of fields for the object.</param>
		public void FillRow(IDataReader reader)
		{
			object oTemp;
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				oTemp = reader["AgentID"];
				// On MySQL a NULL ID becomes 0 and other numeric types are widened or narrowed by
				// Convert.ToInt32.
				AgentID = (oTemp == DBNull.Value) ? 0 : Convert.ToInt32(oTemp);
				oTemp = reader["TicketID"];
				TicketID = (oTemp == DBNull.Value) ? 0 : Convert.ToInt32(oTemp);
			}
			else
			{
				// The direct casts need both columns to be non-NULL int; a NULL or a bigint column
				// throws InvalidCastException.
				AgentID = (int)reader["AgentID"];
				TicketID = (int)reader["TicketID"];
			}
			// Marks the object as loaded from an existing row.
			IsNewRow = false;
		}
		
		#region GetListFromQuery:  gets an array of TicketRead objects from an SQL where-clause
		/// <summary>
		/// Gets an array of TicketRead objects based on the passed in query.  Should be the complete 
		/// WHERE clause and should use the @Query0 type parameters for all escaped parameters.
		/// </summary>
		/// <param name="query">Filter criteria for query.  Must end with the query.  Can start with join items only if the extra SQLParameters were also supplied.</param>
		/// <param name="parameters">The corresponding objects for the optional parameterized values in the Query parameter.</param>
		/// <returns></returns>
		public static TicketRead[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, new string[] { }, parameters);
					// Any type other than MySQLDirect goes to the SQL Server path.
					default:
						return GetListFromQuery_SQL(query, new string[] { }, parameters);
				}
			}
		}

		public static TicketRead[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList _al = new ArrayList();
			TicketRead aTicketRead = null;
			using (SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text,query, parameters))
			{
				while (rdr.Read())
				{
					aTicketRead = new TicketRead();
					aTicketRead.FillRow(rdr);
					foreach (string extra in extras)
					{
						// Each extra name must be a column in the result set or the indexer
						// throws; NULL is kept as DBNull.Value.
						aTicketRead.htExtras[extra] = rdr[extra];
					}
					_al.Add(aTicketRead);
				}
			}
			// An empty result gives an empty array, never null.
			return (TicketRead[])(_al.ToArray(typeof(TicketRead)));
		}

		public static TicketRead[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList _al = new ArrayList();
			TicketRead aTicketRead = null;

			// The SqlParameters and query text are converted to the MySQL driver's form before the
			// command is built.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData convertedData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			CoreLab.MySql.MySqlDataReader rdr = null;
			try
			{
				conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new CoreLab.MySql.MySqlCommand(convertedData.query, conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, convertedData.parameters);
				rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					aTicketRead = new TicketRead();
					aTicketRead.FillRow(rdr);
					foreach (string extra in extras)
					{
						aTicketRead.htExtras[extra] = rdr[extra];
					}
					_al.Add(aTicketRead);
				}
			}
			finally
			{
				// Disposed in reverse order of creation, whether reading succeeded or threw.
				if (rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
				}
				if (cmd != null) cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return (TicketRead[])(_al.ToArray(typeof(TicketRead)));
		}

		/// <summary>
		/// Gets an array of TicketRead objects based on the passed in query.  Should be the complete 
		/// WHERE clause and should use the @Query0 type parameters for all escaped parameters.  The extras
		/// array passed in will fill custom fields.
		/// </summary>
		/// <param name="query">Filter criteria for query.  Must end with the query.  Can start with join items only if the extra SQLParameters were also supplied.</param>
		/// <param name="parameters">The corresponding objects for the optional parameterized values in the Query parameter.</param>
		/// <returns></returns>
		public static TicketRead[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, extras, parameters);
					default:
						return GetListFromQuery_SQL(query, extras, parameters);
				}
			}
		}

		/// <summary>
		/// Helper function to return a single object instead of an array.
		/// </summary>
		/// <param name="query">Filter criteria for query.  Must end with the query.  Can start with join items only if the extra SQLParameters were also supplied.</param>
		/// <param name="parameters">The corresponding objects for the optional parameterized values in the Query parameter.</param>
		/// <returns></returns>
		public static TicketRead GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			TicketRead[] aTicketReads = new TicketRead[] {};
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						aTicketReads = GetListFromQuery_SQL(query, new string[] { }, parameters); break;
					case DataLayerGenerator_DatabaseType.MSDE:
						aTicketReads = GetListFromQuery_SQL(query, new string[] { }, parameters); break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						aTicketReads = GetListFromQuery_MySQLDirect(query, new string[] { }, parameters); break;
				}
			}
			// Both zero rows and several rows give null, so callers cannot tell no match from an
			// ambiguous one.
			if (aTicketReads.Length != 1)
				return null;

			return aTicketReads[0];
		}
		#endregion
	}
}
