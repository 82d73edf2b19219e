using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmManageLogsRead.
	/// </summary>
	public class frmManageLogsRead : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// On any error the response ends with whatever output has already been written.
			try
			{
				// GetFileName keeps only the last path segment, so the file is always read from
				// Config. Only names ending in .txt are served.
				string sFileName = Path.GetFileName(Request.QueryString["filename"]); 
				if (!sFileName.ToLower().EndsWith(".txt"))
				{
					return;
				}

				string sPath = Path.Combine(WebPath.PhysicalAppPath,"Config\\" + sFileName);
				FileInfo oInfo = new FileInfo(sPath);
				string sTitle = HttpUtility.HtmlEncode(Request.QueryString["filename"]);
				// With last10=true, a file over 10240 bytes sends only its final 10240 bytes. For
				// example, a 15000-byte file starts at offset 4760. Smaller files are sent whole.
				if (Request.QueryString["last10"] == "true" && oInfo.Length > 10240)
				{
					Response.Write("<html><head><title>" + sTitle + " (last 10K)</title></head><body><h3>" + sTitle + " (last 10K only)</h3><pre>");
					Response.WriteFile(sPath,oInfo.Length - 10240,10240); 
					Response.Write("</pre></body></html>");
				}
				else {
					Response.Write("<html><head><title>" + sTitle + "</title></head><body><h3>" + sTitle + "</h3><pre>");
					Response.WriteFile(sPath,0,oInfo.Length); 
					Response.Write("</pre></body></html>");
				}
			}
			catch {}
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
