<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmKBCategories" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="AddButton" runat="server" ResourceIDPage="AddButton" NavigateURL="frmKBCategory.aspx" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl" HG_ColumnExclusionIndexes="3,4">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="category" />
			<asp:BoundColumn DataField="displayorder" />
			<asp:BoundColumn DataField="articleslink" />
			<asp:BoundColumn DataField="deletelink" />
		</Columns>
	</EW:HoverGrid>
</form>
