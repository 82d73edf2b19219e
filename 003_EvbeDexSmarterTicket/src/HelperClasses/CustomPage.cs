/*
 * Base page that the application's pages build on. In OnInit it can add no-cache headers, takes
 * the title from page resources, and wraps the form in skin header and footer controls. In OnLoad
 * it clears result messages, sets the HTML title, pings the current agent, and checks access
 * unless DontAuthenticate is set. It then registers a focus script. Help links are built from the
 * current agent's role, the assembly version and a page ID derived from the request path. Skin
 * controls fall back to the "_default" skin by changing the shared Global.SelectedSkin.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Licensing;
using EvbeDex.Web;
using EvbeDex.SmarterTicket;
using EvbeDex.Web.Controls;
using System.Web;
using EvbeDex.SmarterTicket.Data;
using System.Threading;
using System.IO;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Design;
using EvbeDex.Common;
using System.Globalization;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// Base page for SmarterTicket pages.
	/// </summary>
	/// <remarks>
	/// This class provides the following functionality:<br/>
	/// 1.  All child pages will inherit from CustomPageBase and thus provide the following:<br/>
	///		a.  Skin Functionality<br/>
	///		b.  Localized<br/>
	///	2.  Convenience Properties<br/>
	///		a.  Server Time<br/>
	/// </remarks>
	public class CustomPage : EvbeDex.Web.CustomPageBase
	{
		#region Constants
        public const string HelpApplicationID = "SmarterTicket";
        public const string HelpVersion = "v2";
		#endregion

		#region Fields 
        /// <summary>
        /// Static, so one cached version serves every page instance; it is filled on the first read
        /// of ApplicationVersion.
        /// </summary>
        private static Version _applicationVersion = null; 
		#endregion

		#region Help Fields and Properties
        /// <summary>
        /// Null means "derive from the request path on next read"; HelpPageID caches the derived
        /// value here.
        /// </summary>
        private string _helpPageID = null;

        /// <summary>
        /// Gets the global data report chart size
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Size GLOBALDATA_ReportChartSize
        {
            // A new 450 by 170 size is returned on each read.
            get { return new System.Drawing.Size(450, 170); }
        }

        public static string HelpURLBase
        {
            get
            {
                string URL = "http://help.vendor.example/helpdesk/v2/Default.aspx";
                return URL;
            }
        }

        public string HelpURLPage
        {
            get
            {
                // The checks run in order, so a primary admin who is also an administrator gets
                // "SA". Any other agent with AgentID above zero gets "AGT". No agent gives "U".
                string userType = "U"; // U for standard user
                if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsPrimaryAdmin)
                    userType = "SA";
                else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
                    userType = "A";
                else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.AgentID > 0)
                    userType = "AGT";
                // The placeholders are out of order: {3} (HelpPageID) fills page and {4} (the
                // thread culture name) fills l.
                return string.Format("{0}?p={1}&v={2}&l={4}&page={3}", HelpURLBase, userType, ApplicationVersion.ToString(3), HelpPageID, Thread.CurrentThread.CurrentCulture.ToString());
            }
        }
        
        public string GetHelpURLPageWithLang(string lang)
        {
            string userType = "U"; // U for standard user
            if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsPrimaryAdmin)
                userType = "SA";
            else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
                userType = "A";
            else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.AgentID > 0)
                userType = "AGT";
            // The l parameter is added only for a non-empty lang; null or "" leaves the query
            // without a language.
            return string.Format("{0}?p={1}&v={2}{4}&page={3}", HelpURLBase, userType, ApplicationVersion.ToString(3), HelpPageID, lang == null || lang.Length == 0 ? "" : "&l=" + lang);
        }

        public string GetHelpURLForSection(string sectionName)
        {
            string userType = "U"; // U for standard user
            if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsPrimaryAdmin)
                userType = "SA";
            else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.IsAdministrator)
                userType = "A";
            else if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.AgentID > 0)
                userType = "AGT";
            // No language parameter is added, and sectionName goes into page unchanged instead of
            // HelpPageID.
            return string.Format("{0}?p={1}&v={2}&page={3}",
                HelpURLBase, userType, ApplicationVersion.ToString(3), sectionName);
        }

        /// <summary>
        /// Gets or sets the Help Page ID
        /// </summary>
        public string HelpPageID
        {
            get
            {
                // Derived once per page instance. Example: FilePath "/App/Tickets/View.aspx" with
                // VirtualAppPath "/app/" lowercases to "/app/tickets/view.aspx", loses the prefix
                // to give "tickets/view.aspx", and ends as "tickets/view".
                if (_helpPageID == null)
                {
                    string Path = HttpContext.Current.Request.FilePath.ToLower(CultureInfo.InvariantCulture);
                    string AppPath = WebPath.VirtualAppPath.ToLower(CultureInfo.InvariantCulture);
                    // The length check keeps a path equal to the app path from becoming empty.
                    if (Path.StartsWith(AppPath) && Path.Length > AppPath.Length)
                        Path = Path.Substring(AppPath.Length);
                    // A path that is only ".aspx" is kept as is rather than cut to an empty
                    // string.
                    if (Path.EndsWith(".aspx") && Path.Length > 5)
                        Path = Path.Substring(0, Path.Length - 5);
                    _helpPageID = Path;
                }
                return _helpPageID;
            }
            set
            {
                // Non-null values are trimmed; assigning null makes the next read derive the ID
                // from the path again.
                if (value == null)
                    _helpPageID = value;
                else
                    _helpPageID = value.Trim();
            }
        }
		#endregion
		
		#region Application Properties
		/// <summary>
		/// Gets short name of the application
		/// </summary>
		public static string ApplicationNameShort
		{
            get { return ResourceManager.GetGlobalResourceString("@SmarterTicket"); }
		}
	
		/// <summary>
		/// Gets long name of the application
		/// </summary>
		public static string ApplicationNameLong
		{
			get
            {
                // The resource key depends on the licensing edition, so the displayed long name
                // differs between free and professional.
                string id = Licensing.IsFreeVersion ? "@SmarterTicket_Free_Edition" : "@SmarterTicket_Professional_Edition";
                return ResourceManager.GetGlobalResourceString(id);
			}
		}
		
		/// <summary>
		/// Gets major version of the application
		/// </summary>
		public static System.Version ApplicationVersion
		{
			get
            {
				// Version of the assembly holding this class, read once and kept in the static
				// field.
				if (_applicationVersion == null)
					_applicationVersion = Assembly.GetExecutingAssembly().GetName().Version;
				
				return _applicationVersion;
			}
		}
		#endregion
		
		#region Title Properties
		/// <summary>
		/// Gets an HTML-Encoded title for this page.
		/// </summary>
		public string HTMLTitle
		{
			get 
			{
                try
                {
                    string CompanyName = Global.Settings.DB_CompanyName;
                    if (CompanyName == null || CompanyName.Length == 0)
                        CompanyName = string.Format("{0} {1}", ApplicationNameShort, ApplicationVersion.ToString(2));
                    return string.Format("{0} - {1}", Title, CompanyName);
                }
                catch
                {
                    // Reached if reading the setting throws; the title then uses the same fallback
                    // as an empty company name.
                    string CompanyName = string.Format("{0} {1}", ApplicationNameShort, ApplicationVersion.ToString(2));
                    return string.Format("{0} - {1}",  Title, CompanyName);
                }
			}
        }
        #endregion

        #region Server Properties
        public string ServerTime
        {
            // "F" is the full date/time pattern of the current thread culture, using the server's
            // local time.
            get { return DateTime.Now.ToString("F"); }
        }
        #endregion

        #region Resource Find
        public string GlobalString(string ID)
        {
            return ResourceManager.GetGlobalResourceString(ID);
        }

        public string PageString(string ID)
        {
            return GetPageResourceString(ID);
        }
        #endregion

        #region Page Title Settings
        public string InternalTitle
        {
            get
            {
                // Kept in ViewState so the value survives postbacks; an unset value reads as an
                // empty string.
                object o = this.ViewState["___InternalTitle"];
                if (o != null)
                    return ((string)o);
                else
                    return string.Empty;
            }
            set
            {
                this.ViewState["___InternalTitle"] = value;
            }
        }
        #endregion

		#region Skin Properties
		private string footerContent = "";
		#endregion
		#region Skin Functions and Methods
		
		/// <summary>
		/// Gets footer content
		/// </summary>
		public string FooterContent
		{
			get
			{
				return footerContent;
			}
			set
			{
				footerContent = value;
			}
		}
		
		/// <summary>
		/// Loads the skin header
		/// </summary>
		public void LoadSkinHeader()
		{
			// "systemadmin" in any case maps to the "sysadmin" file prefix; other skin parts are
			// used as given.
			string skinpart = SkinPart;
            if (skinpart.ToLower(CultureInfo.InvariantCulture) == "systemadmin")
                skinpart = "sysadmin";
			try
			{
				// The header is inserted at index 0 so it renders before the page's own controls.
				// The fallback code finds it again by its ID, skinpart + "Header".
				Control c = LoadControl(WebPath.VirtualSkinPath + Global.SelectedSkin + "/" + skinpart + "-OuterHeader.ascx");
				c.ID = skinpart + "Header";
				
				Controls.AddAt(0, c);
			}
			catch(FileNotFoundException)
			{
                // A missing file switches the shared selected skin to "_default" and retries once.
                // If the default skin is already in use, the exception is rethrown, so recursion
                // stops after one retry.
                if (SmarterTicket.Global.SelectedSkin.ToLower(CultureInfo.InvariantCulture) != "_default")
				{
                    SmarterTicket.Global.SelectedSkin = "_default";
					// Drops a header already added under this ID so the retry does not leave two
					// headers.
					if (Controls.Count > 0 && Controls[0].ID == skinpart + "Header")
						Controls.RemoveAt(0);
					LoadSkinHeader();
				}
				else
					throw;
			}
		}

		/// <summary>
		/// Loads the skin footer
		/// </summary>
		public void LoadSkinFooter()
		{
			string skinpart = SkinPart;
            if (skinpart.ToLower(CultureInfo.InvariantCulture) == "systemadmin")
                skinpart = "sysadmin";
			try
			{
				Control c = LoadControl(WebPath.VirtualSkinPath + Global.SelectedSkin + "/" + skinpart + "-OuterFooter.ascx");
				c.ID = skinpart + "Footer";
				Controls.Add(c);
			}
			catch(FileNotFoundException)
			{
                if (SmarterTicket.Global.SelectedSkin.ToLower(CultureInfo.InvariantCulture) != "_default")
				{
                    SmarterTicket.Global.SelectedSkin = "_default";
					// Removes both the header and the footer, then reloads them together so they
					// come from the same skin.
					if (Controls.Count > 0 && Controls[0].ID == skinpart + "Header")
						Controls.RemoveAt(0);
					if (Controls.Count > 0 && Controls[Controls.Count-1].ID == skinpart + "Footer")
						Controls.RemoveAt(Controls.Count-1);
					LoadSkinHeader();
					LoadSkinFooter();
				}
				else
					throw;
			}
		}
		
		/// <summary>
		/// Loads a skin control without adding it to the tree. It uses the same one-time fallback
		/// to "_default"; the retry is not caught, so a file missing from the default skin throws.
		/// </summary>
		private Control LoadControlForSkin(string ControlFile)
		{
			Control c;
			string skinpart = SkinPart;
            if (skinpart.ToLower(CultureInfo.InvariantCulture) == "systemadmin")
                skinpart = "sysadmin";
			try
			{
				c = LoadControl(WebPath.VirtualSkinPath + Global.SelectedSkin + "/" + skinpart + ControlFile);
			}
			catch(FileNotFoundException)
			{
                if (SmarterTicket.Global.SelectedSkin.ToLower(CultureInfo.InvariantCulture) != "_default")
				{
                    SmarterTicket.Global.SelectedSkin = "_default";
					c = LoadControl(WebPath.VirtualSkinPath + Global.SelectedSkin + "/" + skinpart + ControlFile);
				}
				else
					throw;
			}
			return c;
		}
		
		/// <summary>
		/// Applies the skin
		/// </summary>
		protected void ApplySkin()
		{
			// Runs only when the page has a skin part. The result is OuterHeader, then the form,
			// then OuterFooter at the top level. The inner header and footer are placed inside the
			// form around its original contents.
			if (SkinPart.Length > 0)
			{
				Control OuterHeader = LoadControlForSkin("-OuterHeader.ascx");
				OuterHeader.ID = "headeroutercontrol";
				Controls.AddAt(0, OuterHeader);

				Control OuterFooter = LoadControlForSkin("-OuterFooter.ascx");
				OuterFooter.ID = "footeroutercontrol";
				Controls.Add(OuterFooter);

				Control InnerHeader = LoadControlForSkin("-InnerHeader.ascx");
				InnerHeader.ID = "headerinnercontrol";
				Controls.AddAt(0, InnerHeader);

				Control InnerFooter = LoadControlForSkin("-InnerFooter.ascx");
				InnerFooter.ID = "footerinnercontrol";
				Controls.Add(InnerFooter);

				// The search also covers the four skin controls just added, starting with
				// InnerHeader at index 0.
				HtmlForm form = GetFormControlRecursive(Controls);

				// Clearing drops every top-level control other than the form. For example,
				// [literal, form, literal] becomes [OuterHeader, form, OuterFooter].
				Controls.Clear();
				Controls.Add(OuterHeader);
				Controls.Add(form);
				form.Controls.AddAt(0, InnerHeader);
				form.Controls.Add(InnerFooter);
				Controls.Add(OuterFooter);
			}
		}
		
		/// <summary>
		/// Gets the form control
		/// </summary>
		/// <param name="coll"></param>
		/// <returns></returns>
		private HtmlForm GetFormControlRecursive(ControlCollection coll)
		{
			// Depth-first: each control is tested before its children, and the first HtmlForm met
			// is returned; null means none was found.
			foreach (Control c in coll)
			{
				if (c is HtmlForm) return (HtmlForm) c;
				HtmlForm frm = GetFormControlRecursive(c.Controls);
				if (frm != null) return frm;
			}
			return null;
		}
		#endregion

		#region Auto Focus Properties and Methods
		private string _AutoFocusControl = string.Empty;

		/// <summary>
		/// Gets or sets auto focus control
		/// </summary>
		public string AutoFocusControl
		{
			get
			{
				return _AutoFocusControl;
			}
			set
			{
				_AutoFocusControl = value;
			}
		}

		/// <summary>
		/// Gets auto focus script
		/// </summary>
		public string AutoFocusScript
		{
			get
			{
				// An empty AutoFocusControl yields no script; otherwise window.onload focuses the
				// element whose id is the stored value.
				if (AutoFocusControl.Length > 0)
					return string.Format(@"<script language=""javascript"">window.onload = function() {{ document.getElementById('{0}').focus(); }} </script>", _AutoFocusControl);
				else
					return string.Empty;
			}
		}
		#endregion
		#region Authentication Methods
		///	<summary>
		///	Authenticate to ensure user has proper security.
		///	</summary>
		protected bool DontAuthenticate = false;
		protected bool AdminOnly = false;
		protected void Authenticate()
		{
            // With no current agent, the request is sent to login with autologin=false.
            // Response.Redirect(url) ends the response, so the admin check is not reached.
            if (UserHelper.CurrentAgent == null)
			{
                Response.Redirect(WebPath.VirtualAppPath + "Login.aspx?autologin=false");
				return;
            }
			// AdminOnly pages send non-administrators to the plain login page.
			if (AdminOnly && !(UserHelper.CurrentAgent.IsAdministrator))
            {
                Response.Redirect(WebPath.VirtualAppPath + "Login.aspx");
            }
		}
		#endregion
		#region OnInit Method
		public bool AllowCaching = true;
		protected override void OnInit(EventArgs e)
		{
			// AllowCaching must be set before OnInit, for example in a derived constructor. When
			// it is false, both the response properties and the raw headers mark the page as
			// expired and not to be stored.
			if (!AllowCaching)
			{
				// {==== BEGIN NO CACHE HEADERS ====
				Response.ExpiresAbsolute = DateTime.Now.AddDays(-1);
				Response.Expires = 0;
				Response.CacheControl = "no-cache";
				Response.AppendHeader("Pragma", "no-cache");
				Response.AppendHeader("Cache-Control", "no-store");
				Response.AppendHeader("Expires", "-1");
				// {== END NO CACHE HEADERS ========
			}

            // Set before ApplySkin and base.OnInit, so a derived OnInit that assigns Title before
            // calling base loses its value.
            Title = PageString("TITLE");

			ApplySkin();
            base.OnInit(e);
		}
		#endregion
		#region OnLoad Method
		protected override void OnLoad(EventArgs e)
		{
			ResultFailure = string.Empty;
			ResultSuccess = String.Empty;

			// HTMLTitle reads Title, so the resource title set in OnInit ends up here.
			PageTitle = HTMLTitle;

            try
            {
                // Errors from PingActive are swallowed so that a failed ping cannot stop the page
                // from loading.
                if (UserHelper.CurrentAgent != null)
                    UserHelper.CurrentAgent.PingActive();
            }
            catch
            {
                // Don't do anything, don't want errors on the page load
            }

			// Runs before base.OnLoad, so the page's Load handlers fire only after the access
			// check has passed or redirected.
			if (!DontAuthenticate)
				Authenticate();
			base.OnLoad (e);

			// Checked after base.OnLoad, so an AutoFocusControl set in a page's Load handler is
			// included.
			if (AutoFocusScript.Length > 0)
				RegisterClientScriptBlock("AutoFocus", AutoFocusScript);
		}

		protected string GetPostBackControlName(System.Web.UI.Page sender)
		{
			// ASP.NET fills the __EVENTTARGET form field with the name of the control that caused
			// a postback; without one the result is null or empty.
			return sender.Request.Form ["__EVENTTARGET"];
		}
		#endregion
		#region Page Helper Methods
		/// <summary>
		/// A random value kept in the session. Delete links carry it and the page deletes only
		/// when it comes back, so a link made elsewhere deletes nothing.
		/// </summary>
		protected string DeleteKey
		{
			get
			{
				// Created once per session as 32 hex digits (Guid "N" format) and reused for the
				// rest of that session.
				if (Session["DeleteKey"] == null)
					Session["DeleteKey"] = Guid.NewGuid().ToString("N");
				return (string)Session["DeleteKey"];
			}
		}

		/// <summary>
		/// Refreshes page
		/// </summary>
		protected void RefreshPage()
		{
			// Ends the current response and makes the browser request the same raw URL again with
			// a GET.
			Response.Redirect(Request.RawUrl, true);
		}
		
		protected void AddNoCacheHeadItems()
		{
			// The meta tags go to the page head through AddHeadItem and repeat the no-cache intent
			// in the markup.
			AddHeadItem("<meta http-equiv=\"cache-control\" content=\"no-cache\">");
			AddHeadItem("<meta http-equiv=\"pragma\" content=\"no-cache\">");
		}
		#endregion
		#region Page Localization Methods
        protected string GetPageResourceString(string ID)
        {
            string Start = "EvbeDex.SmarterTicket.";
            // ASP.NET compiles the .aspx into a subclass of the code-behind, so BaseType is the
            // code-behind class. Example: "EvbeDex.SmarterTicket.About.About" with ID "TITLE"
            // gives the key "About.About_TITLE".
            string ReflectedType = GetType().BaseType.ToString();
            // Types outside the "EvbeDex.SmarterTicket." namespace keep their full name, so
            // "Other.Page" with ID "X" gives "Other.Page_X".
            if (ReflectedType.StartsWith(Start))
                ReflectedType = ReflectedType.Substring(Start.Length);
            return ResourceManager.GetGlobalResourceString(ReflectedType + "_" + ID, ReflectedType + "_");
        }
		#endregion
	}

}
