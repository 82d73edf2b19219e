<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmManageLogs" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<asp:Label id="lblAltMenu" runat="server" />
	<SMWC:SkinTextImageButton id="RefreshImageButton" runat="server" ResourceIDPage="RefreshImageButton" />
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:DataGrid id="dgMain" runat="server" AutoGenerateColumns="False">
		<Columns>
			<asp:BoundColumn DataField="Filename" />
			<asp:BoundColumn DataField="Date" />
			<asp:BoundColumn DataField="Size" />
			<asp:HyperLinkColumn DataNavigateUrlField="Filename" DataNavigateUrlFormatString="frmManageLogsRead.aspx?filename={0}" Target="_blank" />
			<asp:HyperLinkColumn DataNavigateUrlField="Filename" DataNavigateUrlFormatString="frmManageLogsRead.aspx?filename={0}&amp;last10=true" Target="_blank" />
			<asp:HyperLinkColumn DataNavigateUrlField="Filename" DataNavigateUrlFormatString="frmManageLogs.aspx?delfile={0}" />
		</Columns>
	</asp:DataGrid>
</form>
