// Stand-in for the HtmlCaptcha control: makes a random code, draws it with System.Drawing for the app's image handler, and checks the posted answer.
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace HtmlCaptcha
{
	/// <summary>
	/// A picture of a random code. The image handler sends its Image.
	/// </summary>
	public class CaptchaImage
	{
		// Letters and digits that cannot be mistaken for one another.
		private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		private const int CodeLength = 5;
		private readonly string text;
		private Bitmap image;

		public CaptchaImage()
		{
			byte[] random = new byte[CodeLength];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(random);
			char[] code = new char[CodeLength];
			for (int i = 0; i < CodeLength; i++)
				code[i] = Alphabet[random[i] % Alphabet.Length];
			text = new string(code);
		}

		internal string Text
		{
			get { return text; }
		}

		/// <summary>
		/// The code drawn in distorted letters over noise, 180 by 50 pixels.
		/// </summary>
		public System.Drawing.Image Image
		{
			get
			{
				if (image == null)
					image = Draw();
				return image;
			}
		}

		private Bitmap Draw()
		{
			const int width = 180, height = 50;
			Random random = new Random(Guid.NewGuid().GetHashCode());
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				using (HatchBrush background = new HatchBrush(HatchStyle.SmallConfetti, Color.LightGray, Color.White))
					g.FillRectangle(background, 0, 0, width, height);
				using (Font font = new Font(FontFamily.GenericSansSerif, 26, FontStyle.Bold, GraphicsUnit.Pixel))
				{
					for (int i = 0; i < text.Length; i++)
					{
						GraphicsState state = g.Save();
						g.TranslateTransform(10 + i * 33, 8 + random.Next(6));
						g.RotateTransform(random.Next(-20, 21));
						using (Brush brush = new SolidBrush(Color.FromArgb(random.Next(120), random.Next(120), random.Next(120))))
							g.DrawString(text[i].ToString(), font, brush, 0, 0);
						g.Restore(state);
					}
				}
				using (Pen pen = new Pen(Color.DimGray, 1.5f))
				{
					for (int i = 0; i < 4; i++)
						g.DrawBezier(pen, 0, random.Next(height), random.Next(width), random.Next(height), random.Next(width), random.Next(height), width, random.Next(height));
				}
			}
			return bitmap;
		}
	}

	/// <summary>
	/// Shows a fresh code picture with its instructions (Text) and a box for the answer. On
	/// post-back, UserValidated tells whether the answer matched the code that was shown; each
	/// code can be answered once.
	/// </summary>
	public class CaptchaControl : WebControl, IPostBackDataHandler, INamingContainer
	{
		private const string AnswerPrefix = "HtmlCaptcha.Answer:";
		private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(20);
		private bool userValidated;

		public CaptchaControl() : base(HtmlTextWriterTag.Div)
		{
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>
		/// The URL of the app's image handler (mapped in web.config), which is given the
		/// picture's cache key as ?guid=.
		/// </summary>
		private const string ImageHandlerUrl = "~/CaptchaImage.aspx";

		public bool UserValidated
		{
			get { return userValidated; }
		}

		/// <summary>
		/// The cache key of the code shown last.
		/// </summary>
		private string Guid
		{
			get { return (string)ViewState["Guid"]; }
			set { ViewState["Guid"] = value; }
		}

		/// <summary>
		/// A new code each time the control is shown: its picture and answer go into the cache
		/// under a new key, kept in view state for the post-back.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
				Page.RegisterRequiresPostBack(this);
			CaptchaImage captcha = new CaptchaImage();
			string guid = System.Guid.NewGuid().ToString();
			Cache cache = HttpRuntime.Cache;
			cache.Insert(guid, captcha, null, DateTime.UtcNow.Add(Lifetime), Cache.NoSlidingExpiration);
			cache.Insert(AnswerPrefix + guid, captcha.Text, null, DateTime.UtcNow.Add(Lifetime), Cache.NoSlidingExpiration);
			Guid = guid;
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string answer = postCollection[UniqueID + "$answer"];
			string guid = Guid;
			userValidated = false;
			if (guid == null || answer == null)
				return false;
			Cache cache = HttpRuntime.Cache;
			string expected = cache[AnswerPrefix + guid] as string;
			cache.Remove(AnswerPrefix + guid);
			cache.Remove(guid);
			userValidated = expected != null && string.Equals(expected, answer.Trim(), StringComparison.OrdinalIgnoreCase);
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string url = ResolveUrl(ImageHandlerUrl);
			url += (url.IndexOf('?') < 0 ? "?" : "&") + "guid=" + HttpUtility.UrlEncode(Guid);
			writer.Write("<img src=\"{0}\" width=\"180\" height=\"50\" alt=\"\" /><br />", HttpUtility.HtmlAttributeEncode(url));
			if (Text.Length > 0)
				writer.Write("{0}<br />", Text);
			writer.Write("<input type=\"text\" name=\"{0}$answer\" id=\"{1}_answer\" autocomplete=\"off\" maxlength=\"10\" />", UniqueID, ClientID);
		}
	}
}
