using System.Web;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// This class is responsible for accessing the
	/// session state.
	/// </summary>
	internal class SessionAccess
	{
		#region "Constructor"
		/// <summary>
		/// Only static members are used, so no instances are created.
		/// </summary>
		private SessionAccess()
		{
		}
		#endregion
		#region "Enumerations"
		/// <summary>
		/// Session key definitions.
		/// </summary>
		public enum Key
		{
			TicketsToMerge,
			MergingTickets_UrlReferrer
		}
		#endregion


		#region "Private Methods"
		/// <summary>
		/// Sets an object into the session.
		/// </summary>
		/// <param name="key">Location to store item</param>
		/// <param name="value">Item to store</param>
		private static void Set(Key key, object value)
		{
			// Stored under the enum member name, so Key.TicketsToMerge uses "TicketsToMerge". This
			// needs a current request with session state available.
			HttpContext.Current.Session[key.ToString()] = value;
		}

		/// <summary>
		/// Gets an object from the session.
		/// </summary>
		/// <param name="key">Location of item</param>
		/// <returns>Item stored</returns>
		private static object Get(Key key)
		{
			return HttpContext.Current.Session[key.ToString()];
		}
		#endregion

		#region "Public Methods"
		/// <summary>
		/// Sets an item next in session state.
		/// </summary>
		/// <param name="key">Session key</param>
		/// <param name="value">Item to store</param>
		public static void SetValue(Key key, object value)
		{
			SessionAccess.Set(key, value);
		}

		/// <summary>
		/// Gets an item from the session state and handles when the item is null.
		/// </summary>
		/// <param name="key">Session key</param>
		/// <param name="defaultValue">Value to return when the object is not in the session or it is null</param>
		/// <returns>Item in session or default value if null</returns>
		public static object GetValue(Key key, object defaultValue)
		{
			object value = SessionAccess.Get(key);

			// A stored null and a missing key both yield defaultValue.
			if (value == null) return defaultValue;
			return value;
		}
		#endregion
	}
}
