<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmInsertPredefinedResponse" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<asp:Label id="TicketNumLabel" runat="server" />
	<asp:DropDownList id="FilterFor" runat="server" AutoPostBack="True" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl">
		<Columns>
			<asp:BoundColumn DataField="category" />
			<asp:BoundColumn DataField="description" />
			<asp:BoundColumn DataField="owner" />
		</Columns>
	</EW:HoverGrid>
	<asp:TextBox id="NotesBox" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" />
	<table id="Table1" runat="server">
	</table>
</form>
