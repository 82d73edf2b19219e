<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmGlobalSettings" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<asp:Literal id="SysAdminSection3" runat="server" />
	<table id="SysAdminSection1" runat="server">
		<tr><td>
			<EW:AutoLabel id="SystemAdminLabel" runat="server" />
			<EW:AutoLabel id="SystemAdminUsernameLabel" runat="server" />
			<asp:TextBox id="txtSysAdminUsername" runat="server" />
		</td></tr>
	</table>
	<table id="SysAdminSection2" runat="server">
		<tr><td>
			<EW:AutoLabel id="SystemAdminPWLabel" runat="server" />
			<asp:TextBox id="txtSysAdminPassword" runat="server" />
		</td></tr>
	</table>
	<table>
		<tr id="SettingsRow" runat="server">
			<td>
				<EW:AutoLabel id="SettingsLabel" runat="server" />
				<EW:AutoLabel id="MailCheckIntervalLabel" runat="server" />
				<asp:TextBox id="txtMailCheckInterval" runat="server" />
				<EW:AutoLabel id="MinutesLabel" runat="server" />
				<EW:AutoLabel id="BaseURLLabel" runat="server" />
				<asp:TextBox id="txtAbsoluteURL" runat="server" />
				<asp:LinkButton id="btnAutofillUrl" runat="server" />
				<EW:AutoLabel id="LinkTextLabel" runat="server" />
				<EW:AutoCheckbox id="chkViewOnlineEnabled" runat="server" />
				<asp:TextBox id="txtViewOnlineText" runat="server" />
				<EW:AutoLabel id="CompanyNameLabel" runat="server" />
				<asp:TextBox id="txtCompanyName" runat="server" />
				<EW:AutoLabel id="CompositionSettingsLabel" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel21" runat="server" Auto="true" />
				<asp:DropDownList id="ComposeMethodDropDown" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" Auto="true" />
				<asp:DropDownList id="TextEncodingDropDown" runat="server" />
				<EW:AutoLabel id="ReplyPrefixLabel" runat="server" />
				<asp:TextBox id="txtReplyPadding" runat="server" />
				<EW:AutoLabel id="ReplyPrefixPostLabel" runat="server" />
				<EW:AutoLabel id="MaxRawContentSizeLabel" runat="server" />
				<asp:TextBox id="MaxRawContentSizeKB" runat="server" />
				<EW:AutoLabel id="TicketAutoCloseLabel" runat="server" />
				<EW:AutoLabel id="AutoCloseWaitingLabel" runat="server" />
				<EW:AutoCheckbox id="chkAutoClose" runat="server" />
				<EW:AutoLabel id="TimeBeforeAutoCloseLabel" runat="server" />
				<asp:TextBox id="txtAutoCloseLifeSpan_Hours" runat="server" />
				<EW:AutoLabel id="HoursLabel" runat="server" />
				<EW:AutoLabel id="SendMailOnCloseLabel" runat="server" />
				<EW:AutoCheckbox id="chkSendOnAutoClose" runat="server" />
				<EW:AutoLabel id="AutoDeleteLabel" runat="server" />
				<EW:AutoLabel id="AutoDeleteOldLabel" runat="server" />
				<EW:AutoCheckbox id="chkEnableAutoDelete" runat="server" />
				<EW:AutoLabel id="TimeBeforeAutoDeleteLabel" runat="server" />
				<asp:TextBox id="txtAutoDelete_Months" runat="server" />
				<EW:AutoLabel id="MonthsLabel" runat="server" />
				<EW:AutoLabel id="IncludeResolutionsLabel" runat="server" />
				<EW:AutoCheckbox id="chkIncludeResolvedTickets" runat="server" />
				<EW:AutoLabel id="KBLabel" runat="server" />
				<EW:AutoLabel id="AgentInterface" runat="server" />
				<EW:AutoLabel id="QuickLinks" runat="server" />
				<asp:TextBox id="QuickLinksBox" runat="server" TextMode="MultiLine" />
				<EW:AutoLabel id="IssueClassificationsLabel" runat="server" />
				<EW:AutoCheckbox id="WebIssueClassificationsCheckbox" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="SettingsButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
			</td>
		</tr>
	</table>
</form>
