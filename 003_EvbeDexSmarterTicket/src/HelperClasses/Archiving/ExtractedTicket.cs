/*
 * Sorts the archive files of one ticket into its ticket-info file, its reply files in the order
 * given, and all other files as attachments. Because the constructor sets _byVal to false, the
 * ticket and replies are kept as ArchiveFile references, and GetTicket and GetReply load a new
 * XmlDocument from disk on each call and return a deep clone of it.
 */
using System;
using System.Xml;
using System.Collections;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{

    /// <summary>
    /// Container class for a ticket's in-memory xml components.
    /// </summary>
    internal class ExtractedTicket
    {
        /// <summary>
        /// Holds an ArchiveFile or an XmlDocument depending on _byVal; if no TicketInfo file is
        /// passed in, it keeps the empty XmlDocument created in the constructor.
        /// </summary>
        private object _ticket;
        private object [] _replies;
        private ArchiveFile [] _attachments;
        private bool _byVal;

        public ExtractedTicket(ArchiveFile[] files)
        {
            _byVal = false;
            
            _ticket = new XmlDocument();
            ArrayList replies = new ArrayList();
            ArrayList attachments = new ArrayList();
            XmlDocument reply;
            // If several TicketInfo files are passed in, the last one wins.
            foreach (ArchiveFile file in files)
                switch (file.Type)
                {
                    case ArchiveFile.FileType.TicketInfo:
                        if (_byVal)
                        {
                            _ticket = new XmlDocument();
                            (_ticket as XmlDocument).Load(file.PhysicalPath);
                        }
                        else
                            _ticket = file;
                        break;
                    case ArchiveFile.FileType.ReplyInfo:
                        if (_byVal)
                        {
                            reply = new XmlDocument();
                            reply.Load(file.PhysicalPath);
                            replies.Add(reply);
                        }
                        else
                            replies.Add(file);
                        break;
                    // Any file type other than TicketInfo and ReplyInfo counts as an attachment.
                    default:
                        attachments.Add(file);
                        break;
                }
            
            _replies = replies.ToArray(typeof(object)) as object[];
            _attachments = attachments.ToArray(typeof(ArchiveFile)) as ArchiveFile[];
        }
        
        public int ReplyCount
        {
            get { return _replies.Length; }
        }
        
        public XmlDocument GetTicket()
        {
            XmlDocument doc;
            if (_byVal)
                doc = _ticket as XmlDocument;
            else
            {
                doc = new XmlDocument();
                doc.Load((_ticket as ArchiveFile).PhysicalPath);
            }
            // Returns a deep copy, so callers can change the result without touching a stored
            // document.
            return doc.CloneNode(true) as XmlDocument;
        }
        
        /// <summary>
        /// index is the zero-based position among reply files in input order; an index outside 0 to
        /// ReplyCount - 1 throws IndexOutOfRangeException.
        /// </summary>
        public XmlDocument GetReply(int index)
        {
            XmlDocument doc;
            if (_byVal)
                doc = _replies[index] as XmlDocument;
            else
            {
                doc = new XmlDocument();
                doc.Load((_replies[index] as ArchiveFile).PhysicalPath);
            }
            return doc.CloneNode(true) as XmlDocument;
        }

        public ArchiveFile[] Attachments
        {
            get { return _attachments; }
        }

    }
}
