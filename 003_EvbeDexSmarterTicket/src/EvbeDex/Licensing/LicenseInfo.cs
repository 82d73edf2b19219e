using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;

namespace EvbeDex.Licensing
{
	/// <summary>
	/// What the activation service tells about a key, without activating it.
	/// </summary>
	public class LicenseInfo
	{
		/// <summary>The service could not be asked, or its answer could not be read.</summary>
		public bool error = false;
		/// <summary>The service knows the key; the fields below are filled only then.</summary>
		public bool exists = false;
		public string masterProductName = "";
		public DateTime expirationDate = DateTime.MinValue;
		public LicensePurchaseType purchaseType = LicensePurchaseType.Purchased;

		public void GetLicenseInformation(string url, string licenseKey)
		{
			error = false;
			exists = false;

			NameValueCollection fields = new NameValueCollection();
			fields["licenseKey"] = licenseKey;
			try
			{
				XmlDocument reply = License.CallService(url, "GetLicenseInformation", fields);
				exists = String.Compare(License.ReplyValue(reply, "Exists"), "true", true, CultureInfo.InvariantCulture) == 0;
				if (exists)
				{
					masterProductName = License.ReplyValue(reply, "MasterProductName");
					expirationDate = DateTime.Parse(License.ReplyValue(reply, "ExpirationDate"), CultureInfo.InvariantCulture);
					purchaseType = (LicensePurchaseType)Enum.Parse(typeof(LicensePurchaseType), License.ReplyValue(reply, "PurchaseType"), true);
				}
				License.Log(String.Format("GetLicenseInformation {0}: {1}", licenseKey, exists ? "known" : "unknown key"));
			}
			catch (Exception)
			{
				error = true;
			}
		}
	}
}
