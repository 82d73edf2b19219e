<%@ Application Inherits="EvbeDex.SmarterTicket.Global" Language="C#" %>
