<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmKBArticles" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="AddButton" runat="server" ResourceIDPage="AddButton" />
	<EW:AutoLabel id="SelectedCategoryLabel" runat="server" />
	<asp:Label id="SelectedCategory" runat="server" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl" HG_ColumnExclusionIndexes="5">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="articleid" />
			<asp:BoundColumn DataField="category" />
			<asp:BoundColumn DataField="subject" />
			<asp:BoundColumn DataField="views" />
			<asp:BoundColumn DataField="deletelink" />
		</Columns>
	</EW:HoverGrid>
	<SMWC:SkinTextImageButton id="BackButton" runat="server" ResourceIDPage="BackButton" NavigateURL="frmKBCategories.aspx" />
</form>
