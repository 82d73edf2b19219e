<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.KB" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="SearchArticlesButton" runat="server" />
	<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" />
	<asp:Literal id="Results" runat="server" />
	<EW:AutoLabel id="SearchHeaderLabel" runat="server" />
	<EW:AutoLabel id="KBWelcomeLabel" runat="server" />
	<asp:TextBox id="txtSearch" runat="server" />
	<SMWC:SkinTextImageButton id="DoSearchButton" runat="server" />
	<EW:AutoLabel id="CategoriesLabel" runat="server" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" />
	<table id="Table1" runat="server">
	</table>
	<EW:AutoLabel id="SearchPromptLabel" runat="server" />
	<EW:AutoLabel id="CategoryLabel" runat="server" />
	<asp:DropDownList id="lstCategory" runat="server" />
	<asp:ImageButton id="btnEnterClick" runat="server" />
	<table>
		<tr id="ResultRow" runat="server">
			<td>
				<EW:AutoLabel id="NewestArticlesLabel" runat="server" />
				<EW:HoverGrid id="HGRecentlyChangedArticles" runat="server" AutoGenerateColumns="False">
					<Columns>
						<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /> <%# Eval("articleid") %></ItemTemplate></asp:TemplateColumn>
						<asp:BoundColumn DataField="category" />
						<asp:HyperLinkColumn DataTextField="subject" DataNavigateUrlField="articleid" DataNavigateUrlFormatString="KBArticle.aspx?articleid={0}" />
						<asp:BoundColumn DataField="displayorder" Visible="False" />
						<asp:BoundColumn DataField="views" />
					</Columns>
				</EW:HoverGrid>
				<asp:Literal id="NewestResults" runat="server" />
			</td>
		</tr>
	</table>
</form>
