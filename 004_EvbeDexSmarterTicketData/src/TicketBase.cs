/*
 * Maps one row of the SmarterTicket_Ticket table to public fields and moves it to and from either
 * SQL Server (including MSDE) or MySQL through the MySQLDirect provider. Save, Load and the static
 * query methods each open a DataLayerImpersonate scope and switch on
 * DataLayerGenerator_Settings.type to pick a SQL Server path or a MySQL path. FillRow copies one
 * reader row into the fields for both paths. The IsNewRow flag decides whether Save inserts or
 * updates: it starts true, Clear sets it back to true, and a successful insert, Load or FillRow
 * sets it false. Zero IDs and DateTime.MinValue dates stand for NULL on the way in and out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Collections;
using System.Collections.Specialized;
using CoreLab.MySql;
namespace EvbeDex.SmarterTicket.Data
{
    /// <summary>
    /// Holds one ticket's column values as plain public fields, plus a bag of extra named values,
    /// and carries its own persistence logic, so callers set fields and call Save, or obtain filled
    /// instances through Load, Get or the query methods.
    /// </summary>
    public class TicketBase
    {
        /// <summary>
        /// Sentinel for "no key": any foreign-key style ID equal to this value (0) is sent to the
        /// database as NULL, and a NULL read back in FillRow becomes 0 again, so 0 and NULL
        /// round-trip to each other.
        /// </summary>
        public static readonly int DBNOKEY = 0;

        /// <summary>
        /// Chooses INSERT (true) or UPDATE (false) in Save. Clear sets it back to true, and FillRow
        /// and a completed insert set it false, so an object filled from a reader updates instead
        /// of inserting.
        /// </summary>
        protected bool IsNewRow = true;
        /// <summary>
        /// Extra values keyed by name, filled by the query methods from the names in their extras
        /// array or by AddCustomField. Keys are case-insensitive, so "Score" and "score" refer to
        /// the same entry.
        /// </summary>
        protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

        /// <summary>
        /// Returns null when the name was never stored, because the Hashtable indexer yields null
        /// for a missing key rather than throwing.
        /// </summary>
        public object GetCustomField(string fieldName)
        {
            return htExtras[fieldName];
        }

        /// <summary>
        /// Uses Hashtable.Add, which throws if the key already exists. Because the table ignores
        /// case, adding "Foo" after "foo" also throws. The list queries write through the indexer
        /// instead and overwrite silently.
        /// </summary>
        public void AddCustomField(string fieldName, object fieldValue)
        {
            htExtras.Add(fieldName, fieldValue);
        }

        /// <summary>
        /// Identity of the row: 0 until an insert or FillRow assigns it. Updates match on
        /// TicketNumber, not on this value.
        /// </summary>
        public int TicketID = 0;
        public string TicketNumber = string.Empty;
        /// <summary>
        /// Unlike InitialCloseTime and DeletedDate, OpenDate is sent as given even when it is
        /// DateTime.MinValue, so it is never written as NULL.
        /// </summary>
        public System.DateTime OpenDate = System.DateTime.MinValue;
        public bool IsOpen = false;
        public int GroupID = 0;
        public int AgentID = 0;
        public int OriginalGroupID = 0;
        public int OriginalAgentID = 0;
        public int ResponseTime_Sec = 0;
        public string Subject = string.Empty;
        public string FromAddress = string.Empty;
        public bool WaitingOnCustomer = false;
        /// <summary>
        /// DateTime.MinValue here means "not set": Save writes it as NULL and FillRow turns a NULL
        /// back into MinValue. DeletedDate follows the same rule.
        /// </summary>
        public System.DateTime InitialCloseTime = System.DateTime.MinValue;
        public bool IsPinned = false;
        public System.DateTime DeletedDate = System.DateTime.MinValue;
        public int DeletedAgentID = 0;
        public int PriorityLevel = 0;

        /// <summary>
        /// Restores every field to its declared default and marks the object as new, so a later
        /// Save inserts a fresh row. The htExtras entries are left in place.
        /// </summary>
        public void Clear()
        {
            TicketID = 0;
            TicketNumber = string.Empty;
            OpenDate = System.DateTime.MinValue;
            IsOpen = false;
            GroupID = 0;
            AgentID = 0;
            OriginalGroupID = 0;
            OriginalAgentID = 0;
            ResponseTime_Sec = 0;
            Subject = string.Empty;
            FromAddress = string.Empty;
            WaitingOnCustomer = false;
            InitialCloseTime = System.DateTime.MinValue;
            IsPinned = false;
            DeletedDate = System.DateTime.MinValue;
            DeletedAgentID = 0;
            PriorityLevel = 0;
            IsNewRow = true;
        }

        #region Save Stuff

        /// <summary>
        /// Adds each parameter to the command in array order. A null array is skipped, so callers
        /// may pass no parameters at all.
        /// </summary>
        protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
        {
            if (ps != null)
                foreach (MySqlParameter mp in ps)
                    cmd.Parameters.Add(mp);
        }

        /// <summary>
        /// Runs inside an impersonation scope that is disposed when the block ends. For a type
        /// value outside the three listed cases no statement runs and IsNewRow stays as it was.
        /// </summary>
        public void Save()
        {
            using (new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: Save_SQL(); break;
                    case DataLayerGenerator_DatabaseType.MSDE: Save_SQL(); break;
                    case DataLayerGenerator_DatabaseType.MySQLDirect: Save_MySQLDirect(); break;
                }
            }
        }

        /// <summary>
        /// Inserts when IsNewRow is true and reads back the new identity. Otherwise it updates the
        /// row whose TicketNumber matches this object's TicketNumber.
        /// </summary>
        protected void Save_SQL()
        {
            if (IsNewRow)
            {
                // The batch runs the INSERT and then selects SCOPE_IDENTITY in the same command,
                // so the reader's first result row carries the identity generated by this insert.
                // Each nullable column uses a ternary, so GroupID 0 is sent as DBNull while
                // GroupID 7 is sent as 7.
                using (SqlDataReader reader = SqlHelper.ExecuteReader(
                    DataLayerGenerator_Settings.DBSTRING,
                    CommandType.Text,
                    @"insert into [dbo].[SmarterTicket_Ticket] ([TicketNumber], [OpenDate], [IsOpen], [GroupID], [AgentID], [OriginalGroupID], [OriginalAgentID], [ResponseTime_Sec], [Subject], [FromAddress], [WaitingOnCustomer], [InitialCloseTime], [IsPinned], [DeletedDate], [DeletedAgentID], [PriorityLevel]) values (@TicketNumber, @OpenDate, @IsOpen, @GroupID, @AgentID, @OriginalGroupID, @OriginalAgentID, @ResponseTime_Sec, @Subject, @FromAddress, @WaitingOnCustomer, @InitialCloseTime, @IsPinned, @DeletedDate, @DeletedAgentID, @PriorityLevel);  select Scope_Identity() as TicketID;",
                    new SqlParameter("@TicketNumber", TicketNumber),
                    new SqlParameter("@OpenDate", OpenDate),
                    new SqlParameter("@IsOpen", IsOpen),
                    (GroupID == (int)DBNOKEY) ? new SqlParameter("@GroupID", DBNull.Value) : new SqlParameter("@GroupID", GroupID),
                    (AgentID == (int)DBNOKEY) ? new SqlParameter("@AgentID", DBNull.Value) : new SqlParameter("@AgentID", AgentID),
                    (OriginalGroupID == (int)DBNOKEY) ? new SqlParameter("@OriginalGroupID", DBNull.Value) : new SqlParameter("@OriginalGroupID", OriginalGroupID),
                    (OriginalAgentID == (int)DBNOKEY) ? new SqlParameter("@OriginalAgentID", DBNull.Value) : new SqlParameter("@OriginalAgentID", OriginalAgentID),
                    new SqlParameter("@ResponseTime_Sec", ResponseTime_Sec),
                    new SqlParameter("@Subject", Subject),
                    new SqlParameter("@FromAddress", FromAddress),
                    new SqlParameter("@WaitingOnCustomer", WaitingOnCustomer),
                    (InitialCloseTime == DateTime.MinValue) ? new SqlParameter("@InitialCloseTime", DBNull.Value) : new SqlParameter("@InitialCloseTime", InitialCloseTime),
                    new SqlParameter("@IsPinned", IsPinned),
                    (DeletedDate == DateTime.MinValue) ? new SqlParameter("@DeletedDate", DBNull.Value) : new SqlParameter("@DeletedDate", DeletedDate),
                    (DeletedAgentID == (int)DBNOKEY) ? new SqlParameter("@DeletedAgentID", DBNull.Value) : new SqlParameter("@DeletedAgentID", DeletedAgentID),
                    new SqlParameter("@PriorityLevel", PriorityLevel)
                    ))
                {
                    // The only row holds the new identity. Parsing its text form turns whatever
                    // numeric type the provider returns into an int.
                    reader.Read();
                    TicketID = Int32.Parse(reader["TicketID"].ToString());
                }
                // Set only after the insert and identity read succeed. If either throws, IsNewRow
                // stays true and a later Save inserts again.
                IsNewRow = false;
            }
            else
            {
                // TicketNumber appears only in the WHERE clause, so a Save can never change a
                // ticket's number. Changing the field makes the update target a different row, or
                // none at all.
                SqlHelper.ExecuteNonQuery(
                    DataLayerGenerator_Settings.DBSTRING,
                     CommandType.Text,
                    @"update [dbo].[SmarterTicket_Ticket] set [OpenDate]=@OpenDate, [IsOpen]=@IsOpen, [GroupID]=@GroupID, [AgentID]=@AgentID, [OriginalGroupID]=@OriginalGroupID, [OriginalAgentID]=@OriginalAgentID, [ResponseTime_Sec]=@ResponseTime_Sec, [Subject]=@Subject, [FromAddress]=@FromAddress, [WaitingOnCustomer]=@WaitingOnCustomer, [InitialCloseTime]=@InitialCloseTime, [IsPinned]=@IsPinned, [DeletedDate]=@DeletedDate, [DeletedAgentID]=@DeletedAgentID, [PriorityLevel]=@PriorityLevel where [TicketNumber] = @TicketNumber",
                    new SqlParameter("@TicketNumber", TicketNumber),
                    new SqlParameter("@OpenDate", OpenDate),
                    new SqlParameter("@IsOpen", IsOpen),
                    (GroupID == (int)DBNOKEY) ? new SqlParameter("@GroupID", DBNull.Value) : new SqlParameter("@GroupID", GroupID),
                    (AgentID == (int)DBNOKEY) ? new SqlParameter("@AgentID", DBNull.Value) : new SqlParameter("@AgentID", AgentID),
                    (OriginalGroupID == (int)DBNOKEY) ? new SqlParameter("@OriginalGroupID", DBNull.Value) : new SqlParameter("@OriginalGroupID", OriginalGroupID),
                    (OriginalAgentID == (int)DBNOKEY) ? new SqlParameter("@OriginalAgentID", DBNull.Value) : new SqlParameter("@OriginalAgentID", OriginalAgentID),
                    new SqlParameter("@ResponseTime_Sec", ResponseTime_Sec),
                    new SqlParameter("@Subject", Subject),
                    new SqlParameter("@FromAddress", FromAddress),
                    new SqlParameter("@WaitingOnCustomer", WaitingOnCustomer),
                    (InitialCloseTime == DateTime.MinValue) ? new SqlParameter("@InitialCloseTime", DBNull.Value) : new SqlParameter("@InitialCloseTime", InitialCloseTime),
                    new SqlParameter("@IsPinned", IsPinned),
                    (DeletedDate == DateTime.MinValue) ? new SqlParameter("@DeletedDate", DBNull.Value) : new SqlParameter("@DeletedDate", DeletedDate),
                    (DeletedAgentID == (int)DBNOKEY) ? new SqlParameter("@DeletedAgentID", DBNull.Value) : new SqlParameter("@DeletedAgentID", DeletedAgentID),
                    new SqlParameter("@PriorityLevel", PriorityLevel),
                    new SqlParameter("@TicketID", TicketID)
                    );
            }
        }

        /// <summary>
        /// Same insert/update choice as Save_SQL, written against the MySQLDirect provider. The
        /// connection and command are created by hand and released in the finally block whether or
        /// not the statement succeeds.
        /// </summary>
        protected void Save_MySQLDirect()
        {
            MySqlConnection con = null;
            MySqlCommand cmd = null;
            try
            {
                if (IsNewRow)
                {
                    // we need to acquire a sync lock here for inserts to avoid any potential issue
                    // with MySQLDirect's .InsertId field.
                    // What happens in a concurrent insert case is that the insert id can get returned
                    // incorrectly to a thread in the case that 2 inserts happen very closely in time.
                    // I believe what happens is that the InsertId gets returned at the protocol level
                    // which MySQLDirect wasn't completely paying attention to and assigns the insert id
                    // to whatever query had recently been done
                    lock (DataLayerGenerator_Settings.ensureNoOtherSaves)
                    {
                        // The connection is opened inside the lock, so the open, the insert and
                        // the InsertId read all happen while no other save holding
                        // ensureNoOtherSaves can run.
                        con = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                        con.Open();
                        cmd = new MySqlCommand("insert into SmarterTicket_Ticket (TicketNumber, OpenDate, IsOpen, GroupID, AgentID, OriginalGroupID, OriginalAgentID, ResponseTime_Sec, Subject, FromAddress, WaitingOnCustomer, InitialCloseTime, IsPinned, DeletedDate, DeletedAgentID, PriorityLevel) values (@TicketNumber, @OpenDate, @IsOpen, @GroupID, @AgentID, @OriginalGroupID, @OriginalAgentID, @ResponseTime_Sec, @Subject, @FromAddress, @WaitingOnCustomer, @InitialCloseTime, @IsPinned, @DeletedDate, @DeletedAgentID, @PriorityLevel)", con);
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add("@TicketNumber", TicketNumber);
                        cmd.Parameters.Add("@OpenDate", OpenDate);
                        // Booleans are sent as 1 or 0 rather than as bool values, here and for
                        // WaitingOnCustomer and IsPinned.
                        cmd.Parameters.Add("@IsOpen", IsOpen ? 1 : 0);
                        // Same sentinel rule as the SQL Server path: GroupID 0 becomes NULL and
                        // any other value is sent as is. The following ID and date checks repeat
                        // the pattern for their own fields.
                        if (GroupID == (int)DBNOKEY)
                            cmd.Parameters.Add("@GroupID", DBNull.Value);
                        else
                            cmd.Parameters.Add("@GroupID", GroupID);
                        if (AgentID == (int)DBNOKEY)
                            cmd.Parameters.Add("@AgentID", DBNull.Value);
                        else
                            cmd.Parameters.Add("@AgentID", AgentID);
                        if (OriginalGroupID == (int)DBNOKEY)
                            cmd.Parameters.Add("@OriginalGroupID", DBNull.Value);
                        else
                            cmd.Parameters.Add("@OriginalGroupID", OriginalGroupID);
                        if (OriginalAgentID == (int)DBNOKEY)
                            cmd.Parameters.Add("@OriginalAgentID", DBNull.Value);
                        else
                            cmd.Parameters.Add("@OriginalAgentID", OriginalAgentID);
                        cmd.Parameters.Add("@ResponseTime_Sec", ResponseTime_Sec);
                        cmd.Parameters.Add("@Subject", Subject);
                        cmd.Parameters.Add("@FromAddress", FromAddress);
                        cmd.Parameters.Add("@WaitingOnCustomer", WaitingOnCustomer ? 1 : 0);
                        if (InitialCloseTime == DateTime.MinValue)
                            cmd.Parameters.Add("@InitialCloseTime", DBNull.Value);
                        else
                            cmd.Parameters.Add("@InitialCloseTime", InitialCloseTime);
                        cmd.Parameters.Add("@IsPinned", IsPinned ? 1 : 0);
                        if (DeletedDate == DateTime.MinValue)
                            cmd.Parameters.Add("@DeletedDate", DBNull.Value);
                        else
                            cmd.Parameters.Add("@DeletedDate", DeletedDate);
                        if (DeletedAgentID == (int)DBNOKEY)
                            cmd.Parameters.Add("@DeletedAgentID", DBNull.Value);
                        else
                            cmd.Parameters.Add("@DeletedAgentID", DeletedAgentID);
                        cmd.Parameters.Add("@PriorityLevel", PriorityLevel);
                        cmd.ExecuteNonQuery();
                        // InsertId is read right after ExecuteNonQuery and still inside the lock,
                        // so the value belongs to this command's insert.
                        TicketID = Convert.ToInt32(cmd.InsertId);
                    }
                    // Cleared after the lock is released but still inside the try. An exception
                    // thrown earlier leaves the object marked as new.
                    IsNewRow = false;
                }
                else
                {
                    // Updates take no lock. They do not read InsertId, so only inserts need the
                    // serialization.
                    con = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    con.Open();
                    cmd = new MySqlCommand("update SmarterTicket_Ticket set OpenDate=@OpenDate, IsOpen=@IsOpen, GroupID=@GroupID, AgentID=@AgentID, OriginalGroupID=@OriginalGroupID, OriginalAgentID=@OriginalAgentID, ResponseTime_Sec=@ResponseTime_Sec, Subject=@Subject, FromAddress=@FromAddress, WaitingOnCustomer=@WaitingOnCustomer, InitialCloseTime=@InitialCloseTime, IsPinned=@IsPinned, DeletedDate=@DeletedDate, DeletedAgentID=@DeletedAgentID, PriorityLevel=@PriorityLevel where TicketNumber = @TicketNumber", con);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("@TicketNumber", TicketNumber);
                    cmd.Parameters.Add("@OpenDate", OpenDate);
                    cmd.Parameters.Add("@IsOpen", IsOpen ? 1 : 0);
                    if (GroupID == (int)DBNOKEY)
                        cmd.Parameters.Add("@GroupID", DBNull.Value);
                    else
                        cmd.Parameters.Add("@GroupID", GroupID);
                    if (AgentID == (int)DBNOKEY)
                        cmd.Parameters.Add("@AgentID", DBNull.Value);
                    else
                        cmd.Parameters.Add("@AgentID", AgentID);
                    if (OriginalGroupID == (int)DBNOKEY)
                        cmd.Parameters.Add("@OriginalGroupID", DBNull.Value);
                    else
                        cmd.Parameters.Add("@OriginalGroupID", OriginalGroupID);
                    if (OriginalAgentID == (int)DBNOKEY)
                        cmd.Parameters.Add("@OriginalAgentID", DBNull.Value);
                    else
                        cmd.Parameters.Add("@OriginalAgentID", OriginalAgentID);
                    cmd.Parameters.Add("@ResponseTime_Sec", ResponseTime_Sec);
                    cmd.Parameters.Add("@Subject", Subject);
                    cmd.Parameters.Add("@FromAddress", FromAddress);
                    cmd.Parameters.Add("@WaitingOnCustomer", WaitingOnCustomer ? 1 : 0);
                    if (InitialCloseTime == DateTime.MinValue)
                        cmd.Parameters.Add("@InitialCloseTime", DBNull.Value);
                    else
                        cmd.Parameters.Add("@InitialCloseTime", InitialCloseTime);
                    cmd.Parameters.Add("@IsPinned", IsPinned ? 1 : 0);
                    if (DeletedDate == DateTime.MinValue)
                        cmd.Parameters.Add("@DeletedDate", DBNull.Value);
                    else
                        cmd.Parameters.Add("@DeletedDate", DeletedDate);
                    if (DeletedAgentID == (int)DBNOKEY)
                        cmd.Parameters.Add("@DeletedAgentID", DBNull.Value);
                    else
                        cmd.Parameters.Add("@DeletedAgentID", DeletedAgentID);
                    cmd.Parameters.Add("@PriorityLevel", PriorityLevel);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                // Disposes in reverse order of creation. The null checks cover failures before the
                // command or connection was created, for example when Open throws and cmd is still
                // null.
                if (cmd != null)
                    cmd.Dispose();
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
        }

        #endregion

        #region Load Stuff
        /// <summary>
        /// Dispatches the same way as Save. For an unrecognized type nothing is loaded and no
        /// exception is raised.
        /// </summary>
        public void Load(string TicketNumber_in)
        {
            using (new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: Load_SQL(TicketNumber_in); break;
                    case DataLayerGenerator_DatabaseType.MSDE: Load_SQL(TicketNumber_in); break;
                    case DataLayerGenerator_DatabaseType.MySQLDirect: Load_MySQLDirect(TicketNumber_in); break;
                }
            }
        }

        /// <summary>
        /// Reads all columns of the row with the given ticket number. If no row matches it throws
        /// and leaves the current field values untouched.
        /// </summary>
        protected void Load_SQL(string TicketNumber_in)
        {
            using (SqlDataReader reader = SqlHelper.ExecuteReader(
                        DataLayerGenerator_Settings.DBSTRING,
                        CommandType.Text,
                        @"select * from [dbo].[SmarterTicket_Ticket] where [TicketNumber] = @TicketNumber",
                        new SqlParameter("@TicketNumber", TicketNumber_in)
                    ))
            {
                // The check comes before Clear, so a missing record throws without wiping the
                // fields the object already held.
                if (!reader.Read())
                    throw new Exception("No record present in TicketBase.Load()");

                // Clear runs before FillRow so that IsNewRow and every field start from defaults.
                // FillRow then overwrites each field and sets IsNewRow false.
                Clear();
                FillRow(reader);
            }
        }

        /// <summary>
        /// MySQL counterpart of Load_SQL with the same no-record behavior. The reader, command and
        /// connection are closed in the finally block even when the missing-record exception is
        /// thrown.
        /// </summary>
        protected void Load_MySQLDirect(string TicketNumber_in)
        {
            MySqlConnection con = null;
            MySqlCommand cmd = null;
            MySqlDataReader reader = null;
            try
            {
                con = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                con.Open();
                cmd = new MySqlCommand("select * from SmarterTicket_Ticket where TicketNumber = @TicketNumber", con);
                cmd.CommandType = CommandType.Text;
                FillMySQLParams(cmd,
                    new MySqlParameter("@TicketNumber", TicketNumber_in)
                    );

                reader = cmd.ExecuteReader();

                // A null reader is treated the same as an empty result and raises the same "No
                // record" exception.
                if (reader == null || !reader.Read())
                    throw new Exception("No record present in TicketBase.Load()");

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
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
        }
        #endregion

        #region Static Access Methods

        /// <summary>
        /// Builds a Ticket and loads it by number. Any exception from Load, including the
        /// missing-record one, reaches the caller, so this never returns a partly loaded object.
        /// </summary>
        public static Ticket Get(string TicketNumber_in)
        {
            Ticket newObject = new Ticket();
            newObject.Load(TicketNumber_in);
            return newObject;
        }

        #endregion

        #region FillRow
        /// <summary>
        /// Copies the current row of any IDataReader into the fields and marks the object as
        /// existing. The reader must already be positioned on a row, and the columns are looked up
        /// by name, so SELECT * or any query returning these column names works.
        /// </summary>
        public void FillRow(IDataReader reader)
        {
            object val;
            // The MySQL branch checks every column for DBNull and converts with Convert, so
            // provider types such as long or sbyte are accepted. The SQL Server branch casts most
            // columns directly and expects exact CLR types.
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                val = reader["TicketID"]; TicketID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
                val = reader["TicketNumber"]; TicketNumber = (val == DBNull.Value ? string.Empty : val.ToString());
                val = reader["OpenDate"]; OpenDate = (val == DBNull.Value ? System.DateTime.MinValue : (System.DateTime)val);
                // Convert.ToBoolean accepts both bool and numeric values, so a stored 1 or 0
                // becomes true or false, and a NULL becomes false.
                val = reader["IsOpen"]; IsOpen = (val != DBNull.Value && Convert.ToBoolean(val));
                val = reader["GroupID"]; GroupID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
                val = reader["AgentID"]; AgentID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
                val = reader["OriginalGroupID"]; OriginalGroupID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
                val = reader["OriginalAgentID"]; OriginalAgentID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
                val = reader["ResponseTime_Sec"]; ResponseTime_Sec = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
                val = reader["Subject"]; Subject = (val == DBNull.Value ? string.Empty : val.ToString());
                val = reader["FromAddress"]; FromAddress = (val == DBNull.Value ? string.Empty : val.ToString());
                val = reader["WaitingOnCustomer"]; WaitingOnCustomer = (val != DBNull.Value && Convert.ToBoolean(val));
                val = reader["InitialCloseTime"]; InitialCloseTime = (val == DBNull.Value ? System.DateTime.MinValue : (System.DateTime)val);
                val = reader["IsPinned"]; IsPinned = (val != DBNull.Value && Convert.ToBoolean(val));
                val = reader["DeletedDate"]; DeletedDate = (val == DBNull.Value ? System.DateTime.MinValue : (System.DateTime)val);
                val = reader["DeletedAgentID"]; DeletedAgentID = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
                val = reader["PriorityLevel"]; PriorityLevel = (val == DBNull.Value ? 0 : Convert.ToInt32(val));
            }
            else
            {
                // Direct casts mean these non-nullable columns must hold exactly int, string or
                // DateTime. A NULL in any of them makes the cast throw InvalidCastException.
                TicketID = (int)reader["TicketID"];
                TicketNumber = (string)reader["TicketNumber"];
                OpenDate = (System.DateTime)reader["OpenDate"];
                IsOpen = Convert.ToBoolean(reader["IsOpen"]);
                // Only the optional ID and date columns are checked for DBNull in this branch,
                // mapping NULL back to the 0 or MinValue sentinels used by Save.
                val = reader["GroupID"]; GroupID = (val == DBNull.Value ? 0 : (int)val);
                val = reader["AgentID"]; AgentID = (val == DBNull.Value ? 0 : (int)val);
                val = reader["OriginalGroupID"]; OriginalGroupID = (val == DBNull.Value ? 0 : (int)val);
                val = reader["OriginalAgentID"]; OriginalAgentID = (val == DBNull.Value ? 0 : (int)val);
                ResponseTime_Sec = (int)reader["ResponseTime_Sec"];
                Subject = (string)reader["Subject"];
                FromAddress = (string)reader["FromAddress"];
                WaitingOnCustomer = Convert.ToBoolean(reader["WaitingOnCustomer"]);
                val = reader["InitialCloseTime"]; InitialCloseTime = (val == DBNull.Value ? System.DateTime.MinValue : (System.DateTime)val);
                IsPinned = Convert.ToBoolean(reader["IsPinned"]);
                val = reader["DeletedDate"]; DeletedDate = (val == DBNull.Value ? System.DateTime.MinValue : (System.DateTime)val);
                val = reader["DeletedAgentID"]; DeletedAgentID = (val == DBNull.Value ? 0 : (int)val);
                PriorityLevel = (int)reader["PriorityLevel"];
            }

            // Applies to both branches, so any object filled from a reader is saved with an UPDATE
            // keyed on TicketNumber.
            IsNewRow = false;
        }
        #endregion

        #region Misc

        /// <summary>
        /// Runs a caller-written SQL query and returns one Ticket per result row, with no extra
        /// columns kept. Unknown database types fall back to the SQL Server path here, unlike Save
        /// and Load.
        /// </summary>
        public static Ticket[] GetListFromQuery(string query, params SqlParameter[] parameters)
        {
            using (new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: return GetListFromQuery_SQL(query, new string[] { }, parameters);
                    case DataLayerGenerator_DatabaseType.MSDE: return GetListFromQuery_SQL(query, new string[] { }, parameters);
                    case DataLayerGenerator_DatabaseType.MySQLDirect: return GetListFromQuery_MySQLDirect(query, new string[] { }, parameters);
                    default: return GetListFromQuery_SQL(query, new string[] { }, parameters);
                }
            }
        }

        /// <summary>
        /// Returns an empty array when the query yields no rows. The result columns must include
        /// every column FillRow reads, plus each name listed in extras.
        /// </summary>
        public static Ticket[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
        {
            ArrayList theList = new ArrayList();
            Ticket currentItem = null;
            using (SqlDataReader reader = SqlHelper.ExecuteReader(
                DataLayerGenerator_Settings.DBSTRING,
                CommandType.Text,
                query,
                parameters
                ))
            {
                while (reader.Read())
                {
                    currentItem = new Ticket();
                    currentItem.FillRow(reader);
                    // Each extra column's value, DBNull included, is stored in the item's htExtras
                    // through the indexer, so repeated names overwrite instead of throwing. A name
                    // that is not a result column makes the reader lookup fail.
                    foreach (string extra in extras) currentItem.htExtras[extra] = reader[extra];
                    theList.Add(currentItem);
                }
            }
            // The ArrayList is copied into a typed Ticket array whose order matches the order the
            // rows were read.
            return (Ticket[])theList.ToArray(typeof(Ticket));
        }

        /// <summary>
        /// Accepts SQL Server parameters so callers can use one API for both databases. The query
        /// and parameters are first passed through ConvertParametersToMySQLDirect, and the returned
        /// query text and MySQL parameters are what actually run.
        /// </summary>
        public static Ticket[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
        {
            ArrayList theList = new ArrayList();
            Ticket currentItem = null;
            // Conversion happens before the try block, so if it throws, no connection has been
            // opened yet.
            DataLayerGenerator_Settings.ConvertedMySqlDirectData convData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
            MySqlConnection con = null;
            MySqlCommand cmd = null;
            MySqlDataReader reader = null;
            try
            {
                con = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                con.Open();
                cmd = new MySqlCommand(convData.query, con);
                cmd.CommandType = CommandType.Text;
                FillMySQLParams(cmd, convData.parameters);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    currentItem = new Ticket();
                    currentItem.FillRow(reader);
                    foreach (string extra in extras) currentItem.htExtras[extra] = reader[extra];
                    theList.Add(currentItem);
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
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return (Ticket[])theList.ToArray(typeof(Ticket));
        }

        /// <summary>
        /// Same dispatch as GetListFromQuery, but forwards the caller's extras so that each listed
        /// column is copied into every returned item's custom fields.
        /// </summary>
        public static Ticket[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
        {
            using (new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: return GetListFromQuery_SQL(query, extras, parameters);
                    case DataLayerGenerator_DatabaseType.MSDE: return GetListFromQuery_SQL(query, extras, parameters);
                    case DataLayerGenerator_DatabaseType.MySQLDirect: return GetListFromQuery_MySQLDirect(query, extras, parameters);
                    default: return GetListFromQuery_SQL(query, extras, parameters);
                }
            }
        }

        /// <summary>
        /// Returns the single matching Ticket, or null when the query yields zero rows or more than
        /// one. For example, a query returning 3 rows gives null rather than the first row.
        /// </summary>
        public static Ticket GetItemFromQuery(string query, params SqlParameter[] parameters)
        {
            // Starts as an empty array so that an unrecognized database type, which matches no
            // case, also ends up returning null.
            Ticket[] theList = new Ticket[] { };
            using (new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
                        theList = GetListFromQuery_SQL(query, new string[] { }, parameters); break;
                    case DataLayerGenerator_DatabaseType.MSDE:
                        theList = GetListFromQuery_SQL(query, new string[] { }, parameters); break;
                    case DataLayerGenerator_DatabaseType.MySQLDirect:
                        theList = GetListFromQuery_MySQLDirect(query, new string[] { }, parameters); break;
                }
            }
            // An exact count of one is required, which lets callers treat null as "not found or
            // not unique".
            if (theList.Length != 1)
                return null;
            else
                return theList[0];
        }

        #endregion
    }

}
