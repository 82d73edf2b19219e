<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.Charts.LoginChart" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<asp:Image id="ChartImage1" runat="server" />
<EW:HoverGrid id="HoverGrid1" runat="server" AutoGenerateColumns="False">
	<Columns>
		<asp:BoundColumn DataField="AgentName" />
		<asp:BoundColumn DataField="GroupName" />
		<asp:BoundColumn DataField="HoursActiveFormatted" />
		<asp:BoundColumn DataField="HoursLoggedInFormatted" />
	</Columns>
</EW:HoverGrid>
