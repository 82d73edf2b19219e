<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.ActiveAgentsReport" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<SMWC:SkinTextImageButton id="RefreshButton" runat="server" ResourceIDPage="RefreshButton" />
	<asp:LinkButton id="btnRefresh" runat="server" />
	<EW:HoverGrid id="HoverGrid1" runat="server" AutoGenerateColumns="False">
		<Columns>
			<asp:BoundColumn DataField="Name" />
			<asp:BoundColumn DataField="OpenTickets" />
			<asp:BoundColumn DataField="ActiveTime" />
			<asp:BoundColumn DataField="IdleTime" />
		</Columns>
	</EW:HoverGrid>
</form>
