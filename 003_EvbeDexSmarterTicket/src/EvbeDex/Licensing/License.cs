using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace EvbeDex.Licensing
{
	/// <summary>
	/// A licence key with its limits, and its activation by the activation service.
	///
	/// The service is reached at the URL the caller passes: each call is a form POST to
	/// "&lt;url&gt;/&lt;method&gt;" (Activate, GetLicenseInformation, SendTicketData) answered by
	/// a small XML document whose child elements carry the results (for Activate: Result, empty
	/// on success, and ActivationString).
	/// </summary>
	public class License
	{
		/// <summary>
		/// Receives a line for each exchange with the activation service.
		/// </summary>
		public static ActivationLogDelegate logDelegate;

		public string LicenseKey = "";
		public string CustomerEmail = "";
		public int CustomerID = 0;
		public DateTime ExpirationDate = DateTime.MinValue;
		public string FunctionalityKey = "";
		public bool IsTrialKey = false;
		public LicensePurchaseType LicensePurchaseType = LicensePurchaseType.Purchased;
		public string MachineName = "";
		public string MasterProductName = "";
		public string MasterVersion = "";
		public int MaxServers = 0;
		public int MaxSites = 0;
		public int MaxUsers = 0;
		public int MaxUsersPerServer = 0;
		public int MaxUsersPerSite = 0;
		public int ProductID = 0;
		public int ProductKeyID = 0;
		public string ProductName = "";
		public string ProductVersion = "";
		public int ServerLicenses = 0;
		public int SiteLicenses = 0;
		public int UserLicenses = 0;

		/// <summary>
		/// Set by Activate when the service could not be asked (no answer, HTTP error, not XML).
		/// </summary>
		public bool activationException = false;

		private string activationString;
		private Hashtable properties = CollectionsUtil.CreateCaseInsensitiveHashtable();

		/// <param name="activationOrLicenseKey">An activation string as the service issued it, or "".</param>
		public License(string activationOrLicenseKey)
		{
			activationString = (activationOrLicenseKey == null) ? "" : activationOrLicenseKey;
		}

		/// <summary>
		/// The activation string: the one this licence was built from, or the one the service
		/// issued in the last Activate ("" when it issued none).
		/// </summary>
		public string ActivationString
		{
			get { return activationString; }
		}

		/// <summary>
		/// Further properties sent with an activation, such as "sqlserver"; "" when not set.
		/// </summary>
		public string this[string key]
		{
			get
			{
				string value = (string)properties[key];
				return (value == null) ? "" : value;
			}
			set { properties[key] = value; }
		}

		public bool IsExpired
		{
			get { return ExpirationDate < DateTime.Now; }
		}

		/// <summary>
		/// Only an activation string signed by the activation service activates a licence, and
		/// this build holds nothing to verify such a signature with: no licence counts as
		/// activated.
		/// </summary>
		public bool IsActivated
		{
			get { return false; }
		}

		/// <summary>
		/// Checks the form of a key: six groups of six hexadecimal digits joined by '-'. The form
		/// says nothing about whether the key is valid; only the activation service knows that.
		/// </summary>
		public static bool VerifyLicenseKey(string licenseKey)
		{
			return licenseKey != null && Regex.IsMatch(licenseKey, "^[0-9A-Fa-f]{6}(-[0-9A-Fa-f]{6}){5}$");
		}

		/// <summary>
		/// Asks the activation service at url to activate this key. Returns "" when the service
		/// activated it, else the service's error text ("no key matches", ...). If the service
		/// could not be asked, activationException is set and the error message is returned.
		/// </summary>
		public string Activate(string url, string password)
		{
			activationException = false;

			NameValueCollection fields = new NameValueCollection();
			fields["licenseKey"] = LicenseKey;
			fields["email"] = CustomerEmail;
			fields["password"] = password;
			fields["masterProductName"] = MasterProductName;
			fields["masterVersion"] = MasterVersion;
			foreach (DictionaryEntry entry in properties)
				fields[(string)entry.Key] = (string)entry.Value;

			string result;
			try
			{
				XmlDocument reply = CallService(url, "Activate", fields);
				result = ReplyValue(reply, "Result");
				activationString = ReplyValue(reply, "ActivationString");
			}
			catch (Exception ex)
			{
				activationException = true;
				return ex.Message;
			}

			Log(String.Format("Activate {0}: {1}", LicenseKey, (result.Length == 0) ? "activation string issued" : "refused: " + result));
			return result;
		}

		/// <summary>
		/// Posts the fields to "url/method" and returns the XML answer. Failures are logged and
		/// thrown.
		/// </summary>
		internal static XmlDocument CallService(string url, string method, NameValueCollection fields)
		{
			string address = url.TrimEnd('/') + "/" + method;
			try
			{
				using (WebClient client = new WebClient())
				{
					byte[] answer = client.UploadValues(address, "POST", fields);
					XmlDocument reply = new XmlDocument();
					reply.Load(new MemoryStream(answer));
					return reply;
				}
			}
			catch (Exception ex)
			{
				Log(String.Format("{0} at {1} failed: {2}", method, address, ex.Message));
				throw;
			}
		}

		/// <summary>
		/// The text of a child element of the answer; "" when it is missing.
		/// </summary>
		internal static string ReplyValue(XmlDocument reply, string name)
		{
			XmlElement element = reply.DocumentElement[name];
			return (element == null) ? "" : element.InnerText;
		}

		internal static void Log(string text)
		{
			ActivationLogDelegate log = logDelegate;
			if (log != null)
				log(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text);
		}
	}
}
