using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Com.Keyoti.RapidSpell;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// Summary description for frmDictionary.
	/// </summary>
	public class frmDictionary : HelperClasses.CustomPage
	{
		protected Web.Controls.CustomPageTitle Custompagetitle1;
		protected UserControls.SkinTextImageButton SaveButton;
		protected System.Web.UI.WebControls.DropDownList lstDictionary;
		protected System.Web.UI.WebControls.TextBox txtDictionary;

		public frmDictionary()
		{
			AdminOnly = true;
			SkinPart = "Standard";
		}

		/// <summary>
		/// Page Load event.
		/// </summary>
		/// <param name="sender">Object sending Event.</param>
		/// <param name="e">Arguments sent with Event.</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				LoadDictionaries();
			}
		}
		
		/// <summary>
		/// Loads the dictionary settings.
		/// </summary>
		public void LoadDictionaries()
		{
			lstDictionary.Items.Clear();
			
			HelperClasses.SpellCheckHelper.SpellCheckDictionaryInfo[] dictionaries = HelperClasses.SpellCheckHelper.GetAvailableDictionaries();
			
			// An empty value means use the language setting. Filenames are lowercased with the
			// invariant culture so they match the lowercased saved path.
			lstDictionary.Items.Add( new ListItem(PageString("DictUseLanguageSetting"), "") );
			foreach (HelperClasses.SpellCheckHelper.SpellCheckDictionaryInfo dictionary in dictionaries)
			{
				lstDictionary.Items.Add( new ListItem(dictionary.Name, dictionary.Filename.ToLower(CultureInfo.InvariantCulture)) );
			}
			try
			{
				// Settings are reread from the file so the selection reflects what was last saved.
				// If the saved path is null or not in the list, selection falls back to the
				// language setting.
				Global.Settings.Load(Settings.SettingsLocation.File);
			    lstDictionary.SelectedValue = Global.Settings.DictFilePath.ToLower(CultureInfo.InvariantCulture);
			}
			catch
			{
				try
				{
					lstDictionary.SelectedValue = "";
				}
				catch {}
			}			
			
			StringBuilder sb = new StringBuilder();
			
			// This must be the same path SaveButton_Click writes.
			string fileName = EvbeDex.Web.WebPath.PhysicalAppPath + "Config/UserDictionary.userdict";
			    
		  	UserDictionary spellCheckUserDictionary = new UserDictionary(fileName);
				  	
			ArrayList userDictionary = new ArrayList();
			
			spellCheckUserDictionary.ReadAll(userDictionary);
			
			// Words are shown sorted, one per line, with the final line break trimmed.
			userDictionary.Sort();
			foreach (string word in userDictionary)
				sb.AppendFormat("{0}\r\n", word.Trim());
				
			txtDictionary.Text = sb.ToString().Trim();
		}
		
		#region Web Form Designer generated code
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
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			this.Title = "<font color=red>[$TITLE]</font>";

			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		
		/// <summary>
		/// Saves the dictionary settings.
		/// </summary>
		/// <param name="sender">Object sending Event.</param>
		/// <param name="e">Arguments sent with Event.</param>
		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			// Remove the dictionary file if it exists
			string fileName = EvbeDex.Web.WebPath.PhysicalAppPath + "Config/UserDictionary.userdict";
			    
			try
			{
				// The file is removed first so the rewritten dictionary holds only the words now
				// in the box. Errors are ignored.
				File.Delete(fileName);
			}
			catch {}
			
			// Write the text to the dictionary file.
		  	UserDictionary spellCheckUserDictionary = new UserDictionary(fileName);
		  	
		  	string text = txtDictionary.Text;
		  	string strWord;
            
            // Splitting on '\n' leaves '\r' from CRLF lines, which Trim removes. Blank lines are
            // skipped.
            foreach (string word in text.Split('\n'))
            {
            	// Trim the word
            	strWord = word.Trim();
            	if (strWord.Length > 0)
            	{
            		spellCheckUserDictionary.AddWord(strWord);
            	}
            }
            
           	// The file is reloaded before saving so other settings in it keep their stored values
           	// and only DictFilePath changes.
           	Global.Settings.Load(Settings.SettingsLocation.File);
			Global.Settings.DictFilePath = lstDictionary.SelectedValue;
			Global.Settings.Save(Settings.SettingsLocation.File);

			ResultSuccess = PageString("SettingsSaved");
		}	
	}
}
