/*
 * Lists predefined responses in a grid for the current agent and deletes one when the query string
 * asks for it. On first load, any delete named by respID with action=delete runs before the list
 * is loaded, so the grid already reflects it. Administrators see every response, other agents see
 * what GetByAgent returns for their ID, and with no current agent the list is empty. Owner names
 * are fetched per department or agent and cached in hashtables for the length of one load.
 */
namespace EvbeDex.SmarterTicket.SystemAdmin
{
	using System;
	using System.Data;
	

	public class frmPredefinedResponses : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddResponse;		
		protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;
		
		public frmPredefinedResponses()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Line breaks become literal \r\n and double quotes are backslashed, so the
			// confirmation text stays a valid JavaScript string literal.
			RegisterClientScriptBlock("DeleteMessage", String.Format(
				"<script language=javascript>\r\n<!--\r\nvar DeleteConfirmation = \"{0}\";\r\n//-->\r\n</script>", 
				PageString("DeleteConfirmation").Replace("\r\n", "\\r\\n").Replace("\"", "\\\"")));
			
			// Only columns 1 to 3 are relabeled, and this runs on every request, postbacks
			// included.
			HoverGridResults.Columns[1].HeaderText = PageString("Category");
			HoverGridResults.Columns[2].HeaderText = PageString("Description");
			HoverGridResults.Columns[3].HeaderText = PageString("Owner");
						
			if(!IsPostBack)
			{
				// Must run before LoadResponses, or the deleted response would still be listed.
				DoActions();
				LoadResponses();
			}
		}

		private void DoActions()
		{
			string ID = Request.QueryString["respID"];
			string action = Request.QueryString["action"];
			
			// The action is lowercased with the invariant culture, so "DELETE" or "Delete" also
			// triggers deletion.
			if(ID != null && ID.Length > 0 && action != null && action.Length > 0 && action.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "delete")
			{
				try
				{
					int respID = Convert.ToInt32(ID);
					// Non-administrators may delete only a response whose ID appears in their own
					// GetByAgent list. With no current agent, allowed stays false.
					bool allowed = HelperClasses.UserHelper.CurrentAgent != null && HelperClasses.UserHelper.CurrentAgent.IsAdministrator;
					if(!allowed && HelperClasses.UserHelper.CurrentAgent != null)
					{
						foreach(Data.PredefinedResponse r in Data.PredefinedResponse.GetByAgent(HelperClasses.UserHelper.CurrentAgent.AgentID, true))
						{
							if(r.PredefinedResponseID == respID)
								allowed = true;
						}
					}
					if(allowed)
						Data.PredefinedResponse.Delete(respID);
					else
						ResultFailure = PageString("ErrorFailedToDelete");
				}
				catch(Exception x) 
				{
					// A non-numeric respID makes Convert.ToInt32 throw and ends up here, giving
					// the same failure message plus a problem report.
					ResultFailure = PageString("ErrorFailedToDelete");
					HelperClasses.ProblemHandler.ReportProblem(x, "Failed to delete predefined response", true, false);
				}
			}
		}
		
		private void LoadResponses()
		{
			Data.PredefinedResponse[] responses = null;
			System.Collections.Hashtable deptHash = new System.Collections.Hashtable();
			System.Collections.Hashtable agentHash = new System.Collections.Hashtable();
			DataTable info = new DataTable();

			if(HelperClasses.UserHelper.CurrentAgent == null)
			{
				responses = new EvbeDex.SmarterTicket.Data.PredefinedResponse[0];
			}
			else if(HelperClasses.UserHelper.CurrentAgent.IsAdministrator)
			{
				responses = EvbeDex.SmarterTicket.Data.PredefinedResponse.GetAll();
			}
			else
			{
				responses = EvbeDex.SmarterTicket.Data.PredefinedResponse.GetByAgent(HelperClasses.UserHelper.CurrentAgent.AgentID, true);
			}
			
			info.Columns.Add("img", typeof(System.String));
			info.Columns.Add("category", typeof(System.String));
			info.Columns.Add("owner", typeof(System.String));
			info.Columns.Add("description", typeof(System.String));
			info.Columns.Add("deletelink", typeof(System.String));
			info.Columns.Add("editurl", typeof(System.String));
			
			foreach(Data.PredefinedResponse response in responses)
			{
				string owner = "";
				// A nonzero DepartmentID makes the department name the owner. Otherwise the
				// agent's user name is shown in parentheses.
				if(response.DepartmentID != 0)
				{
					// A missing key returns null, so only the first response for each department
					// triggers a lookup. Later responses reuse the cached name.
					object depts = deptHash[response.DepartmentID];
					
					if(depts == null)
					{
						depts = Data.Department.Get(response.DepartmentID).DepartmentName;
						deptHash[response.DepartmentID] = depts;
					}
					
					owner = (string)depts;
				}
				else
				{
					object agents = agentHash[response.AgentID];
					
					if(agents == null)
					{
						agents = Data.Agent.Get(response.AgentID).UserName;
						agentHash[response.AgentID] = agents;
					}
					
					owner = "(" + (string)agents + ")";
				}
				
				DataRow row = info.NewRow();

				row["img"] = Global.SelectedSkinVPath + "Images/Misc/IP.gif";
				
				// A blank or whitespace-only category is shown as "-".
				if(response.CategoryName.Trim().Length == 0)
				{
					row["category"] = "-";
				}
				else
				{
					row["category"] = response.CategoryName.Trim();
				}

				row["owner"] = owner;
				row["description"] = response.Name;

				// Owner and name get backslashes and single quotes escaped for the single-quoted
				// JavaScript string, then are HTML-encoded for the onclick attribute. The link
				// stores the text and a delete URL for this page, then calls ConfirmDelete.
				row["deletelink"] = string.Format("<a href=\"#\" onclick=\"ConfirmDeleteText='{0}'; ConfirmDeleteUrl='{1}'; ConfirmDelete(); return false;\">" + GlobalString("@deleteLower") + "</a>",
					Server.HtmlEncode(string.Format(PageString("Owner") + ": {0}\\r\\" + PageString("Description") + ": {1}", owner.Replace("\\", "\\\\").Replace("'", "\\'"), response.Name.Replace("\\", "\\\\").Replace("'", "\\'"))),                    
					string.Format("frmPredefinedResponses.aspx?respID={0}&action=delete", response.PredefinedResponseID));
				
				row["editurl"] = "frmPredefinedResponse.aspx?edit=" + response.PredefinedResponseID.ToString();
				
				info.Rows.Add(row);
			}
			
			// The sort is set on DefaultView, which is what binding the DataTable uses. Rows come
			// out ordered by category, then description, then owner.
			info.DefaultView.Sort = "category, description, owner";

			HoverGridResults.DataSource = info;
			HoverGridResults.DataBind();
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{  
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
