/*
 * Lists the history log of the archived ticket extracted into the session as a grid, so a ticket
 * must already be in SessionHelper.ExtractedTicket. Page_Load titles the page with the ticket's
 * Number attribute and adds one row for each Ticket/History/Log element.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using EvbeDex.SmarterTicket.HelperClasses.Archiving;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmArchivedHistory : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label TicketHistoryLabel;
		protected EvbeDex.Web.Controls.HoverGrid dgMain;
		
		public frmArchivedHistory()
		{
			AdminOnly=true;
			SkinPart = "Plain";
		}

		// Link up the events for this page
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		// Code to link up the page events
		private void InitializeComponent()
		{
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			//Get the ticket
			XmlDocument xmlTicket = SessionHelper.ExtractedTicket.GetTicket();
			
			//Set the label text
			TicketHistoryLabel.Text=String.Format(PageString("TicketHistoryLabel"), xmlTicket.SelectSingleNode("Ticket/@Number").Value);
			Title = PageString("PageTitle");

			XmlNodeList nodes = xmlTicket.SelectNodes("Ticket/History/Log");

			//Setup the data table
			DataTable myTable = new DataTable();
			// A typed column, so the attribute string set below is converted when assigned, and a
			// value that does not parse as a date throws there.
			myTable.Columns.Add("DateTime", typeof(DateTime));
			myTable.Columns.Add("Category");
			myTable.Columns.Add("Description");

			dgMain.Columns[0].HeaderText=PageString("Date");
			dgMain.Columns[1].HeaderText=PageString("Time");
			dgMain.Columns[2].HeaderText=PageString("Category");
			dgMain.Columns[3].HeaderText=PageString("Description");
			
			DataRow row;
			foreach (XmlNode historyNode in nodes)
			{
				row = myTable.NewRow();
				row["DateTime"] = historyNode.Attributes["DateTime"].Value;
				row["Category"] = historyNode.Attributes["Category"].Value;
				// Every Log element needs DateTime, Category, Description and Transfer_Note
				// attributes. If one is missing, the indexer returns null and .Value throws. The
				// shown text reads "description / transfer note".
				row["Description"] = historyNode.Attributes["Description"].Value + " / " + historyNode.Attributes["Transfer_Note"].Value;
				
				myTable.Rows.Add(row);
			}
			
			dgMain.DataSource=myTable;
			dgMain.DataBind();
		}
	}
}
