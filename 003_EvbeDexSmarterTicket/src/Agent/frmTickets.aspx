<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmTickets" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="uc" TagName="ButtonBarMenu" Src="../Skins/_controls/ButtonBarMenu.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<table id="mainTable" runat="server">
		<tr id="trMain" runat="server">
			<td>
				<uc:ButtonBarMenu id="MultiTicketActionsMenuControl" runat="server" />
				<SMWC:IconBarSeparator id="DoActionSeparator" runat="server" />
				<SMWC:SkinTextImageButton id="RefreshImageButton" runat="server" ResourceIDPage="RefreshImageButton" />
				<SMWC:IconBarSeparator id="SearchButtonSep" runat="server" />
				<SMWC:SkinTextImageButton id="SearchButton" runat="server" ResourceIDPage="SearchButton" />
				<EW:HoverGrid id="dgMain" runat="server" AutoGenerateColumns="False" HG_EditURLField="ViewUrl" HG_ColumnExclusionIndexes="0,11" AllowPaging="True" PagerStyle-Visible="False">
					<Columns>
						<asp:TemplateColumn><ItemTemplate> <asp:CheckBox id="chkSelect" runat="server" /></ItemTemplate></asp:TemplateColumn>
						<asp:BoundColumn DataField="UnreadIndicator" />
						<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("StatusImage") %>' /> <img src='<%# Eval("PriorityImage") %>' /> <img src='<%# Eval("PinImage") %>' /></ItemTemplate></asp:TemplateColumn>
						<asp:HyperLinkColumn DataTextField="Ticket_Number" DataNavigateUrlField="ViewUrl" DataNavigateUrlFormatString="{0}" />
						<asp:HyperLinkColumn DataTextField="Subject" DataNavigateUrlField="ViewUrl" DataNavigateUrlFormatString="{0}" />
						<asp:BoundColumn DataField="OpenDate" DataFormatString="{0:g}" />
						<asp:BoundColumn DataField="From" />
						<asp:BoundColumn DataField="GroupName" />
						<asp:BoundColumn DataField="AgentName" />
						<asp:BoundColumn DataField="Replies" />
						<asp:BoundColumn DataField="Idle" />
						<asp:BoundColumn DataField="managePopup" />
						<asp:BoundColumn DataField="Status" Visible="False" />
						<asp:BoundColumn DataField="Priority" Visible="False" />
						<asp:BoundColumn DataField="ElapsedTimeSeconds" Visible="False" />
						<asp:BoundColumn DataField="Ticket_Number" Visible="False" />
					</Columns>
				</EW:HoverGrid>
				<uc:ButtonBarMenu id="ActionMenuControl" runat="server" />
				<uc:ButtonBarMenu id="StatusMenuControl" runat="server" />
			</td>
		</tr>
		<tr id="FooterLabelRow" runat="server">
			<td>
				<asp:Label id="MessageCounterLabel" runat="server" />
				<asp:Label id="NavigationLabel" runat="server" />
			</td>
		</tr>
	</table>
	<table id="DeleteTable" runat="server" Visible="False">
		<tr><td>
			<EW:CustomPageTitle id="Custompagetitle2" runat="server" />
			<asp:Label id="lblDelConfirm" runat="server" />
			<table><asp:Literal id="lblDelData" runat="server" /></table>
			<SMWC:SkinTextImageButton id="DeleteTicketOK" runat="server" ResourceIDPage="DeleteTicketOK" />
			<SMWC:SkinTextImageButton id="DeleteTicketCancel" runat="server" ResourceIDPage="DeleteTicketCancel" />
		</td></tr>
	</table>
</form>
