/*
 * Admin-only list of every agent, rebuilt on each request. Grid headers that start with "$" are
 * replaced by page resources. For each agent, LoadAgents counts open tickets, builds an
 * active-status link, a delete link and an edit URL into a DataTable row, and binds the table to
 * the HoverGrid.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.UserControls;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	public class frmAgents : CustomPage
	{
      protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton AddAgent;
      protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton RefreshImageButton;
      protected EvbeDex.Web.Controls.HoverGrid HoverGridResults;
      public frmAgents()
      {
         this.SkinPart = "Standard";
         AdminOnly = true;
      }

      private void Page_Load(object sender, System.EventArgs e)
      {
         // A header such as "$Username" becomes the page resource for "Username". Headers without
         // "$" are left as they are.
         foreach(System.Web.UI.WebControls.DataGridColumn c in this.HoverGridResults.Columns)
         {
            if(c.HeaderText.StartsWith("$"))
            {
               c.HeaderText = this.PageString(c.HeaderText.Substring(1));
            }
         }
         // Runs on postbacks too, so the grid always reflects current data.
         LoadAgents();
      }
      #region Load view
      private void LoadAgents()
      {
         Agent[] agents = null;
         DataTable dt = new DataTable();

         agents = Agent.GetAll(false);
         
         dt.Columns.Add("img",typeof(string));
         dt.Columns.Add("Username",typeof(string));
         dt.Columns.Add("RealName", typeof(string));
         dt.Columns.Add("Tickets", typeof(int));
         dt.Columns.Add("ActiveGroups", typeof(string));
         dt.Columns.Add("LoggedInOut", typeof(string));
         dt.Columns.Add("deletelink", typeof(string));
			dt.Columns.Add("editurl", typeof(string));

         Ticket[] agTix;
         int cnt; int waitCount;
         AgentStatus ast;
         DataRow dr;

         foreach(Agent a in agents)
         {
            agTix = Ticket.GetByAgent(true, true, false, false, a.AgentID);
            cnt = 0; waitCount = 0;
            // Open tickets waiting on the customer go to waitCount, and other open tickets go to
            // cnt; closed tickets are ignored. Only cnt is shown, so 3 open tickets with 1 waiting
            // display as 2.
            foreach(Ticket t in agTix)
            {
               if(t.IsOpen && t.WaitingOnCustomer)
                  waitCount ++;
               else if(t.IsOpen)
                  cnt ++; 
            }
            ast= a.GetActiveStatus();
            dr = dt.NewRow();
            // Administrators and the primary admin get the admin icon; everyone else gets the user
            // icon.
            if(a.IsPrimaryAdmin || a.IsAdministrator)
               dr["img"]=Global.SelectedSkinVPath + "Images/Misc/Admin.gif";
            else
               dr["img"]=Global.SelectedSkinVPath + "Images/Misc/User.gif";
            dr["Username"] = a.UserName;
            dr["RealName"] = a.RealName;
            dr["Tickets"]=cnt;
            // Shows "-" only when the agent has no status entries at all. Otherwise both branches
            // build the same status link, spacing out slashes so that text such as "2/5" reads "2
            // / 5".
            if(ast.ActiveCount ==0 )
            {
               if (ast.Total==0)
               {
                  dr["ActiveGroups"] = "-";
               }
               else
               {
                  dr["ActiveGroups"] = String.Format("<a href='../Agent/frmActiveStatus.aspx?agentid={0}'>{1}</a>",a.AgentID,ast.ToString().Replace("/"," / "));                  
               }
            }
            else
            {
               dr["ActiveGroups"] = String.Format("<a href='../Agent/frmActiveStatus.aspx?agentid={0}'>{1}</a>",a.AgentID,ast.ToString().Replace("/"," / "));
            }               
            dr["LoggedInOut"] = a.WebActive ? "IN" : "OUT";
            // The primary admin gets "-" instead of a delete link. DataTable column lookup ignores
            // case when there is no exact match, so "deleteLink" writes the "deletelink" column.
            if (a.IsPrimaryAdmin)
            {
               dr["deleteLink"]="-";
            }
            else
            {
               dr["deletelink"] = String.Format("<a href=\"frmDeleteAgent.aspx?agentid={0}\">" + this.GlobalString("@deleteLower") + "</a>",a.AgentID);
            }
            // Points at frmAgent.aspx, which reads the "edit" query value to load this agent.
            dr["editurl"] = "frmAgent.aspx?edit=" + a.AgentID.ToString();
            dt.Rows.Add(dr);
         }
         // Binding the freshly built table replaces whatever the grid showed before.
         HoverGridResults.DataSource = dt;
         HoverGridResults.DataBind();
      }
      #endregion

		#region WebForm
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
         this.Title = "<font color=red>[$TITLE]</font>";
         this.Load += new EventHandler(Page_Load);
		}
		#endregion
	}
}
