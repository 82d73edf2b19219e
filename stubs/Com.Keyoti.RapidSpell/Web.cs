// Stand-in for the RapidSpell web controls: a launcher button that opens the checker page in a popup, and the popup's checker control.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Com.Keyoti.RapidSpell
{
	/// <summary>
	/// A button that opens the checker page (RapidSpellWebPage, holding a RapidSpellWeb) in a
	/// popup for the field named by TextComponentName ("FormName.FieldName"). The options set
	/// here reach the popup through the server cache, under a key in the popup's URL.
	/// </summary>
	public class RapidSpellWebLauncher : WebControl
	{
		internal const string KeyParameter = "rsKey";
		private static readonly TimeSpan Lifetime = TimeSpan.FromHours(2);

		public RapidSpellWebLauncher() : base(HtmlTextWriterTag.Input)
		{
		}

		private T Get<T>(string name, T fallback)
		{
			object v = ViewState[name];
			return v == null ? fallback : (T)v;
		}

		public string TextComponentName { get { return Get("TextComponentName", ""); } set { ViewState["TextComponentName"] = value; } }
		public TextComponentInterfaceType TextComponentInterface { get { return Get("TextComponentInterface", TextComponentInterfaceType.TextBox); } set { ViewState["TextComponentInterface"] = value; } }
		public bool IgnoreXML { get { return Get("IgnoreXML", false); } set { ViewState["IgnoreXML"] = value; } }
		public string DictFile { get { return Get("DictFile", ""); } set { ViewState["DictFile"] = value; } }
		public string UserDictionaryFile { get { return Get("UserDictionaryFile", ""); } set { ViewState["UserDictionaryFile"] = value; } }
		public bool IncludeUserDictionaryInSuggestions { get { return Get("IncludeUserDictionaryInSuggestions", false); } set { ViewState["IncludeUserDictionaryInSuggestions"] = value; } }
		public bool CheckCompoundWords { get { return Get("CheckCompoundWords", false); } set { ViewState["CheckCompoundWords"] = value; } }
		public LanguageType LanguageParser { get { return Get("LanguageParser", LanguageType.English); } set { ViewState["LanguageParser"] = value; } }
		public LanguageType GuiLanguage { get { return Get("GuiLanguage", LanguageType.English); } set { ViewState["GuiLanguage"] = value; } }
		public string LicenseKey { get { return Get("LicenseKey", ""); } set { ViewState["LicenseKey"] = value; } }

		/// <summary>
		/// The checker page opened in the popup (the app's frmSpellChecker, served from Agent/).
		/// </summary>
		private const string RapidSpellWebPage = "~/Agent/frmSpellChecker.aspx";
		private const string ButtonText = "Check Spelling";

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
				Page.ClientScript.RegisterClientScriptBlock(typeof(RapidSpellWebLauncher), "RapidSpellLauncher", Script, true);
		}

		private const string Script =
			"function rsField(name) {\n" +
			" var p = name.split('.'), n = p[p.length - 1], el = null;\n" +
			" if (p.length > 1 && document.forms[p[0]]) el = document.forms[p[0]].elements[n];\n" +
			" if (!el) el = document.getElementById(n) || document.getElementsByName(n)[0];\n" +
			" if (!el) { var all = document.querySelectorAll('textarea, input[type=text]');\n" +
			"  for (var i = 0; i < all.length && !el; i++) { var e = all[i]; if ((e.id && e.id.slice(-n.length - 1) == '_' + n) || (e.name && e.name.slice(-n.length - 1) == '$' + n)) el = e; } }\n" +
			" return el; }\n" +
			"function rsOpen(name, url) { var el = rsField(name); if (!el) return false; window.rsTarget = el;\n" +
			" var w = window.open(url, 'RapidSpellPopup', 'width=480,height=440,resizable=yes,scrollbars=yes'); if (w) w.focus(); return false; }\n";

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			SpellSettings settings = new SpellSettings();
			settings.DictFile = DictFile;
			settings.UserDictionaryFile = UserDictionaryFile;
			settings.IncludeUserDictionaryInSuggestions = IncludeUserDictionaryInSuggestions;
			settings.CheckCompoundWords = CheckCompoundWords;
			settings.IgnoreXML = IgnoreXML;
			string key = Guid.NewGuid().ToString("N");
			HttpRuntime.Cache.Insert("RapidSpell:" + key, settings, null, Cache.NoAbsoluteExpiration, Lifetime);

			string url = ResolveUrl(RapidSpellWebPage);
			url += (url.IndexOf('?') < 0 ? "?" : "&") + KeyParameter + "=" + key;
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, ButtonText);
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "return rsOpen(" + HttpUtility.JavaScriptStringEncode(TextComponentName, true) + ", " + HttpUtility.JavaScriptStringEncode(url, true) + ");");
			base.AddAttributesToRender(writer);
		}

		internal static SpellSettings Settings(string key)
		{
			return key == null ? null : HttpRuntime.Cache["RapidSpell:" + key] as SpellSettings;
		}
	}

	/// <summary>
	/// The checker in the popup page. It takes the text of the launcher's field, shows each
	/// unknown word with suggestions, and on Finish writes the corrected text back to the field.
	/// Add puts the word into the user dictionary. The page must hold it inside a server form.
	/// </summary>
	public class RapidSpellWeb : WebControl, INamingContainer
	{
		private const string TextField = "$rs_text";
		private const string AddField = "rs_add";
		private readonly HtmlInputButton addButton = Button("AddButton", "Add");
		private readonly HtmlInputButton changeAllButton = Button("ChangeAllButton", "Change All");
		private readonly HtmlInputButton changeButton = Button("ChangeButton", "Change");
		private readonly HtmlInputButton finishButton = Button("FinishButton", "Finish");
		private readonly HtmlInputButton ignoreAllButton = Button("IgnoreAllButton", "Ignore All");
		private readonly HtmlInputButton ignoreButton = Button("IgnoreButton", "Ignore");
		private readonly Label changeToLabel = new Label();
		private readonly Label suggestionsLabel = new Label();

		public RapidSpellWeb() : base(HtmlTextWriterTag.Div)
		{
			changeToLabel.ID = "ChangeToLabel";
			changeToLabel.Text = "Change to:";
			suggestionsLabel.ID = "SuggestionsLabel";
			suggestionsLabel.Text = "Suggestions:";
		}

		private static HtmlInputButton Button(string id, string caption)
		{
			HtmlInputButton button = new HtmlInputButton("button");
			button.ID = id;
			button.Value = caption;
			return button;
		}

		public HtmlInputButton AddButton { get { return addButton; } }
		public HtmlInputButton ChangeAllButton { get { return changeAllButton; } }
		public HtmlInputButton ChangeButton { get { return changeButton; } }
		public HtmlInputButton FinishButton { get { return finishButton; } }
		public HtmlInputButton IgnoreAllButton { get { return ignoreAllButton; } }
		public HtmlInputButton IgnoreButton { get { return ignoreButton; } }
		public Label ChangeToLabel { get { return changeToLabel; } }
		public Label SuggestionsLabel { get { return suggestionsLabel; } }

		public string LicenseKey { get; set; } = "";

		private RapidSpellChecker checkerEngine = new RapidSpellChecker();

		public RapidSpellChecker CheckerEngine
		{
			get { return checkerEngine; }
			set { checkerEngine = value ?? new RapidSpellChecker(); }
		}

		private const string NoErrorsText = "No spelling errors were found.";
		private const string DoneText = "The spelling check is complete.";
		private const string NoDictionaryText = "The dictionary could not be found.";
		private const string ExpiredText = "This spelling check has expired; close the window and start it again.";

		private SpellSettings CurrentSettings
		{
			get { return Page == null ? null : RapidSpellWebLauncher.Settings(Page.Request.QueryString[RapidSpellWebLauncher.KeyParameter]); }
		}

		protected override void CreateChildControls()
		{
			foreach (Control c in new Control[] { changeToLabel, suggestionsLabel, ignoreButton, ignoreAllButton, changeButton, changeAllButton, addButton, finishButton })
				Controls.Add(c);
		}

		/// <summary>
		/// A request carrying rs_add (sent by the Add button) adds that word to the user
		/// dictionary.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();
			string word = Page.Request.Form[AddField];
			SpellSettings settings = CurrentSettings;
			if (!string.IsNullOrEmpty(word) && settings != null && settings.UserDictionaryFile.Length > 0)
				new UserDictionary(settings.UserDictionaryFile).AddWord(word);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			EnsureChildControls();
			SpellSettings settings = CurrentSettings;
			if (settings == null)
			{
				writer.Write("<p>{0}</p>", HttpUtility.HtmlEncode(ExpiredText));
				return;
			}
			string text = Page.Request.Form[UniqueID + TextField];
			if (text == null)
			{
				// First request: fetch the text from the opener's field and post it back here.
				writer.Write("<input type=\"hidden\" name=\"{0}{1}\" id=\"{2}_rs_text\" />", UniqueID, TextField, ClientID);
				writer.Write("<script type=\"text/javascript\">(function() {{ var f = document.getElementById('{0}_rs_text'); var t = window.opener && window.opener.rsTarget;" +
					" f.value = t ? t.value : ''; f.form.submit(); }})();</script>", ClientID);
				return;
			}
			if (!RapidSpellChecker.DictionaryExists(settings))
			{
				writer.Write("<p>{0}</p>", HttpUtility.HtmlEncode(NoDictionaryText));
				return;
			}

			List<SpellingError> errors = checkerEngine.Check(text, settings);
			StringBuilder data = new StringBuilder();
			data.Append("{text:").Append(HttpUtility.JavaScriptStringEncode(text, true)).Append(",errors:[");
			for (int i = 0; i < errors.Count; i++)
			{
				if (i > 0)
					data.Append(',');
				data.Append("{w:").Append(HttpUtility.JavaScriptStringEncode(errors[i].Word, true)).Append(",i:").Append(errors[i].Index).Append(",s:[");
				for (int j = 0; j < errors[i].Suggestions.Count; j++)
					data.Append(j > 0 ? "," : "").Append(HttpUtility.JavaScriptStringEncode(errors[i].Suggestions[j], true));
				data.Append("]}");
			}
			data.Append("]}");

			string id = ClientID;
			ignoreButton.Attributes["onclick"] = "rs.next(false)";
			ignoreAllButton.Attributes["onclick"] = "rs.next(true)";
			changeButton.Attributes["onclick"] = "rs.change(false)";
			changeAllButton.Attributes["onclick"] = "rs.change(true)";
			addButton.Attributes["onclick"] = "rs.add()";
			finishButton.Attributes["onclick"] = "rs.finish()";

			writer.Write("<div id=\"{0}_context\" style=\"border:1px solid #999;padding:4px;height:110px;overflow:auto;white-space:pre-wrap;\"></div>", id);
			writer.Write("<p id=\"{0}_status\"></p><table><tr><td>", id);
			changeToLabel.RenderControl(writer);
			writer.Write("<br /><input type=\"text\" id=\"{0}_changeTo\" style=\"width:200px\" /><br />", id);
			suggestionsLabel.RenderControl(writer);
			writer.Write("<br /><select id=\"{0}_suggestions\" size=\"6\" style=\"width:206px\" onchange=\"document.getElementById('{0}_changeTo').value = this.value\" ondblclick=\"rs.change(false)\"></select>", id);
			writer.Write("</td><td valign=\"top\">");
			foreach (HtmlInputButton b in new HtmlInputButton[] { ignoreButton, ignoreAllButton, changeButton, changeAllButton, addButton, finishButton })
			{
				b.Style["width"] = "100px";
				b.RenderControl(writer);
				writer.Write("<br />");
			}
			writer.Write("</td></tr></table>");
			writer.Write("<script type=\"text/javascript\">var rs = (function(d, id, noErrors, done, addUrl) {\n" +
				" var $ = function(s) { return document.getElementById(id + '_' + s); }, k = -1, ignored = {}, changed = {};\n" +
				" function esc(s) { return s.replace(/&/g, '&amp;').replace(/</g, '&lt;'); }\n" +
				" function replace(e, w) { var delta = w.length - e.w.length; d.text = d.text.substr(0, e.i) + w + d.text.substr(e.i + e.w.length);\n" +
				"  for (var j = k + 1; j < d.errors.length; j++) d.errors[j].i += delta; }\n" +
				" function show() {\n" +
				"  while (++k < d.errors.length) { var e = d.errors[k]; if (ignored[e.w]) continue; if (changed.hasOwnProperty(e.w)) { replace(e, changed[e.w]); continue; } break; }\n" +
				"  var list = $('suggestions'); list.options.length = 0;\n" +
				"  if (k >= d.errors.length) { $('status').innerHTML = esc(d.errors.length ? done : noErrors); $('context').innerHTML = esc(d.text); $('changeTo').value = '';\n" +
				"   var ids = ['IgnoreButton', 'IgnoreAllButton', 'ChangeButton', 'ChangeAllButton', 'AddButton']; for (var j = 0; j < ids.length; j++) $(ids[j]).disabled = true; return; }\n" +
				"  var e = d.errors[k]; $('status').innerHTML = '';\n" +
				"  $('context').innerHTML = esc(d.text.substr(0, e.i)) + '<b style=\"color:red\">' + esc(e.w) + '</b>' + esc(d.text.substr(e.i + e.w.length));\n" +
				"  for (var j = 0; j < e.s.length; j++) list.options[j] = new Option(e.s[j], e.s[j]);\n" +
				"  if (e.s.length) list.selectedIndex = 0; $('changeTo').value = e.s.length ? e.s[0] : e.w; }\n" +
				" var api = {\n" +
				"  next: function(all) { if (all && k < d.errors.length) ignored[d.errors[k].w] = true; show(); },\n" +
				"  change: function(all) { if (k >= d.errors.length) return; var e = d.errors[k], w = $('changeTo').value; replace(e, w); if (all) changed[e.w] = w; show(); },\n" +
				"  add: function() { if (k >= d.errors.length) return; var w = d.errors[k].w, x = new XMLHttpRequest(); x.open('POST', addUrl, true);\n" +
				"   x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded'); x.send('" + AddField + "=' + encodeURIComponent(w)); api.next(true); },\n" +
				"  finish: function() { var t = window.opener && window.opener.rsTarget; if (t) t.value = d.text; window.close(); } };\n" +
				" show(); return api;\n" +
				"})(" + data + ", " + HttpUtility.JavaScriptStringEncode(id, true) + ", " + HttpUtility.JavaScriptStringEncode(NoErrorsText, true) + ", " +
				HttpUtility.JavaScriptStringEncode(DoneText, true) + ", " + HttpUtility.JavaScriptStringEncode(Page.Request.RawUrl, true) + ");</script>");
		}
	}
}
