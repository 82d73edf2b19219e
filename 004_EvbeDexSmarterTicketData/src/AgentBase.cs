/*
 * Maps one row of the SmarterTicket_Agent table onto public fields, and reads and writes that row
 * on SQL Server (also MSDE) or on MySQL through the CoreLab provider. The branch is chosen at run
 * time from DataLayerGenerator_Settings.type. Save picks insert or update from IsNewRow, which
 * starts true, is reset by Clear, and turns false after a successful insert or any FillRow. Load,
 * Get and the query helpers all end in FillRow, which reads columns by name. The public entry
 * points run their database work inside a DataLayerImpersonate scope. The query helpers can also
 * copy extra result columns into a case-insensitive hashtable that GetCustomField reads.
 */
namespace EvbeDex.SmarterTicket.Data
{
    using System;
    using System.Data;
	using System.Data.SqlClient;
    using System.Collections;
    using System.Collections.Specialized;
	using CoreLab.MySql;
    using Microsoft.ApplicationBlocks.Data;
	
	/// <summary>
	/// Holds one agent's column values in memory, and the state IsNewRow and htExtras that decide
	/// how the row is saved and which extra query columns are kept.
	/// </summary>
	public class AgentBase
	{
		// A value we use for "none"
		public static readonly int DBNOKEY = 0;
		
        /// <summary>
        /// Decides between insert and update in Save. It is true on construction and after Clear,
        /// and false after FillRow or a successful insert, so loading then saving updates the row
        /// instead of inserting a copy.
        /// </summary>
        protected bool IsNewRow = true;
		/// <summary>
		/// Keys match without regard to case, so "Rank" and "rank" are the same entry. The query
		/// helpers fill it with raw reader values, which can include DBNull.Value.
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();
		
		#region DataBase column mapped Fields
		/// <summary>
		/// Stays 0 until an insert assigns the new identity or FillRow reads it. The update
		/// statements use it in their where clause, so it must be set before saving an existing
		/// row.
		/// </summary>
		public int AgentID = 0;
		public bool IsAdministrator = false;
		public string UserName = string.Empty;
		public string Password = string.Empty;
		public string RealName = string.Empty;
		public string Signature = string.Empty;
		public string AlertAddress = string.Empty;
		public bool ShowSidebarHelp = false;
		public int RefreshRate_minutes = 0;
		public bool WebActive = false;
		public bool IsPrimaryAdmin = false;
		public bool IsDeleted = false;
		/// <summary>
		/// DateTime.MinValue means no date. Both Save paths write NULL for it, and FillRow turns
		/// NULL back into MinValue, so an unset date keeps the same value after a save and reload.
		/// </summary>
		public DateTime DeletionDate = DateTime.MinValue;
		public DateTime LastActive = DateTime.MinValue;
		public bool SignatureIsHtml = false;
		public bool MonitorEnabled = false;
		public string MonitorEmailAddress = string.Empty;
		/// <summary>
		/// An empty string is written as NULL and NULL is read back as an empty string. By
		/// contrast, MonitorEmailAddress is written exactly as it is.
		/// </summary>
		public string ForwardingAddress = string.Empty;
		public bool ForwardingEnabled = false;
		public bool IsLDAPAuthenticated = false;
		/// <summary>
		/// Uses the same mapping as ForwardingAddress: an empty string is stored as NULL, and NULL
		/// is read back as an empty string.
		/// </summary>
		public string LDAPDomain = string.Empty;
        #endregion DataBase column mapped Fields

        /// <summary>
        /// Custom fields may be added to this object, and they are stored in a hashtable.
        /// This class will populate the hashtable if you do a 
        /// GetListFromQueryWithCustomFields.
        /// </summary>
		public object GetCustomField(string fieldName) 
		{
			// A Hashtable indexer returns null for a missing key. A missing field therefore gives
			// null, while a column that was present but NULL gives DBNull.Value.
			return htExtras[fieldName];
		}

        /// <summary>
        /// Hashtable.Add throws ArgumentException if the key already exists, and the comparison
        /// ignores case, so adding "rank" after "Rank" fails. The query helpers assign through the
        /// indexer instead, which overwrites.
        /// </summary>
        public void AddCustomField(string fieldName, object fieldValue)
        {
            htExtras.Add(fieldName, fieldValue);
        }

		// Clear out the object to default settings so it can be re-used
		public void Clear()
		{
			// htExtras is not emptied here, so custom fields from an earlier query survive a
			// Clear. Setting IsNewRow to true at the end makes the next Save an insert.
			AgentID = 0;
			IsAdministrator = false;
			UserName = string.Empty;
			Password = string.Empty;
			RealName = string.Empty;
			Signature = string.Empty;
			AlertAddress = string.Empty;
			ShowSidebarHelp = false;
			RefreshRate_minutes = 0;
			WebActive = false;
			IsPrimaryAdmin = false;
			IsDeleted = false;
			DeletionDate = DateTime.MinValue;
			LastActive = DateTime.MinValue;
			SignatureIsHtml = false;
			MonitorEnabled = false;
			MonitorEmailAddress = string.Empty;
			ForwardingAddress = string.Empty;
			ForwardingEnabled = false;
			IsLDAPAuthenticated = false;
			LDAPDomain = string.Empty;
            IsNewRow = true;
		}



        /// <summary>
        /// A null params array is allowed and adds nothing. Otherwise each parameter is appended in
        /// the given order to the command's collection.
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
		/// SQL Server and MSDE share the same path. If the configured type matches none of the
		/// cases, nothing is written and no error is raised.
		/// </summary>
		public void Save() 
		{
			// Disposing the impersonation object at the end of the using block ends the scope even
			// if the save throws.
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
        /// Takes the insert or update branch from IsNewRow, and sends each value as a named
        /// parameter instead of building it into the SQL text.
        /// </summary>
        protected void Save_SQL()
		{
			if (IsNewRow)
			{
				// The insert and select Scope_Identity() run as one batch, so the new key comes
				// back as a one-row result on the same connection and scope.
				using (SqlDataReader _reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, 
				"insert into [dbo].[SmarterTicket_Agent] ([IsAdministrator], [UserName], [Password], [RealName], [Signature], [AlertAddress], [ShowSidebarHelp], [RefreshRate_minutes], [WebActive], [IsPrimaryAdmin], [IsDeleted], [DeletionDate], [LastActive], [SignatureIsHtml], [MonitorEnabled], [MonitorEmailAddress], [ForwardingAddress], [ForwardingEnabled], [IsLDAPAuthenticated], [LDAPDomain]) values (@IsAdministrator, @UserName, @Password, @RealName, @Signature, @AlertAddress, @ShowSidebarHelp, @RefreshRate_minutes, @WebActive, @IsPrimaryAdmin, @IsDeleted, @DeletionDate, @LastActive, @SignatureIsHtml, @MonitorEnabled, @MonitorEmailAddress, @ForwardingAddress, @ForwardingEnabled, @IsLDAPAuthenticated, @LDAPDomain);  select Scope_Identity() as AgentID;",
				new SqlParameter("@IsAdministrator", IsAdministrator),
				new SqlParameter("@UserName", UserName),
				new SqlParameter("@Password", Password),
				new SqlParameter("@RealName", RealName),
				new SqlParameter("@Signature", Signature),
				new SqlParameter("@AlertAddress", AlertAddress),
				new SqlParameter("@ShowSidebarHelp", ShowSidebarHelp),
				new SqlParameter("@RefreshRate_minutes", RefreshRate_minutes),
				new SqlParameter("@WebActive", WebActive),
				new SqlParameter("@IsPrimaryAdmin", IsPrimaryAdmin),
				new SqlParameter("@IsDeleted", IsDeleted),
				(DeletionDate == DateTime.MinValue) ? new SqlParameter("@DeletionDate", DBNull.Value) : new SqlParameter("@DeletionDate", DeletionDate),
				(LastActive == DateTime.MinValue) ? new SqlParameter("@LastActive", DBNull.Value) : new SqlParameter("@LastActive", LastActive),
				new SqlParameter("@SignatureIsHtml", SignatureIsHtml),
				new SqlParameter("@MonitorEnabled", MonitorEnabled),
				new SqlParameter("@MonitorEmailAddress", MonitorEmailAddress),
				(ForwardingAddress.Length == 0) ? new SqlParameter("@ForwardingAddress", DBNull.Value) : new SqlParameter("@ForwardingAddress", ForwardingAddress),
				new SqlParameter("@ForwardingEnabled", ForwardingEnabled),
				new SqlParameter("@IsLDAPAuthenticated", IsLDAPAuthenticated),
				(LDAPDomain.Length == 0) ? new SqlParameter("@LDAPDomain", DBNull.Value) : new SqlParameter("@LDAPDomain", LDAPDomain)))
				{
					// Moves onto the single row returned by the select. SCOPE_IDENTITY returns a
					// numeric value, so it is turned into text and parsed: for example 42 becomes
					// "42" and then the int 42.
					_reader.Read();
					AgentID = int.Parse(_reader["AgentID"].ToString());
				}
				// Set only after the key has been read. If the insert throws, IsNewRow stays true
				// and a retry inserts again.
				IsNewRow = false;
			}
			else
			{
				// Updates every mapped column where AgentID matches. The affected-row count is
				// discarded, so an AgentID with no matching row changes nothing and raises no
				// error.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_Agent] set [IsAdministrator]=@IsAdministrator, [UserName]=@UserName, [Password]=@Password, [RealName]=@RealName, [Signature]=@Signature, [AlertAddress]=@AlertAddress, [ShowSidebarHelp]=@ShowSidebarHelp, [RefreshRate_minutes]=@RefreshRate_minutes, [WebActive]=@WebActive, [IsPrimaryAdmin]=@IsPrimaryAdmin, [IsDeleted]=@IsDeleted, [DeletionDate]=@DeletionDate, [LastActive]=@LastActive, [SignatureIsHtml]=@SignatureIsHtml, [MonitorEnabled]=@MonitorEnabled, [MonitorEmailAddress]=@MonitorEmailAddress, [ForwardingAddress]=@ForwardingAddress, [ForwardingEnabled]=@ForwardingEnabled, [IsLDAPAuthenticated]=@IsLDAPAuthenticated, [LDAPDomain]=@LDAPDomain where [AgentID] = @AgentID", 
				new SqlParameter("@IsAdministrator", IsAdministrator),
				new SqlParameter("@UserName", UserName),
				new SqlParameter("@Password", Password),
				new SqlParameter("@RealName", RealName),
				new SqlParameter("@Signature", Signature),
				new SqlParameter("@AlertAddress", AlertAddress),
				new SqlParameter("@ShowSidebarHelp", ShowSidebarHelp),
				new SqlParameter("@RefreshRate_minutes", RefreshRate_minutes),
				new SqlParameter("@WebActive", WebActive),
				new SqlParameter("@IsPrimaryAdmin", IsPrimaryAdmin),
				new SqlParameter("@IsDeleted", IsDeleted),
				(DeletionDate == DateTime.MinValue) ? new SqlParameter("@DeletionDate", DBNull.Value) : new SqlParameter("@DeletionDate", DeletionDate),
				(LastActive == DateTime.MinValue) ? new SqlParameter("@LastActive", DBNull.Value) : new SqlParameter("@LastActive", LastActive),
				new SqlParameter("@SignatureIsHtml", SignatureIsHtml),
				new SqlParameter("@MonitorEnabled", MonitorEnabled),
				new SqlParameter("@MonitorEmailAddress", MonitorEmailAddress),
				(ForwardingAddress.Length == 0) ? new SqlParameter("@ForwardingAddress", DBNull.Value) : new SqlParameter("@ForwardingAddress", ForwardingAddress),
				new SqlParameter("@ForwardingEnabled", ForwardingEnabled),
				new SqlParameter("@IsLDAPAuthenticated", IsLDAPAuthenticated),
				(LDAPDomain.Length == 0) ? new SqlParameter("@LDAPDomain", DBNull.Value) : new SqlParameter("@LDAPDomain", LDAPDomain),
				new SqlParameter("@AgentID", AgentID));
			}
		}

        /// <summary>
        /// Uses the same insert or update choice as Save_SQL. It opens its own connection each time
        /// and releases the command and connection in the finally block.
        /// </summary>
        protected void Save_MySQLDirect()
        {
            MySqlConnection conn = null;
            MySqlCommand cmd = null;
            try
            {
                if (IsNewRow)
                {
                    // We must ensure our last_insert_id is valid, so we have to lock.
                    lock (DataLayerGenerator_Settings.ensureNoOtherSaves)
                    {
                        conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                        conn.Open();
                        cmd = new MySqlCommand("insert into SmarterTicket_Agent (IsAdministrator, UserName, Password, RealName, Signature, AlertAddress, ShowSidebarHelp, RefreshRate_minutes, WebActive, IsPrimaryAdmin, IsDeleted, DeletionDate, LastActive, SignatureIsHtml, MonitorEnabled, MonitorEmailAddress, ForwardingAddress, ForwardingEnabled, IsLDAPAuthenticated, LDAPDomain) values (@IsAdministrator, @UserName, @Password, @RealName, @Signature, @AlertAddress, @ShowSidebarHelp, @RefreshRate_minutes, @WebActive, @IsPrimaryAdmin, @IsDeleted, @DeletionDate, @LastActive, @SignatureIsHtml, @MonitorEnabled, @MonitorEmailAddress, @ForwardingAddress, @ForwardingEnabled, @IsLDAPAuthenticated, @LDAPDomain)", conn);
                        cmd.CommandType = CommandType.Text;
                        // Booleans are sent as the integers 1 and 0, not as bool values. FillRow
                        // reads them back with Convert.ToBoolean.
                        cmd.Parameters.Add("@IsAdministrator", this.IsAdministrator ? 1 : 0);
                        cmd.Parameters.Add("@UserName", this.UserName);
                        cmd.Parameters.Add("@Password", this.Password);
                        cmd.Parameters.Add("@RealName", this.RealName);
                        cmd.Parameters.Add("@Signature", this.Signature);
                        cmd.Parameters.Add("@AlertAddress", this.AlertAddress);
                        cmd.Parameters.Add("@ShowSidebarHelp", this.ShowSidebarHelp ? 1 : 0);
                        cmd.Parameters.Add("@RefreshRate_minutes", this.RefreshRate_minutes);
                        cmd.Parameters.Add("@WebActive", this.WebActive ? 1 : 0);
                        cmd.Parameters.Add("@IsPrimaryAdmin", this.IsPrimaryAdmin ? 1 : 0);
                        cmd.Parameters.Add("@IsDeleted", this.IsDeleted ? 1 : 0);
                        if (DeletionDate == DateTime.MinValue)
                        {
                            cmd.Parameters.Add("@DeletionDate", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.Add("@DeletionDate", DeletionDate);
                        }
                        if (LastActive == DateTime.MinValue)
                        {
                            cmd.Parameters.Add("@LastActive", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.Add("@LastActive", LastActive);
                        }
                        cmd.Parameters.Add("@SignatureIsHtml", this.SignatureIsHtml ? 1 : 0);
                        cmd.Parameters.Add("@MonitorEnabled", this.MonitorEnabled ? 1 : 0);
                        cmd.Parameters.Add("@MonitorEmailAddress", this.MonitorEmailAddress);
                        if (ForwardingAddress.Length == 0)
                        {
                            cmd.Parameters.Add("@ForwardingAddress", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.Add("@ForwardingAddress", ForwardingAddress);
                        }
                        cmd.Parameters.Add("@ForwardingEnabled", this.ForwardingEnabled ? 1 : 0);
                        cmd.Parameters.Add("@IsLDAPAuthenticated", this.IsLDAPAuthenticated ? 1 : 0);
                        if (LDAPDomain.Length == 0)
                        {
                            cmd.Parameters.Add("@LDAPDomain", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.Add("@LDAPDomain", LDAPDomain);
                        }
                        cmd.ExecuteNonQuery();
                        // InsertId is read from the same command, inside the lock. Convert.ToInt32
                        // throws OverflowException if the id is larger than int.MaxValue.
                        this.AgentID = Convert.ToInt32(cmd.InsertId);
                    }
                    // Cleared only after AgentID is assigned. If anything above throws, the object
                    // still counts as new.
                    IsNewRow = false;
                }
                else
                {

                   conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                   conn.Open();
                   cmd = new MySqlCommand("update SmarterTicket_Agent set IsAdministrator=@IsAdministrator, UserName=@UserName, Password=@Password, RealName=@RealName, Signature=@Signature, AlertAddress=@AlertAddress, ShowSidebarHelp=@ShowSidebarHelp, RefreshRate_minutes=@RefreshRate_minutes, WebActive=@WebActive, IsPrimaryAdmin=@IsPrimaryAdmin, IsDeleted=@IsDeleted, DeletionDate=@DeletionDate, LastActive=@LastActive, SignatureIsHtml=@SignatureIsHtml, MonitorEnabled=@MonitorEnabled, MonitorEmailAddress=@MonitorEmailAddress, ForwardingAddress=@ForwardingAddress, ForwardingEnabled=@ForwardingEnabled, IsLDAPAuthenticated=@IsLDAPAuthenticated, LDAPDomain=@LDAPDomain where AgentID = @AgentID", conn);
                   cmd.CommandType = CommandType.Text;
                   // The parameters are named, so adding @AgentID first has no effect on how they
                   // bind to the statement.
                   cmd.Parameters.Add("@AgentID", this.AgentID);
                   cmd.Parameters.Add("@IsAdministrator", this.IsAdministrator ? 1 : 0);
                   cmd.Parameters.Add("@UserName", this.UserName);
                   cmd.Parameters.Add("@Password", this.Password);
                   cmd.Parameters.Add("@RealName", this.RealName);
                   cmd.Parameters.Add("@Signature", this.Signature);
                   cmd.Parameters.Add("@AlertAddress", this.AlertAddress);
                   cmd.Parameters.Add("@ShowSidebarHelp", this.ShowSidebarHelp ? 1 : 0);
                   cmd.Parameters.Add("@RefreshRate_minutes", this.RefreshRate_minutes);
                   cmd.Parameters.Add("@WebActive", this.WebActive ? 1 : 0);
                   cmd.Parameters.Add("@IsPrimaryAdmin", this.IsPrimaryAdmin ? 1 : 0);
                   cmd.Parameters.Add("@IsDeleted", this.IsDeleted ? 1 : 0);
                   if (DeletionDate == DateTime.MinValue)
                   {
                       cmd.Parameters.Add("@DeletionDate", DBNull.Value);
                   }
                   else
                   {
                       cmd.Parameters.Add("@DeletionDate", DeletionDate);
                   }
                   if (LastActive == DateTime.MinValue)
                   {
                       cmd.Parameters.Add("@LastActive", DBNull.Value);
                   }
                   else
                   {
                       cmd.Parameters.Add("@LastActive", LastActive);
                   }
                   cmd.Parameters.Add("@SignatureIsHtml", this.SignatureIsHtml ? 1 : 0);
                   cmd.Parameters.Add("@MonitorEnabled", this.MonitorEnabled ? 1 : 0);
                   cmd.Parameters.Add("@MonitorEmailAddress", this.MonitorEmailAddress);
                   if (ForwardingAddress.Length == 0)
                   {
                       cmd.Parameters.Add("@ForwardingAddress", DBNull.Value);
                   }
                   else
                   {
                       cmd.Parameters.Add("@ForwardingAddress", ForwardingAddress);
                   }
                   cmd.Parameters.Add("@ForwardingEnabled", this.ForwardingEnabled ? 1 : 0);
                   cmd.Parameters.Add("@IsLDAPAuthenticated", this.IsLDAPAuthenticated ? 1 : 0);
                   if (LDAPDomain.Length == 0)
                   {
                       cmd.Parameters.Add("@LDAPDomain", DBNull.Value);
                   }
                   else
                   {
                       cmd.Parameters.Add("@LDAPDomain", LDAPDomain);
                   }
                   // As in Save_SQL, the affected-row count is not checked.
                   cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                // Runs on success and on failure alike. It releases the command and then the
                // connection, and each null check covers a failure before that object was created.
                if (cmd != null) cmd.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

		/// <summary>
		/// Dispatches like Save does. An unmatched database type leaves the object unchanged and
		/// raises no error.
		/// </summary>
		public void Load(int AgentID_in) 
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: 
						Load_SQL(AgentID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(AgentID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(AgentID_in);
						break;
				}
			}
		}

        /// <summary>
        /// Fetches all columns of the row with the given key. A missing row throws instead of
        /// returning an empty object.
        /// </summary>
        protected void Load_SQL(int AgentID_in)
		{
			using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_Agent] where [AgentID] = @AgentID", new SqlParameter("@AgentID", AgentID_in)))
			{
				// The throw comes before Clear, so a missing key leaves the current field values
				// as they were.
				if (!reader.Read()) throw new Exception("No record present in AgentBase.Load()");
				// Clear sets IsNewRow to true, and FillRow then sets it back to false. The row
				// ends up loaded and marked as existing.
				Clear();
        		FillRow(reader);
			}
		}

        /// <summary>
        /// Uses the same logic as Load_SQL, but with a hand-managed connection, command and reader
        /// that are all released in finally.
        /// </summary>
        protected void Load_MySQLDirect(int AgentID_in)
		{
            MySqlConnection conn = null;
            MySqlCommand cmd = null;
            MySqlDataReader reader = null;
            try
            {
                conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                conn.Open();
                cmd = new MySqlCommand("select * from SmarterTicket_Agent where AgentID = @AgentID", conn);
                cmd.CommandType = CommandType.Text;
                // The key goes in as a parameter through the shared helper, not as part of the SQL
                // text.
                FillMySQLParams(cmd, new MySqlParameter("@AgentID", AgentID_in));
                reader = cmd.ExecuteReader();
                // The null check guards the reader. If no row comes back, the else branch throws
                // the same message as Load_SQL.
                if ((reader != null) && (reader.Read()))
                {
                    Clear();
                    FillRow(reader);
                }
                else
                {
                    throw new Exception("No record present in AgentBase.Load()");
                }
            }
            finally
            {
                // Closes the reader first, then the command, then the connection, because the
                // reader depends on the open connection.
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
		/// Creates a new Agent and loads it. Any exception from Load, such as a missing row,
		/// reaches the caller, and no object is returned.
		/// </summary>
		public static Agent Get(int AgentID_in)
		{
			Agent _object = new Agent();
			_object.Load(AgentID_in);
			return _object;
		}

        /// <summary>
        /// The MySQL branch handles NULL in every column and goes through Convert, so integer
        /// widths and 0/1 flags from the provider are accepted. The SQL Server branch casts
        /// directly and expects every column to be non-NULL except the two dates, ForwardingAddress
        /// and LDAPDomain.
        /// </summary>
        public void FillRow(IDataReader reader)
        {
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                object val = reader["AgentID"];
                // Convert.ToInt32 accepts whatever integer type the MySQL provider returns, such
                // as a long, as long as the value fits.
                AgentID = ((val == DBNull.Value) ? 0 : Convert.ToInt32(val));
                val = reader["IsAdministrator"];
                // The && short-circuits: DBNull gives false without calling Convert, 1 gives true
                // and 0 gives false.
                IsAdministrator = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["UserName"];
                UserName = ((val == DBNull.Value) ? "" : val.ToString());
                val = reader["Password"];
                Password = ((val == DBNull.Value) ? "" : val.ToString());
                val = reader["RealName"];
                RealName = ((val == DBNull.Value) ? "" : val.ToString());
                val = reader["Signature"];
                Signature = ((val == DBNull.Value) ? "" : val.ToString());
                val = reader["AlertAddress"];
                AlertAddress = ((val == DBNull.Value) ? "" : val.ToString());
                val = reader["ShowSidebarHelp"];
                ShowSidebarHelp = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["RefreshRate_minutes"];
                RefreshRate_minutes = ((val == DBNull.Value) ? 0 : Convert.ToInt32(val));
                val = reader["WebActive"];
                WebActive = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["IsPrimaryAdmin"];
                IsPrimaryAdmin = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["IsDeleted"];
                IsDeleted = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["DeletionDate"];
                // The direct cast needs the provider to return a DateTime. NULL becomes MinValue,
                // which is the value Save writes back as NULL.
                DeletionDate = ((val == DBNull.Value) ? DateTime.MinValue : (DateTime)val);
                val = reader["LastActive"];
                LastActive = ((val == DBNull.Value) ? DateTime.MinValue : (DateTime)val);
                val = reader["SignatureIsHtml"];
                SignatureIsHtml = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["MonitorEnabled"];
                MonitorEnabled = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["MonitorEmailAddress"];
                MonitorEmailAddress = ((val == DBNull.Value) ? "" : val.ToString());
                val = reader["ForwardingAddress"];
                ForwardingAddress = ((val == DBNull.Value) ? "" : val.ToString());
                val = reader["ForwardingEnabled"];
                ForwardingEnabled = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["IsLDAPAuthenticated"];
                IsLDAPAuthenticated = ((val != DBNull.Value) && (Convert.ToBoolean(val)));
                val = reader["LDAPDomain"];
                LDAPDomain = ((val == DBNull.Value) ? "" : val.ToString());
            }
            else
            {
                // Direct casts throw InvalidCastException if a column holds DBNull or another
                // type, for example a NULL UserName.
                AgentID = (int)reader["AgentID"];
                IsAdministrator = Convert.ToBoolean(reader["IsAdministrator"]);
                UserName = (string)reader["UserName"];
                Password = (string)reader["Password"];
                RealName = (string)reader["RealName"];
                Signature = (string)reader["Signature"];
                AlertAddress = (string)reader["AlertAddress"];
                ShowSidebarHelp = Convert.ToBoolean(reader["ShowSidebarHelp"]);
                RefreshRate_minutes = (int)reader["RefreshRate_minutes"];
                WebActive = Convert.ToBoolean(reader["WebActive"]);
                IsPrimaryAdmin = Convert.ToBoolean(reader["IsPrimaryAdmin"]);
                IsDeleted = Convert.ToBoolean(reader["IsDeleted"]);
                // The two dates, ForwardingAddress and LDAPDomain are the only NULL-tolerant
                // columns in this branch.
                object val = reader["DeletionDate"];
                DeletionDate = (val == DBNull.Value) ? DateTime.MinValue : (DateTime)val;
                val = reader["LastActive"];
                LastActive = (val == DBNull.Value) ? DateTime.MinValue : (DateTime)val;
                SignatureIsHtml = Convert.ToBoolean(reader["SignatureIsHtml"]);
                MonitorEnabled = Convert.ToBoolean(reader["MonitorEnabled"]);
                MonitorEmailAddress = (string)reader["MonitorEmailAddress"];
                val = reader["ForwardingAddress"];
                ForwardingAddress = (val == DBNull.Value) ? "" : (string)val;
                ForwardingEnabled = Convert.ToBoolean(reader["ForwardingEnabled"]);
                IsLDAPAuthenticated = Convert.ToBoolean(reader["IsLDAPAuthenticated"]);
                val = reader["LDAPDomain"];
                LDAPDomain = (val == DBNull.Value) ? "" : (string)val;
            }

            // signal the load is complete
            IsNewRow = false;
        }

		/// <summary>
		/// Unlike Save and Load, any type other than MySQLDirect goes through the SQL Server path
		/// here. The parameters are always SqlParameter, even for MySQL, and no extra columns are
		/// copied.
		/// </summary>
		public static Agent[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
				case DataLayerGenerator_DatabaseType.MySQLDirect:
					// An empty extras array means only the mapped columns are read.
					return GetListFromQuery_MySQLDirect(query, new string[] {}, parameters);
				default:
					return GetListFromQuery_SQL(query, new string[] {}, parameters);
				}
			}
		}

		/// <summary>
		/// Builds one Agent per result row through FillRow. A query that returns no rows gives an
		/// empty array, not null. The query must return every column FillRow reads, plus each name
		/// listed in extras.
		/// </summary>
		public static Agent[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList data = new ArrayList();
			Agent _object = null;
			using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while (reader.Read())
				{
					_object = new Agent();
					_object.FillRow(reader);
					foreach (string extra in extras)
					{
						// The indexer overwrites, so a repeated name in extras just keeps the last
						// value. A column named in extras that is missing from the result throws
						// while reading it.
						_object.htExtras[extra] = reader[extra];
					}
					data.Add(_object);
				}
			}
			// Copies the ArrayList into a typed Agent array, keeping the rows in reader order.
			return (Agent[])data.ToArray(typeof(Agent));
		}

        /// <summary>
        /// Same row-by-row build as the SQL version, but the query text and SqlParameters first
        /// pass through ConvertParametersToMySQLDirect, and the command is built from the converted
        /// values.
        /// </summary>
        public static Agent[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
        {
            ArrayList data = new ArrayList();
            Agent _object = null;
			// The conversion runs before the connection opens, so if it fails no connection is
			// created.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData converted = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
            MySqlConnection conn = null;
            MySqlCommand cmd = null;
            MySqlDataReader reader = null;
            try
            {
                conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                conn.Open();
                cmd = new MySqlCommand(converted.query, conn);
                cmd.CommandType = CommandType.Text;
                FillMySQLParams(cmd, converted.parameters);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    _object = new Agent();
                    _object.FillRow(reader);
                    foreach (string extra in extras)
                    {
                        _object.htExtras[extra] = reader[extra];
                    }
                    data.Add(_object);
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

            return (Agent[])data.ToArray(typeof(Agent));
        }

		/// <summary>
		/// Same dispatch as GetListFromQuery, but passes the caller's extras so each Agent's
		/// GetCustomField can return those columns.
		/// </summary>
		public static Agent[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
				case DataLayerGenerator_DatabaseType.MySQLDirect:
					return GetListFromQuery_MySQLDirect(query, extras, parameters);
				default:
					return GetListFromQuery_SQL(query, extras, parameters);
				}
			}
		}

		/// <summary>
		/// Returns an Agent only when the query yields exactly one row. Zero rows or two or more
		/// rows both return null.
		/// </summary>
		public static Agent GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starts as an empty array, so an unmatched database type reaches the length check
			// with 0 and returns null.
			Agent[] data = new Agent[] {};
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: 
						data = GetListFromQuery_SQL(query, new string[] {}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						data = GetListFromQuery_SQL(query, new string[] {}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						data = GetListFromQuery_MySQLDirect(query, new string[] {}, parameters);
						break;
				}
			}
			// Length 1 is the only case that returns data. A query matching 3 rows returns null,
			// the same as one matching none.
			if (data.Length != 1) return null;
			return data[0];
		}
	}
}
