/*
 * Configures a FreeTextBox rich-text editor control in one fixed way: editing options, a break
 * mode that follows the signed-in agent's HTMLBreakMode setting, three custom toolbars, and
 * scripts and button images loaded from files under the application's aspnet_client/FreeTextBox
 * folder. Setup needs a live HTTP request, since it reads HttpContext.Current.Request.
 */
using System;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class FreeTextBoxHelper
    {
        private FreeTextBoxHelper()
        {
        }

        public static void Setup(FreeTextBoxControls.FreeTextBox ftb)
        {
            // The new GUID in the query string makes the stylesheet URL different on every call,
            // so a browser cannot reuse a cached copy of the design-mode CSS.
            ftb.DesignModeCss = Web.WebPath.VirtualAppPath + @"Agent/DefaultFTBStyleSheet.aspx?g=" + Guid.NewGuid().ToString();
            ftb.ButtonSet = FreeTextBoxControls.ToolbarStyleConfiguration.OfficeXP;
            ftb.AutoParseStyles = true;
            ftb.BreakMode = FreeTextBoxControls.BreakMode.LineBreak;
            ftb.ConvertHtmlSymbolsToHtmlCodes = true;
            ftb.ShowTagPath = false;
            ftb.StripAllScripting = false;
            ftb.TabMode = FreeTextBoxControls.TabMode.InsertSpaces;
            ftb.UpdateToolbar = false;
            ftb.RemoveServerNameFromUrls = false;
            ftb.RemoveScriptNameFromBookmarks = false;
            // SSL mode is set to match whether the current request came over a secure connection.
            ftb.EnableSsl = System.Web.HttpContext.Current.Request.IsSecureConnection;

            // Only a signed-in agent with a nonzero ID overrides the line-break default set above.
            // The stored value "paragraph" selects paragraph breaks, and any other value,
            // including a missing one, keeps line breaks.
            if (UserHelper.CurrentAgent != null && UserHelper.CurrentAgent.AgentID != 0)
            {
                string atb;
                atb = AgentSetting.GetSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode);
                if (atb == "paragraph")
                {
                    ftb.BreakMode = FreeTextBoxControls.BreakMode.Paragraph;
                }
                else
                {
                    ftb.BreakMode = FreeTextBoxControls.BreakMode.LineBreak;
                }
            }

            // The default toolbars are cleared first so only the three built below appear, in this
            // order: font face, size and colour; character styles and format removal; then
            // alignment, lists, indenting, links and the horizontal rule.
            ftb.Toolbars.Clear();
            FreeTextBoxControls.Toolbar t;
            //Toolbar1
            t = new FreeTextBoxControls.Toolbar();
            t.Items.Add(new FreeTextBoxControls.FontFacesMenu());
            t.Items.Add(new FreeTextBoxControls.FontSizesMenu());
            t.Items.Add(new FreeTextBoxControls.FontForeColorsMenu());
            ftb.Toolbars.Add(t);
            //ToolBar2
            t = new FreeTextBoxControls.Toolbar();
            t.Items.Add(new FreeTextBoxControls.Bold());
            t.Items.Add(new FreeTextBoxControls.Italic());
            t.Items.Add(new FreeTextBoxControls.Underline());
            t.Items.Add(new FreeTextBoxControls.StrikeThrough());
            t.Items.Add(new FreeTextBoxControls.ToolbarSeparator());
            t.Items.Add(new FreeTextBoxControls.SuperScript());
            t.Items.Add(new FreeTextBoxControls.SubScript());
            t.Items.Add(new FreeTextBoxControls.RemoveFormat());
            ftb.Toolbars.Add(t);
            //ToolBar3
            t = new FreeTextBoxControls.Toolbar();
            t.Items.Add(new FreeTextBoxControls.JustifyLeft());
            t.Items.Add(new FreeTextBoxControls.JustifyCenter());
            t.Items.Add(new FreeTextBoxControls.JustifyRight());
            t.Items.Add(new FreeTextBoxControls.JustifyFull());
            t.Items.Add(new FreeTextBoxControls.ToolbarSeparator());
            t.Items.Add(new FreeTextBoxControls.BulletedList());
            t.Items.Add(new FreeTextBoxControls.NumberedList());
            t.Items.Add(new FreeTextBoxControls.Indent());
            t.Items.Add(new FreeTextBoxControls.Outdent());
            t.Items.Add(new FreeTextBoxControls.ToolbarSeparator());
            t.Items.Add(new FreeTextBoxControls.CreateLink());
            t.Items.Add(new FreeTextBoxControls.Unlink());
            t.Items.Add(new FreeTextBoxControls.InsertRule());
            ftb.Toolbars.Add(t);
            // With ExternalFile, the editor's script, button images and toolbar images are loaded
            // as files under SupportFolder.
            ftb.SupportFolder = Web.WebPath.VirtualAppPath + "aspnet_client/FreeTextBox";
            ftb.JavaScriptLocation = FreeTextBoxControls.ResourceLocation.ExternalFile;
            ftb.ButtonImagesLocation = FreeTextBoxControls.ResourceLocation.ExternalFile;
            ftb.ToolbarImagesLocation = FreeTextBoxControls.ResourceLocation.ExternalFile; 
        }    
    }
}
