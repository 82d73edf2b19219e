/*
 * Edits an agent's settings through the shared AgentControl. The agent is either one an
 * administrator picked through the "agentid" query string or the signed-in agent's own record.
 * Page_Load sets Cancel visibility and the help page on every request, and on first load chooses
 * whose record ShowSelf or ShowAgent places in the control. Saving loads the existing record
 * (AgentID 0 means new), applies the control's values, checks the username and license limit for
 * new agents, and saves. If agents changed their own record, the session copy is replaced.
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
	public class frmAddEditAgent : CustomPage
	{
      protected System.Web.UI.WebControls.LinkButton btnSave;
      protected System.Web.UI.WebControls.DataGrid dgGroups;
		/// <summary>
		/// Holds a group's name together with a checked flag and a weight.
		/// </summary>
		private class GroupRow
		{
			public bool Checked;
			public string GroupName;
			public int Weight;

			public GroupRow() {}
			public GroupRow(bool chked, string groupName, int weight)
			{
				this.Checked = chked;
				this.GroupName = groupName;
				this.Weight = weight;
			}
		}
		protected System.Web.UI.WebControls.Label lblAltMenu;
      protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected System.Web.UI.WebControls.Label lblGroupName;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
      protected EvbeDex.SmarterTicket.UserControls.AgentControl ucAgent;
		public frmAddEditAgent()
		{
         this.SkinPart = "Standard";
		}

      /// <summary>
      /// Non-admins, and admins without an agentid, get no Cancel button and a settings help page
      /// instead.
      /// </summary>
      private void Page_Load(object sender, System.EventArgs e)
      {
         if (!UserHelper.CurrentAgent.IsAdministrator)
         {
            this.CancelTextImageButton.Visible = false;
            HelpPageID = "SystemAdmin.MySettings_nonadmin";
         }
         else
         {
            string qsAgentID = Request.QueryString["agentid"];
            if (qsAgentID == null)
            {
               this.CancelTextImageButton.Visible = false;
               HelpPageID = "SystemAdmin.MySettings";
            }
            else
            {
               this.CancelTextImageButton.Visible = true;
            }
         }
         if (!IsPostBack)
         {							
            // Non-admins always see their own record, whatever the query string says.
            if (!UserHelper.CurrentAgent.IsAdministrator)
            {
               ShowSelf();
               return;
            }


            string qsAgentID = Request.QueryString["agentid"];

            // "newuser" leaves AgentID at 0, so the empty control makes Save create a new agent.
            if (qsAgentID == "newuser")
               return;


            if (qsAgentID != null)
            {
               this.Title = GetPageResourceString("TITLE_EDIT");
               this.AgentID = Int32.Parse(qsAgentID);
               ShowAgent();

            }
            else
            {
               ShowSelf();
            }
         }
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
         this.CancelTextImageButton.Click += new System.EventHandler(this.CancelTextImageButton_Click);
         this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new EventHandler(Page_Load);
		}
		#endregion

      /// <summary>
      /// Stores the current agent's ID so Save updates that record. Admin fields are hidden unless
      /// the current agent is an administrator.
      /// </summary>
      private void ShowSelf()
      {
         AgentID = UserHelper.CurrentAgent.AgentID;
         this.Title = GetPageResourceString("TITLE_EDIT");

            ucAgent.HideAdmin = !UserHelper.CurrentAgent.IsAdministrator;
            ShowAgent();
      }
      protected void ShowAgent()
      {
         Agent data = new Agent();
         data.Load(this.AgentID);			

         ucAgent.ShowAgent(data);

         // When agents edit their own record, the admin section is hidden even for administrators,
         // and the My Settings title is used.
         if (AgentID == UserHelper.CurrentAgent.AgentID)
         {
            this.Title = this.PageString("TITLE_MySettings");
            ucAgent.HideAdmin = true;
         }
      }
      private void SaveTextImageButton_Click(object sender, System.EventArgs e)
      {
         Agent data = new Agent();
         if (AgentID != 0)
            data.Load(AgentID);
         ucAgent.ApplySettingsToAgentObject(data);
         // The uniqueness check applies only to new agents, so an existing agent keeping its own
         // username is not rejected.
         if (AgentID == 0 && Agent.GetByUserName(data.UserName).Length > 0)
         {
            ResultFailure = this.PageString("ErrorUsernameInUse");
            return;

         }
         int maxusers = ProductLicense.MaxUsers;
         if (maxusers != (-1))
         {
            // The license limit applies only when creating. Edits go through even at the limit.
            if (Agent.GetActivatedAgentCount() >= maxusers && AgentID == 0)
            {
               ResultFailure = this.PageString("ErrorLicenseLimitExceeded");
               return;
            }
         }
         data.Save();
         ucAgent.SaveExtras(data);

         if (data.AgentID == UserHelper.CurrentAgent.AgentID)
            UserHelper.CurrentAgent = data;//Update session in case they change themselves

         // Editing someone else, or being the primary admin, returns to the agent list. For
         // example, a non-admin saving their own settings stays on the page and sees the success
         // message.
         if (UserHelper.CurrentAgent.AgentID != AgentID || UserHelper.CurrentAgent.IsPrimaryAdmin)
            this.Response.Redirect("frmAgents.aspx");
         else
            ResultSuccess = this.PageString("SettingsSaved");
      }				
      /// <summary>
      /// Lives in ViewState so the save postback knows which record to load. Zero means a new
      /// agent.
      /// </summary>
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
      private void CancelTextImageButton_Click(object sender, System.EventArgs e)
      {
         this.Response.Redirect("frmAgents.aspx");
      }
	
	}
}
