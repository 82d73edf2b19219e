<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmDynamicText" %>
<form id="frmMain" runat="server">
	<asp:Literal id="ContentSpace" runat="server" />
</form>
