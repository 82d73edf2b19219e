/*
 * Drives the admin pages for agents, departments, groups and issue classifications through a
 * logged-in admin WebSession, then checks each outcome by reading the database directly. Every
 * test tags its names with a fresh run string so that rows from other runs never match its
 * queries. Rows the pages cannot clean up are removed or flagged deleted in finally blocks. Tests
 * that add an agent do so inside an AgentSlot block, because the edition allows only one agent
 * besides the primary admin.
 */
using System;
using System.Collections.Generic;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Admin.Tests
{
	/// <summary>Agents, departments, groups and issue classifications under SystemAdmin/.</summary>
	public class PeopleTests
	{
		/// <summary>
		/// Adds an agent, checks that a second one is refused, edits the first, then deletes it. On
		/// deletion the agent's open ticket must be handed to the admin in a group both of them
		/// belong to.
		/// </summary>
		[Fact]
		public void AgentsAreAddedEditedAndDeletedWithTheirTicketsReassigned()
		{
			string run = AdminSite.NewRun();
			WebSession s = AdminSite.Admin();
			using (new AgentSlot())
			{
				s.Get("SystemAdmin/frmAgents.aspx");
				s.Get("SystemAdmin/frmAgent.aspx");
				// The AuthModePW choice and the password fields make this a password-login agent,
				// which the lookup below matches by user name and password.
				s.Click("SaveTextImageButton", new Dictionary<string, string> {
					{ "ucAgent$txtName", "admin-agent-" + run }, { "ucAgent$txtPassword", "pw-" + run }, { "ucAgent$txtRealName", "Agent " + run }, { "ucAgent$AuthMode", "AuthModePW" } });
				// Only a row that is not flagged deleted is accepted, so an agent left over from
				// an earlier run with the same name cannot satisfy it.
				int agent = AdminSite.Id("select AgentID from smarterticket_agent where UserName = @u and Password = @p and IsDeleted = 0", "@u", "admin-agent-" + run, "@p", "pw-" + run);
				Assert.Contains("admin-agent-" + run, s.Html);

				// The free edition has room for one agent besides the primary admin.
				s.Get("SystemAdmin/frmAgent.aspx");
				// The refused agent has no real name, yet the expected failure is the licence
				// message, and the count below checks that no row was written at all.
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "ucAgent$txtName", "admin-second-" + run }, { "ucAgent$txtPassword", "pw" }, { "ucAgent$AuthMode", "AuthModePW" } });
				Assert.Contains("does not allow any more agents", AdminSite.Result(s));
				Assert.Equal(0L, Db.Count("select count(*) from smarterticket_agent where UserName = @u", "@u", "admin-second-" + run));

				s.Get("SystemAdmin/frmAgent.aspx?edit=" + agent);
				// The edit page loads the stored user name into the form, which shows that the
				// right record was opened.
				Assert.Equal("admin-agent-" + run, s.Fields["ucAgent$txtName"]);
				// Only the real name is posted over the loaded form. The query then checks that
				// the new name was stored and that the password set at creation is unchanged.
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "ucAgent$txtRealName", "Agent " + run + " edited" } });
				Assert.Equal("pw-" + run, Db.Scalar("select Password from smarterticket_agent where AgentID = @a and RealName = @r", "@a", agent, "@r", "Agent " + run + " edited"));

				// An open ticket of the agent goes to the admin, who shares a group with him.
				Db.Execute("insert into smarterticket_agentgroup (GroupName, GroupDescription, DepartmentID, IsDeleted, GroupAlertAddress, GroupAlertOption) values (@n, '', 1, 0, '', 0)", "@n", "admin-agents-" + run);
				int group = AdminSite.Id("select GroupID from smarterticket_agentgroup where GroupName = @n", "@n", "admin-agents-" + run);
				Db.Execute("insert into smarterticket_groupagentrelation (AgentID, GroupID, Weight, IsActive, IdleLogoffMinutes, IdleShouldHandoff, IdleShouldAlertAdmin) values (@a, @g, 1, 0, 0, 0, 0), (1, @g, 1, 0, 0, 0, 0)", "@a", agent, "@g", group);
				string ticket = "ADM-" + run;
				// The ticket is open and assigned to the new agent in the shared group, so
				// deleting the agent must ask for an heir.
				Db.Execute("insert into smarterticket_ticket (TicketNumber, OpenDate, IsOpen, GroupID, AgentID, ResponseTime_Sec, Subject, FromAddress, WaitingOnCustomer, IsPinned, PriorityLevel) values (@t, now(), 1, @g, @a, 0, 'admin ticket', 'customer@helpdesk.test', 0, 0, 50)", "@t", ticket, "@g", group, "@a", agent);
				// A first reply from the customer is added as well, so the ticket has a message
				// body like a real one.
				Db.Execute("insert into smarterticket_reply (TicketNumber, ReceiveTime, Subject, BodyText, BodyHtml, FromAddress, ToCustomer, FullMimeText, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod) values (@t, now(), 'admin ticket', 'body', '', 'customer@helpdesk.test', 0, '', '', 1, 1, 0)", "@t", ticket);
				try
				{
					s.Get("SystemAdmin/frmDeleteAgent.aspx?agentid=" + agent);
					// A list value pairs an agent id and a group id, as the next post shows with
					// "1|" plus the group. "0|0" names neither, so the page must refuse it.
					s.Click("SaveTextImageButton", new Dictionary<string, string> { { "lstAgents", "0|0" } });
					Assert.StartsWith("failure", AdminSite.Result(s));
					// This choice hands the ticket to the admin within the shared group.
					s.Click("SaveTextImageButton", new Dictionary<string, string> { { "lstAgents", "1|" + group } });
					// The single IsDeleted value read back must be 1, meaning the agent is only
					// flagged as deleted and its row remains.
					Assert.Equal(1L, Db.Count("select IsDeleted from smarterticket_agent where AgentID = @a", "@a", agent));
					// A result of 1 is the AgentID read back, so the ticket now belongs to the
					// admin and is still in the same group.
					Assert.Equal(1L, Db.Count("select AgentID from smarterticket_ticket where TicketNumber = @t and GroupID = @g", "@t", ticket, "@g", group));
				}
				finally
				{
					// The cleanup runs whether or not the assertions passed. It flags the agent
					// and the group as deleted again and removes the ticket and its reply, so a
					// failed run still frees the agent slot and leaves no open ticket behind.
					Db.Execute("update smarterticket_agent set IsDeleted = 1 where AgentID = @a", "@a", agent);
					Db.Execute("delete from smarterticket_reply where TicketNumber = @t", "@t", ticket);
					Db.Execute("delete from smarterticket_ticket where TicketNumber = @t", "@t", ticket);
					Db.Execute("delete from smarterticket_groupagentrelation where GroupID = @g", "@g", group);
					Db.Execute("update smarterticket_agentgroup set IsDeleted = 1 where GroupID = @g", "@g", group);
				}
			}
		}

		/// <summary>
		/// Tests the POP account check on the department page, the rule that ties portal visibility
		/// to mail import, then saving, renaming and deleting a department along with its new
		/// front-line group.
		/// </summary>
		[Fact]
		public void DepartmentsTestTheirPopAccountAndAreSavedAndDeleted()
		{
			string run = AdminSite.NewRun();
			WebSession s = AdminSite.Admin();
			s.Get("SystemAdmin/frmDepartments.aspx");
			s.Get("SystemAdmin/frmDepartment.aspx");
			// The test posts point at the local mail server with the support mailbox's own
			// credentials, so this check must succeed.
			s.Click("TestPOPButton", new Dictionary<string, string> {
				{ "txtDepartmentName", "admin-dept-" + run }, { "NewFrontLineGroup", "admin-front-" + run }, { "chkImportPop", "on" },
				{ "txtEmailAddress", "support@helpdesk.test" }, { "txtPOPServer", "127.0.0.1" }, { "txtSMTPServer", "127.0.0.1" },
				{ "txtEmailUsername", "support" }, { "txtEmailPassword", "support" } });
			Assert.StartsWith("success", AdminSite.Result(s));
			// Only the password changes and the other fields stay as sent before, so the failure
			// can only come from the wrong password.
			s.Click("TestPOPButton", new Dictionary<string, string> { { "txtEmailPassword", "wrong" } });
			Assert.StartsWith("failure", AdminSite.Result(s));

			// Offered on the portal's list only when its mail is imported; saved without an address,
			// so that the mail checker leaves the shared mailbox alone.
			s.Click("SaveTextImageButton", new Dictionary<string, string> { { "chkImportPop", null }, { "chkVisibleInCustDropDown", "on" } });
			Assert.StartsWith("failure", AdminSite.Result(s));
			// Portal visibility is turned off again and the address and password are cleared, so
			// this save must go through. A reply time of 2 is stored as 120 in AutoRespTime_min,
			// the query's condition, which fits the field being read in hours (2 × 60 = 120).
			s.Click("SaveTextImageButton", new Dictionary<string, string> { { "chkVisibleInCustDropDown", null }, { "txtEmailAddress", "" }, { "txtEmailPassword", "" }, { "txtAutoRespTime", "2" } });
			int dept = AdminSite.Id("select DepartmentID from smarterticket_department where DepartmentName = @n and AutoRespTime_min = 120", "@n", "admin-dept-" + run);
			// Saving with NewFrontLineGroup set creates a group of that name in the new department
			// and records its id as the department's front-line group.
			int front = AdminSite.Id("select FrontLineGroupID from smarterticket_department where DepartmentID = @d", "@d", dept);
			Assert.Equal("admin-front-" + run, Db.Scalar("select GroupName from smarterticket_agentgroup where GroupID = @g and DepartmentID = @d", "@g", front, "@d", dept));
			Assert.Contains("admin-dept-" + run, s.Html);

			s.Get("SystemAdmin/frmDepartment.aspx?deptid=" + dept);
			// Only the name is posted over the loaded edit form, so the same DepartmentID must now
			// carry the new name.
			s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtDepartmentName", "admin-dept-edited-" + run } });
			Assert.Equal(1L, Db.Count("select count(*) from smarterticket_department where DepartmentID = @d and DepartmentName = @n", "@d", dept, "@n", "admin-dept-edited-" + run));

			s.Get("SystemAdmin/frmDeleteDepartment.aspx?deptid=" + dept);
			// The delete page needs no extra choice here; the department and its front-line group
			// both end up flagged deleted, not removed.
			s.Click("SaveTextImageButton");
			Assert.Equal(1L, Db.Count("select IsDeleted from smarterticket_department where DepartmentID = @d", "@d", dept));
			Assert.Equal(1L, Db.Count("select IsDeleted from smarterticket_agentgroup where GroupID = @g", "@g", front));
		}

		/// <summary>
		/// Tests group creation, with its alert-address rule, editing, adding a member and removing
		/// him, and deleting groups. The front-line group must refuse deletion, and a doomed
		/// group's queued tickets must move to the group chosen on the page.
		/// </summary>
		[Fact]
		public void GroupsAreAddedGivenMembersAndDeleted()
		{
			string run = AdminSite.NewRun();
			// The department comes from a helper, so these groups never touch a shared department,
			// and the finally block drops it.
			int dept = AdminSite.NewDepartment("admin-gdept-" + run);
			WebSession s = AdminSite.Admin();
			try
			{
				s.Get("SystemAdmin/frmGroups.aspx?deptid=" + dept);
				s.Get("SystemAdmin/frmGroup.aspx?deptid=" + dept);
				// Alert option 1 with no alert address has to be refused. The next post adds only
				// the address.
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtName", "admin-group-" + run }, { "AlertOption", "1" } });
				Assert.StartsWith("failure", AdminSite.Result(s));
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "AlertAddress", "alerts-" + run + "@helpdesk.test" } });
				int group = AdminSite.Id("select GroupID from smarterticket_agentgroup where GroupName = @n and DepartmentID = @d and GroupAlertOption = 1", "@n", "admin-group-" + run, "@d", dept);
				Assert.Contains("admin-group-" + run, s.Html);
				s.Get("SystemAdmin/frmGroup.aspx?deptid=" + dept + "&groupid=" + group);
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtDescription", "edited " + run } });
				Assert.Equal("edited " + run, Db.Scalar("select GroupDescription from smarterticket_agentgroup where GroupID = @g", "@g", group));

				// A member made on the spot (the free edition's one agent), then taken out again.
				using (new AgentSlot())
				{
					s.Get("SystemAdmin/frmGroupAgentAdmin.aspx?groupid=" + group);
					// Opening the add form and saving without picking an agent must fail.
					s.Click("AddGroup");
					s.Click("SaveTextImageButton");
					Assert.StartsWith("failure", AdminSite.Result(s));
					// Choosing NEW in the agent list and posting back with the list as event
					// target brings up the agent control whose fields the next save fills in.
					s.PostBack(new Dictionary<string, string> { { "lstAgents", "NEW" } }, "lstAgents");
					s.Click("SaveTextImageButton", new Dictionary<string, string> {
						{ "ucAgentControl$txtName", "admin-member-" + run }, { "ucAgentControl$txtPassword", "pw" }, { "ucAgentControl$AuthMode", "AuthModePW" }, { "lstWeight", "5" } });
					int agent = AdminSite.Id("select AgentID from smarterticket_agent where UserName = @u and IsDeleted = 0", "@u", "admin-member-" + run);
					try
					{
						// The value read back is the membership's Weight, which must match the 5
						// chosen in lstWeight.
						Assert.Equal(5L, Db.Count("select Weight from smarterticket_groupagentrelation where AgentID = @a and GroupID = @g", "@a", agent, "@g", group));
						Assert.Contains("admin-member-" + run, s.Html);
						// A plain GET with delagentid drops the membership. The count is 0 because
						// this agent was the group's only member.
						s.Get("SystemAdmin/frmGroupAgentAdmin.aspx?groupid=" + group + "&delagentid=" + agent);
						Assert.Equal(0L, Db.Count("select count(*) from smarterticket_groupagentrelation where GroupID = @g", "@g", group));
						// An agent without tickets is deleted without a choice of heir.
						s.Get("SystemAdmin/frmDeleteAgent.aspx?agentid=" + agent);
						s.Click("SaveTextImageButton");
						Assert.Equal(1L, Db.Count("select IsDeleted from smarterticket_agent where AgentID = @a", "@a", agent));
					}
					finally
					{
						// The agent is flagged deleted here again in case an assertion stopped the
						// test before the page did it, so the agent slot is freed either way.
						Db.Execute("update smarterticket_agent set IsDeleted = 1 where AgentID = @a", "@a", agent);
					}
				}

				// The front-line group stays; another group goes.
				int front = AdminSite.Id("select FrontLineGroupID from smarterticket_department where DepartmentID = @d", "@d", dept);
				s.Get("SystemAdmin/frmDeleteGroup.aspx?groupid=" + front);
				// The delete page only explains why the front-line group cannot go and offers no
				// save button.
				Assert.Contains("front line group", AdminSite.Text(s.Html));
				Assert.DoesNotContain("SaveTextImageButton", s.Html);
				// Its queued ticket moves to the group chosen on the page.
				Db.Execute("insert into smarterticket_ticket (TicketNumber, OpenDate, IsOpen, GroupID, ResponseTime_Sec, Subject, FromAddress, WaitingOnCustomer, IsPinned, PriorityLevel) values (@t, now(), 1, @g, 0, 'queued', 'queued@helpdesk.test', 0, 0, 50)", "@t", "Q" + run, "@g", group);
				s.Get("SystemAdmin/frmDeleteGroup.aspx?groupid=" + group);
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "lstGroups", front.ToString() } });
				Assert.Equal(1L, Db.Count("select IsDeleted from smarterticket_agentgroup where GroupID = @g", "@g", group));
				// The value read back is the ticket's GroupID, which must now be the front-line
				// group picked in lstGroups.
				Assert.Equal((long)front, Db.Count("select GroupID from smarterticket_ticket where TicketNumber = @t", "@t", "Q" + run));
				// The ticket is inserted by hand, so it is also removed by hand; DropDepartment
				// only handles the department.
				Db.Execute("delete from smarterticket_ticket where TicketNumber = @t", "@t", "Q" + run);
			}
			finally
			{
				AdminSite.DropDepartment(dept);
			}
		}

		/// <summary>
		/// Adds an issue classification under a department, checks that descriptions are unique
		/// regardless of case, edits it, and deletes it.
		/// </summary>
		[Fact]
		public void IssueClassificationsAreAddedEditedAndDeleted()
		{
			string run = AdminSite.NewRun();
			int dept = AdminSite.NewDepartment("admin-cdept-" + run);
			int front = AdminSite.Id("select FrontLineGroupID from smarterticket_department where DepartmentID = @d", "@d", dept);
			WebSession s = AdminSite.Admin();
			try
			{
				s.Get("SystemAdmin/frmGroupClassifications.aspx?deptid=" + dept);
				s.Get("SystemAdmin/frmGroupClassification.aspx?deptid=" + dept);
				// The new classification is stored under the department's front-line group, with
				// PriorityLevel set to the chosen option, 75.
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtDescription", "admin-class-" + run }, { "PriorityOption", "75" } });
				int id = AdminSite.Id("select IssueClassID from smarterticket_issueclass where Description = @d and GroupID = @g and PriorityLevel = 75", "@d", "admin-class-" + run, "@g", front);
				Assert.Contains("admin-class-" + run, s.Html);

				// Descriptions are unique, whatever their case.
				s.Get("SystemAdmin/frmGroupClassification.aspx?deptid=" + dept);
				// This is the same description in upper case, so the page must refuse it.
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtDescription", "ADMIN-CLASS-" + run } });
				Assert.StartsWith("failure", AdminSite.Result(s));

				s.Get("SystemAdmin/frmGroupClassification.aspx?deptid=" + dept + "&classid=" + id);
				s.Click("SaveTextImageButton", new Dictionary<string, string> { { "txtDescription", "admin-class-edited-" + run }, { "PriorityOption", "25" } });
				Assert.Equal(1L, Db.Count("select count(*) from smarterticket_issueclass where IssueClassID = @i and Description = @d and PriorityLevel = 25", "@i", id, "@d", "admin-class-edited-" + run));

				// Deletion is a GET on the list page, and the row is removed outright: the count
				// is 0, and there is no IsDeleted flag to check.
				s.Get("SystemAdmin/frmGroupClassifications.aspx?deptid=" + dept + "&delete=" + id);
				Assert.Equal(0L, Db.Count("select count(*) from smarterticket_issueclass where IssueClassID = @i", "@i", id));
			}
			finally
			{
				AdminSite.DropDepartment(dept);
			}
		}
	}
}
