namespace EvbeDex.Web
{
	/// <summary>
	/// Predefined permission levels for an authenticated user.
	/// </summary>
	public enum AuthenticationSecurityLevel : int
	{
		/// <summary>
		/// System administrator level
		/// </summary>
		SystemAdmin		= 0,

		/// <summary>
		/// Domain administrator level
		/// </summary>
		DomainAdmin		= 1,
        
		/// <summary>
		/// Regular user level
		/// </summary>
		User = 2,
	}
}
