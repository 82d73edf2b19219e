<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.KBArticle" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<SMWC:SkinTextImageButton id="PrintImageButton" runat="server" ResourceIDPage="PrintImageButton" ClientSideScriptOnClick="window.print(); return false;" />
	<SMWC:IconBarSeparator id="BackToTicketsButtonSep" runat="server" />
	<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" NavigateURL="KB.aspx" />
	<SMWC:SkinTextImageButton id="AddToFavoritesButton" runat="server" ResourceIDPage="AddToFavoritesButton" Visible="False" />
	<SMWC:IconBarSeparator id="EditArticleButtonSep" runat="server" />
	<SMWC:SkinTextImageButton id="EditArticleButton" runat="server" ResourceIDPage="EditArticleButton" />
	<table id="Table1" runat="server">
		<tr><td>
			<EW:AutoLabel id="SearchHeaderLabel" runat="server" />
			<EW:AutoLabel id="KBWelcomeLabel" runat="server" />
			<asp:TextBox id="txtSearch" runat="server" />
			<SMWC:SkinTextImageButton id="DoSearchButton" runat="server" ResourceIDPage="DoSearchButton" ClientSideScriptOnClick="location.href = 'KBSearch.aspx?search=' + encodeURIComponent(document.getElementById('txtSearch').value); return false;" />
		</td></tr>
	</table>
	<h3><asp:Literal id="SubjectLabel" runat="server" /></h3>
	<asp:Literal id="Results" runat="server" />
	<table>
		<tr id="Tr1" runat="server"><td>
			<EW:AutoLabel id="ArticleInfoLabel" runat="server" /><br />
			<EW:AutoLabel id="ArticleIDLabel" runat="server" /> <asp:Label id="ArticleIDLabel2" runat="server" /><br />
			<EW:AutoLabel id="AuthorIDLabel" runat="server" /> <asp:Label id="AuthorLabel" runat="server" /><br />
			<EW:AutoLabel id="CreatedIDLabel" runat="server" /> <asp:Label id="CreatedLabel" runat="server" /><br />
			<EW:AutoLabel id="ModifiedIDLabel" runat="server" /> <asp:Label id="ModifiedLabel" runat="server" /><br />
			<EW:AutoLabel id="ViewsIDLabel" runat="server" /> <asp:Label id="ViewsLabel" runat="server" /><br />
			<EW:AutoLabel id="ThisURLLabel" runat="server" /> <asp:Label id="URLLink" runat="server" />
		</td></tr>
	</table>
	<table>
		<tr id="Tr2" runat="server"><td>
			<EW:AutoLabel id="CategoriesLabel" runat="server" />
			<EW:AutoLabel id="RelatedLinksLabel" runat="server" />
			<EW:AutoLabel id="NoRelatedLinksLabel" runat="server" />
		</td></tr>
	</table>
</form>
