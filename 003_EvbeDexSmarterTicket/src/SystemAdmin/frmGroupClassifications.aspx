<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmGroupClassifications" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="DepartmentNameLabel" runat="server" />
	<SMWC:SkinTextImageButton id="AddClassification" runat="server" ResourceIDPage="AddClassification" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" NavigateURL="frmDepartments.aspx" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl" HG_ColumnExclusionIndexes="4">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="Description" />
			<asp:BoundColumn DataField="GroupName" />
			<asp:BoundColumn DataField="Priority" />
			<asp:BoundColumn DataField="DeleteLink" />
		</Columns>
	</EW:HoverGrid>
</form>
