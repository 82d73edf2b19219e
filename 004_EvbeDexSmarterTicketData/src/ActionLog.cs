/*
 * Keeps a log of timed actions per ticket in the SmarterTicket_ActionLog table, where a row with a
 * null EndTime is the ticket's open action. CreateAndSave starts a row stamped with the current
 * time. CloseLog and DoCloseOrSetWait later find the open row through GetUnfinished, then set its
 * flags and end time. Each query is built in two forms: with the bracketed dbo name when
 * DataLayerGenerator_Settings.IsSQLorMSDE is true, and with the plain table name otherwise.
 */
using System;
using System.Data.SqlClient;
using System.Data.OracleClient;
using CoreLab.MySql;


namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	///   Represents a action log in the database.
	/// </summary>
	/// 
	/// <remarks>
	///   Represents a action log in the database.
	/// </remarks>
	public class ActionLog : ActionLogBase
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// 
		/// <remarks>
		///   Creates a new instance of the ActionLog class.
		/// </remarks>
		public ActionLog() : base()
		{
		}
		#endregion		
		
		#region Methods
		/// <summary>
		///   Gets all rows of a table
		/// </summary>
		/// <returns>The array of rows</returns>
		/// <remarks>
		///   Uses a query to select all rows from a table
		/// </remarks>
		public static ActionLog[] GetAll()
		{
			return GetListFromQuery(DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_ActionLog]" : "select * from SmarterTicket_ActionLog", new SqlParameter[0]);
		}
		
		public static void DoCloseOrSetWait(string ticketNumber, bool reply) 
		{
			// The caller's reply flag is kept, close is set, and transfer and handoff are cleared;
			// CloseLog stamps the end time itself.
			ActionLog.CloseLog(ticketNumber, reply, true, false, false);
			DateTime endTime = DateTime.Now;

			// This second lookup changes a row only if one with a null EndTime is still there
			// after CloseLog has saved.
			ActionLog createdLog = ActionLog.GetUnfinished(ticketNumber);
			if (createdLog != null)
			{
				createdLog.EndTime = endTime;
				createdLog.IsClose = true;
				createdLog.Save();
			}
		}

		public static ActionLog CreateAndSave(string ticketNumber, int agentId, int groupId)
		{
			ActionLog log = new ActionLog();
			log.TicketNumber = ticketNumber;
			log.AgentID		 = agentId;
			log.GroupID		 = groupId;
			log.StartTime	 = DateTime.Now;
			log.Save();
			
			return log;
		}

		public static void CloseLog(string ticketNumber, bool isReply, bool isClose, bool isTransfer, bool isHandoff)
		{
			// Nothing is saved when GetUnfinished returns null, whether no row was open or
			// duplicate open rows were just removed.
			ActionLog log = ActionLog.GetUnfinished(ticketNumber);

			if (log != null)
			{
				log.IsReply		= isReply;
				log.IsClose		= isClose;
				log.IsTransfer	= isTransfer;
				log.IsHandOff	= isHandoff;
				log.EndTime		= DateTime.Now;

				log.Save();
			}			
		}

		public static ActionLog GetUnfinished(string ticketNumber)
		{
			string query = DataLayerGenerator_Settings.IsSQLorMSDE ?
				"select * from [dbo].[SmarterTicket_ActionLog] where TicketNumber = @ticketnumber and EndTime is null" :
				"select * from SmarterTicket_ActionLog where TicketNumber = @ticketnumber and EndTime is null";

			ActionLog[] logs = GetListFromQuery(query, new SqlParameter("@ticketnumber", ticketNumber));
			// With two or more open rows for one ticket, all of them are deleted and null is
			// returned, so callers close nothing and the next CreateAndSave gives the only open
			// row.
			if(logs.Length > 1)
			{
				query = DataLayerGenerator_Settings.IsSQLorMSDE ?
					"delete from [dbo].[SmarterTicket_ActionLog] where TicketNumber = @ticketnumber and EndTime is null" :
					"delete from SmarterTicket_ActionLog where TicketNumber = @ticketnumber and EndTime is null";

				DataLayerShortcut.ExecuteNonQuery(query, new SqlParameter("@ticketnumber", ticketNumber));
				return null;
			}
			else if(logs.Length == 0)
				return null;
			else
				return logs[0];
		}
		#endregion

		#region TicketStats Class
		public class TicketStats
		{
			public int countTransfers = 0;
			public int countCloses = 0;
			public int countReplies = 0;
			public int countHandoffs = 0;

			public int ticketsTransferred = 0;
			public int ticketsClosed = 0;
			public int ticketsRepliedTo = 0;
			public int ticketsHandedOff = 0;

			public int ticketsRepliedToNotClosed = 0;
		}
		#endregion
	}
}
