/*
 * Supplies the design-time preview of SidebarLinks: a fixed table with the runtime box's lbgroup
 * and lbitem classes and static header and body text. It shows the layout without reading the
 * current user, the session or the site settings.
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
	public class SidebarLinksDesigner : System.Web.UI.Design.ControlDesigner 
	{
		public override string GetDesignTimeHtml() 
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			SidebarLinks SL = (SidebarLinks)Component;
			sb.Append(
				String.Format(@"
				<table cellpadding=0 cellspacing=0 class=lbgroup>
					<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup>Logged In As</th><th class=lbgroupr>&nbsp;</th></tr>
					<tr><td class=lbgroup colspan=3>
						<table class=lbitem cellpadding=2 cellspacing=0 width=100%>
							<tr><td class=lbitem colspan=2><b>Links</b></td></tr>
						</table>
					</td></tr>
				</table>"));
			return sb.ToString();
		}
	}
}
