<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Logout" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<table>
		<tr id="trDeactivate" runat="server">
			<td>
				<asp:CheckBox id="chkGoInactive" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="trRedist" runat="server">
			<td>
				<asp:CheckBox id="chkRedistribute" runat="server" />
				<asp:Label id="lblTickets" runat="server" />
				<asp:LinkButton id="btnTransfer" runat="server" />
			</td>
		</tr>
	</table>
	<asp:Label id="LogoutWebLabel" runat="server" />
	<asp:CheckBox id="chkLogout" runat="server" />
	<SMWC:SkinTextImageButton id="OKButton" runat="server" ResourceIDPage="OKButton" />
</form>
