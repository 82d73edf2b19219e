/*
 * Shows and controls two background database jobs, compact and shrink, through each job's shared
 * Current thread object. Every load calls both update methods. Each method switches between a
 * start-button row and a progress row based on Running, shows the job's status text, and registers
 * a 10 second reload of this page while the job runs. The start buttons start a job and re-run the
 * matching update. The compact cancel button stops the job, waits up to 60 seconds for it to end,
 * and then updates the view. The shrink section is hidden on every load.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket.HelperClasses.Threads;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmDatabaseUtilities.
	/// </summary>
	public class frmDatabaseUtilities : HelperClasses.CustomPage
	{
		#region Variables

		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CompactDatabaseButton;
		protected EvbeDex.Web.Controls.ProgressBar CompactDatabaseProgressBar;
		protected System.Web.UI.HtmlControls.HtmlTableRow CompactDatabaseButtonRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow CompactDatabaseProgressRow;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CompactDatabaseCancelButton;
		protected System.Web.UI.WebControls.Label CompactDatabaseStatusText;
		protected System.Web.UI.HtmlControls.HtmlTableRow CompactDatabaseStatusTextRow;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton RefreshButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton ShrinkDatabaseButton;
		protected EvbeDex.Web.Controls.ProgressBar ShrinkDatabaseProgressBar;
		protected System.Web.UI.WebControls.Label ShrinkDatabaseStatusText;
		protected System.Web.UI.HtmlControls.HtmlTable ShrinkDatabaseTable;
		protected System.Web.UI.HtmlControls.HtmlTableRow ShrinkDatabaseButtonRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow ShrinkDatabaseProgressRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow ShrinkDatabaseStatusTextRow;
		protected System.Web.UI.HtmlControls.HtmlTable ShrinkDatabaseTableHeader;
		protected EvbeDex.Web.Controls.AutoLabel NoteLabel;
		protected EvbeDex.Web.Controls.AutoLabel NoteRefreshBodyLabel;
		protected EvbeDex.Web.Controls.AutoLabel CompactLabel;
		protected EvbeDex.Web.Controls.AutoLabel CompactDetailsLabel;
		protected EvbeDex.Web.Controls.AutoLabel ProgressLabel1;
		protected EvbeDex.Web.Controls.AutoLabel ShrinkLabel;
		protected EvbeDex.Web.Controls.AutoLabel ShrinkNotesLabel;
		protected EvbeDex.Web.Controls.AutoLabel ProgressLabel2;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		#endregion
	
		public frmDatabaseUtilities()
		{
			// Set in the constructor, so the base page has these values before any page event
			// runs.
			AdminOnly = true;
			SkinPart = "Standard";
		}
		
		#region Event Handlers

		private void Page_Load(object sender, System.EventArgs e)
		{
			// On a postback, Load runs before the button click events, so an update method can run
			// twice in one request: once here and again after the click handler.
			UpdateCompactThread();
			UpdateShrinkThread();

			//We're not using this functionality anymore.
			ShrinkDatabaseTableHeader.Visible = false;
			// The update above still runs, so a running shrink job can still register the 10
			// second refresh while its section is hidden.
			ShrinkDatabaseTable.Visible = false;
		}
		
		/// <summary>
		/// Updates the status of the Compact database thread.
		/// </summary>
		public void UpdateCompactThread()
		{
			// Current is shared across requests, so every admin viewing the page sees the same
			// job.
			CompactDatabaseThread compactThread = HelperClasses.Threads.CompactDatabaseThread.Current;

			if (compactThread.Running)
			{
				CompactDatabaseProgressRow.Visible = true;
				CompactDatabaseButtonRow.Visible = false;
				
				// Set the percent done
				CompactDatabaseProgressBar.Percentage = compactThread.PercentageDone;

				// If it's still running, set the refresh every 10 seconds
				frmKeepAlive.RegisterRefreshBlock(this, 10, "frmDatabaseUtilities.aspx");
			}
			else
			{
				CompactDatabaseProgressRow.Visible = false;
				CompactDatabaseButtonRow.Visible = true;
			}
			
			// The status row appears only when the thread has a non-empty Status.
			CompactDatabaseStatusTextRow.Visible = (compactThread.Status.Length > 0);
			// Status is used as a page string key, and the resulting text is formatted with
			// PercentageDone as {0}. For example, at 40 percent a "{0}% done" string reads "40%
			// done".
			CompactDatabaseStatusText.Text = string.Format(PageString(compactThread.Status), compactThread.PercentageDone);
		}

		/// <summary>Updates the status of the Shrink database thread</summary>
		public void UpdateShrinkThread()
		{
			// Same flow as the compact update, using the shrink thread's Current.
			ShrinkDatabaseThread shrinkThread = HelperClasses.Threads.ShrinkDatabaseThread.Current;

			if(shrinkThread.Running)
			{
				ShrinkDatabaseProgressRow.Visible = true;
				ShrinkDatabaseButtonRow.Visible = false;

				// Set the percent done
				ShrinkDatabaseProgressBar.Percentage = shrinkThread.PercentageDone;

				// If it's still running, set the refresh every 10 seconds
				frmKeepAlive.RegisterRefreshBlock(this, 10, "frmDatabaseUtilities.aspx");
			}
			else
			{
				ShrinkDatabaseProgressRow.Visible = false;
				ShrinkDatabaseButtonRow.Visible = true;
			}

			ShrinkDatabaseStatusTextRow.Visible = (shrinkThread.Status.Length > 0);
			ShrinkDatabaseStatusText.Text = string.Format(PageString(shrinkThread.Status), shrinkThread.PercentageDone);
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Handlers are attached before base.OnInit raises the Init event.
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.CompactDatabaseButton.Click += new EventHandler(this.CompactDatabaseButton_Click);
			this.CompactDatabaseCancelButton.Click += new EventHandler(this.CompactDatabaseCancelButton_Click);
			this.ShrinkDatabaseButton.Click += new EventHandler(this.ShrinkDatabaseButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>Starts the compact database thread.</summary>
		private void CompactDatabaseButton_Click(object sender, System.EventArgs e)
		{
			CompactDatabaseThread compactThread = HelperClasses.Threads.CompactDatabaseThread.Current;

			// Start the thread
			compactThread.Start();

			// Updating right after Start shows the progress row and registers the refresh only if
			// the thread already reports Running.
			UpdateCompactThread();
		}

		/// <summary>
		/// Stops a running thread
		/// </summary>
		private void CompactDatabaseCancelButton_Click(object sender, System.EventArgs e)
		{
			CompactDatabaseThread compactThread = HelperClasses.Threads.CompactDatabaseThread.Current;

			//Stop it
			compactThread.Stop();

			//Wait for it to finish
			DateTime waitUntil = DateTime.Now.AddSeconds(60);
			// The wait polls every 100 ms for up to 60 seconds and blocks this request meanwhile.
			// If the job is still running when the wait ends, the update below still shows the
			// progress row.
			while (compactThread.Running && DateTime.Now < waitUntil)
			{
				System.Threading.Thread.Sleep(100);
			}

			//Update the page
			UpdateCompactThread();
		}

		/// <summary>Starts the Shrink Database Thread</summary>
		private void ShrinkDatabaseButton_Click(object sender, System.EventArgs e)
		{
			ShrinkDatabaseThread shrinkThread = HelperClasses.Threads.ShrinkDatabaseThread.Current;

			// Start the thread
			shrinkThread.Start();

			// As with compact, the view reflects whatever Running reports immediately after Start.
			UpdateShrinkThread();
		}

		#endregion
	}
}
