<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.EvreRa.SystemAdmin.frmEmailSettings" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<table>
		<tr id="SettingsRow" runat="server">
			<td>
				<EW:AutoLabel id="ErrorReportingLabel" runat="server" />
				<asp:DropDownList id="EmailErrorReporting" runat="server" />
				<EW:AutoLabel id="AdminEmailAccountLabel" runat="server" />
				<EW:AutoLabel id="AdminNoteLabel" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" Auto="true" />
				<asp:TextBox id="AdminSmtpServer" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" Auto="true" />
				<asp:TextBox id="AdminEmailAddress" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" Auto="true" />
				<EW:AutoCheckbox id="AdminUseAuth" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" Auto="true" />
				<asp:TextBox id="AdminUsername" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" Auto="true" />
				<asp:TextBox id="AdminPassword" runat="server" />
				<EW:AutoLabel id="AlertsEmailLabel" runat="server" />
				<EW:AutoLabel id="AlertsNoteLabel" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel5" runat="server" Auto="true" />
				<asp:TextBox id="AlertSMTPServer" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" Auto="true" />
				<asp:TextBox id="AlertFromAddress" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" Auto="true" />
				<asp:TextBox id="AlertFromName" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel9" runat="server" Auto="true" />
				<EW:AutoCheckbox id="AlertUseAuth" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel10" runat="server" Auto="true" />
				<asp:TextBox id="AlertUsername" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel11" runat="server" Auto="true" />
				<asp:TextBox id="AlertPassword" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="SettingsButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
			</td>
		</tr>
	</table>
</form>
