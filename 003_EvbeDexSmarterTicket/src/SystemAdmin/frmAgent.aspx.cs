/*
 * Admin-only form that edits the agent named by the "edit" query string, the link the agent list
 * builds for each row. On first load the ID goes into ViewState and the agent is shown in
 * AgentControl. Save follows the same load, apply, validate and save path as the self-edit page,
 * and also rejects a blank username.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;
using static EvbeDex.SmarterTicket.HelperClasses.Licensing;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmAgent : CustomPage
	{
      protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddAgent;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton RefreshImageButton;
      protected EvbeDex.SmarterTicket.UserControls.AgentControl ucAgent;
      public frmAgent()
      {
         this.SkinPart = "Standard";
         AdminOnly = true;
      }

      private void Page_Load(object sender, System.EventArgs e)
      {
         if (!IsPostBack)
         {
            string agentID = Request.QueryString["edit"];
            // With no edit value nothing is loaded, so AgentID stays 0 and Save creates a new
            // agent.
            if ((agentID != null) && (agentID.Length > 0))
            {
               LoadAgent(agentID);
            }
         }
      }
      private void LoadAgent(string agentID)
      {
         // Stored in ViewState so the save postback reloads this same record.
         AgentID = int.Parse(agentID);
         ucAgent.HideAdmin = !UserHelper.CurrentAgent.IsAdministrator;
         ucAgent.ShowAgent(Agent.Get(int.Parse(agentID)));
      }

      #region WebForm
      protected override void OnInit(EventArgs e)
      {
         InitializeComponent();
         base.OnInit(e);
      }
      private void InitializeComponent()
      {
         this.SaveTextImageButton.Click += new System.EventHandler(this.SaveTextImageButton_Click);
         this.Title = "<font color=red>[$TITLE]</font>";
         this.Load += new EventHandler(Page_Load);
      }
      #endregion
      #region Save Agent
      protected int AgentID
      {
         get
         {
            object t = ViewState["___AgentID"];
            return t is int ? (int)t : 0;
         }
         set
         {
            ViewState["___AgentID"] = value;
         }
      }
      private void SaveTextImageButton_Click(object sender, System.EventArgs e)
      {
         Agent data = new Agent();
         if (AgentID != 0)
            data.Load(AgentID);
         ucAgent.ApplySettingsToAgentObject(data);
         // A blank or whitespace-only username is rejected with the same in-use message. The
         // duplicate lookup runs only for new agents.
         if ((AgentID == 0 && Agent.GetByUserName(data.UserName).Length > 0) || data.UserName.Trim().Length == 0)
         {
            ResultFailure = this.PageString("ErrorUsernameInUse");
            return;

         }
         int maxusers = ProductLicense.MaxUsers;
         if (maxusers != (-1))
         {
            // The license limit blocks only creation, never edits to an existing agent.
            if (Agent.GetActivatedAgentCount() >= maxusers && AgentID == 0)
            {
               ResultFailure = this.PageString("ErrorLicenseLimitExceeded");
               return;
            }
         }
         data.Save();
         ucAgent.SaveExtras(data);

         // Replaces the session copy when agents changed themselves, so the session reflects the
         // new values.
         if (data.AgentID == UserHelper.CurrentAgent.AgentID)
            UserHelper.CurrentAgent = data;//Update session in case they change themselves

         // Returns to the list unless agents edited themselves and are not the primary admin; in
         // that case they stay and see the success message.
         if (UserHelper.CurrentAgent.AgentID != AgentID || UserHelper.CurrentAgent.IsPrimaryAdmin)
            this.Response.Redirect("frmAgents.aspx");
         else
            ResultSuccess = this.PageString("SettingsSaved");
      }
      #endregion

   }
}
