using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace EvbeDex.Tests.Shared
{
	/// <summary>
	/// A browser-like client for the started web app (scripts/start.sh, http://127.0.0.1:8080/ or HELPDESK_URL):
	/// keeps cookies, remembers the last form's fields, and posts them back as a browser would.
	/// </summary>
	public class WebSession
	{
		public static readonly string BaseUrl = Environment.GetEnvironmentVariable("HELPDESK_URL") ?? "http://127.0.0.1:8080/";

		public readonly CookieContainer Cookies = new CookieContainer();
		public string Html = "";
		public string Url = "";
		public int Status;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();

		/// <summary>Requests a page (path relative to the app root) and reads its form fields.</summary>
		public string Get(string path)
		{
			return Send("GET", path, null, null);
		}

		/// <summary>
		/// Posts the last page's form back to its own URL: its fields, changed by the given ones
		/// (a null value removes a field); eventTarget names the control that raised the post-back,
		/// a button is named by putting its name into the given fields.
		/// </summary>
		public string PostBack(Dictionary<string, string> changes, string eventTarget = "", string eventArgument = "")
		{
			Dictionary<string, string> form = new Dictionary<string, string>(Fields);
			form["__EVENTTARGET"] = eventTarget;
			form["__EVENTARGUMENT"] = eventArgument;
			if (changes != null)
			{
				foreach (KeyValuePair<string, string> c in changes)
				{
					if (c.Value == null) form.Remove(c.Key); else form[c.Key] = c.Value;
				}
			}
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> f in form)
			{
				if (body.Length > 0) body.Append('&');
				body.Append(HttpUtility.UrlEncode(f.Key)).Append('=').Append(HttpUtility.UrlEncode(f.Value ?? ""));
			}
			return Send("POST", Url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body.ToString()));
		}

		/// <summary>Posts the last page's form as multipart/form-data with one file.</summary>
		public string PostBackWithFile(Dictionary<string, string> changes, string fileField, string fileName, byte[] content)
		{
			Dictionary<string, string> form = new Dictionary<string, string>(Fields);
			form["__EVENTTARGET"] = "";
			form["__EVENTARGUMENT"] = "";
			foreach (KeyValuePair<string, string> c in changes)
			{
				if (c.Value == null) form.Remove(c.Key); else form[c.Key] = c.Value;
			}
			string boundary = "----helpdesk" + Guid.NewGuid().ToString("N");
			MemoryStream ms = new MemoryStream();
			Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
			foreach (KeyValuePair<string, string> f in form)
				write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
			write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			ms.Write(content, 0, content.Length);
			write("\r\n--" + boundary + "--\r\n");
			return Send("POST", Url, "multipart/form-data; boundary=" + boundary, ms.ToArray());
		}

		/// <summary>Requests a URL and returns its bytes (images, attachments).</summary>
		public byte[] GetBytes(string path, out string contentType)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Absolute(path));
			req.CookieContainer = Cookies;
			using (HttpWebResponse resp = Respond(req))
			using (MemoryStream ms = new MemoryStream())
			{
				Status = (int)resp.StatusCode;
				contentType = resp.ContentType;
				resp.GetResponseStream().CopyTo(ms);
				return ms.ToArray();
			}
		}

		private string Send(string method, string path, string contentType, byte[] body)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Absolute(path));
			req.Method = method;
			req.CookieContainer = Cookies;
			// As a browser does, the page the request comes from is named.
			if (Url.Length > 0)
				req.Referer = Url;
			req.AllowAutoRedirect = true;
			req.Timeout = 300000;
			if (body != null)
			{
				req.ContentType = contentType;
				req.ContentLength = body.Length;
				using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
			}
			using (HttpWebResponse resp = Respond(req))
			using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
			{
				Status = (int)resp.StatusCode;
				Url = resp.ResponseUri.ToString();
				Html = r.ReadToEnd();
			}
			ReadFields();
			return Html;
		}

		private static HttpWebResponse Respond(HttpWebRequest req)
		{
			try
			{
				return (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				return (HttpWebResponse)e.Response;
			}
		}

		private static string Absolute(string path)
		{
			return path.StartsWith("http") ? path : BaseUrl + path.TrimStart('/');
		}

		/// <summary>Reads the inputs, text areas and selected options of the page as a browser would post them.</summary>
		private void ReadFields()
		{
			Fields = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, @"<input\b[^>]*>", RegexOptions.IgnoreCase))
			{
				string name = Attr(m.Value, "name");
				if (name == null) continue;
				string type = (Attr(m.Value, "type") ?? "text").ToLowerInvariant();
				if (type == "submit" || type == "image" || type == "button" || type == "file" || type == "reset") continue;
				if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, @"\schecked\b", RegexOptions.IgnoreCase)) continue;
				Fields[name] = HttpUtility.HtmlDecode(Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : ""));
			}
			foreach (Match m in Regex.Matches(Html, @"<textarea\b([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				string name = Attr(m.Groups[1].Value, "name");
				// A browser drops the line break that follows the opening tag.
				if (name != null) Fields[name] = Regex.Replace(HttpUtility.HtmlDecode(m.Groups[2].Value), @"^\r?\n", "");
			}
			foreach (Match m in Regex.Matches(Html, @"<select\b([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				string name = Attr(m.Groups[1].Value, "name");
				if (name == null) continue;
				Match selected = Regex.Match(m.Groups[2].Value, @"<option\b[^>]*\sselected\b[^>]*>", RegexOptions.IgnoreCase);
				if (!selected.Success) selected = Regex.Match(m.Groups[2].Value, @"<option\b[^>]*>", RegexOptions.IgnoreCase);
				if (selected.Success) Fields[name] = HttpUtility.HtmlDecode(Attr(selected.Value, "value") ?? "");
			}
		}

		public static string Attr(string tag, string name)
		{
			Match m = Regex.Match(tag, @"\s" + name + @"\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
			if (!m.Success) return null;
			return m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
		}

		/// <summary>
		/// Clicks a link button, image button or other control that posts back through __doPostBack
		/// (found by the end of its unique ID), or a submit/image input of that ID.
		/// </summary>
		public string Click(string id, Dictionary<string, string> changes = null)
		{
			Match m = Regex.Match(Html, @"__doPostBack\((?:&#39;|'|\\')([^'&\\]*" + Regex.Escape(id) + @")(?:&#39;|'|\\')");
			if (m.Success)
				return PostBack(changes, m.Groups[1].Value);
			Dictionary<string, string> withButton = new Dictionary<string, string>(changes ?? new Dictionary<string, string>());
			string name = Regex.Match(Html, @"<input\b[^>]*\bname=""([^""]*" + Regex.Escape(id) + @")""[^>]*>", RegexOptions.IgnoreCase).Groups[1].Value;
			if (name.Length == 0) throw new InvalidOperationException("no control " + id + " to click on " + Url);
			withButton[name] = "x";
			withButton[name + ".x"] = "1";
			withButton[name + ".y"] = "1";
			return PostBack(withButton);
		}

		/// <summary>The name attribute of the form control whose id ends with the given server ID.</summary>
		public string NameOf(string id)
		{
			Match m = Regex.Match(Html, @"<(input|select|textarea)\b[^>]*\bid=""([^""]*_)?" + Regex.Escape(id) + @"""[^>]*>", RegexOptions.IgnoreCase);
			if (!m.Success) throw new InvalidOperationException("no control " + id + " on " + Url);
			return Attr(m.Value, "name");
		}
	}
}
