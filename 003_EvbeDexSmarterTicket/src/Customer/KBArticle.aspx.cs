/*
 * Shows one knowledge base article chosen by the articleid query value. Page_Load runs the same
 * public/private setting check as the other knowledge base pages. On first load it calls
 * LoadArticle and, when a KBSearchID is present, records the viewed article on that search record.
 * LoadArticle fills the labels, keeps private articles and categories from anonymous visitors,
 * counts a view for non-agents, and offers agents an edit link. It also publishes the title both
 * as the page title and as a JavaScript variable, and any failure while loading leaves the
 * not-found title in place.
 */
namespace EvbeDex.SmarterTicket.Customer
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using EvbeDex.SmarterTicket.HelperClasses;

	using EvbeDex.SmarterTicket.Data;

	public class KBArticle : CustomPage
	{
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton PrintImageButton;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator BackToTicketsButtonSep;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackTextImageButton;
		protected EvbeDex.Web.Controls.AutoLabel SearchHeaderLabel;
		protected EvbeDex.Web.Controls.AutoLabel KBWelcomeLabel;
		protected System.Web.UI.WebControls.TextBox txtSearch;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton DoSearchButton;
		protected EvbeDex.Web.Controls.AutoLabel CategoriesLabel;
		protected System.Web.UI.WebControls.Literal Results;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTableRow Tr1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddToFavoritesButton;
		protected System.Web.UI.WebControls.Label ArticleIDLabel2;
		protected EvbeDex.Web.Controls.AutoLabel ArticleIDLabel;
		protected System.Web.UI.WebControls.Label AuthorLabel;
		protected System.Web.UI.WebControls.Label CreatedLabel;
		protected System.Web.UI.WebControls.Label ModifiedLabel;
		protected System.Web.UI.WebControls.Label ViewsLabel;
		protected System.Web.UI.WebControls.Literal SubjectLabel;
		protected System.Web.UI.WebControls.Label URLLink;
		protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator EditArticleButtonSep;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton EditArticleButton;
		protected EvbeDex.Web.Controls.AutoLabel ArticleInfoLabel;
		protected EvbeDex.Web.Controls.AutoLabel AuthorIDLabel;
		protected EvbeDex.Web.Controls.AutoLabel CreatedIDLabel;
		protected EvbeDex.Web.Controls.AutoLabel ModifiedIDLabel;
		protected EvbeDex.Web.Controls.AutoLabel ViewsIDLabel;
		protected EvbeDex.Web.Controls.AutoLabel RelatedLinksLabel;
		protected EvbeDex.Web.Controls.AutoLabel NoRelatedLinksLabel;
		protected EvbeDex.Web.Controls.AutoLabel ThisURLLabel;
		protected System.Web.UI.HtmlControls.HtmlTableRow Tr2;

		public KBArticle()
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
				// A postback skips LoadArticle, and view state is off, so the article's fields are
				// filled only on the first request.
				EnableViewState = false;

				try
				{
					// A non-numeric articleid raises the FormatException handled below. The same
					// value is parsed again for search tracking.
					LoadArticle(int.Parse(Request.QueryString["articleid"]));

					if(Request.QueryString["KBSearchID"]!=null)
					{
						// KB Search tracking
						try
						{
							// Tracking failures, such as a bad or unknown search ID, are swallowed
							// so they do not stop the article from showing.
							int search = int.Parse(Request.QueryString["KBSearchID"]);
							
							EvbeDex.SmarterTicket.Data.KBSearch temp = EvbeDex.SmarterTicket.Data.KBSearch.Get(search);
							temp.ArticleIDClicked=int.Parse(Request.QueryString["articleid"]);
							temp.Save();
						}
						catch
						{
						}

					}
				}
				catch(FormatException)
				{
					// The problem report includes the raw ID and the referrer (or an empty string
					// when there is none) before the visitor is sent back to the knowledge base
					// home.
					ProblemHandler.ReportProblem("Article ID '"+Request.QueryString["articleid"]+"' not found - Referrer="+(Request.UrlReferrer!=null ? Request.UrlReferrer.ToString() : ""), true, false);
					Response.Redirect("KB.aspx");	
				}
			}
		}

		public void LoadArticle(int articleID)
		{
			// The shareable link is the absolute URL cut at the first '&'. For example,
			// ...KBArticle.aspx?articleid=5&KBSearchID=9 becomes ...KBArticle.aspx?articleid=5
			// when articleid comes first, so tracking values after it are dropped.
			URLLink.Text = Request.Url.AbsoluteUri;
			if(URLLink.Text.IndexOf("&")!=-1)
			{
				try
				{
					URLLink.Text = URLLink.Text.Substring(0,URLLink.Text.IndexOf("&"));
				}
				catch
				{
				}
			}

			// title keeps the not-found text whenever anything below throws, such as for an
			// unknown article ID.
			string title = PageString("ErrorNotFound");

			try
			{
				EvbeDex.SmarterTicket.Data.KBArticle a = EvbeDex.SmarterTicket.Data.KBArticle.Get(articleID);
				ArticleIDLabel2.Text = a.ArticleID.ToString();
				AuthorLabel.Text = a.Author;
				CreatedLabel.Text = a.DateCreated.ToShortDateString();
				ModifiedLabel.Text = a.DateModified.ToShortDateString();
				ViewsLabel.Text = a.Views.ToString("N0");
				Results.Text = a.Body;

				SubjectLabel.Text = a.Subject;
		
				// Private articles get a security icon before the subject and are closed to
				// anonymous visitors. Any signed-in agent passes, whatever its AgentID.
				if(a.Private)
				{
					SubjectLabel.Text = "<img border=0 align=absmiddle src='" + Global.SelectedSkinVPath + "Images/Misc/SecuritySmall.gif'> " + SubjectLabel.Text;
					if(UserHelper.CurrentAgent == null)
						Response.Redirect("../Default.aspx");
				}

				EvbeDex.SmarterTicket.Data.KBCategory kbc = EvbeDex.SmarterTicket.Data.KBCategory.Get(a.CategoryID);
				// The category is checked as well, so even a public article in a private category
				// is closed to anonymous visitors.
				if(kbc.Private && UserHelper.CurrentAgent == null)
					Response.Redirect("../Default.aspx");

				#region Page Title
				title = a.Subject;
				#endregion	

				#region Increment views if not admin
				// Views are counted only when KB.IsLocalAgent would be false: when no agent is
				// signed in, or the agent's AgentID is negative.
				if(UserHelper.CurrentAgent == null || UserHelper.CurrentAgent.AgentID < 0)
					a.IncViews();
				#endregion

				#region Edit Article Functionality
				if(UserHelper.CurrentAgent == null)
				{
					EditArticleButton.Visible = false;
					EditArticleButtonSep.Visible = false;
				}
				else
				{
					EditArticleButton.Visible = true;
					EditArticleButtonSep.Visible = true;
					EditArticleButton.NavigateTarget="_blank";
					// Signed-in agents get an edit link that opens the agent editor in a new
					// window, passing the article and its category.
					EditArticleButton.NavigateURL = "../Agent/frmKBArticle.aspx?edit="+a.ArticleID+"&categoryid="+a.CategoryID;
				}
				#endregion
			}
			catch
			{}
			
			// The title is also exposed to client script as ThisTopicSubject. Double quotes are
			// backslash-escaped, so a subject like Say "hi" becomes Say \"hi\" and stays inside
			// the JavaScript string literal.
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
