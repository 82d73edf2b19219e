/*
 * Sends one extracted ticket attachment to the browser as a file download. Page_Load builds its
 * path from the query-string archive, extraction folder, ticket number and file name plus the
 * current session ID, so only files extracted under this session's folder can be reached. It
 * answers 404 when the path leaves that folder.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.HelperClasses.Archiving;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmArchivedAttachment : System.Web.UI.Page
	{
		// Link up the events for this page
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		// Code to link up the page events
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			string archiveName = Request.QueryString["an"];
			string zipName = Request.QueryString["zd"];
			string ticketNumber = Request.QueryString["tn"];
			string fileName = Request.QueryString["af"];

			string archivesRoot = EvbeDex.Web.WebPath.PhysicalArchivesPath;
			string sessionFolder = archivesRoot + archiveName + @"\tmp\" + zipName + @"\" + this.Session.SessionID;
			string attachmentSource = sessionFolder + @"\" + ticketNumber + @"\" + fileName;
			// Both checks are needed: the first keeps the archive and extraction names inside the
			// archives root, the second keeps the ticket number and file name inside the session
			// folder.
			if (!IsInFolder(sessionFolder, archivesRoot) || !IsInFolder(attachmentSource, sessionFolder))
			{
				Response.StatusCode = 404;
				return;
			}
			Response.BufferOutput = false;
			Response.Clear();
			Response.ContentType="application/octet-stream";
			Response.AddHeader("content-disposition", string.Format("attachment; filename=\"{0}\"", fileName));
			Response.Flush();
			Response.WriteFile(attachmentSource);
		}

		private static bool IsInFolder(string path, string folder)
		{
			// One separator is appended after trimming, so C:\Archives2 does not count as inside
			// C:\Archives. A null or empty folder means the working directory, and the prefix
			// match ignores case.
			string root = Path.GetFullPath(folder == null || folder.Length == 0 ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	}
}
