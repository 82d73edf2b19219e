/*
 * Lists the groups one agent belongs to, with an on/off status and a start or stop link for each,
 * plus buttons that start or stop all of them. The agent comes from AgentId, which honours the
 * agentid query value only for administrators. On a first request, any start/stop action in the
 * query string is applied and the page redirects to a URL without it, so refreshing does not
 * repeat the action. Otherwise GetAgentGroups builds a DataTable that is bound to HoverGrid1.
 */
using System;
using System.Data;
using System.Data.OleDb;

using System.Security.Principal;
using System.Web;
using System.Web.Mail;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket
{
	public class frmActiveStatus : CustomPage
	{
		protected System.Web.UI.WebControls.DropDownList lstSendActions;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton StartAll;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton StopAll;
		protected System.Web.UI.WebControls.LinkButton btnDoAction;
		public frmActiveStatus()
		{
			SkinPart = "Standard";
			AdminOnly = false;
		}

		/// <summary>
		/// Caches the resolved agent for the request; 0 means not yet resolved, so the lookup runs
		/// again on each access while the result is 0.
		/// </summary>
		private int _AgentId = 0;

		protected int AgentId
		{
			get
			{
				if (_AgentId == 0)
				{
					string Id = Request.QueryString["agentid"];
					// Only an administrator may view another agent. For anyone else the agentid
					// value is ignored; a non-admin opening ?agentid=7 sees their own groups.
					if (Id != null && ((Agent)UserHelper.CurrentAgent).IsAdministrator)
						_AgentId= int.Parse(Id);
					else
						_AgentId = ((Agent)UserHelper.CurrentAgent).AgentID;
				}
				return _AgentId;
			}
		}
		#region Web Form Designer generated code

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (!IsPostBack)
			{
				// Runs before LoadAgent. A start or stop request redirects away here and ends the
				// response, so the grid is bound only for requests that carry no action.
				DoActionIfPassed();
				LoadAgent();
			}
			
			// When an administrator views someone else, the title names that agent's user name.
			if (AgentId != ((Agent) UserHelper.CurrentAgent).AgentID)
				Custompagetitle1.Text = string.Format(PageString("TITLE_WithAgent"), Agent.Get(AgentId).UserName);
			else
				Custompagetitle1.Text = this.Title;
		}

		public void DoActionIfPassed()
		{
			// Check for user sending an action
			string action = Request.QueryString["action"];
			if (action != null && action.Length > 0)
			{
				// The agent is always the AgentId property; the groupid query value picks the
				// group. The links built in GetAgentGroups carry agentid, so an administrator
				// stays on the same agent after the redirect.
				if (action == "stop")
				{
					int agentId = int.Parse(Request.QueryString["groupid"]);
					Agent.Logout_Group(AgentId, agentId);
					// Don't retain any actions in the querystring
					Response.Redirect("frmActiveStatus.aspx?agentid=" + AgentId.ToString());
					return;
				}
				else if (action == "start")
				{
					// start it
					int agentId= int.Parse(Request.QueryString["groupid"]);
					Agent.Activate(AgentId, agentId);
					// Don't retain any actions in the querystring
					Response.Redirect("frmActiveStatus.aspx?agentid=" + AgentId.ToString());
					return;
				}
			}
		}
		protected override void OnInit(EventArgs e)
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
			this.StartAll.Click += new System.EventHandler(this.StartAll_Click);
			this.StopAll.Click += new System.EventHandler(this.StopAll_Click);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void LoadAgent()
		{
			DataTable dt = GetAgentGroups(AgentId);

			HoverGrid1.DataSource = dt;
			HoverGrid1.DataBind();
		}

		private DataTable GetAgentGroups(int agentId)
		{
			// Build data result
			DataTable dt = new DataTable("data");
			dt.Columns.Add("img");
			dt.Columns.Add("ActionLink");
			dt.Columns.Add("GroupName");
			dt.Columns.Add("GroupStatus");
			// Each agent-group relation becomes one row. Active relations get the green dot, the
			// "on" text and a stop link; inactive ones get the red dot and a start link.
			foreach (GroupAgentRelation relation in GroupAgentRelation.GetByAgent(agentId))
			{
				AgentGroup group = AgentGroup.Get(relation.GroupID);
				DataRow dr = dt.NewRow();
				dr["GroupName"] = group.GroupName;
				if (relation.IsActive)
				{
					dr["img"] = Global.SelectedSkinVPath + "Images/Misc/DotGreenOn.gif";
					dr["GroupStatus"] = PageString("StatusOn");
					// For agent 5 and group 3 this yields
					// frmActiveStatus.aspx?agentid=5&action=stop&groupid=3, which DoActionIfPassed
					// handles on the next request.
					dr["ActionLink"] = string.Format("<a href=\"frmActiveStatus.aspx?agentid={0}&action=stop&groupid={1}\">{2}</a>", agentId, group.GroupID, PageString("StopOne"));
				}
				else
				{
					dr["img"] = Global.SelectedSkinVPath + "Images/Misc/DotRedOn.gif";
					dr["GroupStatus"] = PageString("StatusOff");
					dr["ActionLink"] = string.Format("<a href=\"frmActiveStatus.aspx?agentid={0}&action=start&groupid={1}\">{2}</a>", agentId, group.GroupID, PageString("StartOne"));
				}
				dt.Rows.Add(dr);
			}
			return dt;
		}

		private void StartAll_Click(object sender, System.EventArgs e)
		{
			// Acts on every group of the agent, then redirects the same way as the single-group
			// actions.
			Agent.ActivateAll(AgentId);
			// Don't retain any actions in the querystring
			Response.Redirect("frmActiveStatus.aspx?agentid=" + AgentId.ToString());
		}

		private void StopAll_Click(object sender, System.EventArgs e)
		{
			Agent.Logout_AllGroups(AgentId);
			// Don't retain any actions in the querystring
			Response.Redirect("frmActiveStatus.aspx?agentid=" + AgentId.ToString());
		}
	}
}
