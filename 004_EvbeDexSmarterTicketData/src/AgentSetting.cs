/*
 * Reads and writes named per-agent settings through the AgentSettingBase data layer, keyed by
 * agent ID plus a setting name taken from the AgentSettingKeys enum or a free string. Every lookup
 * goes through AgentSettingBase.Get, and any exception it throws is treated as the setting being
 * absent: readers return defaults and writers build a new record. Enum overloads store the key via
 * ToString, so renaming an enum member changes the stored name. The indexers only forward to the
 * static getters and setters.
 */
namespace EvbeDex.SmarterTicket.Data {
    using System.Data.Odbc;
    using System.Data.SqlClient;
    
    
    public class AgentSetting : EvbeDex.SmarterTicket.Data.AgentSettingBase {
        
        public AgentSetting() {
        }
        
        public enum AgentSettingKeys {
            HTMLBreakMode,
            ForwardingReplies,
            TextEncoding,
            ShowTicketNumber,
            ShowSubject,
            ShowFromAddress,
            ShowAssignedAgent,
            MyRecentTickets_DaysInterval,
            MyRecentTickets_ShowClosed,
            RowsPerPage,
            ShowWaitingTicketsInMyTickets,
            DefaultFontFace,
            DefaultFontSize,
            ViewingMode,
        }
        
        /// <summary>
        /// Returns true only if Get succeeds for every key, and false on the first exception of any
        /// kind. An empty names list returns true.
        /// </summary>
        public static bool Exist(int agentID, params AgentSettingKeys[] names) {
            try {
                foreach(AgentSettingKeys key in names){
                    EvbeDex.SmarterTicket.Data.AgentSettingBase.Get(agentID, key.ToString());
                }   
            } catch {
                return false;
            }
            return true;
        }
        
        public static AgentSetting[] GetAll() {
            // SQL Server or MSDE uses the bracketed dbo-qualified table name, and other databases
            // use the bare name.
            string sQuery = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_AgentSettings]" : "select * from SmarterTicket_AgentSettings";
            return EvbeDex.SmarterTicket.Data.AgentSettingBase.GetListFromQuery(sQuery, new SqlParameter[0]);
        }
        
        /// <summary>
        /// A missing or empty value gives "28591" for TextEncoding and an empty string for any
        /// other key. For example, a missing ShowSubject returns "".
        /// </summary>
        public static string GetSetting(int AgentID, AgentSettingKeys varname) {
            try {
                AgentSetting setting = EvbeDex.SmarterTicket.Data.AgentSettingBase.Get(AgentID, varname.ToString());
                if (setting.SettingValue.Length == 0) {
                    switch (varname) {
                        case AgentSettingKeys.TextEncoding:
                            return "28591";
                    }
                }
                return setting.SettingValue;
            } catch {
                switch (varname) {
                    case AgentSettingKeys.TextEncoding:
                        return "28591";
                }
                return "";
            }
        }
        /// <summary>
        /// bool.Parse accepts only "true" or "false", in any case. An empty or other value, such as
        /// "yes", throws and leaves defaultVal.
        /// </summary>
        public static bool GetBoolSetting(int AgentID, AgentSettingKeys varname, bool defaultVal) {
            bool valout = defaultVal;
            try {
                valout = bool.Parse(GetSetting(AgentID, varname));
            } catch {
            }
            return valout;
        }
        
        /// <summary>
        /// Loads the existing record, or on failure creates one for this agent and name. Save is
        /// called in both cases.
        /// </summary>
        public static void SetSetting(int AgentID, AgentSettingKeys varname, string val) {
            AgentSetting setting = null;
            try {
                setting = AgentSettingBase.Get(AgentID, varname.ToString());
            } catch {
                setting = new AgentSetting();
                setting.AgentID = AgentID;
                setting.SettingName = varname.ToString();
            }
            setting.SettingValue = val;
            setting.Save();
        }
        
        /// <summary>
        /// Uses no instance state and behaves the same on any AgentSetting object.
        /// </summary>
        public string this[int agentIDIn, AgentSettingKeys varname] {
            get {
                return GetSetting(agentIDIn, varname);
            }
            set {
                SetSetting(agentIDIn, varname, value);
            }
        }
        
        /// <summary>
        /// Unlike the enum overload, this gives no TextEncoding default. It returns the raw stored
        /// value, or "" when the lookup throws.
        /// </summary>
        public static string GetSetting(int agentIDIn, string varname) {
            try {
                AgentSetting setting = AgentSettingBase.Get(agentIDIn, varname);
                return setting.SettingValue;
            } catch {
                return "";
            }
        }
        
        public static void SetSetting(int agentIDIn, string varname, string val) {
            AgentSetting setting = null;
            try {
                setting = AgentSettingBase.Get(agentIDIn, varname);
            } catch {
                setting = new AgentSetting();
                setting.AgentID = agentIDIn;
                setting.SettingName = varname;
            }
            setting.SettingValue = val;
            setting.Save();
        }
        
        public string this[int agentIDIn, string varname] {
            get {
                return GetSetting(agentIDIn, varname);
            }
            set {
                SetSetting(agentIDIn, varname, value);
            }
        }
    }
}
