using System.Web;

using EvbeDex.Web;
using EvbeDex.Licensing;
using EvbeDex.SmarterTicket.Utility;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    /// <summary>
    /// Represents the information for an automatic update
    /// </summary>
    public class AutomaticUpdateInfo
    {
        /// <summary>
        /// Constructor for an AutomaticUpdateInfo object
        /// </summary>
        public AutomaticUpdateInfo()
        {
        }
    }
}
