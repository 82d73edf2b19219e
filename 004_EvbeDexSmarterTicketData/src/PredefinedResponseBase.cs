/*
 * Maps rows of the SmarterTicket_PredefinedResponse table to an object and back, against either
 * SQL Server (including MSDE) or MySQL, as selected by DataLayerGenerator_Settings.type. Each
 * public entry point wraps its work in a DataLayerImpersonate scope and dispatches to a
 * backend-specific method. The IsNewRow flag decides whether Save inserts or updates. Every read
 * path sends each row through FillRow. Zero ids and an empty CategoryName are written as NULL, and
 * NULL comes back as zero or empty. List queries can also copy extra columns into a
 * case-insensitive table of custom fields.
 */
using System;
using CoreLab.MySql;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Holds one predefined response row in public fields, plus any extra query columns kept in
	/// htExtras.
	/// </summary>
	public class PredefinedResponseBase
	{
		/// <summary>
		/// True until a row is inserted by Save or read by FillRow; Save uses it to choose between
		/// insert and update, and Clear sets it back to true.
		/// </summary>
		protected bool IsNewRow = true;

		/// <summary>
		/// Zero means no key has been assigned yet; after an insert it takes the identity or
		/// auto-increment value the database generated.
		/// </summary>
		public int PredefinedResponseID = 0;

		/// <summary>
		/// Zero here and in DepartmentID is written to the database as NULL, and a NULL column is
		/// read back as zero.
		/// </summary>
		public int AgentID = 0;

		public int DepartmentID = 0;

		public string Name = String.Empty;

		public string BodyText = String.Empty;

		public bool IsHtml = false;

		/// <summary>
		/// An empty string is stored as NULL, and NULL is read back as an empty string.
		/// </summary>
		public string CategoryName = String.Empty;

		/// <summary>
		/// Keys ignore case, so "Extra" and "extra" address the same entry; the list queries fill
		/// it from the requested extra column names.
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

		/// <summary>
		/// Returns null when the field was never added, because the Hashtable indexer yields null
		/// for a missing key.
		/// </summary>
		public object GetCustomField(string fieldName)
		{
			return htExtras[fieldName];
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException if the name already exists, case-insensitively,
		/// whereas the list queries overwrite entries through the indexer.
		/// </summary>
		public void AddCustomField(string fieldName, object fieldValue)
		{
			htExtras.Add(fieldName, fieldValue);
		}

		/// <summary>
		/// Leaves htExtras untouched; because IsNewRow becomes true, a Save after Clear inserts a
		/// new row rather than updating the old one.
		/// </summary>
		public void Clear()
		{
			this.PredefinedResponseID = 0;
			this.AgentID = 0;
			this.DepartmentID = 0;
			this.Name = String.Empty;
			this.BodyText = String.Empty;
			this.IsHtml = false;
			this.CategoryName = String.Empty;			
			this.IsNewRow = true;
		}

        /// <summary>
        /// A null parameter array adds nothing, so callers may pass none.
        /// </summary>
        protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
        {
            if (ps != null)
            {
                foreach (MySqlParameter p in ps)
                {
                    cmd.Parameters.Add(p);
                }
            }
        }

		/// <summary>
		/// A database type outside the three listed cases matches no branch, and Save then returns
		/// without writing anything.
		/// </summary>
		public void Save()
		{
			using (new DataLayerImpersonate())
			{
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
		/// Uses the SqlHelper calls with the connection string from
		/// DataLayerGenerator_Settings.DBSTRING; each call opens and closes its own connection.
		/// </summary>
		protected void Save_SQL()
		{
			if(IsNewRow)
			{
				// The insert and the Scope_Identity select run as one batch, so the new key comes
				// from this same statement scope. Scope_Identity returns a numeric rather than an
				// int, which is why the value goes through ToString and int.Parse.
				using (SqlDataReader dr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, 
                    "insert into [dbo].[SmarterTicket_PredefinedResponse] ([AgentID], [DepartmentID], [Name], [BodyText], [IsHtml], [CategoryName]) values (@AgentID, @DepartmentID, @Name, @BodyText, @IsHtml, @CategoryName);  select Scope_Identity() as PredefinedResponseID;", new SqlParameter[]{((this.AgentID == 0)?(new SqlParameter("@AgentID", System.DBNull.Value)):(new SqlParameter("@AgentID", this.AgentID))), ((this.DepartmentID == 0)?(new SqlParameter("@DepartmentID", System.DBNull.Value)):(new SqlParameter("@DepartmentID", this.DepartmentID))), new SqlParameter("@Name", this.Name), new SqlParameter("@BodyText", this.BodyText), new SqlParameter("@IsHtml", this.IsHtml), ((this.CategoryName.Length == 0)?(new SqlParameter("@CategoryName", System.DBNull.Value)):(new SqlParameter("@CategoryName", this.CategoryName)))}))
				{
					dr.Read();
					this.PredefinedResponseID = int.Parse(dr["PredefinedResponseID"].ToString());
				}
				// Marking the object as existing makes the next Save issue an update against the
				// key just read back.
				IsNewRow = false;
			}
			else
			{
				// If no row has this PredefinedResponseID, the update changes nothing; the
				// affected-row count is not checked, so no error is raised.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, 
                    "update [dbo].[SmarterTicket_PredefinedResponse] set [AgentID]=@AgentID, [DepartmentID]=@DepartmentID, [Name]=@Name, [BodyText]=@BodyText, [IsHtml]=@IsHtml, [CategoryName]=@CategoryName where [PredefinedResponseID] = @PredefinedResponseID", new SqlParameter[]{((this.AgentID == 0)?(new SqlParameter("@AgentID", System.DBNull.Value)):(new SqlParameter("@AgentID", this.AgentID))), ((this.DepartmentID == 0)?(new SqlParameter("@DepartmentID", System.DBNull.Value)):(new SqlParameter("@DepartmentID", this.DepartmentID))), new SqlParameter("@Name", this.Name), new SqlParameter("@BodyText", this.BodyText), new SqlParameter("@IsHtml", this.IsHtml), ((this.CategoryName.Length == 0)?(new SqlParameter("@CategoryName", System.DBNull.Value)):(new SqlParameter("@CategoryName", this.CategoryName))), new SqlParameter("@PredefinedResponseID", this.PredefinedResponseID)});
			}
		}

        /// <summary>
        /// Builds the MySQL parameters by hand with the same NULL mapping as the SQL path, and
        /// sends IsHtml as the integer 1 or 0.
        /// </summary>
        protected void Save_MySQLDirect()
        {
            MySqlConnection myConnection = null;
            MySqlCommand myCommand = null;
            try
            {
                if (IsNewRow)
                {
                    // The shared lock means only one insert in this process runs at a time; it
                    // covers opening the connection, the insert and reading InsertId.
                    lock (DataLayerGenerator_Settings.ensureNoOtherSaves)
                    {
                        myConnection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                        myConnection.Open();
                        myCommand = new MySqlCommand("insert into SmarterTicket_PredefinedResponse (AgentID, DepartmentID, Name, BodyText, IsHtml, CategoryName) values (@AgentID, @DepartmentID, @Name, @BodyText, @IsHtml, @CategoryName)", myConnection);
                        myCommand.CommandType = System.Data.CommandType.Text;
                        if (this.AgentID == 0)
                        {
                            myCommand.Parameters.Add("@AgentID", (object)DBNull.Value);
                        }
                        else
                        {
                            myCommand.Parameters.Add("@AgentID", (object)this.AgentID);
                        }
                        if (this.DepartmentID == 0)
                        {
                            myCommand.Parameters.Add("@DepartmentID", (object)DBNull.Value);
                        }
                        else
                        {
                            myCommand.Parameters.Add("@DepartmentID", (object)this.DepartmentID);
                        }
                        myCommand.Parameters.Add("@Name", (object)this.Name);
                        myCommand.Parameters.Add("@BodyText", (object)this.BodyText);
                        myCommand.Parameters.Add("@IsHtml", (object)(this.IsHtml ? 1 : 0));
                        if (this.CategoryName.Length == 0)
                        {
                            myCommand.Parameters.Add("@CategoryName", (object)DBNull.Value);
                        }
                        else
                        {
                            myCommand.Parameters.Add("@CategoryName", (object)this.CategoryName);
                        }
                        myCommand.ExecuteNonQuery();

						// InsertId holds the auto-increment value produced by this command's
						// insert; Convert.ToInt32 narrows it to the int key.
						this.PredefinedResponseID = Convert.ToInt32(myCommand.InsertId);
                    }
                    IsNewRow = false;
                }
                else
                {
                    myConnection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    myConnection.Open();
                    myCommand = new MySqlCommand("update SmarterTicket_PredefinedResponse set AgentID=@AgentID, DepartmentID=@DepartmentID, Name=@Name, BodyText=@BodyText, IsHtml=@IsHtml, CategoryName=@CategoryName where PredefinedResponseID = @PredefinedResponseID", myConnection);
                    myCommand.CommandType = System.Data.CommandType.Text;
                    // The parameters are matched by name, so adding the key first, before the SET
                    // values, does not affect the statement.
                    myCommand.Parameters.Add("@PredefinedResponseID", (object)this.PredefinedResponseID);
                    if (this.AgentID == 0)
                    {
                        myCommand.Parameters.Add("@AgentID", (object)DBNull.Value);
                    }
                    else
                    {
                        myCommand.Parameters.Add("@AgentID", (object)this.AgentID);
                    }
                    if (this.DepartmentID == 0)
                    {
                        myCommand.Parameters.Add("@DepartmentID", (object)DBNull.Value);
                    }
                    else
                    {
                        myCommand.Parameters.Add("@DepartmentID", (object)this.DepartmentID);
                    }
                    myCommand.Parameters.Add("@Name", (object)this.Name);
                    myCommand.Parameters.Add("@BodyText", (object)this.BodyText);
                    myCommand.Parameters.Add("@IsHtml", (object)(this.IsHtml ? 1 : 0));
                    if (this.CategoryName.Length == 0)
                    {
                        myCommand.Parameters.Add("@CategoryName", (object)DBNull.Value);
                    }
                    else
                    {
                        myCommand.Parameters.Add("@CategoryName", (object)this.CategoryName);
                    }
                    myCommand.ExecuteNonQuery();
                }
            }
            finally
            {
                // Runs on success and on exceptions alike, so the command and connection are
                // released even when the insert or update fails.
                if (myCommand != null)
                    myCommand.Dispose();

                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

		/// <summary>
		/// Fills this object from the row with the given key; an unknown database type leaves the
		/// object unchanged.
		/// </summary>
		public void Load(int PredefinedResponseID_in)
		{
			using (new DataLayerImpersonate())
			{
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
                        Load_SQL(PredefinedResponseID_in);
                        break;
                    case DataLayerGenerator_DatabaseType.MSDE:
                        Load_SQL(PredefinedResponseID_in);
                        break;
                    case DataLayerGenerator_DatabaseType.MySQLDirect:
                        Load_MySQLDirect(PredefinedResponseID_in);
                        break;
                }
			}
		}

		protected void Load_SQL(int PredefinedResponseID_in)
		{
			using(SqlDataReader dr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_PredefinedResponse] where [PredefinedResponseID] = @PredefinedResponseID", new SqlParameter[]{new SqlParameter("@PredefinedResponseID", PredefinedResponseID_in)}))
			{
				// A missing row raises an exception before Clear runs, so the object keeps its
				// previous values.
				if (!dr.Read())
				{
					throw new Exception("No record present in PredefinedResponseBase.Load()");
				}

				// FillRow overwrites every column afterwards; Clear only resets state first, and
				// FillRow then sets IsNewRow back to false.
				this.Clear();
				this.FillRow(dr);
			}
		}

        protected void Load_MySQLDirect(int PredefinedResponseID_in)
        {
            MySqlConnection myConnection = null;
            MySqlCommand myCommand = null;
            MySqlDataReader dr = null;
            try
            {


                myConnection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                myConnection.Open();
                myCommand = new MySqlCommand("select * from SmarterTicket_PredefinedResponse where PredefinedResponseID = @PredefinedResponseID", myConnection);
                myCommand.CommandType = System.Data.CommandType.Text;
                FillMySQLParams(myCommand, new MySqlParameter("@PredefinedResponseID", PredefinedResponseID_in));
                dr = myCommand.ExecuteReader();
                // Uses the same message as the SQL path, so callers see the same failure whichever
                // backend is configured.
                if (dr == null || !dr.Read())
                {
                    throw new Exception("No record present in PredefinedResponseBase.Load()");
                }

                this.Clear();
                this.FillRow(dr);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }

                if (myCommand != null)
                    myCommand.Dispose();

                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
		}

		/// <summary>
		/// Creates a fresh PredefinedResponse and loads it; when the key does not exist, Load's
		/// exception reaches the caller and nothing is returned.
		/// </summary>
		public static PredefinedResponse Get(int PredefinedResponseID_in)
		{
			PredefinedResponse PredefinedResponseSingleton_out = new PredefinedResponse();

			PredefinedResponseSingleton_out.Load(PredefinedResponseID_in);

			return PredefinedResponseSingleton_out;
		}

		/// <summary>
		/// The result set must contain every column read here, by name. The MySQL branch converts
		/// values loosely with Convert, because provider types can differ; for example, an IsHtml
		/// value of 1 becomes true. The other branch casts directly, so Name and BodyText must be
		/// non-null strings, and the id columns must be ints.
		/// </summary>
		public void FillRow(IDataReader reader)
		{
          
            object temp;
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                temp = reader["PredefinedResponseID"];
                this.PredefinedResponseID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);

                temp = reader["AgentID"];
                this.AgentID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);

                temp = reader["DepartmentID"];
                this.DepartmentID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);

                temp = reader["Name"];
                this.Name = temp == DBNull.Value ? string.Empty : temp.ToString();

                temp = reader["BodyText"];
                this.BodyText = temp == DBNull.Value ? string.Empty : temp.ToString();

                temp = reader["IsHtml"];
                this.IsHtml = (temp != DBNull.Value && Convert.ToBoolean(temp));

                temp = reader["CategoryName"];
                this.CategoryName = temp == DBNull.Value ? string.Empty : temp.ToString();
            }
            else
            {
                // A direct unboxing cast, so a NULL or non-int key column throws
                // InvalidCastException instead of defaulting to zero.
                this.PredefinedResponseID = (int)reader["PredefinedResponseID"];

                temp = reader["AgentID"];
                this.AgentID = temp == DBNull.Value ? 0 : (int)temp;

                temp = reader["DepartmentID"];
                this.DepartmentID = temp == DBNull.Value ? 0 : (int)temp;

                this.Name = (string)reader["Name"];

                this.BodyText = (string)reader["BodyText"];

                // Convert.ToBoolean accepts both a bit value and a number; a NULL here throws,
                // because DBNull cannot be converted to a boolean.
                this.IsHtml = System.Convert.ToBoolean(reader["IsHtml"]);

                temp = reader["CategoryName"];
                this.CategoryName = (temp == DBNull.Value) ? string.Empty : (string)temp;
            }

            // Any object filled from a reader counts as an existing row, so a later Save updates
            // it.
            this.IsNewRow = false;
		}

        /// <summary>
        /// Zero is also the value the save paths treat as no key and write as NULL.
        /// </summary>
        public static readonly int DBNOKEY = 0;
		/// <summary>
		/// Every type other than MySQLDirect, including an unrecognized one, goes to the SQL Server
		/// path; no extra columns are copied.
		/// </summary>
		public static PredefinedResponse[] GetListFromQuery(string query, params SqlParameter[] parameters)
        {
            using (new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.MySQLDirect:
                        return GetListFromQuery_MySQLDirect(query, new string[0], parameters);
                    default:
                        return GetListFromQuery_SQL(query, new string[0], parameters);
                }
            }
		}

		/// <summary>
		/// Builds a new PredefinedResponse for each row, in reader order; a query that returns no
		/// rows yields an empty array, not null.
		/// </summary>
		public static PredefinedResponse[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList ResultArray = new ArrayList();
			PredefinedResponse o = null;
			using (SqlDataReader dr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while (dr.Read())
				{
					o = new PredefinedResponse();
                    o.FillRow(dr);
					foreach (string field in extras)
					{
						// Assigning through the indexer overwrites any earlier value, and a NULL
						// column is stored as DBNull.Value rather than null.
						o.htExtras[field] = dr[field];
					}
					ResultArray.Add(o);
				}
			}
			// ArrayList.ToArray with the element type produces a typed PredefinedResponse array
			// rather than an object array.
			return (PredefinedResponse[])(ResultArray.ToArray(typeof(PredefinedResponse)));
		}

        /// <summary>
        /// The SQL Server-style query and SqlParameter values are first converted by
        /// ConvertParametersToMySQLDirect; only the converted query and parameters reach MySQL.
        /// </summary>
        public static PredefinedResponse[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
        {
            ArrayList ResultArray = new ArrayList();
            PredefinedResponse o = null;

            // The conversion happens before any connection is opened, so an exception from it
            // leaves nothing to dispose.
            DataLayerGenerator_Settings.ConvertedMySqlDirectData cd = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

            MySqlConnection myConnection = null;
            MySqlCommand myCommand = null;
            MySqlDataReader dr = null;
            try
            {
                myConnection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                myConnection.Open();
                myCommand = new MySqlCommand(cd.query, myConnection);
                myCommand.CommandType = System.Data.CommandType.Text;
                FillMySQLParams(myCommand, cd.parameters);
                dr = myCommand.ExecuteReader();
                while (dr.Read())
                {
                    o = new PredefinedResponse();
                    o.FillRow(dr);

                    foreach (string field in extras)
                    {
                        o.htExtras[field] = dr[field];
                    }
                    ResultArray.Add(o);
                }
            }
            finally
            {
                if(dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }

                if (myCommand != null)
                    myCommand.Dispose();

                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Reached only after the finally block has closed the reader and connection, so the
            // returned objects hold no open resources.
            return (PredefinedResponse[])(ResultArray.ToArray(typeof(PredefinedResponse)))
;
        }

		/// <summary>
		/// Same dispatch as GetListFromQuery, but each named extra column is copied into the
		/// object's custom fields and can be read with GetCustomField.
		/// </summary>
		public static PredefinedResponse[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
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
		/// Returns the single matching object, or null when the query returns zero rows or more
		/// than one. For example, two matching rows still yield null, even though both rows are
		/// read and built first.
		/// </summary>
		public static PredefinedResponse GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starts as an empty array, so an unrecognized database type falls through to the
			// length check and returns null.
			PredefinedResponse[] AL = new PredefinedResponse[0];
			using (new DataLayerImpersonate())
			{
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
                        AL = GetListFromQuery_SQL(query, new string[0], parameters);
                        break;
                    case DataLayerGenerator_DatabaseType.MSDE:
                        AL = GetListFromQuery_SQL(query, new string[0], parameters);
                        break;
                    case DataLayerGenerator_DatabaseType.MySQLDirect:
                        AL = GetListFromQuery_MySQLDirect(query, new string[0], parameters);
                        break;
                }
			
				if(AL.Length != 1)
				{
					return null;
				}
			}
			return AL[0];
		}
	}
}
