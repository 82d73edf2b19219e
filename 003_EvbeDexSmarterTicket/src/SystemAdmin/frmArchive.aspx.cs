using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.HelperClasses.Archiving;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Admin page for one archive, with three panels (details, search form, result list) chosen by
	/// the "type" query value; the chosen archive and the last search live in session.
	/// </summary>
	public class frmArchive : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		/// <summary>
		/// Resource key for the text shown in place of a date that was never set.
		/// </summary>
		private const string NA = "@NonApplicable";
		/// <summary>
		/// Standard .NET "f" format: full date with short time.
		/// </summary>
		private const string DF = "f";
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.Web.Controls.AutoLabel ArchiveNameLabel;
		protected EvbeDex.Web.Controls.AutoLabel ArchiveDateToLabel;
		protected EvbeDex.Web.Controls.AutoLabel ArchivedTicketsDeletedLabel;
		protected EvbeDex.Web.Controls.AutoLabel WaitingTicketsClosedDateLabel;
		protected EvbeDex.Web.Controls.AutoLabel WaitingTicketsActivityDateLabel;
		protected System.Web.UI.WebControls.Label ArchiveNameValue;
		protected System.Web.UI.WebControls.Label ArchiveDateToValue;
		protected System.Web.UI.WebControls.Label LastVerificationValue;
		protected System.Web.UI.WebControls.Label ArchivedTicketsDeletedValue;
		protected System.Web.UI.WebControls.Label WaitingTicketsClosedDateValue;
		protected System.Web.UI.WebControls.Label WaitingTicketsActivityDateValue;
		protected System.Web.UI.WebControls.Panel pnlPageForm;
		
		
		protected EvbeDex.Web.Controls.AutoLabel ArchiveTimeLabel;
		protected EvbeDex.Web.Controls.AutoLabel TicketCountLabel;
		protected EvbeDex.Web.Controls.AutoLabel LastVerificationLabel;
		protected EvbeDex.Web.Controls.AutoLabel ScheduledTicketsCountLabel;
		protected System.Web.UI.WebControls.Label ScheduledTicketsCountValue;
		protected System.Web.UI.WebControls.Label ArchiveTimeValue;
		protected System.Web.UI.WebControls.Label TicketCountValue;
		
		protected EvbeDex.Web.Controls.AutoLabel ArchiveValidLabel;
		protected System.Web.UI.WebControls.Label ArchiveValidValue;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Panel pnlSearchArchive;
		protected System.Web.UI.HtmlControls.HtmlTableRow Tr1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton btnSearchThisArchive;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton btnToArchives;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton btnToArchiveInfo;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton btnPerformSearch;
		protected System.Web.UI.WebControls.Panel pnlArchiveInfo;
		protected System.Web.UI.WebControls.DropDownList ddGroups;
		protected System.Web.UI.WebControls.TextBox txtSearchParameter;
		protected System.Web.UI.WebControls.Label SearchThisArchiveLabel;
		protected EvbeDex.Web.Controls.AutoLabel lblSearchText;
		protected EvbeDex.Web.Controls.AutoLabel lblGroupCriteria;
		protected EvbeDex.Web.Controls.AutoLabel lblAgentCriteria;
		protected EvbeDex.Web.Controls.AutoLabel lblSearchFields;
		protected EvbeDex.Web.Controls.AutoCheckbox chkTicketNumber;
		protected EvbeDex.Web.Controls.AutoCheckbox chkEmailAddress;
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton btnToSearchResults;
		protected System.Web.UI.WebControls.Label lblSearchResultTitle;
		protected System.Web.UI.WebControls.Panel pnlTicketList;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFrontLine;

		
		public frmArchive()
		{
			SkinPart = "Standard";
			AdminOnly = true;
			AddNoCacheHeadItems();
		}
		// Link up the events for this page
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		// Code to link up the page events
		private void InitializeComponent()
		{
			this.HoverGridResults.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.HoverGridResults_ItemCommand);
			this.btnSearchThisArchive.Click += new EventHandler(btnSearchThisArchive_Click);
			this.btnPerformSearch.Click += new EventHandler(btnPerformSearch_Click);
			this.btnToArchiveInfo.Click += new EventHandler(btnToArchiveInfo_Click);
			this.btnToSearchResults.Click += new EventHandler(btnToSearchResults_Click);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new EventHandler(Page_Load);
		}
		
		/// <summary>
		/// The steps run in this order so that a link carrying "name" stores the archive in session
		/// before the null check below, letting a first visit with both "name" and "type" get
		/// through.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			SmartNavigation=true;
			//Page coded defensively so it doesn't matter if we come in with a post back, with or without archive info session variable and if we've just selected an archive or are doing anything else...
			//Because of this, the logic for spinning all of this around can end up a little crazy...

			//not really an issue here... since nothing else will let you get here without an archive info value, but will still use it just in case, I guess.
			bool validPageNavigation = false;
			//If you're just selecting an archive, need to load up the information and redirect.
			if (Request.QueryString["name"] != null)
			{
				SessionHelper.ArchiveInfo = ShowArchiveDetails(Request.QueryString["name"]);
			}
			//if there is no archive selected, we need to close this page and return to the archives page.
			if (SessionHelper.ArchiveInfo == null || Request.QueryString["type"] == null)
			{
				// Redirect with true ends the request here, so the switch below never sees a null
				// "type".
				Response.Redirect("frmArchives.aspx",true);
			}
			
			// Matched case-insensitively; any other value falls through to the redirect at the
			// end.
			switch (Request.QueryString["type"].ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
				//default tells us which page is showing with the archive info.  If we are redirected or start with no page info, 
				//we will be sent to the archive.info page and the respective code within that portion of the switch for every page required will be run (to poulate dropdowns for example)
				case "info":
					// No panel visibility is changed for the details view.
					validPageNavigation = true;
					break;
				//shows the search page in fromt of the search results.
				case "search":
					pnlArchiveInfo.Visible=false;
					pnlSearchArchive.Visible=true;
					pnlTicketList.Visible=false;
					//if we have a session value here, we want to use it even if this page is loaded independently, so people can navigate back to search results.
					if (SessionHelper.ArchiveInfo != null)
					{
						// Here IsPostBack is the clearForm argument: on a first load the fields
						// are refilled from the last search, and on a postback they are not.
						GetSearchFormReady(SessionHelper.ArchiveInfo.ArchiveName, IsPostBack);
					}
					validPageNavigation = true;
					break;
				//shows the search results in fromt of the search page
				case "results":
					pnlArchiveInfo.Visible=false;
					pnlSearchArchive.Visible=false;
					pnlTicketList.Visible=true;
					//If we launch this independently without any session, we want to get out and go to the archive page...
					if (SessionHelper.TicketSearchResults != null)
					{
						// The grid is only filled when a search has been saved; otherwise the list
						// panel shows empty.
						ShowTicketList();
					}
					validPageNavigation = true;
					break;
			}
			//only will get here if invlaid parameter was added to the url for this page and we have no archive info session value.
			//If we did get a page load with an archive info session, it would just bump back to that page instead of the base archive page.
			if (!validPageNavigation)
			{
				Response.Redirect("frmArchives.aspx",true);
			}
		}

		private ArchiveInfo ShowArchiveDetails(string name)
		{
			// The archive folder is the archives root plus the "name" query value.
			ArchiveInfo archive = new ArchiveInfo(Path.Combine(WebPath.PhysicalArchivesPath, name));
			
			ArchiveNameValue.Text = archive.ArchiveName;
			
			// DateTime.MinValue marks a date that was never set, and the not-applicable text is
			// shown instead. The same rule applies to every date below.
			if (archive.DateTicketsArchivedUpTo != DateTime.MinValue)
			{
				ArchiveDateToValue.Text = archive.DateTicketsArchivedUpTo.ToString(DF);
			}
			else
			{
				ArchiveDateToValue.Text = GlobalString(NA);
			}

			ArchivedTicketsDeletedValue.Text = archive.TicketsAndAttachmentsDeleted.ToString();

			if (archive.DateWaitingTicketsWithNoActivityOpenedUpTo != DateTime.MinValue)
			{
				WaitingTicketsClosedDateValue.Text = archive.DateWaitingTicketsWithNoActivityOpenedUpTo.ToString(DF);
			}
			else
			{
				WaitingTicketsClosedDateValue.Text = GlobalString(NA);
			}

			if (archive.DateWaitingTicketsWithNoActivityToCloseUpTo != DateTime.MinValue)
			{
				WaitingTicketsActivityDateValue.Text = archive.DateWaitingTicketsWithNoActivityToCloseUpTo.ToString(DF);
			}
			else
			{
				WaitingTicketsActivityDateValue.Text = GlobalString(NA);
			}
			
			ArchiveValidValue.Text = archive.Status.ToString();
			
			if (archive.CreateTime != DateTime.MinValue)
			{
				ArchiveTimeValue.Text = archive.CreateTime.ToString(DF);
			}
			else
			{
				ArchiveTimeValue.Text = GlobalString(NA);
			}
			
			TicketCountValue.Text = archive.TicketCount.ToString();
			ScheduledTicketsCountValue.Text = archive.ScheduledTicketsCount.ToString();
			if (archive.VerificationDate != DateTime.MinValue)
			{
				LastVerificationValue.Text = archive.VerificationDate.ToString(DF);
			}
			else
			{
				LastVerificationValue.Text = GlobalString(NA);
			}

			// Only searchable archives offer the search button.
			if (archive.Searchable)
			{
				btnSearchThisArchive.Visible = true;
			}
			else
			{
				btnSearchThisArchive.Visible = false;
			}
			// Returned so Page_Load can keep it in session for later requests.
			return archive;
		}

		private void btnSearchThisArchive_Click(object sender, EventArgs e)
		{
			pnlArchiveInfo.Visible=false;
			pnlSearchArchive.Visible=true;
			//want to keep the search form filled if the user has hit the search button...won't over write the values below if we have a search input value to keep...
			GetSearchFormReady(SessionHelper.ArchiveInfo.ArchiveName, false);
		}
		
		/// <summary>
		/// Runs the ticket-number and e-mail searches on the same text, then applies the group
		/// filter. Nothing removes a ticket found by both searches, so it can be listed twice.
		/// </summary>
		private void btnPerformSearch_Click(object sender, EventArgs e)
		{
			//first do all of our error checking...failure conditions and return to this page.
			if (SessionHelper.ArchiveInfo == null)
			{
				ResultFailure = PageString("NullArchiveError");
				return;
			}

			//Don't like the methods in the ticket info, but the time crunch won't let me, so far, find a better way to search this collection for multiple values and get them back.
			//nor the combining of splitting of ticket objects to produce a unified result...so jumping through hoops...
			ArrayList results = new ArrayList();
			//Search the ticket number first...
			if (chkTicketNumber.Checked)
			{
				// A null return means no ticket has that number.
				TicketInfo searchResultTicket = SessionHelper.ArchiveInfo.SearchByTicketNumber(txtSearchParameter.Text);
				if (searchResultTicket != null)
				{
					results.Add(searchResultTicket);
				}
			}
			//Then Search each email address in the ticket and get anything if they search for that, too.
			if (chkEmailAddress.Checked)
			{
				TicketInfo[] searchResultsViaEmail = SessionHelper.ArchiveInfo.SearchByEmailAddress(txtSearchParameter.Text);
				if (searchResultsViaEmail != null && searchResultsViaEmail.Length > 0)
				{
					results.AddRange(searchResultsViaEmail);
				}
			}
			
			//If we have results, we'll filter according to group via the built in REMOVE method in the ARRAY object.
			if (results.Count > 0)
			{
				// Index 0 is "- Any group -", so no filtering is done.
				if (ddGroups.SelectedIndex > 0)
				{
					// Values are "dept" or "dept/group". For example, "3/7" keeps department 3,
					// group 7, and "3" gives group 0, which keeps every group of department 3.
					string[] groupValues = ddGroups.SelectedValue.Split('/');
					int departmentID;
					int groupID;
					if (groupValues.Length == 2)
					{
						departmentID = Convert.ToInt32(groupValues[0]);
						groupID = Convert.ToInt32(groupValues[1]);
					}
					else
					{
						departmentID = Convert.ToInt32(groupValues[0]);
						groupID = 0;
					}

					// The loop walks backwards so RemoveAt does not shift items that have not been
					// checked yet.
					for (int x = results.Count - 1; x >= 0; x -= 1)
					{
						TicketInfo ti = results[x] as TicketInfo;
						if (ti.Group.DepartmentID != departmentID)
						{
							results.RemoveAt(x);
						}
						else
						{
							if (groupID > 0)
							{
								if (ti.Group.GroupID != groupID)
								{
									results.RemoveAt(x);
								}
							}
						}
					}
				}
			}

			// With no hits this is an empty array, so the results view shows an empty grid rather
			// than nothing.
			TicketInfo[] ticketArray = results.ToArray(typeof(TicketInfo)) as TicketInfo[];
			//after checking all the parameters, just store the search results in a session value so its easy to populate the data grid, and it keeps our data handy if we navigate around on the smae archive later.
			SessionHelper.TicketSearchResults = new TicketSearchResults(SessionHelper.ArchiveInfo, ticketArray, txtSearchParameter.Text, ddGroups.SelectedIndex, chkTicketNumber.Checked, chkEmailAddress.Checked);
			
			pnlSearchArchive.Visible=false;
			pnlTicketList.Visible=true;
			ShowTicketList();
		}
		
		private void btnToArchiveInfo_Click(object sender, EventArgs e)
		{
			pnlArchiveInfo.Visible=true;
			pnlSearchArchive.Visible=false;
		}
		
		/// <summary>
		/// The dropdown is rebuilt on every call, keeping the current selection when its value still
		/// exists. When clearForm is true the fields are left as they are. When it is false they are
		/// refilled from the saved search, if one exists.
		/// </summary>
		private void GetSearchFormReady(string archiveName, bool clearForm)
		{
			string previousGroupValue = ddGroups.SelectedValue;
			ddGroups.Items.Clear();

			Department[] depts = Department.GetAll(true);
			// Value "0" is the "any" entry and must stay first, because the filter treats index 0
			// as no filter.
			ddGroups.Items.Add(new ListItem(string.Format("- Any group -", string.Empty), "0"));
			foreach (Department dept in depts)
			{
				AgentGroup[] groups = dept.GetGroups();
				// Each department entry (bare ID value) is followed by its groups ("dept/group"
				// values). The saved search keeps only the index, so adding or removing
				// departments or groups makes a restored index point at a different entry.
				ddGroups.Items.Add(new ListItem(string.Format("{0}", dept.DepartmentName), dept.DepartmentID.ToString()));

				foreach (AgentGroup group in groups)
				{
					ddGroups.Items.Add(new ListItem(string.Format("{0} / {1}", dept.DepartmentName, group.GroupName), string.Format("{0}/{1}", dept.DepartmentID, group.GroupID)));
				}
			}
			
			ListItem previousGroup = ddGroups.Items.FindByValue(previousGroupValue);
			if (previousGroup != null)
			{
				ddGroups.SelectedIndex = ddGroups.Items.IndexOf(previousGroup);
			}
			
			SearchThisArchiveLabel.Text = String.Format(PageString("SearchThisArchiveLabel"), archiveName);
			//The form here will only have something to clear, or keep with us, so this is light to cover either side of the conditional on it.
			if (!clearForm)
			{
				if (SessionHelper.TicketSearchResults != null)
				{
					txtSearchParameter.Text = SessionHelper.TicketSearchResults.TextInput;
					// Restored by position, not by value.
					ddGroups.SelectedIndex = SessionHelper.TicketSearchResults.DepartmentDropdownIndex;
					chkTicketNumber.Checked = SessionHelper.TicketSearchResults.SearchNumbersChecked;
					chkEmailAddress.Checked = SessionHelper.TicketSearchResults.SearchEmailChecked;
				}
			}
		}

		/// <summary>
		/// Rows are added in the same order as TicketSearchResults.Tickets.
		/// HoverGridResults_ItemCommand relies on this to map a row index back to its ticket.
		/// </summary>
		private void ShowTicketList()
		{
			lblSearchResultTitle.Text = String.Format(PageString("lblSearchResultTitle"), SessionHelper.TicketSearchResults.Archive.ArchiveName);
			
			// Setup columns
			HoverGridResults.Columns[0].HeaderText = string.Empty;
			HoverGridResults.Columns[1].HeaderText = string.Empty;
			HoverGridResults.Columns[2].HeaderText = PageString("TicketNumber");
			HoverGridResults.Columns[3].HeaderText = PageString("FromEmailAddress");
			HoverGridResults.Columns[4].HeaderText = PageString("DepartmentName");
			HoverGridResults.Columns[5].HeaderText = PageString("GroupName");

			//people can't edit a dang thing here, so flush out that column...
			DataTable myTable = new DataTable();
			myTable.Columns.Add("EditURL");
			myTable.Columns.Add("Image");
			myTable.Columns.Add("Number");
			myTable.Columns.Add("Email");
			myTable.Columns.Add("Group");
			myTable.Columns.Add("Department");
			DataRow row;
			foreach (TicketInfo ti in SessionHelper.TicketSearchResults.Tickets)
			{
				row = myTable.NewRow();
				// The edit column is always empty because archived tickets cannot be edited.
				row["EditURL"] ="";
				row["Image"] = string.Format("<img src=\"{0}\" border=\"0\"/>", Path.Combine(Global.SelectedSkinVPath, "Images\\Misc\\DotRedOn.gif"));
				row["Number"] = ti.TicketNumber;
				row["Email"] = ti.FromEmailAddress;
				row["Group"] = ti.Group.GroupName;
				row["Department"] = ti.Group.DepartmentName;
				myTable.Rows.Add(row);
			}
			try 
			{ 
				HoverGridResults.DataSource = myTable;
				HoverGridResults.DataBind();
			}
			catch (Exception ex) 
			{ 
				// A bind failure is shown as the page's failure message instead of being thrown.
				ResultFailure = ex.Message;
			}
		}

		private void HoverGridResults_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// The row index is used directly as the index into the stored ticket array. The ticket
			// is extracted under this session's ID, and reply browsing starts at index 0.
			SessionHelper.ExtractedTicket = Archive.UnzipTicket(SessionHelper.TicketSearchResults.Tickets[e.Item.ItemIndex], this.Session.SessionID);
			SessionHelper.CurrentExtractedReplyIndex = 0;
			// Redirect with false lets the current request finish normally.
			Response.Redirect("frmArchivedTickets.aspx",false);
		}

		/// <summary>
		/// Goes from the result list back to the search form, which is refilled from the saved
		/// search.
		/// </summary>
		private void btnToSearchResults_Click(object sender, EventArgs e)
		{
			pnlSearchArchive.Visible=true;
			pnlTicketList.Visible=false;
			//want to keep the search form filled if the user has hit the search button...
			GetSearchFormReady(SessionHelper.ArchiveInfo.ArchiveName, false);
		}
	}
}
