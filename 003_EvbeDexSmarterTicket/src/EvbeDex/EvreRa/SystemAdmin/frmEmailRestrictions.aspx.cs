/*
 * Lets an administrator edit the list of email patterns excluded from auto-responses, shown one
 * per line in a text box. The first request loads the stored DisableAutoResponse list into the
 * box. Save lowercases and splits the text; if any nonblank line does not split into exactly two
 * parts on '@', it hides the edit panel and shows a warning panel listing those lines instead of
 * storing anything. From the warning panel, SaveAnywayButton stores the text without that check
 * and CancelButton only swaps the panels back. After each store, the box is refilled from the
 * array that RefreshRestrictionList returns.
 */
using System;
using System.Collections;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Utility;

namespace EvbeDex.EvreRa.SystemAdmin
{
	/// <summary>
	/// Summary description for Page.
	/// </summary>
	public class frmEmailRestrictions : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
		/// <summary>
		/// These are resource keys passed to PageString, not display text.
		/// </summary>
		private const string PAGE_Title = "Title";
		private const string PAGE_Instructions = "AutoRespondExclusionListInstructions";
		private const string PAGE_InputWarning = "InputWarning";

		#region Server Control Declarations

		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveButton;
		protected EvbeDex.Web.Controls.AutoLabel SystemAdminLabel;
		protected EvbeDex.Web.Controls.AutoLabel SystemAdminUsernameLabel;
		protected System.Web.UI.HtmlControls.HtmlTable SysAdminSection1;
		protected System.Web.UI.WebControls.TextBox txtEmailPatternList;
		protected EvbeDex.Web.Controls.AutoLabel AutoRespondExclusionList;
		protected System.Web.UI.WebControls.Label CompactDatabaseStatusText;
		protected System.Web.UI.WebControls.Label ShrinkDatabaseStatusText;
		protected System.Web.UI.WebControls.Panel pnlExclusions;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SKINTEXTIMAGEBUTTON1;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SaveAnywayButton;
		protected EvbeDex.Web.Controls.CustomPageTitle CUSTOMPAGETITLE2;
		protected System.Web.UI.WebControls.Panel pnlWarning;
		protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton CancelButton;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected EvbeDex.Web.Controls.AutoLabel Note;
		protected System.Web.UI.WebControls.Label lblInputWarning;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected EvbeDex.Web.Controls.AutoLabel Warning;
		protected System.Web.UI.HtmlControls.HtmlTable Table7;
		protected EvbeDex.Web.Controls.AutoLabel AffectedEntries;
		protected System.Web.UI.HtmlControls.HtmlTable Table6;
		protected System.Web.UI.HtmlControls.HtmlTable Table8;
		protected System.Web.UI.WebControls.Label lblSuspectEntries;
		protected System.Web.UI.WebControls.Label lblAutoRespondInstructions;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.WebControls.Table tblEmailRestrictions;
		protected System.Web.UI.HtmlControls.HtmlTable SysAdminSection2;

		#endregion

		#region Main

		public frmEmailRestrictions()
		{
			// Set in the constructor so both values are in place before OnInit or any page event
			// runs.
			AdminOnly = true;
			SkinPart = "Standard";
     		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.SaveButton.Click += new System.EventHandler (this.SaveButton_Click);
			this.SaveAnywayButton.Click += new System.EventHandler (this.SaveAnywayButton_Click);
			this.CancelButton.Click += new System.EventHandler (this.CancelButton_Click);
			this.Title = "<font color=red>[" + "$TITLE" + "]</font>";

			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		#region Page Events

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only on the first request; on postback the box keeps what the user typed, so the
			// save handlers read the edited text rather than the stored list.
			if(!IsPostBack)
			{
				Title = PageString(PAGE_Title);
				lblAutoRespondInstructions.Text = PageString(PAGE_Instructions);

				string[] sList = EvbeDex.SmarterTicket.Data.EmailRestriction.RestrictionList(EvbeDex.SmarterTicket.Data.EmailRestriction.Restriction.DisableAutoResponse);

				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				int iPos = 0;

				foreach(string s in sList)
				{
					sb.Append(s);
					if(iPos++ < sList.Length - 1)
						sb.Append(System.Environment.NewLine);
				}
				txtEmailPatternList.Text = sb.ToString();				
			}
		}

		#endregion

		#region Save Processing

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			// NewLine.ToCharArray() makes Split break on '\r' and '\n' separately, so the CRLF
			// between two lines yields an empty string between them; the blank check below skips
			// those.
			string[] splitRecords = StringUtilities.GlobalToLower(txtEmailPatternList.Text).Split(System.Environment.NewLine.ToCharArray());

			ArrayList alSuspectEntries = new ArrayList();
			foreach (string record in splitRecords)
			{
				if (record.Trim().Length > 0)
				{
					string tmpString = record.Trim();
					if (tmpString.Split('@').Length != 2)
						alSuspectEntries.Add(record);
				}
			}

			if (alSuspectEntries.Count > 0)
			{
				pnlExclusions.Visible = false;
				pnlWarning.Visible = true;
				// Suspect lines are shown untrimmed and joined with <br/>, and the method returns
				// before anything is stored.
				lblSuspectEntries.Text = StringUtilities.ToList((string[])(alSuspectEntries.ToArray(typeof(string)) as System.String[]), "<br/>");
				lblInputWarning.Text = PageString(PAGE_InputWarning);
				return;
			}

			ResultSuccess = GlobalString("@SettingsSaved");

			// The whole split array is handed over, including the empty strings from CRLF breaks,
			// and the returned array replaces the box contents.
			splitRecords = EvbeDex.SmarterTicket.Data.EmailRestriction.RefreshRestrictionList(EvbeDex.SmarterTicket.Data.EmailRestriction.Restriction.DisableAutoResponse, splitRecords);

			txtEmailPatternList.Text = StringUtilities.ToList(splitRecords, System.Environment.NewLine);
		}

		private void SaveAnywayButton_Click(object sender, System.EventArgs e)
		{
			// Restores the edit panel and stores the same lowercased split as Save, but without
			// the '@' check.
			pnlExclusions.Visible = true;
			pnlWarning.Visible = false;

			string[] splitRecords = StringUtilities.GlobalToLower(txtEmailPatternList.Text).Split(System.Environment.NewLine.ToCharArray());

			splitRecords = EvbeDex.SmarterTicket.Data.EmailRestriction.RefreshRestrictionList(EvbeDex.SmarterTicket.Data.EmailRestriction.Restriction.DisableAutoResponse, splitRecords);

			txtEmailPatternList.Text = StringUtilities.ToList(splitRecords, System.Environment.NewLine);
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			// Only swaps the panels back; nothing is stored.
			pnlExclusions.Visible = true;
			pnlWarning.Visible = false;
		}

		#endregion
	}
}
