/*
 * Shows a report-settings panel and turns the user's choices into one event for the host page to
 * run a report from. On the first request Page_Load fills every list, then restores earlier
 * choices from per-agent stored settings and from Session values. The Show… properties let the
 * host decide which rows are visible and what the filter and column lists contain. When the Get
 * Report button is clicked, or SimulateGetReport is called, GetReport checks the dates and the
 * checked columns and saves the choices when they pass. It then raises GetReportClicked with
 * everything packed into ReportSettingsEventArgs, including any error text.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;
using EvbeDex.SmarterTicket.WebModules;
using System.Collections;
using EvbeDex.SmarterTicket;
using System.Runtime.CompilerServices;

namespace EvbeDex.SmarterTicket.Reports.Controls
{
	/// <summary>
	/// One control serves every report page, so each optional row is hidden or shown through the
	/// properties below rather than by separate controls.
	/// </summary>
	public class ReportSettingsControl : System.Web.UI.UserControl
	{

		#region Settings

		/// <summary>
		/// Each simple Show… property reads and writes the Visible flag of one table row, so the
		/// getter reports exactly what the host last set or what the markup declared.
		/// </summary>
		public bool ShowTimeFilter
		{
			get	{return TimeFilterRow.Visible;}
			set { TimeFilterRow.Visible = value;}
		}

		public bool ShowInitialOrAllResponses
		{
			get {return InitialOrAllResponses.Visible;}
			set {InitialOrAllResponses.Visible = value;}
		}

		public bool ShowTotalOrAverage
		{
			get {return TotalOrAverage.Visible;}
			set {TotalOrAverage.Visible = value;}
		}

		public bool ShowGroupByTime
		{
			get {return GroupByTimeRow.Visible;}
			set {GroupByTimeRow.Visible = value;}
		}

		/// <summary>
		/// True means the hourly option is left out; the getter infers this from the list holding
		/// exactly three items instead of four.
		/// </summary>
		public bool ShowGroupByTimeHideHourly
		{
			get {return (GroupByTimeList.Items.Count==3);}
			set 
			{
				// The list is rebuilt from scratch, so the current selection is captured first and
				// put back afterwards; the items always come in the order day, week, month and
				// then hourly.
				string prevvalue = GroupByTimeList.SelectedValue;
				GroupByTimeList.Items.Clear();
				GroupByTimeList.Items.Add(new ListItem(PageString("Day"),"daily"));
				GroupByTimeList.Items.Add(new ListItem(PageString("Week"),"weekly"));
				GroupByTimeList.Items.Add(new ListItem(PageString("Month"),"monthly"));
				if(value==false)
					GroupByTimeList.Items.Add(new ListItem(PageString("HourofDay"),"hourly"));
				// If the earlier choice is no longer offered, for example "hourly" after hiding
				// it, the failed selection is swallowed and the list keeps its default selection.
				try
				{
					GroupByTimeList.SelectedValue = prevvalue;
				}
				catch{}
			}
		}

		public bool ShowGroupByType
		{
			get {return GroupByTypeRow.Visible;}
			set {GroupByTypeRow.Visible = value;}
		}

		public bool ShowFastestSlowest
		{
			get {return SortByTimeLength.Visible;}
			set {SortByTimeLength.Visible = value;}
		}
		public bool ShowMaxRows
		{
			get {return MaxRows.Visible;}
			set {MaxRows.Visible = value;}
		}

		/// <summary>
		/// Picks which sections ShowFilter builds: Departments, DepartmentsAndGroups and All add
		/// departments; DepartmentsAndGroups, Groups, GroupsAndAgents and All add groups; Agents,
		/// GroupsAndAgents and All add agents. None hides the filter row.
		/// </summary>
		public enum FilterTypes
		{
			None = 0,
			Departments = 1,
			Groups = 2,
			Agents = 3,
			DepartmentsAndGroups = 4,
			GroupsAndAgents = 5,
			All = 6,
		}

		/// <summary>
		/// Setting this rebuilds FilterList from the data layer each time, so a host that sets it
		/// on every request gets fresh department, group and agent lists.
		/// </summary>
		public FilterTypes ShowFilter
		{
			get
			{
				// The type is read back from the hidden label's text by a case-insensitive enum
				// name parse, so the label must hold a FilterTypes name for this to succeed.
				return (FilterTypes)Enum.Parse(typeof(FilterTypes), FilterTypeValue.Text, true);
			}
			set
			{
				// The label keeps the enum name so the chosen filter type survives postbacks in
				// the label's view state.
				FilterTypeValue.Text = value.ToString();
				string prevvalue = FilterList.SelectedValue;
				bool found = true;
				FilterList.Items.Clear();
				// The no-filter entry has an empty value; GetReport turns an empty value into zero
				// for all three filter IDs.
				FilterList.Items.Add(new ListItem(PageString("NoFilterSelected"),"")); 
				if(value == FilterTypes.Departments || value==FilterTypes.DepartmentsAndGroups || value==FilterTypes.All)
				{
					// The found flag starts true, so the first section always gets a separator
					// under the no-filter entry. Each section clears it and sets it again only if
					// it added at least one item. An empty section therefore does not cause a
					// second separator before the next one. Separators also carry an empty value,
					// so picking one acts like no filter.
					if(found) FilterList.Items.Add(new ListItem("----------------------------------------------------","")); 
					found=false;
					Department[] departments; 
					departments= Department.GetAll(false);
					// Non-administrators see only the departments returned for their own agent ID
					// instead of all departments.
					if(!UserHelper.CurrentAgent.IsAdministrator)
						departments = Department.GetByAgentId(UserHelper.CurrentAgent.AgentID);
					foreach(Department department in departments)
					{
						found=true;
						FilterList.Items.Add(new ListItem(String.Format(PageString("FilterDept"),department.DepartmentName),"D" + department.DepartmentID.ToString()));
					}
				}
				if(value==FilterTypes.DepartmentsAndGroups || value==FilterTypes.Groups || value==FilterTypes.GroupsAndAgents || value==FilterTypes.All)
				{
					if(found) FilterList.Items.Add(new ListItem("----------------------------------------------------","")); 
					found=false;
					AgentGroup[] groups; 
					groups = AgentGroup.GetAll(false);
					
					if(!UserHelper.CurrentAgent.IsAdministrator)
						groups = AgentGroup.GetByAgent(UserHelper.CurrentAgent.AgentID);

					foreach(AgentGroup group in groups)
					{
						found =true;
						// Each group entry looks up its department so the label can show both
						// names; values take the form "G" plus the group ID, for example "G7".
						Department dept = Department.Get(group.DepartmentID);
						FilterList.Items.Add(new ListItem(String.Format(PageString("FilterGroup"),dept.DepartmentName, group.GroupName),"G" + group.GroupID.ToString()));
					}
				}
				if(value == FilterTypes.Agents || value==FilterTypes.GroupsAndAgents || value==FilterTypes.All)
				{
					// Agent entries are added only for administrators; for others this section
					// adds nothing, and the found flag is left as the earlier sections set it.
					if(UserHelper.CurrentAgent.IsAdministrator)
					{
						if(found) FilterList.Items.Add(new ListItem("----------------------------------------------------","")); 
						found=false;
						Agent[] agents; 
						agents= Agent.GetAll(false);
						string agentname;
						foreach(Agent agent in agents)
						{
							// The real name is preferred, and the user name is used only when the
							// trimmed real name is empty.
							agentname = agent.UserName;
							if(agent.RealName.Trim().Length>0)
								agentname = agent.RealName;
							FilterList.Items.Add(new ListItem(String.Format(PageString("FilterAgent"),agentname),"A" + agent.AgentID.ToString()));
						}
					}
				}
				// With None the row is hidden, but the list is still rebuilt with only the
				// no-filter entry.
				if(value == FilterTypes.None)
					FilterRow.Visible = false;
				else
					FilterRow.Visible = true; 
				// This puts back the selection made before the rebuild.
				FilterList.SelectedValue = prevvalue;
			}
		}

		/// <summary>
		/// Shared by ShowColumnChecks and ShowColumnSorts to say which entity's column set is in
		/// use.
		/// </summary>
		public enum ColumnCheckTypes
		{
			None = 0,
			Agents = 1,
			Groups = 2,
			Departments = 3,
		}

		/// <summary>
		/// The getter checks the rows in the order agents, groups, departments and returns the
		/// first visible one.
		/// </summary>
		public ColumnCheckTypes ShowColumnChecks
		{
			get 
			{
				if(ColumnChecksRowAgents.Visible == true)
					return ColumnCheckTypes.Agents;
				else if(ColumnChecksRowGroups.Visible == true)
					return ColumnCheckTypes.Groups;
				else if(ColumnChecksRowDepartments.Visible == true)
					return ColumnCheckTypes.Departments;
				else
					return ColumnCheckTypes.None;
			}
			set 
			{
				// All three rows are hidden first so that at most one column-check row is visible
				// after this setter; None leaves all of them hidden.
				ColumnChecksRowAgents.Visible = false;
				ColumnChecksRowGroups.Visible = false;
				ColumnChecksRowDepartments.Visible = false;

				switch(value)
				{
					case ColumnCheckTypes.Agents:
						ColumnChecksRowAgents.Visible = true;
						break;
					case ColumnCheckTypes.Groups:
						ColumnChecksRowGroups.Visible = true;
						break;
					case ColumnCheckTypes.Departments:
						ColumnChecksRowDepartments.Visible = true;
						break;
				}

			}
		}

		/// <summary>
		/// This is set apart from ShowColumnChecks. GetReport still takes the sort value from the
		/// list that matches the visible column-check row, not from the visible sort row.
		/// </summary>
		public ColumnCheckTypes ShowColumnSorts
		{
			get 
			{
				if(SortByRowAgents.Visible == true)
					return ColumnCheckTypes.Agents;
				else if(SortByRowGroups.Visible == true)
					return ColumnCheckTypes.Groups;
				else if(SortByRowDepartments.Visible == true)
					return ColumnCheckTypes.Departments;
				else
					return ColumnCheckTypes.None;
			}
			set 
			{
				SortByRowAgents.Visible = false;
				SortByRowGroups.Visible = false;
				SortByRowDepartments.Visible = false;

				switch(value)
				{
					case ColumnCheckTypes.Agents:
						SortByRowAgents.Visible = true;
						break;
					case ColumnCheckTypes.Groups:
						SortByRowGroups.Visible = true;
						break;
					case ColumnCheckTypes.Departments:
						SortByRowDepartments.Visible = true;
						break;
				}
				
			}
		}


		#endregion


		#region Localized Text Methods

		/// <summary>
		/// Resource keys are built from the base type's full name, because at run time this control
		/// is a generated subclass of the code-behind class. The "EvbeDex.SmarterTicket." prefix is
		/// stripped, so "Day" looks up "Reports.Controls.ReportSettingsControl_Day".
		/// </summary>
		string PageString(string ID)
		{
			string typestr = "EvbeDex.SmarterTicket.";
			string type = this.GetType().BaseType.ToString();

			if(type.StartsWith(typestr))
				type = type.Substring(typestr.Length);

			return ResourceManager.GetGlobalResourceString(type + "_" + ID, type + "_");
		}

		/// <summary>
		/// Unlike PageString, the key is passed through unchanged, with no control-type prefix.
		/// </summary>
		string GlobalString(string ID)
		{
			return ResourceManager.GetGlobalResourceString(ID);
		}

		#endregion

		/// <summary>
		/// ASP.NET fills each of these fields with the server control that has the same ID, so
		/// renaming a field without renaming the control leaves it null.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList FilterList;
		protected System.Web.UI.WebControls.LinkButton btnGetReport;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar calStartDate;
		protected System.Web.UI.WebControls.DropDownList GroupByTimeList;
		protected System.Web.UI.HtmlControls.HtmlTableRow FilterRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow GroupByTimeRow;
		protected System.Web.UI.WebControls.DropDownList GroupByTypeList;
		protected System.Web.UI.HtmlControls.HtmlTableRow GroupByTypeRow;
		/// <summary>
		/// Holds the FilterTypes name that ShowFilter stores and reads back; it acts as state, not
		/// as visible text.
		/// </summary>
		protected System.Web.UI.WebControls.Label FilterTypeValue;
		protected System.Web.UI.WebControls.CheckBoxList ColumnsCheckboxListAgents;
		protected System.Web.UI.WebControls.CheckBoxList ColumnsCheckboxListGroups;
		protected System.Web.UI.WebControls.CheckBoxList ColumnsCheckboxListDepartments;
		protected System.Web.UI.HtmlControls.HtmlTableRow ColumnChecksRowAgents;
		protected System.Web.UI.HtmlControls.HtmlTableRow ColumnChecksRowGroups;
		protected System.Web.UI.HtmlControls.HtmlTableRow ColumnChecksRowDepartments;
		protected System.Web.UI.WebControls.Label SortCommandText;
		protected System.Web.UI.WebControls.DropDownList SortByDepartments;
		protected System.Web.UI.HtmlControls.HtmlTableRow SortByRowDepartments;
		protected System.Web.UI.WebControls.DropDownList SortByAgents;
		protected System.Web.UI.WebControls.DropDownList SortByGroups;
		protected System.Web.UI.HtmlControls.HtmlTableRow SortByRowAgents;
		protected System.Web.UI.HtmlControls.HtmlTableRow SortByRowGroups;
		protected System.Web.UI.HtmlControls.HtmlTableRow SortByTimeLength;
		protected System.Web.UI.HtmlControls.HtmlTableRow MaxRows;
		protected System.Web.UI.WebControls.DropDownList SortByTime;
		protected System.Web.UI.WebControls.DropDownList MaxRowsList;
		protected System.Web.UI.WebControls.DropDownList TotalOrAverageList;
		protected System.Web.UI.HtmlControls.HtmlTableRow TotalOrAverage;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton GetReportButton;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel4;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel3;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel1;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel5;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel7;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel8;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel9;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel12;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel10;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel13;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel11;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel14;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel15;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel16;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel17;
		protected System.Web.UI.WebControls.CheckBox TimeFilterEnabled;
		protected System.Web.UI.WebControls.DropDownList TimeFilterFrom;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel18;
		protected System.Web.UI.WebControls.DropDownList TimeFilterTo;
		protected System.Web.UI.HtmlControls.HtmlTableRow TimeFilterRow;
		protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel19;
		protected System.Web.UI.WebControls.DropDownList InitialOrAllResponsesList;
		protected System.Web.UI.HtmlControls.HtmlTableRow InitialOrAllResponses;
		protected EvbeDex.SmarterTicket.UserControls.PopupCalendar calEndDate;

		/// <summary>
		/// Lists are built only on the first request. On postbacks their items and selections come
		/// back from view state, so code here runs once per visit. Defaults are set first, and
		/// saved agent settings and Session values then override them.
		/// </summary>
		void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{ 
				int AgentID = UserHelper.CurrentAgent.AgentID;
										
				// This is a first default of the last seven days; the Session restore further down
				// sets the same range again when nothing is stored.
				calStartDate.DateValue = DateTime.Now.AddDays(-7).ToShortDateString();
				calEndDate.DateValue = DateTime.Now.ToShortDateString();
				// The label receives localized text here, while the ShowFilter getter parses it as
				// an enum name.
				FilterTypeValue.Text = PageString("None");
		

				TotalOrAverageList.Items.Clear();
				TotalOrAverageList.Items.Add(new ListItem(PageString("Totals"),"total"));
				TotalOrAverageList.Items.Add(new ListItem(PageString("DailyAverages"),"avg"));
				TotalOrAverageList.SelectedIndex = 0;


				InitialOrAllResponsesList.Items.Clear();
				InitialOrAllResponsesList.Items.Add(new ListItem(PageString("InitialResponses"),"init"));
				InitialOrAllResponsesList.Items.Add(new ListItem(PageString("AllResponses"),"all"));
				// Index 1 is "all", which matches the Session fallback used below.
				InitialOrAllResponsesList.SelectedIndex = 1;

				SortByTime.Items.Clear();
				SortByTime.Items.Add(new ListItem(PageString("TimeLongest"),"longest"));
				SortByTime.Items.Add(new ListItem(PageString("TimeShortest"),"shortest"));
				SortByTime.SelectedIndex = 0;


				MaxRowsList.Items.Clear();
				MaxRowsList.Items.Add(new ListItem("10","10"));
				MaxRowsList.Items.Add(new ListItem("100","100"));
				MaxRowsList.Items.Add(new ListItem("500","500"));
				MaxRowsList.Items.Add(new ListItem("1000","1000"));
				// "All" is sent as the value "0" and reaches the event as maxRows 0 through
				// Int32.Parse in GetReport.
				MaxRowsList.Items.Add(new ListItem(PageString("All"),"0"));
				MaxRowsList.SelectedIndex = 1;

				GroupByTimeList.Items.Clear();
				GroupByTimeList.Items.Add(new ListItem(PageString("Day"),"daily"));
				GroupByTimeList.Items.Add(new ListItem(PageString("Week"),"weekly"));
				GroupByTimeList.Items.Add(new ListItem(PageString("Month"),"monthly"));
				GroupByTimeList.Items.Add(new ListItem(PageString("HourofDay"),"hourly"));

				
				GroupByTypeList.Items.Clear();
				GroupByTypeList.Items.Add(new ListItem(PageString("Department"),"dept"));
				GroupByTypeList.Items.Add(new ListItem(PageString("Group"),"group"));
				GroupByTypeList.Items.Add(new ListItem(PageString("Agent"),"agent"));


				// Item values are the numeric form of the ReportRow column enums, cast to short.
				// They serve as both the column IDs passed to the report and the suffixes of the
				// saved setting keys.
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("AssignmentsNew"),((short)ReportRow.AgentColumns.AssignmentsNew).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("AssignmentsExisting"),((short)ReportRow.AgentColumns.AssignmentsExisting).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("Closes"),((short)ReportRow.AgentColumns.Closes).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("Deletes"),((short)ReportRow.AgentColumns.Deletes).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("EmailsReceived"),((short)ReportRow.AgentColumns.EmailsReceived).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("EmailsSent"),((short)ReportRow.AgentColumns.EmailsSent).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("HandoffsSent"),((short)ReportRow.AgentColumns.HandoffsSent).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("Notes"),((short)ReportRow.AgentColumns.Notes).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("Resolutions"),((short)ReportRow.AgentColumns.Resolutions).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("SetWaiting"),((short)ReportRow.AgentColumns.SetWaiting).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("TicketViews"),((short)ReportRow.AgentColumns.TicketViews).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("TransfersReceived"),((short)ReportRow.AgentColumns.TransfersReceived).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("TransfersToAgents"),((short)ReportRow.AgentColumns.TransfersToAgents).ToString()));
				ColumnsCheckboxListAgents.Items.Add(new ListItem(PageString("TransfersToGroups"),((short)ReportRow.AgentColumns.TransfersToGroups).ToString()));

				SortByAgents.Items.Clear();
				// The empty-valued "no sorting" entry becomes SortByVal "" when chosen. Its saved
				// key is the bare prefix "RptSortByA_".
				SortByAgents.Items.Add(new ListItem(PageString("NoSorting"),""));
				SortByAgents.Items.Add(new ListItem(PageString("AssignmentsNew"),((short)ReportRow.AgentColumns.AssignmentsNew).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("AssignmentsExisting"),((short)ReportRow.AgentColumns.AssignmentsExisting).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("Closes"),((short)ReportRow.AgentColumns.Closes).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("Deletes"),((short)ReportRow.AgentColumns.Deletes).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("EmailsReceived"),((short)ReportRow.AgentColumns.EmailsReceived).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("EmailsSent"),((short)ReportRow.AgentColumns.EmailsSent).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("HandoffsSent"),((short)ReportRow.AgentColumns.HandoffsSent).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("Notes"),((short)ReportRow.AgentColumns.Notes).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("Resolutions"),((short)ReportRow.AgentColumns.Resolutions).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("SetWaiting"),((short)ReportRow.AgentColumns.SetWaiting).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("TicketViews"),((short)ReportRow.AgentColumns.TicketViews).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("TransfersReceived"),((short)ReportRow.AgentColumns.TransfersReceived).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("TransfersToAgents"),((short)ReportRow.AgentColumns.TransfersToAgents).ToString()));
				SortByAgents.Items.Add(new ListItem(PageString("TransfersToGroups"),((short)ReportRow.AgentColumns.TransfersToGroups).ToString()));


				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("AssignmentsNew"),((short)ReportRow.GroupColumns.AssignmentsNew).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("AssignmentsExisting"),((short)ReportRow.GroupColumns.AssignmentsExisting).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("AutoCloses"),((short)ReportRow.GroupColumns.AutoCloses).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("Deletes"),((short)ReportRow.GroupColumns.Deletes).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("EmailsReceived"),((short)ReportRow.GroupColumns.EmailsReceived).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("ExistingIn"),((short)ReportRow.GroupColumns.ExistingIn).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("HandoffsReceived"),((short)ReportRow.GroupColumns.HandoffsReceived).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("NewIn"),((short)ReportRow.GroupColumns.NewIn).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("TransfersReceived"),((short)ReportRow.GroupColumns.TransfersReceived).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("TransfersToAgents"),((short)ReportRow.GroupColumns.TransfersToAgents).ToString()));
				ColumnsCheckboxListGroups.Items.Add(new ListItem(PageString("TransfersToGroups"),((short)ReportRow.GroupColumns.TransfersToGroups).ToString()));

				SortByGroups.Items.Clear();
				SortByGroups.Items.Add(new ListItem(PageString("NoSorting"),""));
				SortByGroups.Items.Add(new ListItem(PageString("AssignmentsNew"),((short)ReportRow.GroupColumns.AssignmentsNew).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("AssignmentsExisting"),((short)ReportRow.GroupColumns.AssignmentsExisting).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("AutoCloses"),((short)ReportRow.GroupColumns.AutoCloses).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("Deletes"),((short)ReportRow.GroupColumns.Deletes).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("EmailsReceived"),((short)ReportRow.GroupColumns.EmailsReceived).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("ExistingIn"),((short)ReportRow.GroupColumns.ExistingIn).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("HandoffsReceived"),((short)ReportRow.GroupColumns.HandoffsReceived).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("NewIn"),((short)ReportRow.GroupColumns.NewIn).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("TransfersReceived"),((short)ReportRow.GroupColumns.TransfersReceived).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("TransfersToAgents"),((short)ReportRow.GroupColumns.TransfersToAgents).ToString()));
				SortByGroups.Items.Add(new ListItem(PageString("TransfersToGroups"),((short)ReportRow.GroupColumns.TransfersToGroups).ToString()));
					

				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("AssignmentsNew"),((short)ReportRow.DepartmentColumns.AssignmentsNew).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("AssignmentsExisting"),((short)ReportRow.DepartmentColumns.AssignmentsExisting).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("AutoCloses"),((short)ReportRow.DepartmentColumns.AutoCloses).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("Deletes"),((short)ReportRow.DepartmentColumns.Deletes).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("EmailsReceived"),((short)ReportRow.DepartmentColumns.EmailsReceived).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("ExistingIn"),((short)ReportRow.DepartmentColumns.ExistingIn).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("HandoffsReceived"),((short)ReportRow.DepartmentColumns.HandoffsReceived).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("NewIn"),((short)ReportRow.DepartmentColumns.NewIn).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("TransfersReceived"),((short)ReportRow.DepartmentColumns.TransfersReceived).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("TransfersToAgents"),((short)ReportRow.DepartmentColumns.TransfersToAgents).ToString()));
				ColumnsCheckboxListDepartments.Items.Add(new ListItem(PageString("TransfersToGroups"),((short)ReportRow.DepartmentColumns.TransfersToGroups).ToString()));

				SortByDepartments.Items.Clear();
				SortByDepartments.Items.Add(new ListItem(PageString("NoSorting"),""));
				SortByDepartments.Items.Add(new ListItem(PageString("AssignmentsNew"),((short)ReportRow.DepartmentColumns.AssignmentsNew).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("AssignmentsExisting"),((short)ReportRow.DepartmentColumns.AssignmentsExisting).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("AutoCloses"),((short)ReportRow.DepartmentColumns.AutoCloses).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("Deletes"),((short)ReportRow.DepartmentColumns.Deletes).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("EmailsReceived"),((short)ReportRow.DepartmentColumns.EmailsReceived).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("ExistingIn"),((short)ReportRow.DepartmentColumns.ExistingIn).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("HandoffsReceived"),((short)ReportRow.DepartmentColumns.HandoffsReceived).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("NewIn"),((short)ReportRow.DepartmentColumns.NewIn).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("TransfersReceived"),((short)ReportRow.DepartmentColumns.TransfersReceived).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("TransfersToAgents"),((short)ReportRow.DepartmentColumns.TransfersToAgents).ToString()));
				SortByDepartments.Items.Add(new ListItem(PageString("TransfersToGroups"),((short)ReportRow.DepartmentColumns.TransfersToGroups).ToString()));
		

				// Time Filter
				TimeFilterEnabled.Text = GlobalString("@Enabled");
				TimeFilterFrom.Items.Clear();
				TimeFilterTo.Items.Clear();
				// Builds 48 half-hour entries, 0:00, 0:30 and so on up to 23:30. Each text and
				// value is the time formatted in the current culture, so the values only match
				// strings made the same way.
				DateTime t;
				for(int i=0; i<24; i++)
				{
					t = new DateTime(1,1,1,i,0,0);
					TimeFilterFrom.Items.Add(new ListItem(t.ToShortTimeString(),t.ToShortTimeString()));
					TimeFilterTo.Items.Add(new ListItem(t.ToShortTimeString(),t.ToShortTimeString()));
					t = new DateTime(1,1,1,i,30,0);
					TimeFilterFrom.Items.Add(new ListItem(t.ToShortTimeString(),t.ToShortTimeString()));
					TimeFilterTo.Items.Add(new ListItem(t.ToShortTimeString(),t.ToShortTimeString()));
				}
				// The index is hour × 2 plus one for the half hour: 9 × 2 = 18 selects 9:00 and 17
				// × 2 = 34 selects 17:00.
				TimeFilterFrom.SelectedIndex = 18;
				TimeFilterTo.SelectedIndex = 34;




					
					
				// Each checkbox's state is stored under a prefix plus its value, for example
				// "RptColumnA_" plus the column number. An empty setting counts as false, and
				// Convert.ToBoolean accepts the "True"/"False" strings that GetReport writes. A
				// value that won't parse is skipped silently.
				foreach (ListItem our_item in ColumnsCheckboxListAgents.Items)
				{
					try
					{
						string sort_column_value = AgentSetting.GetSetting(AgentID,"RptColumnA_" + our_item.Value);
						if(sort_column_value=="")
							sort_column_value = "false";
						our_item.Selected = Convert.ToBoolean(sort_column_value.ToString());
					}
					catch{}
				}
				foreach (ListItem our_item in ColumnsCheckboxListGroups.Items)
				{
					try
					{
						string sort_column_value = AgentSetting.GetSetting(AgentID,"RptColumnG_" + our_item.Value);
						if(sort_column_value=="")
							sort_column_value = "false";
						our_item.Selected = Convert.ToBoolean(sort_column_value.ToString());
					}
					catch{}
				}
				foreach (ListItem our_item in ColumnsCheckboxListDepartments.Items)
				{
					try
					{
						string sort_column_value = AgentSetting.GetSetting(AgentID,"RptColumnD_" + our_item.Value);
						if(sort_column_value=="")
							sort_column_value = "false";
						our_item.Selected = Convert.ToBoolean(sort_column_value.ToString());
					}
					catch{}
				}

				// Every dropdown item has its own saved true/false flag, and items whose flag is
				// true are marked selected; this mirrors how GetReport saves each item's Selected
				// state.
				foreach (ListItem our_item in SortByAgents.Items)
				{
					try
					{
						string sort_column_value = AgentSetting.GetSetting(AgentID,"RptSortByA_" + our_item.Value);
						if(sort_column_value=="")
							sort_column_value = "false";
						our_item.Selected = Convert.ToBoolean(sort_column_value.ToString());
					}
					catch{}
				}
				foreach (ListItem our_item in SortByGroups.Items)
				{
					try
					{
						string sort_column_value = AgentSetting.GetSetting(AgentID,"RptSortByG_" + our_item.Value);
						if(sort_column_value=="")
							sort_column_value = "false";
						our_item.Selected = Convert.ToBoolean(sort_column_value.ToString());
					}
					catch{}
				}
				foreach (ListItem our_item in SortByDepartments.Items)
				{
					try
					{
						string sort_column_value = AgentSetting.GetSetting(AgentID,"RptSortByD_" + our_item.Value);
						if(sort_column_value=="")
							sort_column_value = "false";
						our_item.Selected = Convert.ToBoolean(sort_column_value.ToString());
					}
					catch{}
				}
					
				string val;
					
				// Whether the saved filter is matched depends on what FilterList holds at this
				// point, which is whatever ShowFilter built before this handler ran. A value that
				// isn't in the list is swallowed.
				try
				{
					val = AgentSetting.GetSetting(AgentID,"RptFilter");
					if(val=="")
						val="";
					FilterList.SelectedValue = val.ToString();
				}
				catch{}
					
				try
				{
					val = AgentSetting.GetSetting(AgentID,"RptGroupByTime");
					if(val=="")
						val="";
					GroupByTimeList.SelectedValue = val.ToString();
				}
				catch{}
					
				try
				{
					val = AgentSetting.GetSetting(AgentID,"RptGroupByType");
					if(val=="")
						val="";
					GroupByTypeList.SelectedValue = val.ToString();
				}
				catch{}

				object objVal;
				// GetReport stores the dates in Session as DateTime values, so the cast holds.
				// Without them the range falls back to the last seven days ending today. Both
				// dates share one try, so a failure on the start date also skips the end date.
				try
				{
					objVal = Session["RptStartDate"];
					if(objVal == null)
						objVal = DateTime.Now.AddDays(-7);

					calStartDate.DateValue = ((DateTime)objVal).ToShortDateString();
					objVal = Session["RptEndDate"];
					if(objVal==null)
						objVal = DateTime.Now;

					calEndDate.DateValue = ((DateTime)objVal).ToShortDateString();
				}
				catch{}

				try
				{
					objVal = Session["SortByTime"];
					if(objVal == null)
						objVal = "longest";
					SortByTime.SelectedValue = objVal.ToString();
				}
				catch{}

				try
				{
					objVal = Session["MaxRowsList"];
					if(objVal==null)
						objVal = "100";
					MaxRowsList.SelectedValue = objVal.ToString();
				}
				catch{}

				try
				{
					objVal = Session["TotalOrAverage"];
					if(objVal==null)
						objVal = "total";
					TotalOrAverageList.SelectedValue = objVal.ToString();
				}
				catch{}


				try
				{
					objVal = Session["InitialOrAllResponses"];
					if(objVal==null)
						objVal = "all";
					InitialOrAllResponsesList.SelectedValue = objVal.ToString();
				}
				catch{}
					
				// "false" is the fallback, so the time filter starts turned off for a new session.
				try
				{
					objVal = Session["TimeFilterEnabled"];
					if(objVal==null)
						objVal = "false";
					TimeFilterEnabled.Checked = Convert.ToBoolean(objVal.ToString());
				}
				catch{}
				try
				{
					objVal = Session["TimeFilterFrom"];
					// The fallback is formatted the same way as the list values, so 9:00 and 17:00
					// match the items built above under the same culture.
					if(objVal==null)
						objVal = new DateTime(1,1,1,9,0,0).ToShortTimeString();
					TimeFilterFrom.SelectedValue = objVal.ToString();
				}
				catch{}
				try
				{
					objVal = Session["TimeFilterTo"];
					if(objVal==null)
						objVal = new DateTime(1,1,1,17,0,0).ToShortTimeString();
					TimeFilterTo.SelectedValue = objVal.ToString();
				}
				catch{}
			}			
		}


		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must run before base.OnInit so the Load and Click handlers are
		/// attached before those events can fire.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.GetReportButton.Click += new System.EventHandler(this.GetReportButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Report Event Handlers

		/// <summary>
		/// A subscriber receives the control as sender and every setting in one
		/// ReportSettingsEventArgs.
		/// </summary>
		public delegate void GetReportClickedHandler(object sender, ReportSettingsEventArgs e);

		/// <summary>
		/// errorText is empty when the input is valid and otherwise holds one localized message.
		/// The dates already span whole days, and the filter IDs are zero when unused.
		/// </summary>
		public class ReportSettingsEventArgs : EventArgs
		{
			public string errorText;
			public DateTime dtStart;
			public DateTime dtStop;
			public int filterDepartmentID;
			public int filterGroupID;
			public int filterAgentID;
			public string groupByTime;
			public string groupByType;
			public string[] columnsChecked;
			public string sortBy;
			public string sortByTime;
			public int maxRows;
			public string totalOrAverage;
			public bool TimeFilterEnabled;
			public DateTime TimeFilterFrom;
			public DateTime TimeFilterTo;
			public enum InitialOrAllResponsesType
			{
				InitialOnly=0,
				All=1
			}
			public InitialOrAllResponsesType InitialOrAllResponses;
		}

		/// <summary>
		/// Backing delegate for the GetReportClicked event; it is null until the first handler is
		/// added.
		/// </summary>
		private GetReportClickedHandler h; 
		
		/// <summary>
		/// The accessors are Synchronized, so adding and removing handlers take a lock on this
		/// control instance.
		/// </summary>
		public event GetReportClickedHandler GetReportClicked
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{h += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{h -= value;}
		}


		/// <summary>
		/// Builds the event arguments only when a handler is attached. The time-filter strings are
		/// parsed here and, being time-only text, take the current date. Nothing is raised when no
		/// one listens.
		/// </summary>
		protected void FireGetReportClicked(DateTime dtStart, DateTime dtStop, int filterDepartmentID, int filterGroupID, int filterAgentID, string errorText, string groupByTime, string groupByType, string[] columnsChecked, string sortBy, string sortByTime, int MaxRows, string TotalOrAverage, bool TimeFilterEnabled, string TimeFilterFrom, string TimeFilterTo, string InitialOrAllResponses)
		{
			if(h != null) // Check to see if anyone is listening
			{
				ReportSettingsEventArgs e = new ReportSettingsEventArgs();
				e.dtStart = dtStart;
				e.dtStop = dtStop;
				e.filterAgentID = filterAgentID;
				e.filterDepartmentID = filterDepartmentID;
				e.filterGroupID = filterGroupID;
				e.groupByTime = groupByTime;
				e.groupByType = groupByType;
				e.columnsChecked = columnsChecked;
				e.errorText = errorText;
				e.sortBy = sortBy;
				e.sortByTime = sortByTime;
				e.maxRows = MaxRows;
				e.totalOrAverage = TotalOrAverage;
				e.TimeFilterEnabled = TimeFilterEnabled;
				// A time string that fails to parse leaves the field at default(DateTime) instead
				// of throwing.
				try
				{
					e.TimeFilterFrom = DateTime.Parse(TimeFilterFrom);
				}
				catch{}
				try
				{
					e.TimeFilterTo = DateTime.Parse(TimeFilterTo);
				}
				catch{}
				try
				{
					// Only the exact value "all" maps to All; any other value, including an empty
					// one, maps to InitialOnly.
					e.InitialOrAllResponses = (InitialOrAllResponses=="all" ? ReportSettingsEventArgs.InitialOrAllResponsesType.All : ReportSettingsEventArgs.InitialOrAllResponsesType.InitialOnly);
				}
				catch{}
				h(this, e);
			}
		}

		/// <summary>
		/// Lets a host run the same validation, saving and event as a button click, for example to
		/// show a report on first load.
		/// </summary>
		public void SimulateGetReport()
		{
			GetReport();
		}

		/// <summary>
		/// The event is raised even when validation fails. In that case errorText is set and
		/// nothing is saved, so the listener must check errorText before using the other values.
		/// </summary>
		private void GetReport()
		{
			string errorText = "";
			string dateStart = calStartDate.DateValue;
			string dateStop = calEndDate.DateValue;
			DateTime dtStart = DateTime.MinValue;
			DateTime dtStop = DateTime.MaxValue;
			try
			{
				// Example: start "3/1" and end "3/1" give 3/1 00:00:00.000 through 3/1
				// 23:59:59.999, so the end day is fully included. If only the end date fails to
				// parse, dtStart keeps its parsed value and dtStop stays at MaxValue, and the
				// invalid-dates error is set.
				dtStart = DateTime.Parse(dateStart);
				dtStop = DateTime.Parse(dateStop);
				dtStart = dtStart.Date;
				dtStop = dtStop.Date.AddDays(1).AddMilliseconds(-1);
				if(dtStart>dtStop)
					errorText = PageString("ErrorDatesInverted");
			}
			catch
			{
				errorText = PageString("ErrorDatesInvalid");
			}

			// Only the visible column set is checked, and at least one box must be ticked. This
			// error overwrites a date error, so only the last message found is reported.
			if(ShowColumnChecks == ColumnCheckTypes.Agents)
			{
				bool colchecked = false; 
				foreach(ListItem col in ColumnsCheckboxListAgents.Items)
				{if(col.Selected == true) colchecked = true;}
				if(colchecked == false)
					errorText = PageString("ErrorSelectColumn");
			}
			else if(ShowColumnChecks == ColumnCheckTypes.Groups)
			{
				bool colchecked = false; 
				foreach(ListItem col in ColumnsCheckboxListGroups.Items)
				{if(col.Selected == true) colchecked = true;}
				if(colchecked == false)
					errorText = PageString("ErrorSelectColumn");
			}
			else if(ShowColumnChecks == ColumnCheckTypes.Departments)
			{
				bool colchecked = false; 
				foreach(ListItem col in ColumnsCheckboxListDepartments.Items)
				{if(col.Selected == true) colchecked = true;}
				if(colchecked == false)
					errorText = PageString("ErrorSelectColumn");
			}
				
			// Choices are saved only for valid input: list selections and every checkbox and sort
			// item go to per-agent settings, and the dates go to Session for Page_Load to restore.
			if(errorText == "")
			{
				int AgentID = UserHelper.CurrentAgent.AgentID;
				AgentSetting.SetSetting(AgentID,"RptGroupByType", GroupByTypeList.SelectedValue);
				AgentSetting.SetSetting(AgentID,"RptGroupByTime", GroupByTimeList.SelectedValue);
				AgentSetting.SetSetting(AgentID,"RptFilter", FilterList.SelectedValue);
				// The dates are parsed again from the calendar text. Validation already passed, so
				// these parses match dtStart and dtStop before their day adjustment.
				Session["RptStartDate"] = DateTime.Parse(calStartDate.DateValue);
				Session["RptEndDate"] =  DateTime.Parse(calEndDate.DateValue);

				foreach (ListItem our_item in ColumnsCheckboxListAgents.Items)
				{
					AgentSetting.SetSetting(AgentID,"RptColumnA_" + our_item.Value, our_item.Selected.ToString());
				}
				foreach (ListItem our_item in ColumnsCheckboxListGroups.Items)
				{
					AgentSetting.SetSetting(AgentID,"RptColumnG_" + our_item.Value, our_item.Selected.ToString());
				}
				foreach (ListItem our_item in ColumnsCheckboxListDepartments.Items)
				{
					AgentSetting.SetSetting(AgentID,"RptColumnD_" + our_item.Value, our_item.Selected.ToString());
				}
					
				foreach (ListItem our_item in SortByAgents.Items)
				{
					AgentSetting.SetSetting(AgentID,"RptSortByA_" + our_item.Value, our_item.Selected.ToString());
				}
				foreach (ListItem our_item in SortByGroups.Items)
				{
					AgentSetting.SetSetting(AgentID,"RptSortByG_" + our_item.Value, our_item.Selected.ToString());
				}
				foreach (ListItem our_item in SortByDepartments.Items)
				{
					AgentSetting.SetSetting(AgentID,"RptSortByD_" + our_item.Value, our_item.Selected.ToString());
				}
			}

			// The visible column-check row chooses both the checked column values and which sort
			// list supplies SortByVal. Through ShowColumnChecks only one row is visible, so only
			// one set contributes.
			string SortByVal = "";
			ArrayList arrChecked = new ArrayList();
			if(ColumnChecksRowAgents.Visible == true)
			{
				foreach (ListItem our_item in ColumnsCheckboxListAgents.Items)
				{
					if(our_item.Selected == true)
						arrChecked.Add(our_item.Value);
				}

				SortByVal = SortByAgents.SelectedValue;
			}
			if(ColumnChecksRowGroups.Visible == true)
			{
				foreach (ListItem our_item in ColumnsCheckboxListGroups.Items)
				{
					if(our_item.Selected == true)
						arrChecked.Add(our_item.Value);
				}
				SortByVal = SortByGroups.SelectedValue;
			}
			if(ColumnChecksRowDepartments.Visible == true)
			{
				foreach (ListItem our_item in ColumnsCheckboxListDepartments.Items)
				{
					if(our_item.Selected == true)
						arrChecked.Add(our_item.Value);
				}
				SortByVal = SortByDepartments.SelectedValue;
			}
			// The filter value's prefix letter routes its number to one ID: "D12" gives department
			// 12, with group and agent 0. An empty value gives 0 for all three.
			FireGetReportClicked(dtStart, 
			                     dtStop, 
			                     FilterList.SelectedValue.StartsWith("D") ? Convert.ToInt32(FilterList.SelectedValue.Substring(1)) : 0,
			                     FilterList.SelectedValue.StartsWith("G") ? Convert.ToInt32(FilterList.SelectedValue.Substring(1)) : 0,
			                     FilterList.SelectedValue.StartsWith("A") ? Convert.ToInt32(FilterList.SelectedValue.Substring(1)) : 0,
			                     errorText,
			                     GroupByTimeList.SelectedValue,
			                     GroupByTypeList.SelectedValue,
			                     ((string[])arrChecked.ToArray(typeof(string))),
			                     SortByVal,
			                     SortByTime.SelectedValue, 
			                     Int32.Parse(MaxRowsList.SelectedValue), 
			                     TotalOrAverageList.SelectedValue,
			                     TimeFilterEnabled.Checked,
			                     TimeFilterFrom.SelectedValue,
			                     TimeFilterTo.SelectedValue,
			                     InitialOrAllResponsesList.SelectedValue);
		}


		/// <summary>
		/// The button simply runs the shared GetReport path, the same one SimulateGetReport uses.
		/// </summary>
		private void GetReportButton_Click(object sender, System.EventArgs e)
		{
			GetReport();
		}
		#endregion

	}

}
