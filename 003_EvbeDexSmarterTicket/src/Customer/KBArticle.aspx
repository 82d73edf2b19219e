<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.KBArticle" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<SMWC:SkinTextImageButton id="PrintImageButton" runat="server" />
	<SMWC:IconBarSeparator id="BackToTicketsButtonSep" runat="server" />
	<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" />
	<EW:AutoLabel id="SearchHeaderLabel" runat="server" />
	<EW:AutoLabel id="KBWelcomeLabel" runat="server" />
	<asp:TextBox id="txtSearch" runat="server" />
	<SMWC:SkinTextImageButton id="DoSearchButton" runat="server" />
	<EW:AutoLabel id="CategoriesLabel" runat="server" />
	<asp:Literal id="Results" runat="server" />
	<table id="Table1" runat="server">
	</table>
	<table>
		<tr id="Tr1" runat="server">
		</tr>
	</table>
	<SMWC:SkinTextImageButton id="AddToFavoritesButton" runat="server" />
	<asp:Label id="ArticleIDLabel2" runat="server" />
	<EW:AutoLabel id="ArticleIDLabel" runat="server" />
	<asp:Label id="AuthorLabel" runat="server" />
	<asp:Label id="CreatedLabel" runat="server" />
	<asp:Label id="ModifiedLabel" runat="server" />
	<asp:Label id="ViewsLabel" runat="server" />
	<asp:Literal id="SubjectLabel" runat="server" />
	<asp:Label id="URLLink" runat="server" />
	<SMWC:IconBarSeparator id="EditArticleButtonSep" runat="server" />
	<SMWC:SkinTextImageButton id="EditArticleButton" runat="server" />
	<EW:AutoLabel id="ArticleInfoLabel" runat="server" />
	<EW:AutoLabel id="AuthorIDLabel" runat="server" />
	<EW:AutoLabel id="CreatedIDLabel" runat="server" />
	<EW:AutoLabel id="ModifiedIDLabel" runat="server" />
	<EW:AutoLabel id="ViewsIDLabel" runat="server" />
	<EW:AutoLabel id="RelatedLinksLabel" runat="server" />
	<EW:AutoLabel id="NoRelatedLinksLabel" runat="server" />
	<EW:AutoLabel id="ThisURLLabel" runat="server" />
	<table>
		<tr id="Tr2" runat="server">
		</tr>
	</table>
</form>
