<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmTransferTicket" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<table><tr>
		<td id="tdTicketNumber" runat="server">
			<EW:AutoLabel id="TicketNumbersLabel" runat="server" />
			<asp:Label id="lblTicketNumber" runat="server" />
		</td>
	</tr></table>
	<table>
		<tr id="multitransferRow" runat="server">
			<td>
				<asp:Label id="lblTicketNumbers" runat="server" />
			</td>
		</tr>
	</table>
	<EW:AutoLabel id="TicketStatusLabel" runat="server" />
	<asp:DropDownList id="lstStatus" runat="server" />
	<EW:AutoLabel id="TransferToLabel" runat="server" />
	<asp:DropDownList id="TransferToList" runat="server" />
	<SMWC:SkinTextImageButton id="ShowAgentListButton" runat="server" ResourceIDPage="ShowAgentListButton" />
	<SMWC:SkinTextImageButton id="HideAgentListButton" runat="server" ResourceIDPage="HideAgentListButton" />
	<asp:DropDownList id="TransferToAgentList" runat="server" />
	<EW:AutoLabel id="TransferNoteLabel" runat="server" />
	<asp:TextBox id="txtNote" runat="server" TextMode="MultiLine" />
	<SMWC:SkinTextImageButton id="TransferButton" runat="server" ResourceIDPage="TransferButton" />
	<SMWC:SkinTextImageButton id="TransferToAgentButton" runat="server" ResourceIDPage="TransferToAgentButton" />
</form>
