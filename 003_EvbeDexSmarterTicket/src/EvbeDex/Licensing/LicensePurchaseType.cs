using System;

namespace EvbeDex.Licensing
{
	/// <summary>
	/// How a licence key was obtained. The callers use two spellings for the same kinds.
	/// </summary>
	public enum LicensePurchaseType
	{
		Purchased,
		Owned = Purchased,
		Trial,
		TRIAL_PRODUCT = Trial,
		Lease,
		LEASE_PRODUCT = Lease
	}
}
