using System;

namespace EvbeDex.Common.POP3Client
{
	/// <summary>
	/// Raised by POP3Client for each downloaded message.
	/// </summary>
	public delegate void MessageReceivedDelegate(object sender, MessageReceivedEventArgs args);

	public class MessageReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// The file that holds the downloaded message, exactly as the server sent it.
		/// </summary>
		public string Filename;

		/// <summary>
		/// The POP3Client's UserData.
		/// </summary>
		public object userdata;

		public MessageReceivedEventArgs(string filename, object userdata)
		{
			this.Filename = filename;
			this.userdata = userdata;
		}
	}
}
