/*
 * Renders the sidebar task box, whose contents depend on whether an agent is signed in and on site
 * settings. A knowledge base search link appears when the KB is enabled for the current audience:
 * public for visitors, private for agents. Visitors then get ticket links plus an optional login
 * link, and agents get the configured quick links. The header table is opened in one of two places
 * and closed at the end only when renderLinks is set, so those decisions must stay in step.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.UserControls
{
	/// <summary>
	/// Summary description for SidebarLinks.
	/// </summary>
	[
	DefaultProperty("Visible"),
	System.Web.UI.ToolboxData("<{0}:SidebarLinks runat=server></{0}:SidebarLinks>"),
	Designer(typeof(SidebarLinksDesigner))
	]
	public class SidebarLinks : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Walks up the Parent chain from this control to the nearest CustomPage, and returns null
		/// if the top of the tree is reached without one.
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
			// Prefixes "Skins._controls.SidebarLinks_" to ID, so "SearchKB" reads
			// "Skins._controls.SidebarLinks_SearchKB".
			return Web.ResourceManager.GetGlobalResourceString("Skins._controls.SidebarLinks_" + ID);
		}

		protected override void Render(HtmlTextWriter output)
		{
			bool renderLinks = false;
			
			bool showKBLinks = false;
			// Visitors follow the public KB setting and agents follow the private one. Exactly one
			// of these two lines can apply.
			if(UserHelper.CurrentAgent == null && Global.Settings.DB_KBEnabledPublic) { showKBLinks = true; }
			if(UserHelper.CurrentAgent != null && Global.Settings.DB_KBEnabledPrivate) { showKBLinks = true; }

			if (showKBLinks)
			{
				output.Write(
					String.Format(@"
				<table cellpadding=0 cellspacing=0 class=lbgroup>
					<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup nowrap>{0}</th><th class=lbgroupr>&nbsp;</th></tr>
					<tr><td class=lbgroup colspan=3><table class=lbitem cellpadding=2 cellspacing=0 width=100%>", Web.ResourceManager.GetGlobalResourceString("Skins._controls.SidebarLinks_Tasks")));


				// The KB link runs the client function BringUpPage with the KB page path instead
				// of navigating directly.
				output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"javascript:BringUpPage('{1}')\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"javascript:BringUpPage('{1}')\">{0}</a></td></tr>"
					, PageString("SearchKB")
					, WebPath.VirtualAppPath + "Customer/KB.aspx"
					, Global.SelectedSkinVPath + "Images/Icons/Search.gif"
					));
				// Marks the opened header so the closing tags are written at the end.
				renderLinks = true;
			}
			else
			{
				// Visitors always get task links below, and agents get quick links when configured,
				// so the header is opened even when knowledge base links are off.
				if(UserHelper.CurrentAgent == null || Global.Settings.DB_QuickLinks.Trim().Length > 0)
				{
					output.Write(
						String.Format(@"
					<table cellpadding=0 cellspacing=0 class=lbgroup>
						<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup nowrap>{0}</th><th class=lbgroupr>&nbsp;</th></tr>
						<tr><td class=lbgroup colspan=3><table class=lbitem cellpadding=2 cellspacing=0 width=100%>", Web.ResourceManager.GetGlobalResourceString("Skins._controls.SidebarLinks_Tasks")));
				}
			}

			if(UserHelper.CurrentAgent == null)
			{
				// Visitors always get these rows, and the header was opened for them in either
				// branch above, so the closing tags are needed.
				renderLinks = true;
				output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"{1}\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\">{0}</a></td></tr>"
					, Web.ResourceManager.GetGlobalResourceString("Customer.SubmitTicket_TITLE")
					, WebPath.VirtualAppPath + "Customer/SubmitTicket.aspx"
					, Global.SelectedSkinVPath + "Images/Icons/Send.gif"
					));
				output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"{1}\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\">{0}</a></td></tr>"
					, Web.ResourceManager.GetGlobalResourceString("Customer.GetTickets_TITLE")
					, WebPath.VirtualAppPath + "Customer/GetTickets.aspx"
					, Global.SelectedSkinVPath + "Images/Icons/Download.gif"
					));
				output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"{1}\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\">{0}</a></td></tr>"
					, Web.ResourceManager.GetGlobalResourceString("Customer.ViewTicket_TITLE")
					, WebPath.VirtualAppPath + "Customer/ViewTicket.aspx"
					, Global.SelectedSkinVPath + "Images/Icons/Search.gif"
					));
				// The login link appears only when the session value "ShowLogin" is exactly the
				// string "true".
				if(System.Web.HttpContext.Current.Session["ShowLogin"] != null && System.Web.HttpContext.Current.Session["ShowLogin"].ToString() == "true")
					output.Write(String.Format("<tr><td class=lbitem colspan=2><a class=lbitem href=\"{1}\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\">{0}</a></td></tr>"
						, Web.ResourceManager.GetGlobalResourceString("UserControls.SidebarLinks_Login")
						, WebPath.VirtualAppPath + "Login.aspx"
						, Global.SelectedSkinVPath + "Images/Icons/Login.gif"
						));
			}
			else // Agent
			{
				// Quick links
				if(Global.Settings.DB_QuickLinks.Trim().Length > 0)
				{
					// Ensures the first nonblank link gets no "<br />" and each later link gets
					// one before it.
					bool needToShowSeparator = true;
					output.Write("<tr><td class=lbitem colspan=2>");
					// Each line is one link. Trim also drops a trailing carriage return from
					// Windows line endings, and blank lines are skipped.
					foreach(string vh in Global.Settings.DB_QuickLinks.Split('\n'))
					{
						string curlink = vh.Trim();
						if (curlink.Length == 0) continue;

						if(needToShowSeparator) 
							needToShowSeparator = false;
						else
							output.Write("<br />");

						// If DB_QuickLinks trims to a non-empty string, at least one line is
						// nonblank. That keeps this flag in step with the header opened above.
						renderLinks = true;
						// Splits at the first ',', ';' or '|' into at most two parts.
						// "page.aspx|Help, FAQ" gives href "page.aspx" and text "Help, FAQ". A
						// line with no separator is used as both the href and the text.
						string[] parsedvh = curlink.Split(new char[]{',', ';', '|'}, 2);
						if(parsedvh.Length == 1)
						{
							output.Write(String.Format("<a class=lbitem href=\"{1}\" target=\"_blank\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\" target=\"_blank\">{0}</a>"
								, parsedvh[0]
								, parsedvh[0]
								, Global.SelectedSkinVPath + "Images/Icons/Transfer.gif"
								));
						}
						else
						{
							output.Write(String.Format("<a class=lbitem href=\"{1}\" target=\"_blank\"><img border=0 align=absmiddle src='{2}'></a> <a class=lbitem href=\"{1}\" target=\"_blank\">{0}</a>"
								, parsedvh[1]
								, parsedvh[0]
								, Global.SelectedSkinVPath + "Images/Icons/Transfer.gif"
								));
						}
					}
					// Closes the single cell that holds all quick links.
					output.Write("</td></tr>");
				}
			}
			// For example, an agent with the private KB off and no quick links opened nothing, so
			// nothing is closed either.
			if(renderLinks)
				output.Write("</table></td></tr></table>");
		}
	}
}
