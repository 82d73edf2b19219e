using System;

namespace EvbeDex.Common.TNEF
{
	/// <summary>
	/// A file carried inside a TNEF stream (winmail.dat).
	/// </summary>
	public class TnefAttachment
	{
		public string FileName = "";
		public byte[] Data = null;
	}
}
