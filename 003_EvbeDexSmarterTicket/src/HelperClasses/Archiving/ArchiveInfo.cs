/*
 * Loads the summary of one archive directory from its info file into memory and answers ticket
 * lookups against it. The constructor first runs Archive.VerifyArchive, then reads the root
 * element's attributes and every a/z/t ticket node, attaching each ticket to a GroupInfo built
 * from the current agent groups. Any exception during this stops loading and is kept as the Error
 * message instead of being thrown, so construction itself does not fail and IsValid reports
 * whether loading finished. The search methods scan the loaded ticket array in order and compare
 * strings ignoring case.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
	internal class ArchiveInfo
	{
		private string _directory;

		private XmlDocument _info;
		private string _name;
		private DateTime _createTime;
		private TicketInfo[] _tickets;

		private string _error;
		private Archive.Status _status;
		private bool _ticketsDeleted;
		private DateTime _upToDate;

		private int _waitingClosed;
		private DateTime _waitingOpenDate;
		private DateTime _waitingActivityDate;

		private int _scheduledTickets;

		private DateTime _verificationDate;


		public ArchiveInfo(string archiveDirectory)
		{
			_directory = archiveDirectory;
			_info = new XmlDocument();
			// The display name is the directory name with underscores turned into spaces, e.g.
			// "Q1_Tickets" becomes "Q1 Tickets"; VerifyArchive and the collection's Contains get
			// this name, not the raw directory name.
			_name = new DirectoryInfo(archiveDirectory).Name.Replace("_", " ");
			
			try
			{
				// Verification runs before info.xml is read, against the parent directory; if it
				// throws, the catch below marks the archive invalid.
				Archive.VerifyArchive(new DirectoryInfo(archiveDirectory).Parent.FullName, _name, false, false);

				_info.Load(_directory + "\\" + Constants.ARCHIVE_INFO_FILENAME);

				// Root attributes "t" and "vt" use the long date-time format, while "ctd", "cto"
				// and "cta" use the date-only format; a missing attribute or a format mismatch
				// throws and invalidates the archive.
				_createTime = System.DateTime.ParseExact(_info.DocumentElement.Attributes["t"].Value,
					Constants.DATETIME_FORMAT_LONG,
					System.Globalization.CultureInfo.InvariantCulture);

				_status = (Archive.Status)Enum.Parse(typeof(Archive.Status), _info.DocumentElement.Attributes["s"].Value, true);

				_ticketsDeleted = Convert.ToBoolean(_info.DocumentElement.Attributes["d"].Value);

				_upToDate = System.DateTime.ParseExact(_info.DocumentElement.Attributes["ctd"].Value,
					Constants.DATETIME_FORMAT_SHORT,
					System.Globalization.CultureInfo.InvariantCulture);

				_waitingClosed = Convert.ToInt32(_info.DocumentElement.Attributes["ct"].Value);
				// The two waiting-ticket dates are read only when "ct" is above zero; otherwise
				// they stay DateTime.MinValue.
				if(_waitingClosed > 0)
				{
					_waitingOpenDate = System.DateTime.ParseExact(_info.DocumentElement.Attributes["cto"].Value,
						Constants.DATETIME_FORMAT_SHORT,
						System.Globalization.CultureInfo.InvariantCulture);
					_waitingActivityDate = System.DateTime.ParseExact(_info.DocumentElement.Attributes["cta"].Value,
						Constants.DATETIME_FORMAT_SHORT,
						System.Globalization.CultureInfo.InvariantCulture);
				}

				_scheduledTickets = Convert.ToInt32(_info.DocumentElement.Attributes["st"].Value);

				// "vt" is optional: if it is absent or unparsable, the exception is swallowed and
				// VerificationDate stays DateTime.MinValue.
				try
				{
					_verificationDate = System.DateTime.ParseExact(_info.DocumentElement.Attributes["vt"].Value,
						Constants.DATETIME_FORMAT_LONG,
						System.Globalization.CultureInfo.InvariantCulture);
				}
				catch{}

                EvbeDex.SmarterTicket.Data.AgentGroup[] groups = EvbeDex.SmarterTicket.Data.AgentGroup.GetAll(true);
				// Lookup table from group ID to a fresh GroupInfo; Hashtable.Add throws on a
				// repeated ID, which would invalidate the whole archive.
				Hashtable ht = new Hashtable();
				foreach(EvbeDex.SmarterTicket.Data.AgentGroup tmpGroup in groups)
					ht.Add(tmpGroup.GroupID, new GroupInfo(tmpGroup.GroupID));

				XmlNodeList nodes =   _info.SelectNodes("a/z/t");
				ArrayList al = new ArrayList();
				foreach(XmlNode ticket in nodes)
				{
                    int ticketGroupID = Convert.ToInt32(ticket.Attributes["g"].Value);
					object oGroup = ht[ticketGroupID];
					GroupInfo gi = null;
					// A ticket whose "g" matches no current group is still kept, with a null
					// GroupInfo.
					if(oGroup != null)
						gi = oGroup as GroupInfo;
                    al.Add(new TicketInfo(ticket, gi, _directory));
				}

                _tickets = al.ToArray(typeof(TicketInfo)) as TicketInfo[];

				// The error is set to empty only as the last step, so IsValid is true only when
				// every step above completed.
				_error = String.Empty;
			}
			catch(Exception e)
			{
				// On failure _tickets may still be null; TicketCount then reports 0, but the
				// search methods throw when they iterate it.
				_error = e.Message;
			}
		}

		public bool IsValid
		{
			get
			{
				if(_error == String.Empty)
					return true;
				else
					return false;
			}
		}

		public string ArchiveDirectory
		{
			get { return _directory; }
		}

		public string ArchiveName
		{
			get { return _name; }
		}

		public int TicketCount
		{
			get 
			{
				if(_tickets == null)
					return 0;
				else
					return _tickets.Length;
			}
		}

		public DateTime CreateTime
		{
			get
			{ return _createTime; }
		}

		public string Error
		{
			get
			{ return _error; }
		}

		public Archive.Status Status
		{
			get
			{ return _status; }
		}

		public bool Searchable
		{
			get
			{
				// Loading must have succeeded, and only Complete and Partial archives qualify.
				if(IsValid && (Status == Archive.Status.Complete || Status == Archive.Status.Partial) )
					return true;
				else
					return false;
			}
		}

		public bool TicketsAndAttachmentsDeleted
		{
			get
			{
				return _ticketsDeleted;
			}
		}

		public DateTime DateTicketsArchivedUpTo
		{
			get
			{
				return _upToDate;
			}
		}

		public DateTime DateWaitingTicketsWithNoActivityToCloseUpTo
		{
			get
			{
				return _waitingActivityDate;
			}
		}

		public DateTime DateWaitingTicketsWithNoActivityOpenedUpTo
		{
			get
			{
				return _waitingOpenDate;
			}
		}

		public int WaitingTicketsClosedCount
		{
			get
			{
				return _waitingClosed;
			}
		}

		public int ScheduledTicketsCount
		{
			get
			{
				return _scheduledTickets;
			}
		}

		public DateTime VerificationDate
		{
			get { return _verificationDate; }
		}


		public TicketInfo SearchByTicketNumber(string ticketNumber)
		{
			// Returns the first ticket whose number matches ignoring case, or null when none does.
			foreach(TicketInfo ti in _tickets)
			{
				if(String.Compare(ti.TicketNumber, ticketNumber, true) == 0)
					return ti;
			}

			return null;
		}

		public TicketInfo[] SearchByEmailAddress(string fromEmailAddress)
		{
			ArrayList al = new ArrayList();
			foreach(TicketInfo ti in _tickets)
			{
				// Unlike the ticket-number search, every matching ticket is collected; no match
				// gives an empty array, not null.
				if(String.Compare(ti.FromEmailAddress, fromEmailAddress, true) == 0)
					al.Add(ti);
			}

			return al.ToArray(typeof(TicketInfo)) as TicketInfo[];
		}

		/// <summary>
		/// Group and department searches skip tickets whose group is no longer defined (ti.Group is
		/// null).
		/// </summary>
		public TicketInfo[] SearchByGroup(int groupID)
		{
			ArrayList al = new ArrayList();
			foreach(TicketInfo ti in _tickets)
			{
				if(ti.Group != null && ti.Group.GroupID == groupID)
					al.Add(ti);
			}
			return al.ToArray(typeof(TicketInfo)) as TicketInfo[];
		}

		public TicketInfo[] SearchByGroup(string groupName)
		{
			ArrayList al = new ArrayList();
			foreach(TicketInfo ti in _tickets)
			{
				if(ti.Group != null && String.Compare(ti.Group.GroupName, groupName, true) == 0)
					al.Add(ti);
			}
			return al.ToArray(typeof(TicketInfo)) as TicketInfo[];
		}

		public TicketInfo[] SearchByDepartment(int deptID)
		{
			ArrayList al = new ArrayList();
			foreach(TicketInfo ti in _tickets)
			{
				if(ti.Group != null && ti.Group.DepartmentID == deptID)
					al.Add(ti);
			}
			return al.ToArray(typeof(TicketInfo)) as TicketInfo[];
		}

		public TicketInfo[] SearchByDepartment(string deptName)
		{
			ArrayList al = new ArrayList();
			foreach(TicketInfo ti in _tickets)
			{
				if(ti.Group != null && String.Compare(ti.Group.DepartmentName, deptName, true) == 0)
					al.Add(ti);
			}
			return al.ToArray(typeof(TicketInfo)) as TicketInfo[];
		}

		public TicketInfo[] Tickets
		{
			get{ return _tickets; }
		}
	}
}
