/*
 * Lets an admin confirm and carry out deletion of the agent group named by the groupid query
 * string. A department's front-line group is refused, and its save button is hidden. For other
 * groups Page_Load lists the agents who will be detached. If the group has queued tickets, it
 * shows a row with a list of every other group to move them to. Save checks that a target was
 * picked, transfers the queue, removes the agent relations and the group, then returns to the
 * department's group list.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using System.Data.SqlClient;
namespace EvbeDex.SmarterTicket.SystemAdmin {
    public class frmDeleteGroup : CustomPage {
        protected Label lblAltMenu;
        protected Label MessageBox;
        protected DropDownList lstGroups;
        protected HtmlTableRow trGroups;
        protected Label lblQueueCount;
        protected Web.Controls.CustomPageTitle Custompagetitle1;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;

        public frmDeleteGroup() {
            SkinPart = "Standard";
            AdminOnly = true;
        }

        private void Page_Load(object sender, System.EventArgs e) {
            string group = Request.QueryString["groupid"];
            if (group != null) {
                int groupId = int.Parse(group);
                AgentGroup g = AgentGroup.Get(groupId);
                Department d = Department.Get(g.DepartmentID);
                // Save later redirects to this URL, which works because Page_Load runs before the
                // click handler on each postback.
                CancelTextImageButton.NavigateURL = "frmGroups.aspx?deptid=" + g.DepartmentID.ToString();
                if (d.FrontLineGroupID == groupId) {
                    MessageBox.Text = string.Format(PageString("ErrorFrontLineGroup"), g.GroupName,
                        d.DepartmentName, "frmDepartment.aspx?deptid=" + d.DepartmentID);
                    SaveTextImageButton.Visible = false;
                } else {
                    Agent[] a = Agent.GetByGroupID(groupId);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(PageString("DeleteConfirm"), g.GroupName, d.DepartmentName);
                    if (a.Length > 0) {
                        // The count is passed to DetachAgents only when there are several agents:
                        // 3 agents gives "3 ", a single agent gives an empty string.
                        string s = a.Length + " ";
                        if (a.Length == 1) {
                            s = "";
                        }
                        sb.AppendFormat("<br><br>" + PageString("DetachAgents") + "<br>", s);
                        foreach (Agent agentUser in a) {
                            sb.AppendFormat("&nbsp;•{0} ({1})<br>", agentUser.RealName, agentUser.UserName);
                        }
                    }
                    MessageBox.Text = sb.ToString();
                    // Queued tickets are recounted on every request, so trGroups visibility is set
                    // again before the click handler reads it.
                    int ticketCount = Ticket.GetQueuedTickets(groupId, false).Length;
                    if (ticketCount > 0) {
                        trGroups.Visible = true;
                        // The list is filled only on the first request, so the postback keeps the
                        // admin's selection.
                        if (!IsPostBack)
                            PopulateGroups(groupId);
                        lblQueueCount.Text = string.Format(PageString("SelectGroupToTransferTo"), ticketCount);
                    }
                }
            } else
                Response.Redirect("frmDepartments.aspx");
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e) {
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
        private void InitializeComponent() {
            this.SaveTextImageButton.Click += new System.EventHandler(this.SaveTextImageButton_Click);
            this.TipText = "<font color=red>[BLANK RESOURCE]</font>"; this.Title = "<font color=red>[BLANK RESOURCE]</font>"; this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// Index 0 is a prompt with value "0"; the rest are all groups in all departments except
        /// the one being deleted, valued by group id.
        /// </summary>
        private void PopulateGroups(int currentGroupId) {
            lstGroups.Items.Clear();
            lstGroups.Items.Add(new ListItem(PageString("SelectAGroup"), "0"));
            foreach (Department d in Department.GetAll()) {
                foreach (AgentGroup g in AgentGroup.GetByDepartment(d.DepartmentID)) {
                    if (g.GroupID != currentGroupId)
                        lstGroups.Items.Add(new ListItem(string.Format("{0} - {1}", d.DepartmentName, g.GroupName), g.GroupID.ToString()));
                }
            }
        }

        /// <summary>
        /// Saves the results to the database
        /// </summary>
        private void SaveTextImageButton_Click(object sender, System.EventArgs e) {
            // An index below 1 means the prompt or nothing is selected; this matters only when the
            // transfer row is shown.
            if (trGroups.Visible && lstGroups.SelectedIndex < 1) {
                ResultFailure = PageString("ErrorSelectGroup");
                return;
            }

            string group = Request.QueryString["groupid"];
            int groupId = int.Parse(group);
            if (group != null) {
                //Move queue
                if (trGroups.Visible) {
                    int newGroupId = int.Parse(lstGroups.SelectedValue);
                    // The queue is moved before the relations and the group are deleted.
                    Ticket.TransferQueue(groupId, newGroupId);
                }
                //Delete relations
                GroupAgentRelation.DeleteRelationByGroup(groupId);
                //Delete group
                AgentGroup.DeleteGroup(groupId);
            }
            // Leads back to the group list of the deleted group's department, using the URL set in
            // Page_Load.
            Response.Redirect(CancelTextImageButton.NavigateURL);
        }

    }
}
