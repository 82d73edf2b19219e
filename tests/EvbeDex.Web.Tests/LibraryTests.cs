/*
 * Tests the web library: resource lookups with their fallbacks, skin file parsing, globalized
 * label rendering, colour text parsing, HTML filter levels and HTML/plain text conversion.
 * Strings, Skin and Control are run by name through the HostedSite fixture's Call, and each
 * returns one pipe-joined string for the facts to compare; the other facts call the library
 * directly.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.UI;
using EvbeDex.Web.Controls;
using Xunit;

namespace EvbeDex.Web.Tests
{
	/// <summary>
	/// The AutoLabel in Control sits on a GeneratedTicketsPage, which derives from this class, and
	/// the fact expects it to render "Open tickets".
	/// </summary>
	public class TicketsPage : Page { }

	/// <summary>Stands for the class ASP.NET generates from a page's markup.</summary>
	public class GeneratedTicketsPage : TicketsPage { }

	public class LibraryTests : IClassFixture<HostedSite>
	{
		private readonly HostedSite site;

		public LibraryTests(HostedSite site)
		{
			this.site = site;
		}

		// Run inside the hosted application (see HostedSite).
		public static string Strings()
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
			// Traced against the fact: "WELCOME" yields the same text as "welcome" and "empty"
			// yields an empty string. A missing key yields "<font color=red>[nothere]</font>",
			// while the NoReplace variant yields the bare key.
			string en = ResourceManager.GetGlobalResourceString("WELCOME") + "|" + ResourceManager.GetGlobalResourceString("empty")
				+ "|" + ResourceManager.GetGlobalResourceString("nothere") + "|" + ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent("nothere");
			// After the switch to de-AT, the last two lookups return "Willkommen" and "Tickets".
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");
			return en + "|" + ResourceManager.GetGlobalResourceString("welcome") + "|" + ResourceManager.GetGlobalResourceString("page_title");
		}

		public static string Skin()
		{
			SkinXml skin = SkinXml.GetSkinXml(WebPath.PhysicalSkinPath + @"_default\Skin.xml");
			SkinXml.ChartStyle chart = (SkinXml.ChartStyle)skin.ChartStyles["BARS"];
			// The fact expects "Example skin", "styles.css", a shadow alpha of 128, two point
			// colours and "#993333" as the second one.
			return skin.Title + "|" + skin.DefaultStyleSheet + "|" + chart.ShadowColor.A + "|" + chart.PointColors.Length + "|" + ColorTranslator.ToHtml(chart.PointColors[1]);
		}

		public static string Control()
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
			// BaseNamespace is static, so this value stays in effect for later code in the same
			// application.
			GlobalizedLabel.BaseNamespace = "EvbeDex.Web.";
			GlobalizedLabel label = new GlobalizedLabel();
			label.ResourceIDGlobal = "welcome";
			AutoLabel auto = new AutoLabel();
			auto.ID = "Title";
			Page page = new GeneratedTicketsPage();
			page.Controls.Add(auto);
			StringWriter sw = new StringWriter();
			label.RenderControl(new HtmlTextWriter(sw));
			sw.Write("|");
			auto.RenderControl(new HtmlTextWriter(sw));
			return sw.ToString();
		}

		[Fact]
		public void StringsComeFromTheLanguageFileWithFallbacks()
		{
			Assert.Equal("Welcome to the help desk||<font color=red>[nothere]</font>|nothere|Willkommen|Tickets", site.Call("Strings"));
		}

		[Fact]
		public void SkinFileIsParsedWithChartColours()
		{
			Assert.Equal("Example skin|styles.css|128|2|#993333", site.Call("Skin"));
		}

		[Fact]
		public void GlobalizedLabelRendersTheLanguageText()
		{
			string html = site.Call("Control");
			Assert.StartsWith("Welcome to the help desk|", html);
			Assert.EndsWith("|Open tickets", html);
		}

		[Fact]
		public void TextToColorReadsAlphaAndFallsBackToTransparent()
		{
			// Eight hex digits are read with alpha first (0x80 = 128). Six digits give alpha 255,
			// with surrounding spaces and lower case accepted. A colour name or a five-digit value
			// gives Transparent.
			Assert.Equal(Color.FromArgb(128, 255, 0, 0), SkinXml.TextToColor("#80FF0000"));
			Assert.Equal(Color.FromArgb(255, 0, 128, 255), SkinXml.TextToColor(" #0080ff "));
			Assert.Equal(Color.Transparent, SkinXml.TextToColor("red"));
			Assert.Equal(Color.Transparent, SkinXml.TextToColor("#12345"));
		}

		/// <summary>
		/// Level 1 removes the script element, 2 the onclick attribute, 4 the javascript: target
		/// (leaving a bare href) and 8 the PUBLIC:COMPONENT tag. Level 15 does all four, and 16
		/// does those as well and replaces the iframe with a marker.
		/// </summary>
		[Theory]
		[InlineData(1, "<p onclick=\"x()\">a <a href=\"javascript:y()\">b</a></p><PUBLIC:COMPONENT/><iframe src=z></iframe>")]
		[InlineData(2, "<p>a <a href=\"javascript:y()\">b</a></p><script>s()</script><PUBLIC:COMPONENT/><iframe src=z></iframe>")]
		[InlineData(4, "<p onclick=\"x()\">a <a href>b</a></p><script>s()</script><PUBLIC:COMPONENT/><iframe src=z></iframe>")]
		[InlineData(8, "<p onclick=\"x()\">a <a href=\"javascript:y()\">b</a></p><script>s()</script><iframe src=z></iframe>")]
		[InlineData(15, "<p>a <a href>b</a></p><iframe src=z></iframe>")]
		[InlineData(16, "<p>a <a href>b</a></p>[IFRAME tag removed]")]
		[InlineData(17, "<p onclick=\"x()\">a <a href=\"javascript:y()\">b</a></p><script>s()</script><PUBLIC:COMPONENT/><iframe src=z></iframe>")]
		public void HtmlFilterRemovesWhatEachLevelNames(int level, string expected)
		{
			string html = "<p onclick=\"x()\">a <a href=\"javascript:y()\">b</a></p><script>s()</script><PUBLIC:COMPONENT/><iframe src=z></iframe>";
			Assert.Equal(expected, HtmlFilter.filter(html, level));
		}

		[Fact]
		public void HtmlConverterConvertsBothWays()
		{
			// <br> becomes CRLF, tags drop out and &amp; is decoded; the reverse escapes < and &
			// and turns CRLF into <br/>. JoinParts strips the outer <br>s of the first part, wraps
			// each part in <p> and puts CRLF and "<hr>" between them.
			Assert.Equal("Dear customer,\r\nyour ticket & reply", HtmlConverter.HtmlToPlainText("<b>Dear</b> customer,<br>your ticket &amp; reply"));
			Assert.Equal("a &lt; b<br/>c &amp; d", HtmlConverter.PlainTextToHtml("a < b\r\nc & d"));
			Assert.Equal("<p>one</p>\r\n<hr><p>two</p>", HtmlConverter.JoinParts("<br>one<br>", "two", true, true, "<hr>"));
		}
	}
}
