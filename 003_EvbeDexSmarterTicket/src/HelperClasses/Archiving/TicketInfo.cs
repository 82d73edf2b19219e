/*
 * Describes one archived ticket: its number, sender address, group and the paths derived from its
 * archive folder and zip file. One constructor reads an index XML node and takes the zip file name
 * from the parent node's "n" attribute. The other takes plain values, such as those from a
 * querystring. Both then call SetupPaths, which computes all the path fields.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;

using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;

using DataAgent = EvbeDex.SmarterTicket.Data.Agent;
using DataAgentGroup = EvbeDex.SmarterTicket.Data.AgentGroup;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{

    /// <summary>
    /// Provides access to information regarding an archived ticket.
    /// </summary>
    internal class TicketInfo
    {
        private string _number;
        private string _email;
        private GroupInfo _group;
        private string _archiveDirectory;
        private string _archiveName;
        private string _archiveVirtualDirectory;
        private string _zipPath;
        private string _zipFilename;
        private string _ticketZipPathInternal;

        /// <summary>
        /// Create a ticket from its XML archived index
        /// </summary>
        /// <param name="ticket">The archived index entry</param>
        /// <param name="group">The ticket's destination group</param>
        /// <param name="archiveDirectory">The archive's root directory</param>
        public TicketInfo(XmlNode ticket, GroupInfo group, string archiveDirectory)
        {
            // A missing "n" or "e" attribute throws NullReferenceException on .Value.
            _number = ticket.Attributes["n"].Value;
            _email = ticket.Attributes["e"].Value;
            _group = group;

            // The index groups tickets under a parent node whose "n" attribute names the zip file
            // that holds them.
            SetupPaths(archiveDirectory, ticket.ParentNode.Attributes["n"].Value);
        }

        /// <summary>
        /// Create a ticket from its querystring parameters.
        /// </summary>
        public TicketInfo(string ticketNumber, string emailAddress, int groupID, string archiveDirectory, string zipFilename)
        {
            _number = ticketNumber;
            _email = emailAddress;
            _group = new GroupInfo(groupID);
            
            SetupPaths(archiveDirectory, zipFilename);
        }
        
        private void SetupPaths(string archiveDirectory, string zipFilename)
        {
            _archiveDirectory = archiveDirectory;
            // Takes the last folder segment, so a directory ending in "\Archive1" gives the name
            // "Archive1".
            _archiveName = new DirectoryInfo(_archiveDirectory).Name;
            // Plain concatenation; no separator is added between the virtual root and the name.
            _archiveVirtualDirectory = WebPath.VirtualArchivesPath + _archiveName;
            _zipFilename = zipFilename;
            // Joined with a backslash, so archiveDirectory should not end with one.
            _zipPath = archiveDirectory + "\\" + zipFilename;
            // The path of the ticket's XML inside the zip; ticket number "123" gives
            // "123\_123.xml".
            _ticketZipPathInternal = String.Format("{0}\\_{0}.xml", _number);
        }

        public string TicketNumber { get { return _number; } }
        public string FromEmailAddress { get { return _email; } }
        public GroupInfo Group { get { return _group; } }
        public string ZipFilename { get { return _zipFilename; } }
        
        public string ZipPath { get { return _zipPath; } }
        public string TicketZipPathInternal { get { return _ticketZipPathInternal; } }

        public string ArchiveDirectory { get { return _archiveDirectory; } }
        public string ArchiveName { get { return _archiveName; } }
        public string ArchiveVirtualDirectory { get { return _archiveVirtualDirectory; } }
    }

}
