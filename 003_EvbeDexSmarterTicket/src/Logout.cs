/*
 * Runs the agent logout page. On first load it lists, per group, how many tickets the current
 * agent holds and shows only the option rows that apply. If neither row applies, the session ends
 * at once. On OK, the agent can optionally leave all groups and hand back unpinned tickets, then
 * is logged out of the web interface and redirected to Default.aspx. The ticket total is kept in
 * view state so it survives postbacks.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web.Controls;
using EvbeDex.SmarterTicket.Data;
using System.Web.UI.WebControls.WebParts;

namespace EvbeDex.SmarterTicket
{
	/// <summary>
	/// Summary description for Logout.
	/// </summary>
	public class Logout : CustomPage
	{
		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected CustomPageTitle Custompagetitle1;
		protected System.Web.UI.WebControls.CheckBox chkGoInactive;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton OKButton;
		protected System.Web.UI.WebControls.CheckBox chkRedistribute;
		protected System.Web.UI.HtmlControls.HtmlTableRow trRedist;
		protected System.Web.UI.HtmlControls.HtmlTableRow trDeactivate;
		protected System.Web.UI.WebControls.Label lblTickets;
		protected System.Web.UI.WebControls.Label LogoutWebLabel;
		protected System.Web.UI.WebControls.CheckBox chkLogout;
		protected LinkButton btnTransfer;

		public Logout()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{				

                btnTransfer.Text = GetPageResourceString("transfer");                

				chkLogout.Text = GetPageResourceString("LogoutWebInterface");
				this.chkGoInactive.Text = GetPageResourceString("StopTickets");
				this.chkRedistribute.Text = GetPageResourceString("Redistribute");
								  
				// Only the first request builds the summary; postbacks keep the label text and row
				// visibility from view state.
				if (!IsPostBack)
				{
					Agent currentAgent = UserHelper.CurrentAgent;
					currentAgent.Load(currentAgent.AgentID);
					TicketCount = 0;
                    TicketCount = ShowGroupTickets(currentAgent.AgentID);
					AgentStatus status = Agent.GetActiveStatus(currentAgent.AgentID);
					// The deactivate row appears only while the agent is active in at least one
					// group.
					trDeactivate.Visible = (status.ActiveCount > 0);
					trRedist.Visible = TicketCount > 0;
					// With neither row visible there is nothing to choose, so logout happens
					// without waiting for OK.
					if (!trRedist.Visible && !trDeactivate.Visible)
					{
						KillSessionAndRedirect(currentAgent.AgentID);
					}
				}
			}
			catch (Exception)
			{	
				// Any failure ends the session with agent id 0, so no agent logout is attempted.
				KillSessionAndRedirect();
			}
		}

		override protected void OnInit(EventArgs e)
		{
			DontAuthenticate = true;
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			this.chkGoInactive.CheckedChanged += new System.EventHandler(this.chkGoInactive_CheckedChanged);
			this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
			this.Title = "<font color=red>[BLANK RESOURCE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		
		/// <summary>
		/// Adds up each group's ticket count and writes one bullet line per group. For example,
		/// groups with 2 and 1 tickets give a total of 3, and the second line uses the singular
		/// word. It uses the same query flags as RedistributeTickets.
		/// </summary>
		protected int ShowGroupTickets(int agentId)
		{
			StringBuilder text = new StringBuilder();
			int total = 0;
			int count = 0;
			foreach (AgentGroup group in AgentGroup.GetByAgent(agentId))
			{
				total += (count = Ticket.GetByAgent(true, false, false, true, agentId, group.GroupID).Length);
				text.AppendFormat("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;•{0} ({1} {2})<br>", group.GroupName, count, count==1 ? GlobalString("@ticket") : GlobalString("@tickets"));
			}
			lblTickets.Text = text.ToString();
			return total;
		}

		protected int TicketCount
		{
			// A missing view state entry reads as 0.
			get { return (int)(ViewState["___TicketCount"] == null ? 0 : ViewState["___TicketCount"]); }
			set { ViewState["___TicketCount"] = value; }
		}

        public static void RedistributeTickets(Agent agent)
		{
            foreach (AgentGroup group in AgentGroup.GetByAgent(agent.AgentID))
                RedistributeTickets(agent, group);
		}

        /// <summary>
        /// Transfers each unpinned ticket within its group to agent 0 and reloads it to see who
        /// received it. The ticket is forwarded only when the new owner is a different, non-zero
        /// agent. Pinned tickets stay with the agent.
        /// </summary>
        public static void RedistributeTickets(Agent agent, AgentGroup group)
		{
			foreach (Ticket ticket in Ticket.GetByAgent(true, false, false, true, agent.AgentID, group.GroupID))
			{
				if (!ticket.IsPinned)
				{
					int oldAgentId = ticket.AgentID;
					// Transfer the ticket, and keep the sender the same, no replacement agent
					Ticket.TransferTicket(ticket.TicketNumber, 0, group.GroupID, "", Ticket.BoolOption.Leave, Ticket.BoolOption.Leave, true);
					// The new owner is read from a fresh copy, because the loop variable still
					// holds the pre-transfer state.
					Ticket t2 = Ticket.Get(ticket.TicketNumber);
					if (oldAgentId != t2.AgentID && t2.AgentID != 0)
						frmTransferTicket.ForwardIfNeeded(t2.AgentID, t2.GroupID, t2.TicketNumber);
				}
			}
		}

        private void ExecuteLogout(bool stopReceivingTickets, bool redistTix)
		{
			Agent currentAgent = UserHelper.CurrentAgent;

			if (currentAgent != null)
			{
				if (stopReceivingTickets)
					Agent.Logout_AllGroups(currentAgent.AgentID);
				if (redistTix)
					RedistributeTickets(currentAgent);

				Agent.Logout_Web(currentAgent.AgentID);
			}
			
			// Kill session
			KillSessionAndRedirect(currentAgent != null ? currentAgent.AgentID : 0);
		}

		void KillSessionAndRedirect()
		{
			KillSessionAndRedirect(0);
		}

		void KillSessionAndRedirect(int agentId)
		{
			// Expire the cookie
			System.Web.HttpContext.Current.Response.Cookies["smarterticketsettings"].Value = "empty";

			Session.Abandon();

			// A failed agent logout is swallowed so the redirect still happens.
			if (agentId != 0)
			{
				try
				{
					Agent.Logout_Web(agentId);
				}
				catch
				{}
			}

			// Redirect
			Response.Redirect("Default.aspx");
		}

		private void chkGoInactive_CheckedChanged(object sender, System.EventArgs e)
		{}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// The first checkbox stops the agent receiving tickets, and the second redistributes
			// their tickets.
			ExecuteLogout(chkGoInactive.Checked, chkRedistribute.Checked);
		}
	}
}
