/*
 * Builds the activation service address by inserting a random number from 0 to 49 into the
 * configured ActivationUrl format string.
 */
using System;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	// Class used to help generate urls
	public class UrlHelper
	{
		private static string macName = "";


		// Activation service URL
		public static string ActivationUrl
		{
			get
			{
				System.Random rnd = new Random(System.Environment.TickCount);
				int num = rnd.Next(0, 50);
				// The setting's {0} item receives the number; a format item above {0} throws
				// FormatException.
				string activationUrl = string.Format(Global.Settings.ActivationUrl, num);
				return activationUrl;
			}
		}



	}
}
