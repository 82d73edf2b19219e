using System;
using System.Web.UI;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls
{
	/// <summary>
	/// Summary description for SidebarCommon.
	/// </summary>
	public class SidebarCommon
	{
		/// <summary>Find the parent CustomPage object for a child control</summary>
		/// <param name="c">Child control</param>
		/// <returns>CustomPage</returns>
		public static CustomPage GetParentPage(Control c)
		{
			// Walks up the Parent chain and returns null when no ancestor is a CustomPage. The
			// starting control itself is never returned, even if it is a CustomPage.
			CustomPage ParentPage = null;
			while(!(c is CustomPage) && c != null)
			{
				c = c.Parent;
				if(c is CustomPage)
					ParentPage = (CustomPage)c;
			}
			return ParentPage;
		}

		/// <summary>Get a global string</summary>
		/// <param name="ID">Global resource string ID</param>
		/// <returns>string</returns>
		public static string GlobalString(string ID)
		{
			return ResourceManager.GetGlobalResourceString(ID);
		}

		/// <summary>Gets the prepended text for a group table</summary>
		/// <param name="Title">Group title text</param>
		/// <returns>string</returns>
		public static string GetPreText(string Title)
		{
			// Leaves the inner row and cell open; always pair with GetPostText.
			return String.Format("<table cellpadding=\"0\" cellspacing=\"0\" class=\"lbgroup\"><tr>" +
				"<th class=\"lbgroupl\">&nbsp;</th>" +
				"<th class=\"lbgroup\">{0}</th>" +
				"<th class=\"lbgroupr\">&nbsp;</th></tr>" +
				"<tr><td class=\"lbgroup\" colspan=\"3\"><table class=\"lbitem\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\"><tr>" +
				"<td class=\"lbitem\">", Title);

		}

		/// <summary>Gets the prepended text for a group table in a highlight style</summary>
		/// <param name="Title">Group title text</param>
		/// <returns>string</returns>
		public static string GetPreTextHilite(string Title)
		{
			// Same shape as GetPreText, with highlight classes on the table and cells; the header
			// cells keep the plain classes.
			return String.Format("<table cellpadding=\"0\" cellspacing=\"0\" class=\"lbgrouphilite\"><tr>" +
				"<th class=\"lbgroupl\">&nbsp;</th>" +
				"<th class=\"lbgroup\">{0}</th>" +
				"<th class=\"lbgroupr\">&nbsp;</th></tr>" +
				"<tr><td class=\"lbgrouphilite\" colspan=\"3\"><table class=\"lbitemhilite\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\"><tr>" +
				"<td class=\"lbitemhilite\">", Title);
		}

		/// <summary>Gets the appended text for a group table</summary>
		/// <returns>string</returns>
		public static string GetPostText()
		{
			// Closes cell, row, inner table, outer cell, row and outer table, matching both
			// pre-text methods.
			return "</td></tr></table></td></tr></table>";
		}
	}
}
