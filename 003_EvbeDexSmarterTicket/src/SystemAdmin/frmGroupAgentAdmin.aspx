<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmGroupAgentAdmin" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="DepartmentNameLabel" runat="server" />
	<SMWC:SkinTextImageButton id="AddGroup" runat="server" ResourceIDPage="AddGroup" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl" HG_ColumnExclusionIndexes="2" ShowFooter="True">
		<Columns>
			<asp:BoundColumn DataField="UserName" />
			<asp:BoundColumn DataField="Weight" />
			<asp:TemplateColumn><ItemTemplate><a href='frmGroupAgentAdmin.aspx?groupid=<%# Eval("GroupID") %>&amp;delagentid=<%# Eval("AgentID") %>'><%# Eval("Remove") %></a></ItemTemplate></asp:TemplateColumn>
		</Columns>
	</EW:HoverGrid>
</form>
