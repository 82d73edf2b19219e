/*
 * Shared literals that keep archive writing, reading and the archive UI consistent, such as file
 * names, extensions, date formats and size limits.
 */
namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
	/// <summary>
	/// This class is used to keep constants used throughout the archving process consistent.
	/// </summary>
	internal sealed class Constants
	{
		/// <summary>
		/// ArchiveInfo and ArchivedReply parse dates with exactly these patterns under the
		/// invariant culture, so changing them makes existing info and reply files fail to parse.
		/// </summary>
		public const string DATETIME_FORMAT_LONG = "yyyy-MM-dd HH:mm:ss";
		public const string DATETIME_FORMAT_SHORT = "yyyy-MM-dd";

		/// <summary>
		/// 10 * 1024 * 1024 is 10,485,760 bytes.
		/// </summary>
		public const long APPROX_MAX_ZIP_FILE_SIZE = 10 * 1024 * 1024;		//10MB
		public const long APPROX_MAX_ZIP_FILE_COUNT = 1000;					//1000 files

		public const string ARCHIVE_TEMP_DIR = "tmp";
		public const string BACKSLASH = "\\";
		public const string SLASH = "/";

		public const string ARCHIVE_INFO_FILENAME = "info.xml";

		/// <summary>
		/// "X8" writes a number as eight uppercase hex digits, e.g. 31 becomes 0000001F.
		/// </summary>
		public const string INDEXED_FILENAME_FORMAT_VALUE = "X8";
		public const int INDEXED_FILENAME_FORMAT_BASE = 16;

		public const string ZIP_FILE_EXT = ".zip";
		public const string ARCHIVE_INFO_FILE_EXT = ".xml";
		public const string TICKET_INFO_FILE_EXT = ".xml";
		public const string REPLY_INFO_FILE_EXT = ".xml";
		/// <summary>
		/// For ticket AB12 this yields AB12\_AB12.xml, the same prefix and extension ArchiveFile
		/// uses to spot a ticket's info file.
		/// </summary>
		public const string TICKET_ZIP_PATH_FORMAT = "{0}\\_{0}.xml";
		public const string TICKET_INFO_FILE_PREFIX = "_";
		public const bool EXTRACTED_TICKET_CONTAINS_XML = false;


		public const int UI_ARCHIVE_THREAD_ABORT_DELAY_IN_SEC = 5;
		public const int UI_DEFAULT_REFRESH_INTERVAL_IN_SEC = 5;
		public const int UI_DELAYED_REFRESH_INTERVAL_IN_SEC = 15;

		public const string UI_SESSION_KEY_ARCHIVE_INFO = "CurrentArchiveInfo";
		public const string UI_SESSION_KEY_TICKETS = "ArchivedTicketList";
		public const string UI_SESSION_KEY_EXTRACTED_TICKET = "CurrentlyViewedTicket";
		public const string UI_SESSION_KEY_CURRENT_REPLY = "CurrentlyViewedReply";

		public const string DEBUG_FILENAME = "arch.tmp";
		public const bool DEBUG_WRITE_INFO_MESSAGES_TO_LOG = true;

		private Constants()
		{
		}
	}
}
