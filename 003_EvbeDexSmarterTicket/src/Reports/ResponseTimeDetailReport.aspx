<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.ResponseTimeDetailReport" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="uc" TagName="ReportSettingsControl" Src="Controls/ReportSettings.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="titleControl" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<uc:ReportSettingsControl id="ReportSettingsControl1" runat="server" />
	<table id="ResultsTable" runat="server">
		<tr><td>
			<EW:HoverGrid id="HoverGrid1" runat="server" AutoGenerateColumns="False">
				<Columns>
					<asp:BoundColumn DataField="MinutesOpenFormatted" />
					<asp:BoundColumn DataField="TicketNumber" />
					<asp:BoundColumn DataField="status" />
					<asp:BoundColumn DataField="LastUserFullName" />
				</Columns>
			</EW:HoverGrid>
		</td></tr>
	</table>
</form>
