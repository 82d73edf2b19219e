<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.SystemAdmin.frmDatabaseUtilities" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<form id="frmMain" runat="server">
	<EW:CustomPageTitle id="Custompagetitle1" runat="server" />
	<EW:AutoLabel id="NoteLabel" runat="server" />
	<EW:AutoLabel id="NoteRefreshBodyLabel" runat="server" />
	<SMWC:SkinTextImageButton id="RefreshButton" runat="server" NavigateURL="frmDatabaseUtilities.aspx" ResourceIDPage="RefreshButton" />
	<EW:AutoLabel id="CompactLabel" runat="server" />
	<EW:AutoLabel id="CompactDetailsLabel" runat="server" />
	<table>
		<tr id="CompactDatabaseButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="CompactDatabaseButton" runat="server" ResourceIDPage="CompactDatabaseButton" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="CompactDatabaseProgressRow" runat="server">
			<td>
				<EW:AutoLabel id="ProgressLabel1" runat="server" />
				<EW:ProgressBar id="CompactDatabaseProgressBar" runat="server" />
				<SMWC:SkinTextImageButton id="CompactDatabaseCancelButton" runat="server" ResourceIDPage="CompactDatabaseCancelButton" />
			</td>
		</tr>
	</table>
	<table>
		<tr id="CompactDatabaseStatusTextRow" runat="server">
			<td>
				<asp:Label id="CompactDatabaseStatusText" runat="server" />
			</td>
		</tr>
	</table>
	<table id="ShrinkDatabaseTableHeader" runat="server">
		<tr><td>
			<EW:AutoLabel id="ShrinkLabel" runat="server" />
			<EW:AutoLabel id="ShrinkNotesLabel" runat="server" />
		</td></tr>
	</table>
	<table id="ShrinkDatabaseTable" runat="server">
		<tr id="ShrinkDatabaseButtonRow" runat="server">
			<td>
				<SMWC:SkinTextImageButton id="ShrinkDatabaseButton" runat="server" ResourceIDPage="ShrinkDatabaseButton" />
			</td>
		</tr>
		<tr id="ShrinkDatabaseProgressRow" runat="server">
			<td>
				<EW:AutoLabel id="ProgressLabel2" runat="server" />
				<EW:ProgressBar id="ShrinkDatabaseProgressBar" runat="server" />
			</td>
		</tr>
		<tr id="ShrinkDatabaseStatusTextRow" runat="server">
			<td>
				<asp:Label id="ShrinkDatabaseStatusText" runat="server" />
			</td>
		</tr>
	</table>
</form>
