/*
 * Renders a sidebar warning box about the product license, and renders nothing at all if anything
 * throws. Render first checks whether a lease license recorded a failed auto-activation; if so it
 * writes that warning, with a help link, for administrators only, and stops there. Otherwise, only
 * for the primary admin, GetNotificationInfo chooses a message by license kind: free version,
 * lease near expiry, or trial. The free-version check keeps a "key expiration" token in a global
 * setting, so the remote license lookup runs only while no token is stored.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Threading;
using System.Globalization;
using System.Text;

using System.ComponentModel;

using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;

using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls
{
    public class SidebarNotification : WebControl
    {	
        #region Declaration
        
        #endregion
		/// <summary>
		/// Returns a culture-specific phrase
		/// </summary>
		/// <param name="ID">Resource ID</param>
		/// <returns>string of phrase</returns>
		protected string PageString(string ID)
		{
			return SidebarCommon.GlobalString("Skins._controls.SidebarNotification_" + ID);
		}
		
	    /// <summary>
	    /// The whole body sits in a try with an empty catch, so any failure in the checks or the
	    /// writers leaves this control's output empty for the request.
	    /// </summary>
	    protected override void Render(HtmlTextWriter output)
	    {
			try
			{
				bool licenseFailedToActivate = false;
				string failureMessage = "";
				
				licenseFailedToActivate = this.CheckLeaseAutoActivationFailure(out failureMessage);
				
				if (licenseFailedToActivate)
				{
					this.WriteLeaseAutoActivationFailureNotification(failureMessage, output);
					// Returning here means that while an activation failure is recorded, no other
					// notification is shown, even to users for whom the failure box itself writes
					// nothing.
					return;
				}
				
				// Only the primary admin sees expiry notices; plain administrators see only the
				// activation-failure box.
				bool isAdmin = (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsPrimaryAdmin);
				
				if (isAdmin)
				{	
					string notificationText = "";
					
					if (this.GetNotificationInfo(out notificationText))
					{
						this.WriteNotification(notificationText, output);
					}
				}
			}
			catch{}
		}
		
		/// <summary> Return true if there has been a failure in auto-activation of the lease </summary>
		private bool CheckLeaseAutoActivationFailure(out string failureMessage)
		{
			failureMessage = "";
			
			try
			{
				if (EvbeDex.SmarterTicket.HelperClasses.Licensing.ProductLicense.LicensePurchaseType != EvbeDex.Licensing.LicensePurchaseType.LEASE_PRODUCT) 
				{
					return false;
				}
			
				string lastError = GlobalSetting.GetSetting(GlobalSettingKeys.LastActivationResult);
				
				if (lastError.Length == 0 || lastError.ToLower() == "success")
				{
					return false;
				}
				

				failureMessage = PageString("LastLeaseActivationFailed");

				// The first seven characters of the stored result are dropped before it fills the
				// phrase's {0}. A result shorter than seven characters makes Substring throw, and
				// the catch below then returns false.
				string[] parts = {lastError.Substring(7).Trim()}; 
				
				failureMessage = String.Format(failureMessage, parts);
				
				return true;
			}
			catch{}

			
			return false;
		}
		
		/// <summary> Write out notification about lease auto-activation failure </summary>
		/// <param name="notificationText">text of notification</param>
		/// <param name="output">HtmlTextWriter</param>
		private void WriteLeaseAutoActivationFailureNotification(string notificationText, HtmlTextWriter output )
		{
			
			if (UserHelper.CurrentAgent == null)
			{
				return;
			}
			
			// Either admin flag is enough here, unlike the primary-admin-only check in Render.
			if (!UserHelper.CurrentAgent.IsPrimaryAdmin && !UserHelper.CurrentAgent.IsAdministrator)
			{
				return;
			}
			
			StringBuilder markup = new StringBuilder();
			
			markup.Append(SidebarCommon.GetPreTextHilite(PageString("Header")));
			
			markup.Append("<table class=\"lbitemhilite\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\">");
			markup.Append(String.Format("<tr><td class=\"lbitemhilite\" >{0}</td></tr>", notificationText));
			markup.Append("<tr><td class=\"lbitemhilite\">&nbsp;</td></tr>");
			// The link opens in a named window, so repeated clicks reuse the same browser window.
			markup.Append(String.Format("<tr><td class=\"lbitemhilite\"><a href=\"{0}\" target=\"notificationMoreInfoWindow\">{1}</a></td></tr>", GetMoreInfoUrl(), PageString("MoreInfo")));
			markup.Append("</table>");
			
			markup.Append(SidebarCommon.GetPostText());

			
			output.Write(markup.ToString());
		}
		
		/// <summary> Return a URL with relevant info for more info about lease activation failure </summary>
		/// <returns>URL string</returns>
		private string GetMoreInfoUrl()
		{
			string version = EvbeDex.SmarterTicket.HelperClasses.CustomPage.ApplicationVersion.ToString(3);	//example: 1.9.2760
			
			// The three-part version and the current thread culture go into the query string so
			// the help page can match the installed release and language.
			return String.Format("http://help.vendor.example/SmarterTicket/v2/Default.aspx?p=SA&v={0}&l={1}&page=leaseActivationFailure", version, Thread.CurrentThread.CurrentCulture.ToString());
		}

		/// <summary> Write out notification </summary>
		/// <param name="notificationText">text of notification</param>
		/// <param name="output">HtmlTextWriter</param>
		private void WriteNotification(string notificationText, HtmlTextWriter output )
		{
			StringBuilder markup = new StringBuilder();
			
			markup.Append(SidebarCommon.GetPreTextHilite(PageString("Header")));
			
			markup.Append("<table class=\"lbitemhilite\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\">");
			markup.Append(String.Format("<tr><td class=\"lbitemhilite\" >{0}</td></tr>", notificationText));
			markup.Append("</table>");
			
			markup.Append(SidebarCommon.GetPostText());

			
			output.Write(markup.ToString());
		}
		
		
		/// <summary> Return notification info </summary>
		/// <param name="notificationText">text of notification</param>
		/// <returns>True if there is a notification to display</returns>
		private bool GetNotificationInfo(out string notificationText)
		{
			bool haveNotification = false;
			notificationText = "";
			
			try
			{
				if (EvbeDex.SmarterTicket.HelperClasses.Licensing.IsFreeVersion) 
				{
					return GetFreeVersionNotification(out notificationText);
				}

				switch (EvbeDex.SmarterTicket.HelperClasses.Licensing.ProductLicense.LicensePurchaseType)
				{
					case EvbeDex.Licensing.LicensePurchaseType.LEASE_PRODUCT:
						return GetLeaseNotification(out notificationText);

					case EvbeDex.Licensing.LicensePurchaseType.TRIAL_PRODUCT:
						return GetTrialNotification(out notificationText);
				}
			}
			catch{}
			
			return haveNotification;
		}
		
		/// <summary>
		/// Always returns true, so a trial license shows its expiration date on every render for
		/// the primary admin.
		/// </summary>
		private bool GetTrialNotification(out string notificationText)
		{
			DateTime expiration = EvbeDex.SmarterTicket.HelperClasses.Licensing.ProductLicense.ExpirationDate;

			notificationText = PageString("TrialLicenseExpiration");
			string[] parts = {expiration.ToString("MMM dd, yyyy")}; 
				
			notificationText = String.Format(notificationText, parts);
			return true;
		}
		
		private bool GetLeaseNotification(out string notificationText)
		{
			DateTime expiration = EvbeDex.SmarterTicket.HelperClasses.Licensing.ProductLicense.ExpirationDate;
			
			// The notice starts two days before expiry and stays on afterwards: an expiration 47
			// hours ahead, or already past, is shown, while one 49 hours ahead is not.
			if (expiration < DateTime.Now.AddDays(2))
			{
				notificationText = PageString("LeaseExpiration");
				string[] parts = {expiration.ToString("MMM dd, yyyy")}; 
				
				notificationText = String.Format(notificationText, parts);
				return true;
			}

			notificationText = "";
			return false;
		}
		
		/// <summary>
		/// A stored token whose key matches the current key case-insensitively means "already known
		/// to be expired" and shows the notice without any remote call. A mismatched token is
		/// cleared and gives no notice on this render; the next render then does the remote lookup.
		/// </summary>
		private bool GetFreeVersionNotification(out string notificationText)
		{
			string licenseKey = EvbeDex.SmarterTicket.HelperClasses.Licensing.CurrentLicenseKey;
			bool haveNotification = false;
			notificationText = "";
			
			// Keys that fail local verification get no notification and no lookup.
			if (!EvbeDex.Licensing.License.VerifyLicenseKey(licenseKey))
				return false;

			string token = GlobalSetting.GetSetting(GlobalSettingKeys.ProdLicenseKeyInvalidInfo);
			if (token.Length > 0)
			{
				// The token is the key, one space, then the expiration, so the first space divides
				// the two; a token without a space gives no notice.
				int start = token.IndexOf(' ');
				if (start == -1)
				{
					return false;
				}

				string savedKey = token.Substring(0, start).Trim();
				string expirationString = token.Substring(start).Trim();
				// A malformed date throws here, and the catch in GetNotificationInfo turns that
				// into no notification.
				DateTime expiration = DateTime.Parse(expirationString);

				if (savedKey.ToUpper() == licenseKey.ToUpper()) 
				{
					haveNotification = true;
				}
				else 
				{
					GlobalSetting.SetSetting(GlobalSettingKeys.ProdLicenseKeyInvalidInfo, "");
				}
			}
			else 
			{
				EvbeDex.Licensing.LicenseInfo info = ActivationHelper.GetLicenseInformation(licenseKey);
				
				if (info.error) 
				{
					return false;
				}

				if (!info.exists) 
				{
					// A key the license service does not know is cleared from the current license
					// key, so later renders fail VerifyLicenseKey and stop early.
					EvbeDex.SmarterTicket.HelperClasses.Licensing.CurrentLicenseKey = "";
					return false;
				}

				if (((info.purchaseType == EvbeDex.Licensing.LicensePurchaseType.LEASE_PRODUCT) || 
					(info.purchaseType == EvbeDex.Licensing.LicensePurchaseType.TRIAL_PRODUCT)) && 
					(info.expirationDate < DateTime.Now)) 
				{
					// The "u" format with the invariant culture stores the date in one fixed form,
					// whatever the server culture.
					string expirationString = info.expirationDate.ToString("u", CultureInfo.InvariantCulture);
					string token1 = String.Format("{0} {1}", licenseKey, expirationString);
					GlobalSetting.SetSetting(GlobalSettingKeys.ProdLicenseKeyInvalidInfo, token1);
					haveNotification = true;
				}
			}

			if (haveNotification) 
			{
				notificationText = PageString("LicenseExpired");
			}

			return haveNotification;
		}
	 
    }
}
