namespace EvbeDex.SmarterTicket.Reports
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EvbeDex.SmarterTicket.HelperClasses;


	/// <summary>
	///		Report page showing the current status by agent.
	///	</summary>
	public class CurrentStatusByAgent : CustomPage
	{
		#region Controls

		protected System.Web.UI.WebControls.Label lblAltMenu;
		protected System.Web.UI.WebControls.LinkButton btnRefresh;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;


		#endregion

		#region Member vars
			protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton RefreshButton;
			/// <summary>
			/// Renders the report. This page only decides when GenerateByAgent is called.
			/// </summary>
			protected EvbeDex.SmarterTicket.Reports.Charts.CurrentStatus CurrentStatus1;

		#endregion

		#region Construction and loads

		public CurrentStatusByAgent()
		{
			base.SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// On postback only RefreshButton_Click rebuilds the report, so it is generated at most
			// once per request.
			if(!IsPostBack)
			{
				CurrentStatus1.GenerateByAgent();
			}
		}

		#endregion

		#region General functions

		#endregion

		#region Control Events
		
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
			RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);

			base.Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
		}

		private void RefreshButton_Click(object sender, System.EventArgs e)
		{
			// Wired in InitializeComponent. This is the only path that regenerates the report
			// after the first load.
			CurrentStatus1.GenerateByAgent();
		}
	}
}
