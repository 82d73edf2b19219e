/*
 * Holds one user's login state (authenticated flag, user name, password, a flag array and a
 * security level) behind plain settable properties. Authenticate is virtual and always returns
 * false here, so any real credential check must come from an override that also fills these
 * properties. Clear resets every property to its starting value.
 */
using System;
using System.Web;
using System.Web.Security;

namespace EvbeDex.Web
{
    public class AuthenticationBase
    {
        private bool authenticated = false;
        public bool Authenticated
        {
            get { return authenticated; }
            set { authenticated = value; }
        }

        private string userName = "";
        public string Username
        {
            get { return userName; }
            set { userName = value; }
        }

        private string password = "";
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private AuthenticationSecurityLevel securityLevel = AuthenticationSecurityLevel.User;
        private bool[] flags = new bool[0];
        public bool[] Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public AuthenticationSecurityLevel SecurityLevel
        {
            get { return securityLevel; }
            set { securityLevel = value; }
        }

        public AuthenticationBase()
        {
        }

        public virtual bool Authenticate(string domain, string userName, string password)
        {
            return( false );
        }

        public virtual void Clear()
        {
            Authenticated = false;
            Username = "";
            Password = "";
            bool[] f = Flags;
            if( f != null)
                for( int i=0; i<f.Length; f[i++]=false );
            SecurityLevel = AuthenticationSecurityLevel.User;
        }

    }
}
