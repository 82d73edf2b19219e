/*
 * Shows the log of one ticket, named by the ticketnum query value, as rows in a grid. Page_Load
 * copies each TicketLog entry into an in-memory table of date, category and text. When type is
 * transfernotes it keeps only entries that carry a note. It then sets the grid's column headers
 * and binds the table to dgMain. The cancel button only closes the parent window on the client.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.Data;
namespace EvbeDex.SmarterTicket
{
	public class frmTicketHistory : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected EvbeDex.Web.Controls.HoverGrid dgMain;

		public frmTicketHistory()
		{ SkinPart = "Plain"; }
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			
            // Returning false cancels the button's default action, so clicking it causes no
            // postback.
            CancelTextImageButton.Attributes["onClick"] = "javascript:window.parent.close(); return false;";
			string strType = Request.QueryString["type"];
			string strTicketNumber = Request.QueryString["ticketnum"];
            
			// Build datatable for DataGrid
			DataTable dtResults = new DataTable("Results");
				
			dtResults.Columns.Add("entryDate", typeof(DateTime));
			dtResults.Columns.Add("entryCategory");
            dtResults.Columns.Add("entryText");

			foreach(TicketLog tl in TicketLog.GetByTicket(strTicketNumber))
			{
                // Entries pass whenever type is anything but transfernotes; with transfernotes,
                // only entries whose trimmed note is non-empty pass, so a note of "  " is dropped.
                if((strType != null && strType == "transfernotes" && tl.Transfer_Note.Trim().Length > 0) || (strType == null || strType != "transfernotes"))
                {
                    DataRow dr = dtResults.NewRow();

                    dr["entryDate"] = tl.DateTime;
                    dr["entryCategory"] = tl.Category;
                    dr["entryText"] = tl.Description;

                    // The trimmed note is HTML-encoded and appended after the description, which
                    // goes into the text as it stands.
                    if(tl.Transfer_Note.Trim().Length > 0)
                        dr["entryText"] = tl.Description + string.Format("<br><b><i>NOTE</i></b>: {0}<br>", System.Web.HttpUtility.HtmlEncode(tl.Transfer_Note.Trim()));
		
                    dtResults.Rows.Add(dr);
                }
			}
			
			dgMain.DataSource = dtResults;
			// Headers are set by index, so the grid must declare at least four columns in this
			// order.
			dgMain.Columns[0].HeaderText = PageString("Date");
			dgMain.Columns[1].HeaderText = PageString("Time");
			dgMain.Columns[2].HeaderText = PageString("Category");
			dgMain.Columns[3].HeaderText = PageString("Description");
			dgMain.DataBind();
		}

		#region Web Form Designer generated code
		//This call is required by the ASP.NET Web Form Designer.
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion


	}
}
