using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using EvbeDex.Web;
using EvbeDex.Web.Controls;

namespace EvbeDexWeb.Example
{
	/// <summary>
	/// Uses the EvbeDex.Web library the way the web application does, inside a hosted ASP.NET
	/// application: a language file through ResourceManager, a skin through SkinXml, HtmlFilter and
	/// HtmlConverter on a string, and a GlobalizedLabel rendered to HTML. Prints what it got.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			string exeDir = AppDomain.CurrentDomain.BaseDirectory;
			// A fresh folder named by a new Guid, so runs never share or overwrite a site.
			string site = Path.Combine(Path.GetTempPath(), "evbedexweb-example-" + Guid.NewGuid().ToString("N"));
			CopyDirectory(Path.Combine(exeDir, "site"), site);
			Directory.CreateDirectory(Path.Combine(site, "bin"));
			foreach (string dll in Directory.GetFiles(exeDir, "*.dll"))
				File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)));
			// The exe is copied under a .dll name so that ASP.NET, which loads bin assemblies as
			// *.dll, finds Host and DemoPage in the hosted domain.
			File.Copy(Path.Combine(exeDir, "EvbeDexWeb.Example.exe"), Path.Combine(site, "bin", "EvbeDexWeb.Example.dll"));

			// CreateApplicationHost loads Host from the site's bin folder, so the copies above
			// must come first. Because Host is a MarshalByRefObject, the calls on it run in the
			// hosted domain.
			Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
			Console.Write(host.Get("demo.aspx"));
			Directory.Delete(site, true);
			return 0;
		}

		private static void CopyDirectory(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}

	/// <summary>Runs a request inside the hosted application domain.</summary>
	public class Host : MarshalByRefObject
	{
		public string Get(string page)
		{
			StringWriter writer = new StringWriter();
			// An empty query string; the whole response goes to writer.
			HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", writer));
			return writer.ToString();
		}
	}

	/// <summary>The page of demo.aspx: each line is one job of the library.</summary>
	public class DemoPage : CustomPageBase
	{
		protected override void Render(HtmlTextWriter writer)
		{
			// Sent as plain text, so the lines below are read as they are written.
			Response.ContentType = "text/plain";
			writer.WriteLine("strings:   welcome = " + ResourceManager.GetGlobalResourceString("welcome"));
			writer.WriteLine("strings:   empty = \"" + ResourceManager.GetGlobalResourceString("empty") + "\"");
			writer.WriteLine("strings:   unknown = " + ResourceManager.GetGlobalResourceString("unknown"));

			SkinXml skin = SkinXml.GetSkinXml(Server.MapPath("Skins/_default/Skin.xml"));
			SkinXml.ChartStyle chart = (SkinXml.ChartStyle)skin.ChartStyles["bars"];
			writer.WriteLine("skin:      " + skin.Title + " by " + skin.Author + ", style sheet " + skin.DefaultStyleSheet
				+ ", chart 'bars' has " + chart.PointColors.Length + " point colours, first " + chart.PointColors[0]);
			writer.WriteLine("paths:     skin folder " + WebPath.VirtualSkinPath + ", app folder " + WebPath.PhysicalAppPath);

			string html = "<p onclick=\"steal()\">Hi <a href=\"javascript:evil()\">x</a><script>alert(1)</script><iframe src=x></iframe></p>";
			// The same input at two filter levels, to show what each keeps.
			writer.WriteLine("filter 15: " + HtmlFilter.filter(html, 15));
			writer.WriteLine("filter 16: " + HtmlFilter.filter(html, 16));
			// The line breaks are shown as literal \r\n, so the converted text stays on one output
			// line.
			writer.WriteLine("to text:   " + HtmlConverter.HtmlToPlainText("<b>Dear</b> customer,<br>your ticket &amp; reply").Replace("\r\n", "\\r\\n"));
			writer.WriteLine("to html:   " + HtmlConverter.PlainTextToHtml("a < b\r\nc & d"));

			GlobalizedLabel label = new GlobalizedLabel();
			label.ResourceIDGlobal = "welcome";
			StringWriter sw = new StringWriter();
			label.RenderControl(new HtmlTextWriter(sw));
			writer.WriteLine("control:   GlobalizedLabel renders \"" + sw.ToString() + "\"");
		}
	}
}
