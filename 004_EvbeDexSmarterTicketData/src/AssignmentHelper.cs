/*
 * Picks which agent in a group should get a ticket by comparing each agent's share of the group's
 * open tickets with that agent's share of the group's total weight. GetBestAgent runs the process:
 * it loads the agents from Agent.GetActiveByGroupID, asks GetAgentRatio for each, keeps every
 * agent tied at the lowest ratio, and breaks ties by the oldest last assignment from MicroStats.
 * GetAgentRatio combines four database reads: the agent's open tickets, the group's open tickets,
 * the agent's weight and the group's total active weight. Each counting query runs either over a
 * direct MySQL connection or through the SQL Server helper, as DataLayerGenerator_Settings
 * selects, and the only state kept between calls is the shared Random.
 */
using System;
using System.Data.SqlClient;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Encapsulates logic dealing with ticket assignment
	/// </summary>
	public class AssignmentHelper
	{
        /// <summary>
        /// Shared by all calls; it is only used when the tie-break by last assignment ends with no
        /// chosen agent.
        /// </summary>
        private static Random rand = new Random(); //Used for agent randomization

        /// <summary>
        /// Returns the current ratio of a particular agent
        /// </summary>
        /// <param name="agentID">Agent to retrieve ratio for</param>
        /// <param name="groupID">Group to retrieve agent's ratio for</param>
        /// <returns>Value from 0 to unlimited, lower numbers are better</returns>
        public static double GetAgentRatio(int agentID, int groupID)
        {
            // The +1 keeps an idle agent's share above zero so weights still separate idle agents:
            // two agents with 0 open tickets, weights 1 and 3 out of 4, group total 5 give
            // (1/5)/(1/4) = 0.8 and (1/5)/(3/4) ≈ 0.27, so the heavier agent wins.
            double agentOpenTickets = GetAgentsOpenTickets(agentID, groupID) + 1;
            double totalOpenTickets = GetTotalOpenGroupTickets(groupID);
            double agentWeight = GetAgentWeight(agentID, groupID);
            // Only relations flagged IsActive count toward this total, so it can be smaller than
            // the sum of all agents' weights in the group.
            double totalWeight = GetTotalLoggedInGroupWeight(groupID);

            // A zero agent weight gets the highest ratio so the agent is only picked when no
            // weighted agent is available. Any other zero would divide by zero, so zero is
            // returned instead; since lower is better, such an agent wins the lowest-ratio search
            // in GetBestAgent.
            if (agentWeight == 0)
                return double.MaxValue;
            // With both totals nonzero the result is ticket share over weight share: 2 open
            // tickets (3 after the +1) out of 10, with weight 1 out of 4, gives (3/10)/(1/4) =
            // 1.2; a value above 1 means the agent holds more than its weighted share.
            if (totalOpenTickets == 0 || totalWeight == 0)
                return 0; //An invalid ratio
            else
                return (agentOpenTickets/totalOpenTickets)/(agentWeight/totalWeight);
        }

        /// <summary>
        /// Returns the agent who best matchs a certain group
        /// </summary>
        /// <param name="groupID">Group to lookup best agent for</param>
        /// <returns></returns>
        public static Agent GetBestAgent(int groupID)
        {
            // Each agent's ratio costs four database reads, so the shortcuts below skip them when
            // there is nothing to compare.
            Agent[] agents = Agent.GetActiveByGroupID(groupID);
            
            // No agents gives null; a single agent is returned without any ratio check, even if
            // its weight is zero.
            if (agents.Length == 0)
                return null;
            else if (agents.Length == 1)
                return agents[0];
            
            //Find agent with lowest ratio
            System.Collections.ArrayList targetAgents = new System.Collections.ArrayList(agents.Length);
            // Starting at MaxValue means a zero-weight agent (ratio MaxValue) is added through the
            // equality branch, but only while no agent with a lower ratio has been seen.
            double targetAgentRatio = double.MaxValue;
            double workAgentRatio;
            
            foreach (Agent agent in agents)
            {
                workAgentRatio = GetAgentRatio(agent.AgentID, groupID);

                // A strictly lower ratio discards the agents collected so far; equal ratios
                // accumulate, so the list holds every agent tied at the current minimum.
                if (workAgentRatio < targetAgentRatio)
                {
                    targetAgents.Clear();
                    targetAgents.Add(agent);
                    targetAgentRatio = workAgentRatio;
                }
                else if (workAgentRatio == targetAgentRatio)
                {
                    targetAgents.Add(agent);
                }
            }
            
            //No valid agent found
            if (targetAgents.Count == 0)
                return null;
            else if (targetAgents.Count == 1) //Ideal, only a single agent, send ticket to him
                return (Agent)targetAgents[0];

            //Find agent with oldest last-assignment (if still tied, the first of the winning agents is used)
            DateTime workDate;
            DateTime targetDate = DateTime.MaxValue;
            Agent returnAgent = null;
            foreach (Agent agent in targetAgents)
            {
                // Reset for each agent so that if GetLastAssignment throws, the agent counts as
                // having the oldest possible assignment and is favoured.
                workDate = DateTime.MinValue;
                try
                {
                    workDate = MicroStats.GetLastAssignment(agent.AgentID, groupID);
                }
                catch{}

                // Strict comparison keeps the earliest agent, in list order, among those with the
                // same date.
                if (workDate < targetDate)
                {
                    targetDate = workDate;
                    returnAgent = agent;
                }
            }

            // returnAgent stays null only when every date equals DateTime.MaxValue, since nothing
            // is less than the starting value; then one of the tied agents is chosen at random.
            if (returnAgent == null) //Shouldn't ever happen at this point
                return ((Agent)targetAgents[rand.Next(targetAgents.Count)]); //Picks randomly
            else
                return returnAgent;
        }

        /// <summary>
        /// Retrieves the weight of a particular agent.  Weight is used to apply greater usage to certain agents
        /// </summary>
        /// <param name="agentID">Agent to retrieve weight for</param>
        /// <param name="groupID">Group the agent is in</param>
        /// <returns>Weight value (see SmarterTicket_GroupAgentRelation documentation for more details)</returns>
        public static int GetAgentWeight(int agentID, int groupID)
        {
            #region SQL Queries
            const string getByQuery1 = @"select * from [dbo].[SmarterTicket_GroupAgentRelation] where AgentID = @agentid and GroupID = @groupid";
            const string getByQuery2 = @"select * from SmarterTicket_GroupAgentRelation where AgentID = @agentid and GroupID = @groupid";
            #endregion

            // SQL Server and MSDE use the dbo-qualified bracketed table name; every other backend
            // uses the plain table name.
            string query = (DataLayerGenerator_Settings.IsSQLorMSDE ? getByQuery1 : getByQuery2);
            SqlParameter[] parameters = new SqlParameter[2] {new SqlParameter("@agentid", agentID),new SqlParameter("@groupid", groupID)};
            GroupAgentRelation retVal = GroupAgentRelationBase.GetItemFromQuery(query, parameters);
            // The weight comes from the relation row for this exact agent and group pair.
            return retVal.Weight;
        }

        /// <summary>
        /// Returns number of open tickets an agent has
        /// </summary>
        /// <param name="agentID">Agent who we should return total tickets for</param>
        /// <param name="groupID">Group to restrict total ticket count to</param>
        /// <returns>Total open tickets</returns>
        public static int GetAgentsOpenTickets(int agentID, int groupID)
        {
            int retval = 0;

            // Two providers: a direct MySQL connection with manual cleanup, or the SQL Server
            // helper inside an impersonation scope.
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                CoreLab.MySql.MySqlConnection conn = null;
                CoreLab.MySql.MySqlCommand command = null;
                CoreLab.MySql.MySqlDataReader reader = null;

                try
                {
                    // A new connection is opened and closed on every call; nothing is cached
                    // between calls.
                    conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    conn.Open();

                    command = new CoreLab.MySql.MySqlCommand(@"select count(*) as count from SmarterTicket_Ticket
						where AgentID = @agentid and
						GroupID = @groupid and
						IsOpen = 1 and
						WaitingOnCustomer = 0", conn);

                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.Add(new CoreLab.MySql.MySqlParameter("@agentid", agentID));
                    command.Parameters.Add(new CoreLab.MySql.MySqlParameter("@groupid", groupID));

                    reader = command.ExecuteReader();

                    // Convert.ToInt32 is used because the MySQL provider may return the count as a
                    // type other than Int32.
                    if (reader.Read())
                        retval = Convert.ToInt32(reader["count"]);
                    else
                        retval = 0;
                }
                finally
                {
                    // Cleanup runs in reverse order of creation, and each object is null-checked
                    // because an earlier step may have thrown before later objects were created.
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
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
            else
            {
                // The impersonation scope encloses the reader, so the query and its reads run
                // before the scope is disposed.
                using (DataLayerImpersonate i = new DataLayerImpersonate())
                {
                    using (SqlDataReader reader = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING,
                               System.Data.CommandType.Text,
                               DataLayerGenerator_Settings.IsSQLorMSDE ? @"select count(*) as count from [dbo].[SmarterTicket_Ticket]
					where AgentID = @agentid and
					GroupID = @groupid and
					IsOpen = 1 and
					WaitingOnCustomer = 0" : @"select count(*) as count from SmarterTicket_Ticket
					where AgentID = @agentid and
					GroupID = @groupid and
					IsOpen = 1 and
					WaitingOnCustomer = 0",
                               new SqlParameter("@agentid", agentID),
                               new SqlParameter("@groupid", groupID)))
                    {

                        // The direct cast relies on SQL Server's COUNT returning an Int32.
                        if (reader.Read())
                            retval = (int)reader["count"];
                        else
                            retval = 0;

                        reader.Close();
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns number of open tickets a group has
        /// </summary>
        /// <param name="groupID">Group to retrieve tickets for</param>
        /// <returns>Total open tickets in a group</returns>
        public static int GetTotalOpenGroupTickets(int groupID)
        {
            int retval = 0;

            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                CoreLab.MySql.MySqlConnection conn = null;
                CoreLab.MySql.MySqlCommand command = null;
                CoreLab.MySql.MySqlDataReader reader = null;

                try
                {
                    conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    conn.Open();

                    // The inner join counts only tickets whose assigned agent has an active
                    // relation row in the same group, so unassigned tickets and tickets held by
                    // inactive agents are left out; GetAgentsOpenTickets applies no such IsActive
                    // filter.
                    command = new CoreLab.MySql.MySqlCommand(@"SELECT     COUNT(SmarterTicket_Ticket.TicketNumber) AS ncount
						FROM         SmarterTicket_Ticket INNER JOIN
								SmarterTicket_GroupAgentRelation ON SmarterTicket_Ticket.AgentID = SmarterTicket_GroupAgentRelation.AgentID AND 
								SmarterTicket_Ticket.GroupID = SmarterTicket_GroupAgentRelation.GroupID
						WHERE   (SmarterTicket_Ticket.IsOpen = 1) AND (SmarterTicket_Ticket.WaitingOnCustomer = 0) AND 
								(SmarterTicket_GroupAgentRelation.IsActive = 1) AND (SmarterTicket_Ticket.GroupID = @groupid)", conn);
                                

                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.Add(new CoreLab.MySql.MySqlParameter("@groupid", groupID));

                    reader = command.ExecuteReader();
                                
                    // COUNT always yields one row, so the else branch only guards against an empty
                    // reader.
                    if (reader.Read())
                        retval = Convert.ToInt32(reader["ncount"]);
                    else
                        retval = 0;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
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
            else
            {
                using (DataLayerImpersonate i = new DataLayerImpersonate())
                {
                    using (SqlDataReader reader = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING,
                               System.Data.CommandType.Text,
                               DataLayerGenerator_Settings.IsSQLorMSDE ? @"SELECT     COUNT([dbo].[SmarterTicket_Ticket].TicketNumber) AS ncount
					FROM         [dbo].[SmarterTicket_Ticket] INNER JOIN
							[dbo].[SmarterTicket_GroupAgentRelation] ON [dbo].[SmarterTicket_Ticket].AgentID = [dbo].[SmarterTicket_GroupAgentRelation].AgentID AND 
							[dbo].[SmarterTicket_Ticket].GroupID = [dbo].[SmarterTicket_GroupAgentRelation].GroupID
					WHERE   ([dbo].[SmarterTicket_Ticket].IsOpen = 1) AND ([dbo].[SmarterTicket_Ticket].WaitingOnCustomer = 0) AND 
							([dbo].[SmarterTicket_GroupAgentRelation].IsActive = 1) AND ([dbo].[SmarterTicket_Ticket].GroupID = @groupid)" : @"SELECT     COUNT(SmarterTicket_Ticket.TicketNumber) AS ncount
					FROM         SmarterTicket_Ticket INNER JOIN
							SmarterTicket_GroupAgentRelation ON SmarterTicket_Ticket.AgentID = SmarterTicket_GroupAgentRelation.AgentID AND 
							SmarterTicket_Ticket.GroupID = SmarterTicket_GroupAgentRelation.GroupID
					WHERE   (SmarterTicket_Ticket.IsOpen = 1) AND (SmarterTicket_Ticket.WaitingOnCustomer = 0) AND 
							(SmarterTicket_GroupAgentRelation.IsActive = 1) AND (SmarterTicket_Ticket.GroupID = @groupid)",
                               new SqlParameter("@groupid", groupID)))
                    {
                                
                        // The direct cast relies on SQL Server's COUNT returning an Int32, unlike
                        // the Convert call on the MySQL path.
                        if (reader.Read())
                            retval = (int)reader["ncount"];
                        else
                            retval = 0;

                        reader.Close();
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns cumulative weight value for all available agents in a particular group
        /// </summary>
        /// <param name="groupID">Group to retrieve agents for</param>
        /// <returns>Cumulative weight of all available agents</returns>
        public static int GetTotalLoggedInGroupWeight(int groupID)
        {
            int retval = 0;

            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                CoreLab.MySql.MySqlConnection conn = null;
                CoreLab.MySql.MySqlCommand command = null;
                CoreLab.MySql.MySqlDataReader reader = null;

                try
                {
                    conn = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    conn.Open();

                    // Sums Weight over relation rows flagged IsActive for the group; the same
                    // filter applies on both providers.
                    command = new CoreLab.MySql.MySqlCommand(@"SELECT     SUM(Weight) AS total
						FROM         SmarterTicket_GroupAgentRelation
						WHERE     (IsActive = 1) AND (GroupID = @groupid)", conn);

                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.Add(new CoreLab.MySql.MySqlParameter("@groupid", groupID));

                    reader = command.ExecuteReader();

                    if (reader.Read())
                    {
                        // SUM returns NULL when no active rows match; mapping that to 0 leads
                        // GetAgentRatio into its zero-total branch.
                        if (reader["total"] == DBNull.Value)
                            retval = 0;
                        else
                            retval = Convert.ToInt32(reader["total"]);
                    }
                    else
                        retval = 0;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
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
            else
            {
                using (DataLayerImpersonate i = new DataLayerImpersonate())
                {
                    using (SqlDataReader reader = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING,
                               System.Data.CommandType.Text,
                               DataLayerGenerator_Settings.IsSQLorMSDE ? @"SELECT     SUM(Weight) AS total
					FROM         [dbo].[SmarterTicket_GroupAgentRelation]
					WHERE     (IsActive = 1) AND (GroupID = @groupid)" : @"SELECT     SUM(Weight) AS total
					FROM         SmarterTicket_GroupAgentRelation
					WHERE     (IsActive = 1) AND (GroupID = @groupid)",
                               new SqlParameter("@groupid", groupID)))
                    {
                                
                        if (reader.Read())
                        {
                            // Same NULL handling as the MySQL path; here the non-null total is
                            // cast directly to Int32 rather than converted.
                            if (reader["total"] == DBNull.Value)
                                retval = 0;
                            else
                                retval = (int)reader["total"];
                        }
                        else
                            retval = 0;

                        reader.Close();
                    }
                }
            }

            return retval;
        }

    }
}
