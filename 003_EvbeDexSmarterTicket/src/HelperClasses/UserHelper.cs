using System;
using System.Linq;
using System.Web;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	// Helper class for user functionality
	public class UserHelper
	{

		public static Agent CurrentAgent // Session level agent
		{
			get
			{
				// Returns null outside a request instead of throwing.
				if (HttpContext.Current == null)
				{
					return null;
				}
				object tmp = HttpContext.Current.Session["___CurrentUser___"];

				if (tmp == null)
				{
					// On success, the cookie login goes through Login, which stores the agent in
					// the session, so later reads skip the cookie.
					return TryLoadFromCookie(HttpContext.Current);
				}
				else
				{
					// Return the current agent
					return (Agent)tmp;
				}
			}
			set
			{
				// Needs an active HttpContext with session state.
				HttpContext.Current.Session["___CurrentUser___"] = value;
			}
		}

		// Attempts a login with the username and password on an agent
		public static Agent Login(string username, string password)
		{
			// Login the user
			Agent ag = Agent.Verify(username, password);

			// Save to the session
			CurrentAgent = ag;

			// Return the authenticated agent
			return ag;
		}

		// Attempts to load an agent from a cookie
		public static Agent TryLoadFromCookie(HttpContext context)
		{
			Agent ret = null;
			HttpCookie cookie;
			try
			{
				// Get the cookie
				cookie = context.Request.Cookies["smarterticketsettings"];
				if (cookie != null && cookie.Value != null)
				{
					// The decoded value must split into exactly two parts, username and password.
					// Any other shape, or any exception while reading or decoding, yields null.
					string decryptedCookieValue = Crypto.Decode(5280, cookie.Value);
					string[] info = decryptedCookieValue.Split('|');
					if (info != null && info.Length == 2)
					{
						try
						{
							ret = DoLogin(info[0], info[1]);
						}
						catch (Exception)
						{
							ret = null;
						}
						// Activation runs only after a successful login.
						if (ret != null)
						{
							// Activate
							Agent.ActivateWeb(info[0], info[1]);
						}
					}
				}
				return ret;
			}
			catch
			{
			}
			return ret;
		}

		// Performs login, including check license for admin and max users
		public static Agent DoLogin(string username, string password)
		{
			Agent user = null;
			// No login of any kind is possible until the license is activated.
			if (!Licensing.IsLicenseActivated)
			{
				return null;
			}
			// "admin" is matched case-insensitively. It skips the user-count check and signs in as
			// the primary system admin with that agent's stored credentials.
			if (username.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "admin")
			{
				if (password == Global.Settings.AdminPassword)
				{
					try
					{
						user = Agent.GetPrimarySystemAdmin();

						user = HelperClasses.UserHelper.Login(user.UserName, user.Password);
					}
					catch (Exception)
					{
						return null;
					}
				}
				else
				{
					user = null;
				}
			}
			else
			{
				int maxAllowed = 0;
				maxAllowed = Licensing.ProductLicense.MaxUsers;
				// -1 means no user limit.
				if (maxAllowed != -1 && Agent.GetActivatedAgentCount() > maxAllowed)
				{
					return null;
				}
				user = HelperClasses.UserHelper.Login(username, password);
			}

			return user;
		}
	}
}
