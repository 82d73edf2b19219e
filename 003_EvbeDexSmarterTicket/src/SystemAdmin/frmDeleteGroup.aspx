<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmDeleteGroup" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<asp:Label id="MessageBox" runat="server" />
	<table>
		<tr id="trGroups" runat="server" Visible="False">
			<td>
				<asp:Label id="lblQueueCount" runat="server" />
				<asp:DropDownList id="lstGroups" runat="server" />
			</td>
		</tr>
	</table>
	<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" />
</form>
