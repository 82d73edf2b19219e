/*
 * Each method gets an array of Ticket objects, for the session's agent or by customer email or
 * ticket number, and hands it to TicketsToDatatable with the caller's mode to build a DataTable.
 * Methods that read UserHelper.CurrentAgent.AgentID need a logged-in agent, since CurrentAgent
 * returns null when there is no HttpContext or the cookie login fails, and the property access
 * then throws. GetTicketsToMerge returns the tickets themselves instead of a table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;


namespace EvbeDex.SmarterTicket.HelperClasses
{
	// Class used for ticket functions
	public partial class TicketHelper
	{
		private TicketHelper()
		{
		}

		// Returns the queue for an agent
		public static System.Data.DataTable GetQueue(string mode)
		{
			Ticket[] ticks = Ticket.GetQueue_extras(UserHelper.CurrentAgent.AgentID, 0);
			return TicketsToDatatable(ticks, mode);
		}

		// Returns the results of a search
		public static System.Data.DataTable GetSearchResults(SearchInfo si, string mode)
		{
			Ticket[] ticks = Ticket.Search_extras(UserHelper.CurrentAgent.AgentID, si.info);
			return TicketsToDatatable(ticks, mode);
		}

		// Returns tickets for an agent
		public static System.Data.DataTable GetMyTickets(int groupID, string mode, bool includeWaiting)
		{
			Ticket[] ticks = Ticket.GetByAgent_extras(UserHelper.CurrentAgent.AgentID, true, includeWaiting, false, false, UserHelper.CurrentAgent.AgentID, groupID, DateTime.MinValue, DateTime.MaxValue, "", false);
			return TicketsToDatatable(ticks, mode);
		}

		public static System.Data.DataTable GetMyTicketsForDepartment(int deptID, string mode, bool includeWaiting)
		{
			// Differs from GetMyTickets only in passing 0 where the group ID went and adding
			// deptID as the last argument.
			Ticket[] ticks = Ticket.GetByAgent_extras(UserHelper.CurrentAgent.AgentID, true, includeWaiting, false, false, UserHelper.CurrentAgent.AgentID, 0, DateTime.MinValue, DateTime.MaxValue, "", false, deptID);
			return TicketsToDatatable(ticks, mode);
		}
		// Returns most recent tickets for an agent
		public static System.Data.DataTable GetMyRecentTickets(string mode)
		{
			// The minimum receive time and the show-closed flag are read from the agent's stored
			// settings on every call.
			Ticket[] ticks = Ticket.GetMostRecentByAgent(UserHelper.CurrentAgent.AgentID, Agent.GetRecentTicketsMinimumReceiveTime(UserHelper.CurrentAgent.AgentID), Agent.GetRecentTicketsShowClosedIndicator(UserHelper.CurrentAgent.AgentID));
			return TicketsToDatatable(ticks, mode);
		}

		// Returns tickets sent from a customer's email address
		public static System.Data.DataTable GetCustomerTickets(string mode, string email)
		{
			// Each ticket costs one extra Reply.GetByTicket call, which yields its reply count and
			// latest reply time as custom fields for the table.
			Ticket[] ticks = Ticket.GetByFromEmail(email, true);
			for(int i = 0; i < ticks.Length; i++)
			{
				DateTime tmpTime = DateTime.MinValue;
				Reply[] replies = Reply.GetByTicket(ticks[i].TicketNumber);
				foreach(Reply reply in replies)
				{
					if(reply.ReceiveTime > tmpTime) tmpTime = reply.ReceiveTime;
				}
				ticks[i].AddCustomField("ReplyCount", replies.Length);
				// With no replies the time stays at MinValue, so "maxReply" is left off while
				// "ReplyCount" is still 0.
				if(tmpTime != DateTime.MinValue)
					ticks[i].AddCustomField("maxReply", tmpTime);
			}
			return TicketsToDatatable(ticks, mode);
		}

		// Returns a merged search
		public static System.Data.DataTable GetMergedTicket(string mode, string ticketNumber)
		{
			Ticket tmpTicket = Ticket.Get(ticketNumber);
			// Wrapping the single ticket lets it go through the same table builder as the lists.
			Ticket[] ticks = new Ticket[]{tmpTicket};
			return TicketsToDatatable(ticks, mode);
		}
		/// <summary>
		/// Fetches each number with its own Ticket.Get call, in the order given and duplicates
		/// included; a null argument array gives an empty array.
		/// </summary>
		public static Ticket[] GetTicketsToMerge(string mode, params string[] ticketNumbers)
		{
			Ticket[] arrTickets = null;
			if (ticketNumbers == null)
			{
				arrTickets = new Ticket[0];
			}
			else
			{
				System.Collections.ArrayList arrAllTickets = new System.Collections.ArrayList();
				foreach (string strTicket in ticketNumbers)
				{
					arrAllTickets.Add(Ticket.Get(strTicket));
				}
				// Passing the Ticket type makes ToArray build a typed Ticket[], so the cast
				// succeeds.
				arrTickets = arrAllTickets.ToArray(typeof(Ticket)) as Ticket[];
			}

			return arrTickets;
		}
	}
}
