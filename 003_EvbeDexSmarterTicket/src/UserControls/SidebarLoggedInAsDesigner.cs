/*
 * Gives the designer a fixed preview of SidebarLoggedInAs: the lbgroup and lbitem table with a
 * static user line and an administrator link. It is built without reading the current user or
 * group data. In the verbatim string, doubled quotes produce single quote characters in the
 * markup.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls
{
	public class SidebarLoggedInAsDesigner : System.Web.UI.Design.ControlDesigner 
	{
		public override string GetDesignTimeHtml() 
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			SidebarLoggedInAs SLIA = (SidebarLoggedInAs)Component;

			sb.Append(
				String.Format(@"
				<table cellpadding=0 cellspacing=0 class=lbgroup>
					<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup>Logged In As</th><th class=lbgroupr>&nbsp;</th></tr>
					<tr><td class=lbgroup colspan=3>
						<table class=lbitem cellpadding=2 cellspacing=0 width=100%>
							<tr><td class=lbitem colspan=2><b>admin</b></td></tr>
							<tr><td class=lbitem colspan=2 align=right><a class=lbitem href=""#"">(System Administrator)</a></td></tr>
						</table>
					</td></tr>
				</table>"));
			return sb.ToString();
		}
	}
}
