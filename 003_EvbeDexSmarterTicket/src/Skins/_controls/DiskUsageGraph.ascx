<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.DiskUsageGraph" %>
<asp:Label id="GraphLabel" runat="server" />
