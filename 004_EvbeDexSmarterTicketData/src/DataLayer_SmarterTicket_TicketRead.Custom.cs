/*
 * Tracks which agent has read which ticket as (TicketID, AgentID) rows in
 * SmarterTicket_TicketRead. IsRead counts matching rows, Add inserts a pair only when that count
 * is zero, and the ClearFor methods delete pairs by ticket ID, ticket number or agent. Each method
 * catches and discards every exception, so a database failure looks like "not read" or a silent
 * no-op to callers.
 */
namespace EvbeDex.SmarterTicket.Data
{
	using System.Data.SqlClient;

	/// <summary>
	/// TicketRead object for table 'SmarterTicket_TicketRead'.
	/// </summary>
	public class TicketRead : TicketReadBase
	{
		#region Constructors

		public TicketRead()
		{
		}
		#endregion

		#region public shortcut methods
		public static bool IsRead(int AgentID, int TicketID)
		{
			bool isread = false;
			try
			{
				// Any nonzero count, such as 1, or 2 if duplicate rows exist, counts as read.
				if(DataLayerShortcut.ExecuteScalar(DataLayerGenerator_Settings.IsSQLorMSDE ?
					"select count(*) from [dbo].[SmarterTicket_TicketRead] where TicketID = @TicketID and AgentID = @AgentID" :
					"select count(*) from SmarterTicket_TicketRead where TicketID = @TicketID and AgentID = @AgentID",
					new SqlParameter[] {
						new SqlParameter("@TicketID", (object)TicketID),
						new SqlParameter("@AgentID", (object)AgentID) })==0)
				{
					isread = false;
				}
				else
				{
					isread = true;
				}
			}
			catch
			{
			}
			return isread;
		}

		public static void Add(int AgentID, int TicketID)
		{
			try
			{
				// Checking the count first keeps sequential calls from inserting the same pair
				// twice.
				if(DataLayerShortcut.ExecuteScalar(DataLayerGenerator_Settings.IsSQLorMSDE ?
					"select count(*) from [dbo].[SmarterTicket_TicketRead] where TicketID = @TicketID and AgentID = @AgentID" :
					"select count(*) from SmarterTicket_TicketRead where TicketID = @TicketID and AgentID = @AgentID",
					new SqlParameter[] {
						new SqlParameter("@TicketID", (object)TicketID),
						new SqlParameter("@AgentID", (object)AgentID) })==0)
				{
					DataLayerShortcut.ExecuteNonQuery(DataLayerGenerator_Settings.IsSQLorMSDE ?
						"insert into [dbo].[SmarterTicket_TicketRead] (TicketID, AgentID) values (@TicketID, @AgentID)" :
						"insert into SmarterTicket_TicketRead (TicketID, AgentID) values (@TicketID, @AgentID)",
						new SqlParameter[] {
							new SqlParameter("@TicketID", (object)TicketID),
							new SqlParameter("@AgentID", (object)AgentID) });
				}
			}
			catch
			{
			}
		}

		public static void ClearForTicket(int TicketID)
		{
			try
			{
				DataLayerShortcut.ExecuteNonQuery(DataLayerGenerator_Settings.IsSQLorMSDE ?
					"delete from [dbo].[SmarterTicket_TicketRead] where TicketID = @TicketID" :
					"delete from SmarterTicket_TicketRead where TicketID = @TicketID",
					new SqlParameter[] { new SqlParameter("@TicketID", (object)TicketID) });
			}
			catch
			{
			}
		}

		public static void ClearForTicket(string TicketNumber)
		{
			try
			{
				// The ticket number is resolved to its TicketID by a subquery on
				// SmarterTicket_Ticket; if no ticket matches, the subquery yields null and no rows
				// are deleted. The SQL Server form brackets that table name but does not prefix it
				// with dbo.
				DataLayerShortcut.ExecuteNonQuery(DataLayerGenerator_Settings.IsSQLorMSDE ?
					"delete from [dbo].[SmarterTicket_TicketRead] where TicketID = (select TicketID from [SmarterTicket_Ticket] where TicketNumber = @TicketNumber)" :
					"delete from SmarterTicket_TicketRead where TicketID = (select TicketID from SmarterTicket_Ticket where TicketNumber = @TicketNumber)",
					new SqlParameter[] { new SqlParameter("@TicketNumber", (object)TicketNumber) });
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes every read mark for one agent across all tickets.
		/// </summary>
		public static void ClearForAgent(int AgentID)
		{
			try
			{
				DataLayerShortcut.ExecuteNonQuery(DataLayerGenerator_Settings.IsSQLorMSDE ?
					"delete from [dbo].[SmarterTicket_TicketRead] where AgentID = @AgentID" :
					"delete from SmarterTicket_TicketRead where AgentID = @AgentID",
					new SqlParameter[] { new SqlParameter("@AgentID", (object)AgentID) });
			}
			catch
			{
			}
		}
				
		#endregion
	}
}
