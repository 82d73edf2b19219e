/*
 * Removes a ticket by deleting from disk the stored file of every attachment on each of its
 * replies, then calling Ticket.DeleteTicket to delete the records. The short overload passes false
 * for both purge and deleteStats.
 */
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class DeletionHelper
    {
        public static void DeleteTicket(string ticketNumber, int agentId)
        {
            DeleteTicket(ticketNumber, agentId, false, false);
        }

        public static void DeleteTicket(string ticketNumber, int agentId, bool purge, bool deleteStats)
        {
            foreach (Data.Reply rep in Data.Reply.GetByTicket(ticketNumber))
            {
                foreach (Data.Attachment att in Attachment.GetByReply(rep.ReplyID))
                {
                    // A file that cannot be located or deleted is skipped silently, so the
                    // remaining files and the ticket deletion still run.
                    try
                    {
                        string path = AttachmentStore.GetFullAttachmentPath(att);
                        System.IO.File.Delete(path);
                    }
                    catch { }

                }
            }
            Ticket.DeleteTicket(ticketNumber, agentId, purge, deleteStats);
        }
    }
}
