<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Skins._controls.ButtonBarMenu" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<ComponentArt:Menu id="PulldownMenu" runat="server" />
