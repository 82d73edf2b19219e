<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmPredefinedResponse" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<table>
		<tr id="trOwner" runat="server">
			<td>
				<asp:RadioButton id="rbDept" runat="server" GroupName="Owner" />
				<asp:DropDownList id="lstDepartments" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="trOwner2" runat="server">
			<td>
				<asp:RadioButton id="rbAgent" runat="server" GroupName="Owner" />
				<asp:DropDownList id="lstAgents" runat="server" />
			</td>
		</tr>
	</table>
	<asp:TextBox id="txtCategory" runat="server" />
	<asp:TextBox id="txtResponseName" runat="server" />
	<FTB:FreeTextBox id="txtResponseBody" runat="server" />
	<asp:TextBox id="txtResponseBodyPlain" runat="server" TextMode="MultiLine" />
	<SMWC:SkinImage id="SkinImage1" runat="server" ImageFile="Icons/Sep.gif" />
	<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
	<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	<SMWC:IconBarSeparator id="IconBarSeparatorShow" runat="server" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinTextImageButton id="CancelButton" runat="server" ResourceIDPage="CancelButton" />
</form>
