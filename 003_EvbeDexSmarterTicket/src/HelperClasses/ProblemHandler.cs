using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Mail;
using System.Net;

using EvbeDex.Common.MAIL;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// Contains methods for report critical problems that occur in the program.
	/// </summary>
	public class ProblemHandler
	{
		/// <summary>
		/// Serializes appends to the daily log file so that concurrent requests do not collide on
		/// the same file.
		/// </summary>
		private static object FileLocker = new object();
		/// <summary>
		/// Maps an error text, taken before it is stamped, to the time its email was last sent. It is
		/// case-insensitive, so texts that differ only in case share one entry.
		/// </summary>
		public static Hashtable htExceptions = CollectionsUtil.CreateCaseInsensitiveHashtable();
		private static string _IP = string.Empty;
		private static string _DnsName = string.Empty;

		#region "Problem Reporters"
		public static void ReportProblem(System.Exception ex, string note)
		{
			ReportProblem(ex, note, true, false);
		}
		public static void ReportProblem(System.Exception ex, string note, bool log, bool email)
		{
			ReportProblem(ex, note, null, log, email);
		}
		public static void ReportProblem(System.Exception ex, string note, FileInfo[] attachments, bool log, bool email)
		{
			// Disregard Response.End and Server.Transfer exceptions...  These aren't real errors
			if (ex is System.Threading.ThreadAbortException) return;

			ReportProblem(string.Format("{0}\r\n{1}\r\n{2}", note, ex.Message, ex.ToString()), attachments, log, email);
		}
		public static void ReportProblem(string ErrorText, bool log, bool email)
		{
			ReportProblem(ErrorText, null, log, email);
		}
		public static void ReportProblem(string ErrorText, FileInfo[] attachments, bool log, bool email)
		{
			// Check message for reasons not to email
			string checkForReasons = ErrorText.ToLower(CultureInfo.InvariantCulture);

			if (email)
			{
				// Attachments override the "errorsonly" setting, so a report that carries files is
				// still emailed.
				if (attachments == null || attachments.Length == 0)
				{
					// Check the settings
					if (Global.Settings.EmailErrorReporting == "errorsonly")
					{
						email = false;
					}
				}
			}

			// These known messages never trigger an email on their own, but they are still logged
			// when log is true.
			if (checkForReasons.IndexOf("incoming ticket not found in database") > -1)
			{
				email = false;
			}
			else if (checkForReasons.IndexOf("failed to remove admin link from incoming forward reply") > -1)
			{
				email = false;
			}
			else if (checkForReasons.IndexOf("could not access 'cdo.message' object.") > -1)
			{
				email = false;
			}
			else if (checkForReasons.IndexOf("sql test results") > -1)
			{
				email = false;
			}
			else if (ErrorText.IndexOf("SHUTDOWN is in progress.") > -1)
			{
				// Do not email or log the information... It happens whenever a request is attempted while the application is shutting down.
				email = false;
			}
			else if (checkForReasons.IndexOf("failed to load tickets in search ticket page") > -1 && checkForReasons.IndexOf("timeout expired. the timeout period elapsed prior to completion of the operation") > -1)
			{
				// Just a timeout on a search., i.e. the SQL server is loaded - don't email
				email = false;
			}
			else if (checkForReasons.IndexOf("exception of type system.stackoverflowexception was thrown.") > -1)
			{
				// If they do something to generate this, it's not a problem we should email about...
				email = false;
			}

			Agent currentAgent = null;
			// Failing to read the current agent must not stop the report, and the agent is then
			// shown as N/A.
			try
			{
				currentAgent = UserHelper.CurrentAgent;
			}
			catch {}
			string agentName = "N/A";
			if (currentAgent != null)
			{
				agentName = string.Format("{0} ({1})", currentAgent.UserName, currentAgent.RealName);
			}

			// The 15-minute suppression key is the text before the timestamp and the agent line
			// are added; everything else below uses the stamped text.
			string errorKey = ErrorText;
			ErrorText = string.Format("[{0}]\r\nAgent: {1}\r\n\r\n{2}\r\n\r\n", DateTime.Now.ToString("yyyy-MM-dd h:mm:ss tt", DateTimeFormatInfo.InvariantInfo), agentName, ErrorText);

			if (log)
			{
				lock (FileLocker)
				{
					try
					{
						// Log the error to a file
						string LogFilePath = string.Format("{0}Config\\ErrorLog {1:yyyy.MM.dd}.txt", WebPath.PhysicalAppPath, DateTime.Now);
						using(StreamWriter sw = new StreamWriter(LogFilePath, true))
						{
							sw.Write(String.Format("=====================\r\n{0}\r\n", HttpUtility.HtmlEncode(ErrorText)));
							sw.Close();
						}
					}
					catch
					{
						// We failed to write the message to the log.  We should still email the information...
						email = true;
						// A failed log write forces an email even if a filter above cleared it.
						// The prefix does not change the suppression key.
						ErrorText = "FAILED TO WRITE THE FOLLOWING MESSAGE TO THE LOG FILE:\r\n\r\n" + ErrorText;
					}
				}
			}
			
			if (email)
			{
				// Make sure we aren't emailing the same message over and over
				object lastTime = null;
				lock(htExceptions.SyncRoot)
				{
					lastTime = htExceptions[errorKey];
				}
				if (lastTime != null)
				{
					TimeSpan ts = DateTime.Now.Subtract((DateTime)lastTime);
					if (ts.TotalMinutes < 15) // Set the number of minutes you'd like to wait between sending of email, default is 15 (minutes)
						email = false;
				}
			}

			if (email)
			{
				lock(htExceptions.SyncRoot)
				{
					// The time is recorded before sending, so a failed send still suppresses the
					// same text for 15 minutes.
					htExceptions[errorKey] = DateTime.Now;
				}

				// Email the error message to the administrator
				ErrorText = string.Format("The following problem occured on the server '{0}' ({1}) at {2}:\r\n\r\n{3}", DnsName, Dns.Resolve(Environment.MachineName).AddressList[0].ToString(), DateTime.Now.ToString().ToLower(CultureInfo.InvariantCulture), HttpUtility.HtmlEncode(ErrorText));

				// Attempt to send email using Settings first (it has authentication ability)
				try
				{
					MailHelper.SendWithSettings(Global.Settings.AlertEmailAddress, Global.Settings.AlertEmailAddress, "SmarterTicket Problem (" + DnsName + ")", null, null, ErrorText, MailFormat.Text, attachments);
				}
				catch
				{
					// If Settings didn't work try with quickmail
					try
					{
						// This fallback sends no attachments.
						EvbeDex.Common.MAIL.QuickMail.SendWithCDO(Global.Settings.SmtpServer, Global.Settings.AlertEmailAddress, Global.Settings.AlertEmailAddress, "SmarterTicket Problem (" + DnsName + ")", ErrorText, MailFormat.Text);
					}
					catch {} // If emailing didn't work then ignore the error
				}
			}
		}
		#endregion

		#region "Properties"
		public static string IP
		{
			get
			{
				// Looked up once and then cached for the life of the process.
				if (_IP.Length == 0)
				{
					_IP = Dns.Resolve(Environment.MachineName).AddressList[0].ToString();
				}
				return _IP;
			}
		}
		public static string DnsName
		{
			get
			{
				// A cached name returns at once. Otherwise it tries the fully qualified name, then
				// the bare host name, and if both fail the empty result is retried on the next
				// call.
				if (_DnsName.Length == 0)
				{
					// Attempt to get host name with domain (This can fail via an exception in some cases)
					try
					{
						_DnsName = Dns.GetHostByName(Dns.GetHostName()).HostName;
					}
					catch {}
				}
				else return _DnsName;

				if (_DnsName.Length == 0)
				{
					// Not getting the domain name ... (Did the above method work?)
					try
					{
						_DnsName = Dns.GetHostName();
					}
					catch {}
				}

				return _DnsName;
			}
		}
		#endregion
	}
}
