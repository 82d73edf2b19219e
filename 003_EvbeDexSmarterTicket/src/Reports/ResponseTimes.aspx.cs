/*
 * Shows the initial response time report at department, group or agent level, chosen by the
 * "scope" query-string value. Page_Load picks the help page and the filter the settings control
 * offers, and non-administrators get no filter. When a report is requested, the handler clamps the
 * date range, checks that an administrator chose an item, and fetches a table from GeneralQueries
 * for the matching ID. ShowTable then formats every column after the first through TranslateTable
 * and binds the result to the grid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Reports.Controls;
using EvbeDex.Web.Controls;


namespace EvbeDex.SmarterTicket.Reports
{
    /// <summary>
    /// Summary description for ResponseTimes.
    /// </summary>
    public class ResponseTimes : CustomPage
    {
        protected CheckBox chkClosedTix;
        protected CheckBox chkWaitingOnCustomer;
        protected DropDownList lstGroups;
        protected Label lblAltMenu;
        protected LinkButton btnGo;
        protected CustomPageTitle titleControl;
        protected CustomPageTitle Custompagetitle1;
        protected System.Web.UI.WebControls.Image ChartImage1;
        protected HoverGrid HoverGrid1;
        protected HtmlTable ResultsTable;
        protected HtmlTableRow chartrow;
        protected HtmlTable ResultsGridTable;
        protected ReportSettingsControl ReportSettingsControl1;

        public ResponseTimes()
        {
            SkinPart = "Standard";
        }

        /// <summary>
        /// Any scope other than department or group is treated as agent scope. Administrators and
        /// other agents get different help pages for it.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            //get scope
            if (Request.QueryString["scope"].ToLower(CultureInfo.InvariantCulture) == "department")
                HelpPageID = "InitialResponseTimesReport_Department";
            else if (Request.QueryString["scope"].ToLower(CultureInfo.InvariantCulture) == "group")
                HelpPageID = "InitialResponseTimesReport_Group";
            else
                if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
                    HelpPageID = "InitialResponseTimesReport_Agent";
                else
                    HelpPageID = "InitialResponseTimesReport_Agent_NonAdmin";

            ReportSettingsControl1.ShowColumnChecks = ReportSettingsControl.ColumnCheckTypes.None;
            ReportSettingsControl1.ShowColumnSorts = ReportSettingsControl.ColumnCheckTypes.None;
            ReportSettingsControl1.ShowFastestSlowest = false;
            ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.All;
            ReportSettingsControl1.ShowGroupByTime = false;
            ReportSettingsControl1.ShowGroupByType = false;
            ReportSettingsControl1.ShowMaxRows = false;
            ReportSettingsControl1.ShowTotalOrAverage = false;
            ReportSettingsControl1.GetReportClicked += new EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl.GetReportClickedHandler(this.ReportSettingsControl1_GetReportClicked);
            // These assignments replace the All filter set above. For non-administrators the
            // filter is then replaced again by None, which matches the handler reporting only on
            // the agent's own ID.
            if (Request.QueryString["scope"].ToLower(CultureInfo.InvariantCulture) == "department")
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.Departments;
            else if (Request.QueryString["scope"].ToLower(CultureInfo.InvariantCulture) == "group")
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.Groups;
            else
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.Agents;

            if (!UserHelper.CurrentAgent.IsAdministrator)
            {
                ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.None;
            }

            if (!IsPostBack)
            {
                ResultsTable.Visible = false;
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// On Init
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initialize Component
        /// </summary>
        private void InitializeComponent()
        {
            this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
            this.Title = "<font color=red>[BLANK RESOURCE]</font>";
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion

        /// <summary>
        /// The first column is renamed after DataSource is set but before DataBind. This works
        /// because both refer to the same table object.
        /// </summary>
        private void ShowTable(DataTable data)
        {
            data = TranslateTable(data);

            HoverGrid1.DataSource = data;
            data.Columns[0].ColumnName = PageString("Time");
            HoverGrid1.DataBind();

            foreach (DataGridColumn col in HoverGrid1.Columns)
            {
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.FooterStyle.HorizontalAlign = HorizontalAlign.Center;

            }
            HoverGrid1.Visible = true;
            ResultsTable.Visible = true;
          
        }

        /// <summary>
        /// Copies the table so the value columns can hold text. The first column keeps its type and
        /// value, and every other column becomes a string from GetFormattedTimeString. Because of
        /// the int cast, those source columns must hold Int32 values; any other type or DBNull
        /// throws.
        /// </summary>
        private DataTable TranslateTable(DataTable data)
        {
            DataTable newTable = new DataTable("tbl");
            for (int i = 0; i < data.Columns.Count; i++)
            {
                if (i == 0)
                    newTable.Columns.Add(data.Columns[i].ColumnName, data.Columns[i].DataType);
                else
                    newTable.Columns.Add(data.Columns[i].ColumnName, typeof(string));
            }
            foreach (DataRow oldRow in data.Rows)
            {
                DataRow newRow = newTable.NewRow();
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    string colName = data.Columns[i].ColumnName;
                    if (i == 0)
                        newRow[colName] = oldRow[colName];
                    else
                        newRow[colName] = GetFormattedTimeString((int)oldRow[colName]);
                }
                newTable.Rows.Add(newRow);
            }
            return newTable;
        }

        /// <summary>
        /// Convert seconds into a formatted time string that is easier to read
        /// </summary>
        /// <param name="sec">number of seconds</param>
        /// <returns>formatted time string</returns>
        private string GetFormattedTimeString(int sec)
        {
            // All formatting is left to TimeSpanMinutesOnly.
            TimeSpanMinutesOnly ts = new TimeSpanMinutesOnly(sec);
            return ts.ToString();
        }

        private void ReportSettingsControl1_GetReportClicked(object sender, ReportSettingsControl.ReportSettingsEventArgs e)
        {
            //Need to correct any bad times
            DateTime start = e.dtStart;
            DateTime end = e.dtStop;
            // An end in the future is moved back to now, and a start after the end is moved to the
            // end. Example: a start of tomorrow and an end of next week both become now.
            if (end > DateTime.Now) end = DateTime.Now;
            if (start > end) start = end;

            try
            {
                if (UserHelper.CurrentAgent.IsAdministrator)
                {
                    // An administrator must choose a specific item for the scope, and an ID of 0
                    // stops here with a message. These checks and the dispatch below compare the
                    // raw scope value as given, without the lower-casing done in Page_Load.
                    if (Request.QueryString["scope"] == "department" && e.filterDepartmentID == 0
                        || Request.QueryString["scope"] == "group" && e.filterGroupID == 0
                        || Request.QueryString["scope"] == "agent" && e.filterAgentID == 0)
                    {
                        ResultFailure = PageString("ErrorSelectItem");
                        return;
                    }
                }

                DataTable dtResults;

                // The ID passed depends on scope. A non-administrator at agent scope always gets
                // their own AgentID, whatever the filter holds.
                if (Request.QueryString["scope"] == "department")
                    dtResults = GeneralQueries.GetAverageInitialResponseTimes_sec(start, end,
                        GeneralQueries.ReportScaleFromString(Request.QueryString["scope"]), e.filterDepartmentID);
                else if (Request.QueryString["scope"] == "group")
                    dtResults = GeneralQueries.GetAverageInitialResponseTimes_sec(start, end,
                        GeneralQueries.ReportScaleFromString(Request.QueryString["scope"]), e.filterGroupID);
                else if (!UserHelper.CurrentAgent.IsAdministrator)
                    dtResults = GeneralQueries.GetAverageInitialResponseTimes_sec(start, end,
                        GeneralQueries.ReportScaleFromString(Request.QueryString["scope"]), UserHelper.CurrentAgent.AgentID);
                else
                    dtResults = GeneralQueries.GetAverageInitialResponseTimes_sec(start, end,
                        GeneralQueries.ReportScaleFromString(Request.QueryString["scope"]), e.filterAgentID);

                ShowTable(dtResults);
            }
            catch (Exception err)
            {
                // Any failure in the query or the formatting is shown as a message instead of the
                // grid.
                ResultFailure = "An error has occurred: " + err.Message;
            }
        }
    }
}
