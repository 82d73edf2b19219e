/*
 * Typed static access to four ASP.NET session entries for the archive viewer: the extracted
 * ticket, the reply index, the search results and the archive info. Each use needs
 * HttpContext.Current with an active session. Object getters return null when the key is missing
 * or holds another type, because of the as cast.
 */
using System.Web;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
    /// <summary>
    /// Static helper class to simplify session handling.
    /// </summary>
    internal class SessionHelper
    {
        /// <summary>
        /// Private so no instance can be made; every member is static.
        /// </summary>
        private SessionHelper()
        {
        }

        /// <summary>
        /// The currently viewed ticket, extracted and available in memory.
        /// </summary>
        public static ExtractedTicket ExtractedTicket
        {
            get
            {
                object obj = HttpContext.Current.Session["CurrentlyViewedTicket"];
                if (obj == null) return null;
                
                return obj as ExtractedTicket;
            }
            
            set { HttpContext.Current.Session["CurrentlyViewedTicket"] = value; }
        }
        
        /// <summary>
        /// Returns 0 when the key is not set; the direct cast throws InvalidCastException if the
        /// key holds anything other than an int.
        /// </summary>
        public static int CurrentExtractedReplyIndex
        {
            get
            {
                object obj = HttpContext.Current.Session["CurrentlyViewedReply"];
                if (obj == null) return 0;
                
                return (int)obj;
            }
            
            set { HttpContext.Current.Session["CurrentlyViewedReply"] = value; }
        }
        
        public static TicketSearchResults TicketSearchResults
        {
            get
            {
                object obj = HttpContext.Current.Session["ArchivedTicketList"];
                if (obj == null) return null;
                
                return obj as TicketSearchResults;
            }
            
            set { HttpContext.Current.Session["ArchivedTicketList"] = value; }
        }

        public static ArchiveInfo ArchiveInfo
        {
            get
            {
                object obj = HttpContext.Current.Session["CurrentArchiveInfo"];
                if (obj == null) return null;
                
                return obj as ArchiveInfo;
            }
            
            set { HttpContext.Current.Session["CurrentArchiveInfo"] = value; }
        }

    }
}
