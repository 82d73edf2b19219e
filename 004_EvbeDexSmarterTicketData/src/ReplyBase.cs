namespace EvbeDex.SmarterTicket.Data
{
	using System;

	/// <summary>
	/// Table: SmarterTicket_Reply
	///		Represents the SQL data table: SmarterTicket_Reply
	///		Also maintains any custom fields that may have been retrieved in a query.
	/// </summary>
	public class ReplyBase
	{
		public static readonly int DBNOKEY = 0;
		protected bool IsNewRow = true;
		protected System.Collections.Hashtable htExtras = System.Collections.Specialized.CollectionsUtil.CreateCaseInsensitiveHashtable();

		public long ReplyID = 0;
		public string TicketNumber = string.Empty;
		public System.Int32 AgentID = 0;
		public DateTime ReceiveTime = DateTime.MinValue;
		public string Subject = string.Empty;
		public string BodyText = string.Empty;
		public string BodyHtml = string.Empty;
		public string FromAddress = string.Empty;
		public bool ToCustomer = false;
		public string FullMimeText = string.Empty;
		public string ToAddress = string.Empty;
		public bool FromCustomer = false;
		public bool InitialFromCustomer = false;
		public System.Int32 FullMimeCompressionMethod = 0;
		public byte[] FullMimeData = new byte[0];



		/// <summary>
		/// Gets a custom field value from the associated hashtable extras
		/// If this has been derived from a query with custom fields (see GetListFromQueryWithCustomFields), you can use
		/// this method to get the values of the extra fields
		/// </summary>
		/// <param name="fieldName">The custom field name to retrieve</param>
		/// <returns>The value for the custom field</returns>
		public Object GetCustomField(string fieldName)
		{
			// The hashtable ignores case in key names. A name that was never added returns null.
			return htExtras[fieldName];
		}

		/// <summary>
		/// Adds a custom field to this object
		/// </summary>
		/// <param name="fieldName">The field name</param>
		/// <param name="fieldValue">The field value</param>
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws ArgumentException if the name, compared without case, is
			// already present. The query loaders set extras with the indexer instead, which
			// overwrites.
			htExtras.Add(fieldName, fieldValue);
		}

		/// <summary>
		/// Clears the values in this class to make it a new, clean object
		/// </summary>
		public void Clear()
		{
						this.ReplyID = 0;

			this.TicketNumber = string.Empty;

			this.AgentID = 0;

			this.ReceiveTime = DateTime.MinValue;

			this.Subject = string.Empty;

			this.BodyText = string.Empty;

			this.BodyHtml = string.Empty;

			this.FromAddress = string.Empty;

			this.ToCustomer = false;

			this.FullMimeText = string.Empty;

			this.ToAddress = string.Empty;

			this.FromCustomer = false;

			this.InitialFromCustomer = false;

			this.FullMimeCompressionMethod = 0;

			this.FullMimeData = new byte[0];


			// Custom fields in htExtras are not removed here. They stay on the object after Clear.
			IsNewRow = true;
		}

		/// <summary>
		/// Adds the parameters to the MySqlCommand
		/// </summary>
		/// <param name="cmd">The command</param>
		/// <param name="ps">Parameters</param>
		protected static void FillMySQLParams(CoreLab.MySql.MySqlCommand cmd, params CoreLab.MySql.MySqlParameter[] ps)
		{
			if (ps != null)
				foreach (CoreLab.MySql.MySqlParameter p in ps) cmd.Parameters.Add(p);
		}

		/// <summary>
		/// Figures out what type of database server to use and calls its associated save method (which either adds/updates the data).
		/// </summary>
		public void Save()
		{
			// Every save, load and query runs inside DataLayerImpersonate, which is disposed when
			// the block ends, even if the database call throws.
			using (new DataLayerImpersonate())
			{
				// For an unrecognised database type nothing is saved and no error is raised.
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

		/// <summary>
		/// Runs an insert when IsNewRow is true and an update keyed on ReplyID otherwise, so
		/// ReplyID must hold a loaded or inserted key before an update is sent.
		/// </summary>
		protected void Save_SQL()
		{
			if (IsNewRow)
			{
				System.Data.SqlClient.SqlDataReader r = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(
					DataLayerGenerator_Settings.DBSTRING,
					System.Data.CommandType.Text,
					@"insert into [dbo].[SmarterTicket_Reply] ([TicketNumber], [AgentID], [ReceiveTime], [Subject], [BodyText], [BodyHtml], [FromAddress], [ToCustomer], [FullMimeText], [ToAddress], [FromCustomer], [InitialFromCustomer], [FullMimeCompressionMethod], [FullMimeData]) values (@TicketNumber, @AgentID, @ReceiveTime, @Subject, @BodyText, @BodyHtml, @FromAddress, @ToCustomer, @FullMimeText, @ToAddress, @FromCustomer, @InitialFromCustomer, @FullMimeCompressionMethod, @FullMimeData);  select Scope_Identity() as ReplyID;",
					new System.Data.SqlClient.SqlParameter("@TicketNumber",this.TicketNumber),
					(this.AgentID == 0) ? new System.Data.SqlClient.SqlParameter("@AgentID",System.DBNull.Value) : new System.Data.SqlClient.SqlParameter("@AgentID",this.AgentID),
					new System.Data.SqlClient.SqlParameter("@ReceiveTime",this.ReceiveTime),
					new System.Data.SqlClient.SqlParameter("@Subject",this.Subject),
					new System.Data.SqlClient.SqlParameter("@BodyText",this.BodyText),
					new System.Data.SqlClient.SqlParameter("@BodyHtml",this.BodyHtml),
					new System.Data.SqlClient.SqlParameter("@FromAddress",this.FromAddress),
					new System.Data.SqlClient.SqlParameter("@ToCustomer",this.ToCustomer),
					new System.Data.SqlClient.SqlParameter("@FullMimeText",this.FullMimeText),
					new System.Data.SqlClient.SqlParameter("@ToAddress",this.ToAddress),
					new System.Data.SqlClient.SqlParameter("@FromCustomer",this.FromCustomer),
					new System.Data.SqlClient.SqlParameter("@InitialFromCustomer",this.InitialFromCustomer),
					new System.Data.SqlClient.SqlParameter("@FullMimeCompressionMethod",this.FullMimeCompressionMethod),
					(this.FullMimeData == null) ? new System.Data.SqlClient.SqlParameter("@FullMimeData",System.DBNull.Value) : new System.Data.SqlClient.SqlParameter("@FullMimeData",this.FullMimeData)
					);
				try
				{
					r.Read();
					// Scope_Identity() comes back as a decimal, so it goes through ToString and
					// long.Parse rather than a direct cast. It is read in the same batch as the
					// insert, so it gives this row's identity and not one produced by a trigger.
					this.ReplyID = long.Parse(r["ReplyID"].ToString());
				} 
				finally
				{
					// Disposing the reader ends the SqlHelper call, which also closes the
					// connection it opened for this reader.
					if (r != null) r.Dispose();
				}
				// After this the next Save on the same object runs the update branch and not a
				// second insert.
				IsNewRow = false;
			}
			else
			{
				Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(
					DataLayerGenerator_Settings.DBSTRING,
					System.Data.CommandType.Text,
					@"update [dbo].[SmarterTicket_Reply] set [TicketNumber]=@TicketNumber, [AgentID]=@AgentID, [ReceiveTime]=@ReceiveTime, [Subject]=@Subject, [BodyText]=@BodyText, [BodyHtml]=@BodyHtml, [FromAddress]=@FromAddress, [ToCustomer]=@ToCustomer, [FullMimeText]=@FullMimeText, [ToAddress]=@ToAddress, [FromCustomer]=@FromCustomer, [InitialFromCustomer]=@InitialFromCustomer, [FullMimeCompressionMethod]=@FullMimeCompressionMethod, [FullMimeData]=@FullMimeData where [ReplyID] = @ReplyID",
					new System.Data.SqlClient.SqlParameter("@TicketNumber",this.TicketNumber),
					(this.AgentID == 0) ? new System.Data.SqlClient.SqlParameter("@AgentID",System.DBNull.Value) : new System.Data.SqlClient.SqlParameter("@AgentID",this.AgentID),
					new System.Data.SqlClient.SqlParameter("@ReceiveTime",this.ReceiveTime),
					new System.Data.SqlClient.SqlParameter("@Subject",this.Subject),
					new System.Data.SqlClient.SqlParameter("@BodyText",this.BodyText),
					new System.Data.SqlClient.SqlParameter("@BodyHtml",this.BodyHtml),
					new System.Data.SqlClient.SqlParameter("@FromAddress",this.FromAddress),
					new System.Data.SqlClient.SqlParameter("@ToCustomer",this.ToCustomer),
					new System.Data.SqlClient.SqlParameter("@FullMimeText",this.FullMimeText),
					new System.Data.SqlClient.SqlParameter("@ToAddress",this.ToAddress),
					new System.Data.SqlClient.SqlParameter("@FromCustomer",this.FromCustomer),
					new System.Data.SqlClient.SqlParameter("@InitialFromCustomer",this.InitialFromCustomer),
					new System.Data.SqlClient.SqlParameter("@FullMimeCompressionMethod",this.FullMimeCompressionMethod),
					(this.FullMimeData == null) ? new System.Data.SqlClient.SqlParameter("@FullMimeData",System.DBNull.Value) : new System.Data.SqlClient.SqlParameter("@FullMimeData",this.FullMimeData),
					new System.Data.SqlClient.SqlParameter("@ReplyID",this.ReplyID)
					);
			}
		}

		protected void Save_MySQLDirect()
		{
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand command = null;
			try
			{
				if (IsNewRow)
				{
					// The insert and the InsertId read are done together under the shared lock, so
					// another save made through this lock cannot come between them.
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						conn.Open();
						command = new CoreLab.MySql.MySqlCommand(@"insert into SmarterTicket_Reply (TicketNumber, AgentID, ReceiveTime, Subject, BodyText, BodyHtml, FromAddress, ToCustomer, FullMimeText, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod, FullMimeData) values (@TicketNumber, @AgentID, @ReceiveTime, @Subject, @BodyText, @BodyHtml, @FromAddress, @ToCustomer, @FullMimeText, @ToAddress, @FromCustomer, @InitialFromCustomer, @FullMimeCompressionMethod, @FullMimeData)",conn);
							command.CommandType = System.Data.CommandType.Text;
							command.Parameters.Add("@TicketNumber", this.TicketNumber);
						if (this.AgentID == 0)
							command.Parameters.Add("@AgentID",System.DBNull.Value);
						else
							command.Parameters.Add("@AgentID", this.AgentID);
						command.Parameters.Add("@ReceiveTime", this.ReceiveTime);
						command.Parameters.Add("@Subject", this.Subject);
						command.Parameters.Add("@BodyText", this.BodyText);
						command.Parameters.Add("@BodyHtml", this.BodyHtml);
						command.Parameters.Add("@FromAddress", this.FromAddress);
						// The three flags are sent as 1 or 0 rather than bool. FillRow reads them
						// back with Convert.ToBoolean, which accepts either form.
						command.Parameters.Add("@ToCustomer", this.ToCustomer ? 1 : 0);
						command.Parameters.Add("@FullMimeText", this.FullMimeText);
						command.Parameters.Add("@ToAddress", this.ToAddress);
						command.Parameters.Add("@FromCustomer", this.FromCustomer ? 1 : 0);
						command.Parameters.Add("@InitialFromCustomer", this.InitialFromCustomer ? 1 : 0);
						command.Parameters.Add("@FullMimeCompressionMethod", this.FullMimeCompressionMethod);
						if (this.FullMimeData == null)
							command.Parameters.Add("@FullMimeData",System.DBNull.Value);
						else
							command.Parameters.Add("@FullMimeData", this.FullMimeData);
						command.ExecuteNonQuery();
						// InsertId is read from the command that just ran the insert, on the same
						// open connection, so it gives this row's key.
						this.ReplyID = Convert.ToInt32(command.InsertId);
					}
					// IsNewRow is set only after the insert succeeds. If the insert throws, the
					// object stays new and the next Save tries the insert again.
					IsNewRow = false;
				}
				else
				{
					conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					command = new CoreLab.MySql.MySqlCommand(@"update SmarterTicket_Reply set TicketNumber=@TicketNumber, AgentID=@AgentID, ReceiveTime=@ReceiveTime, Subject=@Subject, BodyText=@BodyText, BodyHtml=@BodyHtml, FromAddress=@FromAddress, ToCustomer=@ToCustomer, FullMimeText=@FullMimeText, ToAddress=@ToAddress, FromCustomer=@FromCustomer, InitialFromCustomer=@InitialFromCustomer, FullMimeCompressionMethod=@FullMimeCompressionMethod, FullMimeData=@FullMimeData where ReplyID = @ReplyID",conn);
							command.CommandType = System.Data.CommandType.Text;
							command.Parameters.Add("@ReplyID", this.ReplyID);
						command.Parameters.Add("@TicketNumber", this.TicketNumber);
						if (this.AgentID == 0)
							command.Parameters.Add("@AgentID",System.DBNull.Value);
						else
							command.Parameters.Add("@AgentID", this.AgentID);
						command.Parameters.Add("@ReceiveTime", this.ReceiveTime);
						command.Parameters.Add("@Subject", this.Subject);
						command.Parameters.Add("@BodyText", this.BodyText);
						command.Parameters.Add("@BodyHtml", this.BodyHtml);
						command.Parameters.Add("@FromAddress", this.FromAddress);
						command.Parameters.Add("@ToCustomer", this.ToCustomer ? 1 : 0);
						command.Parameters.Add("@FullMimeText", this.FullMimeText);
						command.Parameters.Add("@ToAddress", this.ToAddress);
						command.Parameters.Add("@FromCustomer", this.FromCustomer ? 1 : 0);
						command.Parameters.Add("@InitialFromCustomer", this.InitialFromCustomer ? 1 : 0);
						command.Parameters.Add("@FullMimeCompressionMethod", this.FullMimeCompressionMethod);
						if (this.FullMimeData == null)
							command.Parameters.Add("@FullMimeData",System.DBNull.Value);
						else
							command.Parameters.Add("@FullMimeData", this.FullMimeData);
						command.ExecuteNonQuery();
				}
			}
			finally
			{
				// The command and connection are released in the finally block, so a failed insert
				// or update does not leave the connection open.
				if (command != null)
					command.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}

		/// <summary>
		/// Determines the database server/access type and then loads a record based on its key into this object.  
		/// </summary>
		public void Load(long ReplyID_in)
		{
			using (new DataLayerImpersonate())
			{
				// For an unrecognised database type nothing is loaded and the object keeps its
				// current values.
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Load_SQL(ReplyID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(ReplyID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(ReplyID_in);
						break;
				}
			}
		}
		protected void Load_SQL(long ReplyID_in)
		{
			System.Data.SqlClient.SqlDataReader r = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(
				DataLayerGenerator_Settings.DBSTRING,
				System.Data.CommandType.Text,
				@"select * from [dbo].[SmarterTicket_Reply] where [ReplyID] = @ReplyID",
				new System.Data.SqlClient.SqlParameter("@ReplyID",ReplyID_in)
				);
			try
			{
				// Only the first row is read. Any further rows the query returns are ignored.
				if (!r.Read())
					throw new Exception("No record present in ReplyBase.Load()");
				// Clear runs only after a row is found. When Load throws because no row matched,
				// the object keeps its earlier values.
				Clear();
				FillRow(r);
			}
			finally
			{
				if (r != null) r.Dispose();
			}
		}

		protected void Load_MySQLDirect(long ReplyID_in)
		{
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand command = null;
			CoreLab.MySql.MySqlDataReader r = null;
			try
			{
				conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				command = new CoreLab.MySql.MySqlCommand(@"select * from SmarterTicket_Reply where ReplyID = @ReplyID",conn);
				command.CommandType = System.Data.CommandType.Text;
				FillMySQLParams(command, 
					new CoreLab.MySql.MySqlParameter("@ReplyID", ReplyID_in)
					);
				r = command.ExecuteReader();
				// A missing reader and an empty result are both reported as the same
				// missing-record exception.
				if ((r == null) || (!r.Read()))
					throw new Exception("No record present in ReplyBase.Load()");
				Clear();
				FillRow(r);
			} 
			finally 
			{
				if (r != null) 
				{
					r.Close();
					r.Dispose();
				}
				if (command != null)
					command.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets an object by its key
		/// </summary>
		/// <param name="ReplyID_in">The Key Field</param>
		/// <returns>A Reply with the key requested</returns>
		public static Reply Get(long ReplyID_in)
		{
			// Throws if no row has this key, so the result is never an empty object.
			Reply ret = new Reply();
			ret.Load(ReplyID_in);
			return ret;
		}

		/// <summary>
		/// Fills up this object with the values from an IDataReader.
		/// </summary>
		/// <param name="reader">The reader with the current row representing the row to be gotten and filled into this object</param>
		public void FillRow(System.Data.IDataReader reader)
		{
			object tempValue;
			
			// The MySQL branch turns DBNull into a default for every column. The other branch
			// casts most columns directly, and casting DBNull throws InvalidCastException, so
			// there only AgentID and FullMimeData may be NULL.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{

			tempValue = reader["ReplyID"];
			this.ReplyID = (tempValue == System.DBNull.Value) ? 0 :
				Convert.ToInt64(tempValue);


			tempValue = reader["TicketNumber"];
			this.TicketNumber = (tempValue == System.DBNull.Value) ? string.Empty :
				tempValue.ToString();

			tempValue = reader["AgentID"];
			this.AgentID = (tempValue == System.DBNull.Value) ? 0 :
				Convert.ToInt32(tempValue);

			tempValue = reader["ReceiveTime"];
			this.ReceiveTime = (tempValue == System.DBNull.Value) ? System.DateTime.MinValue :
				(System.DateTime)tempValue;

			tempValue = reader["Subject"];
			this.Subject = (tempValue == System.DBNull.Value) ? string.Empty :
				tempValue.ToString();

			tempValue = reader["BodyText"];
			this.BodyText = (tempValue == System.DBNull.Value) ? string.Empty :
				tempValue.ToString();

			tempValue = reader["BodyHtml"];
			this.BodyHtml = (tempValue == System.DBNull.Value) ? string.Empty :
				tempValue.ToString();

			tempValue = reader["FromAddress"];
			this.FromAddress = (tempValue == System.DBNull.Value) ? string.Empty :
				tempValue.ToString();

			tempValue = reader["ToCustomer"];
			this.ToCustomer = (tempValue == System.DBNull.Value) ? false :
				Convert.ToBoolean(tempValue);

			tempValue = reader["FullMimeText"];
			this.FullMimeText = (tempValue == System.DBNull.Value) ? string.Empty :
				tempValue.ToString();

			tempValue = reader["ToAddress"];
			this.ToAddress = (tempValue == System.DBNull.Value) ? string.Empty :
				tempValue.ToString();

			tempValue = reader["FromCustomer"];
			this.FromCustomer = (tempValue == System.DBNull.Value) ? false :
				Convert.ToBoolean(tempValue);

			tempValue = reader["InitialFromCustomer"];
			this.InitialFromCustomer = (tempValue == System.DBNull.Value) ? false :
				Convert.ToBoolean(tempValue);

			tempValue = reader["FullMimeCompressionMethod"];
			this.FullMimeCompressionMethod = (tempValue == System.DBNull.Value) ? 0 :
				Convert.ToInt32(tempValue);

			tempValue = reader["FullMimeData"];
			// The bytes are copied into an array this object owns, so later changes to it do not
			// reach the reader's value. NULL becomes an empty array, never null.
			this.FullMimeData = (tempValue == System.DBNull.Value) ? new byte[0] : new byte[((byte[])tempValue).Length];
			if (tempValue != System.DBNull.Value) System.Array.Copy((byte[])tempValue,0,this.FullMimeData,0,((byte[])tempValue).Length);

			}
			else
			{

			// This direct cast expects a bigint column. An int column would make the unboxing
			// throw.
			this.ReplyID = (long)reader["ReplyID"];

			this.TicketNumber = (string)reader["TicketNumber"];

			tempValue = reader["AgentID"];
			this.AgentID = (tempValue == System.DBNull.Value) ? 0 : (System.Int32)tempValue;

			this.ReceiveTime = (System.DateTime)reader["ReceiveTime"];

			this.Subject = (string)reader["Subject"];

			this.BodyText = (string)reader["BodyText"];

			this.BodyHtml = (string)reader["BodyHtml"];

			this.FromAddress = (string)reader["FromAddress"];

			this.ToCustomer = Convert.ToBoolean(reader["ToCustomer"]);

			this.FullMimeText = (string)reader["FullMimeText"];

			this.ToAddress = (string)reader["ToAddress"];

			this.FromCustomer = Convert.ToBoolean(reader["FromCustomer"]);

			this.InitialFromCustomer = Convert.ToBoolean(reader["InitialFromCustomer"]);

			this.FullMimeCompressionMethod = (System.Int32)reader["FullMimeCompressionMethod"];

			tempValue = reader["FullMimeData"];
			this.FullMimeData = (tempValue == System.DBNull.Value) ? new byte[0] : new byte[((byte[])tempValue).Length];
			if (tempValue != System.DBNull.Value) System.Array.Copy((byte[])tempValue,0,this.FullMimeData,0,((byte[])tempValue).Length);

			}

			// After loading, the object counts as an existing row, so Save will update by ReplyID.
			IsNewRow = false;
			
		}

		/// <summary>
		/// Gets multiple Reply objects from a query
		/// </summary>
		/// <param name="query">T-SQL query that doesn't include custom fields</param>
		/// <param name="parameters">SqlParameter[] array of query paramaters (if necessary)</param>
		/// <returns>Array of Reply items</returns>
		public static Reply[] GetListFromQuery(string query, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			Reply[] ret;
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						ret = GetListFromQuery_MySQLDirect(query, new string[0], parameters);
						break;
					// Every database type other than MySQLDirect, including an unrecognised one,
					// is sent to the SQL Server path.
					default:
						ret = GetListFromQuery_SQL(query, new string[0], parameters);
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets multiple Reply objects from a query
		/// </summary>
		/// <param name="query">T-SQL query</param>
		/// <param name="extras">Any extra fields in the query result that are needed outside of the object.  These field names will be maintained and validated to be part of the query result.</param>
		/// <param name="parameters">SqlParameter[] array of query paramaters (if necessary)</param>
		/// <returns>Array of Reply items</returns>
		public static Reply[] GetListFromQuery_SQL(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			System.Collections.ArrayList ret = new System.Collections.ArrayList();
			Reply newOb = null;
			using (System.Data.SqlClient.SqlDataReader r = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, System.Data.CommandType.Text, query, parameters))
			{
				while (r.Read())
				{
					newOb = new Reply();
					newOb.FillRow(r);
					// Each extra name must be a column in the result. Indexing a name that is not
					// there throws, which ends the whole call. Extras are set by indexer, so a
					// name listed twice simply keeps the last value.
					foreach (string col in extras) newOb.htExtras[col] = r[col];
					ret.Add(newOb);
				}
			}
			return (Reply[])ret.ToArray(typeof(Reply));
		}

		/// <summary>
		/// Gets multiple Reply objects from a query using MySQL formatted query and parmaeters
		/// This is used internally by GetListFromQuery
		/// </summary>
		/// <param name="query">MySQL query</param>
		/// <param name="extras">Any extra fields in the query that are needed after the object is returned</param>
		/// <param name="parameters">SqlParameters that were passed into the method and will be in a SQL format that needs conversion first</param>
		/// <returns>Array of Reply items</returns>
		public static Reply[] GetListFromQuery_MySQLDirect(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			System.Collections.ArrayList ret = new System.Collections.ArrayList();
			Reply newOb = null;
			// The SQL Server style query and parameters are rewritten into the form MySQL expects
			// before the command is built.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData cd = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand command = null;
			CoreLab.MySql.MySqlDataReader r = null;
			try
			{
				conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				command = new CoreLab.MySql.MySqlCommand(cd.query, conn);
				command.CommandType = System.Data.CommandType.Text;
				// FillMySQLParams accepts a null array and then adds no parameters.
				FillMySQLParams(command, cd.parameters);
				r = command.ExecuteReader();
				while (r.Read())
				{
					newOb = new Reply();
					newOb.FillRow(r);
					foreach (string col in extras) newOb.htExtras[col] = r[col];
					ret.Add(newOb);
				}
			}
			finally
			{
				if (r != null)
				{
					r.Close();
					r.Dispose();
				}
				if (command != null)
					command.Dispose();

				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return (Reply[])ret.ToArray(typeof(Reply));
		}

		/// <summary>
		/// Gets multiple Reply objects from a query with custom fields
		/// </summary>
		/// <param name="query">T-SQL query</param>
		/// <param name="extras">Any extra fields in the query result that are needed outside of the object.  These field names will be maintained and validated to be part of the query result.</param>
		/// <param name="parameters">SqlParameter[] array of query paramaters (if necessary)</param>
		/// <returns>Array of Reply items</returns>
		public static Reply[] GetListFromQueryWithCustomFields(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			Reply[] ret;
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						ret = GetListFromQuery_MySQLDirect(query, extras, parameters);
						break;
					default:
						ret = GetListFromQuery_SQL(query, extras, parameters);
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets a Reply object from a query
		/// this method assumes that only one record will be returned
		/// </summary>
		/// <param name="query">T-SQL query</param>
		/// <param name="parameters">SqlParameter[] array of query paramaters (if necessary)</param>
		/// <returns>The object returned by the query</returns>
		public static Reply GetItemFromQuery(string query, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			// Starts as an empty array, so an unrecognised database type ends with a null return.
			Reply[] items = new Reply[0];
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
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
				}
			}
			// Returns null both when no row matches and when more than one row matches, so a null
			// result does not mean the record is missing.
			if (items.Length != 1) return null;
			return items[0];
		}
	
	}
}
