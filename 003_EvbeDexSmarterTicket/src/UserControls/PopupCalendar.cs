/*
 * A date entry control: a child text box holds the date text, DateValue keeps a copy in view
 * state, and a client script opens a popup calendar page in a new window. OnInit creates the text
 * box and registers the script before the base init runs. OnLoad copies the text box's text back
 * into DateValue. Render writes one of three things: plain text when disabled, a static preview in
 * the designer, or the text box plus a calendar image link. The link's onclick names FormName and
 * the text box, so FormName must match the page's form id.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Design;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls
{
	/// <summary>
	///		Summary description for PopupCalendar.
	/// </summary>
	[
	DefaultProperty("Text"), 
	ToolboxData("<{0}:PopupCalendar runat=server></{0}:PopupCalendar>")
	]
	public class PopupCalendar : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Created in OnInit. Before that it is null, which is why the DateValue setter checks it.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtDate;

		#region Properties

		[
		Bindable(true), 
		Category("Appearance"), 
		DefaultValue("")
		] 
		public string DateValue
		{
			get{
				return((string)ViewState["DateValue"]);
			}
			set{
				// The minimum and maximum dates, formatted by ToShortDateString in the current
				// culture, mean "no date". They are stored and shown as an empty string, so those
				// values never appear in the box.
				if(value == System.DateTime.MinValue.ToShortDateString() || value == System.DateTime.MaxValue.ToShortDateString())
				{
					ViewState["DateValue"] = "";
					if(txtDate != null)
						txtDate.Text = "";
				}
				else
				{
					ViewState["DateValue"] = value;
					if(txtDate != null)
						txtDate.Text = value;
				}
			}
		}

		[
		Bindable(true), 
		Category("Behavior"), 
		DefaultValue("Form1")
		]
		public string FormName
		{ 
			get
			{
				// An unset or empty name falls back to "frmMain", the id of the pages' form; it must
				// match the page's form or the script reference in Render will not resolve.
				if(ViewState["FormName"] == null || ViewState["FormName"].ToString() == "")
					return "frmMain";
				return((string)ViewState["FormName"]);
			}
			set{ ViewState["FormName"] = value; }
		}

		#endregion








		#region Methods

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Runs after OnInit has created txtDate, so the text box's current text replaces the
			// view-state copy.
			DateValue = txtDate.Text;
		}


		protected override void OnInit(EventArgs e)
		{
			txtDate = new TextBox();
			// Building the id from ClientID keeps text boxes distinct when a page holds several
			// calendars.
			txtDate.ID = String.Format("{0}_txtDate", ClientID);
			txtDate.Width = Unit.Pixel(78);
			txtDate.Style["Width"] = "78px";
			txtDate.Text = DateValue;
			this.Controls.Add(txtDate);

			// The fixed key "popupcalendar" means the script is registered once per page, however
			// many calendars there are. A JavaScript replace with a string pattern changes only
			// the first "/", so "a/b/c" is sent as "a.b/c".
			Page.RegisterClientScriptBlock("popupcalendar", String.Format(@"<SCRIPT language=javascript>
<!--
function show_calendar(formloc, caldate) 
{{
	caldate = caldate.replace(""/"","".""); 
	nWindow = window.open(""{0}Skins/_controls/PopupCalendar.aspx?date=""+caldate+""&formloc=""+formloc, 
		""PopupCalendar"", ""toolbar=0,width=255,height=250,resizable=0"");
}}
//-->
</SCRIPT>", WebPath.VirtualAppPath));

			base.OnInit (e);
		}


		protected override void Render(HtmlTextWriter output)
		{
			if(!Enabled)
			{
				// A disabled control shows read-only text: a resource string when there is no
				// date, otherwise the HTML-encoded date.
				if(DateValue == "")
					output.Write(Web.ResourceManager.GetGlobalResourceString("UserControls.CalendarDropDown_NoDate"));
				else
					output.Write(HttpUtility.HtmlEncode(DateValue));
				return;
			}

			if(Site != null && Site.DesignMode)
			{
				base.Render (output);
				output.Write(" <IMG align=absmiddle src=\"/BelneVo/Skins/_Default/Images/Misc/Cal.gif\" border=0>");
				return;
			}

			RenderChildren(output);	

			// Colons in UniqueID are turned into underscores to form the element names, so "a:b"
			// becomes "a_b". The onclick passes the form-qualified text box reference
			// "{FormName}.{name}" and that element's current value.
			output.Write(String.Format(@"
<a name=""{2}_btn""
	onclick=""show_calendar('{0}.{3}', {0}.{3}.value)"" 
	onmouseover='document[""{2}_img""].src = ""{1}Misc/Cal-h.gif""; return true;' 
	onmouseout='document[""{2}_img""].src = ""{1}Misc/Cal.gif""; return true;'> 
<IMG align=""absmiddle"" name=""{2}_img"" src=""{1}Misc/Cal.gif"" border=""0""></A>
", FormName, Global.SelectedSkinVPath + "Images/", UniqueID.Replace(':', '_'), txtDate.UniqueID.Replace(':', '_')));
		}

		#endregion








	}
}
