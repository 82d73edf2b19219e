using System;
using System.Collections;

namespace EvbeDex.SmarterTicket.Utility
{
	/// <summary>
	/// Converts a number based value into a string based on a set of character keys
	/// Take an integer 'val' and get a string where each character represents a 
	/// number in some base.  The numbers are derived from a string of
	/// characters 'keyChars'.  Each unique character of 'keyChars' represents a
	/// number or position in the string to create.  The 'val' is converted
	/// from base-10 into the base-N where N is the number of characters
	/// specified in 'keyChars'.  Both 'val' and 'keyChars' are converted to 
	/// character arrays, which are looped through and each character at an 
	/// position in the character array for 'val' is swapped with a position 
	/// in the order in 'keyChars'.
	/// 
	/// key is list of all characters your string can contain
	/// by default string is limited of following characters
	/// <br/>0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&amp;*()-=
	/// </summary>
	public class NumberStringConversion
	{
		#region StringTypes Enum
		/// <summary>
		/// String character types
		/// </summary>
		public enum StringTypes 
		{
			/// <summary>
			/// Only alphanumeric lowercase and uppercase characters (0-9, a-z, A-Z)
			/// </summary>
			AlphaNumericMixedCase = 0,
			/// <summary>
			/// Only alphanumeric uppercase characters (0-9, A-Z)
			/// </summary>
			AlphaNumericUppercase,
			/// <summary>
			/// Only alphanumeric lowercase characters (0-9, a-z)
			/// </summary>
			AlphaNumericLowercase,
			/// <summary>
			/// Only hexadecimal characters (0-9, a-f, A-F)
			/// </summary>
			HexMixedCase,
			/// <summary>
			/// Only hexadecimal uppercase characters (0-9, A-F)
			/// </summary>
			HexUppercase,
			/// <summary>
			/// Only hexadecimal lowercase characters (0-9, a-f)
			/// </summary>
			HexLowercase,
			/// <summary>
			/// Only numeric characters (0-9)
			/// </summary>
			Numeric,
			/// <summary>
			/// Non-numeric characters (a-z, A-Z)
			/// </summary>
			FullAlphaMixedCase,
			/// <summary>
			/// Only non-numeric uppercase characters (A-Z)
			/// </summary>
			FullAlphaUppercase,
			/// <summary>
			/// Non-numeric and Numeric uppercase characters (0-9, A-Z)
			/// </summary>
			FullAlphaNumericUppercase,
			/// <summary>
			/// Only alpha lowercase characters (a-z)
			/// </summary>
			FullAlphaLowercase,
			/// <summary>
			/// Non-numeric and Numeric lowercase characters (0-9, a-z)
			/// </summary>
			FullAlphaNumericLowercase,
			/// <summary>
			/// Everything from all character types
			/// </summary>
			TheWorks,
			/// <summary>
			/// Binary type based on only two characters
			/// </summary>
			Binary,
			/// <summary>
			/// Based on only three characters
			/// </summary>
			Trinary,
			/// <summary>
			/// Octal
			/// </summary>
			Octal
		}
		#endregion
		
		/// <summary>
		/// Entries are indexed by the StringTypes value, so their order must match the enum
		/// exactly. Several alphanumeric sets leave out some letters, so those bases are 32 or 54,
		/// not 36 or 62.
		/// </summary>
		private static string[] RandomStringTypeDefs = new string[] 
		{
			"0123456789abcdefghjkmnpqrtuvwxyzABCDEFGHJKMNPQRTUVWXYZ",				// AlphaNumericMixedCase
			"0123456789ABCDEFGHJKMNPQRTUVWXYZ",										// AlphaNumericUppercase
			"0123456789abcdefghjkmnpqrtuvwxyz",										// AlphaNumericLowercase
			"0123456789abcdefABCDEF",												// HexMixedCase
			"0123456789ABCDEF",														// HexUppercase
			"0123456789abcdef",														// HexLowercase
			"0123456789",															// Numeric
			"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ",					// FullAlphaMixedCase
			"ABCDEFGHIJKLMNOPQRSTUVWXYZ",											// FullAlphaUppercase
			"0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ",									// FullAlphaNumericUppercase
			"abcdefghijklmnopqrstuvwxyz",											// FullAlphaLowercase
			"0123456789abcdefghijklmnopqrstuvwxyz",									// FullAlphaNumericLowercase
			"0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()-=",		// TheWorks
			"01",																	// Binary
			"012",																	// Trinary
			"01234567",																// Octal
		};

		/// <summary>
		///   Encode the number using the selected string type.
		/// </summary>
		/// <param name="val">Number to encode</param>
		/// <param name="st">String type selection</param>
		/// <remarks>
		///   Encode the number using the selected string type.
		/// </remarks>
		public static string Encode(long val, NumberStringConversion.StringTypes st) 
		{
			return Encode(val, st, 0);
		}

		/// <summary>
		///   Encode the number using the selected string type.
		/// </summary>
		/// <param name="val">Number to encode</param>
		/// <param name="st">String type selection</param>
		/// <param name="minLength">Minimum allowed length of the encoded string.  The string will left padded with the character in position 0 of the character set.</param>
		/// <remarks>
		///   Encode the number using the selected string type.
		/// </remarks>
		public static string Encode(long val, NumberStringConversion.StringTypes st, int minLength)
		{
			return Encode(val, RandomStringTypeDefs[(int)st].ToCharArray(), minLength);
		}

		/// <summary>
		///   Encode the number using the character set provided.
		/// </summary>
		/// <param name="val">Number to encode</param>
		/// <param name="chars">Character set to use</param>
		/// <remarks>
		///   Encode the number using the character set provided.
		///   The number is encoded using the same concept as converting a number into another number base.
		///   For example, encoding the number 15 using the HEX character set would result in 'F'
		///   or encoding the number 255 would result in 'FF'
		/// </remarks>
		public static string Encode(long val, char[] chars)
		{
			return Encode(val, chars, 0);
		}

		/// <summary>
		///   Encode the number using the character set provided.
		/// </summary>
		/// <param name="val">Number to encode</param>
		/// <param name="chars">Character set to use</param>
		/// <param name="minLength">Minimum allowed length of the encoded string.  The string will left padded with the character in position 0 of the character set.</param>
		/// <remarks>
		///   Encode the number using the character set provided.
		///   The number is encoded using the same concept as converting a number into another number base.
		///   For example, encoding the number 15 using the HEX character set would result in 'F'
		///   or encoding the number 255 would result in 'FF'
		/// </remarks>
		public static string Encode(long val, char[] chars, int minLength)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
			// The digits come back most significant first, so appending in order gives the usual
			// reading. For example, 255 with "0123456789ABCDEF" gives [15,15] and so "FF".
			foreach (int i in ToBase(val, chars.Length)) 
			{
				sb.Append(chars[i]);
			}
			
			string ret = sb.ToString();
			// Padding only lengthens the result. A value that needs more digits than minLength is
			// never truncated.
			if (ret.Length < minLength)
				ret = ret.PadLeft(minLength, chars[0]);
			
			return ret;
		}

		/// <summary>
		///   Decodes a previously encoded number using a character set provided
		/// </summary>
		/// <param name="s">Encoded string</param>
		/// <param name="chars">Character set to use for decoding</param>
		/// <remarks>
		///   Decodes a previously encoded number using a character set provided
		/// </remarks>
		public static long Decode(string s, char[] chars) 
		{
			// When chars is null this branch dereferences null and throws NullReferenceException
			// rather than falling through.
			return Decode(s, chars == null ? chars.ToString() : new string(chars));
		}
	
		/// <summary>
		///   Decodes a previously encoded number using a numberstringtype
		/// </summary>
		/// <param name="s">Encoded string</param>
		/// <param name="type">NumberStringConversion.StringTypes</param>
		/// <remarks>
		///   Decodes a previously encoded number using a numberstringtype
		/// </remarks>
		public static long Decode(string s, NumberStringConversion.StringTypes type) 
		{
			return Decode(s, RandomStringTypeDefs[(int)type]);
		}

		/// <summary>
		///   The actual decoding method
		/// </summary>
		/// <param name="s">Encoded string</param>
		/// <param name="keyChars">Character set to use for decoding</param>
		/// <remarks>
		///   The actual decoding method
		/// </remarks>
		public static long Decode(string s, string keyChars) 
		{
			ArrayList vals = new ArrayList();

			foreach (char c in s) 
			{
				// Lookup is case-sensitive and uses the first occurrence, so a key string with
				// repeated characters cannot round-trip.
				int i = keyChars.IndexOf(c);
				if (i < 0) 
				{
					throw new Exception("Invalid character: " + c);
				}
				vals.Add(i);
			}

			// Decode is the inverse of Encode for the same key. Leading padding characters are at
			// index 0 and add nothing, so "00FF" in hex decodes to 255.
			return FromBase((int[])vals.ToArray(typeof(int)), keyChars.Length);
		}

		/// <summary>
		///   Convert given value to number in another numeric base
		/// </summary>
		/// <param name="val">Value to be converted</param>
		/// <param name="numBase">Numeric base</param>
		/// <returns> array of digits</returns>
		/// <remarks>
		///   Convert given value to number in another numeric base
		/// </remarks>
		public static int[] ToBase(long val, int numBase) 
		{
			ArrayList rets = new ArrayList();

			// every time, get position with shifted left by one [val % num_base]
			// then shift [val / num_base]
			while (val >= numBase) 
			{
				int rem = (int)(val % numBase);
				val = val / numBase;
				rets.Insert(0, rem);
			}
			
			if (val > 0) 
			{
				rets.Insert(0, (int)val);
			}

			// A zero value produces no digits in the loop, so a single 0 digit is added so
			// Encode(0) returns chars[0] rather than "". Negative values also end up here as [0].
			if (rets.Count == 0) 
			{
				rets.Add(0);
			}
			
			return (int[])rets.ToArray(typeof(int));
		}

		/// <summary>
		///   Convert from num_base based number to number
		/// </summary>
		/// <param name="val">values to be converted</param>
		/// <param name="numBase">base in which val is</param>
		/// <returns>long value</returns>
		public static long FromBase(int[] val, int numBase) 
		{
			long ret = 0;
			long mult = 1;
			for (int j = 1; j <= val.Length; j++) 
			{
				// Walks from the last (least significant) digit, multiplying by successive powers
				// of numBase. Large inputs can overflow long silently.
				long v = val[val.Length - j] * mult;
				ret += v;
				mult *= numBase;
			}
			return ret;
		}
	}
}
