using System;
using System.Data;
using System.Web;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	public partial class TicketHelper
	{
		// Builds the ticket list rows. Group, agent, reply count and last reply come from the
		// query's extra fields where it has them; mode is passed on in the view link so the
		// ticket page leads back to the same list.
		public static System.Data.DataTable TicketsToDatatable(Ticket[] tickets, string mode)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("Ticket_Number");
			dt.Columns.Add("Subject");
			dt.Columns.Add("From");
			dt.Columns.Add("GroupName");
			dt.Columns.Add("AgentName");
			dt.Columns.Add("Replies", typeof(int));
			dt.Columns.Add("Status", typeof(int));
			dt.Columns.Add("StatusImage");
			dt.Columns.Add("Priority", typeof(int));
			dt.Columns.Add("PriorityImage");
			dt.Columns.Add("PinImage");
			dt.Columns.Add("OpenDate", typeof(DateTime));
			dt.Columns.Add("LastActivity", typeof(DateTime));
			dt.Columns.Add("ElapsedTimeSeconds", typeof(int));
			dt.Columns.Add("Idle");
			dt.Columns.Add("Unread", typeof(bool));
			dt.Columns.Add("ViewUrl");
			dt.Columns.Add("managePopup");

			foreach (Ticket t in tickets)
			{
				DataRow dr = dt.NewRow();
				dr["Ticket_Number"] = t.TicketNumber;
				dr["Subject"] = HttpUtility.HtmlEncode(t.DecodedSubject);
				dr["From"] = HttpUtility.HtmlEncode(t.DecodedFrom);

				object groupName = t.GetCustomField("groupname");
				if (groupName == null || groupName == DBNull.Value)
					groupName = t.GroupID > 0 ? AgentGroup.Get(t.GroupID).GroupName : "";
				dr["GroupName"] = HttpUtility.HtmlEncode(groupName.ToString());
				object agentName = t.GetCustomField("username");
				if (agentName == null || agentName == DBNull.Value)
					agentName = t.AgentID > 0 ? Agent.Get(t.AgentID).UserName : "";
				dr["AgentName"] = HttpUtility.HtmlEncode(agentName.ToString());

				object replies = t.GetCustomField("replycount");
				dr["Replies"] = (replies == null || replies == DBNull.Value) ? Math.Max(t.Replies, 0) : Convert.ToInt32(replies);

				// Open tickets the agent has to answer come first, then those waiting on the
				// customer, then closed ones.
				dr["Status"] = !t.IsOpen ? 2 : (t.WaitingOnCustomer ? 1 : 0);
				dr["StatusImage"] = Global.GetStatusImagePath(t);
				dr["Priority"] = t.PriorityLevel;
				dr["PriorityImage"] = Global.GetPriorityImagePath(t);
				dr["PinImage"] = Global.GetPinImagePath(t);
				dr["OpenDate"] = t.OpenDate;

				// Idle time runs from the last reply (or the opening) to the database's clock
				// where the query returned it.
				object maxReply = t.GetCustomField("maxReply");
				DateTime last = (maxReply == null || maxReply == DBNull.Value) ? t.OpenDate : Convert.ToDateTime(maxReply);
				object curdate = t.GetCustomField("curdate");
				DateTime now = (curdate == null || curdate == DBNull.Value) ? DateTime.Now : Convert.ToDateTime(curdate);
				dr["LastActivity"] = last;
				dr["ElapsedTimeSeconds"] = (int)Math.Max((now - last).TotalSeconds, 0);
				dr["Idle"] = new TimeSpanMinutesOnly(last, now).ToString();

				dr["Unread"] = t.IsUnreadForThisAgent(t.AgentID);
				dr["ViewUrl"] = string.Format("frmViewTicket.aspx?mode={0}&ticketnum={1}", HttpUtility.UrlEncode(mode), HttpUtility.UrlEncode(t.TicketNumber));
				dt.Rows.Add(dr);
			}
			return dt;
		}
	}
}
