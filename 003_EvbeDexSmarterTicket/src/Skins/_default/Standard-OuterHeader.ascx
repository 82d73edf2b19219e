<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.ContentControl" enableViewState="False" %>
<html>
<head>
<title><%=PageTitle%></title>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
<link rel="stylesheet" type="text/css" href="<%=VR%>Skins/_default/Style.css">
<%=HeadItems%>
</head>
<body>
<div class="banner"><%=ProductTitle%></div>
