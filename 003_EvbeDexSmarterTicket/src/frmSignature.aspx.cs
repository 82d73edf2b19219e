/*
 * Lets the current agent edit their email signature, either in a rich HTML editor or in a plain
 * text box depending on Global.Settings.UseNiceBox. A spell-check launcher is pointed at whichever
 * box is visible. On first load the compose area is set up first, and then the signature is loaded
 * into both boxes, converted for whichever box does not match its stored format. Saving reads
 * whichever box is visible and records whether the signature is HTML.
 */
namespace EvbeDex.SmarterTicket
{
	#region Usings
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.UserControls;
	#endregion

	public class frmSignature : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
		protected EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected FreeTextBoxControls.FreeTextBox txtBody;
		protected System.Web.UI.WebControls.TextBox txtBodyPlain;
		protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;

		public frmSignature()
		{
			SkinPart = "Standard";
		}

		private void frmSignature_Init(object sender, System.EventArgs e)
		{	
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			RapidSpellWebLauncher2.LicenseKey = "YOUR-RAPIDSPELL-LICENSE-KEY";
			SpellCheckHelper.SetupDictionaryControl(RapidSpellWebLauncher2);		

			if(!IsPostBack)
			{
				SetupComposeArea();
				LoadSignature();
			}
		}

		/// <summary>
		/// Break mode comes from the agent's HTMLBreakMode setting: "paragraph" gives paragraphs,
		/// and any other value gives line breaks. An agent id of 0 skips the lookup.
		/// </summary>
		private void SetupComposeArea()
		{
			if(Global.Settings.UseNiceBox)
			{
				// Determine the type of enter key to use
				if(UserHelper.CurrentAgent != null)
				{
					if(UserHelper.CurrentAgent.AgentID != 0)
					{
						string setting = EvbeDex.SmarterTicket.Data.AgentSetting.GetSetting(UserHelper.CurrentAgent.AgentID, Data.AgentSetting.AgentSettingKeys.HTMLBreakMode);
						if(setting == "paragraph")
							txtBody.BreakMode = FreeTextBoxControls.BreakMode.Paragraph;
						else
							txtBody.BreakMode = FreeTextBoxControls.BreakMode.LineBreak;
					}
				}
				
				FreeTextBoxHelper.Setup(txtBody);

				txtBody.DownLevelCols = 80;
				txtBody.DownLevelRows = 14;
				
				txtBody.Visible = true;
				txtBodyPlain.Visible = false;

				// These names must match the client-side form and element ids. IgnoreXML is on
				// only for the HTML editor, so that markup is not spell-checked.
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtBody";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.FREETEXTBOX;
				RapidSpellWebLauncher2.IgnoreXML= true;
			}
			else
			{
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtBodyPlain";
				RapidSpellWebLauncher2.TextComponentInterface = Com.Keyoti.RapidSpell.TextComponentInterfaceType.TEXTAREA;
				RapidSpellWebLauncher2.IgnoreXML= false;

				txtBody.Visible = false;
				txtBodyPlain.Visible = true;
			}
		}

		/// <summary>
		/// Both boxes are filled whatever the stored format. An HTML signature is converted to
		/// plain text for the text box, and a plain one gets its line breaks turned into br tags
		/// for the editor, so "Bob\r\nSupport" becomes "Bob&lt;br&gt;Support".
		/// </summary>
		private void LoadSignature()
		{
			Agent a = Agent.Get(UserHelper.CurrentAgent.AgentID);
			if(a.SignatureIsHtml == true)
			{
				txtBody.Text = a.Signature;
				txtBodyPlain.Text = EvbeDex.Web.HtmlConverter.HtmlToPlainText(a.Signature).Trim();
			}
			else
			{
				txtBodyPlain.Text = a.Signature.Trim();
				txtBody.Text = a.Signature.Replace("\r\n", "<br>");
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
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.frmSignature_Init);

		}
		#endregion

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			Agent a = Agent.Get(UserHelper.CurrentAgent.AgentID);
			// The visible box decides the stored format, and that visibility is the one chosen by
			// SetupComposeArea on first load.
			if(txtBody.Visible)
			{
				// It's a using our nice control
				a.SignatureIsHtml = true;
				a.Signature = txtBody.Text;
			}
			else
			{
				// It's not!
				a.SignatureIsHtml = false;
				a.Signature = txtBodyPlain.Text.Trim();
			}
			a.Save();
		}
	}
}
