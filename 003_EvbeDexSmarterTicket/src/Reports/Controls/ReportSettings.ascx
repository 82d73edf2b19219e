<%@ Control Language="c#" AutoEventWireup="false" Inherits="EvbeDex.SmarterTicket.Reports.Controls.ReportSettingsControl" %>
<%@ Register TagPrefix="EW" Namespace="EvbeDex.Web.Controls" Assembly="EvbeDex.Web" %>
<%@ Register TagPrefix="SMWC" Namespace="EvbeDex.SmarterTicket.UserControls" Assembly="SmarterTicket" %>
<EW:GlobalizedLabel id="Globalizedlabel1" runat="server" />
<SMWC:PopupCalendar id="calStartDate" runat="server" />
<EW:GlobalizedLabel id="Globalizedlabel2" runat="server" />
<SMWC:PopupCalendar id="calEndDate" runat="server" />
<table>
	<tr id="FilterRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel3" runat="server" />
			<asp:Label id="FilterTypeValue" runat="server" />
			<asp:DropDownList id="FilterList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="GroupByTimeRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel4" runat="server" />
			<asp:DropDownList id="GroupByTimeList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="GroupByTypeRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel5" runat="server" />
			<asp:DropDownList id="GroupByTypeList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="ColumnChecksRowAgents" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel6" runat="server" />
			<asp:CheckBoxList id="ColumnsCheckboxListAgents" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="ColumnChecksRowGroups" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel7" runat="server" />
			<asp:CheckBoxList id="ColumnsCheckboxListGroups" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="ColumnChecksRowDepartments" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel8" runat="server" />
			<asp:CheckBoxList id="ColumnsCheckboxListDepartments" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="SortByRowAgents" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel9" runat="server" />
			<asp:DropDownList id="SortByAgents" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="SortByRowGroups" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel10" runat="server" />
			<asp:DropDownList id="SortByGroups" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="SortByRowDepartments" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel11" runat="server" />
			<asp:DropDownList id="SortByDepartments" runat="server" />
		</td>
	</tr>
</table>
<asp:Label id="SortCommandText" runat="server" />
<table>
	<tr id="SortByTimeLength" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel12" runat="server" />
			<asp:DropDownList id="SortByTime" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="MaxRows" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel13" runat="server" />
			<asp:DropDownList id="MaxRowsList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="TotalOrAverage" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel14" runat="server" />
			<asp:DropDownList id="TotalOrAverageList" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="TimeFilterRow" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel15" runat="server" />
			<asp:CheckBox id="TimeFilterEnabled" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel16" runat="server" />
			<asp:DropDownList id="TimeFilterFrom" runat="server" />
			<EW:GlobalizedLabel id="Globalizedlabel18" runat="server" />
			<asp:DropDownList id="TimeFilterTo" runat="server" />
		</td>
	</tr>
</table>
<table>
	<tr id="InitialOrAllResponses" runat="server">
		<td>
			<EW:GlobalizedLabel id="Globalizedlabel19" runat="server" />
			<asp:DropDownList id="InitialOrAllResponsesList" runat="server" />
		</td>
	</tr>
</table>
<EW:GlobalizedLabel id="Globalizedlabel17" runat="server" />
<SMWC:SkinTextImageButton id="GetReportButton" runat="server" />
<asp:LinkButton id="btnGetReport" runat="server" />
