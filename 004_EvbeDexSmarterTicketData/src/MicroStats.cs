namespace EvbeDex.SmarterTicket.Data
{
    /// <summary>
    /// A representation of a row in the SmarterTicket_MicroStats table.
    /// </summary>
    public partial class MicroStats : global::EvbeDex.SmarterTicket.Data.MicroStatsBase
    {
		#region constructor

        /// <summary>
        /// Parameterless constructor so rows can be built empty and filled field by field, as
        /// SaveNew expects.
        /// </summary>
        public MicroStats() 
        { 
        } // End constructor

		#endregion
    }
}
