/*
 * Edits two sets of outgoing mail settings held in Global.Settings: the administrator SMTP account
 * with its error-report level, and the DB_Alert_ account used for alerts. The first request fills
 * the form from Global.Settings. If reading throws, it reports the problem and hides Save. Save
 * checks that each account with authentication ticked has a nonblank username and password. It
 * then reloads settings from file and database, overwrites only the fields on this form, and saves
 * back to both places.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Utility;
using EvbeDex.SmarterTicket;

namespace EvbeDex.EvreRa.SystemAdmin
{
	/// <summary>
	/// Summary description for Page.
	/// </summary>
	public class frmEmailSettings : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		#region Server Control Declarations

		protected System.Web.UI.WebControls.Label lblAltMenu;

		protected System.Web.UI.WebControls.TextBox	AdminSmtpServer;
		protected System.Web.UI.WebControls.TextBox	AdminEmailAddress;
		protected EvbeDex.Web.Controls.AutoCheckbox AdminUseAuth;
		protected System.Web.UI.WebControls.TextBox	AdminUsername;
		protected System.Web.UI.WebControls.TextBox	AdminPassword;
		
		protected System.Web.UI.WebControls.TextBox AlertSMTPServer;
		protected System.Web.UI.WebControls.TextBox AlertFromAddress;
		protected System.Web.UI.WebControls.TextBox AlertFromName;
		protected EvbeDex.Web.Controls.AutoCheckbox AlertUseAuth;
		protected System.Web.UI.WebControls.TextBox AlertUsername;
		protected System.Web.UI.WebControls.TextBox AlertPassword;

		protected System.Web.UI.HtmlControls.HtmlTableRow SettingsButtonRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow SettingsRow;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.Web.Controls.AutoLabel AdminEmailAccountLabel;
		protected EvbeDex.Web.Controls.AutoLabel AdminNoteLabel;
		protected EvbeDex.Web.Controls.AutoLabel ErrorReportingLabel;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel4;
		protected EvbeDex.Web.Controls.AutoLabel AlertsEmailLabel;
		protected EvbeDex.Web.Controls.AutoLabel AlertsNoteLabel;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel5;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel7;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel8;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel9;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel10;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel11;
		protected System.Web.UI.WebControls.DropDownList EmailErrorReporting;

		#endregion

		#region Main

		public frmEmailSettings()
		{
			AdminOnly = true;
			SkinPart = "Standard";
     		}

		#endregion

		#region Page Events

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				// Items are rebuilt on each first request with the fixed values "all" and
				// "errorsonly"; index 1 makes errors-only the selection until the stored value is
				// applied below.
				EmailErrorReporting.Items.Clear();
				EmailErrorReporting.Items.Add(new ListItem(PageString("ErrorReportingAll"), "all"));
				EmailErrorReporting.Items.Add(new ListItem(PageString("ErrorReportingErrorsOnly"), "errorsonly"));
				EmailErrorReporting.SelectedIndex = 1;
				// Pull records from database into global classes
				// Use try/catch to ensure that there was at least some successful data pull
				try
				{
					// Fields are read in order, so a throw partway through leaves the earlier
					// boxes filled and the later ones at their markup defaults.
					AlertSMTPServer.Text = Global.Settings.DB_Alert_SMTPServer;
					AlertFromAddress.Text = Global.Settings.DB_Alert_FromAddress;
					AlertFromName.Text = Global.Settings.DB_Alert_FromName;
					AlertUsername.Text = Global.Settings.DB_Alert_SmtpAuthUsername;
					AlertPassword.Text = Global.Settings.DB_Alert_SmtpAuthPassword;
					string alertUseAuth = Global.Settings.DB_Alert_SmtpAuthEnabled;
					// An empty stored flag means unchecked. Otherwise Convert.ToBoolean accepts
					// only "True" or "False" in any case, and anything else throws a
					// FormatException into the catch below.
					if(alertUseAuth.Length > 0)
						AlertUseAuth.Checked = System.Convert.ToBoolean(alertUseAuth);
					else
						AlertUseAuth.Checked = false;

					// Setting SelectedValue to a value that matches neither item throws, which
					// also lands in the catch.
					EmailErrorReporting.SelectedValue = Global.Settings.EmailErrorReporting;
					AdminSmtpServer.Text = Global.Settings.SmtpServer;
					AdminEmailAddress.Text = Global.Settings.AlertEmailAddress;		
					AdminUseAuth.Checked = Global.Settings.EnableSmtpAuth;
					AdminUsername.Text = Global.Settings.SmtpAuthUsername;
					AdminPassword.Text = Global.Settings.SmtpAuthPassword;

				}
				catch (Exception ex)
				{
					ProblemHandler.ReportProblem(ex, "Failed to load global settings", true, true);
					ResultFailure = PageString("ErrorFailedToLoad");
					// With Save hidden, a partly filled form cannot be posted back over the stored
					// settings.
					SaveButton.Visible = false;
				}
			}
		}

		#endregion

		#region Web Form Designer generated code

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.SaveButton.Click += new System.EventHandler (this.SaveButton_Click);
			this.Title = "<font color=red>[" + "$TITLE" + "]</font>";

			this.Load += new System.EventHandler (this.Page_Load);
		}

		#endregion

		#region Save Processing

		private void SaveButton_Click(object sender, System.EventArgs e)
		{

			// Trim makes a whitespace-only username or password count as blank. Both checks run
			// before any setting is touched, so a failure leaves Global.Settings unchanged.
			if(AdminUseAuth.Checked && (AdminUsername.Text.Trim().Length == 0 || AdminPassword.Text.Trim().Length == 0))
			{
				ResultFailure = PageString("ErrorSMTPUnfilledAdmin");
				return;
			}

			if(AlertUseAuth.Checked && (AlertUsername.Text.Trim().Length == 0 || AlertPassword.Text.Trim().Length == 0))
			{
				ResultFailure = PageString("ErrorSMTPUnfilledAlert");
				return;
			}

			try
			{
				// Both stores are reloaded first, so settings not on this form keep their current
				// stored values when everything is saved below.
				Global.Settings.Load(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.File);
				Global.Settings.Load(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.Database);
				Global.Settings.EmailErrorReporting = EmailErrorReporting.SelectedValue;
				Global.Settings.SmtpServer = AdminSmtpServer.Text;
				Global.Settings.AlertEmailAddress = AdminEmailAddress.Text;
				Global.Settings.EnableSmtpAuth = AdminUseAuth.Checked;
				Global.Settings.SmtpAuthUsername = AdminUsername.Text;
				Global.Settings.SmtpAuthPassword = AdminPassword.Text;

				// Alert fields are trimmed before storing, while the administrator fields above
				// are stored exactly as typed.
				Global.Settings.DB_Alert_SMTPServer = AlertSMTPServer.Text.Trim();
				Global.Settings.DB_Alert_FromAddress = AlertFromAddress.Text.Trim();
				Global.Settings.DB_Alert_FromName = AlertFromName.Text.Trim();
				// Stored as the text of the bool ("True" or "False"), which Page_Load reads back
				// with Convert.ToBoolean.
				Global.Settings.DB_Alert_SmtpAuthEnabled = AlertUseAuth.Checked.ToString();
				Global.Settings.DB_Alert_SmtpAuthUsername = AlertUsername.Text.Trim();
				Global.Settings.DB_Alert_SmtpAuthPassword = AlertPassword.Text.Trim();

				// The file is saved before the database. If the database save throws, the file
				// keeps the new values and the catch reports failure.
				Global.Settings.Save(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.File);
				Global.Settings.Save(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.Database);

				ResultSuccess = PageString("SavedSettings");
			}
			catch (Exception ex)
			{
				ProblemHandler.ReportProblem(ex, "Failed to save global settings", true, true);
				ResultFailure = PageString("ErrorFailedToSave");
			}
		}

		#endregion

	}
}
