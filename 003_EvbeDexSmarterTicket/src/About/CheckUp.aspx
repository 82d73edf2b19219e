<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.About.CheckUp" %>
<html>
<head><title></title></head>
<body>
<form id="frmMain" runat="server">
	<asp:Label id="Results" runat="server" />
</form>
</body>
</html>
