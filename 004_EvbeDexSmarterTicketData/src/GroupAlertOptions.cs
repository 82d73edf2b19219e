namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Options for when a group should be sent email alerts
	/// </summary>
	public enum GroupAlertOptions : short{
		/// <summary>
		/// Never send email alerts for this group
		/// </summary>
		Never = 0,
		/// <summary>
		/// Send email alerts when this group is inactive
		/// </summary>
		WhenInactive = 1
	}
}
