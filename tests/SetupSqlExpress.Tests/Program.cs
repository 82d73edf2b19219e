using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SetupSqlExpress;

namespace SetupSqlExpress.Tests
{
	/// <summary>
	/// Runs one step of the wizard in a process started from a copy of this exe in a folder of its own
	/// (the wizard keeps the downloaded installer beside its exe, Application.StartupPath). See AppFolder.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			switch (args[0])
			{
				case "check":
					Console.WriteLine(SQLExpressInstance.isExpressInstalled());
					return 0;
				case "download":
					// each URL as the password form's Next starts it, on the same form
					using (DownloadForm form = new DownloadForm())
					{
						for (int i = 1; i < args.Length; i++)
						{
							form.downloadurl = args[i];
							form.StartDownloading();
							DateTime until = DateTime.Now.AddSeconds(30);
							while (!form.done && form.lastException == null && DateTime.Now < until)
								Thread.Sleep(20);
							Console.WriteLine("{0} {1} {2} {3}", form.done, form.downloadsize, form.downloadprogress,
								form.lastException == null ? "-" : form.lastException.GetType().Name);
						}
					}
					return 0;
				case "cancel":
					// Cancel pressed as soon as the download starts. After 5 s: did the installer run, is the file there?
					// (Read on another thread: the install form waits in a message box.)
					{
						FormHolder holder = new FormHolder();
						holder.downloadForm.downloadurl = args[1];
						holder.downloadForm.Show();
						holder.downloadForm.StartDownloading();
						((Button)holder.downloadForm.CancelButton).PerformClick();
						new Thread(delegate () {
							Thread.Sleep(5000);
							Console.WriteLine("{0} {1}", File.Exists(Path.Combine(Application.StartupPath, "installer-args.txt")), File.Exists(Path.Combine(Application.StartupPath, "SQLExpr.exe")));
							Environment.Exit(0);
						}).Start();
						while (true)
						{
							Application.DoEvents();
							Thread.Sleep(20);
						}
					}
				case "install":
					using (InstallingForm form = new InstallingForm())
						form.RunInstaller(args[1]);
					return 0;
			}
			return 2;
		}
	}
}
