<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Customer.KBSearch" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<SMWC:SkinTextImageButton id="BackTextImageButton" runat="server" ResourceIDPage="BackTextImageButton" NavigateURL="KB.aspx" />
	<EW:AutoLabel id="SearchHeaderLabel" runat="server" />
	<EW:AutoLabel id="SearchPromptLabel" runat="server" />
	<asp:TextBox id="txtSearch" runat="server" />
	<SMWC:SkinTextImageButton id="DoSearchButton" runat="server" ResourceIDPage="DoSearchButton" />
	<EW:AutoLabel id="CategoryLabel" runat="server" />
	<asp:DropDownList id="lstCategory" runat="server" />
	<asp:Literal id="Results" runat="server" />
	<EW:AutoLabel id="ResultsLabel" runat="server" />
	<EW:HoverGrid id="HGResults" runat="server" AutoGenerateColumns="False">
		<Columns>
			<asp:BoundColumn DataField="articleid" />
			<asp:BoundColumn DataField="category" />
			<asp:TemplateColumn><ItemTemplate><a href='KBArticle.aspx?articleid=<%# Eval("articleid") %>&amp;KBSearchID=<%# Eval("KBSearchID") %>'><%# Eval("subject") %></a></ItemTemplate></asp:TemplateColumn>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="views" />
		</Columns>
	</EW:HoverGrid>
	<asp:ImageButton id="btnEnterClick" runat="server" />
	<asp:TextBox id="Textbox1" runat="server" Visible="False" />
	<table id="Table1" runat="server">
	</table>
</form>
