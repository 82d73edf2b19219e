/*
 * Keeps a license check time and, once it has passed, reschedules the next check by purchase type
 * and sends usage statistics. Run works on a thread created once by Start. It wakes every five
 * minutes until Stop clears isRunning. Lease licenses call the activation server and get checked
 * again after one day on success or one hour on failure. Owned and trial licenses are simply moved
 * one day ahead. The next check time is saved to a global setting so it survives restarts.
 */
using System;
using System.Threading;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Licensing;
using System.Globalization;

namespace EvbeDex.SmarterTicket.HelperClasses.Threads
{
	public class LicenseCheckerThread
	{
		public void Start()
		{
			// The guard keeps repeated Start calls from creating a second thread. IsBackground is
			// left false, so this is a foreground thread.
			if (runThread == null)
			{
				runThread = new Thread(new ThreadStart(Run));
				runThread.Start();
			}
		}

		public void Stop()
		{
			isRunning = false;
		}

		private Thread runThread = null;
		private bool isRunning = false;
		/// <summary>
		/// Replaced by LoadNextCheckTime as soon as Run begins.
		/// </summary>
		private DateTime nextCheckTime = DateTime.MinValue;
		
		private void Run()
		{
			isRunning = true;

			LoadNextCheckTime();

			while (isRunning)
			{
				// Free versions never check or report. Other purchase types not listed in the
				// switch still send stats but never move nextCheckTime.
				if (nextCheckTime < DateTime.Now && !Licensing.IsFreeVersion)
				{
					switch (Licensing.ProductLicense.LicensePurchaseType)
					{
						case LicensePurchaseType.Owned:
							CheckOwnedLicense();
							break;
						case LicensePurchaseType.Lease:
							CheckLeaseLicense();
							break;
						case LicensePurchaseType.Trial:
							CheckTrialLicense();
							break;
					}

					// Stats go out after each due check, which is normally once a day.
					ReportStats();
				}
				
				Sleep(5);
			}
		}

		private void ReportStats()
		{
			try
			{
				ConnectionString conn = ConnectionString.Parse(Global.Settings.ConnectionString);

				int activatedAgentsCount = 0;
				int departmentCount = 0;
				int groupCount = 0;

				activatedAgentsCount = Agent.GetActivatedAgentCount();
				
				// The server, database and license values are gathered here and sent to the
				// activation URL. Any failure is ignored.
				string dataSource = conn.DataSource.ToUpper(CultureInfo.InvariantCulture);
				string initialCatalog = conn.InitialCatalog.ToUpper(CultureInfo.InvariantCulture);
				string machineName = System.Environment.MachineName;

				departmentCount = Department.GetAll(false).Length;
				groupCount = AgentGroup.GetAll(false).Length;

				string licenseKey = Licensing.ProductLicense.LicenseKey;
				// Gives the first three components of the version, for example 5.2.1.
				string appVersion = CustomPage.ApplicationVersion.ToString(3);

				DailyStats.SendTicketData(UrlHelper.ActivationUrl, departmentCount, groupCount, activatedAgentsCount, licenseKey, machineName, dataSource, initialCatalog, appVersion);
			}
			catch
			{ }
		}

		private string GetStatsString()
		{
			string s = "";
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			s = sb.ToString();
			return s;
		}

		private void CheckLeaseLicense()
		{
			bool isLeaseLicense = Licensing.ProductLicense.LicensePurchaseType == LicensePurchaseType.Lease;
		
			// The time is tested again so the method has no effect when called too early.
			if (isLeaseLicense && nextCheckTime < DateTime.Now)
			{
				// Check the lease status and record results
				bool leaseStatus = CheckLeaseStatus();
				// A server that is not reachable counts as failed, giving an hourly retry instead
				// of a daily one.
				if (leaseStatus)
				{
					// renew the "notify" time in twenty four hours
					nextCheckTime = DateTime.Now.AddDays(1);
				}
				else
				{
					// double-check in 1 hour
					nextCheckTime = DateTime.Now.AddHours(1);
				}

				SaveNextCheckTime();
			}
		}

		private void CheckOwnedLicense()
		{
			nextCheckTime = DateTime.Now.AddDays(1);
			SaveNextCheckTime();
		}

		private void CheckTrialLicense()
		{
			nextCheckTime = DateTime.Now.AddDays(1);
			SaveNextCheckTime();
		}

		private void LoadNextCheckTime()
		{
			// Defaults to now, so a missing, empty or unreadable setting makes the first check due
			// at once.
			nextCheckTime = DateTime.Now;
			
			try
			{
				string t = GlobalSetting.GetSetting(GlobalSettingKeys.NextLeaseAutomaticActivation);
				if (t.Length > 0)
				{
					nextCheckTime = DateTime.Parse(t);
				}
			}
			catch
			{ }
		}

		private void SaveNextCheckTime()
		{
			try
			{
				// Written with the "u" pattern, such as yyyy-MM-dd HH:mm:ssZ, using invariant
				// culture.
				GlobalSetting.SetSetting(GlobalSettingKeys.NextLeaseAutomaticActivation, nextCheckTime.ToString("u", CultureInfo.InvariantCulture));
			}
			catch
			{ }
		}

		private bool CheckLeaseStatus()
		{
			bool success = false;
			string error = "";

			// Attempt up to three times if there is no answer from the server
			for (int i = 0; i < 3; i++)
			{
				try
				{
					success = ActivationHelper.ActivateLease(Licensing.CurrentLicenseKey, out error);

					if (success)
					{
						GlobalSetting.SetSetting(GlobalSettingKeys.LastActivationResult, "Success");
						break;
					}
					else
					{
						// An empty error is taken to mean the server gave no answer.
						if (error.Length == 0)
						{
							error = "Failed to connect to EvbeDex activation server.";
						}
						
						GlobalSetting.SetSetting(GlobalSettingKeys.LastActivationResult, string.Format("Error: {0}", error));
					}
				}
				catch (Exception e)
				{
					GlobalSetting.SetSetting(GlobalSettingKeys.LastActivationResult, string.Format("Error: {0}", e.Message));
					error = string.Format("Error: {0}", e.Message);
				}
			}

			return success;
		}

		private void Sleep(int minutes)
		{
			// Five minutes gives 300 one-second sleeps. After Stop, the remaining passes skip
			// sleeping, so Run ends within about a second.
			int seconds = minutes * 60;

			for (int i = 0; i < seconds; i++)
			{
				if (isRunning)
					System.Threading.Thread.Sleep(1000);
			}
		}

	}
}
