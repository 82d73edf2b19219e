/*
 * Renders the "logged in as" box. It shows the current agent's HTML-encoded name, or an anonymous
 * label, with an admin icon for administrators. Every render embeds a 1x1 iframe that loads the
 * keep-alive page. Agents who are not the primary admin also get a line counting their groups and
 * active groups, and every agent gets change-status and log-out links. The markup is assembled in
 * a StringBuilder and written once.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Text;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.UserControls
{
	/// <summary>
	/// Summary description for SidebarLoggedInAs.
	/// </summary>
	[
	DefaultProperty("Visible"),
	System.Web.UI.ToolboxData("<{0}:SidebarLoggedInAs runat=server></{0}:SidebarLoggedInAs>"),
	Designer(typeof(SidebarLoggedInAsDesigner))
	]
	public class SidebarLoggedInAs : System.Web.UI.WebControls.WebControl
	{
		#region Methods

		/// <summary>
		/// Walks up the Parent chain to the nearest CustomPage, and returns null if there is none.
		/// </summary>
		public CustomPage ParentPage
		{
			get
			{
				CustomPage ParentPage = null;
				Control c = this;
				while(!(c is CustomPage) && c != null)
				{
					c = c.Parent;
					if(c is CustomPage)
						ParentPage = (CustomPage)c;
				}
				return ParentPage;
			}
		}

		protected string PageString(string ID)
		{
			// Prefixes "Skins._controls.LoggedInAs_" to ID, so "LogOut" reads
			// "Skins._controls.LoggedInAs_LogOut".
			return Web.ResourceManager.GetGlobalResourceString("Skins._controls.LoggedInAs_" + ID);
		}

		protected override void Render(HtmlTextWriter output)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat(@"
				<table cellpadding=0 cellspacing=0 class=lbgroup>
					<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup>{0}</th><th class=lbgroupr>&nbsp;</th></tr>
					<tr><td class=lbgroup colspan=3>", PageString("LoggedInAs"));


			sb.AppendFormat("<IFRAME src=\"{0}frmKeepAlive.aspx\" frameborder=\"0\" height=\"1\" width=\"1\" scrolling=\"no\"></IFRAME>"
				, WebPath.VirtualAppPath);					

			sb.Append("<table class=lbitem cellpadding=2 cellspacing=0 width=100%>");
			string userimg = Global.SelectedSkinVPath + "Images/Misc/User.gif";
			// The admin icon follows IsAdministrator, not only IsPrimaryAdmin.
			if(UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
				userimg = Global.SelectedSkinVPath + "Images/Misc/Admin.gif";
			sb.AppendFormat("<tr><td class=lbitem colspan=2><img border=0 align=absmiddle src=\"{1}\"> <b>{0}</b></td></tr>"
				, (UserHelper.CurrentAgent != null ? System.Web.HttpUtility.HtmlEncode(UserHelper.CurrentAgent.UserName) : PageString("AnonymousUser"))
				, userimg);
			
			if(UserHelper.CurrentAgent != null)
			{
				if(UserHelper.CurrentAgent.IsPrimaryAdmin == false)
				{
					// For three group relations with two active, the format below gets {0}=2 and
					// {1}=3.
					int GroupTotal = 0;
					int GroupTotalActive = 0;
					foreach(GroupAgentRelation GAR in GroupAgentRelation.GetByAgent(UserHelper.CurrentAgent.AgentID))
					{
						GroupTotal ++;
						if(GAR.IsActive)
							GroupTotalActive ++;
					}
					// The ReceivingIn resource is spliced into the format string itself, so any
					// literal brace in it makes AppendFormat throw.
					sb.AppendFormat(@"<table class=lbitem cellpadding=2 cellspacing=0 width=100%>
					<tr><td class=lbitem colspan=2>" + PageString("ReceivingIn") + "</td></tr>", GroupTotalActive, GroupTotal);
				}

				// ChangeStatus is also spliced into the format string, with the same brace rule.
				// The trailing tags close the inner table, the cell and the outer lbgroup table.
				sb.AppendFormat(@"
			<tr><td class=lbitem align=left><a class=lbitem href=""{2}"">" + PageString("ChangeStatus") + @"</a></td><td class=lbitem align=right><a class=lbitem href=""{1}"">{0}</a></td></tr>
						</table>
					</td></tr>
				</table>",
					PageString("LogOut"),
					WebPath.VirtualAppPath + "Logout.aspx",
					WebPath.VirtualAppPath + "Agent/frmActiveStatus.aspx");
			}
			else
			{
				// Anonymous users get only the closing tags for the table, cell and outer table
				// opened above.
				sb.AppendFormat(@"
						</table>
					</td></tr>
				</table>");
			}

			output.Write(sb.ToString());
		}
		#endregion
	}
}
