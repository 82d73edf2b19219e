/*
 * Sets up and tears down the outside pieces the wizard tests need. AppFolder copies three
 * executables into a fresh temp folder and runs the test exe there under Mono, with its own
 * registry path and an X display. It starts Xvfb on first use when no display is set. Run returns
 * the trimmed standard output, or throws on a timeout or a nonzero exit. LocalServer serves queued
 * byte replies over HTTP on a free loopback port, one per request, and then answers 404. Disposing
 * each one stops its process or listener, and AppFolder also deletes its folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SetupSqlExpress.Tests
{
	/// <summary>
	/// A folder holding copies of the wizard and of this exe, where Program runs a step under Mono;
	/// with an X display (Xvfb, started here when DISPLAY is not set) for the forms.
	/// </summary>
	public class AppFolder : IDisposable
	{
		public readonly string Dir;
		private readonly string registry;
		private Process xvfb;
		private string display = Environment.GetEnvironmentVariable("DISPLAY");

		public AppFolder()
		{
			string from = AppDomain.CurrentDomain.BaseDirectory;
			// A new GUID per instance keeps separate runs from sharing copies.
			Dir = Path.Combine(Path.GetTempPath(), "setupsqlexpress-tests-" + Guid.NewGuid().ToString("N"));
			// Only the path is set here; it is handed to Mono as MONO_REGISTRY_PATH and removed in
			// Dispose.
			registry = Dir + "-registry";
			Directory.CreateDirectory(Dir);
			foreach (string name in new string[] { "SetupSqlExpress.exe", "SetupSqlExpress.Tests.exe", "SqlExpressInstaller.exe" })
				File.Copy(Path.Combine(from, name), Path.Combine(Dir, name));
		}

		public string Registry { get { return registry; } }

		/// <summary>Runs a step (see Program) and returns what it printed.</summary>
		public string Run(params string[] args)
		{
			// Arguments are joined with spaces and not quoted, so each must be free of spaces.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, "SetupSqlExpress.Tests.exe") + "\" " + string.Join(" ", args));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			psi.EnvironmentVariables["DISPLAY"] = Display();
			using (Process p = Process.Start(psi))
			{
				string error = null;
				// Standard error is collected through events while standard output is read to its
				// end, so neither pipe can fill up and stall the child.
				p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) error += e.Data + "\n"; };
				p.BeginErrorReadLine();
				string output = p.StandardOutput.ReadToEnd();
				// ReadToEnd returns once the child closes its output; the 60 s limit covers a
				// child that closes it but does not exit.
				if (!p.WaitForExit(60000))
				{
					p.Kill();
					throw new TimeoutException("step " + args[0] + " did not end");
				}
				// The untimed wait lets the asynchronous reading of standard error finish before
				// error is used.
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new Exception("step " + args[0] + " exited with " + p.ExitCode + ":\n" + output + error);
				return output.Trim();
			}
		}

		private string Display()
		{
			if (!string.IsNullOrEmpty(display))
				return display;
			// -displayfd 1 makes Xvfb pick a free display and write its number to standard output,
			// which is read below as the first line.
			ProcessStartInfo psi = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			xvfb = Process.Start(psi);
			display = ":" + xvfb.StandardOutput.ReadLine();
			return display;
		}

		public void Dispose()
		{
			if (xvfb != null)
			{
				xvfb.Kill();
				xvfb.WaitForExit();
			}
			// The registry folder may never have been created. DirectoryNotFoundException is an
			// IOException, so that case is ignored along with locked files.
			foreach (string d in new string[] { Dir, registry })
				try { Directory.Delete(d, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
		}
	}

	/// <summary>An HTTP server on 127.0.0.1 that answers each request with the next reply given (null: 404).</summary>
	public class LocalServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly Queue<byte[]> replies;
		public readonly string Url;

		public LocalServer(params byte[][] replies)
		{
			this.replies = new Queue<byte[]>(replies);
			// Binding to port 0 lets the OS choose a free port, which is released just before
			// HttpListener claims it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			// Any path under the prefix is answered; this path only gives callers a download-like
			// URL.
			Url = "http://127.0.0.1:" + port + "/sqlexpr.exe";
			listener.BeginGetContext(Answer, null);
		}

		private void Answer(IAsyncResult ar)
		{
			HttpListenerContext context;
			// After Dispose closes the listener, EndGetContext throws, and the callback stops
			// without re-arming.
			try { context = listener.EndGetContext(ar); }
			catch (Exception) { return; }
			// Replies are used in order; a null entry or an empty queue is answered with 404.
			byte[] body = replies.Count > 0 ? replies.Dequeue() : null;
			if (body == null)
				context.Response.StatusCode = 404;
			else
			{
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			context.Response.Close();
			// The listener is re-armed only after a response is closed, so requests are answered
			// one at a time.
			listener.BeginGetContext(Answer, null);
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
