/*
 * Exercises the agent pages over HTTP as the admin and as an agent from the AgentSite fixture.
 * Each test makes its own tickets through site.CreateTicket, drives the pages with Get, Click,
 * PostBack and PostBackWithFile, then checks the stored rows with Db or through AgentSite helpers.
 * Names carry the fixture's run string, so tickets and records from other runs do not match. Tests
 * that change shared settings (SMTP authentication, font settings, rows per page) set them back at
 * the end. The fixture is shared by the class, while the admin session is made again for every
 * test.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Agent.Tests
{
	/// <summary>
	/// The agent pages (/Agent/, SystemAdmin/frmAddEditAgent, SystemAdmin/frmPredefinedResponse(s))
	/// as the primary admin and an agent created for the run use them, over HTTP against the
	/// started app (scripts/start.sh).
	/// </summary>
	public class AgentPagesTests : IClassFixture<AgentSite>
	{
		/// <summary>
		/// One AgentSite instance is shared by every test in the class through xUnit's
		/// IClassFixture. It supplies the run string, the agent's id and name, and the ticket and
		/// mail helpers.
		/// </summary>
		private readonly AgentSite site;
		private readonly WebSession admin;

		/// <summary>
		/// xUnit builds a new instance of this class for each test, so this constructor, and the
		/// admin sign-in after it, runs before every test.
		/// </summary>
		public AgentPagesTests(AgentSite site)
		{
			this.site = site;
			// Signed in anew for each test: a rebuild of the app ends the sessions.
			admin = AppSetup.Admin();
		}

		/// <summary>
		/// For example, with run "r1", Name("list-a") gives "agent-r1-list-a". Searches for
		/// Name("list") therefore match both list tickets.
		/// </summary>
		private string Name(string what)
		{
			return "agent-" + site.Run + "-" + what;
		}

		/// <summary>
		/// Pairs alternate key then value, as Form("a", "1", "b", "2"). A trailing key with no
		/// value is dropped, and a repeated key keeps its last value.
		/// </summary>
		private static Dictionary<string, string> Form(params string[] pairs)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
				d[pairs[i]] = pairs[i + 1];
			return d;
		}

		/// <summary>
		/// Ticks the row checkbox of each ticket in the list currently in s.Html, then posts the
		/// bulk menu with item as the event argument. The list page must already be loaded.
		/// </summary>
		private void BulkAction(WebSession s, string item, params string[] tickets)
		{
			Dictionary<string, string> rows = new Dictionary<string, string>();
			foreach (string t in tickets)
				rows[AgentSite.RowCheckBox(s.Html, t)] = "on";
			s.PostBack(rows, "MultiTicketActionsMenuControl$PulldownMenu", item);
		}

		[Fact]
		public void TicketLists_RowAndBulkActions()
		{
			string a = site.CreateTicket(admin, Name("list-a"));
			string b = site.CreateTicket(admin, Name("list-b"));
			// Both tickets' subjects start with Name("list"), so one search lists them together
			// for the bulk actions.
			AgentSite.Find(admin, Name("list"));
			Assert.Contains(Name("list-a"), admin.Html);
			Assert.Contains(Name("list-b"), admin.Html);

			// Posting the bulk menu with no rows ticked gives a message and no change.
			admin.PostBack(null, "MultiTicketActionsMenuControl$PulldownMenu", "MultiTicketActionMarkWaiting");
			Assert.Contains("Please select at least one ticket.", admin.Html);

			BulkAction(admin, "MultiTicketActionMarkWaiting", a, b);
			Assert.Equal(200, admin.Status);
			Assert.True(Convert.ToBoolean(AgentSite.TicketField(a, "WaitingOnCustomer")));
			Assert.True(Convert.ToBoolean(AgentSite.TicketField(b, "WaitingOnCustomer")));
			BulkAction(admin, "MultiTicketActionMarkActive", a, b);
			Assert.False(Convert.ToBoolean(AgentSite.TicketField(a, "WaitingOnCustomer")));

			// The row actions are plain query strings. p75 sets PriorityLevel to 75,
			// setwaitingtrue sets WaitingOnCustomer, and close clears IsOpen.
			admin.Get("Agent/frmTickets.aspx?mode=allopen&ticketnum=" + a + "&action=p75");
			Assert.Equal(75, Convert.ToInt32(AgentSite.TicketField(a, "PriorityLevel")));
			admin.Get("Agent/frmTickets.aspx?mode=allwaiting&ticketnum=" + a + "&action=setwaitingtrue");
			Assert.True(Convert.ToBoolean(AgentSite.TicketField(a, "WaitingOnCustomer")));
			admin.Get("Agent/frmTickets.aspx?mode=allopen&ticketnum=" + a + "&action=close");
			Assert.False(Convert.ToBoolean(AgentSite.TicketField(a, "IsOpen")));

			// The agent takes the other ticket over from its view and finds it among his own.
			WebSession agent = site.AgentSession();
			agent.Get("Agent/frmViewTicket.aspx?ticketnum=" + b);
			// Taking ownership writes the agent's id into the ticket's AgentID; the list that
			// follows must then show the ticket.
			agent.Click("TakeOwnershipButton");
			Assert.Equal(site.AgentId, Convert.ToInt32(AgentSite.TicketField(b, "AgentID")));
			agent.Get("Agent/frmTickets.aspx");
			Assert.Contains("Ticket='" + b + "'", agent.Html);

			// The bulk delete asks for confirmation first, and DeleteTicketOK completes it by
			// setting DeletedDate.
			BulkAction(agent, "MultiTicketActionDelete", b);
			agent.Click("DeleteTicketOK");
			Assert.NotNull(AgentSite.TicketField(b, "DeletedDate"));
			Assert.DoesNotContain("Ticket='" + b + "'", agent.Html);
		}

		[Fact]
		public void ViewTicket_BodyRawTextAndAttachment()
		{
			string a = site.CreateTicket(admin, Name("view-a"), "first message of view-a");
			string b = site.CreateTicket(admin, Name("view-b"), "message of view-b");
			// An attachment sent with a reply from the reply page.
			admin.Get("Agent/frmTicketReply.aspx?ticketnum=" + a);
			// The upload is a postback from the reply page. The file name then shows on the page
			// and goes out with the reply sent next.
			admin.PostBackWithFile(Form("__EVENTTARGET", "UploadButton"), "fiUpload", "view-note.txt", Encoding.ASCII.GetBytes("attached " + site.Run));
			Assert.True(admin.Html.Contains("view-note.txt"), AgentSite.Text(admin.Html));
			admin.PostBack(Form("txtBody", "second message of view-a"), "SendMenuControl$PulldownMenu", "SendLeaveOpen");
			Assert.True(admin.Url.Contains("frmViewTicket.aspx"), AgentSite.Text(admin.Html));

			admin.Get("Agent/frmViewTicket.aspx?ticketnum=" + a);
			// At first only one message frame is shown. The full history button shows both the
			// first message and the reply.
			Assert.Equal(1, Regex.Matches(admin.Html, "<iframe").Count);
			admin.Click("btnShowFullHistory");
			Assert.True(2 == Regex.Matches(admin.Html, "<iframe").Count, admin.Status + admin.Url + AgentSite.Text(admin.Html));

			// The lowest ReplyID is the customer's first message and the highest is the reply with
			// the attachment.
			long first = Convert.ToInt64(Db.Scalar("select min(ReplyID) from smarterticket_reply where TicketNumber = @t", "@t", a));
			long second = Convert.ToInt64(Db.Scalar("select max(ReplyID) from smarterticket_reply where TicketNumber = @t", "@t", a));
			// The plain and raw views of the first message must both carry its text, and the plain
			// view also the customer's address.
			admin.Get("Agent/frmReadMail_Body.aspx?ticketnum=" + a + "&replyid=" + first + "&type=plain");
			Assert.Contains("first message of view-a", admin.Html);
			Assert.Contains(AgentSite.Customer, admin.Html);
			admin.Get("Agent/frmReadMail_Body.aspx?ticketnum=" + a + "&replyid=" + first + "&type=raw");
			Assert.Contains("first message of view-a", admin.Html);
			admin.Get("Agent/frmDynamicText.aspx?type=text&replyid=" + first);
			Assert.Contains("first message of view-a", admin.Html);
			// Not to someone who is not signed in and was shown no ticket page.
			Assert.DoesNotContain("first message of view-a", new WebSession().Get("Agent/frmDynamicText.aspx?type=text&replyid=" + first));
			// The reply is not shown under another ticket's number.
			admin.Get("Agent/frmReadMail_Body.aspx?ticketnum=" + b + "&replyid=" + first + "&type=plain");
			Assert.DoesNotContain("first message of view-a", admin.Html);

			admin.Get("Agent/frmReadMail_Body.aspx?ticketnum=" + a + "&replyid=" + second);
			// The attachment link is taken from the reply's page, since only its id is needed.
			string link = Regex.Match(admin.Html, @"frmAttachment\.aspx\?attid=\d+").Value;
			Assert.Contains("view-note.txt", admin.Html);
			string type;
			byte[] file = admin.GetBytes("Agent/" + link, out type);
			// The downloaded bytes must equal what was uploaded; the message shows the link and
			// content when they differ.
			Assert.True("attached " + site.Run == Encoding.ASCII.GetString(file), link + " " + Encoding.ASCII.GetString(file));
			// Without a session that was shown the message, the file is refused.
			byte[] refused = new WebSession().GetBytes("Agent/" + link, out type);
			Assert.DoesNotContain(site.Run, Encoding.ASCII.GetString(refused));
		}

		[Fact]
		public void Reply_StoredAndMailed_AndNewOutboundTicket()
		{
			string a = site.CreateTicket(admin, Name("reply-a"));
			admin.Get("Agent/frmTicketReply.aspx?mode=allopen&ticketnum=" + a);
			Assert.Equal(AgentSite.Customer, admin.Fields["txtTo"]);
			Assert.Contains(a, admin.Fields["txtSubject"]);
			// A zero-byte upload is refused with a message.
			admin.PostBackWithFile(Form("__EVENTTARGET", "UploadButton"), "fiUpload", "empty.txt", new byte[0]);
			Assert.Contains("The file is empty.", admin.Html);
			string marker = "reply-marker-" + site.Run;
			// The marker sits inside the HTML body. The query finds it with LIKE in BodyHtml, and
			// the mail search looks for it in the delivered message.
			admin.PostBack(Form("txtBody", "<p>" + marker + "</p>"), "SendMenuControl$PulldownMenu", "SendLeaveOpen");
			Assert.Contains("frmViewTicket.aspx", admin.Url);
			Assert.Equal(1L, Db.Count("select count(*) from smarterticket_reply where TicketNumber = @t and ToCustomer = 1 and BodyHtml like @m", "@t", a, "@m", "%" + marker + "%"));
			string mail = AgentSite.Mail("customer", marker);
			Assert.NotNull(mail);
			// The mail to the customer carries the ticket number in square brackets.
			Assert.Contains("[" + a + "]", mail);

			string subject = Name("outbound");
			admin.Get("Agent/frmTicketReply.aspx?newticket=true");
			// A new outbound ticket is sent from the first department found in the page's From
			// list. SendMarkWaiting then leaves it waiting on the customer.
			admin.PostBack(Form("lstFrom", AgentSite.FromFirstDepartment(admin.Html), "txtTo", AgentSite.Customer, "txtSubject", subject, "txtBody", "<p>outbound " + site.Run + "</p>"), "SendMenuControl$PulldownMenu", "SendMarkWaiting");
			// The ticket number is read back by subject, since the page does not return it.
			string number = (string)Db.Scalar("select TicketNumber from smarterticket_ticket where Subject = @s", "@s", subject);
			Assert.NotNull(number);
			Assert.True(Convert.ToBoolean(AgentSite.TicketField(number, "WaitingOnCustomer")));
			mail = AgentSite.Mail("customer", "outbound " + site.Run);
			Assert.NotNull(mail);
			Assert.Contains("[" + number + "] " + subject, mail);
		}

		[Fact]
		public void Reply_WithSmtpAuthentication_IsDeliveredOnlyWithTheRightPassword()
		{
			// The first department logs in to the SMTP server with its POP user and password.
			Db.Execute("update smarterticket_department set UseSmtpAuth = 1, EmailUserName = 'testsupport' where DepartmentID = 1");
			try
			{
				// The right password comes first, then a wrong one. Each pass makes its own ticket
				// and marker, so the mailbox search tells the two replies apart.
				foreach (string password in new[] { "testsupport", "wrong-password" })
				{
					Db.Execute("update smarterticket_department set EmailPassword = @p where DepartmentID = 1", "@p", password);
					string ticket = site.CreateTicket(admin, Name("smtp-auth-" + password));
					string marker = "smtp-auth-marker-" + password + "-" + site.Run;
					admin.Get("Agent/frmTicketReply.aspx?mode=allopen&ticketnum=" + ticket);
					admin.PostBack(Form("txtBody", "<p>" + marker + "</p>"), "SendMenuControl$PulldownMenu", "SendLeaveOpen");
					// The wrong password gets a shorter wait, because no mail is expected for it.
					string mail = Mailbox.Find("customer", raw => raw.Contains(marker), password == "testsupport" ? 30 : 10);
					if (password == "testsupport")
						Assert.NotNull(mail);
					else
						Assert.Null(mail);
					// A reply the server refused is not stored as sent.
					Assert.Equal(password == "testsupport" ? 1L : 0L, Db.Count("select count(*) from smarterticket_reply where TicketNumber = @t and BodyHtml like @m", "@t", ticket, "@m", "%" + marker + "%"));
				}
			}
			finally
			{
				// Turns SMTP authentication off for the department.
				Db.Execute("update smarterticket_department set UseSmtpAuth = 0 where DepartmentID = 1");
			}
		}

		[Fact]
		public void CreateIncoming_StoresTicketsForTheCustomer()
		{
			string a = site.CreateTicket(admin, Name("incoming-a"), "incoming body a");
			string b = site.CreateTicket(admin, Name("incoming-b"), "incoming body b");
			// Two created tickets get different numbers, and the customer's address is stored as
			// the sender.
			Assert.NotEqual(a, b);
			Assert.Equal(AgentSite.Customer, AgentSite.TicketField(b, "FromAddress"));
			Assert.Equal(1L, Db.Count("select count(*) from smarterticket_reply where TicketNumber = @t and BodyText like '%incoming body a%'", "@t", a));

			admin.Get("Agent/frmCreateIncoming.aspx");
			// The incoming-ticket form is sent with an empty Subject. It must show the subject
			// prompt and store no reply.
			admin.Click("SendImagebutton", Form("lstDepartments", "1", "EmailAddress", AgentSite.Customer, "Subject", "", "txtBody", "<p>no subject " + site.Run + "</p>"));
			Assert.Contains("Please enter a subject.", admin.Html);
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_reply where BodyText like @m", "@m", "%no subject " + site.Run + "%"));
		}

		[Fact]
		public void Transfer_SingleToAgentAndBulkToGroup()
		{
			int agentId = site.AgentId;
			string a = site.CreateTicket(admin, Name("transfer-a"));
			string b = site.CreateTicket(admin, Name("transfer-b"));
			admin.Get("Agent/frmTransferTicket.aspx?mode=allopen&ticketnum=" + a);
			// An empty group choice is refused.
			admin.Click("TransferButton", Form("TransferToList", ""));
			Assert.Contains("Please choose a group to transfer to.", admin.Html);

			// Showing the agent list for group G2 makes "G2_A" plus the agent's id a valid choice.
			// Transferring to it sets both GroupID 2 and AgentID.
			admin.Click("ShowAgentListButton", Form("TransferToList", "G2"));
			admin.Click("TransferToAgentButton", Form("TransferToAgentList", "G2_A" + agentId, "txtNote", "to the agent " + site.Run));
			Assert.Equal(2, Convert.ToInt32(AgentSite.TicketField(a, "GroupID")));
			Assert.Equal(agentId, Convert.ToInt32(AgentSite.TicketField(a, "AgentID")));
			// The transfer note is written to the ticket log.
			Assert.Equal(1L, Db.Count("select count(*) from smarterticket_ticketlog where TicketNumber = @t and Transfer_Note = @n", "@t", a, "@n", "to the agent " + site.Run));

			AgentSite.Find(admin, Name("transfer"));
			BulkAction(admin, "MultiTicketActionTransfer", a, b);
			// The bulk transfer goes on to the transfer page in bulk mode.
			Assert.Contains("frmTransferTicket.aspx?bulk=true", admin.Url);
			// One bulk transfer to G1 with a status and a note updates both tickets and logs the
			// note once for each.
			admin.Click("TransferButton", Form("TransferToList", "G1", "lstStatus", "waiting", "txtNote", "bulk " + site.Run));
			foreach (string t in new[] { a, b })
			{
				Assert.Equal(1, Convert.ToInt32(AgentSite.TicketField(t, "GroupID")));
				Assert.Equal(1L, Db.Count("select count(*) from smarterticket_ticketlog where TicketNumber = @t and Transfer_Note = @n", "@t", t, "@n", "bulk " + site.Run));
			}
		}

		[Fact]
		public void Merge_MovesTheMessagesIntoThePrimaryTicket()
		{
			// Ticket a's subject contains markup, so the merge page can be checked for
			// HTML-encoding it.
			string a = site.CreateTicket(admin, Name("merge-a") + " <i>x</i>");
			string b = site.CreateTicket(admin, Name("merge-b"));
			// Only the secondary has a note and a resolution: both move to the primary.
			admin.Get("Agent/frmNotes.aspx?ticketnum=" + b);
			admin.Click("SaveButton", Form("NotesBox", "merged note " + site.Run));
			admin.Get("Agent/frmResolutions.aspx?ticketnum=" + b);
			admin.Click("SaveButton", Form("ResolutionsBox", "merged resolution " + site.Run));
			AgentSite.Find(admin, Name("merge"));
			// A single ticket is refused; merging needs two.
			BulkAction(admin, "MultiTicketActionMergeTickets", a);
			Assert.Contains("Please select at least two tickets to merge.", admin.Html);

			BulkAction(admin, "MultiTicketActionMergeTickets", a, b);
			Assert.Contains("frmMergeTickets.aspx", admin.Url);
			Assert.Contains(Name("merge-a") + " &lt;i&gt;x&lt;/i&gt;", admin.Html);
			// Opened without a referrer (GetBytes sends none), the page is still shown.
			string type;
			// GetBytes sends no referrer, and the page must still answer 200.
			admin.GetBytes("Agent/frmMergeTickets.aspx", out type);
			Assert.Equal(200, admin.Status);
			// Merging without choosing a primary ticket is refused.
			admin.Click("btnMerge");
			Assert.Contains("Please choose the ticket that the other tickets are merged into.", admin.Html);
			// Finds the table row whose cell text is ticket a. The tempered pattern keeps the
			// match inside one <tr>.
			string radio = Regex.Match(admin.Html, @"<tr\b(?:(?!</tr>).)*>" + a + "<", RegexOptions.Singleline).Value;
			// Takes the primary-choice field's name and value from that row, so the choice can be
			// posted as a form field.
			Match selector = Regex.Match(radio, @"name=""([^""]*RowSelector\d*)"" value=""(\d+)""");
			admin.Click("btnMerge", Form(selector.Groups[1].Value, selector.Groups[2].Value));
			Assert.Contains("mode=mt&ticket=" + a, admin.Url);
			// After the merge, ticket b is gone and a holds both messages, with b's note and
			// resolution.
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_ticket where TicketNumber = @t", "@t", b));
			Assert.Equal(2L, Db.Count("select count(*) from smarterticket_reply where TicketNumber = @t", "@t", a));
			Assert.Equal("merged note " + site.Run, Db.Scalar("select NoteText from smarterticket_ticketnote where TicketNumber = @t", "@t", a));
			Assert.Equal("merged resolution " + site.Run, Db.Scalar("select ResolutionText from smarterticket_ticketresolution where TicketNumber = @t", "@t", a));
		}

		[Fact]
		public void NotesResolutionsAndHistoryPopups()
		{
			string a = site.CreateTicket(admin, Name("notes-a"));
			string b = site.CreateTicket(admin, Name("notes-b"));
			admin.Get("Agent/frmNotes.aspx?ticketnum=" + a);
			admin.Click("SaveButton", Form("NotesBox", "note " + site.Run));
			// After a save the page answers with a script that closes the popup.
			Assert.Contains("window.parent.close()", admin.Html);
			admin.Get("Agent/frmNotes.aspx?ticketnum=" + a);
			Assert.Equal("note " + site.Run, admin.Fields["NotesBox"].Trim());
			admin.Get("Agent/frmResolutions.aspx?ticketnum=" + b);
			admin.Click("SaveButton", Form("ResolutionsBox", "resolved " + site.Run));
			Assert.Equal("resolved " + site.Run, Db.Scalar("select ResolutionText from smarterticket_ticketresolution where TicketNumber = @t", "@t", b));
			// Without a ticket number nothing is stored.
			admin.Get("Agent/frmNotes.aspx");
			admin.Click("SaveButton", Form("NotesBox", "nowhere " + site.Run));
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_ticketnote where NoteText = @n", "@n", "nowhere " + site.Run));

			admin.Get("Agent/frmViewTicket.aspx?ticketnum=" + a);
			Assert.Contains("<b>Notes</b>", admin.Html);
			admin.Get("Agent/frmTransferTicket.aspx?ticketnum=" + a);
			// A transfer with a note gives the history an entry for the note and one for the
			// ticket assignment.
			admin.Click("TransferButton", Form("TransferToList", "G2", "txtNote", "history " + site.Run));
			admin.Get("Agent/frmTicketHistory.aspx?ticketnum=" + a);
			Assert.Contains("history " + site.Run, admin.Html);
			Assert.Contains("ticket assignment", admin.Html);
			// The transfernotes view lists only the note and not the assignment entry.
			admin.Get("Agent/frmTicketHistory.aspx?type=transfernotes&ticketnum=" + a);
			Assert.Contains("history " + site.Run, admin.Html);
			Assert.DoesNotContain("ticket assignment", admin.Html);
		}

		[Fact]
		public void Search_AdvancedAndQuick()
		{
			string a = site.CreateTicket(admin, Name("search") + " alpha");
			string b = site.CreateTicket(admin, Name("search") + " beta");
			admin.Get("Agent/frmSearchTickets.aspx");
			// With no field checked to search in, the page refuses and stays on the advanced
			// search.
			admin.Click("SearchButton", Form("SearchText", Name("search"), "ChkOpen", "on", "ChkWaiting", "on"));
			Assert.Contains("Please check at least one field to search in.", admin.Html);
			Assert.Contains("frmSearchTickets.aspx", admin.Url);

			// Searching subjects finds both tickets, since each subject starts with
			// Name("search").
			admin.Click("SearchButton", Form("SearchText", Name("search"), "ChkIncludeSubject", "on", "ChkOpen", "on", "ChkWaiting", "on"));
			Assert.Contains("mode=advsearch", admin.Url);
			Assert.Contains("ticketnum=" + a, admin.Html);
			Assert.Contains("ticketnum=" + b, admin.Html);

			// The quick search in the page header needs the full field names from NameOf. Search
			// type 4 with ticket b's number lists b and not a.
			admin.PostBack(Form(admin.NameOf("txtSearchString"), b, admin.NameOf("lstSearchType"), "4"), "headerinnercontrol$searchbar1$searchButton");
			Assert.Contains("mode=search", admin.Url);
			Assert.Contains("ticketnum=" + b, admin.Html);
			Assert.DoesNotContain("ticketnum=" + a, admin.Html);
		}

		[Fact]
		public void PredefinedResponses_ManageAndInsertIntoReplies()
		{
			string name = Name("response");
			admin.Get("SystemAdmin/frmPredefinedResponse.aspx");
			// A department response needs a real department; department 0 is refused.
			admin.Click("SaveButton", Form("Owner", "rbDept", "lstDepartments", "0", "txtResponseName", name, "txtResponseBody", "<p>x</p>"));
			Assert.Contains("Please choose the department this response belongs to.", admin.Html);
			admin.Click("SaveButton", Form("Owner", "rbDept", "lstDepartments", "1", "txtCategory", "agent-cat", "txtResponseName", name, "txtResponseBody", "<p>Thanks " + site.Run + "</p>"));
			Assert.Contains("frmPredefinedResponses.aspx", admin.Url);
			Assert.Contains(name, admin.Html);
			int id = Convert.ToInt32(Db.Scalar("select PredefinedResponseID from smarterticket_predefinedresponse where Name = @n", "@n", name));
			admin.Get("SystemAdmin/frmPredefinedResponse.aspx?edit=" + id);
			Assert.Equal(name, admin.Fields["txtResponseName"]);
			// Only the name is posted on edit, and the list then shows the new name.
			admin.Click("SaveButton", Form("txtResponseName", name + " v2"));
			Assert.Contains(name + " v2", admin.Html);

			admin.Get("Agent/frmInsertPredefinedResponse.aspx");
			Assert.Contains("frmInsertPredefinedResponse.aspx?ResponseId=" + id, admin.Html);
			admin.Get("Agent/frmInsertPredefinedResponse.aspx?ResponseId=" + id);
			// The insert popup hands the stored body to the opener's DoPaste as a JavaScript
			// string.
			Assert.Contains("opener.DoPaste('<p>Thanks " + site.Run + "</p>');", admin.Html);
			foreach (string t in new[] { site.CreateTicket(admin, Name("response-a")), site.CreateTicket(admin, Name("response-b")) })
			{
				admin.Get("Agent/frmTicketReply.aspx?ticketnum=" + t);
				// Posting PredefResponseID with but1 from a reply page puts the response's body
				// into txtBody. This is checked on two tickets.
				admin.PostBack(Form("PredefResponseID", id.ToString(), "but1", ""));
				Assert.Contains("Thanks " + site.Run, admin.Fields["txtBody"]);
			}

			// Deleting by respID removes the row.
			admin.Get("SystemAdmin/frmPredefinedResponses.aspx?action=delete&respID=" + id);
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_predefinedresponse where PredefinedResponseID = @i", "@i", id));
		}

		/// <summary>
		/// Reads the IsActive flag of the site's agent in one group.
		/// </summary>
		private int GroupActive(int group)
		{
			return Convert.ToInt32(Db.Scalar("select IsActive from smarterticket_groupagentrelation where AgentID = @a and GroupID = @g", "@a", site.AgentId, "@g", group));
		}

		[Fact]
		public void ActiveStatus_PerGroupAndAll()
		{
			WebSession agent = site.AgentSession();
			agent.Get("Agent/frmActiveStatus.aspx");
			Assert.Contains("Level 1", agent.Html);
			Assert.Contains("Level 2", agent.Html);
			// StartAll makes the agent active in both groups; the single stop link then affects
			// group 1 only.
			agent.Click("StartAll");
			Assert.Equal(1, GroupActive(1));
			Assert.Equal(1, GroupActive(2));
			agent.Get("Agent/frmActiveStatus.aspx?agentid=" + site.AgentId + "&action=stop&groupid=1");
			Assert.Equal(0, GroupActive(1));
			Assert.Equal(1, GroupActive(2));
			// The admin's view of the agent's status lists a start link for group 1 and a stop
			// link for group 2, as those flags now stand.
			admin.Get("Agent/frmActiveStatus.aspx?agentid=" + site.AgentId);
			Assert.Contains("agentid=" + site.AgentId + "&action=start&groupid=1", admin.Html);
			Assert.Contains("agentid=" + site.AgentId + "&action=stop&groupid=2", admin.Html);
			agent.Click("StopAll");
			Assert.Equal(0, GroupActive(2));
			// An agent cannot act for another one: the agent ID is taken from the session.
			agent.Get("Agent/frmActiveStatus.aspx?agentid=1&action=start&groupid=2");
			Assert.Equal(1, GroupActive(2));
			Assert.Contains("agentid=" + site.AgentId + "&action=stop&groupid=2", agent.Html);
			// With no agentid at all, the action still applies to the session's agent.
			agent.Get("Agent/frmActiveStatus.aspx?action=stop&groupid=2");
			Assert.Equal(0, GroupActive(2));
		}

		[Fact]
		public void Signature_IsPutIntoRepliesAndNewTickets()
		{
			WebSession agent = site.AgentSession();
			agent.Get("Agent/frmSignature.aspx");
			agent.Click("SaveButton", Form("txtBody", "<p>Regards, sig " + site.Run + "</p>"));
			// The signature is stored as posted, HTML included, on the agent's row.
			Assert.Equal("<p>Regards, sig " + site.Run + "</p>", Db.Scalar("select Signature from smarterticket_agent where AgentID = @a", "@a", site.AgentId));
			agent.Get("Agent/frmSignature.aspx");
			Assert.Contains("sig " + site.Run, agent.Fields["txtBody"]);
			// The signature is put into the body of a reply on two tickets and into a new ticket's
			// body.
			foreach (string t in new[] { site.CreateTicket(admin, Name("sig-a")), site.CreateTicket(admin, Name("sig-b")) })
			{
				agent.Get("Agent/frmTicketReply.aspx?ticketnum=" + t);
				Assert.Contains("sig " + site.Run, agent.Fields["txtBody"]);
			}
			agent.Get("Agent/frmTicketReply.aspx?newticket=true");
			Assert.Contains("sig " + site.Run, agent.Fields["txtBody"]);
		}

		[Fact]
		public void MySettings_SavedForTheAgentOnly()
		{
			WebSession agent = site.AgentSession();
			// The customer portal's settings are an admin's: the agent is sent away.
			agent.Get("SystemAdmin/frmCustomerSettings.aspx");
			// The agent is sent to another page instead of the customer settings page.
			Assert.DoesNotContain("frmCustomerSettings.aspx", agent.Url);
			// The agent opens agentid=1 yet gets the form for their own account, so the save below
			// changes only their row.
			agent.Get("SystemAdmin/frmAddEditAgent.aspx?agentid=1");
			Assert.Equal(site.AgentName, agent.Fields[agent.NameOf("txtName")]);
			// One row per page is set here and put back to 14 at the end of the test.
			agent.Click("SaveTextImageButton", Form(agent.NameOf("txtRealName"), "Renamed " + site.Run, agent.NameOf("txtRowsPerPage"), "1"));
			Assert.Equal("Renamed " + site.Run, Db.Scalar("select RealName from smarterticket_agent where AgentID = @a", "@a", site.AgentId));
			Assert.NotEqual("Renamed " + site.Run, Db.Scalar("select RealName from smarterticket_agent where AgentID = 1"));

			// One row per page: of the agent's two tickets, the list shows one and a second page.
			foreach (string t in new[] { site.CreateTicket(admin, Name("settings-a")), site.CreateTicket(admin, Name("settings-b")) })
				Db.Execute("update smarterticket_ticket set AgentID = @a where TicketNumber = @t", "@a", site.AgentId, "@t", t);
			agent.Get("Agent/frmTickets.aspx");
			// A single row checkbox and a link to page=1 show that one ticket fits on the page and
			// a second page exists.
			Assert.Equal(1, Regex.Matches(agent.Html, "name=\"[^\"]*chkSelect\"").Count);
			Assert.Contains("page=1", agent.Html);
			agent.Get("SystemAdmin/frmAddEditAgent.aspx");
			agent.Click("SaveTextImageButton", Form(agent.NameOf("txtRowsPerPage"), "14"));
		}

		[Fact]
		public void SpellCheckPopup_FindsMisspelledWords()
		{
			string t = site.CreateTicket(admin, Name("spell"));
			admin.Get("Agent/frmTicketReply.aspx?ticketnum=" + t);
			// The reply page carries the spell checker's popup link with a key; an empty match
			// means no link.
			string popup = Regex.Match(admin.Html, @"/Agent/frmSpellChecker\.aspx\?rsKey=\w+").Value;
			Assert.NotEqual("", popup);
			admin.Get(popup);
			Assert.Contains("rs_text", admin.Html);
			// Two words are misspelled on purpose. Each is reported as a w: entry with suggestions
			// ("test" among them), and "Thanks" is not reported.
			admin.PostBack(Form("rapidSpellWeb$rs_text", "Thanks for the tset messge"));
			Assert.Contains("{w:\"tset\"", admin.Html);
			Assert.Contains("\"test\"", admin.Html);
			Assert.Contains("{w:\"messge\"", admin.Html);
			Assert.DoesNotContain("{w:\"Thanks\"", admin.Html);
			// An unknown key gives the expired message.
			admin.Get("Agent/frmSpellChecker.aspx?rsKey=unknown");
			Assert.Contains("expired", admin.Html);
		}

		[Fact]
		public void EditorStyleSheet_UsesTheAgentsFont()
		{
			WebSession agent = site.AgentSession();
			// A new Guid in the query makes each request's URL different from the one before.
			agent.Get("Agent/DefaultFTBStyleSheet.aspx?g=" + Guid.NewGuid());
			Assert.Contains("font-family: Arial", agent.Html);
			// REPLACE INTO is MySQL's insert-or-replace, so the agent's font settings are written
			// whether or not they already exist.
			Db.Execute("replace into smarterticket_agentsettings (AgentID, SettingName, SettingValue) values (@a, 'DefaultFontFace', 'Verdana;}body{x'), (@a, 'DefaultFontSize', '12pt')", "@a", site.AgentId);
			agent.Get("Agent/DefaultFTBStyleSheet.aspx?g=" + Guid.NewGuid());
			// The stored face's semicolon and braces come out as CSS hex escapes, so the whole
			// value stays inside the font-family declaration.
			Assert.Contains("body { font-family: Verdana\\3b \\7d body\\7b x; font-size: 12pt; }", agent.Html);
			// The reply stored for a ticket carries the same font.
			string t = site.CreateTicket(admin, Name("font"));
			agent.Get("Agent/frmViewTicket.aspx?ticketnum=" + t);
			agent.Click("TakeOwnershipButton");
			agent.Get("Agent/frmTicketReply.aspx?ticketnum=" + t);
			agent.PostBack(Form("txtBody", "font " + site.Run), "SendMenuControl$PulldownMenu", "SendLeaveOpen");
			// The sent reply's stored HTML carries the agent's font size of 12pt.
			Assert.Equal(1L, Db.Count("select count(*) from smarterticket_reply where TicketNumber = @t and BodyHtml like '%font-size: 12pt%'", "@t", t));
			// Removes the two font settings so the default Arial is back for other tests.
			Db.Execute("delete from smarterticket_agentsettings where AgentID = @a and SettingName in ('DefaultFontFace', 'DefaultFontSize')", "@a", site.AgentId);
		}

		[Fact]
		public void PopupCalendar_ShowsTheMonthAndFillsTheOpenersField()
		{
			admin.Get("Agent/frmSearchTickets.aspx");
			// The date field on the search page opens the popup calendar with the field's form
			// location and current value.
			Assert.Contains("show_calendar('frmMain.cdStart_txtDate', frmMain.cdStart_txtDate.value)", admin.Html);
			// The date parameter here is shown as February 2026. 2026 is not a leap year, so the
			// 28th is the last day offered, and the next-month link carries 03.10.2026.
			admin.Get("Skins/_controls/PopupCalendar.aspx?date=2.10/2026&formloc=frmMain.cdStart_txtDate");
			Assert.Contains("February, 2026", admin.Html);
			Assert.Contains("close_calendar('02/28/2026')", admin.Html);
			Assert.DoesNotContain("close_calendar('02/29/2026')", admin.Html);
			Assert.Contains("self.opener.frmMain.cdStart_txtDate.value = caldate", admin.Html);
			Assert.Contains("date=03.10.2026", admin.Html);
			// Anything but a name is stripped from the field's location; an unreadable date shows this month.
			admin.Get("Skins/_controls/PopupCalendar.aspx?date=nodate&formloc=x);alert(1");
			Assert.Contains("self.opener.xalert1.value", admin.Html);
			Assert.Contains(DateTime.Now.ToString("MMMM, yyyy", System.Globalization.CultureInfo.InvariantCulture), admin.Html);
		}
	}
}
