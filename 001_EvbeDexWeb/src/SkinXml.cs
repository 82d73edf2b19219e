using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.Web.Caching;
using System.IO;
using System.Drawing;
using System.Globalization;
using EvbeDex.Common;

namespace EvbeDex.Web
{
	/// <summary>
	/// Provides functionality for the skins.xml file
	/// </summary>
	public class SkinXml
	{
		/// <summary>
		/// Data structure for chart styles
		/// </summary>
		public class ChartStyle
		{
			/// <summary>
			/// Gets or sets the ChartID
			/// </summary>
			public string ChartID = string.Empty;
			/// <summary>
			/// Gets or sets the background color to use in charts
			/// </summary>
			public Color BackgroundColor = Color.Transparent;
			/// <summary>
			/// Gets or sets the color for the shadow effects
			/// </summary>
			public Color ShadowColor
			{
				get
				{
					return this.shadowColor;
				}
				set
				{
					shadowColor = value;
				}
			}
			/// <summary>
			/// Gets or sets a list of the point colors to use
			/// </summary>
			public Color[] PointColors = new Color[0];
			/// <summary>
			/// Default shadow color for charts
			/// </summary>
			private Color shadowColor = Color.Gray;
		}
		
		/// <summary>
		/// Gets or sets the skin title
		/// </summary>
		public string Title = string.Empty;
		/// <summary>
		/// Gets or sets the skin id
		/// </summary>
		public string ID = string.Empty;
		/// <summary>
		/// Gets or sets the skin author
		/// </summary>
		public string Author = string.Empty;
		/// <summary>
		/// Gets or sets the default style sheet
		/// </summary>
		public string DefaultStyleSheet = string.Empty;
		/// <summary>
		/// Gets a list of the chart styles that have been defined for this skin, keyed by chart id.
		/// </summary>
		public Hashtable ChartStyles = CollectionsUtil.CreateCaseInsensitiveHashtable();


		/// <summary>
		/// Default constructor
		/// </summary>
		public SkinXml()
		{
		}
		/// <summary>
		/// Deserializes the skin.xml file and returns the objects with its values set
		/// </summary>
		/// <param name="physicalFileName">Physical path and file name to skins.xml</param>
		/// <returns>Skins object</returns>
		public static SkinXml GetSkinXml(string physicalFileName)
		{
			SkinXml skinXml = null;

			//Try getting it from the cache
			object oJunk = HttpContext.Current.Cache["SkinXML_"+physicalFileName];
			// Parsed results are cached per physical path. HttpContext.Current must be present.
			if (oJunk != null) return (SkinXml)oJunk;
			
			skinXml = new SkinXml();
			//Read the file to a string
			string mystr = DisposableStreamReader.ReadFile(physicalFileName);

			StringReader sr = new StringReader(mystr);
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are skipped and no resolver is set, so nothing outside the file is loaded.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			XPathDocument xp = new XPathDocument(XmlReader.Create(sr, settings));
			XPathNavigator xn = xp.CreateNavigator();
			xn.MoveToRoot();
			xn.MoveToFirstChild();
			XPathNodeIterator xt = (XPathNodeIterator)xn.Select("/Skin");
			XPathExpression xplTitle = xn.Compile("string(Title/text())");
			XPathExpression xplID = xn.Compile("string(ID/text())");
			XPathExpression xplAuthor = xn.Compile("string(Author/text())");
			XPathExpression xplDefaultStyleSheet = xn.Compile("string(DefaultStyleSheet/text())");
			
			while(xt.MoveNext())
			{
				skinXml.Title = (string)xt.Current.Evaluate(xplTitle);
				skinXml.ID = (string)xt.Current.Evaluate(xplID);
				skinXml.Author = (string)xt.Current.Evaluate(xplAuthor);
				skinXml.DefaultStyleSheet = (string)xt.Current.Evaluate(xplDefaultStyleSheet);
			}

			XPathNodeIterator xtCharts = (XPathNodeIterator)xn.Select("/Skin/Chart");
			XPathExpression xplCharID = xn.Compile("string(ChartID/text())");
			XPathExpression xplCharBgColor = xn.Compile("string(BackgroundColor/text())");
			XPathExpression xplCharShadowColor = xn.Compile("string(ShadowColor/text())");
			XPathExpression xplCharPointColor = xn.Compile("string(text())");

			while(xtCharts.MoveNext())
			{
				ChartStyle currStyle = new ChartStyle();
				currStyle.ChartID = (string)xtCharts.Current.Evaluate(xplCharID);
				// A missing element evaluates to "", which TextToColor turns into Transparent.
				currStyle.BackgroundColor = TextToColor((string)xtCharts.Current.Evaluate(xplCharBgColor));
				// This overwrites the Gray default, so a chart without ShadowColor gets
				// Transparent, not Gray.
				currStyle.ShadowColor = TextToColor((string)xtCharts.Current.Evaluate(xplCharShadowColor));
				
				XPathNodeIterator xtPointColor = (XPathNodeIterator)xtCharts.Current.Select("PointColor");
				ArrayList arrPointColors = new ArrayList();
				while(xtPointColor.MoveNext())
				{
					string sPointColor = (string)xtPointColor.Current.Evaluate(xplCharPointColor);
					arrPointColors.Add(TextToColor(sPointColor));
				}
				currStyle.PointColors = (Color[])arrPointColors.ToArray(typeof(Color));	

				// Keys ignore case, and a repeated ChartID keeps the last chart.
				skinXml.ChartStyles[currStyle.ChartID] = currStyle;
			}
			
			// The cache entry is dropped when the file changes, or after 24 hours without access.
			sr.Close();

			//Insert into the cache
			HttpContext.Current.Cache.Insert("SkinXML_"+physicalFileName, skinXml, new CacheDependency(physicalFileName), Cache.NoAbsoluteExpiration, new TimeSpan(24, 0, 0));

			return skinXml;
		}

		
		/// <summary>
		/// Converts an HTML color to a System.Drawing.Color
		/// </summary>
		/// <param name="htmlColor">A #dddddd format color to convert</param>
		/// <returns>A System.Drawing.Color value of the passed htmlColor</returns>
		public static Color TextToColor(string htmlColor)
		{
			// Null throws, while any other unusable text falls through to Transparent.
			if(htmlColor == null)
				throw new ArgumentNullException("htmlColor");

			try
			{
				htmlColor = htmlColor.Trim();
				if(htmlColor.StartsWith("#"))
				{
					// Only "#RRGGBB" and "#AARRGGBB" are parsed. Named colours and short forms
					// give Transparent.
					if(htmlColor.Length == 7 || htmlColor.Length == 9)
					{
						int alpha = 255; // opaque unless an alpha part is given
						int index = 0;
						if(htmlColor.Length == 9)
						{
							// Alpha comes first, so the colour digits shift by two. For example,
							// "#80FF0000" gives alpha 128, red 255, green 0, blue 0.
							index = 2;
							alpha = int.Parse(htmlColor.Substring(1, 2),NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						}
					
						int red = int.Parse(htmlColor.Substring(1+index, 2),NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						int green = int.Parse(htmlColor.Substring(3+index, 2),NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						int blue = int.Parse(htmlColor.Substring(5+index, 2),NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						
						Color color = Color.FromArgb(alpha, red, green, blue);
						return color;
					}
				}
			}
			catch{}
			// Bad hex digits land here through the empty catch.
			return Color.Transparent;
		}
	}
}
