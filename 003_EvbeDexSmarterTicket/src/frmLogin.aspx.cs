namespace EvbeDex.SmarterTicket
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.IO;
	using System.Collections;
	using EvbeDex.Web;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.Data;
	
    /// <summary>
    /// Login page; runs without authentication and uses the Login skin part.
    /// </summary>
    public class Login : CustomPage
    {
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel5;
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
        protected System.Web.UI.WebControls.TextBox txtUserName;        
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel4;
        protected System.Web.UI.WebControls.DropDownList LanguageList;
        protected System.Web.UI.WebControls.CheckBox chkAutoLogin;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton LoginImageButton;
        protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton HelpImageButton;
        protected System.Web.UI.WebControls.ImageButton btnEnterClick;

        /// <summary>
        /// Shared by all requests, so only one request at a time can run the automatic database
        /// upgrade.
        /// </summary>
        public static object upgradelocker = new object();

		public Login()
		{
            DontAuthenticate = true;
			this.SkinPart = "Login";
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
            btnEnterClick.ImageUrl = WebPath.VirtualAppPath + "spacer.gif";
            if (Request.Browser.Browser.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "ie") 
            {
                this.btnEnterClick.Width = 0; 
                this.btnEnterClick.Height = 0; 
            }
            HelpImageButton.NavigateURL = this.HelpURLPage;

            // Do the following if this page is just loading initially and not a postback
			if (!this.IsPostBack) 
			{
                SetLanguageList();


                // The version is checked inside the lock, so a request that waited sees the
                // upgraded version and skips the upgrade.
                lock(upgradelocker)
                {
                    // Automatic db upgrade
                    if (DatabaseManager.CurrentDatabaseVersion > 0 && DatabaseManager.CurrentDatabaseVersion < DatabaseManager.MaxDatabaseVersion)
                    {
                        try
                        {
                            DatabaseManager.CreateOrUpgradeDatabase();
                        }
                        catch (Exception ex)
                        {
                            // The failure is shown and reported, but the page keeps loading.
                            this.ResultFailure = this.GetPageResourceString("DatabaseUpgradeError");
                            ProblemHandler.ReportProblem(ex, "Database upgrade exception", true, true);
                        }
                    }
                }

                // Check incoming login strings
                string inuser = Request["username"];
                string inpass = Request["password"];
                // Credentials passed in the request log in straight away; both values must be
                // present.
                if (inuser != null && inpass != null)
                {
                    this.txtUserName.Text = inuser;
                    this.txtPassword.Text = inpass;
                    // LoginImageButton_Click redirects with endResponse false, so this method
                    // keeps running into the auto-login block after a successful login.
                    this.LoginImageButton_Click(null, EventArgs.Empty);
                }

                // Check to see if the customer wants auto login and the status of auto login
                try
                {
                    // Auto login runs unless autologin is "false", compared case-insensitively.
                    if (Request.QueryString["autologin"] == null || Request.QueryString["autologin"].ToLower(System.Globalization.CultureInfo.InvariantCulture) != "false")
                    {

                        // If this is an agent session, then go to the agent session page
                        if (UserHelper.CurrentAgent != null)
                        {
                            // frmTickets picks up the ticket number from the session.
                            this.Session["___autoticketnumber"] = Request.QueryString["autoticketnumber"];
                            Response.Redirect(WebPath.VirtualAppPath + "Agent/frmTickets.aspx");
                        }
                        else
                        {
                            HttpCookie cookie = Request.Cookies["smarterticketsettings"];
                            if (cookie != null && cookie.Value != null)
                            {
                                // Decoded with the same key DoLogin uses to encode the cookie; the
                                // two must stay equal.
                                string info = Crypto.Decode(5280, cookie.Value);
                                string[] decodedinfo = info.Split('|');

                                // Anything that does not split into exactly two parts is ignored,
                                // including a password that contains '|'.
                                if (decodedinfo != null && decodedinfo.Length == 2)
                                {
                                    this.txtUserName.Text = decodedinfo[0];
                                    this.txtPassword.Text = decodedinfo[1];
                                    this.chkAutoLogin.Checked = true;

                                    // The handler does not read its arguments, so nulls are
                                    // accepted.
                                    this.LoginImageButton_Click(null, null);
                                }
                            }
                        }
                    }
                }
                catch (Exception){}
			}
		}		
		
		override protected void OnInit(EventArgs e)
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
            this.LanguageList.SelectedIndexChanged += new System.EventHandler(this.LanguageList_SelectedIndexChanged);
            this.btnEnterClick.Click += new System.Web.UI.ImageClickEventHandler(this.btnEnterClick_Click);
            this.LoginImageButton.Click += new System.EventHandler(this.LoginImageButton_Click);
            this.Title = "<font color=red>[$TITLE]</font>";
            this.Load += new System.EventHandler(this.Page_Load);
		}

        /// <summary>
        /// DoLogin's exceptions are told apart only by message text. "exceeded" and "not licensed"
        /// must match the messages thrown there; anything else is shown as an unreachable
        /// authentication server.
        /// </summary>
        private void LoginImageButton_Click(object sender, System.EventArgs e)
        {
			Agent agt = null;
			
			try
			{
				agt = DoLogin( txtUserName.Text, txtPassword.Text, chkAutoLogin.Checked, true);					
			}
			catch (Exception ex)
			{
				if (ex.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture) .IndexOf("exceeded") > -1)
				{
					this.ResultFailure = this.GetPageResourceString("LicenseLimitExceeded"); 
				}
				else if (ex.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture) .IndexOf("not licensed") > -1)
				{
					this.ResultFailure = this.GetPageResourceString("NotActivated");  
				}
				else
				{
					this.ResultFailure = this.GetPageResourceString("NoAuthenticationServer");
				}
				
				return;	
			}
			
			// Display failure and return if we could not log in (invalid password?)
			if (agt == null) 
			{
				this.ResultFailure = this.GetPageResourceString("Fail");

				return;
			}

            Agent.ActivateWeb(txtUserName.Text, txtPassword.Text);

            this.Session["___autoticketnumber"] = Request.QueryString["autoticketnumber"];
            // endResponse false avoids a thread abort; the rest of the page lifecycle still runs.
            Response.Redirect(this.InitialPage, false);
        }

        /// <summary>
        /// Determines the initial page based on agent status and database status
        /// </summary>
        public string InitialPage
        {
            // The order matters: missing database first, then licensing, then the primary admin
            // queue. Any exception, such as no current agent, falls through to the plain ticket
            // page.
            get
            {
                try
                {
                    // If no database, only the primary admin can access it for initial setup
                    if (DatabaseManager.CurrentDatabaseVersion == 0 && UserHelper.CurrentAgent.IsPrimaryAdmin)
                        return "SystemAdmin/frmMrsSettings.aspx?nodb=true";

                    // Make sure this installation is licensed before going to the login screen
                    if (!EvbeDex.SmarterTicket.HelperClasses.Licensing.IsLicenseActivated && UserHelper.CurrentAgent.IsAdministrator)
                        return "SystemAdmin/frmActivation.aspx";

                    // Load the queue for the primary admin
                    if (UserHelper.CurrentAgent.IsPrimaryAdmin)
                        return "Agent/frmTickets.aspx?mode=queue";
                }
                catch { }
                return "Agent/frmTickets.aspx";
            }
        }

        /// <summary>
        /// Logs a person in and determines authentication status
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="rememberMe"></param>
        /// <returns></returns>
		public static Agent DoLogin( string username, string password, bool rememberMe )
		{
			return DoLogin(username, password, rememberMe, false);	
		}

        /// <summary>
        /// A username of "admin" in any letter case is checked against the settings password and
        /// skips the license and user-count checks. A wrong password returns null. Other users can
        /// get "Not licensed" or "Number of users exceeded" thrown.
        /// </summary>
        public static Agent DoLogin(string username, string password, bool rememberMe, bool doredirect)
        {
            Agent agt = null;

            // SPECIAL CASE - Check for the initial setup admin login ("admin") which is chosen
            // during the installation process
			if (username.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "admin") 
			{
                // If the password matches, create a dummy admin user
				if (password == Global.Settings.AdminPassword) 
				{
					try{
						agt = Agent.GetPrimarySystemAdmin();
						// If the primary admin lookup or login throws, an in-memory admin is put
						// in the session instead.
						agt = UserHelper.Login(agt.UserName, agt.Password);
					}
					catch(Exception)
					{
						// agt is not assigned here, so the caller gets whatever agt held when the
						// exception was thrown. With doredirect the response goes to the setup
						// page.
						UserHelper.CurrentAgent = new Agent();
						UserHelper.CurrentAgent.UserName = "admin";
						UserHelper.CurrentAgent.Password = "admin";
						UserHelper.CurrentAgent.IsAdministrator = true;
						UserHelper.CurrentAgent.IsPrimaryAdmin = true;
						UserHelper.CurrentAgent.ShowSidebarHelp = true;
						UserHelper.CurrentAgent.RealName = "System Administrator";

						if (doredirect)
							HttpContext.Current.Response.Redirect(WebPath.VirtualAppPath + "SystemAdmin/frmMrsSettings.aspx?nodb=true");
					}

					// Redirect non-activated agents to activation page
					if (!EvbeDex.SmarterTicket.HelperClasses.Licensing.IsLicenseActivated)	
						HttpContext.Current.Response.Redirect(WebPath.VirtualAppPath + "SystemAdmin/frmActivation.aspx");
				}
				else
				{
					agt = null;
				}
			} 
			else 
			{
                // Throw an exception if the product is not licensed, the license owner will catch it and route to the appropriate page
				if (!EvbeDex.SmarterTicket.HelperClasses.Licensing.IsLicenseActivated)	
					throw new Exception("Not licensed");

                // Throw an exception if the number of users is exceeded and decide whether there can be more or not, the license owner will catch it and route to the appropriate page
				int userkeyMax = EvbeDex.SmarterTicket.HelperClasses.Licensing.ProductLicense.MaxUsers;
				// -1 means no limit. A count equal to the limit still passes; only a count above
				// it throws.
				if ((userkeyMax != -1) && Agent.GetActivatedAgentCount() > userkeyMax)
				{
					throw new Exception("Number of users exceeded");
				}

                agt = UserHelper.Login(username, password);
			}
			
			// If invalid login, then do not store the cookie
			if (agt == null)
				return agt;
			
			// Store a cookie if the user wants it
			if (rememberMe) 
			{
				// The value written here is what Page_Load decodes for auto login. It expires
				// after ten years.
				HttpCookie cookie = new HttpCookie("smarterticketsettings");
				string encoded = Crypto.Encode(5280, username + "|" + password);
				cookie.Value = encoded;
				
				// Make sure the cookie lasts way into the future
				cookie.Expires = DateTime.Now.AddYears(10);
				
				HttpContext.Current.Response.Cookies.Add(cookie);
			}
			else 
			{
                // Set the cookie to null if the checkbox is unchecked
				HttpContext.Current.Response.Cookies["smarterticketsettings"].Value = "empty";
			}			

			// Return agent object
			return agt;
		}

		private void LanguageList_SelectedIndexChanged(object sender, EventArgs e)
		{
            try
            {
                // The cookie outlives the session; SetLanguage reads it again on every request.
                HttpCookie newcookie = new HttpCookie("SelectedLanguage", this.LanguageList.SelectedValue);
                newcookie.Expires = DateTime.Now.AddYears(10);
                this.Response.Cookies.Add(newcookie);

                // Set the current language
                Global.SetLanguage(this.LanguageList.SelectedValue);

                // Reset list languages
                SetLanguageList(this.LanguageList.SelectedValue);

                // Point the help link at the current language
                HelpImageButton.NavigateURL = this.GetHelpURLPageWithLang(this.LanguageList.SelectedValue);
            }
            catch
            {
            }
		}

        public void SetLanguageList()
        {
            SetLanguageList(null);
        }

        private void btnEnterClick_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            this.LoginImageButton_Click(sender, e);
        }

        public void SetLanguageList( string sellang )
		{
			// First clear the list so we don't get duplicates
			this.LanguageList.Items.Clear();

			DirectoryInfo languageDirectory = new DirectoryInfo(WebPath.PhysicalAppPath +"Skins/_languages");
			SortedList sl = new SortedList(32);
			foreach ( FileInfo fi in languageDirectory.GetFiles("*.xml") )
			{
				// The file name up to the first dot is taken as the culture name, e.g. "de-DE.xml"
				// gives "de-DE". Names that are not valid cultures are shown as they are.
				string tmp = fi.Name.Split('.')[0];
				string culturename = tmp;
				string engname = tmp;

				try
				{
					System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo( tmp );
					culturename = ci.NativeName;
					engname     = ci.EnglishName;
				} 
				catch 
				{}

				if( culturename != engname )
					culturename = string.Format( "{0} - {1}", engname, culturename );

				// SortedList.Add throws on a repeated key, so two files with the same display text
				// make this method throw.
				sl.Add( string.Format( "{0}", culturename, tmp ),
					new ListItem( string.Format( "{0}", culturename, tmp ), tmp ) );
			}

			// Automatically set language based on page's HTTP header
			bool buselangselect = false;
			{
				ListItem litem = new ListItem( this.PageString( "LanguageOfBrowser" ), "" );
				buselangselect = true;
				litem.Selected = true;
				{
					try
					{
						if( sellang == null )
						{
							HttpCookie cookie = Request.Cookies["SelectedLanguage"];

							if( cookie != null && cookie.Value.Trim().Length > 0 )
							{
								buselangselect = false;
								litem.Selected = false;
							}
						}
						else if( sellang.Length > 0 )
						{
							buselangselect = false;
							litem.Selected = false;
						}
					}
					catch {}

					// By default the user will use the browser's preference : 0
					LanguageList.Items.Add( litem );

					foreach( string key in sl.Keys )
					{
						ListItem slitem = (ListItem)sl[key];

						// Set the selected language
						if( sellang == null )
						{
							// By default the browser will be chosen when it is at the top of
							// the list and there is no cookie
							if( ( slitem.Value == System.Threading.Thread.CurrentThread.CurrentUICulture.ToString() ||
								slitem.Value == System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName ) && !buselangselect )
							{
								buselangselect = true;
								slitem.Selected = true;
							}
						}
						else
						{
							// Set the language to the index of sellang
							if( slitem.Value == sellang && !buselangselect )
							{
								buselangselect = true;
								slitem.Selected = true;
							}
						}

						LanguageList.Items.Add( slitem );
					}

					this.chkAutoLogin.Text = this.PageString("RememberMe");
				}
			}
		}
	}
}
