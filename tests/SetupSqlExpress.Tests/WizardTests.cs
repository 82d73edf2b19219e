/*
 * Runs each wizard step through Program in its own AppFolder, whose Run starts the step with the
 * given arguments and returns what it printed. The registry check, a download, a
 * failed-then-retried download, a cancelled download and the installer call are each covered by
 * one test. Every download test checks that no *.tmp file is left in the folder.
 */
using System;
using System.IO;
using Xunit;

namespace SetupSqlExpress.Tests
{
	/// <summary>The wizard's steps that run without a person and without SQL Server, each in a folder of its own.</summary>
	public class WizardTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets a fresh folder, disposed in
		/// Dispose.
		/// </summary>
		private readonly AppFolder app = new AppFolder();

		public void Dispose()
		{
			app.Dispose();
		}

		[Fact]
		public void InstanceCheck_FindsSmarterTicketInTheRegistry_AndTakesMissingWmiAsNotInstalled()
		{
			// nothing in the registry: the check goes on to WMI, which Mono does not have
			Assert.Equal("False", app.Run("check"));

			// the key SQL Server's setup writes for instance SMARTERTICKET, in Mono's registry files
			string key = Path.Combine(app.Registry, "LocalMachine", "software", "microsoft", "microsoft sql server", "mssql.1");
			Directory.CreateDirectory(Path.Combine(key, "setup"));
			// The value with an empty name is the key's default value, which holds the instance
			// name.
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"\" type=\"string\">SMARTERTICKET</value>\n</values>\n");
			File.WriteAllText(Path.Combine(key, "setup", "values.xml"),
				"<values>\n<value name=\"Edition\" type=\"string\">Express Edition</value>\n<value name=\"Version\" type=\"string\">9.2.3042.00</value>\n</values>\n");
			// With the instance key and its setup values in place, the check prints True.
			Assert.Equal("True", app.Run("check"));
		}

		[Fact]
		public void Download_SavesTheServedInstallerBesideTheWizard()
		{
			byte[] installer = File.ReadAllBytes(Path.Combine(app.Dir, "SqlExpressInstaller.exe"));
			using (LocalServer server = new LocalServer(installer))
			{
				// The expected line is done, downloadsize, downloadprogress and the exception's
				// type name or a dash; for a 1000-byte installer this is "True 1000 1000 -".
				Assert.Equal("True " + installer.Length + " " + installer.Length + " -", app.Run("download", server.Url));
			}
			Assert.Equal(installer, File.ReadAllBytes(Path.Combine(app.Dir, "SQLExpr.exe")));
			Assert.Empty(Directory.GetFiles(app.Dir, "*.tmp"));
		}

		[Fact]
		public void Download_FailedThenRetried_LeavesNoFileAndForgetsTheOldError()
		{
			byte[] installer = File.ReadAllBytes(Path.Combine(app.Dir, "SqlExpressInstaller.exe"));
			using (LocalServer server = new LocalServer(null, installer))
			{
				// The step prints one line per URL, both downloads running on the same form; Trim
				// drops any trailing carriage return.
				string[] steps = app.Run("download", server.Url, server.Url).Split('\n');
				Assert.Equal("False 0 0 WebException", steps[0].Trim());
				// The retry reports a dash for its exception, so the first attempt's error is not
				// carried over.
				Assert.Equal("True " + installer.Length + " " + installer.Length + " -", steps[1].Trim());
			}
			Assert.Empty(Directory.GetFiles(app.Dir, "*.tmp"));
			Assert.Equal(installer, File.ReadAllBytes(Path.Combine(app.Dir, "SQLExpr.exe")));
		}

		[Fact]
		public void Download_Cancelled_StopsWithoutShowingTheInstaller()
		{
			byte[] installer = File.ReadAllBytes(Path.Combine(app.Dir, "SqlExpressInstaller.exe"));
			// Both False: five seconds after the cancel, neither installer-args.txt nor
			// SQLExpr.exe is there.
			using (LocalServer server = new LocalServer(installer))
				Assert.Equal("False False", app.Run("cancel", server.Url));
			Assert.Empty(Directory.GetFiles(app.Dir, "*.tmp"));
		}

		[Fact]
		public void Installer_TheDownloadedFileIsStartedWithTheArgumentsTheWizardBuilds()
		{
			// where the download puts it
			File.Copy(Path.Combine(app.Dir, "SqlExpressInstaller.exe"), Path.Combine(app.Dir, "SQLExpr.exe"));
			app.Run("install", "0123abcd!!#%1");
			// Each argument is expected on its own line, and the password's !, # and % come
			// through unchanged.
			Assert.Equal(new string[] { "/qb", "ADDLOCAL=SQL_Engine,SQL_Data_Files,Client_Components", "SECURITYMODE=SQL", "SAPWD=0123abcd!!#%1", "INSTANCENAME=SMARTERTICKET" },
				File.ReadAllLines(Path.Combine(app.Dir, "installer-args.txt")));
		}
	}
}
