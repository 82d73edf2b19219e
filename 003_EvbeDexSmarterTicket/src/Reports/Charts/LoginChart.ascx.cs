/*
 * Reports how much time agents spent logged in, per group and over a date range, as a bar chart
 * and a grid. GenerateByAgent cuts each agent's log entries into slices of one day each, totals
 * them into two TimeSpans per agent and group, and stores them through AddRow as hours and display
 * strings. The table's view is sorted and filtered for the chart call, then reset before the grid
 * is bound. Page_Load only sets grid headers, so the page must call GenerateByAgent to fill any
 * data.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Nevron.Chart;
using Nevron.Chart.WebForm;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.HelperClasses;

namespace EvbeDex.SmarterTicket.Reports.Charts
{
	public class LoginChart : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Image ChartImage1;
		protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;
	
		#region Web Form Designer generated code
        /// <summary>
        /// Used to create the control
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
		
		/// <summary>
		/// Load the associated page object
		/// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			HoverGrid1.Columns[0].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.LoginChart_AgentName");
			HoverGrid1.Columns[1].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.LoginChart_GroupName");
			HoverGrid1.Columns[2].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.LoginChart_HoursActive");
			HoverGrid1.Columns[3].HeaderText = ResourceManager.GetGlobalResourceString("Reports.Charts.LoginChart_HoursLoggedIn");
		}
		
		/// <summary>
		/// Hides the first series' data labels and gives Gaussian-blur shadows to the first series
		/// and to the second one if present. The cast requires Series[0] to exist and to be a bar
		/// series.
		/// </summary>
		protected void SetCustomChartProperties(Nevron.Chart.WebForm.NChartControl chartcontrol, Nevron.Chart.NChart chart)
		{
			NBarSeries bs = (NBarSeries) chart.Series[0];
			bs.DataLabelStyle.Visible = false;
			if (chart.Series.Count >= 2)
			{
				NBarSeries bs1 = (NBarSeries) chart.Series[1];
				bs1.ShadowStyle.Type = Nevron.GraphicsCore.ShadowType.GaussianBlur;
			}
		
			bs.ShadowStyle.Type = Nevron.GraphicsCore.ShadowType.GaussianBlur;
		}

		private DataTable InitDatatable()
		{
			DataTable dt = new DataTable("ChartResults");
			dt.Columns.Add("n", typeof(Int32));
			dt.Columns.Add("ShortName");
			dt.Columns.Add("AgentName");
			dt.Columns.Add("GroupName");
			dt.Columns.Add("Hours_Logged_In", typeof(double));
			dt.Columns.Add("Hours_Active", typeof(double));
			dt.Columns.Add("Tickets_Handled", typeof(double));
			dt.Columns.Add("HoursLoggedInFormatted");
			dt.Columns.Add("HoursActiveFormatted");
			dt.Columns.Add("TicketsHandledFormatted");

			return dt;
		}

		/// <summary>
		/// The hour columns hold TotalHours as a fraction, e.g. 90 minutes gives 1.5. Durations
		/// under one minute display as a dash. groupName comes first in the parameter list, before
		/// shortName.
		/// </summary>
		private DataRow AddRow(DataTable dt, string groupName, string shortName, string longName, TimeSpan hoursLoggedIn, TimeSpan hoursActive,int ticketsHandled, int n)
		{
			DataRow row;
			
			row = dt.NewRow();
			row["n"] = n;
			row["ShortName"] = shortName;
			row["AgentName"] = longName;
			row["GroupName"] = groupName;
			row["Hours_Logged_In"] = hoursLoggedIn.TotalHours;
			row["Hours_Active"] = hoursActive.TotalHours;
			row["Tickets_Handled"] = Convert.ToDouble(ticketsHandled);
			
			if (hoursLoggedIn.TotalMinutes < 1)
				row["HoursLoggedInFormatted"] = "-";
			else
				row["HoursLoggedInFormatted"] = TimeSpanToStringRounded(hoursLoggedIn); 
			
			if (hoursActive.TotalMinutes < 1)
				row["HoursActiveFormatted"] = "-";
			else
				row["HoursActiveFormatted"] = TimeSpanToStringRounded(hoursActive);
			
			if (ticketsHandled == 0)
				row["TicketsHandledFormatted"] = "-";
			else
				row["TicketsHandledFormatted"] = string.Format("{0:N0}", ticketsHandled);


			dt.Rows.Add(row);

			return row;
		}

	
		/// <summary>
		/// Days appear only for spans of at least one day: 1 day 3 h 5 min gives "1d 3:05", while 3
		/// h 5 min gives "3:05". Seconds are dropped rather than rounded, so 2:04:59 gives "2:04".
		/// </summary>
		public string TimeSpanToStringRounded(TimeSpan ts)
		{
			if (ts.TotalDays >= 1)
				return string.Format("{0}d {1}:{2:00}", ts.Days, ts.Hours, ts.Minutes);
			else
				return string.Format("{1}:{2:00}", ts.Days, ts.Hours, ts.Minutes);
		}

		public void GenerateByAgent(DateTime dtStart, DateTime dtStop)
		{
			// The start is moved to midnight and the stop to the last millisecond of its day, so
			// both ends cover whole days.
			dtStart = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day);
			dtStop = new DateTime(dtStop.Year, dtStop.Month, dtStop.Day, 23, 59, 59, 999);
			
			int n = 0;
			DataTable dt = InitDatatable();

			EvbeDex.SmarterTicket.Data.Agent[] agents = EvbeDex.SmarterTicket.Data.Agent.GetAll();
			foreach (EvbeDex.SmarterTicket.Data.Agent a in agents)
			{
				// The logs are fetched once per agent and reused for each of that agent's groups.
				EvbeDex.SmarterTicket.Data.AgentLog[] logs = EvbeDex.SmarterTicket.Data.AgentLog.GetForAgentByDateRange(a.AgentID, dtStart, dtStop);
				
				EvbeDex.SmarterTicket.Data.AgentGroup[] groups = EvbeDex.SmarterTicket.Data.AgentGroup.GetByAgent(a.AgentID);
				foreach (EvbeDex.SmarterTicket.Data.AgentGroup g in groups)
				{
					DateTime d = dtStart;
					TimeSpan productiveTime = new TimeSpan(0,0,0,0,0);
					TimeSpan unproductiveTime = new TimeSpan(0,0,0,0,0);
					// Every day from start to stop is checked against every log. A log spanning
					// days is clipped to each day's bounds, so a log from 22:00 to 02:00 the next
					// day gives about 2 h on each of the two days.
					while (d <= dtStop)
					{
						foreach (EvbeDex.SmarterTicket.Data.AgentLog l in logs)
						{
							// An IsWeb log matches any group, so its time counts in every group
							// row of this agent.
							if (l.GroupID == g.GroupID || l.IsWeb)
							{
								// A log whose OutTime is DateTime.MinValue is still open. It
								// matches every day from its start through today and is measured
								// up to the current time.
								if (l.InTime.Date <= d.Date && (l.OutTime.Date >= d.Date || (l.OutTime == DateTime.MinValue && d.Date <= DateTime.Now.Date)))
								{
									DateTime itime = l.InTime;
									if (itime.Date < d.Date)
										itime = new DateTime(d.Year, d.Month, d.Day);
									
									DateTime otime = l.OutTime;
									if (otime == DateTime.MinValue)
										otime = DateTime.Now;
									
									if (otime.Date > d.Date)
										otime = new DateTime(d.Year, d.Month, d.Day, 23, 59, 59, 999);
									
									TimeSpan diff = otime - itime;

									// IsWeb time goes into productiveTime, and all other matching
									// time goes into unproductiveTime.
									if (l.IsWeb)
										productiveTime += diff;
									else
										unproductiveTime += diff;
								}		
							}
						}
						
						d = d.AddDays(1);
					}
					// productiveTime is passed as the logged-in hours and unproductiveTime as the
					// active hours. Tickets handled is always 0 here, and n only numbers the rows.
					AddRow(dt, g.GroupName, a.UserName, a.RealName, productiveTime, unproductiveTime, 0, n++);
				}
			}
											
			dt.DefaultView.Sort = "Hours_Active desc, Hours_Logged_In desc, ShortName";
			// Only rows with some time reach the chart, ordered by Hours_Active, then
			// Hours_Logged_In, then ShortName. Afterwards the grid shows every row sorted by
			// AgentName.
			dt.DefaultView.RowFilter = "Hours_Active+Hours_Logged_In > 0";
			ChartImage1.ImageUrl = HelperClasses.ChartHelper.GenerateBarChart(HelperClasses.ChartHelper.BarChartTemplate.SideBySide, ReportConstants.DefaultSize, dt, "ShortName", "Hours_Active,Hours_Logged_In", 10, new HelperClasses.ChartHelper.SetCustomChartProperties(SetCustomChartProperties), "png");
			dt.DefaultView.Sort = "AgentName";
			dt.DefaultView.RowFilter = "";

			HoverGrid1.DataSource = dt;
			HoverGrid1.DataBind();
		}
	}
}
