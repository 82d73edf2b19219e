/*
 * Knowledge-base search page that lists matching articles in a grid. Page_Load first decides from
 * the KB settings and whether an agent is logged in if the page may be shown, and otherwise
 * redirects. On first load it fills the category dropdown and then searches with the query-string
 * values. On postback it searches with the text box and the selected category. DoSearch filters
 * private articles and categories, builds a DataTable sorted by views for the grid, and saves a
 * search record whose ID goes into every row.
 */
using System;
using System.Globalization;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;

namespace EvbeDex.SmarterTicket.Customer
{
    /// <summary>
    /// Summary description for KBSearch.
    /// </summary>
    public class KBSearch : CustomPage
    {
        protected UserControls.SkinTextImageButton BackTextImageButton;
        protected Web.Controls.AutoLabel SearchHeaderLabel;
        protected Web.Controls.AutoLabel SearchPromptLabel;
        protected System.Web.UI.WebControls.TextBox txtSearch;
        protected UserControls.SkinTextImageButton DoSearchButton;
        protected Web.Controls.AutoLabel CategoryLabel;
        protected System.Web.UI.WebControls.DropDownList lstCategory;
        protected System.Web.UI.WebControls.Literal Results;
        protected Web.Controls.AutoLabel ResultsLabel;
        protected Web.Controls.HoverGrid HGResults;
        protected System.Web.UI.WebControls.ImageButton btnEnterClick;
        protected System.Web.UI.WebControls.TextBox Textbox1;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;

        /// <summary>
        /// Constructor 
        /// </summary>
        public KBSearch()
        {
            SkinPart = "Plain";
            DontAuthenticate = true;
        }

        /// <summary>
        /// Page Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // The enter-key image button gets a spacer image, and on IE it is also shrunk to 0×0
            // pixels so it takes no space.
            btnEnterClick.ImageUrl = Web.WebPath.VirtualAppPath + "spacer.gif";
            if (Request.Browser.Browser.ToLower(CultureInfo.InvariantCulture) == "ie")
            {
                btnEnterClick.Width = System.Web.UI.WebControls.Unit.Pixel(0);
                btnEnterClick.Height = System.Web.UI.WebControls.Unit.Pixel(0);
            }

            // Viewable when there is no agent and the public KB is on, or when there is an agent
            // and the private KB is on; for example, an agent with only the public KB enabled is
            // redirected.
            bool viewable = false;
            if ((UserHelper.CurrentAgent == null) && Global.Settings.DB_KBEnabledPublic)
                viewable = true;
            if ((UserHelper.CurrentAgent != null) && Global.Settings.DB_KBEnabledPrivate)
                viewable = true;
            if (!viewable)
            {
                Response.Redirect("../Default.aspx");
            }

            // Load Page
            if (!IsPostBack)
            {
                // The dropdown is filled before DoSearch so the category that DoSearch selects at
                // its end is among the items.
                FillCategories();
                AutoFocusControl = "txtSearch";

                // A missing or non-numeric categoryid is caught and stays 0, the value of the
                // dropdown's first item.
                int categoryid = 0;
                try
                {
                    categoryid = int.Parse(Request.QueryString["categoryid"]);
                }
                catch
                {
                }

                DoSearch(Request.QueryString["search"], categoryid);
            }
            else
            {
                // A blank or whitespace-only search on postback sends the user back to KB.aspx
                // instead of searching.
                if (txtSearch.Text.Trim().Length > 0)
                {
                    int categoryid = 0;
                    try
                    {
                        categoryid = int.Parse(lstCategory.SelectedValue);
                    }
                    catch
                    {
                    }

                    
                    DoSearch(txtSearch.Text, categoryid);
                }
                else
                {
                    Response.Redirect("KB.aspx");
                }
            }
        }

        /// <summary>
        /// Do Search
        /// </summary>
        /// <param name="search">String to search for</param>
        /// <param name="categoryid">Category to search in</param>
        public void DoSearch(string search, int categoryid)
        {
            // Only columns 0, 1, 2 and 4 get localized headers here.
            HGResults.Columns[0].HeaderText = "&nbsp;" + PageString("ArticleID");
            HGResults.Columns[1].HeaderText = PageString("Category");
            HGResults.Columns[2].HeaderText = PageString("Subject");
            HGResults.Columns[4].HeaderText = PageString("Views");

            System.Collections.Hashtable categoryHash = new System.Collections.Hashtable();
            Data.KBCategory[] catArray = Data.KBCategory.GetAll();
            // Key 0 maps to an empty KBCategory so articles with CategoryID 0 still resolve to a
            // category object.
            categoryHash[0] = new Data.KBCategory();
            foreach (Data.KBCategory category in catArray)
            {
                categoryHash[category.CategoryID] = category;
            }

            System.Data.DataTable results = new System.Data.DataTable();
            results.Columns.Add("img", typeof(string));
            results.Columns.Add("articleid", typeof(int));
            results.Columns.Add("category", typeof(string));
            results.Columns.Add("subject", typeof(string));
            results.Columns.Add("views", typeof(int));
            results.Columns.Add("displayorder", typeof(int));
            // Declared without a type, so the column holds strings, matching the ToString
            // assignment below.
            results.Columns.Add("KBSearchID");

            // Fetches up to five times DB_KBMaxSearchResults candidates, while the loop keeps at
            // most DB_KBMaxSearchResults; with a limit of 10, up to 50 articles are read and at
            // most 10 are shown. The last argument tells the search whether an agent is logged in.
            Data.KBArticle[] articles = Data.KBArticle.Search(search, Global.Settings.DB_KBMaxSearchResults * 5, categoryid, (UserHelper.CurrentAgent != null));
            int disporder = 0;
            foreach (Data.KBArticle article in articles)
            {
                try
                {
                    // If the article's category is not in the table, category is null and the next
                    // line throws, so the empty catch skips that article.
                    Data.KBCategory category = (Data.KBCategory)categoryHash[article.CategoryID];

                    // Make sure that only users authorized to view the selected category are able to view the article. 
                    if (category.Private || article.Private)
                    {
                        // A private article, or any article in a private category, is dropped
                        // unless KB.IsLocalAgent.
                        if (!KB.IsLocalAgent)
                        {
                            continue;
                        }
                    }

                    System.Data.DataRow row = results.NewRow();
                    if (article.Private)
                    {
                        // Private articles that remain get a security icon, and the others get a
                        // spacer so the column stays aligned.
                        row["img"] = Global.SelectedSkinVPath + "Images/Misc/SecuritySmall.gif";
                    }
                    else
                    {
                        row["img"] = Web.WebPath.VirtualAppPath + "spacer.gif";
                    }
                    row["articleid"] = article.ArticleID;
                    row["category"] = category.Title;
                    row["subject"] = article.Subject;
                    row["views"] = article.Views;
                    // displayorder keeps each article's position in the search result order,
                    // counting only the rows that were kept.
                    row["displayorder"] = disporder;

                    results.Rows.Add(row);

                    disporder++;

                    // Counts only added rows, so skipped private articles do not use up the limit.
                    if (disporder >= Global.Settings.DB_KBMaxSearchResults)
                        break;
                }
                catch
                {
                }
            }

            // The grid binds through the table's DefaultView, so rows appear with the most views
            // first, while displayorder still holds the search rank.
            results.DefaultView.Sort = "views desc";

            Data.KBSearch kbsearch = new Data.KBSearch();
            // Saved after filtering, so ResultCount is the number of rows shown, not the number
            // fetched.
            kbsearch.ResultCount = results.Rows.Count;
            kbsearch.SearchDate = DateTime.Now;
            kbsearch.SearchString = System.Web.HttpUtility.HtmlEncode(search);
            kbsearch.Save();

            foreach (System.Data.DataRow row in results.Rows)
            {
                // KBSearchID is read only after Save, and every row gets the same value.
                row["KBSearchID"] = kbsearch.KBSearchID.ToString();
            }

            HGResults.DataSource = results;
            HGResults.DataBind();

            // The search text and category are put back into the form so a postback repeats the
            // same search.
            txtSearch.Text = search;
            lstCategory.SelectedValue = categoryid.ToString();
        }

        public void FillCategories()
        {
            lstCategory.Items.Clear();
            // The first item has value "0", the same default that Page_Load uses when no category
            // parses.
            lstCategory.Items.Add(new System.Web.UI.WebControls.ListItem(PageString("NoParent"), "0"));

            KBCategoryWithChildren[] heirarchy = KBCategoryWithChildren.GetHeirarchy();
            foreach (KBCategoryWithChildren currCategory in heirarchy)
            {
                // Make sure that only users authorized to view the selected category are able to view the list. 
                if (!currCategory.Private || KB.IsLocalAgent)
                {
                    FillCategoryRecursive(currCategory, 0);
                }
            }
        }

        public void FillCategoryRecursive(KBCategoryWithChildren cat, int level)
        {
            // Make sure that only users authorized to view the selected category can add it to the list. 
            if (cat.Private && !KB.IsLocalAgent)
            {
                // Returning here also hides all of the category's children, whatever their own
                // Private flag.
                return;
            }

            string indent = "";
            // Level 0 gets no indent; level 2 gets the root string plus two copies of the level-N
            // string, and a space comes before the title.
            if (level > 0)
            {
                indent = GlobalString("Special_IndentListLevelRoot");
                for (int x=0; x < level; x++)
                {
                    indent += GlobalString("Special_IndentListLevelN");
                }
            }

            lstCategory.Items.Add(new System.Web.UI.WebControls.ListItem(indent + " " + cat.Title, cat.CategoryID.ToString()));

            // Depth-first recursion places each child directly under its parent in the dropdown.
            foreach (KBCategoryWithChildren curchild in cat.Children)
            {
                FillCategoryRecursive(curchild, level + 1);
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// OnInit
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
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
            this.btnEnterClick.Click += new System.Web.UI.ImageClickEventHandler(this.btnEnterClick_Click);
            this.Title = "<font color=red>[$TITLE]</font>";
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void DoSearchButton_Click(object sender, EventArgs e)
        {
            // Both values are URL-encoded into a GET request, so the first-load branch of
            // Page_Load runs the search from the query string.
            Response.Redirect("KBSearch.aspx?search=" + System.Web.HttpUtility.UrlEncode(txtSearch.Text) + "&categoryid=" + System.Web.HttpUtility.UrlEncode(lstCategory.SelectedValue));
        }

        private void btnEnterClick_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {

        }
    }
}
