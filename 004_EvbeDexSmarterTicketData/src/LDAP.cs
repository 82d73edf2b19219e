using System;
using System.DirectoryServices;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Checks an agent's user name and password against the directory of a network domain.
	/// </summary>
	public class LDAP
	{
		public enum NetworkType
		{
			ActiveDirectory
		}

		public enum LoginResult
		{
			Success,
			Failure
		}

		/// <summary>
		/// Binds to the domain's directory as DOMAIN\user; the login succeeds when the bind does.
		/// An empty password never succeeds, since a directory may take it as an anonymous bind.
		/// </summary>
		public static LoginResult AuthenticateLogin(string domain, string userName, string password, NetworkType networkType)
		{
			if (domain == null || domain.Trim().Length == 0 || password == null || password.Length == 0)
				return LoginResult.Failure;
			try
			{
				// Not disposed: Mono's LDAP client ends the process when it closes a connection that its reader
				// thread still reads; the connection is left for the directory to close.
				DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain.Trim(), domain.Trim() + "\\" + userName, password, AuthenticationTypes.Secure);
				entry.RefreshCache();
				return LoginResult.Success;
			}
			catch
			{
				return LoginResult.Failure;
			}
		}
	}
}
