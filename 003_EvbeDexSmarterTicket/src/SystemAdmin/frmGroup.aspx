<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmGroup" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<table>
		<tr id="trFrontLine" runat="server">
			<td>
				<asp:DropDownList id="lstDepartment" runat="server" />
				<asp:Label id="lblDepartmentName" runat="server" Visible="False" />
			</td>
		</tr>
	</table>
	<asp:TextBox id="txtName" runat="server" />
	<asp:TextBox id="txtDescription" runat="server" />
	<asp:DropDownList id="AlertOption" runat="server" />
	<asp:TextBox id="AlertAddress" runat="server" />
	<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
	<SMWC:SkinTextImageButton id="CancelTextImageButton" runat="server" ResourceIDPage="CancelTextImageButton" />
</form>
