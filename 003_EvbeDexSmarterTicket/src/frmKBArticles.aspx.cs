/*
 * Lists knowledge-base articles in a HoverGrid, showing either all of them or those in the
 * category given by the categoryid query value, with an edit link and a delete link on each row.
 * On first load DoActions runs before LoadData, so a delete requested in the query string is done
 * before the list is read. Delete links carry DeleteKey and go through a client-side confirmation
 * that uses the DeleteConfirmation script variable registered on every load. The heading shows the
 * selected category as its indented path from the root.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;
using System.Web.Security;
using System.Globalization;

namespace EvbeDex.SmarterTicket
{
	public class frmKBArticles : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddButton;
		protected EvbeDex.Web.Controls.AutoLabel SelectedCategoryLabel;
		protected System.Web.UI.WebControls.Label SelectedCategory;
		protected Web.Controls.HoverGrid HoverGridResults;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackButton;

		public frmKBArticles()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The text sits inside a double-quoted script string, so CRLF becomes the \r\n escape
			// and each double quote is backslash-escaped.
			this.RegisterClientScriptBlock("DeleteMessage", 
				string.Format(@"<script language=javascript>
<!--
var DeleteConfirmation = ""{0}"";
//-->
</script>", PageString("DeleteConfirmation").Replace("\r\n","\\r\\n").Replace("\"","\\\"")));
			
			// Headers are set on every request, postbacks included; column 0 keeps whatever header
			// the markup gives it.
			HoverGridResults.Columns[1].HeaderText = PageString("ArticleID");
			HoverGridResults.Columns[2].HeaderText = PageString("Category");
			HoverGridResults.Columns[3].HeaderText = PageString("Subject");
			HoverGridResults.Columns[4].HeaderText = PageString("Views");
			
			if (!IsPostBack)
			{
				AddButton.NavigateURL = "frmKBArticle.aspx?categoryid=" + Request.QueryString["categoryid"];
				// The category column is shown only for the unfiltered list, since a filtered one
				// would repeat one value on every row.
				HoverGridResults.Columns[2].Visible = (Request.QueryString["categoryid"] == null || Request.QueryString["categoryid"] == "");
				DoActions();
				LoadData();
			}
		}
		
		private void DoActions()
		{
			// Handle the delete action
			string articleid = Request.QueryString["articleid"];
			string action = Request.QueryString["action"];
			// Delete an article
			if (articleid != null && articleid.Length > 0 && action != null && action.Length > 0 && action.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "delete" && Request.QueryString["key"] == DeleteKey) 
			{
				try
				{
					KBArticle.Delete(int.Parse(articleid));
				}
				catch (Exception ex)
				{
					// A failed delete sets the failure message and reports the exception; LoadData
					// still runs and lists the article.
					ResultFailure = PageString("ErrorFailedToDelete");
					ProblemHandler.ReportProblem(ex, "Failed to delete KB Article", true, false);
				}
			}
		}
		
		/// <summary>
		/// Tries each root tree in turn and returns the first path found, or "" when no category
		/// has that id.
		/// </summary>
		public string GetCategoryName(int catid)
		{
			KBCategoryWithChildren[] cats = KBCategoryWithChildren.GetHeirarchy();
			foreach (KBCategoryWithChildren cat in cats)
			{
				string textresult = "";
				if (GetCategoryNameRecurse(catid, cat, ref textresult, 0))
					return textresult;
			}
			return "";
		}
		
		/// <summary>
		/// Builds the path to catid as indented titles joined by &lt;br&gt;. Each call appends its
		/// own line before descending, and on a dead end text is reset to priorText so sibling
		/// branches leave nothing behind. With root A (id 1) and child B (id 2), catid 2 yields "
		/// A&lt;br&gt;" + Root + N + " B".
		/// </summary>
		public bool GetCategoryNameRecurse(int catid, KBCategoryWithChildren cat, ref string text, int level)
		{
			string title = "";
			string priorText = text;
			// Create the level indicator (if any)
			if (level > 0)
			{
				title = GlobalString("Special_IndentListLevelRoot");
				for (int i=0; i < level; i++) title += GlobalString("Special_IndentListLevelN");
			}
			
			title = title + " " + cat.Title;
			text = (text.Length>0)?text + "<br>" + title:title;
			
			if (catid == cat.CategoryID) return true;
			
			foreach (KBCategoryWithChildren subcat in cat.Children)
			{
				if (GetCategoryNameRecurse(catid, subcat, ref text, level + 1))
					return true;
			}
			text = priorText;
			return false;
		}


		private void LoadData()
		{
			string categoryid = Request.QueryString["categoryid"];
			DataTable BDataList = new DataTable();
			
			BDataList.Columns.Add("img",typeof(string));
			BDataList.Columns.Add("articleid",typeof(int));
			BDataList.Columns.Add("category",typeof(string));
			BDataList.Columns.Add("subject",typeof(string));
			BDataList.Columns.Add("views",typeof(int));
			BDataList.Columns.Add("displayorder",typeof(int));
			BDataList.Columns.Add("deletelink",typeof(string));
			BDataList.Columns.Add("editurl",typeof(string));
			
			Hashtable catTitles = new Hashtable();
			
			// Loop thru the categories to load
			EvbeDex.SmarterTicket.Data.KBCategory[] cats = EvbeDex.SmarterTicket.Data.KBCategory.GetAll();
			// Key 0 maps to an empty title, so articles with category 0 get a blank category cell.
			catTitles[0] = "";
			SelectedCategory.Text = PageString("AllArticles");
			if (categoryid != null && categoryid.Length > 0  )
			{
				SelectedCategory.Text = GetCategoryName(int.Parse(categoryid));
			}
			
			foreach (KBCategory cat in cats)
			{
				catTitles[cat.CategoryID] = cat.Title;
			}
			EvbeDex.SmarterTicket.Data.KBArticle[] atls = null;
			if (categoryid != null && categoryid.Length > 0  )
			{
				// The second filter flag is whether an agent is signed in.
				atls = EvbeDex.SmarterTicket.Data.KBArticle.GetAllQuick(int.Parse(categoryid), (UserHelper.CurrentAgent!=null));
			}
			else
			{
				atls = EvbeDex.SmarterTicket.Data.KBArticle.GetAllQuick((UserHelper.CurrentAgent!=null));
			}
			foreach (KBArticle atl in atls)
			{
				DataRow row = BDataList.NewRow();
				// Private articles show the skin's security icon; others get a spacer image.
				if (atl.Private)
					row["img"] = Global.SelectedSkinVPath + "Images/Misc/SecuritySmall.gif";
				else
					row["img"] = EvbeDex.Web.WebPath.VirtualAppPath + "spacer.gif";

                row["articleid"] = atl.ArticleID;
				row["category"] = catTitles[atl.CategoryID];
				row["subject"] = atl.Subject;
				row["views"] = atl.Views;
				row["displayorder"] = atl.DisplayOrder;
				// The subject sits in a single-quoted script string inside a double-quoted onclick
				// attribute. Backslashes are escaped first, so the escapes added after them are
				// not doubled. Single quotes and CRLF are script-escaped, and & and " become
				// entities.
				row["deletelink"] = string.Format("<a href=\"#\" onclick=\"ConfirmDeleteText='{0}'; ConfirmDeleteUrl='{1}'; ConfirmDelete(); return false;\">" + GlobalString("@deleteLower") + "</a>",
					string.Format(PageString("Article") + ": {0}", atl.Subject.Replace(@"\","\\\\").Replace("&","&amp;").Replace("'","\\'").Replace("\r\n","\\r\\n").Replace("\"","&quot;")), string.Format("frmKBArticles.aspx?articleid={0}&action=delete&categoryid={1}&key={2}", atl.ArticleID, Request.QueryString["categoryid"], DeleteKey));
				// The edit link keeps categoryid, so Save and Cancel on the edit page return to
				// this same list.
				row["editurl"] = "frmKBArticle.aspx?edit=" + atl.ArticleID.ToString() + "&categoryid=" + Request.QueryString["categoryid"];
				
				BDataList.Rows.Add(row);
			}
			// The sort is on DefaultView, which DataBind uses for a DataTable source, so rows
			// appear by category title and then by subject.
			BDataList.DefaultView.Sort = "category, subject";
			this.HoverGridResults.DataSource = BDataList;
			this.HoverGridResults.DataBind();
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
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion


	}
}
