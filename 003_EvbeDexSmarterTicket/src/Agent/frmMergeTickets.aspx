<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmMergeTickets" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="mbrsc" Namespace="MetaBuilders.WebControls" Assembly="MetaBuilders.WebControls" %>
<form id="frmMain" runat="server">
	<SMWC:SkinTextImageButton id="btnMerge" runat="server" ResourceIDPage="btnMerge" />
	<SMWC:SkinTextImageButton id="btnCancel" runat="server" ResourceIDPage="btnCancel" />
	<EW:CustomPageTitle id="lblTitle" runat="server" />
	<EW:HoverGrid id="dgMain" runat="server" AutoGenerateColumns="False">
		<Columns>
			<mbrsc:RowSelectorColumn SelectionMode="Single" />
			<asp:BoundColumn DataField="Unread" />
			<asp:BoundColumn DataField="Status_Priority" />
			<asp:BoundColumn DataField="TicketNumber" />
			<asp:BoundColumn DataField="OpenDate" />
			<asp:BoundColumn DataField="FromAddress" />
			<asp:BoundColumn DataField="Subject" />
			<asp:BoundColumn DataField="CurrentDepartment" />
			<asp:BoundColumn DataField="CurrentGroup" />
			<asp:BoundColumn DataField="CurrentAgent" />
		</Columns>
	</EW:HoverGrid>
</form>
