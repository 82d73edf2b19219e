<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmDeleteAgent" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<asp:Label id="MessageBox" runat="server" />
	<table>
		<tr id="trAgents" runat="server" Visible="False">
			<td>
				<asp:DropDownList id="lstAgents" runat="server" />
			</td>
		</tr>
	</table>
	<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" NavigateURL="frmAgents.aspx" />
	<asp:LinkButton id="btnSave" runat="server" />
</form>
