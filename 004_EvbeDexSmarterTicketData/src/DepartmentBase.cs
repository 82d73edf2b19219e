/*
 * Maps one row of the SmarterTicket_Department table onto public fields and moves it to and from
 * SQL Server (including MSDE) or MySQL. The database is chosen at each call from
 * DataLayerGenerator_Settings.type. Save, Load and the list queries each run inside a
 * DataLayerImpersonate scope and dispatch to a SQL or MySQL variant, and every read path goes
 * through FillRow, which also marks the object as existing. IsNewRow decides whether Save inserts
 * and captures the new key or updates by DepartmentID. Empty e-mail strings, a zero
 * FrontLineGroupID and DateTime.MinValue are written as NULL, and NULL reads back as those
 * defaults.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Collections.Specialized;

namespace EvbeDex.SmarterTicket.Data
{
	public class DepartmentBase
	{
		public static readonly int DBNOKEY = 0;

		/// <summary>
		/// True until FillRow or a successful insert runs; Save uses it to choose insert over
		/// update, and Clear sets it back to true, so calling Save after Clear inserts a fresh row
		/// with a new DepartmentID.
		/// </summary>
		protected bool IsNewRow = true;
		
		/// <summary>
		/// Holds extra columns copied in by the list queries and values passed to AddCustomField;
		/// the hashtable compares keys without case, so "Total" and "total" name the same entry.
		/// Clear and Load leave it untouched.
		/// </summary>
		protected System.Collections.Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

		/// <summary>
		/// Zero until an insert or FillRow sets it; the update statement matches on this value, so
		/// changing it before Save directs the update at a different row.
		/// </summary>
		public int DepartmentID = 0;
		public string DepartmentName = string.Empty;
		/// <summary>
		/// Zero means no group: both save paths send NULL for it, and FillRow turns NULL back into
		/// zero.
		/// </summary>
		public int FrontLineGroupID = 0;
		public bool VisibleToCustomers = false;
		/// <summary>
		/// The six e-mail strings (address, server, user name, password, SMTP server, friendly
		/// name) are written as NULL when empty and read back as empty from NULL; DepartmentName
		/// and AutoRespMessage are sent as they are, even when empty.
		/// </summary>
		public string EmailAddress = string.Empty;
		public string EmailServer = string.Empty;
		public string EmailUserName = string.Empty;
		public string EmailPassword = string.Empty;
		public string AutoRespMessage = string.Empty;
		public int AutoRespTime_min = 0;
		public bool IsDeleted = false;
		/// <summary>
		/// DateTime.MinValue stands for no date; it is stored as NULL, and NULL loads back as
		/// DateTime.MinValue.
		/// </summary>
		public DateTime DeletionDate = DateTime.MinValue;
		public bool UseSmtpAuth = false;
		public bool DontAutorespond = false;
		public bool ShowInSubmitTicket = false;
		public string EmailSMTPServer = string.Empty;
		public string EmailFriendlyName = string.Empty;
		/// <summary>
		/// Defaults to true, unlike the other flags, and Clear restores true. On SQL Server a false
		/// value is sent as NULL rather than 0, while MySQL receives 0; FillRow reads NULL as
		/// false, so both round trips give false.
		/// </summary>
		public bool AllowNewPopTickets = true;
		
		/// <summary>
		/// Returns extra custom fields that were attached on the GetListFromQuery...WithCustomFields() calls
		/// </summary>
		public object GetCustomField(String fieldName)
		{
			// Returns null when no entry with that name exists, because the Hashtable indexer
			// yields null for a missing key.
			return htExtras[fieldName];
		}

		/// <summary>
		/// Adds an extra field to this object
		/// </summary>
		public void AddCustomField(String fieldName, object fieldValue)
		{
			// Hashtable.Add throws ArgumentException if the name, compared without case, is
			// already present; the list queries instead assign through the indexer and overwrite.
			htExtras.Add(fieldName, fieldValue);
		}
		
		/// <summary>
		/// Resets every column field to its declared default and sets IsNewRow so the next Save
		/// inserts; custom fields in htExtras are kept.
		/// </summary>
		public void Clear()
		{
			DepartmentID = 0;
			DepartmentName = string.Empty;
			FrontLineGroupID = 0;
			VisibleToCustomers = false;
			EmailAddress = string.Empty;
			EmailServer = string.Empty;
			EmailUserName = string.Empty;
			EmailPassword = string.Empty;
			AutoRespMessage = string.Empty;
			AutoRespTime_min = 0;
			IsDeleted = false;
			DeletionDate = DateTime.MinValue;
			UseSmtpAuth = false;
			DontAutorespond = false;
			ShowInSubmitTicket = false;
			EmailSMTPServer = string.Empty;
			EmailFriendlyName = string.Empty;
			AllowNewPopTickets = true;
			IsNewRow = true;
		}
		
		/// <summary>
		/// Copies each parameter into the command in array order; a null array adds nothing.
		/// </summary>
		protected static void FillMySQLParams(CoreLab.MySql.MySqlCommand cmd, params CoreLab.MySql.MySqlParameter[] ps)
		{
			if (ps != null) {
				foreach (CoreLab.MySql.MySqlParameter p in ps) {
					cmd.Parameters.Add(p);
				}
			}
		}

		/// <summary>
		/// Picks the save path from the configured database type, with SQL Server and MSDE sharing
		/// Save_SQL; a type not in this switch saves nothing and raises no error. The impersonation
		/// scope is disposed when the switch finishes or throws.
		/// </summary>
		public void Save()
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						this.Save_SQL();
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						this.Save_SQL();
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						this.Save_MySQLDirect();
						break;
				} //switch
			}
		} //Save
		
		protected void Save_SQL()
		{
			// Insert path: the batch inserts and then selects Scope_Identity() in the same scope,
			// so the reader's single row carries the key just generated.
			if(IsNewRow)
			{
				using (System.Data.SqlClient.SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, System.Data.CommandType.Text, "insert into [dbo].[SmarterTicket_Department] ([DepartmentName], [FrontLineGroupID], [VisibleToCustomers], [EmailAddress], [EmailServer], [EmailUserName], [EmailPassword], [AutoRespMessage], [AutoRespTime_min], [IsDeleted], [DeletionDate], [UseSmtpAuth], [DontAutorespond], [ShowInSubmitTicket], [EmailSMTPServer], [EmailFriendlyName], [AllowNewPopTickets]) values (@DepartmentName, @FrontLineGroupID, @VisibleToCustomers, @EmailAddress, @EmailServer, @EmailUserName, @EmailPassword, @AutoRespMessage, @AutoRespTime_min, @IsDeleted, @DeletionDate, @UseSmtpAuth, @DontAutorespond, @ShowInSubmitTicket, @EmailSMTPServer, @EmailFriendlyName, @AllowNewPopTickets);  select Scope_Identity() as DepartmentID;", new System.Data.SqlClient.SqlParameter("@DepartmentName", DepartmentName), (FrontLineGroupID == 0 ? new System.Data.SqlClient.SqlParameter("@FrontLineGroupID", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@FrontLineGroupID", FrontLineGroupID)), new System.Data.SqlClient.SqlParameter("@VisibleToCustomers", VisibleToCustomers), (EmailAddress.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailAddress", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailAddress", EmailAddress)), (EmailServer.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailServer", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailServer", EmailServer)), (EmailUserName.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailUserName", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailUserName", EmailUserName)), (EmailPassword.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailPassword", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailPassword", EmailPassword)), new System.Data.SqlClient.SqlParameter("@AutoRespMessage", AutoRespMessage), new System.Data.SqlClient.SqlParameter("@AutoRespTime_min", AutoRespTime_min), new System.Data.SqlClient.SqlParameter("@IsDeleted", IsDeleted), (DeletionDate == DateTime.MinValue ? new System.Data.SqlClient.SqlParameter("@DeletionDate", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@DeletionDate", DeletionDate)), new System.Data.SqlClient.SqlParameter("@UseSmtpAuth", UseSmtpAuth), new System.Data.SqlClient.SqlParameter("@DontAutorespond", DontAutorespond), new System.Data.SqlClient.SqlParameter("@ShowInSubmitTicket", ShowInSubmitTicket), (EmailSMTPServer.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailSMTPServer", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailSMTPServer", EmailSMTPServer)), (EmailFriendlyName.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailFriendlyName", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailFriendlyName", EmailFriendlyName)), (!AllowNewPopTickets ? new System.Data.SqlClient.SqlParameter("@AllowNewPopTickets", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@AllowNewPopTickets", AllowNewPopTickets))))
				{
					reader.Read();
					// Scope_Identity() returns a decimal, so the value passes through its string
					// form; for example, 42 becomes "42" and then the int 42.
					this.DepartmentID = int.Parse(reader["DepartmentID"].ToString());
				} //using reader
				// Set only after the key is read, so if the insert throws, the object stays new
				// and a retry inserts again.
				IsNewRow = false;
			} //if isNewRow
			else
			{
					// Update path: every column but the key is overwritten from the fields, with
					// the same NULL mapping as the insert. If no row has this DepartmentID,
					// nothing changes and no error is raised, since the affected-row count is
					// ignored.
					SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, System.Data.CommandType.Text, "update [dbo].[SmarterTicket_Department] set [DepartmentName]=@DepartmentName, [FrontLineGroupID]=@FrontLineGroupID, [VisibleToCustomers]=@VisibleToCustomers, [EmailAddress]=@EmailAddress, [EmailServer]=@EmailServer, [EmailUserName]=@EmailUserName, [EmailPassword]=@EmailPassword, [AutoRespMessage]=@AutoRespMessage, [AutoRespTime_min]=@AutoRespTime_min, [IsDeleted]=@IsDeleted, [DeletionDate]=@DeletionDate, [UseSmtpAuth]=@UseSmtpAuth, [DontAutorespond]=@DontAutorespond, [ShowInSubmitTicket]=@ShowInSubmitTicket, [EmailSMTPServer]=@EmailSMTPServer, [EmailFriendlyName]=@EmailFriendlyName, [AllowNewPopTickets]=@AllowNewPopTickets where [DepartmentID] = @DepartmentID", new System.Data.SqlClient.SqlParameter("@DepartmentName", DepartmentName), (FrontLineGroupID == 0 ? new System.Data.SqlClient.SqlParameter("@FrontLineGroupID", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@FrontLineGroupID", FrontLineGroupID)), new System.Data.SqlClient.SqlParameter("@VisibleToCustomers", VisibleToCustomers), (EmailAddress.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailAddress", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailAddress", EmailAddress)), (EmailServer.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailServer", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailServer", EmailServer)), (EmailUserName.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailUserName", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailUserName", EmailUserName)), (EmailPassword.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailPassword", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailPassword", EmailPassword)), new System.Data.SqlClient.SqlParameter("@AutoRespMessage", AutoRespMessage), new System.Data.SqlClient.SqlParameter("@AutoRespTime_min", AutoRespTime_min), new System.Data.SqlClient.SqlParameter("@IsDeleted", IsDeleted), (DeletionDate == DateTime.MinValue ? new System.Data.SqlClient.SqlParameter("@DeletionDate", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@DeletionDate", DeletionDate)), new System.Data.SqlClient.SqlParameter("@UseSmtpAuth", UseSmtpAuth), new System.Data.SqlClient.SqlParameter("@DontAutorespond", DontAutorespond), new System.Data.SqlClient.SqlParameter("@ShowInSubmitTicket", ShowInSubmitTicket), (EmailSMTPServer.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailSMTPServer", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailSMTPServer", EmailSMTPServer)), (EmailFriendlyName.Length == 0 ? new System.Data.SqlClient.SqlParameter("@EmailFriendlyName", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@EmailFriendlyName", EmailFriendlyName)), (!AllowNewPopTickets ? new System.Data.SqlClient.SqlParameter("@AllowNewPopTickets", DBNull.Value) : new System.Data.SqlClient.SqlParameter("@AllowNewPopTickets", AllowNewPopTickets)), new System.Data.SqlClient.SqlParameter("@DepartmentID", DepartmentID));
			} //not new row
		} //Save_SQL
		
		
		/// <summary>
		/// Opens its own connection for each call and closes it in the finally block, whether the
		/// command succeeds or throws.
		/// </summary>
		protected void Save_MySQLDirect()
		{
			CoreLab.MySql.MySqlConnection cn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			try
			{
				if(IsNewRow)
				{
					// The lock on the shared ensureNoOtherSaves object spans opening the
					// connection, inserting and reading InsertId, so these inserts cannot overlap
					// with other code that takes the same lock.
					lock (DataLayerGenerator_Settings.ensureNoOtherSaves) {
						cn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						cn.Open();
						cmd = new CoreLab.MySql.MySqlCommand("insert into SmarterTicket_Department (DepartmentName, FrontLineGroupID, VisibleToCustomers, EmailAddress, EmailServer, EmailUserName, EmailPassword, AutoRespMessage, AutoRespTime_min, IsDeleted, DeletionDate, UseSmtpAuth, DontAutorespond, ShowInSubmitTicket, EmailSMTPServer, EmailFriendlyName, AllowNewPopTickets) values (@DepartmentName, @FrontLineGroupID, @VisibleToCustomers, @EmailAddress, @EmailServer, @EmailUserName, @EmailPassword, @AutoRespMessage, @AutoRespTime_min, @IsDeleted, @DeletionDate, @UseSmtpAuth, @DontAutorespond, @ShowInSubmitTicket, @EmailSMTPServer, @EmailFriendlyName, @AllowNewPopTickets)", cn);
						cmd.CommandType = System.Data.CommandType.Text;
						
						cmd.Parameters.Add("@DepartmentName", DepartmentName);
						if (FrontLineGroupID == 0) {
							cmd.Parameters.Add("@FrontLineGroupID", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@FrontLineGroupID", FrontLineGroupID);
						}
						// Booleans go to MySQL as 1 or 0 rather than as bool values, and FillRow
						// turns them back with Convert.ToBoolean.
						cmd.Parameters.Add("@VisibleToCustomers", (VisibleToCustomers ? 1 : 0));
						if (EmailAddress.Length == 0) {
							cmd.Parameters.Add("@EmailAddress", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@EmailAddress", EmailAddress);
						}
						if (EmailServer.Length == 0) {
							cmd.Parameters.Add("@EmailServer", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@EmailServer", EmailServer);
						}
						if (EmailUserName.Length == 0) {
							cmd.Parameters.Add("@EmailUserName", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@EmailUserName", EmailUserName);
						}
						if (EmailPassword.Length == 0) {
							cmd.Parameters.Add("@EmailPassword", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@EmailPassword", EmailPassword);
						}
						cmd.Parameters.Add("@AutoRespMessage", AutoRespMessage);
						cmd.Parameters.Add("@AutoRespTime_min", AutoRespTime_min);
						cmd.Parameters.Add("@IsDeleted", (IsDeleted ? 1 : 0));
						if (DeletionDate == DateTime.MinValue) {
							cmd.Parameters.Add("@DeletionDate", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@DeletionDate", DeletionDate);
						}
						cmd.Parameters.Add("@UseSmtpAuth", (UseSmtpAuth ? 1 : 0));
						cmd.Parameters.Add("@DontAutorespond", (DontAutorespond ? 1 : 0));
						cmd.Parameters.Add("@ShowInSubmitTicket", (ShowInSubmitTicket ? 1 : 0));
						if (EmailSMTPServer.Length == 0) {
							cmd.Parameters.Add("@EmailSMTPServer", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@EmailSMTPServer", EmailSMTPServer);
						}
						if (EmailFriendlyName.Length == 0) {
							cmd.Parameters.Add("@EmailFriendlyName", DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@EmailFriendlyName", EmailFriendlyName);
						}
						cmd.Parameters.Add("@AllowNewPopTickets", (AllowNewPopTickets ? 1 : 0));
						
						
						cmd.ExecuteNonQuery();
						// InsertId is read from the same command right after the insert and
						// converted to int, so the generated key must fit in Int32.
						this.DepartmentID = Convert.ToInt32(cmd.InsertId);
					} //lock
					IsNewRow = false;
				} //if isNewRow
				else
				{
					cn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					cn.Open();
					cmd = new CoreLab.MySql.MySqlCommand("update SmarterTicket_Department set DepartmentName=@DepartmentName, FrontLineGroupID=@FrontLineGroupID, VisibleToCustomers=@VisibleToCustomers, EmailAddress=@EmailAddress, EmailServer=@EmailServer, EmailUserName=@EmailUserName, EmailPassword=@EmailPassword, AutoRespMessage=@AutoRespMessage, AutoRespTime_min=@AutoRespTime_min, IsDeleted=@IsDeleted, DeletionDate=@DeletionDate, UseSmtpAuth=@UseSmtpAuth, DontAutorespond=@DontAutorespond, ShowInSubmitTicket=@ShowInSubmitTicket, EmailSMTPServer=@EmailSMTPServer, EmailFriendlyName=@EmailFriendlyName, AllowNewPopTickets=@AllowNewPopTickets where DepartmentID = @DepartmentID", cn);
					cmd.CommandType = System.Data.CommandType.Text;
					
					// The key parameter feeds the where clause; the remaining parameters repeat
					// the insert's mapping of empty, zero and MinValue values to NULL.
					cmd.Parameters.Add("@DepartmentID", DepartmentID);
					cmd.Parameters.Add("@DepartmentName", DepartmentName);
					if (FrontLineGroupID == 0) {
						cmd.Parameters.Add("@FrontLineGroupID", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@FrontLineGroupID", FrontLineGroupID);
					}
					cmd.Parameters.Add("@VisibleToCustomers", (VisibleToCustomers ? 1 : 0));
					if (EmailAddress.Length == 0) {
						cmd.Parameters.Add("@EmailAddress", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@EmailAddress", EmailAddress);
					}
					if (EmailServer.Length == 0) {
						cmd.Parameters.Add("@EmailServer", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@EmailServer", EmailServer);
					}
					if (EmailUserName.Length == 0) {
						cmd.Parameters.Add("@EmailUserName", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@EmailUserName", EmailUserName);
					}
					if (EmailPassword.Length == 0) {
						cmd.Parameters.Add("@EmailPassword", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@EmailPassword", EmailPassword);
					}
					cmd.Parameters.Add("@AutoRespMessage", AutoRespMessage);
					cmd.Parameters.Add("@AutoRespTime_min", AutoRespTime_min);
					cmd.Parameters.Add("@IsDeleted", (IsDeleted ? 1 : 0));
					if (DeletionDate == DateTime.MinValue) {
						cmd.Parameters.Add("@DeletionDate", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@DeletionDate", DeletionDate);
					}
					cmd.Parameters.Add("@UseSmtpAuth", (UseSmtpAuth ? 1 : 0));
					cmd.Parameters.Add("@DontAutorespond", (DontAutorespond ? 1 : 0));
					cmd.Parameters.Add("@ShowInSubmitTicket", (ShowInSubmitTicket ? 1 : 0));
					if (EmailSMTPServer.Length == 0) {
						cmd.Parameters.Add("@EmailSMTPServer", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@EmailSMTPServer", EmailSMTPServer);
					}
					if (EmailFriendlyName.Length == 0) {
						cmd.Parameters.Add("@EmailFriendlyName", DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@EmailFriendlyName", EmailFriendlyName);
					}
					cmd.Parameters.Add("@AllowNewPopTickets", (AllowNewPopTickets ? 1 : 0));
					
					
					cmd.ExecuteNonQuery();
				} //not new row
			}
			finally {
				// The null checks cover failures before an object was built, for example when
				// cn.Open throws and cmd was never created.
				if (cmd != null) cmd.Dispose();
				if (cn != null) {
					cn.Close();
					cn.Dispose();
				}
			}
		} //Save_MySQLDirect
		
		
		/// <summary>
		/// Fills this object from the row with the given key; a missing row throws from the chosen
		/// path, and an unlisted database type leaves the object unchanged.
		/// </summary>
		public void Load(int DepartmentID_in)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						this.Load_SQL(DepartmentID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						this.Load_SQL(DepartmentID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						this.Load_MySQLDirect(DepartmentID_in);
						break;
				} //switch
			}
		} //Load
		
		protected void Load_SQL(int DepartmentID_in)
		{
			using (System.Data.SqlClient.SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, System.Data.CommandType.Text, "select * from [dbo].[SmarterTicket_Department] where [DepartmentID] = @DepartmentID", new System.Data.SqlClient.SqlParameter("@DepartmentID", DepartmentID_in))) 
			{ 
				// An empty result throws before Clear runs, so the object keeps its previous
				// values.
				if (!reader.Read()) {
					throw new System.Exception("No record present in DepartmentBase.Load()");
				}

				// Clear runs first so the object starts from defaults; FillRow then overwrites
				// every column field and marks the row as existing.
				this.Clear();
				this.FillRow(reader);
			} //using reader
		} //Load_SQL
		
		protected void Load_MySQLDirect(int DepartmentID_in)
		{
			CoreLab.MySql.MySqlConnection cn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			CoreLab.MySql.MySqlDataReader reader = null;
			try
			{
				cn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				cn.Open();
				cmd = new CoreLab.MySql.MySqlCommand("select * from SmarterTicket_Department where DepartmentID = @DepartmentID", cn);
				cmd.CommandType = System.Data.CommandType.Text;
				FillMySQLParams(cmd, new CoreLab.MySql.MySqlParameter("@DepartmentID", DepartmentID_in));
				
				using (reader = cmd.ExecuteReader())
				{
					// The null check guards the reader before Read; a missing row throws with the
					// same message as the SQL path.
					if (reader == null || !reader.Read()) {
						throw new System.Exception("No record present in DepartmentBase.Load()");
					}

					this.Clear();
					this.FillRow(reader);
				} //using reader
			}
			finally {
				// Releases reader, command and connection in that order, each only if it was
				// created.
				if (reader != null) {
					reader.Close();
					reader.Dispose();
				}
				if (cmd != null) cmd.Dispose();
				if (cn != null) {
					cn.Close();
					cn.Dispose();
				}
			}
		} //Load_MySQLDirect
		
		/// <summary>
		/// Builds a new Department and loads it, so a missing key surfaces as the exception from
		/// Load rather than as a null return.
		/// </summary>
		public static Department Get(int DepartmentID_in)
		{
			Department objDepartment = new Department();
			objDepartment.Load(DepartmentID_in);
			return objDepartment;
		}
				
		/// <summary>
		/// Copies one row into the fields by column name, so the caller must already have advanced
		/// the reader with Read. The MySQL branch accepts NULL in every column and converts through
		/// Convert, so a flag stored as 0 or 1 becomes false or true.
		/// </summary>
		public void FillRow(System.Data.IDataReader reader)
		{
			object val;
			if (DataLayerGenerator_Settings.IsMySQLDirect) {
				val = reader["DepartmentID"];
				this.DepartmentID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
				val = reader["DepartmentName"];
				this.DepartmentName = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["FrontLineGroupID"];
				this.FrontLineGroupID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
				val = reader["VisibleToCustomers"];
				this.VisibleToCustomers = (val != DBNull.Value && Convert.ToBoolean(val));
				val = reader["EmailAddress"];
				this.EmailAddress = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["EmailServer"];
				this.EmailServer = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["EmailUserName"];
				this.EmailUserName = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["EmailPassword"];
				this.EmailPassword = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["AutoRespMessage"];
				this.AutoRespMessage = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["AutoRespTime_min"];
				this.AutoRespTime_min = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
				val = reader["IsDeleted"];
				this.IsDeleted = (val != DBNull.Value && Convert.ToBoolean(val));
				val = reader["DeletionDate"];
				this.DeletionDate = (val == DBNull.Value ? DateTime.MinValue : (DateTime)val);
				val = reader["UseSmtpAuth"];
				this.UseSmtpAuth = (val != DBNull.Value && Convert.ToBoolean(val));
				val = reader["DontAutorespond"];
				this.DontAutorespond = (val != DBNull.Value && Convert.ToBoolean(val));
				val = reader["ShowInSubmitTicket"];
				this.ShowInSubmitTicket = (val != DBNull.Value && Convert.ToBoolean(val));
				val = reader["EmailSMTPServer"];
				this.EmailSMTPServer = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["EmailFriendlyName"];
				this.EmailFriendlyName = (val == DBNull.Value ? string.Empty : val.ToString());
				val = reader["AllowNewPopTickets"];
				this.AllowNewPopTickets = (val != DBNull.Value && Convert.ToBoolean(val));
			}
			else {
				// The SQL Server branch casts directly. DepartmentID, DepartmentName,
				// AutoRespMessage and AutoRespTime_min must therefore be non-NULL and of exactly
				// int or string, and the flags passed to Convert.ToBoolean must be non-NULL too.
				// Only the nullable columns are checked for DBNull.
				this.DepartmentID = (System.Int32)reader["DepartmentID"];
				this.DepartmentName = (System.String)reader["DepartmentName"];
				val = reader["FrontLineGroupID"];
				this.FrontLineGroupID = (val == DBNull.Value ? 0 : (System.Int32)val);
				this.VisibleToCustomers = Convert.ToBoolean(reader["VisibleToCustomers"]);
				val = reader["EmailAddress"];
				this.EmailAddress = (val == DBNull.Value ? string.Empty : (System.String)val);
				val = reader["EmailServer"];
				this.EmailServer = (val == DBNull.Value ? string.Empty : (System.String)val);
				val = reader["EmailUserName"];
				this.EmailUserName = (val == DBNull.Value ? string.Empty : (System.String)val);
				val = reader["EmailPassword"];
				this.EmailPassword = (val == DBNull.Value ? string.Empty : (System.String)val);
				this.AutoRespMessage = (System.String)reader["AutoRespMessage"];
				this.AutoRespTime_min = (System.Int32)reader["AutoRespTime_min"];
				this.IsDeleted = Convert.ToBoolean(reader["IsDeleted"]);
				val = reader["DeletionDate"];
				this.DeletionDate = (val == DBNull.Value ? DateTime.MinValue : (System.DateTime)val);
				this.UseSmtpAuth = Convert.ToBoolean(reader["UseSmtpAuth"]);
				this.DontAutorespond = Convert.ToBoolean(reader["DontAutorespond"]);
				this.ShowInSubmitTicket = Convert.ToBoolean(reader["ShowInSubmitTicket"]);
				val = reader["EmailSMTPServer"];
				this.EmailSMTPServer = (val == DBNull.Value ? string.Empty : (System.String)val);
				val = reader["EmailFriendlyName"];
				this.EmailFriendlyName = (val == DBNull.Value ? string.Empty : (System.String)val);
				val = reader["AllowNewPopTickets"];
				// AllowNewPopTickets is the one flag checked for NULL in this branch, matching the
				// SQL save path that writes false as NULL.
				this.AllowNewPopTickets = (val != DBNull.Value && (System.Boolean)val);
			}
			// Marks the object as existing, so a Save after loading updates the row instead of
			// inserting.
			IsNewRow = false;
		} //FillRow
		
		/// <summary>
		/// Runs a query written by the caller, with SqlClient parameters, and returns one
		/// Department per result row with no extra columns. Any type other than MySQLDirect takes
		/// the SQL path. The query text is passed on as given, so on MySQL it must still run there
		/// once its parameters are converted.
		/// </summary>
		public static Department[] GetListFromQuery(string query, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			Department[] objs;
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						objs = DepartmentBase.GetListFromQuery_MySQLDirect(query, new string[] {}, parameters);
						break;
					default:
						objs = DepartmentBase.GetListFromQuery_SQL(query, new string[] {}, parameters);
						break;
				}
			}
			return objs;
		}
		
		/// <summary>
		/// The query must return every column FillRow reads, plus each name in extras; a missing
		/// column makes the reader's indexer throw. An empty result gives an empty array, never
		/// null.
		/// </summary>
		public static Department[] GetListFromQuery_SQL(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			System.Collections.ArrayList objArrayList = new System.Collections.ArrayList();
			Department objInstance = null;
			using (System.Data.SqlClient.SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, System.Data.CommandType.Text, query, parameters)) 
			{ 
				while (reader.Read()) 
				{
					objInstance = new Department();
					objInstance.FillRow(reader);
					foreach (string extraColumn in extras) {
						// Indexer assignment overwrites, so a name repeated in extras just stores
						// the same value again; NULL columns are stored as DBNull.Value rather
						// than null.
						objInstance.htExtras[extraColumn] = reader[extraColumn];
					}
					objArrayList.Add(objInstance);
				} //while
			} //using reader
			// ArrayList.ToArray with the element type builds a typed Department[] in row order.
			return (Department[])objArrayList.ToArray(typeof(Department));
		} //GetListFromQuery_SQL
		
		public static Department[] GetListFromQuery_MySQLDirect(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			System.Collections.ArrayList objArrayList = new System.Collections.ArrayList();
			Department objInstance = null;
			
			//Convert TSql parameters to MySQL parameters
			DataLayerGenerator_Settings.ConvertedMySqlDirectData converted = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
			
			CoreLab.MySql.MySqlConnection cn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			CoreLab.MySql.MySqlDataReader reader = null;
			try
			{
				cn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				cn.Open();
				// Uses the query text and parameters produced by ConvertParametersToMySQLDirect,
				// not the caller's originals.
				cmd = new CoreLab.MySql.MySqlCommand(converted.query, cn);
				cmd.CommandType = System.Data.CommandType.Text;
				FillMySQLParams(cmd, converted.parameters);
				
				// Rows are built while the connection is open. If FillRow throws partway through,
				// the finally block still releases the reader, command and connection, and the
				// partial list is discarded.
				using (reader = cmd.ExecuteReader())	
				{	
					while (reader.Read()) 
					{
						objInstance = new Department();
						objInstance.FillRow(reader);
						foreach (string extraColumn in extras) {
							objInstance.htExtras[extraColumn] = reader[extraColumn];
						}
						objArrayList.Add(objInstance);
					} //while
				} //using reader
			}
			finally {
				if (reader != null) {
					reader.Close();
					reader.Dispose();
				}
				if (cmd != null) cmd.Dispose();
				if (cn != null) {
					cn.Close();
					cn.Dispose();
				}
			} //finally
			return (Department[])objArrayList.ToArray(typeof(Department));
		} //GetListFromQuery_MySQLDirect
		
		/// <summary>
		/// Same dispatch as GetListFromQuery, but it passes the extras names on, so each returned
		/// object exposes those columns through GetCustomField.
		/// </summary>
		public static Department[] GetListFromQueryWithCustomFields(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			Department[] objs;
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						objs = DepartmentBase.GetListFromQuery_MySQLDirect(query, extras, parameters);
						break;
					default:
						objs = DepartmentBase.GetListFromQuery_SQL(query, extras, parameters);
						break;
				}
			}
			return objs;
		}

		/// <summary>
		/// Returns the single matching Department, or null when the query yields no rows or more
		/// than one row, or when the database type is not one of the three listed.
		/// </summary>
		public static Department GetItemFromQuery(string query, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			// Starts as an empty array, so an unlisted type falls through to the length check and
			// returns null.
			Department[] objs = new Department[] {};
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						objs = DepartmentBase.GetListFromQuery_SQL(query, new string[] {}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						objs = DepartmentBase.GetListFromQuery_SQL(query, new string[] {}, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						objs = DepartmentBase.GetListFromQuery_MySQLDirect(query, new string[] {}, parameters);
						break;
				} //switch
			}
			// For example, a query matching two rows returns null rather than the first of them.
			if (objs.Length != 1) {
				return null;
			}
			return objs[0];
		} //GetItemFromQuery
	} //DepartmentBase
}
