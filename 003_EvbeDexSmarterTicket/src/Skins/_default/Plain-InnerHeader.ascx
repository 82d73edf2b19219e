<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.ContentControl" enableViewState="False" %>
<div class="content">
<%=SectionTitle%>
<%=TipText%>
