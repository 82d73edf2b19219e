<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.LoginsByAgent" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="uc" TagName="LoginChart" Src="Charts/LoginChart.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportSettingsControl" Src="Controls/ReportSettings.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="titleControl" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<uc:ReportSettingsControl id="ReportSettingsControl1" runat="server" />
	<table id="ResultsTable" runat="server">
		<tr><td>
			<uc:LoginChart id="LoginChart1" runat="server" />
		</td></tr>
	</table>
</form>
