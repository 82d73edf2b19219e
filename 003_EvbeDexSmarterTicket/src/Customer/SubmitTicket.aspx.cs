using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Web;
using System.IO;

namespace EvbeDex.SmarterTicket.Customer
{
	/// <summary>
	/// Public ticket form. Anonymous customers always auto-assign to a department; a signed-in
	/// agent can instead file the ticket into one of their own groups and take it.
	/// </summary>
	public class SubmitTicket : HelperClasses.CustomPage
	{
		protected TextBox EmailAddress;
		protected TextBox Subject;
		protected System.Web.UI.HtmlControls.HtmlTableRow ComposeButtonRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow ResultRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow ComposeRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow ResultButtonRow;
		protected Label TicketNumberLabel;
		protected RadioButton rbAutoAssign;
		protected DropDownList lstDepartments;
		protected RadioButton rbSendToMe;
		protected DropDownList lstGroups;
		protected System.Web.UI.HtmlControls.HtmlTableRow trManualAssign;
		protected Label lblMail;
		protected Label SendTicketToLabel;
		protected Label SubjectLabel;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected System.Web.UI.HtmlControls.HtmlTable MainTable;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackTextImageButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SendTextImageButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator2;
		protected EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;		
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		#region Control Declarations
		protected FreeTextBoxControls.FreeTextBox txtBody;
		protected System.Web.UI.WebControls.TextBox txtBodyPlain;
		protected System.Web.UI.WebControls.Label IssueTypeLabel;
		protected System.Web.UI.WebControls.DropDownList IssueType;
		protected System.Web.UI.HtmlControls.HtmlTableRow trIssueType;
		#endregion		
		
		#region Captcha Controls
		protected Label CaptchaLabel;
		protected HtmlCaptcha.CaptchaControl CaptchaControl1;
		protected System.Web.UI.HtmlControls.HtmlTableRow CaptchaRow;
		#endregion
		
		#region Attachment Controls
		protected EvbeDex.Web.Controls.AutoLabel AttachmentsLabel;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton UploadButton;
		protected Repeater rpAttachments;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdAtt;
		protected System.Web.UI.HtmlControls.HtmlInputFile fiUpload;
		protected ListBox lstUploaded;
		#endregion
		protected System.Web.UI.HtmlControls.HtmlTableRow AttachmentsRow;
		protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;

		public SubmitTicket()
		{
			SkinPart = "Standard";
			// Anonymous visitors reach this page, so CurrentAgent may be null and every agent-only
			// path has to allow for that.
			DontAuthenticate = true;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Setup FreeTextBox and SpellCheck --> This must be called in Page_Load event because it is a user control.
			HelperClasses.FreeTextBoxHelper.Setup(txtBody);
			HelperClasses.SpellCheckHelper.SetupDictionaryControl(RapidSpellWebLauncher2);

			// Set text
			SendTicketToLabel.Text = GetPageResourceString("SendTicketTo");
			rbAutoAssign.Text = GetPageResourceString("AutoAssignRadio");
			rbSendToMe.Text = GetPageResourceString("AssignToMeRadio");
			lblMail.Text = GetPageResourceString("YourEmailAddress");
			SubjectLabel.Text = GetPageResourceString("Subject");
            IssueTypeLabel.Text = PageString("IssueType");

			// Captcha
			CaptchaLabel.Text = PageString("CaptchaLabel");
			CaptchaControl1.Text = PageString("CaptchaDirections");

            if (!IsPostBack)
            {
				// Captcha
				CaptchaRow.Visible = Global.Settings.DB_SubmitTickets_RequireCaptcha;
				AttachmentsRow.Visible = Global.Settings.DB_SubmitTickets_AllowAttachments;

				// Start with an empty array so the Length check below works when classifications
				// are turned off.
				Data.IssueClass[] iss = new EvbeDex.SmarterTicket.Data.IssueClass[0];
				if (Global.Settings.DB_EnableIssueClassifications)
					iss = Data.IssueClass.GetAll();

				// Posting back on a department change is only needed when issue types can be
				// shown, because the handler reloads them for the new department.
				if (iss.Length > 0 && ShouldShowIssueTypes)
					lstDepartments.AutoPostBack = true;
				else
					lstDepartments.AutoPostBack = false;
				
				ResultRow.Visible = false;
				ResultButtonRow.Visible = false;
				ComposeRow.Visible = true;
				ComposeButtonRow.Visible = true;
				
				// Populate the possible destinations
				lstDepartments.Items.Add(new ListItem(GlobalString("@chooseone_listitem"), ""));
				Data.Department[] deps = Data.Department.GetAll(false);
				foreach (Data.Department d in deps)
				{
					// Auto-assign takes FrontLineGroupID as the ticket's group, so a department
					// without one is never offered.
					if (d.VisibleToCustomers && d.ShowInSubmitTicket && d.FrontLineGroupID != 0)
					{
						lstDepartments.Items.Add(new ListItem(String.Format("{0}", d.DepartmentName, d.EmailAddress), d.DepartmentID.ToString()));
					}					
				}
				// Two items means the placeholder plus exactly one department, so that department
				// is preselected.
				if (lstDepartments.Items.Count == 2)
				{
					// If there is one department and 1 item in the list + 1
					lstDepartments.SelectedIndex = 1;
                }

				// Determine the text mode based on the agent's setting
				if (HelperClasses.UserHelper.CurrentAgent != null && HelperClasses.UserHelper.CurrentAgent.AgentID != 0)
				{
					string breakMode = Data.AgentSetting.GetSetting(HelperClasses.UserHelper.CurrentAgent.AgentID, Data.AgentSetting.AgentSettingKeys.HTMLBreakMode);
					if (breakMode == "paragraph")
					{
						this.txtBody.BreakMode = FreeTextBoxControls.BreakMode.Paragraph;
					}
					else
					{
						this.txtBody.BreakMode = FreeTextBoxControls.BreakMode.LineBreak;
					}
				}

				InitTextBox();

				// Check to see if any destinations were found. If not, explain it and hide controls
				if (lstDepartments.Items.Count <= 1)
				{
					this.ResultFailure = GetPageResourceString("NoRecipients");
					AutoFocusControl = "";
					ResultRow.Visible = false;
					ResultButtonRow.Visible = false;
					ComposeRow.Visible = false;
					ComposeButtonRow.Visible = false;
				}
				if (HelperClasses.UserHelper.CurrentAgent != null)
					ShowInfo(HelperClasses.UserHelper.CurrentAgent.AgentID);
				else
					ShowInfo();

				// Called directly to fill the issue types for the preselected department. It runs
				// after ShowInfo, so its trIssueType setting is the one that stands on first load.
				lstDepartments_SelectedIndexChanged(null, null);
			}
		}

		/// <summary>
		/// Initialize Text Box
		/// </summary>
		private void InitTextBox()
		{
			// The spell checker must point at whichever body control is visible. IgnoreXML is on
			// only for the HTML editor, so markup is not checked.
			if (Global.Settings.UseNiceBox == true)
			{
				txtBody.DownLevelCols = 80;
				txtBody.DownLevelRows = 14;
				txtBodyPlain.Visible = false;
				AutoFocusControl = "EmailAddress";
				RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBody";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.FreeTextBox;
				RapidSpellWebLauncher2.IgnoreXML = true;
			}
			else
			{
				AutoFocusControl = "EmailAddress";
				RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBodyPlain";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.Textarea;
				RapidSpellWebLauncher2.IgnoreXML = false;
				txtBody.Visible = false;
				txtBodyPlain.Visible = true;
			}
		}

		protected override void OnInit(EventArgs e)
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
			this.SendTextImageButton.Click += new System.EventHandler(this.SendTextImageButton_Click);
			this.CancelTextImageButton.Click += new System.EventHandler(this.CancelTextImageButton_Click);
			this.BackTextImageButton.Click += new System.EventHandler(this.BackTextImageButton_Click);			
			this.lstDepartments.SelectedIndexChanged += new System.EventHandler(this.lstDepartments_SelectedIndexChanged);
			this.UploadButton.Click += new System.EventHandler(this.UploadButton_Click);
			this.rpAttachments.ItemCommand += new System.Web.UI.WebControls.RepeaterCommandEventHandler(this.rpAttachments_ItemCommand);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		
		private bool ShouldShowIssueTypes
		{
			get
			{
				return Global.Settings.DB_EnableIssueClassifications;
			}
		}

		private void ShowInfo()
		{
			ShowInfo(0);
		}

		private void ShowInfo(int agentId)
		{
			// Zero means no signed-in agent. Auto-assign is forced on, which makes the send
			// handler take the department path.
			if (agentId == 0)
			{
				// Not authenticated, Auto Assign and auto-focus the email address
				rbAutoAssign.Visible = false;
				rbSendToMe.Visible = false;
				lstGroups.Visible = false;
				rbAutoAssign.Checked = true;
				trManualAssign.Visible = false;
				trIssueType.Visible = ShouldShowIssueTypes;
				lblMail.Text = GetPageResourceString("YourEmailAddress");
			}
			else
			{
				// Authenticated, show the group
				rbAutoAssign.Visible = true;
				rbSendToMe.Visible = true;
				lstGroups.Visible = true;
				trManualAssign.Visible = true;
				trIssueType.Visible = false;
				lblMail.Text = GetPageResourceString("CustomersEmailAddress");
				PopulateGroups(agentId);
			}
		}

		private void PopulateGroups(int agentId)
		{
			lstGroups.Items.Clear();
			foreach (Data.AgentGroup ag in Data.AgentGroup.GetByAgent(agentId))
			{
				Data.Department d = Data.Department.GetByGroupId(ag.GroupID);
				lstGroups.Items.Add(new ListItem(String.Format("{0} / {1}", d.DepartmentName, ag.GroupName, d.EmailAddress), ag.GroupID.ToString()));
			}

			// Adjust the panel
			if (lstGroups.Items.Count == 0)
			{
				// PopulateGroups can only be called if they are authenticated (Admin or Agent or whatever)
				// in which case they are registered to receive new tickets so calling ShowInfo with
				// authenticated = false will force a default (auto-assign) to be used without disrupting
				// any settings that are within the agent record (using full auth would disable...)
				ShowInfo(0);
			}
			else
			{
				// This placeholder's value is "0", not "" as in the department list, so the send
				// check tests for both.
				lstGroups.Items.Insert(0, new ListItem(GlobalString("@chooseone_listitem"), "0"));

				// One real group plus the placeholder: it is selected and the list is hidden.
				if (lstGroups.Items.Count == 2)
				{
					// If there is one group and 1 item in the list + 1 for "Choose one"
					lstGroups.SelectedIndex = 1;
					lstGroups.Visible = false;
				}
				else
				{
					lstGroups.SelectedIndex = 0;
					// PopulateGroups only runs on first load, so the colon is added once.
					rbSendToMe.Text += ":";
				}
			}
		}

		private void SendTextImageButton_Click(object sender, System.EventArgs e)
		{
			EmailAddress.Text = EmailAddress.Text.Trim();
			Subject.Text = Subject.Text.Trim();

			// Check for at least 1 selection
			if (
				((lstDepartments.SelectedValue.Length == 0 || lstDepartments.SelectedValue == "0") && rbAutoAssign.Checked == true) ||
				(rbSendToMe.Checked == true && (lstGroups.SelectedValue == "0" || lstGroups.SelectedValue.Length == 0))
				)
			{
				ResultFailure = GetPageResourceString("ErrorChooseDestination");
				return;
			}

			// Check for an email
			if (EmailAddress.Text.Length < 5 || !EvbeDex.Common.Text.EmailParser.IsValidEmail(EmailAddress.Text))
			{
				ResultFailure = GetPageResourceString("ErrorNeedsValidEmail");
				return;
			}

			// Check for a subject
			if (Subject.Text.Length == 0)
			{
				ResultFailure = GetPageResourceString("ErrorSubject");
				return;
			}

			// Check for a body
			if (Global.Settings.UseNiceBox == true)
			{
				if (txtBody.Text.Length == 0)
				{
					ResultFailure = GetPageResourceString("ErrorMessage");
					return;
				}
			}
			else
			{
				if (txtBodyPlain.Text.Length == 0)
				{
					ResultFailure = GetPageResourceString("ErrorMessage");
					return;
				}
			}

			// Check for valid captcha code
			if (CaptchaRow.Visible == true && CaptchaControl1.UserValidated == false)
			{
				ResultFailure = PageString("ErrorInvalidCaptcha");
				return;
			}

			// Both Auto Assign and Send To Me require the department to set the front line group correctly (in Auto Assign)
			// And the tickets department is from the department chosen
			EvbeDex.SmarterTicket.Data.Department d = null;
			int fls = 0;
			int toWho = 0;
            EvbeDex.SmarterTicket.Data.Agent a;
			// toWho stays 0 when no agent in the front-line group is available, and the ticket is
			// then assigned only to the group.
			if (rbAutoAssign.Checked == true)
			{
				d = EvbeDex.SmarterTicket.Data.Department.Get(Convert.ToInt32(lstDepartments.SelectedValue));
				fls = d.FrontLineGroupID;

				// They want to autoassign, so find an available agent
				a = Data.AgentGroup.GetAvailableAgent(fls);
				if (a != null)
					toWho = a.AgentID;
			}
			else
			{
				fls = Int32.Parse(lstGroups.SelectedValue);
				toWho = HelperClasses.UserHelper.CurrentAgent.AgentID;
				d = EvbeDex.SmarterTicket.Data.Department.GetByGroupId(fls);
			}

			// See if we need to adjust the above settings from the Issue Type's settings
			EvbeDex.SmarterTicket.Data.IssueClass iclass = new EvbeDex.SmarterTicket.Data.IssueClass();
			// These defaults apply when no issue type is used or the lookup fails.
			iclass.PriorityLevel = 50; // Stay the same as default
			iclass.GroupID = 0; // 0 -> no change

			// An issue type with a group overrides the group and agent chosen above. toWho becomes
			// 0 if that group has no available agent, even if one was found earlier.
			if (trIssueType.Visible == true && ShouldShowIssueTypes)
			{
				try
				{
					iclass = Data.IssueClass.Get(Convert.ToInt32(IssueType.SelectedValue));
					if (iclass.GroupID != 0)
					{
						fls = iclass.GroupID;
                        a = Data.AgentGroup.GetAvailableAgent(fls);
						if (a != null)
							toWho = a.AgentID;
						else
							toWho = 0; // The default for no agents found, weird
					}

				}
				catch
				{
					// Silently ignore it...
					iclass.PriorityLevel = 50;
					iclass.GroupID = 0; // 0 -> no change
				}
			}

			// Create Ticket Object
			EvbeDex.SmarterTicket.Data.Ticket t = new Data.Ticket();
			// One timestamp feeds the ticket number, the open date and the reply's receive time,
			// so all three agree.
			t.OpenDate = DateTime.Now;
			t.TicketNumber = Data.Ticket.GenerateTicketNumber(t.OpenDate);
			t.Subject = Subject.Text;
			t.IsOpen = true;
			t.FromAddress = EmailAddress.Text;
			t.PriorityLevel = iclass.PriorityLevel;

			// Create Reply Object
			EvbeDex.SmarterTicket.Data.Reply r = new Data.Reply();
			r.AgentID = toWho;
			if (Global.Settings.UseNiceBox == true)
			{
				r.BodyHtml = txtBody.Text;
				r.BodyText = EvbeDex.Web.HtmlConverter.HtmlToPlainText(txtBody.Text);
			}
			else
			{
				// Plain text is encoded and each CRLF gets a <br>. For example, "a<b\r\nc" becomes
				// "a&lt;b<br>\r\nc".
				r.BodyHtml = HttpUtility.HtmlEncode(txtBodyPlain.Text).Replace("\r\n", "<br>\r\n");
				r.BodyText = txtBodyPlain.Text;
			}
			r.ReceiveTime = t.OpenDate;
			r.Subject = Subject.Text;
			r.FromCustomer = true;
			r.FromAddress = EmailAddress.Text;
			r.SetFullMimeDecodedWithLimit(r.BodyText, Global.Settings.DB_MaxRawContentSizeKB);
			// d is dereferenced here and below, so both lookups above must have returned a
			// department.
			r.ToAddress = d.EmailAddress;
			r.ToCustomer = false;
			r.InitialFromCustomer = true;
			r.TicketNumber = t.TicketNumber;

			// Save entire ticket and reply
			t.Save();
			r.Save();

			txtBodyPlain.Text = txtBody.Text = string.Empty;

			// Save the attachments
			foreach (ListItem li in lstUploaded.Items)
			{
				try
				{
					// List values come back from the client with the page, so each path is checked
					// against the temp upload folder before any file is moved.
					if (!IsInUploadFolder(li.Value))
						continue;

					EvbeDex.SmarterTicket.Data.Attachment a1 = new EvbeDex.SmarterTicket.Data.Attachment();
					// The attachment record is saved before the move, because the destination path
					// is built from it. A failure skips only that file.
					a1.RenderFileNamePrefix();
					a1.ReplyID = r.ReplyID;
					a1.FileName = li.Text;
					a1.Save();

					// Move the file
					FileInfo fi = new FileInfo(li.Value);
					fi.MoveTo(HelperClasses.AttachmentStore.GetFullAttachmentPath(a1));
				}
				catch
				{
					// Just keep looping through the attachments...
				}
			}

			// Assign the ticket, and close off the net affects since no one saw the ticket yet (only in creation), save it again
			Data.Ticket.AssignTicket(t.TicketNumber, toWho, fls, EvbeDex.SmarterTicket.Data.Ticket.BoolOption.Leave, EvbeDex.SmarterTicket.Data.Ticket.BoolOption.Leave);
			t.Load(t.TicketNumber);
			t.OriginalGroupID = fls;
			t.Save();

			// Check first to see if the person who the message is assigned to has forwarding enabled
			// to perform the appropriate action
			try
			{
				// Zero means the ticket went to a group with no agent, so there is no one to
				// forward to.
				if (toWho != 0)
				{
					Data.Agent for1 = Data.Agent.Get(toWho);
					if (for1 != null && for1.ForwardingEnabled == true)
					{
						string subject = String.Format("[{0}] {1}", r.TicketNumber, r.Subject);
						string forwardBody;
						System.Web.Mail.MailFormat bodyType;

						// Plain-text entries also get an HTML body, so the text branch runs only
						// when the HTML body is blank.
						if (r.BodyHtml.Trim().Length > 0)
						{
							forwardBody = r.BodyHtml;
							bodyType = System.Web.Mail.MailFormat.Html;
							forwardBody = HelperClasses.MailHelper.AppendForwardSuffixToHtmlBody(forwardBody, r.TicketNumber);
						}
						else
						{
							forwardBody = r.BodyText;
							bodyType = System.Web.Mail.MailFormat.Text;
							forwardBody = HelperClasses.MailHelper.AppendForwardSuffixToTextBody(forwardBody, r.TicketNumber);
						}
						HelperClasses.MailHelper.SendDepartmentMail(d, for1.ForwardingAddress, String.Empty, String.Empty, subject + " from (" + r.FromAddress + ")", forwardBody, bodyType);
						EvbeDex.SmarterTicket.Data.TicketLog.AddEntry(r.TicketNumber, "forward sent", "Send forward to " + Server.HtmlEncode(for1.ForwardingAddress));
					}
				}
			}
			catch (Exception forwardException)
			{
				// The ticket is already saved, so forwarding and autoresponse failures are
				// reported without stopping the success display.
				HelperClasses.ProblemHandler.ReportProblem(forwardException, "Failed to forward a ticket to an agent's external mail account", true, true);
			}

			// Send AutoResponse
			try
			{
				if (d.DontAutorespond == false)
				{
					HelperClasses.MailHelper.SendAutoResponse(d, r.TicketNumber, EmailAddress.Text, Subject.Text);
				}
			}
			catch (Exception arException)
			{
				HelperClasses.ProblemHandler.ReportProblem(arException, "Failed to send autoresponse mail for a customer submitted ticket (" + t.TicketNumber + ")", true, true);
			}

			TicketNumberLabel.Text = String.Format(GetPageResourceString("Success"), r.TicketNumber);								

			// Hide the rows on the compose so the customer can't resubmit the ticket
			ComposeRow.Visible = false;
			ComposeButtonRow.Visible = false;
			ResultRow.Visible = true;
			ResultButtonRow.Visible = true;
		}

		private void lstDepartments_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Reload the issue types from the selected group
			try
			{
				// Reset on every call. The row only appears if the department has at least one
				// issue class and classifications are enabled.
				trIssueType.Visible = false;
				IssueType.Items.Clear();
				IssueType.Items.Add(new ListItem(PageString("IssueTypeNone"), "0"));

				// The department placeholder's empty value throws here. The catch then leaves only
				// the "None" item with the row hidden.
				int deptid = Convert.ToInt32(lstDepartments.SelectedValue);
				Data.IssueClass[] issues = Data.IssueClass.GetForDepartment(deptid);
				foreach (Data.IssueClass ic in issues)
				{
					trIssueType.Visible = ShouldShowIssueTypes;
					IssueType.Items.Add(new ListItem(ic.Description, ic.IssueClassID.ToString()));
				}
			}
			catch
			{
				// Just do nothing
			}
		}

		private void CancelTextImageButton_Click(object sender, System.EventArgs e)
		{
		}

		private void BackTextImageButton_Click(object sender, System.EventArgs e)
		{				
		}

		#region Attachment Support
		private void UploadButton_Click(object sender, System.EventArgs e)
		{
			// Fail first
			string filepath = String.Empty;
			try
			{
				// The actual file name, without any client-side path
				string provided = System.IO.Path.GetFileName(fiUpload.PostedFile.FileName);

				// Where to put it, set up the path for temporary individual directories for 
				// storage of temporary files awaiting the sender's consensus
				filepath = EvbeDex.Web.WebPath.PhysicalAppPath + "Config\\Temp\\att_" + Guid.NewGuid().ToString("n") + System.IO.Path.GetExtension(provided);

				// Validate data
				if (fiUpload.PostedFile.ContentLength == 0)
				{
					// This returns before SaveAs, so no temp file exists yet.
					ResultFailure = PageString("ErrorZeroLengthFile");
					return;
				}

				// Make sure they don't add the same name twice
				bool already_exists = false;
				foreach (ListItem li in lstUploaded.Items)
				{
					// The compare is case-insensitive, so "Report.PDF" and "report.pdf" count as
					// the same name. The removal handler relies on names being unique.
					if (li.Text.ToLower(System.Globalization.CultureInfo.InvariantCulture) == provided.ToLower(System.Globalization.CultureInfo.InvariantCulture))
					{
						already_exists = true;
					}
				}
				if (already_exists == true)
				{
					ResultFailure = PageString("ErrorFileAlreadyAttached");
					return;
				}

				// Save file
				fiUpload.PostedFile.SaveAs(filepath);

				// Add file to list of uploaded files
				lstUploaded.Items.Add(new ListItem(provided, filepath));
			}
			catch(Exception ee)
			{
				HelperClasses.ProblemHandler.ReportProblem(ee, "Failed to upload attachment", true, false);
				ResultFailure = String.Format(PageString("ErrorFailedToUpload"), ee.Message);
				// Deletes a partly written temp file. A failure here is ignored so the upload
				// error is what the user sees.
				if (filepath.Length > 0)
				{
					try
					{
						System.IO.File.Delete(filepath);
					}
					catch
					{
						// Do nothing
					}
				}
			}

			// Regardless, show the files in there
			ShowFiles();
		}
		
		private bool IsInUploadFolder(string path)
		{
			// GetFullPath resolves ".." segments before comparing. The file must sit directly in
			// Config\Temp, not in a subfolder.
			string folder = System.IO.Path.GetFullPath(EvbeDex.Web.WebPath.PhysicalAppPath + "Config\\Temp");
			string full = System.IO.Path.GetFullPath(path);
			return String.Compare(System.IO.Path.GetDirectoryName(full), folder, true, CultureInfo.InvariantCulture) == 0
				&& System.IO.Path.GetFileName(full).StartsWith("att_");
		}

		private void rpAttachments_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
		{
			// Filename is in e.CommandArgument
			string remit = (string)e.CommandArgument;
			// Matches are collected first, because removing from the list inside its own foreach
			// throws.
			ArrayList remits = new ArrayList(lstUploaded.Items.Count);

			// Loop through the uploaded filepaths collecting the one we want to remove
			foreach (ListItem li in lstUploaded.Items)
			{
				if (li.Text == remit) 
				{
					remits.Add(li);
					break;
				}
			}

			// Remove the items after we are done with the 'foreach' loop
			foreach(ListItem li in remits)
			{
				lstUploaded.Items.Remove(li);
			}

			// Rebind the repeater for the attachments
			ShowFiles();
		}

		private void ShowFiles()
		{
			if (lstUploaded.Items.Count == 0)
			{
				tdAtt.VAlign="center";
			}
			else
			{
				tdAtt.VAlign="top";
			}

			// Rebind the repeater
			DataTable holdFiles = new DataTable();
			holdFiles.Columns.Add("RemoveText");
			holdFiles.Columns.Add("Text");

			foreach (ListItem li in lstUploaded.Items)
			{
				DataRow dr = holdFiles.NewRow();
				dr["RemoveText"] = this.PageString("remove");
				dr["Text"] = li.Text;
				holdFiles.Rows.Add(dr);
			}

			rpAttachments.DataSource = holdFiles;
			rpAttachments.DataBind();			
		}
		#endregion
	}
}
