/*
 * Shows an agent's tickets in a paged, sortable grid and runs status, pin, priority, transfer,
 * merge and delete actions on one ticket or on the checked rows. The list mode comes from the
 * "mode" query value, which is kept in ViewState and read through PageMode. On the first request,
 * Page_Load stores group and department IDs in Session, applies sort, page and agent from the
 * query string, runs any query-string action, and then calls LoadTickets. LoadTickets picks the
 * query for the mode, adds display columns, binds the grid and calls PostBind to build the pager.
 * Grid commands, menu actions and delete confirmation change tickets and then reload the list;
 * deletions hold the ticket numbers in ViewState while DeleteTable replaces mainTable.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Globalization;
using System.Web.UI.WebControls;
using EvbeDex.Web.Controls;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket
{
	public class frmTickets : CustomPage
	{
		#region Page Modes Enum

		/// <summary>
		/// Each value maps to the lowercase token that PageMode stores in ViewState. MyTickets maps
		/// to the empty string.
		/// </summary>
		protected enum PageModes
		{
			MyTickets,
			Queue,
			Search,
			AdvSearch,
			Department,
			Group,
			MyRecentTickets,
			EmailSearch,
			MergedTicket,
			AllOpen,
			AllWaiting

		}

		#endregion

		#region USEADVANCEDPAGE
		private const bool USEADVANCEDPAGE = false;
		#endregion

		#region Controls
		protected Skins._controls.ButtonBarMenu MultiTicketActionsMenuControl;
		protected Skins._controls.ButtonBarMenu ActionMenuControl;
		protected Skins._controls.ButtonBarMenu StatusMenuControl;
		protected Web.Controls.CustomPageTitle Custompagetitle1;
		protected UserControls.IconBarSeparator DoActionSeparator;
		protected UserControls.SkinTextImageButton RefreshImageButton;
		protected System.Web.UI.WebControls.Label MessageCounterLabel;
		protected System.Web.UI.WebControls.Label NavigationLabel;
		protected System.Web.UI.WebControls.Label lblDelConfirm;
		protected System.Web.UI.HtmlControls.HtmlTableRow FooterLabelRow;
		protected Web.Controls.CustomPageTitle Custompagetitle2;
		protected UserControls.SkinTextImageButton DeleteTicketOK;
		protected UserControls.SkinTextImageButton DeleteTicketCancel;
		protected System.Web.UI.WebControls.Literal lblDelData;
		protected System.Web.UI.HtmlControls.HtmlTable mainTable;
		protected UserControls.IconBarSeparator SearchButtonSep;
		protected UserControls.SkinTextImageButton SearchButton;
		/// <summary>
		/// Columns are addressed by index in the code. Cell 0 holds the row checkbox at
		/// Controls[1], cell 15 holds the ticket number as text, and columns 2 to 10 get localized
		/// headers in Page_Load.
		/// </summary>
		protected HoverGrid dgMain;
		protected System.Web.UI.HtmlControls.HtmlTableRow trMain;
		protected System.Web.UI.HtmlControls.HtmlTable DeleteTable;
		#endregion

		#region Page Properties

		/// <summary>
		/// Compares the stored token case-insensitively with the invariant culture. Null, empty or
		/// unknown tokens give MyTickets. For example, a query value "AllOpen" is lowered to
		/// "allopen" and gives AllOpen.
		/// </summary>
		protected PageModes PageMode
		{
			get
			{
				object sub = ViewState["pagemode__"];
				if(sub == null)
					return PageModes.MyTickets;
				string subString = (string)sub;
				if(subString.Length == 0)
					return PageModes.MyTickets;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "recent")
					return PageModes.MyRecentTickets;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "search")
					return PageModes.Search;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "queue")
					return PageModes.Queue;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "advsearch")
					return PageModes.AdvSearch;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "group")
					return PageModes.Group;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "dept")
					return PageModes.Department;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "esearch")
					return PageModes.EmailSearch;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "mt")
					return PageModes.MergedTicket;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "allopen")
					return PageModes.AllOpen;
				else if(subString.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "allwaiting")
					return PageModes.AllWaiting;
				else
					return PageModes.MyTickets;

			}
			set
			{
				// Writes the same tokens the getter recognises, so setting a mode and reading it
				// back gives the same value.
				switch(value)
				{
					case PageModes.MyTickets:
						ViewState["pagemode__"] = "";
						break; 
					case PageModes.MyRecentTickets:
						ViewState["pagemode__"] = "recent";
						break; 
					case PageModes.Queue:
						ViewState["pagemode__"] = "queue";
						break;
					case PageModes.Search:
						ViewState["pagemode__"] = "search";
						break;
					case PageModes.AdvSearch:
						ViewState["pagemode__"] = "advsearch";
						break;
					case PageModes.Group:
						ViewState["pagemode__"] = "group";
						break;
					case PageModes.Department:
						ViewState["pagemode__"] = "dept";
						break;
					case PageModes.EmailSearch:
						ViewState["pagemode__"] = "esearch";
						break;
					case PageModes.MergedTicket:
						ViewState["pagemode__"] = "mt";
						break;
					case PageModes.AllOpen:
						ViewState["pagemode__"] = "allopen";
						break;
					case PageModes.AllWaiting:
						ViewState["pagemode__"] = "allwaiting";
						break;
						
				}
			}
		}

		/// <summary>
		/// Falls back to the logged-in agent's ID until a value is stored, which happens only on
		/// the first load when an administrator passes "agentid". LoadTickets uses it to read that
		/// agent's ViewingMode setting.
		/// </summary>
		protected int AgentID
		{
			get
			{
				object sub = ViewState["___AgentID"];
				if(sub==null)
				{
					return UserHelper.CurrentAgent.AgentID;
				}
				else
					return (int) sub;

			}
			set
			{
				ViewState["___AgentID"] = value;
			}
		}

		/// <summary>
		/// Used as the DataView sort expression. By default it sorts by Status, then highest
		/// Priority, then longest elapsed time. A "sort" query value replaces it on the first load,
		/// and dgMain_SortCommand toggles " desc" on it.
		/// </summary>
		protected string SortString
		{
			get
			{
				object sub = ViewState["___SortString"];
				if(sub==null)
				{
					return "Status, Priority desc, ElapsedTimeSeconds desc";
				}
				else
					return (string) sub;

			}
			set
			{
				ViewState["___SortString"] = value;
			}
		}
	
		/// <summary>
		/// Reads the agent's RowsPerPage setting on first use and caches it in ViewState. If
		/// reading or parsing the setting throws, 14 is used. The default is cached as well, so
		/// later postbacks do not read the setting again.
		/// </summary>
		public int MessagesPerPage
		{
			get
			{
				object sub = ViewState["___MessagesPerPage"];
				if(sub==null)
				{
					int c = 14;
					try{
						c = int.Parse(AgentSetting.GetSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.RowsPerPage));
					}
					catch{}
					
					ViewState["___MessagesPerPage"] = c;
					return c;
				}
				else
					return (int) sub;

			}
		}

		/// <summary>
		/// Kept in Session under a key built from the lowercased "mode" query value, or "blank"
		/// when there is none, so each list mode remembers its own page across requests. For
		/// example, mode=Queue and mode=queue share the key ending in "--queue". A value of -1
		/// means no page has been stored.
		/// </summary>
		private int CurrentPageIndex
		{
			get
			{
				string mode = Request.QueryString["mode"];
				if(mode==null)mode="blank";
				else 
					mode = mode.ToLower(CultureInfo.InvariantCulture);
				object pi = Session["__ReadMail_CurrentPageIndex--" + mode];
				if(pi != null)
					return (int)pi;
				return -1;
			}
			set
			{
				string mode = Request.QueryString["mode"];
				if(mode==null)mode="blank";
				else 
					mode = mode.ToLower(CultureInfo.InvariantCulture);
				Session["__ReadMail_CurrentPageIndex--" + mode] = value;
			}
		}

		#endregion
		public frmTickets()
		{
			// select various skin settings
			SkinPart = "Standard";

			AllowCaching = false;
		}

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			dgMain.AllowSorting = false;
			dgMain.Columns[2].HeaderText = PageString("Status");
			dgMain.Columns[3].HeaderText = PageString("TicketNumber");
			dgMain.Columns[4].HeaderText = PageString("Subject");
			dgMain.Columns[6].HeaderText = PageString("From");
			dgMain.Columns[7].HeaderText = PageString("Group");
			dgMain.Columns[8].HeaderText = PageString("Agent");
			dgMain.Columns[9].HeaderText = PageString("Replies");
			dgMain.Columns[10].HeaderText = PageString("Idle");

			// Escapes the localized text for a double-quoted JavaScript string: CRLF becomes \r\n
			// and each double quote gets a backslash.
			RegisterClientScriptBlock("DeleteMessage", string.Format(@"<script language=javascript>
<!--
var DeleteConfirmation = ""{0}"";
//-->
</script>", PageString("DeleteConfirmation").Replace("\r\n", "\\r\\n").Replace("\"", "\\\"")));

			// The agent setting is in minutes and is passed on as seconds, so a setting of 5 gives
			// 300. Zero or less adds no refresh. The refresh URL keeps the current mode.
			int refreshRate = UserHelper.CurrentAgent.RefreshRate_minutes;
			if(refreshRate>0)
			{
				frmKeepAlive.RegisterRefreshBlock(this, refreshRate*60, "frmTickets.aspx?mode=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["mode"]));
			}


			dgMain.EnableViewState = true;
			// Runs on every request, postbacks included, so the grid has its page size and
			// remembered page before the postback event handlers run.
			dgMain.PageSize = MessagesPerPage;

			if(CurrentPageIndex > -1)
				dgMain.CurrentPageIndex = CurrentPageIndex;
		
			if(!IsPostBack)
			{
				// Stores the raw query value, which the PageMode getter interprets. This runs only
				// on the first load, so postbacks keep the mode already in ViewState.
				ViewState["pagemode__"] = Request.QueryString["mode"];
				/* Save the group ID so we can remember it. */
				if( (PageMode == PageModes.Group) && (Request.QueryString["GroupID"] != null) && (Request.QueryString["GroupID"] != "") )
				{
					// LoadTickets reads the group from Session rather than the query string, so
					// the chosen group is still used on postbacks and on pager links that do not
					// carry GroupID.
					Session["GroupModeGroupID"] = Request.QueryString["GroupID"];
				}

				/* Save the DeptID ID so we can remember it. */
				if( (PageMode == PageModes.Department) && (Request.QueryString["DeptID"] != null) && (Request.QueryString["DeptID"] != "") )
				{
					// Stored for the same reason as the group ID; Department mode reads it back
					// from Session in LoadTickets.
					Session["DeptModeDeptID"] = Request.QueryString["DeptID"];
				}

				if(PageMode == PageModes.Queue)
				{
					HelpPageID ="frmTickets_Queue";
					Title = PageString("TITLE_Queue");
				}
				else if(PageMode == PageModes.Search || PageMode == PageModes.AdvSearch)
				{
					HelpPageID ="frmTickets_Search";
					Title = PageString("TITLE_Search");
				}
				else if(PageMode == PageModes.MyRecentTickets)
				{
					HelpPageID ="frmTickets";
					Title = PageString("TITLE_RecentTickets");
				}
				else if(PageMode == PageModes.MergedTicket)
				{
					HelpPageID ="frmTickets";
					Title = PageString("TITLE_MergedTicket");
				}
				else if(PageMode == PageModes.AllOpen)
				{
					HelpPageID ="frmTickets";
					Title = PageString("TITLE_AllOpen");
				}
				else if(PageMode == PageModes.AllWaiting)
				{
					HelpPageID ="frmTickets";
					Title = PageString("TITLE_AllWaiting");
				}
				else
				{
					HelpPageID ="frmTickets";
					Title = PageString("TITLE");
				}

				string sort = Request.QueryString["sort"];
				if( (sort != null) && (sort != "") )
				{
					// A new sort order starts again at the first page, both in the Session value
					// and in the grid.
					CurrentPageIndex = 0;
					dgMain.CurrentPageIndex = CurrentPageIndex;
					SortString = sort;
				}

				string agentid = Request.QueryString["agentid"];
				// The agentid value is honoured only when the current agent is an administrator.
				if(agentid != null && UserHelper.CurrentAgent.IsAdministrator)
					AgentID = int.Parse(agentid);
		
				string autoViewNum = (string)Session["___autoticketnumber"];
				if(autoViewNum != null && autoViewNum.Length > 0)
				{
					if(UserHelper.CurrentAgent != null)
					{
						// The session value is cleared before redirecting, so the automatic jump
						// to the ticket view happens only once.
						Session["___autoticketnumber"] = null;
						Response.Redirect("frmViewTicket.aspx?ticketnum=" + autoViewNum);
					}
				}

				if(Request.QueryString["page"]!= null && Request.QueryString["page"]!="")
				{
					try
					{
						// An explicit page number replaces the remembered one. A non-numeric value
						// is ignored by the empty catch. A negative value is stored but not
						// applied to the grid.
						CurrentPageIndex = Convert.ToInt32(Request.QueryString["page"]);
						if(CurrentPageIndex > -1) dgMain.CurrentPageIndex = CurrentPageIndex;
					}
					catch{}
				}
				// The action runs before LoadTickets so the list shows the ticket's new state.
				DoActionIfPassed();
				LoadTickets();
			}
			// reset the menus
			MENU_Functions.BuildMultipleTicketActionsMenu(this.MultiTicketActionsMenuControl.TheMenu, this);
			// The menus are rebuilt on every request, postbacks included; each menu link returns
			// to this page with the current mode.
			MENU_Functions.BuildTicketActionMenu(ActionMenuControl.TheMenu, this, "frmTickets.aspx?mode=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["mode"]));
			MENU_Functions.BuildTicketStatusMenu(StatusMenuControl.TheMenu, this, "frmTickets.aspx?mode=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["mode"]));

		}
		#endregion

		#region doAction
		/// <summary>
		/// Does nothing without a "ticketnum" value, and does nothing for an action name it does
		/// not recognise. Closing sends the closing email only when the global SendOnManualClose
		/// setting is on. "setwaitingtrue" reopens the ticket before marking it waiting.
		/// </summary>
		private void DoActionIfPassed()
		{
			string number = Request.QueryString["ticketnum"];
			if(number == null)return;

			string action = Request.QueryString["action"];
			if(action == "close")
			{
				Ticket.CloseTicketNow(UserHelper.CurrentAgent, number, false);
				if(Global.Settings.SendOnManualClose)
					MailHelper.SendClosingEmail(number);
			}
			else if(action=="open")
				Ticket.OpenTicketNow(number);
			else if(action == "setwaitingtrue")
			{
				Ticket.OpenTicketNow(number);
				Ticket.SetToWaitNow(number, false);
			}
			else if(action=="setwaitingfalse")
			{
				Ticket.OpenTicketNow(number);
			}
			else if(action=="pinon")
			{
				Ticket t = TicketBase.Get(number);
				t.IsPinned = true;
				t.Save();
			}
			else if(action=="pinoff")
			{
				Ticket t = TicketBase.Get(number);
				t.IsPinned = false;
				t.Save();
			}
			else if(action=="p25" || action=="p50" || action=="p75" || action=="p100")
			{
				Ticket t = TicketBase.Get(number);
				// The priority comes from the action name after its first letter: "p75" becomes
				// "75", so PriorityLevel is set to 75.
				t.PriorityLevel = int.Parse(action.Substring(1));
				t.Save();
			}
			else if(action=="delete")
			{
				DeletionHelper.DeleteTicket(number, UserHelper.CurrentAgent.AgentID);
			}
		}
		#endregion

		#region Deletion
		/// <summary>
		/// Holds the pending ticket numbers in ViewState so they survive from the confirmation
		/// screen to the OK postback. When nothing is stored, a new empty list is returned without
		/// being saved.
		/// </summary>
		private ArrayList DeletionList
		{
			get
			{
				object obj = ViewState["___DeletionList"];
				if(obj != null)
					return (ArrayList)obj;
				return new ArrayList();
			}
			set
			{
				ViewState["___DeletionList"] = value;
			}
		}
		private void SetDeletedTickets(string ticketNumber)
		{
			SetDeletedTickets(new string[]{ticketNumber});
		}

		/// <summary>
		/// Replaces the whole pending list; passing an empty array clears it.
		/// </summary>
		private void SetDeletedTickets(string[] ticketNumbers)
		{
			ArrayList list = new ArrayList();
			list.AddRange(ticketNumbers);
			DeletionList = list;
		}
		/// <summary>
		/// Collects the ticket numbers of checked rows and shows the confirmation. If nothing is
		/// checked and the grid has no rows, the list is reloaded.
		/// </summary>
		private void btnDelSelected_Click(object sender, System.EventArgs e)
		{
			bool selected = false;
			ArrayList tickets = new ArrayList();
			foreach(DataGridItem dgi in dgMain.Items)
			{
				if(((CheckBox)dgi.Cells[0].Controls[1]).Checked)
				{
					selected = true;
					
					string number = dgi.Cells[15].Text;
					tickets.Add(number);
				}
			}

			if(selected)
			{
				DeletionList = tickets;
				ShowDeleteMessage();
			}
			else
			{
				if( dgMain.Items.Count == 0)
					LoadTickets();
				return;
			}
		}
		/// <summary>
		/// A single ticket shows its number and subject. Several tickets show a count message plus
		/// one row per ticket, and each ticket is loaded to get its subject. Subjects are
		/// HTML-encoded before they go into the markup. The grid table is then hidden and the
		/// confirmation table shown.
		/// </summary>
		private void ShowDeleteMessage()
		{
			if(DeletionList.Count == 1)
			{
				string subject = EvbeDex.SmarterTicket.Data.Ticket.Get((string)DeletionList[0]).DecodedSubject;
				lblDelConfirm.Text = string.Format(PageString("DeleteConfirmation"));
				lblDelData.Text = string.Format(@"<tr><td nowrap width=5%>{2}&nbsp;</td><td><b>[{0}]</b></td></tr><tr><td>{3}</td><td><b>{1}</b></td></tr>", DeletionList[0], System.Web.HttpUtility.HtmlEncode(subject), PageString("TicketNumber"), PageString("Subject"));
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				// The localized message receives the number of tickets as {0}.
				sb.AppendFormat(PageString("DeleteConfirmationMultiple"), DeletionList.Count);
				lblDelConfirm.Text = sb.ToString();

				sb.Length = 0;
				foreach(string number in DeletionList)
				{
					EvbeDex.SmarterTicket.Data.Ticket t = EvbeDex.SmarterTicket.Data.Ticket.Get(number);
					sb.AppendFormat(@"<tr><td width=5% nowrap>{0}</td><td> - {1}</td></tr>",  t.TicketNumber, System.Web.HttpUtility.HtmlEncode(t.DecodedSubject));
				}
				lblDelData.Text = sb.ToString();
			}
			mainTable.Visible = false;
			DeleteTable.Visible = true;
		}
		#endregion

		#region PostBinding
		/// <summary>
		/// Builds the pager as links back to this page that carry mode, email and sort, so the same
		/// list and order are reloaded. Page indexes in the links are zero-based, while the numbers
		/// shown are one-based. The "&lt;&lt;" link goes back ten pages; the "&gt;&gt;" link goes
		/// forward ten pages but stops at the last page.
		/// </summary>
		private void PostBind(int totalRows)
		{
			StringBuilder sb = new StringBuilder(2000);
			string qsMode = System.Web.HttpUtility.UrlEncode(Request.QueryString["mode"]);
			string qsEmail = System.Web.HttpUtility.UrlEncode(Request.QueryString["email"]);
			string qsSort = System.Web.HttpUtility.UrlEncode(Request.QueryString["sort"]);
			// do FIRST PAGE
			if(dgMain.CurrentPageIndex > 0)
				sb.AppendFormat(@"<a class=""datagridheader"" href=""frmTickets.aspx?mode={0}&page={1}&email={3}&sort={4}"">{2}</a>&nbsp; ", qsMode, 0, PageString("FirstPage"), qsEmail, qsSort);
			else
				sb.AppendFormat(@"{0}&nbsp; ", PageString("FirstPage")); 

			
			// do PREV 10 PAGES
			if(dgMain.CurrentPageIndex >= 10)
				sb.AppendFormat(@"<a class=""datagridheader"" href=""frmTickets.aspx?mode={0}&page={1}&email={2}&sort={3}"">&lt;&lt;</a> ", qsMode, dgMain.CurrentPageIndex - 10, qsEmail, qsSort);
			else
				sb.AppendFormat("&lt;&lt; ");


			// do LIST OF PAGES
			int startfor = dgMain.CurrentPageIndex;
			int maxfor = dgMain.CurrentPageIndex;

			// do 10 at a time
			startfor = (startfor/10)*10;
			// Page numbers are shown in blocks of ten. With CurrentPageIndex 23 and PageCount 30:
			// startfor is 20 and maxfor is min(29, 29) = 29, so pages 21 to 30 are shown. The "<<"
			// link points to 13, and ">>" is plain text because maxfor is not below 29. With index
			// 5 of 12 pages, pages 1 to 10 are shown and ">>" points to min(15, 11) = 11.
			maxfor = Convert.ToInt32(Math.Min(startfor + 9, dgMain.PageCount - 1));

			for(int x=startfor;x<=maxfor;x++)
			{
				if(dgMain.CurrentPageIndex == x)
					sb.AppendFormat(@"<a class=""datagridheadercurrent"" href=""#"" onclick=""return false"">{0}</a> ", x+1);
				else
					sb.AppendFormat(@"<a class=""datagridheader"" href=""frmTickets.aspx?mode={0}&page={1}&email={3}&sort={4}"">{2}</a> ", qsMode, x, x+1, qsEmail, qsSort);
			}

			// do NEXT 10 PAGES
			if(maxfor < (dgMain.PageCount - 1))
				sb.AppendFormat(@" <a class=""datagridheader"" href=""frmTickets.aspx?mode={0}&page={1}&email={2}&sort={3}"">&gt;&gt;</a>", qsMode, Convert.ToInt32(Math.Min(dgMain.CurrentPageIndex + 10, dgMain.PageCount -1)), qsEmail, qsSort);
			else
				sb.Append(" &gt;&gt;");

			// do LAST PAGE
			if(dgMain.CurrentPageIndex < dgMain.PageCount - 1)
				sb.AppendFormat(@" &nbsp;<a class=""datagridheader"" href=""frmTickets.aspx?mode={0}&page={1}&email={3}&sort={4}"">{2}</a>", qsMode, dgMain.PageCount -1, PageString("LastPage"), qsEmail, qsSort);
			else
				sb.AppendFormat(@" &nbsp;{0}", PageString("LastPage"));

			NavigationLabel.Text = sb.ToString();
		}
		#endregion

		private void LoadTickets()
		{
			// load the tickets for the current agent
			string mode = Request.QueryString["mode"];

			int agentid = 0;// default agent admin (for none logged in)
			int total = 0;//total rows returned in datatable

			DataTable dt = null;// doing this declaration here makes it not need to be in each brach of the PageMode IF statement

			// This setting belongs to AgentID, which may be an agent chosen by an administrator.
			// It is only passed to the department, group and my-tickets queries.
			bool includedeleted = AgentSetting.GetBoolSetting(AgentID, AgentSetting.AgentSettingKeys.ViewingMode, false);

			// Every query receives the raw "mode" query value.
			if(PageMode == PageModes.Queue)
				dt = TicketHelper.GetQueue(mode);
			else if(PageMode == PageModes.Search)
				dt = TicketHelper.GetSearchResults(SearchInfo.Current, mode);
			else if(PageMode == PageModes.AdvSearch)
				dt = TicketHelper.GetSearchResults(SearchInfo.Advanced, mode);
			else if(PageMode == PageModes.AllOpen)
			{
				// AllOpen is an advanced search with an empty search string, every Include flag
				// off, and only OpenTickets set.
				SearchInfo si = new SearchInfo();
				si.info.SearchType = Ticket.TicketSearchType.Advanced;
				si.info.SearchString = "";
				si.info.ClosedTickets = false;
				si.info.IncludeBodyText = false;
				si.info.IncludeDateRange = false;
				si.info.IncludeDeletedItems = false;
				si.info.IncludeEmailAddress = false;
				si.info.IncludeNotes = false;
				si.info.IncludeResolutions = false;
				si.info.IncludeSubject = false;
				si.info.IncludeTicketNumber = false;
				si.info.OpenTickets = true;
				si.info.TicketsWithResolutionsOnly = false;
				si.info.WaitingTickets = false;
				dt = TicketHelper.GetSearchResults(si, mode);
			}
			else if(PageMode == PageModes.AllWaiting)
			{
				// AllWaiting is built the same way as AllOpen, except that only WaitingTickets is
				// set.
				SearchInfo si = new SearchInfo();
				si.info.SearchType = Ticket.TicketSearchType.Advanced;
				si.info.SearchString = "";
				si.info.ClosedTickets = false;
				si.info.IncludeBodyText = false;
				si.info.IncludeDateRange = false;
				si.info.IncludeDeletedItems = false;
				si.info.IncludeEmailAddress = false;
				si.info.IncludeNotes = false;
				si.info.IncludeResolutions = false;
				si.info.IncludeSubject = false;
				si.info.IncludeTicketNumber = false;
				si.info.OpenTickets = false;
				si.info.TicketsWithResolutionsOnly = false;
				si.info.WaitingTickets = true;
				dt = TicketHelper.GetSearchResults(si, mode);
			}
			else if(PageMode == PageModes.Department)
				dt = TicketHelper.GetMyTicketsForDepartment(int.Parse(Session["DeptModeDeptID"].ToString()), mode, includedeleted);
			else if(PageMode == PageModes.Group)
				dt = TicketHelper.GetMyTickets(int.Parse(Session["GroupModeGroupID"].ToString()), mode, includedeleted);
			else if(PageMode == PageModes.MyRecentTickets)
				dt = TicketHelper.GetMyRecentTickets(mode);
			else if(PageMode == PageModes.EmailSearch)
				dt = TicketHelper.GetCustomerTickets(mode, Request.QueryString["email"]);
			else if(PageMode == PageModes.MergedTicket)
			{
				// Any exception while loading the merged ticket sends the browser to the default
				// list.
				try
				{
					dt = TicketHelper.GetMergedTicket(mode, Request.QueryString["ticket"]);
				}
				catch(Exception)
				{
					Response.Redirect("frmTickets.aspx");
				}
			}
			else
				dt = TicketHelper.GetMyTickets(agentid,mode, includedeleted);

			// Each row must have a boolean Unread column. Unread rows get the skin's unread image
			// tag; other rows get an empty string.
			dt.Columns.Add("UnreadIndicator");
			foreach(DataRow dr in dt.Rows)
			{
				if((bool)dr["Unread"])
					dr["UnreadIndicator"] = "<img src='" + Global.SelectedSkinVPath + "Images/Misc/Unread.gif'>";
				else
					dr["UnreadIndicator"] = "";
			}
			// The sort is set on DefaultView, which the grid uses when it is bound to the
			// DataTable.
			dt.DefaultView.Sort = SortString;
			foreach(DataRow dr in dt.Rows)
			{
				// Fills the existing managePopup column with a link. Clicking it sets the client
				// variable Ticket to the URL-encoded ticket number, opens the action context menu
				// at the mouse position, and returns false so the link does not navigate.
				dr["managePopup"] = string.Format(@"<a class=""datagridmanagelink"" href=""#"" onClick=""Ticket='{0}'; " + this.ActionMenuControl.TheMenu.ClientObjectId + @".ShowContextMenu(event.clientX, event.clientY); event.returnValue=false; event.cancelBubble=true; return false;"" >{1}<img border=0 align=absmiddle src='{2}Misc/ContextMenu.gif'></a>", System.Web.HttpUtility.UrlEncode(dr["Ticket_Number"].ToString()), GlobalString("@actions"), Global.SelectedSkinVPath + "Images/");
			}

			dgMain.DataSource = dt;
			total = dt.Rows.Count;
			// With no rows, paging is turned off and the pager is hidden.
			if(total == 0)
			{
				dgMain.AllowPaging = false;
				dgMain.AllowCustomPaging = false;
				this.NavigationLabel.Visible = false;
			}
			else
			{
				dgMain.AllowPaging = true;
				dgMain.AllowCustomPaging = false;
				this.NavigationLabel.Visible = true;
			}

			// Exactly 500 rows is reported with the TooManyRecords message.
			if(total == 500)
				ResultSuccess = string.Format(PageString("TooManyRecords"), 500);

			MessageCounterLabel.Text = string.Format(PageString("TicketCounter"), total);
			FooterLabelRow.Visible = true;
			dgMain.ShowFooter = false;
			// If binding throws, the remembered page is reset to 0 and the browser is redirected
			// to the same mode.
			try
			{
				dgMain.ItemCreated += new DataGridItemEventHandler(dgMain_ItemCreated);
				dgMain.DataBind();
			}
			catch(Exception)
			{
				CurrentPageIndex = 0;
				Response.Redirect("frmTickets.aspx?mode=" + Request.QueryString["mode"]);
			}
			// A page index past the last page is set back to 0 before the pager is built.
			if(dgMain.CurrentPageIndex >= dgMain.PageCount)
			{
				dgMain.CurrentPageIndex = 0;
			}
			PostBind(total);

			// set visible colums based on user preferences
			dgMain.Columns[3].Visible = AgentSetting.GetBoolSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.ShowTicketNumber, false);
			// Column 4 and column 5 use the same ShowSubject setting inverted, so exactly one of
			// them is visible.
			dgMain.Columns[4].Visible = AgentSetting.GetBoolSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.ShowSubject, true);
			dgMain.Columns[5].Visible = !AgentSetting.GetBoolSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.ShowSubject, true);
			dgMain.Columns[6].Visible = AgentSetting.GetBoolSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.ShowFromAddress, true);
			dgMain.Columns[8].Visible = AgentSetting.GetBoolSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.ShowAssignedAgent, false);


		}

		/// <summary>
		/// Clicking the current sort again appends " desc"; any other expression replaces the sort.
		/// For example, "Subject" becomes "Subject desc". A further click compares "subject" with
		/// "subject desc", finds them different, and sets "Subject" again.
		/// </summary>
		private void dgMain_SortCommand(object source, DataGridSortCommandEventArgs e)
		{
			if(e.SortExpression.ToLower(System.Globalization.CultureInfo.InvariantCulture) == SortString.ToLower(System.Globalization.CultureInfo.InvariantCulture))
				SortString += " desc";
			else
				SortString = e.SortExpression;
			LoadTickets();
		}

		private void dgMain_ItemCreated(object sender, DataGridItemEventArgs e)
		{
		}

		/// <summary>
		/// CommandArgument carries the ticket number. Here "setwaitingtrue" only marks the ticket
		/// waiting, while "setwaitingtrueandopen" reopens it first. "delete" shows the confirmation
		/// instead of deleting. Every command ends by reloading the list.
		/// </summary>
		private void dgMain_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			string number = e.CommandArgument.ToString();
			if(number==null)return;

			string command = e.CommandName;
			if(command == "close")
			{
				EvbeDex.SmarterTicket.Data.Ticket.CloseTicketNow(UserHelper.CurrentAgent, number, false);
				if(Global.Settings.SendOnManualClose)
					MailHelper.SendClosingEmail(number);
			}
			else if(command=="open")
				EvbeDex.SmarterTicket.Data.Ticket.OpenTicketNow(number);
			else if(command == "setwaitingtrue")
				EvbeDex.SmarterTicket.Data.Ticket.SetToWaitNow(number, false);
			else if(command == "setwaitingtrueandopen")
			{
				EvbeDex.SmarterTicket.Data.Ticket.OpenTicketNow(number);
				EvbeDex.SmarterTicket.Data.Ticket.SetToWaitNow(number, false);
			}
			else if(command=="setwaitingfalse")
				EvbeDex.SmarterTicket.Data.Ticket.OpenTicketNow(number);
			else if(command == "delete")
			{
				this.SetDeletedTickets(number);
				ShowDeleteMessage();
			}
			else if(command == "pin")
			{
				Ticket t = TicketBase.Get(number);
				t.IsPinned = true;
				t.Save();
			}
			else if(command == "unpin")
			{
				Ticket t = TicketBase.Get(number);
				t.IsPinned = false;
				t.Save();
			}
			LoadTickets();
		}

		private void dgMain_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			// Only the grid's page index is set here before reloading; the Session value for the
			// page is not updated.
			dgMain.CurrentPageIndex = e.NewPageIndex;
			LoadTickets();
		}
		private void frmTickets_PreRender(object sender, System.EventArgs e)
		{
			// The footer follows mainTable, so it is hidden while the delete confirmation is
			// showing.
			FooterLabelRow.Visible = mainTable.Visible;
		}
		#region Web Form Designer generated code

		private void RefreshImageButton_Click(object sender, System.EventArgs e)
		{
			// Load errors are reported and shown as a page message instead of being thrown.
			try
			{
				LoadTickets();
			}
			catch(Exception ex)
			{
				ProblemHandler.ReportProblem(ex, "Failed to load tickets", true, true);
				ResultFailure = string.Format(PageString("ErrorFailedToLoad"), ex.Message);
			}
		}
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The menu handler is attached before base.OnInit, together with the handlers in
			// InitializeComponent, so it is in place before Load.
			this.MultiTicketActionsMenuControl.TheMenu.ItemSelected += new ComponentArt.Web.UI.Menu.ItemSelectedEventHandler(MultiTicketActions_ItemSelected);
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			RefreshImageButton.Click += new System.EventHandler(RefreshImageButton_Click);
			DeleteTicketOK.Click += new System.EventHandler(DeleteTicketOK_Click);
			DeleteTicketCancel.Click += new System.EventHandler(DeleteTicketCancel_Click);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		
		}
		#endregion
		/// <summary>
		/// Collects the checked rows the same way as btnDelSelected_Click, then acts according to
		/// the menu item ID. Transfer puts the ticket numbers in Session for the transfer page.
		/// Merge needs at least two tickets and passes them through SessionAccess. The status items
		/// change each ticket and then reload the list. With no rows checked, an error message is
		/// shown, and the list is reloaded if the grid is empty.
		/// </summary>
		private void MultiTicketActions_ItemSelected(object sender, ComponentArt.Web.UI.MenuItemEventArgs e)
		{
			bool selected = false;
			ArrayList tickets = new ArrayList();
			foreach(DataGridItem dgi in dgMain.Items)
			{
				CheckBox chkToDelete = (CheckBox)dgi.Cells[0].Controls[1];
				if(chkToDelete.Checked)
				{
					selected = true;
					
					string number = dgi.Cells[15].Text;
					tickets.Add(number);
				}
			}

			if(selected)
			{
				switch(e.Item.ID)
				{
					case "MultiTicketActionTransfer":
						Session["--BulkTickets--"] = tickets.ToArray(typeof(string));
						Response.Redirect("frmTransferTicket.aspx?bulk=true&frompage=mytickets");
						break;
					case "MultiTicketActionDelete":
						this.DeletionList = tickets;
						ShowDeleteMessage();
						break;
					case "MultiTicketActionMarkActive":
						foreach(string number in tickets)
						{
							Ticket.OpenTicketNow(number);
						}
						LoadTickets();
						break;
					case "MultiTicketActionMarkWaiting":
						foreach(string number in tickets)
						{
							Ticket.SetToWaitNow(number, false);
						}
						LoadTickets();
						break;
					case "MultiTicketActionMarkClosed":
						foreach(string number in tickets)
						{
							Ticket.CloseTicketNow(UserHelper.CurrentAgent, number, false);
							if(Global.Settings.SendOnManualClose)
								MailHelper.SendClosingEmail(number);
						}
						LoadTickets();
						break;
					case "MultiTicketActionMergeTickets":
						if(tickets.Count<2)
						{
							ResultFailure = PageString("InsufficientItemsSelected");
							return;
						}
						SessionAccess.SetValue(SessionAccess.Key.TicketsToMerge, tickets.ToArray(typeof(string)) as string[]);
						Response.Redirect("frmMergeTickets.aspx", true);
						break;
				}				
			}
			else
			{
				ResultFailure = PageString("ErrorNeedSelection");
				if( dgMain.Items.Count == 0)
					LoadTickets();
			}
		}

		/// <summary>
		/// Deletes every pending ticket as the current agent, clears the list, shows the grid again
		/// and reloads it so the deleted tickets disappear.
		/// </summary>
		private void DeleteTicketOK_Click(object sender, System.EventArgs e)
		{
			foreach(string ticknum in DeletionList)
			{
				DeletionHelper.DeleteTicket(ticknum, UserHelper.CurrentAgent.AgentID);
			}
			SetDeletedTickets(new string[0]);
			DeleteTable.Visible = false;
			mainTable.Visible = true;
			LoadTickets();
		}

		private void DeleteTicketCancel_Click(object sender, System.EventArgs e)
		{
			// Returns to the grid without reloading it, and clears the pending list so a later OK
			// cannot delete these tickets.
			DeleteTable.Visible = false;
			mainTable.Visible = true;
			SetDeletedTickets(new string[0]);
		}
	}
}
