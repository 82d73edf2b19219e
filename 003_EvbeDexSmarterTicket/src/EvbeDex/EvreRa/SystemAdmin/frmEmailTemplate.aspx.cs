/*
 * Edits one named email template, chosen by the "edit" query value: its subject and its body,
 * shown in either a rich HTML editor or a plain text box depending on Global.Settings.UseNiceBox.
 * Every request sets up the spell-check launcher and shows one editor. The first request loads the
 * template, falling back to built-in defaults for GetTickets, AutoClose and NoEmailSubmissions
 * when the lookup throws. Save fetches the template again by the name shown on the page and
 * requires a placeholder in the body for GetTickets and AutoClose. It then stores the body as HTML
 * and redirects to the template list.
 */
using System;
using System.Web;
using System.Globalization;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;
using EvbeDex.SmarterTicket;

namespace EvbeDex.EvreRa.SystemAdmin
{
	/// <summary>
	/// Summary description for frmEmailTemplate.
	/// </summary>
	public class frmEmailTemplate : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		#region Controls
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
		protected EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelButton;
		protected System.Web.UI.WebControls.Label TemplateNameLabel;
		protected System.Web.UI.WebControls.TextBox TemplateSubjectBox;
		protected FreeTextBoxControls.FreeTextBox txtResponseBody;
		protected System.Web.UI.WebControls.TextBox txtResponseBodyPlain;
		protected FreeTextBoxControls.FreeTextBox txtBody;
		protected System.Web.UI.WebControls.TextBox txtBodyPlain;
		protected System.Web.UI.WebControls.Label TemplateVariablesLabel;
        protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;		
		#endregion

		public frmEmailTemplate()
		{
			AdminOnly = true;
			SkinPart = "Standard";
		}

		#region Page Events

		private void Page_Load(object sender, EventArgs e)
		{
			// SPELLING
			RapidSpellWebLauncher2.LicenseKey = "YOUR_RAPIDSPELL_LICENSE_KEY";
			// Runs on every request, postbacks included, so the launcher and the visible editor
			// match the current UseNiceBox value before SaveButton_Click reads txtBody.Visible.
			SpellCheckHelper.SetupDictionaryControl(RapidSpellWebLauncher2);
			SetupComposeArea();

			if(!IsPostBack)
			{
				string templateToEdit = Request.QueryString["edit"];
				// A missing or empty edit value leaves the form unfilled.
				if(templateToEdit != null && templateToEdit != "")
					LoadEmailTemplate(templateToEdit);
			}
		}

		private void SetupComposeArea()
		{
			// The launcher is pointed at the client-side name of whichever editor is shown. The
			// rich editor holds HTML markup, so it gets a different interface type and has
			// IgnoreXML on.
			if(Global.Settings.UseNiceBox)
			{
				FreeTextBoxHelper.Setup(txtBody);
				txtBody.DownLevelCols = 80;
				txtBody.DownLevelRows = 14;

				txtBody.Visible = true;
				txtBodyPlain.Visible = false;
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtBody";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.FreeTextBoxControl_5x_Onwards;
				RapidSpellWebLauncher2.IgnoreXML = true;
			}
			else
			{
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtBodyPlain";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.TextBoxOrHtmlInputTextElement;
				RapidSpellWebLauncher2.IgnoreXML = false;
				txtBody.Visible = false;
				txtBodyPlain.Visible = true;
			}
		}

		/// <summary>
		/// Loads an email template into the form for editing.
		/// </summary>
		/// <param name="templateID">The id of the template to load</param>
		private void LoadEmailTemplate(string templateID)
		{
			EmailTemplate et = GetTemplate(templateID);

			// Basic information
			TemplateNameLabel.Text = et.TemplateName;
			TemplateSubjectBox.Text = et.TemplateSubject;

			// Templates
			switch(templateID.ToLower(CultureInfo.InvariantCulture))
			{
				// Only the three known names get a variables hint; any other name leaves
				// TemplateVariablesLabel as it is in the markup.
				case "gettickets":
					TemplateVariablesLabel.Text = PageString("Variables_gettickets");
					break;
				case "autoclose":
					TemplateVariablesLabel.Text = PageString("Variables_autoclose");
					break;
				case "noemailsubmissions":
					TemplateVariablesLabel.Text = PageString("Variables_noemailsubmissions");
					break;
			}

			string body = et.TemplateBody;
			// The stored body is converted to suit the editor shown. For the rich editor, plain
			// text is HTML-encoded with "<br>" before each CRLF, so "a < b\r\nc" becomes "a &lt;
			// b<br>\r\nc". For the text box, HTML is converted to plain text and trimmed.
			if(Global.Settings.UseNiceBox)
			{
				// Convert carriage returns to HTML if needed
				if(!et.TemplateIsHTML)
					body = HttpUtility.HtmlEncode(body).Replace("\r\n", "<br>\r\n");

				txtBody.Text = body;
			}
			else
			{
				if(et.TemplateIsHTML)
					body = HtmlConverter.HtmlToPlainText(body).Trim();

				txtBodyPlain.Text = body;
			}
		}

		/// <summary>
		/// This retrieves an existing template, or creates a new one if none is found.
		/// </summary>
		/// <param name="templateName">Name of the template to retrieve.</param>
		/// <returns></returns>
		private EmailTemplate GetTemplate(string templateName)
		{
			EmailTemplate returnTemplate;
			try
			{
				// Any exception from the lookup, not just a missing template, falls through to the
				// defaults below.
				returnTemplate = EmailTemplateBase.Get(templateName);
			}
			catch
			{
				returnTemplate = new EmailTemplate();
				// Names outside the three cases get a new template with no name, subject or body
				// assigned here.
				switch(templateName.ToLower(CultureInfo.InvariantCulture))
				{
					case "gettickets":
						returnTemplate.TemplateName = "GetTickets";
						returnTemplate.TemplateSubject = "All Tickets";
						returnTemplate.TemplateBody = "As requested, here is a list of all tickets you have submitted.  You may click on a ticket to get more information about it.<br><br>\r\n[%TicketList%]";
						break;
					case "autoclose":
						returnTemplate.TemplateName = "AutoClose";
						returnTemplate.TemplateSubject = "[%TicketNumber%] Your ticket has been closed";
						returnTemplate.TemplateBody = "Your ticket (number [%TicketNumber%]) has been closed.  However, if you reply to this message with the ticket number in the subject (including the brackets), it will reopen the issue.<br>\r\n<br>\r\nThis is just a notification.  No action is required on your part.";
						break;
					case "noemailsubmissions":
						returnTemplate.TemplateName = "NoEmailSubmissions";
						returnTemplate.TemplateSubject = "re: [%SUBJECT%]";
						returnTemplate.TemplateBody = "The email you recently sent with the subject \"[%SUBJECT%]\" could not be processed.  The email address to which you emailed the issue does not accept email that does not correspond to an existing ticket.";
						break;
				}
				// The defaults contain <br> markup and are flagged as HTML; a lookup that succeeds
				// keeps its own flag.
				returnTemplate.TemplateIsHTML = true;
			}
			return returnTemplate;
		}

		#endregion

		#region Web Form Designer generated code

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
			this.SaveButton.Click += new System.EventHandler (this.SaveButton_Click);
			this.Title = "<font color=red>[" + "$TITLE" + "]</font>";

			this.Load += new System.EventHandler (this.Page_Load);
		}

		#endregion

		#region Save Processing

		// Variables that need to be in a certain template include:
		// GetTickets = [%TicketList%]
		// AutoClosing = [%TicketNumber%]
		private void SaveButton_Click(object sender, EventArgs e)
		{
			// The name comes from TemplateNameLabel, which was filled on the first load and must
			// keep its text across the postback for the right template to be fetched and saved.
			EmailTemplate et = GetTemplate(TemplateNameLabel.Text);
			switch(et.TemplateName.ToLower(CultureInfo.InvariantCulture))
			{
				case "gettickets":
					// The check reads whichever editor is visible. IndexOf is case-sensitive here,
					// so "[%ticketlist%]" fails. NoEmailSubmissions and any other names require no
					// placeholder.
					if(txtBody.Visible)
					{
						if (txtBody.Text.IndexOf("[%TicketList%]") == -1)
						{
							ResultFailure = string.Format(PageString("ErrorNeedVariableInBody"), "TicketList");
							return;
						}
					}
					else
					{
						if (txtBodyPlain.Text.IndexOf("[%TicketList%]") == -1)
						{
							ResultFailure = string.Format(PageString("ErrorNeedVariableInBody"), "TicketList");
							return;
						}
					}
					break;
				case "autoclose":
					if(txtBody.Visible)
					{
						if (txtBody.Text.IndexOf("[%TicketNumber%]") == -1)
						{
							ResultFailure =  string.Format(PageString("ErrorNeedVariableInBody"), "TicketNumber");
							return;
						}
					}
					else
					{
						if (txtBodyPlain.Text.IndexOf("[%TicketNumber%]") == -1)
						{
							ResultFailure =  string.Format(PageString("ErrorNeedVariableInBody"), "TicketNumber");
							return;
						}
					}
					break;
			}
			et.TemplateSubject = TemplateSubjectBox.Text;
			// Finalize email by converting to HTML.
			if(txtBody.Visible)
			{
				et.TemplateBody = txtBody.Text;
				et.TemplateIsHTML = true;
			}
			else
			{
				// Plain text is trimmed, HTML-encoded and has each CRLF turned into <br>, so both
				// editors store HTML. For example, "Hi\r\n[%TicketNumber%]" becomes
				// "Hi<br>[%TicketNumber%]".
				et.TemplateBody = HttpUtility.HtmlEncode(txtBodyPlain.Text.Trim()).Replace("\r\n", "<br>");
				et.TemplateIsHTML = true;
			}
			et.Save();

			// A failed placeholder check returns earlier and stays on this page with the error
			// shown; a successful save goes back to the list.
			Response.Redirect("frmEmailTemplates.aspx");
		}

		#endregion
	}
}
