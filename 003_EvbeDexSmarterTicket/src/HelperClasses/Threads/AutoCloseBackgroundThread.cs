/*
 * Closes tickets whose last activity is older than a configured number of hours, and can send a
 * closing email for each one. Start launches a background thread that waits one minute and then
 * loops forever. On each pass it calls RunAutoClose only if the license is activated and
 * RunAutoClose is enabled in settings. It then reports any exception and sleeps Delay_sec seconds.
 * RunAutoClose gets candidate tickets for a cutoff time, checks each one's last activity again,
 * and closes it.
 */
using System;
using System.Web.Mail;
using System.Threading;
using EvbeDex.SmarterTicket.Data;


namespace EvbeDex.SmarterTicket.HelperClasses.Threads
{
	internal class AutoCloseBackgroundThread
	{
		public Thread WorkerThread;
		public int Delay_sec = 3600;

		public AutoCloseBackgroundThread(int delay_sec)
		{
			Delay_sec = delay_sec;
		}

		public void Start()
		{
			WorkerThread = new Thread(new ThreadStart(AutoCloseThread));
			WorkerThread.Name = "AutoCloseThread";
			WorkerThread.IsBackground = true;
			WorkerThread.Start();
		}

		public void AutoCloseThread()
		{
			Thread.Sleep(60 * 1000);

			while (true)
			{
				try
				{
					if (Licensing.IsLicenseActivated &&
						Global.Settings.RunAutoClose)
					{
						RunAutoClose();
					}
				}
				catch (ThreadAbortException)
				{}
				catch (Exception ex)
				{ ProblemHandler.ReportProblem(ex, "Autoclose failed"); }

				// Delay a configurable amount of time
				Thread.Sleep(Delay_sec * 1000);
			}
		}

		public void RunAutoClose()
		{
			var AutoCloseShouldSendMail = Global.Settings.SendOnAutoClose;
			var HoursCounterForAutoClose = Global.Settings.AutoCloseHours;
			// A value below one hour stops this pass, and the loop reports it as a problem.
			if (HoursCounterForAutoClose < 1)
				throw new Exception("Autoclose time is less than 1");
			var et = EmailTemplate.Get("AutoClose");
			// With AutoCloseHours set to 48 and the time now noon, the cutoff is noon two days
			// earlier.
			DateTime stopTime = DateTime.Now.AddHours(HoursCounterForAutoClose * -1);
			Ticket[] tickets = Ticket.GetTicketsToAutoClose(stopTime);
			foreach (Ticket ticket in tickets)
			{
				// A ticket with activity after the cutoff throws here, which ends the pass and
				// skips the tickets after it.
				if (MicroStats.GetLastActivity(ticket.TicketID) > stopTime)
				{
					throw new Exception("Invalid ticket closure: " + ticket.TicketNumber);
				}
				else
				{
					Ticket.CloseTicketNow(null, ticket.TicketNumber, false, true);
					if (AutoCloseShouldSendMail) {
						// Mail failures are ignored, so one bad email does not stop the other
						// tickets from closing.
						try {
							MailHelper.SendClosingEmail(ticket.TicketNumber, et);
						}
						catch
						{}
					}
				}
			}
		}
	}
}
