<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmDepartments" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="AddDepartment" runat="server" ResourceIDPage="AddDepartment" NavigateURL="frmDepartment.aspx" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="EditURL" HG_ColumnExclusionIndexes="3,4,5">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="DepartmentName" />
			<asp:BoundColumn DataField="FrontLineGroup" />
			<asp:BoundColumn DataField="EditGroupsLink" />
			<asp:BoundColumn DataField="ClassificationsLink" />
			<asp:BoundColumn DataField="DeleteLink" />
		</Columns>
	</EW:HoverGrid>
</form>
