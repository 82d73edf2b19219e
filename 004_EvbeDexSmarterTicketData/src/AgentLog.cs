/*
 * Records agent sessions as AgentLog rows, where a row whose OutTime is null is an open session.
 * CreateAndSave opens a row with InTime set, optionally after the CloseOut methods stamp OutTime
 * on the agent's open rows. The reporting queries treat a row as covering InTime through OutTime,
 * or onward while still open, and select the rows that fall in a time window. GetAllForTimePeriod
 * turns an agent, group or department filter into ID lists drawn from Agent and AgentGroup before
 * building its SQL.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Custom table class.
	/// </summary>
	public class AgentLog : AgentLogBase
	{
		public AgentLog()
        {
        }
        public static AgentLog[] GetAll()
        {
            string sqlAll;
            if (DataLayerGenerator_Settings.IsSQLorMSDE)
                sqlAll = "select * from [dbo].[SmarterTicket_AgentLog]";
            else
                sqlAll = "select * from SmarterTicket_AgentLog";
            return AgentLog.GetListFromQuery(sqlAll, new SqlParameter[0]);
        }

        /// <summary>
        /// Filters take precedence in the order agent, group, department, with 0 meaning unset;
        /// only the first nonzero one is applied. When all three are 0, every agent's sessions in
        /// the window are returned.
        /// </summary>
        public static AgentLog[] GetAllForTimePeriod(DateTime dtStart, DateTime dtStop, int filterAgentID, int filterGroupID, int filterDepartmentID)
        {
            string agentIds = "";
            string groupIds = "";
			string agentFilter;
			string groupFilter;
			
            // An agent filter sets no group list, so that agent's sessions from every group are
            // included.
            if (filterAgentID != 0)
                agentIds = filterAgentID.ToString();
            else if (filterGroupID != 0)
			{
				// Builds a comma-separated ID list, so agents 3 and 7 give "3,7"; the length check
				// keeps a comma from leading.
				foreach(Agent a in Agent.GetByGroupID(filterGroupID))
				{
					if (agentIds.Length > 0)
						agentIds += ",";
					agentIds += a.AgentID;
				}
                groupIds = filterGroupID.ToString();

				// A group with no agents returns an empty array at once, since "in ()" would not
				// be valid SQL.
				if (agentIds.Length == 0)
					return new AgentLog[0];
			}
            else if (filterDepartmentID != 0)
			{
				// An agent in several of the department's groups would otherwise be listed once
				// per group; the Contains check keeps each ID once.
				ArrayList uniqueAgentIDs = new ArrayList();

				// GetByDepartment's default excludes soft-deleted groups, so their IDs stay out of
				// both lists.
				foreach (AgentGroup g in AgentGroup.GetByDepartment(filterDepartmentID))
				{
					if (groupIds.Length > 0)
						groupIds += ",";
					groupIds += g.GroupID;

					foreach (Agent a in Agent.GetByGroupID(g.GroupID))
					{
						if (!uniqueAgentIDs.Contains(a.AgentID))
							uniqueAgentIDs.Add(a.AgentID);
					}
				}

				foreach (int i in uniqueAgentIDs)
				{
					if (agentIds.Length > 0)
						agentIds += ",";
					agentIds += i.ToString();
				}

				// A department with no groups, or with groups that have no agents, returns an
				// empty array.
				if (agentIds.Length == 0)
					return new AgentLog[0];
			}
			
			agentFilter = (agentIds.Length > 0) ? " and ALOG.AgentID in (" + agentIds + ") " : "";
			// Rows with a null GroupID pass the group filter, so sessions not tied to a group
			// still appear for the filtered agents.
			groupFilter = (groupIds.Length > 0) ? " and (ALOG.GroupID is null or ALOG.GroupID in (" + groupIds + ")) " : "";

			// The WHERE clause keeps sessions that started by dtstop and are either still open or
			// ended at or after dtstart. For a 09:00–12:00 window, a 08:00–09:30 session matches
			// and a 12:30–13:00 session does not. AgentName falls back to Username when RealName
			// is null. GroupName is null when the left join finds no group.
			string sqlForTimePeriod=String.Format(DataLayerGenerator_Settings.IsSQLorMSDE ? @"
				select	ALOG.*,
						case 
							when AGENT.RealName is null then AGENT.Username
							else AGENT.RealName
						end as AgentName,
						AG.GroupName as GroupName
				from	[dbo].[SmarterTicket_AgentLog] ALOG
						inner join [dbo].[SmarterTicket_Agent] AGENT on ALOG.AgentID = AGENT.AgentID
						left join [dbo].[SmarterTicket_AgentGroup] AG on ALOG.GroupID = AG.GroupID
				where	ALOG.InTime <= @dtstop
				and		(ALOG.OutTime is null or ALOG.OutTime >= @dtstart) 
						{0} {1}
				order	by	ALOG.InTime" : @"
				select	ALOG.*,
						case 
							when AGENT.RealName is null then AGENT.Username
							else AGENT.RealName
						end as AgentName,
						AG.GroupName as GroupName
				from	SmarterTicket_AgentLog ALOG
						inner join SmarterTicket_Agent AGENT on ALOG.AgentID = AGENT.AgentID
						left join SmarterTicket_AgentGroup AG on ALOG.GroupID = AG.GroupID
				where	ALOG.InTime <= @dtstop
				and		(ALOG.OutTime is null or ALOG.OutTime >= @dtstart) 
						{0} {1}
				order	by	ALOG.InTime", agentFilter, groupFilter);

            return AgentLog.GetListFromQueryWithCustomFields(sqlForTimePeriod,new string[]{"AgentName", "GroupName"},
                new SqlParameter("@dtstart",dtStart), new SqlParameter("@dtstop",dtStop));
            
        }

        /// <summary>
        /// The overloads default closeFirst and isWeb to false. The isWeb overload also passes
        /// closeFirst false, so none of the shorter forms close earlier sessions.
        /// </summary>
        public static void CreateAndSave(int agentId, int groupId)
        {
            CreateAndSave(agentId, groupId, false);
        }

        public static void CreateAndSave(int agentId, int groupId, bool isWeb)
        {
            int closed;
            CreateAndSave(agentId, groupId, false, isWeb, out closed);
        }

        public static void CreateAndSave(int agentId, int groupId, bool closeFirst, out int closed)
        {
            CreateAndSave(agentId, groupId, closeFirst, false, out closed);
        }

        /// <summary>
        /// closed receives the number of rows the close-out updated, or 0 when closeFirst is false.
        /// A web close-out ends every open web session of the agent regardless of group; the
        /// non-web one ends only open non-web sessions for this agent and group. The new row is
        /// saved without an OutTime, which makes it the open session.
        /// </summary>
        public static void CreateAndSave(int agentId, int groupId, bool closeFirst, bool isWeb, out int closed)
        {
            closed = 0;
            if (closeFirst)
            {
                if (isWeb)
                    closed = AgentLog.CloseOut_Web(agentId);
                else
                    closed = AgentLog.CloseOut_Group(agentId, groupId);
            }
            AgentLog l = new AgentLog();
            l.InTime = DateTime.Now;
            l.AgentID = agentId;
            l.IsWeb = isWeb;
            l.GroupID = groupId;
            l.Save();
        }

        /// <summary>
        /// Stamps the current time on every open web row of the agent and returns how many rows
        /// changed, 0 if none were open.
        /// </summary>
        public static int CloseOut_Web(int agentId)
        {
			int n;
			// IsMySQLDirect routes through DataLayerShortcut with the flag passed as 1. The other
			// path runs SqlHelper under DataLayerImpersonate, with a [dbo]-prefixed table on SQL
			// Server/MSDE.
			if(DataLayerGenerator_Settings.IsMySQLDirect)
			{
				string sqlClose = @"update SmarterTicket_AgentLog set OutTime=@outtime where OutTime is null and AgentID=@agentid and IsWeb=@isweb";
				SqlParameter paramOut = new SqlParameter("@outtime", DateTime.Now);
				SqlParameter paramAgentid = new SqlParameter("@agentid", agentId);
				SqlParameter paramGroupid = new SqlParameter("@isweb", 1);

				n = DataLayerShortcut.ExecuteNonQuery(sqlClose, new SqlParameter[]{paramOut, paramAgentid, paramGroupid});
			}
			else
			{
				using (DataLayerImpersonate launch = new DataLayerImpersonate())
				{
					n = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING,CommandType.Text,
						(DataLayerGenerator_Settings.IsSQLorMSDE ? @"update [dbo].[SmarterTicket_AgentLog] set OutTime=@outtime where OutTime is null and AgentID=@agentid and IsWeb=@isweb" : @"update SmarterTicket_AgentLog set OutTime=@outtime where OutTime is null and AgentID=@agentid and IsWeb=@isweb"),
						new SqlParameter("@outtime", DateTime.Now),
						new SqlParameter("@agentid", agentId),
						new SqlParameter("@isweb", true)
						);
				}
			}
			return (n);
		}

        /// <summary>
        /// Works like CloseOut_Web but is limited to one group and to non-web rows, so the agent's
        /// web sessions stay open.
        /// </summary>
        public static int CloseOut_Group(int agentId, int groupId)
        {
			int n;
			if(DataLayerGenerator_Settings.IsMySQLDirect)
			{
				string sqlClose = @"update SmarterTicket_AgentLog set OutTime=@outtime where OutTime is null and AgentID=@agentid and GroupID=@groupid and IsWeb=@isweb";
				SqlParameter paramOut = new SqlParameter("@outtime", DateTime.Now);
				SqlParameter paramAgentid = new SqlParameter("@agentid", agentId);
				SqlParameter paramGroupid = new SqlParameter("@groupid", groupId);
				SqlParameter paramStart = new SqlParameter("@isweb", false);

				n = DataLayerShortcut.ExecuteNonQuery(sqlClose, new SqlParameter[]{paramOut, paramAgentid, paramGroupid,paramStart});
			}
			else
			{
				using (DataLayerImpersonate launch = new DataLayerImpersonate())
				{
					n = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING,CommandType.Text,
						(DataLayerGenerator_Settings.IsSQLorMSDE ? @"update [dbo].[SmarterTicket_AgentLog] set OutTime=@outtime where OutTime is null and AgentID=@agentid and GroupID=@groupid and IsWeb=@isweb" : @"update SmarterTicket_AgentLog set OutTime=@outtime where OutTime is null and AgentID=@agentid and GroupID=@groupid and IsWeb=@isweb"),
						new SqlParameter("@outtime", DateTime.Now),
						new SqlParameter("@agentid", agentId),
						new SqlParameter("@groupid", groupId),
						new SqlParameter("@isweb", false)
						);
				}
			}
			return (n);
		}

        /// <summary>
        /// Returns the agent's rows, ordered by InTime, that start in the window, end in the
        /// window, or started by dtstop and are still open. All bounds are inclusive, so a row
        /// ending exactly at dtstart is included.
        /// </summary>
        public static AgentLog[] GetForAgentByDateRange(int agentID, DateTime dtStart, DateTime dtStop)
        {
            string sqlAgentAndDate = (DataLayerGenerator_Settings.IsSQLorMSDE ? @"
					SELECT	* 
					from	[dbo].[SmarterTicket_AgentLog]
					where	AgentID=@agentid 
					and		((InTime >= @dtstart and InTime <= @dtstop) 
							or (OutTime >= @dtstart and OutTime <= @dtstop) 
							or (InTime <= @dtstop and OutTime is null))
					order	by InTime" : @"
					SELECT	* 
					from	SmarterTicket_AgentLog 
					where	AgentID=@agentid 
					and		((InTime >= @dtstart and InTime <= @dtstop) 
							or (OutTime >= @dtstart and OutTime <= @dtstop) 
							or (InTime <= @dtstop and OutTime is null))
					order	by InTime");

            SqlParameter paramAgentid = new SqlParameter("@agentid", agentID);
            SqlParameter paramDtStart = new SqlParameter("@dtstart", dtStart);
            SqlParameter paramDtStop = new SqlParameter("@dtstop", dtStop);

            return (AgentLog.GetListFromQuery(sqlAgentAndDate, new SqlParameter[] { paramAgentid, paramDtStart, paramDtStop }));
        }
	}
}
