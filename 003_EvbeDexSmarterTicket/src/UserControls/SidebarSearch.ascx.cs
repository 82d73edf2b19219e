/*
 * Builds the sidebar ticket search box as a composite control, with a search text box, a
 * department list, a search-type list and a search button, each prefilled from the search state in
 * SearchInfo.Current. CreateChildControls lays these out in a table and gives them fixed IDs
 * inside this naming container, so posted values and the button's Click event reach the same
 * controls on postback. Render writes a titled group frame around the children, and only for a
 * logged-in agent. On click the chosen values are written back to SearchInfo.Current, and the
 * agent is redirected to the ticket list in search mode.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;

using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls
{
    [
        DefaultProperty("Text"),
            ToolboxData("<{0}:SidebarSearch runat=server></{0}:SidebarSearch>")
    ]
    public class SidebarSearch : WebControl, INamingContainer
    {	
        #region Declaration
        protected TextBox txtSearchString;
        protected DropDownList lstDepartment;
        protected DropDownList lstSearchType;
        protected SkinTextImageButton searchButton;
        #endregion
		
		/// <summary>
		/// Returns a culture-specific phrase
		/// </summary>
		/// <param name="ID">Resource ID</param>
		/// <returns>string of phrase</returns>
		protected string PageString(string ID)
		{
			return EvbeDex.Web.ResourceManager.GetGlobalResourceString("UserControls.SidebarSearch_" + ID);
		}
		
		protected override void CreateChildControls()
		{
			// Clearing first keeps a repeated call from adding a second table.
			Controls.Clear();
			
			Table tblSearch = new Table();
			tblSearch.EnableViewState = false;
			tblSearch.CellPadding = 2;
			tblSearch.CellSpacing = 0;
			tblSearch.CssClass = "lbitem";
			tblSearch.Width = Unit.Percentage(100);
			
			txtSearchString = new TextBox();
			txtSearchString.TextMode = TextBoxMode.SingleLine;
			txtSearchString.Width = Unit.Percentage(100);
			txtSearchString.CssClass = "sbsearchtext";
			txtSearchString.ID = "txtSearchString";
			
			// HttpContext.Current is null outside a request, such as in a designer, so the saved
			// search state is read only when it exists.
			if (HttpContext.Current != null)
			{
				txtSearchString.Text = SearchInfo.Current.info.SearchString;
			}

			TableRow tr;
			TableCell td;

			try
			{
				FreeTextBoxControls.Support.BrowserInfo info = FreeTextBoxControls.Support.BrowserInfo.GetBrowserInfo(HttpContext.Current);

				// Browsers that are not IE 5+, and Opera even when it reports as IE, get a fixed
				// 145-pixel width. If detection throws, for example on a missing user agent, the
				// 100% width stays.
				if ((!info.IsIE5plus || HttpContext.Current.Request.UserAgent.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("opera") >= 0))
				{
					// Opera, Netscape, Mozilla, etc.
					txtSearchString.Width = Unit.Pixel(145); 
				}
			}
			catch{}
			
			tr = new TableRow();
			td = new TableCell();
			td.CssClass = "lbitem";
			td.ColumnSpan = 2;
			td.Controls.Add(txtSearchString);
			tr.Cells.Add(td);

			tblSearch.Rows.Add(tr);
			
			
			lstDepartment = new DropDownList();
			lstDepartment.CssClass = "sbsearchfolder";
			lstDepartment.Width = Unit.Percentage(100);
			lstDepartment.ID = "lstDepartment";

			Agent agt = UserHelper.CurrentAgent;

			// The value "0" is the no-department-filter choice, and it is added even when no agent
			// is logged in.
			lstDepartment.Items.Add(new ListItem(PageString("AllDepartments"), "0"));
			
			try
			{
				if (agt != null)
				{
				
					Department[] deps;

					// Administrators can filter by every department; other agents only by
					// departments returned for their agent ID.
					if (agt.IsAdministrator)
					{
						deps = Department.GetAll();
					}
					else
					{
						deps = Department.GetByAgentId(agt.AgentID);
					}

					foreach (Department dep in deps)
					{					
						lstDepartment.Items.Add(new ListItem(dep.DepartmentName, dep.DepartmentID.ToString()));
					}
				}
				
			}
			catch{}

			try
			{
				FreeTextBoxControls.Support.BrowserInfo info = FreeTextBoxControls.Support.BrowserInfo.GetBrowserInfo(HttpContext.Current);

				if ((!info.IsIE5plus || HttpContext.Current.Request.UserAgent.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("opera") >= 0))
				{
					// Opera, Netscape, Mozilla, etc.
					lstDepartment.Width = Unit.Pixel(145); 
				}
			}
			catch{}
			
			try
			{
				if (HttpContext.Current != null)
				{
					// Setting SelectedValue to a value not in the list throws; the catch leaves
					// the first item, all departments, selected.
					lstDepartment.SelectedValue = SearchInfo.Current.info.DepartmentID.ToString();
				}
			}
			catch{}

			tr = new TableRow();
			td = new TableCell();
			td.CssClass = "lbitem";
			td.ColumnSpan = 2;
			td.Controls.Add(lstDepartment);
			tr.Cells.Add(td);

			tblSearch.Rows.Add(tr);
			
			lstSearchType = new DropDownList();
			lstSearchType.CssClass = "sbsearchfield";
			lstSearchType.ID = "lstSearchType";
			// The item values are the integer codes of Ticket.TicketSearchType that the click
			// handler parses back, so they must stay in step with that enum.
			lstSearchType.Items.Add(new ListItem(PageString("CommonFields"), "1"));
			lstSearchType.Items.Add(new ListItem(PageString("TicketID"), "4"));
			lstSearchType.Items.Add(new ListItem(PageString("Email"), "5"));
			lstSearchType.Items.Add(new ListItem(PageString("Subject"), "3"));
			
			try
			{
				if (HttpContext.Current != null)
				{
					lstSearchType.SelectedValue = ((int) SearchInfo.Current.info.SearchType).ToString();
				}
			}
			catch{}
			
			

			searchButton = new SkinTextImageButton();
			searchButton.ID = "searchButton";
			searchButton.ImageFile = "Icons/Search.gif";
			searchButton.ResourceIDGlobal = "@Search";
			searchButton.CssClass = "datagridbuttonbarlink";
			searchButton.Click += new EventHandler(searchButton_Click);
			
			tr = new TableRow();
			td = new TableCell();
			td.CssClass = "lbitem";
			td.Controls.Add(lstSearchType);
			tr.Cells.Add(td);

			td = new TableCell();
			td.CssClass = "lbitem";
			td.HorizontalAlign = HorizontalAlign.Right;
			td.Wrap = false;
			td.Controls.Add(searchButton);
			tr.Cells.Add(td);

			tblSearch.Rows.Add(tr);
			
			

			Controls.Add(tblSearch);
			
			base.CreateChildControls();
		}
		
	    protected override void Render(HtmlTextWriter output)
	    {
		    // Without a logged-in agent nothing is written, not even the frame, though the child
		    // controls are still created.
		    if (UserHelper.CurrentAgent == null) {return;}

		    output.Write(String.Format(
			    "\r\n\t\t\t\t" +
			    "<table cellpadding=0 cellspacing=0 class=lbgroup>" +
			    "\r\n\t\t\t\t\t" +
			    "<tr>" +
			    "<th class=lbgroupl>&nbsp;</th>" +
			    "<th class=lbgroup nowrap>{0}</th>" +
			    "<th class=lbgroupr>&nbsp;</th>" +
			    "</tr>" +
			    "\r\n\t\t\t\t\t" +
			    "<tr><td class=lbgroup colspan=3>", this.PageString("SearchTickets")));
		    this.RenderChildren(output);
		    output.Write("</td></tr></table>");
		}
		
		private void searchButton_Click(object sender, System.EventArgs e) 
		{
			SearchInfo si = SearchInfo.Current;
			

			// Both lists always have a selected item, so these parses read the value strings set
			// in CreateChildControls.
			si.info.SearchType = (Ticket.TicketSearchType) System.Int32.Parse(lstSearchType.SelectedValue);
			si.info.DepartmentID = System.Int32.Parse(lstDepartment.SelectedValue);

			si.info.SearchString = txtSearchString.Text.Trim();
			// Assigning the instance back stores the changed search state for the ticket list page
			// to read.
			SearchInfo.Current = si;

			// The fixed mode and sort parameters make the ticket page run this search, sorted by
			// elapsed time.
			HttpContext.Current.Response.Redirect(WebPath.VirtualAppPath + "Agent/frmTickets.aspx?mode=search&sort=ElapsedTimeSeconds");
		}

    }

}
