/*
 * Downloads a department's POP3 mailbox and turns each downloaded message into a ticket reply,
 * either opening a new ticket or adding to an existing one. ImportFromEmail maps agents'
 * forwarding addresses to agents, checks that the department can take mail, and then runs a POP3
 * retrieval under a static lock. The client raises pop_messageReceivedEvent for a received message
 * file, and a PopUserData object carries the run's state into that static handler. The handler
 * parses the MIME message, assigns the ticket, forwards mail to or from agents, saves the reply
 * and its attachments (unpacking TNEF parts), trims oversized bodies and sends auto-responses.
 * Progress lines collect in one StringBuilder, which ImportFromEmail returns as its log.
 */
using System;
using System.IO;
using System.Text;
using EvbeDex.Common.Text;
using EvbeDex.Common.POP3Client;
using System.Web.Mail;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;
using System.Collections;
using EvbeDex.SmarterMail.Mime;
using Abderaware.Net.Mime;
using EvbeDex.Utility;
using System.Web;
using Abderaware.IO;
using Encoder = EvbeDex.Common.Text.Encoder;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	public class MailChecker
	{
		/// <summary>
		/// Static, so it serializes retrievals across every department and thread in the process.
		/// Only one download at a time uses the shared temp folder and the static NoBytesSleepTime
		/// setting.
		/// </summary>
		private static object locker = new object();

		/// <summary>
		/// Subjects longer than this are cut to MaxSubjectLength - 4 characters plus "...", and the
		/// full subject is moved into the body.
		/// </summary>
		public const int MaxSubjectLength = 1024;

		public MailChecker(){}

		/// <summary>
		/// Each entry ends with CRLF. A message that already ends in "\r\n" leaves a blank line in
		/// the returned log.
		/// </summary>
		private static void Log(StringBuilder sb, string message)
		{
			sb.AppendFormat("{0}\r\n",message);
		}

		/// <summary>
		/// Loads the department by id and delegates to the main overload. What an unknown id does
		/// depends on Department.Load.
		/// </summary>
		public static string ImportFromEmail(DuplicateEmailChecker dup, int departmentId, out int failures)
		{
			Department dept = new Department();
			dept.Load(departmentId);
			return ImportFromEmail(dup, dept, out failures);
		}

		/// <summary>
		/// Same as the main overload, but the failure count is discarded.
		/// </summary>
		public static string ImportFromEmail(DuplicateEmailChecker dup, Department dept)
		{
			int failures;
			return ImportFromEmail(dup, dept, out failures);
		}

		/// <summary>
		/// Returns the accumulated log text. failures counts only exceptions caught by the outer
		/// handler below. Errors inside the retrieval or inside the per-message handler are
		/// reported through ProblemHandler and do not raise it.
		/// </summary>
		public static string ImportFromEmail(DuplicateEmailChecker dup, Department dept, out int failures)
		{
			// Keys are lowercased, trimmed addresses and values are Agent objects. The message
			// handler uses this map to recognise mail sent from an agent's own forwarding address.
			// When two agents share an address, the later one overwrites the earlier one.
			Hashtable htForwarding = new Hashtable();
			try
			{
				foreach(Agent a in Agent.GetAll(false))
				{
					if(a.ForwardingEnabled)
					{
						// add if adress is not invalid
						if(a.ForwardingAddress.Trim().Length >= 5)
							htForwarding[a.ForwardingAddress.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture)] = a;

						string[] itmp = a.ForwardingAddress.Split(',',';');
						foreach(string s in itmp)
						{
							// add if address is not invalid
							if(s.Trim().Length >= 5)
								htForwarding[s.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim()] = a;
						}

						// Addresses in the agent's ForwardingReplies setting also map to the same
						// agent, so replies sent from them are treated as that agent's replies.
						itmp = AgentSetting.GetSetting(a.AgentID,AgentSetting.AgentSettingKeys.ForwardingReplies).Split(',',';');
						foreach(string s in itmp)
						{
							// add if address is not invalid
							if(s.Trim().Length >= 5)
								htForwarding[s.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim()] = a;
						}
					}// if(a.ForwardingEnabled)
				}// foreach(Agent a in Agent.GetAll())

			}// try
			catch(Exception ex)
			{
				// A failure is reported, but the import goes on with whatever entries were added.
				// Mail from addresses left out of the map is later handled as a customer reply.
				ProblemHandler.ReportProblem(ex,"Failed to initialize forwarding hashtable for " + dept.DepartmentName,true,false);
			}

			// Assigned before the eligibility checks, so every early return below leaves the out
			// parameter set to 0.
			failures = 0;
			StringBuilder sb = new StringBuilder();
			string assignedTicketNumber = string.Empty;
			try
			{
				// The checks run in this order, and the first one that matches returns a one-line
				// log without contacting the mail server.
				if(dept.IsDeleted)
				{
					Log(sb,"Skipping " + dept.DepartmentName + " (this dept has been deleted)");
					return sb.ToString();
				}

				// Compared against a placeholder default address, case-insensitively and after
				// trimming.
				if(dept.EmailAddress.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim() == "youraddress@yourdomain.com")
				{
					Log(sb,"Skipping " + dept.DepartmentName + " (still set to the default email address)");
					return sb.ToString();
				}

				if(!dept.VisibleToCustomers)
				{
					Log(sb,"Skipping " + dept.DepartmentName + " (not visible to customers)");
					return sb.ToString();
				}

				if(dept.EmailAddress == null || dept.EmailAddress.Trim().Length == 0)
				{
					Log(sb, "No email addresses for " + dept.DepartmentName);
					return sb.ToString();
				}

				// Zero means no front-line group. New tickets are assigned to this group, so
				// import stops without one.
				if(dept.FrontLineGroupID == 0)
				{
					Log(sb, "No front line group for " + dept.DepartmentName);
					return sb.ToString();
				}

				Hashtable keepmails = new Hashtable();
				lock(locker)
				{
					// The POP3 client writes downloaded messages into this folder, and the handler
					// reads each one back through args.Filename.
					string path = WebPath.PhysicalAppPath + "Config/Temp/";
					// this shortens the time between very small fetches - reduces thread overhead
					EvbeDex.Common.POP3Client.ClientConnectionSync.NoBytesSleepTime = 1;
					// Plain POP3 on fixed port 110, using the department's stored server, user
					// name and password. APOP is turned off.
					POP3ClientAccountSettings accountSettings = new POP3ClientAccountSettings(dept.EmailServer, 110, dept.EmailUserName, dept.EmailPassword);
					// This option governs removal of messages from the server. The handler itself
					// only deletes the local temp file.
					accountSettings.deleteOption = POP3ClientAccountSettings.DeleteOptions.DeleteAllAfterMessagesRead;
					accountSettings.useAPOP = false;
					POP3Client pop = new POP3Client(accountSettings, path);

					// The handler is static, so per-run state travels in this object. The handler
					// casts args.userdata back to PopUserData.
					PopUserData popUserData = new PopUserData();
					popUserData.assignedTicketNumber = "";
					popUserData.dept = dept;
					popUserData.htForwarding = htForwarding;
					popUserData.sb = sb;
					popUserData.dup = dup;

					pop.UserData = popUserData;

					// The handler must be attached before DoPOPRetrieval, or downloaded messages
					// would raise no import.
					pop.messageReceivedEvent += new MessageReceivedDelegate(pop_messageReceivedEvent);
					try
					{
						pop.DoPOPRetrieval();

					}
					catch(Exception ex)
					{
						// Retrieval errors are reported but do not increment failures. Messages
						// already handled stay imported.
						ProblemHandler.ReportProblem(ex, "Could not download messages", true,false);
					}
				}// lock
			}
			catch(Exception ex)
			{
				// Reached only for exceptions outside the retrieval call, such as a failed
				// eligibility check or a failed client setup.
				failures++;
				Log(sb,"UNHANDLED EXCEPTION:\r\n" + ex.ToString());

				// delete the ticket if this was the only email we handled
				if(assignedTicketNumber.Length > 0)
				{
					try { DeletionHelper.DeleteTicket(assignedTicketNumber, 0, true, true); }
					catch {}
				}
			}

			return sb.ToString();
		}

		private static bool AllowAutoResponding(string emailAddress)
		{
			string[] addressesToIgnore = EmailRestriction.RestrictionList(EmailRestriction.Restriction.DisableAutoResponse);
			foreach (string item in addressesToIgnore)
			{
				if (StringUtilities.GlobalToLower(emailAddress).IndexOf(StringUtilities.GlobalToLower(item)) >= 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True only when the content-type primary value is "application/ms-tnef", in any case. A
		/// null field or null value gives false.
		/// </summary>
		public static bool IsWinmailDatFile(MimeHeaderField contentType)
		{
			if(contentType != null && (contentType.PrimaryValue != null && contentType.PrimaryValue.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "application/ms-tnef"))
				return true;

			return false;
		}

		/// <summary>
		/// One instance per ImportFromEmail run, shared by every message that run delivers.
		/// assignedTicketNumber is overwritten each time a new ticket is created.
		/// </summary>
		public class PopUserData
		{
			public Department dept;
			public StringBuilder sb;
			public string assignedTicketNumber;
			public Hashtable htForwarding;
			public DuplicateEmailChecker dup;
		}

		/// <summary>
		/// Handles one downloaded message file. Any exception is reported and the temp file is left
		/// in place. The file is deleted only after a full import, or after a rejection that sends
		/// an auto-response.
		/// </summary>
		public static void pop_messageReceivedEvent(object sender, MessageReceivedEventArgs args)
		{
			PopUserData data = (PopUserData)args.userdata;
			ArrayList parts = new ArrayList();
			StringBuilder htmlBody = new StringBuilder();
			StringBuilder textBody = new StringBuilder();

			Message mimeMessage = null;
			try
			{
				// read the message from the file
				FileStream fs = new FileStream(args.Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				BinaryReader reader = new BinaryReader(fs);
				// The whole file is read into memory. The same bytes are parsed as MIME and later
				// stored as the raw message.
				byte[] data2 = reader.ReadBytes((int)fs.Length);
				fs.Close();

				mimeMessage = Message.ReadFromBytes(data2);
				// Fills the plain-text body, the HTML body and the list of remaining parts, which
				// are saved as attachments further down.
				mimeMessage.ProcessPartsRecursive(textBody, htmlBody, parts);
				string bodyText = textBody.ToString();

				// The receive time is the local import time, not the message's Date header. It is
				// also used for the new ticket's open date and generated number.
				DateTime date = DateTime.Now;

				Reply reply = new Reply();

				int newTicketAgentId = 0;
				// NUL characters become spaces in every text field stored from the message.
				reply.BodyText = bodyText.Replace('\0',' ');
				reply.BodyHtml = htmlBody.ToString().Replace('\0',' ');
				reply.ReceiveTime = date;
				reply.Subject = Encoder.DecodeHeaderString(mimeMessage.Subject).Replace('\0',' ');
				// The ticket number is parsed before any trimming, so a number near the end of a
				// long subject is still found.
				reply.TicketNumber = Ticket.ParseOutTicketNumber(reply.Subject);

				// Check that the subject contains the character limit imposed by the schema. Strip it if so.
				if (reply.Subject.Length > MaxSubjectLength)
				{
					// With a 1500-character subject, the body gets a note followed by the full
					// subject. The subject becomes its first 1020 characters plus "...", 1023
					// characters in all.
					reply.BodyText = string.Format("NOTE: The subject of this message was trimmed because of excessive length.\r\nHere is the full subject:\r\n{0}\r\n\r\n{1}", reply.Subject, reply.BodyText);
					reply.Subject = reply.Subject.Substring(0, MaxSubjectLength - 4) + "...";
				}

				reply.FromCustomer = true;
				string fromAddress = "";
				// Reply-To is preferred as the sender. A decode failure is ignored, and an empty
				// or invalid result falls back to the From header.
				try
				{
					fromAddress = Encoder.DecodeHeaderString(mimeMessage.ReplyTo);
				}
				catch{}

				if(fromAddress == null || fromAddress.Length == 0 || !EmailParser.IsValidEmail(fromAddress))
					fromAddress = Encoder.DecodeHeaderString(mimeMessage.From);

				reply.FromAddress = fromAddress;

				// Stores the raw message decoded with Encoding.Default, limited by the
				// DB_MaxRawContentSizeKB setting.
				reply.SetFullMimeDecodedWithLimit(System.Text.Encoding.Default.GetString(data2), Global.Settings.DB_MaxRawContentSizeKB);
				reply.ToAddress = mimeMessage.To;
				reply.ToCustomer = false;
				bool notifyCustomerOfNewTicket = false;
				string newTicketHtmlBody = string.Empty;

				// New when no number was parsed or the parsed number fails VerifyTicketNumber. A
				// well-formed number that is not found still counts as new here.
				bool isNewTicket = (reply.TicketNumber == null ||!Ticket.VerifyTicketNumber(reply.TicketNumber));

				// When the department refuses new POP tickets, the message is not imported. The
				// auto-response and file deletion happen only if the body is not an auto-reply,
				// the sender has an '@' and the duplicate checker allows it. Otherwise the method
				// returns and the temp file stays.
				if(!data.dept.AllowNewPopTickets && isNewTicket)
				{
					if (!MailHelper.CheckIfShouldNotAutoRespond(reply.BodyText) && reply.FromAddress.IndexOf('@') != -1 && data.dup.Check(reply.FromAddress, mimeMessage.Subject.Length, reply.BodyText.Length + reply.BodyHtml.Length))
					{
						MailHelper.SendNoEmailSubmissionsAutoResponse(data.dept, reply.FromAddress, mimeMessage.Subject);
						Log(data.sb, "rejected new message without a ticket number with auto-response\r\n");
						File.Delete(args.Filename);
					}
					return;
				}
				// Assigned only in the existing-ticket branch. The new-ticket branch uses
				// agentID2.
				int agentID;
				if(isNewTicket)
				{
					Log(data.sb, "opening a new ticket");
					bool hasTicketNumberAssigned = true;
					// A missing or malformed number gets a freshly generated one, and the customer
					// is told about the new ticket. A well-formed but unknown number from the
					// subject is kept as the ticket number, and no new-ticket notice is sent. Only
					// in the generated case does the forward subject get a "[number]" prefix.
					if(reply.TicketNumber == null || reply.TicketNumber.Trim().Length == 0 || !Ticket.VerifyTicketNumberNoDBCheck(reply.TicketNumber))
					{
						reply.TicketNumber = Ticket.GenerateTicketNumber(date);
						hasTicketNumberAssigned = true;
						notifyCustomerOfNewTicket = true;
					}
					else
					{
						hasTicketNumberAssigned = false;
						notifyCustomerOfNewTicket = false;
					}
					reply.InitialFromCustomer = true;

					Ticket ticket = new Ticket();
					ticket.TicketNumber = reply.TicketNumber;

					ticket.Subject = reply.Subject;
					ticket.IsOpen = true;
					ticket.OpenDate = date;
					ticket.FromAddress = reply.FromAddress;
					// The ticket is saved and then reloaded by number before its TicketID is read
					// for statistics below.
					ticket.Save();

					data.assignedTicketNumber = ticket.TicketNumber;

					ticket.Load(ticket.TicketNumber);

					// attempt to assign this ticket to somebody
					int frontLine = data.dept.FrontLineGroupID;
					
					//assign the ticket to the first agent of that group
					Agent agent = AgentGroup.GetAvailableAgent(frontLine);
					// Zero means no agent was available, and the ticket goes to the front-line
					// group only.
					int agentID2 = 0;
					if(agent != null)
						agentID2 = agent.AgentID;

					MicroStats.Tick_NewTicketIn(frontLine, ticket.TicketID);
					MicroStats.Tick_EmailReceived(frontLine, ticket.TicketID);

					// if this is an agent and they have ForwardingEnabled, we need to forward the email to them
					if(agent != null && agent.ForwardingEnabled)
					{
						try
						{
							Log(data.sb, "Starting a forward to " + agent.ForwardingAddress);
							string forwardBody = "This is a new ticket from ";
							string forwardSubject;
							if (hasTicketNumberAssigned)
							{
								forwardSubject = string.Format("[{0}] {1}", reply.TicketNumber, reply.Subject);
							}
							else
							{
								forwardSubject = string.Format("{1}", reply.TicketNumber, reply.Subject);
							}
							MailFormat format;
							// HTML is preferred whenever it has content. Either body gets a suffix
							// carrying the ticket number, which is stripped again when the agent
							// replies through a forwarding address.
							if(reply.BodyHtml.Trim().Length > 0)
							{
								forwardBody = reply.BodyHtml;
								format = MailFormat.Html;

								forwardBody = MailHelper.AppendForwardSuffixToHtmlBody(forwardBody, reply.TicketNumber);
							}
							else
							{
								forwardBody = reply.BodyText;
								format = MailFormat.Text;
								forwardBody = MailHelper.AppendForwardSuffixToTextBody(forwardBody, reply.TicketNumber);								
							}
							forwardBody = forwardBody.Replace('\0',' ');
							forwardSubject = forwardSubject.Replace('\0',' ');

							// Sent from the department with the customer's address appended to the
							// subject. A failure is reported, and the ticket is still assigned
							// below.
							MailHelper.SendDepartmentMail(data.dept, agent.ForwardingAddress, string.Empty,string.Empty,forwardSubject + " from (" + reply.FromAddress + ")",forwardBody, format);
							TicketLog.AddEntry(reply.TicketNumber, "forward sent", "Send forward to " + HttpUtility.HtmlEncode(agent.ForwardingAddress));
							Log(data.sb, "Finished forward to " + agent.ForwardingAddress);
						}
						catch(Exception ex)
						{
							ProblemHandler.ReportProblem(ex,"Failed to forward a ticket to an agent's external mail account",true,true);
						}
					}

					// Both BoolOption arguments are Leave.
					Ticket.AssignTicket(reply.TicketNumber,agentID2,frontLine, Ticket.BoolOption.Leave, Ticket.BoolOption.Leave);
					if(agentID2 == 0)
						Log(data.sb,"assigning the ticket to group: " + AgentGroup.Get(frontLine).GroupName);
					else
						Log(data.sb,"assigning the ticket to agent: " + Agent.Get(agentID2).UserName);

					// Reloaded because AssignTicket changed the stored ticket. Saving the older
					// in-memory copy would write stale assignment fields back.
					ticket.Load(ticket.TicketNumber);
					ticket.OriginalGroupID = frontLine;
					
					ticket.Save();
					newTicketAgentId = agentID2;
				}
				else
				{
					// An unknown number throws here. The outer catch reports it, and the temp file
					// is kept.
					Ticket ticket = Ticket.Get(reply.TicketNumber);
					if(ticket == null)
						throw new Exception("Null ticket: " + reply.TicketNumber);

					//check to see if the agent is being used to forward to a customer or if it's being sent to customer by the agent
					string from = string.Empty;
					try
					{
						// Uses the bare From address, not Reply-To, lowercased and trimmed to
						// match the keys in htForwarding. A parse failure leaves it empty, so the
						// message is treated as a customer reply.
						from = MailHelper.GetEmailAddress(Encoder.DecodeHeaderString(mimeMessage.From)).ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
					}
					catch{}

					// The sender is one of an agent's forwarding or reply addresses, so the
					// message is the agent's answer and is relayed to the customer.
					if(from.Length > 0 && data.htForwarding[from] != null)
					{
						// when an agent replies through one of their forwarding addresses, we send the message on to the customer
						// and note that we sent it in the ticket log
						try
						{
							Log(data.sb, "Starting a forward from an agent to a customer");
							string subject = string.Format("[{0}] {1}", ticket.TicketNumber, ticket.Subject);
							Agent forwardFromAgent = ((Agent)data.htForwarding[from]);

							// If the ticket is no longer assigned to the agent they are replying to
							if(ticket.AgentID != forwardFromAgent.AgentID)
							{
								Log(data.sb, "Skipped forwarding. (The ticket no longer belongs to the replying agent)");
								MailHelper.SendDepartmentMail(data.dept,from,string.Empty,string.Empty,subject,"Failed to send your response to " + ticket.FromAddress + " because the ticket is no longer assigned to you.", MailFormat.Text);
							}
							else
							{
								// Removes the ticket suffix that forwarding added, so the customer
								// does not receive it.
								reply.BodyHtml = MailHelper.StripForwardSuffixLinkFromHtml(reply.BodyHtml);
								reply.BodyText = MailHelper.StripForwardSuffixLinkFromPlainText(reply.BodyText);

								// Flips the direction so the stored reply reads as from the agent
								// to the customer.
								reply.FromCustomer = false;
								reply.ToCustomer = true;

								string body;
								MailFormat format;
								if(reply.BodyHtml.Trim().Length > 0)
								{
									body = reply.BodyHtml;
									format = MailFormat.Html;
								}
								else
								{
									body = reply.BodyText;
									format = MailFormat.Text;
								}
								// The agent's monitor address is blind-copied when monitoring is
								// enabled. Errors reading those settings leave bcc empty.
								string bcc = string.Empty;
								try
								{
									if(forwardFromAgent.MonitorEnabled)
									{
										bcc = forwardFromAgent.MonitorEmailAddress;
									}
								}
								catch{}

								// Don't send a copy to other departments
								Department[] depts = Department.GetAll(false);
								bool itIsADepartment = false;
								foreach(Department d in depts)
								{
									// Compares each department address, lowercased and trimmed,
									// with the ticket's stored FromAddress. A ticket opened from
									// another department's address gets no email, but it is still
									// set to waiting and logged.
									if(d.EmailAddress.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim() == ticket.FromAddress)
										itIsADepartment = true;
								}

								if(!itIsADepartment)
								{
									MailHelper.SendDepartmentMail(data.dept,ticket.FromAddress,string.Empty,bcc,subject,body, format);
									Ticket.SetToWaitNow(ticket.TicketNumber, true);
									TicketLog.AddEntry(reply.TicketNumber, "agent forward", "Received and forwarded a message from " + from);
								}
								else
								{
									Ticket.SetToWaitNow(ticket.TicketNumber, true);
									TicketLog.AddEntry(reply.TicketNumber, "agent forward", "Received a message from " + from + " and skipped forwarding because recipient is internal to SmarterTicket");
								}

								Log(data.sb, "Finished forwarding from an agent to a customer");

								// The stored reply is attributed to the ticket's assigned agent.
								newTicketAgentId = ticket.AgentID;
							}
						}
						catch(Exception ex)
						{
							ProblemHandler.ReportProblem(ex,"Failed to send a ticket to a customer from an agent's forwarding account",true,true);
						}
					}//if(from.Length > 0 && data.htForwarding[from] != null)
					else
					{
						// if this value doesn't match exactly, then add an internal note
						if(Encoder.DecodeHeaderString(mimeMessage.From).ToLower(System.Globalization.CultureInfo.InvariantCulture) != reply.FromAddress.ToLower(System.Globalization.CultureInfo.InvariantCulture))
							TicketLog.AddEntry(ticket.TicketNumber, "email in", "Received a reply from " + Encoder.DecodeHeaderString(mimeMessage.From) + " (reply to " + reply.FromAddress + ")");
						else
							TicketLog.AddEntry(ticket.TicketNumber, "email in", "Received a reply from " + Encoder.DecodeHeaderString(mimeMessage.From));


						// Stays null if the agent record cannot be loaded, which forces
						// reassignment when the agent is still linked to the group.
						Agent oldAgent = null;
						try
						{
							oldAgent = Agent.Get(ticket.AgentID);
						}
						catch
						{
							// Swallow this. If the agent is gone, then don't worry about them anyway
						}

						Agent assignedAgent = null;
						GroupAgentRelation gar = null;
						
						// figure out if they are an agent in this group
						// the ticket will always have a group id, because any new incoming mail will go through the
						// new ticket process and get a groupID setting
						try
						{
							gar = GroupAgentRelation.Get(ticket.AgentID, ticket.GroupID);
						}
						catch
						{
							// If we couldn't find the relation (they are no longer part of the group)
							// just leave it the same
						}

						// The condition groups as oldAgent == null || (!IsActive && !IsPinned). An
						// active agent keeps the ticket. An inactive agent keeps it only when it
						// is pinned. A missing agent loses it even when it is pinned. When
						// reassigned, agentID falls to 0 if nobody is available.
						if(gar != null)// If they are still a member of the group the ticket is assigned to
						{
							// reassign if the agent is gone, or inactive in this group and the ticket is not pinned
							if(oldAgent == null || !GroupAgentRelation.Get(ticket.AgentID, ticket.GroupID).IsActive && !ticket.IsPinned)
							{
								assignedAgent = AgentGroup.GetAvailableAgent(ticket.GroupID);
								if(assignedAgent == null)
									agentID = 0;
								else
									agentID = assignedAgent.AgentID;
							}
							else
							{
								agentID = ticket.AgentID;
							}
						}
						else
						{
							// not an agent in this group, lets assign it to somebody
							int groupId = data.dept.FrontLineGroupID;

							// check to see if the ticket's current group still exists
							if(!AgentGroup.Get(ticket.GroupID).IsDeleted)
								groupId = ticket.GroupID;

							ticket.GroupID = groupId;

							Agent availableAgent = AgentGroup.GetAvailableAgent(groupId);
							if(availableAgent != null)
								agentID = availableAgent.AgentID;
							else
								agentID = 0;

						}

						// The statistics use the group that may have just been changed.
						MicroStats.Tick_ExistingTicketIn(ticket.GroupID, ticket.TicketID);
						MicroStats.Tick_EmailReceived(ticket.GroupID, ticket.TicketID);
						MicroStats.CatchUp_EmailReceived(ticket.GroupID, agentID, ticket.TicketID);

						// if an agent's forwarding mail is enabled, then forward the mail
						// with the changes above, we cannot do this right in the beginning like we do w/ new tickets
						if(oldAgent != null && assignedAgent == null && agentID == oldAgent.AgentID)
							assignedAgent = oldAgent;
						else if(assignedAgent == null && agentID > 0)
							assignedAgent = Agent.Get(agentID);
						
						if(assignedAgent != null && assignedAgent.ForwardingEnabled)
						{
							Log(data.sb, "Starting a forward for a preexisting ticket to " + assignedAgent.ForwardingAddress);
							string forwardBody = "This is a ticket reply from ";
							string forwardSubject = reply.Subject;

							// only do this if there is not already a ticket number in the subject
							if(reply.Subject.IndexOf("[" + reply.TicketNumber + "]") == -1)
								forwardSubject = string.Format("[{0}] {1}", reply.TicketNumber, reply.Subject);

							forwardSubject = string.Format("{0} (from {1})", forwardSubject, reply.FromAddress);

							MailFormat format;
							if(reply.BodyHtml.Trim().Length > 0)
							{
								forwardBody = reply.BodyHtml;
								format = MailFormat.Html;

								forwardBody = MailHelper.AppendForwardSuffixToHtmlBody(forwardBody, reply.TicketNumber);
							}
							else
							{
								forwardBody = reply.BodyText;
								format = MailFormat.Text;
							}
							MailHelper.SendDepartmentMail(data.dept, assignedAgent.ForwardingAddress, string.Empty, string.Empty, forwardSubject, forwardBody, format);
							TicketLog.AddEntry(reply.TicketNumber, "forward sent", "Send forward to " + HttpUtility.HtmlEncode(assignedAgent.ForwardingAddress));
							Log(data.sb, "Finished forwarding for a preexisting ticket to " + assignedAgent.ForwardingAddress);
						}//if(assignedAgent != null && assignedAgent.ForwardingEnabled)

						// Reassigns only when the agent changed. The reopen always runs, because a
						// customer reply reopens the ticket.
						if(agentID != ticket.AgentID)
						{
							Ticket.AssignTicket(ticket.TicketNumber, agentID, ticket.GroupID, Ticket.BoolOption.Leave, Ticket.BoolOption.Leave);
						}
						Ticket.OpenTicketNow(ticket.TicketNumber);

						// if we are forwarded to an agent, edit the reply info so that the agent email is saved as our sender
						if(assignedAgent != null)
							newTicketAgentId = assignedAgent.AgentID;
					}
				}

				// Saved only after ticket handling, so AgentID is final. The ReplyID it produces
				// links the attachments saved next.
				reply.AgentID = newTicketAgentId;
				reply.Save();

				// download attachments
				int count = 1;
				foreach(MessageBase part in parts)
				{
					string headersText = part.HeadersText;
					// Headers are parsed with text/plain as the default content type.
					MimeHeader headers = new MimeHeader(ref headersText,"text","plain");
					string fileName = string.Empty;
					string transferEncoding = string.Empty;

					string charset = string.Empty;
					string ContentIDValue = string.Empty;

					MimeHeaderField contentTypeTmp = headers["content-type"];
					MimeHeaderField transferEncodingTmp = headers["content-transfer-encoding"];
					MimeHeaderField contentDispositionTmp = headers["content-disposition"];
					MimeHeaderField contentIdTmp = headers["content-id"];

					if(contentTypeTmp != null)
					{
						charset = contentTypeTmp["charset"];
					}
					if(transferEncodingTmp != null)
					{
						transferEncoding = transferEncodingTmp.PrimaryValue;
					}
					if(contentDispositionTmp != null)
					{
						fileName = contentDispositionTmp["filename"];
					}

					// Falls back to the content-type "name" parameter when there is no disposition
					// filename.
					if(fileName == null || fileName.Trim().Length == 0)
					{
						fileName = contentTypeTmp["name"];
					}

					// RFC2392 - Content-ID is a unique identifier for content spanning multiple parts (typically images)
					if(contentIdTmp != null)
					{
						// Surrounding angle brackets are removed, so "<img1@x>" becomes "img1@x".
						// The value "<>" is left as is.
						ContentIDValue = ((RFC2822HeaderField)contentIdTmp).Value.Trim();
						if(ContentIDValue.StartsWith("<") && ContentIDValue.EndsWith(">") && ContentIDValue.Length > 2)
							ContentIDValue = ContentIDValue.Substring(1,ContentIDValue.Length-2);
					}

				
					if(fileName == null || fileName.Trim().Length == 0)
					{
						fileName = string.Format("Attachment {0}", count++);
					}
					else
					{
						// Named parts have any encoded-word header encoding decoded. Generated
						// names need no decoding.
						fileName = Encoder.DecodeHeaderString(fileName);
					}

					if(IsWinmailDatFile(contentTypeTmp))
						SaveTnefAttachments(charset, ContentIDValue, fileName, part, reply, transferEncoding);
					else
						SaveAttachment(charset, ContentIDValue, fileName, part, reply, transferEncoding);
				}

				// make sure text contents isn't greater than a certain value
				int maxSize = 76800;
				if(reply.BodyText.Length > maxSize || reply.BodyHtml.Length > maxSize)
				{
					string fileName = "OriginalMessage.eml";

					if(reply.BodyText.Length > maxSize)
						reply.BodyText = string.Format("{0}...\r\n\r\nTHIS MESSAGE HAS BEEN TRIMMED DUE TO EXCESSIVE LENGTH.\r\nThe original message has been saved as an attachment called '{1}'", reply.BodyText.Substring(0,maxSize-3), fileName);

					if(reply.BodyHtml.Length > maxSize)
						reply.BodyHtml = string.Format("<html><body>\r\nTHIS MESSAGE HAS BEEN HIDDEN DUE TO EXCESSIVE LENGTH.<br>\r\nThe original message has been saved as an attachment called '{0}'\r\n</body></html>", fileName);

					reply.AgentID = newTicketAgentId;
					reply.Save();

					// Save the full email as an attachment
					Attachment att = new Attachment();
					att.RenderFileNamePrefix();
					att.FileName = fileName;
					att.ReplyID = reply.ReplyID;
					att.Save();

					string path = AttachmentStore.GetFullAttachmentPath(att);

					// write the complete mime message to the file
					try
					{
						// A write failure is ignored. The attachment record then exists without
						// its file.
						mimeMessage.WriteToFile(path);
					}
					catch
					{
					}
				}

				// handle autoresponding (new tickets only)
				if (AllowAutoResponding(reply.FromAddress))
				{
					if (notifyCustomerOfNewTicket && !data.dept.DontAutorespond)
					{
						if (MailHelper.CheckIfShouldNotAutoRespond(reply.BodyText))
						{
							Log(data.sb, string.Format("Skipped autoresponse (RecipientNotFound message from {0})", reply.FromAddress));
						}
						else if(reply.FromAddress.IndexOf('@') == -1)
						{
							Log(data.sb, string.Format("Skipped autoresponse (invalid address: {0})", reply.FromAddress));
						}
						else if (data.dup.Check(reply.FromAddress, mimeMessage.Subject.Length, reply.BodyText.Length + reply.BodyHtml.Length))
						{
							int responses = 0;
							MailHelper.SendAutoResponse(data.dept, reply.TicketNumber, reply.FromAddress, mimeMessage.Subject, data.sb, ref responses);
						}
					}
				}

				// The temp file is deleted last. An exception at any earlier step leaves it for a
				// later pass.
				Log(data.sb, "saved in db and deleted message from mailbox\r\n");
				File.Delete(args.Filename);
			}
			catch(Exception ex)
			{
				ProblemHandler.ReportProblem(ex, "Could not import downloaded message " + args.Filename, true, true);
			}
		}

		/// <summary>
		/// Decodes a winmail.dat part and saves each embedded file as its own attachment, sharing
		/// the part's Content-ID. The name argument is not used, because each file's own name is
		/// cleaned and used instead. A failure on one embedded file is ignored and the rest
		/// continue. A FormatException from decoding or parsing is swallowed without a report.
		/// </summary>
		private static void SaveTnefAttachments(string charset, string CID, string filename, MessageBase part, Reply reply, string transferEncoding)
		{
			try
			{
				byte[] decodedAttachment = DecodeAttachment(charset, part, transferEncoding);

				EvbeDex.Common.TNEF.TnefFile tnefData = EvbeDex.Common.TNEF.TnefFile.ParseFromWinmailData(decodedAttachment);

				foreach(EvbeDex.Common.TNEF.TnefAttachment tAtt in tnefData.Attachments)
				{
					FileStream fs = null;
					try
					{
						string suggestedFileName = FixFilename(tAtt.FileName);

						Attachment a = new Attachment();
						a.RenderFileNamePrefix();
						a.FileName = suggestedFileName;
						a.ReplyID = reply.ReplyID;
						a.ContentID = CID;
						a.Save();
						string path = AttachmentStore.GetFullAttachmentPath(a);

						fs = new FileStream(path, FileMode.Create);
						if(tAtt.Data != null && tAtt.Data.Length > 0)
							fs.Write(tAtt.Data,0,tAtt.Data.Length);
					}
					catch
					{
					}
					finally
					{
						if(fs != null)
							fs.Close();
					}
				}
			}
			catch(FormatException)
			{
			}
			catch(Exception ex)
			{
				ProblemHandler.ReportProblem(ex, "Failed to save an attachment",true,true);
			}
		}

		/// <summary>
		/// Base64 bodies are decoded. Other non-quoted-printable bodies are turned back into bytes
		/// with the part's charset, or with Encoding.Default when the charset is missing or
		/// unknown.
		/// </summary>
		private static byte[] DecodeAttachment(string charset, MessageBase part, string transferEncoding)
		{
			byte[] data = null;
			if(transferEncoding.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("quoted-printable") > -1)
			{
			}
			else if(transferEncoding.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("base64") > -1)
			{
				data = Convert.FromBase64String(part.Body);
			}
			else
			{
				Encoding encoding = Encoding.Default;
				try
				{
					encoding = Encoding.GetEncoding(charset);
				}
				catch
				{
				}
				data = encoding.GetBytes(part.Body);
			}
			return data;
		}

		/// <summary>
		/// Replaces characters that Windows does not allow in file names with '_' and caps the
		/// length. A 250-character name ending ".pdf" keeps its first 195 characters plus ".pdf",
		/// 199 in all. A long name without an extension is cut to 199 characters.
		/// </summary>
		private static string FixFilename(string filename)
		{
			filename = filename.Replace('\\','_')
				.Replace('/','_')
				.Replace(':','_')
				.Replace('*','_')
				.Replace('?','_')
				.Replace('"','_')
				.Replace('<','_')
				.Replace('>','_')
				.Replace('|','_');

			int maxLength = 200;
			if(filename.Length > maxLength)
			{
				string filenameExtension = Path.GetExtension(filename);
				if (filenameExtension.Length > 0 && filenameExtension.Length < maxLength)
				{
					filename = filename.Substring(0, maxLength - (filenameExtension.Length + 1)) + filenameExtension;
				}
				else
				{
					filename = filename.Substring(0, maxLength - 1);
				}
			}
			return filename;
		}

		/// <summary>
		/// The attachment record is saved first, because its storage path comes from the saved
		/// record. The body is then decoded into that file according to its transfer encoding. A
		/// FormatException, such as invalid base64, is swallowed, and an empty file stays behind.
		/// </summary>
		private static void SaveAttachment(string charset, string CID, string filename, MessageBase part, Reply reply, string transferEncoding)
		{
			filename = FixFilename(filename);

			Attachment a = new Attachment();
			a.RenderFileNamePrefix();
			a.FileName = filename;
			a.ReplyID = reply.ReplyID;
			a.ContentID = CID;
			a.Save();
			string path = AttachmentStore.GetFullAttachmentPath(a);

			FileStream fs = null;
			try
			{
				fs = new FileStream(path, FileMode.Create);
				// Encodings are matched case-insensitively by substring, with quoted-printable
				// checked first. The quoted-printable decoder is streamed in 8 KB chunks.
				if(transferEncoding.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("quoted-printable") > -1)
				{
					QuotedPrintableDecoder decoder = new QuotedPrintableDecoder(part.Body);
					decoder.Seek(0, SeekOrigin.Begin);
					byte[] buffer = new byte[8192];
					int read = 0;
					while((read = decoder.Read(buffer, 0, buffer.Length)) > 0)
					{
						fs.Write(buffer, 0, read);
					}
				}
				else if(transferEncoding.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("base64") > -1)
				{
					byte[] data = Convert.FromBase64String(part.Body);
					fs.Write(data,0,data.Length);
				}
				else
				{
					Encoding encoding = Encoding.Default;
					try
					{
						encoding = Encoding.GetEncoding(charset);
					}
					catch
					{
					}
					byte[] data = encoding.GetBytes(part.Body);
					fs.Write(data,0,data.Length);
				}
			}
			catch(FormatException)
			{
			}
			catch(Exception ex)
			{
				ProblemHandler.ReportProblem(ex, "Failed to save an attachment",true,true);
			}
			finally
			{
				if(fs != null)
					fs.Close();
			}
		}
	}
}
