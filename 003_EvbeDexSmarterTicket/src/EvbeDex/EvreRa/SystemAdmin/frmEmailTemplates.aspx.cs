/*
 * Lists the three editable email templates in a grid, and each row links to frmEmailTemplate.aspx
 * with its name as the edit query value. The rows are built in memory on the first request only.
 * The list is fixed in code, so no stored template is read here.
 */
using System;
using System.Data;
using System.Web;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;
using EvbeDex.Web.Controls;
using EvbeDex.SmarterTicket;

namespace EvbeDex.EvreRa.SystemAdmin
{
	/// <summary>
	/// Summary description for frmEmailTemplates.
	/// </summary>
	public class frmEmailTemplates : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle2;
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;

		public frmEmailTemplates()
		{
			AdminOnly = true;
			SkinPart = "Standard";
		}

		#region Page Load
		private void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Only the headers of columns 1 and 2 are localised; the grid's markup decides
				// which fields those columns show.
				HoverGridResults.Columns[1].HeaderText = PageString("Name");
				HoverGridResults.Columns[2].HeaderText = PageString("Description");
				LoadTemplates();
			}
		}

		private void LoadTemplates()
		{
			// The column names must match the fields the grid's columns bind to in markup.
			DataTable dt = new DataTable();
			dt.Columns.Add("img", typeof(string));
			dt.Columns.Add("name", typeof(string));
			dt.Columns.Add("description", typeof(string));
			dt.Columns.Add("editurl", typeof(string));

			DataRow dr;

			// Get Tickets Email
			dr = dt.NewRow();
			// Every row uses the same icon, taken from the selected skin's path.
			dr["img"] = Global.SelectedSkinVPath + "Images/Misc/IP.gif";
			dr["name"] = "GetTickets";
			dr["description"] = PageString("Desc_GetTickets");
			// The edit value must be one of the names frmEmailTemplate handles; it compares them
			// case-insensitively, so "GetTickets" matches its "gettickets" case.
			dr["editurl"] = "frmEmailTemplate.aspx?edit=GetTickets";
			dt.Rows.Add(dr);

			// Auto Closing Email
			dr = dt.NewRow();
			dr["img"] = Global.SelectedSkinVPath + "Images/Misc/IP.gif";
			dr["name"] = "AutoClose";
			dr["description"] = PageString("Desc_AutoClose");
			dr["editurl"] = "frmEmailTemplate.aspx?edit=AutoClose";
			dt.Rows.Add(dr);

			// No Email Tickets Processed
			dr = dt.NewRow();
			dr["img"] = Global.SelectedSkinVPath + "Images/Misc/IP.gif";
			dr["name"] = "NoEmailSubmissions";
			dr["description"] = PageString("Desc_NoEmailTicketSubmissions");
			dr["editurl"] = "frmEmailTemplate.aspx?edit=NoEmailSubmissions";
			dt.Rows.Add(dr);

			HoverGridResults.DataSource = dt;
			HoverGridResults.DataBind();
		}
		#endregion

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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.TipText = "<font color=red>[" + "BLANK RESOURCE" + "]</font>";
			this.Title = "<font color=red>[" + "BLANK RESOURCE" + "]</font>";

			this.Load += new System.EventHandler (this.Page_Load);
		}
		#endregion
	}
}
