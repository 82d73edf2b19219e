/*
 * Shows, in a plain-skinned admin-only popup, the resolution text of the archived ticket held in
 * the session, under a heading built from the ticket number. On every load both values are read
 * again from the session's extracted ticket XML.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.Web.Controls;
using System.Xml;
using EvbeDex.SmarterTicket.HelperClasses.Archiving;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmArchivedResolution : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.TextBox NotesBox;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label TicketResolutionLabel;

		/// <summary>
		/// These flags are set in the constructor, so they are in place before OnInit and
		/// base.OnInit run.
		/// </summary>
		public frmArchivedResolution()
		{
			this.AdminOnly = true;
			this.SkinPart = "Plain";
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		//************************************************************************
		// METHOD :		InitializeComponent
		//	
		// PURPOSE:		This part of code is inserted and managed by the Web Form Designer.
		//************************************************************************
		private void InitializeComponent()
		{	
			// Only used to encode title
			base.Title = "<font color=red>[$TITLE]</font>"; 
			this.Load += new EventHandler(this.Page_Load);
		}
		
		//************************************************************************
		// METHOD :		Page_Load
		//	
		// PURPOSE:		This function is executed when the page loads.
		//************************************************************************
		private void Page_Load(object sender, EventArgs e)
		{
			// The ticket XML must carry Resolution and Number attributes on Ticket.
			// SelectSingleNode returns null for a missing node, and reading .Value would then
			// throw.
			XmlDocument doc = SessionHelper.ExtractedTicket.GetTicket();

			NotesBox.Text = doc.SelectSingleNode("Ticket/@Resolution").Value;
			// The localized string is used as a format pattern, and its {0} receives the raw
			// ticket number.
			TicketResolutionLabel.Text = string.Format(this.PageString("TicketResolutionLabel"), doc.SelectSingleNode("Ticket/@Number").Value);
			// Replaces the placeholder title assigned in InitializeComponent with the localized
			// page title.
			base.Title = this.PageString("PageTitle");
		}
	}
}
