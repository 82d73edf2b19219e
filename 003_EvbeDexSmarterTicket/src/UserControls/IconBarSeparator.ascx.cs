/*
 * Draws the separator image for the icon bar: a fixed default-skin path at design time, otherwise
 * a path built from Global.SelectedSkinVPath.
 */
namespace EvbeDex.SmarterTicket.UserControls
{
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

    [
        DefaultProperty("Text"),
    ToolboxData("<{0}:IconBarSeparator runat=server />"), 
    ]
    public class IconBarSeparator : System.Web.UI.WebControls.WebControl {
        protected override void Render(System.Web.UI.HtmlTextWriter output) {
            if(this.Site != null && this.Site.DesignMode) {
                output.Write(" <img src=\"/SMWeb2/Skins/_default/Images/Icons/Sep.gif\" align=absMiddle> ");
                return;
            }
            // The skin path is joined to "Images/..." with no separator, so it needs its trailing
            // slash.
            output.Write(" <img src=\"" + Global.SelectedSkinVPath + "Images/Icons/Sep.gif\" align=absMiddle> ");
        }
    }
}
