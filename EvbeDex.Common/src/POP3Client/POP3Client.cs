using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvbeDex.Common.POP3Client
{
	/// <summary>
	/// Downloads the messages of a POP3 account (RFC 1939). Each message is written to a file in
	/// the temp folder and handed to messageReceivedEvent.
	/// </summary>
	public class POP3Client
	{
		/// <summary>
		/// Passed on to the handlers in MessageReceivedEventArgs.userdata.
		/// </summary>
		public object UserData = null;

		public event MessageReceivedDelegate messageReceivedEvent;

		private POP3ClientAccountSettings settings;
		private string tempPath;

		public POP3Client(POP3ClientAccountSettings settings, string tempPath)
		{
			this.settings = settings;
			this.tempPath = tempPath;
		}

		/// <summary>
		/// Signs in and out again. A refused sign-in or an unreachable server throws.
		/// </summary>
		public bool TestConnection()
		{
			using (ClientConnectionSync conn = Connect())
			{
				Command(conn, "QUIT");
			}
			return true;
		}

		/// <summary>
		/// Downloads every message in the mailbox and raises messageReceivedEvent for each, in
		/// mailbox order. With DeleteAllAfterMessagesRead the messages are then marked deleted;
		/// the server removes them at QUIT, so a broken session deletes nothing.
		/// </summary>
		public void DoPOPRetrieval()
		{
			using (ClientConnectionSync conn = Connect())
			{
				// "+OK 2 320": the count is the first number
				string stat = Command(conn, "STAT");
				int count = int.Parse(stat.Split(' ')[1]);

				if (count > 0 && tempPath.Length > 0)
					Directory.CreateDirectory(tempPath);

				for (int i = 1; i <= count; i++)
				{
					string fileName = Path.Combine(tempPath, Guid.NewGuid().ToString("N") + ".eml");
					Command(conn, "RETR " + i);
					using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
					{
						ReadMultiLine(conn, fs);
					}

					if (messageReceivedEvent != null)
						messageReceivedEvent(this, new MessageReceivedEventArgs(fileName, UserData));
				}

				if (settings.deleteOption == POP3ClientAccountSettings.DeleteOptions.DeleteAllAfterMessagesRead)
				{
					for (int i = 1; i <= count; i++)
						Command(conn, "DELE " + i);
				}

				Command(conn, "QUIT");
			}
		}

		private ClientConnectionSync Connect()
		{
			ClientConnectionSync conn = new ClientConnectionSync(settings.server, settings.port);
			try
			{
				string greeting = Response(conn);
				if (settings.useAPOP)
				{
					// The digest covers the "<...>" time stamp of the greeting and the password.
					int start = greeting.IndexOf('<');
					int end = greeting.IndexOf('>', start + 1);
					if (start < 0 || end < 0)
						throw new Exception("The POP3 server does not offer APOP.");
					string stamp = greeting.Substring(start, end - start + 1);
					byte[] hash = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(stamp + settings.password));
					StringBuilder digest = new StringBuilder();
					foreach (byte b in hash)
						digest.Append(b.ToString("x2"));
					Command(conn, "APOP " + settings.userName + " " + digest);
				}
				else
				{
					Command(conn, "USER " + settings.userName);
					Command(conn, "PASS " + settings.password);
				}
			}
			catch
			{
				conn.Dispose();
				throw;
			}
			return conn;
		}

		private static string Command(ClientConnectionSync conn, string command)
		{
			conn.WriteLine(command);
			return Response(conn);
		}

		/// <summary>
		/// Reads a one-line reply; "-ERR" throws with the server's text.
		/// </summary>
		private static string Response(ClientConnectionSync conn)
		{
			string line = conn.ReadLineString();
			if (!line.StartsWith("+OK"))
				throw new Exception("POP3 server: " + line);
			return line;
		}

		/// <summary>
		/// Copies a multi-line reply up to the "." line, undoing the dot-stuffing of lines that
		/// begin with a dot.
		/// </summary>
		private static void ReadMultiLine(ClientConnectionSync conn, Stream output)
		{
			byte[] crlf = { (byte)'\r', (byte)'\n' };
			while (true)
			{
				byte[] line = conn.ReadLine();
				int offset = 0;
				if (line.Length > 0 && line[0] == '.')
				{
					if (line.Length == 1)
						return;
					offset = 1;
				}
				output.Write(line, offset, line.Length - offset);
				output.Write(crlf, 0, 2);
			}
		}
	}
}
