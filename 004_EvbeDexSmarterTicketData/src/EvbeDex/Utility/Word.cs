using System;

namespace EvbeDex.Utility
{
	/// <summary>
	/// A class to keep track of the character set, encoding type, and encoded text
	/// of a header field value.
	/// </summary>
	public class Word
	{
		#region Member Variables
		/// <summary>
		/// The name of the character set
		/// </summary>
		public Charset Charset;
		/// <summary>
		/// An encoder for the character set
		/// </summary>
		public System.Text.Encoding Encoding;
		/// <summary>
		/// The type of encoding used on the text in this value segment
		/// </summary>
		public EncodingSubtype SubType;
		/// <summary>
		/// The encoded text.
		/// </summary>
		public string Text;
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public Word()
		{
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="encoding">An encoding image for a character set.</param>
		/// <param name="subType">The subtype of the text.</param>
		/// <param name="text">The text to decode.</param>
		public Word(System.Text.Encoding encoding, EncodingSubtype subType, string text)
		{
			Encoding = encoding;
			SubType =  subType;
			Text =  text;
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="charset">The charset of the text.</param>
		/// <param name="subType">The subtype of the text</param>
		/// <param name="text">The text to decode</param>
		public Word(Charset charset, EncodingSubtype subType, string text)
		{
			this.Charset = charset;
			SubType = subType;
			Text = text;
		}

		/// <summary>
		/// Parses a word from text, first looking for a charset and then an encoding
		/// </summary>
		/// <param name="text">Text to parse from</param>
		/// <returns>A word constructed from the text.</returns>
		public static Word Parse(string text)
		{
			// An encoded word has the form =?charset?encoding?text?=, so splitting on '?' must
			// give exactly five parts with "=" at both ends. Text that itself contains '?' fails
			// here.
			string[] parts = text.Split('?');
			if (parts.Length != 5)
				throw new Exception("Invalid word: " + text);
			if (parts[0] != "=" || parts[4] != "=")
				throw new Exception("Invalid word: " + text);

			System.Text.Encoding encoding = null;
			Charset charset = Charset.None;
			try
			{
				// The platform encoding lookup is tried first. Only when it throws is the name
				// mapped to the local Charset enum, so a name both know yields a Word with
				// Encoding set and Charset left as None.
				encoding = System.Text.Encoding.GetEncoding(parts[1]);
			}
			catch
			{
				charset = EmailUtilities.StringToCharset(parts[1]);
			}

			// The subtype is parsed before the charset check, so a bad subtype can throw even when
			// the charset is also unknown.
			EncodingSubtype subType = EmailUtilities.ParseEncodingSubType(parts[2]);

			if (encoding != null)
				return new Word(encoding, subType, parts[3]);
			else if (charset == Charset.None)
				throw new Exception("Unknown charset: " + parts[1]);
			else
				return new Word(charset, subType, parts[3]);
		}
	}
}
