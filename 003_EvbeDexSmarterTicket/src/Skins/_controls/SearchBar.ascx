<%@ Control Language="c#" AutoEventWireup="false" Inherits="SMWeb.Skins._controls.SearchBar" %>
<asp:TextBox id="SearchText" runat="server" />
<asp:DropDownList id="FolderList1" runat="server" />
<asp:DropDownList id="FieldList2" runat="server" />
<asp:Label id="ControlsLabel" runat="server" />
<asp:LinkButton id="SearchGoButton" runat="server" />
