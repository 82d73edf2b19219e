/*
 * Configures a RapidSpell web launcher by choosing a .dict file under Skins\_dictionaries and
 * setting its parser, compound-word checking, GUI language and a shared user dictionary, and lists
 * the .dict files in that folder as SpellCheckDictionaryInfo records sorted by display name. The
 * dictionary comes from the DictFilePath setting, then the current UI culture, then that culture's
 * neutral language, then en-US. Both methods are static, and the private constructor keeps the
 * class from being instantiated.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvbeDex.Web;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Threading;


namespace EvbeDex.SmarterTicket.HelperClasses
{
	// Class used for spell checking functions
	public class SpellCheckHelper
	{
		private SpellCheckHelper()
		{
		}

		// Sets up a RapidSpellWeb dialog based on configuration
		public static bool SetupDictionaryControl(Com.Keyoti.RapidSpell.RapidSpellWebLauncher spell)
		{
			// Return characteristic
			bool ret = true;

			// Set the license key
			spell.LicenseKey = "YOUR-RAPIDSPELL-LICENSE-KEY";

			// Set the dictionary
			string dictFile = Global.Settings.DictFilePath.Trim();
			// Strips a trailing ".dict" so that "de-DE.dict" and "de-DE" name the same file; the
			// extension is added back on every check below.
			if(dictFile.Length > 5 && dictFile.EndsWith(".dict")) dictFile = dictFile.Substring(0, dictFile.Length - 5);
			// A configured name with no matching file is cleared, so the culture fallback below
			// runs instead.
			if(dictFile.Length > 0 && !File.Exists(WebPath.PhysicalAppPath + "Skins\\_dictionaries\\" + dictFile + ".dict"))
				dictFile = "";
			// Fallback example: UI culture "fr-CA" tries fr-CA.dict, then fr.dict, then en-US
			// without checking that it exists.
			if(dictFile.Length == 0)
			{
				// Determine the language
				if(File.Exists(WebPath.PhysicalAppPath + "Skins\\_dictionaries\\" + Thread.CurrentThread.CurrentUICulture.Name + ".dict"))
					dictFile = Thread.CurrentThread.CurrentUICulture.Name;
				else if(File.Exists(WebPath.PhysicalAppPath + "Skins\\_dictionaries\\" + Thread.CurrentThread.CurrentUICulture.Name.Split('-')[0] + ".dict"))
					dictFile = Thread.CurrentThread.CurrentUICulture.Name.Split('-')[0];
				else
					dictFile = "en-US";
			}
			// A false result only reports that the chosen file is missing; the path and options
			// are still set below.
			if(!File.Exists(WebPath.PhysicalAppPath + "Skins\\_dictionaries\\" + dictFile + ".dict"))
				ret = false;

			spell.DictFile = WebPath.PhysicalAppPath + "Skins\\_dictionaries\\" + dictFile + ".dict";

			// Set checking options
			switch(dictFile.ToLower(CultureInfo.InvariantCulture).Split('-')[0])
			{
				// Only the lowercased text before the first hyphen picks the options, so "de-AT"
				// and "DE" both land here; any other language leaves the control's parser and GUI
				// settings as they were.
				case "de":
					spell.LanguageParser = Com.Keyoti.RapidSpell.LanguageType.German;
					spell.CheckCompoundWords = true;
					spell.GuiLanguage = Com.Keyoti.RapidSpell.LanguageType.German;
					break;
				case "en":
					spell.LanguageParser = Com.Keyoti.RapidSpell.LanguageType.English;
					spell.CheckCompoundWords = false;
					spell.GuiLanguage = Com.Keyoti.RapidSpell.LanguageType.English;
					break;
				case "es":
					spell.LanguageParser = Com.Keyoti.RapidSpell.LanguageType.Spanish;
					spell.CheckCompoundWords = false;
					spell.GuiLanguage = Com.Keyoti.RapidSpell.LanguageType.Spanish;
					break;
				case "fr":
					spell.LanguageParser = Com.Keyoti.RapidSpell.LanguageType.French;
					spell.CheckCompoundWords = false;
					spell.GuiLanguage = Com.Keyoti.RapidSpell.LanguageType.French;
					break;
				case "nl":
					spell.LanguageParser = Com.Keyoti.RapidSpell.LanguageType.Dutch;
					spell.CheckCompoundWords = true;
					spell.GuiLanguage = Com.Keyoti.RapidSpell.LanguageType.Dutch;
					break;
				case "no":
					spell.LanguageParser = Com.Keyoti.RapidSpell.LanguageType.French;
					spell.CheckCompoundWords = true;
					spell.GuiLanguage = Com.Keyoti.RapidSpell.LanguageType.French;
					break;
				case "pt":
					spell.LanguageParser = Com.Keyoti.RapidSpell.LanguageType.Portuguese;
					spell.CheckCompoundWords = false;
					spell.GuiLanguage = Com.Keyoti.RapidSpell.LanguageType.Portuguese;
					break;
			}

			// Add user words
			spell.IncludeUserDictionaryInSuggestions = true;
            // One user dictionary under Config is used for every language.
            spell.UserDictionaryFile = WebPath.PhysicalAppPath + "Config/UserDictionary.userdict";

			// Return characteristic
			return ret;
		}

		// Returns a listing of available dictionaries
		public static SpellCheckDictionaryInfo[] GetAvailableDictionaries()
		{
			// Add to list
			ArrayList ret = new ArrayList();
			DirectoryInfo dinfo = new DirectoryInfo(WebPath.PhysicalAppPath + "Skins/_dictionaries");
			// Keying by display name makes the foreach below yield dictionaries in alphabetical
			// order; two files that resolve to the same name make Add throw.
			SortedList temp = new SortedList(32);
			SpellCheckDictionaryInfo info = null;
			string cultureID = "";
			string name = "";
			CultureInfo cult = null;
			foreach(FileInfo finfo in dinfo.GetFiles("*.dict"))
			{
				info = new SpellCheckDictionaryInfo();
				// The culture ID is the text before the first dot, e.g. "en-US.dict" gives
				// "en-US".
				cultureID = finfo.Name.Split('.')[0];
				name = cultureID;
				try
				{
					// An unknown culture name throws here; the empty catch keeps the raw ID as the
					// display name.
					cult = new CultureInfo(cultureID);
					name = cult.NativeName;
				}
				catch{}

				// Save
				info.CultureID = cultureID;
				info.Name = name;
				info.Filename = finfo.Name;
				info.Path = finfo.FullName;
				temp.Add(name, info);
			}

			// Sort the list
			foreach(string key in temp.Keys)
			{
				ret.Add(temp[key]);
			}

			// Return it as an array
			return (SpellCheckDictionaryInfo[]) ret.ToArray(typeof(SpellCheckDictionaryInfo));
		}

		#region class SpellCheckDictionaryInfo
		public class SpellCheckDictionaryInfo
		{
			public string CultureID;
			public string Name;
			public string Filename;
			public string Path;

			// Constructor
			public SpellCheckDictionaryInfo()
			{
			}
		}
		#endregion
	}
}
