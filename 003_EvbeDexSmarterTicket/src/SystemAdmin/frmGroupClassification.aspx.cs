/*
 * Edit form for one issue class (a description tied to an agent group and a priority) inside the
 * department given by the deptid query value. On the first request Page_Load fills the group and
 * priority lists and, when classid is present, loads that class into the controls.
 * SaveTextImageButton_Click re-reads classid to decide whether to update that class or create a
 * new one. It then validates the description, writes the three fields and redirects to the
 * department's classification list.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmGroupClassification.
	/// </summary>
	public class frmGroupClassification : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
		protected EvbeDex.Web.Controls.AutoLabel DescriptionLabel;
		protected EvbeDex.Web.Controls.AutoLabel GroupLabel;
		protected System.Web.UI.WebControls.DropDownList GroupOption;
		protected EvbeDex.Web.Controls.AutoLabel PriorityLabel;
		protected System.Web.UI.WebControls.DropDownList PriorityOption;
		protected System.Web.UI.WebControls.Label DepartmentNameLabel;
		protected System.Web.UI.WebControls.TextBox txtDescription;


		public frmGroupClassification()
		{
			this.SkinPart = "Standard";
			this.AdminOnly = true;
		}

		/// <summary>
		/// A missing or empty deptid gives 0, and anything else goes through int.Parse, so a value
		/// such as "abc" throws FormatException. The query string is re-read and re-parsed on every
		/// access.
		/// </summary>
		private int DeptID 
		{
			get {
				if (Request.QueryString["deptid"] == null || Request.QueryString["deptid"] == "") 
					return 0;
				else
					return int.Parse(Request.QueryString["deptid"]);
			}
		}

		/// <summary>
		/// The setup runs only on the first request because Items.Add appends, so running it again
		/// on a postback would add a second copy of every group and priority.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (!this.IsPostBack)
			{
				EvbeDex.SmarterTicket.Data.Department oDepartment = EvbeDex.SmarterTicket.Data.Department.Get(DeptID);
				DepartmentNameLabel.Text = oDepartment.DepartmentName;
				
				// Populate the groups
				EvbeDex.SmarterTicket.Data.AgentGroup[] oGroupList;
				oGroupList = EvbeDex.SmarterTicket.Data.AgentGroup.GetByDepartment(DeptID,false);
				// A group whose ID equals the department's FrontLineGroupID gets the front-line
				// text appended to its name. The item value is always the bare GroupID, so
				// Convert.ToInt32 turns it straight back into an ID on save.
				foreach (EvbeDex.SmarterTicket.Data.AgentGroup oGroup in oGroupList)
				{
					// Add it as a group
					if (oGroup.GroupID == oDepartment.FrontLineGroupID) 
						GroupOption.Items.Add(new ListItem(oGroup.GroupName + " (" + GlobalString("@frontlinegroup") + ")", oGroup.GroupID.ToString()));
					else
						GroupOption.Items.Add(new ListItem(oGroup.GroupName, oGroup.GroupID.ToString()));
				}

				// Populate priorities
				PriorityOption.Items.Add(new ListItem(GlobalString("MENU_Ticket_Urgent"),((int)EvbeDex.SmarterTicket.Data.Ticket.PriorityLevels.Urgent).ToString()));
				PriorityOption.Items.Add(new ListItem(GlobalString("MENU_Ticket_High"),((int)EvbeDex.SmarterTicket.Data.Ticket.PriorityLevels.High).ToString()));
				PriorityOption.Items.Add(new ListItem(GlobalString("MENU_Ticket_Normal"),((int)EvbeDex.SmarterTicket.Data.Ticket.PriorityLevels.Normal).ToString()));
				PriorityOption.Items.Add(new ListItem(GlobalString("MENU_Ticket_Low"),((int)EvbeDex.SmarterTicket.Data.Ticket.PriorityLevels.Low).ToString()));
				// Normal is the default for a new class. Items carry the integer enum values, so
				// an edited class's PriorityLevel can be matched by its string form.
				PriorityOption.SelectedValue = ((int)EvbeDex.SmarterTicket.Data.Ticket.PriorityLevels.Normal).ToString();
				
				CancelTextImageButton.NavigateURL = "frmGroupClassifications.aspx?deptid=" + DeptID;
				
				string sClassID = Request.QueryString["classid"];
				// Any non-null classid switches to edit mode, and an empty or non-numeric value
				// makes Convert.ToInt32 throw.
				if (sClassID != null) 
				{
					EvbeDex.SmarterTicket.Data.IssueClass oClass = EvbeDex.SmarterTicket.Data.IssueClass.Get(Convert.ToInt32(sClassID));
					txtDescription.Text = oClass.Description;
					// Assigning a SelectedValue that is not in the list throws
					// ArgumentOutOfRangeException. The empty catch keeps Normal selected instead.
					// Likewise, the first group stays selected below when the class's group is not
					// one of this department's groups.
					try 
					{
						PriorityOption.SelectedValue = oClass.PriorityLevel.ToString();
					}
					catch {}
					try 
					{
						GroupOption.SelectedValue = oClass.GroupID.ToString();
					}
					catch {}
					this.Title = this.GetPageResourceString("TITLE_EDIT");
				}
			}
		}

		#region Web Form Designer generated code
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
			this.SaveTextImageButton.Click += new System.EventHandler(this.SaveTextImageButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void SaveTextImageButton_Click(object sender, System.EventArgs e)
		{
			string sDescription = txtDescription.Text.Trim();
			EvbeDex.SmarterTicket.Data.IssueClass oClass;
			string sClassID = Request.QueryString["classid"];
			if (sClassID != null) 
			{
				oClass = EvbeDex.SmarterTicket.Data.IssueClass.Get(Convert.ToInt32(sClassID));
			}
			else
			{
				// Save issue class
				oClass = new EvbeDex.SmarterTicket.Data.IssueClass();
			}
			// This check comes after the class is loaded or created, so an empty description saves
			// nothing and only sets ResultFailure.
			if (sDescription.Length == 0) 
			{
				this.ResultFailure = this.PageString("ErrorDescriptionRequired");
				return;
			}
			
			// Check to make sure it's not a duplicate...
			EvbeDex.SmarterTicket.Data.IssueClass[] oList = EvbeDex.SmarterTicket.Data.IssueClass.GetAll();
			foreach (EvbeDex.SmarterTicket.Data.IssueClass oCheckClass in oList)
			{
				// Duplicates are checked against every issue class, not just this department's,
				// and case is ignored, so "Billing" clashes with "billing". The ID test lets an
				// edited class keep its own description.
				if (String.Compare(sDescription,oCheckClass.Description,true) == 0 && oCheckClass.IssueClassID != oClass.IssueClassID)
				{
					this.ResultFailure = this.PageString("ErrorDuplicateDescription");
					return;
				}
			}
			oClass.Description = sDescription;
			oClass.GroupID = Convert.ToInt32(GroupOption.SelectedValue);
			oClass.PriorityLevel = Convert.ToInt32(PriorityOption.SelectedValue);
			oClass.Save();

			Response.Redirect("frmGroupClassifications.aspx?deptid=" + DeptID);
		}
	}
}
