<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmSpellChecker" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<html>
<head><title><%=TheTitle%></title></head>
<body>
<form id="frmMain" runat="server">
	<RS:RapidSpellWeb id="rapidSpellWeb" runat="server" />
</form>
</body>
</html>
