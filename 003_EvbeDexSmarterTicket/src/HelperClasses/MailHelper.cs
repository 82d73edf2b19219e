/*
 * Builds and sends department email for tickets and processes text from incoming replies. The two
 * Append methods add a link to the ticket site, and the two Strip methods search for the same
 * "Login.aspx?autoticketnumber=" text to cut that link back out. The two autoresponse methods fill
 * a template, build a multipart/alternative message with a plain and an HTML part, encode the
 * bodies and headers with the configured code page, and pass the message to SendDepartmentMail.
 * SendDepartmentMail uses the department's SMTP server, or its general mail server when that is
 * blank. Other helpers send simpler mail or closing notices, or test a POP3 login.
 */
using System;
using System.IO;
using System.Web.Mail;
using System.Collections;
using System.Text;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;
using EvbeDex.Common;
using EvbeDex.Common.MAIL;
using EvbeDex.Common.Text;
using EvbeDex.Common.POP3Client;
using EvbeDex.Utility;
using Encoder = EvbeDex.Common.Text.Encoder;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// Every member is static. The class keeps no state of its own and reads shared configuration
	/// from Global.Settings.
	/// </summary>
	public class MailHelper
	{
        public static string AppendForwardSuffixToHtmlBody(string htmlBody, string ticketNumber)
        {
            if (Global.Settings.HttpAbsolutePath.Trim() != "")
            {
                string suffix = String.Format("<br>\r\n<a href='{0}/Login.aspx?autoticketnumber={1}&end=true'>Administrate this ticket online</a>",
                    Global.Settings.HttpAbsolutePath, ticketNumber);

                // The lowered copy is used only to find the tag without regard to case. The insert
                // goes into the original body at that index.
                int idx = htmlBody.ToLower(System.Globalization.CultureInfo.InvariantCulture).LastIndexOf("</body>");

                if (idx == -1)
                    return htmlBody + suffix;
                else
                    return htmlBody.Insert(idx, suffix);
            }
            else
                return htmlBody;
        }
        /// <summary>
        /// Uses the same placement rule as the HTML version, but the suffix is a plain line that
        /// ends in "end=true". StripForwardSuffixLinkFromPlainText looks for that trailing "true"
        /// to find the end of the text it cuts.
        /// </summary>
        public static string AppendForwardSuffixToTextBody(string htmlBody, string ticketNumber)
        {
            if (Global.Settings.HttpAbsolutePath.Trim() != "")
            {
                string suffix = String.Format("\r\n\r\nAdministrate this ticket online: {0}/Login.aspx?autoticketnumber={1}&end=true",
                    Global.Settings.HttpAbsolutePath, ticketNumber);

                int idx = htmlBody.ToLower(System.Globalization.CultureInfo.InvariantCulture).LastIndexOf("</body>");

                if (idx == -1)
                    return htmlBody + suffix;
                else
                    return htmlBody.Insert(idx, suffix);
            }
            else
                return htmlBody;
        }
        /// <summary>
        /// Removes the text that AppendForwardSuffixToTextBody added, from the label before the
        /// link through the following "true". On an exception, or when no link is found, the
        /// problem is reported where needed and the trimmed text is returned. After a successful
        /// removal, the result is returned without trimming.
        /// </summary>
        public static string StripForwardSuffixLinkFromPlainText(string text)
        {
            try
            {
                string matchString = "Login.aspx?autoticketnumber=";
                string matchString2 = "Administrate this";
                // Only the last occurrence is handled, and any earlier one stays in place.
                int idx = text.LastIndexOf(matchString);

                if (idx > -1)
                {
                    // With a start index, LastIndexOf searches backward from the link, so only a
                    // label that begins before the link counts. When the label is missing, removal
                    // starts at the link itself.
                    if (text.LastIndexOf(matchString2, idx) != -1)
                        idx = text.LastIndexOf(matchString2, idx);

                    int first = idx;

                    // The search for "true" starts at the removal start, and the +4 below covers
                    // its four characters. Example: in "x Administrate this ticket online:
                    // p/Login.aspx?autoticketnumber=7&end=true y", first is 2, and the result is
                    // "x  y".
                    int second = text.IndexOf("true", idx);

                    if (first > -1 && second > -1)
                        return text.Remove(first, (second - first) + 4);
                }
            }
            catch(Exception err)
            {
                ProblemHandler.ReportProblem(err, "Failed to remove admin link from incoming forward reply", true, false);
            }
            return text.Trim();
        }
        /// <summary>
        /// The body is lowered with the invariant culture, so the phrase matches in any case. Every
        /// other body, including an empty one, gives false.
        /// </summary>
        public static bool CheckIfShouldNotAutoRespond(string bodyText)
        {
            if (bodyText.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("could not deliver message to the following recipient") > -1)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Removes the anchor that AppendForwardSuffixToHtmlBody inserted. Unlike the plain-text
        /// version, it never trims. On an exception the problem is reported, and the text comes
        /// back unchanged.
        /// </summary>
        public static string StripForwardSuffixLinkFromHtml(string text)
        {
            try
            {
                string matchString = "Login.aspx?autoticketnumber=";
                int idx = text.LastIndexOf(matchString);

                if (idx > -1)
                {
                    string firstOfHtml = text.Substring(0, idx);
                    // The last '<' before the link text is taken as the start of the opening
                    // anchor tag. The first '>' after the link closes that tag, and the next '>'
                    // closes "</a>". So "<a
                    // href='x/Login.aspx?autoticketnumber=5&end=true'>Administrate this ticket
                    // online</a>" is removed whole, while any "<br>" before it stays.
                    int beginIndex = firstOfHtml.LastIndexOf('<');

                    if (beginIndex > -1)
                    {
                        //get end of html link we're trying to remove
                        int endIndex = text.IndexOf('>', idx);
                        endIndex = text.IndexOf('>', endIndex + 1);

                        // Remove covers beginIndex through endIndex inclusive, hence the +1.
                        if (idx > -1 && beginIndex > -1 && endIndex > -1)
                            return text.Remove(beginIndex, (endIndex - beginIndex) + 1);
                    }
                }
            }
            catch (Exception err)
            {
                ProblemHandler.ReportProblem(err, "Failed to remove admin link from incoming forward reply", true, false);
            }
            return text;
        }
        /// <summary>
        /// When the builder is null, nothing is logged.
        /// </summary>
        private static void Log(StringBuilder sb, string message)
        {
            if (sb != null)
            {
                sb.AppendFormat("{0}\r\n", message);
            }
        }
		/// <summary>
		/// Uses no log and a local failure count that is thrown away, so send failures from the
		/// full overload are not seen here.
		/// </summary>
		public static void SendAutoResponse(Department dept, string ticketNumber, string custMsgFrom, string subject)
		{
			int failures = 0;
			SendAutoResponse(dept, ticketNumber, custMsgFrom, subject, null, ref failures);
		}
        /// <summary>
        /// Sends the department's autoresponse to the customer. Every error inside is caught,
        /// including a bad or blank sender address and a failed send. Each error is logged to sb
        /// when one is given and adds one to failures, which callers read through the ref argument.
        /// </summary>
        public static void SendAutoResponse(Department dept, string ticketNumber, string custMsgFrom, string subject, StringBuilder sb, ref int failures)
        {
            string custMsgToText = String.Empty;
            try
            {
                string avgResp = "(Not Available)";

                // Measures the average response time over the window that ends now and starts
                // AutoRespTime_min minutes earlier. A zero result keeps the "(Not Available)"
                // text.
                TimeSpan ts = dept.GetAverageResponseTime(DateTime.Now.AddMinutes(dept.AutoRespTime_min * -1), DateTime.Now);
                if (ts.TotalSeconds != 0)
                    avgResp = StringUtilities.GetExtendedTimeSpanString(ts);

                try
                {
                    custMsgToText = MailHelper.GetEmailAddress(custMsgFrom);
                }
                catch (Exception ex)
                {
                    // The address is wrapped in a new exception so that the outer catch logs it
                    // together with the parser's message.
                    throw new Exception(String.Format("Invalid from address: {0} ({1})", custMsgFrom, ex.Message));
                }

                if (custMsgToText.Trim().Length == 0)
                {
                    throw new Exception(String.Format("Blank from address: {0}", custMsgFrom));
                }

                Log(sb, "sending autoresponse");

                // The bracketed placeholder forms are replaced before the bare ones. Done the
                // other way round, "[#TICKETNUMBER#]" would become "[[42]]". Ticket "42" becomes
                // "[42]" in either form.
                string a1 = dept.AutoRespMessage.Replace("[#RESPONSETIME#]", avgResp).Replace("[#TICKETNUMBER#]", "[" + ticketNumber + "]")
                    .Replace("#RESPONSETIME#", avgResp).Replace("#TICKETNUMBER#", "[" + ticketNumber + "]");
                string a2 = a1;
                // Unless compose mode is "html", the template is treated as plain text, and each
                // CRLF gets a "<br>" so the line breaks survive in the HTML part.
                if (Global.Settings.DB_ComposeMode != "html")
                {
                    //Create an HTML-Friendly newline
                    a2 = a1.Replace("\r\n", "<br>\r\n");
                }

                string viewOnlineText = System.Web.HttpUtility.HtmlEncode(Global.Settings.DB_AutoResp_ViewOnline_Text);
                if (viewOnlineText.Trim().Length == 0)
                {
                    viewOnlineText = "view this ticket online";
                }
                // The view link is added only when a site path exists and the setting equals
                // "true" in any case. The customer address is URL-encoded into the query string.
                if (Global.Settings.HttpAbsolutePath.Length > 0 && Global.Settings.DB_AutoResp_ViewOnline_Enabled.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "true" && viewOnlineText.Trim().Length > 0)
                {
                    a2 = String.Format("{0}<br><br><a href='{1}/Customer/ViewTicket.aspx?email={2}&ticketnum={3}'>{4}</a>",
                            a2, Global.Settings.HttpAbsolutePath, System.Web.HttpUtility.UrlEncode(custMsgToText), ticketNumber, viewOnlineText);
                }


                //set up the message stuff
                int codePage = 28591;
                // When the setting cannot be converted, the exception is ignored and the default
                // code page stays.
                try
                {
                    codePage = Convert.ToInt32(Global.Settings.DB_TextEncoding);
                }
                catch
                {
                }

                // The plain part is converted from the final HTML, view link included, so both
                // alternatives carry the same content. Each EncodedResult supplies the encoded
                // text, the encoding whose BodyName becomes the charset, and whether
                // quoted-printable is needed.
                EncodedResult text1Enc = Encoder.EncodeBodyString(HtmlConverter.HtmlToPlainText(a2), codePage);
                a1 = text1Enc.text;
                EncodedResult text2Enc = Encoder.EncodeBodyString(a2, codePage);
                a2 = text2Enc.text;

                // In multipart/alternative, the plainer part comes first by MIME convention, so
                // text/plain is added before text/html.
                Abderaware.Net.Mime.Message message = new Abderaware.Net.Mime.Message("multipart", "alternative");

                Abderaware.Net.Mime.Part text1 = new Abderaware.Net.Mime.Part("text", "plain");
                text1.Body = a1;
                // Any existing charset parameter is removed first, so the part carries only the
                // one the encoder chose.
                text1.ContentSubtypeParameters.Remove("charset");
                text1.ContentSubtypeParameters.Add("charset", text1Enc.encoding.BodyName);
                // The transfer-encoding header must match how the encoder prepared the text:
                // "quoted-printable" for Quoted, and "7bit" otherwise.
                text1.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding", (text1Enc.transferEncoding == EncodedResult.TransferEncodings.Quoted) ? "quoted-printable" : "7bit");
                message.Parts.Add(text1);

                Abderaware.Net.Mime.Part text2 = new Abderaware.Net.Mime.Part("text", "html");
                text2.Body = a2;
                text2.ContentSubtypeParameters.Remove("charset");
                text2.ContentSubtypeParameters.Add("charset", text2Enc.encoding.BodyName);
                text2.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding", (text2Enc.transferEncoding == EncodedResult.TransferEncodings.Quoted) ? "quoted-printable" : "7bit");
                message.Parts.Add(text2);

                // The ticket number goes into the subject in brackets, for example "re: [42]
                // Printer down". The header prefix is passed to the encoder together with the
                // value.
                EncodedResult subEnc = Encoder.EncodeHeaderString(String.Format("re: [{0}] {1}", ticketNumber, subject), codePage, "Subject: ");
                message.Subject = subEnc.text;

                EncodedResult nameEnc = Encoder.EncodeHeaderString(dept.EmailFriendlyName, codePage, "From: \"", false);

                message.From = StringUtilities.ToFriendlyEmail(dept.EmailAddress, nameEnc.text);
                // Replies go to the same department address and friendly name.
                message.ReplyTo = message.From;

                // GetEmails reduces the sender to "<user@host>" form.
                message.To = GetEmails(custMsgToText);

                message.Date = Abderaware.Net.Mime.Rfc822DateTime.ToString(System.DateTime.Now);

                string emailFromDomain = "@smarterticket.example.com";
                try
                {
                    emailFromDomain = MailHelper.GetEmailAddress(dept.EmailAddress);
                    emailFromDomain = emailFromDomain.Substring(emailFromDomain.IndexOf("@"));
                }
                catch
                {
                    emailFromDomain = "";
                }
                Abderaware.Net.Mime.Header messageIDHeader = new Abderaware.Net.Mime.Header();
                messageIDHeader.Name = "Message-ID";
                // The id is the 32 hex digits of a new GUID without dashes, followed by the
                // domain, all inside angle brackets.
                messageIDHeader.Value = String.Format("<{0}{1}>", Guid.NewGuid().ToString().Replace("-", ""), emailFromDomain);
                message.Headers.Add(messageIDHeader);
                
                SendDepartmentMail(dept, message);
                message.Dispose();
                message = null;
            }
            catch (Exception ex)
            {
                // The entry keeps both the parsed and the raw sender address, along with the full
                // exception text.
                Log(sb, "Failed to send autoresponse to " + custMsgToText + " (originally " + custMsgFrom + ") for Ticket number " + ticketNumber + "\r\n\r\nException:\r\n" + ex.ToString());
                failures++;
            }
        }
        /// <summary>
        /// Replies to a sender using the NoEmailSubmissions template. The message is built like
        /// SendAutoResponse but has no ticket number and no view link. Every error is swallowed
        /// with no log and no count, so the caller cannot tell whether the mail went out.
        /// </summary>
        public static void SendNoEmailSubmissionsAutoResponse(Department dept, string custMsgFrom, string subject)
        {
            string custMsgToText = String.Empty;

            try
            {
                try
                {
                    custMsgToText = MailHelper.GetEmailAddress(custMsgFrom);
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("Invalid from address: {0} ({1})", custMsgFrom, ex.Message));
                }

                if (custMsgToText.Trim().Length == 0)
                {
                    throw new Exception(String.Format("Blank from address: {0}", custMsgFrom));
                }

                EmailTemplate emailTemplate = EmailTemplate.Get("NoEmailSubmissions");

                // Subject and sender are HTML-encoded because they go into the template body,
                // which is treated as HTML.
                string subjectHtml = System.Web.HttpUtility.HtmlEncode(subject);
                string custMsgFromHtml = System.Web.HttpUtility.HtmlEncode(custMsgFrom);

                // The bracketed placeholders are replaced before the bare ones, as in
                // SendAutoResponse, so no brackets are left over. Date and time use the current
                // culture's short date and short time patterns.
                string text = emailTemplate.TemplateBody.Replace("[%DATE%]", DateTime.Now.ToString("d"))
                    .Replace("[%TIME%]", DateTime.Now.ToString("t"))
                    .Replace("[%SUBJECT%]", subjectHtml)
                    .Replace("[%EMAIL%]", custMsgFromHtml)

                    .Replace("%DATE%", DateTime.Now.ToString("d"))
                    .Replace("%TIME%", DateTime.Now.ToString("t"))
                    .Replace("%SUBJECT%", subjectHtml)
                    .Replace("%EMAIL%", custMsgFromHtml);

                string text1 = text;
                text = HtmlConverter.HtmlToPlainText(text1);

				//set up the message stuff
				int codePage = 28591;
				try
				{
					codePage = Convert.ToInt32(Global.Settings.DB_TextEncoding);
				}
				catch
				{}

				// text1 still holds the filled HTML template, and the plain alternative is
				// converted from it.
				EncodedResult text1Enc = Encoder.EncodeBodyString(HtmlConverter.HtmlToPlainText(text1), codePage);
				text = text1Enc.text;
                EncodedResult text2Enc = Encoder.EncodeBodyString(text1, codePage);
                text1 = text2Enc.text;

                Abderaware.Net.Mime.Message message = new Abderaware.Net.Mime.Message("multipart", "alternative");

                Abderaware.Net.Mime.Part textPart1 = new Abderaware.Net.Mime.Part("text", "plain");
                textPart1.Body = text;
                textPart1.ContentSubtypeParameters.Remove("charset");
				textPart1.ContentSubtypeParameters.Add("charset", text1Enc.encoding.BodyName);
                textPart1.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding", (text1Enc.transferEncoding == EncodedResult.TransferEncodings.Quoted) ? "quoted-printable" : "7bit");
                message.Parts.Add(textPart1);

                Abderaware.Net.Mime.Part textPart2 = new Abderaware.Net.Mime.Part("text", "html");
                textPart2.Body = text1;
                textPart2.ContentSubtypeParameters.Remove("charset");
				textPart2.ContentSubtypeParameters.Add("charset", text2Enc.encoding.BodyName);
                textPart2.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding", (text2Enc.transferEncoding == EncodedResult.TransferEncodings.Quoted) ? "quoted-printable" : "7bit");
                message.Parts.Add(textPart2);
                
                // There is no ticket here, so the subject only gets the "re: " prefix.
                EncodedResult subEnc = Encoder.EncodeHeaderString(String.Format("re: {0}", subject),  codePage, "Subject: ");
                message.Subject = subEnc.text;

                EncodedResult nameEnc = Encoder.EncodeHeaderString(dept.EmailFriendlyName, codePage, "From: \"", false);

                message.From = StringUtilities.ToFriendlyEmail(dept.EmailAddress, nameEnc.text);
                message.ReplyTo = message.From;

                message.To = GetEmails(custMsgToText);
                message.Date = Abderaware.Net.Mime.Rfc822DateTime.ToString(System.DateTime.Now);

                string emailFromDomain = "@smarterticket.example.com";
                try
                {
                    emailFromDomain = MailHelper.GetEmailAddress(dept.EmailAddress);
                    emailFromDomain = emailFromDomain.Substring(emailFromDomain.IndexOf("@"));
                }
                catch
                {
                    emailFromDomain = "";
                }
                Abderaware.Net.Mime.Header messageIDHeader = new Abderaware.Net.Mime.Header();
                messageIDHeader.Name = "Message-ID";
                messageIDHeader.Value = String.Format("<{0}{1}>", Guid.NewGuid().ToString().Replace("-", ""), emailFromDomain);
                message.Headers.Add(messageIDHeader);

                SendDepartmentMail(dept, message);
                message.Dispose();
                message = null;

            }
            catch (Exception)
            {
                //eat
            }

        }
        /// <summary>
        /// An empty exclude value can never match a kept token, because every kept token contains
        /// '@'.
        /// </summary>
        private static string GetEmails(string toText)
        {
            return GetEmails(toText, String.Empty);
        }
		private static string GetEmails(string toText, string excludeAddress)
		{
            // excludeAddress must not be null. It is lowered once, so each comparison only needs
            // to lower the token.
            excludeAddress = excludeAddress.ToLower(System.Globalization.CultureInfo.InvariantCulture);

            toText = toText.Replace('<', ' ').Replace('>', ' ').Replace(',', ' ').Replace(';', ' ').Replace('"', ' ');
            string[] s = toText.Split(' ');

		    ArrayList al = new ArrayList();
		    foreach(string a1 in s)
		    {
                if (a1.IndexOf('@') > -1 && Parser.VerifyEmail(a1) && a1.ToLower(System.Globalization.CultureInfo.InvariantCulture) != excludeAddress)
		            al.Add(a1);
		    }

		    StringBuilder sb = new StringBuilder();
		    foreach(string a2 in al)
		    {
		        if (sb.Length != 0)
		            sb.Append(',');
		        sb.AppendFormat("<{0}>", a2);
		    }
		    return sb.ToString();
		}

		/// <summary>
		/// Splits the same way as GetEmails but keeps every token that contains '@'. It does no
		/// validation, no exclusion and no bracketing, and duplicates stay.
		/// </summary>
		private static string[] ParseAddresses(string emails)
		{
			ArrayList arr = new ArrayList();
			string[] s = emails.Replace(',',' ').Replace(';',' ').Replace("\"", " ").Replace('<',' ').Replace('>',' ').Split(' ');
			foreach(string a in s)
				if (a.IndexOf("@") != -1)
					arr.Add(a);
			// ToArray with the string type builds a string[], so the cast succeeds.
			return (string[])arr.ToArray("".GetType());
		}

		/// <param name="s">"Name" &lt;email@domain&gt;</param>
		/// <returns>email@domain</returns>
		public static string GetEmailAddress(string s)
		{
            // The autoresponse methods treat both an exception and a blank result from this call
            // as an invalid sender.
            return EvbeDex.Common.Text.EmailParser.GetEmailAddress(s);
		}
		/// <param name="s">"Name" &lt;email@domain&gt;</param>
		/// <returns>Name</returns>
		public static string GetEmailFriendlyName(string s)
		{
            return EvbeDex.Common.Text.EmailParser.GetEmailFriendlyName(s);
		}


        /// <summary>
        /// Sends mail with CDO through the department's mail server and settings.
        /// </summary>
        /// <param name="dept"></param>
        /// <param name="to">Will automatically be converted in this routine to &lt;&gt; format - seperate multiple emails by a ,</param>
        /// <param name="cc">Leave empty for no cc</param>
        /// <param name="bcc">Leave empty for no bcc</param>
        /// <param name="subject"></param>
        /// <param name="bodyText"></param>
        /// <param name="mailFormat"></param>
		public static void SendDepartmentMail(Department dept, string to, string cc, string bcc, string subject, string bodyText, MailFormat mailFormat)
		{
			SendDepartmentMail(dept, to, cc, bcc, subject, bodyText, mailFormat, null);
		}

        /// <summary>
        /// Uses the SMTP server, falling back to the general server, and throws when both are
        /// blank. Credentials are passed only when the department uses SMTP auth, and null
        /// otherwise. The sender is the department address combined with its friendly name.
        /// </summary>
        public static void SendDepartmentMail(Department dept, string to, string cc, string bcc, string subject, string bodyText, MailFormat mailFormat, FileInfo[] attachments)
        {
            string mailServer = dept.EmailSMTPServer.Trim();
            if (mailServer.Length == 0)
                mailServer = dept.EmailServer.Trim();
            if (mailServer.Length == 0)
                throw new Exception("The '" + dept.DepartmentName + "' department cannot send email until a mail server has been set for that department.");

            string smtpAuthUser = null;
            string smtpAuthPass = null;
            if (dept.UseSmtpAuth)
            {
                smtpAuthUser = dept.EmailUserName;
                smtpAuthPass = dept.EmailPassword;
            }
            string displayName = StringUtilities.ToFriendlyEmail(dept.EmailAddress, dept.EmailFriendlyName);

            QuickMail.SendWithCDO(mailServer, to, displayName, subject, cc, bcc, bodyText, mailFormat, smtpAuthUser, smtpAuthPass, attachments);
        }

        /// <summary>
        /// Sends the specified message through the department's mail server.
        /// </summary>
        public static void SendDepartmentMail(Department dept, Abderaware.Net.Mime.Message msg)
        {
            // Uses the same server choice and error as the string overload. Here empty strings,
            // not nulls, mean no authentication, and 300 is passed straight to the send call.
            string mailServer = dept.EmailSMTPServer.Trim();
            if (mailServer.Length == 0)
                mailServer = dept.EmailServer.Trim();
            if (mailServer.Length == 0)
                throw new Exception("The '" + dept.DepartmentName + "' department cannot send email until a mail server has been set for that department.");

            if (dept.UseSmtpAuth)
            {
                QuickMail.SendAbderawareMsg(msg, mailServer, dept.EmailUserName, dept.EmailPassword, 300);
            }
            else
                QuickMail.SendAbderawareMsg(msg, mailServer, "", "", 300);
        }

        /// <summary>
        /// Passes null attachments to the full overload.
        /// </summary>
        public static void SendWithSettings(string to, string from, string subject, string cc, string bcc, string bodyText, MailFormat mailFormat)
        {
            SendWithSettings(to, from, subject, cc, bcc, bodyText, mailFormat, null);
        }
        /// <summary>
        /// Uses the global SMTP server and no department settings. Global credentials are passed
        /// only when SMTP auth is enabled, and null otherwise.
        /// </summary>
        public static void SendWithSettings(string to, string from, string subject, string cc, string bcc, string bodyText, MailFormat mailFormat, FileInfo[] attachments)
        {
            if (Global.Settings.EnableSmtpAuth)
                QuickMail.SendWithCDO(Global.Settings.SmtpServer, to, from, subject, cc, bcc, bodyText, mailFormat, Global.Settings.SmtpAuthUsername, Global.Settings.SmtpAuthPassword, attachments);
            else
                QuickMail.SendWithCDO(Global.Settings.SmtpServer, to, from, subject, cc, bcc, bodyText, mailFormat, null, null, attachments);
        }
        /// <summary>
        /// Loads the AutoClose template, then sends through the overload that takes a template.
        /// </summary>
        public static void SendClosingEmail(string ticketNumber)
        {
            EmailTemplate autoCloseTemplate = EmailTemplate.Get("AutoClose");

            SendClosingEmail(ticketNumber, autoCloseTemplate);

        }

        /// <summary>
        /// Only "[%TicketNumber%]" is filled, with the bracketed number, in both subject and body.
        /// The mail goes as HTML to the ticket's From address, with no cc or bcc, through the
        /// department that owns the ticket.
        /// </summary>
        public static void SendClosingEmail(string ticketNumber, EmailTemplate autoCloseTemplate)
        {
            Data.Ticket ticket = Data.Ticket.Get(ticketNumber);

            Department dept = Department.GetByTicket(ticketNumber);

            string subject = autoCloseTemplate.TemplateSubject.Replace("[%TicketNumber%]", String.Format("[{0}]", ticketNumber));
            string body = autoCloseTemplate.TemplateBody.Replace("[%TicketNumber%]", String.Format("[{0}]", ticketNumber));

            SendDepartmentMail(dept, ticket.FromAddress, null, null, subject, body, MailFormat.Html);
        }
      
        #region TEST - Pop Accounts
        public static bool TestPopConnection(string email, string server, string username, string password)
        {
            // Uses port 110, the standard POP3 port.
            return TestPopConnection(email, server, username, password, 110);
        }
        /// <summary>
        /// Returns true only when TestConnection succeeds. Any exception, including one from bad
        /// settings, gives false.
        /// </summary>
        public static bool TestPopConnection(string email, string server, string username, string password, int port)
        {
            try
            {
                // NoBytesSleepTime is set on the class itself, so the change lasts beyond this
                // test and applies to every user of that setting.
                ClientConnectionSync.NoBytesSleepTime = 1;
                POP3ClientAccountSettings account = new POP3ClientAccountSettings(server, port, username, password);
                account.deleteOption = POP3ClientAccountSettings.DeleteOptions.Store;
                account.useAPOP = false;
                POP3Client client = new POP3Client(account, "");
                return client.TestConnection();
            }
            catch
            { }
            return false;
        }
        #endregion
    }
}
