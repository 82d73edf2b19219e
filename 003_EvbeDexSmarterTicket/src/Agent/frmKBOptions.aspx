<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmKBOptions" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	<EW:AutoLabel id="NumberOfSearchResultsLabel" runat="server" />
	<EW:AutoLabel id="NumberOfRecentlyEditedLabel" runat="server" />
	<asp:TextBox id="txtNumRecentlyEdited" runat="server" />
	<EW:AutoLabel id="NumberOfPopularPerCategoryLabel" runat="server" />
	<asp:TextBox id="txtNumPopularPerCategory" runat="server" />
	<EW:AutoCheckbox id="chkEnablePublicKB" runat="server" />
	<EW:AutoCheckbox id="chkEnablePrivateKB" runat="server" />
	<EW:AutoLabel id="KBEnabling" runat="server" />
	<asp:TextBox id="txtNumSearchResults" runat="server" />
</form>
