/*
 * Edits or creates one help-desk department: the department's id comes from the "deptid" query
 * string, where a missing or empty value means a new department. Page_Load fills the form once
 * from a loaded Data.Department through the Department setter, and the Save click builds a
 * department back from the form through the Department getter, after a series of validation
 * checks. The AddMode flag is stored as the visibility of the two front-line rows, so it chooses
 * which row is shown and which title is used. The auto-response editor (rich or plain) is picked
 * on every request from Global.Settings.UseNiceBox, and the spell checker is pointed at whichever
 * editor is visible.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Com.Keyoti.RapidSpell;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmDepartment.
	/// </summary>
	public class frmDepartment : HelperClasses.CustomPage
	{
		protected Web.Controls.CustomPageTitle Custompagetitle1;
		protected UserControls.SkinTextImageButton SaveTextImageButton;
        protected RapidSpellWebLauncher RapidSpellWebLauncher2;
		protected System.Web.UI.WebControls.TextBox txtDepartmentName;
		protected System.Web.UI.WebControls.DropDownList lstFrontLineGroup;
		protected System.Web.UI.WebControls.TextBox NewFrontLineGroup;
		protected Web.Controls.AutoCheckbox chkImportPop;
		protected Web.Controls.AutoCheckbox chkVisibleInCustDropDown;
		protected System.Web.UI.WebControls.TextBox txtEmailAddress;
		protected System.Web.UI.WebControls.TextBox txtEmailUsername;
		protected System.Web.UI.WebControls.TextBox txtEmailPassword;
		protected Web.Controls.AutoCheckbox chkSmtpAuth;
		protected Web.Controls.AutoCheckbox EnableAutoResponder;
		protected System.Web.UI.WebControls.TextBox txtAutoRespTime;
		protected FreeTextBoxControls.FreeTextBox txtAutoResponse;
		protected System.Web.UI.WebControls.TextBox txtAutoResponsePlain;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFrontLine;
        protected UserControls.SkinTextImageButton CancelButton;
		protected UserControls.IconBarSeparator IconBarSeparator1;
		protected UserControls.SkinImage SkinImage1;
		protected Web.Controls.GlobalizedLabel Globalizedlabel6;
        protected UserControls.IconBarSeparator Iconbarseparator2;
		protected UserControls.SkinTextImageButton TestPOPButton;
		protected Web.Controls.AutoLabel DepartmentSettingsLabel;
		protected Web.Controls.AutoLabel DepartmentNameLabel;
		protected Web.Controls.AutoLabel FrontLineGroupLabel;
		protected Web.Controls.AutoLabel FrontLineGroupNameLabel;
		protected Web.Controls.AutoLabel FrontLineGroupNameExLabel;
		protected Web.Controls.AutoLabel WebTicketsLabel;
		protected Web.Controls.AutoLabel EmailSettingsLabel;
		protected Web.Controls.AutoLabel PopImportingLabel;
		protected Web.Controls.AutoLabel EmailAddressLabel;
		protected Web.Controls.AutoLabel EmailAddressExLabel;
		protected Web.Controls.AutoLabel POPSMTPServerLabel;
		protected Web.Controls.AutoLabel POPServerExLabel;
		protected Web.Controls.AutoLabel EmailUsernameLabel;
		protected Web.Controls.AutoLabel EmailPasswordLabel;
		protected Web.Controls.AutoLabel SMTPAuthenticationLabel;
		protected Web.Controls.AutoLabel AutoResponderLabel;
		protected Web.Controls.AutoLabel AutoResponderLabel2;
		protected Web.Controls.AutoLabel ResponseTimeWindowLabel;
		protected Web.Controls.AutoLabel ResponseTimeHoursLabel;
		protected Web.Controls.AutoLabel AutoResponderMessageLabel;
		protected Web.Controls.AutoLabel POPServerLabel;
		protected System.Web.UI.WebControls.TextBox txtPOPServer;
		protected Web.Controls.AutoLabel SMTPServerLabel;
		protected System.Web.UI.WebControls.TextBox txtSMTPServer;
		protected Web.Controls.AutoLabel SMTPServerExLabel;
		protected Web.Controls.AutoLabel EmailAddressFriendlyName;
		protected System.Web.UI.WebControls.TextBox txtEmailAddressFriendlyName;
		protected Web.Controls.AutoLabel PopAllowNewTickets;
		protected Web.Controls.AutoCheckbox chkAllowNewPopTickets;
		protected System.Web.UI.HtmlControls.HtmlTableRow PopAllowNewTicketsRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFrontLineNew;


		#region Private Properties

		/// <summary>
		/// Id of the department being edited, read fresh from the query string on each access; 0
		/// means add mode. A non-numeric value makes int.Parse throw.
		/// </summary>
		private int DeptID
		{
			get
			{
				if (Request.QueryString["deptid"] == null || Request.QueryString["deptid"] == "") { return 0; }
				return int.Parse(Request.QueryString["deptid"]);
			}
		}

		#endregion




		public frmDepartment()
		{
			// Sets the inherited page options before any page event runs.
			SkinPart = "Standard";
			AdminOnly = true;
		}
		/// <summary>
		/// Page Load event.
		/// </summary>
		/// <param name="sender">Object sending Event.</param>
		/// <param name="e">Arguments sent with Event.</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
            // The row holding the "allow new POP tickets" checkbox is shown on every request, in
            // both add and edit mode.
            PopAllowNewTicketsRow.Visible = true;
			
			//Set up Spell-Check
            RapidSpellWebLauncher2.LicenseKey = "YOUR-RAPIDSPELL-LICENSE-KEY";
			HelperClasses.SpellCheckHelper.SetupDictionaryControl(RapidSpellWebLauncher2);
			
			// Runs before the IsPostBack check, so the visible editor and the spell checker's
			// target stay in step on postbacks as well as on the first load.
			SetupComposeArea();
			
			if (!IsPostBack)
			{
				// The defaults go in first; in edit mode the Department setter below overwrites
				// them with the stored message.
				InitTextBoxes();				
				if ((UserHelper.CurrentAgent != null) && (UserHelper.CurrentAgent.AgentID != 0))
                {
					string FormatLineBreaks;
					// The agent's own line-break setting chooses the rich editor's break mode:
					// only the exact value "paragraph" gives Paragraph, and any other value,
					// including empty, gives LineBreak.
					FormatLineBreaks = AgentSetting.GetSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode);
					
					if (FormatLineBreaks == "paragraph")
					{
						txtAutoResponse.BreakMode = FreeTextBoxControls.BreakMode.Paragraph;
					}
					else
					{
						txtAutoResponse.BreakMode = FreeTextBoxControls.BreakMode.LineBreak;
					}
				}
				
				if (DeptID != 0)
				{
					// The group list must be filled before the Department setter runs, or the
					// setter's SelectedValue has no matching item to select. In add mode the list
					// stays empty.
					PopulateGroups();
					Data.Department dep = new Data.Department();
					dep.Load(DeptID);
					
					Department  = dep;
					
					// Setting AddMode also shows the existing-group row and sets the edit title.
					AddMode = false;
				}
				else
				{
					AddMode = true;
				}
			}
		}	
											
		/// <summary>
		/// Sets up the compose area for either non-NiceBox or nice box
		/// </summary>
		private void SetupComposeArea()
		{
			if (Global.Settings.UseNiceBox == true)
			{
				// Rich-editor branch: the spell checker reads the FreeTextBox through generic
				// JavaScript and skips markup (IgnoreXML). The plain branch targets the text area
				// and checks all of its text.
				HelperClasses.FreeTextBoxHelper.Setup(txtAutoResponse);
				
				txtAutoResponse.DownLevelCols = 80;
				txtAutoResponse.DownLevelRows = 14;
				
				txtAutoResponse.Visible = true;
				txtAutoResponsePlain.Visible = false;		
				
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtAutoResponse";
                RapidSpellWebLauncher2.TextComponentInterface = TextComponentInterfaceType.Javascript_Generic;
				RapidSpellWebLauncher2.IgnoreXML = true;
			}
			else
			{
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtAutoResponsePlain";
				RapidSpellWebLauncher2.TextComponentInterface = TextComponentInterfaceType.Javascript_TextArea;
				RapidSpellWebLauncher2.IgnoreXML = false;
				
				txtAutoResponse.Visible = false;
				txtAutoResponsePlain.Visible = true;	
			}
		}
				
		/// <summary>
		/// Initializes the text boxes.
		/// </summary>
		private void InitTextBoxes()
		{
			 //Default Auto-Responder Text --------
			
			txtAutoResponse.Text  = "Thank you for submitting a ticket to support." 
				+ "<br>\r\n<br>"
				+ "\r\nYour ticket number is [#TICKETNUMBER#]." 
				+ "<br>\r\n<br>"
				+ "\r\nPlease keep this ticket number for your records and include it in the subject (including brackets) of all future emails regarding this issue."
				+ "<br>\r\n<br>"
				+ "\r\nThank You,"
				+ "<br>\r\n"
				+ "Support Staff";
			
			// The plain box gets the same text, including the <br> tags. The [#TICKETNUMBER#]
			// token is passed through unchanged.
			txtAutoResponsePlain.Text = "Thank you for submitting a ticket to support." 
				+ "<br>\r\n<br>"
				+ "\r\nYour ticket number is [#TICKETNUMBER#]." 
				+ "<br>\r\n<br>"
				+ "\r\nPlease keep this ticket number for your records and include it in the subject (including brackets) of all future emails regarding this issue." 
				+ "<br>\r\n<br>"
				+ "\r\nThank You,"
				+ "<br>\r\n"
				+ "Support Staff";
		}
	
		/// <summary>
		/// True if in Add mode, false if in Edit mode.
		/// </summary>
		private bool AddMode
		{
			get
			{
				// Add mode is not kept in a field; it is read back from the new-group row's
				// visibility, so it depends on that row's state surviving to the postback.
				return trFrontLineNew.Visible;
			}
			set
			{
				// Exactly one of the two front-line rows is visible: the new-group text box in add
				// mode, or the existing-group list in edit mode.
				trFrontLineNew.Visible = value;
				trFrontLine.Visible = !value;
				if (value)
					Title = GetPageResourceString("TITLE");
				else
					Title = GetPageResourceString("TITLE_EDIT");
			}
		}
		
		/// <summary>
		/// Populates the Groups dropdown list.
		/// </summary>
		private void PopulateGroups()
		{
			lstFrontLineGroup.Items.Clear();
			// "None" with value "0" comes first, so a FrontLineGroupID of 0 selects it. The
			// department's own groups follow, with the group id as the value.
			lstFrontLineGroup.Items.Add(new ListItem("None", "0"));
			
			foreach (Data.AgentGroup agentGroup in Data.AgentGroup.GetByDepartment(DeptID))
				lstFrontLineGroup.Items.Add(new ListItem(agentGroup.GroupName, agentGroup.GroupID.ToString()));			
		}
		/// <summary>
		/// Web-ticket visibility is only allowed together with POP importing; for example, ticking
		/// the customer drop-down alone fails here with ErrorOnlyPOPCanBeInWebTicket.
		/// </summary>
		private bool CheckInput()
		{
			if (chkVisibleInCustDropDown.Checked && !chkImportPop.Checked)
			{
				ResultFailure = PageString("ErrorOnlyPOPCanBeInWebTicket");
				return false;
			}
			return true;
		}
				
		/// <summary>
		/// Makes the plain text box visible if the Nice Box is not visible.
		///  This is needed because the RapidSpell launcher code will
		///  not work with both dropdowns available (visible).
		/// </summary>
		private void frmAddEditDepartment_PreRender(object sender, System.EventArgs e)
		{
			txtAutoResponsePlain.Visible = !txtAutoResponse.Visible;
		}

		/// <summary>
		/// Gets or sets the current department.
		/// </summary>
		private Data.Department Department
		{
			get
			{
				// In edit mode the stored record is loaded first, so any fields this getter does
				// not set keep their saved values. Each read builds a new object.
				Data.Department department = new Data.Department();
				
				if (DeptID != 0)
				{
					department.Load(DeptID);
				}	
				
				department.DepartmentName = txtDepartmentName.Text;
                // The index is -1 when the list is empty, which is the add-mode case, and
                // FrontLineGroupID is then left as it is.
                if (lstFrontLineGroup.SelectedIndex != -1)
				{
					//Get the Front Line Group
					department.FrontLineGroupID = int.Parse(lstFrontLineGroup.SelectedValue);
				}
				
				// The POP-import checkbox is stored in VisibleToCustomers, and the customer
				// drop-down checkbox is stored in ShowInSubmitTicket.
				department.VisibleToCustomers = chkImportPop.Checked;
				department.ShowInSubmitTicket = chkVisibleInCustDropDown.Checked;

				department.EmailAddress = txtEmailAddress.Text;
				department.EmailFriendlyName = txtEmailAddressFriendlyName.Text;
				department.EmailPassword = txtEmailPassword.Text;
				department.EmailServer = txtPOPServer.Text;
				department.EmailSMTPServer = txtSMTPServer.Text;
				department.EmailUserName = txtEmailUsername.Text;
				department.AllowNewPopTickets = chkAllowNewPopTickets.Checked;
				
				if (Global.Settings.UseNiceBox == true)
				{
					department.AutoRespMessage = txtAutoResponse.Text;
				}
				else
				{
					department.AutoRespMessage = txtAutoResponsePlain.Text;
				}
				
				// The form takes hours and the record stores minutes: "2" becomes 120. The Save
				// handler has already replaced an empty box with "0", so this parse succeeds in
				// that path.
				department.AutoRespTime_min = (60 * int.Parse(txtAutoRespTime.Text));
				
				department.UseSmtpAuth = chkSmtpAuth.Checked;

				department.DontAutorespond = !EnableAutoResponder.Checked;
				
                return department;
			}

			set
			{
				// Fills the form from a department and converts stored values back to form units.
				txtDepartmentName.Text = value.DepartmentName;

				try
				{
					// If the stored group id has no matching item, the assignment throws and the
					// exception is swallowed, so the list keeps its current selection (usually
					// "None").
					lstFrontLineGroup.SelectedValue = value.FrontLineGroupID.ToString();
				}
				catch {}
				
				chkImportPop.Checked = value.VisibleToCustomers;
				chkVisibleInCustDropDown.Checked = value.ShowInSubmitTicket;
				txtEmailAddress.Text = value.EmailAddress;
				txtEmailAddressFriendlyName.Text = value.EmailFriendlyName;
				txtEmailPassword.Text = value.EmailPassword;
				txtPOPServer.Text = value.EmailServer;
				txtSMTPServer.Text = value.EmailSMTPServer;
				// An empty or whitespace-only SMTP server is shown as the POP server value, so a
				// department without its own SMTP host displays and saves the POP host.
				if (txtSMTPServer.Text.Trim().Length == 0)
					txtSMTPServer.Text = txtPOPServer.Text;
				txtEmailUsername.Text = value.EmailUserName;
				chkAllowNewPopTickets.Checked = value.AllowNewPopTickets;
				
				if (Global.Settings.UseNiceBox == true)
				{
					txtAutoResponse.Text = value.AutoRespMessage;
				}
				else
				{
					txtAutoResponsePlain.Text = value.AutoRespMessage;
				}
				
				// Integer division truncates: 150 minutes shows as "2" hours, so saving again
				// stores 120.
				txtAutoRespTime.Text = Convert.ToString(value.AutoRespTime_min / 60);
				chkSmtpAuth.Checked = value.UseSmtpAuth;

				// The checkbox means "enabled", while the record stores the opposite flag
				// DontAutorespond.
				EnableAutoResponder.Checked = !value.DontAutorespond;
			}
			
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first, so the Load and Click handlers are attached before
			// the base initialization continues.
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SaveTextImageButton.Click += new System.EventHandler(this.SaveTextImageButton_Click);
			this.TestPOPButton.Click += new System.EventHandler(this.TestPOPButton_Click);
			
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Handles savings or creating of a department depending
		/// on the AddMode.
		/// </summary>
		/// <param name="sender">Object sending Event.</param>
		/// <param name="e">Arguments sent with Event.</param>
		private void SaveTextImageButton_Click(object sender, System.EventArgs e)
		{
			// Checks run in order and stop at the first failure, each setting ResultFailure and
			// leaving the form as it is: web-ticket rule, department name, response window, then
			// POP fields and temp folder.
			if (!CheckInput())
				return;
                
            if (txtDepartmentName.Text.Trim() == "")
            {
                ResultFailure = PageString("ErrorEnterDepartment");
                return;
            }

			try     
			{
				if (txtAutoRespTime.Text.Trim() != "")
				{
					// The parse only validates the number; a non-numeric value throws into the
					// catch, which reports ErrorResponseTimeWindow.
					int s = int.Parse(txtAutoRespTime.Text.Trim());
				}
				else
				{
					// A blank window is written back as "0" so the Department getter's int.Parse
					// does not throw.
					txtAutoRespTime.Text = "0";
				}
			}
			catch 
			{
				ResultFailure = PageString("ErrorResponseTimeWindow");
				return;
			}
			
			if (chkImportPop.Checked == true)
			{
				// POP import needs all five mail fields to be non-blank after trimming.
				if (txtEmailAddress.Text.Trim() == "" || txtPOPServer.Text.Trim() == "" || txtSMTPServer.Text.Trim() == "" || txtEmailUsername.Text.Trim() == "" || txtEmailPassword.Text.Trim() == "")
				{
					ResultFailure = PageString("ErrorEnterEmailFields");
					return;
				}
				else if (NewFrontLineGroup.Visible == true && NewFrontLineGroup.Text.Trim() == "")
				{
					ResultFailure = PageString("ErrorEnterFrontLineGroup");
					return;
                }
                // POP import also requires Config\Temp to be readable and writable.
                if (!IsTempFolderWritable())
                {
                    ResultFailure = PageString("ErrorTempFolderNotWritable");
                    return;
                }
			}

			// Builds the record from the form, starting from the stored record when editing.
			Data.Department department = Department;
            department.Save();
            // The department is saved before the group is created, because the new group is linked
            // through department.DepartmentID read after that save. A second save then stores the
            // new group's id as the front-line group.
            if (AddMode && NewFrontLineGroup.Text.Trim().Length > 0)
            {
                Data.AgentGroup newGroup = new Data.AgentGroup();
                newGroup.GroupName = NewFrontLineGroup.Text.Trim();
                newGroup.DepartmentID = department.DepartmentID;
                newGroup.Save();

                department.FrontLineGroupID = newGroup.GroupID;
                department.Save();
            }
			// On success the browser goes back to the department list; failures above return
			// without redirecting.
			Response.Redirect("frmDepartments.aspx");
			
		}


		/// <summary>
		/// Tests the POP connection info.
		/// </summary>
		/// <param name="sender">Object sending Event.</param>
		/// <param name="e">Arguments sent with Event.</param>
		private void TestPOPButton_Click(object sender, System.EventArgs e)
		{
			// Tests the values currently typed in the form, not the saved department, and needs no
			// save first. The SMTP server is not part of this test.
			if (HelperClasses.MailHelper.TestPopConnection(txtEmailAddress.Text, txtPOPServer.Text, txtEmailUsername.Text, txtEmailPassword.Text))
			{
				ResultSuccess = PageString("ConnectionSucceeded");
			}
			else
			{
				ResultFailure = PageString("ConnectionFailed");
			}
		}

        /// <summary>
        /// Returns false if any of three steps throws: opening Config\Temp\AboutThisFolder.txt for
        /// reading, writing the test file (the false argument overwrites an existing one), or
        /// deleting it. Both try blocks always run, so an unreadable marker file still causes a
        /// write attempt.
        /// </summary>
        private bool IsTempFolderWritable()
        {
            string sFile;
            bool IsWriteable = true;
            try
            {
                sFile = WebPath.PhysicalAppPath + @"Config\Temp\AboutThisFolder.txt";
                StreamReader sr = new StreamReader(sFile);
                sr.Close();
            }
            catch (Exception)
            {
                IsWriteable = false;
            }

            try
            {
                sFile = WebPath.PhysicalAppPath + @"Config\Temp\TestFile-DeleteMe.txt";
                StreamWriter sw = new StreamWriter(sFile, false);
                sw.WriteLine("This is a test file.  Feel free to delete it.");
                sw.Close();
                try
                {
                    sFile = WebPath.PhysicalAppPath + @"Config\Temp\TestFile-DeleteMe.txt";
                    File.Delete(sFile);
                }
                catch (Exception)
                {
                    IsWriteable = false;
                }
            }
            catch (Exception)
            {
                IsWriteable = false;
            }

            return IsWriteable;
	}
	}
}
