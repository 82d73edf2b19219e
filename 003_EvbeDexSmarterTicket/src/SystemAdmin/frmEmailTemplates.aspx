<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.EvreRa.SystemAdmin.frmEmailTemplates" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle2" runat="server" />
	<EW:HoverGrid id="HoverGridResults" runat="server" AutoGenerateColumns="False" HG_EditURLField="editurl">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="name" />
			<asp:BoundColumn DataField="description" />
		</Columns>
	</EW:HoverGrid>
</form>
