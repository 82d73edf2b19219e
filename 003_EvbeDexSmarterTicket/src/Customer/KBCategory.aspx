<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.KBCategory" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<SMWC:SkinTextImageButton id="PrintImageButton" runat="server" ResourceIDPage="PrintImageButton" ClientSideScriptOnClick="window.print(); return false;" />
	<SMWC:IconBarSeparator id="BackToTicketsButtonSep" runat="server" />
	<SMWC:SkinTextImageButton id="AddToFavoritesButton" runat="server" ResourceIDPage="AddToFavoritesButton" Visible="False" />
	<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" NavigateURL="KB.aspx" />
	<EW:AutoLabel id="SubCategoriesLabel" runat="server" />
	<asp:Literal id="SubCategories" runat="server" />
	<EW:AutoLabel id="AllArticlesLabel" runat="server" />
	<asp:Label id="SubjectLabel" runat="server" />
	<EW:HoverGrid id="HGResults" runat="server" AutoGenerateColumns="False">
		<Columns>
			<asp:BoundColumn DataField="articleid" />
			<asp:HyperLinkColumn DataTextField="subject" DataNavigateUrlField="articleid" DataNavigateUrlFormatString="KBArticle.aspx?articleid={0}" />
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="views" />
		</Columns>
	</EW:HoverGrid>
	<table id="Table1" runat="server">
	</table>
</form>
