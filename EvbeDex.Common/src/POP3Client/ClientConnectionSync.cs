using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EvbeDex.Common.POP3Client
{
	/// <summary>
	/// A synchronous, line-based TCP connection to a mail server. While no bytes are waiting,
	/// a read sleeps NoBytesSleepTime milliseconds before it looks again.
	/// </summary>
	public class ClientConnectionSync : IDisposable
	{
		/// <summary>
		/// Milliseconds a read sleeps when no bytes have arrived yet. Smaller values answer
		/// sooner on short exchanges at the cost of more wake-ups.
		/// </summary>
		public static int NoBytesSleepTime = 100;

		/// <summary>
		/// Milliseconds a read waits for the server before it gives up.
		/// </summary>
		private const int ReadTimeout = 60000;

		private TcpClient client;
		private NetworkStream stream;
		private byte[] buffer = new byte[8192];
		private int bufferStart = 0;
		private int bufferEnd = 0;

		public ClientConnectionSync(string server, int port)
		{
			client = new TcpClient(server, port);
			stream = client.GetStream();
		}

		/// <summary>
		/// Sends one command line; CRLF is appended.
		/// </summary>
		public void WriteLine(string line)
		{
			byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
			stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Reads one line as sent, without its line ending.
		/// </summary>
		public byte[] ReadLine()
		{
			MemoryStream line = new MemoryStream();
			while (true)
			{
				if (bufferStart == bufferEnd)
					Fill();

				int lf = Array.IndexOf(buffer, (byte)'\n', bufferStart, bufferEnd - bufferStart);
				if (lf < 0)
				{
					line.Write(buffer, bufferStart, bufferEnd - bufferStart);
					bufferStart = bufferEnd;
					continue;
				}

				line.Write(buffer, bufferStart, lf - bufferStart);
				bufferStart = lf + 1;

				byte[] result = line.ToArray();
				if (result.Length > 0 && result[result.Length - 1] == '\r')
				{
					byte[] trimmed = new byte[result.Length - 1];
					Array.Copy(result, trimmed, trimmed.Length);
					result = trimmed;
				}
				return result;
			}
		}

		/// <summary>
		/// Reads one line as text (server replies are ASCII).
		/// </summary>
		public string ReadLineString()
		{
			byte[] line = ReadLine();
			return Encoding.ASCII.GetString(line);
		}

		private void Fill()
		{
			Socket socket = client.Client;
			int start = Environment.TickCount;
			while (socket.Available == 0)
			{
				// Readable with nothing to read means the server closed the connection.
				if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
					throw new IOException("The mail server closed the connection.");
				if (Environment.TickCount - start > ReadTimeout)
					throw new IOException("The mail server did not answer in time.");
				Thread.Sleep(NoBytesSleepTime);
			}

			bufferStart = 0;
			bufferEnd = stream.Read(buffer, 0, buffer.Length);
			if (bufferEnd == 0)
				throw new IOException("The mail server closed the connection.");
		}

		public void Dispose()
		{
			client.Close();
		}
	}
}
