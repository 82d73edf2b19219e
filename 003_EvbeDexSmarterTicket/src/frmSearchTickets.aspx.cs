/*
 * Builds the advanced ticket search form and passes the chosen criteria on to the ticket list
 * page. On first load it sets the date range to the last month and fills the group, agent and sort
 * lists. It then replaces those defaults with the previous advanced search held in
 * SearchInfo.Advanced, so the lists must be filled before LoadLastSearch selects values in them.
 * The search button copies the form back into that SearchInfo object and rejects a search with no
 * field or no status checked. Otherwise it stores the search and redirects to frmTickets.aspx in
 * advsearch mode with a sort parameter.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;

namespace EvbeDex.SmarterTicket
{
	public class frmSearchTickets : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SearchButton;
		protected System.Web.UI.WebControls.TextBox SearchText;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkIncludeTicketNumber;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkIncludeSubject;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkIncludeEmailAddress;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkIncludeBody;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkIncludeResolutions;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkIncludeNotes;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar cdStart;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar cdEnd;
		protected System.Web.UI.WebControls.DropDownList lstGroup;
		protected System.Web.UI.WebControls.DropDownList lstAgent;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkIncludeDeletedItems;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkOpen;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkWaiting;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkClosed;
		protected EvbeDex.Web.Controls.AutoLabel SearchTextLabel;
		protected EvbeDex.Web.Controls.AutoLabel DateCriteriaLabel;
		protected EvbeDex.Web.Controls.AutoLabel GroupCriteriaLabel;
		protected EvbeDex.Web.Controls.AutoLabel AgentCriteriaLabel;
		protected EvbeDex.Web.Controls.AutoLabel SearchFieldsLabel;
		protected EvbeDex.Web.Controls.AutoLabel SearchOptionsLabel;
		protected EvbeDex.Web.Controls.AutoLabel SortByLabel;
		protected System.Web.UI.WebControls.DropDownList lstSortBy;
		protected EvbeDex.Web.Controls.AutoCheckbox ChkTicketsWithResolutionsOnly;
	
		public frmSearchTickets()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			AutoFocusControl = "SearchText";
			
			if(!IsPostBack)
			{
				// Default range is one month back from today; AddMonths clamps to the month's end,
				// so 31 March gives a start of 28 or 29 February.
				cdEnd.DateValue = DateTime.Now.ToShortDateString();
				cdStart.DateValue = DateTime.Now.AddMonths(-1).ToShortDateString();

				// The lists are filled before LoadLastSearch because it selects saved values
				// inside them.
				PopulateGroups();
				PopulateAgents();
				PopulateSortBy();

				LoadLastSearch();
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			SearchButton.Click += new System.EventHandler(this.SearchButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion


		/// <summary>
		/// Item values hold three kinds: "0" for any group, "D" plus an id for a department, and a
		/// bare number for an agent group, listed as "Department / Group". For example, department
		/// 3 gives "D3" and its group 7 gives "7". Administrators see every department; other
		/// agents see only the departments returned for their agent id. SearchButton_Click decodes
		/// the "D" prefix.
		/// </summary>
		private void PopulateGroups()
		{
			lstGroup.Items.Clear();
			lstGroup.Items.Add(new ListItem(PageString("AnyGroup"), "0"));
		
			
			Department[] deps = null;

			if(UserHelper.CurrentAgent.IsAdministrator)
			{
				deps = Department.GetAll();
			}
			else
			{
				deps = Department.GetByAgentId(UserHelper.CurrentAgent.AgentID);
			}
			
			foreach(Department d in deps)
			{
				lstGroup.Items.Add(new ListItem(d.DepartmentName, "D" + d.DepartmentID.ToString()));
				foreach(AgentGroup g in AgentGroup.GetByDepartment(d.DepartmentID, false))
				{
					lstGroup.Items.Add(new ListItem(d.DepartmentName + " / " + g.GroupName, g.GroupID.ToString()));
				}
			}
			
			lstGroup.SelectedIndex = 0;
		}		

		/// <summary>
		/// Item values are the integer of each SortByOptions member, and NewestFirst is
		/// preselected.
		/// </summary>
		private void PopulateSortBy()
		{
			lstSortBy.Items.Clear();

			// email is order newest - oldest by default
			lstSortBy.Items.Add(new ListItem(PageString("SortOldestFirst"), ((int)Ticket.SortByOptions.OldestFirst).ToString()));
			lstSortBy.Items.Add(new ListItem(PageString("SortNewestFirst"), ((int)Ticket.SortByOptions.NewestFirst).ToString()));
			lstSortBy.SelectedValue = ((int)Ticket.SortByOptions.NewestFirst).ToString();
		}

		private void PopulateAgents()
		{
			// "0" stands for any agent, and SearchButton_Click parses it to AgentID 0.
			lstAgent.Items.Clear();
			lstAgent.Items.Add(new ListItem(PageString("AnyAgent"), "0"));
			
			foreach(EvbeDex.SmarterTicket.Data.Agent a in EvbeDex.SmarterTicket.Data.Agent.GetAll())
			{
				lstAgent.Items.Add(new ListItem(a.UserName, a.AgentID.ToString()));
			}
			lstAgent.SelectedIndex = 0;
		}

		private void LoadLastSearch()
		{
			SearchInfo si = SearchInfo.Advanced;

			// A saved search is restored only when it was an advanced one; otherwise the
			// first-load defaults stay.
			if(si.info.SearchType == Ticket.TicketSearchType.Advanced)
			{
                SearchText.Text = si.info.SearchString;

				ChkIncludeTicketNumber.Checked = si.info.IncludeTicketNumber;
				ChkIncludeSubject.Checked = si.info.IncludeSubject;
				ChkIncludeEmailAddress.Checked = si.info.IncludeEmailAddress;
				ChkIncludeBody.Checked = si.info.IncludeBodyText;
				ChkIncludeResolutions.Checked = si.info.IncludeResolutions;
				ChkIncludeNotes.Checked = si.info.IncludeNotes;
                ChkIncludeDeletedItems.Checked = si.info.IncludeDeletedItems;
				ChkTicketsWithResolutionsOnly.Checked = si.info.TicketsWithResolutionsOnly;

				ChkOpen.Checked = si.info.OpenTickets;
				ChkWaiting.Checked = si.info.WaitingTickets;
				ChkClosed.Checked = si.info.ClosedTickets;

				// A start of DateTime.MinValue or an end of DateTime.MaxValue shows as an empty
				// box, so that side of the range is left open.
				if(si.info.IncludeDateRange == true)
				{
					// Start date
					if(si.info.StartDate == DateTime.MinValue)
						cdStart.DateValue = "";
					else					
						cdStart.DateValue = si.info.StartDate.ToShortDateString();

					// End date
					if(si.info.EndDate == DateTime.MaxValue)
						cdEnd.DateValue = "";
					else					
						cdEnd.DateValue = si.info.EndDate.ToShortDateString();
				}
				else
				{
					// A saved search with no date range clears both boxes, overriding the
					// one-month default.
					cdStart.DateValue = "";
					cdEnd.DateValue = "";
				}

				// Sort
				try
				{
					// Setting SelectedValue to a value that is not in the list throws
					// ArgumentOutOfRangeException. This can happen, for example, with a department
					// the agent no longer sees; the error is swallowed and the default selection
					// is kept.
					lstSortBy.SelectedValue = ((int)si.info.SortBy).ToString();
				}
				catch{}

				// group
				if(si.info.GroupID != 0)
				{
					try
					{
						lstGroup.SelectedValue = si.info.GroupID.ToString();
					}
					catch{}
				}
				else if(si.info.DepartmentID != 0)
				{
					try
					{
						lstGroup.SelectedValue = "D" + si.info.DepartmentID.ToString();
					}
					catch{}
				}

				// agent
				if(si.info.AgentID != 0)
				{
					try
					{
						lstAgent.SelectedValue = si.info.AgentID.ToString();
					}
					catch{}
				}
			}
		}

		private void SearchButton_Click(object sender, System.EventArgs e)
		{
			SearchInfo si = SearchInfo.Advanced;
			
			si.info.SearchType = Ticket.TicketSearchType.Advanced;
			si.info.SearchString = SearchText.Text;

			si.info.IncludeTicketNumber = ChkIncludeTicketNumber.Checked;
			si.info.IncludeSubject = ChkIncludeSubject.Checked;
			si.info.IncludeEmailAddress = ChkIncludeEmailAddress.Checked;
			si.info.IncludeBodyText = ChkIncludeBody.Checked;
			si.info.IncludeResolutions = ChkIncludeResolutions.Checked;
			si.info.IncludeNotes = ChkIncludeNotes.Checked;
			si.info.IncludeDeletedItems = ChkIncludeDeletedItems.Checked;
			si.info.TicketsWithResolutionsOnly = ChkTicketsWithResolutionsOnly.Checked;

			si.info.OpenTickets = ChkOpen.Checked;
			si.info.WaitingTickets = ChkWaiting.Checked;
			si.info.ClosedTickets = ChkClosed.Checked;

			// When both boxes are empty there is no date filter. When only one is empty that side
			// is opened: the start becomes MinValue and the end becomes MaxValue minus one day.
			// Parse reads the culture-formatted text that ToShortDateString wrote.
			if(cdStart.DateValue == "" && cdEnd.DateValue == "")
			{
				si.info.IncludeDateRange = false;
			}
			else
			{
				si.info.IncludeDateRange = true;
				if(cdStart.DateValue == "")
					si.info.StartDate = DateTime.MinValue;
				else					
					si.info.StartDate = DateTime.Parse(cdStart.DateValue);

				if(cdEnd.DateValue == "")
					si.info.EndDate = DateTime.MaxValue.AddDays(-1);
				else					
					si.info.EndDate = DateTime.Parse(cdEnd.DateValue);
			}
			
			
			// Both checks return before SearchInfo.Advanced is assigned and before the redirect,
			// and ResultFailure shows the message.
			if(si.info.IncludeTicketNumber == false && si.info.IncludeSubject == false && si.info.IncludeEmailAddress == false
				&& si.info.IncludeBodyText == false && si.info.IncludeResolutions == false && si.info.IncludeNotes == false)
			{
				ResultFailure = PageString("Error_CheckAFieldToSearch");
				return;
			}

			if(si.info.OpenTickets == false && si.info.WaitingTickets == false && si.info.ClosedTickets == false)
			{
				ResultFailure = PageString("Error_CheckAnOptionToSearch");
				return;
			}

			// Decodes the group list value: "D3" gives DepartmentID 3 and GroupID 0, "7" gives
			// GroupID 7 and DepartmentID 0, and "0" gives 0 for both, meaning any.
			if(lstGroup.SelectedValue.StartsWith("D"))
			{
				si.info.DepartmentID = int.Parse(lstGroup.SelectedValue.Substring(1));
				si.info.GroupID = 0;
			}
			else
			{
				si.info.DepartmentID = 0;
				si.info.GroupID = int.Parse(lstGroup.SelectedValue);
			}

			si.info.SortBy = (EvbeDex.SmarterTicket.Data.Ticket.SortByOptions) int.Parse(lstSortBy.SelectedValue);
			si.info.AgentID = int.Parse(lstAgent.SelectedValue);

			// Stored before the redirect, and the next first load of this form reads it back
			// through LoadLastSearch.
			SearchInfo.Advanced = si;
            
			string sortQuery = "";
			// NewestFirst sorts ElapsedTimeSeconds ascending and OldestFirst sorts it descending.
			// Any other value adds no sort parameter.
			if(si.info.SortBy == Ticket.SortByOptions.NewestFirst)
				sortQuery = "&sort=ElapsedTimeSeconds";
			else if(si.info.SortBy == Ticket.SortByOptions.OldestFirst)
				sortQuery = "&sort=ElapsedTimeSeconds desc";
            
			Response.Redirect("frmTickets.aspx?mode=advsearch" + sortQuery);
		}
	}
}
