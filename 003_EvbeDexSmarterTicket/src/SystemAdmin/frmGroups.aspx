<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmGroups" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="AddGroup" runat="server" ResourceIDPage="AddGroup" />
	<asp:Label id="DepartmentNameLabel" runat="server" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl" HG_ColumnExclusionIndexes="3,4">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="GroupName" />
			<asp:BoundColumn DataField="Agents" />
			<asp:BoundColumn DataField="EditAgentsLink" />
			<asp:BoundColumn DataField="DeleteLink" />
		</Columns>
	</EW:HoverGrid>
</form>
