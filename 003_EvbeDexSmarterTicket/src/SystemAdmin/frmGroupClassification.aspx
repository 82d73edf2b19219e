<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmGroupClassification" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" />
	<EW:AutoLabel id="DescriptionLabel" runat="server" />
	<EW:AutoLabel id="GroupLabel" runat="server" />
	<asp:DropDownList id="GroupOption" runat="server" />
	<EW:AutoLabel id="PriorityLabel" runat="server" />
	<asp:DropDownList id="PriorityOption" runat="server" />
	<asp:Label id="DepartmentNameLabel" runat="server" />
	<asp:TextBox id="txtDescription" runat="server" />
</form>
