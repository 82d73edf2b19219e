<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmSearchTickets" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="SearchButton" runat="server" ResourceIDPage="SearchButton" />
	<asp:TextBox id="SearchText" runat="server" />
	<EW:AutoCheckbox id="ChkIncludeTicketNumber" runat="server" />
	<EW:AutoCheckbox id="ChkIncludeSubject" runat="server" />
	<EW:AutoCheckbox id="ChkIncludeEmailAddress" runat="server" />
	<EW:AutoCheckbox id="ChkIncludeBody" runat="server" />
	<EW:AutoCheckbox id="ChkIncludeResolutions" runat="server" />
	<EW:AutoCheckbox id="ChkIncludeNotes" runat="server" />
	<SMWC:PopupCalendar id="cdStart" runat="server" />
	<SMWC:PopupCalendar id="cdEnd" runat="server" />
	<asp:DropDownList id="lstGroup" runat="server" />
	<asp:DropDownList id="lstAgent" runat="server" />
	<EW:AutoCheckbox id="ChkIncludeDeletedItems" runat="server" />
	<EW:AutoCheckbox id="ChkOpen" runat="server" />
	<EW:AutoCheckbox id="ChkWaiting" runat="server" />
	<EW:AutoCheckbox id="ChkClosed" runat="server" />
	<EW:AutoLabel id="SearchTextLabel" runat="server" />
	<EW:AutoLabel id="DateCriteriaLabel" runat="server" />
	<EW:AutoLabel id="GroupCriteriaLabel" runat="server" />
	<EW:AutoLabel id="AgentCriteriaLabel" runat="server" />
	<EW:AutoLabel id="SearchFieldsLabel" runat="server" />
	<EW:AutoLabel id="SearchOptionsLabel" runat="server" />
	<EW:AutoLabel id="SortByLabel" runat="server" />
	<asp:DropDownList id="lstSortBy" runat="server" />
	<EW:AutoCheckbox id="ChkTicketsWithResolutionsOnly" runat="server" />
</form>
