/*
 * Adds a GetAll helper to the ticket resolution row class, returning every row through
 * GetListFromQuery with no parameters; the table name is bracketed and dbo-qualified only when
 * IsSQLorMSDE is true.
 */
namespace EvbeDex.SmarterTicket.Data
{
	using System.Data.SqlClient;

	/// <summary>
	/// TicketResolution object for table 'SmarterTicket_TicketResolution'.
	/// </summary>
	public class TicketResolution : TicketResolutionBase
	{
		#region Constructors

		public TicketResolution()
		{
		}

		#endregion

		#region Public Methods

		public static TicketResolution[] GetAll()
		{
			return GetListFromQuery(
				DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_TicketResolution]" : "select * from SmarterTicket_TicketResolution",
				new SqlParameter[0]);
		}

		#endregion
	}
}
