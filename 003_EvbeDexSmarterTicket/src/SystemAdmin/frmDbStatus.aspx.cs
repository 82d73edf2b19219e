using System;
using System.Web;
using System.Web.UI;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmDbStatus.
	/// </summary>
	public class frmDbStatus : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			GetDbStatus();
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		///<summary>Gets the status of the database, bad tickets, etc</summary>
		private void GetDbStatus()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			int failedCount = 0;
			int passedCount = 0;

			// References with non-zero FailedRecords are listed with their list query; the rest
			// are only counted.
			foreach (SqlReference reference in GeneralQueries.GetDbStatus())
			{
				if (reference.FailedRecords != 0)
				{
					// {3} adds the plural ending: 1 gives "1 failed record", 3 gives "3 failed
					// records".
					sb.AppendFormat("{0}:\r\n{1} failed record{3}\r\n{2}\r\n\r\n", reference.ToString(), reference.FailedRecords, reference.GenerateListQuery(), reference.FailedRecords == 1 ? string.Empty : "s");
					failedCount ++;
				}
				else
				{
					passedCount++;
				}
			}

			sb.AppendFormat("{0} passed, {1} failed", passedCount, failedCount);

			// The pre block keeps the \r\n line breaks visible in the browser.
			Response.Write(string.Format("<pre>{0}</pre>", sb.ToString()));
		}
	}
}
