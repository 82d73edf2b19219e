/*
 * Lists the agents in one group with their weights, with links for editing, removing and adding
 * them. The group ID comes from the query string on the first request and is kept, with the
 * group's department ID, in view state for later postbacks. Removal goes through the page's own
 * URL: a delagentid parameter deletes that relation before the grid is loaded, so the list already
 * shows the result. GetData turns the group's relations into a DataTable, which LoadAgents binds
 * to the grid.
 */
namespace EvbeDex.SmarterTicket.SystemAdmin
{
	using System;
	using System.Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.UserControls;
	using System.Web.UI.WebControls;

	using EvbeDex.SmarterTicket.Data;

	/// <summary>
	/// Summary description for frmGroupAgentAdmin.
	/// </summary>
	public class frmGroupAgentAdmin : HelperClasses.CustomPage
	{
		#region Variable Declarations
		#region Controls
		#region Web Controls
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;

		protected System.Web.UI.WebControls.Label DepartmentNameLabel;

		protected SkinTextImageButton AddGroup;

		protected SkinTextImageButton CancelTextImageButton;

		/// <summary>Grid of agents in a group</summary>
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;
		#endregion

		#endregion
		#endregion

		#region Ctor

		/// <summary>
		/// Page constructor. Sets admin only true.
		/// </summary>
		public frmGroupAgentAdmin()
		{
			this.AdminOnly = true;
			this.SkinPart = "Standard";
		}

		#endregion


		#region Events

		#region Page Load Event

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Init resources
			HoverGridResults.Columns[0].HeaderText = PageString("Agent");
			HoverGridResults.Columns[1].HeaderText = PageString("Weight");

			if(IsPostBack == false)
			{
				string strGroupID = Request.QueryString["groupid"];
				// A missing or non-numeric groupid throws here, with no fallback.
				GroupID = int.Parse(strGroupID);

				AgentGroup g = AgentGroup.Get(this.GroupID);
				// The department comes from the group, not the query string, so the label and the
				// cancel link follow the group's own department.
				DeptID = g.DepartmentID;
				Department d = Department.Get(this.DeptID);

				// If we are removing them from the Group
				string strID = Request.QueryString["delagentid"];
				if(strID != null)
				{
					// Deleted before LoadAgents, so the removed agent no longer appears in the
					// grid.
					GroupAgentRelation.DeleteRelation(this.GroupID, System.Convert.ToInt32(strID));
				}

				LoadAgents();

				// Both names are stored text placed into HTML, so they are encoded together.
				this.DepartmentNameLabel.Text = System.Web.HttpUtility.HtmlEncode(d.DepartmentName + " / " + g.GroupName);
				this.CancelTextImageButton.NavigateURL = "frmGroups.aspx?deptid=" + DeptID.ToString();
			}
		}
		#endregion page load event

		#region init event
		/// <summary>
		/// OnInit event method.
		/// To set up the page, including the initial state of the custom controls.
		/// </summary>
		/// <param name="e">Arguments that give information about the event.</param>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		private void InitializeComponent()
		{
			this.AddGroup.Click += new System.EventHandler(this.AddGroup_Click);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		#region Support Routines
		private int GroupID
		{
			get
			{
				object o = ViewState["___GroupID"];
				if(o != null)
				{
					return (int)o;
				}

				// 0 when no group ID has been stored yet.
				return 0;
			}
			set
			{
				ViewState["___GroupID"] = value;
			}
		}

		private int DeptID
		{
			get
			{
				object o = ViewState["___DeptID"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				ViewState["___DeptID"] = value;
			}
		}

		/// <summary>
		/// Load agent list.
		/// </summary>
		private void LoadAgents()
		{
			DataTable tblAgents = GetData();
			int nCount = tblAgents.Rows.Count;

			HoverGridResults.DataSource = tblAgents;

			// The RowCount resource is used as a format string whose {0} receives the row count.
			HoverGridResults.Columns[0].FooterText = string.Format(PageString("RowCount"), nCount.ToString());

			this.HoverGridResults.DataBind();
		}

		private System.Data.DataTable GetData()
		{
			GroupAgentRelation[] r = GroupAgentRelation.GetByGroup(this.GroupID);
			
			DataTable tblResults = new DataTable("data");
			tblResults.Columns.Add("UserName");
			tblResults.Columns.Add("Weight", typeof(int));
			tblResults.Columns.Add("AgentID", typeof(int));
			tblResults.Columns.Add("GroupID", typeof(int));
			// Holds the localized Remove text for each row rather than a data value.
			tblResults.Columns.Add("Remove", typeof(string)); // literal
			tblResults.Columns.Add("editurl");

			DataRow dr;
			foreach(GroupAgentRelation rel in r)
			{
				dr = tblResults.NewRow();
				// Each relation row makes its own agent lookup to get the user name.
				dr["UserName"] = AgentBase.Get(rel.AgentID).UserName;
				dr["Weight"] = rel.Weight;
				dr["AgentID"] = rel.AgentID;
				dr["GroupID"] = rel.GroupID;
				dr["Remove"] = PageString("Remove");

				// For group 5, agent 12 named jo with weight 3, this gives
				// frmAddAgentToGroup.aspx?groupid=5&agentid=12&agentusername=jo&weight=3; the user
				// name is inserted as it stands.
				dr["editurl"] = string.Format("frmAddAgentToGroup.aspx?groupid={0}&agentid={1}&agentusername={2}&weight={3}",
					rel.GroupID, rel.AgentID, dr["UserName"].ToString(), rel.Weight);

				tblResults.Rows.Add(dr);
			}

			return tblResults;
		}
		#endregion

		/// <summary>
		/// Passes the group ID held in view state so the add page knows which group to add the
		/// agent to.
		/// </summary>
		private void AddGroup_Click(object sender, System.EventArgs e)
		{
			// Add the agent to the group
			Response.Redirect("frmAddAgentToGroup.aspx?groupid=" + this.GroupID.ToString());
		}
	}
}
