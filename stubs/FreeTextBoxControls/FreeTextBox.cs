// Stand-in for the FreeTextBox editor: a <textarea> server control that posts back its HTML text; toolbar settings are kept as given.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace FreeTextBoxControls
{
	public enum BreakMode
	{
		Paragraph,
		LineBreak
	}

	public enum ResourceLocation
	{
		ExternalFile
	}

	public enum TabMode
	{
		InsertSpaces
	}

	public enum ToolbarStyleConfiguration
	{
		OfficeXP
	}

	/// <summary>
	/// A box for HTML text, shown as a text area of DownLevelCols by DownLevelRows. The text
	/// survives post-backs; the editing options and toolbars are kept for the page to read.
	/// </summary>
	[ValidationProperty("Text")]
	public class FreeTextBox : WebControl, IPostBackDataHandler
	{
		private readonly ToolbarCollection toolbars = new ToolbarCollection();

		public FreeTextBox() : base(HtmlTextWriterTag.Textarea)
		{
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		public int DownLevelCols
		{
			get { return (int?)ViewState["DownLevelCols"] ?? 50; }
			set { ViewState["DownLevelCols"] = value; }
		}

		public int DownLevelRows
		{
			get { return (int?)ViewState["DownLevelRows"] ?? 10; }
			set { ViewState["DownLevelRows"] = value; }
		}

		public BreakMode BreakMode { get; set; }
		public bool AutoParseStyles { get; set; }
		public ResourceLocation ButtonImagesLocation { get; set; }
		public ToolbarStyleConfiguration ButtonSet { get; set; }
		public bool ConvertHtmlSymbolsToHtmlCodes { get; set; }
		public string DesignModeCss { get; set; } = "";
		public bool EnableSsl { get; set; }
		public ResourceLocation JavaScriptLocation { get; set; }
		public bool RemoveScriptNameFromBookmarks { get; set; }
		public bool RemoveServerNameFromUrls { get; set; }
		public bool ShowTagPath { get; set; }
		public bool StripAllScripting { get; set; }
		public string SupportFolder { get; set; } = "";
		public TabMode TabMode { get; set; }
		public ResourceLocation ToolbarImagesLocation { get; set; }
		public bool UpdateToolbar { get; set; }

		public ToolbarCollection Toolbars
		{
			get { return toolbars; }
		}

		/// <summary>
		/// This stub always renders a plain text area, whatever the browser, toolbars or editing
		/// options are. FreeTextBox itself renders its toolbars and an HTML editing area for
		/// browsers that support one.
		/// </summary>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Cols, DownLevelCols.ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Rows, DownLevelRows.ToString());
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// A leading line break would be dropped by the browser, so one is written first.
			writer.Write("\r\n");
			writer.Write(HttpUtility.HtmlEncode(Text));
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null || posted == Text)
				return false;
			Text = posted;
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
		}
	}

	public class Toolbar
	{
		private readonly ToolbarItemCollection items = new ToolbarItemCollection();

		public ToolbarItemCollection Items
		{
			get { return items; }
		}
	}

	public class ToolbarCollection : CollectionBase
	{
		public void Add(Toolbar toolbar)
		{
			List.Add(toolbar);
		}
	}

	public class ToolbarItemCollection : CollectionBase
	{
		public void Add(ToolbarItem item)
		{
			List.Add(item);
		}
	}

	/// <summary>
	/// A toolbar button or menu; the kinds differ only by class.
	/// </summary>
	public abstract class ToolbarItem
	{
	}

	public class Bold : ToolbarItem { }
	public class BulletedList : ToolbarItem { }
	public class CreateLink : ToolbarItem { }
	public class FontFacesMenu : ToolbarItem { }
	public class FontForeColorsMenu : ToolbarItem { }
	public class FontSizesMenu : ToolbarItem { }
	public class Indent : ToolbarItem { }
	public class InsertRule : ToolbarItem { }
	public class Italic : ToolbarItem { }
	public class JustifyCenter : ToolbarItem { }
	public class JustifyFull : ToolbarItem { }
	public class JustifyLeft : ToolbarItem { }
	public class JustifyRight : ToolbarItem { }
	public class NumberedList : ToolbarItem { }
	public class Outdent : ToolbarItem { }
	public class RemoveFormat : ToolbarItem { }
	public class StrikeThrough : ToolbarItem { }
	public class SubScript : ToolbarItem { }
	public class SuperScript : ToolbarItem { }
	public class ToolbarSeparator : ToolbarItem { }
	public class Underline : ToolbarItem { }
	public class Unlink : ToolbarItem { }
}

namespace FreeTextBoxControls.Support
{
	/// <summary>
	/// What the requesting browser can do, read from its user-agent string.
	/// </summary>
	public class BrowserInfo
	{
		private bool isIE5plus;
		private bool isRichCapable;

		public static BrowserInfo GetBrowserInfo(HttpContext context)
		{
			BrowserInfo info = new BrowserInfo();
			string agent = context == null ? null : context.Request.UserAgent;
			if (string.IsNullOrEmpty(agent))
				return info;
			int msie = agent.IndexOf("MSIE ", StringComparison.Ordinal);
			double version;
			info.isIE5plus = agent.IndexOf("Trident/", StringComparison.Ordinal) >= 0
				|| (msie >= 0 && double.TryParse(agent.Substring(msie + 5).Split(';', ')')[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out version) && version >= 5);
			// Browsers with an HTML editing mode: IE 5+, Gecko, WebKit/Blink, Presto.
			info.isRichCapable = info.isIE5plus
				|| agent.IndexOf("Gecko/", StringComparison.Ordinal) >= 0
				|| agent.IndexOf("AppleWebKit/", StringComparison.Ordinal) >= 0
				|| agent.IndexOf("Presto/", StringComparison.Ordinal) >= 0;
			return info;
		}

		public bool IsIE5plus
		{
			get { return isIE5plus; }
		}

		public bool IsRichCapable
		{
			get { return isRichCapable; }
		}
	}
}
