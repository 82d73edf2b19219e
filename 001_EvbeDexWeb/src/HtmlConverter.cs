/*
 * Converts between HTML and plain text using static regexes built once for the class.
 * HtmlToPlainText turns breaks, paragraphs, rules and table markup into line breaks and tabs, then
 * strips the remaining tags and decodes entities. PlainTextToHtml encodes text and turns CRLF into
 * <br/>. HtmlToEmbeddableHtml strips document-level tags so a full page can be placed inside
 * another. JoinParts glues two fragments after TrimSpaces shaves breaks, paragraph tags and &nbsp;
 * from their ends.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace EvbeDex.Web
{
	public sealed class HtmlConverter
	{
		private HtmlConverter()
		{
		}

		/// <summary>
		/// Matches &lt;br&gt;, &lt;br/&gt; and &lt;br /&gt; in any letter case.
		/// </summary>
		private static Regex rxBR 				 		= new Regex(@"\<br\s*/?\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxP 						= new Regex(@"\<p\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxHR 						= new Regex(@"\<hr[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxTable					= new Regex(@"\<\/?\s*table[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxTableRow					= new Regex(@"\<\/tr[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		/// <summary>
		/// A closing cell followed by the next opening cell, with only whitespace between, becomes
		/// a single tab.
		/// </summary>
		private static Regex rxTableCellCollapse		= new Regex(@"\<\/td[^>]*\>[\s]*\<td[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxTableRowCollapse			= new Regex(@"\<\/tr[^>]*\>[\s]*\<tr[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxTableCell				= new Regex(@"\<\/td[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxEndFont					= new Regex(@"\<\/font[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		/// <summary>
		/// The lazy [\s\S]*? stops at the first closing tag, so only the head block itself is
		/// removed, up to its own end.
		/// </summary>
		private static Regex rxHeadBlock				= new Regex(@"\<HEAD[^>]*\>[\s\S]*?\</HEAD[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxStyleBlock				= new Regex(@"\<STYLE[^>]*\>[\s\S]*?\</STYLE[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxTags						= new Regex(@"\<[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		/// <summary>
		/// A line holding only whitespace between two CRLFs collapses into one blank line.
		/// </summary>
		private static Regex rxMultipleLines			= new Regex(@"\r\n\s+\r\n", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);

		private static Regex rxHTMLTags = new Regex(@"\<\/?html[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxBODYTags = new Regex(@"\<\/?body[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxHEADTags = new Regex(@"\<\/?head[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxMetaTags = new Regex(@"\<meta[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		private static Regex rxMetaTitle = new Regex(@"\<title[^>]*\>[\s\S]*?\</title[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);

		/// <summary>
		/// Removes whole &lt;!--[if !mso]&gt; … &lt;![endif]--&gt; blocks, each up to its nearest
		/// endif.
		/// </summary>
		private static Regex rxCommentMSO				= new Regex(@"\<\!\-\-\[if \!mso\]\>[\s\S]*?\<\!\[endif\]\-\-\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Opening or closing tags with a v:, o: or w: prefix.
		/// </summary>
		private static Regex rxMSOTags					= new Regex(@"\<\/?[vow]\:[^>]*\>", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);


		/// <summary>
		/// HTML with usePTags gives
		/// "&lt;p&gt;"+part1+"&lt;/p&gt;\r\n"+betweenHtml+"&lt;p&gt;"+part2+"&lt;/p&gt;". HTML
		/// without it gives part1+"&lt;br&gt;\r\n"+betweenHtml+"&lt;br&gt;\r\n"+part2. Plain text
		/// joins the trimmed parts with one blank line, and betweenHtml is not used.
		/// </summary>
		public static string JoinParts(string part1, string part2, bool isHtml, bool usePTags, string betweenHtml)
		{
			if(isHtml)
			{
				string startParagraphText = "";
				string endParagraphAndBreakText = "<br>\r\n";
				string startAfterBreakText = "<br>\r\n";
				string endParagraphText = "";

				if(usePTags)
				{
					startParagraphText = "<p>";
					endParagraphAndBreakText = "</p>\r\n";
					startAfterBreakText = "<p>";
					endParagraphText = "</p>";
				}

				return (startParagraphText 
					+ TrimSpaces(part1, true) 
					+ endParagraphAndBreakText 
					+ betweenHtml 
					+ startAfterBreakText
					+ TrimSpaces(part2, true)
					+ endParagraphText);
			}

			return (TrimSpaces(part1, false)
				+ "\r\n\r\n"
				+ TrimSpaces(part2, false)
				);
		}

		/// <summary>
		/// Plain text is only Trim()med. For HTML, passes repeat until none removes anything,
		/// because stripping one token can expose another. For example, "&lt;br&gt;&amp;nbsp;
		/// &lt;p&gt;Hi&lt;/p&gt;&lt;br&gt;" becomes "&lt;p&gt;Hi" after the first pass and "Hi"
		/// after the second. Matching is on a lowercase copy, so "&lt;BR&gt;" counts too. A text
		/// made only of one token, such as "&lt;br&gt;", is kept because of the length guard. Null
		/// becomes "".
		/// </summary>
		public static string TrimSpaces(string text, bool isHtml)
		{
			if(text == null)
				text = "";

			if(!isHtml)
				return text.Trim();

			bool trimmed = true;
			while(trimmed)
			{
				trimmed = false;

				text = text.Trim();

				string[] lefts = {"<br>", "<br/>", "<br />", "<p>", "<p/>", "<p />", "</p>", "&nbsp;"};
				foreach(string left in lefts)
				{ // Trim both left and right
					while(text.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(left) && text.Length > left.Length)
					{
						text = text.Substring(0, text.Length - left.Length).Trim();
						trimmed = true;
					}
					while(text.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(left) && text.Length > left.Length)
					{
						text = text.Substring(left.Length).Trim();
						trimmed = true;
					}
				}
			}

			return text;
		}


		/// <summary>
		/// Expects non-null html, since there is no null guard here. The order matters: each
		/// collapse rule runs before its simple &lt;/tr&gt; or &lt;/td&gt; rule, which would
		/// otherwise consume the closing tag first. Head and style blocks go before the generic tag
		/// strip so their contents are removed along with their tags.
		/// </summary>
		public static string HtmlToPlainText(string html)
		{
			// do the breaks and other block elements
			html = rxBR.Replace(html, "\r\n");
			// Only the opening <p> becomes a blank line; </p> is removed later by the generic tag
			// strip.
			html = rxP.Replace(html, "\r\n\r\n");
			html = rxHR.Replace(html, "\r\n----------------------------------------\r\n");

			// tables 
			html = rxTable.Replace(html, "\r\n");
			html = rxTableRowCollapse.Replace(html, " \r\n ");
			html = rxTableRow.Replace(html, "\r\n");
			// A closing font tag becomes a space, so the words on either side stay apart.
			html = rxEndFont.Replace(html, " ");
			html = rxTableCellCollapse.Replace(html, "\t ");
			html = rxTableCell.Replace(html, "\t ");

			// finally remove all remaining tags
			html = rxHeadBlock.Replace(html, "");
			html = rxStyleBlock.Replace(html, "");

			html = rxTags.Replace(html, "");
			// After blank lines collapse, the return decodes entities and turns the non-breaking
			// spaces produced from &nbsp; into ordinary spaces.
			html = rxMultipleLines.Replace(html, "\r\n\r\n");
       
			// Decode HTML.
			return(HttpUtility.HtmlDecode(html)).Replace('\u00A0',' ');
		}

		/// <summary>
		/// Encoding runs first so that &lt;, &gt; and &amp; show literally. Only CRLF pairs become
		/// &lt;br/&gt;; a lone LF is left as is.
		/// </summary>
		public static string PlainTextToHtml(string text)
		{
			if(text == null)
				text = "";

			// Encode HTML.
			text = HttpUtility.HtmlEncode(text);

			return(text.Replace("\r\n", "<br/>"));
		}

		public static string HtmlToEmbeddableHtml(string html)
		{
			if(html == null)
				html = "";

			// The MSO cleanup runs only when this exact namespace string appears, and the search
			// is case-sensitive.
			if(html.IndexOf("urn:schemas-microsoft-com:vml") != -1)
			{
				html = rxCommentMSO.Replace(html, "");
				html = rxMSOTags.Replace(html, "");
			}

			// Only the tags themselves are removed. Text between <head> and </head> stays, except
			// meta tags and the title element, which go below.
			html = rxHTMLTags.Replace(html, "");
			html = rxHEADTags.Replace(html, "");
			html = rxMetaTags.Replace(html, "");
			html = rxMetaTitle.Replace(html, "");
			html = rxBODYTags.Replace(html, "");

			return html;
		}
	}
}
