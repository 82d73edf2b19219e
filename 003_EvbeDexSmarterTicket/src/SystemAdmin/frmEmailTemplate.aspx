<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.EvreRa.SystemAdmin.frmEmailTemplate" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="TemplateNameLabel" runat="server" />
	<asp:TextBox id="TemplateSubjectBox" runat="server" />
	<FTB:FreeTextBox id="txtBody" runat="server" />
	<asp:TextBox id="txtBodyPlain" runat="server" TextMode="MultiLine" />
	<FTB:FreeTextBox id="txtResponseBody" runat="server" />
	<asp:TextBox id="txtResponseBodyPlain" runat="server" TextMode="MultiLine" />
	<asp:Label id="TemplateVariablesLabel" runat="server" />
	<SMWC:SkinImage id="SkinImage1" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
	<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinTextImageButton id="CancelButton" runat="server" ResourceIDPage="CancelButton" NavigateURL="frmEmailTemplates.aspx" />
</form>
