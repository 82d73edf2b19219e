/*
 * Lists every knowledge-base category as one grid row in tree order, and deletes a category named
 * in the query string. On the first request Page_Load runs DoActions before LoadCategories, so a
 * deleted category is already gone when the grid is built. LoadCategories walks the hierarchy from
 * its roots, and FillParentRecursive adds a row for each node before recursing into its children
 * one level deeper. Each row's delete link sets the client-side ConfirmDeleteText and
 * ConfirmDeleteUrl variables and calls ConfirmDelete, and the URL it carries leads back to this
 * page with action=delete.
 */
namespace EvbeDex.SmarterTicket
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing.Printing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Security;
	using EvbeDex.SmarterTicket.HelperClasses;

	/// <summary>
	/// Summary description for frmKBCategories.
	/// </summary>
	public class frmKBCategories : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected UserControls.SkinTextImageButton AddButton;
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;

		public frmKBCategories()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The localized message goes inside a double-quoted JavaScript string, so CRLF pairs
			// become \r\n escapes and double quotes are backslash-escaped to keep the literal on
			// one line and closed in the right place.
			RegisterClientScriptBlock("DeleteMessage", string.Format(
@"<script language=javascript>
<!--
var DeleteConfirmation = ""{0}"";
//-->
</script>", PageString("DeleteConfirmation").Replace("\r\n","\\r\\n").Replace("\"", "\\\"")));

			// Headers are localized on every request, postbacks included.
			HoverGridResults.Columns[1].HeaderText = PageString("Category");
			HoverGridResults.Columns[2].HeaderText = PageString("DisplayOrder");

			if(!this.IsPostBack)
			{
				DoActions();
				LoadCategories();
			}
		}
		private void DoActions()
		{
			string catidi = Request.QueryString["categoryid"];
			string action = Request.QueryString["action"];

			// A delete happens only when categoryid is non-empty and action equals delete in any
			// letter case; any other action is ignored.
			if(catidi != null && catidi.Length > 0 && action != null && action.Length > 0 && action.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "delete")
			{
				try
				{
					// A non-numeric id makes Int32.Parse throw, which lands in the catch below
					// along with any failure from the data calls.
					SmarterTicket.Data.KBCategory cat = SmarterTicket.Data.KBCategory.Get(Int32.Parse(catidi));

					// move the children of the deleted item to the parent level
					foreach(SmarterTicket.Data.KBCategory child in cat.GetChildren())
					{
						child.ParentCategoryID = cat.ParentCategoryID;
						child.Save();
					}

					{
						// move the articles to the parent so they don't get deleted too
						Data.KBArticle[] articles = SmarterTicket.Data.KBArticle.GetAllQuick(cat.CategoryID, UserHelper.CurrentAgent != null);
						// The second GetAllQuick argument is true only when a current agent is
						// set. Each listed article is fetched again with KBArticle.Get, and that
						// object, not the list entry, is changed and saved.
						foreach(Data.KBArticle quick in articles)
						{
							Data.KBArticle art = Data.KBArticle.Get(quick.ArticleID);
							art.CategoryID = cat.ParentCategoryID;
							art.Save();
						}

						// Delete runs only after every child and article has been re-pointed; an
						// exception during the moves skips it.
						Data.KBCategory.Delete(cat.CategoryID);
					}
				}
				catch(Exception ex)
				{
					// A failure shows the localized error and passes the exception to
					// ProblemHandler; Page_Load still calls LoadCategories afterward, so the grid
					// is shown either way.
					ResultFailure = PageString("ErrorFailedToDelete");
					ProblemHandler.ReportProblem(ex, "Failed to delete KB Category", true, false);
				}
			}
		}

		private void LoadCategories()
		{
			// The table receives one row per category, in the order FillParentRecursive visits
			// them.
			System.Data.DataTable dt = new DataTable();

			dt.Columns.Add("img", typeof(string));
			dt.Columns.Add("category", typeof(string));
			dt.Columns.Add("displayorder", typeof(int));
			dt.Columns.Add("deletelink", typeof(string));
			dt.Columns.Add("articleslink", typeof(string));
			dt.Columns.Add("editurl", typeof(string));

			SmarterTicket.Data.KBCategoryWithChildren[] arr = SmarterTicket.Data.KBCategoryWithChildren.GetHeirarchy();
			foreach(SmarterTicket.Data.KBCategoryWithChildren cat in arr)
			{
				this.FillParentRecursive(cat, 0, dt);
			}

			HoverGridResults.DataSource = dt;
			HoverGridResults.DataBind();
		}

		/// <summary>
		/// Adds a row for item, then for each descendant depth first, so every child appears
		/// directly below its parent. Level 0 gets no indent; level n gets the root marker plus n
		/// copies of the level marker, so level 2 is root, N, N.
		/// </summary>
		public void FillParentRecursive(SmarterTicket.Data.KBCategoryWithChildren item, int level, System.Data.DataTable dt)
		{
			string indent = "";
			if(level > 0)
			{
				indent = GlobalString("Special_IndentListLevelRoot");
				for(int i = 0; i < level; i++)
				{
					indent = indent + GlobalString("Special_IndentListLevelN");
				}
			}
			System.Data.DataRow dr = dt.NewRow();
			// Private categories show the security icon; the others get a spacer image.
			if(item.Private)
				dr["img"] = Global.SelectedSkinVPath + "Images/Misc/SecuritySmall.gif";
			else
				dr["img"] = EvbeDex.Web.WebPath.VirtualAppPath + "spacer.gif";

			dr["category"] = indent + " " + item.Title.Trim();

			// Display order is the row's position in the walk, not the stored DisplayOrder: roots
			// A (with children A1 and A2) and B get 0, 1, 2 and 3.
			dr["displayorder"] = dt.Rows.Count;

			// The title is escaped for a single-quoted JavaScript string, backslashes first so the
			// backslashes added after them are not doubled, and then HTML-encoded because the
			// script sits inside an onclick attribute.
			dr["deletelink"] = string.Format(@"<a href=""#"" onclick=""ConfirmDeleteText='{0}'; ConfirmDeleteUrl='{1}'; ConfirmDelete(); return false;"">" + GlobalString("@deleteLower") + "</a>", HttpUtility.HtmlEncode(string.Format(PageString("Category")+": {0}", item.Title.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r\n","\\r\\n").Replace("\"", "\\\"") )), string.Format("frmKBCategories.aspx?categoryid={0}&action=delete", item.CategoryID));
			dr["articleslink"] = @"<a href=""frmKBArticles.aspx?categoryid=" + item.CategoryID.ToString() + @""">" + PageString("ViewArticles") + @"</a>";

			dr["editurl"] = "frmKBCategory.aspx?edit=" + item.CategoryID.ToString();

			dt.Rows.Add(dr);

			foreach(SmarterTicket.Data.KBCategoryWithChildren child in item.Children)
				this.FillParentRecursive(child, level+1, dt);
		}
		
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
