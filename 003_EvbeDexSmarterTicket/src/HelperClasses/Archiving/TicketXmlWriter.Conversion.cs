using System;
using System.Collections;
using System.Xml;

using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
    internal partial class TicketXmlWriter
    {
        /// <summary>
        /// Writes the ticket file read back by the archive pages: a Ticket element whose
        /// attributes carry the ticket fields, agent and group names, note and resolution, and a
        /// History element with one Log per ticket log entry. No XML declaration is written, so
        /// the text can be stored in any encoding.
        /// </summary>
        private string TicketToXml(Ticket ticket, TicketLog[] logs, string note, string resolution, Hashtable agentMap, Hashtable groupMap)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement t = doc.CreateElement("Ticket");
            doc.AppendChild(t);
            t.SetAttribute("Number", ticket.TicketNumber);
            t.SetAttribute("Subject", ticket.Subject);
            t.SetAttribute("FromAddress", ticket.FromAddress);
            t.SetAttribute("OpenDate", FormatDate(ticket.OpenDate));
            t.SetAttribute("IsOpen", ticket.IsOpen.ToString());
            t.SetAttribute("Group", GetValue(groupMap, ticket.GroupID));
            t.SetAttribute("Agent", GetValue(agentMap, ticket.AgentID));
            t.SetAttribute("OriginalGroup", GetValue(groupMap, ticket.OriginalGroupID));
            t.SetAttribute("OriginalAgent", GetValue(agentMap, ticket.OriginalAgentID));
            t.SetAttribute("DeletedDate", FormatDate(ticket.DeletedDate));
            t.SetAttribute("DeletedAgent", GetValue(agentMap, ticket.DeletedAgentID));
            t.SetAttribute("PriorityLevel", ticket.PriorityLevel.ToString());
            t.SetAttribute("Note", note == null ? string.Empty : note);
            t.SetAttribute("Resolution", resolution == null ? string.Empty : resolution);

            XmlElement history = doc.CreateElement("History");
            t.AppendChild(history);
            foreach (TicketLog log in logs)
            {
                XmlElement l = doc.CreateElement("Log");
                history.AppendChild(l);
                l.SetAttribute("DateTime", FormatDate(log.DateTime));
                l.SetAttribute("Category", log.Category);
                l.SetAttribute("Description", log.Description);
                l.SetAttribute("Transfer_Note", log.Transfer_Note);
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Writes a Reply element with the reply's header fields, a Body element holding the text
        /// and HTML parts, and one Attachment per archived attachment telling whether it went
        /// into the archive.
        /// </summary>
        private string ConvertReplyToXml(Reply reply, AttachmentProcessStatus[] aps, Hashtable agentMap)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement r = doc.CreateElement("Reply");
            doc.AppendChild(r);
            r.SetAttribute("Ticket", reply.TicketNumber);
            r.SetAttribute("Time", FormatDate(reply.ReceiveTime));
            r.SetAttribute("ReceiveTime", FormatDate(reply.ReceiveTime));
            r.SetAttribute("IsFromCustomer", reply.FromCustomer.ToString());
            r.SetAttribute("ToCustomer", reply.ToCustomer.ToString());
            r.SetAttribute("FromAddress", reply.FromAddress);
            r.SetAttribute("ToAddress", reply.ToAddress);
            r.SetAttribute("Subject", reply.Subject);
            r.SetAttribute("Agent", GetValue(agentMap, reply.AgentID));

            XmlElement body = doc.CreateElement("Body");
            r.AppendChild(body);
            body.SetAttribute("Text", reply.BodyText);
            body.SetAttribute("Html", reply.BodyHtml);

            XmlElement attachments = doc.CreateElement("Attachments");
            r.AppendChild(attachments);
            foreach (AttachmentProcessStatus a in aps)
            {
                XmlElement att = doc.CreateElement("Attachment");
                attachments.AppendChild(att);
                att.SetAttribute("Filename", a.Filename);
                att.SetAttribute("Included", a.Succeeded.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
                att.SetAttribute("Details", a.Details == null ? string.Empty : a.Details);
            }
            return doc.OuterXml;
        }

        // Dates use the archive's long format; an unset date is written empty.
        private static string FormatDate(DateTime date)
        {
            if (date == DateTime.MinValue)
                return string.Empty;
            return date.ToString(Constants.DATETIME_FORMAT_LONG, System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
    }
}
