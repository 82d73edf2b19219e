/*
 * Code-behind for the public support home page, plus a page that forwards to it with the login row
 * hidden. _Default fills the header, news and knowledge-base rows from global settings, points its
 * action images at the selected skin, and sets labels from page resources. It decides from the
 * query string and session whether the login row shows. Its image buttons post back and redirect
 * to the matching customer or login page.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket {
	public class _Default : CustomPage {
		protected System.Web.UI.WebControls.Panel DetectDotNet;
		protected System.Web.UI.HtmlControls.HtmlTableCell LoginCell;
		protected System.Web.UI.WebControls.Label HeaderGetTickets;
		protected System.Web.UI.WebControls.Label BodyGetTickets;
		protected System.Web.UI.WebControls.Label HeaderSubmitTicket;
		protected System.Web.UI.WebControls.Label BodySubmitTicket;
		protected System.Web.UI.WebControls.Label HeaderViewTicket;
		protected System.Web.UI.WebControls.Label BodyViewTicket;
		protected System.Web.UI.WebControls.Label HeaderLogin;
		protected System.Web.UI.WebControls.Label BodyLogin;
		protected System.Web.UI.HtmlControls.HtmlTableRow LoginRow;
		protected System.Web.UI.WebControls.Literal NewsContent;
		protected System.Web.UI.WebControls.Literal SupportHeader;
		protected System.Web.UI.WebControls.ImageButton ViewTicketImage;
		protected System.Web.UI.WebControls.ImageButton SubmitTicketImage;
		protected System.Web.UI.WebControls.ImageButton GetTicketImage;
		protected System.Web.UI.WebControls.ImageButton LoginImage;
		protected System.Web.UI.WebControls.Image SearchKBImage;
		protected System.Web.UI.WebControls.Label HeaderSearchKB;
		protected System.Web.UI.WebControls.Label BodySearchKB;
		protected System.Web.UI.HtmlControls.HtmlTableRow KB1;
		protected System.Web.UI.HtmlControls.HtmlTableRow KB2;
		protected System.Web.UI.WebControls.HyperLink LoginLink;

		/// <summary>
		/// SkinPart and DontAuthenticate are set in the constructor so that they hold before any
		/// page event runs.
		/// </summary>
		public _Default() {

			base.SkinPart = "Standard";
			this.DontAuthenticate = true;
		}

		private void Page_Load(object sender, System.EventArgs e) {
			// Both knowledge-base rows follow the DB_KBEnabledPublic setting together.
			if (Global.Settings.DB_KBEnabledPublic) {
				KB1.Visible = true;
				KB2.Visible = true;
			} else {
				KB1.Visible = false;
				KB2.Visible = false;
			}
			// Header and news text go into Literals, so they are written to the page exactly as
			// stored.
			SupportHeader.Text = Global.Settings.DB_WebSupportHeader;
			NewsContent.Text = Global.Settings.DB_WebSupportNews;
			SearchKBImage.ImageAlign = ImageAlign.AbsMiddle;
			SearchKBImage.BorderWidth = Unit.Pixel(0);
			SearchKBImage.ImageUrl = Global.SelectedSkinVPath + "Images/Misc/SearchKB.gif";
			// The search image is a plain Image, not a button. It opens the knowledge base through
			// the client-side BringUpPage call rather than a postback.
			SearchKBImage.Attributes["onclick"] = "javascript:BringUpPage('Customer/KB.aspx')";
			SubmitTicketImage.ImageAlign = ImageAlign.AbsMiddle;
			SubmitTicketImage.BorderWidth = Unit.Pixel(0);
			SubmitTicketImage.ImageUrl = Global.SelectedSkinVPath + "Images/Misc/SubmitTicketLarge.gif";
			GetTicketImage.ImageAlign = ImageAlign.AbsMiddle;
			GetTicketImage.BorderWidth = Unit.Pixel(0);
			GetTicketImage.ImageUrl = Global.SelectedSkinVPath + "Images/Misc/GetTicketsLarge.gif";
			ViewTicketImage.ImageAlign = ImageAlign.AbsMiddle;
			ViewTicketImage.BorderWidth = Unit.Pixel(0);
			ViewTicketImage.ImageUrl = Global.SelectedSkinVPath + "Images/Misc/ViewTicketLarge.gif";
			LoginImage.ImageAlign = ImageAlign.AbsMiddle;
			LoginImage.BorderWidth = Unit.Pixel(0);
			LoginImage.ImageUrl = Global.SelectedSkinVPath + "Images/Misc/LoginLarge.gif";
			
			HeaderGetTickets.Text = GetPageResourceString("HeaderGetTickets");
			BodyGetTickets.Text = GetPageResourceString("BodyGetTickets");
			HeaderSubmitTicket.Text = GetPageResourceString("HeaderSubmitTicket");
			BodySubmitTicket.Text = GetPageResourceString("BodySubmitTicket");
			HeaderViewTicket.Text = GetPageResourceString("HeaderViewTicket");
			BodyViewTicket.Text = GetPageResourceString("BodyViewTicket");
			HeaderLogin.Text = GetPageResourceString("HeaderLogin");
			BodyLogin.Text = GetPageResourceString("BodyLogin");
			HeaderSearchKB.Text = GetPageResourceString("HeaderSearchKB");
			BodySearchKB.Text = GetPageResourceString("BodySearchKB");
             
			// A query of "false" hides the login row and stores that choice in session. A stored
			// "false" keeps the row hidden on later visits until a query of "true" arrives, and
			// any other case shows the row and stores "true". For example, ?ShowLogin=false
			// followed by a plain visit stays hidden, and ?ShowLogin=true shows the row again.
			if (Request.QueryString["ShowLogin"] == "false" || (Session["ShowLogin"] != null && Session["ShowLogin"].ToString() == "false" && Request.QueryString["ShowLogin"] != "true")) {
				Session["ShowLogin"] = "false";
				LoginRow.Visible = false;
			} else {
				Session["ShowLogin"] = "true";
				LoginRow.Visible = true;
			}
		}

	
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {
			this.SubmitTicketImage.Click += new System.Web.UI.ImageClickEventHandler(this.SubmitTicketImage_Click);
			this.GetTicketImage.Click += new System.Web.UI.ImageClickEventHandler(this.GetTicketImage_Click);
			this.ViewTicketImage.Click += new System.Web.UI.ImageClickEventHandler(this.ViewTicketImage_Click);
			this.LoginImage.Click += new System.Web.UI.ImageClickEventHandler(this.LoginImage_Click);
			base.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			base.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Each image button posts back, and its handler redirects to a path relative to this page.
		/// </summary>
		private void SubmitTicketImage_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			Response.Redirect("Customer/SubmitTicket.aspx");
		}

		private void GetTicketImage_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			Response.Redirect("Customer/GetTickets.aspx");
		}

		private void ViewTicketImage_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			Response.Redirect("Customer/ViewTicket.aspx");
		}

		private void LoginImage_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			Response.Redirect("Login.aspx");
		}

		private void SearchKBImage_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			Response.Redirect("Customer/KB.aspx");
		}
	}

	public class DefaultNL : System.Web.UI.Page {
		private void Page_Load(object sender, System.EventArgs e) {
			// The transfer happens on the server, so the browser URL does not change. The
			// ShowLogin=false query makes _Default hide the login row and remember that in
			// session. Passing true keeps the current form and query values available to the
			// target page.
			Server.Transfer("Default.aspx?ShowLogin=false", true);
		}

		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);

		}
	}

}
