/*
 * Strips scripting from HTML text with regular expressions in four kinds of pass: script tags and
 * blocks, "on..." event-handler attributes, attribute values holding java, vb or live script URLs,
 * and PUBLIC: behaviour tags. filter picks which passes to run from a level number whose bits
 * select them. Each pass repeats its replacement until the pattern no longer matches, since
 * removing one match can join the surrounding text into a new one.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class HtmlFilter
    {
        private HtmlFilter()
        {
        }

        /// <summary>
        /// The level works as bit flags: 1 for script blocks, 2 for event handlers, 4 for URLs and
        /// 8 for behaviours. A combined level recurses to run the higher bits first, so 13 becomes
        /// filter(filter(text, 12), 1), and 12 becomes filter(filter(text, 8), 4): behaviours, then
        /// URLs, then script blocks. Levels of 0, below 0 or above 15 return the text unchanged.
        /// </summary>
        public static string filter(string text, int level)
        {
            switch (level)
            {
                case 1:
                    return filterScriptBlocks(text);
                case 2:
                    return filterEventHandlers(text);
                case 3:
                    return filter(filter(text, 2), 1);
                case 4:
                    return filterURLs(text);
                case 5:
                    return filter(filter(text, 4), 1);
                case 6:
                    return filter(filter(text, 4), 2);
                case 7:
                    return filter(filter(text, 6), 1);
                case 8:
                    return filterBehaviours(text);
                case 9:
                    return filter(filter(text, 8), 1);
                case 10:
                    return filter(filter(text, 8), 2);
                case 11:
                    return filter(filter(text, 10), 1);
                case 12:
                    return filter(filter(text, 8), 4);
                case 13:
                    return filter(filter(text, 12), 1);
                case 14:
                    return filter(filter(text, 12), 2);
                case 15:
                    // Runs all four passes, innermost first: behaviours, URLs, event handlers,
                    // then script blocks.
                    return filterScriptBlocks(filterEventHandlers(filterURLs(filterBehaviours(text))));
            }
            return text;
        }

        //Define regular expressions to remove <script></script> block.
        //Regex for <script></script> blocks without a closing > for the <script> tag.
        private static Regex expScript1 = new Regex("<script([^<])*<([ ])*/([ ])*script([ ])*>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        //Regex for <script [...other stuff] /> (opening tag ending in />, html would call this a closing tag)
        private static Regex expScript2 = new Regex("<script([^<])*/([ ])*>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        //Regex for <script> (opening tag ending in >, with no closing tag)
        private static Regex expScript3 = new Regex("<script([^<])*>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        //Now Event handlers on tags
        //Regex for partial enclosing tag's: <[^>]*[whitespace, / or quote]on[something]="[something else (anything that isnt a ' ' or '>')]" ([^>]*>)
        private static Regex expEventHandler1 = new Regex("(<([^>])*)(?<=[\\s/\"'])on([a-z]*)\\s*=([ |=])*([^ |^>])*(([^>])*>)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        //Now URLs
        //Regex for script URLs in attributes: <[^>]* (=|=)( |=)*(java|vb|live)script:[^ >]* ([^>]*>)
        private static Regex expURL1 = new Regex("(<([^>])*)([ |=])*=([ |=])*([^ |^>])*(?:java|vb|live)script:([^ |^>])*(([^>])*>)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        //Now Behaviours
        //Regex for <PUBLIC.....</PUBLIC>
        private static Regex expBehaviour1 = new Regex("<PUBLIC([ ])*:([^<])*<([ ])*/PUBLIC([ ])*>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        //Regex for <PUBLIC .... />
        private static Regex expBehaviour2 = new Regex("<PUBLIC([ ])*:([^<])*/([ ])*>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        //Regex for <PUBLIC ....> without closing tag.
        private static Regex expBehaviour3 = new Regex("<PUBLIC([ ])*:([^<])*>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Whole blocks are removed before bare tags, so a block's content goes with it; the later
        /// patterns then catch self-closed tags and opening tags that were left unclosed.
        /// </summary>
        public static string filterScriptBlocks(string text)
        {
            while (expScript1.IsMatch(text))
            {
                text = expScript1.Replace(text, "");
            }
            while (expScript2.IsMatch(text))
            {
                text = expScript2.Replace(text, "");
            }
            while (expScript3.IsMatch(text))
            {
                text = expScript3.Replace(text, "");
            }
            return text;
        }

        public static string filterEventHandlers(string text)
        {
            // The replacement "$1$6" keeps the start and the tail of the tag and drops the handler
            // along with its value: "<img src=x onerror=go()>" becomes "<img src=x >".
            while (expEventHandler1.IsMatch(text))
            {
                text = expEventHandler1.Replace(text, "$1$6");
            }
            return text;
        }

        public static string filterURLs(string text)
        {
            // The replacement "$1$7" keeps the start and the tail of the tag and drops the equals
            // sign along with the script URL: "<a href=javascript:go()>" becomes "<a href>".
            while (expURL1.IsMatch(text))
            {
                text = expURL1.Replace(text, "$1$7");
            }
            return text;
        }

        /// <summary>
        /// Runs in the same order as the script pass: paired PUBLIC: tags together with their
        /// content, then self-closed ones, then lone opening tags.
        /// </summary>
        public static string filterBehaviours(string text)
        {
            while (expBehaviour1.IsMatch(text))
            {
                text = expBehaviour1.Replace(text, "");
            }
            while (expBehaviour2.IsMatch(text))
            {
                text = expBehaviour2.Replace(text, "");
            }
            while (expBehaviour3.IsMatch(text))
            {
                text = expBehaviour3.Replace(text, "");
            }
            return text;
        }
    }


}
