/*
 * Lists all departments in a HoverGrid for administrators and rebuilds the list on every request,
 * postbacks included. Page_Load localizes two column headers, hides the fifth column when issue
 * classifications are disabled, and then binds a DataTable built by LoadDepartments. Each row
 * carries ready-made HTML links that pass the department id as "deptid" to the edit, groups,
 * classifications and delete pages.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Com.Keyoti.RapidSpell;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmDepartments.
	/// </summary>
	public class frmDepartments : HelperClasses.CustomPage
	{
		protected Web.Controls.CustomPageTitle Custompagetitle1;
		protected UserControls.SkinTextImageButton AddDepartment;
		protected Web.Controls.HoverGrid HoverGridResults;


		public frmDepartments()
		{
			AdminOnly = true;
			SkinPart = "Standard";
		}

		/// <summary>
		/// Page Load event.
		/// </summary>
		/// <param name="sender">Object sending Event.</param>
		/// <param name="e">Arguments sent with Event.</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Columns are addressed by position, so these indexes must match the grid's column
			// order in the markup.
			HoverGridResults.Columns[1].HeaderText = PageString("Department");
			HoverGridResults.Columns[2].HeaderText = PageString("FrontLineGroup");

			if (!Global.Settings.DB_EnableIssueClassifications)
				HoverGridResults.Columns[4].Visible = false;

			LoadDepartments();
		}

		/// <summary>
		/// Populates the datagrid with a list of departments.
		/// </summary>
		private void LoadDepartments()
		{
			// The table's columns are plain strings; the link columns hold HTML anchors built
			// here, with the department name inserted as it is, and EditURL holds the bare edit
			// address.
			Data.Department[] departments = Data.Department.GetAll();

			DataTable dt = new DataTable();
			dt.Columns.Add("img");
			dt.Columns.Add("DepartmentName");
			dt.Columns.Add("DepartmentNameLink");
			dt.Columns.Add("FrontLineGroup");
			dt.Columns.Add("EditGroupsLink");
			dt.Columns.Add("DeleteLink");
			dt.Columns.Add("EditURL");
			dt.Columns.Add("ClassificationsLink");

			DataRow drNew;
			foreach (Data.Department department in departments)
			{
				drNew = dt.NewRow();
				drNew["img"] = Global.SelectedSkinVPath + "Images/Misc/IP.gif";
				drNew["DepartmentName"] = department.DepartmentName;
				drNew["DepartmentNameLink"] = string.Format(@"<a href=""frmDepartment.aspx?deptid={0}"">{1}</a>", department.DepartmentID, department.DepartmentName);
				try
				{
					// If looking up the front-line group throws, the row shows the localized
					// "None" text instead of an error.
					drNew["FrontLineGroup"] = AgentGroup.Get(department.FrontLineGroupID).GroupName;
				}
				catch
				{
					drNew["FrontLineGroup"] = PageString("None");
				}
				drNew["EditGroupsLink"] = string.Format(@"<a href=""frmGroups.aspx?deptid={0}"">{1}</a>", department.DepartmentID, PageString("EditGroups"));
				drNew["ClassificationsLink"] = string.Format(@"<a href=""frmGroupClassifications.aspx?deptid={0}"">{1}</a>", department.DepartmentID, PageString("EditClassifications"));
				drNew["DeleteLink"] = string.Format(@"<a href=""frmDeleteDepartment.aspx?deptid={0}"">{1}</a>", department.DepartmentID, GlobalString("@deleteLower"));
				drNew["EditURL"] = string.Format(@"frmDepartment.aspx?deptid={0}", department.DepartmentID);

				dt.Rows.Add(drNew);
			}

			// Bound on every load, so the grid reflects the current departments after returning
			// from the edit or delete pages.
			HoverGridResults.DataSource = dt;
			HoverGridResults.DataBind();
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
			this.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
