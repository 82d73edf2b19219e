using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EvbeDex.Common.Text
{
	/// <summary>
	/// Encodes mail bodies and headers into a code page (quoted-printable, RFC 2047 encoded
	/// words) and decodes encoded header words.
	/// </summary>
	public sealed class Encoder
	{
		private const int MaxLineLength = 76;

		/// <summary>
		/// The code pages offered for outgoing mail.
		/// </summary>
		public static int[] EmailCodePages = new int[] {
			20127, 28591, 28592, 28593, 28594, 28595, 28596, 28597, 28598, 28599, 28605,
			1250, 1251, 1252, 1253, 1254, 1255, 1256, 1257, 1258, 20866, 21866, 874,
			932, 50220, 51932, 936, 950, 949, 65001 };

		private static readonly Regex EncodedWord = new Regex(@"=\?([^?\s]+)\?([BbQq])\?([^?\s]*)\?=", RegexOptions.Compiled);

		private Encoder()
		{
		}

		/// <summary>
		/// Whether this machine can encode text in the code page.
		/// </summary>
		public static bool Available(int codePage)
		{
			try
			{
				Encoding.GetEncoding(codePage);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The code page's encoding when it holds every character of the text, else UTF-8, so no
		/// character is lost.
		/// </summary>
		private static Encoding ChooseEncoding(string s, int codePage)
		{
			try
			{
				Encoding enc = Encoding.GetEncoding(codePage, EncoderFallback.ExceptionFallback, DecoderFallback.ReplacementFallback);
				enc.GetBytes(s);
				return Encoding.GetEncoding(codePage);
			}
			catch
			{
				return new UTF8Encoding(false);
			}
		}

		private static bool IsPlain(string s)
		{
			foreach (char c in s)
			{
				if (c > 126 || (c < 32 && c != '\r' && c != '\n' && c != '\t'))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Makes a mail body: plain 7-bit text stays as it is; any other text is written in the
		/// code page as quoted-printable.
		/// </summary>
		public static EncodedResult EncodeBodyString(string body, int codePage)
		{
			if (body == null)
				body = "";
			Encoding enc = ChooseEncoding(body, codePage);
			bool longLine = false;
			foreach (string line in body.Replace("\r\n", "\n").Split('\n'))
			{
				if (line.Length > 998)
					longLine = true;
			}
			if (IsPlain(body) && !longLine)
				return new EncodedResult(body, enc, EncodedResult.TransferEncodings.SevenBit);

			StringBuilder sb = new StringBuilder();
			string[] lines = body.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				if (i > 0)
					sb.Append("\r\n");
				AppendQuotedPrintableLine(sb, enc.GetBytes(lines[i]));
			}
			return new EncodedResult(sb.ToString(), enc, EncodedResult.TransferEncodings.Quoted);
		}

		/// <summary>
		/// One line of quoted-printable text, with soft breaks so no line is longer than 76.
		/// </summary>
		private static void AppendQuotedPrintableLine(StringBuilder sb, byte[] bytes)
		{
			int lineLength = 0;
			for (int i = 0; i < bytes.Length; i++)
			{
				byte b = bytes[i];
				bool last = i == bytes.Length - 1;
				string token;
				if ((b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !last))
					token = ((char)b).ToString();
				else
					token = "=" + b.ToString("X2", CultureInfo.InvariantCulture);

				if (lineLength + token.Length > MaxLineLength - 1)
				{
					sb.Append("=\r\n");
					lineLength = 0;
				}
				sb.Append(token);
				lineLength += token.Length;
			}
		}

		/// <summary>
		/// Makes a header value; the prefix is what stands before it on the header line.
		/// </summary>
		public static EncodedResult EncodeHeaderString(string s, int codePage, string headerPrefix)
		{
			return EncodeHeaderString(s, codePage, headerPrefix, true);
		}

		/// <summary>
		/// Makes a header value: plain text stays as it is; other text becomes encoded words in
		/// the code page, folded onto further lines when fold is set, else kept on one line.
		/// </summary>
		public static EncodedResult EncodeHeaderString(string s, int codePage, string headerPrefix, bool fold)
		{
			if (s == null)
				s = "";
			Encoding enc = ChooseEncoding(s, codePage);
			if (IsPlain(s) && s.IndexOf("=?") < 0)
				return new EncodedResult(s, enc, EncodedResult.TransferEncodings.SevenBit);

			string start = "=?" + enc.WebName + "?Q?";
			int lineLength = (headerPrefix == null ? 0 : headerPrefix.Length);
			StringBuilder result = new StringBuilder();
			StringBuilder word = new StringBuilder();
			// Characters are encoded one at a time so a multi-byte character never splits
			// between two words.
			for (int i = 0; i < s.Length; i++)
			{
				int count = char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? 2 : 1;
				string piece = QEncode(enc.GetBytes(s.Substring(i, count)));
				i += count - 1;
				if (word.Length > 0 && lineLength + start.Length + word.Length + piece.Length + 2 > MaxLineLength)
				{
					result.Append(start).Append(word).Append("?=").Append(fold ? "\r\n " : " ");
					lineLength = 1;
					word.Length = 0;
				}
				word.Append(piece);
			}
			result.Append(start).Append(word).Append("?=");
			return new EncodedResult(result.ToString(), enc, EncodedResult.TransferEncodings.Quoted);
		}

		private static string QEncode(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
			{
				if (b == ' ')
					sb.Append('_');
				else if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '!' || b == '*' || b == '+' || b == '-' || b == '/')
					sb.Append((char)b);
				else
					sb.Append('=').Append(b.ToString("X2", CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decodes the RFC 2047 encoded words in a header value. Space between two encoded words
		/// is dropped; a word in an unknown character set is left as it is.
		/// </summary>
		public static string DecodeHeaderString(string s)
		{
			if (s == null || s.IndexOf("=?") < 0)
				return s;

			StringBuilder sb = new StringBuilder();
			int pos = 0;
			bool lastWasWord = false;
			foreach (Match m in EncodedWord.Matches(s))
			{
				string between = s.Substring(pos, m.Index - pos);
				string decoded = DecodeWord(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
				if (!(lastWasWord && decoded != null && between.Trim().Length == 0))
					sb.Append(between);
				sb.Append(decoded ?? m.Value);
				lastWasWord = decoded != null;
				pos = m.Index + m.Length;
			}
			sb.Append(s.Substring(pos));
			return sb.ToString();
		}

		private static string DecodeWord(string charset, string kind, string text)
		{
			Encoding enc;
			try
			{
				// A language suffix (charset*lang) is dropped.
				int star = charset.IndexOf('*');
				enc = Encoding.GetEncoding(star < 0 ? charset : charset.Substring(0, star));
			}
			catch
			{
				return null;
			}

			try
			{
				if (kind == "B" || kind == "b")
					return enc.GetString(Convert.FromBase64String(text));

				byte[] buffer = new byte[text.Length];
				int n = 0;
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					if (c == '_')
						buffer[n++] = (byte)' ';
					else if (c == '=' && i + 2 < text.Length && IsHex(text[i + 1]) && IsHex(text[i + 2]))
					{
						buffer[n++] = byte.Parse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						i += 2;
					}
					else
						buffer[n++] = (byte)c;
				}
				return enc.GetString(buffer, 0, n);
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private static bool IsHex(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}
	}
}
