/*
 * Supplies the design-time view of SidebarActiveGroups as a fixed bracketed label instead of
 * running its render logic.
 */
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.UserControls
{
	public class SidebarActiveGroupsDesigner : System.Web.UI.Design.ControlDesigner 
	{
		public override string GetDesignTimeHtml() 
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
	
			sb.Append("[SidebarActiveGroups]"); 

			return sb.ToString();
		}
	}
}
