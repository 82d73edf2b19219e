using System;
using System.Data.SqlClient;
using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Data
{
    /// <summary>
    /// Data class that represents a stored global setting.
    /// </summary>
    public class GlobalSetting : Data.GlobalSettingBase
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public GlobalSetting()
        {
        }

        /// <summary>
        /// Creates and returns an array of <see cref="EvbeDex.SmarterTicket.Data.GlobalSetting"/> objects from all
        /// records in the database.
        /// </summary>
        public static GlobalSetting[] GetAll()
        {
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
				return GetListFromQuery("select * from [dbo].[SmarterTicket_GlobalSettings]", new SqlParameter[0]);
			else
				return GetListFromQuery("select * from SmarterTicket_GlobalSettings", new SqlParameter[0]);
        }

		/// <summary>
		/// Gets a Global Setting
		/// </summary>
		public static string GetSetting(GlobalSettingKeys varname)
		{
			// Any failure to load the setting, including a missing record, gives an empty string
			// instead of an exception.
			try
			{
				GlobalSetting glblSetting = GlobalSetting.Get(varname.ToString());
				return glblSetting.SettingValue;
			}
			catch
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Sets a Global Setting
		/// </summary>
		public static void SetSetting(GlobalSettingKeys varname, string val)
		{
			GlobalSetting glblSetting = null;

			// If loading fails for any reason a new record is created under the key name, so Save
			// inserts rather than updates.
			try
			{
				glblSetting = GlobalSetting.Get(varname.ToString());
			}
			catch
			{
				glblSetting = new GlobalSetting();
				glblSetting.SettingName = varname.ToString();
			}

			// The value is set after either branch so both an existing and a new record store val.
			glblSetting.SettingValue = val;
			glblSetting.Save();
		}
    }
}
