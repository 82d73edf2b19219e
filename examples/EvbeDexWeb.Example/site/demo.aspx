<%@ Page Language="C#" Inherits="EvbeDexWeb.Example.DemoPage" %>
