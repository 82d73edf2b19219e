using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;


namespace EvbeDex.SmarterTicket.HelperClasses
{
	// Formats the time between two dates as days, hours and minutes
	public class TimeSpanMinutesOnly
	{
		//Time span holder
		public TimeSpan ts;

		//Constructor
		public TimeSpanMinutesOnly(DateTime start, DateTime stop)
		{
			ts = stop - start;
		}

		public TimeSpanMinutesOnly(int seconds)
		{
			ts = TimeSpan.FromSeconds(seconds);
		}

		//To string
		public override string ToString()
		{
			// Seconds are dropped. 1 day 2 h 5 min shows as "1d 2:05" and 2 h 5 min as "2:05".
			// Anything under a minute, including negative spans, shows as "-".
			if(ts.TotalDays >= 1)
				return string.Format("{0}d {1:0}:{2:00}", ts.Days, ts.Hours, ts.Minutes);
			else if(ts.TotalMinutes < 1)
				return "-";
			else
				return string.Format("{0}:{1:00}", ts.Hours, ts.Minutes);
		}
	}
}
