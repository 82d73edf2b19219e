<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" Text="Start date:" />
<SMWC:PopupCalendar id="calStartDate" runat="server" FormName="frmMain" />
<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" Text="End date:" />
<SMWC:PopupCalendar id="calEndDate" runat="server" FormName="frmMain" />
<table>
	<tr id="FilterRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" Text="Filter:" />
			<asp:Label id="FilterTypeValue" runat="server" Visible="false" />
			<asp:DropDownList id="FilterList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="GroupByTimeRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" Text="Group by time:" />
			<asp:DropDownList id="GroupByTimeList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="GroupByTypeRow" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel5" runat="server" Text="Group by:" />
			<asp:DropDownList id="GroupByTypeList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="ColumnChecksRowAgents" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" Text="Columns:" />
			<asp:CheckBoxList id="ColumnsCheckboxListAgents" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="ColumnChecksRowGroups" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" Text="Columns:" />
			<asp:CheckBoxList id="ColumnsCheckboxListGroups" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="ColumnChecksRowDepartments" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" Text="Columns:" />
			<asp:CheckBoxList id="ColumnsCheckboxListDepartments" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="SortByRowAgents" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel9" runat="server" Text="Sort by:" />
			<asp:DropDownList id="SortByAgents" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="SortByRowGroups" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel10" runat="server" Text="Sort by:" />
			<asp:DropDownList id="SortByGroups" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="SortByRowDepartments" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel11" runat="server" Text="Sort by:" />
			<asp:DropDownList id="SortByDepartments" runat="server" />
		</td>
	</tr>
</table>
<asp:Label id="SortCommandText" runat="server" />
<table>
	<tr id="SortByTimeLength" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel12" runat="server" Text="Show first:" />
			<asp:DropDownList id="SortByTime" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="MaxRows" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel13" runat="server" Text="Rows:" />
			<asp:DropDownList id="MaxRowsList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="TotalOrAverage" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel14" runat="server" Text="Show:" />
			<asp:DropDownList id="TotalOrAverageList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="TimeFilterRow" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel15" runat="server" Text="Time of day:" />
			<asp:CheckBox id="TimeFilterEnabled" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel16" runat="server" Text="from" />
			<asp:DropDownList id="TimeFilterFrom" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel18" runat="server" Text="to" />
			<asp:DropDownList id="TimeFilterTo" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="InitialOrAllResponses" runat="server" visible="false">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel19" runat="server" Text="Responses:" />
			<asp:DropDownList id="InitialOrAllResponsesList" runat="server" />
		</td>
	</tr>
</table>
<EW:GlobalizedLabel id="Globalizedlabel17" runat="server" Text=" " />
<SMWC:SkinTextImageButton id="GetReportButton" runat="server" ResourceIDPage="GetReportButton" />
<asp:LinkButton id="btnGetReport" runat="server" />
