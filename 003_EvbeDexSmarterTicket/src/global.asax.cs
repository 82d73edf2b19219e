namespace EvbeDex.SmarterTicket
{
	using System;
    using System.Globalization;
	using System.Web;
    using Nevron;
    using EvbeDex.Licensing;
	using EvbeDex.Web;
    using EvbeDex.Web.Controls;
    using EvbeDex.SmarterTicket.Data;
    using EvbeDex.SmarterTicket.HelperClasses;
    using EvbeDex.SmarterTicket.HelperClasses.Archiving;
    using EvbeDex.SmarterTicket.HelperClasses.Threads;

	/// <summary>
	/// Application-wide events and static state shared by all requests and sessions.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		public const string RAPIDSPELL_LICENSE_KEY = "RAPIDSPELL_LICENSE_KEY_PLACEHOLDER";

		/// <summary>
		/// Sessions start and end on different threads, so this is only changed through
		/// Interlocked.
		/// </summary>
		private static int UsersOnline = 0;

		public static bool Enable30Features = false;


		public static EvbeDex.SmarterTicket.HelperClasses.Threads.LicenseCheckerThread licenseChecker = null;

		public static EvbeDex.SmarterTicket.HelperClasses.Settings Settings = null;

		public static EvbeDex.SmarterTicket.HelperClasses.DuplicateEmailChecker DupEmailChecker;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();

		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
            // LICENSING
            // Register a license logger (to create an activation log)
            License.logDelegate += new ActivationLogDelegate(ActivationLogger);

            // NEVRON
            // Authenticate the charting components
            NLicense license = new NLicense("NEVRON_LICENSE_KEY_PLACEHOLDER");
            NLicenseManager.Instance.SetLicense(license);
            NLicenseManager.Instance.LockLicense = true;

            // NATURAL LANGUAGE FORMS - Set the base namespaces so it knows how to look for language tags
            // Format should have two tags, one for page and one for area, similar to Global.resx::STRINGS.
            GlobalizedLabel.BaseNamespace = "EvbeDex.SmarterTicket.";
            GlobalizedRadioButton.BaseNamespace = "EvbeDex.SmarterTicket.";
            GlobalizedCheckbox.BaseNamespace = "EvbeDex.SmarterTicket.";
            
            // COMPONENTART
            // Set the application key to use the ComponentArt toolbar according to their licensing restrictions
			Application["ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for EvbeDex applications only.";

            // SETTINGS
            // Load settings from the file system and database
            Settings = new Settings();
		    Settings.Load(Settings.SettingsLocation.File);
            Settings.Load(Settings.SettingsLocation.Database);

            // ARCHIVING
            // Clear the archive folder
            EvbeDex.SmarterTicket.HelperClasses.Archiving.Archive.ClearTempDirectories(WebPath.PhysicalArchivesPath);

            // THREADS
			// Start background thread
			MailCheckerThread mailCheckThread = new MailCheckerThread(60, AttachmentStore.AttPath);
			mailCheckThread.Start();

			// Start auto close background thread
			AutoCloseBackgroundThread autoCloseThread = new AutoCloseBackgroundThread(3600);
			autoCloseThread.Start();


			//Start the auto logout thread.
			AutoLogoutThread autoLogoutThread = new AutoLogoutThread(60);
			autoLogoutThread.Start();

			// Start duplicate email thread checker
			DupEmailChecker = new DuplicateEmailChecker( 30, 3 );
		
			// Start ticket expiration thread
            EvbeDex.SmarterTicket.HelperClasses.Threads.TicketExpirationThread.Start();


			// Start the license checker
			licenseChecker = new LicenseCheckerThread();
			licenseChecker.Start();
		}

        /// <summary>
        /// Appends to the licensing activation request logger (Config\ActivationLog.txt).
        /// </summary>
        /// <param name="operationLog"></param>
        public static void ActivationLogger(string operationLog)
        {
            try
            {
                // Opened in append mode. Failures are ignored so logging never interrupts
                // activation.
                using (System.IO.StreamWriter sr = new System.IO.StreamWriter(EvbeDex.Web.WebPath.PhysicalAppPath + "Config\\ActivationLog.txt", true))
                {
                    sr.WriteLine(operationLog);
                    sr.Flush();
                    sr.Close();
                }
            }
            catch
            {
            }
        }

		protected void Session_Start(Object sender, EventArgs e)
		{
            System.Threading.Interlocked.Increment(ref UsersOnline);
			LoadSkin();
		}
		
		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			// Rejects backslashes, and any path whose normalized full form differs from
			// PhysicalPath (for example one containing ".."), with a 404 before anything else
			// runs.
			if( Request.Path.IndexOf( '\\' ) >= 0 || System.IO.Path.GetFullPath( Request.PhysicalPath ) != Request.PhysicalPath )
				throw new HttpException( 404, "not found" );

			// Request threads are pooled and keep the culture from the last request, so the
			// culture is set on every request.
			SetLanguage();
		}
		
		protected void Application_EndRequest(Object sender, EventArgs e)
		{
			// Pages catch Response.Redirect's thread abort in catch (Exception); Mono does not always
			// raise it again after the catch, and a pending abort would end a later request on this thread.
			if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
				System.Threading.Thread.ResetAbort();
		}
		
		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Reports any unhandled errors in the application
        /// </summary>
		protected void Application_Error(Object sender, EventArgs e)
		{
			if (Server == null)
				return;

			Exception ex;
			// Unwraps one level, since page exceptions arrive wrapped in another exception.
			if (Server.GetLastError().InnerException == null)
				ex = Server.GetLastError();
			else
				ex = Server.GetLastError().InnerException;

			if (ex != null && Request != null && Request.Url != null && Request.Url.AbsolutePath != null)
				Application["LastError" + Request.Url.AbsolutePath.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] = ex;


			// Errors mentioning get_aspx_ver.aspx are stored but not reported.
			if (ex != null && ex.Message.IndexOf("get_aspx_ver.aspx") == -1)
				ProblemHandler.ReportProblem(ex, "Unhandled error occurred.", true, false);
		}

		protected void Session_End(Object sender, EventArgs e)
		{
			System.Threading.Interlocked.Decrement(ref UsersOnline);
			// Delete temp archive folder
			EvbeDex.SmarterTicket.HelperClasses.Archiving.Archive.ClearSessionItems(WebPath.PhysicalArchivesPath, Session.SessionID);
		}

		protected void Application_End(Object sender, EventArgs e)
		{
			if (licenseChecker != null)
				licenseChecker.Stop();
		}

		#region Code to get around bug with .net regional settings
		/// <summary>
		/// Falls back to a neutral culture when no specific one can be created. The fallback can
		/// also throw, so callers catch.
		/// </summary>
		protected static CultureInfo GetSpecificCulture( string lang )
		{
			try
			{
				return CultureInfo.CreateSpecificCulture( lang );
			}
			catch( ArgumentException )
			{
				return new CultureInfo( lang );
			}
		}

		#endregion

		public static void SetLanguage()
		{
			SetLanguage(null);
		}

		public static string GetLanguageSetting( string cooklang )
		{
			// Throws when the browser sends no Accept-Language header. SetLanguage catches it, and
			// the cookie is then not consulted.
			string lang = HttpContext.Current.Request.UserLanguages[0];

			// strip quality information
			lang = lang.Split( ';' )[0];

			// Resource test modes
			if( lang.ToLower(System.Globalization.CultureInfo.InvariantCulture) .EndsWith( "-test" ) )
			{
				// "-test" and "-tags" are both five characters, e.g. "de-DE-test" becomes "de-DE"
				// with the slot set to "test".
				lang = lang.Substring( 0, lang.Length - 5 );
				System.Threading.Thread.SetData(
					System.Threading.Thread.GetNamedDataSlot( "resourcetest" ), "test" );
			}

			if( lang.ToLower(System.Globalization.CultureInfo.InvariantCulture) .EndsWith( "-tags" ) )
			{
				lang = lang.Substring( 0, lang.Length - 5 );
				System.Threading.Thread.SetData(
					System.Threading.Thread.GetNamedDataSlot( "resourcetest" ), "showtags" );
			}

			try
			{
				// A null cooklang lets the cookie override the browser language. A non-empty
				// cooklang overrides both. An empty one keeps the browser language.
				if( cooklang == null )
				{
					HttpCookie cookie;
					cookie = HttpContext.Current.Request.Cookies["SelectedLanguage"];

					if( cookie != null && cookie.Value.Length > 0 )
						lang = cookie.Value;
				}
				else if( cooklang.Length > 0 )
					lang = cooklang;
			}
			catch {}

			return lang;
		}

		public static void SetLanguage ( string cooklang )
		{
			string lang = "";
			
			// Thread data persists on pooled threads, so the test mode is reset before each
			// request.
			System.Threading.Thread.SetData (
				System.Threading.Thread.GetNamedDataSlot ("resourcetest"), "false");

			try
			{
				lang = GetLanguageSetting(cooklang);

				System.Threading.Thread.CurrentThread.CurrentCulture = GetSpecificCulture (lang);
			}
			catch {}

			try
			{
				// Retried with the language part alone, e.g. "en-ZZ" becomes "en".
				System.Threading.Thread.CurrentThread.CurrentUICulture = GetSpecificCulture (lang);
			}
			catch
			{
				try
				{
					System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang.Split('-')[0]);
				} 
				catch {}
			}
		}

		public static string SelectedSkin
		{
			get
			{
				object obj = HttpContext.Current.Session["___SelectedSkin"];
				if (obj != null)
				{
					return (string)obj;
				}
				else
				{
					return "_default";
				}
			}
			set
			{
				HttpContext.Current.Session["___SelectedSkin"] = value;
			}
		}

		public static string SelectedSkinVPath
		{
			get
			{
				return WebPath.VirtualSkinPath + SelectedSkin + "/";
			}
		}

		/// <summary>
		/// Called once per session from Session_Start. Uses the database setting unless it is empty
		/// or its folder is missing.
		/// </summary>
		public static void LoadSkin()
		{
			// Check to see if skin exists, if not, default to Skins/_default
			string skin = "_default";
			try
			{
				string setskin = Settings.DB_SelectedSkin;
				if (setskin != null && setskin != "")
					skin = setskin;
				if (!System.IO.Directory.Exists(WebPath.PhysicalSkinPath + skin))
					skin = "_default";
			}
			catch 
			{
				skin = "_default";
			}

			SelectedSkin = skin;
		}
		#region Web Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Util functions that rely on global settings for static status gifs
		/// <summary>
		/// Fetches the status image path  (requires priority to be passed and all other info to be filled in as well)
		/// </summary>
		/// <param name="tkt"></param>
		/// <returns></returns>
		public static string GetStatusImagePath(Ticket tkt)
		{
			return GetStatusImagePath(tkt.IsOpen, tkt.WaitingOnCustomer);
		}

		public static string GetStatusImagePath(bool open, bool waitingOnCust)
		{
			// If the ticket is open and the agent needs to respond, then make the light yellow
			if (open)
			{
				if (waitingOnCust)
					return Global.SelectedSkinVPath + "Images/Misc/DotYellowOn.gif";
				else
					// If the ticket is open and we are waiting for the agent, then make it green
					return Global.SelectedSkinVPath + "Images/Misc/DotGreenOn.gif";
			}
			else
				// If the ticket is closed, then make it red
				return Global.SelectedSkinVPath + "Images/Misc/DotRedOn.gif";
		}

		/// <summary>
		/// Fetches the priority image path based on the priority level
		/// </summary>
		/// <param name="tkt"></param>
		/// <returns></returns>
		public static string GetPriorityImagePath(Ticket tkt)
		{
			return GetPriorityImagePath(tkt.Priority);
		}

		/// <summary>
		/// Normal and any level not listed get the normal image.
		/// </summary>
		public static string GetPriorityImagePath(Ticket.PriorityLevels level)
		{
			switch(level)
			{
				case Ticket.PriorityLevels.Low: return Global.SelectedSkinVPath + "Images/Misc/Priority_Low.gif";
				case Ticket.PriorityLevels.High: return Global.SelectedSkinVPath + "Images/Misc/Priority_High.gif";
				case Ticket.PriorityLevels.Urgent: return Global.SelectedSkinVPath + "Images/Misc/Priority_Urgent.gif";
			}

			return Global.SelectedSkinVPath + "Images/Misc/Priority_Normal.gif";
		}

		/// <summary>
		/// Fetches the pin image path based on a ticket
		/// </summary>
		/// <param name="tkt"></param>
		/// <returns></returns>
		public static string GetPinImagePath(Ticket tkt)
		{
			return GetPinImagePath(tkt.IsPinned);
		}

		public static string GetPinImagePath(bool isPinned)
		{
			if (isPinned)
				return Global.SelectedSkinVPath + "Images/Misc/PinOn.gif";
			else
				return Global.SelectedSkinVPath + "Images/Misc/PinOff.gif";
		}
		#endregion
	}
}
