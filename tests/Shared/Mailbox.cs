using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EvbeDex.Tests.Shared
{
	/// <summary>Reads the local users' mailboxes over POP3 (127.0.0.1:110, password = user name, scripts/mail.sh).</summary>
	public static class Mailbox
	{
		/// <summary>
		/// The newest message (raw, dot-unstuffed) for which match is true, waiting up to the given
		/// seconds for it; messages are left on the server. Null when none came.
		/// </summary>
		public static string Find(string user, Func<string, bool> match, int seconds)
		{
			Encoding latin1 = Encoding.GetEncoding(28591);
			for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(1000))
			{
				using (TcpClient tcp = new TcpClient("127.0.0.1", 110))
				{
					StreamReader r = new StreamReader(tcp.GetStream(), latin1);
					StreamWriter w = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
					Func<string, string> command = c => { w.WriteLine(c); return r.ReadLine(); };
					r.ReadLine();
					command("USER " + user);
					command("PASS " + user);
					int count = int.Parse(command("STAT").Split(' ')[1]);
					for (int i = count; i >= 1; i--)
					{
						command("RETR " + i);
						StringBuilder raw = new StringBuilder();
						for (string line = r.ReadLine(); line != "."; line = r.ReadLine())
							raw.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
						if (match(raw.ToString()))
						{
							command("QUIT");
							return raw.ToString();
						}
					}
					command("QUIT");
				}
			}
			return null;
		}
	}
}
