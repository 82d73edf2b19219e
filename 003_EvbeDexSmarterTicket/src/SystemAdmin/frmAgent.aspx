<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmAgent" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="uc" TagName="AgentControl" Src="../UserControls/AgentControl.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<uc:AgentControl id="ucAgent" runat="server" />
	<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" NavigateURL="frmAgents.aspx" />
	<SMWC:SkinTextImageButton id="AddAgent" runat="server" ResourceIDPage="AddAgent" NavigateURL="frmAgent.aspx" />
	<SMWC:SkinTextImageButton id="RefreshImageButton" runat="server" ResourceIDPage="RefreshImageButton" NavigateURL="frmAgents.aspx" />
</form>
