<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmCreateIncoming" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<script type="text/javascript">
	function DoSend() { __doPostBack('SendImagebutton', ''); }
	</script>
	<table id="MainTable" runat="server">
		<tr><td>
			<EW:AutoLabel id="SendTicketToLabel" runat="server" />
			<asp:DropDownList id="lstDepartments" runat="server" />
		</td></tr>
		<tr id="trManualAssign" runat="server">
			<td>
				<EW:AutoRadioButton id="rbAutoAssign" runat="server" GroupName="AssignTo" Checked="True" />
				<EW:AutoRadioButton id="rbSendToMe" runat="server" GroupName="AssignTo" />
				<asp:DropDownList id="lstGroups" runat="server" />
			</td>
		</tr>
		<tr><td>
			<EW:AutoLabel id="YourEmailLabel" runat="server" />
			<EW:AutoLabel id="CustomerEmailLabel" runat="server" />
			<asp:TextBox id="EmailAddress" runat="server" />
			<EW:AutoLabel id="SubjectLabel" runat="server" />
			<asp:TextBox id="Subject" runat="server" />
			<FTB:FreeTextBox id="txtBody" runat="server" />
			<asp:TextBox id="txtBodyPlain" runat="server" TextMode="MultiLine" />
			<SMWC:SkinImage id="SkinImage1" runat="server" ImageFile="Icons/Sep.gif" />
			<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
			<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
			<SMWC:SkinTextImageButton id="SendImagebutton" runat="server" ResourceIDPage="SendImagebutton" />
		</td></tr>
	</table>
	<SMWC:IconBarSeparator id="ViewTicketImageButtonSep" runat="server" Visible="False" />
	<SMWC:SkinTextImageButton id="ViewTicketImageButton" runat="server" ResourceIDPage="ViewTicketImageButton" Visible="False" />
	<SMWC:IconBarSeparator id="MyTicketsImageButtonSep" runat="server" Visible="False" />
	<SMWC:SkinTextImageButton id="MyTicketsImageButton" runat="server" ResourceIDPage="MyTicketsImageButton" Visible="False" />
	<SMWC:IconBarSeparator id="Iconbarseparator2" runat="server" />
</form>
