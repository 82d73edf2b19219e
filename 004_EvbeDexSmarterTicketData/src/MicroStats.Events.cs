/*
 * Records and reads per-ticket event rows in the SmarterTicket_MicroStats table. Each Tick_ method
 * passes one MicroStatsCode to TickHelper, which inserts a single row stamped with the current
 * time. Tick_CatchUp first reads a balance of agentless and agent-bearing rows and then inserts
 * that many rows through TickHelper. The readers choose their SQL from two settings flags:
 * IsMySQLDirect picks the MySQL client over SqlHelper in the two last-time lookups, and
 * IsSQLorMSDE picks the [dbo]-qualified, bracketed table names. The report queries take optional
 * id filters, where 0 means no filter, and bind the date range as parameters.
 */
using System;
using System.Data.SqlClient;

namespace EvbeDex.SmarterTicket.Data
{
    /// <summary>
    /// Summary description for DAL_Record_MicroStats
    /// </summary>
    public partial class MicroStats : global::EvbeDex.SmarterTicket.Data.MicroStatsBase
    {
        /// <summary>
        /// Returns every row in the table, with no filter or ordering; the table name is
        /// [dbo]-qualified only when IsSQLorMSDE is true.
        /// </summary>
        public static MicroStats[] GetAll()
        {
            return GetListFromQuery((DataLayerGenerator_Settings.IsSQLorMSDE == true ? "select * from [dbo].[SmarterTicket_MicroStats]" : "select * from SmarterTicket_MicroStats"));
        }

        /// <summary>
        /// Returns the latest EventTime recorded for the ticket across all event codes, or
        /// DateTime.MinValue when there is none.
        /// </summary>
        public static DateTime GetLastActivity(int ticketId)
        {
            // MinValue is what callers get back when the ticket has no rows, because MAX over zero
            // rows gives one row holding NULL, and the DBNull check below then leaves this value
            // unchanged.
            DateTime dt = DateTime.MinValue;

            // The MySQL branch opens its own connection and command, while the other branch goes
            // through SqlHelper; both run the same MAX query and read it the same way.
            if (DataLayerGenerator_Settings.IsMySQLDirect == true)
            {
                String sql =
                    @"SELECT     MAX(EventTime) AS MaxTime
					FROM         SmarterTicket_MicroStats
					WHERE     (ticketid = @ticketid)";

                CoreLab.MySql.MySqlParameter t1_Ticket = new CoreLab.MySql.MySqlParameter("@ticketid", ticketId);

                CoreLab.MySql.MySqlConnection cn = null;
                CoreLab.MySql.MySqlCommand cmd = null;
                CoreLab.MySql.MySqlDataReader dr = null;
                // The try/finally closes the reader, then the command, then the connection, so
                // each is released even if Open or ExecuteReader throws. The null checks cover a
                // failure that happens before a later object was created.
                try
                {
                    cn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    cn.Open();
                    cmd = new CoreLab.MySql.MySqlCommand(sql, cn);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.Add(t1_Ticket);

                    dr = cmd.ExecuteReader();
                    // Read() is false only if no row comes back. The DBNull test covers the usual
                    // no-match case, in which MAX returns a single NULL row.
                    if (dr.Read() && !(dr["MaxTime"] is DBNull))
                        dt = (DateTime)dr["MaxTime"];
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                    if (cn != null) { cn.Close(); cn.Dispose(); cn = null; }
                }
            }
            else
            {
                // This branch also serves non-MSDE databases reached through SqlHelper; only the
                // table name differs between the two strings.
                string sql = (DataLayerGenerator_Settings.IsSQLorMSDE == true ?
                    @"SELECT     MAX(EventTime) AS MaxTime
FROM         [dbo].[SmarterTicket_MicroStats]
WHERE     (ticketid = @ticketid)" :
                    @"SELECT     MAX(EventTime) AS MaxTime
FROM         SmarterTicket_MicroStats
WHERE     (ticketid = @ticketid)");

                SqlParameter t1_Ticket = new SqlParameter("@ticketid", ticketId);

                // The reader is created and consumed inside the DataLayerImpersonate scope, and
                // the reader's using block closes it before that scope ends.
                using (new DataLayerImpersonate())
                {
                    using (SqlDataReader dr = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(
                        DataLayerGenerator_Settings.DBSTRING,
                        System.Data.CommandType.Text,
                        sql,
                        t1_Ticket))
                    {
                        if (dr.Read() && !(dr["MaxTime"] is DBNull))
                            dt = (DateTime)dr["MaxTime"];
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Returns the latest EventTime for the agent in the group, counting only rows with event
        /// code 0 or 1, or DateTime.MinValue if there are none. Both ids must match, so an agent's
        /// rows in other groups are ignored.
        /// </summary>
        public static DateTime GetLastAssignment(int agentID, int groupID)
        {
            DateTime dt = DateTime.MinValue;

            if (DataLayerGenerator_Settings.IsMySQLDirect == true)
            {
                // Same structure as GetLastActivity, with two bound parameters instead of one. The
                // event-code filter is written as literal numbers in every dialect, so it must be
                // kept in step with any change to those codes.
                String sql =
                    @"SELECT     MAX(EventTime) AS MaxTime
					FROM         SmarterTicket_MicroStats
					WHERE     (AgentID = @agentid and GroupID = @groupid and (eventcode=0 or eventcode=1))";

                CoreLab.MySql.MySqlParameter t1_Agent = new CoreLab.MySql.MySqlParameter("@agentid", agentID);
                CoreLab.MySql.MySqlParameter t2_Group = new CoreLab.MySql.MySqlParameter("@groupid", groupID);

                CoreLab.MySql.MySqlConnection cn = null;
                CoreLab.MySql.MySqlCommand cmd = null;
                CoreLab.MySql.MySqlDataReader dr = null;
                try
                {
                    cn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    cn.Open();
                    cmd = new CoreLab.MySql.MySqlCommand(sql, cn);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.Add(t1_Agent);
                    cmd.Parameters.Add(t2_Group);

                    dr = cmd.ExecuteReader();
                    if (dr.Read() && !(dr["MaxTime"] is DBNull))
                        dt = (DateTime)dr["MaxTime"];
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                    if (cn != null) { cn.Close(); cn.Dispose(); cn = null; }
                }
            }
            else
            {
                string sql = (DataLayerGenerator_Settings.IsSQLorMSDE == true ? 
                    @"SELECT     MAX(EventTime) AS MaxTime
FROM         [dbo].[SmarterTicket_MicroStats]
WHERE     (AgentID = @agentid and GroupID = @groupid and (eventcode=0 or eventcode=1))" :
                    @"SELECT     MAX(EventTime) AS MaxTime
FROM         SmarterTicket_MicroStats
WHERE     (AgentID = @agentid and GroupID = @groupid and (eventcode=0 or eventcode=1))");

                SqlParameter t1_Agent = new SqlParameter("@agentid", agentID);
                SqlParameter t2_Group = new SqlParameter("@groupid", groupID);

                using (new DataLayerImpersonate())
                {
                    using (SqlDataReader dr = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(
                        DataLayerGenerator_Settings.DBSTRING,
                        System.Data.CommandType.Text,
                        sql,
                        t1_Agent, t2_Group))
                    {
                        if (dr.Read() && !(dr["MaxTime"] is DBNull))
                            dt = (DateTime)dr["MaxTime"];
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Returns tickets joined to their event-code-13 rows in the inclusive range dtStart to
        /// dtStop, ordered by EventTime. Each row also carries the editing agent's id and display
        /// name. A ticket edited several times in the range appears once per event.
        /// </summary>
        public static Ticket[] GetTicketsWhereNotesEdited(DateTime dtStart, DateTime dtStop, int deptID, int groupID, int agentID)
        {
            // Stays empty when deptID is 0. Otherwise it limits rows to groups of that department
            // and fills the {2} slot of the query.
            string filters = "";
            if (deptID != 0)
            {
                if (DataLayerGenerator_Settings.IsMySQLDirect == true)
                {
                    // MySQL gets a literal id list built in C# rather than a subquery. For
                    // example, department groups 3 and 7 produce " and MS.GroupID in (3,7)".
                    string agentGroupIDs = "";
                    AgentGroup[] ags = AgentGroup.GetByDepartment(deptID);
                    foreach (AgentGroup ag in ags)
                    {
                        if (agentGroupIDs.Length > 0)
                            agentGroupIDs += ",";
                        agentGroupIDs += ag.GroupID;
                    }
                    // A department with no groups yields "in (0)", which keeps the SQL valid and,
                    // unless a group has id 0, matches nothing.
                    filters = " and MS.GroupID in (" + (agentGroupIDs.Length > 0 ? agentGroupIDs : "0") + ")";
                }
                else
                    filters = (DataLayerGenerator_Settings.IsSQLorMSDE == true ? 
                        " and MS.GroupID in (select GroupID from [dbo].[SmarterTicket_AgentGroup] where DepartmentID = " + deptID + ")" :
                        " and MS.GroupID in (select GroupID from SmarterTicket_AgentGroup where DepartmentID = " + deptID + ")");
            }

            // {0} and {1} add equality filters on group and agent only when those ids are
            // non-zero, and {2} adds the department filter. For example, groupID 5, agentID 0 and
            // deptID 0 leave just " and MS.GroupID = 5". The CASE shows Username when Realname is
            // empty, and also when it is NULL, since NULL <> '' is not true.
            string sql = string.Format(
                (DataLayerGenerator_Settings.IsSQLorMSDE == true ?
                @"
				select	TICKET.*, 
						MS.EventTime as EventTime,
						MS.AgentID as EditorAgentID,
						case when AGENT.Realname <> '' then AGENT.Realname
							else AGENT.Username end as EditorUsername
				from	[dbo].[SmarterTicket_Ticket] TICKET 
					inner join [dbo].[SmarterTicket_MicroStats] MS 
					on TICKET.TicketID = MS.TicketID
					inner join [dbo].[SmarterTicket_Agent] AGENT
					on MS.AgentID = AGENT.AgentID
				where	EventCode = 13
				and		EventTime >= @dtstart
				and		EventTime <= @dtstop
				{0} {1} {2}
				order by EventTime
				" :
                @"
				select	TICKET.*, 
						MS.EventTime as EventTime,
						MS.AgentID as EditorAgentID,
						case when AGENT.Realname <> '' then AGENT.Realname
							else AGENT.Username end as EditorUsername
				from	SmarterTicket_Ticket TICKET 
					inner join SmarterTicket_MicroStats MS 
					on TICKET.TicketID = MS.TicketID
					inner join SmarterTicket_Agent AGENT
					on MS.AgentID = AGENT.AgentID
				where	EventCode = 13
				and		EventTime >= @dtstart
				and		EventTime <= @dtstop
				{0} {1} {2}
				order by EventTime
				"),
                (groupID != 0 ? " and MS.GroupID = " + groupID : ""),
                (agentID != 0 ? " and MS.AgentID = " + agentID : ""),
                filters);

            // Lists the aliased extra columns the query returns beyond TICKET.*, so they can be
            // read into each Ticket along with its own columns.
            string[] customFields = { "EditorAgentID", "EditorUsername", "EventTime" };
            SqlParameter[] parameters = new SqlParameter[] { 
                new SqlParameter("@dtstart", dtStart),
                new SqlParameter("@dtstop", dtStop)
            };
            // Only the two dates are bound parameters; the id filters are already inlined in sql
            // as integers.
            return TicketBase.GetListFromQueryWithCustomFields(sql, customFields, parameters);
        }

        /// <summary>
        /// Same as GetTicketsWhereNotesEdited but for event code 14. Its department subquery uses
        /// the unqualified SmarterTicket_AgentGroup name whatever IsSQLorMSDE is.
        /// </summary>
        public static Ticket[] GetTicketsWhereResolutionEdited(DateTime dtStart, DateTime dtStop, int deptID, int groupID, int agentID)
        {
            string filters = "";
            // Zero deptID means no department filter; a non-zero one is resolved the same way as
            // in the notes query.
            if (deptID != 0)
            {
                if (DataLayerGenerator_Settings.IsMySQLDirect == true)
                {
                    string agentGroupIDs = "";
                    AgentGroup[] ags = AgentGroup.GetByDepartment(deptID);
                    foreach (AgentGroup ag in ags)
                    {
                        if (agentGroupIDs.Length > 0)
                            agentGroupIDs += ",";
                        agentGroupIDs += ag.GroupID;
                    }
                    filters = " and MS.GroupID in (" + (agentGroupIDs.Length > 0 ? agentGroupIDs : "0") + ")";
                }
                else
                    filters = " and MS.GroupID in (select GroupID from SmarterTicket_AgentGroup where DepartmentID = " + deptID + ")";
            }

            string sql = string.Format(
                (DataLayerGenerator_Settings.IsSQLorMSDE == true ?
                @"
				select	TICKET.*, 
						MS.EventTime as EventTime,
						MS.AgentID as EditorAgentID,
						case when AGENT.Realname <> '' then AGENT.Realname
							else AGENT.Username end as  EditorUsername
				from	[dbo].[SmarterTicket_Ticket] TICKET 
					inner join [dbo].[SmarterTicket_MicroStats] MS 
					on TICKET.TicketID = MS.TicketID
					inner join [dbo].[SmarterTicket_Agent] AGENT
					on MS.AgentID = AGENT.AgentID
				where	EventCode = 14
				and		EventTime >= @dtstart
				and		EventTime <= @dtstop
				{0} {1} {2}
				order by EventTime
				" :
                @"
				select	TICKET.*, 
						MS.EventTime as EventTime,
						MS.AgentID as EditorAgentID,
						case when AGENT.Realname <> '' then AGENT.Realname
							else AGENT.Username end as  EditorUsername
				from	SmarterTicket_Ticket TICKET 
					inner join SmarterTicket_MicroStats MS 
					on TICKET.TicketID = MS.TicketID
					inner join SmarterTicket_Agent AGENT
					on MS.AgentID = AGENT.AgentID
				where	EventCode = 14
				and		EventTime >= @dtstart
				and		EventTime <= @dtstop
				{0} {1} {2}
				order by EventTime
				"),
                (groupID != 0 ? " and MS.GroupID = " + groupID : ""),
                (agentID != 0 ? " and MS.AgentID = " + agentID : ""),
                filters);

            string[] customFields = { "EditorAgentID", "EditorUsername", "EventTime" };
            SqlParameter[] parameters = new SqlParameter[] { 
                new SqlParameter("@dtstart", dtStart),
                new SqlParameter("@dtstop", dtStop)
            };
            return TicketBase.GetListFromQueryWithCustomFields(sql, customFields, parameters);
        }

        /// <summary>
        /// Returns every event row in the inclusive date range, ordered by EventTime, with the
        /// agent's display name and the ticket number added. Group, agent, department and ticket
        /// each narrow the result only when non-zero.
        /// </summary>
        public static MicroStats[] GetAllForTimePeriod(DateTime dtStart, DateTime dtStop, int deptID, int groupID, int agentID, int ticketID)
        {
            string filters = "";
            if (deptID != 0)
            {
                if (DataLayerGenerator_Settings.IsMySQLDirect == true)
                {
                    string agentGroupIDs = "";
                    AgentGroup[] ags = AgentGroup.GetByDepartment(deptID);
                    foreach (AgentGroup ag in ags)
                    {
                        if (agentGroupIDs.Length > 0)
                            agentGroupIDs += ",";
                        agentGroupIDs += ag.GroupID;
                    }
                    filters = " and MS.GroupID in (" + (agentGroupIDs.Length > 0 ? agentGroupIDs : "0") + ")";
                }
                else
                    filters = (DataLayerGenerator_Settings.IsSQLorMSDE == true ? 
                        " and MS.GroupID in (select GroupID from [dbo].[SmarterTicket_AgentGroup] where DepartmentID = " + deptID + ")" :
                        " and MS.GroupID in (select GroupID from SmarterTicket_AgentGroup where DepartmentID = " + deptID + ")");
            }

            // Both joins are inner, so rows whose AgentID or TicketID is NULL, or has no matching
            // agent or ticket, are left out. Slot {3} holds the ticket filter, for example " and
            // MS.ticketID = 42" for ticketID 42.
            string sql = string.Format(
                (DataLayerGenerator_Settings.IsSQLorMSDE == true ?
                @"
					select	MS.*,
						case when AGENT.Realname <> '' then AGENT.Realname
							else AGENT.Username end as AgentUsername,
						TICKET.TicketNumber as TicketNumber
					from	[dbo].[SmarterTicket_MicroStats] MS 
						inner join [dbo].[SmarterTicket_Agent] AGENT
						on MS.AgentID = AGENT.AgentID
						inner join [dbo].[SmarterTicket_Ticket] TICKET
						on MS.TicketID = TICKET.TicketID
					where	EventTime >= @dtstart
					and		EventTime <= @dtstop
						{0} {1} {2} {3}
					order 	by EventTime
				" :
                @"
					select	MS.*,
						case when AGENT.Realname <> '' then AGENT.Realname
							else AGENT.Username end as AgentUsername,
						TICKET.TicketNumber as TicketNumber
					from	SmarterTicket_MicroStats MS 
						inner join SmarterTicket_Agent AGENT
						on MS.AgentID = AGENT.AgentID
						inner join SmarterTicket_Ticket TICKET
						on MS.TicketID = TICKET.TicketID
					where	EventTime >= @dtstart
					and		EventTime <= @dtstop
						{0} {1} {2} {3}
					order 	by EventTime
				"),
                (groupID != 0 ? " and MS.GroupID = " + groupID : ""),
                (agentID != 0 ? " and MS.AgentID = " + agentID : ""),
                filters,
                (ticketID != 0 ? " and MS.ticketID = " + ticketID : ""));

            // Names the two joined columns added after MS.*, so they can be read into each
            // MicroStats along with the table columns.
            string[] customFields = { "AgentUsername", "TicketNumber" };
            SqlParameter[] parameters = new SqlParameter[] { 
                new SqlParameter("@dtstart", dtStart),
                new SqlParameter("@dtstop", dtStop)
            };
            // Called without a class prefix, so it resolves to the MicroStats (MicroStatsBase)
            // version and returns MicroStats rather than Ticket objects.
            return GetListFromQueryWithCustomFields(sql, customFields, parameters);
        }

        /// <summary>
        /// Records a group-level event with agent 0, which TickHelper writes as a null-valued agent
        /// parameter. These agentless rows are what Tick_CatchUp later counts as positive.
        /// </summary>
        public static void Tick_NewTicketIn(int groupID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.NewTicketIn, groupID, 0, ticketID);
        }

        public static void Tick_ExistingTicketIn(int groupID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.ExistingTicketIn, groupID, 0, ticketID);
        }

        /// <summary>
        /// Like the other agent-bearing Tick_ methods, this writes one row with the given agent.
        /// Any id passed as 0 is written as a null-valued parameter.
        /// </summary>
        public static void Tick_AssignmentNew(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.AssignmentNew, groupID, agentID, ticketID);
        }

        public static void Tick_AssignmentExisting(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.AssignmentExisting, groupID, agentID, ticketID);
        }

        public static void Tick_EmailReceived(int groupID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.EmailReceived, groupID, 0, ticketID);
        }

        /// <summary>
        /// An agentID of 0 writes nothing. Otherwise Tick_CatchUp adds agent-bearing EmailReceived
        /// rows for the ticket and group until they match the agentless ones.
        /// </summary>
        public static void CatchUp_EmailReceived(int groupID, int agentID, int ticketID)
        {
            // Only Catch Up email events... assignments will be handled by the "Tick_AssignmentExisting"
            if (agentID != 0)
                Tick_CatchUp((short)MicroStatsCode.EmailReceived, groupID, agentID, ticketID);
        }

        public static void Tick_MarkedWaiting(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.MarkedWaiting, groupID, agentID, ticketID);
        }

        public static void Tick_AutoCloses(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.AutoCloses, groupID, agentID, ticketID);
        }

        public static void Tick_ReOpens(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.ReOpens, groupID, agentID, ticketID);
        }

        public static void Tick_TransferReceived(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.TransferReceived, groupID, agentID, ticketID);
        }

        public static void Tick_TransferSentToAnAgent(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.TransferSentToAnAgent, groupID, agentID, ticketID);
        }

        public static void Tick_TransferSentToAGroup(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.TransferSentToAGroup, groupID, agentID, ticketID);
        }

        public static void Tick_HandoffSent(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.HandoffSent, groupID, agentID, ticketID);
        }

        /// <summary>
        /// Takes no agent, so the handoff-received row is recorded against the group only.
        /// </summary>
        public static void Tick_HandoffReceived(int groupID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.HandoffReceived, groupID, 0, ticketID);
        }

        public static void Tick_Closes(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.Closes, groupID, agentID, ticketID);
        }

        public static void Tick_Deletes(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.Deletes, groupID, agentID, ticketID);
        }

        public static void Tick_Merges(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.Merges, groupID, agentID, ticketID);
        }

        public static void Tick_ReCloses(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.ReCloses, groupID, agentID, ticketID);
        }

        public static void Tick_OutgoingMessages(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.OutgoingMessages, groupID, agentID, ticketID);
        }

        public static void Tick_TicketViews(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.TicketViews, groupID, agentID, ticketID);
        }

        public static void Tick_NoteChanges(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.NoteChanges, groupID, agentID, ticketID);
        }

        public static void Tick_ResolutionChanges(int groupID, int agentID, int ticketID)
        {
            TickHelper((short)MicroStatsCode.ResolutionChanges, groupID, agentID, ticketID);
        }

        /// <summary>
        /// This method corrects any cases where we have an unbalanced set of class A / B MicroStat events.
        /// </summary>

        private static void Tick_CatchUp(short code, int groupID, int agentID, int ticketID)
        {
            // Default of 1 applies only if the balance query throws, which the empty catch
            // swallows; one catch-up row is then written.
            int nCounter = 1;

            // The ids and the code are formatted straight into the SQL text, so the balance covers
            // only rows with exactly this group, code and ticket.
            try
            {
                // The query sums +1 for each matching row with no agent and -1 for each row with
                // an agent, so ExecuteScalar returns the balance over all rows (0 when none match).
                // Example: two rows with a NULL agent and one with an agent give 1, so one event is added.
                nCounter = DataLayerShortcut.ExecuteScalar(string.Format(
                    (DataLayerGenerator_Settings.IsSQLorMSDE == true ?
                    @"
					select	coalesce(sum(case when AgentID is null then 1 else 0 end -
							case when AgentID is not null then 1 else 0 end), 0) as counter
					from	[dbo].[SmarterTicket_MicroStats]
					where	GroupID = {0}
					and		EventCode = {1}
					and		TicketID = {2}
					" : 
                    @"
					select	coalesce(sum(case when AgentID is null then 1 else 0 end -
							case when AgentID is not null then 1 else 0 end), 0) as counter
					from	SmarterTicket_MicroStats
					where	GroupID = {0}
					and		EventCode = {1}
					and		TicketID = {2}
					"),
                    groupID, code, ticketID));
            }
            catch { }

            // A balance of zero or below writes nothing. A balance of 3 calls TickHelper three
            // times, each row getting the caller's agentID and its own DateTime.Now.
            for (int i = 0; i < nCounter; i++)
            {
                TickHelper(code, groupID, agentID, ticketID);
            } // End for
        } // End Tick_CatchUp

        /// <summary>
        /// Inserts this instance as a new row using its own EventTime, unlike TickHelper, which
        /// uses the current time. TicketID, AgentID and GroupID of 0 are sent as null-valued
        /// parameters.
        /// </summary>
        public void SaveNew()
        {
            string sqlStmt =
                @"
						insert into SmarterTicket_MicroStats
							(TicketID, AgentID, GroupID, EventTime, EventCode)
						values
							(@ticketid, @agentid, @groupid, @dt, @code)
				";
            SqlParameter[] parameters = new SqlParameter[5];
            // Each zero-id check is independent, so any mix of ids may be sent as numbers or
            // null-valued parameters. No id is returned or set back on the instance.
            parameters[0] = (TicketID == 0) ? new SqlParameter("@ticketid", null) : new SqlParameter("@ticketid", TicketID);
            parameters[1] = (AgentID == 0) ? new SqlParameter("@agentid", null) : new SqlParameter("@agentid", AgentID);
            parameters[2] = (GroupID == 0) ? new SqlParameter("@groupid", null) : new SqlParameter("@groupid", GroupID);
            parameters[3] = new SqlParameter("@dt", EventTime);
            parameters[4] = new SqlParameter("@code", EventCode);
            DataLayerShortcut.ExecuteNonQuery(sqlStmt, parameters);
        } // End SaveNew

        /// <summary>
        /// Shared insert used by every Tick_ method and by the catch-up loop. It runs a single
        /// insert through DataLayerShortcut with no check of the inputs and no deduplication, so
        /// each call adds one row even for identical arguments.
        /// </summary>
        protected static void TickHelper(short eventCode, int groupID, int agentID, int ticketID)
        {
            string sqlStmt =
                @"
						insert into SmarterTicket_MicroStats
							(TicketID, AgentID, GroupID, EventTime, EventCode)
						values
							(@ticketid, @agentid, @groupid, @dt, @code)
				";
            SqlParameter[] parameters = new SqlParameter[5];
            // Zero is treated as "no id" for ticket, agent and group alike, which is why Tick_
            // methods with no agent pass 0.
            parameters[0] = (ticketID == 0) ? new SqlParameter("@ticketid", null) : new SqlParameter("@ticketid", ticketID);
            parameters[1] = (agentID == 0) ? new SqlParameter("@agentid", null) : new SqlParameter("@agentid", agentID);
            parameters[2] = (groupID == 0) ? new SqlParameter("@groupid", null) : new SqlParameter("@groupid", groupID);
            // Uses local server time rather than UTC. The range and MAX queries above compare
            // against these stored values directly.
            parameters[3] = new SqlParameter("@dt", DateTime.Now);
            parameters[4] = new SqlParameter("@code", eventCode);
            DataLayerShortcut.ExecuteNonQuery(sqlStmt, parameters);
        } // End TickHelper

    } // End MicroStats class
} // End namespace evbedex.smarterticket.data
