using System;

namespace EvbeDex.Common.Text
{
	/// <summary>
	/// Takes mail addresses written as "Name" &lt;user@domain&gt; apart.
	/// </summary>
	public sealed class EmailParser
	{
		private EmailParser()
		{
		}

		/// <summary>
		/// The address between the angle brackets, or the whole text when there are none.
		/// </summary>
		private static string AddressPart(string s)
		{
			if (s == null)
				return "";
			int open = s.LastIndexOf('<');
			if (open >= 0)
			{
				int close = s.IndexOf('>', open);
				if (close > open)
					return s.Substring(open + 1, close - open - 1).Trim();
			}
			return s.Trim();
		}

		/// <param name="s">"Name" &lt;email@domain&gt;</param>
		/// <returns>email@domain; throws when there is no valid address</returns>
		public static string GetEmailAddress(string s)
		{
			string address = AddressPart(s);
			if (!Parser.VerifyEmail(address))
				throw new FormatException("Invalid email address: " + s);
			return address;
		}

		/// <param name="s">"Name" &lt;email@domain&gt;</param>
		/// <returns>email@domain, or an empty string when there is no valid address</returns>
		public static string GetEmailAddressNoEx(string s)
		{
			string address = AddressPart(s);
			return Parser.VerifyEmail(address) ? address : "";
		}

		/// <param name="s">"Name" &lt;email@domain&gt;</param>
		/// <returns>Name, or an empty string when there is none</returns>
		public static string GetEmailFriendlyName(string s)
		{
			if (s == null)
				return "";
			int open = s.LastIndexOf('<');
			if (open < 0)
				return "";
			return s.Substring(0, open).Trim().Trim('"').Trim();
		}

		/// <summary>
		/// Whether the text holds a valid address, bare or with a name.
		/// </summary>
		public static bool IsValidEmail(string s)
		{
			return Parser.VerifyEmail(AddressPart(s));
		}
	}
}
