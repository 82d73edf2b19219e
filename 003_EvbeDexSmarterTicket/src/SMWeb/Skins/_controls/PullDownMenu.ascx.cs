/*
 * Builds the top menu bar: Page_Load writes three literals that open a full-width one-row table,
 * split it into a left cell and a right-aligned cell, and close it. In PreRender, M1 is rebuilt as
 * the agent menu and M2 as the help menu from the enclosing CustomPage. This happens only when
 * that page's SkinPart is "SystemAdmin" or "Standard"; for any other skin part, both menus stay
 * empty.
 */
namespace SMWeb.Skins._controls
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using ComponentArt.Web.UI;
	using EvbeDex.SmarterTicket.HelperClasses;

	public class PullDownMenu : System.Web.UI.UserControl
	{
		protected ComponentArt.Web.UI.Menu M2;
		protected System.Web.UI.WebControls.Literal Lit1, Lit2, Lit3;
		protected ComponentArt.Web.UI.Menu M1;

		#region Page Stuff

		private void Page_Load(object sender, System.EventArgs e)
		{
			// With view state off, the menu items are not carried between postbacks, so PreRender
			// has to rebuild them on every request.
			this.EnableViewState = false;
			// Menu content
			Lit1.Text = "<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\"><tr height=33><td nowrap>";
			Lit2.Text = "</td><td align=\"right\">";
			Lit3.Text = "</td></tr></table>";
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
			this.PreRender += new System.EventHandler(this.PullDownMenu_PreRender);
		}
		#endregion

		/// <summary>
		/// Returns the nearest CustomPage ancestor, or null when there is none; PreRender reads
		/// SkinPart from it without a null check.
		/// </summary>
		public CustomPage ParentPage
		{
			get
			{
				CustomPage tst = null;
				System.Web.UI.Control si = this;
				while (!(si is CustomPage) && si != null)
				{
					si = si.Parent;
					if (si is CustomPage) tst = (CustomPage) si;
				}
				return tst;
			}
		}

		private void PullDownMenu_PreRender(object sender, System.EventArgs e)
		{
			CustomPage page = this.ParentPage;
			// Both menus are cleared first so that items from markup or an earlier build never
			// appear next to the built ones.
			M1.Items.Clear();
			M2.Items.Clear();
			if (page.SkinPart == "SystemAdmin")
			{
				MENU_Functions.BuildAgentMenu(M1, page);
				MENU_Functions.BuildHelpMenu(M2, page);
			}
			else if (page.SkinPart == "Standard")
			{
				MENU_Functions.BuildAgentMenu(M1, page);
				MENU_Functions.BuildHelpMenu(M2, page);
			}
		}
	}
}
