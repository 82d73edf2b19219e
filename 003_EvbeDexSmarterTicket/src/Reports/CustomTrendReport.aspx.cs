/*
 * Builds a time-trend report that counts ticket events from the MicroStats table per hour of day,
 * day, week or month. Page_Load sets up the settings control from the groupBy query string and the
 * agent's administrator status, and wires its GetReportClicked event to the handler. The handler
 * picks a query builder by time grouping and runs it on MySQL or SQL Server. It merges the reader
 * rows into a DataTable with one row per time bucket and one set of columns per checked event
 * code, fills empty buckets, and can turn totals into per-day averages. It then binds the grid and
 * renders a line chart, and SetCustomChartProperties styles the chart's series through a callback.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Nevron.Chart;
using Nevron.Chart.WebForm;
using Nevron.GraphicsCore;
using DataTable = System.Data.DataTable;
using Microsoft.ApplicationBlocks.Data;
using CoreLab.MySql;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;

namespace EvbeDex.SmarterTicket.Reports
{
	/// <summary>
	/// Report page whose whole output is produced by the GetReportClicked handler.
	/// GetEventNamePlural supplies the labels for both the grid headers and the chart legend.
	/// </summary>
	public class CustomTrendReport : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected System.Web.UI.WebControls.Image ChartImage1;
		protected EvbeDex.Web.Controls.CustomPageTitle titleControl;
		/// <summary>
		/// Holds the chart image; it is hidden until a report succeeds, and its width is set to
		/// match the chart.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTable ResultsTable;
		/// <summary>
		/// Grid of per-bucket values; its columns are rebuilt on every report request.
		/// </summary>
		protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;
		/// <summary>
		/// Settings control that supplies the date range, time grouping, filters and checked event
		/// codes in its event arguments.
		/// </summary>
		protected EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl ReportSettingsControl1;


		public CustomTrendReport()
		{
			this.SkinPart = "Standard";
		}

		/// <summary>
		/// Runs on every request, postbacks included, so the GetReportClicked handler is attached
		/// again each time and the control can raise it on a postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			#region // SET HELP PAGE
			// groupBy is lowercased with the invariant culture. "department" and "group" get their
			// own help pages, and any other value is treated as an agent report, split by
			// administrator rights.
			if (Request.QueryString["groupBy"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "department")
				this.HelpPageID = "TrendReport_Department";
			else if (Request.QueryString["groupBy"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "group")
				this.HelpPageID = "TrendReport_Group";
            else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
				this.HelpPageID = "TrendReport_Agent";
			else
				this.HelpPageID = "TrendReport_Agent_NonAdmin";
			#endregion

			// The time grouping and the total/average choice come from the control, while the
			// entity grouping comes only from the query string, so the group-by-type selector is
			// hidden.
			this.ReportSettingsControl1.ShowGroupByTime = true;
			this.ReportSettingsControl1.ShowGroupByType = false;
			this.ReportSettingsControl1.ShowTotalOrAverage = true;
			this.ReportSettingsControl1.GetReportClicked += new Controls.ReportSettingsControl.GetReportClickedHandler(ReportSettingsControl1_GetReportClicked);

			// Filter and column-check choices follow the same three groupBy branches as the help
			// page.
			if (Request.QueryString["groupBy"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "department")
			{
				this.ReportSettingsControl1.ShowFilter = Reports.Controls.ReportSettingsControl.FilterTypes.Departments;
				this.ReportSettingsControl1.ShowColumnChecks = Reports.Controls.ReportSettingsControl.ColumnCheckTypes.Departments;
			}
			else if (Request.QueryString["groupBy"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "group")
			{
				this.ReportSettingsControl1.ShowFilter = Reports.Controls.ReportSettingsControl.FilterTypes.DepartmentsAndGroups;
				this.ReportSettingsControl1.ShowColumnChecks = Reports.Controls.ReportSettingsControl.ColumnCheckTypes.Groups;
			}
			else
			{
				this.ReportSettingsControl1.ShowFilter = Reports.Controls.ReportSettingsControl.FilterTypes.All;
				this.ReportSettingsControl1.ShowColumnChecks = Reports.Controls.ReportSettingsControl.ColumnCheckTypes.Agents;
			}

			// Non-administrators get no filter at all; the handler later forces their own agent ID
			// into the query.
			if (!UserHelper.CurrentAgent.IsAdministrator)
				this.ReportSettingsControl1.ShowFilter = Reports.Controls.ReportSettingsControl.FilterTypes.None;

			// On the first load there are no results yet. On a postback, visibility is set by the
			// handler when it runs.
			if (!this.IsPostBack)
			{
				this.HoverGrid1.Visible = false;
				this.ResultsTable.Visible = false;
			}
		}

		/// <summary>
		/// Passed as a delegate to ChartHelper.GenerateLineChart; it restyles each line series and
		/// configures the X axis after the chart is built.
		/// </summary>
		protected void SetCustomChartProperties(NChartControl chartcontrol, NChart chart)
		{
			// Eleven colors; series past the eleventh reuse them with a different line pattern.
			Color[] chartcolors = new Color[]{Color.Red, Color.Blue, Color.Green, Color.Black, Color.DarkCyan, Color.DarkGoldenrod, Color.DarkGreen, Color.DarkMagenta, Color.DarkOrange, Color.Orange, Color.DarkRed};
			double labelfontsize = 16000.0 / (double)chartcontrol.Width.Value;

			double dataitemfontsize = 4000.0 / (double)chartcontrol.Width.Value;

			double linethickness = 1000.0 / (double)chartcontrol.Height.Value;

			// line colors
			foreach (NLineSeries s in chart.Series)
			{
				// Series names are expected as "Field" plus an event code, matching the yValue
				// list the handler builds. Substring(5) drops the five-letter prefix, so "Field12"
				// gives 12.
				int i = Int32.Parse(s.Name.Substring(5));
				// The color cycles through the palette by code, so code 3 is Black and code 12 is
				// Blue.
				s.BorderStyle.Color = chartcolors[i % chartcolors.Length];

				// The pattern changes once per full palette cycle: codes 0–10 are Solid, 11–21
				// Dash and 22–32 Dot. Code 12 gives 12/11 = 1, which is Dash.
				switch (((i / chartcolors.Length) % 3))
				{
					case 0: s.BorderStyle.Pattern = LinePattern.Solid; break;
					case 1: s.BorderStyle.Pattern = LinePattern.Dash; break;
					case 2: s.BorderStyle.Pattern = LinePattern.Dot; break;
				}
				// Replaces the internal name with the localized event name so the legend is
				// readable.
				s.Name = this.GetEventNamePlural(i);
			}

			// x axis labels
			NDateTimeScaleConfigurator scale = new NDateTimeScaleConfigurator();
			// Date-time scale with labels turned 30 degrees. It is applied to both chart templates
			// the handler uses.
			scale.LabelStyle.Angle = new NScaleLabelAngle(ScaleLabelAngleMode.View, 30);
			scale.LabelStyle.ContentAlignment = ContentAlignment.MiddleLeft;
			chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = scale;
		}


		public string GetQueryByMonth(int departmentID, int groupID, int agentID)
		{
			return String.Format(EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsSQLorMSDE ? @"
				select	year(EventTime) as yr,
						month(EventTime) as dt,
						EventCode as EventCode,	
						count(EventCode) as Field0
				from	[dbo].[SmarterTicket_MicroStats] 
				where	EventTime >= @dtstart 
				and		EventTime <= @dtstop
				{0} {1} {2}
				group	by EventCode, year(EventTime), month(EventTime)
				order	by year(EventTime), month(EventTime)
				" : @"
				select	year(EventTime) as yr,
						month(EventTime) as dt,
						EventCode as EventCode,	
						count(EventCode) as Field0
				from	SmarterTicket_MicroStats 
				where	EventTime >= @dtstart 
				and		EventTime <= @dtstop
				{0} {1} {2}
				group	by EventCode, year(EventTime), month(EventTime)
				order	by year(EventTime), month(EventTime)
				",
								groupID != 0 ? " and GroupID = " + groupID : "",
								agentID != 0 ? " and AgentID = " + agentID : "",
								departmentID != 0 ? " and GroupID in (" + this.GetGroupListByDepartment(departmentID) + ")" : "");
		}

		/// <summary>
		/// Despite the name, this groups by calendar day, returned as a formatted date string. The
		/// handler folds days into Sunday-started weeks. The MySQL format gives yyyy-MM-dd and SQL
		/// Server style 101 gives MM/dd/yyyy, and these match the ParseExact patterns in the
		/// handler.
		/// </summary>
		public string GetQueryByWeek(int departmentID, int groupID, int agentID)
		{
			string eventtimeafterformat;
			if (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
				eventtimeafterformat = " DATE_FORMAT(EventTime, '%Y-%m-%d') ";
			else
				eventtimeafterformat = " CONVERT(varchar(20), EventTime, 101) ";

			string eventtimeorderby;
			if (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
				eventtimeorderby = " DATE_FORMAT(EventTime, '%Y-%m-%d') ";
			else
				eventtimeorderby = " CONVERT(varchar(20), EventTime, 101) ";

			// Placeholder {3} appears in both the select list and the group by, so the grouping
			// key is exactly the returned dt string.
			string query = String.Format(EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsSQLorMSDE ? @"
				select	{3} as dt,
						EventCode as EventCode,	
						count(EventCode) as Field0
				from	[dbo].[SmarterTicket_MicroStats]
				where	EventTime >= @dtstart 
				and		EventTime <= @dtstop
				{0} {1} {2}
				group	by EventCode, {3}
				order	by {4}
				" : @"
				select	{3} as dt,
						EventCode as EventCode,	
						count(EventCode) as Field0
				from	SmarterTicket_MicroStats 
				where	EventTime >= @dtstart 
				and		EventTime <= @dtstop
				{0} {1} {2}
				group	by EventCode, {3}
				order	by {4}
				",
								groupID != 0 ? " and GroupID = " + groupID : "",
								agentID != 0 ? " and AgentID = " + agentID : "",
								departmentID != 0 ? " and GroupID in (" + this.GetGroupListByDepartment(departmentID) + ")" : "",
								eventtimeafterformat,
								eventtimeorderby);

			return query;
		}

		/// <summary>
		/// Daily and weekly reports share the per-day query; they differ only in how the handler
		/// buckets the rows.
		/// </summary>
		public string GetQueryByDay(int departmentID, int groupID, int agentID)
		{
			return this.GetQueryByWeek(departmentID, groupID, agentID);
		}

		/// <summary>
		/// Builds a comma-separated list of the department's group IDs for an SQL in clause; for
		/// example, groups 3 and 7 give "3,7". A department with no groups yields "0", so the
		/// clause stays valid and only matches GroupID 0. Department 0 returns an empty string, but
		/// callers only use it when the ID is nonzero.
		/// </summary>
		private string GetGroupListByDepartment(int departmentID)
		{
			string s = "";
			if (departmentID != 0)
			{

				foreach (AgentGroup ag in AgentGroup.GetByDepartment(departmentID))
				{
					if (s.Length > 0)
						s += ",";
					s += ag.GroupID.ToString();
				}
				if (s.Length == 0)
					s = "0";
			}
			return s;
		}

		/// <summary>
		/// Returns counts per event code per hour of day, with dt in the range 0–23. The text is
		/// written with MySQL's hour().
		/// </summary>
		public string GetQueryByHourOfDay(int departmentID, int groupID, int agentID)
		{
			string query = String.Format(EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsSQLorMSDE ? @"
				select	hour(EventTime) as dt,
						EventCode as EventCode,	
						count(EventCode) as Field0
				from	[dbo].[SmarterTicket_MicroStats] 
				where	EventTime >= @dtstart 
				and		EventTime <= @dtstop
				{0} {1} {2}
				group	by EventCode, hour(EventTime)
				order	by hour(EventTime)
				" : @"
				select	hour(EventTime) as dt,
						EventCode as EventCode,	
						count(EventCode) as Field0
				from	SmarterTicket_MicroStats 
				where	EventTime >= @dtstart 
				and		EventTime <= @dtstop
				{0} {1} {2}
				group	by EventCode, hour(EventTime)
				order	by hour(EventTime)
				",
								groupID != 0 ? " and GroupID = " + groupID : "",
								agentID != 0 ? " and AgentID = " + agentID : "",
								departmentID != 0 ? " and GroupID in (" + this.GetGroupListByDepartment(departmentID) + ")" : "");
			// For other providers, every "hour(" is rewritten, so "hour(EventTime)" becomes
			// "datepart(hour, EventTime)" in the select, group by and order by.
			if (!EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
				query = query.Replace("hour(", "datepart(hour, ");
			return query;
		}

		/// <summary>
		/// Maps event codes 0–19 to localized plural names through GlobalString. Any other code
		/// keeps the fallback "Field" plus the code, so 25 gives "Field25".
		/// </summary>
		public string GetEventNamePlural(int eventID)
		{
			string name = "Field" +  eventID.ToString();
			switch (eventID)
			{
				case 0: name = GlobalString("MicroStats_AssignmentsNew"); break;
				case 1: name = GlobalString("MicroStats_AssignmentsExisting"); break;
				case 2: name = GlobalString("MicroStats_EmailsReceived"); break;
				case 3: name = GlobalString("MicroStats_SetToWaiting"); break;
				case 4: name = GlobalString("MicroStats_ReOpens"); break;
				case 5: name = GlobalString("MicroStats_TransfersReceived"); break;
				case 6: name = GlobalString("MicroStats_TransfersToGroups"); break;
				case 7: name = GlobalString("MicroStats_HandoffsSent"); break;
				case 8: name = GlobalString("MicroStats_Closes"); break;
				case 9: name = GlobalString("MicroStats_Deletes"); break;
				case 10: name = GlobalString("MicroStats_ReCloses"); break;
				case 11: name = GlobalString("MicroStats_EmailsSent"); break;
				case 12: name = GlobalString("MicroStats_TicketViews"); break;
				case 13: name = GlobalString("MicroStats_Notes"); break;
				case 14: name = GlobalString("MicroStats_Resolutions"); break;
				case 15: name = GlobalString("MicroStats_AutoCloses"); break;
				case 16: name = GlobalString("MicroStats_NewTicketsIn"); break;
				case 17: name = GlobalString("MicroStats_ExistingTicketsIn"); break;
				case 18: name = GlobalString("MicroStats_HandoffsReceived"); break;
				case 19: name = GlobalString("MicroStats_TransfersToAgents"); break;
			}	
			return name;
		}

		private void ReportSettingsControl1_GetReportClicked(object sender, EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl.ReportSettingsEventArgs e)
		{
			#region // VALIDATE
			// Validation errors from the control are shown through ResultFailure, the output is
			// hidden, and no query runs.
			if (e.errorText.Length > 0)
			{
				this.ResultFailure = e.errorText;
				this.HoverGrid1.Visible = false;
				this.ResultsTable.Visible = false;
				return;
			}
			#endregion

			e.groupByType = Request.QueryString["groupBy"].ToLower(System.Globalization.CultureInfo.InvariantCulture);

			// formatting grid data
			this.HoverGrid1.Columns.Clear();
			BoundColumn bc0 = new BoundColumn();
			bc0.DataField = "Name";
			bc0.HeaderText = this.PageString("Name");
			bc0.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
			bc0.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
			bc0.FooterStyle.HorizontalAlign = HorizontalAlign.Left;
			this.HoverGrid1.Columns.Add(bc0);

			// fill data into a table
			System.Data.DataTable dt = new System.Data.DataTable("results");
			dt.Columns.Add("Name");
			dt.Columns.Add("NameShort");
			dt.Columns.Add("DT", typeof(System.DateTime));
			dt.Columns.Add("DTdouble", typeof(double));

			#region //CREATE COLUMNS
			// For each checked code there are three columns: a numeric count, display text, and a
			// computed percent of the column total. For example, 5 out of a total of 20 gives 25.
			foreach (string s in e.columnsChecked)
			{
				dt.Columns.Add("Field" + s, typeof(double));
				dt.Columns.Add("Field" + s + "Formatted");
				dt.Columns.Add("Field" + s + "Percent", typeof(double), "[Field" + s + "]*100/sum(Field" + s + ")");

				// The grid shows only the formatted text column for each event.
				bc0 = new BoundColumn();
				bc0.DataField = "Field" + s + "Formatted";
				bc0.HeaderText = this.GetEventNamePlural(Int32.Parse(s));
				bc0.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
				bc0.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
				bc0.FooterStyle.HorizontalAlign = HorizontalAlign.Right;
				this.HoverGrid1.Columns.Add(bc0);
			}
			
			#endregion

			#region // BUILD DATA SET

			// A non-administrator is always limited to their own agent ID, and any department or
			// group filter from the control is cleared.
			int agentID = 0;	
			if (!UserHelper.CurrentAgent.IsAdministrator)
			{
				agentID = UserHelper.CurrentAgent.AgentID;
				e.filterAgentID = agentID;
				e.filterDepartmentID = 0;
				e.filterGroupID = 0;
			}

			// now get data
			string query = "";
			// Any groupByTime other than hourly, weekly or monthly uses the daily query.
			if (e.groupByTime == "hourly")
				query = GetQueryByHourOfDay(e.filterDepartmentID, e.filterGroupID, e.filterAgentID);	
			else if (e.groupByTime == "weekly")
				query = GetQueryByWeek(e.filterDepartmentID, e.filterGroupID, e.filterAgentID);	
			else if (e.groupByTime == "monthly")
				query = GetQueryByMonth(e.filterDepartmentID, e.filterGroupID, e.filterAgentID);	
            else
				query = GetQueryByDay(e.filterDepartmentID, e.filterGroupID, e.filterAgentID);	

			// MySQL path. The @-named SqlParameters and the query are converted for MySQL, then
			// read through a direct MySqlConnection. Values are read with Convert, while the SQL
			// Server branch casts them directly.
			if (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
			{
				var cp = EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query,
							new SqlParameter("@dtstart", e.dtStart),
							new SqlParameter("@dtstop", e.dtStop));
				using (MySqlConnection cn = new MySqlConnection(EvbeDex.SmarterTicket.Data.Constants.SqlConString))
				{
					cn.Open();
					using (MySqlDataReader dr = MySQLDirectHelper.ExecuteReader(cn, System.Data.CommandType.Text, cp.query, cp.parameters))
					{
						while (dr.Read())
						{
							// Each reader row holds one time bucket, one event code and that
							// code's count.
							string eventColumn = dr["EventCode"].ToString();
							int numEvents = Convert.ToInt32(dr["Field0"]);
                            string date = "";
							string dateShort = "";
							DateTime xdate = DateTime.MinValue;
							// Monthly rows are keyed by the first day of the month; Name uses the
							// full month and year, and NameShort uses "M/yy".
							if (e.groupByTime == "monthly")
							{
								xdate = new DateTime(Convert.ToInt32(dr["yr"]), Convert.ToInt32(dr["dt"]), 1);
								date = xdate.ToString("MMMM, yyyy");
								dateShort = xdate.ToString("M/yy");
							}
							else if (e.groupByTime == "weekly")
							{
								date = dr["dt"].ToString();
								if (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
									xdate = DateTime.ParseExact(date, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
								else
									xdate = DateTime.ParseExact(date, "MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
								// Steps back to the previous Sunday, so a Wednesday moves back
								// three days. Every day of a week then shares one Name and one
								// row.
								while (xdate.DayOfWeek != DayOfWeek.Sunday)
									xdate = xdate.AddDays(-1);
								date = xdate.ToShortDateString();
								dateShort = xdate.ToShortDateString();
							}
							else if (e.groupByTime == "daily")
							{
								date = dr["dt"].ToString();
								if (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
									xdate = DateTime.ParseExact(date, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
								else
									xdate = DateTime.ParseExact(date, "MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
								date = xdate.ToShortDateString();
								dateShort = xdate.ToShortDateString();
							}
							else if (e.groupByTime == "hourly")
							{
								int hrOfDay = Convert.ToInt32(dr["dt"]);
								// Only the hour of this DateTime varies. Name is the localized
								// short time, and NameShort is the bare hour number.
								xdate = new DateTime(2000, 01, 01, hrOfDay, 00, 00);
								date = xdate.ToShortTimeString();
								dateShort = hrOfDay.ToString();
							}

							// Only checked codes are kept; reader rows for unchecked codes are
							// dropped.
							foreach (string s in e.columnsChecked)
							{
								if (s == eventColumn)
								{
									#region //ADD ROW

									// check if rows exists for this date
									DataRow newRow = null;
									// Linear scan by Name to find an existing bucket row. Names
									// stay unique because a row is only created when none matches.
									foreach (DataRow dr2 in dt.Rows)
									{
										if (dr2["Name"].ToString() == date)
											newRow = dr2;
									}
                                    
									// A new row starts every checked code at 0 and "-", so later
									// reads and additions find numbers instead of DBNull.
									if (newRow == null)
									{
										// create a new row
										newRow = dt.NewRow();
										newRow["Name"] = date;
										newRow["NameShort"] = dateShort;
										newRow["DT"] = xdate;
										newRow["DTdouble"] = xdate.ToOADate();
										foreach (string s3 in e.columnsChecked)
										{
											newRow["Field" + s3] = 0;
											newRow["Field" + s3 + "Formatted"] = "-";
										}
										// insert it
										dt.Rows.Add(newRow);
									}

									// fill in numbers
									int i = numEvents;
									// Adds to the value already in the row. This matters for
									// weekly reports, where several days fall into one row: Monday
									// 4 plus Tuesday 6 gives 10.
									if (newRow["Field" + s] != null)
									{
										i += Convert.ToInt32(newRow["Field" + s]);
									}
									newRow["Field" + s] = i;
									// Zero is shown as "-"; any other value gets thousands
									// separators.
									if (i == 0)
										newRow["Field" + s + "Formatted"] = "-";
									else
										newRow["Field" + s + "Formatted"] = String.Format("{0:N0}", i);
									#endregion
								}
							}
						}
						dr.Close();
					}
					cn.Close();
				}
			}
			else
			{
				// SQL Server path, run inside a DataLayerImpersonate scope that is disposed after
				// the reader.
				using (DataLayerImpersonate dataLayerImpersonate = new DataLayerImpersonate())
				{
					using (SqlDataReader dr = SqlHelper.ExecuteReader(EvbeDex.SmarterTicket.Data.Constants.SqlConString, CommandType.Text, query,
						new SqlParameter("@dtstart", e.dtStart),
						new SqlParameter("@dtstop", e.dtStop)))
					{

						while(dr.Read())
						{
							string eventColumn = dr["EventCode"].ToString();
							// Direct casts require the provider to return int for the count, year,
							// month and hour columns.
							int numEvents = (int)dr["Field0"];
							string date = "";
							string dateShort = "";
							DateTime xdate = DateTime.MinValue;
							if (e.groupByTime == "monthly")
							{
								xdate = new DateTime((int)dr["yr"], (int)dr["dt"],1);
								date = xdate.ToString("MMMM, yyyy");
								dateShort = xdate.ToString("M/yy");
							}
							else if (e.groupByTime == "weekly")
							{
								date = dr["dt"].ToString();
								if (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
									xdate = DateTime.ParseExact(date, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
								else
									xdate = DateTime.ParseExact(date, "MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
								while (xdate.DayOfWeek != DayOfWeek.Sunday)
									xdate = xdate.AddDays(-1);
								date = xdate.ToShortDateString();
								dateShort = xdate.ToShortDateString();
							}
							else if (e.groupByTime == "daily")
							{
								date = dr["dt"].ToString();
								if (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.IsMySQLDirect)
									xdate = DateTime.ParseExact(date, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
								else
									xdate = DateTime.ParseExact(date, "MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
								date = xdate.ToShortDateString();
								dateShort = xdate.ToShortDateString();
							}
							else if (e.groupByTime == "hourly")
							{
								int hrOfDay = (int)dr["dt"];
								xdate = new DateTime(2000, 01, 01, hrOfDay, 00, 00);
								date = xdate.ToShortTimeString();
								dateShort = hrOfDay.ToString();
							}

							foreach (string s in e.columnsChecked)
							{
								if (s == eventColumn)
								{
									#region //ADD ROW

									// check if rows exists for this date
									DataRow newRow = null;
									foreach (DataRow dr2 in dt.Rows)
									{
										if (dr2["Name"].ToString() == date)
											newRow = dr2;
									}
									if (newRow == null)
									{
										// create a new row
										newRow = dt.NewRow();
										newRow["Name"] = date;
										newRow["NameShort"] = dateShort;
										newRow["DT"] = xdate;
										newRow["DTdouble"] = xdate.ToOADate();
										foreach (string s3 in e.columnsChecked)
										{
											newRow["Field" + s3] = 0;
											newRow["Field" + s3 + "Formatted"] = "-";
										}
										// insert it
										dt.Rows.Add(newRow);
									}

									// fill in numbers
									int i = numEvents;
									if (newRow["Field" + s] != null)
									{
										i += Convert.ToInt32(newRow["Field" + s]);
									}
									newRow["Field" + s] = i;
									if (i == 0)
										newRow["Field" + s + "Formatted"] = "-";
									else
										newRow["Field" + s + "Formatted"] = String.Format("{0:N0}", i);
									#endregion
								}
							}
						}
						dr.Close();
					}
				}
			}
			// After loading, each grouping adds rows for buckets with no events. Weekly, monthly
			// and hourly reports can also turn existing totals into per-day averages.
			if (e.groupByTime == "daily")
			{
				#region // fill missing days
				// Adds a zero row for every date in the range. Matching uses ToShortDateString,
				// the same current-culture format used when the rows were built. No averaging is
				// done for daily buckets.
				for (DateTime xdate = e.dtStart.Date; xdate <= e.dtStop; xdate = xdate.AddDays(1))
				{
					DataRow newRow = null;
					foreach (DataRow dr2 in dt.Rows)
					{
						if (dr2["Name"].ToString() == xdate.ToShortDateString())
							newRow = dr2;
					}
					if (newRow == null)
					{
						// create a new row
						newRow = dt.NewRow();
						newRow["Name"] = xdate.ToShortDateString();
						newRow["NameShort"] = xdate.ToShortDateString();
						newRow["DT"] = xdate;
						newRow["DTdouble"] = xdate.ToOADate();
						foreach (string s3 in e.columnsChecked)
						{
							newRow["Field" + s3] = 0;
							newRow["Field" + s3 + "Formatted"] = "-";
						}
						// insert it
						dt.Rows.Add(newRow);
					}

				}
				#endregion
			}
			else if (e.groupByTime == "weekly")
			{
				#region // average week
				// The start moves back to a Sunday and the stop forward to a Sunday, then the loop
				// steps seven days, so each week key matches the Sunday used above.
				DateTime weekDateStart = e.dtStart;
				DateTime weekDateStop = e.dtStop;
				while (weekDateStart.DayOfWeek != DayOfWeek.Sunday)
                    weekDateStart = weekDateStart.AddDays(-1);
				while (weekDateStop.DayOfWeek != DayOfWeek.Sunday)
					weekDateStop = weekDateStop.AddDays(1);
				for (DateTime xdate = weekDateStart.Date; xdate <= weekDateStop.Date; xdate = xdate.AddDays(7))
				{
					DataRow newRow = null;
					foreach (DataRow dr2 in dt.Rows)
					{
						if (dr2["Name"].ToString() == xdate.ToShortDateString())
							newRow = dr2;
					}
					if (newRow == null)
					{
						// create a new row
						newRow = dt.NewRow();
						newRow["Name"] = xdate.ToShortDateString();
						newRow["NameShort"] = xdate.ToShortDateString();
						newRow["DT"] = xdate;
						newRow["DTdouble"] = xdate.ToOADate();
						foreach (string s3 in e.columnsChecked)
						{
							newRow["Field" + s3] = 0;
							newRow["Field" + s3 + "Formatted"] = "-";
						}
						// insert it
						dt.Rows.Add(newRow);
					}
					else if (e.totalOrAverage == "avg")
					{
						// average for a week - 7 days
						foreach (string s3 in e.columnsChecked)
						{
							// Averages divide by 7 whatever part of the week falls inside the
							// range: 35 events give 5.0. Zero rows just created are left as they
							// are.
							double d = Convert.ToDouble(newRow["Field" + s3]);
							d = Math.Round(d / 7, 1);
							newRow["Field" + s3] = d;
							if (d == 0)
								newRow["Field" + s3 + "Formatted"] = "-";
							else
								newRow["Field" + s3 + "Formatted"] = String.Format("{0:N1}", d);
						}
					}
				}
				#endregion
			}
			else if (e.groupByTime == "monthly")
			{
				#region // average month
				// Walks through the first day of each month from the start month to the stop
				// month, inclusive.
				for (DateTime xdate = new DateTime(e.dtStart.Year, e.dtStart.Month, 1); xdate <= new DateTime(e.dtStop.Year, e.dtStop.Month, 1); xdate = xdate.AddMonths(1))
				{
					DataRow newRow = null;
					foreach (DataRow dr2 in dt.Rows)
					{
						if (dr2["Name"].ToString() == xdate.ToString("MMMM, yyyy"))
							newRow = dr2;
					}
					if (newRow == null)
					{
						// create a new row
						newRow = dt.NewRow();
						newRow["Name"] = xdate.ToString("MMMM, yyyy");
						newRow["NameShort"] = xdate.ToString("M/yy");
						newRow["DT"] = xdate;
						newRow["DTdouble"] = xdate.ToOADate();
						foreach (string s3 in e.columnsChecked)
						{
							newRow["Field" + s3] = 0;
							newRow["Field" + s3 + "Formatted"] = "-";
						}
						// insert it
						dt.Rows.Add(newRow);
					}
					else if (e.totalOrAverage == "avg")
					{
						// average for a month - whatever number of days this month has
						foreach (string s3 in e.columnsChecked)
						{
							// The divisor is the number of days the range covers in this month. In
							// a 30-day month, starting on the 10th gives 21 days, ending on the
							// 5th gives 5, and both in one month gives stop day minus start day
							// plus 1. The minimum is 1.
							int days = System.DateTime.DaysInMonth(xdate.Year, xdate.Month);
							if (xdate.Month == e.dtStart.Month && xdate.Year == e.dtStart.Year && xdate.Month == e.dtStop.Month && xdate.Year == e.dtStop.Year)
							{
								days = e.dtStop.Day - e.dtStart.Day + 1;
								if (days < 1)
									days = 1;
							}
							else if (xdate.Month == e.dtStart.Month && xdate.Year == e.dtStart.Year)
							{
								days = days - e.dtStart.Day + 1;
								if (days < 1)
									days = 1;
							}
							else if (xdate.Month == e.dtStop.Month && xdate.Year == e.dtStop.Year)
							{
								days = e.dtStop.Day;
								if (days < 1)
									days = 1;
							}

							double d = Convert.ToDouble(newRow["Field" + s3]);
							// Rounded to one decimal; for example, 42 events over 21 days give
							// 2.0.
							d = Math.Round((double)d /(double) days, 1);
							newRow["Field" + s3] = d;
							if (d == 0)
								newRow["Field" + s3 + "Formatted"] = "-";
							else
								newRow["Field" + s3 + "Formatted"] = String.Format("{0:N1}", d);
						}	
					}
				}
				#endregion
			}
			else if (e.groupByTime == "hourly")
			{
				#region // average hours of day
				// Ensures all 24 hours appear, matching on the same short-time Name the reader
				// loop produced.
				for (int j = 0; j < 24; j++)
				{
					DateTime xdate = new DateTime(2000, 01, 01, j, 00, 00);
					DataRow newRow = null;
					foreach (DataRow dr2 in dt.Rows)
					{
						if (dr2["Name"].ToString() == xdate.ToShortTimeString())
							newRow = dr2;
					}
					if (newRow == null)
					{
						// create a new row
						newRow = dt.NewRow();
						newRow["Name"] = xdate.ToShortTimeString();
						newRow["NameShort"] = j.ToString();
						newRow["DT"] = xdate;
						newRow["DTdouble"] = xdate.ToOADate();
						foreach (string s3 in e.columnsChecked)
						{
							newRow["Field" + s3] = 0;
							newRow["Field" + s3 + "Formatted"] = "-";
						}
						// insert it
						dt.Rows.Add(newRow);
					}
					else if (e.totalOrAverage == "avg")
					{
						// average for 24 hours of the day - days in the range
						int days = System.Convert.ToInt32(Math.Ceiling((e.dtStop - e.dtStart).TotalDays));
						if (days < 1)
							days = 1;
						foreach (string s3 in e.columnsChecked)
						{
							double d = Convert.ToDouble(newRow["Field" + s3]);
							d = Math.Round((double)d / (double)days, 1);
							newRow["Field" + s3] = d;
							if (d == 0)
								newRow["Field" + s3 + "Formatted"] = "-";
							else
								newRow["Field" + s3 + "Formatted"] = String.Format("{0:N1}", d);
						}
					}
				}
				#endregion
			}
			#endregion

			#region // BIND GRID

			// Up to five columns, the width is fixed at 510. Each extra column adds 30, so 8
			// columns give 600.
			this.HoverGrid1.Visible = true;
			this.ResultsTable.Visible = true;
			Size chartSize = ReportConstants.DefaultSize;
			if (e.columnsChecked.Length > 5)
			{
				chartSize.Width = 510 + ((e.columnsChecked.Length - 5) * 30);
				this.ResultsTable.Width = chartSize.Width.ToString();
			}
			else
			{
				this.ResultsTable.Width = "510";
				chartSize.Width = 510;
			}
			// From 8 columns on, the height grows in proportion: 10 columns give 10/8 of the
			// default height.
			if (e.columnsChecked.Length >= 8)
				chartSize.Height = (int)(((double)chartSize.Height * (double)e.columnsChecked.Length) / (double)8);

			// Rows were added in reader order with gap rows appended at the end, so the view is
			// sorted by DT before binding.
			dt.DefaultView.Sort = "DT";
			this.HoverGrid1.DataSource = dt;
			this.HoverGrid1.DataBind();
			#endregion

			#region // BIND CHART
			// Comma list such as "Field2,Field5". It names the Field columns charted as Y values,
			// in the form SetCustomChartProperties parses back into event codes.
			string yValue = "";
			foreach (string s in e.columnsChecked)
			{
				if (yValue.Length > 0)
					yValue += ",";
				yValue += "Field" + s;
			}

			// Hourly and monthly charts use the Standard template, and the others use DateOnX.
			// Both plot DTdouble with NameShort labels as a PNG whose URL goes into ChartImage1.
			if (e.groupByTime == "hourly" || e.groupByTime == "monthly")
				this.ChartImage1.ImageUrl = ChartHelper.GenerateLineChart(ChartHelper.LineChartTemplate.Standard, chartSize, dt, "NameShort", "DTdouble", yValue, 0, new EvbeDex.SmarterTicket.HelperClasses.ChartHelper.SetCustomChartProperties(SetCustomChartProperties), "png");
			else
				this.ChartImage1.ImageUrl = ChartHelper.GenerateLineChart(ChartHelper.LineChartTemplate.DateOnX, chartSize, dt, "NameShort", "DTdouble", yValue, 0, new EvbeDex.SmarterTicket.HelperClasses.ChartHelper.SetCustomChartProperties(SetCustomChartProperties), "png");

			#endregion
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load handler is attached before the
		/// page's Load event fires.
		/// </summary>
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
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
