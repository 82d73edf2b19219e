using System;
using System.Web;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public partial class frmAddAgentToGroup
	{
		/// <summary>
		/// Reads the group from the query string. With an agentid the existing relation is
		/// edited (agent shown as a label, its values preselected); without one an agent is
		/// picked from the list or created.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			if (IsPostBack)
				return;
			GroupID = int.Parse(Request.QueryString["groupid"]);
			lblGroupName.Text = HttpUtility.HtmlEncode(AgentGroup.Get(GroupID).GroupName);
			CancelTextImageButton.NavigateURL = "frmGroupAgentAdmin.aspx?groupid=" + GroupID;
			FillLists();
			PopulateAgents();
			ucAgentControl.Visible = false;

			string agentID = Request.QueryString["agentid"];
			EditingAgentID = agentID == null ? 0 : int.Parse(agentID);
			if (EditingAgentID == 0)
				return;
			lblAgent.Text = HttpUtility.HtmlEncode(Agent.Get(EditingAgentID).UserName);
			GroupAgentRelation rel = GroupAgentRelation.Get(EditingAgentID, GroupID);
			SetSelectedWeight(rel.Weight);
			if (IdleLogoffMinutesList.Items.FindByValue(rel.IdleLogoffMinutes.ToString()) != null)
				IdleLogoffMinutesList.SelectedValue = rel.IdleLogoffMinutes.ToString();
			IdleShouldHandoff.Checked = rel.IdleShouldHandoff;
			IdleShouldAlertAdmin.Checked = rel.IdleShouldAlertAdmin;
		}
	}
}
