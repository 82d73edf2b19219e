<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmDepartment" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<EW:AutoLabel id="DepartmentSettingsLabel" runat="server" />
	<EW:AutoLabel id="DepartmentNameLabel" runat="server" />
	<asp:TextBox id="txtDepartmentName" runat="server" />
	<table>
		<tr id="trFrontLine" runat="server">
			<td>
				<EW:AutoLabel id="FrontLineGroupLabel" runat="server" />
				<asp:DropDownList id="lstFrontLineGroup" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="trFrontLineNew" runat="server">
			<td>
				<EW:AutoLabel id="FrontLineGroupNameLabel" runat="server" />
				<asp:TextBox id="NewFrontLineGroup" runat="server" />
				<EW:AutoLabel id="FrontLineGroupNameExLabel" runat="server" />
			</td>
		</tr>
	</table>
	<EW:AutoLabel id="WebTicketsLabel" runat="server" />
	<EW:AutoCheckbox id="chkVisibleInCustDropDown" runat="server" />
	<EW:AutoLabel id="EmailSettingsLabel" runat="server" />
	<EW:AutoLabel id="PopImportingLabel" runat="server" />
	<EW:AutoCheckbox id="chkImportPop" runat="server" />
	<table>
		<tr id="PopAllowNewTicketsRow" runat="server">
			<td>
				<EW:AutoLabel id="PopAllowNewTickets" runat="server" />
				<EW:AutoCheckbox id="chkAllowNewPopTickets" runat="server" />
			</td>
		</tr>
	</table>
	<EW:AutoLabel id="EmailAddressLabel" runat="server" />
	<asp:TextBox id="txtEmailAddress" runat="server" />
	<EW:AutoLabel id="EmailAddressExLabel" runat="server" />
	<EW:AutoLabel id="EmailAddressFriendlyName" runat="server" />
	<asp:TextBox id="txtEmailAddressFriendlyName" runat="server" />
	<EW:AutoLabel id="POPSMTPServerLabel" runat="server" />
	<EW:AutoLabel id="POPServerLabel" runat="server" />
	<asp:TextBox id="txtPOPServer" runat="server" />
	<EW:AutoLabel id="POPServerExLabel" runat="server" />
	<EW:AutoLabel id="SMTPServerLabel" runat="server" />
	<asp:TextBox id="txtSMTPServer" runat="server" />
	<EW:AutoLabel id="SMTPServerExLabel" runat="server" />
	<EW:AutoLabel id="EmailUsernameLabel" runat="server" />
	<asp:TextBox id="txtEmailUsername" runat="server" />
	<EW:AutoLabel id="EmailPasswordLabel" runat="server" />
	<asp:TextBox id="txtEmailPassword" runat="server" />
	<EW:AutoLabel id="SMTPAuthenticationLabel" runat="server" />
	<EW:AutoCheckbox id="chkSmtpAuth" runat="server" />
	<SMWC:SkinTextImageButton id="TestPOPButton" runat="server" ResourceIDPage="TestPOPButton" />
	<EW:AutoLabel id="AutoResponderLabel" runat="server" />
	<EW:AutoLabel id="AutoResponderLabel2" runat="server" />
	<EW:AutoCheckbox id="EnableAutoResponder" runat="server" />
	<EW:AutoLabel id="ResponseTimeWindowLabel" runat="server" />
	<asp:TextBox id="txtAutoRespTime" runat="server" />
	<EW:AutoLabel id="ResponseTimeHoursLabel" runat="server" />
	<EW:AutoLabel id="AutoResponderMessageLabel" runat="server" />
	<FTB:FreeTextBox id="txtAutoResponse" runat="server" />
	<asp:TextBox id="txtAutoResponsePlain" runat="server" TextMode="MultiLine" />
	<SMWC:SkinImage id="SkinImage1" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
	<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
	<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinTextImageButton id="CancelButton" runat="server" ResourceIDPage="CancelButton" NavigateURL="frmDepartments.aspx" />
	<SMWC:IconBarSeparator id="Iconbarseparator2" runat="server" />
</form>
