namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Statistics on agents, tickets, and related microstatistics. These are codes for the MicroStats table. The database will have a row per ticket and id.
	/// </summary>
	public enum MicroStatsCode : short
	{
		/// <summary>
		/// Codes are stored as short values in the MicroStats table and count up from 0 in order,
		/// so existing members must not be reordered or removed; append new codes after Merges.
		/// </summary>
		AssignmentNew = 0 , AssignmentExisting, EmailReceived, MarkedWaiting, ReOpens,
		TransferReceived, TransferSentToAGroup, HandoffSent, Closes, Deletes,
		ReCloses, OutgoingMessages, TicketViews, NoteChanges, ResolutionChanges, 
		AutoCloses, NewTicketIn, ExistingTicketIn, HandoffReceived, TransferSentToAnAgent, Merges		
	}
}
