/*
 * Switches the current thread to a Windows account: it logs on with domain, user name and
 * password, duplicates the token and impersonates it. Dispose or EndImpersonate reverts, so
 * instances belong in a using block. DataLayerImpersonate applies this to a connection string,
 * logging on with its parsed user ID and password only when the string asks for integrated
 * security, and throws if that logon fails.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace EvbeDex.SmarterTicket.Data {
    public class Impersonation : IDisposable {
        public static readonly int LOGON32_LOGON_INTERACTIVE = 2;
        public static readonly int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int LogonUser(
              string lpszUserName,
              string lpszDomain,
              string lpszPassword,
              int dwLogonType,
              int dwLogonProvider,
              ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        WindowsImpersonationContext impersonationContext = null;

        public Impersonation(string Domain, string Username, string Password) {
            BeginImpersonate(Domain, Username, Password);
        }

        public Impersonation(string DomainAndUsername, string Password) {


            // "DOMAIN\alice" splits into values[0] = "DOMAIN" and values[1] = "alice"; a name with
            // neither '/' nor '\' gives one element, and values[1] throws
            // IndexOutOfRangeException.
            string[] values = DomainAndUsername.Split(new char[2] { '/', '\\' });


            BeginImpersonate(values[0], values[1], Password);
        }

        public Impersonation() { }


        public void Dispose() {
            EndImpersonate();
            GC.SuppressFinalize(this);
        }

        public bool IsImpersonating {
            get { return (impersonationContext != null); }
        }

        public bool BeginImpersonate(string DomainAndUsername, string Password) {
            string[] values = DomainAndUsername.Split(new char[2] { '/', '\\' });


            return BeginImpersonate(values[0], values[1], Password);
        }

        public bool BeginImpersonate(string Domain, string Username, string Password) {

            IntPtr tokenHandle = IntPtr.Zero;
            IntPtr dupeTokenHandle = IntPtr.Zero;

            // LogonUser returns nonzero on success; on failure no handle was opened, so false is
            // returned without entering the finally block.
            if (Impersonation.LogonUser(Username,
                          Domain,
                          Password,
                          LOGON32_LOGON_INTERACTIVE,
                          LOGON32_PROVIDER_DEFAULT,
                          ref tokenHandle) != 0) {
                try {

                if (Impersonation.DuplicateToken(tokenHandle, 2, ref dupeTokenHandle) != 0) {
                    using (WindowsIdentity newId = new WindowsIdentity(dupeTokenHandle)) {
                        impersonationContext = newId.Impersonate();
                    }
                    if (impersonationContext != null) {
                        return true;
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
                } finally {
                    // Both handles are closed on every exit from the try, including the false
                    // returns; the duplicate is closed only if DuplicateToken filled it in.
                    if (dupeTokenHandle != IntPtr.Zero) {
                        CloseHandle(dupeTokenHandle);
                    }
                    CloseHandle(tokenHandle);
                }

            } else {
                return false;
            }

        }

        public void EndImpersonate() {
            // If BeginImpersonate never succeeded, the context is null and nothing is undone.
            if (impersonationContext != null) {
                impersonationContext.Undo();
            }
        }


    }


    public class DataLayerImpersonate : Impersonation {

        public DataLayerImpersonate() {
            BeginImpersonate(DataLayerGenerator_Settings.DBSTRING);
        }



        public DataLayerImpersonate(string connectionString) {
            BeginImpersonate(connectionString);
        }

        void BeginImpersonate(string connectionString) {

            // This is a case-sensitive substring test, so only this exact spelling triggers
            // impersonation; otherwise the instance holds no context and Dispose does nothing.
            if (connectionString.IndexOf("Integrated Security=SSPI") >= 0) {
                // We're using integrated security, which means we need to impersonate the user

                
                    HelperClasses.ConnectionString constr = EvbeDex.SmarterTicket.HelperClasses.ConnectionString.Parse(connectionString);
                    if (!(BeginImpersonate(constr.UserID, constr.Password)))
                        throw new Exception("Could not authenticate the user " + constr.UserID + " on the Domain.");
                
            }
        }




    }
}
