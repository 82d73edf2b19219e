using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

using CoreLab.MySql;


using Microsoft.ApplicationBlocks.Data;


namespace EvbeDex.SmarterTicket.Data{

	public class IssueClassBase
	{
		/// <summary>Returns a previously set custom value in IssueClass if present, else returns null</summary>
		public object GetCustomField(string fieldName)
		{
			// Returns null for a name that was never set, and also for a stored null; both look
			// the same.
			return htExtras[fieldName];
		}
		/// <summary>Sets a custom value in IssueClass that can later be retrieved.</summary>
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws if the name already exists; names are compared
			// case-insensitively, so "Foo" and "foo" collide. The query methods write through the
			// indexer instead, which overwrites.
			htExtras.Add(fieldName,fieldValue);
		}
		/// <summary>Clears all of the data in this object and sets it back to default values.</summary>
		public void Clear()
		{
			// Custom fields in htExtras are not cleared here and remain after Clear or Load.
			this.IssueClassID = 0;
			this.Description = string.Empty;
			this.GroupID = 0;
			this.PriorityLevel = 0;
			// After Clear the next Save inserts a new row rather than updating the old key.
			IsNewRow = true;
		}
		/// <summary>CoreLab's MySQL.NET requires a very verbose syntax for parameters, this makes it simpler using .FillMySQLParams</summary>
		protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			// A null params array adds no parameters instead of throwing.
			if (ps != null)
			{
				foreach (MySqlParameter p in ps)
				{
					cmd.Parameters.Add(p);
				}
			}
		}
		/// <summary>
		/// Zero is the "no key" value, matching the default of IssueClassID before a row is saved
		/// or loaded.
		/// </summary>
		public static readonly int DBNOKEY = 0;
		/// <summary>Saves the data in this IssueClass to the database.</summary>
		public void Save()
		{
			// Every database call in this class runs inside an impersonation scope; an
			// unrecognised database type does nothing and saves nothing.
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
					default:
						break;
				}
			}
		}
		/// <summary>Saves the data in the object to the database using Microsoft.ApplicationBlocks.Data.SqlHelper.</summary>
		protected void Save_SQL()
		{
			if (IsNewRow)
			{
				// Zero in GroupID or PriorityLevel is stored as NULL; FillRow turns NULL back into
				// zero, so zero means "not set" on both sides.
				using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_IssueClass] ([Description], [GroupID], [PriorityLevel]) values (@Description, @GroupID, @PriorityLevel);  select Scope_Identity() as IssueClassID;", new SqlParameter[] {new SqlParameter("@Description",this.Description), this.GroupID == 0 ? new SqlParameter("@GroupID",DBNull.Value) : new SqlParameter("@GroupID",this.GroupID), this.PriorityLevel == 0 ? new SqlParameter("@PriorityLevel",DBNull.Value) : new SqlParameter("@PriorityLevel",this.PriorityLevel)}))
				{
					// The batch returns one row holding the key from Scope_Identity, which covers
					// only this insert and its scope.
					reader.Read();
					// Scope_Identity comes back as a decimal, so it is parsed through its string
					// form instead of cast to int.
					this.IssueClassID = int.Parse(reader["IssueClassID"].ToString());
				}
				// From here on Save issues an update against the new key instead of inserting
				// again.
				IsNewRow = false;
				return;
			}
			// Updates match on IssueClassID; with no matching row nothing is written and no error
			// is raised.
			SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_IssueClass] set [Description]=@Description, [GroupID]=@GroupID, [PriorityLevel]=@PriorityLevel where [IssueClassID] = @IssueClassID", new SqlParameter[] {new SqlParameter("@Description",this.Description), this.GroupID == 0 ? new SqlParameter("@GroupID",DBNull.Value) : new SqlParameter("@GroupID",this.GroupID), this.PriorityLevel == 0 ? new SqlParameter("@PriorityLevel",DBNull.Value) : new SqlParameter("@PriorityLevel",this.PriorityLevel), new SqlParameter("@IssueClassID",this.IssueClassID)});
		}
		/// <summary>Saves the data in the object to the database using CoreLab's MySQL.NET.</summary>
		protected void Save_MySQLDirect()
		{
			MySqlConnection connection = null;
			MySqlCommand command = null;
			try
			{
				if (IsNewRow)
				{
					// New-row saves are serialized through a shared lock object, while updates
					// take no lock.
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						connection.Open();
						command = new MySqlCommand("insert into SmarterTicket_IssueClass (Description, GroupID, PriorityLevel) values (@Description, @GroupID, @PriorityLevel)",connection);
						command.CommandType = CommandType.Text;
						command.Parameters.Add("@Description",this.Description);
						if (this.GroupID == 0)
						{
							command.Parameters.Add("@GroupID",DBNull.Value);
						}
						else
						{
							command.Parameters.Add("@GroupID",this.GroupID);
						}
						if (this.PriorityLevel == 0)
						{
							command.Parameters.Add("@PriorityLevel",DBNull.Value);
						}
						else
						{
							command.Parameters.Add("@PriorityLevel",this.PriorityLevel);
						}
						command.ExecuteNonQuery();
						// InsertId is read on the same connection that ran the insert, while the
						// shared lock is still held, so the new key belongs to this row and not to
						// another save.
						IssueClassID = Convert.ToInt32(command.InsertId);
					}
					IsNewRow = false;
				}
				else
				{
					connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					connection.Open();
					command = new MySqlCommand("update SmarterTicket_IssueClass set Description=@Description, GroupID=@GroupID, PriorityLevel=@PriorityLevel where IssueClassID = @IssueClassID",connection);
					command.CommandType = CommandType.Text;
					command.Parameters.Add("@IssueClassID",this.IssueClassID);
					command.Parameters.Add("@Description",this.Description);
					if (this.GroupID == 0)
					{
						command.Parameters.Add("@GroupID",DBNull.Value);
					}
					else
					{
						command.Parameters.Add("@GroupID",this.GroupID);
					}
					if (this.PriorityLevel == 0)
					{
						command.Parameters.Add("@PriorityLevel",DBNull.Value);
					}
					else
					{
						command.Parameters.Add("@PriorityLevel",this.PriorityLevel);
					}
					command.ExecuteNonQuery();
				}
			}
			finally
			{
				// Cleanup runs even when Open or the insert throws, so a partly built connection
				// or command is always released.
				if (command != null)
				{
					command.Dispose();
				}
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
				}
			}
		}
		/// <summary>Loads data into this IssueClass from the database with the specified primary key.</summary>
		public void Load(int IssueClassID_in)
		{
			// An unrecognised database type returns without loading anything and without throwing.
			using (new DataLayerImpersonate())  
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Load_SQL(IssueClassID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(IssueClassID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(IssueClassID_in);
						break;
					default:
						break;
				}
			}
		}
		/// <summary>Loads data into this object from the database using Microsoft.ApplicationBlocks.Data.SqlHelper.</summary>
		protected void Load_SQL(int IssueClassID_in)
		{
			using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_IssueClass] where [IssueClassID] = @IssueClassID", new SqlParameter[] {new SqlParameter("@IssueClassID",IssueClassID_in)}))
			{
				// A missing key throws; Clear runs only after a row is found, so on failure the
				// object keeps its old values.
				if (!reader.Read()) throw new Exception("No record present in IssueClassBase.Load()");
				Clear();
				FillRow(reader);
			}
		}
		/// <summary>Loads data into this object from the database using CoreLab's MySQL.NET.</summary>
		protected void Load_MySQLDirect(int IssueClassID_in)
		{
			MySqlConnection connection = null;
			MySqlCommand command = null;
			MySqlDataReader reader = null;
			try
			{
				connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				connection.Open();
				command = new MySqlCommand("select * from SmarterTicket_IssueClass where IssueClassID = @IssueClassID",connection);
				command.CommandType = CommandType.Text;
				FillMySQLParams(command, new MySqlParameter("@IssueClassID",IssueClassID_in));
				reader = command.ExecuteReader();
				// Same rule as the SQL Server path: no row throws before anything in this object
				// changes.
				if ((reader == null) || (!reader.Read()))
				{
					throw new Exception("No record present in IssueClassBase.Load()");
				}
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
				if (command != null)
				{
					command.Dispose();
				}
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
				}
			}
		}
		/// <summary>Retrieves a IssueClass from the database with a specified primary key.</summary>
		static public IssueClass Get(int IssueClassID_in)
		{
			// Throws from Load when no row has this key; a null return does not happen here.
			IssueClass IssueClass_out = new IssueClass();
			IssueClass_out.Load(IssueClassID_in);
			return IssueClass_out;
		}
		/// <summary>Boolean flag signaling whether this object has not yet been stored in the database.</summary>
		protected bool IsNewRow = true;
		/// <summary>Automatically sets the data in this object from an IDataReader (like SqlDataReader for example). Requires for the reader to have fields with the same column names as this objects properties.</summary>
		public void FillRow(IDataReader reader)
		{
			object temp;
			// MySQL column types may differ from Int32 and String, so every column is converted
			// and a NULL becomes zero or an empty string.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				temp = reader["IssueClassID"];
				IssueClassID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
				temp = reader["Description"];
				Description = temp == DBNull.Value ? string.Empty : temp.ToString();
				temp = reader["GroupID"];
				GroupID = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
				temp = reader["PriorityLevel"];
				PriorityLevel = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
			}
			else
			{
				// The SQL Server path casts directly, so a NULL IssueClassID or Description throws
				// here; only GroupID and PriorityLevel may be NULL.
				this.IssueClassID = (int)reader["IssueClassID"];
				this.Description = (string)reader["Description"];
				temp = reader["GroupID"];
				this.GroupID = temp == DBNull.Value ? 0 : (int)temp;
				temp = reader["PriorityLevel"];
				this.PriorityLevel = temp == DBNull.Value ? 0 : (int)temp;
			}
			// A filled row counts as stored, so a later Save updates it instead of inserting.
			IsNewRow = false;
		}
		/// <summary>Retrieves fields from the database and returns them as IssueClass's.  Uses the query specified with SqlParameters</summary>
		public static IssueClass[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())  
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						return GetListFromQuery_SQL(query, new string[0], parameters);
					case DataLayerGenerator_DatabaseType.MSDE:
						return GetListFromQuery_SQL(query, new string[0], parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, new string[0], parameters);
					default:
						// Unknown database types fall back to the SQL Server path here, unlike
						// Save, Load and GetItemFromQuery, which do nothing.
						return GetListFromQuery_SQL(query, new string[0], parameters);
				}
			}
		}
		/// <summary>Retrieves fields with optional extra fields ("custom fields") from the database and returns them as IssueClasss. The SqlParameters are converted for MySQL.</summary>
		public static IssueClass[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList alData = new ArrayList();
			IssueClass O = null;
			// The query and SqlParameters are rewritten into MySQL form first; the command then
			// runs data.query, not the original text.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData data = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
			MySqlConnection connection = null;
			MySqlCommand command = null;
			MySqlDataReader reader = null;
			try
			{
				connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				connection.Open();
				command = new MySqlCommand(data.query,connection);
				command.CommandType = CommandType.Text;
				FillMySQLParams(command, data.parameters);
				reader = command.ExecuteReader();
				while (reader.Read())
				{
					O = new IssueClass();
					O.FillRow(reader);
					foreach (string extra in extras)
					{
					    // Each extra name must be a column in the query result, or the reader
					    // throws; matching is case-insensitive in the hashtable only.
					    O.htExtras[extra] = reader[extra];
					}
					alData.Add(O);
				}
			}
			finally
			{
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                if (command != null)
				{
					command.Dispose();
				}
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
				}
			}
            // An empty result set yields an empty array, never null.
            return (IssueClass[]) alData.ToArray(typeof(IssueClass));
		}
		/// <summary>Retrieves fields from the database and returns them as IssueClass's. Uses plain SQL Select syntax using SqlParameters.</summary>
		public static IssueClass[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
            ArrayList alData = new ArrayList();
            IssueClass O;

            using(SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))    
            { 
                while(reader.Read())
                {
                    O = new IssueClass();
                    O.FillRow(reader);
					foreach (string extra in extras)
					{
					    O.htExtras[extra] = reader[extra];
					}
                    alData.Add(O);
                }
            }

            // An empty result set yields an empty array, never null.
            return (IssueClass[]) alData.ToArray(typeof(IssueClass));
		}
		/// <summary>Retrieves fields with optional custom fields (extras) from the database and returns them as IssueClasses. Uses the query specified with SqlParameters.</summary>
		public static IssueClass[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())  
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						return GetListFromQuery_SQL(query, extras, parameters);
					case DataLayerGenerator_DatabaseType.MSDE:
						return GetListFromQuery_SQL(query, extras, parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, extras, parameters);
					default:
						return GetListFromQuery_SQL(query, extras, parameters);
				}
			}
		}
		/// <summary>Retrieves an instance of IssueClass from the database with a specified SQL Select query, returns null unless 
		/// the query returns exactly one record.</summary>
		public static IssueClass GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			IssueClass[] items = new IssueClass[0];
			using (new DataLayerImpersonate())  
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						items = GetListFromQuery_SQL(query, new string[0], parameters);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						items = GetListFromQuery_SQL(query, new string[0], parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						items = GetListFromQuery_MySQLDirect(query, new string[0], parameters);
						break;
					default:
						break;
				}
			}
			// Only a result of exactly one row is returned; zero rows, several rows, or an
			// unrecognised database type (items stays empty) all yield null rather than an
			// exception.
			if (items.Length != 1) return null;
			return items[0];
		}
		/// <summary>Generic collection of extra name-value pairs associated based on a custom query</summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();
        
		public int IssueClassID = 0;
		
		public string Description = string.Empty;
		
		public int GroupID = 0;
		
		public int PriorityLevel = 0;
		
	}
}
