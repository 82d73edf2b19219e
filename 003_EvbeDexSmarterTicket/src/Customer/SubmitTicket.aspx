<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.SubmitTicket" %>
<%@ Register TagPrefix="CAPTCHA" Namespace="HtmlCaptcha" Assembly="HtmlCaptcha" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="FTB" Namespace="FreeTextBoxControls" Assembly="FreeTextBoxControls" %>
<%@ Register TagPrefix="RS" Namespace="Com.Keyoti.RapidSpell" Assembly="Com.Keyoti.RapidSpell" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server" enctype="multipart/form-data">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<table id="MainTable" runat="server">
		<tr id="ComposeRow" runat="server">
			<td>
				<asp:Label id="lblMail" runat="server" />
				<asp:TextBox id="EmailAddress" runat="server" />
				<asp:Label id="SendTicketToLabel" runat="server" />
				<asp:DropDownList id="lstDepartments" runat="server" />
				<table>
					<tr id="trManualAssign" runat="server">
						<td>
							<asp:RadioButton id="rbAutoAssign" runat="server" GroupName="AssignTo" />
							<asp:RadioButton id="rbSendToMe" runat="server" GroupName="AssignTo" />
							<asp:DropDownList id="lstGroups" runat="server" />
						</td>
					</tr>
				</table>
				<table>
					<tr id="trIssueType" runat="server">
						<td>
							<asp:Label id="IssueTypeLabel" runat="server" />
							<asp:DropDownList id="IssueType" runat="server" />
						</td>
					</tr>
				</table>
				<asp:Label id="SubjectLabel" runat="server" />
				<asp:TextBox id="Subject" runat="server" />
				<FTB:FreeTextBox id="txtBody" runat="server" />
				<asp:TextBox id="txtBodyPlain" runat="server" TextMode="MultiLine" />
				<SMWC:SkinImage id="SkinImage1" runat="server" ImageFile="Icons/Search.gif" />
				<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="@SpellCheck" />
				<RS:RapidSpellWebLauncher id="RapidSpellWebLauncher2" runat="server" />
				<table>
					<tr id="AttachmentsRow" runat="server">
						<td>
							<EW:AutoLabel id="AttachmentsLabel" runat="server" />
						</td>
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
				</table>
				<table>
					<tr id="CaptchaRow" runat="server">
						<td>
							<asp:Label id="CaptchaLabel" runat="server" />
							<CAPTCHA:CaptchaControl id="CaptchaControl1" runat="server" />
						</td>
					</tr>
				</table>
			</td>
		</tr>
		<tr id="ComposeButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="SendTextImageButton" runat="server" ResourceIDPage="SendTextImageButton" />
				<SMWC:IconBarSeparator id="Iconbarseparator2" runat="server" />
				<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" NavigateURL="../Default.aspx" />
			</td>
		</tr>
		<tr id="ResultRow" runat="server">
			<td>
				<asp:Label id="TicketNumberLabel" runat="server" />
			</td>
		</tr>
		<tr id="ResultButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" NavigateURL="../Default.aspx" />
			</td>
		</tr>
	</table>
</form>
