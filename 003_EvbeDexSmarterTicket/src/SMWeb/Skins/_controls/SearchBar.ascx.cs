namespace SMWeb.Skins._controls
{
	using System;
	using System.Web.UI.WebControls;
	using EvbeDex.SmarterTicket.HelperClasses;

	///		<summary>
	///		Summary description for SearchBar.
	///		</summary>
	public class SearchBar : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox SearchText;
		protected System.Web.UI.WebControls.DropDownList FolderList1;
		protected System.Web.UI.WebControls.DropDownList FieldList2;
		protected System.Web.UI.WebControls.Label ControlsLabel;
		protected System.Web.UI.WebControls.LinkButton SearchGoButton;

		/// <summary>
		/// Ancestor walk to the nearest CustomPage; null when there is none.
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
		/// <summary>
		/// ShowControls runs on every load, postbacks included.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			ShowControls();
		}

		/// <summary>
		/// Keys are prefixed with the control's path. For example, ID "Go" looks up
		/// "Skins._controls.SearchBar_Go".
		/// </summary>
		protected string PageString (string ID)
		{
			return EvbeDex.Web.ResourceManager.GetGlobalResourceString("Skins._controls.SearchBar_" + ID);
		}
		public void ShowControls()
		{
		}

		#region Page Stuff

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
