<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmReadMail_Body" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<form id="frmMain" runat="server">
	<asp:Label id="HeaderLabel" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" ResourceIDPage="From" />
	<asp:Label id="lblFrom" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" ResourceIDPage="Date" />
	<asp:Label id="lblDate" runat="server" />
	<table>
		<tr id="rowTo" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" ResourceIDPage="To" />
				<asp:Label id="lblTo" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="rowCC" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDPage="CC" />
				<asp:Label id="lblCC" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="rowSubject" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" ResourceIDPage="Subject" />
				<asp:Label id="lblSubject" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="rowAttachments" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" ResourceIDPage="Attachments" />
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
</form>
