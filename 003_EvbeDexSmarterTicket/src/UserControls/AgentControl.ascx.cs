/*
 * Edits one help-desk agent: the login, how the agent signs in, contact and forwarding addresses,
 * and per-agent display preferences. ShowAgent fills the form from an Agent and from AgentSetting
 * values keyed by AgentID. ApplySettingsToAgentObject, or CreateNewAgentObject for a new agent,
 * copies the form back onto an Agent. SaveExtras writes the preference controls back to
 * AgentSetting. The public properties read and write the child controls directly, so the form
 * holds all state. ShowAgent must run after Init, because it selects values in lists that Init
 * fills.
 */
namespace EvbeDex.SmarterTicket.UserControls
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.SmarterTicket.Data;

	/// <summary>
	/// The designer-declared fields are bound to controls in the .ascx markup; the Globalized*
	/// label fields are not read anywhere in this class.
	/// </summary>
	public class AgentControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox txtName;
		protected System.Web.UI.WebControls.TextBox txtPassword;
		protected System.Web.UI.WebControls.TextBox txtRealName;
		protected System.Web.UI.WebControls.TextBox txtAlertAddress;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkAdmin;
		protected System.Web.UI.WebControls.DropDownList lstRefreshRate;
		protected System.Web.UI.WebControls.TextBox txtMonitorAddress;
		protected System.Web.UI.HtmlControls.HtmlTableRow trAdminBox;
		protected System.Web.UI.HtmlControls.HtmlTableRow trMonitor;
		protected System.Web.UI.HtmlControls.HtmlTableRow trMonitorHeading;
		protected System.Web.UI.WebControls.TextBox txtForwardingAddress;
		protected EvbeDex.Web.Controls.GlobalizedRadioButton HtmlBreakModeLine;
		protected EvbeDex.Web.Controls.GlobalizedRadioButton HtmlBreakModeParagraph;
		protected System.Web.UI.WebControls.TextBox txtForwardingReplyAddresses;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel4;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkShowTicketNumber;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkShowFromAddress;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkShowSubject;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkShowAgent;
		protected EvbeDex.Web.Controls.GlobalizedLabel GL1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel5;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel7;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel8;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel9;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel10;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel11;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel12;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel13;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel14;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel15;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel16;
		protected EvbeDex.Web.Controls.GlobalizedRadioButton AuthModePW;
		protected EvbeDex.Web.Controls.GlobalizedRadioButton AuthModeAD;
		protected System.Web.UI.WebControls.TextBox txtAuthModeADDomain;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedradiobutton1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedradiobutton2;
		protected System.Web.UI.HtmlControls.HtmlTableRow PasswordRow;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL18;
		protected System.Web.UI.WebControls.DropDownList ddRecentTickets_Days;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL19;
		protected EvbeDex.Web.Controls.GlobalizedLabel GLOBALIZEDLABEL20;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox cbRecentTickets_ShowClosedTickets;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel17;
		protected System.Web.UI.WebControls.TextBox txtRowsPerPage;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkShowWaitingTickets;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel21;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel22;
		protected System.Web.UI.WebControls.DropDownList DefaultFontFaceBox;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel23;
		protected System.Web.UI.WebControls.DropDownList DefaultFontSizeBox;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel24;
		protected System.Web.UI.WebControls.DropDownList RecentTickets_Sort;
		protected System.Web.UI.HtmlControls.HtmlTableRow trMonitorAddress;

		/// <summary>
		/// Lists are built only on the first request; on postbacks they are not rebuilt, so they
		/// depend on the controls' persisted state to keep their items and selection.
		/// </summary>
		private void AgentControl_Init(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				//Fill up refresh rate drop down.  I'm sure there is a fancy way to do this, but I just did it by hand.
				lstRefreshRate.Items.Clear();
				// Item values are minutes as strings, which RefreshRate parses back to int; "0" is
				// the "never" entry.
				lstRefreshRate.Items.Add(new ListItem(Web.ResourceManager.GetGlobalResourceString("UserControls.AgentControl_Never"), "0"));
				lstRefreshRate.Items.Add(new ListItem("1", "1"));
				lstRefreshRate.Items.Add(new ListItem("2", "2"));
				lstRefreshRate.Items.Add(new ListItem("3", "3"));
				lstRefreshRate.Items.Add(new ListItem("4", "4"));
				lstRefreshRate.Items.Add(new ListItem("5", "5"));
				lstRefreshRate.Items.Add(new ListItem("6", "6"));
				lstRefreshRate.Items.Add(new ListItem("7", "7"));
				lstRefreshRate.Items.Add(new ListItem("8", "8"));
				lstRefreshRate.Items.Add(new ListItem("9", "9"));
				lstRefreshRate.Items.Add(new ListItem("10", "10"));
				lstRefreshRate.Items.Add(new ListItem("15", "15"));
				lstRefreshRate.Items.Add(new ListItem("25", "25"));
				lstRefreshRate.Items.Add(new ListItem("30", "30"));
				lstRefreshRate.Items.Add(new ListItem("45", "45"));
				lstRefreshRate.Items.Add(new ListItem("60", "60"));

                // Adds 1 to 7 days; with the next two loops the list holds 15 values.
                for (int i = 0; i < 7; i++)
                {
                    ddRecentTickets_Days.Items.Add(Convert.ToString(i + 1));
                }
                for (int i = 0; i < 3; i++)
                {
                    // (i+1)*7+7 gives 14, 21 and 28.
                    ddRecentTickets_Days.Items.Add(Convert.ToString((i + 1) * 7 + 7));
                }
                for (int i = 0; i < 5; i++)
                {
                    // (i+1)*30+30 gives 60, 90, 120, 150 and 180.
                    ddRecentTickets_Days.Items.Add(Convert.ToString((i + 1) * 30 + 30));
                }
                // This "3" is also the value ShowAgent stores when an agent has no recent-ticket
                // settings yet.
                ddRecentTickets_Days.SelectedValue = "3";

				DefaultFontSizeBox.SelectedValue = "x-small";
				// Setting SelectedValue to a value missing from the list throws; the empty catch
				// keeps the current selection instead.
				try
				{
					DefaultFontFaceBox.SelectedValue = "Arial, Helvetica, sans-serif";
				}
				catch {}
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// base.OnInit raises the Init event, so InitializeComponent must attach
			// AgentControl_Init first, or the lists would never be filled.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.lstRefreshRate.SelectedIndexChanged += new System.EventHandler(this.lstRefreshRate_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.AgentControl_Init);

		}
		#endregion

		#region properties

		/// <summary>
		/// These properties have no backing fields; each get or set goes straight to its control.
		/// </summary>
		public string UserName
		{
			get { return txtName.Text; }
			set { txtName.Text = value; }
		}

		public string Password
		{
			get { return txtPassword.Text; }
			set { txtPassword.Text = value; }
		}

		public string RealName
		{
			get { return txtRealName.Text;	}
			set	{ txtRealName.Text = value;	}
		}

		public string AlertAddress
		{
			get { return txtAlertAddress.Text;}
			set { txtAlertAddress.Text = value;}
		}

		public bool IsAdmin
		{
			get { return chkAdmin.Checked; }
			set { chkAdmin.Checked = value; }
		}

		public string MonitorAddress
		{
			get { return txtMonitorAddress.Text; }
			set { txtMonitorAddress.Text = value; }
		}

		public string ForwardingAddress
		{
			get { return txtForwardingAddress.Text; }
			set { txtForwardingAddress.Text = value; }
		}

		public string ForwardingReplies
		{
			get { return txtForwardingReplyAddresses.Text; }
			set { txtForwardingReplyAddresses.Text = value; }
		}

		public int RefreshRate
		{
			// Parses the selected item's value, so the result is 0 or one of the minute values
			// added in AgentControl_Init.
			get { return int.Parse(lstRefreshRate.SelectedValue); }
			set { lstRefreshRate.SelectedValue = value.ToString(); }
		}

		public int RowsPerPage
		{
			get 
			{ 
				try 
				{ 
					// Text such as "abc" or an empty box throws here and yields 14; "0" or "-5"
					// parse fine and are returned unchanged.
					return int.Parse(txtRowsPerPage.Text);
				}
				catch
				{
					return 14;
				}
			}
			set { txtRowsPerPage.Text = value.ToString(); }
		}

		public enum AuthModeTypes
		{
			Password = 0,
			ActiveDirectory = 1
		}

		public AuthModeTypes AuthMode
		{
			get { 
				// Only the AD button is checked here, so an unchecked pair of buttons reads as
				// Password.
				if(AuthModeAD.Checked) return  AuthModeTypes.ActiveDirectory;
				return AuthModeTypes.Password;
			}
			set { 
				// The setter only sets one button to true and leaves the other as it is.
				if (value == AuthModeTypes.ActiveDirectory)
					AuthModeAD.Checked = true;
				else 
					AuthModePW.Checked = true;
			}
		}

		public string AuthModeADDomain
		{
			get { return txtAuthModeADDomain.Text; }
			set { txtAuthModeADDomain.Text = value; }
		}

		#endregion

		#region methods

	/// <summary>
	/// Fills every control from the agent and its stored settings. It may also write default
	/// recent-ticket settings, so showing an agent can change the settings store.
	/// </summary>
	public void ShowAgent(Agent agent) 
	{
		UserName = agent.UserName;
		Password = "";
		RealName = agent.RealName;
		AlertAddress = agent.AlertAddress;
		IsAdmin = agent.IsAdministrator;
		RefreshRate = agent.RefreshRate_minutes;

		// When forwarding or monitoring is off the box is left blank, so a later
		// ApplySettingsToAgentObject computes the Enabled flag as false again.
		if(agent.ForwardingEnabled) ForwardingAddress = agent.ForwardingAddress;
		else { ForwardingAddress=""; }

		if (agent.MonitorEnabled) txtMonitorAddress.Text = agent.MonitorEmailAddress;
		else txtMonitorAddress.Text = "";


		// Any value other than "paragraph", including a missing setting, selects line mode;
		// SaveExtras stores "paragraph" or "line".
		string html_break = AgentSetting.GetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode);
		if (html_break == "paragraph")
		{
			HtmlBreakModeLine.Checked = false;
			HtmlBreakModeParagraph.Checked = true;
		}
		else
		{
			HtmlBreakModeParagraph.Checked = false;
			HtmlBreakModeLine.Checked = true;
		}

		this.ForwardingReplies = AgentSetting.GetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ForwardingReplies);

		// rows per page
		try 
		{ 
			// A missing or non-numeric stored value makes int.Parse throw, and the box falls back
			// to 14.
			this.RowsPerPage = int.Parse(AgentSetting.GetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.RowsPerPage));
		}
		catch
		{
			this.RowsPerPage = 14;
		}

		// home page settings
		this.chkShowTicketNumber.Checked = AgentSetting.GetBoolSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowTicketNumber, false);
		// The last argument is true for from address and subject and false for ticket number,
		// assigned agent and waiting tickets.
		this.chkShowFromAddress.Checked = AgentSetting.GetBoolSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowFromAddress, true);
		this.chkShowSubject.Checked = AgentSetting.GetBoolSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowSubject, true);
		this.chkShowAgent.Checked = AgentSetting.GetBoolSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowAssignedAgent, false);
		// This checkbox is bound to the ShowWaitingTicketsInMyTickets key both here and in SaveExtras.
		this.chkShowWaitingTickets.Checked = AgentSetting.GetBoolSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowWaitingTicketsInMyTickets, false);
		// Unless Exist reports the pair of keys as present, both are written: the days list's
		// current selection ("3" on a first request) and show-closed "true". They are then read
		// back below.
		if(!AgentSetting.Exist(agent.AgentID, new Data.AgentSetting.AgentSettingKeys[] {Data.AgentSetting.AgentSettingKeys.MyRecentTickets_DaysInterval, Data.AgentSetting.AgentSettingKeys.MyRecentTickets_ShowClosed}))
		{
			AgentSetting.SetSetting(agent.AgentID, Data.AgentSetting.AgentSettingKeys.MyRecentTickets_DaysInterval, this.ddRecentTickets_Days.SelectedValue);
			AgentSetting.SetSetting(agent.AgentID, Data.AgentSetting.AgentSettingKeys.MyRecentTickets_ShowClosed, "true");
		}
		// The stored value must match one of the 15 items from AgentControl_Init, because a
		// SelectedValue not in the list throws.
		this.ddRecentTickets_Days.SelectedValue = AgentSetting.GetSetting(agent.AgentID, Data.AgentSetting.AgentSettingKeys.MyRecentTickets_DaysInterval);
		this.cbRecentTickets_ShowClosedTickets.Checked = AgentSetting.GetBoolSetting(agent.AgentID, AgentSetting.AgentSettingKeys.MyRecentTickets_ShowClosed, true);

		// default font settings
		try
		{
			// A stored face missing from the list, or no stored face, makes the setter throw, and
			// the first item is selected.
			DefaultFontFaceBox.SelectedValue = AgentSetting.GetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.DefaultFontFace);
		}
		catch
		{
			DefaultFontFaceBox.SelectedIndex = 0;
		}
		try 
		{ 
			DefaultFontSizeBox.SelectedValue = AgentSetting.GetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.DefaultFontSize);
		}
		catch
		{
			// Falls back to the second item defined in the markup.
			DefaultFontSizeBox.SelectedIndex = 1;
		}

		// The primary admin's login and sign-in controls are locked. ApplySettingsToAgentObject
		// also skips those fields for this agent, so posted values cannot change them.
		if (agent.IsPrimaryAdmin)
		{
			this.PasswordRow.Visible = false;
			this.txtName.Enabled = false;
			this.txtPassword.Enabled = false;
			this.AuthModePW.Enabled = false;
			this.AuthModeAD.Enabled = false;
			this.txtAuthModeADDomain.Enabled = false;
			this.Globalizedradiobutton2.Enabled = false;
			this.Globalizedradiobutton1.Enabled = false;
			this.txtPassword.Text = "******";
		}

		// caution: order important - set AuthMode last 
		if (agent.IsLDAPAuthenticated)
		{
			this.Password = "";
			this.AuthMode = AuthModeTypes.ActiveDirectory;
			this.AuthModeADDomain = agent.LDAPDomain;
		}
		else
		{
			this.Password = "";
			this.AuthMode = AuthModeTypes.Password;
			this.AuthModeADDomain = "";
		}
	}
	
	/// <summary>
	/// Writes only AgentSetting rows keyed by agent.AgentID and changes no Agent fields. Booleans
	/// are stored as bool.ToString(), which gives "True" or "False".
	/// </summary>
	public void SaveExtras(Agent agent)
	{
		if (HtmlBreakModeParagraph.Checked)
			AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode, "paragraph");
		else
			AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode, "line");
		
		AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ForwardingReplies, this.ForwardingReplies);
		AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowTicketNumber, this.chkShowTicketNumber.Checked.ToString());
		AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowSubject, this.chkShowSubject.Checked.ToString());
		AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowFromAddress, this.chkShowFromAddress.Checked.ToString());
		AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.ShowAssignedAgent, this.chkShowAgent.Checked.ToString());
		AgentSetting.SetSetting(agent.AgentID, Data.AgentSetting.AgentSettingKeys.MyRecentTickets_DaysInterval, this.ddRecentTickets_Days.SelectedValue);
		AgentSetting.SetSetting(agent.AgentID, Data.AgentSetting.AgentSettingKeys.MyRecentTickets_ShowClosed, this.cbRecentTickets_ShowClosedTickets.Checked.ToString());
		// RowsPerPage is read back from the text box. If ApplySettingsToAgentObject ran first, a
		// value below 1 has already been replaced by 14; otherwise it is stored as typed.
		AgentSetting.SetSetting(agent.AgentID, Data.AgentSetting.AgentSettingKeys.RowsPerPage, this.RowsPerPage.ToString());
		AgentSetting.SetSetting(agent.AgentID, Data.AgentSetting.AgentSettingKeys.ShowWaitingTicketsInMyTickets, this.chkShowWaitingTickets.Checked.ToString());
		
		// default font settings
		AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.DefaultFontFace, this.DefaultFontFaceBox.SelectedValue);
		AgentSetting.SetSetting(agent.AgentID, AgentSetting.AgentSettingKeys.DefaultFontSize, this.DefaultFontSizeBox.SelectedValue);
	}

	//creates a new Agent object from the settings in the control.
	public Agent CreateNewAgentObject()
	{
		// Fields that ApplySettingsToAgentObject does not set keep whatever the Agent constructor
		// gives them.
		Agent newAgent = new Agent();
		ApplySettingsToAgentObject(newAgent);
		return newAgent;
	}

	// overwrite the specified agent object with the control's settings
	public void ApplySettingsToAgentObject(Agent agent)
	{
		// This writes back into the text box, so a later SaveExtras stores 14 too; for example "0"
		// becomes 14.
		if (this.RowsPerPage < 1) this.RowsPerPage = 14;

		if(!agent.IsPrimaryAdmin)
		{
			agent.UserName = UserName;

			// In AD mode the stored password is blanked and the domain text is copied unchecked.
			if (this.AuthMode == AuthModeTypes.ActiveDirectory)
			{
				agent.IsLDAPAuthenticated = true;
				agent.Password = "";
				agent.LDAPDomain = AuthModeADDomain;
			}
			else
			{
				agent.IsLDAPAuthenticated = false;
				// A blank box keeps an existing password when editing. For an agent whose Password
				// is null, the blank is assigned, so it becomes "" rather than staying null.
				if (Password.Length > 0 || agent.Password == null)
					agent.Password = Password;
				agent.LDAPDomain = "";
			}
		}

		agent.RealName = RealName;
		agent.AlertAddress = AlertAddress;
		// When HideAdmin has hidden the admin row, the hidden checkbox is ignored and
		// IsAdministrator keeps its current value.
		if(trAdminBox.Visible)
			agent.IsAdministrator = this.IsAdmin;
		agent.RefreshRate_minutes = RefreshRate;
		// A whitespace-only address counts as disabled, but the untrimmed text is still stored.
		agent.MonitorEnabled = txtMonitorAddress.Text.Trim().Length>0;
		agent.MonitorEmailAddress = txtMonitorAddress.Text;
		agent.ForwardingEnabled = ForwardingAddress.Trim().Length>0;
		agent.ForwardingAddress = ForwardingAddress;
	}
	#endregion
	#region Event handlers
	private void lstRefreshRate_SelectedIndexChanged(object sender, System.EventArgs e)
	{
	
	}

	#endregion

		/// <summary>
		/// The getter is true only when all four rows are hidden; the setter shows or hides all
		/// four together.
		/// </summary>
		public bool HideAdmin 
		{
			get { return !trAdminBox.Visible && !trMonitor.Visible && !trMonitorAddress.Visible && !trMonitorHeading.Visible; }
			set { trMonitor.Visible = trMonitorAddress.Visible = trAdminBox.Visible = trMonitorHeading.Visible = !value; }
		}
	}
}
