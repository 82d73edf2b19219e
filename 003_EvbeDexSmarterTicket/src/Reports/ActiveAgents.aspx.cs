namespace EvbeDex.SmarterTicket.Reports
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.Data;


	/// <summary>
	///		Report page listing the active agents of each group.
	///	</summary>
	public class ActiveAgentsReport : CustomPage
	{
		#region Controls

		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected System.Web.UI.WebControls.LinkButton btnRefresh;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;


		#endregion

		#region Member vars
			protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton RefreshButton;
			protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;

		#endregion

		#region Construction and loads

		public ActiveAgentsReport()
		{
			base.SkinPart = "Standard";
		}

		/// <summary>
		/// Runs on every request, postbacks included, so a Refresh click rebuilds the report here
		/// and RefreshButton_Click needs no body.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			GenerateReport();
		}


		#endregion

		#region General functions

		/// <summary>
		/// Generates the report for active users.
		/// </summary>
		public void GenerateReport()
		{
			//first set the headers for the hovergrid
			HoverGrid1.Columns[0].HeaderText = PageString("Name");
			HoverGrid1.Columns[1].HeaderText = PageString("OpenTickets");
			HoverGrid1.Columns[2].HeaderText = PageString("ActiveTime");
			HoverGrid1.Columns[3].HeaderText = PageString("IdleTime");

			//generate a datatable
			DataTable resultsTable = new DataTable("results");
			//add in columns
			resultsTable.Columns.Add("Name");
			resultsTable.Columns.Add("ActiveTime");
			resultsTable.Columns.Add("OpenTickets");
			resultsTable.Columns.Add("IdleTime");

			AgentGroup[] agentGroups = AgentGroup.GetAll(false);

			foreach (AgentGroup agentGroup in agentGroups)
			{
				Department dept = Department.Get(agentGroup.DepartmentID);

				// Heading row for each department and group pair. The other cells stay empty so
				// only the name shows.
				DataRow row = resultsTable.NewRow();
				row["Name"] = "<b><u>" + dept.DepartmentName + " / " + agentGroup.GroupName + "</u></b>";
				row["ActiveTime"] = "";
				row["OpenTickets"] = "";
				row["IdleTime"] = "";
				resultsTable.Rows.Add(row);

				bool foundAnyAgents = false;
				GroupAgentRelation[] relations = GroupAgentRelation.GetByGroup(agentGroup.GroupID);
				foreach (GroupAgentRelation relation in relations)
				{
					if (relation.IsActive)
					{
						foundAnyAgents = true;
						Agent ag = Agent.Get(relation.AgentID);
						// Despite the name, the loop keeps the latest matching InTime. If no log
						// matches, MinValue stays and the time on duty shows as more than 24
						// hours.
						DateTime earliestForThisGroup = DateTime.MinValue;
						// Only logins within the last seven days are searched.
						AgentLog[] logs = AgentLog.GetForAgentByDateRange(relation.AgentID, DateTime.Now.AddDays(-7), DateTime.Now);
						foreach (AgentLog log in logs)
						{
							if (log.GroupID == relation.GroupID && !log.IsWeb)	//are they in the group, and are they logged in
							{
								if (log.InTime >= earliestForThisGroup)		//is it later
								{
									earliestForThisGroup = log.InTime;
								}
							}
						}

						row = resultsTable.NewRow();
						row["Name"] = ag.FormattedNameRealFirst;
						// Example: latest login at 09:00 and now 11:30 gives 2 hours 30 minutes.
						TimeSpan ts = DateTime.Now-earliestForThisGroup;
						if (ts.TotalHours >= 24)
						{
							row["ActiveTime"] = PageString("MoreThan24");
						}
						else
						{
							row["ActiveTime"] = TimeSpanToLongString(ts);
						}
						// The count is limited to this agent within this group.
						row["OpenTickets"] = Ticket.GetByAgent(true, false, false, false, ag.AgentID, agentGroup.GroupID).Length.ToString();

						ts = DateTime.Now - ag.LastActive;
						row["IdleTime"] = TimeSpanToLongString(ts);
						resultsTable.Rows.Add(row);
					}
				}
				// Keeps a group with no active agents visible under its heading.
				if (!foundAnyAgents)
				{
					row = resultsTable.NewRow();
					row["Name"] = PageString("NoActiveAgents");
					row["ActiveTime"] = "";
					row["OpenTickets"] = "";
					row["IdleTime"] = "";
					resultsTable.Rows.Add(row);
				}
			}

			//set whether or not the idle time is shown
			if (!UserHelper.CurrentAgent.IsAdministrator)
			{
				// Idle time is still computed for every row. Only the column is hidden from
				// non-administrators.
				HoverGrid1.Columns[3].Visible = false;
			}
			//show/bind the report
			HoverGrid1.Visible = true;
			HoverGrid1.DataSource = resultsTable;
			HoverGrid1.DataBind();
		}

		/// <summary>
		/// Given a time span, this returns a formatted string showing how long ago it was
		/// </summary>
		/// <param name="ts">The timespan to show</param>
		/// <returns>A string of how long it was</returns>
		public string TimeSpanToLongString(TimeSpan ts)
		{
			// Hours are truncated and seconds dropped. For example, 90.8 minutes gives hours 1 and
			// minutes 30, and 45 seconds gives minutes 0.
			if (ts.TotalHours >= 1)
			{
				return string.Format(PageString("LongTimeStringWithHours"), (int)ts.TotalHours, ts.Minutes);
			} 
			return string.Format(PageString("LongTimeString"), ts.Minutes);
		}

		#endregion

		#region Control Events
		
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
			RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);

			base.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			base.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		private void RefreshButton_Click(object sender, System.EventArgs e)
		{
		}
	}
}
