using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace EvbeDex.Web.Tests
{
	/// <summary>
	/// A hosted ASP.NET application domain over a copy of site/, as the web application runs the library.
	/// Static methods of this assembly are called inside it with a request context.
	/// </summary>
	public class HostedSite : IDisposable
	{
		private readonly string dir;
		private readonly Host host;

		public HostedSite()
		{
			string from = AppDomain.CurrentDomain.BaseDirectory;
			dir = Path.Combine(Path.GetTempPath(), "evbedexweb-tests-" + Guid.NewGuid().ToString("N"));
			Copy(Path.Combine(from, "site"), dir);
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			foreach (string dll in Directory.GetFiles(from, "*.dll"))
				File.Copy(dll, Path.Combine(dir, "bin", Path.GetFileName(dll)));
			host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", dir);
		}

		public string Call(string method)
		{
			return host.Call(method);
		}

		public void Dispose()
		{
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string sub in Directory.GetDirectories(from))
				Copy(sub, Path.Combine(to, Path.GetFileName(sub)));
		}

		public class Host : MarshalByRefObject
		{
			public string Call(string method)
			{
				HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
				return (string)typeof(LibraryTests).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
			}
		}
	}
}
