/*
 * Drives the ticket SOAP service end to end and checks its effects in the database. Call builds a
 * SOAP 1.1 envelope from name/value pairs, posts it, and returns the response element, or throws
 * when the response holds a fault. Result takes the text of that element's first child, and Amy
 * puts the agent credentials in front of every call's arguments. Each test then compares the
 * service's answer, or the rows it wrote, with direct queries through Db, using the data held by
 * the ReportData passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Reports.Tests
{
	/// <summary>
	/// Services/svcTickets.asmx called over SOAP 1.1 as a client would, with an agent's name and password.
	/// </summary>
	[Collection("report data")]
	public class TicketServiceTests
	{
		/// <summary>
		/// Namespace of the request elements and the prefix of each SOAPAction header, so a
		/// method's action is this string plus "/" and the method name.
		/// </summary>
		private const string Ns = "http://www.evbedex.example/Products/SmarterTicket/Services/svcTickets";
		/// <summary>
		/// Set from the constructor; tests read names, ticket numbers and IDs from it.
		/// </summary>
		private readonly ReportData d;

		public TicketServiceTests(ReportData data)
		{
			d = data;
		}

		/// <summary>Posts a SOAP request and returns the body's response element (a Fault throws).</summary>
		private static XmlElement Call(string method, params object[] nameValues)
		{
			StringBuilder args = new StringBuilder();
			// Arguments come as name, value pairs, and an odd trailing name is ignored. Booleans
			// are written in lowercase because XML Schema booleans are "true"/"false" while
			// bool.ToString gives "True"; other values are XML-escaped. So ("isHtml", false,
			// "subject", "a<b") gives <isHtml>false</isHtml><subject>a&lt;b</subject>.
			for (int i = 0; i + 1 < nameValues.Length; i += 2)
				args.AppendFormat("<{0}>{1}</{0}>", nameValues[i], nameValues[i + 1] is bool ? nameValues[i + 1].ToString().ToLowerInvariant() : SecurityElement.Escape(Convert.ToString(nameValues[i + 1])));
			byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
				+ method + " xmlns=\"" + Ns + "\">" + args + "</" + method + "></soap:Body></soap:Envelope>");
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(WebSession.BaseUrl + "Services/svcTickets.asmx");
			req.Method = "POST";
			req.ContentType = "text/xml; charset=utf-8";
			// SOAP 1.1 carries the action as a quoted header, for example the namespace followed
			// by "/CloseTicket".
			req.Headers["SOAPAction"] = "\"" + Ns + "/" + method + "\"";
			using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
			string text;
			try
			{
				using (WebResponse resp = req.GetResponse())
				using (StreamReader r = new StreamReader(resp.GetResponseStream())) text = r.ReadToEnd();
			}
			catch (WebException e) when (e.Response != null)
			{
				using (StreamReader r = new StreamReader(e.Response.GetResponseStream())) text = r.ReadToEnd();
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			XmlNamespaceManager nm = new XmlNamespaceManager(doc.NameTable);
			nm.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
			// A fault is turned into an exception that carries the fault text, which tests catch
			// with Assert.Throws.
			XmlElement fault = (XmlElement)doc.SelectSingleNode("//soap:Fault", nm);
			if (fault != null)
				throw new InvalidOperationException("SOAP fault: " + fault.InnerText);
			// The first element inside Body is the method's response wrapper, and callers read its
			// children.
			return (XmlElement)doc.SelectSingleNode("//soap:Body/*", nm);
		}

		private static string Result(XmlElement response)
		{
			// The first child is the method's result element; a response without one yields "",
			// the same as an empty result.
			return response.FirstChild == null ? "" : response.FirstChild.InnerText;
		}

		/// <summary>
		/// Builds the argument list with the agent name and password pairs first. For example,
		/// Amy("ticketNumber", "X") gives agentUsername, the name, agentPassword, the password,
		/// ticketNumber, X.
		/// </summary>
		private object[] Amy(params object[] more)
		{
			object[] all = new object[more.Length + 4];
			all[0] = "agentUsername";
			all[1] = d.Name("amy");
			all[2] = "agentPassword";
			all[3] = ReportData.AmyPassword;
			more.CopyTo(all, 4);
			return all;
		}
		[Fact]
		public void AddTicketNote()
		{
			// The note text as stored before the call; the service is expected to append the new
			// text on its own line.
			string before = (string)Db.Scalar("select NoteText from SmarterTicket_TicketNote where TicketNumber = @t", "@t", d.T5);
			Call("AddTicketNote", Amy("ticketNumber", d.T5, "notetext", "called back " + d.Key));
			// Stored line breaks are normalized to "\n", so the comparison does not depend on
			// CRLF.
			Assert.Equal(before + "\n" + "called back " + d.Key, ((string)Db.Scalar("select NoteText from SmarterTicket_TicketNote where TicketNumber = @t", "@t", d.T5)).Replace("\r\n", "\n"));
		}

		[Fact]
		public void CloseTicket()
		{
			Call("CloseTicket", Amy("ticketNumber", d.T3));
			// Count converts the single IsOpen value read here, not a row count, so 0 means the
			// ticket is no longer open.
			Assert.Equal(0L, Db.Count("select IsOpen from SmarterTicket_Ticket where TicketNumber = @t and InitialCloseTime is not null", "@t", d.T3));
			// Closing must add exactly one statistics row with this event code and one 'close' log
			// entry.
			Assert.Equal(1L, Db.Count("select count(*) from SmarterTicket_MicroStats S join SmarterTicket_Ticket T on T.TicketID = S.TicketID where T.TicketNumber = @t and S.EventCode = 8", "@t", d.T3));
			Assert.Equal(1L, Db.Count("select count(*) from SmarterTicket_TicketLog where TicketNumber = @t and Category = 'close'", "@t", d.T3));
		}

		[Fact]
		public void GetTicketStatus()
		{
			foreach (string ticket in new[] { d.T1, d.T2, d.T4 })
			{
				// These queries also read flag values rather than counts. The expected status is
				// CLOSED when the ticket is not open, WAITING when it is open and waiting on the
				// customer, and otherwise OPEN.
				bool open = Db.Count("select IsOpen from SmarterTicket_Ticket where TicketNumber = @t", "@t", ticket) == 1;
				bool waiting = Db.Count("select WaitingOnCustomer from SmarterTicket_Ticket where TicketNumber = @t", "@t", ticket) == 1;
				Assert.Equal(!open ? "CLOSED" : waiting ? "WAITING" : "OPEN", Result(Call("GetTicketStatus", Amy("ticketNumber", ticket))));
			}
			// A wrong ticket number reaches the client as a SOAP fault; a wrong password gets "".
			InvalidOperationException fault = Assert.Throws<InvalidOperationException>(() => Call("GetTicketStatus", Amy("ticketNumber", d.Key + "-NO-SUCH")));
			Assert.Contains("No record present", fault.Message);
			Assert.Equal("", Result(Call("GetTicketStatus", "agentUsername", d.Name("amy"), "agentPassword", "wrong", "ticketNumber", d.T1)));
		}

		[Fact]
		public void CreateTicket()
		{
			// The result is the new ticket's number, which is used below to find the ticket and
			// its first reply.
			string number = Result(Call("CreateTicket", Amy("departmentID", d.South, "fromAddress", "client@helpdesk.test", "subject", d.Name("by service"), "body", "Printer is down", "isHtml", false, "sendAutoResponder", false)));
			Assert.NotEqual("", number);
			// The ticket must be open, carry the given sender, and sit in the department's group
			// as both its current and its original group.
			Assert.Equal(1L, Db.Count("select count(*) from SmarterTicket_Ticket where TicketNumber = @t and Subject = @s and IsOpen = 1 and GroupID = @g and OriginalGroupID = @g and FromAddress = 'client@helpdesk.test'",
				"@t", number, "@s", d.Name("by service"), "@g", d.GroupB1));
			Assert.Equal(1L, Db.Count("select count(*) from SmarterTicket_Reply where TicketNumber = @t and BodyText = 'Printer is down' and FromCustomer = 1 and InitialFromCustomer = 1", "@t", number));
			// Assigned to an agent active in the department's front-line group (Bob), or left in its queue.
			object agent = Db.Scalar("select AgentID from SmarterTicket_Ticket where TicketNumber = @t", "@t", number);
			// Scalar turns a NULL AgentID into null, which passes; any other agent must have an
			// active row in that group.
			Assert.True(agent == null || Db.Count("select count(*) from SmarterTicket_GroupAgentRelation where AgentID = @a and GroupID = @g and IsActive = 1", "@a", agent, "@g", d.GroupB1) == 1);
		}

		[Fact]
		public void GetTicketCount()
		{
			// The service result is text, so the expected count is compared as a string. Only
			// tickets that are open, not waiting on the customer, not deleted and that have at
			// least one reply are counted.
			Assert.Equal(Db.Count("select count(*) from SmarterTicket_Ticket T where T.AgentID = @a and T.IsOpen = 1 and T.WaitingOnCustomer = 0 and T.DeletedDate is null and exists (select 1 from SmarterTicket_Reply R where R.TicketNumber = T.TicketNumber)", "@a", d.Amy).ToString(),
				Result(Call("GetTicketCount", Amy())));
		}

		[Fact]
		public void GetGroupTicketInfo()
		{
			XmlElement response = Call("GetGroupTicketInfo", Amy());
			List<string> items = new List<string>();
			// The result element holds one child per group, each a block of Key=Value lines.
			foreach (XmlNode n in response.FirstChild.ChildNodes)
				items.Add(n.InnerText.Replace("\r\n", "\n"));
			List<string> expected = new List<string>();
			// One expected block per group of the north department, built in the same key order
			// and ending with the agent's active ticket count in that group.
			foreach (int group in new[] { d.GroupA1, d.GroupA2 })
				expected.Add("DepartmentID=" + d.North + "\nDepartmentName=" + d.Name("north") + "\nGroupID=" + group + "\nGroupName=" + d.Name(group == d.GroupA1 ? "a1" : "a2")
					+ "\nActiveTickets=" + Db.Count("select count(*) from SmarterTicket_Ticket T where T.AgentID = @a and T.GroupID = @g and T.IsOpen = 1 and T.WaitingOnCustomer = 0 and T.DeletedDate is null", "@a", d.Amy, "@g", group));
			// Both lists are sorted so the order in which the service returns the groups does not
			// matter.
			items.Sort();
			expected.Sort();
			Assert.Equal(expected, items);
		}
	}
}
