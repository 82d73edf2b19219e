using System;

namespace EvbeDex.Web
{
	/// <summary>
	/// Page base for holding head content, title and result messages across postbacks.
	/// </summary>
	public class CustomPageBase : System.Web.UI.Page
	{
		protected const string GLOBAL_ProductName_Enterprise = "@ProductName_Enterprise";
		protected const string GLOBAL_ProductName_Professional = "@ProductName_Professional";
		protected const string GLOBAL_ProductName_Free = "@ProductName_Free";
		protected const string GLOBAL_ProductName_Short = "@ProductName_Short";

		private string _headItems = "";
		public string HeadItems
		{
			get 
			{ 
				// An empty value is replaced by the common script tag, so assigning "" restores
				// that default instead of clearing it.
				if(_headItems.Length == 0)
					_headItems = "<script type=\"text/javascript\" src=\"" + EvbeDex.Web.WebPath.VirtualAppPath + "aspnet_client/CommonScripts.js\"></script>";
					
				return _headItems; 
			}
			set { _headItems = value; }
		}

		public void AddHeadItem(string newHeaderLine)
		{
			if(newHeaderLine != null && newHeaderLine.Length > 0)
			{
				// HeadItems is never empty here, so each new line is put on its own indented line
				// after what is already there.
				if(HeadItems.Length > 0)
					HeadItems += "\r\n\t\t";

				HeadItems += newHeaderLine.Trim();
			}
		}

		#region Properties
		public string PageTitle
		{
			get
			{
				object o = ViewState["___PageTitle"];
				return( (o == null) ? string.Empty : (string)o );
			}
			set { ViewState["___PageTitle"] = value; }
		}

		public string ResultSuccess
		{
			get 
			{ 
				object o = ViewState["___ResultSuccess"];
				return( (o == null) ? string.Empty : (string)o );
			}
			set 
			{ 
				if(value == null)
				{
					ViewState["___ResultSuccess"] = string.Empty;
				}
				else
				{
					ViewState["___ResultSuccess"] = value.Trim();
					// Setting a non-blank success message clears the failure message, and the
					// failure setter clears success the same way, so at most one of them is
					// non-empty. Setting blank clears only the one being set.
					if(value.Trim().Length > 0) // I know somewhat confusing interface... reversing the functionality from old site/mgmt just so that derived classes
						// just have to assign one, not do extra work to clear the other
						ViewState["___ResultFailure"] = string.Empty;
				}
			}
		}

		public string ResultFailure
		{
			get 
			{ 
				object o = ViewState["___ResultFailure"];
				return( (o == null) ? string.Empty : (string)o );
			}
			set 
			{ 
				if(value == null)
				{
					ViewState["___ResultFailure"] = string.Empty;
				}
				else
				{
					ViewState["___ResultFailure"] = value.Trim();
					if(value.Trim().Length > 0) // I know somewhat confusing interface... reversing the functionality from old site/mgmt just so that derived classes
						// just have to assign one, not do extra work to clear the other
						ViewState["___ResultSuccess"] = string.Empty;
				}
			}
		}
		
		// As different pages use different master pages, the partial page (user control) must
		// be aware of it's container.  For example, if it is in a configuration page, when it
		// updates the database, it shouldn't redirect back to password.aspx, but rather to config.aspx
		private string skinPart = "";
		public string SkinPart
		{
			get { return skinPart; }
			set { skinPart = value; }
		}
		#endregion

		/// <summary>
		/// The title is inserted as raw markup without encoding.
		/// </summary>
		public string SectionTitle
		{
			get
			{
				string title = Title;

				if(title.Length > 0)
				{
					return("<span class='titletext'><font size=3>" + title + "</font></span>");
				}

				return("");
			}
		}

		public static string ServerTimeString
		{
			get
			{
				return( "" );
			}
		}

		public string TipText
		{
			get
			{
				if( ViewState["___TipText"] == null )
					return "";
				else
					return ViewState["___TipText"].ToString();
			}
			set
			{
				ViewState["___TipText"] = value;
			}
		}

		public string Title
		{
			get
			{
				object o = ViewState["___Title"];
				return( (o == null) ? string.Empty : (string)o );
			}
			set { ViewState["___Title"] = value; }
		}
	}
}
