/*
 * Runs a popup page that lets an agent pick a predefined response and hand it back to the window
 * that opened it. With a ResponseId in the query string, it loads that response and converts it to
 * HTML or plain text according to the UseNiceBox setting. It then escapes the text for a
 * single-quoted JavaScript string and registers a startup script that calls opener.DoPaste and
 * closes the popup. Without a ResponseId, it binds a grid of the responses visible to the current
 * user and builds a category filter list on the first load. Changing the filter rebuilds the grid.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket
{
	public class frmInsertPredefinedResponse : CustomPage
	{
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelTextImageButton;
		protected System.Web.UI.WebControls.Label TicketNumLabel;
		protected System.Web.UI.WebControls.TextBox NotesBox;
		protected System.Web.UI.WebControls.DropDownList FilterFor;
		protected Web.Controls.HoverGrid HoverGridResults;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;

		public frmInsertPredefinedResponse()
		{
			SkinPart = "Plain";
		}
		
		/// <summary>
		/// Picks the output format first and then the source format, so an HTML body can come back
		/// as plain text or the other way round. Every branch escapes single quotes, because the
		/// result is placed inside '...' in script. For example, a plain body It's\r\nok in plain
		/// mode becomes It\'s\\r\\nok.
		/// </summary>
		private string GetResponseText(PredefinedResponse response, bool returnAsHtml)
		{
			if (returnAsHtml)
			{
				if (response.IsHtml)
				{
					return response.BodyText.Replace("'","\\'").Replace("\r\n","\\r\\n");
				}
				else
				{
					// After the conversion to HTML, each remaining \n turns into <br/> and each \r
					// is dropped, so no raw line break reaches the script literal.
					return HtmlConverter.PlainTextToHtml(response.BodyText).Replace("'","\\'").Replace("\n","<br/>").Replace("\r","");
				}
			}
			else
			{
				if (response.IsHtml)
				{
					// An HTML body is reduced to plain text and trimmed before escaping.
					return HtmlConverter.HtmlToPlainText(response.BodyText).Trim().Replace("'","\\'").Replace("\r\n","\\r\\n");
				}
				else
				{
					return response.BodyText.Trim().Replace("'","\\'").Replace("\r\n","\\r\\n");
				}
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The presence of ResponseId chooses paste mode; without it the page runs in list
			// mode.
			if (Request.QueryString["ResponseId"] != null)
			{
				// send text back to the window
				int resID = int.Parse(Request.QueryString["ResponseId"]);
				PredefinedResponse pr = PredefinedResponse.Get(resID);

				string text = this.GetResponseText(pr, SmarterTicket.Global.Settings.UseNiceBox);

				// The opener window must define DoPaste, or the paste fails in the browser.
				string script = "opener.DoPaste('" + text + "'); window.parent.close();";
				this.Page.RegisterStartupScript("Startup", "<script language=\"javascript\">" + script + "</script>");
			}
			else 
			{
				// Returning false keeps Cancel from posting back; it only closes the popup.
				CancelTextImageButton.Attributes["onClick"] = "javascript:window.parent.close(); return false;";

				// Headers are set on every request, postbacks included, because they are not
				// restored from view state here.
				HoverGridResults.Columns[0].HeaderText = PageString("Category");
				HoverGridResults.Columns[1].HeaderText = PageString("Description");
				HoverGridResults.Columns[2].HeaderText = PageString("Owner");

				// On postback the filter handler rebuilds the grid, so this loads only the first
				// view.
				if (!IsPostBack) 
				{
					LoadResponses();
				}
			}
		}

		private void FillCategoryList()
		{
		}

		private void LoadResponses() 
		{
			// Collects distinct trimmed category names for the filter; Contains is case-sensitive.
			StringCollection categories = new StringCollection();	// Used for the filter list
			PredefinedResponse[] results = null;
			// These caches keep one lookup per department or agent however many responses share
			// it.
			Hashtable deptCache = new Hashtable();
			Hashtable nameCache = new Hashtable();

			// A request with no current agent gets an empty list. Administrators get every
			// response, and other agents get what GetByAgent returns.
			if (UserHelper.CurrentAgent == null)
				results = new PredefinedResponse[0]; // return it blank for customers for now
			else if (UserHelper.CurrentAgent.IsAdministrator)
			{
				results = PredefinedResponse.GetAll();
			}
			else
			{
				results = PredefinedResponse.GetByAgent(UserHelper.CurrentAgent.AgentID, true);
			}

			DataTable dt = new DataTable();
			dt.Columns.Add("category", typeof(string));
			dt.Columns.Add("owner", typeof(string));
			dt.Columns.Add("description", typeof(string));
			dt.Columns.Add("editurl", typeof(string));

			// Register the script that inserts the chosen response
			this.Page.RegisterClientScriptBlock("DoInsertScript", 
				string.Format(@"
				<script language=javascript>
				<!-- 
				function DoInsert(respID)
				{{
					opener.document.forms['frmMain'].elements['PredefResponseID'].value = respID;
					opener.__doPostBack('but1', '');
					window.parent.close();
				}}
				//-->
				</script>", EvbeDex.Web.WebPath.VirtualAppPath));

			foreach (PredefinedResponse pr in results) 
			{
				bool add = true;
				// An empty selected value, the "all categories" item, keeps every response; any
				// other value is matched ignoring case and surrounding spaces.
				if (this.FilterFor.SelectedItem != null)
				{
					if (this.FilterFor.SelectedValue.Trim().Length > 0)
					{
						if (pr.CategoryName.Trim().ToLower() != this.FilterFor.SelectedValue.Trim().ToLower())
						{
							add = false;
						}
					}
				}

				if (add) 
				{
					string ownerstring = "";
					// A nonzero DepartmentID shows the department name; otherwise the agent's user
					// name is shown in parentheses, for example "(jsmith)".
					if (pr.DepartmentID != 0)
					{
						// its a department one
						object o = deptCache[pr.DepartmentID];
						if (o == null)
						{
							o = Department.Get(pr.DepartmentID).DepartmentName;
							deptCache[pr.DepartmentID] = o;
						}
                        ownerstring = (string)o;
					}
					else 
					{
						// individual
						object o = nameCache[pr.AgentID];
						if (o == null) 
						{
							o = Agent.Get(pr.AgentID).UserName;
							nameCache[pr.AgentID] = o;
						}
						
						ownerstring = "(" + (string)o + ")";
					}

					DataRow row = dt.NewRow();

					// Uncategorised responses show "-" and add no filter entry.
					if (pr.CategoryName.Trim().Length == 0)
					{
						row["category"] = "-";
					}
					else 
					{
						row["category"] = pr.CategoryName.Trim();
						if (!categories.Contains(pr.CategoryName.Trim())) 
						{
							categories.Add(pr.CategoryName.Trim());
						}
					}
					row["owner"] = ownerstring;
					row["description"] = pr.Name;
					// The link points back to this page with ResponseId, which triggers paste
					// mode.
					row["editurl"] = "frmInsertPredefinedResponse.aspx?ResponseId=" + pr.PredefinedResponseID;
					
					dt.Rows.Add(row);
				}
			}
			
			// do the sorting then the binding
			dt.DefaultView.Sort = "category, description, owner";
			this.HoverGridResults.DataSource = dt;
			this.HoverGridResults.DataBind();
			
			// The list is built only while it is empty, so later reloads keep the user's
			// selection.
			if (this.FilterFor.Items.Count == 0)
			{
				this.FilterFor.Items.Clear();

				this.FilterFor.Items.Add(new ListItem(PageString("AllCategories"),""));
				ArrayList sortedCategories = new ArrayList();
				foreach (string s in categories)
				{
					sortedCategories.Add(s);
				}
				sortedCategories.Sort();

				foreach (string s in sortedCategories)
				{
					// Values are lowercased, so names that differ only in case share one entry,
					// and the first in sorted order wins.
					if (this.FilterFor.Items.FindByValue(s.ToLower()) == null)
					{
						this.FilterFor.Items.Add(new ListItem(s, s.ToLower()));
					}
				}
			}
			
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Event handlers are attached before base.OnInit runs, so Load reaches Page_Load.
		/// </summary>
		override protected void OnInit(EventArgs e)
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
			this.FilterFor.SelectedIndexChanged += new System.EventHandler(this.FilterFor_SelectedIndexChanged);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Rebuilds the grid using the newly selected category.
		/// </summary>
		private void FilterFor_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			LoadResponses();
		}
	}
}
