using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using EvbeDex.SmarterTicket.HelperClasses.Archiving;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmArchivedNotes : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.TextBox NotesBox;
		protected System.Web.UI.WebControls.Label TicketNotesLabel;
		
		public frmArchivedNotes()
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

		/// <summary>
		/// ExtractedTicket must be in session, and the ticket XML needs both Note and Number
		/// attributes; a missing one throws.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//Get the ticket
			XmlDocument xmlTicket = SessionHelper.ExtractedTicket.GetTicket();
			
			//Set the text of the notes box
			NotesBox.Text = xmlTicket.SelectSingleNode("Ticket/@Note").Value;
			TicketNotesLabel.Text = string.Format(PageString("TicketNotesLabel"), xmlTicket.SelectSingleNode("Ticket/@Number").Value);
			Title = PageString("PageTitle");
		}
	}
}
