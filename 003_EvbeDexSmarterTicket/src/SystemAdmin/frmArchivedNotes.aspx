<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmArchivedNotes" %>
<form id="frmMain" runat="server">
	<asp:TextBox id="NotesBox" runat="server" TextMode="MultiLine" />
	<asp:Label id="TicketNotesLabel" runat="server" />
</form>
