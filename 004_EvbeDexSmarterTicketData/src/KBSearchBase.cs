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
	/// Represents the data for a single SmarterTicket_KBSearch record.
	/// </summary>
	public class KBSearchBase 
	{
	    /// <summary>
	    /// Marks a key that has not been assigned. It matches the 0 that Clear and FillRow give
	    /// KBSearchID.
	    /// </summary>
	    public static readonly int     DBNOKEY = 0;

	    /// <summary>
	    /// Decides whether Save inserts or updates. It stays true until an insert succeeds or
	    /// FillRow loads a row, and Clear sets it back.
	    /// </summary>
	    protected bool IsNewRow = true;
		/// <summary>
		/// The table is case-insensitive, so "Total" and "total" are the same custom field whatever
		/// case the query used for the column alias.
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
			// Hashtable.Add throws ArgumentException when the name is already tracked, ignoring
			// case. The list queries set fields through the indexer instead, which overwrites.
			htExtras.Add(fieldName, fieldValue);
		}
		
		#region Fields
		// this is the strongly-typed way to access the fields below
		public int KBSearchID = 0;
		public DateTime SearchDate = DateTime.MinValue;
		public string SearchString = String.Empty;
		public int ResultCount = 0;
		public int ArticleIDClicked = 0;
		#endregion

		#region Reset

		/// <summary>
		/// Sets all properties back to default/dbnull values. Allows you to reuse the object for another database entry rather than creating a new SmarterTicket_KBSearch object.
		/// </summary>
		public void Clear()
		{
			KBSearchID = 0;
			SearchDate = DateTime.MinValue;
			SearchString = String.Empty;
			ResultCount = 0;
			ArticleIDClicked = 0;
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

		#region Save Methods

		/// <summary>
		/// Saves this item to the database.
		/// </summary>
		public void Save()
		{
			// Every database call here runs inside DataLayerImpersonate. A type not listed in the
			// switch saves nothing and raises no error.
			using (new DataLayerImpersonate())
			{
                // Choose between SQL methods
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Save_SQL();
						break;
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
        /// Saves the object to the database for the Microsoft SQL method.
        /// </summary>
        protected void Save_SQL()
        {
			if (IsNewRow)
			{
				// The insert and Scope_Identity run as one batch on one connection, so the
				// returned id belongs to this insert. ArticleIDClicked of 0 is written as NULL,
				// and FillRow reads NULL back as 0.
				using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_KBSearch] ([SearchDate], [SearchString], [ResultCount], [ArticleIDClicked]) values (@SearchDate, @SearchString, @ResultCount, @ArticleIDClicked);  select Scope_Identity() as KBSearchID;",
						new SqlParameter("@SearchDate", SearchDate),
						new SqlParameter("@SearchString", SearchString),
						new SqlParameter("@ResultCount", ResultCount),
						ArticleIDClicked == 0 ? new SqlParameter("@ArticleIDClicked", DBNull.Value) : new SqlParameter("@ArticleIDClicked", ArticleIDClicked)))
				{
					reader.Read();
					// Scope_Identity comes back as a decimal, so it is parsed through its string
					// form rather than cast to int.
					this.KBSearchID = int.Parse(reader["KBSearchID"].ToString());
				}
				// Set only after the id is read. If the insert throws, the object stays new and
				// the next Save inserts again.
				IsNewRow = false;
			}
			else
			{
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_KBSearch] set [SearchDate]=@SearchDate, [SearchString]=@SearchString, [ResultCount]=@ResultCount, [ArticleIDClicked]=@ArticleIDClicked where [KBSearchID] = @KBSearchID",
						new SqlParameter("@SearchDate", SearchDate),
						new SqlParameter("@SearchString", SearchString),
						new SqlParameter("@ResultCount", ResultCount),
						ArticleIDClicked == 0 ? new SqlParameter("@ArticleIDClicked", DBNull.Value) : new SqlParameter("@ArticleIDClicked", ArticleIDClicked),
						new SqlParameter("@KBSearchID", KBSearchID));
			}
        }

        /// <summary>
        /// Saves the object to the database for the MySQLDirect method.
        /// </summary>
		protected void Save_MySQLDirect()
		{
            MySqlConnection conn = null;
            MySqlCommand cmd = null;
			try
			{
				if (IsNewRow)
                {
                    // The insert and the InsertId read run while holding the lock shared with
                    // other saves, so no other save in this process runs between them.
                    lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
                    {
					    conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					    conn.Open();
					    cmd = new MySqlCommand("insert into SmarterTicket_KBSearch (SearchDate, SearchString, ResultCount, ArticleIDClicked) values (@SearchDate, @SearchString, @ResultCount, @ArticleIDClicked)", conn);
					    cmd.CommandType = CommandType.Text;
					    cmd.Parameters.Add("@SearchDate", SearchDate);
						cmd.Parameters.Add("@SearchString", SearchString);
						cmd.Parameters.Add("@ResultCount", ResultCount);
						// 0 means no article was clicked and is stored as NULL, the same as in
						// Save_SQL.
						if (ArticleIDClicked == 0)
							cmd.Parameters.Add("@ArticleIDClicked", DBNull.Value);
						else
							cmd.Parameters.Add("@ArticleIDClicked", ArticleIDClicked);
					
					    cmd.ExecuteNonQuery();
					    this.KBSearchID = Convert.ToInt32(cmd.InsertId);
                    }
					// Reached only when the insert and id read did not throw, so a failed insert
					// leaves IsNewRow true.
					IsNewRow = false;
				}
				else
				{
					conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd = new MySqlCommand("update SmarterTicket_KBSearch set SearchDate=@SearchDate, SearchString=@SearchString, ResultCount=@ResultCount, ArticleIDClicked=@ArticleIDClicked where KBSearchID = @KBSearchID", conn);
					cmd.CommandType = CommandType.Text;
				    // Parameters bind by name, so this order may differ from the order in the
				    // statement.
				    cmd.Parameters.Add("@KBSearchID", KBSearchID);
					cmd.Parameters.Add("@SearchDate", SearchDate);
					cmd.Parameters.Add("@SearchString", SearchString);
					cmd.Parameters.Add("@ResultCount", ResultCount);
					if (ArticleIDClicked == 0)
						cmd.Parameters.Add("@ArticleIDClicked", DBNull.Value);
					else
						cmd.Parameters.Add("@ArticleIDClicked", ArticleIDClicked);

					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				// Runs on both the success and the exception paths, so the connection is released
				// even when the insert or update fails.
				if (cmd != null) cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
		#endregion

		#region Load Methods
		/// <summary>
		/// Load the record from the DB based on the primary key information.
		/// </summary>
		/// <param name="KBSearchID_in">field value to use in the WHERE clause to select the right data with which to populate the class.</param>
		public void Load(int KBSearchID_in)
		{
			using (new DataLayerImpersonate())
			{
                // Choose between SQL methods
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Load_SQL(KBSearchID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(KBSearchID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(KBSearchID_in);
						break;
				}
			}
		}

        /// <summary>
        /// Loads the object from the database for the Microsoft SQL method.
        /// </summary>
		protected void Load_SQL(int KBSearchID_in)
		{
			using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_KBSearch] where [KBSearchID] = @KBSearchID",
					new SqlParameter("@KBSearchID", KBSearchID_in)))
			{
				// A missing key throws before Clear, so the object keeps its previous field
				// values.
				if (!reader.Read())
					throw new Exception("No record present in KBSearchBase.Load()");

				// Clear sets IsNewRow to true, and FillRow then sets it to false. A loaded object
				// therefore always updates on its next Save.
				Clear();

				FillRow(reader);
			}
		}

        /// <summary>
        /// Loads the object from the database for the MySQLDirect method.
        /// </summary>
		protected void Load_MySQLDirect(int KBSearchID_in)
		{
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			try
			{
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();

				cmd = new MySqlCommand("select * from SmarterTicket_KBSearch where KBSearchID = @KBSearchID", conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, new MySqlParameter("@KBSearchID", KBSearchID_in) );

				reader = cmd.ExecuteReader();

				if (reader == null || !reader.Read())
					throw new Exception("No record present in KBSearchBase.Load()");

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
				if (cmd != null) cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}

		/// <summary>
		/// Retrieves the record for this object and returns it as a strongly typed object.
		/// </summary>
		/// <param name="KBSearchID_in">Primary key(s) of object we wish to retrieve.</param>
		public static KBSearch Get(int KBSearchID_in)
		{
			// Throws, and never returns null, when no row has that key.
			KBSearch temp = new KBSearch();
			temp.Load(KBSearchID_in);
			return temp;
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
			
			// MySQL may return column types other than int, so values go through Convert, and any
			// NULL becomes its default (0, MinValue or empty).
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				temp = reader["KBSearchID"];
				KBSearchID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
				temp = reader["SearchDate"];
				SearchDate = temp == DBNull.Value ? DateTime.MinValue : (DateTime)temp;
				temp = reader["SearchString"];
				SearchString = temp == DBNull.Value ? String.Empty : temp.ToString();
				temp = reader["ResultCount"];
				ResultCount = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
				temp = reader["ArticleIDClicked"];
				ArticleIDClicked = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
			}
			else
			{
                // These casts unbox directly, so the column must be non-NULL and exactly int,
                // datetime or string. A NULL or a widened type throws InvalidCastException. Only
                // ArticleIDClicked accepts NULL here.
                KBSearchID = (int)reader["KBSearchID"];
                SearchDate = (DateTime)reader["SearchDate"];
                SearchString = (string)reader["SearchString"];
                ResultCount = (int)reader["ResultCount"];
				temp = reader["ArticleIDClicked"];
				ArticleIDClicked = temp == DBNull.Value ? 0 : (int)temp;
			}

			// Any row filled from a reader counts as existing, so Save on it issues an update
			// keyed by KBSearchID.
			IsNewRow = false;
		}
		#endregion
		
		#region Get List From Query methods
		/// <summary>
		/// Returns an array of the specified output type based on the query and parameters passed in. The parameters should be in the format @paramName
		/// </summary>
		/// <remarks>This is a very powerful function. As long as your query returns all the fields for the object in question, you may query for
		/// whatever you want restricted by whatever parameter list you want. It is very stable.</remarks>
		public static KBSearch[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				// Forwarding call to internal GetListFromQuery method with a default of no extras
				// thereby eliminating custom field support
				switch (DataLayerGenerator_Settings.type)
				{
					// Every type except MySQLDirect, including MSDE and any unlisted value, goes
					// down the SQL Server path.
					default:
						// An empty extras array means no custom fields are copied.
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
		public static KBSearch[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[]parameters)
		{
			ArrayList a = new ArrayList();
			// The query must return every column FillRow reads, or the reader indexer throws for
			// the missing name.
			using(SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				KBSearch current;
				while (reader.Read())
				{
					current = new KBSearch();
					current.FillRow(reader);

					// add any custom fields to hashtable, regardless of whether array is empty
                    // because this will allow us to query for anything as long as it exists in
                    // the return (e.g. sum field for a specific query type)
					foreach (string s in extras)
						current.htExtras[s] = reader[s];

					a.Add(current);
				}
			}
			// An empty result gives an empty array, not null.
			return (KBSearch[])a.ToArray(typeof(KBSearch));
		}

		/// <summary>
		/// This is a helper function used to throw back the proper object arrays based on the query and parameters passed in
		/// </summary>
		/// <param name="query">SQL query used to grab data with parameter names embedded based on the input names</param>
		/// <param name="parameters">list of parameters used for input into the SQL query based on the names</param>
		/// <returns>A list of objects in the proper type format</returns>
		public static KBSearch[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[]parameters)
		{
			ArrayList a = new ArrayList();
			// Callers always pass SqlParameter. The query and parameters are converted into MySQL
			// form before the command is built, so both paths share one caller interface.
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
				// FillMySQLParams skips a null array, so a query with no parameters still runs.
				FillMySQLParams(cmd, convertedData.parameters);

				reader = cmd.ExecuteReader();
				
				while (reader.Read())
				{
					KBSearch current = new KBSearch();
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

			return (KBSearch[])a.ToArray(typeof(KBSearch));
		}

		/// <summary>
		/// Exactly the same as GetListFromQuery except this will also support the return of custom fields that match an array of names passed in.
		/// </summary>
		/// <remarks>This is a very powerful function. As long as your query returns all the fields for the object in question, you may query for
		/// whatever you want restricted by whatever parameter list you want. It is very stable. This allows you to also query for specific field names and
		/// have them accessible through the row object data.</remarks>
		public static KBSearch[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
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
		public static KBSearch GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starts empty, so a database type not listed in the switch returns null below.
			KBSearch[] temp = new KBSearch[0];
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
			// Zero rows and two or more rows both give null. A caller cannot tell "not found" from
			// "ambiguous" by the result alone.
			if (temp.Length != 1)
                return null;
			return temp[0];
		}
		#endregion
    }
}
