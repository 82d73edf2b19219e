/*
 * Lets an administrator attach an agent to a group with a weight and idle-logoff settings,
 * optionally creating the agent first. FillLists builds the weight and idle dropdowns, and
 * PopulateAgents offers only agents not already in the group. Picking the "NEW" entry reveals the
 * agent control, and the save handler then creates that agent before linking it. On save, any
 * stored group-agent relation for the pair is deleted, a relation holding the form's values is
 * saved, and the browser returns to the group's agent page. GroupID and EditingAgentID are kept in
 * ViewState so they survive postbacks.
 */
using System;
using System.Collections;
using System.ComponentModel;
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
	public partial class frmAddAgentToGroup : CustomPage
	{
      protected System.Web.UI.WebControls.DropDownList lstAgents;
      protected System.Web.UI.WebControls.Label lblAgent;
      protected System.Web.UI.HtmlControls.HtmlTableRow trList;
      protected System.Web.UI.HtmlControls.HtmlTableRow trLabel;
      protected System.Web.UI.WebControls.DropDownList lstWeight;
      protected System.Web.UI.HtmlControls.HtmlTableRow trOldWeight;
		protected System.Web.UI.WebControls.Label lblAltMenu;
      protected UserControls.AgentControl ucAgentControl;
		protected System.Web.UI.WebControls.DropDownList IdleLogoffMinutesList;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox IdleShouldHandoff;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox IdleShouldAlertAdmin;
		protected System.Web.UI.WebControls.Label lblGroupName;
		protected System.Web.UI.HtmlControls.HtmlTable tblInside;
      protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
      protected EvbeDex.Web.Controls.GlobalizedLabel gl1;
      protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
      protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
      protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
      protected EvbeDex.Web.Controls.GlobalizedCheckbox GlobalizedCheckBox1;
      protected System.Web.UI.WebControls.LinkButton btnAdd;

      public frmAddAgentToGroup()
      {
         this.SkinPart = "Standard";
         AdminOnly = true;
      }
      #region FillLists
      /// <summary>
      /// Both lists are cleared before they are filled, so calling this again does not duplicate
      /// items. Idle values are minutes: the item formatted with 12 gets the value "720" (12 * 60),
      /// and "Never" is "0".
      /// </summary>
      private void FillLists()
      {
         string hoursIdle = this.PageString("HoursIdle");
         this.IdleLogoffMinutesList.Items.Clear();
         this.IdleLogoffMinutesList.Items.Add(new ListItem(this.PageString("Never"), "0"));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 1), (1 * 60).ToString()));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 2), (2 * 60).ToString()));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 3), (3 * 60).ToString()));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 4), (4 * 60).ToString()));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 5), (5 * 60).ToString()));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 6), (6 * 60).ToString()));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 12), (12 * 60).ToString()));
         this.IdleLogoffMinutesList.Items.Add(new ListItem(string.Format(hoursIdle, 24), (24 * 60).ToString()));		

			// Weights run from 0 through 10, the same range SetSelectedWeight clamps to. Only 0,
			// 1, 5 and 10 carry extra resource text.
			this.lstWeight.Items.Clear();
			this.lstWeight.Items.Add(new ListItem("0 " + this.PageString("WeightText_0"),"0"));
			this.lstWeight.Items.Add(new ListItem("1 " + this.PageString("WeightText_1"),"1"));
			this.lstWeight.Items.Add(new ListItem("2","2"));
			this.lstWeight.Items.Add(new ListItem("3","3"));
			this.lstWeight.Items.Add(new ListItem("4","4"));
			this.lstWeight.Items.Add(new ListItem("5 " + this.PageString("WeightText_5"),"5"));
			this.lstWeight.Items.Add(new ListItem("6","6"));
			this.lstWeight.Items.Add(new ListItem("7","7"));
			this.lstWeight.Items.Add(new ListItem("8","8"));
			this.lstWeight.Items.Add(new ListItem("9","9"));
			this.lstWeight.Items.Add(new ListItem("10 " + this.PageString("WeightText_10"),"10"));		
      }
      /// <summary>
      /// Clamps the value so SelectedValue always names an existing item. For example, -3 selects
      /// "0" and 14 selects "10".
      /// </summary>
      private void SetSelectedWeight(int val)
      {         
         if(val < 0)
            lstWeight.SelectedValue = Convert.ToString(0);
         else if(val > 10)
            lstWeight.SelectedValue = Convert.ToString(10);
         else 					
            lstWeight.SelectedValue = Convert.ToString(val);
      }
      #endregion

		
		#region WebForm
		/// <summary>
		/// Handlers, including Page_Load, are attached before base.OnInit runs, so they are in
		/// place for the rest of the page lifecycle.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
         this.SaveTextImageButton.Click += new System.EventHandler(this.SaveTextImageButton_Click);
				this.lstAgents.SelectedIndexChanged +=new EventHandler(lstAgents_SelectedIndexChanged);


			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new EventHandler(Page_Load);
		}
		#endregion
		#region ViewState Variables
      /// <summary>
      /// Zero means no agent is being edited, and the getter also returns 0 when nothing is stored.
      /// The setter swaps the rows: a nonzero ID shows the label row and hides the agent list row,
      /// and zero does the reverse.
      /// </summary>
      private int EditingAgentID
      {
         get
         {
            object t = ViewState["___EditingAgentID"];
            return t is int ? (int)t : 0;
         }
         set
         {
            this.trLabel.Visible = value != 0;
            this.trList.Visible = value == 0;
            ViewState["___EditingAgentID"] = value;
         }
      }								
      #endregion	
		#region Agent List
      /// <summary>
      /// The first two items are the "NULL" and "NEW" sentinels that the save handler tests by
      /// value. Every other item's value is an AgentID. Agents already in this group and the
      /// primary admin are left out, and the selection resets to the "NULL" prompt.
      /// </summary>
      private void PopulateAgents()
      {
			lstAgents.Items.Clear();

			lstAgents.Items.Add(new ListItem(this.PageString("ChooseOne"),"NULL"));
			lstAgents.Items.Add(new ListItem(this.PageString("CreateNewAgent"),"NEW"));

			ArrayList alAssignedAgentIDs = new ArrayList();
			foreach(EvbeDex.SmarterTicket.Data.Agent a in EvbeDex.SmarterTicket.Data.Agent.GetByGroupID(this.GroupID))
				alAssignedAgentIDs.Add(a.AgentID);

			foreach(Agent a in EvbeDex.SmarterTicket.Data.Agent.GetAll())
			{
            if (!alAssignedAgentIDs.Contains(a.AgentID) && !a.IsPrimaryAdmin)
               lstAgents.Items.Add(new ListItem(a.UserName,a.AgentID.ToString()));
			}
			lstAgents.SelectedIndex = 0;
      }
      /// <summary>
      /// The agent-creation control is visible only while "NEW" is selected.
      /// </summary>
      private void lstAgents_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         if (lstAgents.SelectedValue == "NEW")
            ucAgentControl.Visible = true;
         else
            ucAgentControl.Visible = false;
      }									
		#endregion	
		private void SaveTextImageButton_Click(object sender, System.EventArgs e)
		{
			// Rejects the save only when nothing is chosen and no agent is being edited. In edit
			// mode the list row is hidden, so its value is ignored.
			if(this.lstAgents.SelectedValue == "NULL" && this.EditingAgentID == 0)
			{
				ResultFailure = this.PageString("ErrorSelectAgent");
				return;
			}
         int agentID = 0;
			if(this.lstAgents.SelectedValue == "NEW")
			{
            // Check License First
            int maxusers = ProductLicense.MaxUsers;
            // A limit of -1 means unlimited. Otherwise creation is refused once activated agents
            // reach the limit; for example, a limit of 5 with 5 activated agents blocks a sixth.
            if (maxusers != (-1))
            {
               if (EvbeDex.SmarterTicket.Data.Agent.GetActivatedAgentCount() >= maxusers)
               {
                  this.lstAgents.SelectedIndex = 0;
                  ResultFailure = this.PageString("ErrorLicenseLimitExceeded");
                  return;
               }
            }
            Agent newAg = this.ucAgentControl.CreateNewAgentObject();
            // The username is checked before Save, so a clash is reported without writing
            // anything.
            if (Agent.GetByUserName(newAg.UserName).Length > 0)
            {
               ResultFailure = this.PageString("ErrorUsernameInUse");
               return;
            }
            // AgentID is read only after Save, and the relation below needs it. SaveExtras then
            // receives the saved agent.
            newAg.Save();
            agentID = newAg.AgentID;
            this.ucAgentControl.SaveExtras(newAg);
			}
			else
			{
				// Edit mode takes precedence over the list. Otherwise the selected value is
				// parsed, and every non-sentinel item holds a numeric AgentID.
				agentID = (this.EditingAgentID != 0 ? this.EditingAgentID : int.Parse(this.lstAgents.SelectedValue));
			}

			EvbeDex.SmarterTicket.Data.GroupAgentRelation oRelation = null;
			// Whether the lookup throws or returns null, a fresh relation is used, so the save
			// continues either way.
			try
			{
				oRelation = EvbeDex.SmarterTicket.Data.GroupAgentRelation.Get(agentID,this.GroupID);
			}
			catch
			{ oRelation = new GroupAgentRelation(); }
			if (oRelation == null)
				oRelation = new GroupAgentRelation();

         // Any stored relation for this group and agent is deleted first. The object is then saved
         // with the form's values instead of being updated in place.
         EvbeDex.SmarterTicket.Data.GroupAgentRelation.DeleteRelation(this.GroupID,agentID);
         oRelation.AgentID = agentID;
         oRelation.GroupID = this.GroupID;
			// Both values come from the items FillLists created, so they are numeric strings. The
			// idle value is in minutes.
			oRelation.Weight = int.Parse(this.lstWeight.SelectedValue);
         oRelation.IdleLogoffMinutes = int.Parse(this.IdleLogoffMinutesList.SelectedValue);
         oRelation.IdleShouldAlertAdmin = IdleShouldAlertAdmin.Checked;
         oRelation.IdleShouldHandoff = IdleShouldHandoff.Checked;
			oRelation.Save();

			this.Response.Redirect("frmGroupAgentAdmin.aspx?groupid=" + this.GroupID);
		}		
	  	#region ViewState Variables		
		/// <summary>
		/// Returns 0 when ViewState holds no group ID.
		/// </summary>
		private int GroupID
		{
			get
			{
				object t = ViewState["___GroupID"];
				return t is int ? (int)t : 0;
			}
			set
			{
				ViewState["___GroupID"] = value;
			}
		}
		#endregion
	}
}
