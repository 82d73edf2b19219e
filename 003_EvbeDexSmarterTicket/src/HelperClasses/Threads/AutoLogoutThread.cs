/*
 * Logs agents out of groups after they have been idle for each group's configured number of
 * minutes. DoWork runs on a background thread started by Start and repeats every Delay_sec
 * seconds. Work only happens once the database is at its maximum version and the license is
 * activated. For each agent, every active group relation whose idle limit has passed is logged
 * out. For that relation the agent's tickets can be handed back to the group, and an admin alert
 * can be mailed. If the agent has no active groups left afterwards, the agent is also logged out
 * of the web session.
 */
using System;
using System.Threading;
using EvbeDex.SmarterTicket.Data;
using System.Web.Mail;
namespace EvbeDex.SmarterTicket.HelperClasses.Threads
{
	/// <summary>
	/// This class automatically checks for auto logouts
	/// </summary>
	internal class AutoLogoutThread
	{
	    /// <summary>
	    /// Set by Start; it runs DoWork as a background thread so it does not keep the process
	    /// alive.
	    /// </summary>
	    public Thread WorkerThread;
	    /// <summary>
	    /// Seconds between passes; the constructor replaces the default of 60.
	    /// </summary>
	    public int Delay_sec = 60;

		public AutoLogoutThread(int delay_sec)
		{
			Delay_sec = delay_sec;
		}

        /// <summary>
        /// Main work of this thread
        /// </summary>
        void DoWork()
        {
            // Exceptions inside a pass are reported, and the loop carries on after the sleep, so
            // the thread never exits on its own.
            while (true)
            {
                try
                {
                    // If database setup is done
                    if (DatabaseManager.CurrentDatabaseVersion == DatabaseManager.MaxDatabaseVersion && 
						Licensing.IsLicenseActivated)
                    {
                        Agent[] agents = Agent.GetAll(false);
                        foreach (Agent agent in agents)
                        {
                            // Set when at least one group logout happens for this agent; it
                            // decides whether the web session is checked below.
                            bool logout = false;
                            GroupAgentRelation[] rels = GroupAgentRelation.GetByAgent(agent.AgentID);

                            foreach (GroupAgentRelation rel in rels)
                            {
                                // Whole minutes only: a LastActive of 10:00 and a time of 10:45:50
                                // give 45.
                                int idleMinutes = (int)DateTime.Now.Subtract(agent.LastActive).TotalMinutes;

                                // Perform a check and see if they should be automatically signed out
                                if (rel.IsActive && 
									idleMinutes > rel.IdleLogoffMinutes &&
                                    rel.IdleLogoffMinutes > 0)
                                {
                                    logout = true;

                                    // Logout the user from this group
                                    Agent.Logout_Group(agent.AgentID, rel.GroupID);

                                    // See if should re-distribute tickets
                                    if (rel.IdleShouldHandoff)
                                    {
                                        AgentGroup group = AgentGroup.Get(rel.GroupID);
                                        // Hand-off runs only for the group being logged out of,
                                        // not for the agent's other groups.
                                        Logout.RedistributeTickets(agent, group);
                                    }

                                    // Send an email to the admin notifying them
                                    if (rel.IdleShouldAlertAdmin)
                                    {
                                        string fromAddress = Global.Settings.DB_Alert_FromAddress;
                                        string toAddress = Global.Settings.DB_Alert_FromAddress;
                                        // The alert is built and sent separately for each group
                                        // that times out, so several groups give several emails.
                                        string subject = string.Format("Auto-logout completed for agent {0}", agent.FormattedNameRealFirst);
                                        string copyAdr = "";
                                        string bcc = "";
                                        string body = string.Format("The agent {0} ({1}) has been idle in the group {2} for over {3} minutes and has been automatically logged out.  {4}",
                                            agent.RealName,
                                            agent.UserName,
                                            AgentGroup.Get(rel.GroupID).GroupName,
                                            rel.IdleLogoffMinutes,
                                            rel.IdleShouldHandoff ? "The non-pinned tickets assigned to this agent have been handed off back to the group." : "");

                                        // Sent as plain text with empty CC and BCC.
                                        MailHelper.SendWithSettings(fromAddress,
                                            toAddress,
                                            subject,
                                            copyAdr,
                                            bcc,
                                            body,
                                            MailFormat.Text);
                                    }
                                }
                            }

                            // If logged out of at least one group, 
                            // see if there are other groups they are logged in as active to
                            if (logout)
                            {
                                bool stillActiveInAnyGroup = false;
                                // The relations are read again instead of reusing rels, so this
                                // check sees the state after the group logouts above.
                                foreach (GroupAgentRelation rel in GroupAgentRelation.GetByAgent(agent.AgentID))
                                {
                                    if (rel.IsActive)
                                        stillActiveInAnyGroup = true;
                                }

                                // If not stillActive in any group
                                if (!stillActiveInAnyGroup)
                                {
                                    // Make sure is fully logged out (set last seen to blank for agents to stop updating)
                                    Agent.Logout_Web(agent.AgentID);
                                }
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                { }
                catch (Exception ex)
                { ProblemHandler.ReportProblem(ex, "General failure in auto-logout thread"); }

                // Sleep
                Thread.Sleep(Delay_sec * 1000);
            }
        }

        public void Start()
        {
            // Start does not check for an existing WorkerThread, so calling it twice runs two
            // loops.
            WorkerThread = new Thread(new ThreadStart(DoWork));
			WorkerThread.Name = "AutoLogoutThread";
			WorkerThread.IsBackground = true;
            WorkerThread.Start();
        }
	}
}
