/*
 * Builds per-day, per-hour averages of initial ticket response time for a department, agent group
 * or agent, and checks links between the ticket tables. ReportScaleFromString turns text into a
 * ReportScale. GetAverageInitialResponseTimes_sec uses that scale to choose its filter, and the
 * flavour flags in DataLayerGenerator_Settings choose the SQL dialect and the reader. The results
 * go into a 24-row grid with one column per day, every cell starting at zero. GetDbStatus runs an
 * orphan-row count for every entry in the shared sqlRefs array and returns that same array.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Data
{
	public class GeneralQueries
	{
		/// <summary>
		/// Department filters through the agent group's DepartmentID, Agent filters on
		/// OriginalAgentID, and Group filters on OriginalGroupID.
		/// </summary>
		public enum ReportScale {Department, Agent, Group};

		/// <summary>
		/// Matches by substring after lower-casing with the invariant culture, testing "dep", then
		/// "group", then "agent", so the first hit wins. For example, "AgentGroup" becomes
		/// "agentgroup", which contains "group" and yields Group, not Agent. Text matching none of
		/// the three throws, and a null argument fails at ToLower.
		/// </summary>
		public static ReportScale ReportScaleFromString(string s)
		{
			s = s.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (s.IndexOf("dep") > -1) return ReportScale.Department;
			else if (s.IndexOf("group") > -1) return ReportScale.Group;
			else if (s.IndexOf("agent") > -1) return ReportScale.Agent;
			else throw new System.Exception("Invalid ReportScale (" + s + ")");
		}

		/// <summary>
		/// Returns a "Time" column plus one Int32 column per day from dtStart to dtEnd inclusive,
		/// with 24 rows for hours 0 to 23. Each cell holds the average responsetime_sec of tickets
		/// opened in that hour, or 0 where none qualified. fieldValue is the department, agent or
		/// group ID matching scale, and database errors reach the caller.
		/// </summary>
		public static DataTable GetAverageInitialResponseTimes_sec(DateTime dtStart, DateTime dtEnd, ReportScale scale, int fieldValue)
		{
			// Both ends move to midnight and the end moves one day on, giving the half-open range
			// the query uses. For example, a start of 3 Mar 14:00 and an end of 5 Mar 09:00 become
			// 3 Mar 00:00 to 6 Mar 00:00, which covers three full days. If dtStart falls after
			// dtEnd, the range is empty and no day columns are made.
			dtStart = dtStart.Date;
			dtEnd = dtEnd.Date.AddDays(1);
			string INITIAL_RESPONSE_QUERY;
			// A ticket has no department column, so department queries join
			// SmarterTicket_AgentGroup on OriginalGroupID and test the group's DepartmentID. The
			// other scales filter a ticket column directly.
			if (scale == ReportScale.Department)
			{
				// MySQL spells the parts as dayofmonth and hour where the other dialects use day
				// and datepart. Grouping by year, month, day, day of year and hour gives one
				// average per calendar hour, ordered in time.
				if (DataLayerGenerator_Settings.IsMySQLDirect)
				{
					INITIAL_RESPONSE_QUERY = 
						string.Format(@"
						select	year(TICKET.opendate) as year,
								dayofyear(TICKET.opendate) as dayofyear,
								month(TICKET.opendate) as month,
								dayofmonth(TICKET.opendate) as day,
								hour(TICKET.opendate) as hour,
								avg(TICKET.responsetime_sec) as avg_resp_sec
						from 	SmarterTicket_Ticket TICKET
								inner join SmarterTicket_AgentGroup AG
								on TICKET.OriginalGroupID = AG.GroupID
						where	TICKET.responsetime_sec > 0 and
								TICKET.opendate >= '{0}' and
								TICKET.opendate < '{1}' and
								AG.DepartmentID = {2} and
								TICKET.DeletedDate is null
						group by
								dayofmonth(TICKET.opendate),
								year(TICKET.opendate),
								month(TICKET.opendate),
								dayofyear(TICKET.opendate),
								hour(TICKET.opendate)
						order by
								year(TICKET.opendate),
								dayofyear(TICKET.opendate),
								hour(TICKET.opendate)"
							, dtStart.ToString("yyyy-MM-dd"), dtEnd.ToString("yyyy-MM-dd"), fieldValue);
					
				}
				else
				{
					// IsSQLorMSDE picks the variant with [dbo]-qualified table names; otherwise
					// the same query runs with bare names. Dates go into the text as quoted
					// yyyy-MM-dd strings.
					INITIAL_RESPONSE_QUERY = 
						string.Format(DataLayerGenerator_Settings.IsSQLorMSDE ?
						@"
						select	year(TICKET.opendate) as year,
								datepart(dayofyear,TICKET.opendate) as dayofyear,
								month(TICKET.opendate) as month,
								day(TICKET.opendate) as day,
								datepart(hour,TICKET.opendate) as hour,
								avg(TICKET.responsetime_sec) as avg_resp_sec
						from 	[dbo].[SmarterTicket_Ticket] TICKET
								inner join [dbo].[SmarterTicket_AgentGroup] AG
								on TICKET.OriginalGroupID = AG.GroupID
						where	TICKET.responsetime_sec > 0 and
								TICKET.opendate >= '{0}' and
								TICKET.opendate < '{1}' and
								AG.DepartmentID = {2} and
								TICKET.DeletedDate is null
						group by
								day(TICKET.opendate),
								year(TICKET.opendate),
								month(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)
						order by
								year(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)"
						:
						@"
						select	year(TICKET.opendate) as year,
								datepart(dayofyear,TICKET.opendate) as dayofyear,
								month(TICKET.opendate) as month,
								day(TICKET.opendate) as day,
								datepart(hour,TICKET.opendate) as hour,
								avg(TICKET.responsetime_sec) as avg_resp_sec
						from 	SmarterTicket_Ticket TICKET
								inner join SmarterTicket_AgentGroup AG
								on TICKET.OriginalGroupID = AG.GroupID
						where	TICKET.responsetime_sec > 0 and
								TICKET.opendate >= '{0}' and
								TICKET.opendate < '{1}' and
								AG.DepartmentID = {2} and
								TICKET.DeletedDate is null
						group by
								day(TICKET.opendate),
								year(TICKET.opendate),
								month(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)
						order by
								year(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)"
						, dtStart.ToString("yyyy-MM-dd"), dtEnd.ToString("yyyy-MM-dd"), fieldValue);
				}
			}
			else
			{
				// The column name is inserted into the SQL text as {2}. Any scale other than
				// Agent, which here means only Group, filters on OriginalGroupID.
				string fieldName = "OriginalGroupID";
				if (scale == ReportScale.Agent) fieldName = "OriginalAgentID";
				
				if (DataLayerGenerator_Settings.IsMySQLDirect)
				{
					INITIAL_RESPONSE_QUERY = 
						string.Format(@"
						select	year(TICKET.opendate) as year,
								dayofyear(TICKET.opendate) as dayofyear,
								month(TICKET.opendate) as month,
								dayofmonth(TICKET.opendate) as day,
								hour(TICKET.opendate) as hour,
								avg(TICKET.responsetime_sec) as avg_resp_sec
						from 	SmarterTicket_Ticket TICKET
						where	TICKET.responsetime_sec > 0 and
								TICKET.opendate >= '{0}' and
								TICKET.opendate < '{1}' and
								TICKET.DeletedDate is null and
								{2} = {3}
						group by
								dayofmonth(TICKET.opendate),
								year(TICKET.opendate),
								month(TICKET.opendate),
								dayofyear(TICKET.opendate),
								hour(TICKET.opendate)
						order by
								year(TICKET.opendate),
								dayofyear(TICKET.opendate),
								hour(TICKET.opendate)"
						, dtStart.ToString("yyyy-MM-dd"), dtEnd.ToString("yyyy-MM-dd"), fieldName, fieldValue);
				}
				else
				{
					INITIAL_RESPONSE_QUERY = string.Format(DataLayerGenerator_Settings.IsSQLorMSDE ?
						@"
						select	year(TICKET.opendate) as year,
								datepart(dayofyear,TICKET.opendate) as dayofyear,
								month(TICKET.opendate) as month,
								day(TICKET.opendate) as day,
								datepart(hour,TICKET.opendate) as hour,
								avg(TICKET.responsetime_sec) as avg_resp_sec
						from 	[dbo].[SmarterTicket_Ticket] TICKET
						where	TICKET.responsetime_sec > 0 and
								TICKET.opendate >= '{0}' and
								TICKET.opendate < '{1}' and
								TICKET.DeletedDate is null and
								{2} = {3}
						group by
								day(TICKET.opendate),
								year(TICKET.opendate),
								month(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)
						order by
								year(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)"
						:
						@"
						select	year(TICKET.opendate) as year,
								datepart(dayofyear,TICKET.opendate) as dayofyear,
								month(TICKET.opendate) as month,
								day(TICKET.opendate) as day,
								datepart(hour,TICKET.opendate) as hour,
								avg(TICKET.responsetime_sec) as avg_resp_sec
						from 	SmarterTicket_Ticket TICKET
						where	TICKET.responsetime_sec > 0 and
								TICKET.opendate >= '{0}' and
								TICKET.opendate < '{1}' and
								TICKET.DeletedDate is null and
								{2} = {3}
						group by
								day(TICKET.opendate),
								year(TICKET.opendate),
								month(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)
						order by
								year(TICKET.opendate),
								datepart(dayofyear,TICKET.opendate),
								datepart(hour,TICKET.opendate)"
						, dtStart.ToString("yyyy-MM-dd"), dtEnd.ToString("yyyy-MM-dd"), fieldName, fieldValue);
				}
			}

			// Day columns are named with ToShortDateString under the current culture. The readers
			// below find a cell by formatting each result's date the same way, so both steps must
			// run under one culture.
			DataTable ret = new DataTable("data");
			ret.Columns.Add("Time");
			for (DateTime dtCounter = dtStart; dtCounter < dtEnd; dtCounter = dtCounter.AddDays(1))
				ret.Columns.Add( dtCounter.ToShortDateString(), typeof(System.Int32));
			
			// Only today's date is used, to make the 24 time-of-day labels; in an en-US culture
			// hour 13 gives "1:00 pm" after lower-casing.
			DateTime timeHelper = System.DateTime.Now.Date;

			for (int hour = 0; hour < 24; hour++)
			{
				DataRow row = ret.NewRow();
				row["Time"] = timeHelper.AddHours(hour).ToShortTimeString().ToLower();
				// Every day cell starts at 0, so hours without qualifying tickets read as zero
				// rather than DBNull.
				foreach (DataColumn c in ret.Columns)
				{
					if (c.ColumnName != "Time")
					{
						row[c.ColumnName] = 0;
					}
				}
				ret.Rows.Add(row);
			}

			// Same choice as for the query text: MySQL goes through its own connection objects,
			// and every other type goes through SqlHelper.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				MySqlConnection conn = null;
				MySqlCommand cmd = null;
				MySqlDataReader dr = null;
				try
				{
					conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd = new MySqlCommand( INITIAL_RESPONSE_QUERY, conn );
					cmd.CommandType = CommandType.Text;
					dr = cmd.ExecuteReader();
					while(dr.Read())
					{
						DateTime opendate = new DateTime(
							System.Convert.ToInt32( dr["year"] ),
							System.Convert.ToInt32( dr["month"]),
                            System.Convert.ToInt32( dr["day"] ));
						string opendateString = opendate.ToShortDateString();
						// Row index equals the hour, 0 to 23. MySQL returns the average as a
						// decimal, so it is converted rather than cast.
						ret.Rows[(int)dr["hour"]][opendateString] = System.Convert.ToInt32( dr[ "avg_resp_sec" ] );
					}
				}
				finally 
				{
					// Runs whether the read succeeds or throws, releasing the reader, command and
					// connection in reverse order of creation. The null checks cover a failure
					// that happens before an object was made.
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
			else
			{
				// The query and the whole read run inside the DataLayerImpersonate scope, which is
				// disposed only after the reader.
				using (DataLayerImpersonate impersonate = new DataLayerImpersonate())
				{
					using (SqlDataReader dr = SqlHelper.ExecuteReader( DataLayerGenerator_Settings.DBSTRING, CommandType.Text, INITIAL_RESPONSE_QUERY ))
					{
						while(dr.Read())
						{
							DateTime opendate = new DateTime(
								System.Convert.ToInt32( dr["year"] ),
								System.Convert.ToInt32( dr["month"]),
								System.Convert.ToInt32( dr["day"] ));
							string opendateString = opendate.ToShortDateString();
							// The unboxing cast needs the provider to return the average as
							// exactly Int32; any other numeric type throws InvalidCastException,
							// whereas the MySQL path uses Convert.
							ret.Rows[(int)dr["hour"]][opendateString] = (int)dr[ "avg_resp_sec" ];
						}
						dr.Close();
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Each entry names a referenced key (the master table and field) and a column in another
		/// table that points at it. The array is static and GetDbStatus writes counts into its
		/// entries, so every caller sees the most recent check.
		/// </summary>
		public static SqlReference[] sqlRefs =
			new SqlReference[]{
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_TicketLog", "Transfer_ToGroupID"),
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_TicketLog", "Transfer_FromGroupID"),
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_Department", "FrontLineGroupID"),
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_ActionLog", "GroupID"),
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_GroupAgentRelation", "GroupID"),
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_AgentLog", "GroupID"),
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_Ticket", "GroupID"),
				new SqlReference("SmarterTicket_AgentGroup", "GroupID", "SmarterTicket_Ticket", "OriginalGroupID"),
				new SqlReference("SmarterTicket_Reply", "ReplyID", "SmarterTicket_Attachment", "ReplyID"),
				new SqlReference("SmarterTicket_Department", "DepartmentID", "SmarterTicket_AgentGroup", "DepartmentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_TicketLog", "Transfer_ToAgentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_TicketLog", "Transfer_FromAgentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_ActionLog", "AgentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_AgentLog", "AgentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_Reply", "AgentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_GroupAgentRelation", "AgentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_Ticket", "AgentID"),
				new SqlReference("SmarterTicket_Agent", "AgentID", "SmarterTicket_Ticket", "OriginalAgentID"),
				new SqlReference("SmarterTicket_Ticket", "TicketNumber", "SmarterTicket_Reply", "TicketNumber"),
				new SqlReference("SmarterTicket_Ticket", "TicketNumber", "SmarterTicket_TicketResolution", "TicketNumber"),
				new SqlReference("SmarterTicket_Ticket", "TicketNumber", "SmarterTicket_TicketNote", "TicketNumber"),
				new SqlReference("SmarterTicket_Ticket", "TicketNumber", "SmarterTicket_ActionLog", "TicketNumber"),
				new SqlReference("SmarterTicket_Ticket", "TicketNumber", "SmarterTicket_TicketLog", "TicketNumber"),
				new SqlReference("SmarterTicket_Ticket", "TicketID", "SmarterTicket_MicroStats", "TicketID")
			};

		/// <summary>
		/// Runs CheckForFailedRecords on each entry in array order and returns the same array, not
		/// a copy. If one check throws, the loop stops: that entry stays at -1, and later entries
		/// keep whatever count an earlier call gave them.
		/// </summary>
		public static SqlReference[] GetDbStatus()
		{
			foreach(SqlReference sqlRef in sqlRefs)
			{
				sqlRef.CheckForFailedRecords();
			}
			return sqlRefs;
		}
	}
}
