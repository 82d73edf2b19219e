/*
 * Decides which license the application runs under and whether it counts as activated. The license
 * key and activation key are stored as global settings in the database. The license key is cached
 * in a field, and ProductLicense caches a License built from the activation key, or a generated
 * free license when the key is the free key, is empty, or yields an expired license.
 * IsLicenseActivated checks that license against the stored key, the product, the database and the
 * major version, logging a message only when its outcome category changes, and Refresh clears both
 * caches.
 */
using System;
using EvbeDex.Licensing;
using System.Reflection;
using System.Globalization;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class Licensing
    {
        /// <summary>
        /// The key that marks free mode: stored keys and license keys are compared against it, and
        /// the generated free license carries it.
        /// </summary>
        public static string FreeKey = "A7D0B7-CC2D33-0946BF-86D3F8-D4E582-0CD483";

        /// <summary>
        /// Holds the sentinel text until the first read of CurrentLicenseKey loads the stored key;
        /// Refresh puts the sentinel back.
        /// </summary>
        private static string _lkey = "NOT YET RETRIEVED";
        private static object _lkeylocker = new object();
        private static object productLicenseLockObject = new object();
        private static License productLicense = null;
        /// <summary>
        /// Outcome categories for IsLicenseActivated; lastLicenseActivatedState remembers the last
        /// one, so the activation log gets one line per change rather than one line per call.
        /// </summary>
        private enum activationstate
        {
            notset,
            badconnectionstring,
            free,
            licensegood,
            licensefallback
        }
        private static activationstate lastLicenseActivatedState = activationstate.notset;

        private Licensing()
        {
        }

        /// <summary>
        /// Rebuilds the license on first use, after Refresh, or when the cached one has an empty
        /// key; otherwise it returns the cached instance without reading the settings again.
        /// </summary>
        public static License ProductLicense
        {
            get
            {
                lock (productLicenseLockObject)
                {
                    // Generate license manually if needed
                    if (productLicense == null || productLicense.LicenseKey.Length == 0)
                    {
                        if (CurrentLicenseKey == FreeKey || CurrentLicenseKey.Length == 0)
                        {
                            productLicense = GenerateFreeKey();
                        }
                        else
                        {
                            // A key that is not the free key takes its license from the activation
                            // key, and a license that comes out expired is replaced by the free
                            // license instead of being returned.
                            productLicense = new EvbeDex.Licensing.License(CurrentActivationKey);
                            if (productLicense == null || productLicense.IsExpired == true)
                            {
                                productLicense = GenerateFreeKey();
                            }
                        }
                    }
                }
                return productLicense;
            }
        }

        /// <summary>
        /// Clears the two caches under their own locks, so the next read of ProductLicense or
        /// CurrentLicenseKey rebuilds them from the stored settings.
        /// </summary>
        public static void Refresh()
        {
            lock (productLicenseLockObject)
            {
                productLicense = null;
            }
            lock (_lkeylocker)
            {
                _lkey = "NOT YET RETRIEVED";
            }
        }

        /// <summary>
        /// Returns true when either the stored key or the license's key is null, empty or the free
        /// key, and also when reading them throws, so any failure falls back to free mode.
        /// </summary>
        public static bool IsFreeVersion
        {
            get
            {
                try
                {
                    if (CurrentLicenseKey == null ||
                        CurrentLicenseKey == FreeKey ||
                        CurrentLicenseKey.Length == 0 ||
                        ProductLicense.LicenseKey == FreeKey ||
                        ProductLicense.LicenseKey.Length == 0)
                    {
                        return true;
                    }
                }
                catch
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true for free mode as well as for a valid paid license, so every false result
        /// means a stored paid license is being set aside. The checks run in order, and the first
        /// one that fails decides the result.
        /// </summary>
        public static bool IsLicenseActivated
        {
            get
            {
                // An invalid connection string returns false before any key is read, since both
                // keys are stored in the database.
                if (ConnectionString.IsValid(Global.Settings.ConnectionString) == false)
                {
                    if (lastLicenseActivatedState != activationstate.badconnectionstring)
                    {
                        lastLicenseActivatedState = activationstate.badconnectionstring;
                        Global.ActivationLogger("Could not load activation string from database.  Bad connection string.");
                    }
                    return false;	//can't get to database!		
                }

                string lk;
                lk = CurrentLicenseKey;
                License lic;
                lic = ProductLicense;
                if (FreeKey == lk || lk.Length == 0)
                {
                    if (lastLicenseActivatedState != activationstate.free)
                    {
                        lastLicenseActivatedState = activationstate.free;
                        Global.ActivationLogger("Running as free version.  Key is empty or equal to free key.");
                    }
                    return true;
                }
                if (lic.LicenseKey == FreeKey || lic.LicenseKey.Length == 0)
                {
                    if (lastLicenseActivatedState != activationstate.free)
                    {
                        lastLicenseActivatedState = activationstate.free;
                        Global.ActivationLogger("Running as free version.  Key is empty or equal to free key.");
                    }
                    return true;
                }
                // The key comparison ignores case, so a stored key "ab12" matches a license key
                // "AB12".
                if (lic.LicenseKey.ToLower(CultureInfo.InvariantCulture) != lk.ToLower(CultureInfo.InvariantCulture))
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License in activation string not equal to license key field.");
                    }
                    return false;
                }
                if (lic.IsActivated == false)
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License is expired");
                    }
                    return false;
                }
                // Expiry is checked here only for trial licenses.
                if (lic.IsTrialKey && lic.IsExpired)
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License is trial and is expired");
                    }
                    return false;
                }
                if (lic.MasterProductName.Trim().ToUpper(CultureInfo.InvariantCulture) != "SMARTERTICKET")
                {
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  License not for SmarterTicket, but for " + lic.MasterProductName);
                    }
                    return false;
                }
                ConnectionString cs = ConnectionString.Parse(Global.Settings.ConnectionString);
                // The license's "sqlserver" value must equal DATASOURCE|CATALOG in upper case:
                // data source db01 with catalog tickets gives "DB01|TICKETS". A license value of
                // NOMACHINENAMEAVAILABLE skips this check.
                string sqlex = cs.DataSource.ToUpper(CultureInfo.InvariantCulture) + "|" + cs.InitialCatalog.ToUpper(CultureInfo.InvariantCulture);
                if (sqlex.ToUpper(CultureInfo.InvariantCulture) != lic["sqlserver"].ToUpper(CultureInfo.InvariantCulture) && lic["sqlserver"] != "NOMACHINENAMEAVAILABLE")
                {
                    // Sql server doesn't match
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  Licensed for different database.  Please reactivate.");
                    }
                    return false;
                }
                if ((lic.MasterVersion != "*") && (lic.MasterVersion != Assembly.GetExecutingAssembly().GetName(false).Version.ToString(1)))
                {
                    // Version doesn't match
                    if (lastLicenseActivatedState != activationstate.licensefallback)
                    {
                        lastLicenseActivatedState = activationstate.licensefallback;
                        Global.ActivationLogger("Running as free version.  Licensed for different version of the product.  Key needs upgraded and reactivated.");
                    }
                    return false;
                }
                if (lastLicenseActivatedState != activationstate.licensegood)
                {
                    lastLicenseActivatedState = activationstate.licensegood;
                    Global.ActivationLogger(string.Format("Running as licensed version - {0} {1} {2} - {3} Agents", lic.MasterProductName, lic.MasterVersion, lic.FunctionalityKey, lic.MaxUsers));
                }
                return true;
            }
        }

        public static string CurrentLicenseKey
        {
            get
            {
                // The sentinel makes only the first read load the stored key; later reads return
                // the cached value without touching the database.
                try
                {
                    lock (_lkeylocker)
                    {
                        if (_lkey == "NOT YET RETRIEVED")
                        {
                            _lkey = Data.GlobalSetting.GetSetting(Data.GlobalSettingKeys.LicenseKey);
                        }

                    }
                }
                catch
                {
                    // When loading throws, "" is cached. Since that is not the sentinel, no reload
                    // is tried until Refresh or the setter runs.
                    _lkey = "";
                }
                return _lkey;
            }
            set
            {
                // Writes the key to the database and to Global.Settings.DB_LicenseKey under the
                // key lock. A free key also replaces the cached license at once, while any other
                // key leaves the cached license in place until CurrentActivationKey is set or
                // Refresh runs.
                lock (_lkeylocker)
                {
                    _lkey = value;
                    Data.GlobalSetting.SetSetting(Data.GlobalSettingKeys.LicenseKey, value);
                    Global.Settings.DB_LicenseKey = value;
                    if (FreeKey == value)
                    {
                        productLicense = GenerateFreeKey();
                    }
                }
            }
        }

        /// <summary>
        /// Not cached: every read queries the stored setting, and a failed read returns "".
        /// </summary>
        public static string CurrentActivationKey
        {
            get
            {
                try
                {
                    return Data.GlobalSetting.GetSetting(Data.GlobalSettingKeys.ActivationKey);
                }
                catch
                {
                    return "";
                }
            }
            // The choice below reads CurrentLicenseKey, so when both keys change, the license key
            // must be set first for the new activation key to be judged against it.
            set
            {
                Data.GlobalSetting.SetSetting(Data.GlobalSettingKeys.ActivationKey, value);
                Global.Settings.DB_ActivationKey = value;
                if (FreeKey == CurrentLicenseKey || CurrentLicenseKey.Length == 0)
                {
                    productLicense = GenerateFreeKey();
                }
                else
                {
                    productLicense = new EvbeDex.Licensing.License(value);
                }
            }
        }

        private static License GenerateFreeKey()
        {
            // Generate a new license (free version)
            License free = new License("");
            free.CustomerEmail = "freetrial@vendor.example";
            free.CustomerID = 41;
            free.ExpirationDate = DateTime.MaxValue;
            free.FunctionalityKey = "PRO";
            free.IsTrialKey = false;
            free.LicenseKey = Licensing.FreeKey;
            free.MachineName = "";
            free.MasterProductName = "SmarterTicket";
            free.MasterVersion = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(1);
            free.MaxServers = 1;
            free.MaxSites = 1;
            free.MaxUsers = 1;
            free.MaxUsersPerServer = -1;
            free.MaxUsersPerSite = -1;
            free.ProductID = 55;
            free.ProductKeyID = 797;
            free.ProductName = "SmarterTicket(tm) Professional Edition";
            free.ProductVersion = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(2);
            free.ServerLicenses = 1;
            free.SiteLicenses = 1;
            free.UserLicenses = 1;
            return free;
        }
    }
}
