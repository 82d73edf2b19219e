/*
 * Drives the knowledge-base admin pages over HTTP as the signed-in admin, then checks each change
 * directly in the database. The first test builds a parent and a private child category, edits the
 * parent, and deletes it to see its child and articles move up. The second writes a public and a
 * private article, edits one, reads the customer portal, and deletes both through the page's own
 * links. The third submits knowledge-base options and restores the earlier values in a finally
 * block. Every title carries the run string, so the SQL lookups find only this test's rows.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using EvbeDex.Tests.Shared;
using Xunit;

namespace Admin.Tests
{
	/// <summary>Knowledge-base administration (Agent/frmKB*.aspx) as the admin.</summary>
	public class KnowledgeBaseAdminTests
	{
		[Fact]
		public void CategoriesAreAddedNestedEditedAndDeleted()
		{
			// The run string is added to every title below, so the lookups by title return the
			// rows this test created and not those of earlier runs.
			string run = AdminSite.NewRun();
			WebSession s = AdminSite.Admin();
			s.Get("Agent/frmKBCategory.aspx");
			s.Click("SaveButton", new Dictionary<string, string> { { "txtTitle", "admin-kb-" + run }, { "txtDisplayOrder", "7" } });
			// The parent's id is read back from the database because the save gives no id; the
			// child form needs it for lstParentCategory.
			int parent = AdminSite.Id("select CategoryID from smarterticket_kbcategory where Title = @t", "@t", "admin-kb-" + run);
			s.Get("Agent/frmKBCategory.aspx");
			s.Click("SaveButton", new Dictionary<string, string> { { "txtTitle", "admin-kb-child-" + run }, { "lstParentCategory", parent.ToString() }, { "PrivateCategoryCheckBox", "on" } });
			// The lookup only succeeds if the parent choice and the private checkbox were both
			// stored, since it filters on ParentCategoryID and Private = 1.
			int child = AdminSite.Id("select CategoryID from smarterticket_kbcategory where Title = @t and ParentCategoryID = @p and Private = 1", "@t", "admin-kb-child-" + run, "@p", parent);
			Assert.Contains("admin-kb-child-" + run, s.Html);

			// A category cannot be its own parent; editing keeps the stored display order.
			s.Get("Agent/frmKBCategory.aspx?edit=" + parent);
			// The edit form must come back filled with the display order of 7 from the first save.
			Assert.Equal("7", s.Fields["txtDisplayOrder"]);
			// Only the parent list is changed here, and it points the category at itself, so the
			// result text must start with "failure".
			s.Click("SaveButton", new Dictionary<string, string> { { "lstParentCategory", parent.ToString() } });
			Assert.StartsWith("failure", AdminSite.Result(s));
			s.Click("SaveButton", new Dictionary<string, string> { { "lstParentCategory", "0" }, { "txtTitle", "admin-kb-edited-" + run } });
			// The query selects DisplayOrder rather than a count, so 7 must be the stored order of
			// the row that now has the edited title; the save above did not send txtDisplayOrder.
			Assert.Equal(7L, Db.Count("select DisplayOrder from smarterticket_kbcategory where CategoryID = @c and Title = @t", "@c", parent, "@t", "admin-kb-edited-" + run));

			// Deleting the parent moves its child and its articles, whole, up to the top level.
			Db.Execute("insert into smarterticket_kbarticle (CategoryID, DisplayOrder, Subject, Author, Body, Views, DateCreated, DateModified, Private, OtherKeywords) values (@c, 1, @s, 'admin', 'Kept body', 0, now(), now(), 0, 'kept keywords')",
				"@c", parent, "@s", "admin-kb-moved-" + run);
			// The article is inserted straight into the parent before the delete, with a known
			// body and keywords, so the move can be checked field by field.
			s.Get("Agent/frmKBCategories.aspx?categoryid=" + parent + "&action=delete");
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_kbcategory where CategoryID = @c", "@c", parent));
			// A null ParentCategoryID means the child now sits at the top level.
			Assert.Null(Db.Scalar("select ParentCategoryID from smarterticket_kbcategory where CategoryID = @c", "@c", child));
			Assert.Equal(1L, Db.Count("select count(*) from smarterticket_kbarticle where Subject = @s and CategoryID is null and Body = 'Kept body' and OtherKeywords = 'kept keywords'", "@s", "admin-kb-moved-" + run));
			// The moved article no longer belongs to any category, so it is removed by its
			// subject.
			Db.Execute("delete from smarterticket_kbarticle where Subject = @s", "@s", "admin-kb-moved-" + run);
			// The child, now at the top level, is removed through the same delete action.
			s.Get("Agent/frmKBCategories.aspx?categoryid=" + child + "&action=delete");
		}

		[Fact]
		public void ArticlesAreWrittenEditedAndKeptPrivateFromThePortal()
		{
			// Unlike the first test, the category is inserted by SQL with Private = 0, so both
			// articles land in a category the portal can show.
			string run = AdminSite.NewRun();
			Db.Execute("insert into smarterticket_kbcategory (Title, DisplayOrder, Private) values (@t, 1, 0)", "@t", "admin-kbart-" + run);
			int cat = AdminSite.Id("select CategoryID from smarterticket_kbcategory where Title = @t", "@t", "admin-kbart-" + run);
			WebSession s = AdminSite.Admin();
			// The same form is filled twice; only the private pass adds the checkbox.
			foreach (string kind in new[] { "public", "private" })
			{
				s.Get("Agent/frmKBArticle.aspx?categoryid=" + cat);
				// The body mixes a CRLF line break with angle brackets, so the stored form of the
				// plain text can be checked.
				Dictionary<string, string> article = new Dictionary<string, string> {
					{ "txtSubject", "admin-" + kind + "-" + run }, { "txtKeywords", "printer" }, { "txtResponseBodyPlain", "Open the tray.\r\nRemove the <paper>." } };
				if (kind == "private")
					article["PrivateCategoryCheckBox"] = "on";
				s.Click("SaveButton", article);
			}
			// The saved body turns the line break into <br> and HTML-encodes the angle brackets,
			// so plain text typed by the admin is stored as HTML.
			Assert.Equal("Open the tray.<br>Remove the &lt;paper&gt;.", Db.Scalar("select Body from smarterticket_kbarticle where Subject = @s and Private = 0", "@s", "admin-public-" + run));
			int privateId = AdminSite.Id("select ArticleID from smarterticket_kbarticle where Subject = @s and Private = 1", "@s", "admin-private-" + run);

			// The subject includes the run string and the kind, so this lookup needs no Private
			// filter.
			int publicId = AdminSite.Id("select ArticleID from smarterticket_kbarticle where Subject = @s", "@s", "admin-public-" + run);
			s.Get("Agent/frmKBArticle.aspx?edit=" + publicId + "&categoryid=" + cat);
			Assert.Equal("printer", s.Fields["txtKeywords"]);
			// Only the subject and display order are posted. The reload after it shows that the
			// new order was stored.
			s.Click("SaveButton", new Dictionary<string, string> { { "txtSubject", "admin-public-edited-" + run }, { "txtDisplayOrder", "7" } });
			Assert.Contains("admin-public-edited-" + run, s.Html);
			s.Get("Agent/frmKBArticle.aspx?edit=" + publicId + "&categoryid=" + cat);
			Assert.Equal("7", s.Fields["txtDisplayOrder"]);

			// A new WebSession with no sign-in views the customer category page. It must list the
			// public article under its edited subject and leave out the private one.
			string portal = new WebSession().Get("Customer/KBCategory.aspx?categoryid=" + cat);
			Assert.Contains("admin-public-edited-" + run, portal);
			Assert.DoesNotContain("admin-private-" + run, portal);

			// Only the page's own delete link, which carries the session's key, deletes.
			s.Get("Agent/frmKBArticles.aspx?articleid=" + privateId + "&action=delete&categoryid=" + cat);
			// The bare URL without the session's key leaves the private article in place.
			Assert.Equal(1L, Db.Count("select count(*) from smarterticket_kbarticle where ArticleID = @a", "@a", privateId));
			foreach (int id in new[] { privateId, publicId })
				s.Get("Agent/" + WebUtility.HtmlDecode(Regex.Match(s.Html, @"frmKBArticles\.aspx\?articleid=" + id + "&action=delete[^']*").Value));
			Assert.Equal(0L, Db.Count("select count(*) from smarterticket_kbarticle where ArticleID in (@a, @b)", "@a", privateId, "@b", publicId));
			// The category was inserted by SQL, so it is removed by SQL once both articles are
			// gone.
			Db.Execute("delete from smarterticket_kbcategory where CategoryID = @c", "@c", cat);
		}

		[Fact]
		public void OptionsTakeWholeNumbersOnly()
		{
			WebSession s = AdminSite.Admin();
			s.Get("Agent/frmKBOptions.aspx");
			// The form's current values are copied so the finally block can post them back,
			// whatever the assertions do.
			Dictionary<string, string> before = new Dictionary<string, string>(s.Fields);
			try
			{
				// Zero search results is refused; the result text must start with "failure".
				s.Click("SaveButton", new Dictionary<string, string> { { "txtNumSearchResults", "0" } });
				Assert.StartsWith("failure", AdminSite.Result(s));
				// Whole numbers above zero are accepted, and each lands in its own global setting:
				// txtNumSearchResults in KBMaxSearchResults and txtNumRecentlyEdited in
				// KBMaxRecentlyChanged.
				s.Click("SaveButton", new Dictionary<string, string> { { "txtNumSearchResults", "31" }, { "txtNumRecentlyEdited", "6" } });
				Assert.StartsWith("success", AdminSite.Result(s));
				Assert.Equal("31", Db.Scalar("select SettingValue from smarterticket_globalsettings where SettingName = 'KBMaxSearchResults'"));
				Assert.Equal("6", Db.Scalar("select SettingValue from smarterticket_globalsettings where SettingName = 'KBMaxRecentlyChanged'"));
			}
			finally
			{
				// The form is loaded again so the post back goes to a fresh page, and it is then
				// filled with the saved values before SaveButton is clicked.
				s.Get("Agent/frmKBOptions.aspx");
				s.Fields = before;
				s.Click("SaveButton");
			}
		}
	}
}
