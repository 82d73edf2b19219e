/*
 * Shows one reply from an archived ticket held in session, and lets the user download that reply's
 * attachments. The page marks itself admin-only. On a normal load, the reply index comes from the
 * "r" query string. SetMessageContent then fills the header labels, the attachment list and the
 * body, and stores the index in view state. When an attachment link posts back, Page_Load rebuilds
 * only the links from the stored index, so the clicked LinkButton exists again and its Click
 * handler can stream the file. Any exception during load makes Render output a single space
 * instead of the page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Xml;
using System.Data.OleDb;
using System.Globalization;
using EvbeDex.Web;
using EvbeDex.Web.Controls;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmArchivedReply : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		#region Constants
		/// <summary>
		/// View state key holding the reply index, so attachment postbacks reach the same reply
		/// without the query string.
		/// </summary>
		private const string CURRENT_REPLY_INDEX = "CurrentReplyIndex";

		/// <summary>
		/// Dynamic link IDs are this prefix plus the attachment's position in the reply, so
		/// "AttachmentLink_2" is parsed back to index 2 in AttachmentLink_Click.
		/// </summary>
		private const string ATTACHMENT_LINK_ID_PREFIX = "AttachmentLink_";
		#endregion

		#region Controls
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected System.Web.UI.WebControls.Label lblDate;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
		protected System.Web.UI.WebControls.Label lblTo;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected System.Web.UI.WebControls.Label lblCC;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel7;
		protected System.Web.UI.WebControls.Label lblSubject;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel8;
		protected System.Web.UI.WebControls.Label lblAttachments;
		protected System.Web.UI.WebControls.Label lblView;
		protected System.Web.UI.WebControls.Label HeaderLabel;
		protected System.Web.UI.WebControls.Label ShowDangerousScriptsLink;
		protected System.Web.UI.WebControls.Image spacer1;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowTo;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowCC;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowSubject;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowAttachments;
		protected System.Web.UI.WebControls.Panel pnlAttachmentLinks;
		protected System.Web.UI.WebControls.Label lblContent;
		protected System.Web.UI.HtmlControls.HtmlTableRow ReplyRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow DangerousScriptsRemoved;
		#endregion

		#region Fields
		/// <summary>
		/// Set by Page_Load when loading fails and read by Render.
		/// </summary>
		private bool _showBlankPage;
		#endregion

		#region Construction
		public frmArchivedReply()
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
			this.Load += new EventHandler(Page_Load);
		}
		#endregion

		#region Events
		protected override void Render(HtmlTextWriter writer)
		{
			// On failure, one space is written in place of all page markup.
			if(_showBlankPage)
			{
				writer.Write(" ");
				return;
			}
			base.Render(writer);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// Dynamically created links must be added again before postback events are raised,
				// or their Click handlers never run. Other postbacks, or ones with no stored
				// index, reload from the query string.
				if(IsPostBack && base.GetPostBackControlName(this).StartsWith(ATTACHMENT_LINK_ID_PREFIX) && ViewState[CURRENT_REPLY_INDEX] != null)
					ShowAttachmentInfo((int)ViewState[CURRENT_REPLY_INDEX]);
				else
					SetMessageContent(Convert.ToInt32(Request.QueryString["r"]));
			}
			catch
			{
				// A bad "r" value, an empty archive or a missing XML node all end here.
				_showBlankPage = true;
			}
		}

		private void SetMessageContent(int replyIndex)
		{
			// An archive with no replies throws on purpose, so the page goes blank through
			// Page_Load's catch.
			if(EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.ReplyCount == 0)
				throw(new Exception());

			// Set header info
			lblFrom.Text = GetReplyValue(replyIndex, "Reply/@FromAddress");
			lblTo.Text = GetReplyValue(replyIndex, "Reply/@ToAddress");
			lblSubject.Text = GetReplyValue(replyIndex, "Reply/@Subject");

			// ReceiveTime is stored as "yyyy-MM-dd HH:mm:ss". For example, "2001-02-03 14:05:00"
			// is shown in the current culture's "f" pattern, a full date with a short time. If
			// parsing fails, only the date is left blank.
			try{ lblDate.Text = DateTime.ParseExact(GetReplyValue(replyIndex, "Reply/@ReceiveTime"), "yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.CurrentInfo).ToString("f"); }
			catch{ lblDate.Text = string.Empty; }

			ShowAttachmentInfo(replyIndex);

			// GetReplyValue HTML-encodes the stored value, so HtmlDecode reverses that before the
			// markup goes through HtmlFilter.
			lblContent.Text = EvbeDex.SmarterTicket.HelperClasses.HtmlFilter.filter(HttpUtility.HtmlDecode(GetReplyValue(replyIndex, "Reply/Body/@Html")), 15);
			// If the filtered HTML body is empty, the plain-text body is converted to HTML
			// instead.
			lblContent.Text = lblContent.Text.Length > 0 ? lblContent.Text : HtmlConverter.PlainTextToHtml(GetReplyValue(replyIndex, "Reply/Body/@Text"));

			ViewState[CURRENT_REPLY_INDEX] = replyIndex;
		}

		private string GetReplyValue(int replyIndex, string xpath)
		{
			// SelectSingleNode returns null for a missing node, so reading Value then throws, and
			// Page_Load catches it.
			return HttpUtility.HtmlEncode(EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.GetReply(replyIndex).SelectSingleNode(xpath).Value);
		}

		private void ShowAttachmentInfo(int replyIndex)
		{
			XmlNodeList msgAttachments = GetReplyAttachments(replyIndex);
		
			if(msgAttachments.Count == 0)
				pnlAttachmentLinks.Controls.Add(BuildHtml("(none)"));
			else
			{
				for(int x = 0; x < msgAttachments.Count; x++)
				{
					string filename = msgAttachments[x].Attributes["Filename"].Value;

					// "Included" is compared case-insensitively. An included attachment gets a
					// link only if a matching archived file exists; otherwise it is silently
					// skipped. A non-included attachment shows its name and Details as encoded
					// text.
					if(string.Compare(msgAttachments[x].Attributes["Included"].Value, "true", true) == 0)
					{
						EvbeDex.SmarterTicket.HelperClasses.Archiving.ArchiveFile a = GetAttachment(filename);
						if(a != null)
						{
							LinkButton link = new LinkButton();
							// The ID carries the loop position x, which lets the click handler
							// select the same Attachment node again.
							link.ID = ATTACHMENT_LINK_ID_PREFIX + x.ToString();
							link.Text = string.Format("{0}", filename);
							link.Click += new EventHandler(AttachmentLink_Click);

							pnlAttachmentLinks.Controls.Add(link);
							pnlAttachmentLinks.Controls.Add(NewLine);
						}
					}
					else
						pnlAttachmentLinks.Controls.Add(new LiteralControl(string.Format("<u>{0}</u> ({1})", HttpUtility.HtmlEncode(filename), HttpUtility.HtmlEncode(msgAttachments[x].Attributes["Details"].Value))));
				}
			}
		}

		private XmlNodeList GetReplyAttachments(int replyIndex)
		{
			return EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.GetReply(replyIndex).SelectNodes("Reply/Attachments/Attachment");
		}

		private LiteralControl BuildHtml(string html)
		{
			// Decodes its argument, so entity-encoded text is rendered as markup.
			return new LiteralControl(HttpUtility.HtmlDecode(html));
		}

		private LiteralControl NewLine
		{
			get{ return new LiteralControl("<br/>"); }
		}

		private void AttachmentLink_Click(object sender, EventArgs e)
		{
			int attachmentIndex = Convert.ToInt32((sender as LinkButton).ID.Replace(ATTACHMENT_LINK_ID_PREFIX, string.Empty));
			// The file name is read again from the reply stored in view state, not from the link
			// text.
			string filename = GetReplyAttachments((int)ViewState[CURRENT_REPLY_INDEX])[attachmentIndex].Attributes["Filename"].Value;

			EvbeDex.SmarterTicket.HelperClasses.Archiving.ArchiveFile arc = GetAttachment(filename);
			FireDownload(filename, arc.PhysicalPath);
		}

		private EvbeDex.SmarterTicket.HelperClasses.Archiving.ArchiveFile GetAttachment(string filename)
		{
			// Files are matched on the name part of PhysicalPath, ignoring case, and the first
			// match wins.
			foreach(EvbeDex.SmarterTicket.HelperClasses.Archiving.ArchiveFile arc in EvbeDex.SmarterTicket.HelperClasses.Archiving.SessionHelper.ExtractedTicket.Attachments)
				if(string.Compare(Path.GetFileName(arc.PhysicalPath), filename, true) == 0)
					return arc;

			return null;
		}

		private void FireDownload(string friendlyName, string fullPath)
		{
			// Buffering is turned off and the response cleared, so the client receives the file
			// bytes under the attachment's original name as the download name.
			Response.BufferOutput = false;
			Response.Clear();
			Response.ContentType = "application/octet-stream";
			Response.AddHeader("content-disposition", string.Format("attachment; filename=\"{0}\"", friendlyName));
			Response.WriteFile(fullPath);
			Response.Flush();
			Response.Close();
		}
		#endregion
	}
}
