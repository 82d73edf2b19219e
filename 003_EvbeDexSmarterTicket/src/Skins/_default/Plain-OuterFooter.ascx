<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.ContentControl" enableViewState="False" %>
<%=FooterContent%>
</body>
</html>
