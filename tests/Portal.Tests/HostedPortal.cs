/*
 * Runs a second copy of the web application inside this test process. The constructor builds a
 * temporary folder of links to the app's files plus a copied bin, and creates an ASP.NET
 * application domain over it. It then starts Host there on a free local port. Host is a
 * MarshalByRefObject, so calls reach it across the domain boundary. It repeats Global.asax's
 * startup steps, reads captcha codes and changes settings. Its thread wraps each request in a
 * ListenerRequest for HttpRuntime and writes the buffered response when the request ends. Dispose
 * closes the listener and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Portal.Tests
{
	/// <summary>
	/// A second copy of the web application served over HTTP from this test process, on the same
	/// database, settings and mail server as the started app: its folder's files are linked into a
	/// temporary application folder (bin/ copied, so a rebuild does not restart it), without
	/// Global.asax, so none of the background threads starts.
	/// Its captcha codes can be read from its cache (CaptchaCode), where the image handler reads
	/// the pictures.
	/// </summary>
	public class HostedPortal : IDisposable
	{
		/// <summary>
		/// Ends with a slash, so callers append paths such as "Customer/SubmitTicket.aspx".
		/// </summary>
		public readonly string Url;
		private readonly string dir;
		private readonly Host host;

		public HostedPortal()
		{
			string app = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../003_EvbeDexSmarterTicket/src"));
			dir = Path.Combine(Path.GetTempPath(), "portal-tests-site");
			// The folder name is fixed, so leftovers from an earlier run are removed first.
			Run("rm", "-rf", dir);
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			// With several sources and a folder as the last argument, ln -s makes one link per
			// entry inside the folder.
			Run("ln", new[] { "-s" }.Concat(Directory.GetFileSystemEntries(app).Where(e => Path.GetFileName(e) != "bin" && Path.GetFileName(e) != "Global.asax")).Concat(new[] { dir }).ToArray());
			// The test assembly is copied into bin so the new application domain can load the Host
			// type.
			foreach (string file in Directory.GetFiles(Path.Combine(app, "bin")).Concat(new[] { typeof(HostedPortal).Assembly.Location }))
				File.Copy(file, Path.Combine(dir, "bin", Path.GetFileName(file)));

			host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", dir);
			// Binding to port 0 lets the system pick a free port, which is released again so
			// HttpListener can take it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			host.Start(port);
			Url = "http://127.0.0.1:" + port + "/";
		}

		public string CaptchaCode(string guid)
		{
			return host.CaptchaCode(guid);
		}

		/// <summary>Sets one of this copy's settings in memory only (the started app keeps its own).</summary>
		public void SetSetting(string name, object value)
		{
			host.SetSetting(name, value);
		}

		public void Dispose()
		{
			host.Stop();
			Run("rm", "-rf", dir);
		}

		private static void Run(string program, params string[] args)
		{
			ProcessStartInfo start = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "\"" + a + "\"")));
			start.UseShellExecute = false;
			using (Process p = Process.Start(start))
				p.WaitForExit();
		}

		public class Host : MarshalByRefObject
		{
			private HttpListener listener;

			/// <summary>
			/// A null lease keeps the remote Host alive instead of letting it expire after idle
			/// time.
			/// </summary>
			public override object InitializeLifetimeService()
			{
				return null;
			}

			/// <summary>
			/// Sets up what Global.Application_Start sets up for the pages (resource namespaces,
			/// settings from the file and the database), then serves requests on the port.
			/// </summary>
			public void Start(int port)
			{
				// The pages run in this domain, so these statics are set here, through reflection
				// by type name.
				Assembly web = Assembly.Load("EvbeDex.Web"), app = Assembly.Load("SmarterTicket");
				foreach (string control in new[] { "GlobalizedLabel", "GlobalizedRadioButton", "GlobalizedCheckbox" })
					web.GetType("EvbeDex.Web.Controls." + control).GetField("BaseNamespace").SetValue(null, "EvbeDex.SmarterTicket.");
				Type settingsType = app.GetType("EvbeDex.SmarterTicket.HelperClasses.Settings");
				object settings = Activator.CreateInstance(settingsType);
				// Settings are loaded from the file first and then from the database.
				foreach (string location in new[] { "File", "Database" })
					settingsType.GetMethod("Load").Invoke(settings, new[] { Enum.Parse(settingsType.GetNestedType("SettingsLocation"), location) });
				app.GetType("EvbeDex.SmarterTicket.Global").GetField("Settings").SetValue(null, settings);

				listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				// The thread is a background thread, so it does not keep the process alive.
				// GetContext throws once the listener is closed, which ends the loop.
				new Thread(() =>
				{
					while (true)
					{
						HttpListenerContext context;
						try { context = listener.GetContext(); }
						catch (Exception) { return; }
						ListenerRequest request = new ListenerRequest(context, port);
						HttpRuntime.ProcessRequest(request);
						// Requests are served one at a time: the next is accepted only after
						// EndOfRequest sets Done, or after 300000 ms (five minutes).
						request.Done.WaitOne(300000);
					}
				}) { IsBackground = true }.Start();
			}

			public void SetSetting(string name, object value)
			{
				object settings = Assembly.Load("SmarterTicket").GetType("EvbeDex.SmarterTicket.Global").GetField("Settings").GetValue(null);
				// Changes the live settings object of this domain only; the started app keeps its
				// own.
				settings.GetType().GetProperty(name).SetValue(settings, value, null);
			}

			/// <summary>The code of the captcha picture cached under the guid the page's image names.</summary>
			public string CaptchaCode(string guid)
			{
				object image = HttpRuntime.Cache[guid];
				// Text is a non-public property, so it is read by reflection; a guid with no cache
				// entry gives null.
				return image == null ? null : (string)image.GetType().GetProperty("Text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(image, null);
			}

			public void Stop()
			{
				listener.Close();
			}
		}

		/// <summary>One HTTP request of the listener, handed to ASP.NET.</summary>
		private class ListenerRequest : SimpleWorkerRequest
		{
			/// <summary>
			/// Set once the response is sent; the listener loop waits on it.
			/// </summary>
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			private readonly HttpListenerContext context;
			private readonly int port;
			private readonly byte[] body;
			private readonly MemoryStream output = new MemoryStream();

			public ListenerRequest(HttpListenerContext context, int port)
				: base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
			{
				this.context = context;
				this.port = port;
				MemoryStream ms = new MemoryStream();
				// The whole body is read up front, which is why IsEntireEntityBodyIsPreloaded
				// answers true.
				context.Request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}

			public override string GetUriPath() { return context.Request.Url.AbsolutePath; }
			public override string GetFilePath() { return context.Request.Url.AbsolutePath; }
			public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, context.Request.Url.AbsolutePath.TrimStart('/')); }
			public override string GetPathInfo() { return ""; }
			public override string GetRawUrl() { return context.Request.RawUrl; }
			public override string GetHttpVerbName() { return context.Request.HttpMethod; }
			public override string GetServerName() { return "127.0.0.1"; }
			public override string GetLocalAddress() { return "127.0.0.1"; }
			public override int GetLocalPort() { return port; }
			public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
			public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }
			public override byte[] GetPreloadedEntityBody() { return body; }
			public override int GetPreloadedEntityBodyLength() { return body.Length; }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
			/// <summary>
			/// Only the status code is passed on; the description is dropped.
			/// </summary>
			public override void SendStatus(int statusCode, string statusDescription) { context.Response.StatusCode = statusCode; }
			public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }

			public override void SendUnknownResponseHeader(string name, string value)
			{
				// Content-Type and Location go through the response's own properties. The length
				// headers are skipped because EndOfRequest sets the length from the buffered
				// output.
				if (name == "Content-Type")
					context.Response.ContentType = value;
				else if (name == "Location")
					context.Response.RedirectLocation = value;
				else if (name != "Content-Length" && name != "Transfer-Encoding")
					context.Response.AppendHeader(name, value);
			}

			public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }

			public override void SendResponseFromFile(string filename, long offset, long length)
			{
				byte[] data = File.ReadAllBytes(filename);
				// A negative length means the rest of the file: for a 1000-byte file at offset 200
				// with length -1, 800 bytes are written.
				output.Write(data, (int)offset, length < 0 ? data.Length - (int)offset : (int)length);
			}

			/// <summary>
			/// Nothing is sent early; all output goes out in EndOfRequest.
			/// </summary>
			public override void FlushResponse(bool finalFlush) { }

			public override void EndOfRequest()
			{
				// The length is set before the body is written, and Done is set only after the
				// response is closed.
				context.Response.ContentLength64 = output.Length;
				output.WriteTo(context.Response.OutputStream);
				context.Response.Close();
				Done.Set();
			}
		}
	}
}
