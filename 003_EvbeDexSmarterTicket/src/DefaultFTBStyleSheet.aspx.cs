/*
 * Serves a small stylesheet that sets the body font face and size, taking each from the signed-in
 * agent's settings when present and otherwise using fixed defaults. The static GetCss and
 * GetDivBlock build the same values for use as a CSS rule or an inline font tag. Every stored
 * value passes through EncodeCssValue before it is placed in CSS.
 */
namespace EvbeDex.SmarterTicket
{
	using System;
	using System.Text;
	using System.Web;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.SmarterTicket.Data;
	using System.Web.UI;

	public class DefaultFTBStyleSheet : Page
	{
		public const string ResponseDivClass = "internalresponsefont29468";

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Clears any buffered page output so the response holds only the CSS; End then stops
			// further page processing.
			Response.Clear();
			Response.ContentType = "text/css";
			Response.Output.WriteLine(GetCss("body"));
			Response.Flush();
			Response.End();
		}

		public static string GetCss(string classname)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0} {{ font-family: {1}; font-size: {2}; }}", classname, GetFontFace(), GetFontSize());
			return sb.ToString();
		}

		/// <summary>
		/// Falls back to the default when there is no agent, the agent ID is 0, the setting is
		/// blank, or any lookup throws; GetFontSize follows the same rules.
		/// </summary>
		private static string GetFontFace()
		{
			string sRetVal = "Arial, Helvetica, sans-serif";

			// check agent settings
			try
			{
				if (UserHelper.CurrentAgent != null)
				{
					if (UserHelper.CurrentAgent.AgentID != 0)
					{
						string fontSetting = AgentSetting.GetSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.DefaultFontFace);
						if (fontSetting != null && fontSetting.Trim().Length > 0)
						{
							sRetVal = EncodeCssValue(fontSetting);
						}
					}
				}
			}
			catch
			{}

			return sRetVal;
		}

		private static string GetFontSize()
		{
			string sRetVal = "x-small";

			// check agent settings
			try
			{
				if (UserHelper.CurrentAgent != null)
				{
					if (UserHelper.CurrentAgent.AgentID != 0)
					{
						string fontSetting = AgentSetting.GetSetting(UserHelper.CurrentAgent.AgentID, AgentSetting.AgentSettingKeys.DefaultFontSize);
						if (fontSetting != null && fontSetting.Trim().Length > 0)
						{
							sRetVal = EncodeCssValue(fontSetting);
						}
					}
				}
			}
			catch
			{}

			return sRetVal;
		}

		public static string GetDivBlock()
		{
			StringBuilder sb = new StringBuilder();
			// The CSS-escaped values are HTML-encoded again because they are placed inside an
			// attribute.
			sb.AppendFormat("<font style=\"font-family: {0}; font-size: {1}\">", HttpUtility.HtmlEncode(GetFontFace()), HttpUtility.HtmlEncode(GetFontSize()));
			return sb.ToString();
		}

		/// <summary>
		/// Replaces control characters and ; { } &lt; &gt; ( ) \ / with a CSS hex escape followed
		/// by a space, so ";" becomes "\3b ". The space ends the escape, so a following hex-like
		/// character is not absorbed into it.
		/// </summary>
		private static string EncodeCssValue(string value)
		{
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (c < ' ' || c == ';' || c == '{' || c == '}' || c == '<' || c == '>' || c == '(' || c == ')' || c == '\\' || c == '/')
				{
					sb.Append('\\').Append(((int)c).ToString("x")).Append(' ');
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
