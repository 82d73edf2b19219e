<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmArchivedHistory" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<form id="frmMain" runat="server">
	<asp:Label id="TicketHistoryLabel" runat="server" />
	<EW:HoverGrid id="dgMain" runat="server" AutoGenerateColumns="False">
		<Columns>
			<asp:BoundColumn DataField="entryDate" DataFormatString="{0:d}" />
			<asp:BoundColumn DataField="entryDate" DataFormatString="{0:t}" />
			<asp:BoundColumn DataField="entryCategory" />
			<asp:BoundColumn DataField="entryText" />
		</Columns>
	</EW:HoverGrid>
</form>
