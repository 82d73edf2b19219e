/*
 * Renders a skin-aware link that wraps an optional icon and a label, and raises Click when its own
 * postback link is followed. Every setting lives in view state, so it survives postbacks. Render
 * chooses the link target and the label text. The postback reference it emits brings the round
 * trip back to RaisePostBackEvent.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.UserControls {
	/// <summary>
	/// Skin-friendly text/image button.
	/// </summary>
	[
	DefaultProperty("Text"),
	DefaultEvent("Click"),
	ToolboxData("<{0}:SkinTextImageButton runat=server></{0}:SkinTextImageButton>")
	]
	public class SkinTextImageButton : WebControl, IPostBackEventHandler {
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue("")
		]
		public string Text {
			get {
				return (string) ViewState["Text"];
			}

			set {
				ViewState["Text"] = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue("")
		]
		public string ResourceIDPage {
			get {
				return (string) ViewState["ResourceIDPage"];
			}

			set {
				ViewState["ResourceIDPage"] = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue("")
		]
		public string ResourceIDGlobal {
			get {
				return (string) ViewState["ResourceIDGlobal"];
			}

			set {
				ViewState["ResourceIDGlobal"] = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue("")
		]
		public string ImageFile {
			get {
				return (string) ViewState["ImageFile"];
			}

			set {
				ViewState["ImageFile"] = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue("True")
		]
		public bool ShowText {
			// An unset value reads as true, so the label shows unless it is explicitly turned off.
			get {
				if (ViewState["ShowText"] == null)
					return true;
				return (bool) ViewState["ShowText"];
			}

			set {
				ViewState["ShowText"] = value;
			}
		}

		[
		Bindable(true),
		Category("Behavior"),
		DefaultValue("")
		]
		public string NavigateURL {
			get {
				return (string) ViewState["NavigateURL"];
			}

			set {
				ViewState["NavigateURL"] = value;
			}
		}

		[
		Bindable(true),
		Category("Behavior"),
		DefaultValue("")
		]
		public string NavigateTarget {
			get {
				return (string) ViewState["NavigateTarget"];
			}

			set {
				ViewState["NavigateTarget"] = value;
			}
		}

		[
		Bindable(true),
		Category("Behavior"),
		DefaultValue("")
		]
		public string ClientSideScriptOnClick {
			get {
				return (string) ViewState["ClientSideScriptOnClick"];
			}

			set {
				ViewState["ClientSideScriptOnClick"] = value;
			}
		}

		/// <summary>
		/// Label source priority: global resource ID, then page resource ID, then Text. The page
		/// key uses the code-behind class (BaseType of the compiled page) with
		/// "EvbeDex.SmarterTicket." stripped. For example, class EvbeDex.SmarterTicket.Customer.KB
		/// with ResourceIDPage "Title" gives key "Customer.KB_Title".
		/// </summary>
		protected override void Render(HtmlTextWriter output) {
			string sResource = "";
			if (ResourceIDGlobal != null && ResourceIDGlobal.Length > 0) {
				sResource = ResourceManager.GetGlobalResourceString(ResourceIDGlobal);
			} else if (ResourceIDPage != null && ResourceIDPage.Length > 0) {
				string sRoot = "EvbeDex.SmarterTicket.";
				string sPage = this.Page.GetType().BaseType.ToString();
				if (sPage.StartsWith(sRoot))
					sPage = sPage.Substring(sRoot.Length);
				sResource = ResourceManager.GetGlobalResourceString(sPage + "_" + ResourceIDPage, sPage + "_");
			} else {
				sResource = Text;
			}

			// The href comes from the first non-empty of NavigateURL, then ClientSideScriptOnClick
			// (href "#" with the script as onclick), then a postback reference to this control.
			// NavigateTarget is applied only together with NavigateURL.
			if (NavigateURL != null && NavigateURL.Length > 0) {
				output.AddAttribute("href", NavigateURL);
				if (NavigateTarget != null && NavigateTarget.Length > 0)
					output.AddAttribute("target", NavigateTarget);
			} else if (ClientSideScriptOnClick != null && ClientSideScriptOnClick.Length > 0) {
				output.AddAttribute("href", "#");
				output.AddAttribute("onclick", ClientSideScriptOnClick);
			} else {
				output.AddAttribute("href", "javascript:" + this.Page.GetPostBackEventReference(this));
			}

			// Only CssClass and an onClick entry in Attributes are copied from the control's
			// settings, since base WebControl rendering is not called.
			if (CssClass != null && CssClass.Length > 0)
				output.AddAttribute("class", CssClass);

			if (this.Attributes["onClick"] != null && this.Attributes["onClick"] != "")
				output.AddAttribute("onClick", Attributes["onClick"]);
					
			// Start the A
			output.RenderBeginTag("a");

			// Attributes added after the anchor opens attach to this img tag. The design-time path
			// is fixed so that the icon shows without a selected skin.
			if (ImageFile != null && ImageFile.Length > 0) {
				if (Site != null && Site.DesignMode) {
					output.AddAttribute("src", "/SMWeb2/Skins/_default/Images/" + this.ImageFile);
				} else {
					output.AddAttribute("src", Global.SelectedSkinVPath + "Images/" + this.ImageFile);
				}
				output.AddAttribute("align", "absmiddle");
				output.AddAttribute("border", "0");
				output.RenderBeginTag("img");
				output.RenderEndTag();
			}
			if (ShowText) {
				// An empty label writes the control ID in brackets, for example " [SaveButton]",
				// so a missing resource is visible on the page.
				if (sResource != null && sResource.Length > 0) {
					output.Write(" " + sResource);
				} else {
					output.Write(" [{0}]", this.ID);
				}
			}
			output.RenderEndTag();	// </a>
		}

		/// <summary>
		/// The page calls this for a postback aimed at this control. The argument is ignored, and
		/// Click fires with empty args.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument) {
			if (Click != null)
				Click(this, EventArgs.Empty);
		}

		public event System.EventHandler Click ;

		/// <summary>
		/// Raises Click to any subscribers, passing empty args whatever e holds.
		/// </summary>
		protected virtual void OnClick(EventArgs e) {
			if (Click != null)
				Click(this, EventArgs.Empty);
		}
	}
}
