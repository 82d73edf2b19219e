using System;
using System.IO;

namespace EvbeDex.Common
{
	/// <summary>
	/// A StreamReader that is closed as soon as its work is done.
	/// </summary>
	public class DisposableStreamReader : StreamReader
	{
		public DisposableStreamReader(string path) : base(path, true)
		{
		}

		/// <summary>
		/// Returns the whole text of a file; the file is closed before returning.
		/// </summary>
		public static string ReadFile(string path)
		{
			using (DisposableStreamReader reader = new DisposableStreamReader(path))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
