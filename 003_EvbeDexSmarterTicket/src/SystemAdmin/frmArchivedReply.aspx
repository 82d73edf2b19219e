<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmArchivedReply" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<form id="frmMain" runat="server">
	<asp:Label id="HeaderLabel" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" />
	<asp:Label id="lblFrom" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" />
	<asp:Label id="lblDate" runat="server" />
	<table>
		<tr id="rowTo" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" />
				<asp:Label id="lblTo" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="rowCC" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" />
				<asp:Label id="lblCC" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="rowSubject" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" />
				<asp:Label id="lblSubject" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="rowAttachments" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" />
				<asp:Panel id="pnlAttachmentLinks" runat="server" />
				<asp:Label id="lblAttachments" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="DangerousScriptsRemoved" runat="server">
			<td>
				<asp:Label id="ShowDangerousScriptsLink" runat="server" />
			</td>
		</tr>
	</table>
	<asp:Image id="spacer1" runat="server" />
	<asp:Label id="lblView" runat="server" />
	<table>
		<tr id="ReplyRow" runat="server">
			<td>
				<asp:Label id="lblContent" runat="server" />
			</td>
		</tr>
	</table>
</form>
