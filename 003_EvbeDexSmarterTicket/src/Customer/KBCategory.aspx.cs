/*
 * Lists one knowledge base category chosen by the categoryid query value. It shows the category's
 * visible subcategories as links, its visible articles in a grid ordered by views, and a
 * breadcrumb path down from its top-level category. Page_Load runs the same setting check as the
 * other knowledge base pages and loads the category only on the first request. Private content is
 * hidden using KB.IsLocalAgent, and a private category itself is treated like a missing one,
 * leaving the not-found title and empty controls. GetCategoryName and GetCategoryNameRecursive
 * search the whole category tree to build the breadcrumb.
 */
namespace EvbeDex.SmarterTicket.Customer
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Text;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.Data;

	public class KBCategory : CustomPage
	{
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton PrintImageButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator BackToTicketsButtonSep;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddToFavoritesButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackTextImageButton;
		protected EvbeDex.Web.Controls.AutoLabel SubCategoriesLabel;
		protected System.Web.UI.WebControls.Literal SubCategories;
		protected EvbeDex.Web.Controls.AutoLabel AllArticlesLabel;
		protected System.Web.UI.WebControls.Label SubjectLabel;
		protected EvbeDex.Web.Controls.HoverGrid HGResults;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;

		public KBCategory()
		{
			SkinPart = "Plain";
			DontAuthenticate = true;
		}


		private void Page_Load(object sender, System.EventArgs e)
		{
			bool hasPermission = false;
			if(UserHelper.CurrentAgent == null && Global.Settings.DB_KBEnabledPublic)
				hasPermission = true;
			if(UserHelper.CurrentAgent != null && Global.Settings.DB_KBEnabledPrivate)
				hasPermission = true;
			if(!hasPermission)
				Response.Redirect("../Default.aspx");
			
			if(!IsPostBack)
			{
				EnableViewState = false;
				LoadCategory(int.Parse(Request.QueryString["categoryid"]));
			}
		}

		public void LoadCategory(int categoryid)
		{
			
			#region Default title and labels
			// This stays the page title whenever anything in the try block throws, whether for an
			// unknown ID or a hidden private category.
			string title = PageString("ErrorNotFound");
			#endregion

			try
			{
				EvbeDex.SmarterTicket.Data.KBCategory c = EvbeDex.SmarterTicket.Data.KBCategory.Get(categoryid);
				// Throwing jumps straight to the empty catch below, so to non-local visitors a
				// private category looks exactly like an unknown one.
				if(c.Private && !KB.IsLocalAgent)
					throw new InvalidOperationException();

				#region Page title
				title = c.Title;
				#endregion

				#region Subcategories
				// Only direct children are listed, each linking back to this page. Private
				// children appear only when IsLocalAgent is true.
				EvbeDex.SmarterTicket.Data.KBCategory[] cats = c.GetChildren();
				StringBuilder sbCats = new StringBuilder();
				foreach(EvbeDex.SmarterTicket.Data.KBCategory cat in cats)
				{
					if(!cat.Private || KB.IsLocalAgent)
						sbCats.AppendFormat("<a href=\"KBCategory.aspx?categoryid={0}\" class=\"kbcategoryarticle\">{1}</a><br>",cat.CategoryID,cat.Title);
				}
				SubCategories.Text = sbCats.ToString();
				// When no child is visible the built string is empty, and a localized
				// no-subcategories text is shown instead.
				if(SubCategories.Text.Trim().Length == 0)
					SubCategories.Text=PageString("NoSubCategories");
				#endregion

				DataRow row;
				DataTable dt = new DataTable();
				dt.Columns.Add(new DataColumn("img",typeof(string)));
				dt.Columns.Add(new DataColumn("articleid",typeof(int)));
				dt.Columns.Add(new DataColumn("subject",typeof(string)));
				dt.Columns.Add(new DataColumn("views",typeof(int)));
				dt.Columns.Add(new DataColumn("displayorder",typeof(int)));

				#region All Articles in this category
				int counter=0;
				// GetAllQuick is told whether any agent is signed in, while the loop below still
				// hides private articles unless IsLocalAgent is true.
				EvbeDex.SmarterTicket.Data.KBArticle[] aArticles = EvbeDex.SmarterTicket.Data.KBArticle.GetAllQuick(c.CategoryID, UserHelper.CurrentAgent!=null);
				foreach(EvbeDex.SmarterTicket.Data.KBArticle article in aArticles)
				{
					if(!article.Private || KB.IsLocalAgent)
					{
						row = dt.NewRow();
						if(article.Private)
							row["img"]=	Global.SelectedSkinVPath + "Images/Misc/SecuritySmall.gif";
						else
							row["img"]=	EvbeDex.Web.WebPath.VirtualAppPath+"spacer.gif";
						row["articleid"]=article.ArticleID;
						row["subject"]=article.Subject;
						row["views"]=article.Views;
						row["displayorder"]=counter;	// order retrieved
						dt.Rows.Add(row);
						counter++;
					}
				}
				#endregion

				// Sort descending by views
				dt.DefaultView.Sort = "views desc";

				#region Bind multigrids to data
				// Only columns 0, 1 and 3 are retitled. The grid binds to the default view sorted
				// by views, highest first, so displayorder does not decide the row order here.
				HGResults.Columns[0].HeaderText="&nbsp;"+PageString("ArticleID");
				HGResults.Columns[1].HeaderText=PageString("Subject");
				HGResults.Columns[3].HeaderText=PageString("Views");
				HGResults.DataSource = dt;
				HGResults.DataBind();
				#endregion

				#region Current Category Name
				// The breadcrumb is built from the full hierarchy, not from c, so that every
				// ancestor of the category appears in it.
				SubjectLabel.Text=GetCategoryName(c.CategoryID);
				#endregion

			}
			catch
			{}

			Title = title;
			
			// Set page title for other html
			this.Page.RegisterClientScriptBlock("ThisTopicSubject",string.Format(@"
				<script language=""javascript"">
				<!--
					var ThisTopicSubject = ""{0}"";
				//-->
				</script>"
				, title.Replace("\"","\\\"")));

		}

		/// <summary>
		/// Returns the breadcrumb HTML from the first top-level tree that contains catid, or an
		/// empty string when no tree holds it.
		/// </summary>
		public string GetCategoryName(int catid)
		{
			KBCategoryWithChildren[] cats = KBCategoryWithChildren.GetHeirarchy();

			foreach(KBCategoryWithChildren cat in cats)
			{
				string temp = GetCategoryNameRecursive(cat,catid,0);
				if(temp.Length > 0)
					return temp;
			}

			return "";
		}

		/// <summary>
		/// Depth-first search that returns a chain of links from cat down to the category matching
		/// catid, joined by &lt;br&gt;. It returns an empty string when catid is not in this
		/// subtree. A link at depth level&gt;0 is preceded by level-1 spacers, then the root and
		/// level indents. For example, target C under B under root A gives " A&lt;br&gt;" +
		/// Root+N+" B&lt;br&gt;" + Spacer+Root+N+" C".
		/// </summary>
		public string GetCategoryNameRecursive(KBCategoryWithChildren cat, int catid, int level)
		{
			if(cat.CategoryID == catid)
			{
				if(level>0)
				{
					string prefix="";
					for(int i=1;i<level;i++)
						prefix+=GlobalString("Special_IndentListLevelSpacer");
					prefix+=GlobalString("Special_IndentListLevelRoot");
					prefix+=GlobalString("Special_IndentListLevelN");
					return prefix+" <a href=\"KBCategory.aspx?categoryid="+cat.CategoryID+"\">"+cat.Title+"</a>";
				}
				else
				{
					return " <a href=\"KBCategory.aspx?categoryid="+cat.CategoryID+"\">"+cat.Title+"</a>";
				}
			}

			foreach(KBCategoryWithChildren child in cat.Children)
			{
				string temp = GetCategoryNameRecursive(child,catid,level+1);
				// The first child subtree holding catid wins. Its chain is prefixed with this
				// category's own link, so ancestors appear above their descendants.
				if(temp.Length > 0)
				{
					if(level>0)
					{
						string prefix="";
						for(int i=1;i<level;i++)
							prefix+=GlobalString("Special_IndentListLevelSpacer");
						prefix+=GlobalString("Special_IndentListLevelRoot");
						prefix+=GlobalString("Special_IndentListLevelN");
						return prefix+" <a href=\"KBCategory.aspx?categoryid="+cat.CategoryID+"\">"+cat.Title+"</a><br>"+temp;
					}
					else
						return " <a href=\"KBCategory.aspx?categoryid="+cat.CategoryID+"\">"+cat.Title+"</a><br>"+temp;
				}
			}

			return "";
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
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
