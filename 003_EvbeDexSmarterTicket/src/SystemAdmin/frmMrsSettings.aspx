<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmMrsSettings" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Label id="lblAltMenu" runat="server" />
	<table>
		<tr id="SettingsRow" runat="server">
			<td id="InputFields" runat="server">
				<EW:AutoLabel id="DatabaseSettingsLabel" runat="server" />
				<EW:AutoLabel id="DatabaseTypeLabel" runat="server" />
				<asp:DropDownList id="DatabaseType" runat="server" AutoPostBack="True" />
				<EW:AutoLabel id="DatabaseServerLabel" runat="server" />
				<asp:TextBox id="txtServerName" runat="server" />
				<EW:AutoLabel id="DatabaseNameLabel" runat="server" />
				<asp:TextBox id="txtDbName" runat="server" />
				<table>
					<tr id="trUserName" runat="server">
						<td>
							<EW:AutoLabel id="UsernameLabel" runat="server" />
							<asp:TextBox id="txtSqlUserName" runat="server" />
						</td>
					</tr>
				</table>
				<table>
					<tr id="trPassword" runat="server">
						<td>
							<EW:AutoLabel id="PasswordLabel" runat="server" />
							<asp:TextBox id="txtSqlPassword" runat="server" TextMode="Password" />
						</td>
					</tr>
				</table>
				<table>
					<tr id="trDomainName" runat="server">
						<td>
							<EW:AutoLabel id="DomainNameLabel" runat="server" />
							<asp:TextBox id="txtDomainName" runat="server" />
						</td>
					</tr>
				</table>
				<EW:AutoLabel id="ImportantNoteLabel" runat="server" />
				<asp:Label id="lblDatabaseSetupHelpLabel" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="CreateOrUpgradeRow" runat="server">
			<td>
				<EW:AutoLabel id="DatabaseInitHeaderLabel" runat="server" />
				<EW:AutoLabel id="NeedsInitializationLabel" runat="server" />
				<EW:AutoLabel id="InitializedLabel" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="LicensingNeeded" runat="server" Visible="False">
			<td>
				<EW:AutoLabel id="DatabaseSetupNeedsActivationLabel" runat="server" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="SettingsButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="SaveTextImageButton" runat="server" ResourceIDPage="SaveTextImageButton" />
				<SMWC:SkinTextImageButton id="BackButton" runat="server" ResourceIDPage="BackButton" />
				<SMWC:SkinTextImageButton id="NextImageButton" runat="server" ResourceIDPage="NextImageButton" />
				<SMWC:SkinTextImageButton id="NextInitButton" runat="server" ResourceIDPage="NextInitButton" />
				<SMWC:SkinTextImageButton id="BackToBeginningImageButton" runat="server" ResourceIDPage="BackToBeginningImageButton" />
			</td>
		</tr>
	</table>
	<asp:TextBox id="PW1" runat="server" />
	<asp:TextBox id="PW2" runat="server" />
	<asp:RadioButton id="SecModeSQL" runat="server" GroupName="SecMode" />
	<asp:RadioButton id="SecModeIntegrated" runat="server" GroupName="SecMode" />
</form>
