/*
 * Lets an admin confirm and carry out the removal of the agent named by the agentid query string.
 * On the first request Page_Load counts the agent's tickets from three Ticket.GetByAgent calls and
 * builds a warning. If there are tickets, it asks PopulateAgents to fill a list of other agents,
 * each paired with a group, ahead of a prompt entry and a redistribute entry. On save, the chosen
 * "agent|group" value either hands the tickets to that agent and group, or triggers logout,
 * redistribution and deletion. That second path is taken for the redistribute entry or when no
 * list is shown.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using System.Data.SqlClient;

namespace EvbeDex.SmarterTicket.SystemAdmin {
    public class frmDeleteAgent : CustomPage {
        protected Label lblAltMenu;
        protected Label MessageBox;
        protected DropDownList lstAgents;
        protected HtmlTableRow trAgents;
        protected Web.Controls.CustomPageTitle Custompagetitle1;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveTextImageButton;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
        protected LinkButton btnSave;

        public frmDeleteAgent() {
            SkinPart = "Standard";
            AdminOnly = true;
        }

        private void Page_Load(object sender, System.EventArgs e) {
            if (!IsPostBack) {
                // Setup runs only on the first request, so on the postback the click handler sees
                // whatever control visibility and selection the page restored.
                string agentId = Request.QueryString["agentid"];
                if (agentId != null) {
                    int agentID = int.Parse(agentId);
                    Agent a = Agent.Get(agentID);
                    int ticketCount = 0;
                    // Each call sets exactly one of the first three flags; the three lengths are
                    // summed for the total and also passed to the message one by one.
                    Ticket[] t1 = Ticket.GetByAgent(true, false, false, false, a.AgentID);
                    Ticket[] t2 = Ticket.GetByAgent(false, true, false, false, a.AgentID);
                    Ticket[] t3 = Ticket.GetByAgent(false, false, true, false, a.AgentID);
                    ticketCount = t1.Length + t2.Length + t3.Length;

                    // Set warning message
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(PageString("DeleteConfirm1"), a.UserName, a.RealName);
                    if (ticketCount > 0) {
                        // PopulateAgents returns false when no other agent exists, so the message
                        // switches to DeleteConfirm3 and the list stays hidden.
                        if (PopulateAgents()) {
                            trAgents.Visible = true;
                            sb.AppendFormat(PageString("DeleteConfirm2"), ticketCount, t1.Length, t2.Length, t3.Length);
                            lstAgents.Visible = true;
                        } else {
                            trAgents.Visible = false;
                            sb.AppendFormat(PageString("DeleteConfirm3"), ticketCount, t1.Length, t2.Length, t3.Length);
                            lstAgents.Visible = false;
                        }
                    }
                    MessageBox.Text = sb.ToString();
                } else  // Redirect
                    Response.Redirect("frmAgents.aspx");
            }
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
            this.TipText = "<font color=red>[BLANK RESOURCE]</font>"; this.Title = "<font color=red>[BLANK RESOURCE]</font>";
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        /// <summary>
        /// Populates the drop down list with the other agents of every group
        /// </summary>
        /// <returns>Returns false if there are no other agents</returns>
        private bool PopulateAgents() {
            // Only reached from Page_Load after agentid was checked for null, so the parse sees a
            // present value.
            int currentAgentId = int.Parse(Request.QueryString["agentid"]);
            lstAgents.Items.Clear();
            // The "0|0" value is what the click handler treats as no selection made.
            lstAgents.Items.Add(new ListItem(PageString("SelectAgent"), "0|0"));
            // The click handler matches this pair of values to choose the logout-and-redistribute
            // path.
            lstAgents.Items.Add(new ListItem(PageString("Redistribute"), "-13098|-13098"));
            foreach (Department d in Department.GetAll()) {
                foreach (AgentGroup g in AgentGroup.GetByDepartment(d.DepartmentID)) {
                    foreach (Agent a in Agent.GetByGroupID(g.GroupID)) {
                        // An agent in several groups appears once per group, each item carrying
                        // its own group id; the agent being deleted is skipped and inactive
                        // memberships are marked.
                        if (a.AgentID != currentAgentId)
                            lstAgents.Items.Add(new ListItem(string.Format("{0} - {1} - {2}{3}",
                                d.DepartmentName,
                                g.GroupName,
                                a.UserName,
                                GroupAgentRelation.Get(a.AgentID, g.GroupID).IsActive ? string.Empty : " (inactive)"),
                                string.Format("{0}|{1}", a.AgentID, g.GroupID)));
                    }
                }
            }
            // First 2 items are just from adding 'Select an agent' and 'Redistribute'
            if (lstAgents.Items.Count == 2)
                return false;
            return true;
        }

        /// <summary>
        /// Saves the selected agent to the database
        /// </summary>
        private void SaveTextImageButton_Click(object sender, EventArgs e) {
            string agentId = Request.QueryString["agentid"];
            if (agentId != null) {
                // These defaults stay in place when the list is hidden, which leads to the
                // redistribute path below.
                int SCBid = -13098;
                int SSCid = -13098;

                if (trAgents.Visible && lstAgents.Visible) {
                    // Values come from PopulateAgents as "agentId|groupId", e.g. "42|7" gives
                    // SSCid 42 and SCBid 7.
                    string[] values = lstAgents.SelectedValue.Split(new char[] { '|' });
                    SSCid = int.Parse(values[0]);
                    SCBid = int.Parse(values[1]);
                }

                // Returning here skips the redirect, so the page shows the error and stays open.
                if (SSCid == 0 && SCBid == 0) {
                    ResultFailure = PageString("ErrorSelectAgent");
                    return;
                }
                if (SSCid == -13098 && SCBid == -13098) {
                    Agent a = Agent.Get(int.Parse(agentId));
                    if (a != null) {
                        // The agent is logged out of all groups and their tickets redistributed
                        // before the web logout and the delete.
                        Agent.Logout_AllGroups(a.AgentID);
                        Logout.RedistributeTickets(a);
                        Agent.Logout_Web(a.AgentID);
                        Agent.DeleteAgent(int.Parse(agentId));
                    }
                } else
                    Agent.DeleteAgent(int.Parse(agentId), true, SCBid, SSCid);
            }
            // Also reached when agentid is missing, so the page always ends on the agent list.
            Response.Redirect("frmAgents.aspx");
        }
    }
}
