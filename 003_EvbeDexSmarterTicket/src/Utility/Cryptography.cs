using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvbeDex.SmarterTicket.Utility
{
	/// <summary>
	/// Symmetric encryption of short texts (Rijndael, 256-bit key) into Base64 and back. The key
	/// and IV are the first 32 and the next 16 of the bytes given to SetKey.
	/// </summary>
	public class Cryptography
	{
		private byte[] key = new byte[32];
		private byte[] iv = new byte[16];

		/// <param name="mode">0, the only mode in use: Rijndael in CBC mode.</param>
		public Cryptography(int mode)
		{
		}

		public void SetKey(byte[] secret)
		{
			Array.Copy(secret, 0, key, 0, key.Length);
			Array.Copy(secret, key.Length, iv, 0, iv.Length);
		}

		public string EncodeToBase64(string value)
		{
			byte[] data = Encoding.UTF8.GetBytes(value);
			using (Rijndael cipher = Rijndael.Create())
			using (ICryptoTransform transform = cipher.CreateEncryptor(key, iv))
			{
				return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
			}
		}

		/// <summary>
		/// Reverses EncodeToBase64; text that is not Base64 or not encrypted with this key throws.
		/// </summary>
		public string DecodeFromBase64(string value)
		{
			byte[] data = Convert.FromBase64String(value);
			using (Rijndael cipher = Rijndael.Create())
			using (ICryptoTransform transform = cipher.CreateDecryptor(key, iv))
			{
				return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
			}
		}
	}
}
