<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmArchivedTickets" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:AutoLabel id="AutoLabel1" runat="server" />
	<EW:AutoLabel id="AUTOLABEL2" runat="server" />
	<asp:Label id="lblTicketNumber" runat="server" />
	<asp:DropDownList id="ddMessages" runat="server" AutoPostBack="True" />
	<SMWC:SkinTextImageButton id="PrintImageButton" runat="server" />
	<table id="QuickLinksTable" runat="server">
		<tr>
			<td id="QuickLinksCell" runat="server">
				<asp:Literal id="QuickLinkBox" runat="server" />
			</td>
		</tr>
	</table>
	<SMWC:SkinTextImageButton id="btnToArchives" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL4" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL5" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL6" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL9" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL10" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL11" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL12" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL13" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL14" runat="server" />
	<EW:GlobalizedLabel id="GLOBALIZEDLABEL15" runat="server" />
	<asp:Label id="lblTicketNumberValue" runat="server" />
	<asp:Label id="lblOpenDateValue" runat="server" />
	<asp:Label id="lblDeletedDateValue" runat="server" />
	<asp:Label id="lblDeletedAgentValue" runat="server" />
	<asp:Label id="lblOpeningAgentValue" runat="server" />
	<asp:Label id="lblOpeningGroupValue" runat="server" />
	<asp:Label id="lblOpeningSubjectValue" runat="server" />
	<asp:Label id="lblOpeningEmailValue" runat="server" />
	<asp:Label id="lblAssignedGroupValue" runat="server" />
	<asp:Label id="lblAssignedAgentValue" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" />
	<asp:Label id="lblFrom" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" />
	<asp:Label id="lblDate" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" />
	<asp:Label id="lblTo" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" />
	<asp:Label id="lblSubject" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" />
	<table id="TicketTable" runat="server">
		<tr id="TicketTableReplyRow" runat="server">
			<td id="TicketTableReplyCell" runat="server">
				<asp:Label id="lblContent" runat="server" />
			</td>
		</tr>
	</table>
</form>
