using System;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket
{
    public partial class frmTicketReply
    {
        /// <summary>
        /// Prepares a reply to TicketNumber: sent from the ticket's department when the agent
        /// may send from it (the choice is then fixed), to the ticket's sender, under the
        /// ticket's subject tagged with its number, with the agent's signature in the body.
        /// </summary>
        private void LoadTicket()
        {
            Ticket ticket = Ticket.Get(this.TicketNumber);
            Department dept = Department.GetByTicket(this.TicketNumber);
            if (dept != null && lstFrom.Items.FindByValue(DepartmentInfo.FromDepartment(dept).ToString()) != null)
            {
                lstFrom.SelectedValue = DepartmentInfo.FromDepartment(dept).ToString();
                ShowFrom = false;
            }

            txtTo.Text = ticket.FromAddress;
            string subject = ticket.DecodedSubject;
            if (subject.IndexOf("[" + this.TicketNumber + "]") == -1)
                subject = string.Format("[{0}] {1}", this.TicketNumber, subject);
            txtSubject.Text = subject;

            Agent agent = Agent.Get(UserHelper.CurrentAgent.AgentID);
            if (Global.Settings.UseNiceBox)
                txtBody.Text = "<br><br>" + (agent.SignatureIsHtml ? agent.Signature : agent.Signature.Replace("\r\n", "<br>"));
            else
                txtBodyPlain.Text = "\r\n\r\n" + (agent.SignatureIsHtml ? HtmlConverter.HtmlToPlainText(agent.Signature) : agent.Signature);

            LoadQuickLinks(ticket);
        }
    }
}
