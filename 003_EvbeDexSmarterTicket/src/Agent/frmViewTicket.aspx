<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmViewTicket" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="uc" TagName="ButtonBarMenu" Src="../Skins/_controls/ButtonBarMenu.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<table>
		<tr id="trShowTicket" runat="server">
			<td>
				<asp:Label id="MessageTitle" runat="server" />
				<asp:Literal id="StatusLiteral" runat="server" />
				<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" />
				<SMWC:IconBarSeparator id="Iconbarseparator1" runat="server" />
				<SMWC:SkinTextImageButton id="ReplyButton" runat="server" ResourceIDPage="ReplyButton" />
				<SMWC:SkinTextImageButton id="TakeOwnershipButton" runat="server" ResourceIDPage="TakeOwnershipButton" />
				<SMWC:IconBarSeparator id="Iconbarseparator2" runat="server" />
				<SMWC:SkinTextImageButton id="TransferButton" runat="server" ResourceIDPage="TransferButton" />
				<SMWC:IconBarSeparator id="Iconbarseparator3" runat="server" />
				<SMWC:SkinTextImageButton id="DeleteImageButton" runat="server" ResourceIDPage="DeleteImageButton" />
				<SMWC:IconBarSeparator id="Iconbarseparator4" runat="server" />
				<uc:ButtonBarMenu id="StatusMenuControl" runat="server" />
				<SMWC:IconBarSeparator id="Iconbarseparator5" runat="server" />
				<SMWC:SkinTextImageButton id="PrintImageButton" runat="server" ResourceIDPage="PrintImageButton" />
				<SMWC:IconBarSeparator id="Iconbarseparator6" runat="server" />
				<SMWC:SkinTextImageButton id="BackToTicketsButton" runat="server" ResourceIDPage="BackToTicketsButton" />
				<SMWC:IconBarSeparator id="BackToTicketsButtonSep" runat="server" />
				<SMWC:IconBarSeparator id="Iconbarseparator7" runat="server" />
			</td>
			<td id="NextPrevCell" runat="server">
				<asp:DropDownList id="MessagesList" runat="server" />
			</td>
			<td>
				<table>
					<tr id="TipTextRow" runat="server">
						<td>
							<asp:Label id="TipTextLabel" runat="server" />
						</td>
					</tr>
				</table>
				<table>
					<tr id="trQuickLinks" runat="server">
						<td>
							<table id="QuickLinksTable" runat="server">
								<tr>
									<td id="QuickLinksCell" runat="server">
										<asp:Literal id="QuickLinkBox" runat="server" />
										<table>
											<tr id="trNotes" runat="server">
												<td>
													<asp:Literal id="LastTicketNoteBox" runat="server" />
												</td>
											</tr>
										</table>
									</td>
								</tr>
							</table>
						</td>
					</tr>
				</table>
				<asp:Label id="lblContent" runat="server" />
				<asp:LinkButton id="btnShowFullHistory" runat="server" Text="Show full history" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="trDeleted" runat="server" Visible="False">
			<td>
				<asp:Label id="lblDeleted" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="trDelTickets" runat="server" Visible="False">
			<td>
				<asp:Label id="lblDelConfirm" runat="server" />
				<EW:AutoLabel id="TicketNumberLabel" runat="server" />
				<asp:Label id="lblDelTickNum" runat="server" />
				<EW:AutoLabel id="SubjectLabel" runat="server" />
				<asp:Label id="lblDelSubject" runat="server" />
				<EW:AutoLabel id="SentFromLabel" runat="server" />
				<asp:Label id="lblDelSentFrom" runat="server" />
				<asp:LinkButton id="btnDelTicketApproval" runat="server" />
				<asp:LinkButton id="btnDelTicketCancel" runat="server" />
			</td>
		</tr>
	</table>
</form>
