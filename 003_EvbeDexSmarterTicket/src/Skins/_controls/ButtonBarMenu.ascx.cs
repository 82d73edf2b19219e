namespace EvbeDex.SmarterTicket.Skins._controls
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using ComponentArt.Web.UI;
	using HelperClasses;

	public class ButtonBarMenu : System.Web.UI.UserControl
	{
		protected ComponentArt.Web.UI.Menu PulldownMenu;
		/// <summary>
		/// Returns the same instance as the protected field, so a host filling it changes the
		/// rendered menu.
		/// </summary>
		public ComponentArt.Web.UI.Menu TheMenu
		{
			get {return PulldownMenu;}
		}

		#region Page Stuff

		private void Page_Load(object sender, System.EventArgs e)
		{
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
		#endregion
	}
}
