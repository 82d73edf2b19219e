/*
 * Keeps the user's session in use. Each request stores a new random number in Session and exposes
 * the time and that number through Content. The static RegisterRefreshBlock lets any CustomPage
 * reload itself after a set number of seconds. It adds a meta refresh to the page head and a
 * client script timer.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.HelperClasses;

namespace EvbeDex.SmarterTicket
{
	public class frmKeepAlive : System.Web.UI.Page
	{
		public string Content = "";

		public string KeepAliveLength
		{
			get { return "540"; }
			// Assignments are discarded, so the value always reads "540".
			set {}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			int rand = new System.Random().Next();
			// Writing a fresh value on each request means the request always touches session
			// state.
			Session["keepalive"] = rand;
			// hh is a 12-hour clock, e.g. "03:04:05.123 - 18342".
			this.Content = string.Format("{0:hh:mm:ss.fff} - {1}", DateTime.Now, rand);
		}

		public static void RegisterRefreshBlock(CustomPage page, int seconds, string url)
		{
			if (url == null || url == "")
			{
				// A null or empty url makes the script reload the current path; any other url
				// becomes a quoted script string literal.
				url = "unescape(window.location.pathname)";
			}
			else
			{
				url = "\"" + url + "\"";
			}

			// The meta refresh fires 5 seconds after the script timer, e.g. seconds 60 gives 65,
			// so it acts only if the script has not navigated first.
			page.HeadItems += string.Format("<META HTTP-EQUIV=\"refresh\" content=\"{0}\">\r\n", seconds + 5);

			// Doubled braces are literal braces under string.Format. The second block redefines
			// refresh() to use location.replace, which reloads without adding a history entry.
			string rawhtml = string.Format(
				"<script language=\"javascript\">\r\n" +
				"<!--\r\n" + 
				"\tvar sURL = {2};\r\n" +
				"\t\r\n" +
				"\tfunction doLoad()\r\n" + 
				"\t{{\r\n" + 
				"\t\tsetTimeout(\"refresh()\", {1} * 1000);\r\n" +
				"\t}}\r\n" +
				"\t\r\n" +
				"\tfunction refresh()\r\n" + 
				"\t{{\r\n" + 
				"\t\twindow.location.href = sURL;\r\n" +
				"\t}}\r\n" +
				"//-->\r\n" +
				"</script>\r\n" +
				"<script language=\"Javascript1.1\">\r\n" +
				"<!--\r\n" +
				"\tfunction refresh()\r\n" +
				"\t{{\r\n" +
				"\t\twindow.location.replace(sURL);\r\n" +
				"\t}}\r\n" +
				"//-->\r\n" +
				"</script>\r\n" +
				"<script language=\"javascript\">\r\n" + 
				"<!--\r\n" +
				"  doLoad()\r\n" +
				"//-->\r\n" +
				"</script>\r\n",
				seconds + 5, seconds, url);
			// The fixed key makes a repeated call on one page register the script once.
			page.RegisterClientScriptBlock("RegisterRefreshBlock", rawhtml
				);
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
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
