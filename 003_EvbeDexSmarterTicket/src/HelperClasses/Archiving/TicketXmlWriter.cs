/*
 * Builds agent-ID-to-user-name and group-ID-to-group-name lookup tables once, then serializes
 * tickets and replies to XML strings using them. For a ticket it first gathers the note,
 * resolution and log, and a failure fetching the note or the resolution leaves that value null
 * instead of stopping the serialization.
 */
using System.Collections;

using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
    internal partial class TicketXmlWriter
    {
        private Hashtable _agentMap;
        private Hashtable _groupMap;
        
        public TicketXmlWriter(Agent[] agents, AgentGroup[] groups)
        {
            // Hashtable.Add throws ArgumentException if two agents share an AgentID, and likewise
            // for group IDs below.
            _agentMap = new Hashtable();
            foreach (Agent a in agents)
                _agentMap.Add(a.AgentID, a.UserName);
            _groupMap = new Hashtable();
            foreach (AgentGroup ag in groups)
                _groupMap.Add(ag.GroupID, ag.GroupName);
        }

        public string TicketToXml(Ticket ticket)
        {
            string note = null;
            // Any exception, including a NullReferenceException when Get yields null, leaves note
            // null.
            try { note = TicketNote.Get(ticket.TicketNumber).NoteText; }
            catch { /* just catch */ }
            string resolution = null;
            try { resolution = TicketResolution.Get(ticket.TicketNumber).ResolutionText; }
            catch { /* just catch */ }
            return TicketToXml(ticket, TicketLog.GetByTicket(ticket.TicketNumber), note, resolution, _agentMap, _groupMap);
        }
        
        public string ReplyToXml(Reply reply, AttachmentProcessStatus[] aps)
        {
            return ConvertReplyToXml(reply, aps, _agentMap);
        }

        /// <summary>
        /// Returns an empty string for an unknown ID; the int key is boxed and matches the stored
        /// keys by value.
        /// </summary>
        private string GetValue(Hashtable map, int key)
        {
            if (!map.ContainsKey(key))
                return string.Empty;
            return map[key] as string;
        }
    }
}
