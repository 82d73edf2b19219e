<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmKBCategory" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	<SMWC:SkinTextImageButton id="CancelButton" runat="server" ResourceIDPage="CancelButton" NavigateURL="frmKBCategories.aspx" />
	<EW:AutoLabel id="ParentCategoryLabel" runat="server" />
	<asp:DropDownList id="lstParentCategory" runat="server" />
	<EW:AutoLabel id="TitleLabel" runat="server" />
	<asp:TextBox id="txtTitle" runat="server" />
	<EW:AutoLabel id="DisplayOrderLabel" runat="server" />
	<asp:TextBox id="txtDisplayOrder" runat="server" />
	<EW:AutoLabel id="OptionsLabel" runat="server" />
	<EW:AutoCheckbox id="PrivateCategoryCheckBox" runat="server" />
</form>
