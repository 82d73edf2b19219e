/*
 * Adds static read and write helpers for ticket log rows on top of the base class. Reads go
 * through GetListFromQuery with SQL chosen by IsSQLorMSDE: the bracketed, dbo-qualified table name
 * when true, the bare name otherwise. AddEntry fills a new row and persists it with Save.
 */
namespace EvbeDex.SmarterTicket.Data
{
	using System;
	using System.Data.SqlClient;
	
	/// <summary>
	/// TicketLog object for table 'SmarterTicket_TicketLog'.
	/// </summary>
	public class TicketLog : TicketLogBase
	{
		#region Constructors

		public TicketLog()
		{
			this.DateTime = System.DateTime.Now;
		}

		#endregion

		#region Public Methods

		public static TicketLog[] GetAll()
		{
			return GetListFromQuery(
				DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_TicketLog]" : "select * from SmarterTicket_TicketLog",
				new SqlParameter[0]);
		}

		public static TicketLog[] GetByTicket(string ticketNumber)
		{
			// Rows for one ticket are ordered by DateTime, so entries come back in the order they
			// were logged.
			return GetListFromQuery(
				DataLayerGenerator_Settings.IsSQLorMSDE ?
				"select * from [dbo].[SmarterTicket_TicketLog] where TicketNumber = @ticketnumber order by DateTime" :
				"select * from SmarterTicket_TicketLog where TicketNumber = @ticketnumber order by DateTime",
				new SqlParameter[] { new SqlParameter("@ticketnumber", (object)ticketNumber) });
		}

		public static void AddEntry(string ticketnumber, string category, string message)
		{
			TicketLog tl = new TicketLog();
			tl.TicketNumber = ticketnumber;
			tl.DateTime = System.DateTime.Now;
			tl.Category = category;
			tl.Description = message;
			tl.Save();
		}

		#endregion
	}
}
