/*
 * Adds a GetAll helper to the ticket note row class; the query uses the bracketed dbo table name
 * when IsSQLorMSDE is true and the bare name otherwise.
 */
namespace EvbeDex.SmarterTicket.Data
{
	using System.Data.SqlClient;

	/// <summary>
	/// TicketNote object for table 'SmarterTicket_TicketNote'.
	/// </summary>
	public class TicketNote : TicketNoteBase
	{
		#region Constructors

		public TicketNote()
		{
		}

		#endregion

		#region Public Methods

		public static TicketNote[] GetAll()
		{
			return GetListFromQuery(
				DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_TicketNote]" : "select * from SmarterTicket_TicketNote",
				new SqlParameter[0]);
		}

		#endregion
	}
}
