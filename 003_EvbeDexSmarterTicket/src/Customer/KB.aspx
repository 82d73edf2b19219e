<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.KB" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="SearchArticlesButton" runat="server" ResourceIDPage="SearchArticlesButton" Visible="False" />
	<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" NavigateURL="../Default.aspx" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" Visible="False" />
	<table id="Table1" runat="server">
		<tr><td>
			<EW:AutoLabel id="SearchHeaderLabel" runat="server" /><br />
			<EW:AutoLabel id="KBWelcomeLabel" runat="server" /><br />
			<EW:AutoLabel id="SearchPromptLabel" runat="server" />
			<asp:TextBox id="txtSearch" runat="server" />
			<EW:AutoLabel id="CategoryLabel" runat="server" />
			<asp:DropDownList id="lstCategory" runat="server" />
			<SMWC:SkinTextImageButton id="DoSearchButton" runat="server" ResourceIDPage="DoSearchButton" />
			<asp:ImageButton id="btnEnterClick" runat="server" />
		</td></tr>
	</table>
	<EW:AutoLabel id="CategoriesLabel" runat="server" />
	<asp:Literal id="Results" runat="server" />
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
