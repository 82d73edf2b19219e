<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmTicketReply" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="uc" TagName="ButtonBarMenu" Src="../Skins/_controls/ButtonBarMenu.ascx" %>
<form id="frmMain" runat="server" enctype="multipart/form-data">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<script type="text/javascript">
	function DoPaste(text) { var e = document.getElementById('txtBodyPlain'); if (!e) e = document.getElementById('txtBody'); if (e) e.value += text; }
	function DoPopupInsertPredefinedResponse() { window.open('frmInsertPredefinedResponse.aspx', 'InsertPredefinedResponse', 'width=500,height=400,scrollbars=yes,resizable=yes'); }
	function DoSend() { return true; }
	</script>
	<asp:Literal id="JSLiteral" runat="server" />
	<table id="tblMain" runat="server">
		<tr id="trFrom" runat="server">
			<td>
				<EW:AutoLabel id="FromLabel" runat="server" />
				<asp:DropDownList id="lstFrom" runat="server" />
				<asp:Label id="lblFrom" runat="server" />
			</td>
		</tr>
		<tr><td>
			<EW:AutoLabel id="ToLabel" runat="server" />
			<asp:TextBox id="txtTo" runat="server" />
			<EW:AutoLabel id="CcLabel" runat="server" />
			<asp:TextBox id="txtCC" runat="server" />
			<EW:AutoLabel id="BccLabel" runat="server" />
			<asp:TextBox id="txtBcc" runat="server" />
			<EW:AutoLabel id="SubjectLabel" runat="server" />
			<asp:TextBox id="txtSubject" runat="server" />
			<EW:AutoLabel id="EncodingLabel" runat="server" />
			<asp:DropDownList id="TextEncodingDropDown" runat="server" />
		</td></tr>
		<tr id="predefresprow" runat="server">
			<td>
				<asp:DropDownList id="lstPredefinedResponses" runat="server" Visible="False" />
				<SMWC:SkinTextImageButton id="InsertResponseButton" runat="server" Visible="False" />
				<SMWC:IconBarSeparator id="Iconbarseparator3" runat="server" />
				<SMWC:SkinTextImageButton id="InsertResponsePopupButton" runat="server" ResourceIDPage="InsertResponsePopupButton" />
			</td>
		</tr>
		<tr id="trQuickLinks" runat="server">
			<td>
				<table id="QuickLinksTable" runat="server">
					<tr>
						<td id="QuickLinksCell" runat="server">
							<asp:Literal id="QuickLinkBox" runat="server" />
						</td>
					</tr>
				</table>
			</td>
		</tr>
	</table>
	<table id="mainframe" runat="server">
		<tr><td>
			<FTB:FreeTextBox id="txtBody" runat="server" />
			<asp:TextBox id="txtBodyPlain" runat="server" TextMode="MultiLine" />
			<SMWC:SkinImage id="SkinImage1" runat="server" ImageFile="Icons/Sep.gif" />
			<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
			<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
			<EW:AutoLabel id="AttachmentsLabel" runat="server" />
		</td></tr>
		<tr>
			<td id="tdAtt" runat="server">
				<asp:Repeater id="rpAttachments" runat="server">
					<ItemTemplate>
						<%# System.Web.HttpUtility.HtmlEncode((string)Eval("Text")) %>
						<asp:LinkButton runat="server" CommandName="remove" CommandArgument='<%# Eval("Text") %>' Text='<%# Eval("RemoveText") %>' /><br />
					</ItemTemplate>
				</asp:Repeater>
				<input type="file" id="fiUpload" runat="server" />
				<SMWC:SkinTextImageButton id="UploadButton" runat="server" ResourceIDPage="UploadButton" />
				<asp:ListBox id="lstUploaded" runat="server" Visible="False" />
			</td>
		</tr>
		<tr><td>
			<SMWC:SkinTextImageButton id="SendButton" runat="server" Visible="False" />
			<uc:ButtonBarMenu id="SendMenuControl" runat="server" />
			<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
			<SMWC:IconBarSeparator id="PopupLastButtonSep" runat="server" />
			<SMWC:SkinTextImageButton id="PopupLastButton" runat="server" ResourceIDPage="PopupLastButton" />
			<SMWC:IconBarSeparator id="Iconbarseparator2" runat="server" />
		</td></tr>
	</table>
	<asp:Button id="but1" runat="server" style="display:none" />
	<input type="hidden" id="PredefResponseID" runat="server" />
</form>
