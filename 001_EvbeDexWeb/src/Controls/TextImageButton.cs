/*
 * Renders a hyperlink whose href runs the page's postback script for this control, with an
 * optional image before its text. When the click posts back, ASP.NET calls RaisePostBackEvent
 * through IPostBackEventHandler, and that raises Click. Text and ImageURL are kept in ViewState,
 * so they survive the round trip.
 */
using System;
using System.ComponentModel;
using System.Web.UI;

namespace EvbeDex.Web.Controls
{
	#region Class: TextImageButton
	/// <summary>
	/// TextImageButton provides a simple hyperlink that renders Text. If available, an image in ImageURL is additionally rendered.
	/// It exposes basic click events used in .NET web development.
	/// </summary>

	[ToolboxData("<{0}:TextImageButton runat=server></{0}:TextImageButton>")]
	[DefaultProperty("Text"), DefaultEvent("Click")]
	public class TextImageButton : System.Web.UI.WebControls.WebControl, System.Web.UI.IPostBackEventHandler
	{
		[Bindable(true), DefaultValue(""), Category("Appearance")]
		public string Text
		{
			get { return (string)ViewState["Text"]; }
			set { ViewState["Text"] = value; }
		}
		
		[Bindable(true), DefaultValue(""), Category("Appearance")]
		public string ImageURL
		{
			get { return (string)ViewState["ImageURL"]; }
			set { ViewState["ImageURL"] = value; }
		}

		protected override void Render(System.Web.UI.HtmlTextWriter output) 
		{
			// The postback reference names this control, which is how the framework routes the
			// postback back to RaisePostBackEvent.
			output.AddAttribute("href", "javascript:" + Page.GetPostBackEventReference(this));

			if(CssClass != null && CssClass.Length > 0)
				output.AddAttribute("class", CssClass);

			output.RenderBeginTag("a");

			// When set, Text also becomes the image's alt attribute.
			if(ImageURL != null && ImageURL.Length > 0)
			{
				output.AddAttribute("src", ImageURL);
				if(Text != null && Text.Length > 0)
					output.AddAttribute("alt", Text);

				output.RenderBeginTag("img");
				output.RenderEndTag();
			}

			// Text is HTML-encoded. With no text, the raw ID is shown in brackets, e.g. ID
			// "btnSave" renders "[btnSave]".
			if(Text != null && Text.Length > 0)
				output.WriteEncodedText(Text);
			else
				output.Write("[{0}]", ID);
			
			output.RenderEndTag();
		}

		/// <summary>
		/// The posted event argument is ignored, and handlers always receive EventArgs.Empty.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument) 
		{
			if (Click != null) 
			{
				Click(this, EventArgs.Empty);
			}
		}

		public event EventHandler Click;
		protected virtual void OnClick(EventArgs e) 
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
		}

	}
	#endregion

}
