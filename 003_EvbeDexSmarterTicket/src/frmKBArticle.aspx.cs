/*
 * Creates a knowledge-base article, or edits the one named by the edit query value. On first load
 * it sets up the compose area, fills the category list as an indented tree, preselects the
 * category from the query and loads the article when edit is given. Saving copies the form onto
 * the stored or a new article, saves it and redirects to the article list for the same category.
 * The browser's rich-capable test is repeated in setup, load and save, so the body is always read
 * from the box that was shown. Plain mode converts HTML to text on load and HTML-encodes it with
 * <br> line breaks on save.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;
using Com.Keyoti.RapidSpell;

namespace EvbeDex.SmarterTicket
{
	public class frmKBArticle : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelButton;
		protected EvbeDex.Web.Controls.AutoLabel CategoryLabel;
		protected System.Web.UI.WebControls.DropDownList lstCategory;
		protected EvbeDex.Web.Controls.AutoLabel SubjectLabel;
		protected System.Web.UI.WebControls.TextBox txtTitle;
		protected EvbeDex.Web.Controls.AutoLabel AuthorLabel;
		protected System.Web.UI.WebControls.TextBox Textbox1;
		protected EvbeDex.Web.Controls.AutoLabel ViewsLabel;
		protected System.Web.UI.WebControls.TextBox Textbox2;
		protected EvbeDex.Web.Controls.AutoLabel DisplayOrderLabel;
		protected System.Web.UI.WebControls.TextBox txtDisplayOrder;
		protected EvbeDex.Web.Controls.AutoLabel OptionsLabel;
		protected EvbeDex.Web.Controls.AutoCheckbox PrivateCategoryCheckBox;
		protected System.Web.UI.WebControls.TextBox txtResponseBodyPlain;
		protected FreeTextBoxControls.FreeTextBox txtResponseBody;
		protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;
		protected System.Web.UI.WebControls.TextBox txtSubject;
		protected System.Web.UI.WebControls.TextBox txtAuthor;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
		protected EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected System.Web.UI.WebControls.Label lblViews;
		protected EvbeDex.Web.Controls.AutoLabel OtherKeywordsLabel;
		protected System.Web.UI.WebControls.TextBox txtKeywords;
		protected System.Web.UI.HtmlControls.HtmlTableRow Tr1;

		public frmKBArticle()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			RapidSpellWebLauncher2.LicenseKey = "YOUR_RAPIDSPELL_LICENSE_KEY";
			SpellCheckHelper.SetupDictionaryControl(RapidSpellWebLauncher2);

			if (!IsPostBack)
			{
				// Cancel returns to the list for the category the page was opened with; an empty
				// categoryid makes that list show all articles.
				CancelButton.NavigateURL = "frmKBArticles.aspx?categoryid=" + Request.QueryString["categoryid"];
				AutoFocusControl = "txtSubject";

				SetupComposeArea();
				
				// Default display order for a new article; LoadArticle overwrites it when editing.
				txtDisplayOrder.Text = "1000";
				
				FillCategories();
				
				// The list must be filled before this, because SelectedValue needs a matching
				// item; an id not in the list throws, and the empty catch leaves the first, "no
				// parent" entry selected.
				try 
				{
					if(Request.QueryString["categoryid"] != null && Request.QueryString["categoryid"] != "")
						lstCategory.SelectedValue = Request.QueryString["categoryid"];
				}
				catch {}
				
				// A new article defaults to the current agent's name and 0 views; LoadArticle
				// replaces both for an existing one.
				txtAuthor.Text = UserHelper.CurrentAgent.FormattedNameRealFirst;
				lblViews.Text = "0";
				
				if(Request.QueryString["edit"] != null && Request.QueryString["edit"] != "")
				{
					// A non-numeric edit value or a failed load is swallowed, so the page still
					// shows the defaults above plus whatever LoadArticle had filled before
					// failing.
					try {LoadArticle(int.Parse(Request.QueryString["edit"]));}
					catch {}
				}
			}
		}
		
		/// <summary>
		/// Shows exactly one of the two body controls and points the spell checker at it by its
		/// client-side name; IgnoreXML is on only for the rich box, whose text is HTML.
		/// </summary>
		private void SetupComposeArea()
		{
			if (FreeTextBoxControls.Support.BrowserInfo.GetBrowserInfo(System.Web.HttpContext.Current).IsRichCapable)
			{
				FreeTextBoxHelper.Setup(txtResponseBody);
				txtResponseBody.DownLevelCols = 80;
				txtResponseBody.DownLevelRows = 14;
				txtResponseBody.Visible = true;
				txtResponseBodyPlain.Visible = false;
				txtResponseBody.BreakMode = FreeTextBoxControls.BreakMode.Paragraph;
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtResponseBody";
				RapidSpellWebLauncher2.TextComponentInterface = TextComponentInterfaceType.FreeTextBox;
				RapidSpellWebLauncher2.IgnoreXML = true;
			}
			else
			{
				RapidSpellWebLauncher2.TextComponentName = "Form1.txtResponseBodyPlain";
				RapidSpellWebLauncher2.TextComponentInterface = TextComponentInterfaceType.TextBox;
				RapidSpellWebLauncher2.IgnoreXML = false;
				txtResponseBody.Visible = false;
				txtResponseBodyPlain.Visible = true;
			}
		}
		
		/// <summary>
		/// Fills every field from the stored article and expects lstCategory already filled, since
		/// selecting a category missing from the list throws. Rich mode gets the body HTML as
		/// stored; plain mode gets it converted to text and trimmed.
		/// </summary>
		public void LoadArticle(int articleid)
		{
			KBArticle kbarticle = KBArticle.Get(articleid);
			
			txtAuthor.Text = kbarticle.Author;
			lstCategory.SelectedValue = kbarticle.CategoryID.ToString();
			PrivateCategoryCheckBox.Checked = kbarticle.Private;
			txtSubject.Text = kbarticle.Subject;
			txtKeywords.Text = kbarticle.OtherKeywords;	
			txtDisplayOrder.Text = kbarticle.DisplayOrder.ToString();
			lblViews.Text = kbarticle.Views.ToString();
			if (FreeTextBoxControls.Support.BrowserInfo.GetBrowserInfo(System.Web.HttpContext.Current).IsRichCapable)
            	txtResponseBody.Text = kbarticle.Body;
			else
				txtResponseBodyPlain.Text = HtmlConverter.HtmlToPlainText(kbarticle.Body).Trim();
		}

		/// <summary>
		/// Rebuilds the list from scratch: a "0" entry first, then each root tree depth-first, so
		/// every category follows its parent.
		/// </summary>
		public void FillCategories()
		{
			lstCategory.Items.Clear();
			lstCategory.Items.Add(new ListItem(PageString("NoParent"), "0"));
			KBCategoryWithChildren[] cats = KBCategoryWithChildren.GetHeirarchy();
			foreach (KBCategoryWithChildren cat in cats)
			{
				FillCategoryRecursive(cat, 0);
			}
		}
		
		/// <summary>
		/// Prefix by depth: nothing at level 0, otherwise the root indent string plus one N string
		/// per level; level 2 gives Root+N+N, then a space and the title.
		/// </summary>
		public void FillCategoryRecursive(KBCategoryWithChildren cat, int level)
		{
			string title = "";
			// Create the level indicator (if any)
			if (level > 0) 
			{
				title = GlobalString("Special_IndentListLevelRoot");
				for (int i=0; i < level; i++) title += GlobalString("Special_IndentListLevelN");
			}
			
			lstCategory.Items.Add(new ListItem(title + " " + cat.Title, cat.CategoryID.ToString()));
			foreach (KBCategoryWithChildren subcat in cat.Children)
			{
				FillCategoryRecursive(subcat, level + 1);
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
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Starts as a new article (ArticleID 0) and switches to the stored one only if edit parses
		/// and loads; otherwise Save creates a new record.
		/// </summary>
		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			KBArticle kbarticle = new KBArticle();
			if(Request.QueryString["edit"] != null && Request.QueryString["edit"] != "")
			{
				try {kbarticle = KBArticle.Get(int.Parse(Request.QueryString["edit"]));}
				catch {}
			}
			
			kbarticle.Author = txtAuthor.Text;
			// Plain text is encoded before CRLF becomes <br>, matching how frmDynamicText shows
			// text bodies.
			if (FreeTextBoxControls.Support.BrowserInfo.GetBrowserInfo(System.Web.HttpContext.Current).IsRichCapable)
				kbarticle.Body = txtResponseBody.Text;
			else
				kbarticle.Body = HttpUtility.HtmlEncode(txtResponseBodyPlain.Text.Trim()).Replace("\r\n","<br>");
			// The "0" entry of the list saves the article with category id 0.
			kbarticle.CategoryID = int.Parse(lstCategory.SelectedValue);
			// DateCreated is set only for a new article, while DateModified is refreshed on every
			// save.
			if (kbarticle.ArticleID == 0)
				kbarticle.DateCreated = DateTime.Now;
			kbarticle.DateModified = DateTime.Now;
			kbarticle.Private = PrivateCategoryCheckBox.Checked;
			kbarticle.Subject = txtSubject.Text;
			kbarticle.OtherKeywords = txtKeywords.Text;
			// A non-numeric display order throws a FormatException, which this handler does not
			// catch.
			kbarticle.DisplayOrder = Int32.Parse(txtDisplayOrder.Text);
			kbarticle.Save();
			
			Response.Redirect("frmKBArticles.aspx?categoryid=" + Request.QueryString["categoryid"]);
		}
	}
}
