using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{	
	/// <summary>
	/// Holds one row of the SmarterTicket_TicketResolution table, keyed by TicketNumber, and
	/// switches every database call between SQL Server, MSDE and the MySQL direct driver.
	/// </summary>
	public class TicketResolutionBase
	{
		protected bool IsNewRow = true;

		// Field Delcarations
		public string TicketNumber = String.Empty;
		public string ResolutionText = String.Empty;

		/// <summary>
		/// Resets object fields to empty values.
		/// </summary>
		public void Clear()
		{
			TicketNumber = String.Empty;
			ResolutionText = String.Empty;
			IsNewRow = true;
		}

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
		/// Saves the current record to DB.  Inserts if it is a new record, else updates.
		/// </summary>
		protected void Save_SQL()
		{
			if (IsNewRow)
			{
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_TicketResolution] ([TicketNumber], [ResolutionText]) values (@TicketNumber, @ResolutionText)",
					new SqlParameter("@TicketNumber", TicketNumber)
					, ResolutionText.Length == 0 ? new SqlParameter("@ResolutionText", DBNull.Value) : new SqlParameter("@ResolutionText", ResolutionText)
					);
				IsNewRow = false;
			}
			else
			{
				SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_TicketResolution] set [ResolutionText]=@ResolutionText where [TicketNumber] = @TicketNumber"
					, new SqlParameter("@TicketNumber", TicketNumber )
					, ResolutionText.Length == 0 ? new SqlParameter("@ResolutionText", DBNull.Value) : new SqlParameter("@ResolutionText", ResolutionText )
					);
			}
		}

		protected void Save_MySQLDirect()
		{
			CoreLab.MySql.MySqlConnection conn = null;
			CoreLab.MySql.MySqlCommand cmd = null;
			try
			{
				conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				conn.Open();
				if (IsNewRow)
					cmd = new CoreLab.MySql.MySqlCommand("insert into SmarterTicket_TicketResolution (TicketNumber, ResolutionText) values (@TicketNumber, @ResolutionText)", conn);
				else
					cmd = new CoreLab.MySql.MySqlCommand("update SmarterTicket_TicketResolution set ResolutionText=@ResolutionText where TicketNumber = @TicketNumber", conn);
				cmd.CommandType = CommandType.Text;

				cmd.Parameters.Add("@TicketNumber", TicketNumber);

				if (ResolutionText.Length == 0)
					{cmd.Parameters.Add("@ResolutionText", DBNull.Value);}
				else
					{cmd.Parameters.Add("@ResolutionText", ResolutionText);}

				cmd.ExecuteNonQuery();
				IsNewRow = false;
			}
			finally
			{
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
				string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_TicketResolution] where [TicketNumber] = @TicketNumber" : "select * from SmarterTicket_TicketResolution where TicketNumber = @TicketNumber";
				TicketResolution[] rows = GetListFromQuery(query, new SqlParameter("@TicketNumber", TicketNumber_in));
				// A missing key throws rather than leaving the object empty.
				if (rows.Length == 0)
					throw new Exception("No record present in TicketResolutionBase.Load()");
				TicketNumber = rows[0].TicketNumber;
				ResolutionText = rows[0].ResolutionText;
				IsNewRow = false;
			}
		}

		/// <summary>
		/// Gets the TicketResolution object with specified information.
		/// </summary>
		/// <param name="TicketNumber_in">Value of corresponding field</param>
		/// <returns>TicketResolution object with corresponding information in DB.</returns>
		public static TicketResolution Get(string TicketNumber_in)
		{
			TicketResolution TicketResolution = new TicketResolution();
			TicketResolution.Load(TicketNumber_in);
			return TicketResolution;
		}
		#endregion

		/// <summary>
		/// Takes in a row and sets all current member fields to the value of those appropriate
		/// fields in the row.
		/// </summary>
		/// <param name="reader">The grouping of fields for the object.</param>
		public void FillRow(IDataReader reader)
		{
			object oTemp;
			oTemp = reader["TicketNumber"];
			TicketNumber = (oTemp == DBNull.Value) ? String.Empty : oTemp.ToString();
			oTemp = reader["ResolutionText"];
			ResolutionText = (oTemp == DBNull.Value) ? String.Empty : oTemp.ToString();
			IsNewRow = false;
		}
		
		#region GetListFromQuery:  gets an array of TicketResolution objects from an SQL query
		/// <summary>
		/// Gets an array of TicketResolution objects based on the passed in query, with @name
		/// parameters for all escaped values.
		/// </summary>
		public static TicketResolution[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						return GetListFromQuery_MySQLDirect(query, parameters);
					default:
						return GetListFromQuery_SQL(query, parameters);
				}
			}
		}

		public static TicketResolution[] GetListFromQuery_SQL(string query, params SqlParameter[] parameters)
		{
			ArrayList _al = new ArrayList();
			using (SqlDataReader rdr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while (rdr.Read())
				{
					TicketResolution aTicketResolution = new TicketResolution();
					aTicketResolution.FillRow(rdr);
					_al.Add(aTicketResolution);
				}
			}
			return (TicketResolution[])(_al.ToArray(typeof(TicketResolution)));
		}

		public static TicketResolution[] GetListFromQuery_MySQLDirect(string query, params SqlParameter[] parameters)
		{
			ArrayList _al = new ArrayList();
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
					TicketResolution aTicketResolution = new TicketResolution();
					aTicketResolution.FillRow(rdr);
					_al.Add(aTicketResolution);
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
			return (TicketResolution[])(_al.ToArray(typeof(TicketResolution)));
		}
		#endregion
	}
}
