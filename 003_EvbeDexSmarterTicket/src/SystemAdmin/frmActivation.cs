/*
 * An admin-only Web Forms page that shows the state of the product license and walks the user
 * through activating a key against a remote activation service. On first load, Page_Load shows
 * either a free-edition blurb or a license details panel filled by CalcLicenseData, and an
 * "activated=true" query flag forces the success view. The buttons switch between three tables:
 * key entry, account credentials, and current key details. btnActivationStep1_Click looks the key
 * up remotely. Trial and lease keys go straight to Activate without credentials, while other keys
 * move to the credentials step, whose button calls Activate with credentials. A successful
 * activation reloads the skin and redirects back here with the query flag.
 */
#region

using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using EvbeDex.Licensing;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;
using EvbeDex.Web.Controls;

#endregion

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	using Licensing = EvbeDex.SmarterTicket.HelperClasses.Licensing;
	/// <summary>
	/// Code behind for frmActivation
	/// </summary>
	public class frmActivation : CustomPage
	{
		/// <summary>
		/// Resource names passed to PageString to look up localized text for statuses, license
		/// details and error messages.
		/// </summary>
		private const string PAGE_Activate = "Activate";
		private const string PAGE_ActivateKey = "ActivateKey";
		private const string PAGE_ActivateNow = "ActivateNow";
		private const string PAGE_ActivationOption1 = "ActivationOption1";
		private const string PAGE_ActivationOption2 = "ActivationOption2";
		private const string PAGE_Details = "Details";
		private const string PAGE_Details_Expires = "Details_Expires";
		private const string PAGE_Details_NeverExpires = "Details_NeverExpires";
		private const string PAGE_ErrorBadFreeCode = "ErrorBadFreeCode";
		private const string PAGE_ErrorEmailIncorrect = "ErrorEmailIncorrect";
		private const string PAGE_ErrorInvalidLicenseKey = "ErrorInvalidLicenseKey";
		private const string PAGE_ErrorKeyNotEnteredCorrectly = "ErrorKeyNotEnteredCorrectly";
		private const string PAGE_ErrorKeyNotValid = "ErrorKeyNotValid";
		private const string PAGE_ErrorLicenseDisabled = "ErrorLicenseDisabled";
		private const string PAGE_ErrorLicenseExpired = "ErrorLicenseExpired";
		private const string PAGE_ErrorNoEmailAddress = "ErrorNoEmailAddress";
		private const string PAGE_ErrorNoPassword = "ErrorNoPassword";
		private const string PAGE_ErrorOutOfActivations = "ErrorOutOfActivations";
		private const string PAGE_ErrorPasswordIncorrect = "ErrorPasswordIncorrect";
		private const string PAGE_ErrorProblemActivating = "ErrorProblemActivating";
		private const string PAGE_ErrorTrialExpired = "ErrorTrialExpired";
		private const string PAGE_ErrorLeaseExpired = "ErrorLeaseExpired";
		private const string PAGE_FailedToStartServices = "FailedToStartServices";
		private const string PAGE_LimitsToBeAssigned = "LimitsToBeAssigned";
		private const string PAGE_NoKeyAssigned = "NoKeyAssigned";
		private const string PAGE_ProductActivated = "ProductActivated";
		private const string PAGE_ProductNotYetActivated = "ProductNotYetActivated";
		private const string PAGE_StatusActive = "StatusActive";
		private const string PAGE_StatusInactive = "StatusInactive";
		private const string PAGE_TooManyAgents = "TooManyAgents";
		private const string PAGE_TrialKey = "TrialKey";
		private const string PAGE_Unlimited = "Unlimited";

		#region Auto-generated Control Fields

		/// <summary>
		/// Custompagetitle1 control.
		/// </summary>
		protected CustomPageTitle Custompagetitle1;

		/// <summary>
		/// Globalizedlabel1 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel1;

		/// <summary>
		/// ActivateImageButton control.
		/// </summary>
		protected SkinTextImageButton ActivateImageButton;

		/// <summary>
		/// btnActivateNewKey control.
		/// </summary>
		protected SkinTextImageButton btnActivateNewKey;

		/// <summary>
		/// Control iconBarSeparator2.
		/// </summary>
		protected IconBarSeparator iconBarSeparator2;

		/// <summary>
		/// btnReactivateLease control.
		/// </summary>
		protected SkinTextImageButton btnReactivateLease;

		/// <summary>
		/// lblFreeEditionBlurb control.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblFreeEditionBlurb;

		/// <summary>
		/// lblActivationSuccess control.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblActivationSuccess;

		/// <summary>
		/// Globalizedlabel2 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel2;

		/// <summary>
		/// lblLicenseKey control.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblLicenseKey;

		/// <summary>
		/// Globalizedlabel3 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel3;

		/// <summary>
		/// lblStatus control.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblStatus;

		/// <summary>
		/// Globalizedlabel10 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel10;

		/// <summary>
		/// lblLicenseType control.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblLicenseType;

		/// <summary>
		/// Globalizedlabel4 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel4;

		/// <summary>
		/// lblLimits control.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblLimits;

		/// <summary>
		/// Custompagetitle4 control.
		/// </summary>
		protected CustomPageTitle Custompagetitle4;

		/// <summary>
		/// Globalizedlabel5 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel5;

		/// <summary>
		/// btnActivationStep1 control.
		/// </summary>
		protected SkinTextImageButton btnActivationStep1;

		/// <summary>
		/// Skintextimagebutton2 control.
		/// </summary>
		protected SkinTextImageButton Skintextimagebutton2;

		/// <summary>
		/// Globalizedlabel6 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel6;

		/// <summary>
		/// txtLKey control.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtLKey;

		/// <summary>
		/// Custompagetitle2 control.
		/// </summary>
		protected CustomPageTitle Custompagetitle2;

		/// <summary>
		/// Globalizedlabel9 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel9;

		/// <summary>
		/// btnActivationStep2Back control.
		/// </summary>
		protected SkinTextImageButton btnActivationStep2Back;

		/// <summary>
		/// ICONBARSEPARATOR1 control.
		/// </summary>
		protected IconBarSeparator ICONBARSEPARATOR1;

		/// <summary>
		/// btnActivationStep2 control.
		/// </summary>
		protected SkinTextImageButton btnActivationStep2;

		/// <summary>
		/// Skintextimagebutton3 control.
		/// </summary>
		protected SkinTextImageButton Skintextimagebutton3;

		/// <summary>
		/// Globalizedlabel7 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel7;

		/// <summary>
		/// txtEAddress control.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtEAddress;

		/// <summary>
		/// Globalizedlabel8 control.
		/// </summary>
		protected GlobalizedLabel Globalizedlabel8;

		/// <summary>
		/// txtPassword control.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtPassword;

		/// <summary>
		/// CurrentKeyTable control.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTable CurrentKeyTable;

		/// <summary>
		/// trFreeEditionBlurb control.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTableRow trFreeEditionBlurb;

		/// <summary>
		/// trLicenseDetails control.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTableRow trLicenseDetails;

		/// <summary>
		/// ActivateKeyStep1Table control.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTable ActivateKeyStep1Table;

		/// <summary>
		/// ActivateKeyStep2Table control.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTable ActivateKeyStep2Table;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates the page with the standard skin, restricted to administrators
		/// </summary>
		public frmActivation()
		{
			SkinPart = "Standard";
			AdminOnly = true;
		}
		#endregion

		/// <summary>
		/// Setup runs only on the first request; on postbacks the click handlers decide which
		/// tables are visible.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Free edition: both activation steps are hidden and the current key table shows
				// the blurb row instead of the license details row.
				if (Licensing.IsFreeVersion)
				{
					ActivateKeyStep1Table.Visible = false;
					ActivateKeyStep2Table.Visible = false;
					CurrentKeyTable.Visible = true;
					trFreeEditionBlurb.Visible = true;
					trLicenseDetails.Visible = false;

					// expirationDate starts as now and is replaced only when CheckLicenseExpired
					// parses a stored date. The expired note formats the current key as {0} and
					// the date as {1}, using a month abbreviation, two-digit day and four-digit
					// year, and is placed before the free blurb.
					DateTime expirationDate = DateTime.Now;
					string blurb = "";
					if (CheckLicenseExpired(ref expirationDate))
						blurb = String.Format(PageString("LicenseExpired") + "<br /><br />", Licensing.CurrentLicenseKey, expirationDate.ToString("MMM dd, yyyy"));
					blurb += PageString("FreeVersionBlurb");

					lblFreeEditionBlurb.Text = blurb;
				}
				else
				{
					trFreeEditionBlurb.Visible = false;
					trLicenseDetails.Visible = true;
					CurrentKeyTable.Visible = true;

					CalcLicenseData();
				}

				// The comparison is case-sensitive, so only the exact value "true" matches. It
				// overrides whichever layout the branch above chose and shows the details row with
				// a success banner.
				if (Request.QueryString["activated"] != null && Request.QueryString["activated"] == "true")
				{
					ActivateKeyStep1Table.Visible = false;
					ActivateKeyStep2Table.Visible = false;
					CurrentKeyTable.Visible = true;
					trFreeEditionBlurb.Visible = false;
					trLicenseDetails.Visible = true;

					ResultSuccess = PageString("ActivationSuccess");
				}
			}
		}

		/// <summary>
		/// Reads a stored setting holding a key, a space and then a date, and splits it at the
		/// first space. It returns true only when that key matches the current key, ignoring case.
		/// expirationDate is updated whenever the date parses, even if the keys differ. An empty
		/// setting or one with no space returns false. Any exception, such as an unparsable date or
		/// a null value, is swallowed and also gives false.
		/// </summary>
		private bool CheckLicenseExpired(ref DateTime expirationDate)
		{
			try
			{
				string setting = GlobalSetting.GetSetting(GlobalSettingKeys.ProdLicenseKeyInvalidInfo);
				if (setting.Length > 0)
				{
					int splitPos = setting.IndexOf(' ');
					if (splitPos == -1)
						return false;

					string key = setting.Substring(0, splitPos).Trim();
					string dateString = setting.Substring(splitPos).Trim();

					expirationDate = DateTime.Parse(dateString);

					string currentKey = Licensing.CurrentLicenseKey;
					if (key.ToUpper() == currentKey.ToUpper())
						return true;
				}
			}
			catch { } // Just fall through and return false

			return false;
		}

	    /// <summary>
	    /// Maps a purchase type to its display label. Lease and Trial get their own text, and every
	    /// other value, Purchased included, shows the owned text.
	    /// </summary>
	    private string GetLicenseTypeText(LicensePurchaseType licenseType)
		{
			switch (licenseType)
			{
				case LicensePurchaseType.Purchased:
					return PageString("TypeOwned");
				case LicensePurchaseType.Lease:
					return PageString("TypeLeased");
				case LicensePurchaseType.Trial:
					return PageString("TypeTrial");
				default:
					return PageString("TypeOwned");
			}
		}

		/// <summary>
		/// Fills the key, status, type and limits labels, building the limits text in a
		/// StringBuilder. The free key is shown by its localized name instead of the raw key.
		/// </summary>
		private void CalcLicenseData()
		{
			StringBuilder sb = new StringBuilder();

			if (Licensing.CurrentLicenseKey == Licensing.FreeKey)
				lblLicenseKey.Text = PageString("FreeVersion");
			else
				lblLicenseKey.Text = Licensing.CurrentLicenseKey;

			if (Licensing.IsLicenseActivated)
			{
				// License is activated
				string userCount = "0";
				// A UserLicenses value of -1 means unlimited, so only a finite limit smaller than
				// the activated agent count raises the too-many-agents warning. If counting
				// throws, userCount stays "0" and no warning is set. "N0" adds group separators,
				// so 1234 shows as "1,234" under an English culture.
				int numUsers;
				try
				{
					numUsers = Agent.GetActivatedAgentCount();
					if (Licensing.ProductLicense.UserLicenses != -1 && Licensing.ProductLicense.UserLicenses < numUsers)
						ResultFailure = PageString(PAGE_TooManyAgents);
					userCount = numUsers.ToString("N0");
				}
				catch
				{
				}
				lblStatus.Text = PageString(PAGE_StatusActive);

				lblLicenseType.Text = GetLicenseTypeText(Licensing.ProductLicense.LicensePurchaseType);

				// For trial keys, an expiration whose date equals DateTime.MaxValue's date counts
				// as never expiring. Otherwise a date that has passed sets a failure message, but
				// the date is still listed.
				if (Licensing.ProductLicense.IsTrialKey)
				{
					if (Licensing.ProductLicense.ExpirationDate.Date == DateTime.MaxValue.Date)
						sb.AppendFormat(PageString(PAGE_Details_Expires), PageString(PAGE_Details_NeverExpires));
					else
					{
						if (Licensing.ProductLicense.ExpirationDate <= DateTime.Now)
							ResultFailure = PageString(PAGE_ErrorTrialExpired);

						sb.AppendFormat(PageString(PAGE_Details_Expires) + "<br />", Licensing.ProductLicense.ExpirationDate.ToString("d"));
					}
				}

				// Lease keys always list their expiration date and set a failure message once it
				// has passed.
				if (Licensing.ProductLicense.LicensePurchaseType == LicensePurchaseType.Lease)
				{
					if (Licensing.ProductLicense.ExpirationDate <= DateTime.Now)
						ResultFailure = PageString(PAGE_ErrorLeaseExpired);

					sb.AppendFormat(PageString(PAGE_Details_Expires) + "<br />", Licensing.ProductLicense.ExpirationDate.ToString("d"));
				}

				string agentLicenses = "";
				if (Licensing.ProductLicense.UserLicenses == -1)
					agentLicenses = PageString(PAGE_Unlimited);
				else
					agentLicenses = Licensing.ProductLicense.UserLicenses.ToString("N0");

				// The details format receives the product name, the assembly version as
				// major.minor (for example "3.4"), the agent license count or the unlimited text,
				// and the activated agent count.
				sb.AppendFormat(PageString(PAGE_Details), Licensing.ProductLicense.ProductName, Assembly.GetExecutingAssembly().GetName(false).Version.ToString(2), agentLicenses, userCount);
			}
			else
			{
				// lblLicenseKey.Text was set above, so it holds the free-version name or the
				// current key. In the no-key case, the credentials-step handler is then run, which
				// calls Activate(true) with whatever txtLKey holds at that moment.
				if (Licensing.CurrentLicenseKey == Licensing.FreeKey || !License.VerifyLicenseKey(lblLicenseKey.Text))
				{
					ResultFailure = PageString(PAGE_NoKeyAssigned);
					btnActivationStep2_Click(null, null);
				}
				else
					ResultFailure = PageString(PAGE_ProductNotYetActivated);

				lblStatus.Text = PageString(PAGE_StatusInactive);

				sb.Append(PageString(PAGE_LimitsToBeAssigned));
			}

			// The lease block below runs whether or not the license is activated.
			lblLimits.Text = sb.ToString();

			// If this is a lease, show the "New License key" button
			if (Licensing.ProductLicense.LicensePurchaseType == LicensePurchaseType.Lease)
			{
				ActivateImageButton.Visible = false;
				btnActivateNewKey.Visible = true;

				btnReactivateLease.Visible = true;
				iconBarSeparator2.Visible = true;

				ReportLastLeaseError();
			}
		}

		/// <summary>
		/// A stored value of "success", in any case, means nothing is reported. Otherwise the first
		/// seven characters are skipped and the trimmed rest is shown as the error. A value shorter
		/// than seven characters, or a null setting, throws and is swallowed, so no message
		/// appears.
		/// </summary>
		private void ReportLastLeaseError()
		{
			try
			{
				string setting = GlobalSetting.GetSetting(GlobalSettingKeys.LastActivationResult);
				if (setting.ToLower() == "success")
					return;

				string error = setting.Substring(7).Trim();
				ResultFailure = String.Format(PageString("LastLeaseActivationFailed"), error);
			}
			catch { }
		}

		#region Events
		/// <summary>
		/// Handles the OnInit event of the control.
		/// </summary>
		/// <param name="e">EventArgs passed in from base class OnInit override</param>
		protected override void OnInit(EventArgs e)
		{
			// Handlers and the Load hook are attached before the base initialization runs.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Handles the InitializeComponent event of the control.
		/// </summary>
		private void InitializeComponent()
		{
			ActivateImageButton.Click += new EventHandler(ActivateImageButton_Click);
			btnActivateNewKey.Click += new EventHandler(ActivateImageButton_Click);

			btnReactivateLease.Click += new EventHandler(btnReactivateLease_Click);

			btnActivationStep1.Click += new EventHandler(btnActivationStep1_Click);
			btnActivationStep2Back.Click += new EventHandler(btnActivationStep2Back_Click);
			btnActivationStep2.Click += new EventHandler(btnActivationStep2_Click);

			TipText = "<font color=red>[BLANK RESOURCE]</font>";
			Title = "<font color=red>[BLANK RESOURCE]</font>";
			Load += new EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Forwards to the credentials-step handler, so it runs Activate(true).
		/// </summary>
		private void ActivateLicenseBack_Click(object sender, EventArgs e)
		{
			btnActivationStep2_Click(sender, e);
		}

		/// <summary>
		/// Shared by the Activate and Activate New Key buttons. It clears both messages and shows
		/// only the key entry table.
		/// </summary>
		private void ActivateImageButton_Click(object sender, EventArgs e)
		{
			ResultSuccess = "";
			ResultFailure = "";
			ActivateKeyStep1Table.Visible = true;
			ActivateKeyStep2Table.Visible = false;
			CurrentKeyTable.Visible = false;
		}

		/// <summary>
		/// Queries the activation service about the trimmed key. Checks run in a fixed order, each
		/// stopping at its own message: service error, unknown key, wrong product, then expiry.
		/// </summary>
		private void btnActivationStep1_Click(object sender, EventArgs e)
		{
			LicenseInfo li = new LicenseInfo();
			string url = UrlHelper.ActivationUrl;
			li.GetLicenseInformation(url, txtLKey.Text.Trim());

			if (li.error)
			{
				ResultFailure = PageString(PAGE_ErrorProblemActivating);
				return;
			}
			if (!li.exists)
			{
				ResultFailure = PageString("ErrorKeyDoesNotExist");
				return;
			}
			// The key must belong to a product whose master name contains SMARTERTICKET, compared
			// in uppercase.
			string masterProductName = li.masterProductName.ToUpper();
			if (masterProductName.IndexOf("SMARTERTICKET") == -1)
			{
				ResultFailure = PageString("ErrorKeyForWrongProduct");
				return;
			}

			// Each of the three listed purchase types turns the expiry check on. A type outside
			// them skips it.
			bool hasExpirationDate = false;
			switch (li.purchaseType)
			{
				case LicensePurchaseType.Lease:
					hasExpirationDate = true;
					break;
				case LicensePurchaseType.Purchased:
					hasExpirationDate = true;
					break;
				case LicensePurchaseType.Trial:
					hasExpirationDate = true;
					break;
			}

			if (hasExpirationDate && li.expirationDate < DateTime.Now)
			{
				ResultFailure = PageString(PAGE_ErrorLicenseExpired);
				return;
			}

			// Trial and lease keys activate at once without account credentials, since
			// Activate(false) sends "trial" as both email and password.
			if (li.purchaseType == LicensePurchaseType.Trial)
			{
				Activate(false);
				return;
			}

			if (li.purchaseType == LicensePurchaseType.Lease)
			{
				Activate(false);
				return;
			}

			// All remaining types, Purchased included, move on to the credentials table.
			ResultSuccess = "";
			ResultFailure = "";
			ActivateKeyStep1Table.Visible = false;
			ActivateKeyStep2Table.Visible = true;
			CurrentKeyTable.Visible = false;
		}

		/// <summary>
		/// The credentials step activates with the email and password the user entered.
		/// </summary>
		private void btnActivationStep2_Click(object sender, EventArgs e)
		{
			Activate(true);
		}

		/// <summary>
		/// Re-runs lease activation for the stored key. On failure the helper's error text is shown
		/// and the page stays. On success the redirect lets Page_Load show the success view.
		/// </summary>
		private void btnReactivateLease_Click(object sender, EventArgs e)
		{
			ResultSuccess = "";
			ResultFailure = "";

			string error = "";
			if (!ActivationHelper.ActivateLease(Licensing.CurrentLicenseKey, out error))
			{
				ResultFailure = error;
				return;
			}

			// Reload the page
			Response.Redirect("frmActivation.aspx?activated=true");
		}

		/// <summary>
		/// Static map, shared by every request, from lowercase service result text to the case
		/// numbers used in Activate's switch. It is built on the first call.
		/// </summary>
		private static Hashtable errorResults;

		private void Activate(bool requireCredentials)
		{
			if (errorResults == null)
			{
				errorResults = new Hashtable(20, 0.5f);
				errorResults.Add("email not sent", 0);
				errorResults.Add("customer not found", 1);
				errorResults.Add("bad boy", 2);
				errorResults.Add("no key matches", 3);
				errorResults.Add("no key", 4);
				errorResults.Add("no activations remaining", 5);
				errorResults.Add("key disabled", 6);
				errorResults.Add("trial expired", 7);
				errorResults.Add("lease expired", 8);
			}

			bool blnSucceeded = false;

			// The key is trimmed and every letter o or O becomes a zero before the format check.
			// The normalized text is written back into the textbox, so the rest of the method uses
			// it. For example, "AB-O12" becomes "AB-012".
			txtLKey.Text = txtLKey.Text.Trim();

			// Correct common problems where user incorrectly enters license key characters
			txtLKey.Text = txtLKey.Text.Replace('o', '0');
			txtLKey.Text = txtLKey.Text.Replace('O', '0');

			if (!License.VerifyLicenseKey(txtLKey.Text))
			{
				ResultFailure = PageString(PAGE_ErrorInvalidLicenseKey);
				return;
			}

			string email = "";
			string password = "";

			// With credentials required, an empty email is reported before an empty password.
			// Without them, both are sent as "trial".
			if (requireCredentials)
			{
				email = txtEAddress.Text.Trim();
				password = txtPassword.Text.Trim();

				if (txtEAddress.Text.Trim().Length == 0)
				{
					ResultFailure = PageString(PAGE_ErrorNoEmailAddress);
					return;
				}
				if (txtPassword.Text.Trim().Length == 0)
				{
					ResultFailure = PageString(PAGE_ErrorNoPassword);
					return;
				}
			}
			else
			{
				email = "trial";
				password = "trial";
			}

			try
			{
				// Stores the entered key if it differs from the current one. It already passed the
				// same check above, so the else branch throws with the key-not-entered message.
				if (Licensing.CurrentLicenseKey != txtLKey.Text)
				{
					if (License.VerifyLicenseKey(txtLKey.Text))
						Licensing.CurrentLicenseKey = txtLKey.Text;
					else
						throw new Exception(PageString(PAGE_ErrorKeyNotEnteredCorrectly));
				}

				// The activation request carries the customer email, the key, and a "sqlserver"
				// entry made of the uppercase data source and catalog joined by "|" (for example
				// "SERVER|DB"). It also carries HelpApplicationID as product name and only the
				// major assembly version.
				License license = new License("");
				ConnectionString connString = ConnectionString.Parse(Global.Settings.ConnectionString);
				string machineDatabase = connString.DataSource.ToUpper(CultureInfo.InvariantCulture) + "|" + connString.InitialCatalog.ToUpper(CultureInfo.InvariantCulture);

				license.CustomerEmail = email;
				license.LicenseKey = txtLKey.Text;
				license["sqlserver"] = machineDatabase;
				license.MasterProductName = HelpApplicationID;
				license.MasterVersion = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(1);
				string url = UrlHelper.ActivationUrl;
				string result = "";
				// An exception from the remote call is swallowed and leaves result empty. Success
				// is then judged by IsLicenseActivated.
				try
				{
					result = license.Activate(url, password);
				}
				catch { }

				// The key and the returned activation string are stored before the result is
				// checked.
				Licensing.CurrentLicenseKey = txtLKey.Text;
				Licensing.CurrentActivationKey = license.ActivationString;

				// Activation fails if the service returned any text or the license still isn't
				// activated. The text is lowercased and looked up: "Key Disabled" becomes "key
				// disabled", which maps to 6 and the license-disabled message. Unknown text maps
				// to -1 and the generic problem message. Each thrown message is shown by the catch
				// below.
				if (result.Length > 0 || !Licensing.IsLicenseActivated)
				{
					object errorCode = errorResults[result.ToLower(CultureInfo.InvariantCulture)];
					switch (errorCode == null ? -1 : (int)errorCode)
					{
						case 0:
							throw new Exception(PageString(PAGE_ErrorEmailIncorrect));
						case 1:
							throw new Exception(PageString(PAGE_ErrorEmailIncorrect));
						case 2:
							throw new Exception(PageString(PAGE_ErrorPasswordIncorrect));
						case 3:
							throw new Exception(PageString(PAGE_ErrorInvalidLicenseKey));
						case 4:
							throw new Exception(PageString(PAGE_ErrorInvalidLicenseKey));
						case 5:
							throw new Exception(PageString(PAGE_ErrorOutOfActivations));
						case 6:
							throw new Exception(PageString(PAGE_ErrorLicenseDisabled));
						case 7:
							throw new Exception(PageString(PAGE_ErrorTrialExpired));
						case 8:
							throw new Exception(PageString(PAGE_ErrorLeaseExpired));
						default:
							throw new Exception(PageString(PAGE_ErrorProblemActivating));
					}
				}

				lblActivationSuccess.Text = PageString("ActivationSuccess");
				trFreeEditionBlurb.Visible = false;
				trLicenseDetails.Visible = true;
				ActivateKeyStep1Table.Visible = false;
				CurrentKeyTable.Visible = true;
				blnSucceeded = (result.Length == 0);
			}
			catch (Exception ex)
			{
				// On failure the localized message is shown and the method returns before the
				// redirect, leaving the current tables visible.
				ResultFailure = ex.Message;
				return;
			}

			// Clear any failed lease activation history (it's moot now since we're about to activate successfully)
			try
			{
				// Records "Success" so ReportLastLeaseError stays silent on later loads. A failure
				// to write the setting is ignored.
				if (blnSucceeded)
					GlobalSetting.SetSetting(GlobalSettingKeys.LastActivationResult, "Success");
			}
			catch { }

			// Reload the page
			Global.LoadSkin();
			// The skin is reloaded, then the redirect makes Page_Load show the success layout and
			// banner.
			Response.Redirect("frmActivation.aspx?activated=true");
		}

		/// <summary>
		/// Returns from the credentials table to key entry and clears both messages.
		/// </summary>
		private void btnActivationStep2Back_Click(object sender, EventArgs e)
		{
			ResultSuccess = "";
			ResultFailure = "";
			ActivateKeyStep1Table.Visible = true;
			ActivateKeyStep2Table.Visible = false;
			CurrentKeyTable.Visible = false;
		}
		#endregion
	}
}
