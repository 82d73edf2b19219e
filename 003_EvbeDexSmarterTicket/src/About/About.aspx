<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.About.About" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<html>
<head><title><%=PageTitle%></title><%=HeadItems%></head>
<body>
<form id="frmMain" runat="server">
	<asp:Image id="imgAbout" runat="server" />
	<asp:Literal id="ProductNameAndVersion" runat="server" />
	<asp:Literal id="Copy1" runat="server" />
	<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" ResourceIDGlobal="@Copyright2" />
	<asp:HyperLink id="SiteLink" runat="server" />
</form>
</body>
</html>
