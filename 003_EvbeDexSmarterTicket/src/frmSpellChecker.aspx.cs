using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace EvbeDex.SmarterTicket
{
	public class frmSpellChecker: System.Web.UI.Page
	{
		protected Com.Keyoti.RapidSpell.RapidSpellWeb rapidSpellWeb;

		public string TheTitle { get { return EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_TITLE"); } }

		private void Page_Load(object sender, System.EventArgs e)
		{
            rapidSpellWeb.LicenseKey="YOUR_RAPIDSPELL_LICENSE_KEY";
            
            // Set the text of buttons and labels in the spellchecker popup window
            rapidSpellWeb.ChangeAllButton.Value = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_ChangeAll");
            rapidSpellWeb.ChangeButton.Value = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_Change");
            rapidSpellWeb.ChangeToLabel.Text = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_ChangeTo");
            rapidSpellWeb.FinishButton.Value = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_Finish");
            rapidSpellWeb.IgnoreButton.Value = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_Ignore");
            rapidSpellWeb.IgnoreAllButton.Value = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_IgnoreAll");
            rapidSpellWeb.SuggestionsLabel.Text = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_Suggestions");
            rapidSpellWeb.AddButton.Value = EvbeDex.Web.ResourceManager.GetGlobalResourceString("frmSpellChecker_Add");

            // Use a checker that also never suggests the case variants of the excluded words
            rapidSpellWeb.CheckerEngine = new MyChecker();
		}

		#region Web Form Designer generated code
		//This call is required by the ASP.NET Web Form Designer.
		protected override void OnInit(EventArgs e)
		{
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

        /// <summary>
        /// Checker that adds lower, upper and title case forms of the words that are never suggested
        /// </summary>
        public class MyChecker : Com.Keyoti.RapidSpell.RapidSpellChecker
        {
            public MyChecker()
            {
                // Capacity is three per word, since each word yields at most a lower, an upper and
                // a title case form.
                ArrayList addit = new ArrayList(dontSuggest.Length * 3);

                foreach (string s in dontSuggest)
                {
                    addit.Add(s.ToLower(System.Globalization.CultureInfo.InvariantCulture));
                    addit.Add(s.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
                    // Title case is skipped for one-letter words because it would equal the upper
                    // case form. For "woRD" the forms are "word", "WORD" and "Word".
                    if (s.Length > 1)
                        addit.Add(s.Substring(0, 1).ToUpper(System.Globalization.CultureInfo.InvariantCulture) + s.Substring(1).ToLower(System.Globalization.CultureInfo.InvariantCulture));
                }

                // The list is replaced, not extended, so a word's own mixed casing is no longer
                // excluded unless it matches one of the three forms. Duplicates are kept as they
                // are.
                dontSuggest = (string[])addit.ToArray(typeof(string));
            }
        }
		
	}
}
