namespace EvbeDex.Web
{
	using System;
	using System.Text.RegularExpressions;

	#region public sealed class HtmlFilter
	/// <summary>
	/// Filters tags
	/// </summary>
	public sealed class HtmlFilter
	{
		/// <summary>
		/// Holds only static members, so no instances are created.
		/// </summary>
		private HtmlFilter()
		{
		}

		/// <summary>
		/// Matches an IFRAME element through its closing tag; the lazy body stops at the first
		/// closing tag, so each match removes one element.
		/// </summary>
		private static System.Text.RegularExpressions.Regex rxStyleBlock = new Regex(@"<IFRAME[^>]*>[\s\S]*?</IFRAME[^>]*>",RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Compile these static expressions once:
		private static Regex expScript1 = new Regex(@"<script([^<])*<([ ])*/([ ])*script([ ])*>",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Runs after expScript1, so it only sees self-closing script tags that have no separate
		/// closing tag.
		/// </summary>
		private static Regex expScript2 = new Regex(@"<script([^<])*/([ ])*>",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Catches a bare opening script tag that is left after the two patterns above have run.
		/// </summary>
		private static Regex expScript3 = new Regex(@"<script([^<])*>",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Group 1 is the tag up to the handler and group 6 is the rest of the tag through '&gt;',
		/// so "$1$6" drops only the on... attribute. Group 1 is greedy, so each pass removes one
		/// handler per tag.
		/// </summary>
		private static Regex expEventHandler1 = new Regex(@"(<([^>])*)(?:\s|(?<=[/""']))on[^ |^=]*([ |=])*=([ |=])*([^ |^>])*(([^>])*>)",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Works like expEventHandler1 for attribute values that use javascript:, vbscript: or
		/// livescript:. Group 7 is the tag tail kept by "$1$7".
		/// </summary>
		private static Regex expURL1 = new Regex(@"(<([^>])*)([ |=])*=([ |=])*([^ |^>])*(?:java|vb|live)script:([^ |^>])*(([^>])*>)",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		private static Regex expBehaviour1 = new Regex(@"<PUBLIC([ ])*:([^<])*<([ ])*/PUBLIC([ ])*>",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		private static Regex expBehaviour2 = new Regex(@"<PUBLIC([ ])*:([^<])*/([ ])*>",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		private static Regex expBehaviour3 = new Regex(@"<PUBLIC([ ])*:([^<])*>",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

		#region public static string filter(string text, int level)
		/// <summary>
		/// Filter the tags
		/// </summary>
		/// <param name="text">The string to check</param>
		/// <param name="level">The level</param>
		/// <returns>string</returns>
		public static string filter(string text, int level)
		{
			// Levels act as bit flags: 1 script, 2 event handlers, 4 URLs, 8 behaviours. For
			// example, 7 = 4 + 2 + 1 and 13 = 8 + 4 + 1. In nested calls the inner filter runs
			// first. Level 16 adds iframe removal, and any level outside 1-16 returns the text
			// unchanged.
			switch(level)
			{
				// strip script
				case 1:
					text = filterScriptBlocks(text);
					break;
				
				// strip event handlers
				case 2:
					text = filterEventHandlers(text);
					break;
				
				// strip event handlers and script tags
				case 3:
					text = filter(filter(text,2),1);
					break;
				
				// strip URLs
				case 4:
					text = filterURLs(text);
					break;
				
				// strip URLs and script
				case 5:
					text = filter(filter(text,4),1);
					break;
				
				// strip URLs and event handlers
				case 6:
					text = filter(filter(text,4),2);
					break;
				
				// strip URLs, event handlers, and script tags
				case 7:
					text = filter(filter(text,6),1);
					break;
				
				// strip IE Behaviours
				case 8:
					text = filterBehaviours(text);
					break;

				// strip discrete level 8 and level 1
				case 9:
					text = filter(filter(text,8),1);
					break;

				// strip discrete level 8 and level 2
				case 10:
					text = filter(filter(text,8),2);
					break;

				// strip discrete level 10 and level 1
				case 11:
					text = filter(filter(text,10),1);
					break;
				
				// strip discrete level 8 and level 4
				case 12:
					text = filter(filter(text,8),4);
					break;

				// strip discrete level 8, level 4, and level 1
				case 13:
					text = filter(filter(text,12),1);
					break;
				
				// strip discrete level 8, level 4 and level 2
				case 14:
					text = filter(filter(text,12),2);
					break;

				// strip conglomerate version of 3, 7 and 10
				case 15:
					text = filterScriptBlocks(filterEventHandlers(filterURLs(filterBehaviours(text))));
					break;

				// the worst conglomerate offender    
				case 16:
					text = filterIFrames(filterScriptBlocks(filterEventHandlers(filterURLs(filterBehaviours(text)))));
					break;   
			}

			return text;
		}
		#endregion
		#region public static string filterIFrames(string text)
		/// <summary>
		/// Filter the iframes in a string
		/// </summary>
		/// <param name="text">The string</param>
		/// <returns>string</returns>
		public static string filterIFrames(string text)
		{
			// Replacing is repeated until nothing matches, because a removal can join surrounding
			// fragments into a new match.
			while(rxStyleBlock.IsMatch(text))
				text = rxStyleBlock.Replace(text,"[IFRAME tag removed]");

			return text;
		}
		#endregion
		#region public static string filterScriptBlocks(string text)
		/// <summary>
		/// Filter the script tags
		/// </summary>
		/// <param name="text">The string</param>
		/// <returns>string</returns>
		public static string filterScriptBlocks(string text)
		{
			// strip script
			while(expScript1.IsMatch(text))
				text = expScript1.Replace(text,"");
			// Full blocks must be removed first. If the bare-opening pattern ran earlier, it would
			// strip only the opening tag and leave the script body in the text.
			while(expScript2.IsMatch(text))
				text = expScript2.Replace(text,"");
			while(expScript3.IsMatch(text))
				text = expScript3.Replace(text,"");
			return text;
		}
		#endregion
		#region public static string filterEventHandlers(string text)
		/// <summary>
		/// Filter eventhandlers in a string
		/// </summary>
		/// <param name="text">The string</param>
		/// <returns>string</returns>
		public static string filterEventHandlers(string text)
		{
			// strip event handlers
			while(expEventHandler1.IsMatch(text))
				text = expEventHandler1.Replace(text,"$1$6");

			return text;
		}
		#endregion
		#region public static string filterURLs(string text)
		/// <summary>
		/// Filter the url
		/// </summary>
		/// <param name="text">The string</param>
		/// <returns>string</returns>
		public static string filterURLs(string text)
		{
			while(expURL1.IsMatch(text))
				text = expURL1.Replace(text,"$1$7");
			return text;
		}
		#endregion
		#region public static string filterBehaviours(string text)
		/// <summary>
		/// Filter the behavior tags
		/// </summary>
		/// <param name="text">The string</param>
		/// <returns>string</returns>
		public static string filterBehaviours(string text)
		{
			// strip behaviours
			while( expBehaviour1.IsMatch(text))
				text = expBehaviour1.Replace(text,"");
			while(expBehaviour2.IsMatch(text))
				text = expBehaviour2.Replace(text,"");
			while(expBehaviour3.IsMatch(text))
				text = expBehaviour3.Replace(text,"");
			return text;
		}
		#endregion
	} 
	#endregion
}
