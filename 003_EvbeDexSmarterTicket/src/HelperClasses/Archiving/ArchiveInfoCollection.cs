/*
 * Wraps every subdirectory of an archives directory as an ArchiveInfo and runs searches across all
 * of them. Archives that failed to load stay in the list, so Count includes them. Each search
 * queries the archives one at a time in the order Directory.GetDirectories returned them; an
 * exception from one archive is reported through LogError and that archive is skipped, so the rest
 * are still searched.
 */
using System;
using System.IO;
using System.Collections;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
	internal class ArchiveInfoCollection
	{
		private ArrayList _archives;

		public ArchiveInfoCollection(string archivesDirectory)
		{
			// Only immediate subdirectories are listed, and each is loaded here, so building the
			// collection reads every archive's info file.
			string[] archiveDirectories = Directory.GetDirectories(archivesDirectory);

			_archives = new ArrayList();
			foreach(string archiveDirectory in archiveDirectories)
			{
				_archives.Add(new ArchiveInfo(archiveDirectory));
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _archives.GetEnumerator();
		}

		public bool Contains(string archiveName)
		{
			foreach(ArchiveInfo ai in _archives)
			{
				// Compares ignoring case against ArchiveName, which already has underscores
				// replaced by spaces.
				if(String.Compare(ai.ArchiveName, archiveName, true) == 0)
					return true;
			}

			return false;
		}

		public int Count
		{
			get{ return _archives.Count; }
		}

		public ArchiveInfo this[int index]
		{
			get
			{
				return _archives[index] as ArchiveInfo;
			}
		}

		private TicketInfo[] ToArray(ArrayList ticketInfoObjects)
		{
			return ticketInfoObjects.ToArray(typeof(TicketInfo)) as TicketInfo[];
		}

		public TicketInfo[] GetAllTickets()
		{
			ArrayList tickets = new ArrayList();
			foreach(ArchiveInfo ai in _archives)
			{
				// Archives whose load failed before their ticket list was built have null Tickets
				// and are skipped.
				if(ai.Tickets != null)
					tickets.AddRange(ai.Tickets);
			}

			return ToArray(tickets);
		}

		public TicketInfo SearchByTicket(string ticketNumber)
		{
			foreach(ArchiveInfo ai in _archives)
			{
				try
				{
					// The first archive holding the number wins; later archives are not checked.
					TicketInfo ti = ai.SearchByTicketNumber(ticketNumber);
					if(ti != null)
						return ti;
				}
				catch (Exception e)
				{
					LogError(e, ai);
				}
			}

			return null;
		}

		public TicketInfo[] SearchByEmailAddress(string fromEmailAddress)
		{
			ArrayList tickets = new ArrayList();
			foreach(ArchiveInfo ai in _archives)
			{
				try
				{
					tickets.AddRange( ai.SearchByEmailAddress(fromEmailAddress) );
				}
				catch (Exception e)
				{
					LogError(e, ai);
				}
			}

			return ToArray(tickets);
		}

		public TicketInfo[] SearchByGroup(string name)
		{
			ArrayList tickets = new ArrayList();
			foreach(ArchiveInfo ai in _archives)
			{
				try
				{
					tickets.AddRange( ai.SearchByGroup(name) );
				}
				catch (Exception e)
				{
					LogError(e, ai);
				}
			}

			return ToArray(tickets);
		}

		public TicketInfo[] SearchByDepartment(string name)
		{
			ArrayList tickets = new ArrayList();
			foreach(ArchiveInfo ai in _archives)
			{
				try
				{
					tickets.AddRange( ai.SearchByDepartment(name) );
				}
				catch (Exception e)
				{
					LogError(e, ai);
				}
			}

			return ToArray(tickets);
		}

		private void LogError(Exception e, ArchiveInfo archive)
		{
            ProblemHandler.ReportProblem(e, String.Format("Archive '{0}' may not be valid.", archive.ArchiveName), true, false);
		}
	}
}
