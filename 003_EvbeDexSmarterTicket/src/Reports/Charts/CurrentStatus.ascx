<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.Charts.CurrentStatus" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<asp:Label id="DescriptionText" runat="server" />
<asp:Image id="ChartImage1" runat="server" />
<EW:HoverGrid id="HoverGrid1" runat="server" AutoGenerateColumns="False" ShowFooter="True">
	<Columns>
		<asp:BoundColumn DataField="AgentName" />
		<asp:BoundColumn DataField="AgentStatus" />
		<asp:BoundColumn DataField="OpenTicketsFormatted" />
		<asp:BoundColumn DataField="PendingTicketsFormatted" />
		<asp:BoundColumn DataField="QueueTicketsFormatted" />
	</Columns>
</EW:HoverGrid>
