// Stand-in for the SQL Server Express installer: writes the arguments it was started with, one a line, to installer-args.txt beside itself, and exits 0.
using System;
using System.IO;

namespace SqlExpressInstaller
{
	static class Program
	{
		static int Main(string[] args)
		{
			string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installer-args.txt");
			File.WriteAllLines(log, args);
			Console.WriteLine("stand-in installer: {0} argument(s) written to {1}", args.Length, log);
			return 0;
		}
	}
}
