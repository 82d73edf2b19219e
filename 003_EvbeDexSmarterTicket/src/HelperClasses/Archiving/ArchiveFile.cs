/*
 * Classifies one file inside an archived ticket by its name and extension, so callers can tell the
 * ticket's own info file, reply files and attachments apart.
 */
using System;
using System.IO;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
	internal class ArchiveFile
	{
		public enum FileType
		{
			TicketInfo = 0,
			ReplyInfo = 1,
			Attachment = 2
		}

		private string _physical;
		private string _virtual;
		private FileType _type;

		public ArchiveFile(string physicalPath, string VirtualPath, string ticketNumber)
		{
			_physical = physicalPath;
			_virtual = VirtualPath;

			// Both sides are normalised so the match ignores case; for ticket AB12, "_ab12.XML"
			// gives ".xml" and "_AB12", which makes it TicketInfo.
			string ext = Path.GetExtension(_physical).ToLower(System.Globalization.CultureInfo.InvariantCulture);
			string name = Path.GetFileNameWithoutExtension(_physical.ToUpper(System.Globalization.CultureInfo.InvariantCulture));

			if(ext == Constants.TICKET_INFO_FILE_EXT.ToLower(System.Globalization.CultureInfo.InvariantCulture)
				&& name == (Constants.TICKET_INFO_FILE_PREFIX + ticketNumber).ToUpper(System.Globalization.CultureInfo.InvariantCulture))
			{
				_type = FileType.TicketInfo;
				return;
			}

			if(ext == Constants.TICKET_INFO_FILE_EXT.ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
				// An .xml file whose name parses as a hexadecimal int, such as "0000001F", is a
				// reply; any other name, or one too long for an int, throws, is caught and becomes
				// an Attachment.
				try
				{
					Convert.ToInt32(name, 16);
					_type = FileType.ReplyInfo;
					return;
				}
				catch
				{
				}
			}

			_type = FileType.Attachment;
		}

		public FileType Type
		{
			get { return _type; }
		}

		public string PhysicalPath
		{
			get { return _physical; }
		}

		public string VirtualPath
		{
			get { return _virtual; }
		}

		public string Filename
		{
			get { return Path.GetFileName(_physical); }
		}
	}
}
