/*
 * Builds a report that counts recorded events per department, per group or per agent over a date
 * range, and shows the counts as a sortable grid and a side-by-side bar chart. Page_Load reads the
 * groupBy query-string value to set up the settings control and subscribe to its GetReportClicked
 * event. When that event fires, the handler picks one of the three GetQueryBy methods, runs the
 * query through either a MySQL direct connection or SqlHelper, and pivots the rows into a
 * DataTable with one row per name and one set of columns per checked event code. The table is
 * bound to the grid, then handed to ChartHelper, which calls back SetCustomChartProperties to
 * colour each bar series and label it with GetEventNamePlural.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Reports.Controls;
using EvbeDex.SmarterTicket.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Globalization;
using System.Data.SqlClient;
using Nevron.Chart;
using Nevron.Chart.WebForm;
using System.Drawing.Imaging;
namespace EvbeDex.SmarterTicket.Reports
{
	public class CustomBreakdownReport : CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected System.Web.UI.WebControls.Image ChartImage1;
		protected EvbeDex.Web.Controls.CustomPageTitle titleControl;
		protected EvbeDex.Web.Controls.HoverGrid HoverGrid1;
		protected System.Web.UI.HtmlControls.HtmlTable ResultsTable;
		protected ReportSettingsControl ReportSettingsControl1;
        /// <summary>
        /// Starts at 5 and only grows, taking the length of each new NameShort that is longer while
        /// results are pivoted.
        /// </summary>
        protected int longestNameLength = 5;

        public CustomBreakdownReport() : base()
        {
            SkinPart = "Standard";
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Runs on every request, postbacks included, so the GetReportClicked subscription is made
        /// again each time; the delegate is not kept across requests, and without it the settings
        /// control's click would reach no handler.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // The value is lower-cased with the invariant culture, so "Department" and
            // "DEPARTMENT" both match. Any value other than department or group gets the agent
            // help page and agent settings.
            if (Request.QueryString["groupBy"].ToLower(CultureInfo.InvariantCulture) == "department")
            {
                HelpPageID = "BreakdownReport_Department";
            }
            else if (Request.QueryString["groupBy"].ToLower(CultureInfo.InvariantCulture) == "group")
            {
                HelpPageID = "BreakdownReport_Group";
            }
            else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
            {
                HelpPageID = "BreakdownReport_Agent";
            }
            else
            {
                HelpPageID = "BreakdownReport_Agent_NonAdmin";
            }
            // Time and type grouping are hidden because the grouping always comes from the query
            // string.
            ReportSettingsControl1.ShowGroupByTime = false;
            ReportSettingsControl1.ShowGroupByType = false;
            ReportSettingsControl1.GetReportClicked += new ReportSettingsControl.GetReportClickedHandler(ReportSettingsControl1_GetReportClicked);
            if (Request.QueryString["groupBy"].ToLower(CultureInfo.InvariantCulture) == "department")
            {
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.Departments;
                ReportSettingsControl1.ShowColumnChecks = ReportSettingsControl.ColumnCheckTypes.Departments;
                ReportSettingsControl1.ShowColumnSorts = ReportSettingsControl.ColumnCheckTypes.Departments;
            }
            else if (Request.QueryString["groupBy"].ToLower(CultureInfo.InvariantCulture) == "group")
            {
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.DepartmentsAndGroups;
                ReportSettingsControl1.ShowColumnChecks = ReportSettingsControl.ColumnCheckTypes.Groups;
                ReportSettingsControl1.ShowColumnSorts = ReportSettingsControl.ColumnCheckTypes.Groups;
            }
            else
            {
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.All;
                ReportSettingsControl1.ShowColumnChecks = ReportSettingsControl.ColumnCheckTypes.Agents;
                ReportSettingsControl1.ShowColumnSorts = ReportSettingsControl.ColumnCheckTypes.Agents;
            }
            // Non-administrators get no filter choices; the report handler also overrides their
            // filter values so they see only their own data.
            if (!UserHelper.CurrentAgent.IsAdministrator)
            {
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.None;
            }
            // On first load nothing has been requested yet, so the results stay hidden; on
            // postback the report handler decides what is visible.
            if (!IsPostBack)
            {
                HoverGrid1.Visible = false;
                ResultsTable.Visible = false;
            }
        }

        public string GetQueryByDepartment(string fieldID, int RestrictedAgentID, int filterDepartmentID)
        {
            return String.Format(@"
select	" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "DEPT.departmentName as NameValue,"
                    : "DEPT.departmentName as NameValue,") + @"
		" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "DEPT.departmentName as NameShort,"
                   : "DEPT.departmentName as NameShort,") + @"
		MS.EventCode as EventCode,
		count(MS.EventCode) as Field0
from	" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_Department] DEPT"
                    : "SmarterTicket_Department DEPT") + @"
		left join " + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_AgentGroup] GRP"
                    : "SmarterTicket_AgentGroup GRP") + @"
		on GRP.DepartmentID = DEPT.DepartmentID
		left join " + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_MicroStats] MS"
                    : "SmarterTicket_MicroStats MS") + @"
		on MS.groupID = GRP.groupID
where	DEPT.IsDeleted = 0 {1} {2} and
	((
	MS.EventTime >= @dtstart " + (DataLayerGenerator_Settings.IsSQLorMSDE ? @"
and	MS.EventTime <= @dtstop
and	MS.AgentID is not null
	) or 	MS.EventTime is null)"
                    : @"
and	MS.EventTime <= @dtstop
and	MS.AgentID is not null
	) or 	MS.EventTime is null)") + @"
group	by DEPT.departmentName, MS.EventCode
order	by DEPT.departmentName",
                fieldID,
                (RestrictedAgentID == 0 ? "" : " and MS.AgentID=" + RestrictedAgentID.ToString() + " "),
                (filterDepartmentID == 0 ? "" : " and DEPT.DepartmentID=" + filterDepartmentID + " "));
        }

        /// <summary>
        /// A nonzero department filter takes precedence: with both department 3 and group 5 set,
        /// only " and DEPT.DepartmentID = 3" is applied. The display name joins department and
        /// group with " / ", using + on SQL Server and CONCAT otherwise, while NameShort holds only
        /// the group name for chart labels. Rows are grouped by department, group and event code.
        /// </summary>
        public string GetQueryByGroup(string fieldID, int RestrictedAgentID, int filterDepartmentID, int filterGroupID)
        {


            string filterType = "";
            if (filterDepartmentID != 0)
            {
                filterType = " and DEPT.DepartmentID = " + filterDepartmentID.ToString();
            }
            else if (filterGroupID != 0)
            {
                filterType = " and GRP.GroupID = " + filterGroupID.ToString();
            }
            return String.Format(@"
select	" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "DEPT.departmentName + ' / ' + GRP.groupName"
                     : "CONCAT(DEPT.departmentName, ' / ', GRP.groupName)") + @" as NameValue,
		MS.EventCode as EventCode,
		GRP.groupName as NameShort,
		count(MS.EventCode) as Field0
from	" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_Department] DEPT"
                     : "SmarterTicket_Department DEPT") + @"
		left join " + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_AgentGroup] GRP"
                      : "SmarterTicket_AgentGroup GRP") + @"
		on GRP.DepartmentID = DEPT.DepartmentID
		left join " + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_MicroStats] MS"
                      : "SmarterTicket_MicroStats MS") + @"
		on MS.groupID = GRP.groupID
where	DEPT.IsDeleted = 0 {1} {2} and
	((
	MS.EventTime >= @dtstart " + (DataLayerGenerator_Settings.IsSQLorMSDE ? @"
and	MS.EventTime <= @dtstop
and	MS.AgentID is not null
	) or 	MS.EventTime is null)"
                      : @"
and	MS.EventTime <= @dtstop
and	MS.AgentID is not null
	) or 	MS.EventTime is null)") + @"
group	by DEPT.departmentName, GRP.GroupName, MS.EventCode
order	by DEPT.departmentName, GRP.GroupName",
                fieldID,
                (RestrictedAgentID == 0 ? "" : " and MS.AgentID=" + RestrictedAgentID.ToString() + " "),
                filterType);
        }

        /// <summary>
        /// The filter precedence is department, then group, then agent, so only the first nonzero
        /// ID is applied. The query starts from the agent table, so agents with no events still
        /// return a row. Groups and departments are joined through each event's GroupID, so
        /// department and group filters select where the event was recorded, not where the agent
        /// belongs. NameValue falls back to userName when realName is an empty string.
        /// </summary>
        public string GetQueryByAgent(string fieldID, int RestrictedAgentID, int filterDepartmentID, int filterGroupID, int filterAgentID)
        {
            string filterType = "";
            if (filterDepartmentID != 0)
            {
                filterType = " and DEPT.DepartmentID = " + filterDepartmentID.ToString();
            }
            else if (filterGroupID != 0)
            {
                filterType = " and GRP.GroupID = " + filterGroupID.ToString();
            }
            else if (filterAgentID != 0)
            {
                filterType = " and AGT.AgentID = " + filterAgentID.ToString();
            }
            return String.Format(@"
select	case 
		when AGT.realName = '' 
			then AGT.userName 
		else
			AGT.realName
		end as NameValue,
		AGT.userName as NameShort,
		MS.EventCode as EventCode,
		count(MS.EventCode) as Field0
from	" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_Agent] AGT"
                     : "SmarterTicket_Agent AGT") + @"
		left join
		" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_MicroStats] MS"
                     : "SmarterTicket_MicroStats MS") + @"
			on MS.agentID = AGT.agentID
		left join 
		" + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_AgentGroup] GRP"
                     : "SmarterTicket_AgentGroup GRP") + @"
		on MS.GroupID = GRP.GroupID
		left join " + (DataLayerGenerator_Settings.IsSQLorMSDE ? "[dbo].[SmarterTicket_Department] DEPT"
                     : "SmarterTicket_Department DEPT") + @"
		on GRP.DepartmentID = DEPT.DepartmentID
where	AGT.IsDeleted = 0 {1} {2} 
and	((
	MS.EventTime >= @dtstart " + (DataLayerGenerator_Settings.IsSQLorMSDE ? @"
and	MS.EventTime <= @dtstop
	) or MS.EventTime is null)"
                     : @"
and	MS.EventTime <= @dtstop
	) or MS.EventTime is null)") + @"
group	by AGT.AgentID, AGT.userName, AGT.realName, MS.EventCode
order	by AGT.userName, AGT.realName",
                fieldID,
                (RestrictedAgentID == 0 ? "" : " and MS.AgentID=" + RestrictedAgentID.ToString() + " "),
                filterType);
        }


        /// <summary>
        /// Maps event codes 0 to 19 to localized strings through GlobalString. Any other code keeps
        /// the "Field" + code fallback, e.g. 25 gives "Field25". The result is used for grid column
        /// headers and for chart series names.
        /// </summary>
        public string GetEventNamePlural(int eventID)
        {
            string displayType = "Field" + eventID.ToString();
            switch (eventID)
            {
                case 0:
                    displayType = GlobalString("MicroStats_AssignmentsNew");
                    break;
                case 1:
                    displayType = GlobalString("MicroStats_AssignmentsExisting");
                    break;
                case 2:
                    displayType = GlobalString("MicroStats_EmailsReceived");
                    break;
                case 3:
                    displayType = GlobalString("MicroStats_SetToWaiting");
                    break;
                case 4:
                    displayType = GlobalString("MicroStats_ReOpens");
                    break;
                case 5:
                    displayType = GlobalString("MicroStats_TransfersReceived");
                    break;
                case 6:
                    displayType = GlobalString("MicroStats_TransfersToGroups");
                    break;
                case 7:
                    displayType = GlobalString("MicroStats_HandoffsSent");
                    break;
                case 8:
                    displayType = GlobalString("MicroStats_Closes");
                    break;
                case 9:
                    displayType = GlobalString("MicroStats_Deletes");
                    break;
                case 10:
                    displayType = GlobalString("MicroStats_ReCloses");
                    break;
                case 11:
                    displayType = GlobalString("MicroStats_EmailsSent");
                    break;
                case 12:
                    displayType = GlobalString("MicroStats_TicketViews");
                    break;
                case 13:
                    displayType = GlobalString("MicroStats_Notes");
                    break;
                case 14:
                    displayType = GlobalString("MicroStats_Resolutions");
                    break;
                case 15:
                    displayType = GlobalString("MicroStats_AutoCloses");
                    break;
                case 16:
                    displayType = GlobalString("MicroStats_NewTicketsIn");
                    break;
                case 17:
                    displayType = GlobalString("MicroStats_ExistingTicketsIn");
                    break;
                case 18:
                    displayType = GlobalString("MicroStats_HandoffsReceived");
                    break;
                case 19:
                    displayType = GlobalString("MicroStats_TransfersToAgents");
                    break;
            }
            return displayType;
        }


        /// <summary>
        /// Handles a report request: it validates, rebuilds the grid columns, queries, pivots the
        /// results into a DataTable, sizes and binds the grid, and then renders the chart.
        /// </summary>
        private void ReportSettingsControl1_GetReportClicked(object sender, ReportSettingsControl.ReportSettingsEventArgs e)
        {
            // A non-empty error text from the settings control is shown, the results are hidden,
            // and the method returns before any query runs.
            if (e.errorText.Length > 0)
            {
                ResultFailure = e.errorText;
                HoverGrid1.Visible = false;
                ResultsTable.Visible = false;
                return;
            }
            // The grouping always comes from the query string, whatever the event arguments
            // carried.
            e.groupByType = Request.QueryString["groupBy"].ToLower(CultureInfo.InvariantCulture);
            // The columns are rebuilt on every request because the set of checked event codes can
            // change between clicks.
            HoverGrid1.Columns.Clear();
            BoundColumn bc = new BoundColumn();
            bc.DataField = "Name";
            bc.HeaderText = PageString("Name");
            bc.SortExpression = "Name";
            bc.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            bc.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            bc.FooterStyle.HorizontalAlign = HorizontalAlign.Left;
            HoverGrid1.Columns.Add(bc);

            // Name and NameShort are followed, for each checked code s, by a numeric count column,
            // a display-text column and a computed percent column.
            DataTable dt = new DataTable("results");
            dt.Columns.Add("Name");
            dt.Columns.Add("NameShort");

            foreach (string s in e.columnsChecked)
            {
                dt.Columns.Add("Field" + s, typeof(double));
                dt.Columns.Add("Field" + s + "Formatted");
                // The expression column gives each row's share of that column's total across all
                // rows, e.g. counts 3 and 1 give 75 and 25.
                dt.Columns.Add("Field" + s + "Percent", typeof(double), "[Field" + s + "]*100/sum(Field" + s + ")");
                bc = new BoundColumn();
                bc.DataField = "Field" + s + "Formatted";
                // Sorting a column orders by raw count from high to low, with ties broken by name;
                // sorting the formatted text column would give the wrong order.
                bc.SortExpression = "Field" + s + " desc, Name";
                bc.HeaderText = GetEventNamePlural(Int32.Parse(s));
                bc.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
                bc.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                bc.FooterStyle.HorizontalAlign = HorizontalAlign.Right;
                HoverGrid1.Columns.Add(bc);
            }

            // Figure out if we need to filter by current Restricted agent
            int RestrictedAgentID = 0;
            // A non-administrator's own AgentID both restricts event rows and becomes the agent
            // filter. Clearing the department and group filters lets GetQueryByAgent's precedence
            // reach the agent branch.
            if (!UserHelper.CurrentAgent.IsAdministrator)
            {
                RestrictedAgentID = UserHelper.CurrentAgent.AgentID;
                e.filterAgentID = RestrictedAgentID;
                e.filterDepartmentID = 0;
                e.filterGroupID = 0;
            }
            string query = "";
            // Here any value other than "agent" or "group" runs the department query.
            if (e.groupByType == "agent")
            {
                query = GetQueryByAgent("", RestrictedAgentID, e.filterDepartmentID, e.filterGroupID, e.filterAgentID);
            }
            else if (e.groupByType == "group")
            {
                query = GetQueryByGroup("", RestrictedAgentID, e.filterDepartmentID, e.filterGroupID);
            }
            else
            {
                query = GetQueryByDepartment("", RestrictedAgentID, e.filterDepartmentID);
            }
            // For MySQL direct, the SqlParameter-style query and parameters are converted by
            // ConvertParametersToMySQLDirect and then run on a dedicated connection. The other
            // branch runs SqlHelper under DataLayerImpersonate.
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                DataLayerGenerator_Settings.ConvertedMySqlDirectData convertedData;
                convertedData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query,
                                    new SqlParameter("@dtstart", e.dtStart),
                                    new SqlParameter("@dtstop", e.dtStop));
                using (CoreLab.MySql.MySqlConnection myConn = new CoreLab.MySql.MySqlConnection(Constants.SqlConString))
                {
                    myConn.Open();
                    using (CoreLab.MySql.MySqlDataReader dr = Microsoft.ApplicationBlocks.Data.MySQLDirectHelper.ExecuteReader(myConn, CommandType.Text, convertedData.query, convertedData.parameters))
                    {
                        while (dr.Read())
                        {
                            // Each result row carries one event code and its count. Only codes the
                            // user checked are copied; rows with a null EventCode from the left
                            // joins match no code, so a name with no checked events never gets a
                            // table row.
                            foreach (string field in e.columnsChecked)
                            {
                                if (field == dr["EventCode"].ToString())
                                {
                                    DataRow dtRow = null;
                                    // This is a linear search by display name, so result rows that
                                    // share a NameValue fill the same table row. Name stays unique
                                    // because rows are created only when none matches.
                                    foreach (DataRow dtTempRow in dt.Rows)
                                    {
                                        if (dtTempRow["Name"].ToString() == dr["NameValue"].ToString())
                                        {
                                            dtRow = dtTempRow;
                                        }
                                    }
                                    if (dtRow == null)
                                    {
                                        // A new row starts with 0 and "-" in every checked column,
                                        // so codes with no result row read as zero in the percent
                                        // sums, the sorting and the chart.
                                        dtRow = dt.NewRow();
                                        dtRow["Name"] = dr["NameValue"].ToString();
                                        dtRow["NameShort"] = dr["NameShort"].ToString();
                                        if (dtRow["NameShort"].ToString().Length > longestNameLength)
                                        {
                                            longestNameLength = dtRow["NameShort"].ToString().Length;
                                        }
                                        foreach (string fi in e.columnsChecked)
                                        {
                                            dtRow["Field" + fi + "Formatted"] = "-";
                                            dtRow["Field" + fi] = 0;
                                        }
                                        dt.Rows.Add(dtRow);
                                    }

                                    // Convert.ToInt32 accepts whatever numeric type the MySQL
                                    // provider returns for count.
                                    Int32 intRes = Convert.ToInt32(dr["Field0"]);
                                    dtRow["Field" + field] = intRes;
                                    // Zero shows as a dash. Other counts use N0, which adds
                                    // current-culture group separators, e.g. 1234 becomes "1,234"
                                    // in en-US.
                                    if (intRes == 0)
                                        dtRow["Field" + field + "Formatted"] = "-";
                                    else
                                        dtRow["Field" + field + "Formatted"] = String.Format("{0:N0}", intRes);
                                }
                            }
                        }
                        dr.Close();
                    }
                    myConn.Close();
                }
            }
            else
            {
                using (DataLayerImpersonate imp = new DataLayerImpersonate())
                {
                    using (SqlDataReader dr = SqlHelper.ExecuteReader(Constants.SqlConString, CommandType.Text, query,
                                    new SqlParameter("@dtstart", e.dtStart),
                                    new SqlParameter("@dtstop", e.dtStop)))
                    {
                        while (dr.Read())
                        {
                            foreach (string field in e.columnsChecked)
                            {
                                if (field == dr["EventCode"].ToString())
                                {
                                    DataRow dtRow = null;
                                    foreach (DataRow dtTempRow in dt.Rows)
                                    {
                                        if (dtTempRow["Name"].ToString() == dr["NameValue"].ToString())
                                        {
                                            dtRow = dtTempRow;
                                        }
                                    }
                                    if (dtRow == null)
                                    {
                                        dtRow = dt.NewRow();
                                        dtRow["Name"] = dr["NameValue"].ToString();
                                        // The trailing space is counted in longestNameLength here,
                                        // unlike in the MySQL branch.
                                        dtRow["NameShort"] = dr["NameShort"].ToString() + " ";//appended a space so it's easier to read in the chart.
                                        if (dtRow["NameShort"].ToString().Length > longestNameLength)
                                        {
                                            longestNameLength = dtRow["NameShort"].ToString().Length;
                                        }
                                        foreach (string fi in e.columnsChecked)
                                        {
                                            dtRow["Field" + fi + "Formatted"] = "-";
                                            dtRow["Field" + fi] = 0;
                                        }
                                        dt.Rows.Add(dtRow);
                                    }

                                    // A direct cast requires the provider to return an Int32 boxed
                                    // value, which SQL Server's count does.
                                    int intRes = (int)dr["Field0"];
                                    dtRow["Field" + field] = intRes;
                                    if (intRes == 0)
                                        dtRow["Field" + field + "Formatted"] = "-";
                                    else
                                        dtRow["Field" + field + "Formatted"] = String.Format("{0:N0}", intRes);
                                }
                            }
                        }
                        dr.Close();
                    }
                }
            }
            HoverGrid1.Visible = true;
            ResultsTable.Visible = true;
            // Size is a struct, so the width and height changes below affect only this local copy.
            System.Drawing.Size size = ReportConstants.DefaultSize; ;
            // Width is 510 plus 30 per checked code beyond five, e.g. 8 codes give 510 + 3 × 30 =
            // 600.
            if (e.columnsChecked.Length > 5)
            {
                size.Width = 510 + (e.columnsChecked.Length - 5) * 30;
                ResultsTable.Width = size.Width.ToString();
            }
            else
            {
                ResultsTable.Width = "510";
                size.Width = 510;
            }
            // Height grows with rows and bars, e.g. 4 rows and 3 codes give 100 + 80 + 72 = 252.
            // It never goes below 20 per checked code, which covers an empty table.
            size.Height = 100 + 20 * dt.Rows.Count + 6 * dt.Rows.Count * e.columnsChecked.Length;
            if (size.Height < e.columnsChecked.Length * 20)
            {
                size.Height = e.columnsChecked.Length * 20;
            }


            // An empty sortBy sorts by Name; otherwise the code becomes "FieldN desc, Name". The
            // sort takes effect because binding a DataTable goes through its DefaultView.
            try
            {
                if (e.sortBy == "")
                {
                    e.sortBy = "Name";
                }
                else
                {
                    e.sortBy = "Field" + e.sortBy + " desc, Name";
                }
                dt.DefaultView.Sort = e.sortBy;
                HoverGrid1.DataSource = dt;
                HoverGrid1.DataBind();
            }
            catch
            {
                dt.DefaultView.Sort = "Name";
                e.sortBy = "Name";
                HoverGrid1.DataSource = dt;
                HoverGrid1.DataBind();
            }

            // Builds a comma-separated list of raw count columns, e.g. "Field2,Field8". Each
            // column becomes one chart series, with NameShort as the categories.
            string sbyFieldList = "";
            foreach (string s in e.columnsChecked)
            {
                if (sbyFieldList.Length > 0)
                {
                    sbyFieldList += ",";
                }
                sbyFieldList += "Field" + s;
            }
            // The DataTable and the callback are passed in; ChartHelper returns the image URL for
            // the rendered chart.
            ChartImage1.ImageUrl = ChartHelper.GenerateBarChart(
              ChartHelper.BarChartTemplate.SideBySide,
              size,
              dt,
              "NameShort",
              sbyFieldList,
              0,
              new ChartHelper.SetCustomChartProperties(this.SetCustomChartProperties),
              "png");
            ChartImage1.Visible = true;
        }

        #endregion

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so Page_Load is attached before the Load
        /// event is raised.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Sets the placeholder tip and title text and attaches Page_Load to Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
            this.Title = "<font color=red>[BLANK RESOURCE]</font>";
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {

        }

        #region Modifications for integrating the Nevron Chart library

        /// <summary>
        /// Receives each generated chart from ChartHelper. Series arrive named after their data
        /// columns, such as "Field12", and leave named with the localized event text.
        /// </summary>
        protected void SetCustomChartProperties(NChartControl chartcontrol, NChart chart)
        {
            //define a set of colors, then associate them pseudo-randomly to
            //the series on the chart.  Interpret the series name as an int
            //instead of a string.

            System.Drawing.Color[] colors = { System.Drawing.Color.Blue, System.Drawing.Color.Yellow, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Orange, System.Drawing.Color.Purple,
          System.Drawing.Color.LightBlue, System.Drawing.Color.DarkGreen, System.Drawing.Color.Pink, System.Drawing.Color.LightGreen, System.Drawing.Color.Tomato, System.Drawing.Color.LightSalmon };
            // Jittering is turned on, a predefined style is applied, and the left and bottom walls
            // get zero width.
            chartcontrol.Settings.EnableJittering = true;
            chart.PredefinedChartStyle = PredefinedChartStyle.Style3DStockBrokerA;
            chart.Wall(ChartWallType.Left).Width = 0;
            chart.Wall(ChartWallType.Bottom).Width = 0;
            foreach (NBarSeries serie in chart.Series)
            {
              serie.ShadowStyle.Type = Nevron.GraphicsCore.ShadowType.None;
              serie.WidthPercent = 50;
              serie.GapPercent = 20;
                // Substring(5) strips the five-character "Field" prefix added when sbyFieldList
                // was built, e.g. "Field12" gives 12. Any other series name would make the parse
                // fail.
                int eventCode = Int32.Parse(serie.Name.Substring(5));
              // Twelve colours are cycled by code modulo 12, so code 12 reuses Blue, the colour of
              // code 0.
              serie.FillStyle = new Nevron.GraphicsCore.NGradientFillStyle(Nevron.GraphicsCore.GradientStyle.FromCenter, Nevron.GraphicsCore.GradientVariant.Variant1, colors[eventCode % colors.Length], System.Drawing.Color.White);
                // The quotient picks the border pattern: codes 0–11 give 0 and a solid border, and
                // codes 12–19 give 1 and the alternate pattern. This separates series that share a
                // colour.
                switch ((eventCode / colors.Length) % 2)
                {
                    case 0: //full solid line
                        serie.BorderStyle.Pattern = Nevron.GraphicsCore.LinePattern.Solid;
                        break;
                    case 1: //half solid half dotted
                        serie.BorderStyle.Pattern = (Nevron.GraphicsCore.LinePattern)(Int16)13107;
                        break;

                }

              // The rename must come last because the parse above reads the original column name.
              serie.Name = GetEventNamePlural(eventCode);
            }
        }

        private void DataGrid1_ItemCreated(object sender, DataGridItemEventArgs e)
        {
            // Forwards each created grid item to GridHelper's shared item-creation handling.
            GridHelper.OnItemCreatedHelperInner(sender, e);
        }


        #endregion
    }

}
