using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace EvbeDex.SmarterMail.Mime
{
	/// <summary>
	/// The header block of a MIME entity (RFC 2822 fields, folded lines joined), looked up by
	/// field name regardless of case.
	/// </summary>
	public class MimeHeader
	{
		private Hashtable fields = CollectionsUtil.CreateCaseInsensitiveHashtable();

		/// <summary>
		/// Parses the fields up to the first empty line; headersText is left holding what follows
		/// that line. An entity without Content-Type gets defaultType/defaultSubtype.
		/// </summary>
		public MimeHeader(ref string headersText, string defaultType, string defaultSubtype)
		{
			StringReader reader = new StringReader(headersText);
			string name = null;
			StringBuilder value = null;
			string line;
			while ((line = reader.ReadLine()) != null && line.Length > 0)
			{
				// A line starting with white space continues the field before it
				if ((line[0] == ' ' || line[0] == '\t') && name != null)
				{
					value.Append(line);
					continue;
				}

				Add(name, value);
				int colon = line.IndexOf(':');
				if (colon > 0)
				{
					name = line.Substring(0, colon).Trim();
					value = new StringBuilder(line.Substring(colon + 1));
				}
				else
				{
					name = null;
				}
			}
			Add(name, value);
			headersText = reader.ReadToEnd();

			if (fields["content-type"] == null)
				fields["content-type"] = new RFC2822HeaderField(defaultType + "/" + defaultSubtype);
		}

		private void Add(string name, StringBuilder value)
		{
			// The first occurrence of a field counts
			if (name != null && fields[name] == null)
				fields[name] = new RFC2822HeaderField(value.ToString());
		}

		/// <summary>
		/// The field of that name, or null when the header has none.
		/// </summary>
		public MimeHeaderField this[string fieldName]
		{
			get { return (MimeHeaderField)fields[fieldName]; }
		}
	}
}
