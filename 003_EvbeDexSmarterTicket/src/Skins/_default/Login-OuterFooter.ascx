<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.ContentControl" enableViewState="False" %>
<div class="footer"><%=Copyright%> &nbsp; <%=ProductTitle%> &nbsp; <%=ServerTime%> <%=FooterContent%></div>
</body>
</html>
