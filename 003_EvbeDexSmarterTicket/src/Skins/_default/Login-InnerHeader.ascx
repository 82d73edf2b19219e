<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.ContentControl" enableViewState="False" %>
<div class="loginbox">
<%=SectionTitle%>
<%=TipText%>
