using System;

namespace EvbeDex.Common.POP3Client
{
	/// <summary>
	/// The POP3 account a POP3Client signs in to.
	/// </summary>
	public class POP3ClientAccountSettings
	{
		/// <summary>
		/// What happens to the messages on the server once they are downloaded.
		/// </summary>
		public enum DeleteOptions
		{
			/// <summary>
			/// The messages stay on the server.
			/// </summary>
			Store,
			/// <summary>
			/// Every message is deleted from the server after all of them have been read.
			/// </summary>
			DeleteAllAfterMessagesRead
		}

		public string server;
		public int port;
		public string userName;
		public string password;
		public DeleteOptions deleteOption = DeleteOptions.Store;

		/// <summary>
		/// Sign in with APOP (a digest of the server's greeting and the password) instead of
		/// sending the password with USER/PASS.
		/// </summary>
		public bool useAPOP = false;

		public POP3ClientAccountSettings(string server, int port, string userName, string password)
		{
			this.server = server;
			this.port = port;
			this.userName = userName;
			this.password = password;
		}
	}
}
