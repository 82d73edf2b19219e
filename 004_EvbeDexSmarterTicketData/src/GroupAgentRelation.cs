/*
 * Stores and queries the links between agents and groups in the SmarterTicket_GroupAgentRelation
 * table, keyed by the pair of agent ID and group ID. Each method builds its SQL text in one of two
 * forms chosen by DataLayerGenerator_Settings.IsSQLorMSDE: a dbo-qualified, bracketed table name
 * or a bare one. It then hands that text, with named parameters, to DataLayerShortcut or to the
 * base class query helpers. Save looks up the pair with Get and then either updates or inserts, so
 * Get must find a row by the same two keys that the update's where clause uses. SaveRelation
 * replaces a link by deleting the pair first and then calling Save, which then takes the insert
 * path.
 */
namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// This is an instance object for the GroupAgentRelation class.
	/// </summary>
	public class GroupAgentRelation : GroupAgentRelationBase
	{
		#region Saving
		/// <summary>
		/// This method will save the object's data to the database.  If a row for this agent and group already exists, 
		/// it will update that row.  Otherwise, it will insert a new row.
		/// </summary>
		public void Save()
		{
			GroupAgentRelation current = null;
			try
			{
				// Any exception from the lookup or the update is passed on to the caller by the
				// catch below, and the insert path does not run.
				current = GroupAgentRelation.Get(AgentID, GroupID);
				//Update
				if (current != null)
				{
					// The update sets AgentID and GroupID to the same values it filters on, so the
					// row's key pair stays as it is and only weight, IsActive and the three idle
					// settings change.
					string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "update [dbo].[SmarterTicket_GroupAgentRelation] set AgentID=@agentid, GroupID=@groupid, weight=@weight, IsActive=@isactive, IdleLogoffMinutes=@idlelogoffminutes, IdleShouldAlertAdmin=@idleshouldalertadmin, IdleShouldHandoff=@idleshouldhandoff where AgentID = @agentid and GroupID=@groupid"
						: "update SmarterTicket_GroupAgentRelation set AgentID=@agentid, GroupID=@groupid, weight=@weight, IsActive=@isactive, IdleLogoffMinutes=@idlelogoffminutes, IdleShouldAlertAdmin=@idleshouldalertadmin, IdleShouldHandoff=@idleshouldhandoff where AgentID = @agentid and GroupID=@groupid");
					System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																												new System.Data.SqlClient.SqlParameter("@agentid", AgentID),
																												new System.Data.SqlClient.SqlParameter("@groupid", GroupID),
																												new System.Data.SqlClient.SqlParameter("@weight", Weight),
																												new System.Data.SqlClient.SqlParameter("@isactive", IsActive),
																												new System.Data.SqlClient.SqlParameter("@idlelogoffminutes", IdleLogoffMinutes),
																												new System.Data.SqlClient.SqlParameter("@idleshouldalertadmin", IdleShouldAlertAdmin),
																												new System.Data.SqlClient.SqlParameter("@idleshouldhandoff", IdleShouldHandoff)
																											};
					DataLayerShortcut.ExecuteNonQuery(qry, parameters);
					// Returning here skips the insert below, so when Get finds the pair this
					// method never adds a second row for it.
					return;
				}
			}
			catch (System.Exception)
			{
				throw;
			}
			// Reached only when no row exists for the pair.
			string qry2 = (DataLayerGenerator_Settings.IsSQLorMSDE ? "insert into [dbo].[SmarterTicket_GroupAgentRelation] (AgentID, GroupID, weight, IsActive, IdleLogoffMinutes, IdleShouldAlertAdmin, IdleShouldHandoff) values (@agentid, @groupid, @weight, @isactive, @idlelogoffminutes, @idleshouldalertadmin, @idleshouldhandoff)"
				: "insert into SmarterTicket_GroupAgentRelation (AgentID, GroupID, weight, IsActive, IdleLogoffMinutes, IdleShouldAlertAdmin, IdleShouldHandoff) values (@agentid, @groupid, @weight, @isactive, @idlelogoffminutes, @idleshouldalertadmin, @idleshouldhandoff)");
			// The insert gets its own parameter array carrying the same seven named values, one
			// for each placeholder in the insert text.
			System.Data.SqlClient.SqlParameter[] parameters2 = new System.Data.SqlClient.SqlParameter[]{
																												new System.Data.SqlClient.SqlParameter("@agentid", AgentID),
																												new System.Data.SqlClient.SqlParameter("@groupid", GroupID),
																												new System.Data.SqlClient.SqlParameter("@weight", Weight),
																												new System.Data.SqlClient.SqlParameter("@isactive", IsActive),
																												new System.Data.SqlClient.SqlParameter("@idlelogoffminutes", IdleLogoffMinutes),
																												new System.Data.SqlClient.SqlParameter("@idleshouldalertadmin", IdleShouldAlertAdmin),
																												new System.Data.SqlClient.SqlParameter("@idleshouldhandoff", IdleShouldHandoff)
																											};
			DataLayerShortcut.ExecuteNonQuery(qry2, parameters2);
			// IsNewRow is cleared once the insert has run; the update path above returns without
			// touching the flag.
			IsNewRow = false;
		}
		#endregion

		#region GetByStuff
		/// <summary>
		/// Returns every relation row, unfiltered and with no order clause, so the order is
		/// whatever the database yields.
		/// </summary>
		public static GroupAgentRelation[] GetAll()
		{
			return GroupAgentRelation.GetListFromQuery(DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_GroupAgentRelation]" : "select * from SmarterTicket_GroupAgentRelation");
		}
		#endregion

		/// <summary>
		/// Removes every agent link for the group in one statement; a group ID with no links simply
		/// deletes nothing.
		/// </summary>
		public static void DeleteRelationByGroup(int groupID)
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_GroupAgentRelation] where GroupID = @groupid" : "delete from SmarterTicket_GroupAgentRelation where GroupID = @groupid");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@groupid", groupID)
																									  };
			DataLayerShortcut.ExecuteNonQuery(qry, parameters);
		}

		/// <summary>
		/// Removes every group link for the agent in one statement; an agent ID with no links
		/// simply deletes nothing.
		/// </summary>
		public static void DeleteRelationByAgent(int agentID)
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_GroupAgentRelation] where AgentID = @agentid" : "delete from SmarterTicket_GroupAgentRelation where AgentID = @agentid");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@agentid", agentID)
																									  };
			DataLayerShortcut.ExecuteNonQuery(qry, parameters);
		}

		/// <summary>
		/// Looks up the link for one agent and one group, with the agent as the first argument and
		/// the group as the second; Save treats a null result as meaning no row exists.
		/// </summary>
		public static GroupAgentRelation Get(int agentId, int groupId)
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_GroupAgentRelation] where AgentID = @agentid and GroupID = @groupid"
				: "select * from SmarterTicket_GroupAgentRelation where AgentID = @agentid and GroupID = @groupid");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@agentid", agentId),
																										  new System.Data.SqlClient.SqlParameter("@groupid", groupId)
																									  };
			return GroupAgentRelation.GetItemFromQuery(qry, parameters);
		}

		/// <summary>
		/// Takes the group ID first and the agent ID second, the reverse of Get; swapping the
		/// arguments at a call site would target a different pair without any error.
		/// </summary>
		public static void DeleteRelation(int groupID, int agentID)
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_GroupAgentRelation] where AgentID = @agentid and GroupID = @groupid"
				: "delete from SmarterTicket_GroupAgentRelation where AgentID = @agentid and GroupID = @groupid");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@agentid", agentID),
																										  new System.Data.SqlClient.SqlParameter("@groupid", groupID)
																									  };
			DataLayerShortcut.ExecuteNonQuery(qry, parameters);
		}

		/// <summary>
		/// Replaces any existing link with a fresh one. For example, SaveRelation(5, 2, 10, 30)
		/// deletes the row for agent 5 and group 2, then inserts one with weight 10 and
		/// IdleLogoffMinutes 30.
		/// </summary>
		public static void SaveRelation(int agentID, int groupID, int weight, int idleMinutes)
		{
			GroupAgentRelation.DeleteRelation(groupID, agentID);
			// IsActive, IdleShouldAlertAdmin and IdleShouldHandoff are not set here, so the
			// inserted row takes whatever values a newly constructed object holds; any earlier
			// values for the pair are gone with the delete.
			GroupAgentRelation relation = new GroupAgentRelation();
			relation.AgentID = agentID;
			relation.GroupID = groupID;
			relation.Weight = weight;
			relation.IdleLogoffMinutes = idleMinutes;
			// Because the delete ran first, the lookup inside Save finds no row and the insert
			// path runs.
			relation.Save();
		}

		public static GroupAgentRelation[] GetByGroup(int groupId)
		{
			// Filters on GroupID alone with no order clause, so all agents linked to the group
			// come back in database order.
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_GroupAgentRelation] where GroupID = @groupid" : "select * from SmarterTicket_GroupAgentRelation where GroupID = @groupid");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@groupid", groupId)
																									  };
			return GroupAgentRelation.GetListFromQuery(qry, parameters);
		}

		public static GroupAgentRelation[] GetByAgent(int agentId)
		{
			// Filters on the agent ID alone, so one agent's links to every group come back
			// together.
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_GroupAgentRelation] where agentId = @agentid"
				: "select * from SmarterTicket_GroupAgentRelation where agentId = @agentid");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@agentid", agentId)
																									  };
			return GroupAgentRelation.GetListFromQuery(qry, parameters);
		}
	}
}
