/*
 * Edits or creates an agent group in the admin area. On the first request, Page_Load fills the
 * alert list and the department list using the query string's deptid. When a groupid is given, it
 * pushes the stored group into the form through the Group setter, which also records the group's
 * ID in view state. On save, the Group getter rebuilds an AgentGroup from the form, loading the
 * stored record first when a GroupID is held. The rebuilt group is checked, saved and followed by
 * a redirect to the cancel link.
 */
namespace EvbeDex.SmarterTicket.SystemAdmin
{
	#region Using Directives

	using System;
	using System.Web.UI.WebControls;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.UserControls;
	using EvbeDex.SmarterTicket.Data;

	#endregion

	public class frmGroup : HelperClasses.CustomPage
	{
		#region Variable Declarations

		#region Controls
		#region HTML Controls

		/// <summary>Row for the front line group</summary>
		protected System.Web.UI.HtmlControls.HtmlTableRow trFrontLine;

		#endregion

		#region Custom Controls
		/// <summary>
		/// Tip about the grid
		/// </summary>
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		#endregion
		#endregion

		#region Web Controls

		protected System.Web.UI.WebControls.TextBox txtName;

		protected System.Web.UI.WebControls.TextBox txtDescription;

		protected System.Web.UI.WebControls.DropDownList lstDepartment;

		protected Label lblDepartmentName;

		protected DropDownList AlertOption;

		protected TextBox AlertAddress;

		protected SkinTextImageButton SaveTextImageButton;
		#endregion

		protected SkinTextImageButton CancelTextImageButton;

		#endregion

		#region Ctor
		/// <summary>
		/// Page Constructor
		/// Just sets admin only = true
		/// </summary>
		public frmGroup()
		{
			// Set the skinpart
			this.SkinPart = "Standard";

			this.AdminOnly = true;
		}

		#endregion

		#region Events

		#region Page Load Event
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(IsPostBack == false)
			{
				// Item values are the numeric enum values as strings, so the Group getter can turn
				// them back with Convert.ToInt16 and the setter can select by
				// GroupAlertOption.ToString().
				AlertOption.Items.Add(new ListItem(PageString("NeverAlert"), ((short)GroupAlertOptions.Never).ToString()));
				AlertOption.Items.Add(new ListItem(PageString("AlertWhenNoAgent"), ((short)GroupAlertOptions.WhenInactive).ToString()));

				string strDeptID = Request.QueryString["deptid"];
				if(strDeptID != null)
				{
					// A non-numeric deptid throws here; a missing one leaves DepartementID at -1.
					DepartementID = System.Convert.ToInt32(strDeptID);
				}

				// The raw query value is used, so with no deptid the link ends in an empty
				// deptid=.
				CancelTextImageButton.NavigateURL = "frmGroups.aspx?deptid=" + strDeptID;

				// Runs before the group is loaded so that the Group setter below can select the
				// group's department in a list that is already filled.
				LoadDepartments();

				string strGroupID = Request.QueryString["groupid"];
				if(strGroupID != null)
				{
					AgentGroup group = AgentGroup.Get(System.Convert.ToInt32(strGroupID));
					Group = group;

					// A department's front-line group gets no department choice: the list is
					// hidden and the label shows the department the setter just selected.
					if(Department.Get(DepartementID).FrontLineGroupID == group.GroupID)
					{
						lstDepartment.Visible = false;
						lblDepartmentName.Text = lstDepartment.SelectedItem.Text;
						lblDepartmentName.Visible = true;
					}

					this.Title = GetPageResourceString("TITLE_EDIT");
				}
			}	
		}

		#endregion page load event

		#region Support Routines
		/// <summary>
		/// Load departments
		/// </summary>
		private void LoadDepartments()
		{
			//
			// Load the department list
			//
			lstDepartment.Items.Clear();
			lstDepartment.Items.Add(new ListItem(PageString("ChooseOne"), "0"));
			foreach(Department dept in Department.GetAll())
			{
				lstDepartment.Items.Add(new ListItem(dept.DepartmentName, dept.DepartmentID.ToString()));
			}
			
			//
			// Select the current department
			//
			if(DepartementID > 0)
			{
				try
				{
					// Throws when the ID is not among the listed departments, and the placeholder
					// then stays selected.
					lstDepartment.SelectedValue = DepartementID.ToString();
				}
				catch
				{
					// ignore
				}
			}
		}
		#endregion

		#region Init event
		/// <summary>
		/// OnInit event method.
		/// To set up the page, including the initial state of the custom controls.
		/// </summary>
		/// <param name="e">Arguments that give information about the event.</param>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion
		private void InitializeComponent()
		{
			SaveTextImageButton.Click += new EventHandler(SaveTextImageButton_Click);

			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void SaveTextImageButton_Click(object sender, EventArgs e)
		{
			// The getter loads the stored group when GroupID is set and then overlays the form
			// values, so the checks below see the edited data.
			AgentGroup group = this.Group;

			// Value "0" is the ChooseOne placeholder added by LoadDepartments.
			if(lstDepartment.SelectedIndex == -1 || lstDepartment.SelectedValue == "0")
			{
				this.ResultFailure = this.PageString("ErrorSelectDepartment");
				return;
			}

			if(group.GroupName.Trim().Length == 0)
			{
				this.ResultFailure = this.PageString("ErrorNoGroupName");
				return;
			}

			if(group.AlertOption == GroupAlertOptions.WhenInactive && group.GroupAlertAddress.Trim().Length == 0)
			{
				this.ResultFailure = this.PageString("ErrorNoAlertAddress");
				return;
			}

			// Returns to the same groups list that the cancel button links to.
			group.Save();
			// Redirect back
			Response.Redirect(CancelTextImageButton.NavigateURL);
		}

		/// <summary>
		/// Gets the Department ID that this group belongs to.
		/// </summary>
		/// <returns>ID of department this group is in.</returns>
		protected int DepartementID
		{
			get
			{
				// -1 means no deptid was given on the first request.
				object o = ViewState["___DepartmentID"];
				if(o != null)
				{
					return (int)o;
				}

				return -1;
			}
			set
			{
				ViewState["___DepartmentID"] = value;
			}
		}

		protected int GroupID
		{
			get
			{
				object o = ViewState["___GroupID"];
				if(o != null)
				{
					return (int)o;
				}
				// 0 marks a new group, and the Group getter then creates a group instead of
				// loading one.
				return 0;
			}
			set
			{
				ViewState["___GroupID"] = value;
			}
		}

		protected AgentGroup Group
		{
			get
			{
				AgentGroup group = new AgentGroup();
				if(GroupID != 0)
				{
					group.Load(this.GroupID);
				}
				else
				{
					group.DepartmentID = DepartementID;
				}

				group.GroupName = txtName.Text;
				group.GroupDescription = txtDescription.Text;
				group.GroupAlertOption = System.Convert.ToInt16(AlertOption.SelectedValue);
				group.GroupAlertAddress = AlertAddress.Text.Trim();

				// set the department
				group.DepartmentID = int.Parse(lstDepartment.SelectedValue);

				return group;
			}
			set
			{
				// Storing the ID here is what makes a later save update this group instead of
				// creating a new one.
				this.GroupID = value.GroupID;
				txtName.Text = value.GroupName;
				txtDescription.Text = value.GroupDescription;
				AlertOption.SelectedValue = value.GroupAlertOption.ToString();
				AlertAddress.Text = value.GroupAlertAddress;

				// set the department selection
				lstDepartment.SelectedValue = value.DepartmentID.ToString();
			}
		}
		#endregion
	}
}
