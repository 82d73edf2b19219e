<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmArchive" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Panel id="pnlPageForm" runat="server">
		<asp:Panel id="pnlArchiveInfo" runat="server">
			<asp:Panel id="Panel1" runat="server">
				<EW:AutoLabel id="ArchiveNameLabel" runat="server" />
				<asp:Label id="ArchiveNameValue" runat="server" />
				<EW:AutoLabel id="ArchiveDateToLabel" runat="server" />
				<asp:Label id="ArchiveDateToValue" runat="server" />
				<EW:AutoLabel id="ArchiveTimeLabel" runat="server" />
				<asp:Label id="ArchiveTimeValue" runat="server" />
				<EW:AutoLabel id="TicketCountLabel" runat="server" />
				<asp:Label id="TicketCountValue" runat="server" />
				<EW:AutoLabel id="ScheduledTicketsCountLabel" runat="server" />
				<asp:Label id="ScheduledTicketsCountValue" runat="server" />
				<EW:AutoLabel id="LastVerificationLabel" runat="server" />
				<asp:Label id="LastVerificationValue" runat="server" />
				<EW:AutoLabel id="ArchiveValidLabel" runat="server" />
				<asp:Label id="ArchiveValidValue" runat="server" />
				<EW:AutoLabel id="ArchivedTicketsDeletedLabel" runat="server" />
				<asp:Label id="ArchivedTicketsDeletedValue" runat="server" />
				<EW:AutoLabel id="WaitingTicketsClosedDateLabel" runat="server" />
				<asp:Label id="WaitingTicketsClosedDateValue" runat="server" />
				<EW:AutoLabel id="WaitingTicketsActivityDateLabel" runat="server" />
				<asp:Label id="WaitingTicketsActivityDateValue" runat="server" />
			</asp:Panel>
			<SMWC:SkinTextImageButton id="btnSearchThisArchive" runat="server" />
			<SMWC:SkinTextImageButton id="btnToArchives" runat="server" />
		</asp:Panel>
		<asp:Panel id="pnlSearchArchive" runat="server">
			<asp:Label id="SearchThisArchiveLabel" runat="server" />
			<EW:AutoLabel id="lblSearchText" runat="server" />
			<asp:TextBox id="txtSearchParameter" runat="server" />
			<EW:AutoLabel id="lblSearchFields" runat="server" />
			<EW:AutoCheckbox id="chkTicketNumber" runat="server" />
			<EW:AutoCheckbox id="chkEmailAddress" runat="server" />
			<table>
				<tr id="trFrontLine" runat="server">
					<td>
						<EW:AutoLabel id="lblGroupCriteria" runat="server" />
						<asp:DropDownList id="ddGroups" runat="server" />
					</td>
				</tr>
			</table>
			<table>
				<tr id="Tr1" runat="server">
					<td>
						<EW:AutoLabel id="lblAgentCriteria" runat="server" />
					</td>
				</tr>
			</table>
			<SMWC:SkinTextImageButton id="btnPerformSearch" runat="server" />
			<SMWC:SkinTextImageButton id="btnToArchiveInfo" runat="server" />
		</asp:Panel>
		<asp:Panel id="pnlTicketList" runat="server">
			<asp:Label id="lblSearchResultTitle" runat="server" />
			<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="EditURL">
				<Columns>
					<asp:ButtonColumn CommandName="Select" Text="&gt;" />
					<asp:BoundColumn DataField="Image" />
					<asp:BoundColumn DataField="Number" />
					<asp:BoundColumn DataField="Email" />
					<asp:BoundColumn DataField="Department" />
					<asp:BoundColumn DataField="Group" />
				</Columns>
			</EW:HoverGrid>
			<SMWC:SkinTextImageButton id="btnToSearchResults" runat="server" />
		</asp:Panel>
	</asp:Panel>
</form>
