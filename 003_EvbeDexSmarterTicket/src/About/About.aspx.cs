using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EvbeDex.Web;
using EvbeDex.Web.Controls;
using EvbeDex.SmarterTicket.HelperClasses;
using System.Threading;


namespace EvbeDex.SmarterTicket.About
{
	/// <summary>
	/// About page - contains information about the product
	/// </summary>
	public class About : CustomPage
	{
		#region Controls
		protected System.Web.UI.WebControls.Image imgAbout;
		protected System.Web.UI.WebControls.Literal ProductNameAndVersion;
		protected System.Web.UI.WebControls.Literal Copy1;

		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected System.Web.UI.WebControls.HyperLink SiteLink;
		#endregion

		#region SecureWebsite Properties
		public string ApplicationFriendlyName = CustomPage.ApplicationNameLong;
		public string ApplicationFullVersion  = CustomPage.ApplicationVersion.ToString(3);
		#endregion

		#region Page Methods
		public About()
		{
			AdminOnly = false;
			// CustomPage.OnLoad calls Authenticate only when this flag is false, so no login
			// redirect happens here.
			DontAuthenticate = true;
		}
		#endregion

		#region Events
		private void Page_Load(object sender, System.EventArgs e)
		{
			SiteLink.NavigateUrl = string.Format("http://www.vendor.example/default.aspx?_prg=ST{1}&_camp=3&_lang={0}", Thread.CurrentThread.CurrentCulture.ToString(), CustomPage.ApplicationVersion.ToString(3));
			ProductNameAndVersion.Text = ApplicationFriendlyName.Replace("&#8482;", "") + " v." + ApplicationFullVersion;
			// The year argument is the current year, or 2005 if the server clock reads earlier.
			Copy1.Text = string.Format(GlobalString("@Copyright1"), Math.Max(2005, DateTime.Now.Year));
		}
		#endregion

		#region RunTime
		protected override void OnInit(System.EventArgs e)
		{
			// CustomPage.OnInit then sets Title from the "TITLE" page resource, replacing the
			// title assigned in InitializeComponent.
			InitializeComponent();
			base.OnInit(e);
		}
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		///	</summary>
		private void InitializeComponent()
		{
            Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
