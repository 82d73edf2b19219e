/*
 * Admin-only page that collects a new archive's name, end date, verification mode and optional
 * waiting-ticket dates, checks them, and passes them as an ArchivingCriteria to the shared
 * CreateArchiveThread singleton. While that thread reports Running, both the page load and the
 * Create click send the admin to frmArchives.aspx instead of showing the form. CreateButton_Click
 * calls StartCreatingArchive, which throws an Exception carrying a localized message at the first
 * bad input. The click handler shows that message as the page's failure text rather than
 * redirecting. The waiting-ticket date fields sit in a panel that starts hidden and is toggled by
 * the include-waiting-tickets checkbox.
 */
namespace EvbeDex.SmarterTicket.SystemAdmin
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.IO;

	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.HelperClasses.Archiving;
	using EvbeDex.Web;
	using EvbeDex.Web.Controls;


	/// <summary>
	/// Summary description for frmNewArchive.
	/// </summary>
	public class frmNewArchive : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;
		protected System.Web.UI.WebControls.TextBox NewFrontLineGroup;
		protected EvbeDex.Web.Controls.AutoCheckbox chkImportPop;
		protected System.Web.UI.WebControls.TextBox txtEmailAddress;
		protected System.Web.UI.WebControls.TextBox txtEmailUsername;
		protected System.Web.UI.WebControls.TextBox txtEmailPassword;
		protected EvbeDex.Web.Controls.AutoCheckbox chkSmtpAuth;
		protected EvbeDex.Web.Controls.AutoCheckbox EnableAutoResponder;
		protected System.Web.UI.WebControls.TextBox txtAutoRespTime;
		protected FreeTextBoxControls.FreeTextBox txtAutoResponse;
		protected System.Web.UI.WebControls.TextBox txtAutoResponsePlain;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFrontLine;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
		protected EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator2;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton TestPOPButton;
		protected EvbeDex.Web.Controls.AutoLabel DepartmentSettingsLabel;
		protected EvbeDex.Web.Controls.AutoLabel FrontLineGroupNameLabel;
		protected EvbeDex.Web.Controls.AutoLabel FrontLineGroupNameExLabel;
		protected EvbeDex.Web.Controls.AutoLabel EmailSettingsLabel;
		protected EvbeDex.Web.Controls.AutoLabel PopImportingLabel;
		protected EvbeDex.Web.Controls.AutoLabel EmailAddressLabel;
		protected EvbeDex.Web.Controls.AutoLabel EmailAddressExLabel;
		protected EvbeDex.Web.Controls.AutoLabel POPSMTPServerLabel;
		protected EvbeDex.Web.Controls.AutoLabel POPServerExLabel;
		protected EvbeDex.Web.Controls.AutoLabel EmailUsernameLabel;
		protected EvbeDex.Web.Controls.AutoLabel EmailPasswordLabel;
		protected EvbeDex.Web.Controls.AutoLabel SMTPAuthenticationLabel;
		protected EvbeDex.Web.Controls.AutoLabel AutoResponderLabel;
		protected EvbeDex.Web.Controls.AutoLabel AutoResponderLabel2;
		protected EvbeDex.Web.Controls.AutoLabel ResponseTimeWindowLabel;
		protected EvbeDex.Web.Controls.AutoLabel ResponseTimeHoursLabel;
		protected EvbeDex.Web.Controls.AutoLabel AutoResponderMessageLabel;
		protected EvbeDex.Web.Controls.AutoLabel POPServerLabel;
		protected System.Web.UI.WebControls.TextBox txtPOPServer;
		protected EvbeDex.Web.Controls.AutoLabel SMTPServerLabel;
		protected System.Web.UI.WebControls.TextBox txtSMTPServer;
		protected EvbeDex.Web.Controls.AutoLabel SMTPServerExLabel;
		protected EvbeDex.Web.Controls.AutoLabel EmailAddressFriendlyName;
		protected System.Web.UI.WebControls.TextBox txtEmailAddressFriendlyName;
		protected EvbeDex.Web.Controls.AutoLabel NewArchiveProperties;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar PopupCalendar1;
		protected EvbeDex.Web.Controls.AutoLabel ArchiveDefaultNameWarningLabel;
		protected EvbeDex.Web.Controls.AutoCheckbox chkDeleteOnSuccess;
		protected EvbeDex.Web.Controls.AutoLabel NewArchiveNameLabel;
		protected EvbeDex.Web.Controls.AutoLabel NewArchiveDateToLabel;
		protected EvbeDex.Web.Controls.AutoCheckbox AutoCheckBox1;
		protected System.Web.UI.WebControls.TextBox txtNewArchiveName;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar cdNewArchiveEnd;
		protected System.Web.UI.WebControls.Panel NewArchivePanel;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CreateButton;
		protected System.Web.UI.WebControls.RadioButton RadioButton1;
		protected EvbeDex.Web.Controls.AutoLabel ArchiveVerificationLabel;
		protected System.Web.UI.WebControls.DropDownList ddArchiveVerification;
		protected EvbeDex.Web.Controls.AutoLabel DeleteArchivedTicketsQuestionLabel;
		protected EvbeDex.Web.Controls.AutoCheckbox chkIncludeWaitingTickets;
		protected EvbeDex.Web.Controls.AutoLabel WaitingTicketsOpenedBeforeDateLabel;
		protected EvbeDex.Web.Controls.AutoLabel WaitingTickets;
		protected EvbeDex.Web.Controls.AutoLabel WaitingTicketsOpenDateLabel;
		protected EvbeDex.Web.Controls.AutoLabel WaitingTicketsWithoutActivityLabel;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar cdWaitingTicketsOpen;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar cdWaitingTicketsActivity;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFrontLineNew;
		protected System.Web.UI.WebControls.Panel pnlIncludeWaitingTickets;
		protected System.Web.UI.WebControls.Label lblAutoRespondInstructions;
		protected System.Web.UI.WebControls.Panel pnlPageForm;



		public frmNewArchive()
		{
			// The "Standard" skin is used, the page is limited to administrators, and no-cache
			// head items are added so a browser does not show a stale form.
			this.SkinPart = "Standard";
			this.AdminOnly = true;
			this.AddNoCacheHeadItems();
		}

		protected override void OnInit(EventArgs e)
		{
			// Event handlers must be wired before base.OnInit runs, so that the Load handler is in
			// place when the page raises its Load event.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.CreateButton.Click += new EventHandler(CreateButton_Click);
			this.chkIncludeWaitingTickets.CheckedChanged += new EventHandler(this.chkIncludeWaitingTickets_CheckedChanged);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new EventHandler(Page_Load);
		}

		private void Page_Load(System.Object sender, EventArgs e)
		{
			this.SmartNavigation = true;
			// Response.Redirect with endResponse true ends the request here, so the form is never
			// rendered while an archive is being built.
			if (CreateArchiveThread.Instance.Running)
				this.RedirectToManageArchivesPage();

			if(!this.IsPostBack)
			{
				PopulateArchiveVerificationDropdown();
				// The waiting-ticket inputs start hidden and only appear after the checkbox
				// handler makes the panel visible.
				this.pnlIncludeWaitingTickets.Visible = false;
			}
		}

		/// <summary>
		/// Maps the thread state to one number: -1 if the thread recorded an error (this check
		/// comes first, so an error outranks Running), the thread's PercentageDone while it runs,
		/// and 100 once it has stopped without error.
		/// </summary>
		private int GetArchivingProgress()
		{
			if(CreateArchiveThread.Instance.Error != null)
				return -1;

			if(CreateArchiveThread.Instance.Running)
				return CreateArchiveThread.Instance.PercentageDone;
			else
				return 100;
		}
	
		/// <summary>
		/// Each check throws on failure, so nothing is handed to the archive thread unless every
		/// input has parsed and validated.
		/// </summary>
		private void StartCreatingArchive()
		{
			string sName = this.txtNewArchiveName.Text.Trim();

			//Check to see if the name is valid
			if(sName.Length == 0)
				throw new Exception(PageString("ArchiveNameInvalidError"));

			// Some common invalid chracters that may not be filtered normally
			if (sName.IndexOf(@"\") >= 0 || sName.IndexOf(@"/") >= 0)
				throw new Exception(string.Format(PageString("InvalidArchiveName"), sName));

			// Check to see if there is an already existing archive with the same 
			// name.
			string[] sArchives = Directory.GetDirectories(WebPath.PhysicalArchivesPath);

			// Archive names are folder names under the archives path; the comparison ignores case,
			// so "Q1" is rejected when a folder "q1" already exists.
			foreach(string s in sArchives)
			{
				if(string.Compare(new DirectoryInfo(s).Name, sName, true) == 0)
					throw new Exception(string.Format(PageString("ArchiveAlreadyExistsError"), sName));
			}

			// Get the ending date to archive through
			DateTime dtEnd;
			try
			{
				// DateTime.Parse follows the current culture, so a calendar value that does not
				// parse under it ends up as the end-date error.
				dtEnd = DateTime.Parse(this.cdNewArchiveEnd.DateValue);
			}
			catch
			{
				throw new Exception(PageString("ArchiveEndDateInvalidError"));
			}

			// Get whether to delete the archived tickets
			bool deleteOnSuccess = this.chkDeleteOnSuccess.Checked;

			// Get the archive verification type
			ArchivingCriteria.ArchiveVerification verificationType = ArchivingCriteria.ArchiveVerification.None;
			try
			{
				// The selected index is cast straight to the enum, so the item order built in
				// PopulateArchiveVerificationDropdown must match the enum's numeric values.
				verificationType = (ArchivingCriteria.ArchiveVerification)this.ddArchiveVerification.SelectedIndex;
			}
			catch
			{
				throw new Exception(PageString("ArchiveVerificationError"));
			}

			// Get whether to pay attention to the selections on "waiting tickets"
			bool includeWaitingTickets = this.chkIncludeWaitingTickets.Checked;

			// Get the waiting ticket open end date
			DateTime waitTicketsOpenEndDate = DateTime.MinValue;
			try
			{
				// The date is parsed only when waiting tickets are included; otherwise it stays
				// DateTime.MinValue and is not passed on.
				if (includeWaitingTickets)
					waitTicketsOpenEndDate = DateTime.Parse(this.cdWaitingTicketsOpen.DateValue);
			}
			catch
			{
				throw new Exception(PageString("WaitingTicketOpenDateError"));
			}

			// Get the waiting ticket ending activity date
			DateTime waitTicketsActivityEndDate = DateTime.MinValue;
			try
			{
				if (includeWaitingTickets)
					waitTicketsActivityEndDate = DateTime.Parse(this.cdWaitingTicketsActivity.DateValue);
			}
			catch
			{
				throw new Exception(PageString("WatingTicketActivityDateError"));
			}

			// Create the archiving criteria and setup the archiving thread
			ArchivingCriteria archCrit;
			// The criteria constructor takes the two waiting-ticket dates only when that option is
			// checked; otherwise the shorter overload is used.
			if (includeWaitingTickets)
				archCrit = new ArchivingCriteria(dtEnd, waitTicketsOpenEndDate, waitTicketsActivityEndDate, deleteOnSuccess, verificationType);
			else
				archCrit = new ArchivingCriteria(dtEnd, deleteOnSuccess, verificationType);

			// Instantiate must come before Start, because Start is called on the instance that
			// Instantiate has just set up, and Running on that instance is what Page_Load and
			// CreateButton_Click check.
			CreateArchiveThread.Instantiate(sName, archCrit);
			CreateArchiveThread.Instance.Start();
		}

		private void PopulateArchiveVerificationDropdown()
		{
			this.ddArchiveVerification.Items.Clear();
			// Item values 0 to 2 mirror the positions, and StartCreatingArchive reads
			// SelectedIndex rather than the value.
			this.ddArchiveVerification.Items.Add(new ListItem(PageString("ArchiveVerificationOption_None"), "0"));
			this.ddArchiveVerification.Items.Add(new ListItem(PageString("ArchiveVerificationOption_OpenOnly"), "1"));
			this.ddArchiveVerification.Items.Add(new ListItem(PageString("ArchiveVerificationOption_AlsoOpenTickets"), "2"));
			// Index 0 makes the "None" option the default.
			this.ddArchiveVerification.SelectedIndex = 0;
		}

		private void chkIncludeWaitingTickets_CheckedChanged(object sender, EventArgs e)
		{
			// The panel's visibility follows the checkbox, and StartCreatingArchive reads the
			// waiting-ticket dates only when the box is checked.
			if (((AutoCheckbox)sender).Checked == true)
			{
				this.pnlIncludeWaitingTickets.Visible = true;
			}
			else
			{
				this.pnlIncludeWaitingTickets.Visible = false;
			}
		}

		private void CreateButton_Click(object sender, EventArgs e)
		{
			// Another archive started between page load and this click, so the admin is sent to
			// the archive list instead.
			if (CreateArchiveThread.Instance.Running)
			{
				this.RedirectToManageArchivesPage();
				return;
			}

			try
			{
				this.StartCreatingArchive();
				this.RedirectToManageArchivesPage();
			}
			catch(Exception ex)
			{
				// The localized "InvalidInput" prefix and the message thrown by
				// StartCreatingArchive are joined with an HTML line break in the failure text.
				ResultFailure = PageString("InvalidInput") + @"<br/>" + ex.Message;
			}
		}
	    
		private void RedirectToManageArchivesPage()
		{
			Response.Redirect("frmArchives.aspx", true);
		}
	}
}
