using System;

namespace EvbeDex.Licensing
{
	/// <summary>
	/// Receives one line for the activation log for each exchange with the activation service.
	/// </summary>
	public delegate void ActivationLogDelegate(string operationLog);
}
