<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.EvreRa.SystemAdmin.frmEmailRestrictions" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<asp:Panel id="pnlExclusions" runat="server">
		<table id="SysAdminSection1" runat="server">
			<tr><td>
				<EW:AutoLabel id="SystemAdminLabel" runat="server" />
				<EW:AutoLabel id="SystemAdminUsernameLabel" runat="server" />
				<EW:AutoLabel id="AutoRespondExclusionList" runat="server" />
				<asp:Label id="lblAutoRespondInstructions" runat="server" />
				<asp:TextBox id="txtEmailPatternList" runat="server" TextMode="MultiLine" />
			</td></tr>
		</table>
		<SMWC:SkinTextImageButton id="SaveButton" runat="server" ResourceIDPage="SaveButton" />
	</asp:Panel>
	<asp:Panel id="pnlWarning" runat="server" Visible="False">
		<EW:CustomPageTitle id="CUSTOMPAGETITLE2" runat="server" />
		<EW:AutoLabel id="Warning" runat="server" />
		<asp:Label id="lblInputWarning" runat="server" />
		<EW:AutoLabel id="AffectedEntries" runat="server" />
		<asp:Label id="lblSuspectEntries" runat="server" />
		<SMWC:SkinTextImageButton id="SaveAnywayButton" runat="server" ResourceIDPage="SaveAnywayButton" />
		<SMWC:SkinTextImageButton id="CancelButton" runat="server" ResourceIDPage="CancelButton" />
	</asp:Panel>
	<asp:Label id="CompactDatabaseStatusText" runat="server" />
	<asp:Label id="ShrinkDatabaseStatusText" runat="server" />
	<SMWC:SkinTextImageButton id="SKINTEXTIMAGEBUTTON1" runat="server" ResourceIDPage="SKINTEXTIMAGEBUTTON1" />
	<table id="Table4" runat="server">
	</table>
	<EW:AutoLabel id="Note" runat="server" />
	<table id="Table3" runat="server">
	</table>
	<table id="Table7" runat="server">
	</table>
	<table id="Table6" runat="server">
	</table>
	<table id="Table8" runat="server">
	</table>
	<table id="Table5" runat="server">
	</table>
	<asp:Table id="tblEmailRestrictions" runat="server" />
	<table id="SysAdminSection2" runat="server">
	</table>
</form>
