using System;
using System.Globalization;
using System.Text;

namespace EvbeDex.Utility
{
	/// <summary>
	/// StringUtilities performs common operations on strings and turns them into needed formats.
	/// </summary>
	public class StringUtilities
	{
		/// <summary>
		/// Parse out email addresses from provided text
		/// </summary>
		/// <param name="text">Text to parse</param>
		/// <returns>Array of email addresses</returns>
		public static string[] ParseOutEmailAddresses(string text)
		{
			// Addresses are lowercased with the invariant culture before splitting, so duplicates
			// differing only in case collapse and every returned address is lowercase.
			text = text.ToLower(CultureInfo.InvariantCulture);

			string[] strEmailsTemp = text.Split(new char[]{',',' ','\'','"','<','>',';','\r','\n','\t'});
			System.Collections.ArrayList arrayEmails = new System.Collections.ArrayList(strEmailsTemp.Length);

			foreach (string tempEmail in strEmailsTemp)
			{
				// First check to see if it's the right length, has a dot, and has an @ sign.
				int posAt = tempEmail.IndexOf('@');
				int posDot = tempEmail.IndexOf('.');

				// This is only a loose filter: '@' not first, longer than five characters, and a
				// '.' anywhere. For example, "a.b@cd" passes even though the dot precedes the '@'.
				if (posAt > 0 && tempEmail.Length > 5 && posDot > -1)
				{
					// Now that it passes the sanity check, make sure the list doesn't already contain it,
					// add it if it doesn't.
					if (arrayEmails.Contains(tempEmail) == false)
						arrayEmails.Add(tempEmail);
				}
			}

			// Return that string array!
			return (string[])arrayEmails.ToArray(typeof(string));
		}

		/// <summary>
		///   Gets a more user friendly time span string
		/// </summary>
		/// <param name="ts">TimeSpan structure</param>
		/// <remarks>
		///   Output format is 'x day(s) and/, x hour(s) and x minute(s)'.
		///   It will leave out days and hours that are 0.
		/// </remarks>
		public static string GetExtendedTimeSpanString(TimeSpan ts) 
		{
			StringBuilder sb = new StringBuilder();

			if (ts.Days > 0) 
			{
				// The separator after days depends on whether hours follow. With 0 hours it reads
				// "2 days and 5 minutes", otherwise "2 days, 3 hours and 5 minutes".
				sb.AppendFormat("{0} day{1}{2} ", ts.Days, ts.Days == 1 ? string.Empty : "s", ts.Hours == 0 ? " and" : ",");
			}

			if (ts.Hours > 0) 
			{
				sb.AppendFormat("{0} hour{1} and ", ts.Hours, ts.Hours == 1 ? string.Empty : "s");
			}

			// Minutes are always written, even when 0, and seconds are dropped. A 30-second span
			// gives "0 minutes".
			sb.AppendFormat("{0} minute{1}", ts.Minutes, ts.Minutes == 1 ? string.Empty : "s");

			return sb.ToString();
		}
		
		/// <summary>
		/// This method converts an int array into a list with a delimiter between each number.
		/// Typically this list is in the format of '1, 2, 3, 4, 5' where 1-5 are
		/// user defined numbers.  The delimiter is defined by the user also, but it
		/// is typically ', '.
		/// </summary>
		/// <param name="numbers">The array to convert to a list.</param>
		/// <param name="delimiter">The delimiter to place between the numbers.</param>
		/// <returns>A string version of your int array with the delimiter placed between the numbers.</returns>
		public static string ToList(int[] numbers, string delimiter) 
		{
			// A null array still reaches Array.Copy and numbers.Length, so null input throws
			// rather than producing an empty list.
			object[] objArray = numbers == null ? null : new object[numbers.Length];
			Array.Copy(numbers, objArray, numbers.Length);			
			return ToList(objArray, delimiter);
		}
		
		/// <summary>
		/// This method converts an object array into a list with a delimiter between each value.
		/// Typically this list is in the format of '1, 2, 3, 4, 5' where 1-5 are
		/// user defined numbers.  The delimiter is defined by the user also, but it
		/// is typically ', '.
		/// </summary>
		/// <param name="list">The array to convert to a list.</param>
		/// <param name="delimiter">The delimiter to place between the values.</param>
		/// <returns>A string version of your array with the delimiter placed between the values.</returns>
		public static string ToList(object[] list, string delimiter) 
		{
			StringBuilder sb = new StringBuilder();
			for (int i=0; i<list.Length; i++) 
			{
				sb.Append(list[i]);
				// The delimiter goes only between items, never after the last one. An empty array
				// gives "".
				if (i < (list.Length-1)) 
				{
					sb.Append(delimiter);
				}
			}
			return sb.ToString();
		}		

		/// <summary>
		/// Converts a string to all lower case characters.
		/// </summary>
		/// <param name="str">The string to globally convert.</param>
		/// <returns>A lower case version of the string provided.</returns>
		public static string GlobalToLower(string str)
		{
			return str.ToLower(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts a string to all uppercase characters.
		/// </summary>
		/// <param name="str">The string to globally convert to uppercase.</param>
		/// <returns>An upper case version of the string provided.</returns>
		public static string GlobalToUpper(string str)
		{
			return str.ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// An advanced string comparison utility.  It uses globalization to perform
		/// culture-safe comparison of two strings.
		/// </summary>
		/// <param name="a">String one to compare.</param>
		/// <param name="b">String two to compare.</param>
		/// <param name="ignoreCase">Boolean to indicate if the comparison
		/// should look at case in the comparison.</param>
		/// <returns>A boolean to indicate if the strings are equal.</returns>
		public static bool GlobalAreEqual(string a, string b, bool ignoreCase)
		{
			if ( String.Compare(a, b, ignoreCase, CultureInfo.InvariantCulture) != 0 )
				return false;
			return true;
		}

		/// <summary>
		/// Turn an email address and a name into a user-friendly email string with quotes around the name.
		/// </summary>
		/// <param name="email">Email address.</param>
		/// <param name="name">User's name to wrap in quotes.</param>
		/// <returns>Friendly email format: "Name" &lt;address&gt;</returns>
		public static string ToFriendlyEmail(string email, string name)
		{
			if (name != null && name.Trim().Length > 0)
			{	
				// check for vars, format them
				string nameTmp =  String.Format(name,"","","","", "","","","","");
				nameTmp = nameTmp.Trim();				
				return String.Format("\"{0}\" <{1}>", nameTmp, email);
			}
			else
				return email;
		}

		/// <summary>
		/// Turn an email address and a name into a user-friendly email string with quotes around the name.
		/// </summary>
		/// <param name="email">Email address.</param>
		/// <param name="name">User's name to wrap in quotes.</param>
		/// <param name="nameVars">Variables to plug-in to name</param>
		/// <returns>Friendly email format: "Name" &lt;address&gt;</returns>
		public static string ToFriendlyEmail(string email, string name, params string[] nameVars)
		{
			if (name != null && name.Trim().Length > 0)
			{			
				// check for vars, format them
                string nameTmp = String.Format(name, nameVars);
				nameTmp = nameTmp.Trim();				
				return String.Format("\"{0}\" <{1}>", nameTmp, email);
			}
			else
				return email;
		}

		/// <summary>
		/// Take a string and replace any unallowed chars with their encoded value.
		/// </summary>
		/// <param name="val">string to encode.</param>
		/// <returns>encoded string.</returns>
		public static string XmlEncode(string val)
		{
			// The '&' must be replaced first, or the '&' in the entities added below would be
			// escaped a second time.
			val = val.Replace("&", "&amp;");
			val = val.Replace("'", "&apos;");
			val = val.Replace("<", "&lt;");
			val = val.Replace(">", "&gt;");
			val = val.Replace("\"", "&quot;");
			return val;
		}

		/// <summary>
		/// Take a string that has encoded values in it and decodes them.
		/// </summary>
		/// <param name="val">string to decode.</param>
		/// <returns>decoded string.</returns>
		public static string XmlDecode(string val)
		{
			// "&amp;" is decoded last, so "&amp;lt;" becomes "&lt;" and not "<", as XmlEncode made it.
			val = val.Replace("&apos;", "'");
			val = val.Replace("&lt;", "<");
			val = val.Replace("&gt;", ">");
			val = val.Replace("&quot;", "\"");
			val = val.Replace("&amp;", "&");
			return val;
		}
	}
}
