<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.ViewTicket" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<table id="SearchTable" runat="server">
		<tr><td>
			<EW:AutoLabel id="TicketInformationLabel" runat="server" />
			<EW:AutoLabel id="EnterTicketNumberLabel" runat="server" />
			<asp:TextBox id="txtTicketNumber" runat="server" />
			<EW:AutoLabel id="EnterEmailLabel" runat="server" />
			<asp:TextBox id="txtEmailAddress" runat="server" />
			<SMWC:SkinTextImageButton id="DisplayTicketButton" runat="server" ResourceIDPage="DisplayTicketButton" />
			<EW:AutoLabel id="NoteLabel" runat="server" />
			<EW:AutoLabel id="NoteBodyLabel" runat="server" />
			<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" NavigateURL="../Default.aspx" />
		</td></tr>
	</table>
	<table id="ViewTable" runat="server">
		<tr id="trNotes" runat="server" Visible="False">
			<td>
				<asp:Literal id="LastTicketNoteBox" runat="server" />
			</td>
		</tr>
		<tr><td>
			<asp:Label id="MessageTitle" runat="server" />
			<asp:Literal id="StatusLiteral" runat="server" />
		</td></tr>
		<tr id="Tr1" runat="server">
			<td>
				<asp:DropDownList id="MessagesList" runat="server" Visible="False" />
				<SMWC:SkinTextImageButton id="ReplyButton" runat="server" ResourceIDPage="ReplyButton" />
				<SMWC:IconBarSeparator id="CloseButtonSep" runat="server" />
				<SMWC:SkinTextImageButton id="CloseButton" runat="server" ResourceIDPage="CloseButton" />
				<SMWC:SkinTextImageButton id="BackToSearchButton" runat="server" ResourceIDPage="BackToSearchButton" />
			</td>
		</tr>
		<tr><td>
			<table id="QuickLinksTable" runat="server">
				<tr>
					<td id="QuickLinksCell" runat="server">
					</td>
				</tr>
			</table>
			<asp:Label id="lblContent" runat="server" />
		</td></tr>
	</table>
	<table id="ReplyTable" runat="server">
		<tr><td>
			<EW:CustomPageTitle id="Custompagetitle3" runat="server" />
			<EW:AutoLabel id="ChooseReplyLabel" runat="server" />
		</td></tr>
		<tr id="trReply" runat="server">
			<td>
				<EW:AutoLabel id="FromLabel" runat="server" />
				<asp:DropDownList id="lstFrom" runat="server" />
				<asp:Label id="lblFrom" runat="server" />
				<asp:Label id="From" runat="server" />
				<EW:AutoLabel id="ToLabel" runat="server" />
				<asp:Label id="To" runat="server" />
				<EW:AutoLabel id="CcLabel" runat="server" />
				<asp:TextBox id="txtCC" runat="server" />
				<EW:AutoLabel id="BccLabel" runat="server" />
				<asp:TextBox id="txtBcc" runat="server" />
				<EW:AutoLabel id="SubjectLabel" runat="server" />
				<asp:Label id="Subject" runat="server" />
				<EW:AutoLabel id="EncodingLabel" runat="server" />
				<asp:DropDownList id="TextEncodingDropDown" runat="server" />
				<FTB:FreeTextBox id="txtBody" runat="server" />
				<asp:TextBox id="txtBodyPlain" runat="server" TextMode="MultiLine" />
				<SMWC:SkinImage id="SkinImage1" runat="server" ImageFile="Icons/Search.gif" />
				<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
				<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
			</td>
		</tr>
		<tr id="ComposeButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="BackToViewTicket" runat="server" ResourceIDPage="BackToViewTicket" />
				<SMWC:IconBarSeparator id="Iconbarseparator2" runat="server" />
				<SMWC:SkinTextImageButton id="SendResponseButton" runat="server" ResourceIDPage="SendResponseButton" />
			</td>
		</tr>
	</table>
</form>
