/*
 * Lists the archive folders found under the physical archives path in a grid, or shows the
 * progress of the shared CreateArchiveThread singleton when it is running or not idle. Page_Load
 * picks one of the two views. ShowProgressBar reads the singleton's counts and phase, chooses
 * status and report text and a refresh interval, and resets the singleton in the end states it
 * handles. The grid's delete command removes an archive's directory tree and the cancel button
 * asks the thread to abort; both then refresh the page. Item creation attaches a browser confirm
 * prompt to each row's delete cell.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmArchives.
	/// </summary>
	public class frmArchives : HelperClasses.CustomPage
	{
		#region Variables
		
		/// <summary>
		/// Page string key for the add-archive button text.
		/// </summary>
		private const string ADDARCHIVE = "AddArchive";

		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddArchive;
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;
		protected System.Web.UI.WebControls.Panel pnlArchivingProgress;
		
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton btnCancelArchiving;
		protected EvbeDex.Web.Controls.AutoLabel TicketArchivesLabel;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton RefreshButton;
		protected EvbeDex.Web.Controls.AutoLabel AutoLabel1;
		protected EvbeDex.Web.Controls.ProgressBar CreateArchiveProgressBar;
		
		protected System.Web.UI.WebControls.Panel pnlArchiveList;
		protected System.Web.UI.WebControls.Label lblNumericProgress;
		protected System.Web.UI.WebControls.Label lblSpace;
		protected System.Web.UI.WebControls.Label CreateArchiveStatusText;
		protected System.Web.UI.WebControls.Label CreatingArchiveLabel;
		protected EvbeDex.Web.Controls.AutoLabel Note;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.Label lblReport;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected EvbeDex.Web.Controls.AutoLabel AUTOLABEL2;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlTable Table6;
		protected EvbeDex.Web.Controls.AutoLabel ArchivingProgressStatusLabel;
		protected EvbeDex.Web.Controls.AutoLabel Progress;
		protected System.Web.UI.WebControls.Label lblPercent;
		#endregion

		public frmArchives()
		{
			// Set in the constructor, so the base CustomPage has these values before any page
			// event runs.
			AdminOnly = true;
			SkinPart = "Standard";

			// Explicitly set so no cached pages are displayed
			AddNoCacheHeadItems();
		}
		
		#region Event Handlers

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the handlers, including Page_Load,
			// are attached before the Init event is raised.
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			btnCancelArchiving.Click += new EventHandler(btnCancelArchiving_Click);
			HoverGridResults.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.HoverGridResults_ItemCreated);
			this.HoverGridResults.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.HoverGridResults_DeleteCommand);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			// Response.Redirect(string) ends the response, so nothing below runs when the 3.0
			// features are off.
			if(!Global.Enable30Features)
				Response.Redirect("../Default.aspx");

			SmartNavigation = true;

			// Determine if the archiving thread is running, if it is then do not prompt to add an archive, and show progress bar.
			if (HelperClasses.Archiving.CreateArchiveThread.Instance.Running || HelperClasses.Archiving.CreateArchiveThread.Instance.Progress != HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.Idle)
				ShowProgressBar();
			else
				ShowArchives();
		}

		private void ShowProgressBar()
		{
			CreatingArchiveLabel.Text = string.Format(PageString("CreatingArchiveLabel"), HelperClasses.Archiving.CreateArchiveThread.Instance.ArchiveName);
			AddArchive.Visible = false;
			pnlArchivingProgress.Visible = true;
			pnlArchiveList.Visible = false;
			CreateArchiveProgressBar.Percentage = HelperClasses.Archiving.CreateArchiveThread.Instance.PercentageDone;
			lblNumericProgress.Text = string.Format(PageString("NumericProgress"),HelperClasses.Archiving.CreateArchiveThread.Instance.ProcessedTicketCount, HelperClasses.Archiving.CreateArchiveThread.Instance.TotalTicketCount);
			lblPercent.Text = HelperClasses.Archiving.CreateArchiveThread.Instance.PercentageDone + "%";
			// Defaults to a 5 second refresh for in-progress phases. Completed, Aborted and Failed
			// raise it to 15 so the final report stays up longer. The same value is formatted into
			// the report text, so the message states the real delay.
			int refreshint = 5;
			string report = string.Empty;
			string status = string.Empty;

			// Make sure cancel button is visible
			btnCancelArchiving.Visible = true;

			// Initializing, ClosingWaitingTickets, VerifyingArchive and DeletingTickets set only a
			// status and leave the report empty. A phase with no case, such as Idle, leaves both
			// texts empty.
			switch(HelperClasses.Archiving.CreateArchiveThread.Instance.Progress)
			{
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.ProcessingTickets:
					status = PageString("ProgressProcessingTickets");
					report = string.Format(PageString("ProgressReportMessage"), refreshint);
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.Completed:
					refreshint = 15;
					status = PageString("ProgressCompleted");
					report = string.Format(PageString("FinalReportMessage"), HelperClasses.Archiving.CreateArchiveThread.Instance.ArchiveName, refreshint);
					// Reset comes after the singleton's ArchiveName has been read into the report
					// for this render.
					HelperClasses.Archiving.CreateArchiveThread.Instance.Reset();
					// With the job finished there is nothing left to cancel.
					btnCancelArchiving.Visible = false;
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.Aborted:
					refreshint = 15;
					status = PageString("ProgressAborted");
					report = string.Format(PageString("AbortReportMessage"), refreshint);
					HelperClasses.Archiving.CreateArchiveThread.Instance.Reset();
					btnCancelArchiving.Visible = false;
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.Initializing:
					status = PageString("ProgressInitializing");
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.NoTicketsToProcess:
					status = PageString("ProgressNoTicketsToProcess");
					report = string.Format(PageString("ReportNoTicketsToProcess"), HelperClasses.Archiving.CreateArchiveThread.Instance.ArchiveName, refreshint);
					// Unlike the other end states, this one keeps the cancel button visible and
					// keeps the 5 second refresh.
					HelperClasses.Archiving.CreateArchiveThread.Instance.Reset();
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.ClosingWaitingTickets:
					status = PageString("ProgressClosingWaitingTickets");
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.VerifyingArchive:
					status = PageString("ProgressVerifyingArchive");
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.DeletingTickets:
					status = PageString("ProgressDeletingTickets");
					break;
				case HelperClasses.Archiving.CreateArchiveThread.ArchivingProgress.Failed:	
					refreshint = 15;
					status = PageString("ProgressArchivingFailed");
					report = string.Format(PageString("ArchivingFailedReport"), refreshint);
					HelperClasses.Archiving.CreateArchiveThread.Instance.Reset();
					btnCancelArchiving.Visible = false;
					break;	
			}
			lblReport.Text = report;
			CreateArchiveStatusText.Text = status;
			// Each progress render registers a timed reload of this page, so the view keeps
			// polling the thread's state.
			RegisterRefresh(refreshint);
		}

		/// <summary>
		/// Shows all archives currently in the archive directory.
		/// </summary>
		private void ShowArchives()
		{
			try
			{
				pnlArchiveList.Visible = true;
				pnlArchivingProgress.Visible = false;

				AddArchive.Text = PageString(ADDARCHIVE);
				AddArchive.Visible = true;

				// Set header text
				HoverGridResults.Columns[0].HeaderText = string.Empty;
				// Column 0 gets no header text. Columns 1 to 3 are localized.
				HoverGridResults.Columns[1].HeaderText = PageString("ArchiveName");
				HoverGridResults.Columns[2].HeaderText = PageString("ArchiveStatus");
				HoverGridResults.Columns[3].HeaderText = PageString("TicketCount");

				DataTable archiveTable = new DataTable();
				archiveTable.Columns.Add("EditURL");
				archiveTable.Columns.Add("StatusImage");
				archiveTable.Columns.Add("ArchiveLink");
				archiveTable.Columns.Add("ArchiveStatus");
				archiveTable.Columns.Add("TicketCount");
				archiveTable.Columns.Add("ArchiveName");
				
				// Each entry in the collection becomes one grid row.
				HelperClasses.Archiving.ArchiveInfoCollection archiveInfos = new HelperClasses.Archiving.ArchiveInfoCollection(EvbeDex.Web.WebPath.PhysicalArchivesPath);

				foreach(HelperClasses.Archiving.ArchiveInfo archiveInfo in archiveInfos)
				{
					DataRow dr = archiveTable.NewRow();
					string archiveStatus = string.Empty;
					string ticketCount = string.Empty;
					string url = string.Empty;
					// The URL ends in "type=" and gets "search" or "info" appended. For an archive
					// named A1, the info link is frmArchive.aspx?name=A1&type=info.
					url = string.Format("frmArchive.aspx?name={0}&type=", archiveInfo.ArchiveName);
					// The search icon link appears only when the archive holds at least one
					// ticket; otherwise the cell is empty.
					string image = archiveInfo.TicketCount > 0 ? string.Format("<a href=\"{0}\"><img src=\"{1}\" border=\"0\"/></a>", url + "search", System.IO.Path.Combine(Global.SelectedSkinVPath, @"Images\Icons\Search.gif")) : string.Empty;
					if(archiveInfo.IsValid)
					{
						archiveStatus = "Valid / " + archiveInfo.Status.ToString();
						ticketCount = archiveInfo.TicketCount.ToString();
					}
					else
					{
						// For an invalid archive, its Status and TicketCount are not shown.
						archiveStatus = "INVALID";
						ticketCount = "Unknown";
					}

					dr["EditURL"] = url + "info";
					dr["StatusImage"] = image;
					dr["ArchiveLink"] = string.Format("<a href=\"{0}\">{1}</a>", url + "info", archiveInfo.ArchiveName);
					dr["ArchiveStatus"] = archiveStatus;
					dr["TicketCount"] = ticketCount;
					// The plain name is what the delete handler later reads back from cell index
					// 5.
					dr["ArchiveName"] = archiveInfo.ArchiveName;

					archiveTable.Rows.Add(dr);
				}
				HoverGridResults.DataSource = archiveTable;
				HoverGridResults.DataBind();
			}
			catch(Exception ex)
			{
				// Any exception while building the list is shown through ResultFailure as its
				// message text, and the grid may stay unbound.
				ResultFailure = ex.Message;
			}
		}

		private void HoverGridResults_DeleteCommand(object source, DataGridCommandEventArgs e)
		{
			// The archive name is read from the text of cell 5 of the clicked row. Reordering the
			// grid's columns changes which value is read here.
			string archiveName = ((TableRow)((EvbeDex.Web.Controls.HoverGrid)source).Items[e.Item.ItemIndex]).Cells[5].Text;
			// Joined by plain string concatenation, with no separator inserted.
			string archivePath = EvbeDex.Web.WebPath.PhysicalArchivesPath + archiveName;
			try
			{
				try
				{
					// The recursive delete removes the folder together with everything in it.
					System.IO.Directory.Delete(archivePath, true);
				}
				catch (Exception ex)
				{
					// The failure is reported rather than rethrown, and the outer finally reloads
					// the page whether or not the delete worked.
					HelperClasses.ProblemHandler.ReportProblem(ex, string.Format("Could not delete archive '{0}'.", archiveName), true, false);
				}
			}
			finally
			{
				RefreshPage();
			}
		}

		private void RegisterRefresh(int timeout)
		{
			// The refresh always targets this page.
			frmKeepAlive.RegisterRefreshBlock(this, timeout, "frmArchives.aspx");
		}

		private void btnCancelArchiving_Click(object sender, EventArgs e)
		{
			HelperClasses.Archiving.CreateArchiveThread.Instance.Abort(5); //Give it 5 seconds to clean up and shut down
			// The reload runs Page_Load again, which re-reads the thread's state after the abort
			// request.
			RefreshPage();
		}

		private void HoverGridResults_ItemCreated(object sender, DataGridItemEventArgs e)
		{
			// Header and footer items have an ItemIndex of -1, so only data rows get the prompt.
			if(e.Item.ItemIndex >= 0)
			{
				//Add delete confirmation button when delete is clicked
				TableCell deleteButton = e.Item.Cells[4];
				// Cell 4 holds the delete button. Returning the confirm result from onclick stops
				// the postback when the user answers Cancel.
				deleteButton.Attributes.Add("onclick", "return confirm('" + PageString("DeleteConfirmation") + "')");
			}
		}

		#endregion
	}
}
