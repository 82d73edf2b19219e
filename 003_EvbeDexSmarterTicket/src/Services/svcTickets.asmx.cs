/*
 * Exposes ticket operations as SOAP web methods. Each method takes an agent username and password
 * and first calls VerifyAgent, which also yields the agent ID used for lookups. A failed check
 * returns a neutral value ("", 0, an empty array, or nothing) instead of raising an error.
 * CreateTicket saves a ticket and its first customer reply and assigns them to a front-line agent.
 * It then tries to forward the reply to that agent and to send an autoresponse, and each of those
 * two steps is guarded separately.
 */
namespace EvbeDex.SmarterTicket.Services
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Web;
	using System.Web.Services;
	using System.Web.Mail;
	using System.Text;
	using NevronChartWebForm  = Nevron.Chart.WebForm;
	using Nevron.Chart;

	/// <summary>
	/// Summary description for svcTickets.
	/// </summary>
	[WebService(Namespace="http://www.evbedex.example/Products/SmarterTicket/Services/svcTickets")]
	public class svcTickets : System.Web.Services.WebService
	{
		public svcTickets()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}		
		#endregion
		#region Helper Functions

		/// <summary>
		/// Succeeds only when exactly one agent matches the username and the stored password equals
		/// the given one exactly. Any exception, like a failed match, gives false with agentID set
		/// to 0.
		/// </summary>
		private bool VerifyAgent(string agentUsername, string agentPassword, out int agentID)
		{
			try
			{
				Data.Agent[] agents = Data.Agent.GetByUserName(agentUsername, false);
				if (agents.Length == 1 && agents[0].Password == agentPassword)
				{
					agentID = agents[0].AgentID;
					return true;
				}
				agentID = 0;
				return false;
			}
			catch
			{
				agentID = 0;
				return false;
			}
		}

		#endregion

		[WebMethod]
		public void AddTicketNote(string agentUsername, string agentPassword, string ticketNumber, string notetext)
		{
			int agentID;
			if (!VerifyAgent(agentUsername, agentPassword, out agentID))
			{
				return;
			}
			// A lookup that throws counts the same as no existing note, so a new note is created
			// for the ticket. Otherwise the new text is added on a new line after a CRLF.
			Data.TicketNote note = null;
			try
			{
				note = Data.TicketNote.Get(ticketNumber);
			}
			catch {}
			if (note == null)
			{
				note = new Data.TicketNote();
				note.TicketNumber = ticketNumber;
				note.NoteText = notetext;
				note.Save();
			}
			else
			{
				note.NoteText = note.NoteText + "\r\n" + notetext;
				note.Save();
			}
		}

		[WebMethod]
		public void CloseTicket(string agentUsername, string agentPassword, string ticketNumber)
		{
			int agentID;
			if (!VerifyAgent(agentUsername, agentPassword, out agentID))
			{
				return;
			}

			// The agent is looked up by the ID that VerifyAgent returned, so the close is recorded
			// for the authenticated agent.
			Data.Agent loggedInAgent = Data.Agent.Get(agentID);
			// Close the ticket
			Data.Ticket.CloseTicketNow(loggedInAgent, ticketNumber, false, false, true);
		}
		[WebMethod]
		public string GetTicketStatus(string agentUsername, string agentPassword, string ticketNumber)
		{
			int agentID;
			if (!VerifyAgent(agentUsername, agentPassword, out agentID))
			{
				return "";
			}
			Data.Ticket t = Data.Ticket.Get(ticketNumber);
			// A deleted ticket reports CLOSED even if it is still flagged open. The CLOSED check
			// comes first, so WAITING appears only for open, undeleted tickets.
			if (!t.IsOpen || t.IsDeleted)
			{
				return "CLOSED";
			}
			else if (t.WaitingOnCustomer)
			{
				return "WAITING";
			}
			else
			{
				return "OPEN";
			}
		}
		[WebMethod]
		public string CreateTicket(string agentUsername, string agentPassword, int departmentID, string fromAddress, string subject, string body, bool isHtml, bool sendAutoResponder)
		{
			int agentID;
			if (!VerifyAgent(agentUsername, agentPassword, out agentID))
			{
				return "";
			}
			try
			{
				Data.Department department = null;
				int groupID = 0;
				int agentIDToAssignTo = 0;
				department = Data.Department.Get(departmentID);
				groupID = department.FrontLineGroupID;
				// A ticket is assigned to agent ID 0 when the department's front-line group has no
				// available agent; the group ID is still used for assignment.
				Data.Agent theAgent = Data.AgentGroup.GetAvailableAgent(groupID); 
				if (theAgent != null)
				{
					agentIDToAssignTo = theAgent.AgentID;
				}
				Data.Ticket ticket = new Data.Ticket();
				ticket.OpenDate				= DateTime.Now;
				ticket.TicketNumber			= Data.Ticket.GenerateTicketNumber(ticket.OpenDate);
				ticket.Subject				= subject;
				ticket.IsOpen				= true;
				ticket.FromAddress			= fromAddress;
				Data.Reply reply = new Data.Reply();
				reply.AgentID					= agentIDToAssignTo;
				if (isHtml)
				{
					reply.BodyHtml					= body;
					reply.BodyText					= EvbeDex.Web.HtmlConverter.HtmlToPlainText(body);
				}
				else
				{
					// Plain text becomes HTML by line breaks alone: "a\r\nb" becomes "a<br>\r\nb".
					// HTML input gets its text version from the converter instead.
					reply.BodyHtml					= body.Replace("\r\n", "<br>\r\n");
					reply.BodyText					= body;
				}
				reply.ReceiveTime				= ticket.OpenDate;
				reply.Subject					= subject;
				reply.FromCustomer				= true;
				reply.FromAddress				= fromAddress;
				reply.SetFullMimeDecodedWithLimit(reply.BodyText, Global.Settings.DB_MaxRawContentSizeKB);

				reply.ToAddress					= department.EmailAddress; 
				reply.ToCustomer				= false;
				reply.InitialFromCustomer		= true;
				reply.TicketNumber				= ticket.TicketNumber;

				// The ticket is reloaded after AssignTicket so that the final Save starts from the
				// stored record as the assignment left it. Saving the older in-memory copy could
				// write back the pre-assignment values.
				ticket.Save();
				reply.Save();

				Data.Ticket.AssignTicket(ticket.TicketNumber, agentIDToAssignTo, groupID, Data.Ticket.BoolOption.Leave, Data.Ticket.BoolOption.Leave);
				ticket.Load(ticket.TicketNumber);
				ticket.OriginalGroupID = groupID;
				ticket.Save();

				/// Begin post ticket creation stuff ///
				try
				{
					// A forward is sent only when a real agent was assigned and has forwarding on.
					// The HTML body is used when it is not blank, otherwise plain text; either way
					// the ticket-number suffix is appended.
					if (agentIDToAssignTo != 0 && theAgent != null && theAgent.ForwardingEnabled)
					{
						string  body1;
						MailFormat  fmat;

						// build the body
						string subj = String.Format("[{0}] {1}", reply.TicketNumber, reply.Subject);
						if (reply.BodyHtml.Trim().Length > 0)
						{
							body1 = reply.BodyHtml;
							fmat = MailFormat.Html;
							body1 = HelperClasses.MailHelper.AppendForwardSuffixToHtmlBody(body1, reply.TicketNumber);
						}
						else
						{
							body1 = reply.BodyText;
							fmat = MailFormat.Text;
							body1 = HelperClasses.MailHelper.AppendForwardSuffixToTextBody(body1, reply.TicketNumber);
						}

						//send the message
						HelperClasses.MailHelper.SendDepartmentMail(department,
							theAgent.ForwardingAddress,
							string.Empty, string.Empty,
							subj + " from (" + reply.FromAddress + ")", body1,
							fmat);

						Data.TicketLog.AddEntry(reply.TicketNumber, 
							"forward sent", 
							"Send forward to " + HttpUtility.HtmlEncode(theAgent.ForwardingAddress));
					}
				}
				catch(Exception ex)
				{
					// A failed forward is only reported, so the autoresponse is still tried and
					// the ticket number is still returned.
					HelperClasses.ProblemHandler.ReportProblem(ex, "Failed to forward a ticket to an agent's external mail account", true, true);
				}

				// send submission notification email
				try
				{
					// An autoresponse needs both the department's setting to allow it and the
					// caller's sendAutoResponder flag.
					if (!department.DontAutorespond && sendAutoResponder)
					{
						HelperClasses.MailHelper.SendAutoResponse(department, reply.TicketNumber, fromAddress, subject);
					}
				}
				catch(Exception ex)
				{
					HelperClasses.ProblemHandler.ReportProblem(ex, "Failed to send autoresponse mail for a customer submitted ticket (" + ticket.TicketNumber + ")", true, true);
				}
				return reply.TicketNumber;
			}
			catch
			{
				// Any failure during creation returns "", the same value as a failed login, so
				// callers cannot tell the two apart. Records saved before the failure are not
				// removed.
				return "";
			}
		}
		[WebMethod]
		public int GetTicketCount(string agentUsername, string agentPassword)
		{
			int agentID;
			if (!VerifyAgent(agentUsername, agentPassword, out agentID))
			{
				return 0;
			}

			try
			{
				Data.Ticket[] tickets = Data.Ticket.GetByAgent(true, false, false, false, agentID);
				// Counts the tickets GetByAgent returns for this agent; a null result or any
				// exception gives 0.
				if (tickets == null) return 0;
				return tickets.Length;
			}
			catch
			{
				return 0;
			}
		}
		[WebMethod]
		public string[] GetGroupTicketInfo(string agentUsername, string agentPassword)
		{
			int agentID;
			if (!VerifyAgent(agentUsername, agentPassword, out agentID))
			{
				return new string[] {};
			}

			// Each matching department/group pair becomes one string of CRLF-separated key=value
			// lines, for example
			// "DepartmentID=3\r\nDepartmentName=Sales\r\nGroupID=7\r\nGroupName=Tier1\r\nActiveTickets=2".
			ArrayList al = new ArrayList();
			try
			{
				Data.Ticket[] tickets = Data.Ticket.GetByAgent(true, false, false, false, agentID);
				Data.Department[] departments = Data.Department.GetByAgentId(agentID);
				Data.AgentGroup[] groups = Data.AgentGroup.GetByAgent(agentID, true, false);
				// Create a list of "Department: Group" and their Active Ticket counts
				foreach (Data.Department dep in departments)
				{
					foreach (Data.AgentGroup g in groups)
					{
						if (g.DepartmentID == dep.DepartmentID) // Relevant Department/Group
						{
							StringBuilder item = new StringBuilder();
							item.AppendFormat("DepartmentID={0}\r\n", dep.DepartmentID);
							item.AppendFormat("DepartmentName={0}\r\n", dep.DepartmentName);
							item.AppendFormat("GroupID={0}\r\n", g.GroupID);
							item.AppendFormat("GroupName={0}\r\n", g.GroupName);
							// Count tickets belonging to this group
							int c = 0;
							foreach (Data.Ticket t in tickets)
							{
								// Only tickets from this agent's own list are counted per group,
								// not every ticket in the group.
								if (t.GroupID == g.GroupID)
									c++;
							}
							item.AppendFormat("ActiveTickets={0}", c);
							al.Add(item.ToString());
						}
					}
				}
			}
			catch {}
			// If a lookup or the loop throws, the entries built up to that point are still
			// returned.
			return (string[])al.ToArray(typeof(string));
		}
	}
}
