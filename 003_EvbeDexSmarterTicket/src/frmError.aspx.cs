/*
 * Shows the error page that ASP.NET custom errors send to, naming the failed page from the
 * aspxerrorpath query value. It looks up the exception that Global.Application_Error stored in
 * Application state under "LastError" plus the upper-cased request path. A missing-file error for
 * that page itself shows as a 404 message. Administrators get the full exception text, and other
 * users get only its message. Any other stored exception is passed to ProblemHandler.
 */
namespace EvbeDex.SmarterTicket
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.Web;
	
	public class frmError : CustomPage
	{
		protected System.Web.UI.WebControls.Label lblPageName;
		protected System.Web.UI.WebControls.LinkButton btnBack;
		protected System.Web.UI.HtmlControls.HtmlTableRow trJavaBack;
		protected System.Web.UI.HtmlControls.HtmlTableRow trNetBack;
		protected System.Web.UI.WebControls.Label ErrorOccurredLabel;
		protected System.Web.UI.WebControls.Label BackLabel1;
		protected System.Web.UI.WebControls.Label lblError;

		public frmError()
		{
			SkinPart = "Login";
			DontAuthenticate = true;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			ErrorOccurredLabel.Text = this.GetPageResourceString("ErrorOccurred");
			BackLabel1.Text = this.GlobalString("@back");
			btnBack.Text = this.GlobalString("@back");

			// The Login page skips both its agent redirect and its cookie auto-login when
			// autologin is "false".
			if (Request.QueryString["permerror"] != null)
			{
				Response.Redirect("Login.aspx?autologin=false");
			}

			this.Title = "Error Page";
			try
			{
				this.lblPageName.Text = HttpUtility.HtmlEncode(Request.QueryString["aspxerrorpath"]);
				string key = Request.QueryString["aspxerrorpath"];
				// Upper-casing with the invariant culture matches the key that Application_Error
				// writes, e.g. "/Agent/x.aspx" gives "LastError/AGENT/X.ASPX".
				key = key.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				string file = Server.MapPath(key);

				Exception ex = (Exception)Application["LastError" + key];
				// The 404 text is chosen only when the exception message contains the mapped
				// physical path, compared case-insensitively.
				if (ex is System.IO.FileNotFoundException)
				{
					if (((Exception)Application["LastError" + key]).Message.ToUpper(System.Globalization.CultureInfo.InvariantCulture).IndexOf(file.ToUpper(System.Globalization.CultureInfo.InvariantCulture)) > -1)
						lblError.Text = "404 - The specified resource was not found";
					else
						if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
							lblError.Text = ((Exception)Application["LastError" + key]).ToString().Replace("\r\n", "<br>");
						else
							lblError.Text = ((Exception)Application["LastError" + key]).Message.Replace("\r\n", "<br>");
				}
				if (ex is System.IO.FileNotFoundException)
				{
					trJavaBack.Visible = false;
					trNetBack.Visible = true;
				}
				else
					ProblemHandler.ReportProblem(ex , "Exception caught by frmError.aspx", true, false);
			}
			catch
			{
				// A missing aspxerrorpath also ends here, because ToUpper on a null key throws.
				this.lblError.Text = "Page not found or unknown exception";
			}
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Page_Load replaces this placeholder Title with "Error Page".
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnBack.Click += new EventHandler(btnBack_Click);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
            this.Load += new EventHandler(Page_Load);
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			Response.Redirect(WebPath.VirtualAppPath + "Default.aspx");		
		}
	}
}
