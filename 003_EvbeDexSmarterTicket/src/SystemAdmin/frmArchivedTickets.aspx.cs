/*
 * Shows an archived ticket held in the session to an admin: its header fields, a drop-down of its
 * replies, the chosen reply in an iframe, and quick links that open history, notes and resolution
 * popups. On first load ShowTicketInfo fills the fields and the list. When replies exist,
 * BuildMessageFrame then shows the reply at the session's CurrentExtractedReplyIndex. Picking
 * another reply rebuilds the frame and saves that index back to the session, so a later fresh load
 * reopens the same reply. Ticket and reply values pass through HtmlEncode before reaching the
 * page.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Xml;
using EvbeDex.Web;
using EvbeDex.Web.Controls;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmArchivedTickets : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		#region Constants
		private const string CURRENT_REPLY_INDEX = "CurrentReplyIndex";

		private const string ATTACHMENT_LINK_ID_PREFIX = "AttachmentLink_";
		#endregion

		#region Controls
		protected EvbeDex.Web.Controls.AutoLabel AutoLabel1;
		protected EvbeDex.Web.Controls.AutoLabel AUTOLABEL2;
		protected System.Web.UI.WebControls.Label lblTicketNumber;
		protected System.Web.UI.WebControls.DropDownList ddMessages;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton PrintImageButton;
		protected System.Web.UI.WebControls.Label lblContent;
		protected System.Web.UI.HtmlControls.HtmlTable QuickLinksTable;
		protected System.Web.UI.HtmlControls.HtmlTableCell QuickLinksCell;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton btnToArchives;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL4;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL5;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL6;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL9;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL10;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL11;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL12;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL13;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL14;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL15;
		protected System.Web.UI.WebControls.Label lblTicketNumberValue;
		protected System.Web.UI.WebControls.Label lblOpenDateValue;
		protected System.Web.UI.WebControls.Label lblDeletedDateValue;
		protected System.Web.UI.WebControls.Label lblDeletedAgentValue;
		protected System.Web.UI.WebControls.Label lblOpeningAgentValue;
		protected System.Web.UI.WebControls.Label lblOpeningGroupValue;
		protected System.Web.UI.WebControls.Label lblOpeningSubjectValue;
		protected System.Web.UI.WebControls.Label lblOpeningEmailValue;
		protected System.Web.UI.WebControls.Label lblAssignedGroupValue;
		protected System.Web.UI.WebControls.Label lblAssignedAgentValue;
		protected System.Web.UI.WebControls.Literal QuickLinkBox;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected System.Web.UI.WebControls.Label lblDate;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
		protected System.Web.UI.WebControls.Label lblTo;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel7;
		protected System.Web.UI.WebControls.Label lblSubject;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel8;
		protected System.Web.UI.HtmlControls.HtmlTable TicketTable;
		protected System.Web.UI.HtmlControls.HtmlTableRow TicketTableReplyRow;
		protected System.Web.UI.HtmlControls.HtmlTableCell TicketTableReplyCell;
		#endregion
		
		#region Construction
		public frmArchivedTickets()
		{
			this.AdminOnly = true;
			this.SkinPart = "Standard";
			AddNoCacheHeadItems();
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
			this.ddMessages.SelectedIndexChanged += new EventHandler(ddMessages_SelectedIndexChanged);
			this.btnToArchives.Click += new EventHandler(btnToArchives_Click);
			
			// Only used to encode title
			base.Title = "<font color=red>[$TITLE]</font>"; 
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion

		#region Events
		//************************************************************************
		// METHOD :		Page_Load
		//	
		// PURPOSE:		This function is executed when the page loads.
		//************************************************************************
		private void Page_Load(object sender, EventArgs e)
		{
			// SmartNavigation keeps scroll position and focus across postbacks.
			base.SmartNavigation = true;
			// The print button only runs client script that prints the iframe named contentframe,
			// which BuildMessageFrame emits. Returning false stops the click from submitting the
			// form.
			this.PrintImageButton.Attributes["onClick"] = "javascript:void print_iframe('contentframe'); return false;";
			
			// Nothing is rebuilt here on a postback, because the drop-down's change handler
			// redraws the frame. With no replies, no frame is drawn and the list holds only the
			// NoMessages item.
			if(!IsPostBack)
				if(ShowTicketInfo())
				{
					BuildMessageFrame(EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.CurrentExtractedReplyIndex);
					// The item index matches the reply index because ShowTicketInfo adds one item
					// per reply, in order, starting from 0.
					ddMessages.SelectedIndex = EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.CurrentExtractedReplyIndex;
				}
		}

		/// <summary>
		/// Returns false when the ticket has no replies, so Page_Load skips drawing a reply frame.
		/// The labels and quick links are filled either way.
		/// </summary>
		private bool ShowTicketInfo()
		{
			bool ticketHasMessages = true;

			// This document is used only for the Note and Resolution checks. GetTicketValue
			// fetches the ticket again for each field it reads.
			XmlDocument doc = EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.GetTicket();
			string ticketNumber = GetTicketValue("Ticket/@Number");

			// Clearing the list and removing the class attributes first means the classes set
			// below replace any earlier ones.
			this.ddMessages.Items.Clear();
			this.TicketTable.Attributes.Remove("class");
			this.TicketTableReplyRow.Attributes.Remove("class");
			this.TicketTableReplyCell.Attributes.Remove("class");

			// With zero replies, the table drops the "full" class and the list gets one
			// placeholder item at index 0, which matches no reply.
			if(EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.ReplyCount == 0)
			{
				this.TicketTable.Attributes.Add("class", "innerpagemain");
				this.TicketTableReplyRow.Attributes.Add("class", "full");
				this.TicketTableReplyCell.Attributes.Add("class", "full");
				ddMessages.Items.Add(PageString("NoMessages"));
				ticketHasMessages = false;
			}
			else
			{
				this.TicketTable.Attributes.Add("class", "full innerpagemain");
				this.TicketTableReplyRow.Attributes.Add("class", "full");
				this.TicketTableReplyCell.Attributes.Add("class", "full innerpagedatagridareabottomborder");

				for(int x = 0; x < EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.ReplyCount; x++)
				{
					string type, display;
					// A ToCustomer value of "true", in any letter case, is labelled IN. Every
					// other value is labelled OUT.
					type = (GetReplyValue(x,"Reply/@ToCustomer").ToLower(System.Globalization.CultureInfo.InvariantCulture) == "true") ? "IN" : "OUT";
					// Example: the third reply (x = 2), received at time T with ToCustomer
					// "false", shows as "3. [T] - OUT". The shown number is 1-based while the item
					// index stays 0-based.
					display = string.Format("{0}. [{1}] - {2}", (x+1), GetReplyValue(x,"Reply/@ReceiveTime"),type);
					ddMessages.Items.Add(display);
				}
			}

			// Check for notes/resolution
            ToggleQuickLinksBar(false);
			string history = PageString("RelatedLinks_History");
			string notes = PageString("RelatedLinks_Notes");
			string resolution = PageString("RelatedLinks_Resolution");
			// Both Note and Resolution attributes must exist on Ticket, since a missing node makes
			// .Value throw. An empty string counts as no content.
			if(doc.SelectSingleNode("Ticket/@Note").Value.Length > 0)
			{
			    ToggleQuickLinksBar(true);
				notes = "<b>" + notes + "</b>";
			}
			if(doc.SelectSingleNode("Ticket/@Resolution").Value.Length > 0)
			{
                ToggleQuickLinksBar(true);
				resolution = "<b>" + resolution + "</b>";
			}

			// The history label is never bolded, since only notes and resolution are checked
			// above. Each link opens its archived page through the client-side PopUp function.
			QuickLinkBox.Text = string.Format("{0}: [<a class=quickbarlink href=\"javascript:PopUp('frmArchivedHistory.aspx')\">{1}</a>]   [<a class=quickbarlink href=\"javascript:PopUp('frmArchivedNotes.aspx')\">{2}</a>]   [<a class=quickbarlink href=\"javascript:PopUp('frmArchivedResolution.aspx')\">{3}</a>] ", PageString("RelatedLinks"), history, notes, resolution);
			lblTicketNumber.Text = string.Format(PageString("lblTicketNumber"), ticketNumber);

			// ticketNumber was already HTML-encoded by GetTicketValue.
			lblTicketNumberValue.Text = ticketNumber;
			lblOpenDateValue.Text = GetTicketValue("Ticket/@OpenDate");
			lblDeletedDateValue.Text = GetTicketValue("Ticket/@DeletedDate");
			lblDeletedAgentValue.Text = GetTicketValue("Ticket/@DeletedAgent");
			
			lblAssignedGroupValue.Text = GetTicketValue("Ticket/@Group");
			lblAssignedAgentValue.Text = GetTicketValue("Ticket/@Agent");
			lblOpeningGroupValue.Text = GetTicketValue("Ticket/@OriginalGroup");
			lblOpeningAgentValue.Text = GetTicketValue("Ticket/@OriginalAgent");
			lblOpeningEmailValue.Text = GetTicketValue("Ticket/@FromAddress");
			lblOpeningSubjectValue.Text = GetTicketValue("Ticket/@Subject");
			return ticketHasMessages;
		}

        /// <summary>
        /// Both classes are set by indexer, so the last call decides the style. Two calls with
        /// true, as when notes and resolution both exist, give the same result as one.
        /// </summary>
        private void ToggleQuickLinksBar(bool highlight)
        {
            if (highlight)
            {		    
                QuickLinksTable.Attributes["class"] = "settingscontenthilight";
                QuickLinksCell.Attributes["class"] = "innerpagedatagridareabottomborder";		    
            }
            else
            {
                QuickLinksTable.Attributes["class"] = "settingscontentminibar";
                QuickLinksCell.Attributes["class"] = "innerpagedatagridareabottomborderwhite";
            }
        }
        
		/// <summary>
		/// Reads one attribute of the session ticket and HTML-encodes it. The xpath must match a
		/// node, because SelectSingleNode returns null otherwise.
		/// </summary>
		private string GetTicketValue(string xpath)
		{
			return HttpUtility.HtmlEncode(EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.GetTicket().SelectSingleNode(xpath).Value);
		}

		/// <summary>
		/// Writes an iframe whose src is frmArchivedReply.aspx, with the reply index in r. The
		/// reply body is also placed between the iframe tags, where only browsers that don't render
		/// frames show it.
		/// </summary>
		private void BuildMessageFrame(int replyIndex)
		{
			string url = "frmArchivedReply.aspx?r=" + replyIndex.ToString();

			// The Html body is preferred. When it is empty, the Text body is converted with
			// PlainTextToHtml. Both arrive already HTML-encoded from GetReplyValue.
			string content = GetReplyValue(replyIndex, "Reply/Body/@Html");
			content = content.Length > 0 ? content : EvbeDex.Web.HtmlConverter.PlainTextToHtml(GetReplyValue(replyIndex, "Reply/Body/@Text"));

			string scroll, htmlClass, htmlStyle;
			if(string.Compare(Context.Request.Browser.Browser, "opera", true) == 0)
			{
				// Opera gets a full-width frame with a fixed 400px height and scrolling always on.
				htmlClass = "full";
				scroll = "yes";
				htmlStyle = "border:0px; width:100%; height:400px;";
			}
			else if(string.Compare(Context.Request.Browser.Browser, "netscape", true) == 0 
				&& Context.Request.UserAgent.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("gecko") == -1
				|| Context.Request.UserAgent.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("safari") != -1)
			{
				// Since && binds before ||, this case is Netscape without "gecko" in the user
				// agent, or any agent containing "safari". It gets a fixed 550x400 frame with no
				// class.
				htmlClass = string.Empty;
				scroll = "auto";
				htmlStyle = "border:0px; width:550px; height:400px";
			}
			else if(string.Compare(Context.Request.Browser.Browser, "netscape", true) == 0)
			{
				// Netscape agents reaching this point contain "gecko", because the earlier case
				// caught those without it.
				htmlClass = "full";
				scroll = "auto";
				htmlStyle = "border:0px";
			}
			else if(HttpContext.Current.Request.UserAgent.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("mac") != -1)
			{
				// Remaining agents mentioning "mac" get scrolling on and no explicit height.
				htmlClass = "full";
				scroll = "yes";
				htmlStyle = "border:0px";
			}
			else
			{
				// Every other browser gets height 100% inside the "full" class.
				htmlClass = "full";
				scroll = "yes";
				htmlStyle = "border:0px;height:100%";
			}

			lblContent.Text = string.Format("<iframe id=\"contentframe\" name=\"contentframe\" src=\"{0}\" class=\"{1}\" style=\"{2}\" frameborder=\"no\" scrolling=\"{3}\">{4}</iframe>", url, htmlClass, htmlStyle, scroll, content);
		}

		private string GetReplyValue(int replyIndex, string xpath)
		{
			return HttpUtility.HtmlEncode(EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.GetReply(replyIndex).SelectSingleNode(xpath).Value);
		}

		/// <summary>
		/// The selected item index is used directly as the reply index. Storing it in the session
		/// lets a fresh load of the page reopen this reply.
		/// </summary>
		private void ddMessages_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList d = sender as DropDownList;

			BuildMessageFrame(d.SelectedIndex);

			EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.CurrentExtractedReplyIndex = d.SelectedIndex;
		}

		private void btnToArchives_Click(object sender, EventArgs e)
		{
			// Response.Redirect ends the current response, so nothing after it runs.
			Response.Redirect("frmArchive.aspx?type=results");
		}
		#endregion
	}
}
