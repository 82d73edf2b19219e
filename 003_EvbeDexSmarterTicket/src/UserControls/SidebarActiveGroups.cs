/*
 * A sidebar box that shows visitors three customer task links and, for a signed-in agent, wraps
 * the child controls under a "My Groups" header. Render picks the branch from
 * UserHelper.CurrentAgent. The visitor branch writes the complete table and returns without
 * rendering children. When img_Command is raised, it handles STOP and START: it logs the agent out
 * of one group or activates one group, or does this for every group when the argument is "*". View
 * state is switched off in OnInit.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Design;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls
{
	/// <summary>
	///		Summary description for SidebarActiveGroups.
	/// </summary>
	[
	DefaultProperty("Visible"),
	System.Web.UI.ToolboxData("<{0}:SidebarActiveGroups runat=server></{0}:SidebarActiveGroups>"),
	Designer(typeof(SidebarActiveGroupsDesigner))
	]
	public class SidebarActiveGroups : System.Web.UI.WebControls.WebControl, System.Web.UI.INamingContainer
	{
		#region Render Events

		protected override void OnInit(EventArgs e)
		{
			// This is highly dependent on OnLoad, it's the controls
			// ViewState, they must remain turned off
			base.EnableViewState = false;

			base.OnInit(e);

		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}


		#endregion








		#region Private Methods

		/// <summary>
		/// Builds the resource key by prefixing "UserControls.SidebarActiveGroups_" to ID, so
		/// "Tasks" looks up "UserControls.SidebarActiveGroups_Tasks".
		/// </summary>
		private string PageString(string ID)
		{
			return Web.ResourceManager.GetGlobalResourceString("UserControls.SidebarActiveGroups_" + ID);
		}

		#endregion








		#region Public Methods

		protected override void Render(HtmlTextWriter output)
		{
			// Visitors get a fixed list of ticket submission, retrieval and viewing links, each
			// with an icon from the selected skin.
			if(UserHelper.CurrentAgent == null)
			{
				output.Write(
					String.Format(@"
				<table cellpadding=0 cellspacing=0 class=lbgroup>
					<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup nowrap>{0}</th><th class=lbgroupr>&nbsp;</th></tr>
					<tr><td class=lbgroup colspan=3><table class=lbitem cellpadding=2 cellspacing=0 width=100%>", PageString("Tasks")));

				output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"{1}\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\">{0}</a></td></tr>", PageString("SubmitATicket"), WebPath.VirtualAppPath + "Customer/SubmitTicket.aspx", Global.SelectedSkinVPath + "Images/Icons/Send.gif"));
				output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"{1}\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\">{0}</a></td></tr>", PageString("GetTickets"), WebPath.VirtualAppPath + "Customer/GetTickets.aspx", Global.SelectedSkinVPath + "Images/Icons/Download.gif"));
				output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"{1}\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\">{0}</a></td></tr>", PageString("ViewTicket"), WebPath.VirtualAppPath + "Customer/ViewTicket.aspx", Global.SelectedSkinVPath + "Images/Icons/Search.gif"));

				output.Write("</table></td></tr></table>");
				// Returning here skips RenderChildren, so child controls never appear for
				// visitors.
				return;
			}
			else
			{
				output.Write(
					String.Format(@"
				<table cellpadding=0 cellspacing=0 class=lbgroup>
					<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup nowrap>{0}</th><th class=lbgroupr>&nbsp;</th></tr>
					<tr><td class=lbgroup colspan=3>", PageString("MyGroups")));	
			}
			
			// Children render inside the lbgroup cell opened in the agent branch. The closing tags
			// below must match that opening markup.
			RenderChildren(output);

			output.Write("</td></tr></table>");
		}

		private void img_Command(object sender, CommandEventArgs e)
		{
			Agent CA = UserHelper.CurrentAgent;
			// With no signed-in agent there is nothing to change, so the control hides itself
			// instead.
			if(CA == null) { Visible = false; return; }

			if(e.CommandName == "STOP")
			{
				// "*" selects all groups. Any other argument must parse as an integer group id, or
				// int.Parse throws.
				if(e.CommandArgument.ToString() == "*")
					Agent.Logout_AllGroups(CA.AgentID);
				else
					Agent.Logout_Group(CA.AgentID, int.Parse(e.CommandArgument.ToString()));
			}
			else if(e.CommandName == "START")
			{
				if(e.CommandArgument.ToString() == "*")
					Agent.ActivateAll(CA.AgentID);
				else
					Agent.Activate(CA.AgentID, int.Parse(e.CommandArgument.ToString()));
			}
			
			// Reached after either command. Any other command name also reaches it without
			// changing anything.
			CreateChildControls();
		}

		#endregion



	}
}
