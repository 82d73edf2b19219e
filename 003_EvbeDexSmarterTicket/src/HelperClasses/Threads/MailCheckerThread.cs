using System;
using System.Threading;
using System.IO;
using System.Globalization;

using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses.Threads
{
	/// <summary>
	/// Constantly checks for new mail for new tickets
	/// </summary>
	internal class MailCheckerThread
	{
		/// <summary>
		/// Represents the mail check thread
		/// </summary>
		public Thread WorkerThread;

		/// <summary>
		/// Delay between mail checks in seconds
		/// </summary>
		public int Delay_sec = 60;

		/// <summary>
		/// Directory that attachments are saved to
		/// </summary>
		public string AttachmentDir = "c:\\";

		#region Constructors
		
		/// <summary>
		/// Constructor for MailCheckerThread object
		/// </summary>
		/// <param name="delay_sec">Delay between mail checks in seconds</param>
		/// <param name="attachmentDir">Directory that attachments are saved to</param>
		public MailCheckerThread(int delay_sec, string attachmentDir)
		{
			Delay_sec = delay_sec;
			AttachmentDir = attachmentDir;
		}
		#endregion

		#region Private worker function
		/// <summary>
		/// Worker thread function that loops infinately, importing email from each department and deleting temp files.
		/// </summary>
		private void DoWork()
		{
			// MinValue makes the first pass through the sleep loop run a collection straight away.
			DateTime dateLastGC = DateTime.MinValue;
		
			// Loop infinately
			while(true)
			{
                // A ThreadAbortException is swallowed below so an abort is not reported as a
                // failure. The runtime re-raises it after the catch block, so the loop still ends.
                try
                {
                    // Check all departments for mail
                    if (DatabaseManager.CurrentDatabaseVersion >= DatabaseManager.MaxDatabaseVersion && Licensing.IsLicenseActivated)
                    {
                        int count;
                        string output;
                        foreach (Department dep in Department.GetAll())
                        {
                            // Departments with a blank address are skipped. A null address throws
                            // here, which ends the whole pass through the outer catch.
                            if (dep.EmailAddress.Trim().Length > 0)
                            {
                                output = MailChecker.ImportFromEmail(Global.DupEmailChecker, dep, out count);
                                // A positive count is reported here as a failure to get mail for
                                // this department.
                                if (count > 0)
                                {
                                    // The two reports differ only in their last argument. A "Read
                                    // timeout" found at index 0 does not count as a match.
                                    if (output.IndexOf("Read timeout") > 0)
                                        ProblemHandler.ReportProblem(string.Format("FAILED TO GET MAIL FOR {0}!!!\r\n{1}", dep.DepartmentName, output.Replace("<br>", "\r\n")), true, false);
                                    else
                                        ProblemHandler.ReportProblem(string.Format("FAILED TO GET MAIL FOR {0}!!!\r\n{1}", dep.DepartmentName, output.Replace("<br>", "\r\n")), true, true);
                                }
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    ProblemHandler.ReportProblem(ex, "General failure in mail check routine", true, false);
                }

				// Runs after every pass, even when import was skipped or failed. It limits itself
				// to once an hour.
				CleanTempFiles();

				// Sleep X seconds before restarting. Only use the small amount of sleep time between GC checks if the program has elapsed that time. (Get the next timeout first).
                DateTime dateStopSleeping = DateTime.Now.AddMinutes(Global.Settings.MailCheckInterval);
                // MailCheckInterval is in minutes and is waited out in 500 ms steps, so 5 minutes
                // is 600 steps. Collection runs at most once a minute during the wait.
                while (DateTime.Now < dateStopSleeping)
                {
                    if (DateTime.Now >= dateLastGC)
                    {
                        // Garbage collect
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        dateLastGC = DateTime.Now.AddMinutes(1);
                    }
                    Thread.Sleep(500);
                }
			}
		}
		#endregion
		
		/// <summary>
		/// Static, so every instance shares one hourly schedule.
		/// </summary>
		protected static DateTime dateLastClean = DateTime.MinValue;
		protected static void CleanTempFiles()
		{
			// Delete Old Attachments
			TimeSpan span = DateTime.Now.Subtract(dateLastClean);
			if (span.TotalHours >= 1)
			{
				// Stamped before the work, so a failed directory read is also retried only after
				// an hour.
				dateLastClean = DateTime.Now;
				try
				{
					DirectoryInfo dir = new DirectoryInfo(WebPath.PhysicalAppPath + "Config\\Temp");
					FileInfo[] list = dir.GetFiles();
					foreach (FileInfo file in list)
					{
						TimeSpan age = DateTime.Now.Subtract(file.LastWriteTime);
						// Removes files last written more than 72 hours ago. aboutthisfolder.txt
						// is kept whatever its case.
						if (file.Name.ToLower(CultureInfo.InvariantCulture) != "aboutthisfolder.txt" && age.TotalHours > 72)
						{
							try
							{
								// A file that cannot be deleted is left and tried again on a later
								// clean.
								file.Delete();
							}
							catch{}
						}
					}
				}
				catch{}
			}
		}
		#region Thread start function
		
		/// <summary>
		/// Initialized the WorkerThread to run the DoWork() routine.
		/// </summary>
		public void Start()
		{
			WorkerThread = new Thread(new ThreadStart(DoWork));
			WorkerThread.Name = "MailChecker";
			// A background thread does not keep the process alive at shutdown.
			WorkerThread.IsBackground = true;
			WorkerThread.Start();
		}
		#endregion
	}
}
