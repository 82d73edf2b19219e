namespace SMWeb.Skins._controls
{
	using System;
	using Nevron.Chart;
	using Nevron.Chart.WebForm;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using EvbeDex.SmarterTicket.HelperClasses;
	using NevronChartWebForm  = Nevron.Chart.WebForm;

	///		<summary>
	///		Summary description for DiskUsageGraph.
	///		</summary>
	public class DiskUsageGraph : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label GraphLabel;

		/// <summary>
		/// Runs on every load, postbacks included.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            this.GetUsage();
		}

		/// <summary>
		/// Same ancestor walk as the other skin controls. Yields null when not placed under a
		/// CustomPage.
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
        public void GetUsage()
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
