<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmKBArticle" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<EW:AutoLabel id="CategoryLabel" runat="server" />
	<asp:DropDownList id="lstCategory" runat="server" />
	<EW:AutoLabel id="SubjectLabel" runat="server" />
	<asp:TextBox id="txtSubject" runat="server" />
	<asp:TextBox id="txtTitle" runat="server" />
	<EW:AutoLabel id="AuthorLabel" runat="server" />
	<asp:TextBox id="txtAuthor" runat="server" />
	<asp:TextBox id="Textbox1" runat="server" />
	<table>
		<tr id="Tr1" runat="server">
			<td>
				<EW:AutoLabel id="ViewsLabel" runat="server" />
				<asp:Label id="lblViews" runat="server" />
			</td>
		</tr>
	</table>
	<asp:TextBox id="Textbox2" runat="server" />
	<EW:AutoLabel id="DisplayOrderLabel" runat="server" />
	<asp:TextBox id="txtDisplayOrder" runat="server" />
	<EW:AutoLabel id="OtherKeywordsLabel" runat="server" />
	<asp:TextBox id="txtKeywords" runat="server" />
	<EW:AutoLabel id="OptionsLabel" runat="server" />
	<EW:AutoCheckbox id="PrivateCategoryCheckBox" runat="server" />
	<FTB:FreeTextBox id="txtResponseBody" runat="server" />
	<asp:TextBox id="txtResponseBodyPlain" runat="server" TextMode="MultiLine" />
	<SMWC:SkinImage id="SkinImage1" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
	<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinTextImageButton id="CancelButton" runat="server" ResourceIDPage="CancelButton" />
</form>
