/*
 * Sends email alerts when a ticket arrives, either to an agent's alert address or to a group's
 * alert address, and records each sent alert as a TicketLog entry in the "alert" category. The
 * mail server, sender and SMTP credentials are held in public fields set by the constructors.
 * Every send passes them to QuickMail.SendWithAbderaware.
 */
using System;
using System.Web.Mail;
using Microsoft.ApplicationBlocks.Data;
using EvbeDex.SmarterTicket.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using EvbeDex.Common.MAIL;

namespace EvbeDex.SmarterTicket.Data
{
    public class Alert
    {
        public string MailServer;
        public string FromAddress;
        public string AuthenticationUsername;
        public string AuthenticationPassword;
        /// <summary>
        /// Credentials default to empty strings here; the send call receives these fields either
        /// way.
        /// </summary>
        public Alert(string mailServer, string fromAddress)
        {
            this.MailServer = mailServer;
            this.FromAddress = fromAddress;
            this.AuthenticationUsername = "";
            this.AuthenticationPassword = "";
        }
        public Alert(string mailServer, string fromAddress, string authUsername, string authPassword)
        {
            this.MailServer = mailServer;
            this.FromAddress = fromAddress;
            this.AuthenticationUsername = authUsername;
            this.AuthenticationPassword = authPassword;
        }
        /// <summary>
        /// The agent branch runs when both agent and group carry nonzero IDs; the group branch runs
        /// only when the agent is null or has ID 0. An agent with a valid ID but no valid group
        /// matches neither branch, and nothing is sent.
        /// </summary>
        public void SendAlertIfNeeded(Agent agent, AgentGroup grp, bool shouldAlert, string ticketNumber)
        {
            // This check runs before shouldAlert is consulted, so missing settings are logged
            // against the ticket even when no alert was wanted.
            if (MailServer.Length == 0 || FromAddress.Length == 0)
            {
                TicketLog.AddEntry(ticketNumber, "alert", "Failed to send alert (missing smtp server or from address in Email Settings)");
                return;
            }

            if (agent != null && agent.AgentID != 0 &&
                grp != null && grp.GroupID != 0)
            {
                GroupAgentRelation gar = GroupAgentRelation.Get(agent.AgentID, grp.GroupID);
                // The agent is alerted only when active in this group, not WebActive, and holding
                // an alert address. Otherwise nothing is sent or logged.
                if (gar.IsActive && !agent.WebActive && agent.AlertAddress.Length > 0)
                {
                    if (shouldAlert)
                    {
                        QuickMail.SendWithAbderaware(
                            MailServer,
                            agent.AlertAddress,
                            FromAddress,
                            string.Format("Ticket received for '{0}'", agent.UserName),
                            null, null,
                            string.Format("The agent '{0}' has just received a ticket [{1}].", agent.UserName, ticketNumber),
                            MailFormat.Text,
                            this.AuthenticationUsername,
                            this.AuthenticationPassword
                            );

                        // The log entry is written only after the send call returns, so an
                        // exception from the send leaves no entry.
                        TicketLog tlEvent = new TicketLog();
                        tlEvent.TicketNumber = ticketNumber;
                        tlEvent.DateTime = DateTime.Now;
                        tlEvent.Category = "alert";
                        tlEvent.Description = "sent an agent ticket alert to " + agent.AlertAddress;
                        tlEvent.Save();
                    }
                }
            }
            else if (agent == null || agent.AgentID == 0)
            {
                // Group queue alerts go out only when the group's AlertOption is WhenInactive.
                // GroupAlertAddress is passed as it is, with no length check, unlike the agent
                // address.
                if (grp != null && grp.GroupID != 0 &&
                    grp.AlertOption == GroupAlertOptions.WhenInactive)
                {
                    if (shouldAlert)
                    {
                        QuickMail.SendWithAbderaware(
                            MailServer,
                            grp.GroupAlertAddress,
                            FromAddress,
                            string.Format("Queue alert for the '{0}' group", grp.GroupName),
                            null, null,
                            string.Format("The queue for the '{0}' group has just received a ticket [{1}].", grp.GroupName, ticketNumber),
                            MailFormat.Text,
                            this.AuthenticationUsername,
                            this.AuthenticationPassword
                            );

                        TicketLog tlEvent = new TicketLog();
                        tlEvent.TicketNumber = ticketNumber;
                        tlEvent.DateTime = DateTime.Now;
                        tlEvent.Category = "alert";
                        tlEvent.Description = "sent a group queue alert to " + grp.GroupAlertAddress;
                        tlEvent.Save();
                    }
                }
            }
        }

    }
}
