/*
 * Reads and deletes rows of the SmarterTicket_KBSearch table through the shared data layer. Each
 * method uses the dbo-qualified, bracketed table name when DataLayerGenerator_Settings.IsSQLorMSDE
 * is true and the bare name otherwise, and passes values as SqlParameters.
 */
using System;
using System.Data.SqlClient;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Common.Data;

namespace EvbeDex.SmarterTicket.Data
{
    public class KBSearch : KBSearchBase
    {
        public KBSearch()
        {
        }

        public static KBSearch[] GetAll()
        {
            // Returns every row with the oldest SearchDate first.
            string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBSearch] order by SearchDate" : "select * from SmarterTicket_KBSearch order by SearchDate";
            return GetListFromQuery(query);
        }

        public static void Delete(int KBSearchID)
        {
            // Deletes the rows whose KBSearchID equals the argument; an unknown ID affects no
            // rows.
            string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_KBSearch] where KBSearchID = @KBSearchID" : "delete from SmarterTicket_KBSearch where KBSearchID = @KBSearchID";
            SqlParameter KBSearchIDParam = new SqlParameter("@KBSearchID", KBSearchID);
            DataLayerShortcut.ExecuteNonQuery(query, KBSearchIDParam);
        }

        public static KBSearch[] GetAll(DateTime dtStart, DateTime dtStop)
        {
            // Both bounds are inclusive, so a search at exactly dtStop is returned. Unlike the
            // parameterless overload, this query requests no order.
            string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBSearch] where SearchDate >= @dtStart and SearchDate <= @dtStop" : "select * from SmarterTicket_KBSearch where SearchDate >= @dtStart and SearchDate <= @dtStop";
            return GetListFromQuery(query, new SqlParameter("@dtStart", dtStart), new SqlParameter("@dtStop", dtStop));
        }
    }
}
