/*
 * Lets an admin confirm and carry out deletion of the department named by the deptid query string,
 * along with all its groups. Page_Load sums queued tickets across the department's groups. If any
 * group has tickets queued, it lists those groups and disables the save button; otherwise it lists
 * every group that will be deleted with its agent count. Save removes each group's agent
 * relations, then the group, then the department, and returns to the department list.
 */
using System;
using System.Collections;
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
    public class frmDeleteDepartment : CustomPage {
        protected Label MessageBox;
        protected Web.Controls.CustomPageTitle Custompagetitle1;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;

        public frmDeleteDepartment() {
            SkinPart = "Standard";
            AdminOnly = true;
        }

        /// <summary>
        /// There is no IsPostBack check, so the message and the button state are rebuilt on every
        /// request, including the save postback.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            string deptId = Request.QueryString["deptid"];
            if (deptId != null) {
                int deptID = int.Parse(deptId);
                Department d = Department.Get(deptID);
                int t1 = 0;
                // Keyed by group id and holding one HTML line per group with queued tickets;
                // Hashtable enumeration order is unspecified, so lines need not follow group
                // order.
                Hashtable groupPeopleInfo = new Hashtable();
                foreach (AgentGroup g in AgentGroup.GetByDepartment(deptID)) {
                    int tCount = Ticket.GetQueuedTickets(g.GroupID, false).Length;
                    if (tCount > 0) {
                        t1 += tCount;
                        groupPeopleInfo[g.GroupID] = string.Format("&nbsp;•{0} ({1} {2} {3})",
                            g.GroupName,
                            tCount,
                            tCount == 1 ? GlobalString("@ticket") : GlobalString("@tickets"),
                            GetPageResourceString("InQueue"));
                    }

                }
                StringBuilder sb = new StringBuilder();
                if (t1 > 0) {
                    // Singular or plural depends on how many groups have queued tickets, not on
                    // the ticket total: one group holding 5 tickets still uses the singular text.
                    if (groupPeopleInfo.Count == 1) {
                        sb.Append(GetPageResourceString("GroupsHaveTicketsInQueueSingular") + "<br><br>");
                    } else {
                        sb.Append(GetPageResourceString("GroupsHaveTicketsInQueuePlural") + "<br><br>");
                    }
                    foreach (int groupIndex in groupPeopleInfo.Keys) {
                        sb.AppendFormat("{0}<br>", groupPeopleInfo[groupIndex]);
                    }
                    // While any group has queued tickets, deletion can't be submitted from this
                    // page.
                    SaveTextImageButton.Enabled = false;
                } else {
                    sb.AppendFormat(GetPageResourceString("WillDeleteDepartment"),
                        d.DepartmentName
                        );
                    // Groups are fetched again here, since only groups with queued tickets were
                    // kept above.
                    AgentGroup[] g = AgentGroup.GetByDepartment(deptID);
                    if (g.Length > 0) {
                        if (g.Length == 1) {
                            sb.Append(("<br><br>" + GetPageResourceString("GroupsToBeDeletedSingular")) + "<br>");
                        } else {
                            sb.Append(("<br><br>" + GetPageResourceString("GroupsToBeDeletedPlural")) + "<br>");
                        }
                        foreach (AgentGroup agentg in g) {
                            // The agent count picks "@agent" only for exactly 1; zero uses the
                            // plural.
                            int t2 = Agent.GetByGroupID(agentg.GroupID).Length;
                            sb.AppendFormat("&nbsp;•{0} ({1} {2})<br>",
                                agentg.GroupName,
                                t2,
                                t2 == 1 ? GlobalString("@agent") : GlobalString("@agents")
                                );
                        }
                    }
                }
                // Set message
                MessageBox.Text = sb.ToString();
            }
            else	// Redirect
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
        /// Saves the results to the database
        /// </summary>
        private void SaveTextImageButton_Click(object sender, System.EventArgs e) {
            string deptId = Request.QueryString["deptid"];
            if (deptId != null) {
                int deptID = int.Parse(deptId);

                //Delete groups
                foreach (AgentGroup g in AgentGroup.GetByDepartment(deptID)) {
                    // Each group's agent relations go before the group itself, and the department
                    // is deleted only after all its groups.
                    GroupAgentRelation.DeleteRelationByGroup(g.GroupID);
                    AgentGroup.DeleteGroup(g.GroupID);
                }
                Department.DeleteDepartment(deptID);
            }
            // Also reached when deptid is missing.
            Response.Redirect("frmDepartments.aspx");
        }

    }
}
