<%@ Register TagPrefix="stskin" TagName="PullDownMenu" Src="../_controls/PullDownMenu.ascx" %>
<%@ Register TagPrefix="stskin" TagName="SidebarTicketsCtrl" Src="../../UserControls/SidebarTicketsCtrl.ascx" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Register TagPrefix="SKIN" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.ContentControl" enableViewState="False" %>
<stskin:PullDownMenu id="pulldownmenu1" runat="server" enableViewState="False"></stskin:PullDownMenu>
<table width="100%" cellpadding="0" cellspacing="0" border="0">
<tr>
<td class="sidebar">
<SKIN:SidebarLoggedInAs id="loggedinas1" runat="server"></SKIN:SidebarLoggedInAs>
<SKIN:SidebarSearch id="searchbar1" runat="server"></SKIN:SidebarSearch>
<stskin:SidebarTicketsCtrl id="Folderlist2" runat="server"></stskin:SidebarTicketsCtrl>
<SKIN:SidebarLinks id="SidebarLinks1" runat="server"></SKIN:SidebarLinks>
<SMWC:SidebarNotification id="SidebarNotification1" runat="server"></SMWC:SidebarNotification>
<SMWC:SidebarFreeVersion id="SidebarFreeVersion1" runat="server"></SMWC:SidebarFreeVersion>
</td>
<td class="content">
<%=TipText%>
