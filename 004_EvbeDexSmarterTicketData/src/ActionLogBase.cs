/*
 * Maps one row of the SmarterTicket_ActionLog table onto public fields and reads or writes it
 * through either SQL Server (the same code also serves MSDE) or MySQL. Each public entry point
 * runs inside a DataLayerImpersonate scope and picks a backend helper from
 * DataLayerGenerator_Settings.type. Load and the list queries all pass their readers to FillRow,
 * which copies the columns into the fields and marks the instance as already stored. IsNewRow is
 * the shared state that decides whether Save inserts and captures the generated ActionLogID, or
 * updates by ActionLogID. Zero IDs and a DateTime.MinValue end time are written as NULL and read
 * back as those same defaults, so the defaults stand for "no value".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using CoreLab.MySql;
using System.Collections.Specialized;
using Microsoft.ApplicationBlocks.Data;
using System.Web;
using System.Security.Principal;

namespace EvbeDex.SmarterTicket.Data
{
	public class ActionLogBase
	{
		public static readonly int DBNOKEY = 0;
		/// <summary>Has this instance been saved to the DB yet. Used by Save().</summary>
		protected bool IsNewRow = true;
		/// <summary>A hashtable which can contain every field possible to load, including custom ones in the CustomFields parameter of GetList calls.</summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();
		#region Databind variables and methods
        /// <summary>ActionLogID</summary>
        public int ActionLogID = 0; // @ActionLogID
        /// <summary>TicketNumber</summary>
        public string TicketNumber = string.Empty; // @TicketNumber
        /// <summary>AgentID</summary>
        public int AgentID = 0; // @AgentID
        /// <summary>GroupID</summary>
        public int GroupID = 0; // @GroupID
        /// <summary>IsTransfer</summary>
        public bool IsTransfer = false; // @IsTransfer
        /// <summary>IsReply</summary>
        public bool IsReply = false; // @IsReply
        /// <summary>IsClose</summary>
        public bool IsClose = false; // @IsClose
        /// <summary>IsHandOff</summary>
        public bool IsHandOff = false; // @IsHandOff
        /// <summary>StartTime</summary>
        public DateTime StartTime = DateTime.MinValue; // @StartTime
        /// <summary>EndTime</summary>
        public DateTime EndTime = DateTime.MinValue; // @EndTime

		/// <summary>Returns a custom field requested during a GetList call with the customFields parameter used.</summary>
		public object GetCustomField(string fieldName)
		{
			// The hashtable indexer returns null for an unknown name instead of throwing, and the
			// lookup ignores case, so "agentid" finds a value stored as "AgentID".
			return htExtras[fieldName];
		}

		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws ArgumentException if the name is already present, compared
			// without case. The list loaders assign through the indexer instead, which overwrites.
			htExtras.Add(fieldName, fieldValue);
		}
		/// <summary>
		/// Resets every data field to its initializer value and sets IsNewRow back to true, so a
		/// later Save inserts a new row instead of updating. htExtras is left as it is.
		/// </summary>
		public void Clear()
		{
            ActionLogID = 0;
            TicketNumber = string.Empty;
            AgentID = 0;
            GroupID = 0;
            IsTransfer = false;
            IsReply = false;
            IsClose = false;
            IsHandOff = false;
            StartTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
			IsNewRow = true;
		}
		#endregion
		#region Save methods

		protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			// A null parameter array adds nothing and the command runs without parameters.
			if(ps != null)
			{
				foreach(MySqlParameter p in ps)
				{
					cmd.Parameters.Add(p);
				}
			}
		}

		public void Save()
		{
			using(new DataLayerImpersonate())
			{
				// The switch has no default case, so any other database type returns without
				// saving anything and without an error.
				switch(DataLayerGenerator_Settings.type)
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
		
		protected void Save_SQL()
		{
			if (IsNewRow)
			{
                // Runs the insert and the identity select as one batch, so Scope_Identity returns
                // the ID generated by this insert. SCOPE_IDENTITY is numeric rather than int, so
                // the value goes through ToString and int.Parse instead of a direct cast.
                using (SqlDataReader reader = SqlHelper.ExecuteReader(
					DataLayerGenerator_Settings.DBSTRING, 
					CommandType.Text, 
					"insert into [dbo].[SmarterTicket_ActionLog] ([TicketNumber], [AgentID], [GroupID], [IsTransfer], [IsReply], [IsClose], [IsHandOff], [StartTime], [EndTime]) values (@TicketNumber, @AgentID, @GroupID, @IsTransfer, @IsReply, @IsClose, @IsHandOff, @StartTime, @EndTime);  select Scope_Identity() as ActionLogID;",
					new SqlParameter("@TicketNumber", TicketNumber), 
					AgentID == 0 ? new SqlParameter("@AgentID", DBNull.Value) : new SqlParameter("@AgentID", AgentID), 
					GroupID == 0 ? new SqlParameter("@GroupID", DBNull.Value) : new SqlParameter("@GroupID", GroupID), 
					new SqlParameter("@IsTransfer", IsTransfer), 
					new SqlParameter("@IsReply", IsReply), 
					new SqlParameter("@IsClose", IsClose), 
					new SqlParameter("@IsHandOff", IsHandOff), 
					new SqlParameter("@StartTime", StartTime), 
					EndTime == DateTime.MinValue ? new SqlParameter("@EndTime", DBNull.Value) : new SqlParameter("@EndTime", EndTime)))
				{
					reader.Read();
					ActionLogID = int.Parse(reader["ActionLogID"].ToString());
				}
				// Set only after the new ID is read, so a second Save on this instance runs the
				// update below against that ID.
				this.IsNewRow = false;
			}
			else
			{
				// The update sends the same NULL mappings as the insert, plus the key that the
				// WHERE clause matches on.
				SqlParameter[] ps = new SqlParameter[] { 
					new SqlParameter("@TicketNumber", TicketNumber), 
					AgentID == 0 ? new SqlParameter("@AgentID", DBNull.Value) : new SqlParameter("@AgentID", AgentID), 
					GroupID == 0 ? new SqlParameter("@GroupID", DBNull.Value) : new SqlParameter("@GroupID", GroupID), 
					new SqlParameter("@IsTransfer", IsTransfer), 
					new SqlParameter("@IsReply", IsReply), 
					new SqlParameter("@IsClose", IsClose), 
					new SqlParameter("@IsHandOff", IsHandOff), 
					new SqlParameter("@StartTime", StartTime), 
					EndTime == DateTime.MinValue ? new SqlParameter("@EndTime", DBNull.Value) : new SqlParameter("@EndTime", EndTime),
					new SqlParameter("@ActionLogID", ActionLogID)
				};
				SqlHelper.ExecuteNonQuery(
					DataLayerGenerator_Settings.DBSTRING, 
					CommandType.Text, 
					"update [dbo].[SmarterTicket_ActionLog] set [TicketNumber]=@TicketNumber, [AgentID]=@AgentID, [GroupID]=@GroupID, [IsTransfer]=@IsTransfer, [IsReply]=@IsReply, [IsClose]=@IsClose, [IsHandOff]=@IsHandOff, [StartTime]=@StartTime, [EndTime]=@EndTime where [ActionLogID] = @ActionLogID",
					ps
				);
			}
		}

		protected void Save_MySQLDirect()
		{
			MySqlConnection connection = null;
			MySqlCommand cmd = null;
			try
			{
				if (IsNewRow)
				{
					// The insert and the read of InsertId happen under one shared lock object, so
					// two saves in this process that go through this lock cannot interleave
					// between insert and ID read.
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						connection.Open();
						cmd = new MySqlCommand("insert into SmarterTicket_ActionLog (TicketNumber, AgentID, GroupID, IsTransfer, IsReply, IsClose, IsHandOff, StartTime, EndTime) values (@TicketNumber, @AgentID, @GroupID, @IsTransfer, @IsReply, @IsClose, @IsHandOff, @StartTime, @EndTime)", connection);
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.Add("@TicketNumber", TicketNumber);
						if (AgentID == 0)
							cmd.Parameters.Add("@AgentID", DBNull.Value);
						else
							cmd.Parameters.Add("@AgentID", AgentID);
						if (GroupID == 0)
							cmd.Parameters.Add("@GroupID", DBNull.Value);
						else
							cmd.Parameters.Add("@GroupID", GroupID);
						// The MySQL path sends the booleans as integers 1 or 0, while the SQL
						// Server path passes the bool values directly.
						cmd.Parameters.Add("@IsTransfer", IsTransfer?1:0);
						cmd.Parameters.Add("@IsReply", IsReply?1:0);
						cmd.Parameters.Add("@IsClose", IsClose?1:0);
						cmd.Parameters.Add("@IsHandOff", IsHandOff?1:0);
						cmd.Parameters.Add("@StartTime", StartTime);
						if (EndTime == DateTime.MinValue)
							cmd.Parameters.Add("@EndTime", DBNull.Value);
						else
							cmd.Parameters.Add("@EndTime", EndTime);
					
						cmd.ExecuteNonQuery();
						// InsertId comes from the command that just ran the insert and is
						// converted to int for the key field.
						ActionLogID = Convert.ToInt32(cmd.InsertId);
					}
					this.IsNewRow = false;
				}
				else
				{
					connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					connection.Open();
					cmd = new MySqlCommand("update SmarterTicket_ActionLog set TicketNumber=@TicketNumber, AgentID=@AgentID, GroupID=@GroupID, IsTransfer=@IsTransfer, IsReply=@IsReply, IsClose=@IsClose, IsHandOff=@IsHandOff, StartTime=@StartTime, EndTime=@EndTime where ActionLogID = @ActionLogID", connection);
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.Add("@ActionLogID", ActionLogID);
					cmd.Parameters.Add("@TicketNumber", TicketNumber);
					if (AgentID == 0)
						cmd.Parameters.Add("@AgentID", DBNull.Value);
					else
						cmd.Parameters.Add("@AgentID", AgentID);
					if (GroupID == 0)
						cmd.Parameters.Add("@GroupID", DBNull.Value);
					else
						cmd.Parameters.Add("@GroupID", GroupID);
					cmd.Parameters.Add("@IsTransfer", IsTransfer?1:0);
					cmd.Parameters.Add("@IsReply", IsReply?1:0);
					cmd.Parameters.Add("@IsClose", IsClose?1:0);
					cmd.Parameters.Add("@IsHandOff", IsHandOff?1:0);
					cmd.Parameters.Add("@StartTime", StartTime);
					if (EndTime == DateTime.MinValue)
						cmd.Parameters.Add("@EndTime", DBNull.Value);
					else
						cmd.Parameters.Add("@EndTime", EndTime);
				
					// An update that matches no row does not raise an error here. The row count is
					// not checked.
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				// The finally block runs even when Open or Execute throws. It disposes only what
				// was created, closing the connection before disposing it.
				if (cmd != null)
					cmd.Dispose();
				
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
				}
			}
		}
		#endregion
		#region Load methods
		
		/// <summary>
		/// Uses the same backend dispatch as Save. With an unmatched type nothing loads, and the
		/// fields keep their current values.
		/// </summary>
		public void Load(int ActionLogID_in)
		{
			using(new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Load_SQL(ActionLogID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(ActionLogID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(ActionLogID_in);
						break;
				}
			}
		}
		
		protected void Load_SQL(int ActionLogID_in)
		{
		    using (SqlDataReader reader = SqlHelper.ExecuteReader(
				DataLayerGenerator_Settings.DBSTRING, 
				CommandType.Text, 
				"select * from [dbo].[SmarterTicket_ActionLog] where [ActionLogID] = @ActionLogID",
				new SqlParameter("@ActionLogID", ActionLogID_in)
			))
			{
				// When no row has that ID this throws before Clear, so the instance keeps its
				// earlier values and IsNewRow state.
				if (!reader.Read()) throw new Exception("No record present in ActionLogBase.Load()");
				// Clear sets IsNewRow to true, and FillRow then sets it to false, so a loaded
				// instance always updates on Save.
				Clear();
				FillRow(reader);
			}
		}

		protected void Load_MySQLDirect(int ActionLogID_in)
		{
			MySqlConnection connection = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			try
			{
				connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				connection.Open();
				cmd = new MySqlCommand("select * from SmarterTicket_ActionLog where ActionLogID = @ActionLogID", connection);
				cmd.CommandType = CommandType.Text;
				// Passes the key as a parameter rather than building it into the SQL text.
				FillMySQLParams(cmd, new MySqlParameter("@ActionLogID", ActionLogID_in));
				reader = cmd.ExecuteReader();
				
				// A null reader and an empty result are both reported with the same exception as
				// the SQL Server path.
				if (reader == null || !reader.Read()) throw new Exception("No record present in ActionLogBase.Load()");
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
				
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// Builds a fresh ActionLog and loads it. A missing ID shows up as the exception from Load,
		/// never as null.
		/// </summary>
		public static ActionLog Get(int ActionLogID_in)
		{
			ActionLog dataLayerItem = new ActionLog();
			dataLayerItem.Load(ActionLogID_in);
			return dataLayerItem;
		}
		#endregion
		#region Fill functions
		/// <summary>
		/// Both branches read columns by name, so the query behind the reader has to return every
		/// mapped column under these names.
		/// </summary>
		public void FillRow(IDataReader reader)
		{
			object o;
			// The branch is chosen by the IsMySQLDirect flag, not by the type switch used
			// elsewhere.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				o = reader["ActionLogID"];
				// The MySQL branch accepts NULL in every column and converts through Convert,
				// which tolerates provider types other than an exact int or bool.
				ActionLogID = (o == DBNull.Value) ? 0 : Convert.ToInt32(o);
				o = reader["TicketNumber"];
				TicketNumber = (o == DBNull.Value) ? string.Empty : o.ToString();
				o = reader["AgentID"];
				AgentID = (o == DBNull.Value) ? 0 : Convert.ToInt32(o);
				o = reader["GroupID"];
				GroupID = (o == DBNull.Value) ? 0 : Convert.ToInt32(o);
				o = reader["IsTransfer"];
				// Short-circuit evaluation turns NULL into false without calling
				// Convert.ToBoolean, which would throw on DBNull.
				IsTransfer = (o != DBNull.Value && Convert.ToBoolean(o));
				o = reader["IsReply"];
				IsReply = (o != DBNull.Value && Convert.ToBoolean(o));
				o = reader["IsClose"];
				IsClose = (o != DBNull.Value && Convert.ToBoolean(o));
				o = reader["IsHandOff"];
				IsHandOff = (o != DBNull.Value && Convert.ToBoolean(o));
				o = reader["StartTime"];
				StartTime = (o == DBNull.Value) ? DateTime.MinValue : (DateTime)(o);
				o = reader["EndTime"];
				EndTime = (o == DBNull.Value) ? DateTime.MinValue : (DateTime)(o);
			}
			else
			{
				// The SQL Server branch uses direct casts, so a NULL ActionLogID, TicketNumber or
				// StartTime, or a NULL flag column, throws InvalidCastException here. AgentID,
				// GroupID and EndTime are the only columns allowed to be NULL.
				ActionLogID = (int) reader["ActionLogID"];
				TicketNumber = (string) reader["TicketNumber"];
				o = reader["AgentID"];
				AgentID = (o == DBNull.Value) ? 0 : (int)o;
				o = reader["GroupID"];
				GroupID = (o == DBNull.Value) ? 0 : (int)o;
				IsTransfer = Convert.ToBoolean(reader["IsTransfer"]);
				IsReply = Convert.ToBoolean(reader["IsReply"]);
				IsClose = Convert.ToBoolean(reader["IsClose"]);
				IsHandOff = Convert.ToBoolean(reader["IsHandOff"]);
				StartTime = (DateTime) reader["StartTime"];
				o = reader["EndTime"];
				EndTime = (o == DBNull.Value) ? DateTime.MinValue : (DateTime)o;
			}
			// A row filled from the database counts as existing, so Save updates it.
			IsNewRow = false;
		}
		#endregion
		#region GetList functions
		public static ActionLog[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using(new DataLayerImpersonate())
			{
				// Here the default branch covers SQL Server, MSDE and any unmatched type, unlike
				// Save and Load, which skip unmatched types.
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, new string[] { }, parameters);  // no extra field support for normal getlist calls
					default:
						return GetListFromQuery_SQL(query, new string[] { }, parameters);
				}
			}
		}

		/// <summary>
		/// Each returned row becomes one ActionLog, in reader order, and an empty result gives an
		/// empty array rather than null.
		/// </summary>
		public static ActionLog[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList arrayList = new ArrayList();
			ActionLog dataLayerItem = null;
            using (SqlDataReader reader = SqlHelper.ExecuteReader(
				DataLayerGenerator_Settings.DBSTRING, 
				CommandType.Text, 
				query, 
				parameters))
			{
				while (reader.Read())
				{
					dataLayerItem = new ActionLog();
					dataLayerItem.FillRow(reader);
					// Each extra column is read by name from the current row and stored under that
					// name. A name the query does not return makes the reader throw.
					foreach(string extra in extras) dataLayerItem.htExtras[extra] = reader[extra];
					arrayList.Add(dataLayerItem);
				}
            }
			
            // Copies the ArrayList into a typed ActionLog array for the caller.
            return (ActionLog[])arrayList.ToArray(typeof(ActionLog));
		}

		public static ActionLog[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList arrayList = new ArrayList();
			ActionLog dataLayerItem = null;
			
			// The caller writes the query with SqlParameter objects once. This step produces the
			// MySQL query text and parameters that the command below uses.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData converted = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

			MySqlConnection connection = null;
			MySqlCommand cmd = null;
			MySqlDataReader reader = null;
			try
			{
				connection = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				connection.Open();
				cmd = new MySqlCommand(converted.query, connection);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, converted.parameters);
				reader = cmd.ExecuteReader();
				
				while (reader.Read())
				{
					dataLayerItem = new ActionLog();
					dataLayerItem.FillRow(reader);
					foreach(string extra in extras) dataLayerItem.htExtras[extra] = reader[extra];
					arrayList.Add(dataLayerItem);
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
				{
					cmd.Dispose();
				}
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
				}
			}
			
			return (ActionLog[])arrayList.ToArray(typeof(ActionLog));
		}

		/// <summary>
		/// Uses the same dispatch as GetListFromQuery but passes the caller's extra column names
		/// through, so GetCustomField can read them afterwards.
		/// </summary>
		public static ActionLog[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using(new DataLayerImpersonate())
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

		public static ActionLog GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			// Starts as an empty array, so an unmatched database type falls through to the length
			// check and returns null.
			ActionLog[] dataLayerItems = new ActionLog[] { };
			using(new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						dataLayerItems = GetListFromQuery_SQL(query, new string[] { }, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						dataLayerItems = GetListFromQuery_SQL(query, new string[] { }, parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						dataLayerItems = GetListFromQuery_MySQLDirect(query, new string[] { }, parameters);
						break;
				}
			}
			
			// Returns null unless exactly one row came back. Zero rows and two or more rows both
			// give null, and the second case is indistinguishable from "not found".
			if (dataLayerItems.Length != 1) return null;
			return dataLayerItems[0];
		}
		#endregion
	}
}
