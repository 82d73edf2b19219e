using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

using EvbeDex.Web;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket
{
	/// <summary>
	/// Used to stream back attachment requests
	/// </summary>
	public class frmAttachment : System.Web.UI.Page
	{
		#region Web Form Designer generated code

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			string attachmentid = Request.QueryString["attid"];
			if (attachmentid != null)
			{
				// Agents skip this check. Anonymous visitors need a session flag "Att<id>" set to
				// "1" for this exact attachment. If "attid" is absent, nothing is written.
				if (UserHelper.CurrentAgent == null)
				{
					// They better have a session setup with permission for the attachment!
					if (Session["Att"+attachmentid] == null || Session["Att"+attachmentid].ToString() != "1")
					{
						Response.Write(string.Format(ResourceManager.GetGlobalResourceString("frmAttachment_MissingFile"), HttpUtility.HtmlEncode(attachmentid)));
						return;
					}
				}
				// A non-numeric id or a failed load shows the same missing-file message as a
				// denied request.
				try
				{
					Attachment att = new Attachment();
					att.Load(Int32.Parse(attachmentid));

					string fullFilePath = AttachmentStore.GetFullAttachmentPath(att);
					if(System.IO.File.Exists(fullFilePath))
						SendFile(fullFilePath, att.FileName);
					else
						Response.Write(string.Format(ResourceManager.GetGlobalResourceString("frmAttachment_MissingFile"), HttpUtility.HtmlEncode(att.FileName)));
				} 
				catch 
				{Response.Write(string.Format(ResourceManager.GetGlobalResourceString("frmAttachment_MissingFile"), HttpUtility.HtmlEncode(attachmentid)));}
			}
		}
		protected override void OnInit(EventArgs e)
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// With buffering off, the headers are flushed first and the file is then streamed by
		/// WriteFile. Octet-stream plus an attachment disposition makes the browser download it
		/// under the friendly name, not the stored path.
		/// </summary>
		private void SendFile(string fullFileName, string friendlyName)
		{
			Response.BufferOutput = false;
			Response.Clear();
			Response.ContentType = "application/octet-stream";
			Response.AddHeader("content-disposition", "attachment; filename=\""+friendlyName+"\"");
			Response.Flush();
			Response.WriteFile(fullFileName);
		}
	}
}
