/*
 * Reads one archived reply's XML file in the constructor and exposes its ticket number, received
 * time and sender flag alongside the file's physical and virtual paths.
 */
using System;
using System.Xml;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
	internal class ArchivedReply
	{
		private string _physicalPath;
		private string _virtualPath;

		private string _ticketNumber;
		private DateTime _dateReceived;
		private bool _isFromCustomer;

		public ArchivedReply(string physicalPath, string virtualPath)
		{
			_physicalPath = physicalPath;
			_virtualPath = virtualPath;

			XmlDocument doc = new XmlDocument();
			doc.Load(_physicalPath);

			// Nothing is caught here: a missing Ticket, Time or IsFromCustomer attribute, a Time
			// not in the long format, or a non-boolean flag makes the constructor throw.
			_ticketNumber = doc.DocumentElement.Attributes["Ticket"].Value;
			_dateReceived = System.DateTime.ParseExact(doc.DocumentElement.Attributes["Time"].Value,
				Constants.DATETIME_FORMAT_LONG,
				System.Globalization.DateTimeFormatInfo.InvariantInfo);
			_isFromCustomer = Convert.ToBoolean(doc.DocumentElement.Attributes["IsFromCustomer"].Value);

		}

		public string PhysicalPath
		{
			get { return _physicalPath; }
		}

		public string VirtualPath
		{
			get { return _virtualPath; }
		}

		public string TicketNumber
		{
			get { return _ticketNumber; }
		}

		public DateTime DateReceived
		{
			get { return _dateReceived; }
		}

		public bool IsFromCustomer
		{
			get { return _isFromCustomer; }
		}
	}
}
