namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// Currently supported EvbeDex.SmarterTicket product versions
	/// </summary>
	public enum FunctionalityKeyType
	{
		/// <summary>Professional version of SmarterTicket support desk</summary>
		Professional = 1,
		/// <summary>Enterprise version of SmarterTicket support desk</summary>
		Enterprise = 2
	}
}
