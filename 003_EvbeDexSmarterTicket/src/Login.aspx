<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Login" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:GlobalizedLabel id="Globalizedlabel5" runat="server" ResourceIDPage="Instructions" />
	<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" ResourceIDPage="UserName" />
	<asp:TextBox id="txtUserName" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" ResourceIDPage="Password" />
	<asp:TextBox id="txtPassword" runat="server" TextMode="Password" />
	<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" ResourceIDPage="Language" />
	<asp:DropDownList id="LanguageList" runat="server" AutoPostBack="True" />
	<asp:CheckBox id="chkAutoLogin" runat="server" />
	<SMWC:SkinTextImageButton id="LoginImageButton" runat="server" ResourceIDPage="LoginImageButton" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinTextImageButton id="HelpImageButton" runat="server" ResourceIDPage="HelpImageButton" />
	<asp:ImageButton id="btnEnterClick" runat="server" />
</form>
