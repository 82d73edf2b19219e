<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.PullDownMenu" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<asp:Literal id="Lit1" runat="server" />
<ComponentArt:Menu id="M1" runat="server" />
<asp:Literal id="Lit2" runat="server" />
<ComponentArt:Menu id="M2" runat="server" />
<asp:Literal id="Lit3" runat="server" />
