/*
 * Builds a per-ticket report of the longest gap between a received event and the event that
 * answered or ended it. When the settings control raises its report event, the handler queries
 * event rows joined to their tickets and agents, ordered by ticket and time. It passes the reader
 * to ProcessRecords, which pairs each starting event with the next closing event and keeps each
 * ticket's largest gap in a DetailRecord. The records are filtered, sorted, trimmed to the
 * requested row count and copied into a DataTable that the grid binds to. A gap that has not been
 * answered yet is measured up to the current time.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.ApplicationBlocks.Data;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Reports.Controls;
using EvbeDex.Web.Controls;
using System.Data.SqlClient;
using System.Text;
using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Reports
{
    /// <summary>
    /// Summary description for ResponseTimeDetailReport.
    /// </summary>
    public class ResponseTimeDetailReport : CustomPage
    {
        protected Label lblAltMenu;
        protected CustomPageTitle titleControl;
        protected HoverGrid HoverGrid1;
        protected HtmlTable ResultsTable;
        protected ReportSettingsControl ReportSettingsControl1;

        public ResponseTimeDetailReport()
        {
            SkinPart = "Standard";
        }

        /// <summary>
        /// Runs on every request, so on each request the headers are localized, the settings
        /// control is configured and its handler is attached again. If the handler were not
        /// attached on a postback, the click would reach no handler. On the first request the
        /// results stay hidden until a report is produced.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            HoverGrid1.Columns[0].HeaderText = PageString("LongestReplyTime");
            HoverGrid1.Columns[1].HeaderText = PageString("TicketNumber");
            HoverGrid1.Columns[2].HeaderText = PageString("Status");
            HoverGrid1.Columns[3].HeaderText = PageString("Agent");

            ReportSettingsControl1.ShowFilter = ReportSettingsControl.FilterTypes.None;
            ReportSettingsControl1.ShowGroupByTime = false;
            ReportSettingsControl1.ShowGroupByType = false;
            ReportSettingsControl1.ShowFastestSlowest = false;
            ReportSettingsControl1.ShowMaxRows = true;
            ReportSettingsControl1.GetReportClicked += new EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl.GetReportClickedHandler(this.ReportSettingsControl1_GetReportClicked);
            if (!IsPostBack)
            {
                HoverGrid1.Visible = false;
                ResultsTable.Visible = false;
            }
        }

        #region Web Form Designer generated code

        /// <summary>
        /// OnInit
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
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            this.Title = "<font color=red>[$TITLE]</font>";
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion

        /// <summary>
        /// Convert seconds into a formatted time string that is easier to read
        /// </summary>
        /// <param name="sec">number of seconds</param>
        /// <returns>formatted time string</returns>
        private string GetFormattedTimeString(long sec)
        {
            // Zero or negative values print as a dash.
            if (sec <= 0)
                return "-";
            // Only whole minutes are shown, because the seconds are divided by 60 and the
            // remainder is dropped. Example: 90061 seconds gives 1501 minutes, which is 1 day, 1
            // hour and 1 minute, and prints as "1d 1:01". Hours are not padded, and minutes always
            // have two digits.
            TimeSpan ts = new TimeSpan(0, 0, (int)(sec / 60), 0, 0);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (ts.Days > 0)
                sb.AppendFormat("{0}d ", ts.Days);
            sb.AppendFormat("{0}:", ts.Hours);
            sb.AppendFormat("{0:d2}", ts.Minutes);
            return sb.ToString();
        }

        private void ReportSettingsControl1_GetReportClicked(object sender, ReportSettingsControl.ReportSettingsEventArgs e)
        {
            // A message from the settings control ends the request here with both result areas
            // hidden, so no grid from an earlier postback stays visible.
            if (e.errorText.Length > 0)
            {
                ResultFailure = e.errorText;
                HoverGrid1.Visible = false;
                ResultsTable.Visible = false;
                return;
            }

            // get response time detail data
            DataTable dtResults = new DataTable("results");
            // ProcessRecords fills these columns by name. inDt and outDt hold the start and end of
            // each ticket's longest gap.
            dtResults.Columns.Add("TicketNumber", typeof(string));
            dtResults.Columns.Add("MinutesOpen", typeof(long));
            dtResults.Columns.Add("MinutesOpenFormatted", typeof(string));
            dtResults.Columns.Add("LastUser", typeof(string));
            dtResults.Columns.Add("LastUserFullName", typeof(string));
            dtResults.Columns.Add("inDt", typeof(DateTime));
            dtResults.Columns.Add("outDt", typeof(DateTime));
            dtResults.Columns.Add("status", typeof(string));

            // Both query texts select the same columns and differ only in the bracketed dbo table
            // names used for SQL Server/MSDE. A ticket is included if it was opened in the range,
            // or if it is still open and not waiting on the customer, whatever its open date. The
            // order by ticket and then event time is required, because ProcessRecords finds a
            // ticket change by comparing consecutive rows and pairs events in time order.
            string query_ = DataLayerGenerator_Settings.IsSQLorMSDE ?
            @"
select 	MS.EventTime, MS.EventCode, T.TicketNumber, A.UserName, A.RealName, T.IsOpen, T.WaitingOnCustomer

from 	[dbo].[smarterticket_microstats] MS
inner join [dbo].[smarterticket_ticket] T
on MS.TicketID = T.TicketID
inner join [dbo].[smarterticket_agent] A
on MS.AgentID = A.AgentID

where	(EventCode = 2
or	EventCode = 3
or	EventCode = 11
or 	EventCode = 8
or	EventCode = 10
or 	EventCode = 15)
and	((T.OpenDate >= @startdate and T.OpenDate <= @enddate)
or	(T.IsOpen = 1 and T.WaitingOnCustomer = 0))

order by MS.TicketID, EventTime"
            : @"
select 	MS.EventTime, MS.EventCode, T.TicketNumber, A.UserName, A.RealName, T.IsOpen, T.WaitingOnCustomer

from 	smarterticket_microstats MS
inner join smarterticket_ticket T
on MS.TicketID = T.TicketID
inner join smarterticket_agent A
on MS.AgentID = A.AgentID

where	(EventCode = 2
or	EventCode = 3
or	EventCode = 11
or 	EventCode = 8
or	EventCode = 10
or 	EventCode = 15)
and	((T.OpenDate >= @startdate and T.OpenDate <= @enddate)
or	(T.IsOpen = 1 and T.WaitingOnCustomer = 0))

order by MS.TicketID, EventTime";

            // The SqlParameter placeholders are converted into the MySQL provider's own query text
            // and parameters. Both branches feed their reader into the same ProcessRecords.
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                DataLayerGenerator_Settings.ConvertedMySqlDirectData convertedQuery_ = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query_,
                                         new SqlParameter("@startdate", e.dtStart),
                                         new SqlParameter("@enddate", e.dtStop));

                using (MySqlConnection conn = new MySqlConnection(Constants.SqlConString))
                {
                    conn.Open();
                    using (MySqlDataReader reader =
                        Microsoft.ApplicationBlocks.Data.MySQLDirectHelper.ExecuteReader(conn, CommandType.Text, convertedQuery_.query, convertedQuery_.parameters))
                    {
                        ProcessRecords(reader, dtResults, e);
                    }
                }
            }
            else
            {
                // The SQL Server path reads all rows inside the DataLayerImpersonate scope, which
                // is disposed when the using block ends.
                DataLayerImpersonate impersonate = new DataLayerImpersonate();
                using (impersonate)
                {
                    using (SqlDataReader reader =
                    SqlHelper.ExecuteReader(Constants.SqlConString, CommandType.Text, query_,
                                             new SqlParameter("@startdate", e.dtStart),
                                             new SqlParameter("@enddate", e.dtStop)))
                    {
                        ProcessRecords(reader, dtResults, e);
                    }
                }
            }

            // The grid binds to the table's DefaultView, so this sort sets the display order.
            // "longest" puts the largest gaps first, and any other value sorts ascending, the same
            // order ProcessRecords used before trimming.
            dtResults.DefaultView.Sort = e.sortByTime == "longest" ? "MinutesOpen desc" : "MinutesOpen";

            HoverGrid1.Visible = true;
            ResultsTable.Visible = true;

            HoverGrid1.DataSource = dtResults;
            HoverGrid1.DataBind();
        }

        //simple record we use to track the properties about the detail we're interested in.
        protected class DetailRecord : IComparable
        {
            public string TicketNumber = "";
            public long MinutesOpenMax = long.MinValue;
            public string LastUserMax = "";
            public string LastUserFullNameMax = "";
            public string status = "";
            public string sortMode = "";

            public DateTime inDt;
            public DateTime outDt;

            public int CompareTo(Object obj)
            {
                if (sortMode == "longest")
                    return -1 * MinutesOpenMax.CompareTo(((DetailRecord)obj).MinutesOpenMax); //descending order
                else
                    return MinutesOpenMax.CompareTo(((DetailRecord)obj).MinutesOpenMax); //Ascending order
            }
        }


        /// <summary>
        /// Walks the rows as a small state machine. An EmailReceived row starts a pending gap at
        /// its event time, and a reply, waiting, close, re-close or auto-close row ends it at its
        /// event time. An ended gap replaces the ticket's stored one only if it is longer. Example
        /// for one ticket: received at 9:00, outgoing at 9:30, received at 10:00 and closed at
        /// 12:00 give gaps of 30 and 120 minutes, so the record keeps 120 with inDt 10:00 and outDt
        /// 12:00.
        /// </summary>
        public void ProcessRecords(System.Data.IDataReader reader, DataTable dt, ReportSettingsControl.ReportSettingsEventArgs e)
        {
            //now go through results
            string lastTic = "";
            // DateTime.MinValue means no gap is pending for the current ticket.
            DateTime lastTicStart = DateTime.MinValue;
            string lastUserMax = "";
            string lastUserFullNameMax = "";
            DataRow dr;

            //store it here so we can sort it.
            Hashtable records = new Hashtable(); //recordKey, DetailRecord
            while (reader.Read())
            {
                string st = reader["TicketNumber"].ToString();
                // On a move to a new ticket, a gap still pending on the previous ticket was never
                // closed, so it is measured up to the current time.
                if (st != lastTic && lastTic != "" && lastTicStart != DateTime.MinValue)
                {
                    DetailRecord record = records[lastTic] as DetailRecord;
                    if (record == null)
                    {
                        record = new DetailRecord();
                        records[lastTic] = record;
                        record.TicketNumber = lastTic;
                        record.sortMode = e.sortByTime;
                    }
                    long minutesHereMax = (long)DateTime.Now.Subtract(lastTicStart).TotalMinutes;

                    if (minutesHereMax > record.MinutesOpenMax)
                    {
                        record.MinutesOpenMax = minutesHereMax;
                        record.LastUserFullNameMax = lastUserFullNameMax;
                        record.LastUserMax = lastUserMax;
                        record.inDt = lastTicStart;
                        record.outDt = DateTime.Now;
                    }

                    // Clears the pending state so it does not carry into the next ticket.
                    lastTicStart = DateTime.MinValue;
                    lastUserMax = "";
                    lastUserFullNameMax = "";
                }
                lastTic = st;

                int code = Convert.ToInt32(reader["EventCode"]);
                if (code == (int)MicroStatsCode.EmailReceived)
                {
                    // A second received row before any closing row overwrites the start, so the
                    // gap is measured from the latest received row.
                    lastTicStart = Convert.ToDateTime(reader["EventTime"]);
                    lastUserMax = reader["UserName"].ToString();
                    lastUserFullNameMax = reader["RealName"].ToString();
                    DetailRecord record = records[lastTic] as DetailRecord;
                    if (record == null)
                    {
                        record = new DetailRecord();
                        records[lastTic] = record;
                        record.TicketNumber = lastTic;
                        record.sortMode = e.sortByTime;
                    }
                    // Status is set only on received rows, so a ticket that has none keeps an
                    // empty status.
                    bool isOpen = Convert.ToBoolean(reader["IsOpen"]);
                    bool wafc = Convert.ToBoolean(reader["WaitingOnCustomer"]);
                    if (!isOpen)
                        record.status = PageString("closed");
                    else if (wafc)
                        record.status = PageString("waiting");
                    else
                        record.status = PageString("open");
                }
                else if (code == (int)MicroStatsCode.OutgoingMessages
                      || code == (int)MicroStatsCode.MarkedWaiting
                      || code == (int)MicroStatsCode.Closes
                      || code == (int)MicroStatsCode.ReCloses
                      || code == (int)MicroStatsCode.AutoCloses)
                {
                    // The agent stored with a gap comes from the row that ended it, not from the
                    // starting row.
                    lastUserMax = reader["UserName"].ToString();
                    lastUserFullNameMax = reader["RealName"].ToString();
                    DetailRecord record = records[lastTic] as DetailRecord;
                    if (record == null)
                    {
                        record = new DetailRecord();
                        records[lastTic] = record;
                        record.TicketNumber = lastTic;
                        record.sortMode = e.sortByTime;
                    }

                    long minutesHereMax = (long)Convert.ToDateTime(reader["EventTime"]).Subtract(lastTicStart).TotalMinutes;

                    // Without a pending start, the subtraction from MinValue has no meaning, so
                    // the second test keeps such rows from being recorded.
                    if (minutesHereMax > record.MinutesOpenMax && lastTicStart != DateTime.MinValue)
                    {
                        record.MinutesOpenMax = minutesHereMax;
                        record.LastUserFullNameMax = lastUserFullNameMax;
                        record.LastUserMax = lastUserMax;
                        record.inDt = lastTicStart;
                        record.outDt = Convert.ToDateTime(reader["EventTime"]);

                    }

                    // Each closing row ends the pending gap, so a later reply without a new
                    // received row records nothing.
                    lastTicStart = DateTime.MinValue;
                    lastUserMax = "";
                    lastUserFullNameMax = "";
                }
            }

            //get the one that didn't end
            if (lastTic != "" && lastTicStart != DateTime.MinValue)
            {
                DetailRecord record = records[lastTic] as DetailRecord;
                if (record == null)
                {
                    record = new DetailRecord();
                    records[lastTic] = record;
                    record.TicketNumber = lastTic;
                    record.sortMode = e.sortByTime;
                }
                // The last ticket's pending gap has no following row to close it, so it is
                // measured to the current time, as at a ticket change.
                long minutesHereMax = (long)DateTime.Now.Subtract(lastTicStart).TotalMinutes;
                if (minutesHereMax > record.MinutesOpenMax)
                {
                    record.MinutesOpenMax = minutesHereMax;
                    record.LastUserFullNameMax = lastUserFullNameMax;
                    record.LastUserMax = lastUserMax;
                    record.inDt = lastTicStart;
                    record.outDt = DateTime.Now;
                }
            }

            ArrayList recordList = new ArrayList(records.Values);
            // The loop runs backwards so that RemoveAt does not shift entries not yet checked. A
            // record still at long.MinValue had rows but no full gap, for example a ticket whose
            // rows are all replies.
            for (int i = recordList.Count - 1; i >= 0; i--)
            {
                if (((DetailRecord)recordList[i]).MinutesOpenMax == long.MinValue)
                    recordList.RemoveAt(i);
            }
            recordList.Sort();

            // A maxRows of 0 means no limit. Example: maxRows 10 with 25 records removes the 15
            // after the tenth and keeps the first ten in sort order.
            if (e.maxRows != 0 && recordList.Count > e.maxRows)
            {
                recordList.RemoveRange(e.maxRows, recordList.Count - e.maxRows);
            }

            foreach (DetailRecord record in recordList)
            {
                if (record.MinutesOpenMax != long.MinValue)
                {
                    dr = dt.NewRow();
                    dr["TicketNumber"] = record.TicketNumber;
                    dr["MinutesOpen"] = record.MinutesOpenMax;
                    // Minutes are multiplied by 60 because the formatter takes seconds, and it
                    // divides them back into minutes.
                    dr["MinutesOpenFormatted"] = GetFormattedTimeString(record.MinutesOpenMax * 60);
                    dr["LastUser"] = record.LastUserMax;
                    dr["LastUserFullName"] = record.LastUserFullNameMax;
                    dr["inDt"] = record.inDt;
                    dr["outDt"] = record.outDt;
                    dr["status"] = record.status;

                    dt.Rows.Add(dr);
                }
            }

        }
    }
}
