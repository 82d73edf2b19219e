/*
 * Maps one row of the SmarterTicket_AgentGroup table onto public fields and moves it to and from
 * either SQL Server/MSDE or MySQL, choosing the path from DataLayerGenerator_Settings.type. Save,
 * Load and the query methods each run inside a DataLayerImpersonate scope and dispatch to an _SQL
 * or _MySQLDirect variant. IsNewRow is the shared state that makes Save insert or update: a
 * successful insert or FillRow clears it, and Clear sets it again. Within this class FillRow is
 * where a reader row becomes field values, and the list queries reuse it before copying extra
 * columns into htExtras. A DeletionDate of DateTime.MinValue stands for a database null in both
 * directions.
 */
#region Using directives

using EvbeDex.SmarterTicket.Data;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using CoreLab.Common;
using CoreLab.MySql;
using Microsoft.ApplicationBlocks.Data;

#endregion

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Holds one agent group record plus any extra query columns, and carries both the instance
	/// persistence methods and the static query helpers.
	/// </summary>
	public class AgentGroupBase
	{
		/// <summary>
		/// Lookup ignores case because htExtras is case-insensitive, and a name that was never
		/// added yields null rather than an exception.
		/// </summary>
		public object GetCustomField(string fieldName)
		{
			return htExtras[fieldName];
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException if the name already exists, ignoring case; the
		/// list queries instead assign through the indexer, which overwrites.
		/// </summary>
		public void AddCustomField(string fieldName,object fieldValue)
		{
			htExtras.Add(fieldName,fieldValue);
		}

		/// <summary>
		/// Resets every mapped field to the same defaults as its initializer; htExtras is left as
		/// it is.
		/// </summary>
		public void Clear()
		{
			GroupID = 0;
			GroupName = string.Empty;
			GroupDescription = string.Empty;
			DepartmentID = 0;
			IsDeleted = false;
			DeletionDate = DateTime.MinValue;
			GroupAlertAddress = string.Empty;
			GroupAlertOption = 0;

			// Marking the row new makes the next Save insert rather than update the row whose
			// GroupID was just zeroed.
			IsNewRow = true;
		}

		/// <summary>
		/// Used only for internal derived classes in data layer for direct mysql data management using coremysql
		/// </summary>
		///<param name="cmd">The MySqlCommand to add the parameters to</param>
		///<param name="ps">The parameters</param>
		protected static void FillMySQLParams(MySqlCommand cmd,params MySqlParameter[] ps)
		{
			// A null params array adds nothing, so the command runs with no parameters.
			if ( ps != null ) {
				foreach ( MySqlParameter p in ps ) {
					cmd.Parameters.Add(p);
				}
			}
		}

		/// <summary>
		/// Saves the object to the data store
		/// </summary>
		public void Save()
		{
			using ( new DataLayerImpersonate() ) {
				// There is no default branch, so any other type value falls through and nothing is
				// written.
				switch ( DataLayerGenerator_Settings.type ) {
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
			if ( IsNewRow ) {
				// The insert and Scope_Identity() run in one batch, so the reader's single row
				// carries the key generated by this insert; a MinValue DeletionDate is sent as
				// DBNull.
				using ( SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING,CommandType.Text,@"insert into [dbo].[SmarterTicket_AgentGroup] ([GroupName], [GroupDescription], [DepartmentID], [IsDeleted], [DeletionDate], [GroupAlertAddress], [GroupAlertOption]) values (@GroupName, @GroupDescription, @DepartmentID, @IsDeleted, @DeletionDate, @GroupAlertAddress, @GroupAlertOption);  select Scope_Identity() as GroupID;",new SqlParameter("@GroupName",GroupName),new SqlParameter("@GroupDescription",GroupDescription),new SqlParameter("@DepartmentID",DepartmentID),new SqlParameter("@IsDeleted",IsDeleted),DeletionDate == DateTime.MinValue ? new SqlParameter("@DeletionDate",DBNull.Value) : new SqlParameter("@DeletionDate",DeletionDate),new SqlParameter("@GroupAlertAddress",GroupAlertAddress),new SqlParameter("@GroupAlertOption",GroupAlertOption)) ) {
					rdr.Read();
					// The identity comes back as a numeric rather than an int, so it is parsed
					// from its text, e.g. "42" becomes 42.
					GroupID = int.Parse(rdr["GroupID"].ToString());
				}
				// Reached only when the insert succeeds; an exception leaves the object new, so a
				// retry inserts again.
				IsNewRow = false;
			}
			else {
				// Keyed on GroupID alone; if no row has that key the statement changes nothing and
				// raises no error.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING,CommandType.Text,@"update [dbo].[SmarterTicket_AgentGroup] set [GroupName]=@GroupName, [GroupDescription]=@GroupDescription, [DepartmentID]=@DepartmentID, [IsDeleted]=@IsDeleted, [DeletionDate]=@DeletionDate, [GroupAlertAddress]=@GroupAlertAddress, [GroupAlertOption]=@GroupAlertOption where [GroupID] = @GroupID",new SqlParameter("@GroupName",GroupName),new SqlParameter("@GroupDescription",GroupDescription),new SqlParameter("@DepartmentID",DepartmentID),new SqlParameter("@IsDeleted",IsDeleted),DeletionDate == DateTime.MinValue ? new SqlParameter("@DeletionDate",DBNull.Value) : new SqlParameter("@DeletionDate",DeletionDate),new SqlParameter("@GroupAlertAddress",GroupAlertAddress),new SqlParameter("@GroupAlertOption",GroupAlertOption),new SqlParameter("@GroupID",GroupID));
			}
		}

		protected void Save_MySQLDirect()
		{
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			try {
				if ( IsNewRow ) {
					// The shared lock keeps the insert and the read of its generated key from
					// running while another save holds the same lock object.
					lock ( DataLayerGenerator_Settings.ensureNoOtherSaves ) {
						conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						conn.Open();
						cmd = new MySqlCommand("insert into SmarterTicket_AgentGroup (GroupName, GroupDescription, DepartmentID, IsDeleted, DeletionDate, GroupAlertAddress, GroupAlertOption) values (@GroupName, @GroupDescription, @DepartmentID, @IsDeleted, @DeletionDate, @GroupAlertAddress, @GroupAlertOption)",conn);
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.Add("@GroupName",GroupName);
						cmd.Parameters.Add("@GroupDescription",GroupDescription);
						cmd.Parameters.Add("@DepartmentID",DepartmentID);
						// IsDeleted is sent as the integer 1 or 0 rather than as a bool.
						cmd.Parameters.Add("@IsDeleted",(IsDeleted ? 1 : 0));
						if ( DeletionDate == DateTime.MinValue ) {
							cmd.Parameters.Add("@DeletionDate",DBNull.Value);
						}
						else {
							cmd.Parameters.Add("@DeletionDate",DeletionDate);
						}
						cmd.Parameters.Add("@GroupAlertAddress",GroupAlertAddress);
						cmd.Parameters.Add("@GroupAlertOption",GroupAlertOption);
						cmd.ExecuteNonQuery();
						// InsertId is read from the same command that ran the insert, so it holds
						// the key generated for this row.
						GroupID = Convert.ToInt32(cmd.InsertId);
					}
					IsNewRow = false;
				}
				else {
					conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd = new MySqlCommand("update SmarterTicket_AgentGroup set GroupName=@GroupName, GroupDescription=@GroupDescription, DepartmentID=@DepartmentID, IsDeleted=@IsDeleted, DeletionDate=@DeletionDate, GroupAlertAddress=@GroupAlertAddress, GroupAlertOption=@GroupAlertOption where GroupID = @GroupID",conn);
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.Add("@GroupID",GroupID);
					cmd.Parameters.Add("@GroupName",GroupName);
					cmd.Parameters.Add("@GroupDescription",GroupDescription);
					cmd.Parameters.Add("@DepartmentID",DepartmentID);
					cmd.Parameters.Add("@IsDeleted",(IsDeleted ? 1 : 0));
					if ( DeletionDate == DateTime.MinValue ) {
						cmd.Parameters.Add("@DeletionDate",DBNull.Value);
					}
					else {
						cmd.Parameters.Add("@DeletionDate",DeletionDate);
					}
					cmd.Parameters.Add("@GroupAlertAddress",GroupAlertAddress);
					cmd.Parameters.Add("@GroupAlertOption",GroupAlertOption);
					cmd.ExecuteNonQuery();
				}
			}
			finally {
				// Cleanup runs on success and on failure; each object is disposed only if it was
				// created before any exception.
				if ( cmd != null ) {
					cmd.Dispose();
				}
				if ( conn != null ) {
					conn.Close();
					conn.Dispose();
				}
			}
		}

		/// <summary>
		/// Loads the object from the the data store
		/// </summary>
		/// <param name=GroupID_in>The key field from which to load the object</param>
		public void Load(int GroupID_in)
		{
			using ( new DataLayerImpersonate() ) {
				// As in Save, an unrecognized type matches no case and the fields keep their
				// current values.
				switch ( DataLayerGenerator_Settings.type ) {
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						Load_SQL(GroupID_in);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						Load_SQL(GroupID_in);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						Load_MySQLDirect(GroupID_in);
						break;
				}
			}
		}

		protected void Load_SQL(int GroupID_in)
		{
			using ( SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING,CommandType.Text,@"select * from [dbo].[SmarterTicket_AgentGroup] where [GroupID] = @GroupID",new SqlParameter("@GroupID",GroupID_in)) ) {
				// A missing key throws before Clear runs, so the object's existing field values
				// survive the failed load.
				if ( !rdr.Read() ) {
					throw new Exception("No record present in AgentGroupBase.Load()");
				}
				// Clear sets IsNewRow to true, and FillRow then overwrites every field and sets it
				// back to false.
				Clear();
				FillRow(rdr);
			}
		}

		protected void Load_MySQLDirect(int GroupID_in)
		{
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader rdr = null;
			try {
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new MySqlCommand("select * from SmarterTicket_AgentGroup where GroupID = @GroupID",conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd,new MySqlParameter("@GroupID",GroupID_in));
				rdr = cmd.ExecuteReader();
				// A null reader is handled like an empty result.
				if ( rdr == null || !rdr.Read() ) {
					throw new Exception("No record present in AgentGroupBase.Load()");
				}
				Clear();
				FillRow(rdr);
			}
			finally {
				if ( rdr != null ) {
					rdr.Close();
					rdr.Dispose();
				}
				if ( cmd != null ) {
					cmd.Dispose();
				}
				if ( conn != null ) {
					conn.Close();
					conn.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns an AgentGroup based on the key field and loads all properties
		/// </summary>
		public static AgentGroup Get(int GroupID_in)
		{
			// A missing row surfaces as the exception thrown by Load, so this never returns a
			// half-filled object.
			AgentGroup ret = new AgentGroup();
			ret.Load(GroupID_in);
			return ret;
		}

		/// <summary>
		/// The MySQL branch maps each null to a default and converts types; the other branch casts
		/// directly, so a null in any column except DeletionDate throws InvalidCastException.
		/// Direct unboxing also needs the exact column type, e.g. GroupAlertOption must arrive as a
		/// short for (short) to succeed.
		/// </summary>
		public void FillRow(IDataReader reader)
		{
			object d;
			if ( DataLayerGenerator_Settings.IsMySQLDirect ) {
				d = reader["GroupID"];
				GroupID = (d == DBNull.Value) ? (int)0 : Convert.ToInt32(d);
				d = reader["GroupName"];
				GroupName = (d == DBNull.Value) ? string.Empty : d.ToString();
				d = reader["GroupDescription"];
				GroupDescription = (d == DBNull.Value) ? string.Empty : d.ToString();
				d = reader["DepartmentID"];
				DepartmentID = (d == DBNull.Value) ? (int)0 : Convert.ToInt32(d);
				d = reader["IsDeleted"];
				// Convert.ToBoolean turns the stored 1 or 0 written by Save_MySQLDirect back into
				// true or false.
				IsDeleted = (d == DBNull.Value) ? (bool)false : Convert.ToBoolean(d);
				d = reader["DeletionDate"];
				DeletionDate = (d == DBNull.Value) ? DateTime.MinValue : (DateTime)d;
				d = reader["GroupAlertAddress"];
				GroupAlertAddress = (d == DBNull.Value) ? string.Empty : d.ToString();
				d = reader["GroupAlertOption"];
				GroupAlertOption = (d == DBNull.Value) ? (short)0 : Convert.ToInt16(d);
			}
			else {
				GroupID = (int)reader["GroupID"];
				GroupName = (string)reader["GroupName"];
				GroupDescription = (string)reader["GroupDescription"];
				DepartmentID = (int)reader["DepartmentID"];
				IsDeleted = Convert.ToBoolean(reader["IsDeleted"]);
				d = reader["DeletionDate"];
				DeletionDate = (d == DBNull.Value) ? DateTime.MinValue : (DateTime)d;
				GroupAlertAddress = (string)reader["GroupAlertAddress"];
				GroupAlertOption = (short)reader["GroupAlertOption"];
			}
			// A row that came from the database counts as existing, so a later Save updates it.
			IsNewRow = false;
		}

		/// <summary>
		/// Unlike Save and Load, an unrecognized type falls back to the SQL Server path here.
		/// </summary>
		public static AgentGroup[] GetListFromQuery(string query,params SqlParameter[] parameters)
		{
			using ( new DataLayerImpersonate() ) {
				switch ( DataLayerGenerator_Settings.type ) {
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						return GetListFromQuery_SQL(query,new string[0],parameters);
					case DataLayerGenerator_DatabaseType.MSDE:
						return GetListFromQuery_SQL(query,new string[0],parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query,new string[0],parameters);
					default:
						return GetListFromQuery_SQL(query,new string[0],parameters);
				}
			}
		}

		/// <summary>
		/// Each name in extras is read by name from every row, so a name the query does not return
		/// throws IndexOutOfRangeException.
		/// </summary>
		public static AgentGroup[] GetListFromQuery_SQL(string query,string[] extras,params SqlParameter[] parameters)
		{
			ArrayList al = new ArrayList();
			AgentGroup d = null;
			using ( SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING,CommandType.Text,query,parameters) ) {
				while ( rdr.Read() ) {
					d = new AgentGroup();
					d.FillRow(rdr);
					foreach ( string eachExtra in extras ) {
						d.htExtras[eachExtra] = rdr[eachExtra];
					}
					al.Add(d);
				}
			}
			// A query that returns no rows yields a zero-length array rather than null.
			return (AgentGroup[])al.ToArray(typeof(AgentGroup));
		}

		public static AgentGroup[] GetListFromQuery_MySQLDirect(string query,string[] extras,params SqlParameter[] parameters)
		{
			ArrayList al = new ArrayList();
			AgentGroup d = null;
			// The converted query text and parameters are what the MySQL command below uses; the
			// original query and SqlParameters are not executed.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData convData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query,parameters);
			MySqlConnection conn = null;
			MySqlCommand cmd = null;
			MySqlDataReader rdr = null;
			try {
				conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new MySqlCommand(convData.query,conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd,convData.parameters);
				rdr = cmd.ExecuteReader();
				while ( rdr.Read() ) {
					d = new AgentGroup();
					d.FillRow(rdr);
					foreach ( string eachExtra in extras ) {
						d.htExtras[eachExtra] = rdr[eachExtra];
					}
					al.Add(d);
				}
			}
			finally {
				if ( rdr != null ) {
					rdr.Close();
					rdr.Dispose();
				}
				if ( cmd != null ) {
					cmd.Dispose();
				}
				if ( conn != null ) {
					conn.Close();
					conn.Dispose();
				}
			}
			return (AgentGroup[])al.ToArray(typeof(AgentGroup));
		}

		/// <summary>
		/// Same dispatch as GetListFromQuery, with the default again falling back to SQL Server,
		/// but the named extra columns are copied into each result's htExtras.
		/// </summary>
		public static AgentGroup[] GetListFromQueryWithCustomFields(string query,string[] extras,params SqlParameter[] parameters)
		{
			using ( new DataLayerImpersonate() ) {
				switch ( DataLayerGenerator_Settings.type ) {
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						return GetListFromQuery_SQL(query,extras,parameters);
					case DataLayerGenerator_DatabaseType.MSDE:
						return GetListFromQuery_SQL(query,extras,parameters);
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query,extras,parameters);
					default:
						return GetListFromQuery_SQL(query,extras,parameters);
				}
			}
		}

		/// <summary>
		/// Returns null unless exactly one row matches: zero rows gives null, and so do two rows,
		/// rather than the first of them.
		/// </summary>
		public static AgentGroup GetItemFromQuery(string query,params SqlParameter[] parameters)
		{
			AgentGroup[] retAry = new AgentGroup[0];
			using ( new DataLayerImpersonate() ) {
				switch ( DataLayerGenerator_Settings.type ) {
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						retAry = GetListFromQuery_SQL(query,new string[0],parameters);
						break;
					case DataLayerGenerator_DatabaseType.MSDE:
						retAry = GetListFromQuery_SQL(query,new string[0],parameters);
						break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						retAry = GetListFromQuery_MySQLDirect(query,new string[0],parameters);
						// With no default branch, an unrecognized type leaves retAry empty, so the
						// method returns null.
						break;
				}
			}
			if ( retAry.Length != 1 ) {
				return null;
			}
			else {
				return retAry[0];
			}
		}

		/// <summary>
		/// Equals the value GroupID holds before the first insert.
		/// </summary>
		public static readonly int DBNOKEY = 0;
		/// <summary>
		/// True until an insert or a FillRow succeeds; Save reads it to choose between insert and
		/// update.
		/// </summary>
		protected bool IsNewRow = true;
		/// <summary>
		/// Created case-insensitive, so "Total" and "total" refer to the same entry.
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();
		public int GroupID = 0;
		public string GroupName = string.Empty;
		public string GroupDescription = string.Empty;
		public int DepartmentID = 0;
		public bool IsDeleted = false;
		/// <summary>
		/// DateTime.MinValue here is written to the database as null and read back from a null
		/// column.
		/// </summary>
		public DateTime DeletionDate = DateTime.MinValue;
		public string GroupAlertAddress = string.Empty;
		public short GroupAlertOption = 0;
	}
}
