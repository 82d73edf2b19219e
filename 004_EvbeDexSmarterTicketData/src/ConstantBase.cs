/*
 * Saves and loads rows of the SmarterTicket_Constants table through either SQL Server/MSDE or a
 * direct MySQL connection, picked at each call from DataLayerGenerator_Settings.type. The public
 * entry points open a DataLayerImpersonate scope and hand off to a backend-specific method, and
 * every read path maps each row into fields through FillRow. IsNewRow is the state that links
 * loading and saving: it stays true until an insert succeeds or a row is filled, and Save uses it
 * to choose between insert and update. List queries can also copy extra named columns into a
 * case-insensitive hashtable that GetCustomField reads.
 */
#pragma warning disable 1591

namespace EvbeDex.SmarterTicket.Data
{
	using System;
	using Microsoft.ApplicationBlocks.Data;
	using System.Data.SqlClient;
	using System.Data;
    using CoreLab.MySql;
    using System.Collections;
    using System.Collections.Specialized;
	
    ///<summary>
    /// This object represents the properties and methods of a Constant.
    ///</summary>
    	    public class ConstantBase
    {
	    		/// <summary>
	    		/// A public key value of zero, the same value that Clear and the NULL fallbacks in
	    		/// FillRow give PK.
	    		/// </summary>
	    		public static readonly int DBNOKEY = (int)0;
		
		/// <summary>
		/// Chooses insert or update in Save; it is true after construction and after Clear, and
		/// false after a successful insert or FillRow.
		/// </summary>
		protected bool IsNewRow = true;
		/// <summary>
		/// Case-insensitive keys, so a value stored under "VersionNote" is found by
		/// GetCustomField("versionnote").
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();
		public object GetCustomField(string fieldName)
		{
			// The Hashtable indexer returns null for a key that was never added.
			return htExtras[fieldName];
		}
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Add throws ArgumentException on a duplicate key, including one that differs only in
			// case; the list queries assign through the indexer instead, which overwrites.
			htExtras.Add(fieldName, fieldValue);
		}
		
		    		/// <summary>
		    		/// PK is sent explicitly in the insert statements, so a new row needs a PK the
		    		/// table does not already hold before Save is called.
		    		/// </summary>
		    		public int PK = (int)0;    		    		public int VersionNumber = (int)0;    		public string VersionDescription = string.Empty;
		    		/// <summary>
		    		/// Resets the fields to their defaults and marks the object as new, so the next
		    		/// Save inserts; htExtras is left as it is.
		    		/// </summary>
		    		public void Clear()
    		{
        		PK = 0;
        		VersionNumber = 0;
        		VersionDescription = string.Empty;
        		IsNewRow = true;
    		}
    		
	    				/// <summary>
	    				/// A null array adds nothing; otherwise parameters are added in array
	    				/// order.
	    				/// </summary>
	    				protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			if (ps != null)
                foreach (MySqlParameter m in ps)
                    cmd.Parameters.Add(m);
		}
	    
    		/// <summary>
    		/// A database type not matched by any case falls to default, which saves nothing,
    		/// throws nothing and leaves IsNewRow unchanged.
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
                    default:
                        break;
		        }
		    }
        }
	    
		protected void Save_SQL()
		{
		    if (IsNewRow)
		    {
			    using (SqlDataReader r = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_Constants] ([PK], [VersionNumber], [VersionDescription]) values (@PK, @VersionNumber, @VersionDescription)", 
					new SqlParameter("@PK", PK),
					new SqlParameter("@VersionNumber", VersionNumber),
					new SqlParameter("@VersionDescription", VersionDescription)))
			    {
			        // The insert runs through ExecuteReader, and the single Read only advances the
			        // reader before it is disposed.
			        r.Read();
			    }
			    
				// Reached only if the insert did not throw, so a failed insert leaves IsNewRow
				// true and a retry inserts again.
				IsNewRow = false;
		    }
		    else
		    {
				// The update matches on PK; if no row has that PK, nothing changes and no error is
				// raised.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_Constants] set [VersionNumber]=@VersionNumber, [VersionDescription]=@VersionDescription where [PK] = @PK", 
					new SqlParameter("@PK", PK),
					new SqlParameter("@VersionNumber", VersionNumber),
					new SqlParameter("@VersionDescription", VersionDescription));
			}
		}
		
		protected void Save_MySQLDirect()
		{
		    MySqlConnection d = null;
		    MySqlCommand cmd = null;
		    try
		    {
		        if (IsNewRow)
		        {
					// Locking on the shared ensureNoOtherSaves object makes inserts that go
					// through this lock run one at a time within the process; updates do not take
					// the lock.
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
			            d = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
			            d.Open();
			            
			            cmd = new MySqlCommand("insert into SmarterTicket_Constants (PK, VersionNumber, VersionDescription) values (@PK, @VersionNumber, @VersionDescription)", d);
			            cmd.CommandType = CommandType.Text;
			            
			    		    
						    cmd.Parameters.Add("@PK", PK);
				    
						    cmd.Parameters.Add("@VersionNumber", VersionNumber);
				    
						    cmd.Parameters.Add("@VersionDescription", VersionDescription);
				    
				    
				    
			            cmd.ExecuteNonQuery();
					}
					
					// Set after the lock is released, and only when ExecuteNonQuery returned
					// without throwing.
					IsNewRow = false;
		        }
		        else
		        {
		            d = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
		            d.Open();
		            
		            cmd = new MySqlCommand("update SmarterTicket_Constants set VersionNumber=@VersionNumber, VersionDescription=@VersionDescription where PK = @PK", d);
		            cmd.CommandType = CommandType.Text;
		            
		            
				    cmd.Parameters.Add("@PK", PK);
		    
				    cmd.Parameters.Add("@VersionNumber", VersionNumber);
		    
				    cmd.Parameters.Add("@VersionDescription", VersionDescription);
		    
		    
		            
		            cmd.ExecuteNonQuery();
		        }
		    }
		    finally
		    {
		        // Runs on success and on exception: the command is disposed first, then the
		        // connection is closed and disposed.
		        if (cmd != null)
		            cmd.Dispose();
		            
		        if (d != null)
		        {
		            d.Close();
		            d.Dispose();
		        }
		    }
		}
		
		/// <summary>
		/// As in Save, an unmatched database type does nothing here and leaves the current field
		/// values in place.
		/// </summary>
		public void Load(int PK_in)
		{
		    using (new DataLayerImpersonate())
		    {
		        switch (DataLayerGenerator_Settings.type)
		        {
		            case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
		                Load_SQL(PK_in);
		                break;
		            case DataLayerGenerator_DatabaseType.MSDE:
		                Load_SQL(PK_in);
		                break;
		            case DataLayerGenerator_DatabaseType.MySQLDirect:
		                Load_MySQLDirect(PK_in);
		                break;
                    default:
                        break;
		        }
		    }
        }
        
        protected void Load_SQL(int PK_in)
        {
		    string DBSTRING = DataLayerGenerator_Settings.DBSTRING;
		    CommandType cmdType = CommandType.Text;
		    string query = "select * from [dbo].[SmarterTicket_Constants] where [PK] = @PK";
		    using (SqlDataReader reader 
						    = SqlHelper.ExecuteReader(DBSTRING, cmdType, query, 
                            new SqlParameter("@PK", PK_in)))
            {
                // A missing row throws before Clear runs, so the object keeps its previous values
                // when the load fails.
                if (!reader.Read())
                    throw new Exception("No record present in ConstantBase.Load()");
                    
                // Clear comes before FillRow, and FillRow then sets IsNewRow to false, so a loaded
                // object updates on its next Save.
                Clear();
                FillRow(reader);
                return;
            } // using reader
        }
        
        protected void Load_MySQLDirect(int PK_in)
        {
            MySqlConnection cnn = null;
            MySqlCommand cmd = null;
            MySqlDataReader reader = null;
            try
            {
                cnn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                cnn.Open();
                cmd = new MySqlCommand("select * from SmarterTicket_Constants where PK = @PK", cnn);
                cmd.CommandType = CommandType.Text;
                FillMySQLParams(cmd, 
                        new MySqlParameter("@PK", PK_in));
                reader = cmd.ExecuteReader();
                
                // Same rule as the SQL path: no row means an exception, thrown before any field is
                // touched.
                if (reader == null || !reader.Read())
                    throw new Exception("No record present in ConstantBase.Load()");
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
                
                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
            }
        }

        ///<summary>
        /// This method returns an instance of the type Constant.
        /// If no rows correspond to the provided primary key, an exception is thrown.
        ///</summary>
	    		public static Constant Get(int PK_in)
		{
		    // Any exception from Load, including the no-record exception, reaches the caller, and
		    // no partly filled object is returned.
		    Constant temp = new Constant();
		    temp.Load(PK_in);
		    return temp;
		}
		
		public void FillRow(IDataReader reader)
		{
		    // The MySQL branch converts values and maps NULL to defaults: a NULL VersionNumber
		    // becomes 0 and a NULL VersionDescription becomes an empty string.
		    if (DataLayerGenerator_Settings.IsMySQLDirect)
		    {
		        object temp = reader["PK"];
				// Convert.ToInt32 accepts any numeric type the provider returns, so a long value
				// of 42 becomes 42.
				PK = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
					        
		        temp = reader["VersionNumber"];
				VersionNumber = temp == DBNull.Value ? 0 : Convert.ToInt32(temp);
					        
		        temp = reader["VersionDescription"];
				VersionDescription = temp == DBNull.Value ? string.Empty : temp.ToString();
					        
		    }
		    else
		    {
			    			    // This branch casts directly, so a NULL column (DBNull) makes the
			    			    // cast throw InvalidCastException.
			    			    PK = (int)reader["PK"];			    			    VersionNumber = (int)reader["VersionNumber"];			    VersionDescription = (string)reader["VersionDescription"];			    		    }
		    
		    // Marks the filled object as existing in the table, so Save issues an update.
		    IsNewRow = false;
		}

		public static Constant[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
		    Constant[] result;
		    using (new DataLayerImpersonate())
		    {
		        switch (DataLayerGenerator_Settings.type)
		        {
		            case DataLayerGenerator_DatabaseType.MySQLDirect:
		                result = GetListFromQuery_MySQLDirect(query, new string[] { }, parameters);
		                break;
		            default:
		                // Unlike Save and Load, every type other than MySQLDirect, including an
		                // unknown one, takes the SQL Server path here.
		                result = GetListFromQuery_SQL(query, new string[] { }, parameters);
		                break;
		        }
		    } // using impersonate user
		    return result;
		}

		/// <summary>
		/// Runs the caller's text query and builds one Constant per row; with no rows the result is
		/// an empty array, not null.
		/// </summary>
		public static Constant[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList result = new ArrayList();
			Constant temp = null;
			using (SqlDataReader reader 
						= SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, 
							parameters)) 
			{
				while(reader.Read()) 
				{
					temp = new Constant();
					temp.FillRow(reader);
					foreach (string s in extras)
					    temp.htExtras[s] = reader[s];
					result.Add(temp);
				}
			}
			
	        return (Constant[])result.ToArray(typeof(Constant));
		}
		
		public static Constant[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
		    ArrayList result = new ArrayList();
		    Constant temp = null;
			// The query and SqlParameters are passed to ConvertParametersToMySQLDirect, and its
			// returned query and parameters are what the MySQL command actually runs.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData d = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
            MySqlConnection cnn = null;
            MySqlCommand cmd = null;
            MySqlDataReader reader = null;
            try
            {
                cnn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                cnn.Open();
                    
                cmd = new MySqlCommand(d.query, cnn);
                cmd.CommandType = CommandType.Text;
                    
                FillMySQLParams(cmd, d.parameters);
                reader = cmd.ExecuteReader();
                while(reader.Read()) 
                {
					temp = new Constant();
					temp.FillRow(reader);
					foreach (string s in extras)
					    temp.htExtras[s] = reader[s];
					result.Add(temp);
				}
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

                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
            }
			
	        return (Constant[])result.ToArray(typeof(Constant));
		}

        /// <summary>
        /// Uses the same dispatch as GetListFromQuery, but passes the caller's extras so those
        /// columns are stored on each result for GetCustomField.
        /// </summary>
        public static Constant[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
		    Constant[] result;
		    using (new DataLayerImpersonate())
		    {
		        switch (DataLayerGenerator_Settings.type)
		        {
		            case DataLayerGenerator_DatabaseType.MySQLDirect:
		                result = GetListFromQuery_MySQLDirect(query, extras, parameters);
		                break;
		            default:
		                result = GetListFromQuery_SQL(query, extras, parameters);
		                break;
		        }
		    } // using impersonate user
		    return result;
		}
		
		public static Constant GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starting with an empty array means an unmatched database type reaches the length
			// check with zero items and returns null.
			Constant[] items = new Constant[]{};
			using (new DataLayerImpersonate())
			{
			    switch (DataLayerGenerator_Settings.type)
			    {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
                        items = GetListFromQuery_SQL(query, new string[]{}, parameters);
                        break;
                    case DataLayerGenerator_DatabaseType.MSDE:
                        items = GetListFromQuery_SQL(query, new string[]{}, parameters);
                        break;
                    case DataLayerGenerator_DatabaseType.MySQLDirect:
                        items = GetListFromQuery_MySQLDirect(query, new string[]{}, parameters);
                        break;
                    default:
                        break;
                }
            }
                        
            // Returns an item only for exactly one match; a query that matches two rows returns
            // null rather than the first row.
            if (items.Length != 1)
                return null;
            else
                return items[0];
		}
		
		    }
    
    #pragma warning restore 1591
}
