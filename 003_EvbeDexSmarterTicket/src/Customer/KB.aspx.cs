/*
 * Renders the public knowledge base home page. It first checks whether the current visitor may see
 * the knowledge base at all. It then fills a category drop-down, builds an HTML list of popular
 * articles for each category in the hierarchy array, and binds a grid of recently changed
 * articles. Whether private categories and articles are shown depends on IsLocalAgent, which the
 * category page also reads. On a postback with search text, Page_Load redirects to KBSearch.aspx
 * through DoSearchButton_Click, and this happens before any list is built. GetPopularArticles and
 * FillCategoryRecursive both walk the category tree depth-first, handling a parent before its
 * children.
 */
namespace EvbeDex.SmarterTicket.Customer
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Text;
	using System.Web;
	using System.Web.Services;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.Web;
    
	public class KB : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SearchArticlesButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackTextImageButton;
		protected System.Web.UI.WebControls.Literal Results;
		protected EvbeDex.Web.Controls.AutoLabel SearchHeaderLabel;
		protected EvbeDex.Web.Controls.AutoLabel KBWelcomeLabel;
		protected System.Web.UI.WebControls.TextBox txtSearch;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton DoSearchButton;
		protected EvbeDex.Web.Controls.AutoLabel CategoriesLabel;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected EvbeDex.Web.Controls.AutoLabel SearchPromptLabel;
		protected EvbeDex.Web.Controls.AutoLabel CategoryLabel;
		protected System.Web.UI.WebControls.DropDownList lstCategory;
		protected EvbeDex.Web.Controls.AutoLabel NewestArticlesLabel;
		protected System.Web.UI.WebControls.Literal NewestResults;
		protected EvbeDex.Web.Controls.HoverGrid HGRecentlyChangedArticles;
		protected System.Web.UI.WebControls.ImageButton btnEnterClick;
		protected System.Web.UI.HtmlControls.HtmlTableRow ResultRow;

		public KB() 
		{
			SkinPart = "Plain";
			DontAuthenticate = true;
		}

	

		/// <summary>
		/// Appends the articles of cat, then those of every descendant, to the end of list, keeping
		/// each category's batch in the order GetAllQuickByPopularity returns it. Nothing is sorted
		/// here, so the caller must order the combined list.
		/// </summary>
		private void GetPopularArticles(KBCategoryWithChildren cat, ArrayList list)
		{
			// Get the root node's articles
			list.InsertRange(list.Count, EvbeDex.SmarterTicket.Data.KBArticle.GetAllQuickByPopularity(cat.CategoryID, IsLocalAgent));

			// foreach children of this root node, recursively call this method
			foreach (KBCategoryWithChildren c in cat.Children)
			{
				GetPopularArticles(c, list);
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			btnEnterClick.ImageUrl = WebPath.VirtualAppPath+"spacer.gif";
			// The button's image is a spacer and its click handler is empty, so on IE it is shrunk
			// to nothing. A click only posts the form, and Page_Load acts on that postback.
			if( Request.Browser.Browser.ToLower(System.Globalization.CultureInfo.InvariantCulture)=="ie")
			{
				btnEnterClick.Width = 0;
				btnEnterClick.Height = 0;
			}

			EvbeDex.SmarterTicket.Data.KBArticle[] aArticles=null;
			int count=0;
			bool hasPermission = false;
			// Anonymous visitors need the public knowledge base setting and signed-in agents need
			// the private one. Without the matching setting, the visitor is redirected to the
			// site's default page.
			if(UserHelper.CurrentAgent == null && Global.Settings.DB_KBEnabledPublic)
				hasPermission = true;
			if(UserHelper.CurrentAgent != null && Global.Settings.DB_KBEnabledPrivate)
				hasPermission = true;
			if(!hasPermission)
				Response.Redirect("../Default.aspx");
			
			if(!IsPostBack)
			{
				FillCategories();
			}
			else
			{
				// On any postback with non-empty search text, the search runs here rather than
				// from a button event. That way any control that posts the form, including
				// btnEnterClick, leads to KBSearch.aspx.
				if(txtSearch.Text.Trim().Length>0)
					DoSearchButton_Click(null,null);
			}
			AutoFocusControl = "txtSearch";				

			///////////////////////////////////////////////////////////////////
			// Most Popular
			///////////////////////////////////////////////////////////////////
			StringBuilder sb = new StringBuilder();
			sb.Append("<TABLE class=\"settingscontent\" cellPadding=\"1\" width=\"100%\">");
			sb.Append("<tr height=5><td colspan=2></td></tr>");

			// Each category in the array gets a header, the popular articles from its whole
			// subtree, and a "more" link to its category page. Only this category's own Private
			// flag is checked; articles gathered from its subcategories are filtered by their own
			// Private flag alone.
			KBCategoryWithChildren[] allCats = KBCategoryWithChildren.GetHeirarchy();
			foreach( KBCategoryWithChildren cat in allCats)
			{
				if(!cat.Private || IsLocalAgent)
				{
					// Header
					sb.Append("<tr><td colspan=2 class=\"kbcategoryname\">");
					sb.Append("");
					sb.Append(cat.Title);
					sb.Append("</td></tr>");

					// Get the top xx subjects
					ArrayList tempcat = new ArrayList();
					GetPopularArticles(cat, tempcat);
					// PopularityComparer orders the whole gathered list at once, so articles from
					// the category and all its subcategories are ranked together rather than batch
					// by batch.
					tempcat.Sort(new EvbeDex.SmarterTicket.Data.KBArticle.PopularityComparer());

					// count restarts for each category, so each category gets its own limit.
					count=0;
					foreach( EvbeDex.SmarterTicket.Data.KBArticle article in tempcat)
					{
						if(!article.Private || IsLocalAgent)
						{
							sb.Append("<tr><td>&nbsp;</td><td class=\"kbcategoryarticle\">");
							sb.Append("<a href=\"KBArticle.aspx?articleid="+article.ArticleID+"\">");
							// The OneLineItemView page string is used as a format with {0} as
							// subject, {1} as view count and {2} as article ID.
							sb.AppendFormat(this.PageString("OneLineItemView"),article.Subject,article.Views,article.ArticleID);
							sb.Append("</a></td></tr>");
							count++;

							// The check comes after the increment. With DB_KBMaxPopularItems at 3
							// the loop stops after the third visible article, and a limit of 0
							// still lets one article through.
							if (count>=Global.Settings.DB_KBMaxPopularItems)
								break;
						}
					}

					// more
					sb.Append("<tr><td width=15>&nbsp;</td><td class=\"kbcategoryarticlemore\">");
					sb.Append("<a href=\"KBCategory.aspx?categoryid="+cat.CategoryID+"\">");
					sb.Append(this.PageString("more"));
					sb.Append("</a></td></tr>");

					// newline
					sb.Append("<tr height=10><td colspan=2></td></tr>");
				}
			}

			sb.Append("</table>");
			
			Results.Text = sb.ToString();

			///////////////////////////////////////////////////////////////////
			// Recently Changed Articles
			///////////////////////////////////////////////////////////////////
			HGRecentlyChangedArticles.Columns[0].HeaderText="&nbsp;"+PageString("ArticleID");
			// Only columns 0, 1, 2 and 4 are retitled; column 3 keeps whatever header it already
			// has.
			HGRecentlyChangedArticles.Columns[1].HeaderText=PageString("Category");
			HGRecentlyChangedArticles.Columns[2].HeaderText=PageString("Subject");
			HGRecentlyChangedArticles.Columns[4].HeaderText=PageString("Views");

			// Create an optimized category cache
			Hashtable categoryCache = new Hashtable();
			EvbeDex.SmarterTicket.Data.KBCategory[] cats = EvbeDex.SmarterTicket.Data.KBCategory.GetAll();
			// Key 0 maps to an empty category so articles with CategoryID 0 still find an entry.
			// An ID with no entry yields null, and the exception thrown at cat.Private is what the
			// catch below swallows.
			categoryCache[0] = new EvbeDex.SmarterTicket.Data.KBCategory();
			foreach(EvbeDex.SmarterTicket.Data.KBCategory c in cats)
				categoryCache[c.CategoryID] = c;

			DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("img",typeof(string)));
			dt.Columns.Add(new DataColumn("articleid",typeof(int)));
			dt.Columns.Add(new DataColumn("category",typeof(string)));
			dt.Columns.Add(new DataColumn("subject",typeof(string)));
			dt.Columns.Add(new DataColumn("views",typeof(int)));
			dt.Columns.Add(new DataColumn("displayorder",typeof(int)));


			// Five times the display limit is fetched because private entries may be skipped for
			// non-local visitors. With a limit of 10, up to 50 articles are read and the loop
			// stops once 10 rows are added.
			aArticles = EvbeDex.SmarterTicket.Data.KBArticle.GetMostRecent(Global.Settings.DB_KBMaxRecentlyChanged*5, IsLocalAgent);
			count=0;
			foreach(EvbeDex.SmarterTicket.Data.KBArticle article in aArticles)
			{	
				try
				{
					EvbeDex.SmarterTicket.Data.KBCategory cat = (EvbeDex.SmarterTicket.Data.KBCategory)categoryCache[article.CategoryID];

					if(cat.Private || article.Private)
						if(!IsLocalAgent)
							continue; // Don't show articles that are marked as private

					DataRow row = dt.NewRow();
					if(article.Private)
						row["img"]=Global.SelectedSkinVPath + "Images/Misc/SecuritySmall.gif";
					else
						row["img"]=EvbeDex.Web.WebPath.VirtualAppPath+"spacer.gif";
					row["articleid"]=article.ArticleID;
					row["category"]=cat.Title;
					row["subject"]=article.Subject;
					row["views"]=article.Views;
					row["displayorder"]=count;	// order of retrieval
					dt.Rows.Add(row);

					count++;
			
					if (count>=Global.Settings.DB_KBMaxRecentlyChanged)
						break;
				}
				catch
				{
					// This can throw an error if the category has been deleted, just skip this entry
				}

			}
			
			// Sort by display order
			dt.DefaultView.Sort = "displayorder";
			// The grid binds to the table's default view, which is sorted on displayorder. Rows
			// therefore keep the GetMostRecent order, minus any skipped entries.
			HGRecentlyChangedArticles.DataSource = dt;
			HGRecentlyChangedArticles.DataBind();
		}

		public static bool IsLocalAgent
		{
			get
			{
				// True only for a signed-in agent with a non-negative AgentID, so anonymous
				// visitors and agents with negative IDs are treated alike when private content is
				// hidden. The property is static, so KBCategory reads it too.
				return ((UserHelper.CurrentAgent!=null) && UserHelper.CurrentAgent.AgentID >= 0);
			}
		}

		public void FillCategories()
		{
			lstCategory.Items.Clear();
			// The leading entry carries the value 0, which DoSearchButton_Click sends as
			// categoryid when it stays selected.
			lstCategory.Items.Add(new ListItem(  PageString("NoParent"),"0"  ));

			KBCategoryWithChildren[] aCats = KBCategoryWithChildren.GetHeirarchy();
			foreach(KBCategoryWithChildren cat in aCats)
			{
				if(!cat.Private || IsLocalAgent)
					FillCategoryRecursive(cat,0);
			}
		}

		/// <summary>
		/// Adds cat and its subtree in pre-order. A private category returns before its children
		/// are visited, so its whole subtree is hidden from non-local visitors.
		/// </summary>
		public void FillCategoryRecursive(KBCategoryWithChildren cat, int level)
		{
			if(cat.Private && !IsLocalAgent)
				return;

			string prefix;
			prefix="";
			// Level 0 gets no prefix. Level n gets the root indent followed by n copies of the
			// level indent, so level 2 becomes Root + N + N.
			if(level>0)
			{
				prefix=GlobalString("Special_IndentListLevelRoot");
				for(int i=0;i<level;i++)
					prefix+=GlobalString("Special_IndentListLevelN");
			}
			lstCategory.Items.Add(new ListItem(prefix+" "+cat.Title,cat.CategoryID.ToString() ));

			foreach(KBCategoryWithChildren child in cat.Children)
			{
				FillCategoryRecursive(child,level+1);
			}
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnEnterClick.Click += new System.Web.UI.ImageClickEventHandler(btnEnterClick_Click);
			this.DoSearchButton.Click += new System.EventHandler(this.DoSearchButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void DoSearchButton_Click(object sender, System.EventArgs e)
		{
			// The search text is URL-encoded so that spaces and ampersands survive in the query.
			// The category is the drop-down's selected value, which is 0 for the leading entry.
			Response.Redirect("KBSearch.aspx?search="+HttpUtility.UrlEncode(txtSearch.Text)+"&categoryid="+lstCategory.SelectedValue);
		}

		/// <summary>
		/// Nothing happens here: the click only posts the form, and Page_Load turns non-empty
		/// search text into the redirect.
		/// </summary>
		private void btnEnterClick_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
		}
		
	}
}
