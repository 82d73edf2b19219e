<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmSignature" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinImage id="SkinImage1" runat="server" ImageFile="Icons/Sep.gif" />
	<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
	<FTB:FreeTextBox id="txtBody" runat="server" />
	<asp:TextBox id="txtBodyPlain" runat="server" TextMode="MultiLine" />
	<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
</form>
