using System;
using System.Security.Cryptography;
using System.Web;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class Crypto
    {
        public static string Encode(int key, string val)
        {
            Utility.Cryptography crypto = new Utility.Cryptography(0);
            crypto.SetKey(KeyFor(key));
            string str = crypto.EncodeToBase64(val);
            return System.Web.HttpUtility.UrlEncode(str);
        }

        public static string Decode(int key, string val)
        {
            Utility.Cryptography crypto = new Utility.Cryptography(0);
            crypto.SetKey(KeyFor(key));
            string str = System.Web.HttpUtility.UrlDecode(val);
            return crypto.DecodeFromBase64(str);
        }

        /// <summary>
        /// The cipher key for a key number: drawn from this installation's secret (CookieKey in
        /// the settings file, made at random on first use), so it cannot be guessed from the number.
        /// </summary>
        private static byte[] KeyFor(int key)
        {
            if (Global.Settings.CookieKey.Length == 0)
            {
                byte[] secret = new byte[48];
                new RNGCryptoServiceProvider().GetBytes(secret);
                Global.Settings.CookieKey = Convert.ToBase64String(secret);
                Global.Settings.Save(Settings.SettingsLocation.File);
            }
            using (HMACSHA384 hmac = new HMACSHA384(Convert.FromBase64String(Global.Settings.CookieKey)))
                return hmac.ComputeHash(BitConverter.GetBytes(key));
        }
    }
}
