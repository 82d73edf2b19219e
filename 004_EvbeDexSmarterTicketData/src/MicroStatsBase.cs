using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using CoreLab.MySql;
using Microsoft.ApplicationBlocks.Data; // SQL Client Custom Helpers

namespace EvbeDex.SmarterTicket.Data 
{
	/// <summary>
	/// Represents the data for a single SmarterTicket_MicroStats record.
	/// </summary>
	public class MicroStatsBase 
	{
        /// <summary>
        /// Marks an unassigned key, matching the 0 defaults that Clear and FillRow give the id
        /// fields.
        /// </summary>
        public static readonly int DBNOKEY = 0;

	    /// <summary>
	    /// This class has no Save, so the flag is only kept current by Clear and FillRow.
	    /// </summary>
	    protected bool IsNewRow = true;
		/// <summary>
		/// Case-insensitive, so custom field names match query aliases whatever their case.
		/// </summary>
		protected System.Collections.Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();


		/// <summary>
		/// Retrieves the specified custom field being tracked by this row item. This will return
		/// null if the field name passed in is not being tracked.
		/// </summary>
		public object GetCustomField(string fieldName)
		{
			return htExtras[fieldName];
		}

		/// <summary>
		/// Add to tracked custom field list. This can help us make this class more powerful on its
		/// own for cases when we want to pull in a lot of data in a specific query or want to
		/// threw various things (computed values, sums, averages) into our return set.
		/// </summary>
		/// <param name="fieldName">Name of the field/"column" we want to track/</param>
		/// <param name="fieldValue">value/object for this field.</param>
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Throws ArgumentException on a name already tracked, ignoring case. The list queries
			// overwrite through the indexer instead.
			htExtras.Add(fieldName, fieldValue);
		}
		
		#region Fields
		// this is the strongly-typed way to access the fields below
		public int TicketID = 0;
		public int AgentID = 0;
		public int GroupID = 0;
		public DateTime EventTime = DateTime.MinValue;
		public short EventCode = 0;
		#endregion

		#region Reset

		/// <summary>
		/// Sets all properties back to default/dbnull values. Allows you to reuse the object for another database entry rather than creating a new SmarterTicket_MicroStats object.
		/// </summary>
		public void Clear()
		{
			TicketID = 0;
			AgentID = 0;
			GroupID = 0;
			EventTime = DateTime.MinValue;
			EventCode = 0;
			IsNewRow = true;
		}

		#endregion

		#region Generic Support Methods

		/// <summary>
		/// Fills a MySqlCommand object with the proper parameters
		/// </summary>
		protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			if (ps != null)
			{
				foreach (MySqlParameter p in ps)
					cmd.Parameters.Add(p);
			}
		}
		#endregion

		#region Fill Row
		/// <summary>
		/// Fills in the properties of this class based on the reader that is passed in. Be very
		/// careful when calling this to ensure that all columns possible are returned from the
		/// reader. this could cause lots of problems if you are missing data in the IDataReader.
		/// </summary>
		/// <param name="reader"></param>
		public void FillRow(IDataReader reader)
		{
			object temp;
			
			// On MySQL, values go through Convert because the provider may return wider integer
			// types. Every NULL becomes 0 or MinValue.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				temp = reader["TicketID"];
				TicketID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
				temp = reader["AgentID"];
				AgentID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
				temp = reader["GroupID"];
				GroupID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
				temp = reader["EventTime"];
				EventTime = temp == DBNull.Value ? DateTime.MinValue : (DateTime)temp;
				temp = reader["EventCode"];
				// Convert.ToInt16 throws OverflowException when the stored value is outside -32768
				// to 32767.
				EventCode = temp == DBNull.Value ? (short)0 : Convert.ToInt16(temp);
			}
			else
			{
				// On SQL Server the three id columns may be NULL and read as 0. A non-NULL value
				// must be exactly int to unbox.
				temp = reader["TicketID"];
				TicketID = temp == DBNull.Value ? 0 : (int)temp;
				temp = reader["AgentID"];
				AgentID = temp == DBNull.Value ? 0 : (int)temp;
				temp = reader["GroupID"];
				GroupID = temp == DBNull.Value ? 0 : (int)temp;
                // EventTime and EventCode must be non-NULL. EventCode must be a smallint column,
                // because unboxing to short fails on an int or tinyint value.
                EventTime = (DateTime)reader["EventTime"];
                EventCode = (short)reader["EventCode"];
			}

			// Marks the row as read from the database.
			IsNewRow = false;
		}
		#endregion
		
		#region Get List From Query methods
		/// <summary>
		/// Returns an array of the specified output type based on the query and parameters passed in. The parameters should be in the format @paramName
		/// </summary>
		/// <remarks>This is a very powerful function. As long as your query returns all the fields for the object in question, you may query for
		/// whatever you want restricted by whatever parameter list you want. It is very stable.</remarks>
		public static MicroStats[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				// Forwarding call to internal GetListFromQuery method with a default of no extras
				// thereby eliminating custom field support
				switch (DataLayerGenerator_Settings.type)
				{
					// Every type except MySQLDirect, including MSDE, uses the SQL Server path.
					default:
						return GetListFromQuery_SQL(query, new string[]{}, parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, new string[]{}, parameters);
				}
			}
		}
		
		/// <summary>
		/// This is a helper function used to throw back the proper object arrays based on the query and parameters passed in
		/// </summary>
		/// <param name="query">SQL query used to grab data with parameter names embedded based on the input names</param>
		/// <param name="parameters">list of parameters used for input into the SQL query based on the names</param>
		/// <returns>A list of objects in the proper type format</returns>
		public static MicroStats[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[]parameters)
		{
			ArrayList a = new ArrayList();
			// The result must contain all five columns FillRow reads, or the reader throws for the
			// missing name.
			using(SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				MicroStats current;
				while (reader.Read())
				{
					current = new MicroStats();
					current.FillRow(reader);

					// add any custom fields to hashtable, regardless of whether array is empty
                    // because this will allow us to query for anything as long as it exists in
                    // the return (e.g. sum field for a specific query type)
					foreach (string s in extras)
						current.htExtras[s] = reader[s];

					a.Add(current);
				}
			}
			// No rows gives an empty array, not null.
			return (MicroStats[])a.ToArray(typeof(MicroStats));
		}

		/// <summary>
		/// This is a helper function used to throw back the proper object arrays based on the query and parameters passed in
		/// </summary>
		/// <param name="query">SQL query used to grab data with parameter names embedded based on the input names</param>
		/// <param name="parameters">list of parameters used for input into the SQL query based on the names</param>
		/// <returns>A list of objects in the proper type format</returns>
		public static MicroStats[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[]parameters)
		{
			ArrayList a = new ArrayList();
			// Callers pass SqlParameter on both databases. The query and parameters are converted
			// here for the MySQL provider.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData convertedData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			try
			{
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new MySqlCommand(convertedData.query, conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, convertedData.parameters);

				reader = cmd.ExecuteReader();
				
				while (reader.Read())
				{
					MicroStats current = new MicroStats();
					current.FillRow(reader);

					// add any custom fields to hashtable, regardless of whether array is empty
                    // because this will allow us to query for anything as long as it exists in
                    // the return (e.g. sum field for a specific query type)
					foreach (string s in extras)
						current.htExtras[s] = reader[s];

					a.Add(current);
				}
			}
			finally
			{
				// Closing in finally releases the connection even when FillRow throws on a bad
				// column.
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
				if (cmd != null) cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}

			return (MicroStats[])a.ToArray(typeof(MicroStats));
		}

		/// <summary>
		/// Exactly the same as GetListFromQuery except this will also support the return of custom fields that match an array of names passed in.
		/// </summary>
		/// <remarks>This is a very powerful function. As long as your query returns all the fields for the object in question, you may query for
		/// whatever you want restricted by whatever parameter list you want. It is very stable. This allows you to also query for specific field names and
		/// have them accessible through the row object data.</remarks>
		public static MicroStats[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				// Forwarding call to internal GetListFromQuery method with the requested extras
				switch (DataLayerGenerator_Settings.type)
				{
					default:
						return GetListFromQuery_SQL(query, extras, parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, extras, parameters);
				}
			}
		}
		#endregion

		#region Get Item From Query Method
		/// <summary>
		/// Returns a single object of this type based on the query and parameters passed in
		/// </summary>
		/// <remarks>This is a very powerful function. As long as your query returns all the fields for the object in question, you may query for
		/// whatever you want restricted by whatever parameter list you want. It is very stable.
		/// 
		/// NOTE: Returns null if the query does not return one and only one match.</remarks>
		public static MicroStats GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starts empty, so an unlisted database type ends with a null return.
			MicroStats[] temp = new MicroStats[0];
			using (new DataLayerImpersonate())
			{
				// Calling appropriate base class for SQL versus MySQL setups
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						temp = GetListFromQuery_SQL(query, new string[]{}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						temp = GetListFromQuery_SQL(query, new string[]{}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						temp = GetListFromQuery_MySQLDirect(query, new string[]{}, parameters);
						break;
				}
			}
			// Zero or several matches both give null, so the query should pick out one row.
			if (temp.Length != 1)
                return null;
			return temp[0];
		}
		#endregion
    }
}
