<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.GetTickets" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<table>
		<tr id="EntryRow" runat="server">
			<td>
				<asp:Label id="EnterEmailAddressText" runat="server" />
				<asp:TextBox id="EmailAddress" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="ResultRow" runat="server">
			<td>
				<asp:Label id="EmailSentText" runat="server" />
			</td>
		</tr>
	</table>
	<SMWC:SkinTextImageButton id="GetTicketsButton" runat="server" ResourceIDPage="GetTicketsButton" />
	<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" NavigateURL="../Default.aspx" />
	<asp:TextBox id="txtUser" runat="server" Visible="False" />
	<asp:TextBox id="txtPass" runat="server" Visible="False" />
	<asp:CheckBox id="chkRememberMe" runat="server" Visible="False" />
	<asp:ImageButton id="btnEnterClick" runat="server" Visible="False" />
	<asp:LinkButton id="btnGo" runat="server" Visible="False" />
	<SMWC:SkinTextImageButton id="SearchButton" runat="server" Visible="False" />
	<asp:HyperLink id="HyperLink1" runat="server" Visible="False" />
</form>
