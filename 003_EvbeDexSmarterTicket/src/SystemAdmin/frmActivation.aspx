<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmActivation" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<table id="CurrentKeyTable" runat="server">
		<tr><td>
			<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" Auto="true" />
		</td></tr>
		<tr id="trFreeEditionBlurb" runat="server">
			<td>
				<asp:Label id="lblFreeEditionBlurb" runat="server" />
			</td>
		</tr>
		<tr id="trLicenseDetails" runat="server">
			<td>
				<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" Auto="true" />
				<asp:Label id="lblLicenseKey" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" Auto="true" />
				<asp:Label id="lblStatus" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel10" runat="server" Auto="true" />
				<asp:Label id="lblLicenseType" runat="server" />
				<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" Auto="true" />
				<asp:Label id="lblLimits" runat="server" />
			</td>
		</tr>
		<tr><td>
			<asp:Label id="lblActivationSuccess" runat="server" />
			<SMWC:SkinTextImageButton id="ActivateImageButton" runat="server" ResourceIDPage="ActivateImageButton" />
			<SMWC:SkinTextImageButton id="btnActivateNewKey" runat="server" ResourceIDPage="btnActivateNewKey" Visible="False" />
			<SMWC:IconBarSeparator id="iconBarSeparator2" runat="server" Visible="False" />
			<SMWC:SkinTextImageButton id="btnReactivateLease" runat="server" ResourceIDPage="btnReactivateLease" Visible="False" />
		</td></tr>
	</table>
	<table id="ActivateKeyStep1Table" runat="server">
		<tr><td>
			<EW:CustomPageTitle id="Custompagetitle4" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel5" runat="server" Auto="true" />
			<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" Auto="true" />
			<asp:TextBox id="txtLKey" runat="server" />
			<SMWC:SkinTextImageButton id="btnActivationStep1" runat="server" ResourceIDPage="btnActivationStep1" />
			<SMWC:SkinTextImageButton id="Skintextimagebutton2" runat="server" ResourceIDPage="Skintextimagebutton2" NavigateURL="frmActivation.aspx" />
		</td></tr>
	</table>
	<table id="ActivateKeyStep2Table" runat="server">
		<tr><td>
			<EW:CustomPageTitle id="Custompagetitle2" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel9" runat="server" Auto="true" />
			<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" Auto="true" />
			<asp:TextBox id="txtEAddress" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" Auto="true" />
			<asp:TextBox id="txtPassword" runat="server" TextMode="Password" />
			<SMWC:SkinTextImageButton id="btnActivationStep2Back" runat="server" ResourceIDPage="btnActivationStep2Back" />
			<SMWC:IconBarSeparator id="ICONBARSEPARATOR1" runat="server" />
			<SMWC:SkinTextImageButton id="btnActivationStep2" runat="server" ResourceIDPage="btnActivationStep2" />
			<SMWC:SkinTextImageButton id="Skintextimagebutton3" runat="server" ResourceIDPage="Skintextimagebutton3" NavigateURL="frmActivation.aspx" />
		</td></tr>
	</table>
</form>
