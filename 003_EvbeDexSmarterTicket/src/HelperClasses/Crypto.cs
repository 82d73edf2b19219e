using System;
using System.Web;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class Crypto
    {
        /// <summary>
        /// Decode reverses Encode only when given the same key, because both seed Random with that
        /// key before SetKey.
        /// </summary>
        public static string Encode(int key, string val)
        {
            Utility.Cryptography crypto = new Utility.Cryptography(0);
            Random rand = new Random(key);
            crypto.SetKey(ref rand);
            string str = crypto.EncodeToBase64(val);
            // Base64 output can contain '+', '/' and '=', so it is URL-encoded here, and Decode
            // undoes this before base64 decoding.
            return System.Web.HttpUtility.UrlEncode(str);
        }

        public static string Decode(int key, string val)
        {
            Utility.Cryptography crypto = new Utility.Cryptography(0);
            Random rand = new Random(key);
            crypto.SetKey(ref rand);
            string str = System.Web.HttpUtility.UrlDecode(val);
            return crypto.DecodeFromBase64(str);
        }
    }
}
