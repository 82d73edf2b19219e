/*
 * Shows and saves the knowledge-base settings held in Global.Settings: whether the public and
 * private knowledge bases are enabled, and the maximum counts of recently edited items, popular
 * items per category and search results. The constructor restricts the page to administrators.
 * Page_Load copies the settings into the form on the first request. SaveButton_Click validates the
 * three counts, reloads the settings from the database, writes the form values over them and saves
 * them back.
 */
namespace EvbeDex.SmarterTicket
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Printing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Security;
	using EvbeDex.SmarterTicket.HelperClasses;

	/// <summary>
	/// Summary description for frmKBOptions.
	/// </summary>
	public class frmKBOptions : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.Web.Controls.AutoLabel NumberOfSearchResultsLabel;
		protected EvbeDex.Web.Controls.AutoLabel NumberOfRecentlyEditedLabel;
		protected System.Web.UI.WebControls.TextBox txtNumRecentlyEdited;
		protected EvbeDex.Web.Controls.AutoLabel NumberOfPopularPerCategoryLabel;
		protected System.Web.UI.WebControls.TextBox txtNumPopularPerCategory;
		protected EvbeDex.Web.Controls.AutoCheckbox chkEnablePublicKB;
		protected EvbeDex.Web.Controls.AutoCheckbox chkEnablePrivateKB;
		protected EvbeDex.Web.Controls.AutoLabel KBEnabling;
		protected System.Web.UI.WebControls.TextBox txtNumSearchResults;

		public frmKBOptions()
		{
			AdminOnly = true;
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!this.IsPostBack)
			{
				try
				{
					this.txtNumRecentlyEdited.Text = Global.Settings.DB_KBMaxRecentlyChanged.ToString();
					this.txtNumPopularPerCategory.Text = Global.Settings.DB_KBMaxPopularItems.ToString();
					this.txtNumSearchResults.Text = Global.Settings.DB_KBMaxSearchResults.ToString();
					this.chkEnablePublicKB.Checked = Global.Settings.DB_KBEnabledPublic;
					this.chkEnablePrivateKB.Checked = Global.Settings.DB_KBEnabledPrivate;
				}
				catch(Exception ex)
				{
					ProblemHandler.ReportProblem(ex, "Failed to load global settings", true, true);
					ResultFailure = PageString("FailedToLoad");
					// Hiding Save after a failed load keeps the form's empty values from being
					// written over the stored settings.
					SaveButton.Visible = false;
				}
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			SaveButton.Click += new System.EventHandler(SaveButton_Click);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Each count must parse and be at least 1. Inputs such as "0", "-5" or "abc" all
				// end in the same ErrorIntegersOnly message, because the OutOfRange exceptions are
				// caught together with the parse errors.
				int temp = 0;
				temp = Convert.ToInt32(txtNumRecentlyEdited.Text);
				if(temp < 1) throw new Exception("OutOfRange");
				temp = Convert.ToInt32(txtNumPopularPerCategory.Text);
				if(temp < 1) throw new Exception("OutOfRange");
				temp = Convert.ToInt32(txtNumSearchResults.Text);
				if(temp < 1) throw new Exception("OutOfRange");
			}
			catch
			{
				ResultFailure = PageString("ErrorIntegersOnly");
				return;
			}

			try
			{
				// Reloading from the database first makes the object being saved start from the
				// stored values, not from whatever the in-memory settings held.
				Global.Settings.Load(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.Database);
				Global.Settings.DB_KBEnabledPublic = chkEnablePublicKB.Checked;
				Global.Settings.DB_KBEnabledPrivate = chkEnablePrivateKB.Checked;
				// These parses cannot fail here, since the same text already passed
				// Convert.ToInt32 above.
				Global.Settings.DB_KBMaxSearchResults = int.Parse(txtNumSearchResults.Text);
				Global.Settings.DB_KBMaxRecentlyChanged = int.Parse(txtNumRecentlyEdited.Text);
				Global.Settings.DB_KBMaxPopularItems = int.Parse(txtNumPopularPerCategory.Text);
				Global.Settings.Save(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.Database);
				ResultSuccess = PageString("SettingsSaved");
			}
			catch(Exception ex)
			{
				// The exception goes to ProblemHandler, and the page shows only a generic message.
				ProblemHandler.ReportProblem(ex, "Failed to save global settings", true, true);
				ResultFailure = PageString("FailedToSave");
			}
		}
	}
}
