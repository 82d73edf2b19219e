<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.UserControls.AgentControl" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<EW:GlobalizedLabel id="Globalizedlabel14" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel14" />
<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel1" />
<asp:TextBox id="txtName" runat="server" />
<EW:GlobalizedRadioButton id="AuthModePW" runat="server" GroupName="AuthMode" ResourceIDGlobal="UserControls.AgentControl_AuthModePW" />
<EW:GlobalizedLabel id="Globalizedradiobutton1" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedradiobutton1" />
<table>
	<tr id="PasswordRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel2" />
			<asp:TextBox id="txtPassword" runat="server" />
		</td>
	</tr>
</table>
<EW:GlobalizedRadioButton id="AuthModeAD" runat="server" GroupName="AuthMode" ResourceIDGlobal="UserControls.AgentControl_AuthModeAD" />
<EW:GlobalizedLabel id="Globalizedradiobutton2" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedradiobutton2" />
<asp:TextBox id="txtAuthModeADDomain" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel3" />
<asp:TextBox id="txtRealName" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel4" />
<asp:TextBox id="txtAlertAddress" runat="server" />
<table>
	<tr id="trAdminBox" runat="server">
		<td>
			<EW:GlobalizedCheckbox id="chkAdmin" runat="server" ResourceIDGlobal="UserControls.AgentControl_chkAdmin" />
		</td>
	</tr>
</table>
<table>
	<tr id="trMonitorHeading" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel9" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel9" />
		</td>
	</tr>
</table>
<table>
	<tr id="trMonitor" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel10" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel10" />
		</td>
	</tr>
</table>
<table>
	<tr id="trMonitorAddress" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel11" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel11" />
			<asp:TextBox id="txtMonitorAddress" runat="server" />
		</td>
	</tr>
</table>
<EW:GlobalizedLabel id="Globalizedlabel15" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel15" />
<EW:GlobalizedLabel id="GL1" runat="server" ResourceIDGlobal="UserControls.AgentControl_GL1" />
<asp:DropDownList id="lstRefreshRate" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel5" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel5" />
<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel6" />
<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel7" />
<asp:TextBox id="txtForwardingAddress" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel8" />
<EW:GlobalizedRadioButton id="HtmlBreakModeLine" runat="server" GroupName="BreakMode" ResourceIDGlobal="UserControls.AgentControl_HtmlBreakModeLine" />
<EW:GlobalizedRadioButton id="HtmlBreakModeParagraph" runat="server" GroupName="BreakMode" ResourceIDGlobal="UserControls.AgentControl_HtmlBreakModeParagraph" />
<EW:GlobalizedLabel id="Globalizedlabel12" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel12" />
<asp:TextBox id="txtForwardingReplyAddresses" runat="server" TextMode="MultiLine" />
<EW:GlobalizedLabel id="Globalizedlabel13" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel13" />
<EW:GlobalizedCheckbox id="chkShowTicketNumber" runat="server" ResourceIDGlobal="UserControls.AgentControl_chkShowTicketNumber" />
<EW:GlobalizedCheckbox id="chkShowFromAddress" runat="server" ResourceIDGlobal="UserControls.AgentControl_chkShowFromAddress" />
<EW:GlobalizedCheckbox id="chkShowSubject" runat="server" ResourceIDGlobal="UserControls.AgentControl_chkShowSubject" />
<EW:GlobalizedCheckbox id="chkShowAgent" runat="server" ResourceIDGlobal="UserControls.AgentControl_chkShowAgent" />
<EW:GlobalizedLabel id="Globalizedlabel16" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel16" />
<EW:GlobalizedLabel id="GLOBALIZEDLABEL18" runat="server" ResourceIDGlobal="UserControls.AgentControl_GLOBALIZEDLABEL18" />
<asp:DropDownList id="ddRecentTickets_Days" runat="server" />
<EW:GlobalizedLabel id="GLOBALIZEDLABEL19" runat="server" ResourceIDGlobal="UserControls.AgentControl_GLOBALIZEDLABEL19" />
<EW:GlobalizedLabel id="GLOBALIZEDLABEL20" runat="server" ResourceIDGlobal="UserControls.AgentControl_GLOBALIZEDLABEL20" />
<EW:GlobalizedCheckbox id="cbRecentTickets_ShowClosedTickets" runat="server" ResourceIDGlobal="UserControls.AgentControl_cbRecentTickets_ShowClosedTickets" />
<EW:GlobalizedLabel id="Globalizedlabel17" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel17" />
<asp:TextBox id="txtRowsPerPage" runat="server" />
<EW:GlobalizedCheckbox id="chkShowWaitingTickets" runat="server" ResourceIDGlobal="UserControls.AgentControl_chkShowWaitingTickets" />
<EW:GlobalizedLabel id="Globalizedlabel21" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel21" />
<EW:GlobalizedLabel id="Globalizedlabel22" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel22" />
<asp:DropDownList id="DefaultFontFaceBox" runat="server">
	<asp:ListItem Value="Arial, Helvetica, sans-serif">Arial</asp:ListItem>
	<asp:ListItem Value="Verdana, Geneva, sans-serif">Verdana</asp:ListItem>
	<asp:ListItem Value="Tahoma, sans-serif">Tahoma</asp:ListItem>
	<asp:ListItem Value="'Times New Roman', Times, serif">Times New Roman</asp:ListItem>
	<asp:ListItem Value="'Courier New', Courier, monospace">Courier New</asp:ListItem>
</asp:DropDownList>
<EW:GlobalizedLabel id="Globalizedlabel23" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel23" />
<asp:DropDownList id="DefaultFontSizeBox" runat="server">
	<asp:ListItem Value="xx-small">xx-small</asp:ListItem>
	<asp:ListItem Value="x-small">x-small</asp:ListItem>
	<asp:ListItem Value="small">small</asp:ListItem>
	<asp:ListItem Value="medium">medium</asp:ListItem>
	<asp:ListItem Value="large">large</asp:ListItem>
</asp:DropDownList>
<EW:GlobalizedLabel id="Globalizedlabel24" runat="server" ResourceIDGlobal="UserControls.AgentControl_Globalizedlabel24" />
<asp:DropDownList id="RecentTickets_Sort" runat="server" />
