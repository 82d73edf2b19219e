/*
 * Activates a license lease against the remote activation service and turns the service's reply
 * into a localized error message. ActivateLease fills a License with fixed lease credentials, the
 * license key and a value naming the database server and catalog. It then calls Activate and maps
 * the reply text to a global resource string. Unless the license reports an activation exception,
 * it stores the key and activation string in Licensing. GetLicenseInformation asks the same
 * activation URL about a key without activating it.
 */
using System;
using System.Reflection;

using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Licensing;
using EvbeDex.SmarterTicket.Utility;
using System.Globalization;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// Helper class for Leasing
	/// </summary>
	public class ActivationHelper
	{
		/// <summary>
		/// Activates a license lease
		/// </summary>
		/// <param name="licenseKey">License key</param>
		/// <param name="errorText">Error text</param>
		/// <returns>true if successful, false otherwise</returns>
		public static bool ActivateLease(string licenseKey, out string errorText)
		{
			License lic = new License("");
            
			// Get server
			ConnectionString constr = ConnectionString.Parse(Global.Settings.ConnectionString);
			// Invariant upper-casing gives the same value for the same server whatever the casing
			// or culture; for example, data source "db1\sql" and catalog "tickets" become
			// "DB1\SQL|TICKETS".
			string serverval = constr.DataSource.ToUpper(CultureInfo.InvariantCulture) + "|" + constr.InitialCatalog.ToUpper(CultureInfo.InvariantCulture);

			// Get email & password
			string email = "lease";
			string password = "lease";
			lic.CustomerEmail = email;
			lic.LicenseKey = licenseKey;
			lic["sqlserver"] = serverval;

			lic.MasterProductName = "SmarterTicket";
			lic.MasterVersion = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(1);
			string result = lic.Activate(UrlHelper.ActivationUrl, password);
			errorText = "";
			// An error is chosen if the service returned any text or Licensing still reports no
			// activation; an empty reply matches no case and falls to the generic problem message.
			if (result.Length != 0 || !(Licensing.IsLicenseActivated))
			{
				// Replies are lower-cased so matching ignores case; any unlisted reply gets the
				// generic message.
				switch (result.ToLower(CultureInfo.InvariantCulture))
				{
					case "email not sent":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorEmailIncorrect");
						break;
					case "customer not found":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorEmailIncorrect");
						break;
					case "bad boy":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorPasswordIncorrect");
						break;
					case "no key matches":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorInvalidLicenseKey");
						break;
					case "no key":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorInvalidLicenseKey");
						break;
					case "no activations remaining":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorOutOfActivations");
						break;
					case "key disabled":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorLicenseDisabled");
						break;
					case "trial expired":
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorTrialExpired");
						break;						
					default:
						errorText = GlobalString("SystemAdmin.frmActivation_ErrorProblemActivating");
						break;
				}
			}

			// The keys are stored whenever no activation exception was flagged, independently of
			// the reply text.
			if (!lic.activationException)
			{
				// Store license key
				Licensing.CurrentLicenseKey = licenseKey;
				Licensing.CurrentActivationKey = lic.ActivationString;
			}

			// Returns true only when the reply is empty and no activation exception was flagged.
			return (result.Length == 0 && !lic.activationException);
		}
		private static string GlobalString(string keyStr)
		{
			return ResourceManager.GetGlobalResourceString(keyStr);
		}
        
		/// <summary>
		/// Gets license information without and activation attempt
		/// </summary>
		/// <param name="licenseKey">License key</param>
		/// <returns>LicenseInfo object</returns>
		public static LicenseInfo GetLicenseInformation(string licenseKey)
		{
			// No lease fields are set here; the object fills itself from the activation URL.
			LicenseInfo info = new LicenseInfo();
			string url = UrlHelper.ActivationUrl;
			info.GetLicenseInformation(url, licenseKey);
			return info;
		}
	}
}
