/*
 * Maps one row of the SmarterTicket_EmailRestrictions table to an object and reads and writes it
 * on SQL Server, MSDE or MySQL, depending on DataLayerGenerator_Settings.type. Each public entry
 * point opens a DataLayerImpersonate scope and switches on that setting to pick a SqlHelper path
 * or a direct MySqlConnection path. Both paths fill the object through FillRow. The IsNewRow flag
 * links loading and saving: it decides whether Save inserts a row or updates the row keyed by
 * RestrictionID. The static query helpers build arrays of EmailRestriction from any
 * caller-supplied SELECT, and can copy extra columns into a case-insensitive custom-field table.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;
using CoreLab.MySql;
using Microsoft.ApplicationBlocks.Data;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.Data
{
	public class EmailRestrictionBase { 

		/// <summary>
		/// The DBNOKEY value marks a foreign key field as empty; such a field
		/// is written to the database as a null when saving.
		/// </summary>
		public static readonly int DBNOKEY = 0;
		 
		/// <summary>
		/// Save inserts while this is true and updates by RestrictionID once it is false. A
		/// successful insert or FillRow sets it false, and Clear sets it back to true.
		/// </summary>
		protected bool IsNewRow = true;
		/// <summary>
		/// Keys ignore case, so "Score" and "SCORE" name one entry. AddCustomField uses
		/// Hashtable.Add, which throws on a duplicate key, while the list loaders use the indexer,
		/// which overwrites.
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();
		public object GetCustomField( string fieldName ) { return htExtras[ fieldName ]; }
		public void AddCustomField( string fieldName, object fieldValue ) { htExtras.Add ( fieldName, fieldValue ); }
	
		public int RestrictionID = DBNOKEY; // primary key
	
		/// <summary>
		/// Because 0 equals DBNOKEY, a type left at its default is saved as a database null rather
		/// than as 0.
		/// </summary>
		public int RestrictionType = DBNOKEY; // default value only

	
		public string Email = String.Empty; // default value only

		/// <summary>
		/// Clear all of the public variables back to their default values
		/// </summary>
		public void Clear()
		{
				// These zeros equal DBNOKEY. Setting IsNewRow back to true makes the next Save
				// insert a fresh row, even if this object was loaded from an existing one.
				RestrictionID = 0;
				RestrictionType = 0;
				Email = String.Empty;
			IsNewRow = true;
		}
		/// <summary>
		/// Passing a null array adds no parameters; otherwise each parameter is appended in array
		/// order.
		/// </summary>
		protected static void FillMySQLParams( MySqlCommand cmd, params MySqlParameter[] ps)
		{
			if (ps != null)
				foreach ( MySqlParameter p in ps ) 
					cmd.Parameters.Add(p);
		}

		/// <summary>
		/// Save all public variables to the database as a new row.  If the row has already been saved or loaded, the save method will
		/// automatically switch over to an update of the row with the primary key, RestrictionID, instead.
		/// </summary>
		public void Save()
		{
			// The database work runs inside the impersonation scope. A type value matching none of
			// the three cases leaves the method without saving anything and without an error.
			using ( new DataLayerImpersonate() ) {
				switch (DataLayerGenerator_Settings.type) {
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						this.Save_SQL();
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						this.Save_SQL();
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						this.Save_MySQLDirect();
						break;			
				}
			}
		
		}
		protected void Save_SQL()
		{
			if (IsNewRow) {
				// The insert and the SELECT run as one batch, so the key created by this insert
				// comes back on the same reader. Scope_Identity returns a decimal, so it is parsed
				// through its string form: for example, 42 becomes "42" and then 42.
				using ( SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_EmailRestrictions] ([RestrictionType], [Email]) values (@RestrictionType, @Email);  select Scope_Identity() as RestrictionID;",
					(RestrictionType == DBNOKEY ? new SqlParameter("@RestrictionType", DBNull.Value) : new SqlParameter("@RestrictionType", RestrictionType)),
					new SqlParameter("@Email", Email)
											)) {
					reader.Read();
					RestrictionID = int.Parse(reader["RestrictionID"].ToString());
				}
				// From now on, a further Save on this object updates the row it just created.
				IsNewRow = false;
			} else {
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_EmailRestrictions] set [RestrictionType]=@RestrictionType, [Email]=@Email where [RestrictionID] = @RestrictionID",
					(RestrictionType == DBNOKEY ? new SqlParameter("@RestrictionType", DBNull.Value) : new SqlParameter("@RestrictionType", RestrictionType)),
					new SqlParameter("@Email", Email),
					new SqlParameter("@RestrictionID", RestrictionID)
										);
			}

		}
		protected void Save_MySQLDirect()
		{
			MySqlConnection connection = null;
			MySqlCommand command = null;
			try {
				if (IsNewRow) {
					// The shared lock lets only one insert at a time in this process reach the
					// InsertId read that follows, with each insert using its own connection and
					// command.
					lock (DataLayerGenerator_Settings.ensureNoOtherSaves) {
						connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						connection.Open();
						command = new MySqlCommand("insert into SmarterTicket_EmailRestrictions (RestrictionType, Email) values (@RestrictionType, @Email)", connection);
						command.CommandType = CommandType.Text;
						if (RestrictionType == DBNOKEY) 
							command.Parameters.Add("@RestrictionType", DBNull.Value);
						else
							command.Parameters.Add("@RestrictionType", RestrictionType);
						command.Parameters.Add("@Email", Email);
						command.ExecuteNonQuery();
						// InsertId comes from the command that just ran the insert, giving the
						// auto-increment key of the new row.
						RestrictionID = Convert.ToInt32(command.InsertId);
					}
					IsNewRow = false;
				} else {
					connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					connection.Open();
					command = new MySqlCommand("update SmarterTicket_EmailRestrictions set RestrictionType=@RestrictionType, Email=@Email where RestrictionID = @RestrictionID", connection);
					command.CommandType = CommandType.Text;
					// Parameters are added by name, so their order here differs from the SQL text.
					command.Parameters.Add("@RestrictionID", RestrictionID);
					if (RestrictionType == DBNOKEY) 
						command.Parameters.Add("@RestrictionType", DBNull.Value);
					else
						command.Parameters.Add("@RestrictionType", RestrictionType);
					command.Parameters.Add("@Email", Email);
					command.ExecuteNonQuery();
				}
			} finally {
				// The finally block runs whether or not Open or Execute throws. The null checks
				// cover a failure that happens before the command or connection was created.
				if ( command != null ) command.Dispose();
				if ( connection != null ) { connection.Close(); connection.Dispose(); }
			}
		}
		public void Load(int RestrictionID_in)
		{
			using ( new DataLayerImpersonate() ) {
				switch (DataLayerGenerator_Settings.type) {
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						this.Load_SQL(RestrictionID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						this.Load_SQL(RestrictionID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						this.Load_MySQLDirect(RestrictionID_in);
						break;	
				}
			}
		}
		protected void Load_SQL(int RestrictionID_in)
		{
			using ( SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_EmailRestrictions] where [RestrictionID] = @RestrictionID",
					   new SqlParameter("@RestrictionID", RestrictionID_in)
										)) {
				// A missing row throws before Clear runs, so the object keeps whatever values it
				// held before the call.
				if (!(reader.Read()))
					throw new Exception("No record present in EmailRestrictionBase.Load()");
				// Clear resets the fields first, and FillRow then sets IsNewRow to false, so a
				// later Save updates this row.
				Clear();
				FillRow(reader);
			}
		}
		protected void Load_MySQLDirect(int RestrictionID_in)
		{
			MySqlConnection connection = null;
			MySqlCommand command = null;
			MySqlDataReader reader = null;
			try {
				connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				connection.Open();
				command = new MySqlCommand("select * from SmarterTicket_EmailRestrictions where RestrictionID = @RestrictionID", connection);
				command.CommandType = CommandType.Text;
				FillMySQLParams(command, new MySqlParameter("@RestrictionID", RestrictionID_in) );
				reader = command.ExecuteReader();
				if (reader == null || !(reader.Read()))
					throw new Exception("No record present in EmailRestrictionBase.Load()");
				Clear();
				FillRow(reader);
			} finally {
				if ( reader != null ) { reader.Close(); reader.Dispose(); }
				if ( command != null ) command.Dispose();
				if ( connection != null ) { connection.Close(); connection.Dispose(); }
			}
		}
		/// <summary>
		/// Creates a new object and loads it; Load throws if no row has this key.
		/// </summary>
		public static EmailRestriction Get(int RestrictionID_in)
		{
			EmailRestriction EmailRestrictionItem = new EmailRestriction();
			EmailRestrictionItem.Load(RestrictionID_in);
			return EmailRestrictionItem;
		}
		public void FillRow(IDataReader reader)
		{
			// The MySQL branch reads each column through Convert and maps a null to 0 or an empty
			// string, so any numeric provider type is accepted. The SQL branch casts directly, so
			// the columns must already be int and string.
			if (DataLayerGenerator_Settings.IsMySQLDirect) {
				System.Object Value = null;
				Value = reader["RestrictionID"];
				RestrictionID = Value == System.DBNull.Value ? 0 : Convert.ToInt32(Value);
				Value = reader["RestrictionType"];
				RestrictionType = Value == System.DBNull.Value ? 0 : Convert.ToInt32(Value);
				Value = reader["Email"];
				Email = Value == System.DBNull.Value ? String.Empty : Value.ToString();
			} else {
				RestrictionID = (int)reader["RestrictionID"];
				if (reader["RestrictionType"] == System.DBNull.Value)
					RestrictionType = 0;
				else
					RestrictionType = (int)reader["RestrictionType"];
				Email = (string)reader["Email"];
			}
			// A filled object counts as an existing row, so Save then updates it by RestrictionID.
			IsNewRow = false;
		}
		public static EmailRestriction[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using ( new DataLayerImpersonate() ) {
				switch (DataLayerGenerator_Settings.type) {
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						// The empty extras array means no custom fields are copied.
						return GetListFromQuery_MySQLDirect( query, new string[0], parameters );
					default:
						return GetListFromQuery_SQL( query, new string[0], parameters );
				}
			}
		}
		public static EmailRestriction[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList items = new ArrayList();
			EmailRestriction EmailRestrictionItem = null;
			// Each row becomes a new object. Every name in extras must be a column of the result
			// set, because reader[s] looks it up by name.
			using ( SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters) ) {
				while (reader.Read()) {
					EmailRestrictionItem = new EmailRestriction();
					EmailRestrictionItem.FillRow(reader);
					foreach ( string s in extras )
						EmailRestrictionItem.htExtras[s] = reader[s];
					items.Add(EmailRestrictionItem);
				}
			}
			// Copies the ArrayList into a typed array; a query returning no rows gives a
			// zero-length array.
			return (EmailRestriction[]) items.ToArray( typeof( EmailRestriction ) );
		}
		public static EmailRestriction[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList items = new ArrayList();
			EmailRestriction EmailRestrictionItem = null;
			// The query text and the SqlParameter set are converted into their MySQL form before
			// the command is built.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData convertedData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect( query, parameters );
			MySqlConnection connection = null;
			MySqlCommand command = null;
			MySqlDataReader reader = null;
			try {
				connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				connection.Open();
				command = new MySqlCommand(convertedData.query, connection);
				command.CommandType = CommandType.Text;
				FillMySQLParams( command, convertedData.parameters );
				reader = command.ExecuteReader();
				while(reader.Read()) {
					EmailRestrictionItem = new EmailRestriction();
					EmailRestrictionItem.FillRow(reader);
					foreach ( string s in extras )
						EmailRestrictionItem.htExtras[s] = reader[s];
					items.Add(EmailRestrictionItem);
				}
			} finally {
				if ( reader != null ) { reader.Close(); reader.Dispose(); }
				if ( command != null ) command.Dispose();
				if ( connection != null ) { connection.Close(); connection.Dispose(); }
			}
			return (EmailRestriction[]) items.ToArray( typeof( EmailRestriction ) );
		}
		public static EmailRestriction[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using ( new DataLayerImpersonate() ) {
				switch (DataLayerGenerator_Settings.type) {
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect( query, extras, parameters );
					default:
						return GetListFromQuery_SQL( query, extras, parameters );
				}
			}
		}
		public static EmailRestriction GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starting with an empty array means an unmatched database type ends in the null
			// return below.
			EmailRestriction[] items = new EmailRestriction[0];
			using ( new DataLayerImpersonate() ) {
				switch (DataLayerGenerator_Settings.type) {
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						items = GetListFromQuery_SQL( query, new string[0], parameters );
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						items = GetListFromQuery_SQL( query, new string[0], parameters );
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						items = GetListFromQuery_MySQLDirect( query, new string[0], parameters );
						break;
				}
			}
			// Exactly one row is required. For example, zero rows or three rows both return null,
			// and only a single row returns that object.
			return (items.Length == 1 ? (EmailRestriction) items[0] : null);
		}
    }
}
