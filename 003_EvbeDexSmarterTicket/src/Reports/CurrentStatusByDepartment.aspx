<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.CurrentStatusByDepartment" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="uc" TagName="CurrentStatus" Src="Charts/CurrentStatus.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<SMWC:SkinTextImageButton id="RefreshButton" runat="server" ResourceIDPage="RefreshButton" />
	<asp:LinkButton id="btnRefresh" runat="server" />
	<uc:CurrentStatus id="CurrentStatus1" runat="server" />
</form>
