<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmAddAgentToGroup" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="uc" TagName="AgentControl" Src="../UserControls/AgentControl.ascx" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<asp:Label id="lblGroupName" runat="server" />
	<table id="tblInside" runat="server">
		<tr id="trList" runat="server">
			<td>
				<EW:GlobalizedLabel id="gl1" runat="server" Auto="true" />
				<asp:DropDownList id="lstAgents" runat="server" AutoPostBack="True" />
				<asp:LinkButton id="btnAdd" runat="server" />
			</td>
		</tr>
		<tr id="trLabel" runat="server">
			<td>
				<asp:Label id="lblAgent" runat="server" />
			</td>
		</tr>
		<tr id="trOldWeight" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" Auto="true" />
				<asp:DropDownList id="lstWeight" runat="server" />
			</td>
		</tr>
		<tr><td>
			<asp:DropDownList id="IdleLogoffMinutesList" runat="server" />
			<EW:GlobalizedCheckbox id="IdleShouldHandoff" runat="server" ResourceIDPage="IdleShouldHandoff" />
			<EW:GlobalizedCheckbox id="IdleShouldAlertAdmin" runat="server" ResourceIDPage="IdleShouldAlertAdmin" />
			<EW:GlobalizedCheckbox id="GlobalizedCheckBox1" runat="server" ResourceIDPage="GlobalizedCheckBox1" />
		</td></tr>
	</table>
	<uc:AgentControl id="ucAgentControl" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" Auto="true" />
	<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" Auto="true" />
	<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" />
</form>
