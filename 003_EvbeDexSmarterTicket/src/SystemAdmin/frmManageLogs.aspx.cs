/*
 * Lists the .txt files in the application's Config folder in a grid, and deletes one of them when
 * the request names it and carries the matching key. Page_Load sets the localized column headers
 * and builds the delete link, handles any delete request, then calls Refresh. Because of that
 * order, the grid shows the folder as it is after the deletion. AboutThisFolder.txt is skipped in
 * both listing and deletion.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmManageLogs.
	/// </summary>
	public class frmManageLogs : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton RefreshImageButton;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected System.Web.UI.WebControls.DataGrid dgMain;

		public frmManageLogs()
		{
			this.AdminOnly = true;
			this.SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			dgMain.Columns[0].HeaderText = PageString("Filename");
			dgMain.Columns[1].HeaderText = PageString("Date");
			dgMain.Columns[2].HeaderText = PageString("Size");
			((HyperLinkColumn)dgMain.Columns[3]).Text = PageString("ViewFile");
			((HyperLinkColumn)dgMain.Columns[4]).Text = PageString("ViewLast");
			((HyperLinkColumn)dgMain.Columns[5]).Text = PageString("Delete");
			((HyperLinkColumn)dgMain.Columns[5]).DataNavigateUrlFormatString = "frmManageLogs.aspx?key=" + DeleteKey + "&delfile={0}";

			string sDelete = Request.QueryString["delfile"];
			// The delete runs only when delfile is non-empty and the key query value equals
			// DeleteKey; otherwise the page just lists the files.
			if (sDelete != null && sDelete.Length > 0 && Request.QueryString["key"] == DeleteKey) 
			{	
				DirectoryInfo oInfo = new DirectoryInfo(Path.Combine(WebPath.PhysicalAppPath,"Config"));
				FileInfo[] oFiles = oInfo.GetFiles("*.txt");
				foreach (FileInfo oDelFile in oFiles)
				{
					if (oDelFile.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "aboutthisfolder.txt")
						continue;
					// The names are compared case-insensitively, so "Error.TXT" matches
					// delfile=error.txt. The deleted file is always one found by scanning the
					// folder, and at most one is removed because of the break.
					if (oDelFile.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == sDelete.ToLower(System.Globalization.CultureInfo.InvariantCulture))
					{
						oDelFile.Delete();
						break;
					}
				}
			}
			Refresh();
		}
		
		public void Refresh()
		{
			try
			{
				DataTable oTable = new DataTable("Results");
				oTable.Columns.Add("Filename"); 
				oTable.Columns.Add("Date"); 
				oTable.Columns.Add("Size"); 
				
				DirectoryInfo oInfo = new DirectoryInfo(Path.Combine(WebPath.PhysicalAppPath,"Config"));
				
				//Get a handle to all the Files in the current directory:
				FileInfo[] oFiles = oInfo.GetFiles("*.txt");
				foreach (FileInfo oFile in oFiles)
				{
					if (oFile.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "aboutthisfolder.txt")
						continue;
					DataRow oRow = oTable.NewRow(); 
					oRow["Filename"] = oFile.Name; 
					// LastWriteTime is local time, and it is formatted as text using the current
					// culture.
					oRow["Date"] = oFile.LastWriteTime.ToString();
					// The size is rounded up to whole kilobytes: 1500 bytes gives 1500/1024 =
					// 1.46, which becomes 2 and displays as "2 K". A 0-byte file shows "0 K".
					oRow["Size"] = Convert.ToDouble(Math.Ceiling(Convert.ToDouble(oFile.Length)/1024)).ToString("N0") + " K"; 
					oTable.Rows.Add(oRow);
				}
				dgMain.DataSource = oTable;
				dgMain.DataBind();
			}
			catch (Exception objException)
			{
				// Any failure while listing or binding is stored as the full exception text in
				// ResultFailure instead of propagating.
				this.ResultFailure = objException.ToString();
				return;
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
			this.RefreshImageButton.Click += new System.EventHandler(this.RefreshImageButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void RefreshImageButton_Click(object sender, System.EventArgs e)
		{

		}

	}
}
