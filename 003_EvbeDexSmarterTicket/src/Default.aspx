<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket._Default" %>
<form id="frmMain" runat="server">
	<asp:Literal id="SupportHeader" runat="server" />
	<asp:ImageButton id="SubmitTicketImage" runat="server" />
	<asp:Label id="HeaderSubmitTicket" runat="server" />
	<asp:Label id="BodySubmitTicket" runat="server" />
	<asp:ImageButton id="GetTicketImage" runat="server" />
	<asp:Label id="HeaderGetTickets" runat="server" />
	<asp:Label id="BodyGetTickets" runat="server" />
	<asp:ImageButton id="ViewTicketImage" runat="server" />
	<asp:Label id="HeaderViewTicket" runat="server" />
	<asp:Label id="BodyViewTicket" runat="server" />
	<table>
		<tr id="KB1" runat="server">
			<td>
				<asp:Image id="SearchKBImage" runat="server" />
				<asp:Label id="HeaderSearchKB" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="KB2" runat="server">
			<td>
				<asp:Label id="BodySearchKB" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="LoginRow" runat="server">
			<td id="LoginCell" runat="server">
				<asp:ImageButton id="LoginImage" runat="server" />
				<asp:Label id="HeaderLogin" runat="server" />
				<asp:Label id="BodyLogin" runat="server" />
				<asp:HyperLink id="LoginLink" runat="server" />
			</td>
		</tr>
	</table>
	<asp:Literal id="NewsContent" runat="server" />
	<asp:Panel id="DetectDotNet" runat="server" />
</form>
