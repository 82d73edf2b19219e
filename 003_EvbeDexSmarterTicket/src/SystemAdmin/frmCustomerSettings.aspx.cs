/*
 * Admin page that edits the web support header and news texts plus two ticket submission options
 * held in database settings. On the first request it chooses rich or plain text editors by browser
 * capability and fills both pairs from the settings. On save it reloads the settings from the
 * database, copies values from whichever editor pair was shown, writes them back and reports
 * success or failure.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using FreeTextBoxControls;
using FreeTextBoxControls.Support;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmCustomerSettings.
	/// </summary>
	public class frmCustomerSettings : HelperClasses.CustomPage
	{
		#region Variables
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected System.Web.UI.WebControls.TextBox txtHeaderBodyPlain;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.Web.Controls.AutoLabel SupportHeaderLabel;
		protected EvbeDex.Web.Controls.AutoLabel SupportNewsLabel;
		protected FreeTextBoxControls.FreeTextBox txtHeaderBody;
		protected FreeTextBoxControls.FreeTextBox txtNewsBody;
		protected EvbeDex.Web.Controls.AutoLabel SettingsLabel;
		protected EvbeDex.Web.Controls.AutoLabel CaptchaLabel;
		protected EvbeDex.Web.Controls.AutoCheckbox chkSubmitTicketsRequireCaptcha;
		protected EvbeDex.Web.Controls.AutoLabel AttachmentsLabel;
		protected EvbeDex.Web.Controls.AutoCheckbox chkSubmitTicketsAllowAttachments;
		protected System.Web.UI.WebControls.TextBox txtNewsBodyPlain;
		#endregion
	
		/// <summary>
		/// Sets base page options before any page events run, restricting the page to
		/// administrators and choosing the standard skin part.
		/// </summary>
		public frmCustomerSettings()
		{
			AdminOnly = true;
			SkinPart = "Standard";
		}
		
		#region Event Handlers

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Filled only on the first request: on a postback the controls carry the submitted
			// values, and reloading here would overwrite the admin's edits before SaveButton_Click
			// reads them.
			if(!IsPostBack)
			{
				SetupComposeArea();
				LoadSettings();
			}
		}

		///<summary>Setup the Free Text Box control with the users preferences</summary>
		private void SetupComposeArea()
		{
			// Exactly one editor pair is made visible; the same browser test in SaveButton_Click
			// decides which pair is read back.
			if(BrowserInfo.GetBrowserInfo(HttpContext.Current).IsRichCapable)
			{
				HelperClasses.FreeTextBoxHelper.Setup(txtHeaderBody);
				// Set number of rows for internet explorer to use
				txtHeaderBody.DownLevelCols = 80;
				txtHeaderBody.DownLevelRows = 14;
				txtHeaderBody.Visible = true;
				txtHeaderBodyPlain.Visible = false;
				
				HelperClasses.FreeTextBoxHelper.Setup(txtNewsBody);
				// Set number of rows for internet explorer to use
				txtNewsBody.DownLevelCols = 80;
				txtNewsBody.DownLevelRows = 14;
				txtNewsBody.Visible = true;
				txtNewsBodyPlain.Visible = false;
			}
			else
			{
				txtHeaderBody.Visible = false;
				txtNewsBody.Visible = false;
				txtHeaderBodyPlain.Visible = true;
				txtNewsBodyPlain.Visible = true;
			}
		}

		///<summary>Loads the text of the header and news from the settings</summary>
		private void LoadSettings()
		{
			// Both the rich and plain editors receive the same stored text, so whichever pair is
			// visible shows the current value.
			txtHeaderBody.Text = Global.Settings.DB_WebSupportHeader;
			txtNewsBody.Text = Global.Settings.DB_WebSupportNews;
			txtHeaderBodyPlain.Text = Global.Settings.DB_WebSupportHeader;
			txtNewsBodyPlain.Text = Global.Settings.DB_WebSupportNews;

			chkSubmitTicketsRequireCaptcha.Checked = Global.Settings.DB_SubmitTickets_RequireCaptcha;
			chkSubmitTicketsAllowAttachments.Checked = Global.Settings.DB_SubmitTickets_AllowAttachments;
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.SaveButton.Click += new EventHandler(SaveButton_Click);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Reloads from the database first so the save below writes the four fields set
				// here over freshly stored values, not over an older in-memory copy.
				Global.Settings.Load(HelperClasses.Settings.SettingsLocation.Database);

				// Save the new settings
				if(BrowserInfo.GetBrowserInfo(HttpContext.Current).IsRichCapable)
				{
					Global.Settings.DB_WebSupportHeader = txtHeaderBody.Text;
					Global.Settings.DB_WebSupportNews = txtNewsBody.Text;
				}
				else
				{
					Global.Settings.DB_WebSupportHeader = txtHeaderBodyPlain.Text;
					Global.Settings.DB_WebSupportNews = txtNewsBodyPlain.Text;
				}

				Global.Settings.DB_SubmitTickets_RequireCaptcha = chkSubmitTicketsRequireCaptcha.Checked;
				Global.Settings.DB_SubmitTickets_AllowAttachments = chkSubmitTicketsAllowAttachments.Checked;
				
				Global.Settings.Save(HelperClasses.Settings.SettingsLocation.Database);

				ResultSuccess = PageString("SettingsSaved");
			}
			catch
			{
				// Any exception from loading, assigning or saving is swallowed and only the
				// failure message is shown.
				ResultFailure = PageString("FailedToSave");
			}
		}

		#endregion
	}
}
