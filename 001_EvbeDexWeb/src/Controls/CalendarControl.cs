using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading;
using System.Globalization;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Render a calendar using JavaScript, and using text boxes to store
	/// the selected dates.
	/// </summary>
	[
	DefaultProperty("Text"), 
	ToolboxData("<{0}:CalendarControl runat=server></{0}:CalendarControl>")
	]
	public class CalendarControl : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// Used as both the client-side variable name and the prefix of element ids, so each
		/// instance on a page needs a distinct value.
		/// </summary>
		private string name = "cal";
		private string imagesPath = "../../Skins/_default/images/calendar/";
		private string[] dayHeaders = { "S", "M", "T", "W", "T", "F", "S" };
		private string[] monthNames = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
		
		private string text;

		/// <summary>
		/// Text box used to store the results of this control.
		/// </summary>
		public TextBox tbData;

		/// <summary>
		/// Event that gets raised when a date is selected from the calendar.
		/// </summary>
		public event EventHandler DateSelect;

		/// <summary>
		/// Class constructor.
		/// </summary>
		public CalendarControl()
		{
		}

		/// <summary>
		/// Initialize component.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			// Create result text box
			tbData = new TextBox();
			// The id is fixed at init time, so changing Name after OnInit does not rename this
			// box.
			tbData.ID = name + "Value";
			// Hidden from view; the client script keeps the selection here so it posts back with
			// the form.
			tbData.Style["display"] = "none";
			this.Controls.Add(tbData);
			
			base.OnInit(e);
		}

		/// <summary>
		/// Returns the calendars integer based starting date.  Notice that the months
		/// are based on 0 as January for the calendar object, but return a proper datetime
		/// object
		/// </summary>
		public DateTime StartDate
		{
			get
			{
				if(tbData == null)
					return DateTime.Now;

				try
				{
					// Expected layout is nine comma-separated fields: start year, month, day, end
					// year, month, day, then the year, month and "true" set by SetDateRange.
					string[] parts = tbData.Text.Split(',');
					if(parts.Length == 9)
					{
						// Months are stored zero-based for the client script, so 2024,0,15 becomes
						// 15 January 2024.
						return new DateTime(
							int.Parse(parts[0], CultureInfo.InvariantCulture),
							int.Parse(parts[1], CultureInfo.InvariantCulture) + 1,
							int.Parse(parts[2], CultureInfo.InvariantCulture),
							0,
							0,
							0);
					}
				}
				catch{}

				return DateTime.Now;
			}
		}

		/// <summary>
		/// Sets the startDate to the first day (00:00:00.000) of the start date and the end date to the last
		/// day at (23:59:59.999) of the ending date.
		/// </summary>
		public void SetDateRange(DateTime start, DateTime end)
		{
			// Month - 1 converts to the zero-based month the script expects; March 2024 is written
			// as 2024,2. Only the date parts are stored, not the time of day.
			tbData.Text = String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8}",
				start.Year,
				start.Month - 1,
				start.Day,
				end.Year,
				end.Month - 1,
				end.Day,
				end.Year,
				end.Month - 1,
				"true");
		}

		/// <summary>
		/// Returns the calendars integer based ending date.  Notice that the months
		/// are based on 0 as January for the calendar object, but return a proper datetime
		/// object
		/// </summary>
		public DateTime EndDate
		{
			get
			{
				if(tbData == null)
					return DateTime.Now;

				try
				{
					string[] parts = tbData.Text.Split(',');
					if(parts.Length == 9)
					{
						// Fields 3 to 5 hold the end date; 2024,11,31 reads back as 31 December
						// 2024.
						return new DateTime(
							int.Parse(parts[3], CultureInfo.InvariantCulture),
							int.Parse(parts[4], CultureInfo.InvariantCulture) + 1,
							int.Parse(parts[5], CultureInfo.InvariantCulture),
							0,
							0,
							0);
					}
				}
				catch{}

				return DateTime.Now;
			}
		}

		/// <summary>
		/// The text for the button
		/// </summary>
		[
		Category("Appearance"), 
		DefaultValue(""), 
		Bindable(true)
		]
		public string Text { get { return text; } set { text = value; } }

		/// <summary>
		/// The name of this control.  REQUIRED if multiple instances of a control are
		/// used on the same page.
		/// </summary>
		public string Name {get{return name;} set{name = value;}}

		private bool postBack = false;

		/// <summary>
		/// Should the selection perform a post back operation?
		/// </summary>
		public bool PostBack {get{return postBack;} set{postBack=value;}}

		/// <summary>
		/// The location of the calendar images
		/// </summary>
		public string ImagesPath 
		{
			get{return imagesPath;}
			set
			{
				string path = value;
				
				// Adds a trailing slash so file names can be appended directly; "img" becomes
				// "img/". An empty path stays empty.
				if(path.Length > 0 && !path.EndsWith("/"))
					path = path + "/";

				imagesPath = path;
			}
		}
		
		/// <summary>
		/// Headers for each day of the week.  Must have 7 entries, the first being Sunday
		/// </summary>
		public string[] DayHeaders {get{return dayHeaders;} set{dayHeaders = value;}}
		
		/// <summary>
		/// Headers for each month of the year.  Must have 12 entries, the first being January.
		/// </summary>
		public string[] MonthNames 
		{
			get
			{
				// The getter reads the current UI culture, not the value given to the setter;
				// Render uses the stored field.
				return Thread.CurrentThread.CurrentUICulture.DateTimeFormat.MonthNames;
			}
			set
			{
				monthNames = value;
			}
		}

		/// <summary>
		/// Calendar rendering methods
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			if(!Visible)
				return;

			// Render the child controls
			RenderChildren(output);
			// Element ids and script handlers all carry the name, so the client script can locate
			// this instance's table.
			output.WriteLine("<table id=\"{0}Table\" class=\"cal_calendar\">", this.name);
			output.WriteLine("<tr class=\"cal_header\">");			
			output.WriteLine("<td class=\"cal_cell\" onclick=\"changeMonth({0},-1)\"><img src=\"{1}monthDecrement.gif\"></td>", this.name, imagesPath);
			output.WriteLine("<td colspan=\"7\" class=\"cal_labelcell\"></td>");
			output.WriteLine("<td class=\"cal_cell\" onclick=\"changeMonth({0},1)\"><img src=\"{1}monthIncrement.gif\"></td>", this.name, imagesPath);
			output.WriteLine("</tr>");
			output.WriteLine("<tr class=\"cal_dayheader\">", this.name);			
			output.WriteLine("<td onclick=\"selectMonth({0})\" class=\"cal_week\"><img src=\"{1}monthSelect.gif\"></td>", this.name, imagesPath);
			// Assumes DayHeaders holds at least seven entries; fewer throws an index exception.
			for(int i = 0; i < 7; i++)
				output.WriteLine("<td class=\"cal_dayheader\">{0}</td>", this.dayHeaders[i]);
			output.WriteLine("</tr>");
			// Six week rows cover any month, since a month can span six calendar weeks.
			for(int w = 0; w < 6; w++)
			{
				output.WriteLine("<tr class=\"cal_week\">");
				output.WriteLine("<td onclick=\"selectWeek({0},{1})\"><img src=\"{2}weekselect.gif\"></td>", this.name, w, imagesPath);				
				for(int d = 0; d < 7; d++)
					output.WriteLine("<td class=\"day\"></td>");
				
				output.WriteLine("</tr>");
			}
			output.WriteLine("</table>");
			output.WriteLine("<script type=\"text/javascript\">");
			output.WriteLine("{0} = new Calendar(\"{0}\", new Date(), new Date());", this.name);
			// Needs at least twelve entries in the stored month names; the names are written
			// unescaped into script.
			output.WriteLine("{0}.monthLabels = new Array(\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\",\"{11}\",\"{12}\");", 
				this.name,
				this.monthNames[0], 
				this.monthNames[1],
				this.monthNames[2],
				this.monthNames[3],
				this.monthNames[4],
				this.monthNames[5],
				this.monthNames[6],
				this.monthNames[7],
				this.monthNames[8],
				this.monthNames[9],
				this.monthNames[10],
				this.monthNames[11]);
			output.WriteLine("{0}.dayLabels = new Array(\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\");", 
				this.name,
				this.dayHeaders[0],
				this.dayHeaders[1],
				this.dayHeaders[2],
				this.dayHeaders[3],
				this.dayHeaders[4],
				this.dayHeaders[5],
				this.dayHeaders[6]);
			// Written as a script boolean literal, so it must be "true" or "false".
			output.WriteLine("{0}.postBack = {1};", this.name, this.postBack ? "true" : "false");
			output.WriteLine("renderCalendar({0});", this.name);
			output.WriteLine("</script>");
		}

		/// <summary>
		/// Client-side event handler
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			// Raise event
			if(DateSelect != null)
				DateSelect(this, new EventArgs());
		}
	}
}
