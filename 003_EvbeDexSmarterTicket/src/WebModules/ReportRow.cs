/*
 * Three enums name the event columns of agent, group and department reports, and each member takes
 * its number from a MicroStatsCode, so renumbering a code renumbers its columns too. Group and
 * department reports offer the same eleven columns. Agent reports offer fourteen, adding per-agent
 * actions such as closes, notes, resolutions and ticket views.
 */
using System;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.WebModules
{
	/// <summary>
	/// The event columns a report row can show. Each value is the MicroStatsCode counted in that
	/// column: the reports compare it with the EventCode of the MicroStats rows.
	/// </summary>
	public class ReportRow
	{
		/// <summary>
		/// Backed by short, so each code is cast. A member's name need not match its code:
		/// EmailsSent counts OutgoingMessages and SetWaiting counts MarkedWaiting.
		/// </summary>
		public enum AgentColumns : short
		{
			AssignmentsNew = (short)MicroStatsCode.AssignmentNew,
			AssignmentsExisting = (short)MicroStatsCode.AssignmentExisting,
			Closes = (short)MicroStatsCode.Closes,
			Deletes = (short)MicroStatsCode.Deletes,
			EmailsReceived = (short)MicroStatsCode.EmailReceived,
			EmailsSent = (short)MicroStatsCode.OutgoingMessages,
			HandoffsSent = (short)MicroStatsCode.HandoffSent,
			/// <summary>
			/// Counts changes to a ticket's note, not the number of notes it holds.
			/// </summary>
			Notes = (short)MicroStatsCode.NoteChanges,
			Resolutions = (short)MicroStatsCode.ResolutionChanges,
			SetWaiting = (short)MicroStatsCode.MarkedWaiting,
			TicketViews = (short)MicroStatsCode.TicketViews,
			TransfersReceived = (short)MicroStatsCode.TransferReceived,
			TransfersToAgents = (short)MicroStatsCode.TransferSentToAnAgent,
			TransfersToGroups = (short)MicroStatsCode.TransferSentToAGroup
		}

		/// <summary>
		/// Holds the same members and values as DepartmentColumns.
		/// </summary>
		public enum GroupColumns : short
		{
			AssignmentsNew = (short)MicroStatsCode.AssignmentNew,
			AssignmentsExisting = (short)MicroStatsCode.AssignmentExisting,
			/// <summary>
			/// Group columns count AutoCloses, while agent columns count Closes.
			/// </summary>
			AutoCloses = (short)MicroStatsCode.AutoCloses,
			Deletes = (short)MicroStatsCode.Deletes,
			EmailsReceived = (short)MicroStatsCode.EmailReceived,
			ExistingIn = (short)MicroStatsCode.ExistingTicketIn,
			HandoffsReceived = (short)MicroStatsCode.HandoffReceived,
			/// <summary>
			/// NewIn and ExistingIn split incoming tickets by whether they are new or already
			/// exist.
			/// </summary>
			NewIn = (short)MicroStatsCode.NewTicketIn,
			TransfersReceived = (short)MicroStatsCode.TransferReceived,
			TransfersToAgents = (short)MicroStatsCode.TransferSentToAnAgent,
			TransfersToGroups = (short)MicroStatsCode.TransferSentToAGroup
		}

		public enum DepartmentColumns : short
		{
			AssignmentsNew = (short)MicroStatsCode.AssignmentNew,
			AssignmentsExisting = (short)MicroStatsCode.AssignmentExisting,
			AutoCloses = (short)MicroStatsCode.AutoCloses,
			Deletes = (short)MicroStatsCode.Deletes,
			EmailsReceived = (short)MicroStatsCode.EmailReceived,
			ExistingIn = (short)MicroStatsCode.ExistingTicketIn,
			HandoffsReceived = (short)MicroStatsCode.HandoffReceived,
			NewIn = (short)MicroStatsCode.NewTicketIn,
			TransfersReceived = (short)MicroStatsCode.TransferReceived,
			TransfersToAgents = (short)MicroStatsCode.TransferSentToAnAgent,
			TransfersToGroups = (short)MicroStatsCode.TransferSentToAGroup
		}
	}
}
