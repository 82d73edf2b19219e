<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmCustomerSettings" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<EW:AutoLabel id="SupportHeaderLabel" runat="server" />
	<FTB:FreeTextBox id="txtHeaderBody" runat="server" />
	<asp:TextBox id="txtHeaderBodyPlain" runat="server" TextMode="MultiLine" />
	<EW:AutoLabel id="SupportNewsLabel" runat="server" />
	<FTB:FreeTextBox id="txtNewsBody" runat="server" />
	<asp:TextBox id="txtNewsBodyPlain" runat="server" TextMode="MultiLine" />
	<EW:AutoLabel id="SettingsLabel" runat="server" />
	<EW:AutoLabel id="CaptchaLabel" runat="server" />
	<EW:AutoCheckbox id="chkSubmitTicketsRequireCaptcha" runat="server" />
	<EW:AutoLabel id="AttachmentsLabel" runat="server" />
	<EW:AutoCheckbox id="chkSubmitTicketsAllowAttachments" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
</form>
