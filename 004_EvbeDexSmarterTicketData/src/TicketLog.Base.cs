/*
 * Maps one row of the SmarterTicket_TicketLog table to public fields and moves it to and from
 * either SQL Server (also used for MSDE) or MySQL through the CoreLab provider, picked at each
 * call from DataLayerGenerator_Settings.type. Public entry points run inside a
 * DataLayerImpersonate using block and call a backend-specific method; all readers funnel through
 * FillRow, which copies columns into fields and marks the object as already stored. IsNewRow is
 * the shared state deciding whether Save inserts or updates: it starts true, Clear sets it true,
 * and FillRow or a successful insert sets it false. Zero IDs and an empty note are written as NULL
 * and read back as 0 or empty.
 */
namespace EvbeDex.SmarterTicket.Data
{
	using System;
	using CoreLab.MySql;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Collections;
	using System.Collections.Specialized;
	using Microsoft.ApplicationBlocks.Data;
	using System.DirectoryServices;
	
	//BaseClass definition
    public class TicketLogBase
	{
		
		public readonly static int DBNOKEY = 0;
		
		//key and statuses
		protected bool IsNewRow = true;
		
		//collection of extra columns for more complex joined objects
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();
		/// <summary>
		/// Looks up an extra column captured by GetListFromQueryWithCustomFields or added by
		/// AddCustomField; the hashtable is case-insensitive, so "logid" finds "LogID", and a
		/// missing name yields null.
		/// </summary>
		public object GetCustomField(string fieldName)
		{
			return htExtras[fieldName];
		}
		
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws ArgumentException for a name already present (case ignored),
			// whereas the list loaders assign through the indexer and overwrite.
			htExtras.Add(fieldName, fieldValue);
		}
		
		//one member variable for each column
		public long LogID = 0;
		public string TicketNumber = string.Empty;
		public DateTime DateTime = DateTime.MinValue;
		public string Category = string.Empty;
		public string Description = string.Empty;
		/// <summary>
		/// For the four transfer IDs, 0 means no value: Save writes NULL for 0, and FillRow turns a
		/// NULL back into 0.
		/// </summary>
		public int Transfer_ToAgentID = 0;
		public int Transfer_FromAgentID = 0;
		public int Transfer_ToGroupID = 0;
		public int Transfer_FromGroupID = 0;
		/// <summary>
		/// An empty note is saved as NULL; the field must not be null, since Save reads its Length
		/// before choosing the parameter.
		/// </summary>
		public string Transfer_Note = string.Empty;
		public bool IsHandOff = false;
	
		//fn to clear all member variables
		public void Clear()
		{
			// Resets every column field to its initial value; htExtras is left as it is.
			LogID = 0;
			TicketNumber = string.Empty;
			DateTime = System.DateTime.MinValue;
			Category = string.Empty;
			Description = string.Empty;
			Transfer_ToAgentID = 0;
			Transfer_FromAgentID = 0;
			Transfer_ToGroupID = 0;
			Transfer_FromGroupID = 0;
			Transfer_Note = string.Empty;
			IsHandOff = false;
			// Setting IsNewRow back to true makes the next Save insert a new row instead of
			// updating the old LogID.
			IsNewRow = true;
			return;
		}
		
		#region MySQL Direct Tools
		/// <summary>
		/// Copies the given parameters onto the command in order; calling it with no parameters
		/// passes an empty array and adds nothing.
		/// </summary>
		protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			// A null array, which can be passed explicitly to a params argument, is skipped
			// instead of throwing.
			if (ps != null)
				foreach (MySqlParameter p in ps)
					cmd.Parameters.Add(p);
		}
		#endregion
		
		//saves the object to the database
		public void Save()
		{
			using (new DataLayerImpersonate())
			{			
				// Both SQL Server and MSDE go through the same SqlClient code; a type value
				// matching no case makes Save do nothing.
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
		
		//save the object to the database without error handling
		protected void Save_SQL()
		{

			// IsNewRow picks the statement: true inserts and fetches the new identity, false
			// updates the row whose LogID matches the field.
			if (IsNewRow) //this will be an insert
			{
				// The insert and Scope_Identity() run as one batch on one call, so the identity
				// comes from this insert; LogID is not in the column list, so the database assigns
				// it.
				using (SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_TicketLog] ([TicketNumber], [DateTime], [Category], [Description], [Transfer_ToAgentID], [Transfer_FromAgentID], [Transfer_ToGroupID], [Transfer_FromGroupID], [Transfer_Note], [IsHandOff]) values (@TicketNumber, @DateTime, @Category, @Description, @Transfer_ToAgentID, @Transfer_FromAgentID, @Transfer_ToGroupID, @Transfer_FromGroupID, @Transfer_Note, @IsHandOff);  select Scope_Identity() as LogID;",
					new SqlParameter("@TicketNumber", TicketNumber),
					new SqlParameter("@DateTime", DateTime),
					new SqlParameter("@Category", Category),
					new SqlParameter("@Description", Description),
					Transfer_ToAgentID == 0 ? new SqlParameter("@Transfer_ToAgentID", DBNull.Value) : new SqlParameter("@Transfer_ToAgentID", Transfer_ToAgentID),
					Transfer_FromAgentID == 0 ? new SqlParameter("@Transfer_FromAgentID", DBNull.Value) : new SqlParameter("@Transfer_FromAgentID", Transfer_FromAgentID),
					Transfer_ToGroupID == 0 ? new SqlParameter("@Transfer_ToGroupID", DBNull.Value) : new SqlParameter("@Transfer_ToGroupID", Transfer_ToGroupID),
					Transfer_FromGroupID == 0 ? new SqlParameter("@Transfer_FromGroupID", DBNull.Value) : new SqlParameter("@Transfer_FromGroupID", Transfer_FromGroupID),
					Transfer_Note.Length == 0 ? new SqlParameter("@Transfer_Note", DBNull.Value) : new SqlParameter("@Transfer_Note", Transfer_Note),
					new SqlParameter("@IsHandOff", IsHandOff)))
				{
					rdr.Read();
					// Scope_Identity() comes back as a decimal, so it is turned into text and
					// parsed into the long LogID.
					LogID = long.Parse(rdr["LogID"].ToString());
				}

				// Set only after the insert and identity read succeed; if either throws, the
				// object stays new and a later Save inserts again.
				IsNewRow = false;
			}
			else
			{
				// Every column except the key is rewritten from the fields, and LogID selects the
				// row; if no row has that LogID, nothing changes and no error is raised.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_TicketLog] set [TicketNumber]=@TicketNumber, [DateTime]=@DateTime, [Category]=@Category, [Description]=@Description, [Transfer_ToAgentID]=@Transfer_ToAgentID, [Transfer_FromAgentID]=@Transfer_FromAgentID, [Transfer_ToGroupID]=@Transfer_ToGroupID, [Transfer_FromGroupID]=@Transfer_FromGroupID, [Transfer_Note]=@Transfer_Note, [IsHandOff]=@IsHandOff where [LogID] = @LogID",
					new SqlParameter("@TicketNumber", TicketNumber),
					new SqlParameter("@DateTime", DateTime),
					new SqlParameter("@Category", Category),
					new SqlParameter("@Description", Description),
					Transfer_ToAgentID == 0 ? new SqlParameter("@Transfer_ToAgentID", DBNull.Value) : new SqlParameter("@Transfer_ToAgentID", Transfer_ToAgentID),
					Transfer_FromAgentID == 0 ? new SqlParameter("@Transfer_FromAgentID", DBNull.Value) : new SqlParameter("@Transfer_FromAgentID", Transfer_FromAgentID),
					Transfer_ToGroupID == 0 ? new SqlParameter("@Transfer_ToGroupID", DBNull.Value) : new SqlParameter("@Transfer_ToGroupID", Transfer_ToGroupID),
					Transfer_FromGroupID == 0 ? new SqlParameter("@Transfer_FromGroupID", DBNull.Value) : new SqlParameter("@Transfer_FromGroupID", Transfer_FromGroupID),
					Transfer_Note.Length == 0 ? new SqlParameter("@Transfer_Note", DBNull.Value) : new SqlParameter("@Transfer_Note", Transfer_Note),
					new SqlParameter("@IsHandOff", IsHandOff), new SqlParameter("@LogID", LogID));
			}
		}
		
		//save the object to the database without error handling
		protected void Save_MySQLDirect()
		{
			// Declared outside try so the finally block can release whatever was created before a
			// failure.
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			
			try
			{
		
				if (IsNewRow) //this will be an insert
				{
					// Opening the connection, inserting and reading InsertId all happen while
					// holding the shared ensureNoOtherSaves lock, so inserts that lock it run one
					// at a time.
					lock (DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						conn.Open();
					
						cmd = new MySqlCommand("insert into SmarterTicket_TicketLog (TicketNumber, DateTime, Category, Description, Transfer_ToAgentID, Transfer_FromAgentID, Transfer_ToGroupID, Transfer_FromGroupID, Transfer_Note, IsHandOff) values (@TicketNumber, @DateTime, @Category, @Description, @Transfer_ToAgentID, @Transfer_FromAgentID, @Transfer_ToGroupID, @Transfer_FromGroupID, @Transfer_Note, @IsHandOff)", conn);
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.Add("@TicketNumber", TicketNumber);
						cmd.Parameters.Add("@DateTime", DateTime);
						cmd.Parameters.Add("@Category", Category);
						cmd.Parameters.Add("@Description", Description);
						if (Transfer_ToAgentID == 0) cmd.Parameters.Add("@Transfer_ToAgentID", DBNull.Value); else cmd.Parameters.Add("@Transfer_ToAgentID", Transfer_ToAgentID);
						if (Transfer_FromAgentID == 0) cmd.Parameters.Add("@Transfer_FromAgentID", DBNull.Value); else cmd.Parameters.Add("@Transfer_FromAgentID", Transfer_FromAgentID);
						if (Transfer_ToGroupID == 0) cmd.Parameters.Add("@Transfer_ToGroupID", DBNull.Value); else cmd.Parameters.Add("@Transfer_ToGroupID", Transfer_ToGroupID);
						if (Transfer_FromGroupID == 0) cmd.Parameters.Add("@Transfer_FromGroupID", DBNull.Value); else cmd.Parameters.Add("@Transfer_FromGroupID", Transfer_FromGroupID);
						if (Transfer_Note.Length == 0) cmd.Parameters.Add("@Transfer_Note", DBNull.Value); else cmd.Parameters.Add("@Transfer_Note", Transfer_Note);
						// The MySQL branch sends the flag as 1 or 0, while the SQL Server branch
						// passes the bool itself.
						cmd.Parameters.Add("@IsHandOff", IsHandOff ? 1 : 0);
						cmd.ExecuteNonQuery();
					
						// InsertId is read from this same command and connection, so it is the key
						// generated by the insert just executed.
						LogID = Convert.ToInt32(cmd.InsertId);
					}

					// Like the SQL Server path, the object switches to update mode only once the
					// insert has finished.
					IsNewRow = false;
				}
				else
				{
					// Updates open their own connection outside the lock.
					conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
				
					cmd = new MySqlCommand("update SmarterTicket_TicketLog set TicketNumber=@TicketNumber, DateTime=@DateTime, Category=@Category, Description=@Description, Transfer_ToAgentID=@Transfer_ToAgentID, Transfer_FromAgentID=@Transfer_FromAgentID, Transfer_ToGroupID=@Transfer_ToGroupID, Transfer_FromGroupID=@Transfer_FromGroupID, Transfer_Note=@Transfer_Note, IsHandOff=@IsHandOff where LogID = @LogID", conn);
					cmd.CommandType = CommandType.Text;
					
					// LogID is added first here, although it appears last in the statement text;
					// the values are matched by parameter name.
					cmd.Parameters.Add("@LogID", LogID);
					cmd.Parameters.Add("@TicketNumber", TicketNumber);
					cmd.Parameters.Add("@DateTime", DateTime);
					cmd.Parameters.Add("@Category", Category);
					cmd.Parameters.Add("@Description", Description);
					if (Transfer_ToAgentID == 0) cmd.Parameters.Add("@Transfer_ToAgentID", DBNull.Value); else cmd.Parameters.Add("@Transfer_ToAgentID", Transfer_ToAgentID);
					if (Transfer_FromAgentID == 0) cmd.Parameters.Add("@Transfer_FromAgentID", DBNull.Value); else cmd.Parameters.Add("@Transfer_FromAgentID", Transfer_FromAgentID);
					if (Transfer_ToGroupID == 0) cmd.Parameters.Add("@Transfer_ToGroupID", DBNull.Value); else cmd.Parameters.Add("@Transfer_ToGroupID", Transfer_ToGroupID);
					if (Transfer_FromGroupID == 0) cmd.Parameters.Add("@Transfer_FromGroupID", DBNull.Value); else cmd.Parameters.Add("@Transfer_FromGroupID", Transfer_FromGroupID);
					if (Transfer_Note.Length == 0) cmd.Parameters.Add("@Transfer_Note", DBNull.Value); else cmd.Parameters.Add("@Transfer_Note", Transfer_Note);
					cmd.Parameters.Add("@IsHandOff", IsHandOff ? 1 : 0);
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				// The command is disposed before the connection is closed and disposed, and this
				// runs whether the save succeeded or threw.
				if (cmd != null) cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}

		// Loads an object from the database using it's key
		public void Load(long LogID_in)
		{
			// Same dispatch as Save: SQL Server and MSDE share Load_SQL, and any other type value
			// leaves the fields untouched.
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Load_SQL(LogID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(LogID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(LogID_in);
						break;
				}
			}
		}
		//Loads an object from the database using it's key
		protected void Load_SQL(long LogID_in)
		{
			// Only the first row is used; LogID is expected to identify a single row.
			using (SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_TicketLog] where [LogID] = @LogID", new SqlParameter("@LogID", LogID_in)))
			{
			
				// A missing row raises an exception instead of leaving defaults, so callers such
				// as Get never see a half-filled object.
				if (!rdr.Read())
				{
					throw new Exception("No record present in TicketLogBase.Load()");
				}

				// Clear runs only after a row was found, so a failed lookup leaves the current
				// field values as they were.
				Clear();
				
				FillRow(rdr);
			}
		}
		//Loads an object from the database using it's key
		protected void Load_MySQLDirect(long LogID_in)
		{
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader rdr = null;
			
			try
			{
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new MySqlCommand("select * from SmarterTicket_TicketLog where LogID = @LogID", conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, new MySqlParameter("@LogID", LogID_in));
				rdr = cmd.ExecuteReader();
				// A null reader and an empty result both count as not found and raise the same
				// exception as the SQL Server path.
				if (rdr == null || !rdr.Read())
				{
					throw new Exception("No record present in TicketLogBase.Load()");
				}
				
				Clear();


				FillRow(rdr);
			}
			finally
			{
				// Resources are released in reverse order of creation: reader, then command, then
				// connection.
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
		}

		// Loads a single object from the database using it's key
		public static TicketLog Get(long LogID_in)
		{
			// Load throws when no row has this key, so Get never returns null; compare
			// GetItemFromQuery, which returns null.
			TicketLog obj = new TicketLog();
			obj.Load(LogID_in);
			return obj;
		}
		
		// This is a more efficient way to use the class for read-only operations where the data for a single object will be loaded from a data reader
		public void FillRow(IDataReader reader)
		{
			//declare a temporary variable
			object _fill_;

			//read the values from the reader if the Data Provider is MySQLDirect
			//reason: MySQL.Direct's BIT type must be converted to a boolean value.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				//LogID
				_fill_ = reader["LogID"];
				// Every MySQL column goes through Convert or ToString, so a value read as another
				// numeric type still fits the field; a NULL falls back to the field's empty value.
				LogID = (_fill_ == DBNull.Value) ? (long)0 : Convert.ToInt64(_fill_);
				
				//TicketNumber
				_fill_ = reader["TicketNumber"];
				TicketNumber = (_fill_ == DBNull.Value) ? string.Empty : _fill_.ToString();
				
				//DateTime
				_fill_ = reader["DateTime"];
				// A NULL date becomes DateTime.MinValue, the same value Clear uses for no date.
				DateTime = (_fill_ == DBNull.Value) ? System.DateTime.MinValue : (DateTime)_fill_;
				
				//Category
				_fill_ = reader["Category"];
				Category = (_fill_ == DBNull.Value) ? string.Empty : _fill_.ToString();
				
				//Description
				_fill_ = reader["Description"];
				Description = (_fill_ == DBNull.Value) ? string.Empty : _fill_.ToString();
				
				//Transfer_ToAgentID
				_fill_ = reader["Transfer_ToAgentID"];
				Transfer_ToAgentID = (_fill_ == DBNull.Value) ? 0 : Convert.ToInt32(_fill_);
				
				//Transfer_FromAgentID
				_fill_ = reader["Transfer_FromAgentID"];
				Transfer_FromAgentID = (_fill_ == DBNull.Value) ? 0 : Convert.ToInt32(_fill_);
				
				//Transfer_ToGroupID
				_fill_ = reader["Transfer_ToGroupID"];
				Transfer_ToGroupID = (_fill_ == DBNull.Value) ? 0 : Convert.ToInt32(_fill_);
				
				//Transfer_FromGroupID
				_fill_ = reader["Transfer_FromGroupID"];
				Transfer_FromGroupID = (_fill_ == DBNull.Value) ? 0 : Convert.ToInt32(_fill_);
				
				//Transfer_Note
				_fill_ = reader["Transfer_Note"];
				Transfer_Note = (_fill_ == DBNull.Value) ? string.Empty : _fill_.ToString();
				
				//IsHandOff
				_fill_ = reader["IsHandOff"];
				// Convert.ToBoolean accepts the BIT value however the provider returns it, so 1
				// becomes true and 0 becomes false.
				IsHandOff = (_fill_ == DBNull.Value) ? false : Convert.ToBoolean(_fill_);
			}
			//otherwise use typecasting to fill the properties
			else
			{
				// Here LogID, TicketNumber, DateTime, Category and Description are cast directly,
				// so these columns must hold non-NULL values of exactly those types; a NULL makes
				// the cast throw InvalidCastException.
				LogID = (long) reader["LogID"];
				TicketNumber = (string) reader["TicketNumber"];
				DateTime = (DateTime) reader["DateTime"];
				Category = (string) reader["Category"];
				Description = (string) reader["Description"];
				//modify if to correct for possible realdb/column mismatch
				_fill_ = reader["Transfer_ToAgentID"];
				// The nullable transfer columns are checked for DBNull first, so a NULL becomes 0
				// before the int cast.
				Transfer_ToAgentID =  (_fill_ == DBNull.Value)  ? 0 : (int)_fill_;
				//modify if to correct for possible realdb/column mismatch
				_fill_ = reader["Transfer_FromAgentID"];
				Transfer_FromAgentID =  (_fill_ == DBNull.Value)  ? 0 : (int)_fill_;
				//modify if to correct for possible realdb/column mismatch
				_fill_ = reader["Transfer_ToGroupID"];
				Transfer_ToGroupID =  (_fill_ == DBNull.Value)  ? 0 : (int)_fill_;
				//modify if to correct for possible realdb/column mismatch
				_fill_ = reader["Transfer_FromGroupID"];
				Transfer_FromGroupID =  (_fill_ == DBNull.Value)  ? 0 : (int)_fill_;
				//modify if to correct for possible realdb/column mismatch
				_fill_ = reader["Transfer_Note"];
				Transfer_Note =  (_fill_ == DBNull.Value)  ? string.Empty : (string)_fill_;
				// Convert.ToBoolean accepts a bool or a number, so a bit column and a numeric
				// column both work.
				IsHandOff = Convert.ToBoolean(reader["IsHandOff"]);
			}
			
			//indicate that this is not a new row
			IsNewRow = false;
		}

		// Retrieves an array of objects from the database based on any where clause
		public static TicketLog[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				// The query text is sent as given, so it must return every TicketLog column,
				// because FillRow reads each one by name.
				if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect)
					return GetListFromQuery_MySQLDirect(query, new string[]{}, parameters);
				
				// Passing an empty extras array means only the mapped columns are read; every type
				// other than MySQLDirect uses SqlClient.
				return GetListFromQuery_SQL(query, new string[]{}, parameters);
			}
		}
		// Retrieves an array of objects from the database based on any where clause
		public static TicketLog[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList arr = new ArrayList();
			TicketLog obj = null;
			
			// Results are collected in order of arrival; a query matching no rows yields an empty
			// array, never null.
			using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while (reader.Read() == true)
				{
					obj = new TicketLog();
					obj.FillRow(reader);
					// Each name in extras must be a column of the result set; its value, DBNull
					// included, is kept in the object's htExtras under that name.
					for (int i_extra = 0; i_extra < extras.Length; i_extra++)
						obj.htExtras[extras[i_extra]] = reader[extras[i_extra]];
					arr.Add(obj);
				}
			}

			// The ArrayList holds TicketLog objects only, so ToArray can produce a typed TicketLog
			// array.
			return (TicketLog[])arr.ToArray(typeof(TicketLog));
		}
		// Retrieves an array of objects from the database based on any where clause
		public static TicketLog[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList arr = new ArrayList();
			TicketLog obj = null;
			
			//Fix for MySQL.Direct 3.0.2: 
			//This version has a bug when MySqlConnection is closing/disposing and 
			//there are outstanding read only pools (primarily from the 0.5 compatibility 
			//changes), this code will convert old style '@' parameters to the new style '?' to
			//keep compatibility and fix this bug.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData MySQLData =
				DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
			
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			
			try
			{			
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				// The converted query and parameters from ConvertParametersToMySQLDirect are used
				// here instead of the caller's originals.
				cmd = new MySqlCommand(MySQLData.query, conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, MySQLData.parameters);
				reader = cmd.ExecuteReader();
				
				while (reader.Read() == true)
				{
					obj = new TicketLog();
					obj.FillRow(reader);
					// Same capture of extra columns as the SQL Server path, read from the MySQL
					// reader after FillRow has copied the mapped columns.
					foreach (string c in extras) obj.htExtras[c] = reader[c];
					arr.Add(obj);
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

			return (TicketLog[])arr.ToArray(typeof(TicketLog));
		}
		/// <summary>
		/// Like GetListFromQuery, but it also stores each column named in extras in htExtras, where
		/// GetCustomField can read it later.
		/// </summary>
		public static TicketLog[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect)
					return GetListFromQuery_MySQLDirect(query, extras, parameters);
				
				return GetListFromQuery_SQL(query, extras, parameters);
			}
		}


		// Retrieves an single object from the database based on any where clause
		// NOTE: this object is only returned if ONE object is retrieved from the database
		//       otherwise NULL is returned
		public static TicketLog GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starting with an empty array means a type value matching no case falls through to
			// the length check and returns null.
			TicketLog[] list = new TicketLog[0];

			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						list = GetListFromQuery_SQL(query, new string[]{}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						list = GetListFromQuery_SQL(query, new string[]{}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						list = GetListFromQuery_MySQLDirect(query, new string[]{}, parameters);
						break;
				}
			}
			
			// For example, a query matching two rows gives a list of length 2 and returns null,
			// just as zero rows would; only exactly one row is returned.
			if (list.Length != 1)
				return null;
			return list[0];
		}
    }
}
