using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// Literal control for displaying custom page titles defined by CustomPageBase
    /// derived classes.  Using this control on a pages that do not derive from
    /// CustomPageBase will have no effect.
    /// </summary>
    [
    ToolboxData("<{0}:CustomPageTitle runat=server></{0}:CustomPageTitle>"),
    DefaultProperty("Text")
    ]
    public class CustomPageTitle : Literal
    {
        /// <summary>
        /// Walks up the parent chain and returns the nearest CustomPageBase, or null when there is
        /// none.
        /// </summary>
        private CustomPageBase ParentPage
        {
            get
            {
                CustomPageBase customPageBase = null;
                Control control = this;
                // The loop also ends when it reaches the top of the tree and Parent returns null.
                while(!(control is CustomPageBase) && control != null)
                {
                    control = control.Parent;
                    CustomPageBase tempPage = control as CustomPageBase;
                    if(tempPage != null)
                        customPageBase = tempPage;
                }
                return customPageBase;
            }
        }
        
        protected override void Render(HtmlTextWriter output)
        {
            // Hack for Design mode
            if(Site != null && Site.DesignMode)
            {
                output.Write(" <div style=\"border: 1px solid black; background-color:yellow; color: black\">[<i>TITLE</i>]</div> ");
            }
            else
            {
                CustomPageBase parentPage = ParentPage;
                // Outside a CustomPageBase nothing is written.
                if(parentPage != null)
                    output.Write(parentPage.Title);
            }
        }
    }
}
