/*
 * Lets a user view and edit the resolution text of one ticket, named by the ticketnum query value,
 * on a plain-skinned page with Save and Cancel buttons. On first load the text box is filled from
 * the stored resolution, or left empty if loading throws. Saving loads or creates the record,
 * stores the box text, and records one statistics tick per page instance when the text is not
 * blank. Cancel and a finished save both close the parent window through client script.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;

namespace EvbeDex.SmarterTicket
{
	public class frmResolutions : CustomPage
	{
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
		protected System.Web.UI.WebControls.Label TicketNumLabel;
		protected System.Web.UI.WebControls.TextBox ResolutionsBox;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		/// <summary>
		/// Kept in view state so the flag survives postbacks of this page, which stops repeated
		/// non-blank saves from ticking the statistics more than once; a missing entry reads as
		/// false.
		/// </summary>
		protected bool ResolutionCounted
		{
			get 
			{
				object o = this.ViewState["___ResolutionCounted"];
				if(o == null)
					return false;

				return (bool)o;
			}
			set
			{
				this.ViewState["___ResolutionCounted"] = value;
			}
		}
	
		public frmResolutions()
		{
			SkinPart = "Plain";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			CancelTextImageButton.Attributes["onClick"] = "javascript:window.parent.close(); return false;";

			string tnum = Request.QueryString["ticketnum"];

			// Without a ticket number the page returns at once and the fields stay empty.
			if(tnum == null || tnum == "")
				return;

			if(!IsPostBack)
			{
				TicketResolution tr = new TicketResolution();
				// Any failure while loading, such as no resolution stored yet, is treated as empty
				// text.
				try
				{
					tr.Load(tnum);
					ResolutionsBox.Text = tr.ResolutionText;
				}
				catch
				{
					ResolutionsBox.Text = "";
				}
				// Encoded because the value comes straight from the query string and is written
				// into a label.
				TicketNumLabel.Text = HttpUtility.HtmlEncode(tnum);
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			string tnum = Request.QueryString["ticketnum"];

			if(tnum == null || tnum == "")
				return;

			TicketResolution tr = null;
			// Load or create
			try
			{
				tr = TicketResolution.Get(tnum);
			}
			catch
			{
				tr = new EvbeDex.SmarterTicket.Data.TicketResolution();
				tr.TicketNumber = tnum;
			}

			// Save it to the database
			tr.ResolutionText = ResolutionsBox.Text;
			tr.Save();

			// Tick if it's new
			if(ResolutionsBox.Text.Trim().Length > 0 && !ResolutionCounted)
			{
				Ticket t = Ticket.Get(tnum);
				MicroStats.Tick_ResolutionChanges(t.GroupID, UserHelper.CurrentAgent.AgentID, t.TicketID);
				ResolutionCounted = true;
			}

			// Registered as a script block so the window closes only after the postback has saved
			// the text.
			this.RegisterClientScriptBlock("Closer", @"<script language=javascript>
<!--
window.parent.close();
//-->
</script>");
		}
	}
}
