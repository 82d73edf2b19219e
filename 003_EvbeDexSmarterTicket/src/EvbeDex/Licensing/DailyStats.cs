using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;

namespace EvbeDex.Licensing
{
	/// <summary>
	/// Reports the size of an installation to the activation service.
	/// </summary>
	public class DailyStats
	{
		private DailyStats()
		{
		}

		/// <summary>
		/// Posts the figures to "url/SendTicketData" and logs the answer. A failed call throws.
		/// </summary>
		public static void SendTicketData(string url, int departmentCount, int groupCount, int activatedAgentsCount, string licenseKey, string machineName, string dataSource, string initialCatalog, string appVersion)
		{
			NameValueCollection fields = new NameValueCollection();
			fields["departmentCount"] = departmentCount.ToString(CultureInfo.InvariantCulture);
			fields["groupCount"] = groupCount.ToString(CultureInfo.InvariantCulture);
			fields["activatedAgentsCount"] = activatedAgentsCount.ToString(CultureInfo.InvariantCulture);
			fields["licenseKey"] = licenseKey;
			fields["machineName"] = machineName;
			fields["dataSource"] = dataSource;
			fields["initialCatalog"] = initialCatalog;
			fields["appVersion"] = appVersion;

			XmlDocument reply = License.CallService(url, "SendTicketData", fields);
			string result = License.ReplyValue(reply, "Result");
			License.Log("SendTicketData: " + ((result.Length == 0) ? "accepted" : "refused: " + result));
		}
	}
}
