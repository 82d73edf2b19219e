/*
 * Holds the settings for one archiving run: the cut-off date for closed tickets, optional cut-offs
 * for closing waiting tickets, whether archived tickets are deleted, and how the archive is
 * verified. The constructor chosen decides whether waiting tickets are closed, and the values
 * cannot change after construction.
 */
using System;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
	internal class ArchivingCriteria
	{
		/// <summary>
		/// The chosen level is only stored and returned by this class; nothing here acts on it.
		/// </summary>
		public enum ArchiveVerification
		{
			None = 0,
			Basic = 1,
			Detailed = 2
		}

		private DateTime _closedTicketsOpenedBefore;

		private bool	_closeWaitingTickets;
		private DateTime _waitingTicketsOpenedBefore;
		private DateTime _waitingTicketsLatestActivity;

		private bool _deleteArchivedTickets;
		private ArchiveVerification _archiveVerification;

		public ArchivingCriteria(DateTime closedTicketsOpenedBefore,
								 bool deleteArchivedTickets,
								 ArchivingCriteria.ArchiveVerification archiveVerification)
		{
			// This constructor keeps the time of day, unlike the other one, which cuts to
			// midnight; the waiting-ticket dates stay DateTime.MinValue here.
			_closedTicketsOpenedBefore = closedTicketsOpenedBefore;

			_closeWaitingTickets = false;

			_deleteArchivedTickets = deleteArchivedTickets;
			_archiveVerification = archiveVerification;
		}

		public ArchivingCriteria(DateTime closedTicketsOpenedBefore,
								 DateTime waitingTicketsOpenedBefore,
								 DateTime waitingTicketsLatestActivity,
								 bool deleteArchivedTickets,
								 ArchivingCriteria.ArchiveVerification archiveVerification)
		{
			// Each date is cut to its day, so a value at 14:30 becomes 00:00 of the same day.
			_closedTicketsOpenedBefore = closedTicketsOpenedBefore.Date;
			_closeWaitingTickets = true;
			_waitingTicketsOpenedBefore = waitingTicketsOpenedBefore.Date;
			_waitingTicketsLatestActivity = waitingTicketsLatestActivity.Date;

			_deleteArchivedTickets = deleteArchivedTickets;
			_archiveVerification = archiveVerification;
		}

		public DateTime LatestDayOfClosedTicketsOpenDate
		{
			get { return _closedTicketsOpenedBefore; }
		}

		public bool CloseWaitingTickets
		{
			get { return _closeWaitingTickets; }
		}

		public DateTime LatestDayOfWaitingTicketsOpenDate
		{
			get { return _waitingTicketsOpenedBefore; }
		}

		public DateTime LatestDayOfWaitingTicketsActivity
		{
			get { return _waitingTicketsLatestActivity; }
		}

		public bool DeleteArchivedTickets
		{
			get { return _deleteArchivedTickets; }
		}

		public ArchiveVerification ArchiveVerificationMethod
		{
			get { return _archiveVerification; }
		}
	}
}
