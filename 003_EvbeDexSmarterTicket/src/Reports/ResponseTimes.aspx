<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.ResponseTimes" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="uc" TagName="ReportSettingsControl" Src="Controls/ReportSettings.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="titleControl" runat="server" />
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<uc:ReportSettingsControl id="ReportSettingsControl1" runat="server" />
	<table id="ResultsTable" runat="server">
		<tr id="chartrow" runat="server" visible="false">
			<td>
				<asp:Image id="ChartImage1" runat="server" />
			</td>
		</tr>
		<tr><td>
			<table id="ResultsGridTable" runat="server">
				<tr><td>
					<EW:HoverGrid id="HoverGrid1" runat="server" />
				</td></tr>
			</table>
		</td></tr>
	</table>
	<asp:CheckBox id="chkClosedTix" runat="server" />
	<asp:CheckBox id="chkWaitingOnCustomer" runat="server" />
	<asp:DropDownList id="lstGroups" runat="server" />
	<asp:LinkButton id="btnGo" runat="server" />
</form>
