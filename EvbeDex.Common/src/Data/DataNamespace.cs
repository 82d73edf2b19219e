namespace EvbeDex.Common.Data
{
	/// <summary>
	/// The data layer imports this namespace; nothing in it is called.
	/// </summary>
	internal class DataNamespace
	{
	}
}
