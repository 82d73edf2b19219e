namespace EvbeDex.SmarterTicket.SystemAdmin
{
	#region Using Directives

	using System;
	using System.Web.UI.WebControls;
	using System.Collections;

	#endregion

	/// <summary>
	/// Summary description for frmGlobalSettings.
	/// </summary>
	public class frmGlobalSettings : HelperClasses.CustomPage
	{
		#region Variable Declarations

		#region Controls
		#region HTML Controls

		#endregion

		#region WebControls
		protected System.Web.UI.WebControls.Label lblAltMenu;

		/// <summary>
		/// Holds information about the reply padding.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtReplyPadding;
		
		/// <summary>
		/// Working with autoclose
		/// </summary>
		protected EvbeDex.Web.Controls.AutoCheckbox chkAutoClose;

		/// <summary>
		/// Checkbox for sending auto close email or not
		/// </summary>
		protected EvbeDex.Web.Controls.AutoCheckbox chkSendOnAutoClose;

		/// <summary>
		/// Textbox for amount of hours a resolved ticket will be alive for
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtAutoCloseLifeSpan_Hours;

		/// <summary>
		/// Holds information about the absolute url that is used by the program.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtAbsoluteURL;
		
		/// <summary>
		/// Auto fills the URL, providing a nice default.
		/// </summary>
		protected System.Web.UI.WebControls.LinkButton btnAutofillUrl;

		/// <summary>
		/// Checkbox for auto delete or not
		/// </summary>
		protected EvbeDex.Web.Controls.AutoCheckbox chkEnableAutoDelete;

		/// <summary>
		/// Checkbox for including deletion of tickets that have resolutions on them
		/// </summary>
		protected EvbeDex.Web.Controls.AutoCheckbox chkIncludeResolvedTickets;

		/// <summary>
		/// Textbox where the months are designated
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtAutoDelete_Months;

		/// <summary>
		/// Row for including the save button
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTableRow SettingsButtonRow;

		/// <summary>
		/// Rows for the settings themselves
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTableRow SettingsRow;
		
		/// <summary>
		/// Holds the system admin username.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtSysAdminUsername;

		/// <summary>
		/// Holds the system admin password.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtSysAdminPassword;

		/// <summary>
		/// Checkbox for enabling and disabling viewing ticket online
		/// </summary>
		protected EvbeDex.Web.Controls.AutoCheckbox chkViewOnlineEnabled;

		/// <summary>
		/// Textbox for view ticket online text
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtViewOnlineText;
		
		#endregion
		#region Custom Controls
		/// <summary>
		/// The tips and help for the current page. 
		/// Changed by the Page_Load function.
		/// </summary>
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;

		/// <summary>
		/// Button for saving settings.
		/// </summary>
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;

		/// <summary>
		/// Information for the sys admin section.
		/// </summary>
		protected System.Web.UI.WebControls.Literal SysAdminSection3;

		/// <summary>
		/// Information for the sys admin section.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTable SysAdminSection1;

		/// <summary>
		/// Information for the sys admin section.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTable SysAdminSection2;

		/// <summary>
		/// The globalized label for saying Settings a ticket.
		/// </summary>
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel21;

		/// <summary>
		/// Holds the mode used when composing messages.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList ComposeMethodDropDown;

		/// <summary>
		/// The globalized label for saying Settings a ticket.
		/// </summary>
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel4;

		/// <summary>
		/// Hold information about the type of encoding used when getting new emails.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList TextEncodingDropDown;
		#endregion

		#region Autolabels
		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel SystemAdminLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel SystemAdminUsernameLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel SystemAdminPWLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel SettingsLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel MailCheckIntervalLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel MinutesLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel BaseURLLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel LinkTextLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel CompositionSettingsLabel;

		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel ReplyPrefixLabel;
		
		/// <summary>
		/// Modified by function.
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel ReplyPrefixPostLabel;

		/// <summary>
		/// AutoLabel for the Ticket Auto Close label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel TicketAutoCloseLabel;

		/// <summary>
		/// AutoLabel for Auto Close Waiting label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel AutoCloseWaitingLabel;

		/// <summary>
		/// AutoLabel for the time before auto close
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel TimeBeforeAutoCloseLabel;

		/// <summary>
		/// AutoLabel for the hour label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel HoursLabel;

		/// <summary>
		/// AutoLabel for the sendmail label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel SendMailOnCloseLabel;

		/// <summary>
		/// AutoLabel for Auto delete label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel AutoDeleteLabel;

		/// <summary>
		/// AutoLabel for delete old tickets label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel AutoDeleteOldLabel;

		/// <summary>
		/// AutoLabel for the time before auto delete label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel TimeBeforeAutoDeleteLabel;

		/// <summary>
		/// AutoLabel for Months label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel MonthsLabel;

		/// <summary>
		/// AutoLabel for resolutions included label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel IncludeResolutionsLabel;

		/// <summary>
		/// AutoLabel for company name
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel CompanyNameLabel;

		/// <summary>
		/// Holds the company name.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtCompanyName;

		/// <summary>
		/// AutoLabel for Max content size label
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel MaxRawContentSizeLabel;

		/// <summary>
		/// Max content size textbox for ticket attachments
		/// </summary>
		protected System.Web.UI.WebControls.TextBox MaxRawContentSizeKB;

		/// <summary>
		/// AutoLabel for Kbs entered in above textbox
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel KBLabel;
		
		/// <summary>
		/// AutoLabel for Agent interface
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel AgentInterface;
			
		/// <summary>
		/// AutoLabel for quick links
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel QuickLinks;
			
		/// <summary>
		/// Textbox for quick links
		/// </summary>
		protected System.Web.UI.WebControls.TextBox QuickLinksBox;
		
		/// <summary>
		/// autolabel for web issue classifications
		/// </summary>
		protected EvbeDex.Web.Controls.AutoLabel IssueClassificationsLabel;
		
		/// <summary>
		/// checkbox for web issue classifications
		/// </summary>
		protected EvbeDex.Web.Controls.AutoCheckbox WebIssueClassificationsCheckbox;
		
		#endregion

		#region Textboxes
		/// <summary>
		/// Hold information about the poll interval for checking mail.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtMailCheckInterval;
		#endregion

		#endregion
		#endregion

		#region Ctor

		/// <summary>
		/// Constructor for the page.  Sets admin only true.
		/// </summary>
		public frmGlobalSettings()
		{
			this.AdminOnly = true;
			this.SkinPart = "Standard";
		}

		#endregion

		#region Events

		#region Page Load Event
		/// <summary>
		/// Sets up the default values on the page.
		/// </summary>
		/// <param name="sender">Object that sent the event.</param>
		/// <param name="e">Arguments that accompany the event.</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Values are filled only on the first request. Postbacks rely on view state to keep
			// the list items and whatever the user typed.
			if(IsPostBack == false)
			{
				// Keyed by the localized label, so the list is sorted by what the user reads. Two
				// code pages with the same label collapse into one entry, and the later one wins.
				// The value is the code page number.
				SortedList eCharsets = new SortedList();
				string sResourceName, sResourceDesc;

				foreach(int cp in EvbeDex.Common.Text.Encoder.EmailCodePages)
				{
					if(EvbeDex.Common.Text.Encoder.Available(cp))
					{
						// Invariant digits keep the resource key the same whatever the server
						// culture is.
						sResourceName = "Encoding_" + cp.ToString(System.Globalization.CultureInfo.InvariantCulture);
						sResourceDesc = "";

						eCharsets[ GlobalString(sResourceName) + sResourceDesc ] = cp.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
				}

				TextEncodingDropDown.Items.Clear();
				foreach(string key in eCharsets.Keys)
					TextEncodingDropDown.Items.Add(new ListItem(key, (string)eCharsets[key]));

				// Setting a value that isn't in the list throws, so an unknown or unavailable
				// stored encoding falls back to 28591. The fallback assumes 28591 is one of the
				// available entries.
				try{TextEncodingDropDown.SelectedValue = Global.Settings.DB_TextEncoding;}catch{TextEncodingDropDown.SelectedValue="28591";}
			
				// Load Composing States
				ComposeMethodDropDown.Items.Add(new ListItem(PageString("Compose_HTML"), "html"));
				ComposeMethodDropDown.Items.Add(new ListItem(PageString("Compose_Plain"), "plain"));

				// The stored mode must be "html" or "plain" to be selected. Anything else falls
				// back to "html".
				try{ComposeMethodDropDown.SelectedValue = Global.Settings.DB_ComposeMode;}catch{ComposeMethodDropDown.SelectedValue="html";}

				// Hidden by default. Only the primary admin branch below shows them, and they stay
				// hidden if loading fails before that point.
				SysAdminSection1.Visible = false;
				SysAdminSection2.Visible = false;
				SysAdminSection3.Visible = false;

				try
				{
					this.txtReplyPadding.Text = Global.Settings.ReplyPadding;
					this.chkSendOnAutoClose.Checked = Global.Settings.SendOnAutoClose;
					this.chkAutoClose.Checked = Global.Settings.RunAutoClose;
					this.txtAutoCloseLifeSpan_Hours.Text = Global.Settings.AutoCloseHours.ToString();
					this.txtAbsoluteURL.Text = Global.Settings.HttpAbsolutePath;
					this.txtCompanyName.Text = Global.Settings.DB_CompanyName;
					MaxRawContentSizeKB.Text = Global.Settings.DB_MaxRawContentSizeKB.ToString();
					QuickLinksBox.Text = Global.Settings.DB_QuickLinks;

					WebIssueClassificationsCheckbox.Checked = Global.Settings.DB_EnableIssueClassifications;

					// Any value other than "false", in any case and including empty, counts as
					// enabled. Auto delete below is the opposite and needs "true".
					chkViewOnlineEnabled.Checked = Global.Settings.DB_AutoResp_ViewOnline_Enabled.ToLower(System.Globalization.CultureInfo.InvariantCulture) != "false";

					string strViewOnlineText = Global.Settings.DB_AutoResp_ViewOnline_Text;
					// A blank stored text shows a default instead. Save rejects blank text, so
					// this page never stores it empty.
					if(strViewOnlineText.Trim().Length == 0)
						strViewOnlineText = "view this ticket online";
					this.txtViewOnlineText.Text = strViewOnlineText;

					chkEnableAutoDelete.Checked = Global.Settings.DB_AutoDelete_Enabled.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "true";

					// Stored as days but shown as 30-day months, using integer division: 365 shows
					// 12, 45 shows 1. Empty shows 12. A non-numeric value throws into the catch
					// below.
					string sExpDays = Global.Settings.DB_AutoDelete_Expiration_Days;
					if (sExpDays.Length > 0)
						txtAutoDelete_Months.Text = Convert.ToString(int.Parse(sExpDays) / 30);
					else
						txtAutoDelete_Months.Text = "12";
					
					txtMailCheckInterval.Text = Global.Settings.MailCheckInterval.ToString();
					// The checkbox is the inverse of the stored exclude flag. It is checked only
					// when the stored value is "false".
					chkIncludeResolvedTickets.Checked = Global.Settings.DB_AutoDelete_ExcludeTixWithResolutions.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "false";

					// The credentials are copied into the form only for the primary admin.
					if(HelperClasses.UserHelper.CurrentAgent != null && HelperClasses.UserHelper.CurrentAgent.IsPrimaryAdmin == true)
					{
						this.txtSysAdminUsername.Text = Global.Settings.AdminUserName;
						this.txtSysAdminPassword.Text = Global.Settings.AdminPassword;

						this.SysAdminSection1.Visible = true;
						this.SysAdminSection2.Visible = true;
						this.SysAdminSection3.Visible = true;
					}
				}
				catch(Exception ex)
				{
					// Any load failure hides the save button, so a partly filled form can't be
					// saved over the stored settings.
					HelperClasses.ProblemHandler.ReportProblem(ex, "Failed to load global settings", true, true);
					this.ResultFailure = PageString("FailedToLoad");
					this.SaveButton.Visible = false;
				}
			}
		}

		#endregion page load event

		#region Init event
		/// <summary>
		/// OnInit event method.
		/// To set up the page, including the initial state of the custom controls.
		/// </summary>
		/// <param name="e">Arguments that give information about the event.</param>
		protected override void OnInit(EventArgs e)
		{
			// Handlers are attached before base.OnInit raises Init, so they are in place for Load
			// and for the postback click events.
			InitializeComponent();
			base.OnInit(e);
		}
			
		#endregion

		/// <summary>
		/// Sets up the events for the page.
		/// </summary>
		private void InitializeComponent()
		{
			this.SaveButton.Click += new EventHandler(SaveButton_Click);
			this.btnAutofillUrl.Click += new System.EventHandler(this.btnAutofillUrl_Click);

			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";

			this.Load += new System.EventHandler(this.Page_Load);
		}
			
		/// <summary>
		/// Uses the current URL to determine the values of the URL.
		/// </summary>
		/// <param name="sender">The Autofill LinkButton.</param>
		/// <param name="e">Arguments that accompany the event.</param>
		private void btnAutofillUrl_Click(object sender, System.EventArgs e)
		{
			//Code to auto fill the http absolute path value.
			txtAbsoluteURL.Text = EvbeDex.Web.WebPath.HttpAbsoluteRootPathNS;
		}

		/// <summary>
		/// Validates input, reloads the stored settings, overwrites the fields this page edits,
		/// then writes to both file and database.
		/// </summary>
		private void SaveButton_Click(object sender, EventArgs e)
		{
			int AutoCloseHours = 0;
			int AutoDeleteMonths = 0;
			int nMailCheckInterval = 0;
 
			try
			{
				AutoCloseHours = System.Convert.ToInt32(this.txtAutoCloseLifeSpan_Hours.Text);
				AutoDeleteMonths = System.Convert.ToInt32(this.txtAutoDelete_Months.Text);
				nMailCheckInterval = System.Convert.ToInt32(this.txtMailCheckInterval.Text);

				// All three must be at least 1. Empty, non-numeric and overflowing text throw from
				// ToInt32 and reach the same catch and message.
				if(AutoCloseHours < 1 || AutoDeleteMonths < 1 || nMailCheckInterval < 1)
					throw new Exception("Invalid input");
			}
			catch
			{
				this.ResultFailure = PageString("ErrorIntegersWrong");
				return;
			}

			if(txtViewOnlineText.Text.Trim().Length == 0)
			{
				this.ResultFailure = PageString("ErrorEnterViewTicketOnlineText");
				return;
			}

			try
			{
				// Load whatever settings we can
				Global.Settings.Load(HelperClasses.Settings.SettingsLocation.File); // First file to get any special connectionstring info
				Global.Settings.Load( HelperClasses.Settings.SettingsLocation.Database ); // Database has all of the rest that we need


				Global.Settings.ReplyPadding = this.txtReplyPadding.Text;
				Global.Settings.SendOnAutoClose = this.chkSendOnAutoClose.Checked;
				Global.Settings.RunAutoClose = this.chkAutoClose.Checked;
				Global.Settings.AutoCloseHours = AutoCloseHours;
				Global.Settings.HttpAbsolutePath = this.txtAbsoluteURL.Text;
				Global.Settings.MailCheckInterval = nMailCheckInterval;

				// For other admins the credential fields are hidden, so the reloaded credentials
				// are saved unchanged.
				if(HelperClasses.UserHelper.CurrentAgent != null && HelperClasses.UserHelper.CurrentAgent.IsPrimaryAdmin == true)
				{
					Global.Settings.AdminUserName = this.txtSysAdminUsername.Text;
					Global.Settings.AdminPassword = this.txtSysAdminPassword.Text;
				}
				Global.Settings.DB_CompanyName = txtCompanyName.Text.Trim();
				// Not checked with the other integers. A bad value throws here, before either
				// Save, and reports the generic save failure.
				Global.Settings.DB_MaxRawContentSizeKB = int.Parse(this.MaxRawContentSizeKB.Text);

				// bool.ToString writes "True" or "False". That is why loading compares the
				// lowercased text.
				Global.Settings.DB_AutoResp_ViewOnline_Enabled = this.chkViewOnlineEnabled.Checked.ToString();
				Global.Settings.DB_AutoResp_ViewOnline_Text = this.txtViewOnlineText.Text;

				Global.Settings.DB_AutoDelete_Enabled = chkEnableAutoDelete.Checked.ToString();
				// Months are stored as 30-day blocks: 12 months saves 360 days, which loads back
				// as 360 / 30 = 12.
				int AutoDeleteDays = AutoDeleteMonths * 30;
				Global.Settings.DB_AutoDelete_Expiration_Days = AutoDeleteDays.ToString();
				// Stored as an exclude flag, so it is inverted: "include" checked saves "False".
				Global.Settings.DB_AutoDelete_ExcludeTixWithResolutions = (chkIncludeResolvedTickets.Checked == false).ToString();

				// Text Encoding
				Global.Settings.DB_TextEncoding = this.TextEncodingDropDown.SelectedValue;

				// Compose Mode Setting
				Global.Settings.DB_ComposeMode = this.ComposeMethodDropDown.SelectedValue;
				Global.Settings.DB_QuickLinks = QuickLinksBox.Text.Trim();
				Global.Settings.DB_EnableIssueClassifications = this.WebIssueClassificationsCheckbox.Checked;

				// The file is written first. If the database save throws, the file has already
				// been written.
				Global.Settings.Save(HelperClasses.Settings.SettingsLocation.File);
				Global.Settings.Save(HelperClasses.Settings.SettingsLocation.Database);

				this.ResultSuccess = PageString("SettingsSaved");
			}
			catch(Exception ex)
			{
				HelperClasses.ProblemHandler.ReportProblem(ex, "Failed to save global settings", true, true);
				this.ResultFailure = PageString("FailedToSave");
			}
		}
		#endregion events
	}
}
