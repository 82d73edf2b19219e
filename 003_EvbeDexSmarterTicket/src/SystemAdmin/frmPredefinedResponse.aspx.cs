/*
 * Page for creating or editing a predefined response, meaning a named, categorized body text owned
 * either by an agent or by a department. On first load it fills the agent and department lists,
 * shows the owner rows only to administrators, and, when an "edit" query value is present, loads
 * that response into the form via ShowResponse. The body is edited either in a rich HTML editor or
 * in a plain text box, as Global.Settings.UseNiceBox decides. The PreRender handler keeps exactly
 * one of the two visible. On save, SaveButton_Click validates the input, ApplySettingsToResponse
 * copies the form onto a new or reloaded response, and the response is stored before redirecting
 * to the list page.
 */
namespace EvbeDex.SmarterTicket.SystemAdmin
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.UserControls;
	using EvbeDex.Web;
	using EvbeDex.Web.Controls;

	/// <summary>
	/// Summary description for frmPredefinedResponse.
	/// </summary>
	public class frmPredefinedResponse : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparatorShow;
		protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelButton;
		protected System.Web.UI.WebControls.RadioButton rbDept;
		protected System.Web.UI.WebControls.DropDownList lstDepartments;
		protected System.Web.UI.WebControls.RadioButton rbAgent;
		protected System.Web.UI.WebControls.DropDownList lstAgents;
		protected System.Web.UI.WebControls.TextBox txtResponseName;
		protected FreeTextBoxControls.FreeTextBox txtResponseBody;
		protected System.Web.UI.WebControls.TextBox txtResponseBodyPlain;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
		protected EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected System.Web.UI.HtmlControls.HtmlTableRow trOwner;
		protected System.Web.UI.HtmlControls.HtmlTableRow trOwner2;
		protected System.Web.UI.WebControls.TextBox txtCategory;

		/// <summary>
		/// The ID of the response being edited survives postbacks in ViewState, and 0 (also
		/// returned when unset) means a new response is being created.
		/// </summary>
		protected int PredefinedResponseID
		{
			get
			{
				object o = ViewState["___PredefinedResponseID"];
				if(o != null)
					return (int)o;
				else
					return 0;
			}
			set
			{
				ViewState["___PredefinedResponseID"] = value;
			}
		}

		public frmPredefinedResponse()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			RapidSpellWebLauncher2.LicenseKey = "YOUR-RAPIDSPELL-LICENSE-KEY";
			// The spell checker's dictionary is set up on every request, postbacks included.
			SpellCheckHelper.SetupDictionaryControl(this.RapidSpellWebLauncher2);
			if(!this.IsPostBack)
			{
				SetupComposeArea();
				LoadAgents();
				LoadDepartments();

				// The owner choice is shown only to administrators; SaveButton_Click uses this
				// row's visibility to decide whether to check the owner selection.
				trOwner.Visible = UserHelper.CurrentAgent.IsAdministrator;
				trOwner2.Visible = UserHelper.CurrentAgent.IsAdministrator;

				string s = Request.QueryString["edit"];
				if (s != null && s.Length > 0)
				{
					// int.Parse throws on a non-numeric "edit" value.
					PredefinedResponse resp = PredefinedResponse.Get(int.Parse(s));
					// Non-administrators may open only their own responses; the redirect ends the
					// request, so the ID is never stored for someone else's response.
					if (!UserHelper.CurrentAgent.IsAdministrator && resp.AgentID != UserHelper.CurrentAgent.AgentID)
						Response.Redirect("frmPredefinedResponses.aspx");
					this.PredefinedResponseID = resp.PredefinedResponseID;
					ShowResponse(resp);
				}
				else
					ShowResponse(null);
			}
		}

		private void SetupComposeArea()
		{
			// With the rich editor, the spell checker is pointed at it and told to skip markup;
			// otherwise it checks the plain text box and the rich editor is hidden.
			if (Global.Settings.UseNiceBox)
			{
				FreeTextBoxHelper.Setup(txtResponseBody);
				this.txtResponseBody.DownLevelCols = 80;
				this.txtResponseBody.DownLevelRows = 14;
				this.txtResponseBody.Visible = true;

				RapidSpellWebLauncher2.TextComponentName = "Form1.txtResponseBody";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.FreeTextBoxInterface;
				RapidSpellWebLauncher2.IgnoreXML = true;
			}
			else
			{
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtResponseBodyPlain";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.PlainText;
				RapidSpellWebLauncher2.IgnoreXML = false;
				txtResponseBody.Visible = false;
			}
		}


		private void LoadAgents()
		{
			this.lstAgents.Items.Clear();
			// The "0" placeholder item stands for no selection, and SaveButton_Click rejects it.
			this.lstAgents.Items.Add(new ListItem(PageString("ChooseOne"), "0"));

			foreach (Agent ag in Agent.GetAll())
				this.lstAgents.Items.Add(new ListItem(ag.UserName, ag.AgentID.ToString()));

			this.lstAgents.SelectedIndex = 0;

		}

		private void LoadDepartments()
		{
			this.lstDepartments.Items.Clear();
			this.lstDepartments.Items.Add(new ListItem(PageString("ChooseOne"), "0"));

			foreach (Department dept in Department.GetAll())
				this.lstDepartments.Items.Add(new ListItem(dept.DepartmentName, dept.DepartmentID.ToString()));
			lstDepartments.SelectedIndex = 0;
		}

		public void ShowResponse(PredefinedResponse resp)
		{
			// A null response resets the form to a blank, department-owned entry with both lists
			// on their placeholder.
			if (resp == null)
			{
				rbDept.Checked = true;
				lstAgents.SelectedIndex = 0;
				lstDepartments.SelectedIndex = 0;
				txtResponseBody.Text = string.Empty;
				txtResponseBodyPlain.Text = string.Empty;
				txtResponseName.Text = string.Empty;
				txtCategory.Text = string.Empty;
				return;
			}

			if (resp.AgentID != 0)
			{
				// Setting SelectedValue to a value not in the list throws; in that case the form
				// falls back to department ownership and, if that department is also missing,
				// leaves the placeholder selected.
				try
				{
					this.rbAgent.Checked = true;
					this.rbDept.Checked = false;
					this.lstAgents.SelectedValue = resp.AgentID.ToString();
					this.lstDepartments.SelectedIndex = 0;
				}
				catch
				{
					this.rbAgent.Checked = false;
					this.rbDept.Checked = true;
					this.lstAgents.SelectedIndex = 0;
					try
					{
						this.lstDepartments.SelectedValue = resp.DepartmentID.ToString();
					}
					catch {}			
				}

			}
			else
			{
				this.rbAgent.Checked = false;
				this.rbDept.Checked = true;
				this.lstAgents.SelectedIndex = 0;
				this.lstDepartments.SelectedValue = resp.DepartmentID.ToString ();			
			}

			string respBody = resp.BodyText;
			if (Global.Settings.UseNiceBox)
			{
				// Plain-text bodies are HTML-encoded, and each CRLF becomes "<br>" plus CRLF, so
				// line breaks survive in the rich editor.
				if (!resp.IsHtml)
					respBody = HttpUtility.HtmlEncode(respBody).Replace("\r\n", "<br>\r\n");
				txtResponseBody.Text = respBody;
			}
			else
			{
				// For the plain text box, HTML bodies are converted to text; for example, a stored
				// "a<br>b" comes back as readable text instead of markup.
				if(resp.IsHtml)
					respBody = HtmlConverter.HtmlToPlainText(respBody).Trim();
				txtResponseBodyPlain.Text = respBody;
			}

			txtResponseName.Text = resp.Name;
			txtCategory.Text = resp.CategoryName;
		}

		public void ApplySettingsToResponse(PredefinedResponse resp)
		{
			// Non-administrators always become the owner of the response, with no department,
			// whatever the form posted.
			if (!UserHelper.CurrentAgent.IsAdministrator)
			{
				resp.AgentID = UserHelper.CurrentAgent.AgentID;
				resp.DepartmentID = 0;
			}
			else
			{
				if (this.rbAgent.Checked)
				{
					// The owner lists were validated in SaveButton_Click, so their values here are
					// numeric IDs other than the "0" placeholder.
					resp.AgentID = int.Parse(this.lstAgents.SelectedValue);
					resp.DepartmentID = 0;
				}
				else
				{
					resp.DepartmentID = int.Parse(this.lstDepartments.SelectedValue);
					resp.AgentID = 0;
				}
			}

			resp.Name = this.txtResponseName.Text.Trim();
			resp.CategoryName = this.txtCategory.Text.Trim();
			// Bodies are always saved as HTML, so ShowResponse later treats every saved response
			// as markup.
			resp.IsHtml = true;

			if (Global.Settings.UseNiceBox)
			{
				resp.BodyText = this.txtResponseBody.Text;
			}
			else
			{
				// Plain input is encoded and each CRLF becomes "<br>", so "a\r\nb" is stored as
				// "a<br>b".
				resp.BodyText = HttpUtility.HtmlEncode(this.txtResponseBodyPlain.Text.Trim()).Replace("\r\n", "<br>");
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
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new EventHandler(frmPredefinedResponse_PreRender);
		}

		private void frmPredefinedResponse_PreRender(object sender, EventArgs e)
		{
			// Runs after SetupComposeArea has set the rich editor's visibility, so exactly one
			// body input is rendered.
			this.txtResponseBodyPlain.Visible = !this.txtResponseBody.Visible;
		}
		#endregion

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			// The owner selection is validated only when the owner row is visible, i.e. for
			// administrators.
			if (trOwner.Visible)
			{
				if (rbAgent.Checked)
				{
					if (lstAgents.SelectedIndex == -1 || lstAgents.SelectedValue == "0")
					{
						ResultFailure = PageString("ErrorNoAgent");
						return;
					}
				}
				if (rbDept.Checked)
				{
					if (lstDepartments.SelectedIndex == -1 || lstDepartments.SelectedValue == "0")
					{
						ResultFailure = PageString("ErrorNoDept");
						return;
					}
				}
			}
			// An error is raised only when both the name and the active body input are empty; for
			// example, a blank name with body "x" is accepted.
			if (this.txtResponseName.Text.Trim().Length == 0)
			{
				if ((Global.Settings.UseNiceBox && this.txtResponseBody.Text.Trim().Length == 0)
					|| (!Global.Settings.UseNiceBox && this.txtResponseBodyPlain.Text.Trim().Length == 0))
				{
					ResultFailure = PageString("ErrorNoTitleOrBody");
					return;
				}
			}

			PredefinedResponse resp = new PredefinedResponse();
			// An existing response is reloaded so that fields not on this form keep their stored
			// values before the form's settings are applied over them.
			if (this.PredefinedResponseID != 0)
			{
				resp = PredefinedResponse.Get(this.PredefinedResponseID);
			}
			ApplySettingsToResponse(resp);
			resp.Save();

			Response.Redirect("frmPredefinedResponses.aspx");

		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("frmPredefinedResponses.aspx");
		}
	}
}
