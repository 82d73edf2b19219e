using System;

namespace EvbeDex.SmarterMail.Mime
{
	/// <summary>
	/// A header field's whole (unfolded) value as it stands in the message, with the MIME view
	/// of that value from MimeHeaderField.
	/// </summary>
	public class RFC2822HeaderField : MimeHeaderField
	{
		private string value;

		public RFC2822HeaderField(string value) : base(value)
		{
			this.value = value;
		}

		public string Value
		{
			get { return value; }
		}
	}
}
