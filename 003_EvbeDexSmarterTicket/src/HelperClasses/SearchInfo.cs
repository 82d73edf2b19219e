using System.Xml.Serialization;

using EvbeDex.SmarterTicket.Data;


namespace EvbeDex.SmarterTicket.HelperClasses
{
	// Keeps search info between the search page and the internal search page
	public class SearchInfo
	{
		public SearchInfo()
		{
			info = new EvbeDex.SmarterTicket.Data.Ticket.TicketSearchInfo();
		}

		// Variables that are to be saved
		public EvbeDex.SmarterTicket.Data.Ticket.TicketSearchInfo info;

		// Current search info on the session
		public static SearchInfo Current
		{
			get
			{
				SearchInfo ret;
				// An empty session yields a fresh SearchInfo that is not stored, so changes to it
				// are lost unless written back through the setter.
				object o = System.Web.HttpContext.Current.Session["CurrentSearchInfo249687"];
				if(o == null)
					ret = new SearchInfo();
				else
					ret = (SearchInfo) o;

				return ret;
			}
			set {System.Web.HttpContext.Current.Session["CurrentSearchInfo249687"] = value;}
		}

		// Advanced search info on the session
		public static SearchInfo Advanced
		{
			get
			{
				SearchInfo ret;
				// Same rule as Current: a new instance is returned but not stored until assigned
				// through the setter.
				object o = System.Web.HttpContext.Current.Session["AdvancedSearchInfo249687"];
				if(o == null)
					ret = new SearchInfo();
				else
					ret = (SearchInfo) o;

				return ret;
			}
			set {System.Web.HttpContext.Current.Session["AdvancedSearchInfo249687"] = value;}
		}
	}
}
