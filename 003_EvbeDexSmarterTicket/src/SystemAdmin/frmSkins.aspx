<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmSkins" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server" enctype="multipart/form-data">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<EW:GlobalizedLabel id="GlobalizedLabel1" runat="server" Auto="true" />
	<table id="ListTable" runat="server">
		<tr><td>
			<EW:HoverGrid id="HoverGridSkins" runat="server" AutoGenerateColumns="False" HG_EditURLField="editURL" HG_ColumnExclusionIndexes="3">
				<Columns>
					<asp:TemplateColumn><ItemTemplate><img src='<%# Eval("img") %>' /></ItemTemplate></asp:TemplateColumn>
					<asp:BoundColumn DataField="SkinName" />
					<asp:BoundColumn DataField="SkinDescription" />
					<asp:BoundColumn DataField="deleteLink" />
				</Columns>
			</EW:HoverGrid>
			<SMWC:SkinTextImageButton id="UploadSkinButton" runat="server" ResourceIDPage="UploadSkinButton" />
			<SMWC:IconBarSeparator id="IconBarSeparator1" runat="server" />
			<SMWC:SkinTextImageButton id="SkinOptions" runat="server" ResourceIDPage="SkinOptions" />
		</td></tr>
	</table>
	<table id="UploadSkinTable" runat="server" Visible="False">
		<tr><td>
			<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" Auto="true" />
			<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" Auto="true" />
			<input type="file" id="File1" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" Auto="true" />
			<SMWC:SkinTextImageButton id="Skintextimagebutton1" runat="server" ResourceIDPage="Skintextimagebutton1" />
			<SMWC:SkinTextImageButton id="Skintextimagebutton2" runat="server" ResourceIDPage="Skintextimagebutton2" NavigateURL="frmSkins.aspx" />
		</td></tr>
	</table>
</form>
