using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Agent is an instance of an agent from SmarterTicket_Agent table.
	/// See the base class, AgentBase for full property and method listing.
	/// </summary>
	public class Agent : AgentBase, System.IComparable
	{
		/// <summary>
		/// CompareTo
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			try
			{
				// A null or non-Agent argument throws inside the try and is reported as equal (0).
				// Agents sort by their displayed name.
				return this.FormattedNameRealFirst.CompareTo( ((Agent)obj).FormattedNameRealFirst );
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// FormattedNameRealFirst
		/// </summary>
		public string FormattedNameRealFirst
		{
			get
			{
				// A real name that is empty or only whitespace falls back to UserName. For
				// example, "  " gives the UserName.
				string name =this.RealName.Trim();
				if( name.Length == 0)
					name = this.UserName;
				return name;
			}
		}

		#region AgentFieldSet
		/// <summary>
		/// An individual AgentFieldSet to be used in the SetAllAgentsField function
		/// </summary>
		public class AgentFieldSet
		{
			/// <summary>
			/// FieldName
			/// </summary>
			public AgentFieldName FieldName;
			/// <summary>
			/// Value
			/// </summary>
			public object Value; 
			/// <summary>
			/// AgentFieldSet
			/// </summary>
			/// <param name="fieldName"></param>
			/// <param name="val"></param>
			public AgentFieldSet(AgentFieldName fieldName, object val)
			{
				this.FieldName = fieldName;
				this.Value = val;
			}
		}

		
		/// <summary>
		/// An Enum of the SmarterTicket_Agent fields with WebActive and AgentID
		/// since those are the only two fields that can be changed with the SetAllAgentsField function.
		/// </summary>
		public enum AgentFieldName
		{
			/// <summary>
			/// AgentID = 0
			/// </summary>
			AgentID,
			/// <summary>
			/// WebActive = 1
			/// </summary>
			WebActive
		}
		#endregion

		#region Properties
		private bool AllowActivate = false;
		//set to true by the Activate and Activate_Web methods to ensure that they are the only ones that can activate the agent.

		/// <summary>
		/// Set when the WebActive flag has been changed
		/// </summary>
		protected bool ActiveChanged = false;

		/// <summary>
		/// WebActive
		/// </summary>
		protected new bool WebActive
		{
			get{return base.WebActive;}
			set
			{
				// The guard applies only when the value actually changes. Assigning the value the
				// agent already has never throws, even when AllowActivate is false.
				if( value != base.WebActive)
				{
					//this would be dangerous
					if(!this.AllowActivate)
						throw new System.Exception( "Activation of an agent must be done using the 'Activate' method");
					
					//we want to check webactive on get
					this.ActiveChanged = true;
				}
				base.WebActive = value;
			}
		}
		#endregion

		#region Login / Logout / Activation
		
		/*
		 * This is really the only time that a user authenticates to the system.
		 * The web interface and applications each call the  verify function to check the User and password.  If the
		 * user exists and the password is correct, we know the user is logged into the system.
		 * Any other functions should be able to assume that they are talking with a real user.
		 * 
		 */

		/// <summary>
		/// Verifies the username and password of an agent, using LDAP where the agent is set up for it
		/// </summary>
		/// <param name="username">The username of the user</param>
		/// <param name="password">The password of the user</param>
		/// <returns>An Agent Object representing a valid user, or null</returns>
		public static Agent Verify(string username, string password)
		{
			ArrayList matches = new ArrayList();
			foreach(Agent candidate in Agent.GetByUserName(username))
			{
				// An LDAP agent is checked only against its LDAPDomain and never against the
				// stored Password. Other agents are checked only against the stored Password.
				if(candidate.IsLDAPAuthenticated)
				{
					if(LDAP.AuthenticateLogin(candidate.LDAPDomain, username, password, LDAP.NetworkType.ActiveDirectory) == LDAP.LoginResult.Success)
						matches.Add(candidate);
				}
				else if(candidate.Password == password)
					matches.Add(candidate);
			}

			// Zero matches and several matches both give null. A user name that passes on more
			// than one non-deleted row is treated as ambiguous and is not logged in.
			if(matches.Count != 1)
				return null;
			return (Agent)matches[0];
		}

		/// <summary>
		/// Activates the agent on every group he or she belongs to
		/// </summary>
		/// <param name="agentId">The agent ID to activate</param>
		public static void ActivateAll(int agentId)
		{
			AgentGroup[] agentGroups = AgentGroup.GetByAgent(agentId);

			// Groups are activated one at a time. If one fails, the loop stops and the groups
			// before it stay active.
			foreach(AgentGroup ag in agentGroups)
				Agent.Activate(agentId, ag.GroupID);
		}

		/// <summary>
		/// Agent will be set to active on the particular group
		/// This function will also attempt to assign all of that agent/group's queued tickets
		/// (if Agent.Weight > 0) 
		/// and then log the agent into the system and set all necessary update
		/// fields, count other places that this agent is active, etc.
		/// </summary>
		/// <param name="agentId">The agent ID to activate</param>
		/// <param name="groupId">The group for which to activate him or her</param>
		public static void Activate(int agentId, int groupId)
		{
			bool isNew = false;
			GroupAgentRelation gar = GroupAgentRelation.Get(agentId, groupId);
			if(gar == null)
				throw new Exception("Cannot activate an agent to a group that agent does not belong to");

			// The relation is saved as active before any queued tickets are assigned. The throw on
			// openCount below comes after the relation and the log row have been saved, so neither
			// is undone.
			gar.IsActive = true;
			gar.Save();

			// Only agents with a positive weight take queued tickets. GetActiveByGroupID uses the
			// same rule (Weight > 0) for agents who can take work.
			if(gar.Weight > 0)
			{
				//attempt to assign queued tickets and ignore results
				Ticket[] queued = Ticket.GetQueuedTickets(groupId, false);
				foreach(Ticket qTicket in queued)
					Ticket.AssignTicket(qTicket.TicketNumber, agentId, groupId, Ticket.BoolOption.Leave, Ticket.BoolOption.Leave);
			}

			int openCount = 0;
			//check to see that the agent is not logged in multiple times
			AgentLog.CreateAndSave(agentId, groupId, true, isNew, out openCount);	
			// CreateAndSave reports how many log openings are now open for this agent and group.
			// More than one means a login was never closed out.
			if(openCount > 1)
				throw new System.Exception("Agent was logged in " + openCount.ToString() + " times");
		}

		/// <summary>
		/// This is used to activate a web agent
		/// It will set the webactive flag to true and log the agent in via the AgentLog object;
		/// </summary>
		/// <param name="username">The username of the user</param>
		/// <param name="password">The password of the user</param>
		/// <returns>An Agent Object representing a valid user</returns>
		public static Agent ActivateWeb(string username, string password)
		{
			Agent[] matches = Agent.GetByUsernameAndPassword(username, password);
			if(matches.Length != 1)
				return null;

			// AllowActivate has to be set before WebActive is assigned, because the setter throws
			// on any change to WebActive while AllowActivate is false. Save is called after both,
			// so the flag change is persisted only once it has passed that check.
			matches[0].AllowActivate = true;
			matches[0].WebActive = true;
			matches[0].Save();

			int openCount;

			// Group 0 is used for the web login. Unlike Activate, openCount is not checked here.
			AgentLog.CreateAndSave(matches[0].AgentID, 0, true, true, out openCount);
			return matches[0];
		}
		#endregion

		#region utility functions
		/// <summary>
		/// Returns whether the agent is active on the given group
		/// </summary>
		/// <param name="agentId">The agent for which to check</param>
		/// <param name="groupId">The group for which to check</param>
		/// <returns>true if the agent is active on the group</returns>
		public static bool QueryActive(int agentId, int groupId)
		{
			bool isActive = false;
			string query;
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = "select * from [dbo].[SmarterTicket_GroupAgentRelation] where AgentID = @agentid and GroupID = @groupid";
			else
				query = "select * from SmarterTicket_GroupAgentRelation where AgentID = @agentid and GroupID = @groupid";

			GroupAgentRelation[] rel = GroupAgentRelation.GetListFromQuery(query,
				new SqlParameter("@agentid", agentId),
				new SqlParameter("@groupid", groupId));

			// A missing relation throws instead of returning false. Only the first matching row is
			// read.
			if(rel.Length > 0)
				isActive = rel[0].IsActive;
			else
				throw new System.Exception("Unable to query active state of agent: " + agentId.ToString());

			return isActive;
		}

		/// <summary>
		/// Log an agent out of every group
		/// Necessarily also de-activates him or her
		/// </summary>
		/// <param name="agentId">The ID of the agent to remove</param>
		public static void Logout_AllGroups(int agentId)
		{
			AgentGroup[] agentGroups = AgentGroup.GetByAgent(agentId);

			foreach(AgentGroup ag in agentGroups)
				Agent.Logout_Group(agentId, ag.GroupID);
		}

		/// <summary>
		/// This is called from the applications.  We need to mark the individual agent/group relation as inactive
		/// and close out any agentlog openings.
		/// </summary>
		/// <param name="agentId">The ID of the agent to remove</param>
		/// <param name="groupId">The group for which to deactivate him or her</param>
		public static void Logout_Group(int agentId, int groupId)
		{
			GroupAgentRelation gar = GroupAgentRelation.Get(agentId, groupId);
			gar.IsActive = false;
			gar.Save();

			int open = AgentLog.CloseOut_Group(agentId, groupId);
			// The relation is already saved as inactive when this throws, so the logout itself
			// stands.
			if(open > 1)
				throw new System.Exception("Agent was logged in " + open.ToString() + " times");
		}

		/// <summary>
		/// This is called from the web.  It just changes the WebActive flag = 0
		/// </summary>
		/// <param name="agentId">The ID of the agent to deactivate</param>
		public static void Logout_Web(int agentId)
		{
			string query;
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = "update [dbo].[SmarterTicket_Agent] set WebActive=0 where AgentID=@agentid";
			else
				query = "update SmarterTicket_Agent set WebActive=0 where AgentID=@agentid";

			// This writes WebActive=0 straight to the table instead of going through the WebActive
			// property, so deactivation needs no AllowActivate and no loaded Agent object.
			DataLayerShortcut.ExecuteNonQuery(query, 
				new SqlParameter[] {new SqlParameter("@agentid", agentId)});
			int open = AgentLog.CloseOut_Web(agentId);
			if(open > 1)
				throw new System.Exception("Agent was logged in to web interface" + open.ToString() + " times");
		}
		#endregion

		#region generic getters


		/// <summary>
		/// Returns agents that are valid with the given username and password
		/// </summary>
		/// <param name="username">the users name to look for</param>
		/// <param name="password">the password to look for</param>
		/// <returns>An Agent Object representing a valid user</returns>
		public static Agent[] GetByUsernameAndPassword(string username, string password)
		{
			string query;
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = "select * from [dbo].[SmarterTicket_Agent] where UserName = @username and Password=@password and IsDeleted = 0 order by UserName";
			else
				query = "select * from SmarterTicket_Agent where UserName = @username and Password=@password and IsDeleted = 0 order by UserName";
			return GetListFromQuery(query, 
				new SqlParameter("@username", username), 
				new SqlParameter("@password", password));
		}

		/// <summary>
		/// GetAll does not include deleted agents
		/// </summary>
		/// <returns></returns>
		public static Agent[] GetAll()
		{
			return GetAll(false);
		}

		/// <summary>
		/// Returns all agents
		/// </summary>
		/// <param name="includeDeleted">Specifies whether to include deleted agents</param>
		public static Agent[] GetAll(bool includeDeleted)
		{
			string query;
			// In the SQL Server branch there is a space before {0}. The other branch relies on the
			// leading space in " where". For example, includeDeleted false gives "select * from
			// SmarterTicket_Agent where IsDeleted = 0 order by UserName".
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = string.Format("select * from [dbo].[SmarterTicket_Agent] {0} order by UserName", includeDeleted ? string.Empty : " where IsDeleted = 0");
			else
				query = string.Format("select * from SmarterTicket_Agent{0} order by UserName", includeDeleted ? string.Empty : " where IsDeleted = 0");
			return GetListFromQuery(query);
		}

		/// <summary>
		/// Gets a list of agents for a particular group.  This list does not include deleted agents
		/// </summary>
		/// <param name="groupID">The group for which to retrieve all the agents in that group</param>
		/// <returns></returns>
		public static Agent[] GetByGroupID(int groupID)
		{
			return GetByGroupID(groupID, false);
		}


		/// <summary>
		/// Gets a list of agents for a particular group
		/// </summary>
		/// <param name="groupID">The group for which to retrieve all the agents in that group</param>
		/// <param name="includeDeleted">Specifies whether or not to include deleted agents</param>
		/// <returns></returns>
		public static Agent[] GetByGroupID(int groupID, bool includeDeleted)
		{
			string query;
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = @"SELECT     [dbo].[SmarterTicket_Agent].*
FROM         [dbo].[SmarterTicket_GroupAgentRelation] INNER JOIN
                      [dbo].[SmarterTicket_AgentGroup] ON [dbo].[SmarterTicket_GroupAgentRelation].GroupID = [dbo].[SmarterTicket_AgentGroup].GroupID INNER JOIN
                      [dbo].[SmarterTicket_Agent] ON [dbo].[SmarterTicket_GroupAgentRelation].AgentID = [dbo].[SmarterTicket_Agent].AgentID
WHERE     ([dbo].[SmarterTicket_GroupAgentRelation].GroupID = @groupid)";
			else
				query = @"SELECT     SmarterTicket_Agent.*
FROM         SmarterTicket_GroupAgentRelation INNER JOIN
                      SmarterTicket_AgentGroup ON SmarterTicket_GroupAgentRelation.GroupID = SmarterTicket_AgentGroup.GroupID INNER JOIN
                      SmarterTicket_Agent ON SmarterTicket_GroupAgentRelation.AgentID = SmarterTicket_Agent.AgentID
WHERE     (SmarterTicket_GroupAgentRelation.GroupID = @groupid)";
				
			// The filter is added after the closing parenthesis of the WHERE clause, so it is
			// joined to the group filter with "and".
			if(!includeDeleted)
				query += Data.DataLayerGenerator_Settings.IsSQLorMSDE ? " and ([dbo].[SmarterTicket_Agent].IsDeleted = 0)" : " and (SmarterTicket_Agent.IsDeleted = 0)";
			SqlParameter param = new SqlParameter("@groupid", groupID);
			return GetListFromQuery(query, param);
		}


		/// <summary>
		/// Deletes an agent
		/// </summary>
		/// <param name="agentID">The agent to delete</param>
		public static void DeleteAgent(int agentID)
		{
			Agent.DeleteAgent(agentID, false, 0, 0);
		}


		/// <summary>
		/// Deletes an agent
		/// </summary>
		/// <param name="agentID">The agent to delete</param>
		/// <param name="handoff">Specifies whether this agent's tickets should be handed off for him or her</param>
		/// <param name="handoffGroupId">Specifies what group to handoff the agents tickets for</param>
		/// <param name="handoffAgentID">Specifies what agent to handoff the agents tickets to</param>
		public static void DeleteAgent(int agentID, bool handoff, int handoffGroupId, int handoffAgentID)
		{
			Agent agent = Agent.Get(agentID);
			// The primary admin is refused before anything changes, so a refused delete leaves no
			// partial work.
			if(agent.IsPrimaryAdmin)
				throw new Exception("The primary system administrator account cannot be deleted");

			// Tickets are handed off before the agent is logged out and marked deleted. With
			// handoff false, as in the one-argument overload, the tickets stay with the deleted
			// agent.
			if(handoff)
			{
				Ticket[] agentTickets = Ticket.GetByAgent(true, true, true, false, agentID);
				foreach(Ticket ticket in agentTickets)
				{
					Ticket.TransferTicket(ticket.TicketNumber, handoffAgentID, handoffGroupId, "", true);
				}
			}

			//Log the agent out Web
			Agent.Logout_Web(agentID);
			//Log the agent out group
			Agent.Logout_AllGroups(agentID);
			//Clear the TicketRead
			TicketRead.ClearForAgent(agentID);
			//mark the agent as deleted
			agent.UserName = agent.UserName + " (deleted)";
			// The user name gets a suffix, for example "jsmith" becomes "jsmith (deleted)". After
			// that, a lookup by the old name never finds this row, even with includeDeleted.
			agent.IsDeleted = true;
			agent.DeletionDate = System.DateTime.Now;
			agent.Save();
		}
		#endregion

		#region methods
		/// <summary>
		/// Pings the Agent on the LastActive field so that it can be seen that Agent is still active.
		/// We don't need to write this directly to the db.. so this is the optimized call 
		/// for this situation.
		/// </summary>		
		public void PingActive()
		{
			// A failed ping is swallowed so callers never fail on it. Only LastActive is written,
			// not the whole record.
			try
			{
				string query;
				if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
					query = "update [dbo].[SmarterTicket_Agent] set LastActive = @dt where AgentID = @agentid";
				else
					query = "update SmarterTicket_Agent set LastActive = @dt where AgentID = @agentid";

				SqlParameter param1 = new SqlParameter("@dt", System.DateTime.Now);
				SqlParameter param2 = new SqlParameter("@agentid", this.AgentID);
				SqlParameter[] parametersArray = new SqlParameter[2];
				parametersArray[0] = param1;
				parametersArray[1] = param2;
				DataLayerShortcut.ExecuteNonQuery(query, parametersArray);
			}
			catch
			{
				//we don't want to generate an error down the line here
			}
		}


		/// <summary>
		/// Get the agent's active status
		/// </summary>
		/// <returns>
		/// AgentStatus (AgentID, ActiveCount, InactiveCount)
		/// </returns>
		public AgentStatus GetActiveStatus()
		{
			return Agent.GetActiveStatus(this.AgentID);
		}

		/// <summary>
		/// Get the agent's active status
		/// </summary>
		/// <param name="agentId">The agent for which to check status</param>
		/// <returns>
		/// AgentStatus (AgentID, ActiveCount, InactiveCount)
		/// </returns>
		public static AgentStatus GetActiveStatus(int agentId)
		{
			AgentStatus status = new AgentStatus();

			string query;
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = "select * from [dbo].[SmarterTicket_GroupAgentRelation] where AgentID = @agentid";
			else
				query = "select * from SmarterTicket_GroupAgentRelation where AgentID = @agentid";

			GroupAgentRelation[] rel = GroupAgentRelation.GetListFromQuery(query,
				new SqlParameter("@agentid", agentId));

			// Every relation counts once, either as active or as inactive. An agent with no groups
			// gets zero for both.
			foreach(GroupAgentRelation gar in rel)
				if(gar.IsActive)
					status.ActiveCount++;
				else
					status.InactiveCount++;

			return status;
		}

		/// <summary>
		/// Gets an agent by their user name
		/// </summary>
		/// <param name="username">The username to use as a filter</param>
		/// <returns>Returns matching agents</returns>
		public static Agent[] GetByUserName(string username)
		{
			return GetByUserName(username, false);
		}

		/// <summary>
		/// Gets an agent by their user name
		/// </summary>
		/// <param name="username">The username to use as a filter</param>
		/// <param name="includeDeleted">Specifies whether or not to include deleted agents</param>
		/// <returns>Returns matching agents</returns>
		public static Agent[] GetByUserName(string username, bool includeDeleted)
		{
			string query;
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = "select * from [dbo].[SmarterTicket_Agent] where username = @username";
			else
				query = "select * from SmarterTicket_Agent where username = @username";
			// Without includeDeleted, only rows with IsDeleted = 0 are returned. Verify goes
			// through this overload, so deleted agents cannot log in.
			if(!includeDeleted)
				query += " and IsDeleted = 0";
			return GetListFromQuery(query, new SqlParameter("@username", username));
		}


		/// <summary>
		/// Gets a list of agents for a particular group.  This list does not include deleted agents.
		/// It will also only get agents that are active (in an active session)
		/// </summary>
		/// <param name="groupID">The group for which to retrieve all the agents in that group</param>
		/// <returns></returns>
		public static Agent[] GetActiveByGroupID(int groupID)
		{
			return GetActiveByGroupID(groupID, false);
		}


		/// <summary>
		/// Gets a list of agents for a particular group
		/// It will also only get agents that are active (in an active session)
		/// </summary>
		/// <param name="groupID">The group for which to retrieve all the agents in that group</param>
		/// <param name="includeDeleted">Specifies whether or not to include deleted agents</param>
		/// <returns></returns>
		public static Agent[] GetActiveByGroupID(int groupID, bool includeDeleted)
		{
			string query;
			if(Data.DataLayerGenerator_Settings.IsSQLorMSDE)
				query = @"SELECT     AGENT.*
					FROM       [dbo].[SmarterTicket_GroupAgentRelation] REL INNER JOIN
                      [dbo].[SmarterTicket_AgentGroup] GRP ON REL.GroupID = GRP.GroupID INNER JOIN
                      [dbo].[SmarterTicket_Agent] AGENT ON REL.AgentID = AGENT.AgentID
					WHERE     (REL.GroupID = @groupid) and (REL.IsActive = 1) and (REL.Weight > 0)";
			else
				query = @"SELECT     AGENT.*
					FROM       SmarterTicket_GroupAgentRelation REL INNER JOIN
                      SmarterTicket_AgentGroup GRP ON REL.GroupID = GRP.GroupID INNER JOIN
                      SmarterTicket_Agent AGENT ON REL.AgentID = AGENT.AgentID
					WHERE     (REL.GroupID = @groupid) and (REL.IsActive = 1) and (REL.Weight > 0)";
				
			// The query filters on REL.IsActive and REL.Weight. The AGENT alias is the same in
			// both dialects, so one suffix serves both.
			if(!includeDeleted)
				query += " and (AGENT.IsDeleted = 0)";
			return GetListFromQuery(query, new SqlParameter("@groupid", groupID));
		}
		#endregion

		/// <summary>
		/// returns the max date to filter to on My Recent Tickets
		/// PARAM: agentID
		/// </summary>
		/// <param name="agentID"></param>
		/// <returns></returns>
		public static System.DateTime GetRecentTicketsMinimumReceiveTime(int agentID)
		{
			string result;
			System.DateTime retVal;
			try
			{
				result = AgentSetting.GetSetting(agentID, AgentSetting.AgentSettingKeys.MyRecentTickets_DaysInterval);
				// The setting is a day count, so "7" gives now minus 7 days. A null setting
				// converts to 0, which makes the cutoff now. Text that is not a number, or a
				// failed lookup, falls back to one day.
				retVal = System.DateTime.Now.AddDays(-1*Convert.ToInt32(result));
			}
			catch
			{
				retVal = System.DateTime.Now.AddDays(-1);
			}
			return retVal;
		}

		/// <summary>
		/// Returns whether to show closed tickets by default on the MyRecentTickets page
		/// </summary>
		/// <param name="agentID"></param>
		/// <returns></returns>
		public static bool GetRecentTicketsShowClosedIndicator(int agentID)
		{
			return AgentSetting.GetBoolSetting(agentID, AgentSetting.AgentSettingKeys.MyRecentTickets_ShowClosed, true);
		}

		/// <summary>
		/// queries the database to count the number of activated agents
		/// </summary>
		/// <returns>the number of activated agents</returns>
		public static int GetActivatedAgentCount()
		{
			int retVal = 0;
			//sql
			string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "select count(*) as ncount from [dbo].[SmarterTicket_Agent] where IsPrimaryAdmin=0 and IsDeleted = 0" : "select count(*) as ncount from SmarterTicket_Agent where IsPrimaryAdmin=0 and IsDeleted = 0";

			// The MySQL branch manages its own connection, command and reader. Each one is closed
			// in finally, in reverse order of creation.
			if(Data.DataLayerGenerator_Settings.IsMySQLDirect)
			{
				//mysql
				CoreLab.MySql.MySqlConnection conn = null;
				CoreLab.MySql.MySqlCommand cmd = null;
				CoreLab.MySql.MySqlDataReader dr = null;

				try
				{
					conn = new CoreLab.MySql.MySqlConnection(Data.DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd = new CoreLab.MySql.MySqlCommand(query, conn);
					cmd.CommandType = CommandType.Text;
					dr = cmd.ExecuteReader();
					if(dr.Read() == true)
						retVal = Convert.ToInt32(dr["ncount"]);
				}
				finally
				{
					if(dr != null)
					{
						dr.Close();
						dr.Dispose();
					}
					if(cmd != null)
						cmd.Dispose();
					if(conn != null)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
			else
			{
				//SQL / MSDE
				DataLayerImpersonate imp = new DataLayerImpersonate();
				SqlDataReader dr;
				try
				{
					dr = SqlHelper.ExecuteReader(Data.DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query);
					try
					{
						if(dr.Read() == true)
							retVal = (int)dr["ncount"];
					}
					finally
					{
						if(dr != null)
							dr.Dispose();
					}
				}
				finally
				{
					// The impersonation is disposed even if the query throws, so it never outlives
					// this call.
					if(imp != null)
						((IDisposable)imp).Dispose();
				}
			}

			return retVal;
		}


		/// <summary>
		/// GetPrimarySystemAdmin
		/// </summary>
		/// <returns></returns>
		public static Agent GetPrimarySystemAdmin()
		{
			string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_Agent] where IsPrimaryAdmin = 1" : "select * from SmarterTicket_Agent where IsPrimaryAdmin = 1";
			Agent retVal = (Agent)Agent.GetItemFromQuery(query);
			// When no row is flagged as primary admin, one is created and saved here, so this
			// never returns null.
			if(retVal == null)
			{
				retVal = new Agent();
				retVal.IsPrimaryAdmin = true;
				retVal.IsAdministrator = true;
				retVal.ShowSidebarHelp = true;
				retVal.UserName = "admin";
				retVal.Password = "admin";
				retVal.RealName = "System Administrator";
				retVal.Save();
			}
			return retVal;
		}
	}
}
