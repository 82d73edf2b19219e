<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmArchives" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<asp:Panel id="pnlArchivingProgress" runat="server">
		<asp:Label id="CreatingArchiveLabel" runat="server" />
		<EW:AutoLabel id="ArchivingProgressStatusLabel" runat="server" />
		<asp:Label id="CreateArchiveStatusText" runat="server" />
		<EW:AutoLabel id="Progress" runat="server" />
		<EW:ProgressBar id="CreateArchiveProgressBar" runat="server" />
		<asp:Label id="lblPercent" runat="server" />
		<asp:Label id="lblNumericProgress" runat="server" />
		<asp:Label id="lblSpace" runat="server" />
		<SMWC:SkinTextImageButton id="btnCancelArchiving" runat="server" />
	</asp:Panel>
	<EW:AutoLabel id="AutoLabel1" runat="server" />
	<asp:Panel id="pnlArchiveList" runat="server">
		<EW:AutoLabel id="TicketArchivesLabel" runat="server" />
		<SMWC:SkinTextImageButton id="AddArchive" runat="server" />
		<SMWC:SkinTextImageButton id="RefreshButton" runat="server" />
		<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="EditURL" HG_ColumnExclusionIndexes="0,1,4">
			<Columns>
				<asp:BoundColumn DataField="StatusImage" />
				<asp:BoundColumn DataField="ArchiveLink" />
				<asp:BoundColumn DataField="ArchiveStatus" />
				<asp:BoundColumn DataField="TicketCount" />
				<asp:ButtonColumn CommandName="Delete" Text="delete" />
				<asp:BoundColumn DataField="ArchiveName" Visible="False" />
			</Columns>
		</EW:HoverGrid>
		<EW:AutoLabel id="Note" runat="server" />
	</asp:Panel>
	<table id="Table4" runat="server">
	</table>
	<asp:Label id="lblReport" runat="server" />
	<table id="Table5" runat="server">
	</table>
	<EW:AutoLabel id="AUTOLABEL2" runat="server" />
	<table id="Table3" runat="server">
	</table>
	<table id="Table6" runat="server">
	</table>
</form>
