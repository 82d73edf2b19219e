/*
 * Builds a zip archive in memory from tickets, their replies and the replies' attachments, and
 * separately checks or extracts zip files already on disk. The caller calls OpenAddTicket to
 * create a fresh stream and tracking lists, then AddTicket once per ticket, then CloseAddTicket to
 * finish the archive before reading it through Save or ZipFile. Within AddTicket, each reply's
 * attachments are zipped first so that their success or failure statuses can go into that reply's
 * XML; the reply comes next, and the ticket XML is written last. Entries sit under a folder named
 * by the ticket number and use backslash separators, which UnzipTicket relies on when it splits
 * entry names. The static methods work on a file path and use no instance state.
 */
using System;
using System.Collections;
using System.Text;

using EvbeDex.SmarterTicket.Data;

using ICSharpCode.SharpZipLib.Zip;
using System.Xml;

using System.Globalization;

using System.IO;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
    internal sealed class ArchiveZipStream : IDisposable
    {
        /// <summary>
        /// Null until OpenAddTicket runs, so AddTicket, CloseAddTicket, Save and ZipFile all need
        /// OpenAddTicket to have been called first.
        /// </summary>
        private ZipOutputStream _stream = null;
        private long _currentSize = 0;
        /// <summary>
        /// Incremented once per entry. A ticket with two replies that each have one attachment adds
        /// five entries: two attachments, two replies and the ticket.
        /// </summary>
        private long _currentFileCount = 0;
        /// <summary>
        /// A ticket number is added only after its ticket XML entry is written, so a ticket whose
        /// processing threw earlier is not listed.
        /// </summary>
        private System.Collections.ArrayList _zippedTickets = null;
        /// <summary>
        /// Holds the full source paths of attachments that were written; failed attachments are
        /// recorded only in their AttachmentProcessStatus.
        /// </summary>
        private System.Collections.ArrayList _zippedAttachments = null;
        private TicketXmlWriter _txw = null;

        #region << Constructor & Destructor >>
        public ArchiveZipStream()
        {
            // Agents and agent groups are fetched once here and reused by the writer for every
            // ticket and reply this instance serializes.
            _txw = new TicketXmlWriter(Agent.GetAll(true),AgentGroup.GetAll( true));
        }
        
        ~ArchiveZipStream()
        {
            this.Dispose();
        }
        #endregion

        public void OpenAddTicket()
        {
            _currentSize = 0;
            _currentFileCount = 0;

            // Replaces the stream and the lists, so anything added before a second OpenAddTicket
            // call is no longer reachable.
            _stream = new ZipOutputStream(new System.IO.MemoryStream());
            // Level 9 is the strongest deflate compression.
            _stream.SetLevel(9);

            _zippedTickets = new System.Collections.ArrayList();
            _zippedAttachments = new System.Collections.ArrayList();
        }

        public void CloseAddTicket()
        {
            // Finish writes the zip central directory without closing the underlying memory
            // stream, so the archive stays readable for Save and ZipFile.
            _stream.Finish();
            _stream.Flush();
        }
        
        /// <summary>
        /// Replies are processed in array order. The counter is incremented before each reply is
        /// zipped, so the first reply becomes 00000001.xml.
        /// </summary>
        public void AddTicket(Ticket ticket,Reply[] replies,string attachmentsDirectory)
        {
            int replyCounter = 0;

            foreach (Reply reply in replies)
            {
                //zip attachments
                System.Collections.ArrayList apsList = new System.Collections.ArrayList();
                foreach (Attachment attachment in reply.Attachments)
                {
                    AttachmentProcessStatus aps;
                    // Does not throw on a failed attachment; the outcome is carried in aps and
                    // passed to the reply XML.
                    ZipAttachmentProcess(attachmentsDirectory, attachment,reply.TicketNumber, out aps);
                    apsList.Add(aps);
                }
                
                //zip replies
                replyCounter++;
                ZipReplyProcess(reply, apsList.ToArray(typeof(AttachmentProcessStatus)) as AttachmentProcessStatus[],ref replyCounter);

                // Sleep(0) hands the rest of the time slice to other ready threads between
                // replies.
                System.Threading.Thread.Sleep(0);
            }

            //zip tickets info
            ZipTicketProcess(ticket);
        }

        #region << Ticket Processing >>
        private void ZipTicketProcess(Ticket ticket)
        {
            string ticketData = _txw.TicketToXml(ticket);

            // For ticket number T42 this gives "T42\_T42.xml"; the underscore keeps the name apart
            // from the hex-numbered reply entries.
            string path = string.Format("{0}\\_{0}.xml",ticket.TicketNumber);
            AddFileToZip(_stream,ticketData,path);

            _zippedTickets.Add(ticket.TicketNumber);
        }
        #endregion

        #region << Attachment Processing >>
        private void ZipAttachmentProcess(string attachmentsDirectory,Attachment attachment,string ticketNumber,out AttachmentProcessStatus aps)
        {
            try
            {
                //get file and content
                string inFilename = System.IO.Path.Combine(attachmentsDirectory,attachment.RenderedFileName);
                string path = ticketNumber + "\\" + attachment.RenderedFileName;

                AddFileToZip(_stream, Utilities.ReadFile(inFilename), path);

                aps = new AttachmentProcessStatus(attachmentsDirectory, attachment.RenderedFileName, true, null);
                _zippedAttachments.Add(inFilename);
            }
            catch (Exception err)
            {
                // Any exception, such as a missing source file, is caught. The message goes into
                // the status, and the path is not added to _zippedAttachments.
                aps = new AttachmentProcessStatus(attachmentsDirectory, attachment.RenderedFileName, false, "Archiving attachment failed: " + err.Message);
            }
        }
        #endregion

        #region << Reply Processing >>
        private void ZipReplyProcess(Reply reply,AttachmentProcessStatus[] apsList,ref int count)
        {
            string replyData = _txw.ReplyToXml(reply, apsList);

            // A count of 10 gives "0000000A.xml"; eight hex digits keep the names fixed-width, so
            // they sort in reply order.
            string path = reply.TicketNumber + "\\" + count.ToString("X8") + ".xml";
            AddFileToZip(_stream,replyData,path);
        }
        #endregion
            
        #region << Zip Functions >>
        private void AddFileToZip(ZipOutputStream stream,string content,string path)
        {
            // Encoding.UTF8.GetBytes emits no byte-order mark, so the entry holds only the encoded
            // text.
            AddFileToZip(stream, Encoding.UTF8.GetBytes(content), path);
        }

        private void AddFileToZip(ZipOutputStream stream,byte[] content,string path)
        {
            ZipEntry ze = new ZipEntry(path);
            // PutNextEntry closes any entry still open before starting this one.
            stream.PutNextEntry(ze);

            stream.Write(content, 0, content.Length);

            long deflatedSize = 0;

            _currentSize += (long) deflatedSize;
            _currentFileCount ++;
        }
        #endregion

        public long CurrentSize { get { return _currentSize; } }
        public long CurrentFileCount { get { return _currentFileCount; } }

        /// <summary>
        /// Saves the closed stream to a file
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            Utilities.SaveFile(filename, this._stream, true);
        }

        /// <summary>
        /// Returns the whole backing stream, so it should be read after CloseAddTicket has written
        /// the central directory.
        /// </summary>
        public byte[] ZipFile { get { return Utilities.StreamToBytes(this._stream,false);  } }

        #region << IDisposable Members >>
        /// <summary>
        /// After this, SuccessfullyZippedTickets and SuccessfullyZippedAttachments throw
        /// NullReferenceException because the lists are null.
        /// </summary>
        public void Dispose()
        {
            if (_stream != null)
            {
                _stream.Close();
            }
            _stream = null;
            _currentSize = 0;
            _currentFileCount = 0;

            _zippedTickets = null;
            _zippedAttachments = null;
        }
        #endregion

        public string[] SuccessfullyZippedTickets { get { return _zippedTickets.ToArray(typeof(string)) as string[]; } }
        public string[] SuccessfullyZippedAttachments { get { return _zippedAttachments.ToArray(typeof(string)) as string[]; } }

        /// <summary>
        /// Returns nothing, so success means no exception. Constructing ZipFile reads the central
        /// directory, so an unreadable archive throws there; with alsoLoadXmlFiles, each .xml entry
        /// is parsed and malformed XML throws.
        /// </summary>
        public static void VerifyOpen(string filename,bool alsoLoadXmlFiles)
        {
            //open zip
            using (FileStream inStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                ZipFile zipFile = null;
                try
                {
                    zipFile = new ZipFile(inStream);
                    if (alsoLoadXmlFiles)
                    {

                        foreach (ZipEntry entry in zipFile)
                        {
                            //reading file and xml load is only relevent for finding a ticket.
                            if (entry.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml"))
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(Utilities.StreamToString(zipFile.GetInputStream(entry), false));
                            }
                        }
                    }
                }
                finally
                {
                    // Closes the archive even when parsing throws; the using block then closes the
                    // file stream.
                    if (zipFile != null)
                        zipFile.Close();
                }
            }
        }

        public static ExtractedTicket UnzipTicket(string zipFilename, string ticketNumber, string physicalDestinationDirectory, string virtualDestinationDirectory)
        {
            ExtractedTicket et;
            using (FileStream inStream = new FileStream(zipFilename, FileMode.Open, FileAccess.Read))
            {
                ZipFile zipFile = null;
                try
                {
                    zipFile = new ZipFile(inStream);
                    ArrayList files = new ArrayList();

                    foreach (ZipEntry entry in zipFile)
                    {
                        // Splits on backslash to match how entries are written: splits[0] is the
                        // ticket folder and splits[1] the file name.
                        string[] splits = entry.Name.Split('\\');

                        //check for ticket match
                        if (string.Compare(splits[0], ticketNumber, true) == 0)
                        {
                            //extract/save file for this ticketnumber
                            string destPhysical = System.IO.Path.Combine(physicalDestinationDirectory, splits[1]);
                            // Skips entries whose target resolves outside the destination. Entry
                            // "T42\..\x" makes splits[1] "..", which points to the parent
                            // directory; an absolute file name would also take over Path.Combine.
                            if (!IsInsideDirectory(physicalDestinationDirectory, destPhysical))
                                continue;
                            Stream data = zipFile.GetInputStream(entry);
                            Utilities.SaveFile(destPhysical, data, false);
                            string destVirtual = System.IO.Path.Combine(virtualDestinationDirectory, splits[1]);

                            files.Add(new ArchiveFile(destPhysical, destVirtual, ticketNumber));
                        }
                    }

                    // If no entry matches the ticket, the result wraps an empty array.
                    et = new ExtractedTicket(files.ToArray(typeof(ArchiveFile)) as ArchiveFile[]);
                }
                finally
                {
                    if (zipFile != null)
                        zipFile.Close();
                }
            }

            return et;
        }

        private static bool IsInsideDirectory(string directory, string path)
        {
            // A null or empty directory is treated as the current working directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator stops a base of "C:\out" from accepting "C:\outside\x".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // Uses an ordinal, case-insensitive comparison, as Windows paths need.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
