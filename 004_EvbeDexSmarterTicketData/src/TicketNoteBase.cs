using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{	
	/// <summary>
	/// Holds one row of the SmarterTicket_TicketNote table, keyed by TicketNumber, and switches
	/// every database call between SQL Server, MSDE and the MySQL direct driver.
	/// </summary>
	public class TicketNoteBase
	{
		public static readonly int DBNOKEY = 0;

		protected bool IsNewRow = true;
		/// <summary>
		/// Case-insensitive, so a custom field stored as "Priority" is also found as "priority".
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

		// Field Delcarations
		public string TicketNumber = String.Empty;
		public string NoteText = String.Empty;

		/// <summary>
		/// Get a non-table field value from this TicketNote
		/// </summary>
		/// <param name="fieldName">Name of the extra field</param>
		/// <returns>The value of the field</returns>
		public object GetCustomField(string fieldName)
		{
			// Returns null both for an unknown field name and for a field added with a null value;
			// the two cases cannot be told apart here.
			return htExtras[fieldName];
		}

		/// <summary>
		/// Add a non-existing table field to this TicketNote object
		/// </summary>
		/// <param name="fieldName">Name of the extra field</param>
		/// <param name="fieldValue">Value to save in the field</param>
		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws on a duplicate name, while the query routines overwrite by
			// indexer, so calling this after a query that already filled the same extra throws.
			htExtras.Add(fieldName, fieldValue);
		}
		
		/// <summary>
		/// Resets object fields to empty values.
		/// </summary>
		public void Clear()
		{
			TicketNumber = String.Empty;
			NoteText = String.Empty;
			// Resetting IsNewRow makes the next Save insert instead of update. Custom fields are
			// not cleared.
			IsNewRow = true;
		}

		/// <summary>
		/// A null array adds nothing, so a command without parameters can be passed through
		/// unchanged.
		/// </summary>
		protected static void FillMySQLParams(CoreLab.MySql.MySqlCommand cmd, params CoreLab.MySql.MySqlParameter[] ps)
		{
			if (ps == null)
				return;
			foreach (CoreLab.MySql.MySqlParameter p in ps)
			{
				cmd.Parameters.Add(p);
			}
		}

		#region Save:  Inserts / Updates record in DB
		/// <summary>
		/// Run the correct save routine depending on the DataLayerGenerator_Settings type
		/// </summary>
		public void Save()
		{
			// Impersonation wraps the whole dispatch so the connection is opened under that
			// identity and reverted when the using block ends.
			using (new DataLayerImpersonate())
			{
				// Any other database type matches no case and returns without saving or raising an
				// error.
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server: Save_SQL(); break;
					case DataLayerGenerator_DatabaseType.MSDE: Save_SQL(); break;
					case DataLayerGenerator_DatabaseType.MySQLDirect: Save_MySQLDirect(); break;
				}
			}
		}

		/// <summary>
		/// Saves the current record to DB.  Inserts if it is a new record, else updates.
		/// </summary>
		protected void Save_SQL()
		{
			// IsNewRow decides between insert and update; it is cleared only after the insert
			// finishes without throwing, so a failed insert is tried as an insert again.
			if (IsNewRow)
			{
				// The insert returns no rows, but it goes through ExecuteReader; the single Read
				// runs the statement before the reader is disposed.
				using (SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_TicketNote] ([TicketNumber], [NoteText]) values (@TicketNumber, @NoteText)",
					new SqlParameter("@TicketNumber", TicketNumber)

					, NoteText.Length == 0 ? new SqlParameter("@NoteText", DBNull.Value) : new SqlParameter("@NoteText", NoteText)

					))
				{
					rdr.Read();
				}
				IsNewRow = false;
			}
			else
			{
				// The update matches on TicketNumber only, so every row with that number gets the
				// new text; zero matching rows is not reported.
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_TicketNote] set [NoteText]=@NoteText where [TicketNumber] = @TicketNumber"
					, new SqlParameter("@TicketNumber", TicketNumber )

					, NoteText.Length == 0 ? new SqlParameter("@NoteText", DBNull.Value) : new SqlParameter("@NoteText", NoteText )

					);
			}
		}

		protected void Save_MySQLDirect()
		{
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			try
			{
				if (IsNewRow)
				{
					// Only inserts take this shared lock, so no two inserts from this process
					// overlap; updates run without it.
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						conn.Open();
						cmd = new CoreLab.MySql.MySqlCommand("insert into SmarterTicket_TicketNote (TicketNumber, NoteText) values (@TicketNumber, @NoteText)", conn);
						cmd.CommandType = CommandType.Text;
						
						cmd.Parameters.Add("@TicketNumber", TicketNumber);

						if (NoteText.Length == 0)
							{cmd.Parameters.Add("@NoteText", DBNull.Value);}
						else
							{cmd.Parameters.Add("@NoteText", NoteText);}

						cmd.ExecuteNonQuery();
					}
					// Set outside the lock and only when ExecuteNonQuery did not throw.
					IsNewRow = false;
				}
				else
				{
					conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd = new CoreLab.MySql.MySqlCommand("update SmarterTicket_TicketNote set NoteText=@NoteText where TicketNumber = @TicketNumber", conn);
					cmd.CommandType = CommandType.Text;
					
					cmd.Parameters.Add("@TicketNumber", TicketNumber);

					if (NoteText.Length == 0)
						{cmd.Parameters.Add("@NoteText", DBNull.Value);}
					else
						{cmd.Parameters.Add("@NoteText", NoteText);}

					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				// The command is released before its connection, and the finally block runs
				// whether the statement succeeded or threw.
				if (cmd != null) cmd.Dispose();
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
		#endregion

		#region Load:  Loads a record from the DB
		/// <summary>
		/// Run the correct load routine depending on the DataLayerGenerator_Settings type
		/// </summary>
		/// <param name="TicketNumber_in">Value of corresponding field</param>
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
		/// Loads all fields in the current object with a record from the DB corresponding to the passed
		/// in value of the primary key.
		/// </summary>
		/// <param name="TicketNumber_in">Value of corresponding field</param>
		protected void Load_SQL(string TicketNumber_in)
		{
			using (SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_TicketNote] where [TicketNumber] = @TicketNumber",
				new SqlParameter("@TicketNumber", TicketNumber_in )))
			{
				// A missing key throws rather than leaving the object empty; callers that expect
				// no match should use GetItemFromQuery.
				if ( !rdr.Read() )
				{
					throw new Exception("No record present in TicketNoteBase.Load()");
				}
				// Clear runs only after a row is found, so on a failed load the object keeps its
				// previous values.
				Clear();
				FillRow(rdr);
			}
		}

		protected void Load_MySQLDirect(string TicketNumber_in)
		{
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			CoreLab.MySql.MySqlDataReader rdr = null;
			try
			{
				conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new CoreLab.MySql.MySqlCommand("select * from SmarterTicket_TicketNote where TicketNumber = @TicketNumber", conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, new CoreLab.MySql.MySqlParameter("@TicketNumber", TicketNumber_in));
				rdr = cmd.ExecuteReader();
				// Same missing-row rule as Load_SQL, with an added null check on the reader.
				if (rdr == null || !rdr.Read())
					throw new Exception("No record present in TicketNoteBase.Load()");
				Clear();
				FillRow(rdr);
			}
			finally
			{
				// Disposed in reverse order of creation: reader, then command, then connection.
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

		/// <summary>
		/// Gets the TicketNote object with specified information.
		/// </summary>
		/// <param name="TicketNumber_in">Value of corresponding field</param>
		/// <returns>TicketNote object with corresponding information in DB.</returns>
		public static TicketNote Get(string TicketNumber_in)
		{
			// Throws if no note exists for the number, because Load throws on a missing row.
			TicketNote TicketNote = new TicketNote();
			TicketNote.Load(TicketNumber_in);
			return TicketNote;
		}
		#endregion

		/// <summary>
		/// Takes in a row and sets all current member fields (excluding foreign key objects) to the value of those
		/// appropriate fields in the row.
		/// </summary>
		/// <param name="reader">The grouping of fields for the object.</param>
		public void FillRow(IDataReader reader)
		{
			object oTemp;
			// The MySQL path converts with ToString and tolerates NULL in both columns; the SQL
			// Server path casts directly, so a NULL or non-string TicketNumber there throws
			// InvalidCastException.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				oTemp = reader["TicketNumber"];
				TicketNumber = (oTemp == DBNull.Value) ? String.Empty : oTemp.ToString();
				oTemp = reader["NoteText"];
				NoteText = (oTemp == DBNull.Value) ? String.Empty : oTemp.ToString();
			}
			else
			{
				TicketNumber = (string)reader["TicketNumber"];
				oTemp = reader["NoteText"];
				NoteText = (oTemp == DBNull.Value) ? String.Empty : (string)oTemp;
			}
			// A loaded row is marked as existing, so a later Save updates it instead of inserting
			// it.
			IsNewRow = false;
		}
		
		#region GetListFromQuery:  gets an array of TicketNote objects from an SQL where-clause
		/// <summary>
		/// Gets an array of TicketNote objects based on the passed in query.  Should be the complete 
		/// WHERE clause and should use the @Query0 type parameters for all escaped parameters.
		/// </summary>
		/// <param name="query">Filter criteria for query.  Must end with the query.  Can start with join items only if the extra SQLParameters were also supplied.</param>
		/// <param name="parameters">The corresponding objects for the optional parameterized values in the Query parameter.</param>
		/// <returns></returns>
		public static TicketNote[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						// Any type other than MySQLDirect, including an unset one, falls through
						// to the SQL Server path.
						return GetListFromQuery_MySQLDirect(query, new string[] { }, parameters);
					default:
						return GetListFromQuery_SQL(query, new string[] { }, parameters);
				}
			}
		}

		public static TicketNote[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList _al = new ArrayList();
			TicketNote aTicketNote = null;
			// The query string is sent as is; only the supplied SqlParameters are passed as
			// parameters.
			using (SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text,query, parameters))
			{
				while (rdr.Read())
				{
					aTicketNote = new TicketNote();
					aTicketNote.FillRow(rdr);
					foreach (string extra in extras)
					{
						// Each extra name must be a column in the result set or the reader indexer
						// throws; values are stored as read, so NULL stays DBNull.Value.
						aTicketNote.htExtras[extra] = rdr[extra];
					}
					_al.Add(aTicketNote);
				}
			}
			// An empty result gives an empty array, never null.
			return (TicketNote[])(_al.ToArray(typeof(TicketNote)));
		}

		public static TicketNote[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList _al = new ArrayList();
			TicketNote aTicketNote = null;

			// The SqlParameters and query text are converted to the MySQL driver's form before the
			// command is built.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData convertedData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			CoreLab.MySql.MySqlDataReader rdr = null;
			try
			{
				conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				cmd = new CoreLab.MySql.MySqlCommand(convertedData.query, conn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, convertedData.parameters);
				rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					aTicketNote = new TicketNote();
					aTicketNote.FillRow(rdr);
					foreach (string extra in extras)
					{
						aTicketNote.htExtras[extra] = rdr[extra];
					}
					_al.Add(aTicketNote);
				}
			}
			finally
			{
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
			return (TicketNote[])(_al.ToArray(typeof(TicketNote)));
		}

		/// <summary>
		/// Gets an array of TicketNote objects based on the passed in query.  Should be the complete 
		/// WHERE clause and should use the @Query0 type parameters for all escaped parameters.  The extras
		/// array passed in will fill custom fields.
		/// </summary>
		/// <param name="query">Filter criteria for query.  Must end with the query.  Can start with join items only if the extra SQLParameters were also supplied.</param>
		/// <param name="parameters">The corresponding objects for the optional parameterized values in the Query parameter.</param>
		/// <returns></returns>
		public static TicketNote[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, extras, parameters);
					default:
						return GetListFromQuery_SQL(query, extras, parameters);
				}
			}
		}

		/// <summary>
		/// Helper function to return a single object instead of an array.
		/// </summary>
		/// <param name="query">Filter criteria for query.  Must end with the query.  Can start with join items only if the extra SQLParameters were also supplied.</param>
		/// <param name="parameters">The corresponding objects for the optional parameterized values in the Query parameter.</param>
		/// <returns></returns>
		public static TicketNote GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			TicketNote[] aTicketNotes = new TicketNote[] {};
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
						aTicketNotes = GetListFromQuery_SQL(query, new string[] { }, parameters); break;
					case DataLayerGenerator_DatabaseType.MSDE:
						aTicketNotes = GetListFromQuery_SQL(query, new string[] { }, parameters); break;
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						aTicketNotes = GetListFromQuery_MySQLDirect(query, new string[] { }, parameters); break;
				}
			}
			// Returns null for zero matches and also for more than one, so a duplicate match looks
			// the same as no match.
			if (aTicketNotes.Length != 1)
				return null;

			return aTicketNotes[0];
		}
		#endregion
	}
}
