/*
 * Shows a highlighted notice box only to the primary administrator, and only when licensing
 * reports the free version. Other users get empty output. Render builds the markup in a
 * StringBuilder between the SidebarCommon open and close wrappers, then writes it once at the end.
 * If anything inside the try throws, whatever was appended before the exception is still written.
 */
using System.Web.UI;
using System.Text;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls
{
	/// <summary>
	/// Summary description for SidebarFreeVersion.
	/// </summary>
	public class SidebarFreeVersion : System.Web.UI.WebControls.WebControl
	{
		#region Methods

		/// <summary>Get the pages resource string value</summary>
		/// <param name="ID">Resource string ID</param>
		/// <returns>string</returns>
		protected string PageString(string ID)
		{
			// Prefixes "Skins._controls.SidebarFreeVersion_" to ID, so "Header" reads
			// "Skins._controls.SidebarFreeVersion_Header".
			return SidebarCommon.GlobalString("Skins._controls.SidebarFreeVersion_" + ID);
		}

		/// <summary>Renders the HTML</summary>
		/// <param name="output">HtmlTextWriter</param>
		protected override void Render(HtmlTextWriter output)
		{
			StringBuilder sb = new StringBuilder();
			try
			{
				// The null check comes first, so IsPrimaryAdmin is read only when an agent is
				// signed in.
				bool isAdmin = (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsPrimaryAdmin);
				if(isAdmin && HelperClasses.Licensing.IsFreeVersion)
				{
					// free version
					sb.Append(SidebarCommon.GetPreTextHilite(PageString("Header"))); 
					
					// This table nests inside the cell opened by GetPreTextHilite, and GetPostText
					// closes that cell.
					sb.Append("<table class=\"lbitemhilite\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\">");
					sb.AppendFormat("<tr><td class=\"lbitemhilite\" id=\"freeversiontext2q9876\" name=\"freeversiontext2q9876\">{0}</td></tr>", PageString("BodyText"));
					sb.AppendFormat("<tr><td class=\"lbitemhilite\" id=\"freeversiontext2q9877\" name=\"freeversiontext2q9877\">{0}</td></tr>", PageString("BodyText2"));
					// The closing link points to the system admin activation page under the
					// application's virtual path.
					sb.AppendFormat("<tr><td class=\"lbitemhilite\" align=\"right\"><a href=\"{0}\">{1}</a></td></tr>", WebPath.VirtualAppPath + "SystemAdmin/frmActivation.aspx", PageString("MoreInformation"));
					sb.Append("</table>");
					sb.Append(SidebarCommon.GetPostText());	
				}
			}
			catch
			{
			}
			output.Write(sb.ToString());
		}
		#endregion
	}
}
