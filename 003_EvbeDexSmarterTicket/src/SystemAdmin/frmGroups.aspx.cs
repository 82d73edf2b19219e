/*
 * Lists the agent groups of the department named by deptid, with agent counts and links to edit
 * groups, manage their agents and delete them. Page_Load sets two column headers and calls
 * LoadGroups on every request, postbacks included. LoadGroups fetches the department's groups and,
 * for each group, its agents. It looks up each agent's GroupAgentRelation to count the active ones
 * before adding a row to the DataTable bound to the grid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmGroups.
	/// </summary>
	public class frmGroups : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddGroup;
		protected System.Web.UI.WebControls.Label DepartmentNameLabel;
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;
	
		public frmGroups()
		{
			this.AdminOnly = true;
			this.SkinPart = "Standard";
		}
		private int DeptID 
		{
			get 
			{
				if (Request.QueryString["deptid"] == null || Request.QueryString["deptid"] == "") 
					return 0;
				else
					return int.Parse(Request.QueryString["deptid"]);
			}
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			HoverGridResults.Columns[1].HeaderText = PageString("Group");
			HoverGridResults.Columns[2].HeaderText = PageString("Agents");
			LoadGroups();
		}
		
		public void LoadGroups()
		{
			AddGroup.NavigateURL = "frmGroup.aspx?deptid=" + DeptID;
			EvbeDex.SmarterTicket.Data.Department oDepartment = EvbeDex.SmarterTicket.Data.Department.Get(DeptID);
			DepartmentNameLabel.Text = oDepartment.DepartmentName;

			DataTable oTable = new DataTable();
			oTable.Columns.Add("img");
			oTable.Columns.Add("GroupName");
			oTable.Columns.Add("Agents");
			oTable.Columns.Add("EditAgentsLink");
			oTable.Columns.Add("DeleteLink");
			oTable.Columns.Add("editurl");
			EvbeDex.SmarterTicket.Data.AgentGroup[] oGroupList;
			oGroupList = oDepartment.GetGroups();
			foreach (EvbeDex.SmarterTicket.Data.AgentGroup oGroup in oGroupList)
			{
				// Counts agents whose relation to this group is active. There is one
				// GroupAgentRelation.Get per agent, so the lookups grow with agents times groups.
				int iCount = 0;
				EvbeDex.SmarterTicket.Data.Agent[] oList;
				oList = oGroup.GetAgents();
				foreach (EvbeDex.SmarterTicket.Data.Agent oAgent in oList)
				{
					GroupAgentRelation oGAR = GroupAgentRelation.Get(oAgent.AgentID,oGroup.GroupID);
					if (oGAR.IsActive)
						iCount++;
				}
				DataRow oRow = oTable.NewRow();
				oRow["img"] = Global.SelectedSkinVPath + "Images/Misc/IP.gif";
				// The front-line group's name is followed by the front-line text in HTML italics.
				if (oGroup.GroupID == oDepartment.FrontLineGroupID) 
				{
					oRow["GroupName"] = oGroup.GroupName + " <i>(" + ResourceManager.GetGlobalResourceString("@frontlinegroup") + ")</i>";
				}
				else
				{
					oRow["GroupName"] = oGroup.GroupName; 
				}

				// Both counts use N0, so 1200 shows as 1,200 in an en-US culture. With 3 agents of
				// whom 2 are active, the cell reads (3 <agents text>, 2 <Active text>), and the
				// singular text is used only when the total is exactly 1.
				oRow["Agents"] = String.Format("({0:N0} {1}, {2:N0} {3})",oList.Length,(oList.Length==1?ResourceManager.GetGlobalResourceString("@agent"):ResourceManager.GetGlobalResourceString("@agents")),iCount,PageString("Active"));
				oRow["EditAgentsLink"] = String.Format("<a href='frmGroupAgentAdmin.aspx?groupid={0}'>{2}</a>",oGroup.GroupID,oGroup.GroupName,ResourceManager.GetGlobalResourceString("@agents"));
				// Deletion goes through a separate page keyed only by groupid, while the edit URL
				// carries both deptid and groupid.
				oRow["DeleteLink"] = String.Format("<a href='frmDeleteGroup.aspx?groupid={0}'>{1}</a>",oGroup.GroupID,ResourceManager.GetGlobalResourceString("@deleteLower"));

				oRow["editurl"] = String.Format("frmGroup.aspx?deptid={0}&groupid={1}",oDepartment.DepartmentID,oGroup.GroupID);
				oTable.Rows.Add(oRow);
			
			}
			HoverGridResults.DataSource = oTable;
			HoverGridResults.DataBind();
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
