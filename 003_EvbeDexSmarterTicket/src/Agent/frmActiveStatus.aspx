<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.frmActiveStatus" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<EW:HoverGrid id="HoverGrid1" runat="server" AutoGenerateColumns="False">
		<Columns>
			<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
			<asp:BoundColumn DataField="GroupName" />
			<asp:BoundColumn DataField="GroupStatus" />
			<asp:BoundColumn DataField="ActionLink" />
		</Columns>
	</EW:HoverGrid>
	<SMWC:SkinTextImageButton id="StartAll" runat="server" ResourceIDPage="StartAll" />
	<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
	<SMWC:SkinTextImageButton id="StopAll" runat="server" ResourceIDPage="StopAll" />
	<asp:DropDownList id="lstSendActions" runat="server" />
	<asp:LinkButton id="btnDoAction" runat="server" />
</form>
