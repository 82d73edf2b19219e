/*
 * Drives the customer portal over HTTP as a visitor would: the home page, ticket submission with
 * issue type, attachment and captcha, refused submissions, the mailed ticket list, viewing,
 * replying and closing, the knowledge base and its search, the captcha picture and spell checking.
 * Each test checks the returned pages, the rows written and, where mail is sent, the local
 * mailboxes. Captcha pages go through the fixture's hosted copy, and the fixture's IDs fill the
 * forms. GUID fragments keep each run's names apart.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Portal.Tests
{
	/// <summary>
	/// The customer portal as a visitor uses it over HTTP: the started app, and for the captcha
	/// (whose code only the serving process knows) the hosted copy on the same database and mail.
	/// </summary>
	[Collection("Portal")]
	public class CustomerPortalTests
	{
		/// <summary>
		/// Created once by xUnit for the "Portal" collection and shared by every test in it.
		/// </summary>
		private readonly Portal portal;

		public CustomerPortalTests(Portal portal)
		{
			this.portal = portal;
		}

		[Fact]
		public void HomeOffersTheTilesAndHidesTheLoginWhenAsked()
		{
			WebSession s = new WebSession();
			s.Get("Default.aspx");
			Assert.Contains("Submit a Ticket", s.Html);
			Assert.Contains("Search the Knowledge Base", s.Html);
			Assert.Contains("id=\"LoginRow\"", s.Html);
			s.Click("SubmitTicketImage");
			Assert.EndsWith("/Customer/SubmitTicket.aspx", s.Url);

			s.Get("DefaultNL.aspx");
			Assert.Contains("Submit a Ticket", s.Html);
			Assert.DoesNotContain("id=\"LoginRow\"", s.Html);
			// Returning to Default.aspx in the same session still hides the login row, so the
			// choice made through DefaultNL.aspx is kept for the session.
			s.Get("Default.aspx");
			Assert.DoesNotContain("id=\"LoginRow\"", s.Html);
		}

		[Fact]
		public void SubmitTicketWithIssueTypeAndAttachmentStoresAssignsAndMails()
		{
			// "portal-submit " is 14 characters long, so the agent name takes just the GUID
			// fragment, e.g. "portal-agent-1a2b3c4d".
			string subject = "portal-submit " + Guid.NewGuid().ToString("N").Substring(0, 8), agentName = "portal-agent-" + subject.Substring(14);
			Db.Execute("insert into SmarterTicket_Agent (IsAdministrator, UserName, Password, RealName, Signature, AlertAddress, ShowSidebarHelp, RefreshRate_minutes, WebActive, IsPrimaryAdmin, IsDeleted, SignatureIsHtml, MonitorEnabled, MonitorEmailAddress, ForwardingEnabled, IsLDAPAuthenticated)"
				+ " values (0, @u, 'portal-pass', 'Portal Agent', '', 'admin@helpdesk.test', 0, 0, 0, 0, 0, 0, 0, '', 0, 0)", "@u", agentName);
			object agent = Db.Scalar("select AgentID from SmarterTicket_Agent where UserName = @u", "@u", agentName);
			// The new agent joins the fixture's group as an active member; the ticket check below
			// expects the ticket to be assigned to it.
			Db.Execute("insert into SmarterTicket_GroupAgentRelation (AgentID, GroupID, Weight, IsActive, IdleLogoffMinutes, IdleShouldHandoff, IdleShouldAlertAdmin) values (@a, @g, 1, 1, 0, 0, 0)", "@a", agent, "@g", portal.GroupId);
			try
			{
				WebSession s = new WebSession();
				// The hosted copy is used because only its captcha codes can be read and only it
				// has issue classifications switched on.
				s.Get(portal.Hosted.Url + "Customer/SubmitTicket.aspx");
				Assert.Contains("Check Spelling", s.Html);
				// Posting back on the department list fills in that department's issue types,
				// which must include the fixture's one.
				s.PostBack(new Dictionary<string, string> { { "lstDepartments", portal.DepartmentId.ToString() } }, "lstDepartments");
				Assert.Contains("<option value=\"" + portal.IssueTypeId + "\">portal-printer problem</option>", s.Html);
				// The file is uploaded through the UploadButton postback before the ticket is
				// sent, and it is then listed on the page.
				s.PostBackWithFile(new Dictionary<string, string> { { "__EVENTTARGET", "UploadButton" } }, "fiUpload", "portal-note.txt", Encoding.ASCII.GetBytes("printer log"));
				Assert.Contains("portal-note.txt", s.Html);

				Dictionary<string, string> form = new Dictionary<string, string> {
					{ "EmailAddress", Portal.Customer }, { "lstDepartments", portal.DepartmentId.ToString() }, { "Subject", subject },
					{ "IssueType", portal.IssueTypeId.ToString() }, { "txtBody", "<p>The printer jams.</p>" }, { "CaptchaControl1$answer", "WRONG" } };
				// A wrong captcha answer is refused with the picture message, and no ticket with
				// this subject is stored.
				s.Click("SendTextImageButton", form);
				Assert.Contains("do not match the picture", s.Html);
				Assert.Equal(0, Db.Count("select count(*) from SmarterTicket_Ticket where Subject = @s", "@s", subject));

				// The answer is read from the hosted copy's cache for the picture shown on the
				// page just returned.
				form["CaptchaControl1$answer"] = portal.Captcha(s);
				s.Click("SendTextImageButton", form);
				string number = Portal.TicketNumber(s.Html);

				// PriorityLevel 75 and the assignment come from the issue type and group the
				// fixture made. GroupID and OriginalGroupID both name the department's front line
				// group.
				Assert.Equal(1, Db.Count("select count(*) from SmarterTicket_Ticket where TicketNumber = @t and Subject = @s and FromAddress = @f and IsOpen = 1 and GroupID = @g and AgentID = @a and OriginalGroupID = @g and PriorityLevel = 75",
					"@t", number, "@s", subject, "@f", Portal.Customer, "@g", portal.GroupId, "@a", agent));
				Assert.Equal("<p>The printer jams.</p>", Db.Scalar("select BodyHtml from SmarterTicket_Reply where TicketNumber = @t and FromCustomer = 1", "@t", number));
				WebSession customer = new WebSession();
				customer.Get("Customer/ViewTicket.aspx?ticketnum=" + number + "&email=" + Portal.Customer);
				// The message body is shown in a frame whose src is an /Agent/ page; the &amp; in
				// that attribute is turned back into & before requesting it.
				customer.Get(Regex.Match(customer.Html, @"src=""(/Agent/frmReadMail_Body\.aspx[^""]+)""").Groups[1].Value.Replace("&amp;", "&"));
				// The attachment link is relative to the Agent folder, hence the "Agent/" prefix
				// when it is fetched.
				Match attachment = Regex.Match(customer.Html, @"href=""(frmAttachment\.aspx\?attid=\d+)""[^>]*>portal-note\.txt<");
				Assert.True(attachment.Success, "the attachment is not listed");
				string type;
				Assert.Equal("printer log", Encoding.ASCII.GetString(customer.GetBytes("Agent/" + attachment.Groups[1].Value, out type)));
				Assert.True(Db.Count("select count(*) from SmarterTicket_TicketLog where TicketNumber = @t", "@t", number) > 0);

				// The customer mail carries the ticket number in subject and text. The admin
				// mailbox, matching the agent's alert address, gets the notice naming the agent.
				Portal.Mail("customer", "re: [" + number + "] " + subject, "Your ticket number is [" + number + "]");
				Portal.Mail("admin", "Ticket received for '" + agentName + "'", "[" + number + "]");
			}
			finally
			{
				// The agent is retired by flags rather than deleted, and its group membership is
				// made inactive.
				Db.Execute("update SmarterTicket_GroupAgentRelation set IsActive = 0 where AgentID = @a", "@a", agent);
				Db.Execute("update SmarterTicket_Agent set IsDeleted = 1 where AgentID = @a", "@a", agent);
			}
		}

		[Fact]
		public void SubmitTicketRefusesAnEmptySubjectOrEmail()
		{
			string subject = "portal-refused " + Guid.NewGuid().ToString("N").Substring(0, 8);
			WebSession s = new WebSession();
			s.Get("Customer/SubmitTicket.aspx");
			s.Click("SendTextImageButton", new Dictionary<string, string> {
				{ "EmailAddress", Portal.Customer }, { "lstDepartments", portal.DepartmentId.ToString() }, { "Subject", " " }, { "txtBody", "body" } });
			Assert.Contains("Please enter a subject.", s.Html);
			// This post carries only an empty e-mail and the subject; the body from the earlier
			// post is still in the form, as the next assertion shows.
			s.Click("SendTextImageButton", new Dictionary<string, string> { { "EmailAddress", "" }, { "Subject", subject } });
			Assert.Contains("Please enter a valid e-mail address.", s.Html);
			Assert.Contains("body", s.Fields["txtBody"]);
			Assert.Equal(0, Db.Count("select count(*) from SmarterTicket_Ticket where Subject = @s", "@s", subject));
		}

		[Fact]
		public void GetTicketsMailsTheCustomersTicketList()
		{
			// The ticket is made through the hosted copy so that its captcha can be answered.
			string number = portal.Submit("portal-list " + Guid.NewGuid().ToString("N").Substring(0, 8), "Where is my order?");
			WebSession s = new WebSession();
			s.Get("Customer/GetTickets.aspx");
			s.Click("GetTicketsButton", new Dictionary<string, string> { { "EmailAddress", "nobody@helpdesk.test" } });
			Assert.Contains("No tickets were found", s.Html);
			// An unknown address gets a message instead of a list; the customer's address gets a
			// mail that links this ticket's view page.
			s.Click("GetTicketsButton", new Dictionary<string, string> { { "EmailAddress", Portal.Customer } });
			Assert.Contains("has been sent to your e-mail address", s.Html);
			Assert.Contains("Customer/ViewTicket.aspx?ticketnum=" + number, Portal.Mail("customer", "All Tickets", number));
		}

		[Fact]
		public void ViewTicketRepliesAndClosesForTheSenderOnly()
		{
			string subject = "portal-view " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string number = portal.Submit(subject, "The screen flickers.");
			WebSession s = new WebSession();
			// A ticket number paired with another address reveals nothing about the ticket.
			s.Get("Customer/ViewTicket.aspx?ticketnum=" + number + "&email=someone@helpdesk.test");
			Assert.Contains("No ticket with this number", s.Html);
			Assert.DoesNotContain(subject, s.Html);

			s.Get("Customer/ViewTicket.aspx?ticketnum=" + number + "&email=" + Portal.Customer);
			Assert.Contains(subject, s.Html);
			Assert.Contains("The screen flickers.", s.Html);
			s.Click("ReplyButton");
			s.Click("SendResponseButton", new Dictionary<string, string> { { "txtBody", "It still flickers." } });
			Assert.EndsWith("/Default.aspx", s.Url);
			// Two customer replies: the one stored at submission and the one just sent.
			Assert.Equal(2, Db.Count("select count(*) from SmarterTicket_Reply where TicketNumber = @t and FromCustomer = 1", "@t", number));
			Assert.Equal(1, Db.Count("select count(*) from SmarterTicket_Reply where TicketNumber = @t and BodyHtml = 'It still flickers.'", "@t", number));

			s.Get("Customer/ViewTicket.aspx?ticketnum=" + number + "&email=" + Portal.Customer);
			s.Click("CloseButton");
			Assert.Contains("The ticket has been closed.", s.Html);
			Assert.Equal(0, Db.Count("select count(*) from SmarterTicket_Ticket where TicketNumber = @t and IsOpen = 1", "@t", number));
		}

		[Fact]
		public void KnowledgeBaseShowsCategoriesAndPublicArticles()
		{
			string tag = "portal" + Guid.NewGuid().ToString("N").Substring(0, 8);
			try
			{
				// The leading space joins the subject to the tag, which RemoveArticles relies on.
				object article = AddArticle(tag, " toner smudges", "<p>Replace the toner.</p>", false);
				// A private article, which must not appear on any customer page checked below.
				AddArticle(tag, " staff notes", "<p>internal</p>", true);
				object category = Db.Scalar("select CategoryID from SmarterTicket_KBArticle where ArticleID = @a", "@a", article);

				WebSession s = new WebSession();
				s.Get("Customer/KB.aspx");
				Assert.Contains(tag + "-printers", s.Html);
				Assert.Contains(tag + " toner smudges", s.Html);
				Assert.DoesNotContain(tag + " staff notes", s.Html);

				s.Get("Customer/KBCategory.aspx?categoryid=" + category);
				Assert.Contains("KBArticle.aspx?articleid=" + article, s.Html);
				Assert.DoesNotContain(tag + " staff notes", s.Html);

				s.Get("Customer/KBArticle.aspx?articleid=" + article);
				Assert.Contains("Replace the toner.", s.Html);
				// One view of the article page raised its view count from 0 to 1.
				Assert.Equal(1L, Db.Count("select Views from SmarterTicket_KBArticle where ArticleID = @a", "@a", article));
			}
			finally
			{
				RemoveArticles(tag);
			}
		}

		[Fact]
		public void KnowledgeBaseSearchFindsArticlesAndRecordsTheClick()
		{
			string tag = "portal" + Guid.NewGuid().ToString("N").Substring(0, 8);
			try
			{
				object article = AddArticle(tag, " reset the router", "<p>Hold the reset button.</p>", false);

				WebSession s = new WebSession();
				s.Get("Customer/KB.aspx");
				// The search redirects to KBSearch.aspx, and each result link carries the ID of
				// the recorded search.
				s.Click("DoSearchButton", new Dictionary<string, string> { { "txtSearch", tag } });
				Assert.Contains("/Customer/KBSearch.aspx?search=" + tag, s.Url);
				Match link = Regex.Match(s.Html, @"KBArticle\.aspx\?articleid=" + article + @"&amp;KBSearchID=(\d+)");
				Assert.True(link.Success, "the article is not among the results");
				Assert.Equal(1L, Db.Count("select ResultCount from SmarterTicket_KBSearch where KBSearchID = @k and SearchString = @t", "@k", link.Groups[1].Value, "@t", tag));

				s.Get("Customer/KBArticle.aspx?articleid=" + article + "&KBSearchID=" + link.Groups[1].Value);
				Assert.Contains("Hold the reset button.", s.Html);
				// Opening the article through the result link records it as the clicked one.
				Assert.Equal(Convert.ToInt64(article), Db.Count("select ArticleIDClicked from SmarterTicket_KBSearch where KBSearchID = @k", "@k", link.Groups[1].Value));
			}
			finally
			{
				RemoveArticles(tag);
			}
		}

		/// <summary>An article in the category "tag-printers" (made when missing); returns its ID.</summary>
		private static object AddArticle(string tag, string subject, string body, bool isPrivate)
		{
			// The category is top level (parent 0) and public, and is shared by every article with
			// the same tag.
			if (Db.Scalar("select CategoryID from SmarterTicket_KBCategory where Title = @t", "@t", tag + "-printers") == null)
				Db.Execute("insert into SmarterTicket_KBCategory (ParentCategoryID, Title, DisplayOrder, Private) values (0, @t, 1, 0)", "@t", tag + "-printers");
			// Insert-select takes the category's ID by title, so the article lands in the category
			// just found or made.
			Db.Execute("insert into SmarterTicket_KBArticle (CategoryID, DisplayOrder, Subject, Author, Body, Views, DateCreated, DateModified, Private, OtherKeywords)"
				+ " select CategoryID, 1, @s, 'Portal', @b, 0, now(), now(), @p, '' from SmarterTicket_KBCategory where Title = @t",
				"@t", tag + "-printers", "@s", tag + subject, "@b", body, "@p", isPrivate);
			return Db.Scalar("select ArticleID from SmarterTicket_KBArticle where Subject = @s", "@s", tag + subject);
		}

		private static void RemoveArticles(string tag)
		{
			// Subjects start with the tag and a space, so this pattern catches every article of
			// the tag; the articles go before their category.
			Db.Execute("delete from SmarterTicket_KBArticle where Subject like @t", "@t", tag + " %");
			Db.Execute("delete from SmarterTicket_KBCategory where Title = @t", "@t", tag + "-printers");
		}

		[Fact]
		public void CaptchaImageIsServedOnceAsJpeg()
		{
			WebSession s = new WebSession();
			s.Get("Customer/SubmitTicket.aspx");
			Match img = Regex.Match(s.Html, @"src=""([^""]*CaptchaImage\.aspx\?guid=[^""]+)""");
			Assert.True(img.Success);
			string type;
			byte[] jpeg = s.GetBytes(img.Groups[1].Value, out type);
			Assert.Equal("image/jpeg", type);
			// FF D8 is the JPEG start-of-image marker.
			Assert.True(jpeg.Length > 500 && jpeg[0] == 0xFF && jpeg[1] == 0xD8);
			// A second request for the same picture returns an empty body.
			Assert.Empty(s.GetBytes(img.Groups[1].Value, out type));
		}

		[Fact]
		public void SpellCheckPopupListsTheMisspelledWords()
		{
			WebSession s = new WebSession();
			s.Get("Customer/SubmitTicket.aspx");
			// The launcher's arguments are HTML-escaped in the page, so the pattern matches &quot;
			// and captures the popup URL.
			Match open = Regex.Match(s.Html, @"rsOpen\(&quot;frmMain\.txtBody&quot;, &quot;([^&]+)&quot;\)");
			Assert.True(open.Success, "no spell-check launcher");
			s.Get(open.Groups[1].Value);
			s.PostBack(new Dictionary<string, string> { { "rapidSpellWeb$rs_text", "The printter is broken" } });
			// i:4 is the position of "printter" in "The printter is broken", after the four
			// characters "The ".
			Assert.Contains("{w:\"printter\",i:4,s:[", s.Html);
			Assert.Contains("\"printer\"", s.Html);
			Assert.DoesNotContain("{w:\"broken\"", s.Html);
		}
	}
}
