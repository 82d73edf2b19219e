/*
 * Builds the agent sidebar tree of ticket views. The tree has an All Tickets root with the summed
 * open-ticket count, a Recent Tickets root, and one root per department of the current agent with
 * that agent's groups nested under it. FillFolders runs at PreRender and reads the per-group
 * counts once, reusing them for every node. It marks one node selected from the request's mode and
 * the session's department or group ID. View state is off, so the tree is rebuilt on every
 * request, and any failure hides the whole control.
 */
namespace EvbeDex.SmarterTicket.UserControls {
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Web;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.Web;
	using Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using SmarterTicket;

	public class SidebarTicketsCtrl : System.Web.UI.UserControl {
		protected System.Web.UI.WebControls.Literal FolderDataLiteral;
		protected ComponentArt.Web.UI.TreeView TreeView1;
		protected System.Web.UI.WebControls.Literal FolderDataPostLiteral;

		/// <summary>
		/// Creates a node whose text and FolderName are both the folder name, with its icon from
		/// GetFolderImage. A null parent puts it at the top level. Only a count above zero stores
		/// UnreadItems and switches to UnreadItemsTemplate, so zero or negative counts render as
		/// plain nodes.
		/// </summary>
		public TreeViewNode2 AddNode(TreeViewNode2 parentNode, string foldername, int unreaditems) {
			TreeViewNode2 node = new TreeViewNode2();
			node.Text = foldername;
			node.FolderName = foldername;
			node.ImageUrl = this.GetFolderImage(foldername);
			if (unreaditems > 0) {
				node.Attributes["UnreadItems"] = unreaditems.ToString();
				node.ClientTemplateId = "UnreadItemsTemplate";
			}
			if (parentNode != null)
				parentNode.Nodes.Add(node);
			else
				TreeView1.Nodes.Add(node);
			return node;
		}

		/// <summary>
		/// Uses the same placement rule as AddNode, but the icon is always the skin's Write.gif and
		/// no unread attribute or template is set.
		/// </summary>
		public TreeViewNode2 AddNewMessageNode(TreeViewNode2 parentNode, string foldername, int unreaditems) {
			TreeViewNode2 node = new TreeViewNode2();
			node.Text = foldername;
			node.FolderName = foldername;
 			node.ImageUrl = Global.SelectedSkinVPath + "Images/Tree/Write.gif";
			if (parentNode != null)
				parentNode.Nodes.Add(node);
			else
				TreeView1.Nodes.Add(node);
			return node;
		}

		public class TreeViewNode2 : ComponentArt.Web.UI.TreeViewNode {
			private string folderName = "";
			public string FolderName {
				get { return this.folderName; }
				set { folderName = value; }
			}
		}
			

		/// <summary>
		/// Looks up a global resource under the folder-list prefix; for example, ID "AllTickets"
		/// reads key "Skins._controls.FolderList_AllTickets".
		/// </summary>
		protected string PageString(string ID) {
			return EvbeDex.Web.ResourceManager.GetGlobalResourceString("Skins._controls.FolderList_" + ID);
		}

		/// <summary>
		/// Walks up the Parent chain and returns the first CustomPage ancestor, or null once the
		/// chain ends without one. FillFolders reads the header title from it.
		/// </summary>
		public CustomPage ParentPage {
			get {
				CustomPage result = null;
				Control c = this;
				while (!(c is CustomPage) && (c != null)) {
					c = c.Parent;
					if (c is CustomPage)
						result = (CustomPage) c;
				}
				return result;
			}
		}

		private void Page_Load(object sender, System.EventArgs e) {
			// Nothing from a prior request has to be restored, because FillFolders rebuilds every
			// node in PreRender.
			this.EnableViewState = false;
		}

		/// <summary>
		/// Compares case-insensitively against fixed names: "Inbox" gives inbox.gif, both "Trash"
		/// and "Deleted Items" give deleted.gif, and any other name gives folder.gif. The name must
		/// not be null, since ToLower is called on it.
		/// </summary>
		public string GetFolderImage(string foldername) {
			if (foldername.ToLower(CultureInfo.InvariantCulture) == "deleted items" || foldername.ToLower(CultureInfo.InvariantCulture) == "trash")
				return Global.SelectedSkinVPath + "Images/Tree/deleted.gif";
			if (foldername.ToLower(CultureInfo.InvariantCulture) == "drafts")
				return Global.SelectedSkinVPath + "Images/Tree/drafts.gif";
			if (foldername.ToLower(CultureInfo.InvariantCulture) == "inbox")
				return Global.SelectedSkinVPath + "Images/Tree/inbox.gif";
			if (foldername.ToLower(CultureInfo.InvariantCulture) == "junk e-mail")
				return Global.SelectedSkinVPath + "Images/Tree/junk.gif";
			if (foldername.ToLower(CultureInfo.InvariantCulture) == "sent items")
				return Global.SelectedSkinVPath + "Images/Tree/sentItems.gif";
			return Global.SelectedSkinVPath + "Images/Tree/folder.gif";
		}
		
		public void FillFolders() {
			try {
				if (UserHelper.CurrentAgent == null || UserHelper.CurrentAgent.IsPrimaryAdmin) {
					this.Visible = false;
					return;
				}

				CustomPage p = this.ParentPage;
                StringBuilder sb = new StringBuilder();
				string groupID = "";
				string deptID = "";
				// Mode comes from the request, while the selected department and group IDs come
				// from session. A missing mode becomes empty so that the later ToLower call works.
				string mode = this.Page.Request["mode"];
				if (Session["GroupModeGroupID"] != null)
					groupID = Session["GroupModeGroupID"].ToString();
				if (Session["DeptModeDeptID"] != null)
					deptID = Session["DeptModeDeptID"].ToString();
				if (mode == null)
					mode = "";

				TreeView1.Visible = true;
				TreeView1.LineImagesFolderUrl = Global.SelectedSkinVPath + "Images/Tree/";;
				TreeView1.CollapseImageUrl = Global.SelectedSkinVPath + "Images/Tree/exp.gif";
				TreeView1.ExpandImageUrl	= Global.SelectedSkinVPath + "Images/Tree/col.gif";
				TreeView1.ParentNodeImageUrl = Global.SelectedSkinVPath + "Images/Tree/folders.gif";
				TreeView1.LeafNodeImageUrl = Global.SelectedSkinVPath + "Images/Tree/folder.gif";
				TreeView1.DragAndDropEnabled = false;
				TreeView1.NodeEditingEnabled = false;
				TreeView1.KeyboardEnabled = false;
				TreeView1.CssClass = "diskspaceusage";
				TreeView1.NodeCssClass = "treefolderlistitem";
				TreeView1.HoverNodeCssClass = "treefolderlistitemhover";			
				TreeView1.SelectedNodeCssClass = "treefolderlistitemselected";
				TreeView1.DefaultImageWidth = 16;
				TreeView1.DefaultImageHeight = 16;
				TreeView1.ExpandCollapseImageWidth = 15;
				TreeView1.ExpandCollapseImageHeight = 15;
				TreeView1.NodeIndent = 16;
				TreeView1.ItemSpacing = 3;
				TreeView1.NodeLabelPadding = 3;
				TreeView1.ShowLines = false;

				// Maps group ID to this agent's open-ticket count, and is the source of every
				// count shown below.
				Hashtable ht = Ticket.GetGroupOpenTicketCountsByAgent(UserHelper.CurrentAgent.AgentID);


				// All Tickets shows the sum over every group in the table; for example, counts {3:
				// 2, 5: 4} give 6.
				int cnt = 0;
				foreach(int i in ht.Values) {
					cnt += i;
				}

				TreeViewNode2 node = AddNode(null, PageString("AllTickets"), cnt);
				node.NavigateUrl = WebPath.VirtualAppPath + "Agent/frmTickets.aspx";
				TreeViewNode2 node2 = null;
				// Recent Tickets has its own try, so a failure there is reported without losing
				// the rest of the tree. In that case node2 stays null and recent mode selects
				// nothing.
				try {
					node2 = AddNode(null, PageString("RecentTickets"), 0);
					node2.NavigateUrl = WebPath.VirtualAppPath + "Agent/frmTickets.aspx?mode=recent&sort=ElapsedTimeSeconds";
				} catch (Exception exc) {
					SmarterTicket.HelperClasses.ProblemHandler.ReportProblem(exc, "", true, false);
				}
				// "recent" matches in any letter case. Otherwise All Tickets is selected only on
				// the frmTickets page itself when mode is neither dept nor group, with paths
				// compared case-insensitively.
				if (mode.ToLower(CultureInfo.InvariantCulture) == "recent") {
					if (node2 != null) {
						TreeView1.SelectedNode = node2;
						node2.Text = node2.Text.Replace("class=treefolderlistlinkunread", "class=treefolderlistlinkselunread");
					}
				} else {
					if (Request.Url.AbsolutePath.ToLower(CultureInfo.InvariantCulture) == (WebPath.VirtualAppPath + "Agent/frmTickets.aspx").ToLower(CultureInfo.InvariantCulture)) {
						if (mode != "dept" && mode != "group") {
							TreeView1.SelectedNode = node;
							node.Text = node.Text.Replace("class=treefolderlistlinkunread", "class=treefolderlistlinkselunread");
						}
					}
				}
					
				if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.AgentID != -1) {
					Department[] depts = Department.GetByAgentId(UserHelper.CurrentAgent.AgentID);
					AgentGroup[] groups = AgentGroup.GetByAgent(UserHelper.CurrentAgent.AgentID, true, false);
					// A department adds only its own groups that appear in the table; for example,
					// groups 3 and 5 in department 1 with counts 2 and 4 show 6.
					foreach(Department d in depts) {
						cnt = 0;
						foreach(AgentGroup g in groups) {
							if (g.DepartmentID == d.DepartmentID && ht.ContainsKey(g.GroupID)) {
								cnt += (int)ht[g.GroupID];
							}
						}
						node = AddNode(null, d.DepartmentName, cnt);
						node.NavigateUrl = WebPath.VirtualAppPath + "Agent/frmTickets.aspx?mode=dept&DeptID=" + d.DepartmentID;
						// Unlike the recent check, mode must be exactly "dept" or "group" in
						// lowercase here. The ID is compared as a string with the session value.
						if (this.Page.Request["mode"] == "dept" && deptID == d.DepartmentID.ToString()) {
							TreeView1.SelectedNode = node;
							node.Text = node.Text.Replace("class=treefolderlistlinkunread", "class=treefolderlistlinkselunread");
						}
						// Each group node goes under its department and shows only its own count,
						// or 0 when the group is absent from the table.
						foreach(AgentGroup g in groups) {
							if (g.DepartmentID == d.DepartmentID) {
								cnt = 0;
								if (ht.ContainsKey(g.GroupID))
									cnt += (int)ht[g.GroupID];
								TreeViewNode2 gnode = AddNode(node, g.GroupName, cnt);
								gnode.NavigateUrl = WebPath.VirtualAppPath + "Agent/frmTickets.aspx?mode=group&GroupID=" + g.GroupID;
								if (this.Page.Request["mode"] == "group" && groupID == g.GroupID.ToString()) {
									TreeView1.SelectedNode = gnode;
									gnode.Text = gnode.Text.Replace("class=treefolderlistlinkunread", "class=treefolderlistlinkselunread");
								}
							}
						}
					}
				}

				bool showtickets = true;
				if (showtickets) {
					TreeView1.NodeIndent = 16;
				} else {
					TreeView1.NodeIndent = 0;
				}
				sb.Length = 0;
				// FolderDataLiteral gets a titled table that ends inside an open cell, and
				// FolderDataPostLiteral gets the matching closing tags. Markup placed between the
				// two literals lands in that cell. If there is no CustomPage ancestor, p is null
				// and the resulting exception is caught below.
				sb.AppendFormat("<table cellpadding=0 cellspacing=0 class=lbgroup>\r\n" +
				"\t\t\t\t<tr><th class=lbgroupl>&nbsp;</th><th class=lbgroup>{0}</th><th class=lbgroupr>&nbsp;</th></tr>\r\n" +
				"\t\t\t\t<tr><td class=lbgroup colspan=3>\r\n" +
				"\t\t\t\t<table class=lbitem cellpadding=2 cellspacing=0 width=100%>\r\n" +
				"\t\t\t\t\t<tr><td class=lbitem>", p.GlobalString("MENU_MyTickets"));
	
				FolderDataPostLiteral.Visible = true;
				FolderDataPostLiteral.Text = "</td></tr></table></td></tr></table>";
				FolderDataLiteral.Text = sb.ToString();

			} catch (Exception exc) {
				// The problem is reported and the control hidden, rather than rendering a partial
				// tree.
				ProblemHandler.ReportProblem(exc, "", true, false);
				this.Visible = false;
				return;
			}

		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {
			this.Load += new EventHandler(this.Page_Load);
			this.PreRender += new EventHandler(this.SidebarTicketsCtrl_PreRender);
		}
		#endregion

		/// <summary>
		/// Filling at PreRender runs after the page's load and postback events on every request.
		/// </summary>
		private void SidebarTicketsCtrl_PreRender(object sender, EventArgs e) {
			this.FillFolders();
		}
	}
}
