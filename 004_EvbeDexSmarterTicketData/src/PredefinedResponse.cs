namespace EvbeDex.SmarterTicket.Data
{
	using System.Data.SqlClient;

	/// <summary>
	/// PredefinedResponse object for table 'SmarterTicket_PredefinedResponse'. A response belongs
	/// either to one agent (AgentID) or to a department (DepartmentID), where it is shared by the
	/// agents of that department's groups.
	/// </summary>
	public class PredefinedResponse : PredefinedResponseBase
	{
		public PredefinedResponse()
		{
		}

		/// <summary>
		/// This deletes a row from SmarterTicket_PredefinedResponse by PredefinedResponseID
		/// </summary>
		public static void Delete(int predefinedResponseID)
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_PredefinedResponse] where PredefinedResponseID = @PredefinedResponseID"
				: "delete from SmarterTicket_PredefinedResponse where PredefinedResponseID = @PredefinedResponseID");
			DataLayerShortcut.ExecuteNonQuery(qry, new SqlParameter("@PredefinedResponseID", predefinedResponseID));
		}

		public static PredefinedResponse[] GetAll()
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_PredefinedResponse] order by CategoryName, Name"
				: "select * from SmarterTicket_PredefinedResponse order by CategoryName, Name");
			return PredefinedResponse.GetListFromQuery(qry);
		}

		/// <summary>
		/// The agent's own responses; with includeShared also those of the departments the agent
		/// has a group in.
		/// </summary>
		public static PredefinedResponse[] GetByAgent(int agentID, bool includeShared)
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_PredefinedResponse] where AgentID = @AgentID"
				: "select * from SmarterTicket_PredefinedResponse where AgentID = @AgentID");
			if (includeShared)
				qry += (DataLayerGenerator_Settings.IsSQLorMSDE ? " or DepartmentID in (select G.DepartmentID from [dbo].[SmarterTicket_AgentGroup] G inner join [dbo].[SmarterTicket_GroupAgentRelation] R on R.GroupID = G.GroupID where R.AgentID = @AgentID)"
					: " or DepartmentID in (select G.DepartmentID from SmarterTicket_AgentGroup G inner join SmarterTicket_GroupAgentRelation R on R.GroupID = G.GroupID where R.AgentID = @AgentID)");
			return PredefinedResponse.GetListFromQuery(qry + " order by CategoryName, Name", new SqlParameter("@AgentID", agentID));
		}
	}
}
