using System;
using System.Text.RegularExpressions;

namespace EvbeDex.Common
{
	/// <summary>
	/// Checks of text typed in by users.
	/// </summary>
	public sealed class Parser
	{
		// local-part@domain: no spaces, brackets, quotes or separators in the local part; domain
		// labels of letters, digits and inner hyphens.
		private static readonly Regex EmailPattern = new Regex(
			@"^[^@\s<>()\[\],;:""]+@[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)*$",
			RegexOptions.Compiled);

		private Parser()
		{
		}

		/// <summary>
		/// Whether the text is one bare mail address (user@domain).
		/// </summary>
		public static bool VerifyEmail(string address)
		{
			return address != null && EmailPattern.IsMatch(address);
		}
	}
}
