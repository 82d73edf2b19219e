<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.UserControls.SidebarTicketsCtrl" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<asp:Literal id="FolderDataLiteral" runat="server" />
<ComponentArt:TreeView id="TreeView1" runat="server" />
<asp:Literal id="FolderDataPostLiteral" runat="server" />
