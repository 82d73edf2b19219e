<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmArchivedResolution" %>
<form id="frmMain" runat="server">
	<asp:TextBox id="NotesBox" runat="server" TextMode="MultiLine" />
	<table id="Table1" runat="server">
	</table>
	<asp:Label id="TicketResolutionLabel" runat="server" />
</form>
