<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmAgents" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="AddAgent" runat="server" ResourceIDPage="AddAgent" NavigateURL="frmAgent.aspx" />
	<SMWC:SkinTextImageButton id="RefreshImageButton" runat="server" ResourceIDPage="RefreshImageButton" NavigateURL="frmAgents.aspx" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl" HG_ColumnExclusionIndexes="4,6">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="Username" />
			<asp:BoundColumn DataField="RealName" />
			<asp:BoundColumn DataField="Tickets" />
			<asp:BoundColumn DataField="ActiveGroups" />
			<asp:BoundColumn DataField="LoggedInOut" />
			<asp:BoundColumn DataField="deletelink" />
		</Columns>
	</EW:HoverGrid>
</form>
