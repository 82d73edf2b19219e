namespace SMWeb.Skins._controls
{
	using System;
	using System.Web.UI.WebControls;
	using EvbeDex.SmarterTicket.HelperClasses;

	/// <summary>
	///		Summary description for ContentControl.
	///		</summary>
	public class ContentControl : System.Web.UI.UserControl
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Walks up the Parent chain from this control and returns the first ancestor that is a
		/// CustomPage. It returns null when no ancestor is one, and the page-based properties below
		/// then fail on the null reference.
		/// </summary>
		public CustomPage ParentPage
		{
			get
			{
				CustomPage tst = null;
				System.Web.UI.Control si = this;
				while (!(si is CustomPage) && si != null)
				{
					si = si.Parent;
					if (si is CustomPage) tst = (CustomPage) si;
				}
				return tst;
			}
		}
		public string PageTitle
		{
			get
			{
				object pt = ParentPage.HTMLTitle;
				if (pt != null) return (string) pt;
				return String.Empty;
			}
		}
		public string HeadItems
		{
			get
			{
				return ParentPage.HeadItems;
			}
		}
		public string Copyright
		{
			get
			{
				// The year passed into the first resource string is never below 2005: a clock
				// reading 2004 still yields 2005, and later years pass through unchanged.
				return string.Format(EvbeDex.Web.ResourceManager.GetGlobalResourceString("@Copyright1"), (int) Math.Max(2005, (int) DateTime.Now.Year)) + " " + EvbeDex.Web.ResourceManager.GetGlobalResourceString("@Copyright2");
			}
		}
		public string ProductTitle
		{
			get
			{
				// Removes the trademark entity from the long name and keeps three version parts
				// (major.minor.build), so the revision number is dropped.
				return string.Format("{0} {1}", CustomPage.ApplicationNameLong.Replace("&#8482;",""), CustomPage.ApplicationVersion.ToString(3));
			}
		}
		public string FooterContent
		{
			get 
			{
				object fc = this.ParentPage.FooterContent;
				return fc.ToString(); 
			}
		}
		public string VR
		{
			get { return EvbeDex.Web.WebPath.VirtualAppPath; }
		}
		
		public string TipText
		{
			get
			{
				object tt = ParentPage.TipText;
				if (tt != null) tt = (string) tt; else tt = string.Empty;
				tt = ParentPage.ResultSuccess;
				string ts = tt == null ? string.Empty : (string) tt;
				tt = ParentPage.ResultFailure;
				string tf = tt == null ? string.Empty : (string) tt;
				// At most one div is emitted and the success message takes precedence: with both
				// messages set, only the success div is returned. With neither set, the result is
				// an empty string.
				System.Text.StringBuilder tb = new System.Text.StringBuilder();
				if (ts.Length > 0) {tb.AppendFormat("<div class='tiptextsuccess'>{0}</div>", ts);}
				else if (tf.Length > 0) {tb.AppendFormat("<div class='tiptextfailure'>{0}</div>", tf);}
				return tb.ToString();
			}
		}

		public string ServerTime
		{
			get { return EvbeDex.Web.CustomPageBase.ServerTimeString; }
		}

		public string DomainTitle
		{
			get
			{
				return "";
			}
		}

		public string SectionTitle
		{
			get
			{
				object st = this.ParentPage.Title;
				string title = st == null ? string.Empty : (string) st;
				// A null or empty page title produces no markup at all, so the template shows no
				// empty styled span.
				if (title != "") 
					return "<span class='titletext'><font size=3>" + title + "</font></span>";
				else
					return "";
			}
		}

		#region Page Stuff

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
