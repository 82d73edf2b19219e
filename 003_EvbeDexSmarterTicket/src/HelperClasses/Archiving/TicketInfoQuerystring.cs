/*
 * Turns querystring values (tn, ea, an, zf, gr) into a TicketInfo and a normalized, URL-encoded
 * querystring for links. Before building the TicketInfo, RebuildTicketInfo checks that the archive
 * name resolves to a folder inside the archives root and that the zip filename resolves to a path
 * inside that folder. It throws ArgumentException otherwise, and that exception leaves either
 * constructor.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;

using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{

    /// <summary>
    /// Provides access to information regarding an archived ticket through the querystring.
    /// </summary>
    internal class TicketInfoQuerystring
    {
        private TicketInfo _ticket;
        private string _querystring;
        
        /// <summary>
        /// Constructor that returns information from the querystring - assume that the ticket exists.
        /// </summary>
        public TicketInfoQuerystring(NameValueCollection querystring)
        {
            string number = querystring["tn"];
            string email = querystring["ea"];
            string archiveName = querystring["an"];
            string zipFilename = querystring["zf"];
            int groupID;
            // A missing "gr" gives 0 through Convert.ToInt32(null); text that is not numeric or
            // that overflows is caught and also gives 0.
            try
            {
                groupID = Convert.ToInt32(querystring["gr"]);
            }
            catch
            {
                groupID = 0;
            }

            _ticket = RebuildTicketInfo(number, email, archiveName, zipFilename, groupID);
            _querystring = RebuildQuerystring(number, email, archiveName, zipFilename, groupID);
        }

        public TicketInfoQuerystring(string ticketNumber, string emailAddress, string archiveName, string zipFilename, int groupID)
        {
            _ticket = RebuildTicketInfo(ticketNumber, emailAddress, archiveName, zipFilename, groupID);
            _querystring = RebuildQuerystring(ticketNumber, emailAddress, archiveName, zipFilename, groupID);
        }

        public TicketInfo Ticket
        {
            get { return _ticket; }
        }

        public string Querystring
        {
            get { return _querystring; }
        }

        private TicketInfo RebuildTicketInfo(string ticketNumber,string emailAddress,string archiveName,string zipFilename, int groupID)
        {
            // Path.Combine returns archiveName unchanged if it is a rooted path, and the check
            // below catches that case.
            string archiveDirectory = Path.Combine(WebPath.PhysicalArchivesPath, archiveName);
            // A name such as "..\other" resolves outside the root and is rejected.
            if (!IsInsideDirectory(WebPath.PhysicalArchivesPath, archiveDirectory))
                throw new ArgumentException("The archive name does not denote an archive folder.", "archiveName");
            if (!IsInsideDirectory(archiveDirectory, archiveDirectory + "\\" + zipFilename))
                throw new ArgumentException("The zip filename does not denote a file of the archive.", "zipFilename");
            return new TicketInfo(ticketNumber, emailAddress, groupID, archiveDirectory, zipFilename);
        }

        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // The trailing separator stops a sibling such as "ArchivesOld" from passing as inside
            // "Archives" by prefix alone.
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // Case-insensitive, matching Windows path rules.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private string RebuildQuerystring(string ticketNumber,string emailAddress,string archiveName,string zipFilename, int groupID)
        {
            // groupID is an int and needs no encoding; UrlEncode of a null value returns null,
            // which String.Format writes as empty.
            return String.Format("tn={0}&ea={1}&an={2}&zf={3}&gr={4}", HttpUtility.UrlEncode(ticketNumber), HttpUtility.UrlEncode(emailAddress), HttpUtility.UrlEncode(archiveName), HttpUtility.UrlEncode(zipFilename), groupID);
        }
    }
}
