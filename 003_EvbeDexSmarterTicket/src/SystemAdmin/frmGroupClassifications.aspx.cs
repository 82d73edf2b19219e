/*
 * Lists a department's issue classes in a grid and deletes one when the query string asks for it.
 * Page_Load sets the column headers and, on a first request, deletes the class named by the delete
 * value. It then always calls LoadClassifications, so a deleted class is already gone from the
 * rebuilt table. LoadClassifications builds one DataTable row per class with a priority icon and
 * label, its group's name, a delete link back to this page and an edit URL for the single-class
 * form.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmGroupClassifications.
	/// </summary>
	public class frmGroupClassifications : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected System.Web.UI.WebControls.Label DepartmentNameLabel;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddClassification;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;
		
		public frmGroupClassifications()
		{
			this.AdminOnly = true;
			this.SkinPart = "Standard";
		}

		private int DeptID 
		{
			get 
			{
				if (Request.QueryString["deptid"] == null || Request.QueryString["deptid"] == "") 
					return 0;
				else
					return int.Parse(Request.QueryString["deptid"]);
			}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			HoverGridResults.Columns[1].HeaderText = PageString("Description");
			HoverGridResults.Columns[2].HeaderText = PageString("Group");
			HoverGridResults.Columns[3].HeaderText = PageString("Priority");

			// Put user code to initialize the page here
			if (!this.IsPostBack)
			{
				// Deletion runs only on a non-postback request, which is what following the delete
				// link produces, and int.Parse throws for a non-numeric value.
				string sDelete = Request.QueryString["delete"];
				if (sDelete != null && sDelete.Length > 0) 
				{
					EvbeDex.SmarterTicket.Data.IssueClass.Delete(int.Parse(sDelete));
				}
			}
			// This runs on postbacks too, so the grid is rebuilt and rebound from the data layer
			// on every request.
			LoadClassifications();
		}
		
		public void LoadClassifications()
		{
			AddClassification.NavigateURL = "frmGroupClassification.aspx?deptid=" + DeptID;
			EvbeDex.SmarterTicket.Data.Department oDepartment = EvbeDex.SmarterTicket.Data.Department.Get(DeptID);
			DepartmentNameLabel.Text = oDepartment.DepartmentName;
			
			// Columns added by name alone default to string, so every value is stored as text.
			DataTable oTable = new DataTable();
			oTable.Columns.Add("img");
			oTable.Columns.Add("Description");
			oTable.Columns.Add("Priority");
			oTable.Columns.Add("GroupName");
			oTable.Columns.Add("DeleteLink");
			oTable.Columns.Add("editurl");
			EvbeDex.SmarterTicket.Data.AgentGroup[] oGroupList;
			oGroupList = EvbeDex.SmarterTicket.Data.AgentGroup.GetAll();
			
			EvbeDex.SmarterTicket.Data.IssueClass[] oList;
			oList = EvbeDex.SmarterTicket.Data.IssueClass.GetForDepartment(oDepartment.DepartmentID);
			foreach (EvbeDex.SmarterTicket.Data.IssueClass oClass in oList)
			{
				DataRow oRow = oTable.NewRow();
				oRow["Description"] = oClass.Description;
				// Only High, Low and Urgent are matched explicitly. Normal and any unrecognised
				// number, such as 99, fall through to the Normal icon and label.
				switch (oClass.PriorityLevel)
				{
					case (int)Ticket.PriorityLevels.High:
						oRow["img"] = Global.GetPriorityImagePath(Ticket.PriorityLevels.High);
						oRow["Priority"] = GlobalString("MENU_Ticket_High"); 
						break;
					case (int)Ticket.PriorityLevels.Low:
						oRow["img"] = Global.GetPriorityImagePath(Ticket.PriorityLevels.Low);
						oRow["Priority"] = GlobalString("MENU_Ticket_Low"); 
						break;
					case (int)Ticket.PriorityLevels.Urgent:
						oRow["img"] = Global.GetPriorityImagePath(Ticket.PriorityLevels.Urgent);
						oRow["Priority"] = GlobalString("MENU_Ticket_Urgent"); 
						break;
					default:
						oRow["img"] = Global.GetPriorityImagePath(Ticket.PriorityLevels.Normal);
						oRow["Priority"] = GlobalString("MENU_Ticket_Normal"); 
						break;
				}
				// The name starts empty, so a class whose GroupID matches none of the groups shows
				// a blank name. The loop does not stop at a match, so a later match would
				// overwrite an earlier one.
				oRow["GroupName"] = "";
				foreach (EvbeDex.SmarterTicket.Data.AgentGroup oGroup in oGroupList)
				{
					if (oGroup.GroupID == oClass.GroupID) 
					{
						oRow["GroupName"] = oGroup.GroupName;
					}
				}
				// The link points back at this page with the same deptid, where the delete branch
				// in Page_Load removes the class before the list reloads.
				oRow["DeleteLink"] = String.Format("<a href='frmGroupClassifications.aspx?deptid={0}&delete={1}'>{2}</a>",DeptID,oClass.IssueClassID,ResourceManager.GetGlobalResourceString("@deleteLower"));

				oRow["editurl"] = String.Format("frmGroupClassification.aspx?deptid={0}&classid={1}",oDepartment.DepartmentID,oClass.IssueClassID);
				oTable.Rows.Add(oRow);
			
			}
			HoverGridResults.DataSource = oTable;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
