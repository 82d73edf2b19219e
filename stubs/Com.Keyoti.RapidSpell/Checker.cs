// Stand-in for the RapidSpell checking engine: finds the words of a text that are in neither the dictionary file nor the user dictionary, with suggestions from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Com.Keyoti.RapidSpell
{
	public enum LanguageType
	{
		English,
		German,
		French,
		Spanish,
		Dutch,
		Portuguese
	}

	/// <summary>
	/// What kind of field the launcher checks. Every kind is read and written through the
	/// field's value; IgnoreXML decides whether markup in it is skipped.
	/// </summary>
	public enum TextComponentInterfaceType
	{
		ASPTextBox,
		FREETEXTBOX,
		FreeTextBox,
		FreeTextBoxControl1BodyHTML,
		FreeTextBoxControl_5x_Onwards,
		FreeTextBoxInterface,
		HtmlTextBoxControl,
		Javascript_Generic,
		Javascript_TextArea,
		PlainText,
		TEXTAREA,
		TextBox,
		TextBoxOrHtmlInputTextElement,
		Textarea,
		htmlRapidComponent,
		htmlTextbox
	}

	/// <summary>
	/// A user's own word list: a text file, one word per line.
	/// </summary>
	public class UserDictionary
	{
		private readonly string path;

		public UserDictionary(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// Adds every word of the file to the list and returns how many there were; a missing
		/// file has none.
		/// </summary>
		public int ReadAll(ArrayList words)
		{
			if (!File.Exists(path))
				return 0;
			int count = 0;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string word = line.Trim();
				if (word.Length > 0)
				{
					words.Add(word);
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Appends the word unless the file has it already; returns whether it was added.
		/// </summary>
		public bool AddWord(string word)
		{
			word = word.Trim();
			ArrayList words = new ArrayList();
			ReadAll(words);
			if (word.Length == 0 || words.Contains(word))
				return false;
			File.AppendAllText(path, word + "\r\n", new UTF8Encoding(false));
			return true;
		}
	}

	/// <summary>
	/// One unknown word: where it starts in the text, and what might have been meant.
	/// </summary>
	internal class SpellingError
	{
		public string Word;
		public int Index;
		public List<string> Suggestions;
	}

	/// <summary>
	/// The options a launcher hands to the popup's checker.
	/// </summary>
	[Serializable]
	internal class SpellSettings
	{
		public string DictFile = "";
		public string UserDictionaryFile = "";
		public bool IncludeUserDictionaryInSuggestions;
		public bool CheckCompoundWords;
		public bool IgnoreXML;
	}

	/// <summary>
	/// The checking engine. The dictionary file is a word list, one word per line ('#' starts a
	/// comment line). Words are accepted as written or in lower case; words in capitals, and
	/// words with digits or within addresses, are passed over. dontSuggest holds words that are
	/// never offered as suggestions (compared as written).
	/// </summary>
	public class RapidSpellChecker
	{
		public string[] dontSuggest = new string[0];

		private const int MaxSuggestions = 10;
		private static readonly Dictionary<string, WordList> lists = new Dictionary<string, WordList>(StringComparer.OrdinalIgnoreCase);
		private static readonly Regex entity = new Regex(@"\G&#?\w+;", RegexOptions.Compiled);

		private class WordList
		{
			public DateTime Stamp;
			public HashSet<string> Words = new HashSet<string>(StringComparer.Ordinal);
			public HashSet<string> Lower = new HashSet<string>(StringComparer.Ordinal);
		}

		/// <summary>
		/// The words of a list file, read again when the file changes; empty when it is missing.
		/// </summary>
		private static WordList Load(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return new WordList();
			DateTime stamp = File.GetLastWriteTimeUtc(path);
			lock (lists)
			{
				WordList list;
				if (lists.TryGetValue(path, out list) && list.Stamp == stamp)
					return list;
				list = new WordList();
				list.Stamp = stamp;
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					string word = line.Trim();
					if (word.Length == 0 || word.StartsWith("#"))
						continue;
					list.Words.Add(word);
					list.Lower.Add(word.ToLowerInvariant());
				}
				lists[path] = list;
				return list;
			}
		}

		internal static bool DictionaryExists(SpellSettings settings)
		{
			return File.Exists(settings.DictFile);
		}

		internal List<SpellingError> Check(string text, SpellSettings settings)
		{
			WordList dictionary = Load(settings.DictFile);
			WordList user = Load(settings.UserDictionaryFile);
			List<SpellingError> errors = new List<SpellingError>();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (settings.IgnoreXML && c == '<')
				{
					int close = text.IndexOf('>', i);
					i = close < 0 ? text.Length : close + 1;
					continue;
				}
				if (settings.IgnoreXML && c == '&')
				{
					Match m = entity.Match(text, i);
					if (m.Success)
					{
						i += m.Length;
						continue;
					}
				}
				if (!char.IsLetterOrDigit(c))
				{
					i++;
					continue;
				}
				int start = i;
				while (i < text.Length && (char.IsLetterOrDigit(text[i]) || ((text[i] == '\'' || text[i] == '\u2019') && i + 1 < text.Length && char.IsLetter(text[i + 1]))))
					i++;
				string word = text.Substring(start, i - start);
				if (Skip(text, start, i, word) || Known(word, dictionary, user, settings.CheckCompoundWords))
					continue;
				SpellingError error = new SpellingError();
				error.Word = word;
				error.Index = start;
				error.Suggestions = Suggest(word, dictionary, settings.IncludeUserDictionaryInSuggestions ? user : null);
				errors.Add(error);
			}
			return errors;
		}

		/// <summary>
		/// Words with digits, in capitals, or within an address or path are not checked.
		/// </summary>
		private static bool Skip(string text, int start, int end, string word)
		{
			foreach (char c in word)
				if (char.IsDigit(c))
					return true;
			if (word.Length > 1 && word.ToUpperInvariant() == word)
				return true;
			char before = start > 0 ? text[start - 1] : ' ';
			char after = end < text.Length ? text[end] : ' ';
			char next = end + 1 < text.Length ? text[end + 1] : ' ';
			return "@/\\_.".IndexOf(before) >= 0 || "@/\\_".IndexOf(after) >= 0 || (after == '.' && char.IsLetterOrDigit(next));
		}

		private static bool Known(string word, WordList dictionary, WordList user, bool compounds)
		{
			if (Has(word, dictionary) || Has(word, user))
				return true;
			if (!compounds)
				return false;
			for (int split = 3; split <= word.Length - 3; split++)
			{
				string head = word.Substring(0, split);
				string tail = word.Substring(split);
				if ((Has(head, dictionary) || Has(head, user)) && (Has(tail, dictionary) || Has(tail, user) || Has(tail.Substring(0, 1).ToUpperInvariant() + tail.Substring(1), dictionary)))
					return true;
			}
			return false;
		}

		private static bool Has(string word, WordList list)
		{
			return list.Words.Contains(word) || list.Lower.Contains(word.ToLowerInvariant());
		}

		/// <summary>
		/// The closest words (edit distance up to 2, or 1 for short words), nearest first, in the
		/// case of the word checked.
		/// </summary>
		private List<string> Suggest(string word, WordList dictionary, WordList user)
		{
			string lower = word.ToLowerInvariant();
			int limit = word.Length <= 4 ? 1 : 2;
			List<KeyValuePair<int, string>> found = new List<KeyValuePair<int, string>>();
			AddCandidates(lower, limit, dictionary, found);
			if (user != null)
				AddCandidates(lower, limit, user, found);
			found.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : string.CompareOrdinal(a.Value, b.Value));

			List<string> suggestions = new List<string>();
			foreach (KeyValuePair<int, string> f in found)
			{
				string s = MatchCase(f.Value, word);
				if (suggestions.Contains(s) || Array.IndexOf(dontSuggest, s) >= 0)
					continue;
				suggestions.Add(s);
				if (suggestions.Count == MaxSuggestions)
					break;
			}
			return suggestions;
		}

		private static void AddCandidates(string lower, int limit, WordList list, List<KeyValuePair<int, string>> found)
		{
			foreach (string candidate in list.Words)
			{
				if (Math.Abs(candidate.Length - lower.Length) > limit)
					continue;
				int d = Distance(lower, candidate.ToLowerInvariant(), limit);
				if (d <= limit)
					found.Add(new KeyValuePair<int, string>(d, candidate));
			}
		}

		/// <summary>
		/// Edit distance counting swaps of neighbours as one edit; stops early above limit.
		/// </summary>
		private static int Distance(string a, string b, int limit)
		{
			int[] prev2 = new int[b.Length + 1], prev = new int[b.Length + 1], row = new int[b.Length + 1];
			for (int j = 0; j <= b.Length; j++)
				prev[j] = j;
			for (int i = 1; i <= a.Length; i++)
			{
				row[0] = i;
				int best = row[0];
				for (int j = 1; j <= b.Length; j++)
				{
					int cost = a[i - 1] == b[j - 1] ? 0 : 1;
					int v = Math.Min(Math.Min(row[j - 1] + 1, prev[j] + 1), prev[j - 1] + cost);
					if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1])
						v = Math.Min(v, prev2[j - 2] + 1);
					row[j] = v;
					best = Math.Min(best, v);
				}
				if (best > limit)
					return best;
				int[] t = prev2;
				prev2 = prev;
				prev = row;
				row = t;
			}
			return prev[b.Length];
		}

		private static string MatchCase(string suggestion, string word)
		{
			if (word.Length > 0 && char.IsUpper(word[0]) && suggestion.Length > 0 && char.IsLower(suggestion[0]))
				return char.ToUpperInvariant(suggestion[0]) + suggestion.Substring(1);
			return suggestion;
		}
	}
}
