using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// The application's settings, kept in two places. Properties named DB_X are the rows
	/// SettingName = X of the GlobalSettings table (X is a GlobalSettingKeys name); all other
	/// properties live in Config\SystemSettings.xml under the application folder, one element per
	/// property. The file also says where the database is: loading it points the data layer at
	/// that database.
	/// </summary>
	public class Settings
	{
		public enum SettingsLocation
		{
			File,
			Database
		}

		// ---- Config\SystemSettings.xml ----
		public string ConnectionString { get; set; } = "";
		/// <summary>A DataLayerGenerator_DatabaseType name, as frmMrsSettings stores it.</summary>
		public string DatabaseType { get; set; } = "";
		public bool UseWindowsAuthentication { get; set; } = false;
		public string AdminUserName { get; set; } = "admin";
		public string AdminPassword { get; set; } = "";
		public string ReplyPadding { get; set; } = "";
		public bool RunAutoClose { get; set; } = false;
		public bool SendOnAutoClose { get; set; } = false;
		public int AutoCloseHours { get; set; } = 72;
		public bool SendOnManualClose { get; set; } = false;
		public string HttpAbsolutePath { get; set; } = "";
		/// <summary>Minutes between two mail checks.</summary>
		public int MailCheckInterval { get; set; } = 5;
		public string SmtpServer { get; set; } = "";
		public bool EnableSmtpAuth { get; set; } = false;
		public string SmtpAuthUsername { get; set; } = "";
		public string SmtpAuthPassword { get; set; } = "";
		public string AlertEmailAddress { get; set; } = "";
		/// <summary>"all" or "errorsonly".</summary>
		public string EmailErrorReporting { get; set; } = "errorsonly";
		public string DictFilePath { get; set; } = "";
		public bool UseNiceBox { get; set; } = true;
		/// <summary>The activation service (UrlHelper.ActivationUrl); "{0}" is replaced by a server number.</summary>
		public string ActivationUrl { get; set; } = "";
		/// <summary>Base64 of the secret that Crypto's keys are drawn from; made on first use.</summary>
		public string CookieKey { get; set; } = "";

		// ---- GlobalSettings table ----
		public string DB_Alert_SMTPServer { get; set; } = "";
		public string DB_Alert_FromAddress { get; set; } = "";
		public string DB_Alert_FromName { get; set; } = "";
		public string DB_LicenseKey { get; set; } = "";
		public string DB_ActivationKey { get; set; } = "";
		public string DB_Alert_SmtpAuthEnabled { get; set; } = "";
		public string DB_Alert_SmtpAuthUsername { get; set; } = "";
		public string DB_Alert_SmtpAuthPassword { get; set; } = "";
		public string DB_AutoDelete_Enabled { get; set; } = "";
		public string DB_AutoDelete_Expiration_Days { get; set; } = "";
		public string DB_AutoDelete_ExcludeTixWithResolutions { get; set; } = "";
		public string DB_AutoResp_ViewOnline_Enabled { get; set; } = "";
		public string DB_AutoResp_ViewOnline_Text { get; set; } = "";
		public string DB_TextEncoding { get; set; } = "28591";
		public string DB_ComposeMode { get; set; } = "html";
		public string DB_SelectedSkin { get; set; } = "";
		public string DB_WebSupportHeader { get; set; } = "";
		public string DB_WebSupportNews { get; set; } = "";
		public string DB_CompanyName { get; set; } = "";
		/// <summary>0 keeps raw messages whole.</summary>
		public int DB_MaxRawContentSizeKB { get; set; } = 0;
		public bool DB_KBEnabledPublic { get; set; } = true;
		public bool DB_KBEnabledPrivate { get; set; } = true;
		public int DB_KBMaxSearchResults { get; set; } = 25;
		public int DB_KBMaxRecentlyChanged { get; set; } = 10;
		public int DB_KBMaxPopularItems { get; set; } = 10;
		public bool DB_SubmitTickets_RequireCaptcha { get; set; } = true;
		public bool DB_SubmitTickets_AllowAttachments { get; set; } = true;
		public string DB_QuickLinks { get; set; } = "";
		public bool DB_EnableIssueClassifications { get; set; } = false;

		private const string DatabasePrefix = "DB_";

		private static string FilePath
		{
			get { return WebPath.PhysicalAppPath + "Config\\SystemSettings.xml"; }
		}

		/// <summary>
		/// Reads one part. A setting the file or table does not hold takes its default. Loading
		/// the file also sets the data layer's database type and connection string. When the
		/// table cannot be read (no database yet), the database part keeps its values.
		/// </summary>
		public void Load(SettingsLocation location)
		{
			Settings defaults = new Settings();
			IDictionary stored = CollectionsUtil.CreateCaseInsensitiveHashtable();

			if (location == SettingsLocation.File)
			{
				if (File.Exists(FilePath))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(FilePath);
					foreach (XmlNode node in doc.DocumentElement.ChildNodes)
						if (node.NodeType == XmlNodeType.Element)
							stored[node.Name] = node.InnerText;
				}
			}
			else
			{
				try
				{
					foreach (GlobalSetting setting in GlobalSetting.GetAll())
						stored[DatabasePrefix + setting.SettingName] = setting.SettingValue;
				}
				catch
				{
					return;
				}
			}

			foreach (PropertyInfo property in GetProperties(location))
			{
				object value = property.GetValue(defaults, null);
				string text = (string)stored[property.Name];
				if (text != null)
				{
					try
					{
						value = Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
					}
					catch (FormatException)
					{
					}
				}
				property.SetValue(this, value, null);
			}

			if (location == SettingsLocation.File)
				ApplyToDataLayer();
		}

		/// <summary>
		/// Writes one part: the whole file, or every DB_ row of the table.
		/// </summary>
		public void Save(SettingsLocation location)
		{
			if (location == SettingsLocation.File)
			{
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
				XmlElement root = doc.CreateElement("SystemSettings");
				doc.AppendChild(root);
				foreach (PropertyInfo property in GetProperties(location))
				{
					XmlElement element = doc.CreateElement(property.Name);
					string text = Convert.ToString(property.GetValue(this, null), CultureInfo.InvariantCulture);
					// An empty value is written as an empty element, not as an indented blank
					if (text.Length > 0)
						element.InnerText = text;
					root.AppendChild(element);
				}
				doc.Save(FilePath);
			}
			else
			{
				foreach (PropertyInfo property in GetProperties(location))
				{
					GlobalSettingKeys key = (GlobalSettingKeys)Enum.Parse(typeof(GlobalSettingKeys), property.Name.Substring(DatabasePrefix.Length));
					GlobalSetting.SetSetting(key, Convert.ToString(property.GetValue(this, null), CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>
		/// Writes one part; with applyToDataLayer the data layer is also pointed at the database
		/// the settings now name.
		/// </summary>
		public void Save(SettingsLocation location, bool applyToDataLayer)
		{
			Save(location);
			if (applyToDataLayer)
				ApplyToDataLayer();
		}

		/// <summary>
		/// Sets the data layer's database type, authentication and connection string from these
		/// settings, as frmMrsSettings does when it saves them.
		/// </summary>
		private void ApplyToDataLayer()
		{
			if (DatabaseType.Length > 0)
				DataLayerGenerator_Settings.type = (DataLayerGenerator_DatabaseType)Enum.Parse(typeof(DataLayerGenerator_DatabaseType), DatabaseType, true);
			DataLayerGenerator_Settings.useWindowsAuthentication = UseWindowsAuthentication;
			Constants.SqlConString = ConnectionString;
		}

		private static ArrayList GetProperties(SettingsLocation location)
		{
			ArrayList result = new ArrayList();
			foreach (PropertyInfo property in typeof(Settings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				bool inDatabase = property.Name.StartsWith(DatabasePrefix);
				if (inDatabase == (location == SettingsLocation.Database))
					result.Add(property);
			}
			return result;
		}
	}
}
