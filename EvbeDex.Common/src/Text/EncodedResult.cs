using System;
using System.Text;

namespace EvbeDex.Common.Text
{
	/// <summary>
	/// Text made ready for a mail message, with the character set and transfer encoding it was
	/// made in.
	/// </summary>
	public class EncodedResult
	{
		/// <summary>
		/// How the text was written.
		/// </summary>
		public enum TransferEncodings
		{
			/// <summary>
			/// Plain 7-bit text, sent unchanged.
			/// </summary>
			SevenBit,
			/// <summary>
			/// Quoted-printable (in a header: encoded words).
			/// </summary>
			Quoted
		}

		/// <summary>
		/// The encoded text.
		/// </summary>
		public string text;

		/// <summary>
		/// The character set the text was encoded in.
		/// </summary>
		public Encoding encoding;

		/// <summary>
		/// The transfer encoding that was applied to the text.
		/// </summary>
		public TransferEncodings transferEncoding;

		public EncodedResult(string text, Encoding encoding, TransferEncodings transferEncoding)
		{
			this.text = text;
			this.encoding = encoding;
			this.transferEncoding = transferEncoding;
		}
	}
}
