<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmError" %>
<form id="frmMain" runat="server">
	<asp:Label id="ErrorOccurredLabel" runat="server" />
	<asp:Label id="lblPageName" runat="server" />
	<asp:Label id="lblError" runat="server" />
	<table>
		<tr id="trJavaBack" runat="server">
			<td>
				<a href="javascript:history.back()"><asp:Label id="BackLabel1" runat="server" /></a>
			</td>
		</tr>
	</table>
	<table>
		<tr id="trNetBack" runat="server" Visible="False">
			<td>
				<asp:LinkButton id="btnBack" runat="server" />
			</td>
		</tr>
	</table>
</form>
