using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;

namespace SmarterTicket.Tests
{
	/// <summary>
	/// A hosted ASP.NET application domain whose bin holds the web application's assemblies, so
	/// code that builds application paths runs as under the web server. A public static method
	/// of a test class is called inside it, with a request context and an empty session, by name;
	/// it returns a string.
	/// </summary>
	public class HostedApp : IDisposable
	{
		private readonly string dir;
		private readonly Host host;

		public HostedApp()
		{
			string from = AppDomain.CurrentDomain.BaseDirectory;
			dir = Path.Combine(Path.GetTempPath(), "smarterticket-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			foreach (string dll in Directory.GetFiles(from, "*.dll"))
				File.Copy(dll, Path.Combine(dir, "bin", Path.GetFileName(dll)));
			host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", dir);
		}

		public string Call(Type type, string method)
		{
			return host.Call(type.AssemblyQualifiedName, method);
		}

		public void Dispose()
		{
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		public class Host : MarshalByRefObject
		{
			public string Call(string type, string method)
			{
				HttpContext context = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
				SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
					new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
				HttpContext.Current = context;
				try
				{
					return (string)Type.GetType(type, true).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
				}
				catch (TargetInvocationException e)
				{
					throw new Exception(e.InnerException.ToString());
				}
			}
		}
	}

	/// <summary>
	/// A throwaway database on the MariaDB of scripts/mariadb.sh, given the application's tables
	/// and starting data (department "Support", groups "Level 1" and "Level 2") by its own setup
	/// code; dropped again on Dispose.
	/// </summary>
	public class TestDatabase : IDisposable
	{
		private readonly string name = "smarterticket_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

		private static string ConnectionFor(string catalog)
		{
			return new ConnectionString(DataLayerGenerator_DatabaseType.MySQLDirect, catalog, "127.0.0.1:3306", "smarterticket", "smarterticket", true).ToString();
		}

		public TestDatabase()
		{
			DataLayerGenerator_Settings.type = DataLayerGenerator_DatabaseType.MySQLDirect;
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			DataLayerShortcut.ExecuteNonQuery("create database " + name);
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor(name);
			DatabaseManager.CreateOrUpgradeDatabase();
		}

		public void Dispose()
		{
			DataLayerGenerator_Settings.DBSTRING = ConnectionFor("smarterticket");
			DataLayerShortcut.ExecuteNonQuery("drop database if exists " + name);
		}
	}
}
