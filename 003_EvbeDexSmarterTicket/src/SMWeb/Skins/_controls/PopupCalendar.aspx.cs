namespace SMWeb.Skins._controls
{
	using System;
	using System.Web.UI.WebControls;
	using System.Threading;
	using System.Text.RegularExpressions;
	using EvbeDex.SmarterTicket.HelperClasses;

	/// <summary>
	/// Summary description for PopupCalendar.
	/// </summary>
	public class PopupCalendar : CustomPage
	{
		protected System.Web.UI.WebControls.Table Table3;
		protected System.Web.UI.WebControls.Table Table2;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label lblPrevMonth;
		protected System.Web.UI.WebControls.Label lblNextMonth;

		private DateTime workingDate;

		public PopupCalendar()
		{
			// Set in the constructor, so the skin part is in place before any lifecycle event
			// runs.
			SkinPart = "Plain";
		}

		// Form field reference from the query string, limited to characters of a plain script member path
		private string FormLocation
		{
			get
			{
				string formloc = Request.QueryString["formloc"];
				if (formloc == null) return string.Empty;
				// Only letters, digits, underscores, dots and square brackets survive. For
				// example, "forms[0].due;x" becomes "forms[0].duex".
				return Regex.Replace(formloc, @"[^A-Za-z0-9_\.\[\]]", "");
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The filtered FormLocation is spliced into the opener reference. The picked date is
			// written to that field's value before the popup closes.
			this.RegisterClientScriptBlock("calscript", "<SCRIPT language=\"javascript\">\r\nfunction close_calendar(caldate)\r\n{\r\n\tself.opener." + FormLocation + ".value = caldate;\r\n\twindow.close();\r\n}\r\n</SCRIPT>");
			this.Title = EvbeDex.Web.ResourceManager.GetGlobalResourceString("Skins._controls.PopupCalendar_TITLE");
			CreateCalendar();
		}
		private void CreateCalendar()
		{
			DateTime FirstOfCurMonth;
			int DaysInMonth, FirstDayDow, StartDay, DisplayDate;
			string DateString;
			// test for incoming date
			try
			{
				// set the user date working date for the calendar object to incoming Date string from the query string
				DateString = Request.QueryString["date"].ToLower(System.Globalization.CultureInfo.InvariantCulture).Replace(".", Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator);
				workingDate = DateTime.Parse(DateString);
			}
			catch
			{
				// Incoming test failed. Must be the first time through OR user fudged something.
				// Remedy: use the current date as the date to work the calendar on
				workingDate = DateTime.Now;
			}
			// AddMonths clamps the day to the target month, so Jan 31 moves to Feb 28 or 29.
			DateTime NextMonthRawDate = workingDate.AddMonths(1);
			DateTime PrevMonthRawDate = workingDate.AddMonths(-1);
			// Add in the extra day 
			//   -- the real number of days is still the instance number but AddDay has to see it for the subscript loop that adds the days
			DaysInMonth = DateTime.DaysInMonth(workingDate.Year, workingDate.Month) + 1;
			FirstOfCurMonth = new DateTime(workingDate.Year, workingDate.Month, 1);
			// StartDay is the column of the first day, with Sunday in column 0.
			FirstDayDow = (int)FirstOfCurMonth.DayOfWeek; // 0 (== Sun) to 6 (== Sat)
			if (FirstDayDow == 7)
				StartDay = 0;
			else
				StartDay = FirstDayDow;
			// Add a date header to the calendar -- This is NOT a link anymore
			Label1.Text = workingDate.ToString("MMMM, yyyy");
			// Have the UI enable the Weekday names for the selected month
			for (int r = 0; r < 7; r++)
			{
				// Headers are indexed from Sunday to match the DayOfWeek columns, whatever the
				// culture's first day of week.
				Table2.Rows[0].Cells[r].Text = Thread.CurrentThread.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[r];
			}
			
			// add the days to the calendar
			DisplayDate = 1;
			// Six week rows fit every month. A 31-day month starting on Saturday puts day 1 in row
			// 1 and days 30 and 31 in row 6. Table2 therefore needs rows 0..6 with 7 cells each.
			for (int k = 0; k <= 5; k++)
			{
				if (k == 0) // if this is the first iteration of the outer loop then fill the first week from its start day
				{
					for (int j = StartDay; j <= 6; j++) 
					{
						if (DisplayDate == DaysInMonth) // if we hit the last day of the month then exit the inner loop
							break;
						// Format the current subscript to be the date formatted prior to appending to the link URL
						DateTime calDate = new DateTime(workingDate.Year, workingDate.Month, DisplayDate);
						string DateLink = "<A  class=\"calday\" HREF=\"javascript:close_calendar('" + calDate.ToShortDateString() + "')\">&nbsp;" + DisplayDate + "&nbsp;</A>";
						Table2.Rows[k + 1].Cells[j].Text = DateLink;
						DisplayDate = DisplayDate + 1;
					}
				}
				else // the rest of the display weeks are simpler
				{
					for(int l = 0; l <= 6; l++)
					{
						if (DisplayDate != DaysInMonth) // only add up to the last day of the month
						{
							DateTime currentSubScript = new DateTime(workingDate.Year, workingDate.Month, DisplayDate);
							string DateLink = "<A class=\"calday\" HREF=\"javascript:close_calendar('" + currentSubScript.ToShortDateString() + "')\">&nbsp;" + DisplayDate + "&nbsp;</A>";
							Table2.Rows[k + 1].Cells[l].Text = DateLink;
							DisplayDate = DisplayDate + 1;
						}
					}
				}
			}
			// Build the next and previous links
			DateString = NextMonthRawDate.ToShortDateString();
			// Slashes become dots for the query string; the date parsing above reverses this.
			DateString = DateString.Replace("/", ".");
			int RawUrlLastChar = Request.RawUrl.IndexOf("?");
			string RawUrl;
			// Drops any existing query string so the new date and formloc are not appended twice.
			if ( RawUrlLastChar > 0 )
			{
				RawUrl = Request.RawUrl.Remove(RawUrlLastChar, Request.RawUrl.ToString().Length - RawUrlLastChar);
			}
			else
			{
				RawUrl = Request.RawUrl;
			}
			lblNextMonth.Text = "<a class='caltopbutton' href=\"" + RawUrl + "?date=" + DateString + "&formloc=" + FormLocation + "\">" + GlobalString("@Next") + " <img align=absmiddle border=0 alt='" + GlobalString("@Next") + "' src='" + EvbeDex.SmarterTicket.Global.SelectedSkinVPath + "Images/Icons/ArrowRight.gif'></a>";

			DateString = PrevMonthRawDate.ToShortDateString();
			DateString = DateString.Replace("/", ".");
			RawUrlLastChar = Request.RawUrl.IndexOf("?");
			if ( RawUrlLastChar > 0 )
			{
				RawUrl = Request.RawUrl.Remove(RawUrlLastChar, Request.RawUrl.ToString().Length - RawUrlLastChar);
			}
			else
			{
				RawUrl = Request.RawUrl;
			}
			lblPrevMonth.Text = "<a class='caltopbutton' href=\"" + RawUrl + "?date=" + DateString + "&formloc=" + FormLocation + "\"><img align=absmiddle border=0 alt='" + GlobalString("@Prev") + "' src='" + EvbeDex.SmarterTicket.Global.SelectedSkinVPath  + "Images/Icons/ArrowLeft.gif'> " + GlobalString("@Prev") + "</a>";
		}

		public static bool IsDate(string strDate)
		{
			bool ret = true;
			try
			{
				DateTime.Parse(strDate);
			}
			catch (System.FormatException)
			{
				ret = false;
			}
			return ret;
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
