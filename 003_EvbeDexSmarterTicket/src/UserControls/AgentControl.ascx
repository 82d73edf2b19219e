<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.UserControls.AgentControl" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" />
<asp:TextBox id="txtName" runat="server" />
<EW:GlobalizedRadioButton id="AuthModePW" runat="server" GroupName="AuthMode" />
<EW:GlobalizedLabel id="Globalizedradiobutton1" runat="server" />
<table>
	<tr id="PasswordRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" />
			<asp:TextBox id="txtPassword" runat="server" />
		</td>
	</tr>
</table>
<EW:GlobalizedRadioButton id="AuthModeAD" runat="server" GroupName="AuthMode" />
<EW:GlobalizedLabel id="Globalizedradiobutton2" runat="server" />
<asp:TextBox id="txtAuthModeADDomain" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" />
<asp:TextBox id="txtRealName" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" />
<asp:TextBox id="txtAlertAddress" runat="server" />
<table>
	<tr id="trAdminBox" runat="server">
		<td>
			<EW:GlobalizedCheckbox id="chkAdmin" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="trMonitorHeading" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel9" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="trMonitor" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel10" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="trMonitorAddress" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel11" runat="server" />
			<asp:TextBox id="txtMonitorAddress" runat="server" />
		</td>
	</tr>
</table>
<asp:DropDownList id="lstRefreshRate" runat="server" />
<asp:TextBox id="txtForwardingAddress" runat="server" />
<EW:GlobalizedRadioButton id="HtmlBreakModeLine" runat="server" GroupName="BreakMode" />
<EW:GlobalizedRadioButton id="HtmlBreakModeParagraph" runat="server" GroupName="BreakMode" />
<asp:TextBox id="txtForwardingReplyAddresses" runat="server" TextMode="MultiLine" />
<EW:GlobalizedCheckbox id="chkShowTicketNumber" runat="server" />
<EW:GlobalizedCheckbox id="chkShowFromAddress" runat="server" />
<EW:GlobalizedCheckbox id="chkShowSubject" runat="server" />
<EW:GlobalizedCheckbox id="chkShowAgent" runat="server" />
<EW:GlobalizedLabel id="GL1" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel5" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel12" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel13" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel14" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel15" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel16" runat="server" />
<EW:GlobalizedLabel id="GLOBALIZEDLABEL18" runat="server" />
<asp:DropDownList id="ddRecentTickets_Days" runat="server" />
<EW:GlobalizedLabel id="GLOBALIZEDLABEL19" runat="server" />
<EW:GlobalizedLabel id="GLOBALIZEDLABEL20" runat="server" />
<EW:GlobalizedCheckbox id="cbRecentTickets_ShowClosedTickets" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel17" runat="server" />
<asp:TextBox id="txtRowsPerPage" runat="server" />
<EW:GlobalizedCheckbox id="chkShowWaitingTickets" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel21" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel22" runat="server" />
<asp:DropDownList id="DefaultFontFaceBox" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel23" runat="server" />
<asp:DropDownList id="DefaultFontSizeBox" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel24" runat="server" />
<asp:DropDownList id="RecentTickets_Sort" runat="server" />
