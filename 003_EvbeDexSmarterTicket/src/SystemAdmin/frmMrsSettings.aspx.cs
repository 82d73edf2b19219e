using System;
using System.Globalization;

using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ApplicationBlocks.Data;

// Include the database Handling
using CoreLab.MySql;
using System.Data.SqlClient;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;
using System.Data;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Database setup page for the primary admin. With ?nodb=true it walks first-time setup through
	/// Next; otherwise it offers Save, and then create or upgrade and activation when needed.
	/// </summary>
	public class frmMrsSettings : HelperClasses.CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected System.Web.UI.WebControls.TextBox txtServerName;
		protected System.Web.UI.WebControls.TextBox txtDbName;
		protected System.Web.UI.WebControls.TextBox txtSqlUserName;
		protected System.Web.UI.WebControls.TextBox txtSqlPassword;
		protected System.Web.UI.HtmlControls.HtmlTableRow SettingsButtonRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow CreateOrUpgradeRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow LicensingNeeded;
		protected System.Web.UI.HtmlControls.HtmlTableRow SettingsRow;
		protected System.Web.UI.WebControls.DropDownList DatabaseType;
		protected System.Web.UI.WebControls.TextBox PW1;
		protected System.Web.UI.WebControls.TextBox PW2;
		protected System.Web.UI.HtmlControls.HtmlTableCell InputFields;
		protected System.Web.UI.HtmlControls.HtmlTableRow trUserName;
		protected System.Web.UI.HtmlControls.HtmlTableRow trPassword;
		protected System.Web.UI.WebControls.RadioButton SecModeSQL;

		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.Web.Controls.AutoLabel DatabaseInitHeaderLabel;
		protected EvbeDex.Web.Controls.AutoLabel NeedsInitializationLabel;
		protected EvbeDex.Web.Controls.AutoLabel InitializedLabel;
		protected EvbeDex.Web.Controls.AutoLabel DatabaseSetupNeedsActivationLabel;
		protected EvbeDex.Web.Controls.AutoLabel DatabaseSettingsLabel;
		protected EvbeDex.Web.Controls.AutoLabel DatabaseTypeLabel;
		protected EvbeDex.Web.Controls.AutoLabel DatabaseServerLabel;
		protected EvbeDex.Web.Controls.AutoLabel DatabaseNameLabel;
		protected EvbeDex.Web.Controls.AutoLabel UsernameLabel;
		protected EvbeDex.Web.Controls.AutoLabel PasswordLabel;
		protected EvbeDex.Web.Controls.AutoLabel ImportantNoteLabel;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton NextImageButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton NextInitButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton BackToBeginningImageButton;
		protected EvbeDex.Web.Controls.AutoLabel DomainNameLabel;
		protected System.Web.UI.WebControls.TextBox txtDomainName;
		protected System.Web.UI.HtmlControls.HtmlTableRow trDomainName;
		protected System.Web.UI.WebControls.Label lblDatabaseSetupHelpLabel;
		protected System.Web.UI.WebControls.RadioButton SecModeIntegrated;

		public frmMrsSettings() : base()
		{
			this.SkinPart = "Standard";
		}

		private void Page_Load(object sender, EventArgs e)
		{
			// Redirect with endResponse true stops the request, so nothing below runs for
			// non-primary admins.
			if ((HelperClasses.UserHelper.CurrentAgent == null) || !HelperClasses.UserHelper.CurrentAgent.IsPrimaryAdmin) {
				Response.Redirect(WebPath.VirtualAppPath + "Login.aspx", true);
			}

			// This is cleared on every request, postbacks included, before any handler sets it.
			this.ResultSuccess = "";

			if (!IsPostBack) {
				// Set up help link
				string helpString = this.GetHelpURLForSection("DatabaseSetup");
				lblDatabaseSetupHelpLabel.Text = string.Format(this.PageString("DatabaseSetupHelpLabel"), helpString);

				this.NextImageButton.Visible = true;
				this.NextInitButton.Visible = false;
				this.BackToBeginningImageButton.Visible = false;
				this.CreateOrUpgradeRow.Visible = false;
				this.SettingsRow.Visible = true;
				this.SaveTextImageButton.Visible = true;

				// The flag can only be turned on here, on the first request.
				if (Request.QueryString["nodb"] == "true") {
					NoDB = true;
				}

				if (NoDB) {

					// If they're accessing installdb via an HTTP request,
					// then they're not authenticated, so do so now.
					if (HelperClasses.UserHelper.CurrentAgent == null) {
						Authenticate();
					}

					this.NextImageButton.Visible = true;
					this.SaveTextImageButton.Visible = false;
				} else {
					this.NextImageButton.Visible = false;
					this.SaveTextImageButton.Visible = true;


					Authenticate();
					// The upgrade step is shown only for an existing schema older than the maximum
					// version. Version 0 keeps the settings view.
					if ((Data.DatabaseManager.CurrentDatabaseVersion < Data.DatabaseManager.MaxDatabaseVersion) && (Data.DatabaseManager.CurrentDatabaseVersion > 0)) {
						this.NextImageButton.Visible = false;
						this.NextInitButton.Visible = true;
						this.BackToBeginningImageButton.Visible = true;
						this.CreateOrUpgradeRow.Visible = true;
						this.SettingsRow.Visible = false;
						this.SaveTextImageButton.Visible = false;
					}
				}

				LoadSettings();
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// The flag is set before base.OnInit runs. This page does its own admin check and
			// Authenticate calls in Page_Load.
			DontAuthenticate = true;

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
			this.SaveTextImageButton.Click += new System.EventHandler(this.SaveTextImageButton_Click);
			this.NextImageButton.Click += new System.EventHandler(this.NextImageButton_Click);
			this.NextInitButton.Click += new System.EventHandler(this.NextInitButton_Click);
			this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
			this.BackToBeginningImageButton.Click += new System.EventHandler(this.BackToBeginningImageButton_Click);
			this.DatabaseType.SelectedIndexChanged += new System.EventHandler(this.DatabaseType_SelectedIndexChanged);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}


		private void LoadSettings()
		{
			try {
				// Load up the list box
				bool useWindowsAuth = DataLayerGenerator_Settings.useWindowsAuthentication;

				string dbTypeStr = DataLayerGenerator_DatabaseType.Microsoft_Sql_Server.ToString();
				// The suffixes are what GetSelectedDatabaseType and SetVisibilityFromDatabaseType
				// look for, so these values must keep them.
				string dbMSQLDefault = dbTypeStr + "_Default";
				string dbMSQLWinAuth = dbTypeStr + "_WindowsAuth";
				string dbMSQLSQLAuth = dbTypeStr + "_SQLAuth";

				// The list is cleared because LoadSettings runs again after a save, and it would
				// otherwise add duplicate items.
				this.DatabaseType.Items.Clear();

				this.DatabaseType.Items.Add(new ListItem(this.PageString("MicrosoftSQLServer_Default"), dbMSQLDefault));
				this.DatabaseType.Items.Add(new ListItem(this.PageString("MicrosoftSQLServer_WindowsAuthentication"), dbMSQLWinAuth));
				this.DatabaseType.Items.Add(new ListItem(this.PageString("MicrosoftSQLServer_SQLAuthentication"), dbMSQLSQLAuth));
				this.DatabaseType.Items.Add(new ListItem(this.PageString("MySQL"), DataLayerGenerator_DatabaseType.MySQLDirect.ToString()));

				this.SetSelectedDatabaseType();
				this.SetVisibilityFromDatabaseType();

				try {
					HelperClasses.ConnectionString connStringAsCS = HelperClasses.ConnectionString.Parse(Global.Settings.ConnectionString);

					this.txtDbName.Text = connStringAsCS.InitialCatalog;

					// Put the database server in the box

					this.txtServerName.Text = connStringAsCS.DataSource;
					// A non-blank port is shown as "server:port", for example "db1:3306".
					if (connStringAsCS.Port.Trim().Length > 0) {
						txtServerName.Text += ":" + connStringAsCS.Port;
					}

					string domain = "";

					string un = connStringAsCS.UserID;
					if (useWindowsAuth) {
						string[] unParts = un.Split('\\');
						// The name is split only when it contains exactly one backslash.
						// "DOMAIN\svc" gives domain "DOMAIN" and user "svc"; "a\b\c" is kept whole
						// as the user.
						if (unParts.Length == 2) {
							domain = unParts[0];
							un = unParts[1];
						}
					}

					this.txtSqlUserName.Text = un;
					this.txtDomainName.Text = domain;

					// Leave the password box empty; the stored password is reused when none is entered

					this.txtSqlPassword.Text = "";
				} catch {
					// If database info cannot be decoded, then set defaults according to what is selected
					if (DatabaseType.SelectedValue == dbMSQLDefault) {
						this.SetDefaultValues();
					}
				}
			} catch {
			}
		}

		private void SetDefaultValues()
		{
			// The default database name is the HelpApplicationID.
			this.txtDbName.Text = HelpApplicationID;
			this.txtSqlUserName.Text = "SmarterTicketUser";
			this.txtServerName.Text = ".\\SmarterTicket";
			this.txtDomainName.Text = "";
		}

		private void SetSelectedDatabaseType()
		{
			try {
				string dbTypeStr = DataLayerGenerator_DatabaseType.Microsoft_Sql_Server.ToString();
				string compareStr = DataLayerGenerator_Settings.type.ToString();
				// For SQL Server, the auth suffix is appended so the value matches a list item,
				// such as "Microsoft_Sql_Server_SQLAuth". MySQL stays "MySQLDirect".
				if (compareStr.ToUpper().IndexOf(dbTypeStr.ToUpper()) != -1) {
					if (DataLayerGenerator_Settings.useWindowsAuthentication) {
						compareStr = compareStr + "_WindowsAuth";
					} else {
						compareStr = compareStr + "_SQLAuth";
					}
				}

				if (Global.Settings.ConnectionString.Length > 0) {
					this.DatabaseType.SelectedValue = compareStr;
				} else
					// No connection string ... assume default
				{
					this.DatabaseType.SelectedIndex = 0;
				}

				// See if we're set at the default settings and then set that choice accordingly
				HelperClasses.ConnectionString connStringAsCS = HelperClasses.ConnectionString.Parse(Global.Settings.ConnectionString);
				string un = connStringAsCS.UserID.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string cat = connStringAsCS.InitialCatalog.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string ds = connStringAsCS.DataSource.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				// A stored connection that matches the shipped defaults, compared
				// case-insensitively, selects the Default item. This overrides the auth-specific
				// choice made above.
				if (un.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "smarterticketuser"
					&& ds == ".\\smarterticket"
					&& cat == "smarterticket") {
					this.DatabaseType.SelectedIndex = 0;
				}
			} catch {
			}
		}

		private string GetExistingSqlPassword()
		{
			try {
				HelperClasses.ConnectionString connStringAsCS = HelperClasses.ConnectionString.Parse(Global.Settings.ConnectionString);
				return connStringAsCS.Password;
			} catch {
			}

			// An unparsable stored string yields an empty password.
			return "";
		}

		/// <summary>
		/// Can access the database or not
		/// </summary>
		protected bool NoDB {
			get {
				object o = this.ViewState["___NoDB"];
				return (o != null && (bool)o);
			}
			set { this.ViewState["___NoDB"] = value; }
		}

		private void GetSelectedDatabaseType(out string dbType, out bool useWindowsAuth)
		{
			// Set up input fields depending on database
			dbType = this.DatabaseType.SelectedValue;
			useWindowsAuth = false;

			string dbMSQLTypeStr = DataLayerGenerator_DatabaseType.Microsoft_Sql_Server.ToString();
			// Every "Microsoft_Sql_Server_*" value collapses to the bare enum name so that
			// Enum.Parse accepts it. Windows auth is true only for the "_WindowsAuth" item;
			// "_Default" and "_SQLAuth" both mean SQL sign-in.
			if (dbType.ToUpper().StartsWith(dbMSQLTypeStr.ToUpper())) {
				useWindowsAuth = !(dbType.ToUpper().IndexOf("_WINDOWSAUTH") == -1);
				dbType = dbMSQLTypeStr;
			}
		}

		private void SaveSettings()
		{
			Global.Settings.Load(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.File);
			// Get the checkbox for windows authentication mode
			bool useWindowsAuth;
			string dbType;
			this.GetSelectedDatabaseType(out dbType, out useWindowsAuth);

			string un = txtSqlUserName.Text;
			// Add the domain name to the username if there is one
			if (useWindowsAuth) {
				string domain = (txtDomainName.Text.Trim());
				// An empty domain falls back to the local machine name. User "svc" on machine
				// "WEB01" becomes "WEB01\svc". The user name is trimmed only on this path.
				if (domain.Length == 0) {
					domain = Environment.MachineName;
				}

				un = String.Format("{0}\\{1}", domain, txtSqlUserName.Text.Trim());
			}

			// Reuse the existing password if there is no new password passed in (Prevents
			// from having to send credentials to the client with each page load 
			string pw = txtSqlPassword.Text;
			// An empty box reuses the stored password, so this form never sets an empty password.
			if (pw.Length == 0) {
				pw = GetExistingSqlPassword();
			}

			// Change "localhost\instance" to ".\instance" since some hosts don't
			// allow for "localhost\instance" but do allow for ".\instance"
			string ds = this.txtServerName.Text;
			string dsLower = ds.ToLower(CultureInfo.InvariantCulture);
			if (dsLower.StartsWith("localhost\\")
				|| dsLower.StartsWith("127.0.0.1\\")) {
				ds = string.Format(@".\{0}", ds.Substring(10));
			}

			// Save everything
			Data.DataLayerGenerator_Settings.type = (DataLayerGenerator_DatabaseType)Enum.Parse(typeof(DataLayerGenerator_DatabaseType), dbType, true);
			Data.DataLayerGenerator_Settings.useWindowsAuthentication = useWindowsAuth;
			HelperClasses.ConnectionString connectionString = new EvbeDex.SmarterTicket.HelperClasses.ConnectionString(
				Data.DataLayerGenerator_Settings.type, txtDbName.Text, ds, un, pw, false);
			// Constants.SqlConString and Global.Settings are updated before the connection test;
			// when the test fails, they are read back from the file.
			EvbeDex.SmarterTicket.Data.Constants.SqlConString = connectionString.ToString();

			Global.Settings.DatabaseType = dbType;
			Global.Settings.UseWindowsAuthentication = useWindowsAuth;
			Global.Settings.ConnectionString = connectionString.ToString();

			bool connectionSucceeded = TryConnectQuery(connectionString);
			// This is read right after the connection test, before the MySQL Unicode change and
			// before the settings are saved.
			bool databaseVersionSupported = (Data.DatabaseManager.CurrentDatabaseVersion >= Data.DatabaseManager.MaxDatabaseVersion);

			if (connectionSucceeded == false) {
				this.ResultFailure = PageString("ErrorUnableToConnect");
				Global.Settings.Load(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.File);
				return;
			}

			if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect) {
				// UseUnicode is switched off before this connection opens, and the real value is
				// only chosen once the server version is known. "3.23.58" and "4.0.27" keep it
				// off; "4.1.22" and "5.0.51" turn it on.
				connectionString.UseUnicode = false;
				using (MySqlConnection mysqlCon = new MySqlConnection(connectionString.ToString())) {
					mysqlCon.Open();
					string serverVersion = mysqlCon.ServerVersion;
					if (serverVersion.StartsWith("3.") || serverVersion.StartsWith("4.0.")) {
						connectionString.UseUnicode = false;
					} else {
						connectionString.UseUnicode = true;
					}
					EvbeDex.SmarterTicket.Data.Constants.SqlConString = connectionString.ToString();
					Global.Settings.ConnectionString = connectionString.ToString();

					mysqlCon.Close();
				}
			}

			// The admin is signed in automatically only on the no-database path, and only when the
			// schema version is current.
			if (NoDB == true) {
				if (connectionSucceeded) {
					if (databaseVersionSupported) {
						// Worked, so now sign this user in
						Login.DoLogin("admin", Global.Settings.AdminPassword, false);
					}
				}
			}

			// Everything connects together and checksout, so save the database vault, and then read it back in from the database
			try {
				// The settings are written to the file first and then read back from the database.
				// LoadSettings then refills the form from the stored connection string.
				Global.Settings.Save(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.File, true);
				Global.Settings.Load(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.Database);
				this.LoadSettings();
				this.ResultSuccess = PageString("SavedSettings");
			} catch (Exception) {
				this.ResultFailure = String.Format(PageString("FailedToSave"), WebPath.VirtualAppPath + "About/CheckUp.aspx");
			}
		}

		/// <summary>
		/// Checks to see if we can connect to the database based on the connection string
		/// </summary>
		/// <param name="cs">Connection string to try to attempt to connect to</param>
		/// <returns>True if query succeeds, false otherwise</returns>
		public static bool TryConnectQuery(HelperClasses.ConnectionString cs)
		{
			// An empty query selects the default probe query and, for SQL Server, the "master"
			// first attempt.
			return TryConnectQuery(cs, "", false);
		}

		/// <summary>
		/// Checks to see if we can connect to the database based on the connection string
		/// </summary>
		/// <param name="cs">Connection string to try to attempt to connect to</param>
		/// <param name="query">The query to use to validate the connection and what is returned</param>
		/// <param name="dontread">Don't bother checking if there is anything returned</param>
		/// <returns>True if query succeeds, false otherwise</returns>
		public static bool TryConnectQuery(HelperClasses.ConnectionString cs, string query, bool dontread)
		{
			// Build the default query
			string q = query;

			// Build connection string piecewise so that when varying the Initial Catalog Name we don't keep appending a 2nd initialcatalog name tag
			HelperClasses.ConnectionString piecewiseConnectionString = new EvbeDex.SmarterTicket.HelperClasses.ConnectionString();
			piecewiseConnectionString.DatabaseType = cs.DatabaseType;
			piecewiseConnectionString.DataSource = cs.DataSource;
			piecewiseConnectionString.InitialCatalog = cs.InitialCatalog;
			piecewiseConnectionString.Password = cs.Password;
			piecewiseConnectionString.UserID = cs.UserID;
			piecewiseConnectionString.IntegratedSecurity = cs.IntegratedSecurity;
			piecewiseConnectionString.UseUnicode = cs.UseUnicode;

			// Setting default to fail
			bool good = false;
			if (cs.DatabaseType == DataLayerGenerator_DatabaseType.Microsoft_Sql_Server) {
				string[] dbList = { cs.InitialCatalog };
				if (q == "") {
					// If a query isn't specified, then use this one for microsft SQL Server

					q = "select GetDate()";

					// If a query isn't specified, then maybe it's the first time they're hitting the install database page.
					// Try connecting to the default database 'master', and then the configured database
					dbList = new string[] { "master", cs.InitialCatalog };
				}

				// When no query is given, this tries "master" first and then the configured
				// catalog. The loop stops at the first failure, so good is true only if every
				// catalog in the list answered.
				for (int i = 0; i < dbList.Length; i++) {
					piecewiseConnectionString.InitialCatalog = dbList[i];
					try {
						// If it's windows authenticated, try the database connection using a SqlIdentity
						using (DataLayerImpersonate impersonation = new DataLayerImpersonate(piecewiseConnectionString.ToString()))
						using (SqlDataReader rdr = SqlHelper.ExecuteReader(piecewiseConnectionString.ToString(), CommandType.Text, q)) {
							// With dontread, success needs only that the command ran; otherwise at
							// least one row must come back.
							if (dontread || rdr.Read()) {
								good = true;
							}

						}
					} catch (Exception ex) {
						HelperClasses.ProblemHandler.ReportProblem(ex, "SQL Test Results", true, false);
						good = false;
					}

					// Break out if failed
					if (!good) {
						break;
					}
				}
			} else if (cs.DatabaseType == DataLayerGenerator_DatabaseType.MySQLDirect) {
				if (q == "") {
					// If one isn't specified, then use this query for MySQL
					q = "select CURRENT_DATE";
				}
				try {
					// MySQL connects with cs as given and tries a single catalog.
					using (MySqlConnection mysqlCon = new MySqlConnection(cs.ToString())) {
						mysqlCon.Open();
						using (MySqlDataReader rdr = MySQLDirectHelper.ExecuteReader(mysqlCon, CommandType.Text, q)) {
							if (dontread || rdr.Read()) {
								good = true;
							}
						}
						mysqlCon.Close();
					}
				} catch (Exception ex) {
					HelperClasses.ProblemHandler.ReportProblem(ex, "SQL Test Results", true, false);
					good = false;
				}
			} else {
				// In case we add more database type providers for this system
				good = true;
			}

			return good;
		}

		/// <summary>
		/// Called when the ListBox's SelectedIndex is changed
		/// </summary>
		/// <param name="sender">standard - unused</param>
		/// <param name="e">standard - unused</param>
		private void DatabaseType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.SetVisibilityFromDatabaseType();
			try {
				string dbTypeStr = DataLayerGenerator_DatabaseType.Microsoft_Sql_Server.ToString();
				string dbMSQLDefault = dbTypeStr + "_Default";
				// Picking Default overwrites whatever the user typed with the shipped values.
				if (this.DatabaseType.SelectedValue == dbMSQLDefault) {
					this.SetDefaultValues();
				}
			} catch {
			}
		}

		/// <summary>
		/// Gets the selected database type and makes the appropriate text boxes visible or not
		/// </summary>
		private void SetVisibilityFromDatabaseType()
		{
			string dbType = this.DatabaseType.SelectedValue.ToUpper();
			// Only the "_WindowsAuth" item shows the domain row.
			bool useWindowsAuth = (!(dbType.IndexOf("_WINDOWSAUTH") == -1));

			this.trDomainName.Visible = useWindowsAuth;
		}

		/// <summary>
		/// Called when the SaveButton is pressed
		/// </summary>
		/// <param name="sender">standard - unused</param>
		/// <param name="e">standard - unused</param>
		private void SaveTextImageButton_Click(object sender, EventArgs e)
		{
			// First, save the settings and see if it fails
			this.NextImageButton_Click(this, e);

			// Do stuff only if Authentication went ok
			if (this.ResultFailure.Length == 0) {
				this.ResultSuccess = PageString("SavedSettings");
			}

			Global.Settings.Load(EvbeDex.SmarterTicket.HelperClasses.Settings.SettingsLocation.Database);
		}

		private void BackButton_Click(object sender, EventArgs e)
		{
			this.CreateOrUpgradeRow.Visible = false;
			this.SettingsRow.Visible = true;
			this.InputFields.Visible = true;
			this.BackButton.Visible = false;
			this.NextImageButton.Visible = true;
			this.NextInitButton.Visible = false;
			this.BackToBeginningImageButton.Visible = false;
		}

		private void NextImageButton_Click(object sender, EventArgs e)
		{
			EvbeDex.SmarterTicket.HelperClasses.Licensing.Refresh();
			string un = txtSqlUserName.Text;

			// See if the user can authenticate right now
			try {
				// 1. Determine database type, and other fields
				// Determine whether custom or not
				bool useWindowsAuth;
				string dbType;
				this.GetSelectedDatabaseType(out dbType, out useWindowsAuth);

				EvbeDex.SmarterTicket.Data.DataLayerGenerator_DatabaseType type = (DataLayerGenerator_DatabaseType)Enum.Parse(typeof(DataLayerGenerator_DatabaseType), dbType, true);
				// Add the domain name to the username if there is one
				if (useWindowsAuth) {
					string domain = (this.txtDomainName.Text.Trim());
					// This builds the account the same way SaveSettings does: an empty domain
					// means the local machine, as in "WEB01\svc".
					if (domain.Length == 0) {
						domain = Environment.MachineName;
					}

					un = string.Format("{0}\\{1}", domain, txtSqlUserName.Text.Trim());
				}

				// Reuse the existing password if there is no new password passed in (Prevents
				// from having to send credentials to the client with each page load 
				string pw = txtSqlPassword.Text;
				if (pw.Length == 0) {
					pw = GetExistingSqlPassword();
				}

				// Credentials are checked only for SQL Server names containing a backslash. The
				// impersonation is disposed at once, because it exists only to prove that the
				// account can sign in.
				if (un.IndexOf("\\") >= 0 && type == DataLayerGenerator_DatabaseType.Microsoft_Sql_Server) {
					using (Impersonation impersonation = new Impersonation(un, pw)) {
						if (impersonation.IsImpersonating == false) {
							this.ResultFailure = string.Format(PageString("ErrorCouldNotAuthenticate"), un);
							return;
						}
					}
				}
			} catch (Exception ex) {
				// Only an exception whose text contains "Could not authenticate the user" stops
				// the save. Any other exception falls through to SaveSettings.
				if (ex.ToString().IndexOf("Could not authenticate the user") >= 0) {
					ResultFailure = ex.Message;
					return;
				}
			}

			this.SaveSettings();
			// This refresh runs after SaveSettings, so the IsLicenseActivated check below follows
			// the save.
			EvbeDex.SmarterTicket.HelperClasses.Licensing.Refresh();

			// If all went well, then show the 'create' or 'upgrade' button
			if (this.ResultFailure == "") {
				this.ResultSuccess = "";

				// Any version below the maximum, including 0, leads to the create or upgrade step.
				if (Data.DatabaseManager.CurrentDatabaseVersion < Data.DatabaseManager.MaxDatabaseVersion) {
					// Show the upgrade button
					this.NextImageButton.Visible = false;
					this.NextInitButton.Visible = true;
					this.BackToBeginningImageButton.Visible = true;
					this.CreateOrUpgradeRow.Visible = true;
					this.SettingsRow.Visible = false;
					this.SaveTextImageButton.Visible = false;
				} else {
					// Once the schema is current, an unactivated license blocks the success
					// message and shows the licensing row.
					if (!EvbeDex.SmarterTicket.HelperClasses.Licensing.IsLicenseActivated) // activation needed
					{
						this.LicensingNeeded.Visible = true;
						this.CreateOrUpgradeRow.Visible = false;
						this.NextImageButton.Visible = false;
						this.NextInitButton.Visible = false;
						this.BackToBeginningImageButton.Visible = true;
						this.SettingsRow.Visible = false;
						this.SaveTextImageButton.Visible = false;
					} else {
						this.ResultSuccess = PageString("SavedSettings");
					}
				}

				EvbeDex.SmarterTicket.HelperClasses.Licensing.Refresh();
			}
		}

		private void NextInitButton_Click(object sender, System.EventArgs e)
		{
			try {
				Data.DatabaseManager.CreateOrUpgradeDatabase();
				if (!EvbeDex.SmarterTicket.HelperClasses.Licensing.IsLicenseActivated) {
					this.Response.Redirect("frmActivation.aspx");

					this.LicensingNeeded.Visible = true;
					this.CreateOrUpgradeRow.Visible = false;
					this.SettingsRow.Visible = false;
					this.SaveTextImageButton.Visible = false;
					this.NextImageButton.Visible = true;
					this.NextInitButton.Visible = false;
					this.BackToBeginningImageButton.Visible = false;
				} else {
					this.ResultSuccess = PageString("DBCreatedSuccessfully");
					this.CreateOrUpgradeRow.Visible = false;
					this.SettingsRow.Visible = true;
					this.SaveTextImageButton.Visible = true;
					this.NextImageButton.Visible = false;
					this.NextInitButton.Visible = false;
					this.BackToBeginningImageButton.Visible = false;
				}
			} catch (Exception ex) {
				// The message carries the last query run and the full exception text.
				ResultFailure = PageString("ErrorProblemUpdatingDB") + "  <p align=left>" + Data.DatabaseManager.LastQuery + ".</p> <p align=left>" + ex.ToString() + "</p>";
			}
		}

		private void BackToBeginningImageButton_Click(object sender, System.EventArgs e)
		{
			this.LicensingNeeded.Visible = false;
			this.NextImageButton.Visible = true;
			this.NextInitButton.Visible = false;
			this.CreateOrUpgradeRow.Visible = false;
			this.SettingsRow.Visible = true;
			this.BackToBeginningImageButton.Visible = false;
			this.SaveTextImageButton.Visible = false;
		}
	}
}
