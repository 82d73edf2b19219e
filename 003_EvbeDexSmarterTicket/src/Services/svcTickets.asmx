<%@ WebService Language="c#" Class="EvbeDex.SmarterTicket.Services.svcTickets" %>
