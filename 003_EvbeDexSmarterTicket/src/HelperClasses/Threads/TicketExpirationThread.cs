/*
 * Runs one background thread that deletes expired tickets according to the auto-delete settings.
 * Start creates the thread only while the static runThread is null. AutoDeleteLoop waits 15
 * minutes, makes one deletion pass, then repeats a pass every 2 hours without end. Each pass reads
 * the settings afresh, so changes take effect on the next pass.
 */
using System;
using EvbeDex.SmarterTicket.Data;
using System.Threading;
using System.Globalization;

namespace EvbeDex.SmarterTicket.HelperClasses.Threads
{

	/// <summary>
	/// Class that runs a thread that performs the ticket auto-deletion routine.
	/// </summary>
	internal class TicketExpirationThread
	{
		/// <summary>
		/// A private constructor, so the class is used only through its static members.
		/// </summary>
		private TicketExpirationThread()
		{

		}
		
		/// <summary>
		/// Only dealt with once right now
		/// </summary>
		public static Thread runThread = null;
		
		/// <summary>
		/// Starts the autodelete loop function if it is not already started.
		/// </summary>
		public static void Start()
		{
			// Later calls do nothing once runThread is set, even after that thread has ended,
			// because the field is never reset.
			if (runThread == null)
			{
				runThread = new Thread(new ThreadStart(AutoDeleteLoop));
				runThread.Name = "TicketExpirationAutoDelete";
				// A background thread does not keep the process alive at shutdown.
				runThread.IsBackground = true;
				runThread.Start();
			}
		}
		
		/// <summary>
		/// Performs the autodelete of expired tickets routine.
		/// </summary>
		public static void AutoDeleteLoop()
		{
            try
            {
                // Initial run - sleep for 900 seconds (15 minutes)
                int ms = 900000;
                System.Threading.Thread.Sleep(ms);

                // Perform base run checks
                try
                {
                    // Only the text "true", in any case, enables deletion; any other value skips
                    // the pass.
                    if (Global.Settings.DB_AutoDelete_Enabled.ToLower(CultureInfo.InvariantCulture) == "true")
                    {
                        string days = Global.Settings.DB_AutoDelete_Expiration_Days;
                        if (days.Length > 0)
                        {
                            // A value that is not a number, such as "ten", makes int.Parse throw;
                            // the catch below reports it and the thread goes on to the periodic
                            // loop.
                            int delDays = int.Parse(days);
                            // Values under 7 are ignored, so at least a week is kept; for example,
                            // "30" becomes a 30-day TimeSpan.
                            if (delDays >= 7)
                            {
                                TimeSpan expire = new System.TimeSpan(delDays, 0, 0, 0);
                                // Tickets with resolutions are excluded unless the setting is
                                // exactly "false", ignoring case, so an empty value also excludes
                                // them.
                                Ticket.DeleteExpiredTickets(expire, Global.Settings.DB_AutoDelete_ExcludeTixWithResolutions.ToLower(CultureInfo.InvariantCulture) != "false");
                            }
                        }
                    }
                }
                catch (Exception exc2)
                {
                    ProblemHandler.ReportProblem(exc2, "Failed to autodelete expired tickets (initial run)", true, false);
                }

                // Perform auto-delete every 7200 seconds (2 hrs)
                while (true)
                {
                    ms = 7200000; // 7200 seconds = 2 hours
                    System.Threading.Thread.Sleep(ms);

                    // A per-pass try keeps one failed pass from ending the loop.
                    try
                    {
                        if (Global.Settings.DB_AutoDelete_Enabled.ToLower(CultureInfo.InvariantCulture) == "true")
                        {
                            string days = Global.Settings.DB_AutoDelete_Expiration_Days;
                            if (days.Length > 0)
                            {
                                int delDays = int.Parse(Global.Settings.DB_AutoDelete_Expiration_Days);
                                if (delDays >= 7)
                                {
                                    TimeSpan expire = new System.TimeSpan(delDays, 0, 0, 0);
                                    Ticket.DeleteExpiredTickets(expire, Global.Settings.DB_AutoDelete_ExcludeTixWithResolutions.ToLower(CultureInfo.InvariantCulture) != "false");
                                }
                            }
                        }
                    }
                    catch (Exception exc2)
                    {
                        // The failure is reported, and the loop sleeps another 2 hours before
                        // retrying.
                        ProblemHandler.ReportProblem(exc2, "Failed to autodelete expired tickets", true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only if something outside the inner tries throws, such as an interrupted
                // sleep; the thread then ends and Start will not create it again.
                ProblemHandler.ReportProblem(ex, "THE AUTODELETE THREAD DIED", true, false);
            }
		}

	}
}
