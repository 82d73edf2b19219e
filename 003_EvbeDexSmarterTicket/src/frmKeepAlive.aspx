<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmKeepAlive" %>
<html>
<head><meta http-equiv="refresh" content="<%=KeepAliveLength%>"></head>
<body><%=Content%></body>
</html>
