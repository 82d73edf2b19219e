/*
 * Edits the note of one ticket, keyed by the ticketnum query value, in a page with the plain skin.
 * Page_Load loads the existing note on the first request. SaveButton_Click writes the note back
 * and then emits script that closes the parent window. NoteCounted, kept in view state, lets the
 * note-change statistic tick at most once per page instance, however often Save is posted.
 */
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using EvbeDex.SmarterTicket.HelperClasses;

namespace EvbeDex.SmarterTicket {
	/// <summary>
	/// Summary description for frmNotes.
	/// </summary>
	public class frmNotes : CustomPage {
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected UserControls.SkinTextImageButton SaveButton;
		protected UserControls.SkinTextImageButton CancelTextImageButton;
		protected System.Web.UI.WebControls.TextBox NotesBox;
		protected System.Web.UI.WebControls.Label TicketNumLabel;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;

		/// <summary>
		/// Stored in ViewState, so it survives postbacks of this page but starts false each time
		/// the page is opened fresh.
		/// </summary>
		protected bool NoteCounted {
			get {
				Object result = ViewState["___NoteCounted"];
				return ((result == null) ? false : (bool)result);
			}
			set {
				ViewState["___NoteCounted"] = value;
			}
		}
		public frmNotes() {
			SkinPart = "Plain";
		}

		private void Page_Load(object sender, System.EventArgs e) {
			// Cancel closes the parent window on the client and returns false, so no postback
			// happens.
			CancelTextImageButton.Attributes["onClick"] = "javascript:window.parent.close(); return false;";

			string num = Request.QueryString["ticketnum"];
			// Without a ticket number the page loads nothing, and Save does nothing either.
			if(num == null || num == "") return;
			if(!this.IsPostBack) {
				
				SmarterTicket.Data.TicketNote note = new SmarterTicket.Data.TicketNote();

				try {
					note.Load(num);
					NotesBox.Text = note.NoteText;
				}
				catch {
					// A note that cannot be loaded shows as empty rather than as an error.
					NotesBox.Text = "";
				}

				// The ticket number comes from the query string, so it is HTML-encoded before
				// display.
				TicketNumLabel.Text = HttpUtility.HtmlEncode(num);
			}
		}

		private void SaveButton_Click(object sender, System.EventArgs e) {
			string num = Request.QueryString["ticketnum"];
			if(num == null || num == "") return;

			SmarterTicket.Data.TicketNote n = null;

			try {
				// If the note cannot be fetched, a new one tied to this ticket number is created
				// instead.
				n = SmarterTicket.Data.TicketNote.Get(num);
			}
			catch {
				n = new SmarterTicket.Data.TicketNote();
				n.TicketNumber = num;
			}

			n.NoteText = NotesBox.Text;
			// The text is saved even when it is blank; only the statistics step below requires
			// non-blank text.
			n.Save();

			if(NotesBox.Text.Trim().Length > 0 && !NoteCounted)
			{
				SmarterTicket.Data.Ticket t = SmarterTicket.Data.Ticket.Get(num);
				SmarterTicket.Data.MicroStats.Tick_NoteChanges(t.GroupID, UserHelper.CurrentAgent.AgentID, t.TicketID);
				NoteCounted = true;
			}
	
			RegisterClientScriptBlock("Closer", 
	@"<script language=javascript>
<!--
window.parent.close();
//-->
</script>");
		}
	}
}
