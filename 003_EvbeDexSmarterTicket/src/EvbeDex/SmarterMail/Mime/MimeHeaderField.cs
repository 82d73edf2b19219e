using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace EvbeDex.SmarterMail.Mime
{
	/// <summary>
	/// A MIME structured field: a primary value followed by ";"-separated name=value parameters,
	/// as in "attachment; filename=\"a b.txt\"".
	/// </summary>
	public class MimeHeaderField
	{
		private string primaryValue;
		private Hashtable parameters = CollectionsUtil.CreateCaseInsensitiveHashtable();

		public MimeHeaderField(string value)
		{
			ArrayList parts = SplitOutsideQuotes(value);
			primaryValue = ((string)parts[0]).Trim();
			for (int i = 1; i < parts.Count; i++)
			{
				string part = (string)parts[i];
				int equals = part.IndexOf('=');
				if (equals <= 0)
					continue;
				string name = part.Substring(0, equals).Trim();
				if (parameters[name] == null)
					parameters[name] = Unquote(part.Substring(equals + 1).Trim());
			}
		}

		/// <summary>
		/// The value before the first parameter, e.g. "text/plain" or "base64".
		/// </summary>
		public string PrimaryValue
		{
			get { return primaryValue; }
		}

		/// <summary>
		/// A parameter's value with its quotes removed, or null when the field has none of
		/// that name.
		/// </summary>
		public string this[string parameterName]
		{
			get { return (string)parameters[parameterName]; }
		}

		private static ArrayList SplitOutsideQuotes(string value)
		{
			ArrayList parts = new ArrayList();
			StringBuilder current = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '"')
					quoted = !quoted;
				else if (c == '\\' && quoted && i + 1 < value.Length)
					current.Append(value[i++]);
				else if (c == ';' && !quoted)
				{
					parts.Add(current.ToString());
					current.Length = 0;
					continue;
				}
				current.Append(value[i]);
			}
			parts.Add(current.ToString());
			return parts;
		}

		private static string Unquote(string value)
		{
			if (value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"')
				return value;

			StringBuilder result = new StringBuilder();
			for (int i = 1; i < value.Length - 1; i++)
			{
				if (value[i] == '\\' && i + 1 < value.Length - 1)
					i++;
				result.Append(value[i]);
			}
			return result.ToString();
		}
	}
}
