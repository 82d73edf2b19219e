/*
 * Describes one link from a master table's key to a column in another table, and counts the rows
 * in that other table whose value has no match in the master. The two query builders emit SQL
 * suited to the configured database type. CheckForFailedRecords runs the count query and stores
 * the result in FailedRecords, which stays -1 until a count is read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Data
{
	public class SqlReference
	{
		/// <summary>
		/// Master is the referenced table and key; Other is the table and column that hold
		/// references to it.
		/// </summary>
		public string MasterTableName, MasterTableField, OtherTableName, OtherTableField;
		/// <summary>
		/// A value of -1 means not counted. It is set on construction and at the start of each
		/// check, and it stays when no row is read or the type is none of SQL Server, MSDE or MySQL
		/// direct.
		/// </summary>
		public int FailedRecords;

		public SqlReference()
		{
			MasterTableName = string.Empty;
			MasterTableField = string.Empty;
			OtherTableName = string.Empty;
			OtherTableField = string.Empty;
			FailedRecords = -1;
		}

		public SqlReference(string masterTableName, string masterTableField, string otherTableName, string otherTableField)
		{
			MasterTableName = masterTableName;
			MasterTableField = masterTableField;
			OtherTableName = otherTableName;
			OtherTableField = otherTableField;
			FailedRecords = -1;
		}

		/// <summary>
		/// SQL Server and MSDE use a NOT IN subquery, while MySQL uses a left join that keeps rows
		/// whose master side is null. Neither counts rows whose own field is null. With [dbo]
		/// qualification, the Reply/Attachment entry gives: select count(*) as count from
		/// [dbo].[SmarterTicket_Attachment] where ReplyID not in (select ReplyID from
		/// [dbo].[SmarterTicket_Reply]). Other database types get an empty string.
		/// </summary>
		public string GenerateStatusQuery()
		{
			if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.Microsoft_Sql_Server ||
				 DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MSDE)
			{
				return string.Format("select count(*) as count from {4}{0}{5} where {1} not in (select {2} from {4}{3}{5})",
					this.OtherTableName, this.OtherTableField, this.MasterTableField, this.MasterTableName,
					(DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[" : ""),
					(DataLayerGenerator_Settings.IsSQLorMSDE ? "]" : "")
					);
			} 
			else if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect) 
			{
				return string.Format(@"
					SELECT		count(*) as count
					FROM 		{4}{0}{5} 
					left JOIN	{4}{3}{5} on {4}{0}{5}.{1} = {4}{3}{5}.{2}
					where {4}{3}{5}.{2} is null and {4}{0}{5}.{1} is not null"
					, this.OtherTableName, this.OtherTableField, this.MasterTableField
					, this.MasterTableName
					, (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[" : ""), (DataLayerGenerator_Settings.IsSQLorMSDE ? "]" : ""));
			}
			return "";
		}

		/// <summary>
		/// Applies the same filter as GenerateStatusQuery but returns the unmatched rows themselves
		/// instead of their count.
		/// </summary>
		public string GenerateListQuery()
		{
			if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.Microsoft_Sql_Server ||
				DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MSDE)
			{
				return string.Format("select * from {4}{0}{5} where {1} not in (select {2} from {4}{3}{5})",
					this.OtherTableName, this.OtherTableField, this.MasterTableField, this.MasterTableName,
					(DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[" : ""),
					(DataLayerGenerator_Settings.IsSQLorMSDE ? "]" : "")
					);
			} 
			else if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect) 
			{
				return string.Format(@"
					SELECT		{0}.*
					FROM 		{4}{0}{5} 
					left JOIN	{4}{3}{5} on {4}{0}{5}.{1} = {4}{3}{5}.{2}
					where {4}{3}{5}.{2} is null and {4}{0}{5}.{1} is not null"
					, this.OtherTableName, this.OtherTableField, this.MasterTableField
					, this.MasterTableName
					, (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[" : ""), (DataLayerGenerator_Settings.IsSQLorMSDE ? "]" : ""));
			}
		
			return "";
		}

		public void CheckForFailedRecords()
		{
			// The reset comes first, so a failed or empty read leaves no stale count from an
			// earlier check.
			FailedRecords = -1;

			if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.Microsoft_Sql_Server ||
				DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MSDE)
			{
				using (DataLayerImpersonate impersonate = new DataLayerImpersonate())
				{
					using (SqlDataReader dr = SqlHelper.ExecuteReader( Constants.SqlConString, CommandType.Text, GenerateStatusQuery() ))
					{
						if(dr.Read())
						{
							// SQL Server returns COUNT(*) as Int32, so the direct cast holds;
							// MySQL returns a 64-bit count, hence Convert in the other branch.
							this.FailedRecords = (int)dr["count"];
						}
						dr.Close();
					}
				}
			} 
			
			else if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect)
			{
				MySqlConnection conn = null;
				MySqlCommand cmd = null;
				MySqlDataReader dr = null;
				try
				{
					conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd = new MySqlCommand( GenerateStatusQuery(), conn );
					cmd.CommandType = CommandType.Text;
					dr = cmd.ExecuteReader();
					if(dr.Read())
					{
						this.FailedRecords = System.Convert.ToInt32( dr["count"] );
					}
				}
				finally 
				{
					if(dr != null)
					{
						dr.Close();
						dr.Dispose();
					}
					if(cmd != null)
					{
						cmd.Dispose();
					}
					if(conn != null)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Reads as the referencing column followed by its target, for example
		/// "SmarterTicket_TicketLog.Transfer_ToGroupID (SmarterTicket_AgentGroup.GroupID)".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{2}.{3} ({0}.{1})", this.MasterTableName, this.MasterTableField, this.OtherTableName, this.OtherTableField);
		}

	}
}
