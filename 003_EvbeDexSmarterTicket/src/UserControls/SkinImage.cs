/*
 * Renders a bare img tag whose src is the selected skin's Images folder plus ImageFile. In the
 * designer it points at a fixed default-skin path instead. ImageFile is held in a plain field, so
 * view state does not carry it across postbacks.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.SmarterTicket.UserControls
{
	/// <summary>
	/// Skin-friendly image control.
	/// </summary>
	[
	DefaultProperty("ImageFile"),
	ToolboxData("<{0}:SkinImage runat=server ImageFile=\"\" />")
	]
	public class SkinImage : WebControl
	{
		private string text;

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue("")
		]
		public string ImageFile
		{
			get
			{
				return text;
			}

			set
			{
				text = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			if (Site != null && Site.DesignMode) {
				output.Write("<img src=\"/SMWeb2/Skins/_default/Images/" + this.ImageFile + "\" align=absMiddle border=0>");
				return;
			}
			output.Write("<img src=\"" + Global.SelectedSkinVPath + "Images/" + this.ImageFile + "\" align=absMiddle border=0>");
		}
	}
}
