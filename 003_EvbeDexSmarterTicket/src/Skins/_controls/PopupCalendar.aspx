<%@ Page Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.PopupCalendar" %>
<form id="frmMain" runat="server">
	<asp:Table id="Table3" runat="server">
		<asp:TableRow>
			<asp:TableCell><asp:Label id="lblPrevMonth" runat="server" /></asp:TableCell>
			<asp:TableCell><asp:Label id="Label1" runat="server" /></asp:TableCell>
			<asp:TableCell><asp:Label id="lblNextMonth" runat="server" /></asp:TableCell>
		</asp:TableRow>
	</asp:Table>
	<asp:Table id="Table2" runat="server">
		<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
		<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
		<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
		<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
		<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
		<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
		<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
	</asp:Table>
	<asp:Label id="Label2" runat="server" />
</form>
