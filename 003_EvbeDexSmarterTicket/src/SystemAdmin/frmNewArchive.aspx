<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmNewArchive" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
	<asp:TextBox id="NewFrontLineGroup" runat="server" />
	<EW:AutoCheckbox id="chkImportPop" runat="server" />
	<asp:TextBox id="txtEmailAddress" runat="server" />
	<asp:TextBox id="txtEmailUsername" runat="server" />
	<asp:TextBox id="txtEmailPassword" runat="server" />
	<EW:AutoCheckbox id="chkSmtpAuth" runat="server" />
	<EW:AutoCheckbox id="EnableAutoResponder" runat="server" />
	<asp:TextBox id="txtAutoRespTime" runat="server" />
	<FTB:FreeTextBox id="txtAutoResponse" runat="server" />
	<asp:TextBox id="txtAutoResponsePlain" runat="server" TextMode="MultiLine" />
	<table>
		<tr id="trFrontLine" runat="server">
		</tr>
	</table>
	<SMWC:SkinTextImageButton id="CancelButton" runat="server" ResourceIDPage="CancelButton" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinImage id="SkinImage1" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
	<SMWC:IconBarSeparator id="Iconbarseparator2" runat="server" />
	<SMWC:SkinTextImageButton id="TestPOPButton" runat="server" ResourceIDPage="TestPOPButton" />
	<EW:AutoLabel id="DepartmentSettingsLabel" runat="server" />
	<EW:AutoLabel id="FrontLineGroupNameLabel" runat="server" />
	<EW:AutoLabel id="FrontLineGroupNameExLabel" runat="server" />
	<EW:AutoLabel id="EmailSettingsLabel" runat="server" />
	<EW:AutoLabel id="PopImportingLabel" runat="server" />
	<EW:AutoLabel id="EmailAddressLabel" runat="server" />
	<EW:AutoLabel id="EmailAddressExLabel" runat="server" />
	<EW:AutoLabel id="POPSMTPServerLabel" runat="server" />
	<EW:AutoLabel id="POPServerExLabel" runat="server" />
	<EW:AutoLabel id="EmailUsernameLabel" runat="server" />
	<EW:AutoLabel id="EmailPasswordLabel" runat="server" />
	<EW:AutoLabel id="SMTPAuthenticationLabel" runat="server" />
	<EW:AutoLabel id="AutoResponderLabel" runat="server" />
	<EW:AutoLabel id="AutoResponderLabel2" runat="server" />
	<EW:AutoLabel id="ResponseTimeWindowLabel" runat="server" />
	<EW:AutoLabel id="ResponseTimeHoursLabel" runat="server" />
	<EW:AutoLabel id="AutoResponderMessageLabel" runat="server" />
	<EW:AutoLabel id="POPServerLabel" runat="server" />
	<asp:TextBox id="txtPOPServer" runat="server" />
	<EW:AutoLabel id="SMTPServerLabel" runat="server" />
	<asp:TextBox id="txtSMTPServer" runat="server" />
	<EW:AutoLabel id="SMTPServerExLabel" runat="server" />
	<EW:AutoLabel id="EmailAddressFriendlyName" runat="server" />
	<asp:TextBox id="txtEmailAddressFriendlyName" runat="server" />
	<table>
		<tr id="trFrontLineNew" runat="server">
		</tr>
	</table>
	<asp:Label id="lblAutoRespondInstructions" runat="server" />
	<asp:Panel id="pnlPageForm" runat="server">
		<asp:Panel id="NewArchivePanel" runat="server">
			<EW:AutoLabel id="NewArchiveProperties" runat="server" />
			<EW:AutoLabel id="NewArchiveNameLabel" runat="server" />
			<asp:TextBox id="txtNewArchiveName" runat="server" />
			<EW:AutoLabel id="ArchiveDefaultNameWarningLabel" runat="server" />
			<EW:AutoLabel id="NewArchiveDateToLabel" runat="server" />
			<SMWC:PopupCalendar id="cdNewArchiveEnd" runat="server" />
			<SMWC:PopupCalendar id="PopupCalendar1" runat="server" />
			<EW:AutoLabel id="ArchiveVerificationLabel" runat="server" />
			<asp:DropDownList id="ddArchiveVerification" runat="server" />
			<EW:AutoLabel id="DeleteArchivedTicketsQuestionLabel" runat="server" />
			<EW:AutoCheckbox id="chkDeleteOnSuccess" runat="server" />
			<EW:AutoCheckbox id="AutoCheckBox1" runat="server" />
			<asp:RadioButton id="RadioButton1" runat="server" />
			<EW:AutoLabel id="WaitingTickets" runat="server" />
			<EW:AutoCheckbox id="chkIncludeWaitingTickets" runat="server" AutoPostBack="True" />
		</asp:Panel>
		<asp:Panel id="pnlIncludeWaitingTickets" runat="server">
			<EW:AutoLabel id="WaitingTicketsOpenedBeforeDateLabel" runat="server" />
			<EW:AutoLabel id="WaitingTicketsOpenDateLabel" runat="server" />
			<SMWC:PopupCalendar id="cdWaitingTicketsOpen" runat="server" />
			<EW:AutoLabel id="WaitingTicketsWithoutActivityLabel" runat="server" />
			<SMWC:PopupCalendar id="cdWaitingTicketsActivity" runat="server" />
		</asp:Panel>
		<SMWC:SkinTextImageButton id="CreateButton" runat="server" ResourceIDPage="CreateButton" />
	</asp:Panel>
</form>
