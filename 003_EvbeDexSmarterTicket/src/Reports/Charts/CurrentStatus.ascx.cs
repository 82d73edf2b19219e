/*
 * Builds live ticket-load reports by agent, by group or by department, each as a bar chart image
 * plus a grid with totals. Each public Generate method starts a fresh table from InitDatatable and
 * fills it through AddRow while summing footer totals. It then sets the table's default view sort
 * and filter around the chart call, resets them, and binds HoverGrid1. SetCustomChartProperties is
 * passed to the chart helper as a callback that styles the bar series. Page_Load does nothing, so
 * the hosting page must call one Generate method; each method sets the shared grid's headers,
 * footers and queue column visibility itself.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.Reports.Charts
{
	public class CurrentStatus : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Image ChartImage1;
		/// <summary>
		/// The grid is indexed by column position 0 to 4: name, status, active, waiting and queue,
		/// so it needs at least five columns.
		/// </summary>
		protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;
	
		#region Web Form Designer generated code
        /// <summary>
        /// Used to Create the control
        /// </summary>
        /// <param name="e">Event arguments</param>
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected System.Web.UI.WebControls.Label DescriptionText;

		/// <summary>
		/// Load the associated page object
		/// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		
		/// <summary>
		/// Gives Series[0] a white-to-green diagonal gradient and Series[1], when present, a
		/// white-to-red one, both with 10 percent gaps and Gaussian-blur shadows. The cast requires
		/// at least one series and needs the series to be bar series. The by-agent call names one
		/// value column and the group and department calls name two (active and queued).
		/// </summary>
		protected void SetCustomChartProperties(Nevron.Chart.WebForm.NChartControl chartcontrol, Nevron.Chart.NChart chart)
		{
			Nevron.Chart.NBarSeries bs = (Nevron.Chart.NBarSeries) chart.Series[0];
			bs.FillStyle = new Nevron.GraphicsCore.NGradientFillStyle(Nevron.GraphicsCore.GradientStyle.DiagonalUp, Nevron.GraphicsCore.GradientVariant.Variant1, Color.White, Color.Green);
			bs.GapPercent = 10;

			if (chart.Series.Count > 1)
			{
				Nevron.Chart.NBarSeries bs1 = (Nevron.Chart.NBarSeries) chart.Series[1];
				bs1.FillStyle = new Nevron.GraphicsCore.NGradientFillStyle(Nevron.GraphicsCore.GradientStyle.DiagonalUp, Nevron.GraphicsCore.GradientVariant.Variant1, Color.White, Color.Red);
				bs1.ShadowStyle.Type = Nevron.GraphicsCore.ShadowType.GaussianBlur;
				bs1.GapPercent = 10;
			}

			bs.ShadowStyle.Type = Nevron.GraphicsCore.ShadowType.GaussianBlur;
		}

		/// <summary>
		/// Builds the schema shared by all three reports. Column n orders rows into bands: 1 for
		/// the queue row and 2 for everything else. Raw counts sit in double columns used for
		/// charting and sorting, and the Formatted string columns hold what the grid shows.
		/// </summary>
		private DataTable InitDatatable()
		{
			DataTable dt = new DataTable("ChartResults");
			dt.Columns.Add("n", typeof(Int32));
			dt.Columns.Add("ShortName");
			dt.Columns.Add("AgentName");
			dt.Columns.Add("AgentStatus");
			dt.Columns.Add("Active_Tickets", typeof(double));
			dt.Columns.Add("Waiting_Tickets", typeof(double));
			dt.Columns.Add("Tickets_in_Queue", typeof(double));
			dt.Columns.Add("OpenTicketsFormatted");
			dt.Columns.Add("PendingTicketsFormatted");
			dt.Columns.Add("QueueTicketsFormatted");
			// Computed column recalculated from each row, e.g. 3 active and 2 waiting give 5.
			// Queued tickets are not part of it, so sorting by TotalTickets ignores the queue.
			dt.Columns.Add("TotalTickets", typeof(double), "[Active_Tickets]+[Waiting_Tickets]");

			return dt;
		}

		/// <summary>
		/// Creates a row, fills it, appends it to dt and returns it. shortName labels the chart bar
		/// and longName fills AgentName, which the grid sort uses. The status text is stored as
		/// given.
		/// </summary>
		private DataRow AddRow(DataTable dt, string shortName, string longName, string status, int openTickets, int waitingTickets, int queueTickets, int n)
		{
			DataRow row;
			
			row = dt.NewRow();
			row["n"] = n;
			row["ShortName"] = shortName;
			row["AgentName"] = longName;
			row["AgentStatus"] = status;
			row["Active_Tickets"] = Convert.ToDouble(openTickets);
			row["Waiting_Tickets"] = Convert.ToDouble(waitingTickets);
			
			// A zero count displays as a dash instead of 0. Other counts use N0, so 1234 shows as
			// 1,234 under a culture that groups with commas.
			if (openTickets == 0)
				row["OpenTicketsFormatted"] = "-";
			else
				row["OpenTicketsFormatted"] = string.Format("{0:N0}", openTickets);
			
			if (waitingTickets == 0)
				row["PendingTicketsFormatted"] = "-";
			else
				row["PendingTicketsFormatted"] = string.Format("{0:N0}", waitingTickets);
			
			row["Tickets_in_Queue"] = queueTickets;
			
			if (queueTickets == 0)
				row["QueueTicketsFormatted"] = "-";
			else
				row["QueueTicketsFormatted"] = string.Format("{0:N0}", queueTickets);


			dt.Rows.Add(row);

			return row;
		}

		/// <summary>
		/// Adds one row for each agent except the primary admin, plus a leading row for the
		/// unassigned queue. Queue tickets are counted in that row's active column and in the
		/// active footer. The queue column is hidden.
		/// </summary>
		public void GenerateByAgent()
		{
			HoverGrid1.Columns[0].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_AgentName");
			HoverGrid1.Columns[1].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_ActiveGroups");
			HoverGrid1.Columns[2].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_ActiveTickets");
			HoverGrid1.Columns[3].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_TicketsWaiting");
			HoverGrid1.Columns[4].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_TicketsInQueue");
			
			int openTickets = 0;
			int waitingTickets = 0;
			DataTable dt = InitDatatable();
			EvbeDex.SmarterTicket.Data.Ticket[] queueTickets = EvbeDex.SmarterTicket.Data.Ticket.GetCurrentQueueContents(false);
			// n = 1 keeps this row ahead of every agent row (n = 2) in both sorts. The queue size
			// goes into the active column, and the status is a dash.
			AddRow(dt, ResourceManager.GetGlobalResourceString("@Queue"), ResourceManager.GetGlobalResourceString("@Queue"), "-", queueTickets.Length, 0, 0, 1);

			openTickets += queueTickets.Length;

			EvbeDex.SmarterTicket.Data.Agent[] agents = EvbeDex.SmarterTicket.Data.Agent.GetAll();
			foreach (EvbeDex.SmarterTicket.Data.Agent a in agents)
			{
				int total = 0;
				int waiting = 0;
				
				// The primary admin gets no row and adds nothing to the footers.
				if (!a.IsPrimaryAdmin)
				{
					EvbeDex.SmarterTicket.Data.Ticket[] tickets = EvbeDex.SmarterTicket.Data.Ticket.GetByAgent(true, true, false, false, a.AgentID);
					// A ticket waiting on the customer counts only as waiting, whether or not it
					// is also open. Other open tickets count as active, and the rest count
					// nowhere.
					foreach (EvbeDex.SmarterTicket.Data.Ticket t in tickets)
					{
						if (t.WaitingOnCustomer)
							waiting++;
						else if (t.IsOpen)
							total++;
					}

					openTickets += total;
					waitingTickets += waiting;

					EvbeDex.SmarterTicket.Data.AgentStatus status = a.GetActiveStatus();
					string strnocount = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_NoParen");
					string stryescount = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_YesParen");
					// The display name falls back to UserName when RealName is blank or
					// whitespace. The status is the active-status object formatted with the
					// NoParen resource when ActiveCount is 0 and with the YesParen resource
					// otherwise.
					AddRow(dt, a.UserName, (a.RealName.Trim().Length > 0 ? a.RealName : a.UserName),
						(status.ActiveCount == status.Total ? (status.ActiveCount == 0 ? string.Format(strnocount, status) : string.Format(stryescount, status)) : (status.ActiveCount == 0 ? string.Format(strnocount, status) : string.Format(stryescount, status))),
						total, waiting, 0, 2);
				}
			}

			// The chart view is ordered by band, then by total and active counts descending, and
			// keeps only rows with active tickets. An agent with only waiting tickets, or an empty
			// queue row, therefore gets no bar.
			dt.DefaultView.Sort = "n, TotalTickets desc, Active_Tickets desc";
			dt.DefaultView.RowFilter = "Active_Tickets > 0";
			ChartImage1.ImageUrl = HelperClasses.ChartHelper.GenerateBarChart(HelperClasses.ChartHelper.BarChartTemplate.Stacked, ReportConstants.DefaultSize, dt, "ShortName", "Active_Tickets", 0, new HelperClasses.ChartHelper.SetCustomChartProperties(SetCustomChartProperties), "png");
			// Clearing the filter and sorting by band and name lets the grid list every row,
			// including rows that are all zero.
			dt.DefaultView.RowFilter = "";
			dt.DefaultView.Sort = "n, AgentName";
			
			HoverGrid1.DataSource = dt;
			// The active footer includes the queue length added before the agent loop.
			HoverGrid1.Columns[2].FooterText = string.Format("{0:N0}", openTickets);
			HoverGrid1.Columns[3].FooterText = string.Format("{0:N0}", waitingTickets);
			HoverGrid1.Columns[4].Visible = false;
			HoverGrid1.DataBind();
		}

		/// <summary>
		/// Adds one row per agent group with active, waiting and queued tickets. Queued tickets are
		/// matched to groups by GroupID from a single fetch of the queue. The status column counts
		/// active group relations held by non-admin agents.
		/// </summary>
		public void GenerateByGroup()
		{
			HoverGrid1.Columns[0].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_AgentName");
			HoverGrid1.Columns[1].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_ActiveGroups");
			HoverGrid1.Columns[2].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_ActiveTickets");
			HoverGrid1.Columns[3].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_TicketsWaiting");
			HoverGrid1.Columns[4].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_TicketsInQueue");
			
			int openTickets = 0;
			int waitingTickets = 0;
			int queueTickets = 0;
			DataTable dt = InitDatatable();
			EvbeDex.SmarterTicket.Data.Ticket[] qTickets = EvbeDex.SmarterTicket.Data.Ticket.GetCurrentQueueContents(false);

			EvbeDex.SmarterTicket.Data.AgentGroup[] groups = EvbeDex.SmarterTicket.Data.AgentGroup.GetAll();
			foreach (EvbeDex.SmarterTicket.Data.AgentGroup g in groups)
			{
				int total = 0;
				int waiting = 0;
				int activeAgents = 0;
				int queue = 0;

				// The queue is fetched once and scanned for every group. A queue ticket whose
				// GroupID matches no group adds to no row and no footer.
				foreach (EvbeDex.SmarterTicket.Data.Ticket t in qTickets)
				{
					if (t.GroupID == g.GroupID)
						queue++;
				}

				queueTickets += queue;
				
				EvbeDex.SmarterTicket.Data.Agent[] agents = EvbeDex.SmarterTicket.Data.Agent.GetByGroupID(g.GroupID);
				EvbeDex.SmarterTicket.Data.GroupAgentRelation[] relations = EvbeDex.SmarterTicket.Data.GroupAgentRelation.GetByGroup(g.GroupID);
				
				foreach (EvbeDex.SmarterTicket.Data.Agent a in agents)
				{
					if (!a.IsPrimaryAdmin)
					{
						foreach (EvbeDex.SmarterTicket.Data.GroupAgentRelation r in relations)
						{
							// Each matching active relation adds one, so the count follows
							// relations rather than distinct agents.
							if (r.IsActive && r.AgentID == a.AgentID)
								activeAgents++;
						}

						EvbeDex.SmarterTicket.Data.Ticket[] tickets = EvbeDex.SmarterTicket.Data.Ticket.GetByAgent(true, true, false, false, a.AgentID, g.GroupID);
						foreach (EvbeDex.SmarterTicket.Data.Ticket t in tickets)
						{
							if (t.WaitingOnCustomer)
								waiting++;
							else if (t.IsOpen)
								total++;
						}
					}
				}
				
				openTickets += total;
				waitingTickets += waiting;

				// Both names are the group name. With no active agents the status is a dash;
				// otherwise it is the LoggedInCount resource formatted with the count.
				AddRow(dt, g.GroupName, g.GroupName, 
				(activeAgents == 0 ? "-" : string.Format(ResourceManager.GetGlobalResourceString("LoggedInCount"), activeAgents)),
				total, waiting, queue, 2);
			}

			dt.DefaultView.Sort = "n, TotalTickets desc, Active_Tickets desc";
			// A group reaches the chart when it has active or queued tickets; waiting tickets
			// alone do not qualify.
			dt.DefaultView.RowFilter = "Active_Tickets+Tickets_in_Queue > 0";
			ChartImage1.ImageUrl = HelperClasses.ChartHelper.GenerateBarChart(HelperClasses.ChartHelper.BarChartTemplate.SideBySide, ReportConstants.DefaultSize, dt, "ShortName", "Active_Tickets,Tickets_in_Queue", 0, new HelperClasses.ChartHelper.SetCustomChartProperties(SetCustomChartProperties), "png");
			dt.DefaultView.Sort = "n, AgentName";
			dt.DefaultView.RowFilter = "";

			HoverGrid1.DataSource = dt;
			// Headers 0 and 1 replace the agent wording set at the start with group and status
			// labels.
			HoverGrid1.Columns[0].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_GroupName");
			HoverGrid1.Columns[1].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_Status");
			HoverGrid1.Columns[2].FooterText = string.Format("{0:N0}", openTickets);
			HoverGrid1.Columns[3].FooterText = string.Format("{0:N0}", waitingTickets);
			HoverGrid1.Columns[4].FooterText = string.Format("{0:N0}", queueTickets);
			// Shown again because GenerateByAgent hides this column on the same grid.
			HoverGrid1.Columns[4].Visible = true;
			HoverGrid1.DataBind();
		}
		
		/// <summary>
		/// Works like GenerateByGroup but folds every group returned for a department into one row.
		/// Queue, active agent and ticket counts are summed over those groups.
		/// </summary>
		public void GenerateByDepartment()
		{
			HoverGrid1.Columns[0].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_AgentName");
			HoverGrid1.Columns[1].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_ActiveGroups");
			HoverGrid1.Columns[2].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_ActiveTickets");
			HoverGrid1.Columns[3].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_TicketsWaiting");
			HoverGrid1.Columns[4].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_TicketsInQueue");
			
			int openTickets = 0;
			int waitingTickets = 0;
			int queueTickets = 0;
			DataTable dt = InitDatatable();
			EvbeDex.SmarterTicket.Data.Ticket[] qTickets = EvbeDex.SmarterTicket.Data.Ticket.GetCurrentQueueContents(false);

			EvbeDex.SmarterTicket.Data.Department[] depts = EvbeDex.SmarterTicket.Data.Department.GetAll();
			foreach (EvbeDex.SmarterTicket.Data.Department d in depts)
			{
				int total = 0;
				int waiting = 0;
				int activeAgents = 0;
				int queue = 0;

				EvbeDex.SmarterTicket.Data.AgentGroup[] groups = EvbeDex.SmarterTicket.Data.AgentGroup.GetByDepartment(d.DepartmentID);
				foreach (EvbeDex.SmarterTicket.Data.AgentGroup g in groups)
				{
					foreach (EvbeDex.SmarterTicket.Data.Ticket t in qTickets)
					{
						if (t.GroupID == g.GroupID)
							queue++;
					}
					
					EvbeDex.SmarterTicket.Data.Agent[] agents = EvbeDex.SmarterTicket.Data.Agent.GetByGroupID(g.GroupID);
					EvbeDex.SmarterTicket.Data.GroupAgentRelation[] relations = EvbeDex.SmarterTicket.Data.GroupAgentRelation.GetByGroup(g.GroupID);
					
					foreach (EvbeDex.SmarterTicket.Data.Agent a in agents)
					{
						if (!a.IsPrimaryAdmin)
						{
							foreach (EvbeDex.SmarterTicket.Data.GroupAgentRelation r in relations)
							{
								if (r.IsActive && r.AgentID == a.AgentID)
									activeAgents++;
							}

							EvbeDex.SmarterTicket.Data.Ticket[] tickets = EvbeDex.SmarterTicket.Data.Ticket.GetByAgent(true, true, false, false, a.AgentID, g.GroupID);
							foreach (EvbeDex.SmarterTicket.Data.Ticket t in tickets)
							{
								if (t.WaitingOnCustomer)
									waiting++;
								else if (t.IsOpen)
									total++;
							}
						}
					}
				}
				
				openTickets += total;
				waitingTickets += waiting;
				queueTickets += queue;

				// A department whose groups have no tickets still gets a row of zeros, which the
				// grid lists and the chart filter drops.
				AddRow(dt, d.DepartmentName, d.DepartmentName, 
				(activeAgents == 0 ? "-" : string.Format(ResourceManager.GetGlobalResourceString("LoggedInCount"), activeAgents)),
				total, waiting, queue, 2);
			}

			dt.DefaultView.Sort = "n, TotalTickets desc, Active_Tickets desc";
			dt.DefaultView.RowFilter = "Active_Tickets+Tickets_in_Queue > 0";
			ChartImage1.ImageUrl = HelperClasses.ChartHelper.GenerateBarChart(HelperClasses.ChartHelper.BarChartTemplate.SideBySide, ReportConstants.DefaultSize, dt, "ShortName", "Active_Tickets,Tickets_in_Queue", 0, new HelperClasses.ChartHelper.SetCustomChartProperties(SetCustomChartProperties), "png");
			dt.DefaultView.Sort = "n, AgentName";
			dt.DefaultView.RowFilter = "";

			HoverGrid1.DataSource = dt;
			// The department and status labels replace the agent wording set at the start.
			HoverGrid1.Columns[0].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_DepartmentName");
			HoverGrid1.Columns[1].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.CurrentStatus_Status");
			HoverGrid1.Columns[2].FooterText = string.Format("{0:N0}", openTickets);
			HoverGrid1.Columns[3].FooterText = string.Format("{0:N0}", waitingTickets);
			HoverGrid1.Columns[4].FooterText = string.Format("{0:N0}", queueTickets);
			HoverGrid1.Columns[4].Visible = true;
			HoverGrid1.DataBind();
		}


	}
}
