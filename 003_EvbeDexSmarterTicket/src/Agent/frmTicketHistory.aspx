<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmTicketHistory" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" />
	<table id="Table1" runat="server">
	</table>
	<EW:HoverGrid id="dgMain" runat="server" AutoGenerateColumns="False">
		<Columns>
			<asp:BoundColumn DataField="entryDate" DataFormatString="{0:d}" />
			<asp:BoundColumn DataField="entryDate" DataFormatString="{0:t}" />
			<asp:BoundColumn DataField="entryCategory" />
			<asp:BoundColumn DataField="entryText" />
		</Columns>
	</EW:HoverGrid>
</form>
