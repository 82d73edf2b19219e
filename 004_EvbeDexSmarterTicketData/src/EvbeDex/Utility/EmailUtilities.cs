using System;

namespace EvbeDex.Utility
{
	/// <summary>
	/// Reads the parts of an encoded header word.
	/// </summary>
	public class EmailUtilities
	{
		/// <summary>
		/// The charset for a name such as "iso-8859-2", "windows-1251" or "koi8-r"; None when the
		/// name is not one of them.
		/// </summary>
		public static Charset StringToCharset(string s)
		{
			if (s == null)
				return Charset.None;
			string name = s.Trim().Replace('-', '_');
			foreach (Charset charset in Enum.GetValues(typeof(Charset)))
			{
				if (charset != Charset.None && string.Compare(charset.ToString(), name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					return charset;
			}
			return Charset.None;
		}

		/// <summary>
		/// B or Q, in either case; anything else throws.
		/// </summary>
		public static EncodingSubtype ParseEncodingSubType(string s)
		{
			switch ((s ?? "").Trim().ToUpperInvariant())
			{
				case "B": return EncodingSubtype.B;
				case "Q": return EncodingSubtype.Q;
			}
			throw new Exception("Invalid encoding: " + s);
		}
	}
}
