/*
 * Detects SQL Server instances on the local machine using both the registry and WMI.
 * EnumSQLInstances reads instance names, editions and versions out of the registry.
 * isExpressInstalled first looks there for the named instance that the installer creates. Failing
 * that, it asks WMI whether that service is an Express edition at service pack 1 or later.
 * GetSQLExpressInstances gathers every SQL service that WMI reports into SQLExpressInstance
 * objects, each carrying a name, an edition flag and a service pack level.
 */
using System;
using System.Collections;
using System.Management;

namespace SetupSqlExpress
{
    /// <summary>
    /// Plain data holder filled in by GetSQLExpressInstances. InstanceName has the MSSQL$ prefix
    /// removed, and non-Express instances are included with IsExpressEdition false.
    /// </summary>
    public class SQLExpressInstance
    {
        public string InstanceName;
        public bool IsExpressEdition;
        public int ServicePackLevel;

        public SQLExpressInstance()
        {
        }

        public override string ToString()
        {
            // Example: InstanceName SQLEXPRESS, an Express instance at level 2, gives
            // localhost\SQLEXPRESS (SQL Express Edition SP2). Level 0 drops the SP suffix, and a
            // non-Express instance reads SQL Server instead.
            return string.Format("localhost\\{0} ({1}{2})", InstanceName, IsExpressEdition ? "SQL Express Edition" : "SQL Server", ServicePackLevel != 0 ? " SP" + ServicePackLevel.ToString() : "");
        }

        /// <summary>
        /// Returns the number of entries filled. When the root key is missing or has no subkeys, it
        /// returns 0 and leaves the three arrays exactly as the caller passed them.
        /// </summary>
        public static int EnumSQLInstances(ref string[] strInstanceArray,
                                                   ref string[] strEditionArray,
                                                   ref string[] strVersionArray)
        {
            using (Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\", false))  // Open for Read Only (false)
            {
                if (null == RegKey)
                    return 0;   // no keys=no sql server

                string[] strKeyArray = RegKey.GetSubKeyNames();
                if (strKeyArray.Length == 0)
                    return 0;   // no keys=no sql server

                int intInstances = 0;
                // The first pass only counts MSSQL.-prefixed subkeys (case-insensitive) so the
                // arrays can be sized exactly. The second pass must use the same test to keep its
                // indexes in range.
                foreach (string strKeyName in strKeyArray)
                {
                    if (strKeyName.StartsWith("MSSQL.", StringComparison.OrdinalIgnoreCase))
                        intInstances++;
                }

                strInstanceArray = new string[intInstances];
                strVersionArray = new string[intInstances];
                strEditionArray = new string[intInstances];

                // Extract the Regkey strings into a string array
                int intBuiltInstances = 0;
                foreach (string strKeyName in strKeyArray)
                {
                    if (strKeyName.StartsWith("MSSQL.", StringComparison.OrdinalIgnoreCase))
                    {
                        using (Microsoft.Win32.RegistryKey sqlKey = RegKey.OpenSubKey(strKeyName.ToString(), false))  // Open for Read Only (false)
                            strInstanceArray[intBuiltInstances] = (string)sqlKey.GetValue("");  // "" = default value key

                        // Edition and Version come from the Setup subkey. If that subkey is
                        // missing, the key is null and the read throws, leaving the arrays only
                        // partly filled.
                        using (Microsoft.Win32.RegistryKey StpKey = RegKey.OpenSubKey(strKeyName.ToString() + "\\Setup\\", false))  // Open for Read Only (false)
                        {
                            strEditionArray[intBuiltInstances] = (string)StpKey.GetValue("Edition");
                            strVersionArray[intBuiltInstances] = (string)StpKey.GetValue("Version");
                        }
                        intBuiltInstances++;
                    }
                }
                return intBuiltInstances;
            }
        }

        public static bool isExpressInstalled()
        {
            // Both flags must end up true for the WMI path to report the instance as installed.
            bool blnSQLx = false, blnSPx = false;
            // Any exception from the registry scan, including one from a null instance name, is
            // swallowed, and the WMI check runs instead.
            try
            {
                string[] InstanceArray = null;
                string[] EditionArray = null;
                string[] VersionArray = null;
                EnumSQLInstances(ref InstanceArray, ref EditionArray, ref VersionArray);
                if (InstanceArray != null)
                {
                    foreach (string s in InstanceArray)
                    {
                        // Uppercasing makes the match case-insensitive. A registry hit returns
                        // true at once, without checking the edition or service pack.
                        if (s.ToUpperInvariant() == "SMARTERTICKET") return true;
                    }
                }
            }
            catch { }

            // The query returns at most the SKUNAME and SPLEVEL rows for that one service, and no
            // rows means the instance is absent.
            string connectionstring = "SELECT * FROM SqlServiceAdvancedProperty WHERE SQLServiceType = 1 and ServiceName = 'MSSQL$SMARTERTICKET' and (PropertyName = 'SKUNAME' or PropertyName = 'SPLEVEL')";
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher(@"root\Microsoft\SqlServer\ComputerManagement", connectionstring);
                if (query.Get().Count == 0)
                {
                    return false;
                }
                foreach (ManagementObject displayInstance in query.Get())
                {
                    if (displayInstance["ServiceName"].ToString().Equals("MSSQL$SMARTERTICKET"))
                    {
                        switch (displayInstance["PropertyName"].ToString())
                        {
                            case "SKUNAME":
                                // The flag is set only by a substring match on Express Edition;
                                // any other SKU leaves it false.
                                blnSQLx = displayInstance["PropertyStrValue"].ToString().IndexOf("Express Edition") != -1;
                                break;
                            case "SPLEVEL":
                                // The service pack level must be 1 or more. A value that doesn't
                                // parse throws FormatException, which neither catch below handles,
                                // so it reaches the caller.
                                blnSPx = int.Parse(displayInstance["PropertyNumValue"].ToString()) >= 1;
                                break;
                        }
                    }
                }

                if (blnSQLx && blnSPx) return true;
                return false;
            }

            catch (ManagementException e)
            {
                // A WMI failure is written to the console and counts as not installed.
                System.Console.WriteLine("Error: " + e.ErrorCode + ", " + e.Message);
                return false;
            }
            catch (NotImplementedException)
            {
                // WMI is not there (Mono): the same answer as when it finds nothing
                return false;
            }
        }

        public static SQLExpressInstance[] GetSQLExpressInstances()
        {
            // Keyed by the full service name, so the SKUNAME and SPLEVEL rows of one service
            // update the same object.
            Hashtable h = new Hashtable();

            string connectionstring = "SELECT * FROM SqlServiceAdvancedProperty WHERE SQLServiceType = 1 and (PropertyName = 'SKUNAME' or PropertyName = 'SPLEVEL')";
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher(@"root\Microsoft\SqlServer\ComputerManagement", connectionstring);
                if (query.Get().Count > 0)
                {
                    SQLExpressInstance sq = null;
                    foreach (ManagementObject displayInstance in query.Get())
                    {
                        sq = null;
                        string shortInstanceName = displayInstance["ServiceName"].ToString();
                        if (h.ContainsKey(shortInstanceName))
                            sq = (SQLExpressInstance) h[shortInstanceName];
                        else
                        {
                            sq = new SQLExpressInstance();
                            // Example: service MSSQL$SQLEXPRESS becomes instance name SQLEXPRESS.
                            sq.InstanceName = shortInstanceName.Replace("MSSQL$", "");
                            sq.IsExpressEdition = false;
                            sq.ServicePackLevel = 0;
                            h[shortInstanceName] = sq;
                        }
                        switch (displayInstance["PropertyName"].ToString())
                        {
                            case "SKUNAME":
                                // The flag is only ever set to true and never reset, so the order
                                // of the rows does not matter.
                                if (displayInstance["PropertyStrValue"].ToString().IndexOf("Express Edition") != -1)
                                    sq.IsExpressEdition = true;
                                break;
                            case "SPLEVEL":
                                // An unparseable level is ignored and the level stays at 0.
                                try
                                {
                                    sq.ServicePackLevel = int.Parse(displayInstance["PropertyNumValue"].ToString());
                                }
                                catch{}
                                break;
                        }
                    }
                }
            }
            catch (ManagementException)
            {
            }

            // After a WMI error, the instances gathered so far are still returned, and with none
            // the result is an empty array. Hashtable order is unspecified, so callers get the
            // instances in no particular order.
            ArrayList al = new ArrayList(h.Values);
            return (SQLExpressInstance[]) al.ToArray(typeof(SQLExpressInstance));
        }
    }
}
